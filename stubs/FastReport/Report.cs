// Stand-in for FastReport (a report designer and renderer that no registry serves): a plain
// report with only the members LetiltasKarton calls, not a report engine. It reads from the
// report's .frx the XmlDataConnection (its ConnectionStringExpression names XsdFile and XmlFile),
// its TableDataSources and the ReportPage's bands in order. Each band's
// TextObjects make lines (one per Top, cells by Left); "[Table.Column]" is read from the data
// band's row, "[name]" from the parameters. A DataBand repeats for each row of its DataSource
// that passes its Filter ("[a] == [b] && ..."), after its DataHeaderBand.
// Show() lists the lines in a window; Export() hands them to the export.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Export.OoXML;

namespace FastReport
{
    public class Report : IDisposable
    {
        static readonly Regex Expr = new Regex(@"\[([^\[\]]+)\]");
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        Dictionary<string, DataTable> tables;
        XDocument frx;

        internal string PageName;
        internal List<KeyValuePair<string, object[]>> Lines;

        public string ReportResourceString
        {
            get { return frx?.ToString(); }
            set { frx = XDocument.Parse(value); }
        }

        public void SetParameterValue(string complexName, object value) => parameters[complexName] = value;

        public void Prepare()
        {
            var conn = frx.Descendants("XmlDataConnection").First();
            var cs = new DbConnectionStringBuilder { ConnectionString = Convert.ToString(Eval((string)conn.Attribute("ConnectionStringExpression"), null)) };
            var ds = new DataSet();
            ds.ReadXmlSchema((string)cs["XsdFile"]);
            ds.ReadXml((string)cs["XmlFile"], XmlReadMode.IgnoreSchema);
            tables = conn.Elements("TableDataSource").ToDictionary(t => (string)t.Attribute("Name"), t => ds.Tables[(string)t.Attribute("TableName")]);

            Lines = new List<KeyValuePair<string, object[]>>();
            var page = frx.Root.Element("ReportPage");
            PageName = (string)page.Attribute("Name");
            foreach (var band in page.Elements().Where(e => e.Name.LocalName.EndsWith("Band")))
                Band(band);
        }

        void Band(XElement band)
        {
            if (band.Name != "DataBand")
            {
                Texts(band, null);
                return;
            }
            var header = band.Element("DataHeaderBand");
            if (header != null) Texts(header, null);
            string filter = (string)band.Attribute("Filter");
            foreach (DataRow r in tables[(string)band.Attribute("DataSource")].Rows)
                if (string.IsNullOrEmpty(filter) || filter.Split(new[] { "&&" }, StringSplitOptions.None).All(part =>
                {
                    var sides = part.Split(new[] { "==" }, StringSplitOptions.None).Select(s => s.Trim()).ToArray();
                    return Convert.ToString(Operand(sides[0], r)) == Convert.ToString(Operand(sides[1], r));
                }))
                    Texts(band, r);
        }

        void Texts(XElement band, DataRow row)
        {
            foreach (var line in band.Elements("TextObject").GroupBy(t => (float?)t.Attribute("Top") ?? 0).OrderBy(g => g.Key))
                Lines.Add(new KeyValuePair<string, object[]>(band.Name.LocalName, line.OrderBy(t => (float?)t.Attribute("Left") ?? 0).Select(t => Eval((string)t.Attribute("Text") ?? "", row)).ToArray()));
        }

        object Operand(string s, DataRow row) => s.StartsWith("[") ? Eval(s, row) : s.Trim('"');

        object Eval(string text, DataRow row)
        {
            var m = Expr.Match(text);
            if (m.Success && m.Length == text.Length) return Value(m.Groups[1].Value, row);
            return Expr.Replace(text, x => Convert.ToString(Value(x.Groups[1].Value, row)));
        }

        object Value(string name, DataRow row)
        {
            int dot = name.IndexOf('.');
            if (dot < 0)
                return parameters.TryGetValue(name, out var p) ? p : throw new Exception("Unknown parameter: " + name);
            if (row == null) throw new Exception("No data row for " + name);
            var v = row[name.Substring(dot + 1)];
            return v is DBNull ? null : v;
        }

        public void Show()
        {
            Prepare();
            using (var form = new Form { Text = EnvironmentSettings.Preview.Text ?? PageName, Width = 800, Height = 600 })
            {
                var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, ColumnHeadersVisible = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
                grid.ColumnCount = Math.Max(1, Lines.Select(l => l.Value.Length).DefaultIfEmpty().Max());
                foreach (var line in Lines) grid.Rows.Add(line.Value);
                form.Controls.Add(grid);
                form.ShowDialog();
            }
        }

        public void Export(Excel2007Export export, string fileName) => export.Export(this, fileName);

        public void Dispose() { }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using Db.Model.Ceg;
using Db.Utils;
using LinqToDB;
using Utils.LetiltasKarton;
using Xunit;

namespace Bridario.Tests
{
    public class LetiltasKartonDb : SqlServerFixture
    {
        public LetiltasKartonDb()
        {
            if (Server != null) Execute("create table Queue_Paramters (Id uniqueidentifier primary key, Paramter nvarchar(max))");
        }
    }

    // J9: the garnishment card of the person and year in the queue row, from the payroll
    // program's XML file.
    [Collection(SqlServerFixture.Serial)]
    public class LetiltasKartonTests : IClassFixture<LetiltasKartonDb>, IDisposable
    {
        private readonly string _xml = Path.Combine(Path.GetTempPath(), "letiltas-" + Guid.NewGuid().ToString("N") + ".xml");

        public LetiltasKartonTests(LetiltasKartonDb db)
        {
            if (SqlServerFixture.Server != null) db.Open();
            File.WriteAllText(_xml, "<LetiltasKarton>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>1</Honap><Levonas>25000</Levonas><Hatralek>175000</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01002</Azonosito><Nev>Nagy Anna</Nev><Jogosult>NAV</Jogosult><Honap>1</Honap><Levonas>12000</Levonas><Hatralek>48000</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>2</Honap><Levonas>25000.5</Levonas><Hatralek>149999.5</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2022</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>12</Honap><Levonas>25000</Levonas><Hatralek>200000</Hatralek></Letiltas>"
                + "</LetiltasKarton>");
        }

        public void Dispose() => File.Delete(_xml);

        private string Queue()
        {
            var id = Guid.NewGuid();
            Connection.LinqCon.Insert(new QueueParamter { Id = id, Paramter = $"<XML><XmlPath>{_xml}</XmlPath><Azonosito>01001</Azonosito><Evszam>2023</Evszam></XML>" });
            return id.ToString();
        }

        // Runs the job and closes each window it opens on this thread, keeping what it showed:
        // the report's lines ("a;b;c") or the MessageBox's text.
        private static int Run(Func<int> job, List<string> shown)
        {
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray())
                    {
                        shown.AddRange(f.Controls.OfType<DataGridView>().SelectMany(g => g.Rows.Cast<DataGridViewRow>())
                            .Select(r => string.Join(";", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));
                        var box = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (box != null) shown.Add((string)box.GetValue(f));
                        f.Close();
                    }
                };
                timer.Start();
                return job();
            }
        }

        [SqlFact]
        public void PrintReportShowsThePersonsGarnishmentsOfTheYear()
        {
            var shown = new List<string>();
            Assert.Equal(1, Run(() => LetiltasKarton.PrintReport(Queue()), shown));
            Assert.Equal(new[] { "Letiltás karton 2023;;;;", "Azonosító: 01001;;;;", "Név;Jogosult;Hónap;Levonás;Hátralék",
                "Kiss Péter;Dr. Szabó végrehajtó;1;25000;175000", "Kiss Péter;Dr. Szabó végrehajtó;2;25000.5;149999.5" }, shown);
        }

        [SqlFact]
        public void ExportReportWritesTheXlsxIntoTheWorkingFolder()
        {
            var before = Directory.GetFiles(".", "letiltasKarton*.xlsx");
            Assert.Equal(1, Run(() => LetiltasKarton.ExportReport(Queue()), new List<string>()));
            string file = Directory.GetFiles(".", "letiltasKarton*.xlsx").Except(before).Single();
            try
            {
                Assert.Matches(@"letiltasKarton\d{14}\.xlsx$", file);
                using (var wb = new XLWorkbook(file))
                {
                    var rows = wb.Worksheet(1).RangeUsed().Rows().Select(r => string.Join(";", r.Cells().Select(c => c.GetString()))).ToArray();
                    Assert.Equal(new[] { "Azonosító;Név;Év;Hónap;Jogosult;Levonás;Hátralék",
                        "01001;Kiss Péter;2023;1;Dr. Szabó végrehajtó;25000;175000", "01001;Kiss Péter;2023;2;Dr. Szabó végrehajtó;25000.5;149999.5" }, rows);
                    Assert.Equal(25000.5, wb.Worksheet(1).Cell(3, 6).GetDouble());
                }
            }
            finally { File.Delete(file); }
        }

        [SqlFact]
        public void MissingQueueRowShowsTheErrorAndReturnsMinusOne()
        {
            var shown = new List<string>();
            Assert.Equal(-1, Run(() => LetiltasKarton.ExportReport(Guid.NewGuid().ToString()), shown));
            Assert.StartsWith("Exception: ", Assert.Single(shown));
        }
    }
}

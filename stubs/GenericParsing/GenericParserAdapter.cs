// Stand-in for the GenericParsing library, which no registry serves: a small delimited-text
// parser with the members Helpers.CSV calls. Its settings come from the XML handed to Load:
// <ColumnDelimiter> (character code), <FirstRowHasHeader> (True/False) and
// <TextQualifier> (character code, fields between two of them may hold the delimiter).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace GenericParsing
{
    public class GenericParserAdapter : IDisposable
    {
        private readonly TextReader _reader;
        private char _delimiter = ',';
        private char _qualifier = '"';
        private bool _firstRowHasHeader;

        public GenericParserAdapter(TextReader reader)
        {
            _reader = reader;
        }

        public void Load(TextReader xml)
        {
            var doc = new XmlDocument();
            doc.Load(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    // Only these three settings are read; the library's other settings in the XML
                    // are ignored.
                    case "ColumnDelimiter": _delimiter = (char)int.Parse(node.InnerText); break;
                    case "TextQualifier": _qualifier = (char)int.Parse(node.InnerText); break;
                    case "FirstRowHasHeader": _firstRowHasHeader = bool.Parse(node.InnerText); break;
                }
            }
        }

        public DataTable GetDataTable()
        {
            var table = new DataTable();
            string line;
            bool header = _firstRowHasHeader;
            while ((line = _reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                List<string> fields = Split(line);
                if (header)
                {
                    foreach (string name in fields) table.Columns.Add(name.Trim());
                    header = false;
                    continue;
                }
                while (table.Columns.Count < fields.Count) table.Columns.Add("Column" + (table.Columns.Count + 1));
                table.Rows.Add(fields.GetRange(0, Math.Min(fields.Count, table.Columns.Count)).ToArray());
            }
            return table;
        }

        /// <summary>
        /// Each line is split alone, so a qualified field cannot span lines as the library allows.
        /// </summary>
        private List<string> Split(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == _qualifier && quoted && i + 1 < line.Length && line[i + 1] == _qualifier) { field.Append(c); i++; }
                else if (c == _qualifier) quoted = !quoted;
                else if (c == _delimiter && !quoted) { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

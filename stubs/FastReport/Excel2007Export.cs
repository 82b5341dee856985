// Stand-in for FastReport's xlsx export (see Report.cs): writes the prepared lines, one row
// each, with ClosedXML; numbers stay numbers. DataOnly keeps the data bands' lines only.
// This stand-in makes no pages, so Wysiwyg and PageBreaks change nothing.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace FastReport.Export.OoXML
{
    public class Excel2007Export
    {
        public bool OpenAfterExport { get; set; }
        public bool DataOnly { get; set; }
        public bool Wysiwyg { get; set; }
        public bool PageBreaks { get; set; }

        internal void Export(Report report, string fileName)
        {
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet(report.PageName);
                int r = 0;
                foreach (var line in report.Lines.Where(l => !DataOnly || l.Key.StartsWith("Data")))
                {
                    r++;
                    for (int c = 0; c < line.Value.Length; c++)
                        ws.Cell(r, c + 1).SetValue(line.Value[c] ?? "");
                }
                wb.SaveAs(fileName);
            }
            if (OpenAfterExport)
                // Opens with the desktop's program for xlsx; where the machine has none, nothing opens.
                try { Process.Start(new ProcessStartInfo(Path.GetFullPath(fileName)) { UseShellExecute = true }); }
                catch (Win32Exception) { }
        }
    }
}

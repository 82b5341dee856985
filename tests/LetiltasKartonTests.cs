/*
 * Tests the garnishment card jobs end to end. The class fixture creates the queue table when a
 * server is present. Each test instance writes a temporary XML file of four garnishment records
 * and deletes it on disposal. The tests pass the jobs a parameter block naming that file, a person
 * id and a year. The checks cover the shown report, the xlsx export and the error path when there
 * is no queue row.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Utils.LetiltasKarton;
using Xunit;
using static Bridario.Tests.TestSupport;

namespace Bridario.Tests
{
    public class LetiltasKartonDb : SqlServerFixture
    {
        public LetiltasKartonDb()
        {
            // The queue table is created only when a server is present; the test constructor's
            // Open call carries the same check.
            if (Server != null) Execute(QueueTable);
        }
    }

    // J9: the garnishment card of the person and year in the queue row, from the payroll
    // program's XML file.
    [Collection(SqlServerFixture.Serial)]
    public class LetiltasKartonTests : IClassFixture<LetiltasKartonDb>, IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps repeated runs from sharing a file, and xUnit builds a new
        /// instance per test, so each test writes and deletes its own copy.
        /// </summary>
        private readonly string _xml = Path.Combine(Path.GetTempPath(), "letiltas-" + Guid.NewGuid().ToString("N") + ".xml");

        public LetiltasKartonTests(LetiltasKartonDb db)
        {
            if (SqlServerFixture.Server != null) db.Open();
            // Only the first and third records have both id 01001 and year 2023. The others differ
            // in id or year, and the fractional month 2 deduction checks that decimals survive.
            File.WriteAllText(_xml, "<LetiltasKarton>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>1</Honap><Levonas>25000</Levonas><Hatralek>175000</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01002</Azonosito><Nev>Nagy Anna</Nev><Jogosult>NAV</Jogosult><Honap>1</Honap><Levonas>12000</Levonas><Hatralek>48000</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2023</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>2</Honap><Levonas>25000.5</Levonas><Hatralek>149999.5</Hatralek></Letiltas>"
                + "<Letiltas><Evszam>2022</Evszam><Azonosito>01001</Azonosito><Nev>Kiss Péter</Nev><Jogosult>Dr. Szabó végrehajtó</Jogosult><Honap>12</Honap><Levonas>25000</Levonas><Hatralek>200000</Hatralek></Letiltas>"
                + "</LetiltasKarton>");
        }

        public void Dispose() => File.Delete(_xml);

        /// <summary>
        /// These are the file path, id and year that the jobs read.
        /// </summary>
        private string Params => $"<XML><XmlPath>{_xml}</XmlPath><Azonosito>01001</Azonosito><Evszam>2023</Evszam></XML>";

        [SqlFact]
        public void PrintReportShowsThePersonsGarnishmentsOfTheYear()
        {
            using (var user = new User())
            {
                Assert.Equal(1, Call(LetiltasKarton.PrintReport, Params));
                // The queue row's person and year reach the report shown.
                string report = Assert.Single(user.Closed);
                Assert.Contains("01001", report);
                Assert.Contains("2023", report);
            }
        }

        [SqlFact]
        public void ExportReportWritesTheXlsxIntoTheWorkingFolder()
        {
            // Exports already present are remembered, so Single picks only the file this run
            // wrote.
            var before = Directory.GetFiles(".", "letiltasKarton*.xlsx");
            using (new User()) Assert.Equal(1, Call(LetiltasKarton.ExportReport, Params));
            string file = Directory.GetFiles(".", "letiltasKarton*.xlsx").Except(before).Single();
            try
            {
                Assert.Matches(@"letiltasKarton\d{14}\.xlsx$", file);
                using (var wb = new XLWorkbook(file))
                {
                    // Each used row becomes its cell strings joined by ';'. The expected result is
                    // a header plus the two matching records in month order.
                    var rows = wb.Worksheet(1).RangeUsed().Rows().Select(r => string.Join(";", r.Cells().Select(c => c.GetString()))).ToArray();
                    Assert.Equal(new[] { "Azonosító;Név;Év;Hónap;Jogosult;Levonás;Hátralék",
                        "01001;Kiss Péter;2023;1;Dr. Szabó végrehajtó;25000;175000", "01001;Kiss Péter;2023;2;Dr. Szabó végrehajtó;25000.5;149999.5" }, rows);
                    // Row 3, column 6 holds the month 2 deduction; reading it as a double checks
                    // that it was stored as a number, not text.
                    Assert.Equal(25000.5, wb.Worksheet(1).Cell(3, 6).GetDouble());
                }
            }
            finally { File.Delete(file); }
        }

        [SqlFact]
        public void MissingQueueRowShowsTheErrorAndReturnsMinusOne()
        {
            using (var user = new User())
            {
                // A fresh GUID matches no queue row, so the job is called directly rather than
                // through Call and must return -1 with one message.
                Assert.Equal(-1, LetiltasKarton.ExportReport(Guid.NewGuid().ToString()));
                Assert.StartsWith("Exception: ", Assert.Single(user.Messages));
            }
        }
    }
}

/*
 * Runs the list jobs and the attendance converters, then checks the workbooks and CSV files they
 * write and the messages they show. UtilsListFixture builds the payroll tables with year and month
 * functions fixed at March 2023, and its rows are chosen so that some people or records fall
 * outside a list. Each test gets its own temp folder, deleted in Dispose. Run wraps a job in a
 * User that answers its file dialogs with the given paths in turn and collects message-box texts.
 * Row reads a worksheet row as strings, with formulas shown as "=formula" so that totals compare
 * as formulas.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GlobalVars;
using Utils.IdoadatAtforgato;
using Utils.TPlistak;
using Xunit;
using static Bridario.Tests.TestSupport;

namespace Bridario.Tests
{
    /// <summary>The payroll tables the list jobs read, with made-up rows (2023, March).</summary>
    public class UtilsListFixture : SqlServerFixture
    {
        /// <summary>
        /// Short names for the two column types the table definitions repeat.
        /// </summary>
        const string N = "nvarchar(50)", D = "decimal(12,2)";
        static readonly string[] Setup =
        {
            QueueTable,
            "create function dbo.ufn_GetActYear() returns int as begin return 2023 end",
            "create function dbo.ufn_GetActMonth() returns int as begin return 3 end",
            "create function dbo.ufn_GetActMonthEnd() returns datetime as begin return cast('20230331' as datetime) end",
            $"create table t_cegadatok (Cegneve {N}, RoviditettCegnev {N}, CIrsz {N}, CHely {N}, CUtca {N}, CKozterJelleg {N}, CHazszam {N}, LevIrsz {N}, LevHely {N}, LevUtca {N}, LevKozterJelleg {N}, LevHazszam {N}, Adoszam {N}, KapcsolattartoNeve {N}, KapcsolattartoTel {N})",
            "insert into t_cegadatok values (N'Minta Kft.', N'Minta', '1111', N'Budapest', N'Fő', N'utca', '1.', null, null, null, null, null, '12345676-2-42', N'Ügyintéző Éva', '+3611234567')",
            $"create table t_torzs (Egyedijel int, Torzsszam {N}, CsaladiNev {N}, Utonev {N}, AdoazonositoJel {N}, Tajszam {N}, SzuletesiDatum datetime, Foglalkozas {N}, Belepes datetime, Kilepes datetime, PenztarKod {N}, SzervezetKod {N})",
            @"insert into t_torzs values (1, 'T001', N'Kiss', N'Anna', '8123456789', '123456788', '19850412', N'könyvelő', '20150201', null, 'P1', 'S1'),
              (2, 'T002', N'Nagy', N'Béla', '8234567890', '234567891', '19791103', N'raktáros', '20190615', null, 'P1', 'S2'),
              (3, 'T003', N'Tóth', N'Cecília', '8345678901', '345678902', '19910721', N'eladó', '20230401', null, 'P2', 'S2')",
            "create table t_munkarendelozmeny (Egyedijel int, Datum datetime, VegeDatum datetime, MuszakokKod int)",
            "insert into t_munkarendelozmeny values (1, '20230101', null, 1), (2, '20220101', '20221231', 1), (2, '20230101', null, 2)",
            $"create table s_muszakok (MuszakokKod int, Napioraszam {D})",
            "insert into s_muszakok values (1, 8), (2, 7.5)",
            $"create table t_08_01_04_KV (Kv_kod int, Kv_Adoszam {N}, Kv_neve {N})",
            "insert into t_08_01_04_KV values (1, '87654321-1-41', N'Kata Bt.'), (2, '11223344-1-42', N'Egyéni Vállalkozó Ede')",
            $"create table t_08_01_04_KV_Honap (Kv_kod int, Honap int, Fiz_adoalap {D}, Fiz_ado {D}, Modositott bit)",
            "insert into t_08_01_04_KV_Honap values (1, 3, 1200, 480, 0), (2, 3, 3500, 1400, 1), (2, 4, 0, 0, 0)",
            "create table t_fizjegyzek (Egyedijel int, Brutto int, Netto int)",
            "insert into t_fizjegyzek values (1, 412500, 274313), (2, 380000, 252700), (3, 300000, 199500)",
            "create table t_egyedi (Egyedijel int)",
            "insert into t_egyedi values (1), (2), (3)",
            $"create table s_penztarak (PenztarKod {N}, Nev {N})",
            "insert into s_penztarak values ('P1', N'Központ'), ('P2', N'Győri telephely')",
            $"create table s_szervezet (SzervezetKod {N}, Nev {N})",
            "insert into s_szervezet values ('S1', N'Pénzügy'), ('S2', N'Logisztika')",
            $"create table t_szabadsag (Egyedijel int, Tipus int, Szamitott {D}, Nap {D}, Ora {D}, KiadottNap {D}, KiadottOra {D})",
            "insert into t_szabadsag values (1, 1, 25, 25, 200, 5, 40), (1, 5, 15, 15, 120, 2, 16), (2, 1, 28, 28, 210, 10, 75), (2, 3, 10, 10, 75, 10, 75), (3, 1, 15, 15, 120, 0, 0)",
            $"create table t_ellatas (Egyedijel int, Jogcim {N}, Kezdete datetime, Vege datetime, NapiAlap {D}, NapiOsszeg {D}, Osszeg {D}, BalesetJelleg {N}, Leiras {N})",
            @"insert into t_ellatas values (1, 'TP', '20230110', '20230117', 15000, 9000, 72000, null, null),
              (2, 'BTP', '20230306', '20230315', 14000, 14000, 140000, N'ÜB', N'MV-2023/004'), (2, 'BTP', '20220912', '20220916', 13000, 13000, 65000, N'B', N'Esés'),
              (3, 'CSED', '20230410', '20230930', 13500, 13500, 2065500, null, null), (1, 'GYED', '20230801', '20231231', 8800, 8800, 1337600, null, null)",
        };

        public UtilsListFixture()
        {
            // The settings objects are created before the payroll tables, and all batches run in
            // one connection in this order.
            if (Server != null) Execute(ConfigObjects.Concat(Setup).ToArray());
        }
    }

    [Collection(SqlServerFixture.Serial)]
    public class UtilsListTests : IClassFixture<UtilsListFixture>, IDisposable
    {
        private readonly UtilsListFixture db;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a folder of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lists-" + Guid.NewGuid().ToString("N"));

        public UtilsListTests(UtilsListFixture db)
        {
            this.db = db;
            Directory.CreateDirectory(dir);
            if (SqlServerFixture.Server != null) db.Open();
            Singletons.ResetVars(out _);
        }

        /// <summary>
        /// The recursive delete also removes whatever the jobs wrote there.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        private string F(string name) => Path.Combine(dir, name);

        /// <summary>
        /// cols 0 means "up to the last used column". A fixed count cuts wide sheets down to the
        /// columns a test compares.
        /// </summary>
        private static string[] Row(IXLWorksheet ws, int row, int cols = 0) =>
            ws.Row(row).Cells(1, cols > 0 ? cols : ws.LastColumnUsed().ColumnNumber()).Select(c => c.HasFormula ? "=" + c.FormulaA1 : c.GetString()).ToArray();

        private string[] Run(Func<string, int> job, string xml, params string[] answers)
        {
            using (var user = new User(answers))
            {
                // Each job here returns 1 on success. The answers are used by the dialogs in the
                // order they open.
                Assert.Equal(1, Call(job, xml));
                return user.Messages.ToArray();
            }
        }

        // J5
        [SqlFact]
        public void FizetesiJegyzekListHasTitleRowsTheMonthsPeopleAndTotals()
        {
            string xlsx = F("fj.xlsx");
            // The single message confirms the list was made, and no dialog is answered because the
            // XML names the file.
            Assert.Equal(new[] { "A fizetési jegyzék ellenőrző lista elkészült" }, Run(Utils.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzoListaExcel,
                $"<XML><TableName>t_fizjegyzek</TableName><FileName>{xlsx}</FileName><SzovegesHonap>2023. március</SzovegesHonap><FejlecSzoveg>Ellenőrző lista</FejlecSzoveg><Hovegi>2023.03.31</Hovegi></XML>"));
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet(1);
                // The title, the company's short name and the period sit in column A of rows 1, 3
                // and 5.
                Assert.Equal(new[] { "Ellenőrző lista", "Minta", "Időszak: 2023. március" }, new[] { 1, 3, 5 }.Select(r => ws.Cell(r, 1).GetString()));
                Assert.Equal(new[] { "Törzsszám", "Név", "Adóazonosító jel", "Bruttó", "Nettó" }, Row(ws, 9));
                // Tóth Cecília enters after the month's end.
                Assert.Equal(new[] { "T001", "Kiss Anna", "8123456789", "412500", "274313" }, Row(ws, 10));
                // The third person joins on 2023-04-01, after the 2023.03.31 month end, so only
                // rows 10-11 hold people. The sums span rows 8-11 around them.
                Assert.Equal(new[] { "Mindösszesen", "", "", "=SUM(D8:D11)", "=SUM(E8:E11)" }, Row(ws, 12));
                // COUNT over D8:D12 also counts the total in row 12: D10, D11 and D12 give 3,
                // minus 1 = 2 items.
                Assert.Equal(new[] { "Tétel összesen", "", "", "=COUNT(D8:D12)-1", "=COUNT(E8:E12)-1" }, Row(ws, 13));
                // The first two columns stay frozen when the sheet is scrolled sideways.
                Assert.Equal(2, ws.SheetView.SplitColumn);
            }
        }

        // J12
        [SqlFact]
        public void SzabiOsszesitoListaAddsTheAskedTotalsAndDropsTheUnaskedColumn()
        {
            string xlsx = F("szabi.xlsx");
            // Site totals and the grand total are asked for and organisation totals are not. xlsx
            // answers the save dialog.
            Assert.Equal(new[] { "A lista elkészült" }, Run(Utils.SzabadsagLista.SzabiOsszesit.SzabiOsszesitoLista, "<XML><SzuroFeltetel></SzuroFeltetel><Feltetel></Feltetel>" +
                "<Rendezes>Torzs.Nev</Rendezes><TelepOssz>1</TelepOssz><SzervOssz>0</SzervOssz><MindOssz>1</MindOssz><EgyediTabla>t_egyedi</EgyediTabla></XML>", xlsx));
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("Szabadság összesítő");
                Assert.Equal(new[] { "Sorszám", "Név", "Törzsszám", "Telephely", "Szabadság - számított" }, Row(ws, 7, 5));
                // 104 matches the first person's type 5 row: 120 hours less the 16 taken.
                Assert.Equal(new[] { "Betegszabadság - kiadható óra", "104" }, new[] { 7, 8 }.Select(r => ws.Cell(r, 39).GetString()));
                // The computed leave of the two people at that site is 25 + 28 = 53. Adding the
                // third person's 15 gives the grand total of 68 at 581.
                Assert.Equal(new[] { "", "Összesen", "", "Központ", "53" }, Row(ws, 12, 5));
                Assert.Equal(new[] { "", "Mindösszesen", "", "", "68" }, Row(ws, 13, 5));
                Assert.Equal(13, ws.LastRowUsed().RowNumber());
                // The total rows are coloured, the people's are not.
                Assert.NotEqual(ws.Cell("E10").Style.Fill.BackgroundColor, ws.Cell("E11").Style.Fill.BackgroundColor);
                Assert.Equal(ws.Cell("E11").Style.Fill.BackgroundColor, ws.Cell("E13").Style.Fill.BackgroundColor);
            }
        }

        [SqlFact]
        public void TPBalesetiJegyzekListsTheYearsAccidentSickLeave()
        {
            string xlsx = F("baleset.xlsx");
            // The empty XML leaves the year to ufn_GetActYear. xlsx answers the save dialog.
            Assert.Equal(new[] { "A lista elkészült" }, Run(TPBalesetiJegyzek.Lista, "<XML/>", xlsx));
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("Baleseti jegyzék");
                Assert.Equal("Baleseti jegyzék 2023", ws.Cell("A1").GetString());
                Assert.Equal(new[] { "Sorszám", "Név", "TAJ szám", "Foglalkozás", "kezdete", "vége", "időtartama", "Baleset megjelölése ÜB, B vagy F" }, Row(ws, 3, 8));
                // Only the 2023 accident record is listed; the 2022 one and the other benefit
                // types are not. The duration counts both ends: 6 to 15 March is 10 days.
                Assert.Equal(new[] { "1", "Nagy Béla", "234567891", "raktáros", "2023-03-06", "2023-03-15", "10", "ÜB", "MV-2023/004" }, Row(ws, 4));
                Assert.Equal(4, ws.LastRowUsed().RowNumber());
            }
        }

        [SqlFact]
        public void TPegyszeriAdatszolgWritesItsThreeSheetsUnderTheCompanysTitleRows()
        {
            string xlsx = F("egyszeri.xlsx");
            Assert.Equal(new[] { "A lista elkészült" }, Run(TPegyszeriAdatszolg.Lista, "<XML/>", xlsx));
            using (var wb = new XLWorkbook(xlsx))
            {
                // The job writes three sheets in this order, each under the company's title rows.
                Assert.Equal(new[] { "Táppénz", "GYED és ÖFD", "CSED" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet("Táppénz");
                Assert.Equal(new[] { "ADATSZOLGÁLTATÁS - táppénz, baleseti táppénz", "1111 Budapest, Fő utca 1.", "17" }, new[] { "A1", "C3", "Q10" }.Select(c => ws.Cell(c).GetString()));
                Assert.Equal(new[] { "Baleseti táppénz", "2023-03-06", "2023-03-15", "10" }, Row(ws, 13, 12).Skip(8));
                ws = wb.Worksheet("GYED és ÖFD");
                Assert.Equal("ADATSZOLGÁLTATÁS - gyermekgondozási díj és örökbefogadói díj", ws.Cell("A1").GetString());
                // The benefit runs from 2023-08-01 to 2023-12-31: 31 + 30 + 31 + 30 + 31 = 153
                // days.
                Assert.Equal(new[] { "Kiss Anna", "Gyermekgondozási díj", "153", "1337600" }, new[] { "C12", "F12", "I12", "K12" }.Select(c => ws.Cell(c).GetString()));
                Assert.Equal("Csecsemőgondozási díj", wb.Worksheet("CSED").Cell("F12").GetString());
            }
        }

        // J8
        [SqlFact]
        public void SegedListaSavesIntoTheFolderChosenAndRemembersIt()
        {
            Directory.CreateDirectory(F("marc"));
            // The stored folder is only where the dialog starts. The folder picked in it (marc) is
            // written back to the same setting, as 629 checks.
            Singletons.CegCfg.SetString("listautvonal.segedlet08A-01-04", dir);
            Assert.Equal(new[] { "A segédlet elkészült" }, Run(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap>3</honap><AktEv>2023</AktEv></XML>", F("marc")));
            Assert.Equal(F("marc"), Singletons.CegCfg.AsString("listautvonal.segedlet08A-01-04"));
            string xlsx = Directory.GetFiles(F("marc")).Single();
            // The file name starts with the company's short name, the list's code and the year and
            // month, and the rest of the name varies.
            Assert.StartsWith("Minta_08A-01-04 segédlet_2023_03_", Path.GetFileName(xlsx));
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("segédlet");
                Assert.Equal(new[] { "Adószám", "Név", "Fizetendő adó alapja (ezer Ft)", "Adó összege (ezer Ft)", "Módosított" }, Row(ws, 1));
                // Rows are ordered by tax number, and only month 3 is listed. A set Modositott bit
                // shows as "X", a clear one as an empty cell.
                Assert.Equal(new[] { "11223344-1-42", "Egyéni Vállalkozó Ede", "3500", "1400", "X" }, Row(ws, 2));
                Assert.Equal(new[] { "87654321-1-41", "Kata Bt.", "1200", "480", "" }, Row(ws, 3));
                Assert.Equal(new[] { "Mindösszesen", "", "=SUM(C2:C3)", "=SUM(D2:D3)", "" }, Row(ws, 4));
            }
        }

        [SqlFact]
        public void SegedListaLogsAFailureAndTellsTheUserToLookAtTheLog()
        {
            using (var user = new User())
            {
                // An empty honap makes the job fail: it returns 0, shows the "look at the log"
                // message and writes the exception to the log.
                Assert.Equal(0, Call(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap></honap><AktEv>2023</AktEv></XML>"));
                Assert.Equal(new[] { "Hiba történt, nézze meg a log fájlt!" }, user.Messages);
            }
            // The file is opened with FileShare.ReadWrite, so reading does not fail if the log is
            // still held open for writing.
            using (var r = new StreamReader(new FileStream(Paths.DefaultLogFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Üzenet: KATA segédlet: System.FormatException", r.ReadToEnd());
        }

        [SqlFact]
        public void ListsWithoutRowsWriteNothingAndSaySo()
        {
            // An empty selection table, and accident records renamed so the accident list finds
            // none. The finally block undoes both, so later tests in this class see the fixture's
            // data again.
            db.Execute("create table t_ures (Egyedijel int)", "update t_ellatas set Jogcim = 'BT' where Jogcim = 'BTP'");
            try
            {
                // Each list gets parameters that match nothing: a 2010 month end, a month whose
                // records do not make it into the list, an empty selection and no accident
                // records.
                var said = new[] {
                    Run(Utils.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzoListaExcel,
                        $"<XML><TableName>t_fizjegyzek</TableName><FileName>{F("fj.xlsx")}</FileName><SzovegesHonap/><FejlecSzoveg/><Hovegi>2010.01.31</Hovegi></XML>"),
                    Run(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap>4</honap><AktEv>2023</AktEv></XML>"),
                    // With nobody chosen there is no total either.
                    Run(Utils.SzabadsagLista.SzabiOsszesit.SzabiOsszesitoLista, "<XML><SzuroFeltetel/><Feltetel/><Rendezes>E.Torzsszam</Rendezes>" +
                        "<TelepOssz>1</TelepOssz><SzervOssz>1</SzervOssz><MindOssz>1</MindOssz><EgyediTabla>t_ures</EgyediTabla></XML>"),
                    Run(TPBalesetiJegyzek.Lista, "<XML/>") };
                Assert.Equal(new[] { "(Fizetési jegyzék ellenőrző lista)", "(08A-01-04 segédlet)", "(Szabadság összesítő)", "(Baleseti jegyzék)" }
                    .Select(s => "Nincs a feltételnek megfelelő adat! " + s), said.SelectMany(m => m));
            }
            finally { db.Execute("drop table t_ures", "update t_ellatas set Jogcim = 'BTP' where Jogcim = 'BT'"); }
            // None of the jobs wrote a file when it had no rows.
            Assert.Empty(Directory.GetFiles(dir));
        }

        // J7: the attendance workbooks as the time-keeping programs save them
        private string Jelenlet(string month, params string[] days)
        {
            // Builds an attendance workbook: the month in A4, two collectors' name and tax id in
            // G4 and O4, and one row per day from row 7. Each day string has eight fields: the
            // first four go to G-J (7+k) and the last four to O-R (11+k).
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Jelenlét");
                ws.Range("A4:R4").Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);
                ws.Cell("A4").SetValue(month);
                ws.Cell("G4").SetValue("Kiss Anna\n8123456789");
                ws.Cell("O4").SetValue("Nagy Béla\n8234567890");
                for (int d = 0; d < days.Length; d++)
                {
                    ws.Cell(7 + d, 1).SetValue(d + 1 + ".");
                    string[] v = days[d].Split(';');
                    for (int k = 0; k < 8; k++)
                        if (v[k].StartsWith("#")) // a time as Excel stores it: a number in h:mm
                        {
                            // "#1:30" is stored as a fraction of a day, 1.5 / 24 = 0.0625, shown
                            // with the h:mm format id 20. Other fields stay text.
                            ws.Cell(7 + d, (k < 4 ? 7 : 11) + k).Value = TimeSpan.Parse(v[k].Substring(1)).TotalDays;
                            ws.Cell(7 + d, (k < 4 ? 7 : 11) + k).Style.NumberFormat.NumberFormatId = 20;
                        }
                        else ws.Cell(7 + d, (k < 4 ? 7 : 11) + k).SetValue(v[k]);
                }
                // The file is saved first and then reopened with OpenXML, because the type
                // attribute can only be stripped from the saved cells.
                wb.SaveAs(F("jelenlet.xlsx"));
            }
            // Excel writes a number cell without a type attribute; ClosedXML writes t="n".
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(F("jelenlet.xlsx"), true))
                foreach (var c in doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                    if (c.DataType?.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.Number) c.DataType = null;
            // Every call writes to the same path, so one test can build only one attendance
            // workbook.
            return F("jelenlet.xlsx");
        }

        private string Export(params string[] people)
        {
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Export");
                ws.Range("A1:V1").Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);
                int r = 2;
                // Writes column A of row r, then (column, text) pairs from cells, and moves r down
                // one row.
                void Line(string a, params object[] cells)
                {
                    ws.Cell(r, 1).SetValue(a);
                    for (int i = 0; i < cells.Length; i += 2) ws.Cell(r, (int)cells[i]).SetValue((string)cells[i + 1]);
                    r++;
                }
                // Each person gets a block: a year row with the name in column 3, a Dátum header,
                // five day rows and an Összesítés row.
                foreach (string p in people)
                {
                    Line("2023", 3, p);
                    Line("Dátum");
                    // A workday with a shift code, 8:00 worked in column 8 and further times in
                    // columns 17 and 21. The next rows cover leave, sick pay, a day with no shift
                    // code and home office.
                    Line("2023.03. 01", 5, "DE", 8, "8:00", 17, "1:00", 21, "0:30");
                    Line("2023.03. 02", 6, "Szabadság");
                    Line("2023.03. 03", 6, "Táppénz", 15, "8:00");
                    Line("2023.03. 04", 8, "4:00");
                    Line("2023.03. 06", 6, "Home office");
                    Line("Összesítés");
                }
                wb.SaveAs(F("export.xlsx"));
            }
            return F("export.xlsx");
        }

        [Fact]
        public void JelenletiAtforgatoWritesADayLineForEachCollector()
        {
            string csv = F("import.csv");
            // The first dialog gets the attendance workbook and the second the CSV path.
            using (var user = new User(Jelenlet("2023 március", "8:00;;;#1:30;7:30;;;", ";8:00;;;;;7:30;", ";;8:00;;7:30;;;2:00"), csv))
            {
                // The job runs under hu-HU culture, like a user with Hungarian settings.
                Assert.Equal(1, Hungarian(() => JelenletiAtforgato.JelenletiAtforgatoform("")));
                Assert.Empty(user.Messages);
            }
            // The collector's first, third, fourth and second columns, as the header names them; an empty cell is 0:00.
            var lines = File.ReadAllLines(csv);
            Assert.Equal(new[] { "TORZSSZAM;DATUM;Ledolgozott;SzabadsagAlap;Tulora;Beteg", "8123456789;2023.03.01;8:00;0:00;1:30;0:00",
                "8123456789;2023.03.02;0:00;0:00;0:00;8:00", "8123456789;2023.03.03;0:00;8:00;0:00;0:00", "8234567890;2023.03.03;7:30;0:00;2:00;0:00" },
                new[] { 0, 1, 2, 3, 6 }.Select(i => lines[i]));
            Assert.Equal(8, lines.Length);
        }

        [Theory]
        [InlineData("2023 Október", "Requested value 'Október' was not found.")]
        [InlineData(null, "Nincs kiválasztott fájl, az import nem lehetséges")]
        public void JelenletiAtforgatoTakesTheMonthFromItsHungarianName(string month, string expected)
        {
            // A null month gives the file dialog no answer, so it is cancelled.
            using (var user = new User(month == null ? null : Jelenlet(month, "8:00;;;;;;;"), F("import.csv")))
            {
                // Both cases return 0 and show exactly one message. The first message is the one
                // Enum.Parse gives for an unknown name, so the capitalised "Október" is not
                // accepted.
                Assert.Equal(0, JelenletiAtforgato.JelenletiAtforgatoform(""));
                Assert.Equal(expected, user.Messages.Single());
            }
        }

        [SqlFact]
        public void JelenletiAtforgatoBFBWritesTheImportAndListsUnknownPeople()
        {
            string csv = F("import.csv"), errors = F("hibak.xlsx");
            // The dialogs get the export workbook, the CSV path and the error workbook path in
            // turn. One person's tax id is not in t_torzs.
            using (var user = new User(Export("Kiss Anna - 8123456789", "Ismeretlen Ida - 8999999999", "Nagy Béla - 8234567890", "Tóth Cecília - 8345678901"), csv, errors))
            {
                // The only message is the one saying the error list was made. The other people's
                // lines still go into the CSV, as 774 checks.
                Assert.Equal(1, JelenletiAtforgatoSOLMELOR.JelenletiAtforgatoBFBform(""));
                Assert.Equal(new[] { "A hibalista elkészült. " }, user.Messages);
            }
            var lines = File.ReadAllLines(csv);
            Assert.Equal(new[] {
                // With a shift the worked time and the overtime columns; without one the time is overtime base.
                "8123456789;2023.03.01;8:00;0:00;0:00;1:00;1:00;;;;;0:30;;;", "8123456789;2023.03.04;;0:00;0:00;;4:00;;;;;;;;",
                // Leave and home office take the day's hours of the person's shift (7.5 hours: 7:30).
                "8234567890;2023.03.02;0:00;7:30;;;;;;;;;;;", "8234567890;2023.03.03;0:00;;8:00;;;;;;;;;;", "8234567890;2023.03.06;0:00;;;;;;;;;;;7:30;",
                // Without a shift the day's hours are 0:00.
                "8345678901;2023.03.02;0:00;0:00;;;;;;;;;;;" },
                new[] { 1, 4, 7, 8, 10, 12 }.Select(i => lines[i]));
            Assert.Equal(17, lines.Length);
            using (var wb = new XLWorkbook(errors))
            {
                var ws = wb.Worksheet("Eredmény lista");
                // The error sheet has a header row and one row per unknown id, here just
                // 8999999999.
                Assert.Equal(new[] { "Azonosító", "Hiba", "8999999999", "Az adott azonosító nem szerepel a törzsben" }, Row(ws, 1).Concat(Row(ws, 2)));
                Assert.Equal(2, ws.LastRowUsed().RowNumber());
            }
        }
    }
}

/*
 * Exercises the ExcelHelper library's workbook writers and readers end to end. Each test builds a
 * DataTable or a small workbook in a per-process temporary folder, runs a helper that saves,
 * formats, totals or reads the file, then reopens the result with ClosedXML and checks cell text,
 * formulas, styles and layout. Table supplies a fixed four-column list whose sums (10 pieces,
 * 1344.5) recur in the total-row checks, and Book writes address/value pairs so that text such as
 * "01" stays text. Tmp has to come before any file is written, since it creates the folder and
 * clears an earlier file; Dispose removes the folder after each test. The last class reads the
 * open month through a database function set up with SqlServerFixture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelHelper;
using Xunit;
using static Bridario.Tests.TestSupport;
using EH = ExcelHelper.ExcelHelper;

namespace Bridario.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never overlap with other
    /// classes in SqlServerFixture.Serial, such as the database tests further down.
    /// </summary>
    [Collection(SqlServerFixture.Serial)]
    public class ExcelHelperTests : IDisposable
    {
        /// <summary>
        /// One folder per test process, keyed by its process id, so two runs on the same machine
        /// never write into the same files; it is static and shared by every test in the class.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "bridario-excel-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        /// <summary>
        /// One entry per column of Table, in column order: the two empty strings name no format for
        /// Név and Dátum, while EzresEgesz and EzresTort go to Darab and Összeg. The assertions
        /// find these as built-in number formats 3 and 4.
        /// </summary>
        static readonly List<string> Formats = new List<string> { "", "", "EzresEgesz", "EzresTort" };

        /// <summary>
        /// Returns a fresh path inside Dir. The folder is created on demand because Dispose deletes
        /// it after every test, and any earlier file of the same name is removed so each helper
        /// starts from a missing file.
        /// </summary>
        static string Tmp(string name)
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, name);
            File.Delete(path);
            return path;
        }

        /// <summary>
        /// xUnit makes a new instance for every test and calls Dispose after it, so the whole
        /// temporary folder goes away after each test.
        /// </summary>
        public void Dispose() { if (Directory.Exists(Dir)) Directory.Delete(Dir, true); }

        /// <summary>
        /// Builds the same four-column list every time: a text name, a date, an int and a decimal.
        /// The second row has DBNull for its date to cover empty cells. The totals asserted
        /// elsewhere come from these rows: Darab 2 + 3 + 5 = 10, Összeg 1234.5 + 100 + 10 = 1344.5.
        /// </summary>
        static DataTable Table(string name)
        {
            var dt = new DataTable(name);
            dt.Columns.Add("Név");
            dt.Columns.Add("Dátum", typeof(DateTime));
            dt.Columns.Add("Darab", typeof(int));
            dt.Columns.Add("Összeg", typeof(decimal));
            dt.Rows.Add("Kiss Anna", new DateTime(2024, 3, 15), 2, 1234.5m);
            dt.Rows.Add("Nagy Béla", DBNull.Value, 3, 100m);
            dt.Rows.Add("Tóth Cecília", new DateTime(2024, 4, 1), 5, 10m);
            return dt;
        }

        // A made-up workbook as a spreadsheet program saves it: address, value pairs (text stays text).
        static string Book(string name, params object[] cells)
        {
            string path = Tmp(name);
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Munka1");
                // cells alternates address and value, so the loop steps by two and an odd count
                // would index past the end. Strings go through SetValue so that a value such as
                // "01" is kept as text; anything else is assigned to Value and stored as a number
                // or date.
                for (int i = 0; i < cells.Length; i += 2)
                    if (cells[i + 1] is string s) ws.Cell((string)cells[i]).SetValue(s); else ws.Cell((string)cells[i]).Value = cells[i + 1];
                wb.SaveAs(path);
            }
            return path;
        }

        static string S(IXLWorksheet ws, string address) => ws.Cell(address).GetString();
        /// <summary>
        /// Column names in table order, so a read-back header can be compared as one array.
        /// </summary>
        static string[] Cols(DataTable dt) => dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();

        [Fact]
        public void SaveAndAddDataSetWriteSheetsThatOpenAgain()
        {
            string path = Tmp("lista.xlsx");
            // Two tables go into one new file, and Hungarian passes the call's result through,
            // where 1 means success. The second sheet name loses its / and ?, which workbook sheet
            // names may not contain, and the name check below finds Másodiklap.
            Assert.Equal(1, Hungarian(() => new EH().SaveDataSetAsExcel(new[] { Table("Első"), Table("Második/lap?") }, path)));
            var csed = Table("CSED");
            // A time of day on the first row makes the CSED sheet show date and time together,
            // 2024-03-15 - 14:30.
            csed.Rows[0][1] = new DateTime(2024, 3, 15, 14, 30, 0);
            // With these arguments the file keeps its two saved sheets and gains CSED as the
            // third. The assertions find a SUM total under column C and the EzresTort format on
            // column D.
            new EH().AddDataSetToExcel(csed, path, false, null, 2, 3, Formats, true);

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal(new[] { "Első", "Másodiklap", "CSED" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet(2);
                Assert.Equal("Név", S(ws, "A1"));
                Assert.True(ws.Cell("A1").Style.Font.Bold);
                // GetString gives the second sheet's first date as 2024-03-15, with no time part.
                Assert.Equal("2024-03-15", S(ws, "B2"));
                Assert.Equal(1234.5, ws.Cell("D2").GetDouble());
                // C4 is the last data row (header on 1, data on 2 to 4), and it carries a thin
                // bottom border.
                Assert.Equal(XLBorderStyleValues.Thin, ws.Cell("C4").Style.Border.BottomBorder);
                ws = wb.Worksheet("CSED");
                // Built-in format 4 is #,##0.00, the one EzresTort asks for on the Összeg column.
                Assert.Equal(4, ws.Cell("D2").Style.NumberFormat.NumberFormatId);
                Assert.Equal("2024-03-15 - 14:30", S(ws, "B2"));
                // The total row sums from row 1 (the header) to the last data row.
                Assert.Equal("SUM(C1:C4)", ws.Cell("C5").FormulaA1);
                // The header text in C1 adds nothing to the SUM, so the total is 2 + 3 + 5 = 10.
                Assert.Equal(10.0, ws.Cell("C5").GetDouble());
            }
        }

        [Fact]
        public void HeaderTotalAndCountRowsAsTheListsAskForThem()
        {
            // As KATAsegedlet and FizetesiJegyzekEllenorzo do it: save, format, sum, count.
            string path = Tmp("kata.xlsx");
            // SaveDataSetAsExcel returns 1 when the file was written. Every later step reopens
            // this same file by path, so the order matters: the header is pushed down first, then
            // the total and count rows are placed under the last data row.
            Assert.Equal(1, new EH().SaveDataSetAsExcel(Table("KATA"), path, true));
            // Three title rows, one of them empty, go above the list. The header moves from row 1
            // to row 4 and the data to rows 5 to 7, and the first title is merged across the
            // table's four columns, A1:D1.
            Assert.Equal(1, EH.FejlecFormaz(path, "KATA", Formats, new List<string> { "Cím", "", "Cég" }, 1, new List<int> { 2 }));
            // With 2, 3 and first row 5, the total lands on row 8. It is labelled Mindösszesen in
            // A8, with SUM(C5:C7) in C8 and D8 = 1234.5 + 100 + 10 = 1344.5.
            Assert.Equal(1, EH.OsszegSor(path, 2, 3, 5, "KATA", Formats, "Mindösszesen"));
            // The count row follows on row 9, and C9 counts the three data rows, giving 3.
            Assert.Equal(1, EH.COUNTfunction(path, 2, 3, 5, "KATA", Formats, "Tétel összesen", true));
            // A sheet name that is not in the workbook makes OsszegSor return -1.
            Assert.Equal(-1, EH.OsszegSor(path, 2, 3, 5, "Nincs ilyen"));

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("KATA");
                Assert.Equal("Cím", S(ws, "A1"));
                Assert.True(ws.Range("A1:D1").IsMerged());
                Assert.Equal("Név", S(ws, "A4"));
                Assert.Equal(4, ws.Cell("D5").Style.NumberFormat.NumberFormatId);
                // D6 is the second data row, and it has the light blue fill (200, 238, 255); D5
                // above it is checked only for its number format.
                Assert.Equal(XLColor.FromArgb(200, 238, 255), ws.Cell("D6").Style.Fill.BackgroundColor);
                Assert.Equal("Mindösszesen", S(ws, "A8"));
                Assert.Equal("SUM(C5:C7)", ws.Cell("C8").FormulaA1);
                Assert.Equal(1344.5, ws.Cell("D8").GetDouble());
                Assert.Equal(3.0, ws.Cell("C9").GetDouble());
                // The panes are split below row 4, so the header stays in view while the list
                // scrolls.
                Assert.Equal(4, ws.SheetView.SplitRow);
            }
        }

        [Fact]
        public void SumIfPutsItsFormulaIntoTheResultCell()
        {
            string path = Book("sumif.xlsx", "G2", "01", "I2", 10, "G3", "02", "I3", 20, "G4", "01", "I4", 5, "C11", 99);
            // Column letters may be lower case: resColName "c" puts the formula into C11. The
            // condition "01" matches G2 and G4.
            var p = new EH.sumIFParams { ifColName = "G", firstIfRow = 2, lastIfRow = 4, sumColName = "I", firstSumRow = 2, lastSumRow = 4, resColName = "c", resRowNum = 11, condition = "01" };
            Assert.Equal(1, p.SumIf(path));
            p.resRowNum = 12;
            // Row 12 has no result cell in this workbook, so SumIf returns -1, and the file still
            // holds the first formula afterwards.
            Assert.Equal(-1, p.SumIf(path));

            using (var wb = new XLWorkbook(path))
            {
                // The code column is anchored with $ and the condition is quoted, so it is
                // compared with the text codes rather than with a number.
                Assert.Equal("SUMIF($G2:$G4,\"01\",I2:I4)", wb.Worksheet(1).Cell("C11").FormulaA1);
                // Rows 2 and 4 match "01", so the sum is 10 + 5 = 15; the 20 on row 3 is left out.
                Assert.Equal(15.0, wb.Worksheet(1).Cell("C11").GetDouble());
            }
        }

        [Fact]
        public void BerAndTbHeadersAreApplied()
        {
            string path = Tmp("szamfbeall.xlsx");
            new EH().SaveDataSetAsExcel(Table("Szakszervezetek"), path);
            // The company name goes in A1 and the title in A2, merged over the four table columns.
            // The header moves to row 3 in bold, and the second column ends up hidden.
            Assert.Equal(1, BERExcelFormaz.SzamfBeallitasokFejlecFormaz(path, true, "Minta Kft.", "Szakszervezetek listája", "Szakszervezetek"));
            string baleset = Tmp("baleset.xlsx");
            new EH().SaveDataSetAsExcel(Table("Baleseti jegyzék"), baleset);
            // The accident list gets a 16-point title joining the title and the year, "Baleseti
            // jegyzék 2024", and a group caption in E2.
            Assert.Equal(1, TBExcelFormaz.TPBalesetiJegyzekFejlec(baleset, "Minta Kft.", "2024", "Baleseti jegyzék"));
            string penztar = Tmp("penztar.xlsx");
            var naplo = new DataTable("Napló");
            // Fifteen int columns named A to O, each defaulting to 0, so a row given only three
            // values fills the other twelve with 0.
            foreach (var c in "ABCDEFGHIJKLMNO") naplo.Columns.Add(c.ToString(), typeof(int)).DefaultValue = 0;
            // Column C holds 100 and 10, which the journal's total row adds up to 110.
            naplo.Rows.Add(1, 0, 100); naplo.Rows.Add(2, 0, 10);
            new EH().SaveDataSetAsExcel(naplo, penztar);
            var reszlet = new DataTable();
            // Every payee column defaults to the text "0", so the row below sets only date, name,
            // TAJ number and one amount.
            foreach (var c in "Erteknap Nev TAJszam tappenz kozeg gyap baleset csed gyed tpharmad".Split(' ')) reszlet.Columns.Add(c).DefaultValue = "0";
            reszlet.Rows.Add("2024.03.05", "Kiss Anna", "123456789", "1000");
            // The journal header fills the rows above the table and its total lands on row 7. The
            // payee details from reszlet follow below, with the name on row 11.
            new TBExcelFormaz().SegelyPenztarFejlec(penztar, "", "Minta Kft.", "2024. március", reszlet);
            // A month with no payments: the journal holds only its header and no payee details.
            string ures = Tmp("ures.xlsx");
            // Clone copies the columns but no rows, so both the journal and the payee table passed
            // on the next line are empty.
            new EH().SaveDataSetAsExcel(naplo.Clone(), ures);
            new TBExcelFormaz().SegelyPenztarFejlec(ures, "", "Minta Kft.", "2024. április", reszlet.Clone());

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Minta Kft.", S(ws, "A1"));
                Assert.Equal("Szakszervezetek listája", S(ws, "A2"));
                Assert.True(ws.Range("A2:D2").IsMerged());
                Assert.True(ws.Cell("A3").Style.Font.Bold);
                Assert.True(ws.Column(2).IsHidden);
            }
            using (var wb = new XLWorkbook(baleset))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Baleseti jegyzék 2024", S(ws, "A1"));
                Assert.Equal(16.0, ws.Cell("A1").Style.Font.FontSize);
                Assert.Equal("Baleseti keresőképtelenség", S(ws, "E2"));
            }
            using (var wb = new XLWorkbook(penztar))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Kifizetőhely neve: Minta Kft.", S(ws, "A2"));
                Assert.Equal("Összesen:", S(ws, "A7"));
                // 100 + 10 from column C of the two journal rows.
                Assert.Equal(110.0, ws.Cell("C7").GetDouble());
                Assert.Equal("Kiss Anna", S(ws, "B11"));
                // Panes split below row 4, as on the KATA list.
                Assert.Equal(4, ws.SheetView.SplitRow);
            }
            using (var wb = new XLWorkbook(ures))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Összesen:", S(ws, "A5"));
                Assert.Equal("Összesen:", S(ws, "A8"));
                // Both totals are 0, not a SUM back over their own cells.
                Assert.Equal("0", ws.Cell("C5").FormulaA1);
                Assert.Equal("0", ws.Cell("C8").FormulaA1);
                Assert.Equal(0.0, ws.Cell("C8").GetDouble());
            }
        }

        [Fact]
        public void TPegyszeriFejlecThroughItsOwnDomainAsTheListDoes()
        {
            string path = Tmp("egyszeri.xlsx");
            var fej = new DataTable();
            fej.Columns.Add("oszlA"); fej.Columns.Add("oszlB");
            fej.Rows.Add("ADATSZOLGÁLTATÁS - csecsemőgondozási díj", "");
            for (int i = 2; i <= 9; i++) fej.Rows.Add("Címke " + i, "Érték " + i);
            // CreateDomain makes a separate application domain, and both objects are created
            // inside it through CreateInstanceAndUnwrap, the way the list calls them. The finally
            // unloads the domain even when a call inside fails.
            var dom = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
            try
            {
                var eh = (EH)dom.CreateInstanceAndUnwrap(typeof(EH).Assembly.FullName, typeof(EH).FullName);
                var formaz = (TBExcelFormaz)dom.CreateInstanceAndUnwrap(typeof(TBExcelFormaz).Assembly.FullName, typeof(TBExcelFormaz).FullName);
                // AddDataSetToExcel with only a table and a path writes the CSED sheet that
                // TPegyszeriFejlec then finds by name.
                eh.AddDataSetToExcel(Table("CSED"), path);
                // fej supplies a title row and eight label/value rows. With 4 and Formats they end
                // up above the list, whose header then sits on row 11.
                Assert.Equal(1, formaz.TPegyszeriFejlec(path, "CSED", 4, fej, Formats));
            }
            finally { AppDomain.Unload(dom); }

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("CSED");
                Assert.True(ws.Range("A1:E1").IsMerged());
                Assert.Equal("Érték 9", S(ws, "C9"));
                // The 4 passed to TPegyszeriFejlec shows up as the text "4" in D10, just above the
                // header.
                Assert.Equal("4", S(ws, "D10"));
                Assert.Equal("Név", S(ws, "A11"));
                // Format 3 is #,##0, the EzresEgesz format, here on the Darab column of the first
                // data row.
                Assert.Equal(3, ws.Cell("C12").Style.NumberFormat.NumberFormatId);
            }
        }

        [Fact]
        public void ExcelDevexHelperWritesAndAddsFormattedSheets()
        {
            string path = Tmp("devex.xlsx");
            // Only the second and fourth formats are set, a date pattern for Dátum and #,##0.00
            // for Összeg. The titles end up above the header on row 4: A1 in 20-point type and row
            // 3 merged over A3:D3. The total row on row 8 carries 1344.5 under Összeg.
            var r = ExcelDevexHelper.DataSetToExcel(Table("Lista"), path, new List<int> { 1 }, 2, 3, new List<string> { "", "yyyy.mm.dd", "", "#,##0.00" },
                "Mindösszesen", new List<string> { "Cím", "Cég", "Alcím" }, true, 0, 0);
            // r.msg becomes the assertion message if the call fails.
            Assert.True(r.succes, r.msg);
            // overWriteFile: false adds the sheet to the existing file instead of replacing it, so
            // Lista stays.
            Assert.True(ExcelDevexHelper.DataSetToExcel(Table("Második"), path, overWriteFile: false).succes);
            // Adding Második a second time fails, with a message naming the sheet.
            Assert.Contains("Már létezik sheet ilyen névvel (Második)", ExcelDevexHelper.DataSetToExcel(Table("Második"), path, overWriteFile: false).msg);

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("Lista");
                Assert.Equal(20.0, ws.Cell("A1").Style.Font.FontSize);
                Assert.True(ws.Range("A3:D3").IsMerged());
                Assert.Equal("Név", S(ws, "A4"));
                // The date comes back as a real date value here, not as text.
                Assert.Equal(new DateTime(2024, 3, 15), ws.Cell("B5").GetDateTime());
                Assert.Equal("Mindösszesen", S(ws, "A8"));
                Assert.Equal(1344.5, ws.Cell("D8").GetDouble());
                Assert.Equal("Kiss Anna", S(wb.Worksheet("Második"), "A2"));
            }
        }

        [Fact]
        public void LedolgFejlecNapokGivesTheDayColumnsADateFormat()
        {
            // Two plain numeric cells in I1 and AM1 of the first row; LedolgFejlecNapok gives them
            // a date format.
            string path = Book("napok.xlsx", "I1", 45352, "AM1", 45382);
            Assert.True(BERxlsDevex.LedolgFejlecNapok(path).succes);
            // Tmp only returns a path and deletes any file there, so this file does not exist and
            // the call reports failure instead of throwing.
            Assert.False(BERxlsDevex.LedolgFejlecNapok(Tmp("nincs.xlsx")).succes);
            using (var wb = new XLWorkbook(path))
                Assert.Equal("[$-x-sysdate]dddd, mmmm dd, yyyy", wb.Worksheet(1).Cell("AM1").Style.NumberFormat.Format);
        }

        [Fact]
        public void InsuranceSheetWriterAddsTheEmployerSheetAndBanners()
        {
            string path = Book("tphavi.xlsx", "A1", "Név");
            var fej = new DataTable();
            // Text columns for the employer's identity and address; the CAdosz value is what F8
            // shows later.
            foreach (var c in "BejelentesDatuma GyujtesDatuma CAdosz Cegneve COrszag CIrsz CHely CUtca CKozterJelleg CHazszam CLph CEmAjt".Split(' ')) fej.Columns.Add(c);
            var pairs = "CSED GYED StudentGYED FosterParentGYED AdoptionFee Sickpay UBDecSickpay SevenCodeSickpay GYAP AccidentalSickpay PaymentOfficeExpenses PostalCharges".Split(' ');
            // Each benefit name gives a MAKTotal and a KorrTotal column, followed by the single
            // MAK columns. All of them are int with default 0, so the row only needs the values
            // under test.
            foreach (var c in pairs.SelectMany(x => new[] { "MAKTotal" + x, "KorrTotal" + x }).Concat(("MAKTotalInsuredEmployees MAKTotalHealthInsExpenses MAKTotalSickpayContribution " +
                "MAKTotalJANInterest MAKGYESGYETDeductedFromGYED MAKGYESGYETDeductedFromCSED MAKGYESGYETDeductedFromSickpay MAKGYESGYETDeductedFromAccSickpay MAKAmountAllocated").Split(' ')))
                fej.Columns.Add(c, typeof(int)).DefaultValue = 0;
            var row = fej.Rows.Add();
            // MAKTotalCSED 100000 and KorrTotalCSED -2500 give the 97500 checked in M22, and the
            // negative values bring up the "nem lehet negatív" text checked in A42.
            row["CAdosz"] = "12345678-2-42"; row["MAKTotalCSED"] = 100000; row["KorrTotalCSED"] = -2500; row["MAKAmountAllocated"] = -1;

            // TPhaviCeges adds the employer sheet in front of Munka1 and reports success together
            // with a message that is shown if it fails.
            var rc = InsuranceSheetWriter.TPhaviCeges(path, fej, 2024, 3);
            Assert.True(rc.succes, rc.msg);
            Assert.True(InsuranceSheetWriter.TPhaviCegFejlecUzenet(path).succes);
            Assert.True(InsuranceSheetWriter.TPhaviDolgFejlecUzenet(path).succes);
            // With DBNull in an int column, TPhaviCeges reports failure. The checks below still
            // find the first run's sheet and both banners, so the failed run did not overwrite the
            // saved file.
            row["MAKTotalCSED"] = DBNull.Value;
            Assert.False(InsuranceSheetWriter.TPhaviCeges(path, fej, 2024, 3).succes);

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal(new[] { "Foglalkoztató adatai", "Munka1" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet(1);
                // Two banners, each pushing the layout down one row.
                Assert.Equal("Kérem javítsa a Hibalista fülön felsorolt hibákat!", S(ws, "A1"));
                Assert.Equal("Kérem javítsa a Foglalkoztató adatai fülön felsorolt hibákat!", S(ws, "A2"));
                Assert.Equal("12345678-2-42", S(ws, "F8"));
                Assert.Equal(XLColor.LightCoral, ws.Cell("C11").Style.Fill.BackgroundColor);
                // M22 = 100000 + (-2500) = 97500, the two CSED columns together.
                Assert.Equal(97500.0, ws.Cell("M22").GetDouble());
                Assert.StartsWith("A 2.3.20. mező értéke nem lehet negatív.", S(ws, "A42"));
            }
        }

        [Fact]
        public void SaveAndOpenDialogsActOnTheFileChosen()
        {
            string saved = Tmp("mentett.xlsx");
            string input = Book("megnyit.xlsx", "A1", "Kód", "B1", "Érték", "C1", "Összeg", "A2", "x", "C2", 2, "A3", "y", "B3", 3, "C3", 4);
            // User answers the file dialogs of the calls below, one answer per dialog in this
            // order: the save path, the file to open, null for a cancelled dialog, and the file
            // the list form reads. Messages collects anything shown to the user, which must stay
            // empty.
            using (var user = new User(saved, input, null, input))
            {
                // The file lands at the path the dialog returns, not at lista.xlsx, as the check
                // after the using block shows.
                Assert.True(EH.SaveExcelFile(Table("Mentés"), "lista.xlsx"));
                Assert.True(EH.OpenExcelFile(out DataTable dt));
                // The cancelled dialog makes OpenExcelFile return false and set the path to an
                // empty string.
                Assert.False(EH.OpenExcelFile(out string none));
                // The list form: one sheet read three times; names seen before get their column letters.
                var tables = EH.FillDataFromXls(new List<EH.XlsData> { new EH.XlsData("Egyenes"), new EH.XlsData("Újra"), new EH.XlsData("Forgatott", rotate: true) });

                Assert.Empty(user.Messages);
                // Row 3 of the input comes back as text: y, 3, 4.
                Assert.Equal(new object[] { "y", "3", "4" }, dt.Rows[1].ItemArray);
                Assert.Equal("", none);
                Assert.Equal(new[] { "Kód", "Érték", "Összeg" }, Cols(tables[0]));
                // A cell left out of the row leaves its column empty; the others stay in theirs.
                Assert.Equal(new object[] { "x", "", "2" }, tables[0].Rows[0].ItemArray);
                // The second read of the same sheet appends each column's letter to its name,
                // since the first table already used those names.
                Assert.Equal(new[] { "Kód_A", "Érték_B", "Összeg_C" }, Cols(tables[1]));
                // Rotated, each row of the sheet becomes a column named by its first cell, x and
                // y.
                Assert.Equal(new[] { "x", "y" }, Cols(tables[2]));
                // The second row of the rotated table holds the Összeg values, 2 from row 2 and 4
                // from row 3.
                Assert.Equal(new object[] { "2", "4" }, tables[2].Rows[1].ItemArray);
            }
            // The save dialog's answer decided where the file went; row 4 is the third data row
            // under the header.
            using (var wb = new XLWorkbook(saved)) Assert.Equal("Tóth Cecília", S(wb.Worksheet("Mentés"), "A4"));
        }

        [Fact]
        public void FillDataFromXlsReadsTheSheetBack()
        {
            string path = Book("beolvas.xlsx", "A1", "Név", "B1", "Kód", "C1", "Összeg", "A2", "Kiss Anna", "C2", 1234.5, "A3", "Nagy Béla", "B3", "X1", "C3", 7);
            // Header on row 1, and true keeps each cell under its own column, so B2, which was
            // never written, becomes an empty string.
            var dt = EH.FillDataFromXls(path, 1, true);
            Assert.Equal(new[] { "Név", "Kód", "Összeg" }, Cols(dt));
            Assert.Equal(new object[] { "Kiss Anna", "", "1234.5" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Nagy Béla", "X1", "7" }, dt.Rows[1].ItemArray);
            // Without shifting, a missing cell moves the rest of its row left.
            Assert.Equal(new object[] { "Kiss Anna", "1234.5", DBNull.Value }, EH.FillDataFromXls(path, 1, false).Rows[0].ItemArray);

            // The header on row 10, and an empty row 12 between the data rows.
            path = Book("tizedik.xlsx", "A10", "Név", "B10", "Kód", "A11", "Kiss Anna", "B11", "K1", "A13", "Nagy Béla", "B13", "K2");
            // Row 3 is left empty between the two data rows.
            string lyukas = Book("lyukas.xlsx", "A1", "Név", "A2", "Kiss Anna", "A4", "Nagy Béla");
            DataTable fromSheet;
            using (var user = new User())
            using (var doc = SpreadsheetDocument.Open(lyukas, false))
            {
                // The header is found on row 10 and the empty row 12 is skipped, so the second
                // data row is the one from row 13.
                dt = EH.FillDataFromXls(path, 10, true);
                // Reads the first worksheet of a package opened read-only; it also skips the empty
                // row 3, as the check on Rows[1] shows.
                fromSheet = EH.FillDataFromWorksheet(doc.WorkbookPart, doc.WorkbookPart.WorksheetParts.First().Worksheet);
                // Neither read raised a message box.
                Assert.Empty(user.Messages);
            }
            Assert.Equal(new[] { "Név", "Kód" }, Cols(dt));
            Assert.Equal(new object[] { "Nagy Béla", "K2" }, dt.Rows[1].ItemArray);
            Assert.Equal("Nagy Béla", fromSheet.Rows[1][0]);
        }

        [Fact]
        public void FillTwoDataFromXlsReadsFromTheThirdRowUnderTheHeader()
        {
            // As JelenletiAtforgato reads an attendance sheet with its header on row 4.
            string path = Book("jelenlet.xlsx", "A4", "Név", "B4", "1", "C4", "2", "A5", "nem olvassa",
                "A7", "Kiss Anna", "C7", "8", "A8", "Nagy Béla", "B8", "4", "C8", "6", "A10", "Tóth Cecília", "C10", "5");
            Tuple<DataTable, List<string>> res;
            // Row 9 is empty.
            using (new User()) res = EH.FillTwoDataFromXls(path, 4);
            // Item2 is the header as read from row 4 and Item1 the data. Rows 5 and 6 are passed
            // over and reading starts at row 7. The empty row 9 does not end it, so row 10 gives
            // the third data row.
            Assert.Equal(new[] { "Név", "1", "2" }, res.Item2);
            // C7 is set but B7 is not, so the missing day becomes an empty string in its own
            // column.
            Assert.Equal(new object[] { "Kiss Anna", "", "8" }, res.Item1.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Nagy Béla", "4", "6" }, res.Item1.Rows[1].ItemArray);
            Assert.Equal(new object[] { "Tóth Cecília", "", "5" }, res.Item1.Rows[2].ItemArray);
        }

        [Theory]
        [InlineData(0u, "A")]
        [InlineData(26u, "AA")]
        [InlineData(702u, "AAA")]
        public void ColumnLettersFromZeroBasedIndexes(uint index, string letters)
        {
            // Zero-based: 0 is A, 26 is the first two-letter reference AA, and 702 = 26 + 26 × 26
            // is the first three-letter one, AAA.
            Assert.Equal(letters, EH.GetCellReference(index).Value);
        }

        [Fact]
        public void CellLookupsByReference()
        {
            Cell C(string r) => new Cell { CellReference = r };
            // Row 3 has cells only in A, C and F, so B, D and E are missing.
            var ws = new Worksheet(new SheetData(new Row(C("A3"), C("C3"), C("F3")) { RowIndex = 3 }));
            // Letters match regardless of case: "c" finds the second cell, C3.
            Assert.Same(ws.Descendants<Cell>().ElementAt(1), EH.GetCell(ws, "c", 3));
            Assert.Null(EH.GetCell(ws, "B", 3));
            // The numeric overload counts columns from zero, so 1 is B, which is missing.
            Assert.Null(EH.GetCell(ws, 1, 3));
            // A missing cell is made in its place among the others.
            Assert.Equal("D3", EH.GetCell(ws, 3, 3, true).CellReference.Value);
            // B3 goes between A3 and C3 the same way, so the row's cells stay in column order.
            Assert.Equal("B3", EH.GetCell(ws, 1, 3, true).CellReference.Value);
            Assert.Equal(new[] { "A3", "B3", "C3", "D3", "F3" }, ws.Descendants<Cell>().Select(c => c.CellReference.Value));
            // Row 4 does not exist at all, and asking for a cell in it throws instead of returning
            // null.
            Assert.Throws<InvalidOperationException>(() => EH.GetCell(ws, "A", 4));
        }

        [Fact]
        public void NumbersStayAsWrittenAndDatesReadInTheUsersCulture()
        {
            // Column A holds a date, B a time on 1899-12-30 so that only the time part counts, C a
            // number and D a text with leading zeros.
            string path = Book("datumok.xlsx", "A1", "Dátum", "B1", "Idő", "C1", "Összeg", "D1", "Szöveg",
                "A2", new DateTime(2024, 3, 15), "B2", new DateTime(1899, 12, 30, 12, 0, 0), "C2", 1234.5, "D2", "0012");
            using (var wb = new XLWorkbook(path))
            {
                // Built-in formats 14 (short date) and 20 (short time).
                wb.Worksheet(1).Cell("A2").Style.NumberFormat.NumberFormatId = 14;
                wb.Worksheet(1).Cell("B2").Style.NumberFormat.NumberFormatId = 20;
                // Saving puts the new style ids into the file that FillDataFromXls reads.
                wb.Save();
            }
            // Read under Hungarian, the date and time come back in that culture's short forms; the
            // expected values are built in the same culture.
            var row = Hungarian(() => EH.FillDataFromXls(path, 1, true)).Rows[0];
            Assert.Equal(Hungarian(() => new DateTime(2024, 3, 15).ToShortDateString()), row[0]);
            // The expected time uses an unrelated date, since only ToShortTimeString's 12:00 part
            // is compared.
            Assert.Equal(Hungarian(() => new DateTime(2024, 1, 1, 12, 0, 0).ToShortTimeString()), row[1]);
            // The number keeps a dot as decimal separator even under Hungarian, and the text 0012
            // keeps its leading zeros.
            Assert.Equal("1234.5", row[2]);
            Assert.Equal("0012", row[3]);
        }

        [Fact]
        public void ColumnWidthsCountSeparatorsAndTheLongestHeaderWord()
        {
            // Each cell carries a value and a style index: style 2 on the header row, styles 3, 7
            // and 8 on the data.
            Cell C(string v, uint style) => new Cell { CellValue = new CellValue(v), StyleIndex = style };
            // The third column's longest header word, Megjegyzés, has 10 letters, so its width is
            // 10 + 2 = 12; the one-letter data under it counts for less.
            var data = new SheetData(
                new Row(C("Adóazonosító jel", 2), C("Összeg", 2), C("Megjegyzés", 2)),
                new Row(C("123456789", 3), C("123456789", 8), C("x", 3)),
                new Row(C("1", 3), C("123456789", 7), C("y", 3)));
            // Header: 12 letters + 2. Style 8: 9 digits + 2 separators + 3 decimals + 1. At least 10.
            Assert.Equal(new[] { 14, 15, 12 }, EH.GetMaxCharacterWidth(data).OrderBy(w => w.Key).Select(w => w.Value));
        }
    }
}

namespace Bridario.Tests
{
    /// <summary>BERExcelFormaz.CsoportosUtalFej reads the open month from the payroll database.</summary>
    [Collection(SqlServerFixture.Serial)]
    public class ExcelHelperDbTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// Shared by all tests of the class through IClassFixture; it runs the setup SQL and opens
        /// the connection.
        /// </summary>
        private readonly SqlServerFixture db;

        public ExcelHelperDbTests(SqlServerFixture db) { this.db = db; }

        [SqlFact]
        public void CsoportosUtalFejPutsMonthRunAndTitlesAboveTheList()
        {
            // The month function answers 3, the number CsoportosUtalFej writes into A1.
            db.Execute("create function dbo.ufn_GetActMonth() returns int as begin return 3 end");
            db.Open();
            // A unique name in the system temporary folder, because this class does not use Dir.
            // The file is deleted only if every assertion passes.
            string path = Path.Combine(Path.GetTempPath(), "utal" + Guid.NewGuid().ToString("N") + ".xlsx");
            var list = new System.Data.DataTable("Utalás");
            list.Columns.Add("Név");
            list.Rows.Add("Kiss Anna");
            new ExcelHelper.ExcelHelper().SaveDataSetAsExcel(list, path);

            // 2 is the run number shown in B1. The titles go on row 3 with Prémium in C3, and the
            // list's header moves to row 4.
            Assert.Equal(1, BERExcelFormaz.CsoportosUtalFej(path, 2, new List<string> { "Alapbér", "Prémium" }));

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Számfejtési hónap: 3", ws.Cell("A1").GetString());
                Assert.Equal("Számfejtés sorszáma: 2", ws.Cell("B1").GetString());
                Assert.Equal("Prémium", ws.Cell("C3").GetString());
                Assert.Equal("Név", ws.Cell("A4").GetString());
            }
            File.Delete(path);
        }
    }
}

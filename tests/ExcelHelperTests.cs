using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using ExcelHelper;
using Xunit;
using EH = ExcelHelper.ExcelHelper;

namespace Bridario.Tests
{
    public class ExcelHelperTests
    {
        static string Tmp(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "bridario-excel");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.Delete(path);
            return path;
        }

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

        // A made-up workbook as a user's spreadsheet program would save it (cells with references).
        static string Workbook(string name, Action<IXLWorksheet> fill)
        {
            string path = Tmp(name);
            using (var wb = new XLWorkbook()) { fill(wb.AddWorksheet("Munka1")); wb.SaveAs(path); }
            return path;
        }

        // Dialogs need an X display: without one, a private Xvfb is started, which ends when
        // this process, its last client, goes.
        static void EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
            int n = 90;
            while (File.Exists("/tmp/.X" + n + "-lock")) n++;
            System.Diagnostics.Process.Start("Xvfb", ":" + n + " -nolisten tcp -terminate");
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++) Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
        }

        // Answers this thread's file dialogs in turn from a timer: types each path and presses
        // Open/Save, or Cancel for null. Any other window (a message box) is closed and counted.
        sealed class DialogAnswers : IDisposable
        {
            readonly Queue<string> paths;
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            Form last;
            public int Others;

            public DialogAnswers(params string[] paths)
            {
                this.paths = new Queue<string>(paths);
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != last);
                    if (form == null) return;
                    var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (name == null || this.paths.Count == 0) { Others++; form.Close(); return; }
                    last = form;
                    string path = this.paths.Dequeue();
                    if (path != null) name.Text = path;
                    form.Controls.OfType<Button>().First(b => path == null ? b.Text == "Cancel" : b.Text == "Open" || b.Text == "Save").PerformClick();
                };
                timer.Start();
            }

            public void Dispose() => timer.Dispose();
        }

        [Fact]
        public void SaveDataSetAsExcelWritesEveryTableAsAFormattedSheet()
        {
            string path = Tmp("lista.xlsx");
            var other = Table("Második/lap?");
            Assert.Equal(1, new EH().SaveDataSetAsExcel(new[] { Table("Első"), other }, path));

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal(new[] { "Első", "Másodiklap" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet(2);
                Assert.Equal("Név", ws.Cell("A1").GetString());
                Assert.Equal("2024-03-15", ws.Cell("B2").GetString());
                Assert.Equal("", ws.Cell("B3").GetString());
                Assert.Equal(1234.5, ws.Cell("D2").GetDouble());
                Assert.True(ws.Cell("A1").Style.Font.Bold);
                Assert.Equal(XLBorderStyleValues.Thin, ws.Cell("C4").Style.Border.BottomBorder);
            }
        }

        [Fact]
        public void AddDataSetToExcelAddsASheetToTheFileThereIs()
        {
            string path = Tmp("hozzaad.xlsx");
            var eh = new EH();
            eh.AddDataSetToExcel(Table("Táppénz"), path);
            eh.AddDataSetToExcel(Table("CSED"), path, false, null, 2, 3, new List<string> { "", "", "EzresEgesz", "EzresTort" });

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal(new[] { "Táppénz", "CSED" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet("CSED");
                Assert.Equal(4, ws.Cell("D2").Style.NumberFormat.NumberFormatId);
                // The total row sums from row 1 (the header) to the last data row.
                Assert.Equal("SUM(C1:C4)", ws.Cell("C5").FormulaA1);
                Assert.Equal(10.0, ws.Cell("C5").GetDouble());
            }
        }

        [Fact]
        public void HeaderTotalAndCountRowsAsTheListsAskForThem()
        {
            // As KATAsegedlet and FizetesiJegyzekEllenorzo do it: save, format, sum, count.
            string path = Tmp("kata.xlsx");
            var dt = Table("KATA");
            var formats = new List<string> { "", "", "EzresEgesz", "EzresTort" };
            Assert.Equal(1, new EH().SaveDataSetAsExcel(dt, path, true));
            Assert.Equal(1, EH.FejlecFormaz(path, "KATA", formats, new List<string> { "Cím", "", "Cég" }, 1, new List<int> { 2 }));
            Assert.Equal(1, EH.OsszegSor(path, 2, 3, 5, "KATA", formats, "Mindösszesen"));
            Assert.Equal(1, EH.COUNTfunction(path, 2, 3, 5, "KATA", formats, "Tétel összesen", true));
            Assert.Equal(-1, EH.OsszegSor(path, 2, 3, 5, "Nincs ilyen"));

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("KATA");
                Assert.Equal("Cím", ws.Cell("A1").GetString());
                Assert.True(ws.Range("A1:D1").IsMerged());
                Assert.Equal("Név", ws.Cell("A4").GetString());
                Assert.Equal(XLBorderStyleValues.Thin, ws.Cell("D5").Style.Border.LeftBorder);
                Assert.Equal(4, ws.Cell("D5").Style.NumberFormat.NumberFormatId);
                Assert.Equal("Mindösszesen", ws.Cell("A8").GetString());
                Assert.Equal("SUM(C5:C7)", ws.Cell("C8").FormulaA1);
                Assert.Equal(1344.5, ws.Cell("D8").GetDouble());
                Assert.Equal("Tétel összesen", ws.Cell("A9").GetString());
                Assert.Equal(3.0, ws.Cell("C9").GetDouble());
                Assert.Equal(4, ws.SheetView.SplitRow);
                Assert.Equal(1, ws.SheetView.SplitColumn);
            }
        }

        [Fact]
        public void BerAndTbHeadersAreApplied()
        {
            // SzamfBeallitasokFejlecFormaz: company and list name above a styled header.
            string path = Tmp("szamfbeall.xlsx");
            new EH().SaveDataSetAsExcel(Table("Szakszervezetek"), path);
            Assert.Equal(1, BERExcelFormaz.SzamfBeallitasokFejlecFormaz(path, true, "Minta Kft.", "Szakszervezetek listája", "Szakszervezetek"));
            // TPBalesetiJegyzekFejlec: title and the incapacity heading above the header row.
            string balesetPath = Tmp("baleset.xlsx");
            new EH().SaveDataSetAsExcel(Table("Baleseti jegyzék"), balesetPath);
            Assert.Equal(1, TBExcelFormaz.TPBalesetiJegyzekFejlec(balesetPath, "Minta Kft.", "2024", "Baleseti jegyzék"));

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Minta Kft.", ws.Cell("A1").GetString());
                Assert.Equal("Szakszervezetek listája", ws.Cell("A2").GetString());
                Assert.True(ws.Range("A2:D2").IsMerged());
                Assert.Equal("Név", ws.Cell("A3").GetString());
                Assert.True(ws.Cell("A3").Style.Font.Bold);
                Assert.True(ws.Column(2).IsHidden);
            }
            using (var wb = new XLWorkbook(balesetPath))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Baleseti jegyzék 2024", ws.Cell("A1").GetString());
                Assert.Equal("Baleseti keresőképtelenség", ws.Cell("E2").GetString());
                Assert.Equal("Név", ws.Cell("A3").GetString());
                Assert.Equal(16.0, ws.Cell("A1").Style.Font.FontSize);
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
            var dom = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
            try
            {
                var eh = (EH)dom.CreateInstanceAndUnwrap(typeof(EH).Assembly.FullName, typeof(EH).FullName);
                var formaz = (TBExcelFormaz)dom.CreateInstanceAndUnwrap(typeof(TBExcelFormaz).Assembly.FullName, typeof(TBExcelFormaz).FullName);
                eh.AddDataSetToExcel(Table("CSED"), path);
                Assert.Equal(1, formaz.TPegyszeriFejlec(path, "CSED", 4, fej, new List<string> { "", "", "EzresEgesz", "EzresTort" }));
            }
            finally { AppDomain.Unload(dom); }

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("CSED");
                Assert.Equal("ADATSZOLGÁLTATÁS - csecsemőgondozási díj", ws.Cell("A1").GetString());
                Assert.True(ws.Range("A1:E1").IsMerged());
                Assert.Equal("Érték 9", ws.Cell("C9").GetString());
                Assert.Equal("4", ws.Cell("D10").GetString());
                Assert.Equal("Név", ws.Cell("A11").GetString());
                Assert.Equal(3, ws.Cell("C12").Style.NumberFormat.NumberFormatId);
            }
        }

        [Fact]
        public void SegelyPenztarFejlecLaysOutTheJournal()
        {
            string path = Tmp("penztar.xlsx");
            var napló = new DataTable("Segélyezési pénztárnapló");
            foreach (var c in "ABCDEFGHIJKLMNO") napló.Columns.Add(c.ToString(), typeof(int));
            napló.Rows.Add(1, 0, 100, 200, 0, 0, 0, 0, 0, 50, 0, 0, 0, 0, 0);
            napló.Rows.Add(2, 0, 10, 20, 0, 0, 0, 0, 0, 5, 0, 0, 0, 0, 0);
            new EH().SaveDataSetAsExcel(napló, path);
            var reszlet = new DataTable();
            foreach (var c in new[] { "Erteknap", "Nev", "TAJszam", "tappenz", "kozeg", "gyap", "baleset", "csed", "gyed", "tpharmad" }) reszlet.Columns.Add(c);
            reszlet.Rows.Add("2024.03.05", "Kiss Anna", "123456789", "1000", "0", "0", "0", "0", "0", "0");
            new TBExcelFormaz().SegelyPenztarFejlec(path, "", "Minta Kft.", "2024. március", reszlet);

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("Segélyezési pénztárnapló", ws.Cell("A1").GetString());
                Assert.Equal("Kifizetőhely neve: Minta Kft.", ws.Cell("A2").GetString());
                Assert.Equal("Összesen:", ws.Cell("A7").GetString());
                Assert.Equal(110.0, ws.Cell("C7").GetDouble());
                Assert.Equal("Kiss Anna", ws.Cell("B11").GetString());
                Assert.Equal(4, ws.SheetView.SplitRow);
            }
        }

        [Fact]
        public void ExcelDevexHelperWritesAndAddsFormattedSheets()
        {
            string path = Tmp("devex.xlsx");
            var r = ExcelDevexHelper.DataSetToExcel(Table("Lista"), path, new List<int> { 1 }, 2, 3, new List<string> { "", "yyyy.mm.dd", "", "#,##0.00" },
                "Mindösszesen", new List<string> { "Cím", "Cég", "Alcím" }, true, 0, 0);
            Assert.True(r.succes, r.msg);
            Assert.True(ExcelDevexHelper.DataSetToExcel(Table("Második"), path, overWriteFile: false).succes);
            var again = ExcelDevexHelper.DataSetToExcel(Table("Második"), path, overWriteFile: false);
            Assert.False(again.succes);
            Assert.Contains("Már létezik sheet ilyen névvel (Második)", again.msg);

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("Lista");
                Assert.Equal("Cím", ws.Cell("A1").GetString());
                Assert.Equal(20.0, ws.Cell("A1").Style.Font.FontSize);
                Assert.True(ws.Range("A3:D3").IsMerged());
                Assert.Equal("Név", ws.Cell("A4").GetString());
                Assert.Equal(new DateTime(2024, 3, 15), ws.Cell("B5").GetDateTime());
                Assert.Equal("Mindösszesen", ws.Cell("A8").GetString());
                Assert.Equal(10.0, ws.Cell("C8").GetDouble());
                Assert.Equal(1344.5, ws.Cell("D8").GetDouble());
                Assert.Equal(XLBorderStyleValues.Thin, ws.Cell("D7").Style.Border.RightBorder);
                Assert.Equal("Kiss Anna", wb.Worksheet("Második").Cell("A2").GetString());
            }
        }

        [Fact]
        public void LedolgFejlecNapokGivesTheDayColumnsADateFormat()
        {
            string path = Workbook("napok.xlsx", ws => { ws.Cell("I1").Value = 45352; ws.Cell("AM1").Value = 45382; });
            Assert.True(BERxlsDevex.LedolgFejlecNapok(path).succes);
            Assert.False(BERxlsDevex.LedolgFejlecNapok(Tmp("nincs.xlsx")).succes);
            using (var wb = new XLWorkbook(path))
                Assert.Equal("[$-x-sysdate]dddd, mmmm dd, yyyy", wb.Worksheet(1).Cell("AM1").Style.NumberFormat.Format);
        }

        [Fact]
        public void InsuranceSheetWriterAddsTheEmployerSheetAndBanners()
        {
            string path = Workbook("tphavi.xlsx", ws => { ws.Name = "Dolgozók"; ws.Cell("A1").SetValue("Név"); });
            var fej = new DataTable();
            foreach (var c in ("BejelentesDatuma GyujtesDatuma CAdosz Cegneve COrszag CIrsz CHely CUtca CKozterJelleg CHazszam CLph CEmAjt MAKTotalInsuredEmployees " +
                "MAKTotalCSED KorrTotalCSED MAKTotalGYED KorrTotalGYED MAKTotalStudentGYED KorrTotalStudentGYED MAKTotalFosterParentGYED KorrTotalFosterParentGYED " +
                "MAKTotalAdoptionFee KorrTotalAdoptionFee MAKTotalSickpay KorrTotalSickpay MAKTotalUBDecSickpay KorrTotalUBDecSickpay MAKTotalSevenCodeSickpay " +
                "KorrTotalSevenCodeSickpay MAKTotalGYAP KorrTotalGYAP MAKTotalAccidentalSickpay KorrTotalAccidentalSickpay MAKTotalPaymentOfficeExpenses " +
                "KorrTotalPaymentOfficeExpenses MAKTotalPostalCharges KorrTotalPostalCharges MAKTotalHealthInsExpenses MAKTotalSickpayContribution MAKTotalJANInterest " +
                "MAKGYESGYETDeductedFromGYED MAKGYESGYETDeductedFromCSED MAKGYESGYETDeductedFromSickpay MAKGYESGYETDeductedFromAccSickpay MAKAmountAllocated").Split(' '))
                if (c.StartsWith("MAK") || c.StartsWith("Korr")) fej.Columns.Add(c, typeof(int)).DefaultValue = 0; else fej.Columns.Add(c);
            var row = fej.NewRow();
            row["BejelentesDatuma"] = "2024.04.10"; row["CAdosz"] = "12345678-2-42"; row["Cegneve"] = "Minta Kft.";
            row["MAKTotalCSED"] = 100000; row["KorrTotalCSED"] = -2500; row["MAKAmountAllocated"] = -1;
            fej.Rows.Add(row);

            var rc = InsuranceSheetWriter.TPhaviCeges(path, fej, 2024, 3); Assert.True(rc.succes, rc.msg);
            Assert.True(InsuranceSheetWriter.TPhaviCegFejlecUzenet(path).succes);
            Assert.True(InsuranceSheetWriter.TPhaviDolgFejlecUzenet(path).succes);
            fej.Rows[0]["MAKTotalCSED"] = DBNull.Value;
            Assert.False(InsuranceSheetWriter.TPhaviCeges(path, fej, 2024, 3).succes);

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal(new[] { "Foglalkoztató adatai", "Dolgozók" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet(1);
                // Two banners, each pushing the layout down one row.
                Assert.Equal("Kérem javítsa a Hibalista fülön felsorolt hibákat!", ws.Cell("A1").GetString());
                Assert.Equal("Kérem javítsa a Foglalkoztató adatai fülön felsorolt hibákat!", ws.Cell("A2").GetString());
                Assert.Equal("2024. év 3. hó", ws.Cell("F3").GetString());
                Assert.Equal("12345678-2-42", ws.Cell("F8").GetString());
                Assert.Equal(XLColor.LightCoral, ws.Cell("C11").Style.Fill.BackgroundColor);
                Assert.Equal(97500.0, ws.Cell("M22").GetDouble());
                Assert.StartsWith("A 2.3.20. mező értéke nem lehet negatív.", ws.Cell("A42").GetString());
                Assert.Equal("Név", wb.Worksheet(2).Cell("A1").GetString());
            }
        }

        [Fact]
        public void SaveAndOpenDialogsActOnTheFileChosen()
        {
            EnsureDisplay();
            string saved = Tmp("mentett.xlsx");
            string input = Workbook("megnyit.xlsx", ws =>
            {
                ws.Cell("A1").SetValue("Kód"); ws.Cell("B1").SetValue("Érték"); ws.Cell("C1").SetValue("Összeg");
                ws.Cell("A2").SetValue("x"); ws.Cell("B2").Value = 1; ws.Cell("C2").Value = 2;
                ws.Cell("A3").SetValue("y"); ws.Cell("B3").Value = 3; ws.Cell("C3").Value = 4;
            });
            using (var answers = new DialogAnswers(saved, input, null, input))
            {
                Assert.True(EH.SaveExcelFile(Table("Mentés"), "lista.xlsx"));
                Assert.True(EH.OpenExcelFile(out DataTable dt));
                Assert.False(EH.OpenExcelFile(out string none));
                // The list form: one sheet read three times; names seen before get their column letters.
                var tables = EH.FillDataFromXls(new List<EH.XlsData> { new EH.XlsData("Egyenes"), new EH.XlsData("Újra"), new EH.XlsData("Forgatott", rotate: true) });

                Assert.Equal(0, answers.Others);
                Assert.Equal(new object[] { "y", "3", "4" }, dt.Rows[1].ItemArray);
                Assert.Equal("", none);
                Assert.Equal(new[] { "Kód", "Érték", "Összeg" }, tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "Kód_A", "Érték_B", "Összeg_C" }, tables[1].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "x", "y" }, tables[2].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "2", "4" }, tables[2].Rows[1].ItemArray);
            }
            using (var wb = new XLWorkbook(saved)) Assert.Equal("Tóth Cecília", wb.Worksheet("Mentés").Cell("A4").GetString());
        }

        [Fact]
        public void SumIfPutsItsFormulaIntoTheResultCell()
        {
            string path = Workbook("sumif.xlsx", ws =>
            {
                ws.Cell("G2").SetValue("01"); ws.Cell("I2").Value = 10;
                ws.Cell("G3").SetValue("02"); ws.Cell("I3").Value = 20;
                ws.Cell("G4").SetValue("01"); ws.Cell("I4").Value = 5;
                ws.Cell("C11").Value = 99;
            });
            var p = new EH.sumIFParams { ifColName = "G", firstIfRow = 2, lastIfRow = 4, sumColName = "I", firstSumRow = 2, lastSumRow = 4, resColName = "c", resRowNum = 11, condition = "01" };
            Assert.Equal(1, p.SumIf(path));
            p.resRowNum = 12;
            Assert.Equal(-1, p.SumIf(path));

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal("SUMIF($G2:$G4,\"01\",I2:I4)", wb.Worksheet(1).Cell("C11").FormulaA1);
                Assert.Equal(15.0, wb.Worksheet(1).Cell("C11").GetDouble());
            }
        }

        [Fact]
        public void FillDataFromXlsReadsTheSheetBack()
        {
            string path = Workbook("beolvas.xlsx", ws =>
            {
                ws.Cell("A1").SetValue("Név"); ws.Cell("B1").SetValue("Kód"); ws.Cell("C1").SetValue("Összeg");
                ws.Cell("A2").SetValue("Kiss Anna"); ws.Cell("C2").Value = 1234.5;
                ws.Cell("A3").SetValue("Nagy Béla"); ws.Cell("B3").SetValue("X1"); ws.Cell("C3").Value = 7;
            });
            var dt = EH.FillDataFromXls(path, 1, true);
            Assert.Equal(new[] { "Név", "Kód", "Összeg" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Kiss Anna", "", "1234.5" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Nagy Béla", "X1", "7" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void FillTwoDataFromXlsReadsFromTheThirdRowUnderTheHeader()
        {
            // As JelenletiAtforgato reads an attendance sheet with its header on row 4.
            string path = Workbook("jelenlet.xlsx", ws =>
            {
                ws.Cell("A4").SetValue("Név"); ws.Cell("B4").SetValue("1"); ws.Cell("C4").SetValue("2");
                ws.Cell("A5").SetValue("nem olvassa");
                ws.Cell("A7").SetValue("Kiss Anna"); ws.Cell("C7").SetValue("8");
                ws.Cell("A8").SetValue("Nagy Béla"); ws.Cell("B8").SetValue("4"); ws.Cell("C8").SetValue("6");
            });
            var res = EH.FillTwoDataFromXls(path, 4);
            Assert.Equal(new[] { "Név", "1", "2" }, res.Item2);
            Assert.Equal(2, res.Item1.Rows.Count);
            Assert.Equal(new object[] { "Kiss Anna", "", "8" }, res.Item1.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Nagy Béla", "4", "6" }, res.Item1.Rows[1].ItemArray);
        }
    }
}

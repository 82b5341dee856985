using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ClosedXML.Excel;
using Db.Model.Ceg;
using GlobalVars;
using LinqToDB;
using Utils.IdoadatAtforgato;
using Utils.TPlistak;
using Xunit;

namespace Bridario.Tests
{
    /// <summary>The payroll tables the list jobs read, with made-up rows (2023, March).</summary>
    public class UtilsListFixture : SqlServerFixture
    {
        const string Setup = @"create table Queue_Paramters (Id uniqueidentifier primary key, Paramter nvarchar(max))
GO
create table s_beallitasok (BeallitasNev varchar(100), BeallitasErtek varchar(max))
GO
create function dbo.ufn_GetConfig(@name varchar(100)) returns varchar(max) as begin return (select BeallitasErtek from s_beallitasok where BeallitasNev = @name) end
GO
create procedure dbo.scsp_SetConfig @name varchar(100), @value varchar(max) as
if exists (select 1 from s_beallitasok where BeallitasNev = @name) update s_beallitasok set BeallitasErtek = @value where BeallitasNev = @name
else insert into s_beallitasok (BeallitasNev, BeallitasErtek) values (@name, @value)
GO
create function dbo.ufn_GetActYear() returns int as begin return 2023 end
GO
create function dbo.ufn_GetActMonth() returns int as begin return 3 end
GO
create function dbo.ufn_GetActMonthEnd() returns datetime as begin return cast('20230331' as datetime) end
GO
create table t_cegadatok (Cegneve nvarchar(100), RoviditettCegnev nvarchar(50), CIrsz varchar(4), CHely nvarchar(50), CUtca nvarchar(50), CKozterJelleg nvarchar(20), CHazszam nvarchar(10), Adoszam varchar(13), KapcsolattartoNeve nvarchar(50), KapcsolattartoTel varchar(20))
GO
insert into t_cegadatok values (N'Minta Kft.', N'Minta', '1111', N'Budapest', N'Fő', N'utca', '1.', '12345676-2-42', N'Ügyintéző Éva', '+3611234567')
GO
create table t_torzs (Egyedijel int, Torzsszam varchar(10), CsaladiNev nvarchar(50), Utonev nvarchar(50), AdoazonositoJel varchar(10), Tajszam varchar(9), SzuletesiDatum datetime, Foglalkozas nvarchar(50), Belepes datetime, Kilepes datetime, PenztarKod varchar(5), SzervezetKod varchar(5))
GO
insert into t_torzs values (1, 'T001', N'Kiss', N'Anna', '8123456789', '123456788', '19850412', N'könyvelő', '20150201', null, 'P1', 'S1'),
 (2, 'T002', N'Nagy', N'Béla', '8234567890', '234567891', '19791103', N'raktáros', '20190615', null, 'P1', 'S2'),
 (3, 'T003', N'Tóth', N'Cecília', '8345678901', '345678902', '19910721', N'eladó', '20200301', null, 'P2', 'S2'),
 (4, 'T004', N'Szabó', N'Dénes', '8456789012', '456789013', '19880105', N'sofőr', '20230401', null, 'P2', 'S2')
GO
create table t_munkarendelozmeny (Egyedijel int, Datum datetime, VegeDatum datetime, MuszakokKod int)
GO
insert into t_munkarendelozmeny values (1, '20230101', null, 1), (2, '20220101', '20221231', 1), (2, '20230101', null, 2)
GO
create table s_muszakok (MuszakokKod int, Napioraszam decimal(5,2))
GO
insert into s_muszakok values (1, 8), (2, 7.5)
GO
create table t_08_01_04_KV (Kv_kod int, Kv_Adoszam varchar(13), Kv_neve nvarchar(100))
GO
insert into t_08_01_04_KV values (1, '87654321-1-41', N'Kata Bt.'), (2, '11223344-1-42', N'Egyéni Vállalkozó Ede')
GO
create table t_08_01_04_KV_Honap (Kv_kod int, Honap int, Fiz_adoalap decimal(15,0), Fiz_ado decimal(15,0), Modositott bit)
GO
insert into t_08_01_04_KV_Honap values (1, 3, 1200, 480, 0), (2, 3, 3500, 1400, 1), (2, 4, 0, 0, 0)
GO
create table t_fizjegyzek (Egyedijel int, Brutto int, Netto int)
GO
insert into t_fizjegyzek values (1, 412500, 274313), (2, 380000, 252700), (3, 300000, 199500), (4, 350000, 232750)
GO
create table t_egyedi (Egyedijel int)
GO
insert into t_egyedi values (1), (2), (3)
GO
create table s_penztarak (PenztarKod varchar(5), Nev nvarchar(50))
GO
insert into s_penztarak values ('P1', N'Központ'), ('P2', N'Győri telephely')
GO
create table s_szervezet (SzervezetKod varchar(5), Nev nvarchar(50))
GO
insert into s_szervezet values ('S1', N'Pénzügy'), ('S2', N'Logisztika')
GO
create table t_szabadsag (Egyedijel int, Tipus int, Szamitott decimal(6,2), Nap decimal(6,2), Ora decimal(6,2), KiadottNap decimal(6,2), KiadottOra decimal(6,2))
GO
insert into t_szabadsag values (1, 1, 25, 25, 200, 5, 40), (1, 5, 15, 15, 120, 2, 16), (2, 1, 28, 28, 210, 10, 75), (2, 3, 10, 10, 75, 10, 75), (3, 1, 15, 15, 120, 0, 0)
GO
create table t_ellatas (Egyedijel int, Jogcim nvarchar(4), Kezdete datetime, Vege datetime, NapiAlap decimal(12,2), NapiOsszeg decimal(12,2), Osszeg decimal(12,2), BalesetJelleg nvarchar(2), Leiras nvarchar(200))
GO
insert into t_ellatas values (1, 'TP', '20230110', '20230117', 15000, 9000, 72000, null, null),
 (2, 'BTP', '20230306', '20230315', 14000, 14000, 140000, N'ÜB', N'MV-2023/004'), (2, 'BTP', '20220912', '20220916', 13000, 13000, 65000, N'B', N'Létráról esés'),
 (3, 'CSED', '20230201', '20230731', 13500, 13500, 2065500, null, null), (1, 'GYED', '20230801', '20231231', 8800, 8800, 1337600, null, null)";

        public UtilsListFixture()
        {
            if (Server != null) Execute(Regex.Split(Setup, @"\r?\nGO\r?\n"));
        }
    }

    [Collection(SqlServerFixture.Serial)]
    public class UtilsListTests : IClassFixture<UtilsListFixture>, IDisposable
    {
        private readonly UtilsListFixture db;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lists-" + Guid.NewGuid().ToString("N"));

        public UtilsListTests(UtilsListFixture db)
        {
            this.db = db;
            Directory.CreateDirectory(dir);
            if (SqlServerFixture.Server != null) db.Open();
            Singletons.ResetVars(out _);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private string F(string name) => Path.Combine(dir, name);

        /// <summary>Does the payroll program's part: the parameters XML under a new Id, the Id to the job.</summary>
        private static int Call(Func<string, int> job, string xml = "<XML></XML>")
        {
            var id = Guid.NewGuid();
            Db.Utils.Connection.LinqCon.Insert(new QueueParamter { Id = id, Paramter = xml });
            return job(id.ToString());
        }

        /// <summary>
        /// Answers the dialogs this thread shows, in turn, as a user would: types the path into a file
        /// dialog and presses Open/Save (null: Cancel), clicks the folder through the folder dialog's tree
        /// and presses OK; a message box is read into Messages and closed.
        /// </summary>
        sealed class User : IDisposable
        {
            readonly Timer timer = new Timer { Interval = 100 };
            public readonly List<string> Messages = new List<string>();

            public User(params string[] answers)
            {
                var paths = new Queue<string>(answers);
                Form last = null;
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != last && !f.InvokeRequired);
                    if (form == null) return;
                    last = form;
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null) { Messages.Add((string)text.GetValue(form)); form.Close(); return; }
                    string path = paths.Count > 0 ? paths.Dequeue() : null;
                    var tree = form.Controls.OfType<TreeView>().FirstOrDefault();
                    if (path != null && tree != null)
                    {
                        TreeNode n = tree.Nodes[0].Nodes.Cast<TreeNode>().First(x => x.Text == "My Computer");
                        n.Expand();
                        n = n.Nodes.Cast<TreeNode>().First(x => "/".Equals(x.Tag));
                        foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            n.Expand();
                            n = n.Nodes.Cast<TreeNode>().First(x => x.Text == part);
                        }
                        tree.SelectedNode = n;
                    }
                    else if (path != null) form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    form.Controls.OfType<Button>().First(b => path == null ? b.Text == "Cancel" : b.Text == "Open" || b.Text == "Save" || b.Text == "OK").PerformClick();
                };
                timer.Start();
            }

            public void Dispose() => timer.Dispose();
        }

        private static string[] Row(IXLWorksheet ws, int row, int cols = 0) =>
            ws.Row(row).Cells(1, cols > 0 ? cols : ws.LastColumnUsed().ColumnNumber()).Select(c => c.HasFormula ? "=" + c.FormulaA1 : c.GetString()).ToArray();

        // J5
        [SqlFact]
        public void FizetesiJegyzekListHasTitleRowsTheMonthsPeopleAndTotals()
        {
            string xlsx = F("fj.xlsx");
            using (var user = new User())
            {
                Assert.Equal(1, Call(Utils.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzoListaExcel,
                    $"<XML><TableName>t_fizjegyzek</TableName><FileName>{xlsx}</FileName><SzovegesHonap>2023. március</SzovegesHonap><FejlecSzoveg>Fizetési jegyzék ellenőrző lista</FejlecSzoveg><Hovegi>2023.03.31</Hovegi></XML>"));
                Assert.Equal(new[] { "A fizetési jegyzék ellenőrző lista elkészült" }, user.Messages);
            }
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal(new[] { "Fizetési jegyzék ellenőrző lista", "Minta", "Időszak: 2023. március" }, new[] { 1, 3, 5 }.Select(r => ws.Cell(r, 1).GetString()));
                Assert.Equal(new[] { "Törzsszám", "Név", "Adóazonosító jel", "Bruttó", "Nettó" }, Row(ws, 9));
                Assert.Equal(new[] { "T001", "Kiss Anna", "8123456789", "412500", "274313" }, Row(ws, 10));
                // Szabó Dénes enters after the month's end.
                Assert.Equal("Tóth Cecília", ws.Cell("B12").GetString());
                Assert.Equal(new[] { "Mindösszesen", "", "", "=SUM(D8:D12)", "=SUM(E8:E12)" }, Row(ws, 13));
                Assert.Equal(new[] { "Tétel összesen", "", "", "=COUNT(D8:D13)-1", "=COUNT(E8:E13)-1" }, Row(ws, 14));
                Assert.Equal(2, ws.SheetView.SplitColumn);
            }
        }

        // J12
        [SqlFact]
        public void SzabiOsszesitoListaAddsTheAskedTotalsAndDropsTheUnaskedColumn()
        {
            string xlsx = F("szabi.xlsx");
            using (var user = new User(xlsx))
            {
                Assert.Equal(1, Call(Utils.SzabadsagLista.SzabiOsszesit.SzabiOsszesitoLista, "<XML><SzuroFeltetel></SzuroFeltetel><Feltetel></Feltetel>" +
                    "<Rendezes>Torzs.Nev</Rendezes><TelepOssz>1</TelepOssz><SzervOssz>0</SzervOssz><MindOssz>1</MindOssz><EgyediTabla>t_egyedi</EgyediTabla></XML>"));
                Assert.Equal(new[] { "A lista elkészült" }, user.Messages);
            }
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("Szabadság összesítő");
                Assert.Equal(new[] { "Sorszám", "Név", "Törzsszám", "Telephely", "Szabadság - számított" }, Row(ws, 7, 5));
                Assert.Equal("Betegszabadság - kiadható óra", ws.Cell(7, 39).GetString());
                Assert.Equal(new[] { "1", "Kiss Anna", "T001", "Központ", "25" }, Row(ws, 8, 5));
                Assert.Equal("104", ws.Cell(8, 39).GetString());
                Assert.Equal(new[] { "3", "Tóth Cecília", "T003", "Győri telephely", "15" }, Row(ws, 10, 5));
                Assert.Equal(new[] { "", "Összesen", "", "Központ", "53" }, Row(ws, 12, 5));
                Assert.Equal(new[] { "", "Mindösszesen", "", "", "68" }, Row(ws, 13, 5));
                Assert.Equal(13, ws.LastRowUsed().RowNumber());
                // The total rows are coloured, the people's rows are not.
                Assert.NotEqual(ws.Cell("E10").Style.Fill.BackgroundColor, ws.Cell("E11").Style.Fill.BackgroundColor);
                Assert.Equal(ws.Cell("E11").Style.Fill.BackgroundColor, ws.Cell("E13").Style.Fill.BackgroundColor);
            }
        }

        [SqlFact]
        public void TPBalesetiJegyzekListsTheYearsAccidentSickLeave()
        {
            string xlsx = F("baleset.xlsx");
            using (var user = new User(xlsx))
            {
                Assert.Equal(1, Call(TPBalesetiJegyzek.Lista));
                Assert.Equal(new[] { "A lista elkészült" }, user.Messages);
            }
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("Baleseti jegyzék");
                Assert.Equal("Baleseti jegyzék 2023", ws.Cell("A1").GetString());
                Assert.Equal(new[] { "Sorszám", "Név", "TAJ szám", "Foglalkozás", "kezdete", "vége", "időtartama", "Baleset megjelölése ÜB, B vagy F" }, Row(ws, 3, 8));
                Assert.Equal(new[] { "1", "Nagy Béla", "234567891", "raktáros", "2023-03-06", "2023-03-15", "10", "ÜB", "MV-2023/004" }, Row(ws, 4));
                Assert.Equal(4, ws.LastRowUsed().RowNumber());
            }
        }

        [SqlFact]
        public void TPegyszeriAdatszolgWritesItsThreeSheetsUnderTheCompanysTitleRows()
        {
            string xlsx = F("egyszeri.xlsx");
            using (var user = new User(xlsx))
            {
                Assert.Equal(1, Call(TPegyszeriAdatszolg.Lista));
                Assert.Equal(new[] { "A lista elkészült" }, user.Messages);
            }
            using (var wb = new XLWorkbook(xlsx))
            {
                Assert.Equal(new[] { "Táppénz", "GYED és ÖFD", "CSED" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet("Táppénz");
                Assert.Equal(new[] { "ADATSZOLGÁLTATÁS - táppénz, baleseti táppénz", "", "" }, Row(ws, 1, 3));
                Assert.Equal(new[] { "Foglalkoztató székhelye:", "", "1111 Budapest, Fő utca 1." }, Row(ws, 3, 3));
                Assert.Equal("17", ws.Cell("Q10").GetString());
                Assert.Equal(new[] { "Baleseti táppénz", "2023-03-06", "2023-03-15", "10" }, Row(ws, 13, 12).Skip(8));
                ws = wb.Worksheet("GYED és ÖFD");
                Assert.Equal("ADATSZOLGÁLTATÁS - gyermekgondozási díj és örökbefogadói díj", ws.Cell("A1").GetString());
                Assert.Equal(new[] { "1", "T001", "Kiss Anna", "123456788", "1985-04-12", "Gyermekgondozási díj", "2023-08-01", "2023-12-31", "153", "8800", "1337600" }, Row(ws, 12));
                Assert.Equal("Csecsemőgondozási díj", wb.Worksheet("CSED").Cell("F12").GetString());
            }
        }

        // J8
        [SqlFact]
        public void SegedListaSavesIntoTheFolderChosenAndRemembersIt()
        {
            Directory.CreateDirectory(F("marc"));
            Singletons.CegCfg.SetString("listautvonal.segedlet08A-01-04", dir);
            using (var user = new User(F("marc")))
            {
                Assert.Equal(1, Call(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap>3</honap><AktEv>2023</AktEv></XML>"));
                Assert.Equal(new[] { "A segédlet elkészült" }, user.Messages);
            }
            Assert.Equal(F("marc"), Singletons.CegCfg.AsString("listautvonal.segedlet08A-01-04"));
            string xlsx = Directory.GetFiles(F("marc")).Single();
            Assert.StartsWith("Minta_08A-01-04 segédlet_2023_03_", Path.GetFileName(xlsx));
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet("segédlet");
                Assert.Equal(new[] { "Adószám", "Név", "Fizetendő adó alapja (ezer Ft)", "Adó összege (ezer Ft)", "Módosított" }, Row(ws, 1));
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
                Assert.Equal(0, Call(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap></honap><AktEv>2023</AktEv></XML>"));
                Assert.Equal(new[] { "Hiba történt, nézze meg a log fájlt!" }, user.Messages);
            }
            string log;
            using (var r = new StreamReader(new FileStream(Paths.DefaultLogFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) log = r.ReadToEnd();
            Assert.Contains("Üzenet: KATA segédlet: System.FormatException", log);
        }

        // Each list without rows writes nothing and says so.
        [SqlFact]
        public void ListsWithoutRowsSayThereIsNoData()
        {
            string none = "Nincs a feltételnek megfelelő adat! ";
            db.Execute("create table t_ures (Egyedijel int)", "update t_ellatas set Jogcim = 'BT' where Jogcim = 'BTP'");
            try
            {
                using (var user = new User())
                {
                    Assert.Equal(1, Call(Utils.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzo.FizetesiJegyzekEllenorzoListaExcel,
                        $"<XML><TableName>t_fizjegyzek</TableName><FileName>{F("fj.xlsx")}</FileName><SzovegesHonap></SzovegesHonap><FejlecSzoveg></FejlecSzoveg><Hovegi>2010.01.31</Hovegi></XML>"));
                    Assert.Equal(1, Call(Utils.KATAsegedlet.KATAsegedlet.SegedLista, "<XML><honap>4</honap><AktEv>2023</AktEv></XML>"));
                    Assert.Equal(1, Call(Utils.SzabadsagLista.SzabiOsszesit.SzabiOsszesitoLista, "<XML><SzuroFeltetel></SzuroFeltetel><Feltetel></Feltetel>" +
                        "<Rendezes>E.Torzsszam</Rendezes><TelepOssz>0</TelepOssz><SzervOssz>0</SzervOssz><MindOssz>1</MindOssz><EgyediTabla>t_ures</EgyediTabla></XML>"));
                    Assert.Equal(1, Call(TPBalesetiJegyzek.Lista));
                    Assert.Equal(new[] { "(Fizetési jegyzék ellenőrző lista)", "(08A-01-04 segédlet)", "(Szabadság összesítő)", "(Baleseti jegyzék)" }.Select(s => none + s), user.Messages);
                }
            }
            finally { db.Execute("drop table t_ures", "update t_ellatas set Jogcim = 'BTP' where Jogcim = 'BT'"); }
            Assert.Empty(Directory.GetFiles(dir));
        }

        // J7: the attendance workbooks, as the time-keeping programs save them
        private string Jelenlet(string month, params string[] days)
        {
            string path = F("jelenlet.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Jelenlét");
                ws.Range("A4:R4").Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);
                ws.Cell("A4").SetValue(month);
                ws.Cell("G4").SetValue("Kiss Anna\n8123456789");
                ws.Cell("O4").SetValue("Nagy Béla\n8234567890");
                for (int d = 0; d < days.Length; d++)
                {
                    string[] v = days[d].Split(';');
                    ws.Cell(7 + d, 1).SetValue(d + 1 + ".");
                    for (int k = 0; k < 8; k++) ws.Cell(7 + d, (k < 4 ? 7 : 11) + k).SetValue(v[k]);
                }
                wb.SaveAs(path);
            }
            return path;
        }

        private string Export(params string[] people)
        {
            string path = F("export.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Export");
                ws.Range("A1:V1").Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);
                int r = 2;
                void Day(string day, params object[] cells)
                {
                    ws.Cell(r, 1).SetValue("2023.03. " + day);
                    for (int i = 0; i < cells.Length; i += 2) ws.Cell(r, (int)cells[i]).SetValue((string)cells[i + 1]);
                    r++;
                }
                foreach (string p in people)
                {
                    ws.Cell(r, 1).SetValue("2023");
                    ws.Cell(r++, 3).SetValue(p);
                    ws.Cell(r++, 1).SetValue("Dátum");
                    Day("01", 5, "DE", 8, "8:00", 17, "1:00", 21, "0:30");
                    Day("02", 6, "Szabadság");
                    Day("03", 6, "Táppénz", 15, "8:00");
                    Day("04", 8, "4:00");
                    Day("06", 6, "Home office");
                    ws.Cell(r++, 1).SetValue("Összesítés");
                }
                wb.SaveAs(path);
            }
            return path;
        }

        [Fact]
        public void JelenletiAtforgatoWritesADayLineForEachCollector()
        {
            string csv = F("import.csv");
            using (var user = new User(Jelenlet("2023 március", "8:00;;;1:30;7:30;;;", ";8:00;;;;;7:30;", ";;8:00;;7:30;;;2:00"), csv))
            {
                Assert.Equal(1, JelenletiAtforgato.JelenletiAtforgatoform(""));
                Assert.Empty(user.Messages);
            }
            // Worked, leave, then the second and fourth columns as they stand; an empty cell is 0:00.
            Assert.Equal(new[] { "TORZSSZAM;DATUM;Ledolgozott;SzabadsagAlap;Tulora;Beteg",
                "8123456789;2023.03.01;8:00;0:00;0:00;1:30", "8123456789;2023.03.02;0:00;0:00;8:00;0:00", "8123456789;2023.03.03;0:00;8:00;0:00;0:00",
                "8234567890;2023.03.01;7:30;0:00;0:00;0:00", "8234567890;2023.03.02;0:00;7:30;0:00;0:00", "8234567890;2023.03.03;7:30;0:00;0:00;2:00", "" },
                File.ReadAllLines(csv));
        }

        [Theory]
        [InlineData("2023 október", "8123456789;2023.10.01;8:00;0:00;0:00;0:00")]
        [InlineData("2023 Október", "Requested value 'Október' was not found.")]
        [InlineData(null, "Nincs kiválasztott fájl, az import nem lehetséges")]
        public void JelenletiAtforgatoTakesTheMonthFromItsHungarianName(string month, string expected)
        {
            string csv = F("import.csv");
            using (var user = new User(month == null ? null : Jelenlet(month, "8:00;;;;;;;"), csv))
            {
                int res = JelenletiAtforgato.JelenletiAtforgatoform("");
                if (expected.StartsWith("8")) Assert.Equal(expected, File.ReadAllLines(csv)[1]);
                else Assert.Equal((0, expected), (res, user.Messages.Single()));
            }
        }

        [SqlFact]
        public void JelenletiAtforgatoBFBWritesTheImportAndListsUnknownPeople()
        {
            string csv = F("import.csv"), errors = F("hibak.xlsx");
            using (var user = new User(Export("Kiss Anna - 8123456789", "Ismeretlen Ida - 8999999999", "Nagy Béla - 8234567890"), csv, errors))
            {
                Assert.Equal(1, JelenletiAtforgatoSOLMELOR.JelenletiAtforgatoBFBform(""));
                Assert.Equal(new[] { "A hibalista elkészült. " }, user.Messages);
            }
            var lines = File.ReadAllLines(csv);
            Assert.Equal("TORZSSZAM;DATUM;Munkanap;Szabadsag;tappenz;Tulora_100;Tulora_100_alap;Tulora_50;Tulora_50_alap;Vasarnapi_50;ugyelet_100;Muszakpotlek_30;ejszakai_15;home_office", lines[0]);
            Assert.Equal(new[] {
                // With a shift, the worked time and the overtime columns; without one, the time is overtime base.
                "8123456789;2023.03.01;8:00;0:00;0:00;1:00;1:00;;;;;0:30;;;", "8123456789;2023.03.04;;0:00;0:00;;4:00;;;;;;;;",
                // Leave and home office take the day's hours of the person's shift (7.5 hours: 7:30).
                "8234567890;2023.03.02;0:00;7:30;;;;;;;;;;;", "8234567890;2023.03.03;0:00;;8:00;;;;;;;;;;", "8234567890;2023.03.06;0:00;;;;;;;;;;;7:30;" },
                new[] { 1, 4, 7, 8, 10 }.Select(i => lines[i]));
            Assert.Equal(12, lines.Length);
            using (var wb = new XLWorkbook(errors))
            {
                var ws = wb.Worksheet("Eredmény lista");
                Assert.Equal(new[] { "Azonosító", "Hiba" }, Row(ws, 1));
                Assert.Equal(new[] { "8999999999", "Az adott azonosító nem szerepel a törzsben" }, Row(ws, 2));
                Assert.Equal(2, ws.LastRowUsed().RowNumber());
            }
        }

        [SqlFact]
        public void JelenletiAtforgatoBFBAsksForNoErrorListWhenEveryoneIsKnown()
        {
            using (var user = new User(Export("Kiss Anna - 8123456789"), F("import.csv"), F("hibak.xlsx")))
            {
                Assert.Equal(1, JelenletiAtforgatoSOLMELOR.JelenletiAtforgatoBFBform(""));
                Assert.Empty(user.Messages);
            }
            Assert.Equal(new[] { F("export.xlsx"), F("import.csv") }, Directory.GetFiles(dir).OrderBy(f => f));
        }
    }
}

/*
 * Tests that run the payroll program's ANYK return jobs against a SQL Server database and check
 * the XML they write. The class fixture creates the tables once and makes a temporary folder
 * holding the import starter. The test constructor then runs before each test: it empties the rows
 * that tests fill, deletes earlier output and points the ANYK path setting at that folder. Each
 * test inserts its rows and runs a job through Job, which wraps the parameters in an XML element
 * and records every MessageBox shown. Forms and Ids then read the written nyomtatvany elements,
 * and Imported waits for the copy handed to ANYK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ClosedXML.Excel;
using Xunit;
using static Bridario.Tests.TestSupport;

namespace Bridario.Tests
{
    /// <summary>
    /// The payroll tables the return XML jobs (J10, J13) read, in their plainest T-SQL form, and a
    /// folder with the ANYK import starter (stubs/ANYK) that the setting beallitasok.ANYKUtvonal names.
    /// </summary>
    public class AnykDbFixture : SqlServerFixture
    {
        /// <summary>
        /// A fresh folder name for each fixture instance, so runs never share output files; Dispose
        /// removes the folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "anyk-" + Guid.NewGuid().ToString("N"));

        public AnykDbFixture()
        {
            // With no server, neither the folder nor the tables are made, and the test constructor
            // returns early as well; Dispose copes with this because it checks that the folder
            // exists.
            if (Server == null) return;
            Directory.CreateDirectory(Dir);
            string bin = GlobalVars.Paths.GetAssemblyPath();
            // The starter is taken from the stubs/ANYK folder three levels above the assembly's
            // folder and copied beside the output files, so jobs that hand a file to ANYK find it
            // in the configured path.
            File.Copy(Path.Combine(bin, "..", "..", "..", "stubs", "ANYK", "abevjava_start_import.bat"), Path.Combine(Dir, "abevjava_start_import.bat"));
            // Beside the queue and the settings: the tables the tests fill, then the ones the jobs only read (empty, with the columns their queries name).
            string tables = @"t_cegadatok (Cegneve s, RoviditettCegnev s, CIrsz s, CHely s, CUtca s, CKozterJelleg s, CHazszam s, LevIrsz s, LevHely s, LevUtca s, LevKozterJelleg s, LevHazszam s, KapcsolattartoNeve s, KapcsolattartoTel s, Adoszam s, Adoazonosito s)
                t_egyedi (Egyedijel int)
                t_torzs (Egyedijel int, AdoazonositoJel s, Tajszam s, CsaladiNev s, Utonev s, Belepes datetime, Kilepes datetime)
                t_munkaltatok (Egyedijel int, Sorszam int, Adoszam s, Nev s, Cimtipus s, Jelleg s)
                t_Szamfejt (Egyedijel int, Honap int, HokoziSzama int)
                t_08M (M08_Azon int, Honap int, JavSorsz int, Egyedijel int, nev s, adoazonosito_jel s, Adoszam s, csaladi_titulus s, csaladi_vnev s, csaladi_knev s, Nyugdijas int)
                t_08A (Honap int, JavSorsz int, adoszam s, adoazonosito_jel s, nev s, csaladi_vnev s, csaladi_knev s, MunkaadoFormakod s)
                t_0804 (M08Azon int, S1A s, S301C d, S302C d, S305C d, S306C d, S312C d)
                t_0805 (M08Azon int, S321A s, S321B d, S322A s, S322B d, S323B d, S324B d)
                t_0807 (M08Azon int, S385C d, S386A s, S386C d, S386D d)
                t_0808 (M08Azon int)
                t_080103 (t_08_01_03_kod int, JavSorsz int, Honap int, lapszam_0103 int, S101C d)
                t_080103E (t_08_01_03_kod int, Sorszam int, Osszeg d)
                t_0803 (JavSorsz int, Honap int, ismetelt_onellenorzes s, S401C d)
                t_080303 (JavSorsz int, Honap int)";
            // Each line of the table list becomes a create table statement. The shorthand types
            // are rewritten whole-word after a space: "Cegneve s," becomes "Cegneve varchar(50),"
            // and "S301C d," becomes "S301C decimal(15,2),". The seven listed tables get only an
            // M08Azon int column. The single company row is inserted once here, and the
            // constructor never deletes it, so every test sees tax number 12345676-2-42 and the
            // name Teszt Kft.
            Execute(new[] { QueueTable }.Concat(ConfigObjects).Concat(tables.Split('\n').Concat("t_0806 t_0809 t_080901 t_080902 t_0810 t_0811 t_0812".Split(' ').Select(t => t + " (M08Azon int)"))
                .Select(t => "create table " + Regex.Replace(t.Trim(), @" ([sd])\b", m => m.Value == " s" ? " varchar(50)" : " decimal(15,2)")))
                .Concat(new[] { "insert into t_cegadatok values ('Teszt Kft.', 'Teszt', '1111', 'Budapest', 'Fő', 'utca', '1.', '1112', 'Budapest', 'Posta', 'út', '2.', 'Ügyintéző Éva', '+3611234567', '12345676-2-42', '8000000003')" }).ToArray());
        }

        public override void Dispose()
        {
            base.Dispose();
            // The base is disposed first, then the temporary folder is deleted with everything in
            // it.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }

    // J10, J13: the return XML jobs for ANYK, run as the payroll program runs them (parameters XML in
    // Queue_Paramters, then Class.Method(guid)) on made-up payroll rows.
    [Collection(SqlServerFixture.Serial)]
    public class AnykXmlTests : IClassFixture<AnykDbFixture>
    {
        /// <summary>
        /// Forms and Ids look elements up in this namespace only, so form XML written without it
        /// would yield no pages.
        /// </summary>
        private static readonly XNamespace Ns = "http://www.apeh.hu/abev/nyomtatvanyok/2005/01";
        private readonly AnykDbFixture fx;

        public AnykXmlTests(AnykDbFixture fx)
        {
            this.fx = fx;
            // xUnit builds this class anew for each test, so the deletes below give every test
            // empty rows. t_cegadatok is not cleared, so the company row stays in place.
            // s_beallitasok is emptied, so settings such as the AtadasANYKba ones last for one
            // test only.
            if (SqlServerFixture.Server == null) return;
            fx.Open();
            foreach (string t in new[] { "s_beallitasok", "t_egyedi", "t_torzs", "t_munkaltatok", "t_Szamfejt", "t_08M", "t_08A", "t_0804", "t_0805", "t_0807", "t_0808", "t_080103" })
                fx.Execute("delete from " + t);
            // The pattern *.x* matches both .xml and .xlsx, so output and error workbooks from
            // earlier tests are gone. This lets Osztalek's Single find exactly one error workbook.
            foreach (string f in Directory.GetFiles(fx.Dir, "*.x*")) File.Delete(f);
            fx.Setting("beallitasok.ANYKUtvonal", fx.Dir);
        }

        // Runs the job on the parameters XML as the user would; gives back the MessageBoxes' texts.
        private static int Job(Func<string, int> job, string parameters, out string[] shown)
        {
            using (var user = new User())
            {
                int result = Call(job, "<XML>" + parameters + "</XML>");
                shown = user.Messages.ToArray();
                return result;
            }
        }

        private static int Job(Func<string, int> job, string parameters)
        {
            // This overload fails the test if the job showed any MessageBox at all, including a
            // warning.
            int result = Job(job, parameters, out string[] shown);
            Assert.Empty(shown);
            return result;
        }

        // The mezo elements of each nyomtatvany, as "eazon=value".
        private static string[][] Forms(string path) => XDocument.Load(path).Root.Elements(Ns + "nyomtatvany")
            .Select(n => n.Element(Ns + "mezok").Elements(Ns + "mezo").Select(m => m.Attribute("eazon").Value + "=" + m.Value).ToArray()).ToArray();

        /// <summary>
        /// The form identifier of each nyomtatvany, such as "2308A" or "23T1041", in document
        /// order.
        /// </summary>
        private static string[] Ids(string path) => XDocument.Load(path).Root.Elements(Ns + "nyomtatvany")
            .Select(n => n.Element(Ns + "nyomtatvanyinformacio").Element(Ns + "nyomtatvanyazonosito").Value).ToArray();

        private string Imported(string file)
        {
            string path = Path.Combine(fx.Dir, "import", Path.GetFileName(file));
            // This polls up to 50 times at 100 ms, about five seconds, for the copy under the
            // import subfolder. The path is returned even if the copy never appears, so the
            // following read fails with a missing-file error rather than a timeout.
            for (int i = 0; i < 50 && !File.Exists(path); i++) Thread.Sleep(100);
            return path;
        }

        private string Out(string name) => Path.Combine(fx.Dir, name);

        /// <summary>
        /// Month 2 and correction number 0 must match the t_08A row that Rows08 inserts. Changing
        /// Honap to 3, as the no-A-page test does, leaves the job without an A page row.
        /// </summary>
        private const string Params08 = "<Honap>2</Honap><JavSorsz>0</JavSorsz><EgyediTabla>t_egyedi</EgyediTabla><Telephely /><Szervezet />";

        private void Rows08()
        {
            // People 1 and 2 have M rows 11 and 12. Person 12 gets two page 04 rows and person 11
            // one. The 0807 row belongs to 11, and the 080103 row for month 2 gives the A page its
            // 0D0001C0101CA=12000.
            fx.Execute("insert into t_egyedi values (1), (2)",
                "insert into t_08A values (2, 0, '12345676-2-42', '', 'Teszt Kft.', '', '', 'T')",
                "insert into t_08M values (11, 2, 0, 1, 'Nagy Béla', '8123456789', '', '', 'Nagy', 'Béla', 0), (12, 2, 0, 2, 'Kiss Anna', '8234567890', '', 'dr.', 'Kiss', 'Anna', 1)",
                "insert into t_0804 values (12, 'X', 150000.00, 0, null, null, null), (12, 'X', 20000.50, null, null, null, 0), (11, 'X', 300000, null, null, null, null)",
                "insert into t_0807 values (11, 100000.40, '02', 0, 0)", "insert into t_080103 values (5, 0, 2, 1, 12000)");
        }

        /// <summary>
        /// Person 2 has an extra employer in t_munkaltatok and person 1 has none. This is what
        /// sends person 2 to the 26 pótlap and person 1 to the 13 pótlap in the eseti test.
        /// </summary>
        private void RowsTorzs() => fx.Execute("insert into t_egyedi values (1), (2)",
            "insert into t_torzs values (1, '8123456789', '123456788', 'Nagy', 'Béla', '20230201', null), (2, '8234567890', '987654320', 'Kiss', 'Anna Mária', '20230215', null)",
            "insert into t_munkaltatok values (2, 1, '23456789-1-13', 'Másik Bt.', 'U', 'részmunkaidő')");

        /// <summary>
        /// Today's date in the form the T1041 pages carry it, computed once when the class loads.
        /// </summary>
        private static readonly string Ma = DateTime.Now.ToString("yyyyMMdd");

        [SqlFact]
        public void CreateXml_WritesTheAPageAndAnMPagePerPersonAndHandsItToAnyk()
        {
            Rows08();
            fx.Setting("beallitasok.AtadasANYKba.08", "True");
            fx.Setting("NAV.XML.08Verzio", "3.0");
            string path = Out("08.xml");

            Assert.Equal(1, Job(Utils._08XML._08Xml.CreateXml, Params08 + $"<Path>{path}</Path><Valtozat>XML</Valtozat>"));

            // One A page and one M page per person: the two t_08M rows give two 2308M forms.
            Assert.Equal(new[] { "2308A", "2308M", "2308M" }, Ids(path));
            // The file declares windows-1250 and is read with that code page, so the accented
            // names must round-trip through it.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"windows-1250\"?>", File.ReadAllText(path, System.Text.Encoding.GetEncoding(1250)));
            var info = XDocument.Load(path).Root.Elements(Ns + "nyomtatvany").Select(n => n.Element(Ns + "nyomtatvanyinformacio")).ToArray();
            // The A page carries the version setting 3.0. The M pages come in name order, Kiss
            // Anna before Nagy Béla, even though Nagy has the lower Egyedijel.
            Assert.Equal(new[] { "3.0", "Kiss Anna", "Nagy Béla" }, new[] { info[0].Element(Ns + "nyomtatvanyverzio").Value }
                .Concat(info.Skip(1).Select(i => i.Element(Ns + "munkavallalo").Element(Ns + "nev").Value)));
            var forms = Forms(path);
            Assert.Equal(new[] { "0A0001C002A=12345676-2-42", "0A0001C014A=Teszt Kft.", "0A0001C039A=20230201", "0A0001C040A=20230228", "0A0001C044A=2", "0A0001C045A=1",
                "0D0001A0001A=12345676-2-42", "0D0001A0003A=1", "0D0001C0101CA=12000", "0H0001A0001A=12345676-2-42" }, forms[0]);
            Assert.Equal(new[] { "0A0001C001A=12345676-2-42", "0A0001C003A=Teszt Kft.", "0A0001C007A=8234567890", "0A0001C017A=dr.", "0A0001C018A=Kiss", "0A0001C019A=Anna", "0A0001E001A=20230201", "0A0001E002A=20230228",
                "0B0001A0001A=12345676-2-42", "0B0001A0002A=8234567890" }, forms[1].Take(10));
            // With AtadasANYKba.08 set to True, the handed-over copy must match the written file
            // character for character.
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(Imported(path)));
        }

        // The M pages' rules: each line of a page is numbered in its eazon, amounts lose their
        // decimals, and a zero is dropped unless the page keeps it (page 04's S301…S312 once filled,
        // S322A filled keeps S322B and S323B, kellNulla keeps 324B, S385C filled keeps S386C).
        [SqlFact]
        public void CreateXml_NumbersPageLinesAndDropsZerosThePageDoesNotKeep()
        {
            Rows08();
            // Person 11 gets a page 05 row with S321A null, S322A '10' and zeros in S321B, S322B,
            // S323B and S324B, plus two 0808 rows that become two numbered F page lines.
            fx.Execute("insert into t_0805 values (11, null, 0, '10', 0, 0, 0)", "insert into t_0808 values (11), (11)");
            string path = Out("08_rules.xml");
            Assert.Equal(1, Job(Utils._08XML._08Xml.CreateXml, Params08 + $"<Path>{path}</Path><Valtozat>XML</Valtozat>"));

            // Only the page 03xx line fields and the F page's A0007 counter are kept, taken from
            // every M page.
            var lines = Forms(path).Skip(1).SelectMany(f => f.Where(m => m.Contains("C03") || m.Contains("A0007"))).ToArray();
            Assert.Equal(new[] { "0B0001C0301CA=150000", "0B0001C0302CA=0", "0B0002C0301CA=20000", "0B0002C0312CA=0", "0B0001C0301CA=300000", "0C0001C0322AA=10", "0C0001C0322BA=0", "0C0001C0323BA=0", "0C0001C0324BA=0",
                "0E0001C0385CA=100000", "0E0001C0386AA=02", "0E0001C0386CA=0", "0F0001A0007A=1", "0F0002A0007A=2" }, lines);
        }

        // Without an A page row for the month nothing is saved; the Print variant saves nothing either.
        [SqlFact]
        public void CreateXml_SavesNothingWithoutAnAPageRowOrForPrint()
        {
            Rows08();
            // Month 3 has no t_08A row, so the job returns 0. The Print variant returns 1, yet
            // neither run may leave a file.
            Assert.Equal(0, Job(Utils._08XML._08Xml.CreateXml, Params08.Replace("<Honap>2", "<Honap>3") + $"<Path>{Out("03.xml")}</Path><Valtozat>XML</Valtozat>"));
            Assert.Equal(1, Job(Utils._08XML._08Xml.CreateXml, Params08 + $"<Path>{Out("print.xml")}</Path><Valtozat>Print</Valtozat>"));
            Assert.False(File.Exists(Out("03.xml")) || File.Exists(Out("print.xml")));
        }

        /// <summary>
        /// Iktatoszam IK-7 shows up as the A page's C013A in the eseti form and as C012A in the
        /// alkalmi one.
        /// </summary>
        private const string Params1041 = "<Honap>2</Honap><EgyediTabla>t_egyedi</EgyediTabla><Tobbmunkaltato>1</Tobbmunkaltato><Egynapos>1</Egynapos><Iktatoszam>IK-7</Iktatoszam>";

        // Eseti: people with one employer go on 13 pótlap, those with more on 26 pótlap with their employers.
        [SqlFact]
        public void CreateT1041Xml_Eseti_WritesPotlap13And26AndHandsItToAnyk()
        {
            RowsTorzs();
            // A second person on the 26 pótlap, with two employers: each page carries only its own person's.
            fx.Execute("insert into t_egyedi values (3)", "insert into t_torzs values (3, '8345678901', '345678907', 'Cseh', 'Dóra', '20230110', null)",
                "insert into t_munkaltatok values (3, 1, '34567890-1-13', 'Harmadik Kft.', 'L', 'teljes'), (3, 2, '56789012-1-15', 'Negyedik Bt.', 'U', 'alkalmi')");
            fx.Setting("beallitasok.AtadasANYKba.T1041", "True");
            string path = Out("T1041.xml");

            Assert.Equal(1, Job(Utils._T1041XML._T1041Xml.CreateT1041Xml, Params1041 + $"<Alkalmimv>0</Alkalmimv><Path>{path}</Path>"));

            Assert.Equal(new[] { "23T1041" }, Ids(path));
            // Nagy, with no other employer, is the only 0B page. The 0C pages come in name order,
            // Cseh (0C0001) before Kiss (0C0002).
            Assert.Equal(new[] { "0A0001C001A=12345676-2-42", "0A0001C002A=8000000003", "0A0001C003A=Teszt Kft.", "0A0001C010A=1", "0A0001C011A=2", "0A0001C012A=X", "0A0001C013A=IK-7", "0A0001C020A=" + Ma, "0A0001C021A=Ügyintéző Éva",
                "0B0001C001A=Teszt Kft.", "0B0001C002A=12345676-2-42", "0B0001C003A=8000000003", "0B0001C010A=8123456789", "0B0001C011A=123456788", "0B0001C012A=Nagy", "0B0001C013A=Béla", "0B0001C020A=20230201", "0B0001C021A=X",
                "0C0001C001A=Teszt Kft.", "0C0001C002A=12345676-2-42", "0C0001C003A=8000000003", "0C0001C010A=8345678901", "0C0001C011A=345678907", "0C0001C012A=20230110",
                "0C0001C021A=34567890-1-13", "0C0001C022A=Harmadik Kft.", "0C0001C023A=L", "0C0001C024A=teljes",
                "0C0001C031A=56789012-1-15", "0C0001C032A=Negyedik Bt.", "0C0001C033A=U", "0C0001C034A=alkalmi",
                "0C0002C001A=Teszt Kft.", "0C0002C002A=12345676-2-42", "0C0002C003A=8000000003", "0C0002C010A=8234567890", "0C0002C011A=987654320", "0C0002C012A=20230215",
                "0C0002C021A=23456789-1-13", "0C0002C022A=Másik Bt.", "0C0002C023A=U", "0C0002C024A=részmunkaidő" }, Forms(path)[0]);
            // Here the handed-over copy is compared byte for byte, not as text.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Imported(path)));
        }

        // Alkalmi: a T1042E (the employer's tax id in its own field) with a 23 pótlap a person, the first names split at the first space.
        [SqlFact]
        public void CreateT1041Xml_Alkalmi_WritesT1042EWithPotlap23()
        {
            RowsTorzs();
            string path = Out("T1042.xml");

            Assert.Equal(1, Job(Utils._T1041XML._T1041Xml.CreateT1041Xml, Params1041 + $"<Alkalmimv>1</Alkalmimv><Path>{path}</Path>"));

            Assert.Equal(new[] { "23T1042E" }, Ids(path));
            // Both people go on 0B pages in name order. "Anna Mária" is split into C013A Anna and
            // C014A Mária, while Béla, with no space, fills C013A alone.
            Assert.Equal(new[] { "0A0001C001A=12345676-2-42", "0A0001C002A=8000000003", "0A0001C003A=2", "0A0001C010A=" + Ma, "0A0001C011A=Ügyintéző Éva", "0A0001C012A=IK-7",
                "0B0001C001A=12345676-2-42", "0B0001C002A=8000000003", "0B0001C010A=8234567890", "0B0001C011A=987654320", "0B0001C012A=Kiss", "0B0001C013A=Anna", "0B0001C014A=Mária", "0B0001C020A=20230215",
                "0B0002C001A=12345676-2-42", "0B0002C002A=8000000003", "0B0002C010A=8123456789", "0B0002C011A=123456788", "0B0002C012A=Nagy", "0B0002C013A=Béla", "0B0002C020A=20230201" }, Forms(path)[0]);
        }

        /// <summary>
        /// The dividend sheet's header row; Osztalek joins it with ';' and writes it as row 1.
        /// </summary>
        private static readonly string[] Fejlec = { "NEV", "ADOAZON", "HONAP", "SZULNEV", "ANYJANEV", "SZULDAT", "NEME", "ALLAMPOLG", "SZULHELY", "OSZTALÉK BR", "OSZTALÉKADÓ" };

        // Writes the dividend sheet, runs the job and gives back the error workbook's rows.
        private string[] Osztalek(out string[] shown, params string[] rows)
        {
            string xls = Out("osztalek.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Munka1");
                // Every row, header included, is split at ';' and written cell by cell starting at
                // A1, so field order follows Fejlec.
                foreach (var (row, r) in new[] { string.Join(";", Fejlec) }.Concat(rows).Select((row, r) => (row, r)))
                    foreach (var (v, c) in row.Split(';').Select((v, c) => (v, c))) ws.Cell(r + 1, c + 1).SetValue(v);
                wb.SaveAs(xls);
            }
            // The job must return 1 even when rows are rejected; the rejections appear only in
            // shown and in the error workbook.
            Assert.Equal(1, Job(Utils.OsztalekAtalakito.OsztalekAtalakitoDll.Get08XmlFromXls, $"<XlsPath>{xls}</XlsPath><ResultPath>{Out("osztalek.xml")}</ResultPath><Verzio>1.0</Verzio>" +
                "<AdozoNev>Teszt Kft.</AdozoNev><AdoSzam>12345676-2-42</AdoSzam><AdozoAdoazonosito /><AktualisEv>2023</AktualisEv>", out shown));
            using (var wb = new XLWorkbook(Directory.GetFiles(fx.Dir, "hibalista_osztalek*.xlsx").Single()))
                return wb.Worksheet(1).RowsUsed().Skip(1).Select(r => string.Join(";", r.Cells(1, 4).Select(c => c.GetString()))).ToArray();
        }

        // J10: rows of people not on the payroll become M pages after the A page, which counts them; a
        // bad birth date or a person still employed that month goes to the error workbook instead.
        [SqlFact]
        public void Get08XmlFromXls_WritesTheReturnAndTheErrorWorkbook()
        {
            RowsTorzs();
            // Person 3, Tóth, left on 20230228, before month 3, so his sheet row still becomes an
            // M page despite the t_Szamfejt row for month 3. Nagy stays on the roll with no
            // leaving date and is rejected.
            fx.Execute("insert into t_torzs values (3, '8345678901', '', 'Tóth', 'Péter', '20220110', '20230228')", "insert into t_Szamfejt values (3, 3, 5)");
            var hibak = Osztalek(out string[] shown, "Kovács Jenő;8456789012;3;Kovács Jenő;Szabó Ilona Mária;1970.05.06.;1;HUN;Szeged;1000000;150000",
                "Tóth Péter;8345678901;3;Tóth Péter;Fekete Éva;1960.12.31;1;HU;Pécs;200000;30000",
                "Nagy Béla;8123456789;3;Nagy Béla;Fekete Éva;1980.01.02;1;HU;Pécs;500000;75000",
                "Hibás Dátum;8567890123;3;Hibás Dátum;Anyja Neve;1985.3.14;2;HU;Győr;1;0");

            // Kovács's date 1970.05.06. with its trailing dot is accepted, while 1985.3.14, whose
            // month has one digit, is rejected.
            Assert.Equal(new[] { "Nagy Béla;8123456789;3;Ezzel az adóazonosítóval szerepel dolgozó az állományban. Kimarad a feldolgozásból.",
                "Hibás Dátum;8567890123;3;Hibás születési dátum formátum: 1985.3.14. Kimarad a feldolgozásból." }, hibak);
            Assert.StartsWith("Az XML készítés befejeződött, de vannak hibás sorok", Assert.Single(shown));
            Assert.Equal(new[] { "2108A", "2108M", "2108M" }, Ids(Out("osztalek.xml")));
            var forms = Forms(Out("osztalek.xml"));
            Assert.Subset(new HashSet<string>(forms[0]), new HashSet<string> { "0A0001C017A=1111", "0A0001C037A=Ügyintéző Éva", "0A0001C040A=20230331", "0A0001C044A=2" });
            // The employer tax number loses its hyphens, 1970.05.06. becomes 19700506 and HUN
            // comes out as HU. The amount and the tax each appear twice, at 364 and at 369.
            Assert.Equal(new[] { "0A0001C001A=12345676242", "0A0001C003A=Teszt Kft.", "0A0001C018A=Kovács", "0A0001C019A=Jenő", "0A0001C007A=8456789012", "0A0001E001A=20230301", "0A0001E002A=20230331",
                "0A0001C023A=Kovács", "0A0001C024A=Jenő", "0A0001C025A=Szabó", "0A0001C026A=Ilona Mária", "0A0001C028A=19700506", "0A0001C008A=1", "0A0001C009A=HU", "0A0001C027A=Szeged",
                "0E0001C0364BA=1000000", "0E0001C0369BA=1000000", "0E0001C0364DA=150000", "0E0001C0369DA=150000" }, forms[1]);
            Assert.Contains("0A0001C007A=8345678901", forms[2]);
        }

        // Rows of different months cannot go on one return: no XML, only the error workbook says so.
        [SqlFact]
        public void Get08XmlFromXls_RowsOfDifferentMonthsGiveOnlyTheErrorWorkbook()
        {
            // The month is compared as text, so "3" and "03" count as different months and the
            // return is refused.
            var hibak = Osztalek(out string[] shown, "Kovács Jenő;8456789012;3;Kovács Jenő;Szabó Ilona;1970.05.06;1;HU;Szeged;1000;150",
                "Kiss Éva;8678901234;03;Kiss Éva;Nagy Éva;1975.07.08;2;HU;Eger;1000;150");
            // A refusal that applies to the whole sheet leaves the name, tax id and month columns
            // empty.
            Assert.Equal(new[] { ";;;A HONAP oszlopban eltérő értékek szerepelnek, a bevallás nem készíthető el." }, hibak);
            Assert.False(File.Exists(Out("osztalek.xml")));
        }
    }
}

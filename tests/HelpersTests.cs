/*
 * Checks the Helpers library piece by piece: identifier checks, string encryption and protection,
 * CSV round trips, cron strings built from a ten-token timer setup, object comparison and
 * conversion to DataTable, enum descriptions, deep copy, list slicing, embedded resources, INI
 * files, form field codes, sFTP transfer and service control. Each test makes its own files in a
 * fresh folder from TempDir. The sFTP tests take host, port, user and password from environment
 * variables with local defaults. The service tests copy an executable next to the assemblies and
 * set SC_SERVICES and PATH once per process through ScDir. HelpersDbTests creates the tables,
 * functions and settings it needs through SqlServerFixture before each call that reads them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Helpers;
using Helpers.ANYK;
using Helpers.CSV;
using Helpers.Enums;
using Helpers.IEnumToDataTable;
using Helpers.List;
using Helpers.Validate;
using LinqToDB.Data;
using Xunit;
using PD = Helpers.ServiceHelperPrireDor;

namespace Bridario.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// Folder of the test assembly; Repo is three levels above it, where the tests and stubs
        /// folders and README.md are found.
        /// </summary>
        internal static readonly string Bin = GlobalVars.Paths.GetAssemblyPath();
        internal static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "..", "..", ".."));

        /// <summary>
        /// A new, empty folder with a random name on each call, so tests never share files.
        /// </summary>
        internal static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "helpers-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Falls back to def when the variable is not set.
        /// </summary>
        private static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;

        /// <summary>
        /// Turns each child element into eazon=value, in document order, so written fields can be
        /// compared as strings.
        /// </summary>
        private static string[] Mezok(XElement x) => x.Elements().Select(e => e.Attribute("eazon").Value + "=" + e.Value).ToArray();

        // ---- CheckIds

        [Theory]
        [InlineData("adó", "12345676-1-42", "")]
        [InlineData("adó", "12345675", "CDV hibás adószám!")]
        [InlineData("adó", "1234 567", "Az adószámnak 8 hosszúnak kell lennie!")]
        [InlineData("taj", "123 456 788", "")]
        [InlineData("taj", "123456789", "Hibás TAJ szám!\nCDV hiba")]
        [InlineData("taj", "12345678", "A TAJ számnak 9 karkater hosszúnak kell lennie!")]
        [InlineData("", "kiss.janos@pelda.hu", "")]
        [InlineData("", " ", "Az email cím megadása kötelező")]
        [InlineData("", "kiss janos@pelda.hu", "Az e-mail nem tartalmazhat szóközt")]
        [InlineData("", "kiss@pelda", "Az e-mail cím @ utáni részében szerepelnie kell egy pontnak")]
        [InlineData("", "kiss@pelda..hu", "Dupla pont szerepel az email címben")]
        [InlineData("", "kiss@pelda.h", "Az email cím pont utáni részének legalább 2 karakternek kell lennie")]
        [InlineData("", "kiss..janos@pelda.hu", "Az e-mail cím @ előtti részében rossz helyen lévő ontok vannak")]
        [InlineData("", "kiss.pelda.hu", "Érvénytelen email cím!")]
        public void TaxNumberTajAndEmailChecks(string kind, string value, string msg)
        {
            // kind picks the checker, and the empty kind means an e-mail address. 12345676 and
            // 12345675 differ only in their last digit, so the second case fails the check digit
            // alone.
            var res = kind == "adó" ? CheckIds.CheckTaxNumber(value) : kind == "taj" ? CheckIds.CheckTAJ(value) : CheckIds.CheckEmail(value);
            // Success is expected exactly when the expected message is empty, and the message must
            // match word for word, so the pair is compared in one go.
            Assert.Equal((msg == "", msg), (res.succes, res.msg));
        }

        [Fact]
        public void TaxIdFillsOrChecksTheBirthDate()
        {
            // szido starts empty so CheckTaxID fills it, while other holds a date that does not
            // match the ID.
            DateTime? szido = null, other = new DateTime(1990, 1, 1);
            Assert.True(CheckIds.CheckTaxID("8123456786", ref szido).succes);
            // Digits 2 to 6, 12345, count days from 1867-01-01, and that date is filled into
            // szido.
            Assert.Equal(new DateTime(1867, 1, 1).AddDays(12345), szido);
            // With szido now holding the matching date, the check passes again.
            Assert.True(CheckIds.CheckTaxID("8123456786", ref szido).succes);
            Assert.Equal("Az adóazonosító 2-6 karaktere nem egyezik a születési dátummal!", CheckIds.CheckTaxID("8123456786", ref other).msg);
            // A last digit of 5 instead of 6 fails the tenth-digit check.
            Assert.Equal("CDV hibás adóazonosító (10. számjegy)!", CheckIds.CheckTaxID("8123456785", ref szido).msg);
            Assert.Equal("Az adóazonosítónak 8-assal kell kezdődnie!", CheckIds.CheckTaxID("7123456786", ref szido).msg);
            var taj = CheckIds.CheckTAJ(" ");
            // A blank TAJ fails, but with an empty message.
            Assert.Equal((false, ""), (taj.succes, taj.msg));
        }

        // ---- StringCrypter, WebServiceSetting

        [Fact]
        public void StringCrypterRoundTrips()
        {
            // The same text and key give the same result twice, so the output is deterministic;
            // leaving out the key gives a different one.
            string secret = StringCrypter.Encrypt("Árvíztűrő jelszó", "kulcs");
            Assert.Equal(secret, StringCrypter.Encrypt("Árvíztűrő jelszó", "kulcs"));
            Assert.Equal("Árvíztűrő jelszó", StringCrypter.Decrypt(secret, "kulcs"));
            Assert.NotEqual(secret, StringCrypter.Encrypt("Árvíztűrő jelszó"));

            string prot = "titok".Protect();
            // Unprotect returns an empty string, rather than throwing, both for the wrong entropy
            // and for text that is not Base64.
            Assert.Equal(("titok", "", ""), (prot.Unprotect(), prot.Unprotect("másik entrópia"), "nem base64!".Unprotect()));

            var ws = new Helpers.Service.WebServiceSetting();
            // With no password set, the property returns an empty string.
            Assert.Equal("", ws.UnprotectPassword);
            // UnprotectPassword reads this back, so it uses this same entropy string.
            ws.Password = "ws-jelszó".Protect("SHARED-SECRET-PLACEHOLDER");
            Assert.Equal("ws-jelszó", ws.UnprotectPassword);
        }

        // ---- CSV

        [Fact]
        public void CsvWrittenIsReadBack()
        {
            var dt = new DataTable();
            dt.Columns.Add("Nev");
            dt.Columns.Add("Osszeg", typeof(int));
            // A separator inside a value, a DBNull and a value with quotes, one for each quoting
            // case.
            dt.Rows.Add("Kiss; János", 1500);
            dt.Rows.Add(DBNull.Value, 20);
            dt.Rows.Add("Kis \"Öcsi\"", 3);
            string file = Path.Combine(TempDir(), "ki.csv");

            Assert.True(CsvWriter.DataTableToCsv(dt, ";", file).succes);
            var lines = File.ReadAllLines(file).ToList();
            // The value with the separator is quoted, DBNull is written as nothing, and inner
            // quotes are doubled inside a quoted value.
            Assert.Equal(new[] { "Nev;Osszeg", "\"Kiss; János\";1500", ";20", "\"Kis \"\"Öcsi\"\"\";3" }, lines);
            // true takes the first line as column names, and the values come back as strings.
            var back = CsvReader.CsvToDataTable(lines, true);
            Assert.Equal(new object[] { "Kiss; János", "1500" }, back.Rows[0].ItemArray);
            Assert.Equal(("Osszeg", "Kis \"Öcsi\""), (back.Columns[1].ColumnName, back.Rows[2][0]));
            // Without the header flag the header line is a data row too: 3 + 1 = 4 rows.
            Assert.Equal(4, CsvReader.CsvToDataTable(lines).Rows.Count);
            // A line break inside a value makes the value quoted, and records end in a bare \n.
            dt.Rows[1][0] = "két\nsor";
            Assert.True(CsvWriter.DataTableToCsv(dt, ";", file).succes);
            Assert.Contains("\n\"két\nsor\";20\n", File.ReadAllText(file));

            // read in chunks of 100000 lines, each chunk's rows under the header's names
            lines.AddRange(Enumerable.Range(0, 100000).Select(i => "n" + i + ";" + i));
            // lines now holds the header, the three first rows and 100000 more, so the table has 3
            // + 100000 = 100003 rows. Index 100000 is the added row with i = 99997, and the last,
            // index 100002, has Osszeg 99999.
            back = CsvReader.CsvToDataTable(lines, true);
            Assert.Equal((100003, "n99997", "99999"), (back.Rows.Count, back.Rows[100000][0], back.Rows[100002]["Osszeg"]));
            // A path under an existing file cannot be created, so the write fails with a message
            // instead of throwing.
            Assert.NotEqual("", CsvWriter.DataTableToCsv(dt, ";", Path.Combine(file, "x.csv")).msg);
        }

        // ---- ServiceTimerHelper

        [Theory]
        [InlineData("True False 1 True 8 30 False 0 False 0", "0 30 8 ? * *")]
        [InlineData("True False 1 False 0 0 True 2 False 0", "0 0 0/2 * * ? *")]
        [InlineData("True False 1 False 0 0 False 0 True 5", "0 0/5 * * * ? *")]
        [InlineData("False True 15 True 6 0 False 0 False 0", "0 0 6 15 * ?")]
        [InlineData("False True 15 False 0 0 True 3 False 0", "0 0 0/3 15 * ? *")]
        [InlineData("True True 10 True 6 0 False 0 False 0", "0 0 6 10 * ?")]
        [InlineData("False False 1 False 0 0 False 0 False 0", "* * * ? * * 2099")]
        public void CronTimingFromTheSetup(string setup, string cron)
        {
            // The cases show ten tokens: the daily flag, the monthly flag, the day of month, a
            // fixed-time flag with hour and minute, an every-n-hours flag with n, and an
            // every-n-minutes flag with n. The output has seconds first. With both daily and
            // monthly set the monthly form wins, and with nothing set the year field 2099 is
            // filled in.
            var res = ServiceTimerHelper.GenerateCronTiming(setup);
            Assert.Equal((true, cron), (res.succes, res.msg));
        }

        [Fact]
        public void CronTimingErrorsAndNextRun()
        {
            // Three tokens instead of ten, and an hour of 25, both fail.
            Assert.False(ServiceTimerHelper.GenerateCronTiming("True False 1").succes);
            Assert.False(ServiceTimerHelper.GenerateCronTiming("True False 1 True 25 0 False 0 False 0").succes);
            // The next run of a daily 8:30 schedule is at 8:30 and less than a day away.
            DateTime next = ServiceTimerHelper.GetNextRun("0 30 8 ? * *");
            Assert.Equal(new TimeSpan(8, 30, 0), next.TimeOfDay);
            Assert.InRange(next - DateTime.Now, TimeSpan.Zero, TimeSpan.FromDays(1));
        }

        // ---- Compare, Converter, IEnumToDataTable, Enums

        public class Adat
        {
            public string Nev { get; set; }
            public int? Kor { get; set; }
            /// <summary>
            /// A nested object, an array and a list give DeepCopy something to copy at every level.
            /// </summary>
            public Adat Belso;
            public int[] Szamok;
            public List<Adat> Lista;
            /// <summary>
            /// Starts as alap, so the DeepCopy test can see that a null in the source does not
            /// replace it in the copy.
            /// </summary>
            public string Alap = "alap";
        }

        [Fact]
        public void ComparesAndConverts()
        {
            // IsEqual compares two separate instances by their values.
            Assert.True(Helpers.Compare.ObjectsCompare.IsEqual(new Adat { Nev = "a", Kor = 1 }, new Adat { Nev = "a", Kor = 1 }));
            // A null and an empty Nev count as equal, so Kor is the only difference, given as
            // name, first value and second value.
            var diff = Helpers.Compare.SimpleCompare.Differences(new Adat { Nev = null, Kor = 2 }, new Adat { Nev = "", Kor = 3 });
            Assert.Equal(Tuple.Create("Kor", (object)2, (object)3), Assert.Single(diff));

            System.Windows.Forms.TreeView tv1 = new System.Windows.Forms.TreeView(), tv2 = new System.Windows.Forms.TreeView();
            tv1.Nodes.Add("a", "A").Nodes.Add("b", "B");
            tv2.Nodes.Add("a", "más szöveg").Nodes.Add("b", "B");
            // The node keys and their nesting match while the texts differ, and the trees still
            // compare equal, so text is not compared.
            Assert.True(Helpers.Compare.TreeViewCompare.CompareTreeViews(tv1, tv2));
            tv2.Nodes[0].Nodes.Add("c", "C");
            Assert.False(Helpers.Compare.TreeViewCompare.CompareTreeViews(tv1, tv2));
            // After the extra child c, inserting another c at the front still leaves the trees
            // different.
            tv2.Nodes[0].Nodes.Insert(0, "c", "C");
            Assert.False(Helpers.Compare.TreeViewCompare.CompareTreeViews(tv1, tv2));
            tv1.Nodes.Clear();
            tv2.Nodes.Clear();
            tv1.Nodes.Add("a", "A");
            tv2.Nodes.Add("b", "A");
            // Same text but a different key: not equal.
            Assert.False(Helpers.Compare.TreeViewCompare.CompareTreeViews(tv1, tv2));
            // An empty tree against a non-empty one is not equal.
            Assert.False(Helpers.Compare.TreeViewCompare.CompareTreeViews(new System.Windows.Forms.TreeView(), tv2));

            // Each dictionary becomes a row keyed by column name; the second one has no Nev key.
            var dt = Helpers.Converter.Converter.ToDataTable(new List<Dictionary<string, object>>
                { new Dictionary<string, object> { { "Nev", "a" }, { "Kor", 1 } }, new Dictionary<string, object> { { "Kor", 2 } } });
            // The missing key gives DBNull, and the int 2 comes back as the string "2".
            Assert.Equal(new object[] { DBNull.Value, "2" }, dt.Rows[1].ItemArray);
            var lt = new List<Adat> { new Adat { Nev = "x" } }.ListToDataTable();
            // int? becomes an int column, and a null Kor is stored as DBNull.
            Assert.Equal((typeof(int), (object)DBNull.Value), (lt.Columns["Kor"].DataType, lt.Rows[0]["Kor"]));
            var rejtett = new List<Rejtett> { new Rejtett { Kod = "K1" } }.ListToDataTable();  // the hidden base Kod gets no column
            Assert.Equal(new object[] { "K1", DBNull.Value }, rejtett.Rows[0].ItemArray);
        }

        /// <summary>
        /// Base class with an int Kod that Rejtett hides with a string one.
        /// </summary>
        public class Alap
        {
            public int Kod { get; set; }
            public string Megj { get; set; }
        }

        public class Rejtett : Alap
        {
            public new string Kod { get; set; }
        }

        /// <summary>
        /// Two values with descriptions and one without, to show what the lookups do with a value
        /// that has none.
        /// </summary>
        public enum Allapot
        {
            [Description("Megküldött")] megkuldott,
            [Description("Elfogadott")] elfogadott,
            nincs
        }

        [Fact]
        public void EnumDescriptions()
        {
            // Only the two values with a Description attribute are listed.
            Assert.Equal(new[] { "Megküldött", "Elfogadott" }, new DescriptionAttributes<Allapot>().Descriptions);
            var leirasok = new List<string> { "Elfogadott", "Ismeretlen", "Megküldött" };
            // Values come in the order of the descriptions given, and the unknown Ismeretlen is
            // left out. The names on the next line come in the enum's own order instead.
            Assert.Equal(new[] { "elfogadott", "megkuldott" }, GetDataFromDescription.GetValuesFromDescriptions<Allapot>(leirasok));
            Assert.Equal(new[] { "megkuldott", "elfogadott" }, GetDataFromDescription.GetEnumNamesFromDescriptions(leirasok, typeof(Allapot)));
            // A value without a Description gives back its name.
            Assert.Equal(("Megküldött", "nincs"), (GetDataFromDescription.GetEnumDescription(Allapot.megkuldott), GetDataFromDescription.GetEnumDescription(Allapot.nincs)));
        }

        // ---- Support, ListHelper, ResourceHelper

        [Fact]
        public void DeepCopyCopiesEveryLevel()
        {
            var orig = new Adat { Nev = "a", Kor = 5, Belso = new Adat { Nev = "b" }, Szamok = new[] { 1, 2 }, Lista = new List<Adat> { new Adat { Nev = "c" } }, Alap = null };
            // DeepCopy makes new objects at every level, so changes to the copy's nested object,
            // array and list do not reach orig.
            var copy = Support.DeepCopy(orig);
            copy.Belso.Nev = "B";
            copy.Szamok[0] = 9;
            copy.Lista[0].Nev = "C";
            Assert.Equal(("a", 5, "b", 1, "c", "alap"), (copy.Nev, copy.Kor.Value, orig.Belso.Nev, orig.Szamok[0], orig.Lista[0].Nev, copy.Alap));
            // A null source throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Support.DeepCopy<Adat>(null));
            // Properties declared on the base class are copied too.
            Assert.Equal("alap osztály", Support.DeepCopy(new Rejtett { Megj = "alap osztály" }).Megj);
            // CsakSzamok keeps only digits; Truncate cuts to at most three characters and leaves
            // shorter strings as they are.
            Assert.Equal(("12345", "Árv", "Ár"), (Support.CsakSzamok("12-34 5"), "Árvíz".Truncate(3), "Ár".Truncate(3)));
        }

        [Fact]
        public void ListSlicing()
        {
            var items = Enumerable.Range(1, 65).ToList();
            // Split cuts into pieces of 30: 65 = 30 + 30 + 5, and the second piece begins at 31.
            Assert.Equal(new[] { 30, 30, 5 }, items.Split().Select(s => s.Count));
            Assert.Equal(31, items.Split()[1][0]);
            // An empty list gives no pieces at all.
            Assert.Empty(new List<int>().Split());
            // ChunkBy(3) over 1 to 7 gives 3 + 3 + 1, and the last piece holds 7.
            var chunks = items.Take(7).ToList().ChunkBy(3);
            Assert.Equal(new[] { 3, 3, 1 }, chunks.Select(s => s.Count));
            Assert.Equal(7, chunks[2][0]);
        }

        [Fact]
        public void ResourcesOfTheCallingAssembly()
        {
            const string name = "Bridario.Tests.HelpersTests.cs";  // this file, embedded in the tests' assembly
            // The string version reads the text, while the array version reads the raw bytes,
            // which must match the file on disk.
            Assert.StartsWith("using System;", ResourceHelper.GetStrFromResource(name));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Repo, "tests", "HelpersTests.cs")), ResourceHelper.GetArrayFromResource(name));
            var ms = new MemoryStream();
            // The stream is filled from the resource and rewound, so Position is 0 afterwards.
            ms.GetMemStreamFromResource(name);
            Assert.Equal(0, ms.Position);
            // A missing resource gives an empty string and a null array.
            Assert.Equal(("", null), (ResourceHelper.GetStrFromResource("nincs"), ResourceHelper.GetArrayFromResource("nincs")));
        }

        // ---- IniFile (stubs/kernel32): its read buffer of 255 characters cuts a longer value

        [Fact]
        public void IniFileWritesAndReads()
        {
            var ini = new Helpers.IO.IniFile(Path.Combine(TempDir(), "beallitas.ini"));
            ini.IniWriteValue("Hosszu", "v", new string('a', 300));
            // 254 characters come back from 300: the 255-character buffer keeps one place for the
            // terminating null.
            Assert.Equal(new string('a', 254), ini.IniReadValue("Hosszu", "v"));
        }

        // ---- MezoHelper

        private static MezoHelper Mezo()
        {
            // Each row names Nyomtatvany, Lap, Sor and Oszlop, an Adoazon name and the eazon code.
            // XXXX in the second code is the slot that receives a four-digit row number.
            var mdr = new DataTable();
            foreach (string c in "Nyomtatvany Lap Sor Oszlop Adoazon c5 c6 c7 c8 Eazon".Split(' ')) mdr.Columns.Add(c);
            mdr.Rows.Add("08", "01", "12", "2", "adoazon", null, null, null, null, "0A0001C012BA");
            mdr.Rows.Add("08", "02", "5", "1", "Nev", null, null, null, null, "0A0002C005AXXXX");
            // kellNulla lists code parts whose zero values are kept; 05AX occurs in the second
            // code.
            return new MezoHelper { mdr = mdr, mezok = new XElement("mezok"), kellNulla = new[] { "05AX" } };
        }

        [Fact]
        public void MezoHelperFieldCodes()
        {
            var m = Mezo();
            var t = new DataTable();
            t.Columns.Add("R012B");
            t.Columns.Add("15A");
            t.Columns.Add("AdoAzon");
            t.Rows.Add("1500.00", "Kiss", "8123456786");
            // The value 1500.00 is written as 1500.
            m.AddMezoByMdr(t.Rows[0], t.Columns["R012B"], 1);
            // The 15A column matches the second code on Lap 02, with 7 filled in as 0007; the same
            // call with Lap 01 writes nothing.
            m.AddMezoByMdr(t.Rows[0], t.Columns["15A"], 7, "02");
            m.AddMezoByMdr(t.Rows[0], t.Columns["15A"], 7, "01");
            // The AdoAzon column matches the row whose Adoazon is adoazon, case aside, giving the
            // first code.
            m.AddMezoWithColumName(t.Rows[0], t.Columns["AdoAzon"], 1);
            m.AddMezoWithValue("x", "Nev", 1);
            // The field name Nev is given directly, with row 3, Lap 02 and Nyomtatvany 08.
            m.AddMezoWithDirekt(t.Rows[0], t.Columns["15A"], "Nev", 3, "02", "08");
            Assert.Equal(new[] { "0A0001C012BA=1500", "0A0002C005A0007=Kiss", "0A0001C012BA=8123456786", "0A0002C005A0001=x", "0A0002C005A0003=Kiss" }, Mezok(m.mezok));
        }

        [Fact]
        public void MezoKeepsZeroOnlyWhenAsked()
        {
            var m = Mezo();
            // A zero value is dropped, so the first call writes nothing.
            m.AddMezo("0.00", "0A0001C012BA");
            // The second code contains 05AX from kellNulla, so its zero is kept and written as 0,
            // with 0002 in the row slot.
            m.AddMezo("0,00", "0A0002C005AXXXX", 2);
            // true keeps a zero; an empty value is still left out even with true.
            m.AddMezo("0.00", "0A0001C012BA", 3, true);
            m.AddMezo("", "0A0001C012BA", 4, true);
            // The D type turns 2020.03.05 into 20200305, whether the flag is set or not.
            m.AddMezo("2020.03.05", "0A0001C012BA", 5, false, "D");
            m.AddMezo("2020.03.06", "0A0001C012BA", 6, true, "D");
            Assert.Equal(new[] { "0A0002C005A0002=0", "0A0001C012BA=0", "0A0001C012BA=20200305", "0A0001C012BA=20200306" }, Mezok(m.mezok));
        }

        // ---- sFTP (OpenSSH at SFTP_HOST:SFTP_PORT, user SFTP_USER/SFTP_PASSWORD, as .ci/run sets them)

        private static sFTP Sftp(string password, string host = null) => new sFTP(new sFTP.SFTPSetting
        {
            sFTPHost = host ?? Env("SFTP_HOST", "127.0.0.1"),
            sFTPPort = int.Parse(Env("SFTP_PORT", "2222")),
            sFTPUsername = Env("SFTP_USER", "bridsftp"),
            sFTPPassword = password.Protect("SHARED-SECRET-PLACEHOLDER")
        });

        /// <summary>
        /// Downloads the files with the given extension into a new empty folder and returns the
        /// names that arrived, so an empty array means nothing was there to fetch.
        /// </summary>
        private static string[] Down(sFTP ftp, string remote, string ext, bool archive = false)
        {
            string dir = TempDir();
            Assert.True(ftp.DownlodFiles(remote, dir, ext, archive));
            return Directory.GetFiles(dir).Select(Path.GetFileName).ToArray();
        }

        [Fact]
        public void SftpUploadsAndDownloadsWithAndWithoutArchive()
        {
            var ftp = Sftp(Env("SFTP_PASSWORD", "Teszt-sFTP-2023"));
            // ConnectionStatus can be read right after construction.
            Assert.True(ftp.ConnectionStatus.succes, ftp.ConnectionStatus.msg);
            // A unique remote folder name keeps runs apart.
            string local = TempDir(), remote = "helpers-" + Guid.NewGuid().ToString("N"), a = Path.Combine(local, "a.txt"), b = Path.Combine(local, "b.xml");
            File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");

            Assert.True(ftp.UploadFile(a, remote) && ftp.UploadFile(b, remote));
            Assert.Equal(new[] { "a.txt" }, Down(ftp, remote, ".txt"));
            // A second .txt download finds nothing, so the first one removed the file from the
            // server.
            Assert.Empty(Down(ftp, remote, ".txt"));
            Assert.True(ftp.UploadFile(a, remote));
            // With archive true the file goes into the Archive subfolder on the server instead of
            // being removed, and can be fetched again from there.
            Assert.Equal(new[] { "a.txt" }, Down(ftp, remote, ".txt", true));
            Assert.Empty(Down(ftp, remote, ".txt"));
            Assert.Equal(new[] { "a.txt" }, Down(ftp, remote + "/Archive", ".txt"));
            // The .xml file was never taken by the .txt downloads and is still there.
            Assert.Equal(new[] { "b.xml" }, Down(ftp, remote, ".xml"));

            // a download that fails leaves no local copy behind, so the next run fetches the file
            string dir = TempDir();
            Assert.True(ftp.UploadFile(a, remote));
            using (var cl = new Renci.SshNet.SftpClient(Env("SFTP_HOST", "127.0.0.1"), int.Parse(Env("SFTP_PORT", "2222")), Env("SFTP_USER", "bridsftp"), Env("SFTP_PASSWORD", "Teszt-sFTP-2023")))
            {
                cl.Connect();
                // Permission 0 makes the remote file unreadable, so the download fails; 420
                // restores the permission afterwards.
                cl.ChangePermissions(remote + "/a.txt", 0);
                Assert.False(ftp.DownlodFiles(remote, dir, ".txt", false));
                cl.ChangePermissions(remote + "/a.txt", 420);
            }
            // The retry succeeds and brings the full content, so the failed run left the remote
            // file in place.
            Assert.True(ftp.DownlodFiles(remote, dir, ".txt", false));
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "a.txt")));
        }

        [Fact]
        public void SftpWithoutHostOrWithAWrongPassword()
        {
            var none = Sftp("x", "");
            // With an empty host the status says no server is set, and both upload and download
            // return false.
            Assert.Equal("Az sFTP szerver nincs beállítva!", none.ConnectionStatus.msg);
            Assert.False(none.UploadFile(Path.Combine(Repo, "README.md"), "x") || none.DownlodFiles("x", TempDir(), ".txt", false));
            // A wrong password makes the connection status report failure.
            Assert.False(Sftp("rossz jelszó").ConnectionStatus.succes);
        }

        // ---- ServiceHelper, ServiceHelperPrireDor (stubs/ServiceControl)

        private static string ScDir;

        /// <summary>Puts the stand-in service executable next to the assemblies as name.exe, sc on PATH.</summary>
        private static void ServiceExe(string name)
        {
            string stub = Path.Combine(Repo, "stubs", "ServiceControl");
            // Only the first call sets SC_SERVICES to a new folder and puts the ServiceControl
            // folder first on PATH. This keeps PATH from growing on later calls, and all services
            // share one folder.
            if (ScDir == null)
            {
                Environment.SetEnvironmentVariable("SC_SERVICES", ScDir = TempDir());
                Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            // Overwrites any earlier copy of name.exe next to the assemblies.
            File.Copy(Path.Combine(stub, "ServiceExe"), Path.Combine(Bin, name + ".exe"), true);
        }

        [Fact]
        public void ServiceHelperInstallsStartsStopsAndRemoves()
        {
            const string name = "HelpersTesztSzolg";
            ServiceExe(name);
            // The installer and uninstaller take 0.85 s: the service shows or goes at the check after the fifth 200 ms pause.
            File.WriteAllText(Path.Combine(Bin, name + ".exe"), $"#!/bin/sh\nsleep 0.85\n. '{Path.Combine(Repo, "stubs", "ServiceControl", "ServiceExe")}'\n");
            // ServiceStatus answers with one of three texts: not installed, installed but not
            // running, installed and running.
            Assert.Equal("Nincs telepítve!", ServiceHelper.ServiceStatus(name));
            ServiceHelper.InstallService(name);
            Assert.Equal("Telepítve, de nem fut!", ServiceHelper.ServiceStatus(name));
            // Installing records start=auto in the service's config file under ScDir.
            Assert.Equal("start=auto\n", File.ReadAllText(Path.Combine(ScDir, name, "config")));
            ServiceHelper.StartService(name);
            Assert.Equal("Telepítve és fut!", ServiceHelper.ServiceStatus(name));
            ServiceHelper.StopService(name);
            // After StopService the service is still installed but no longer running.
            Assert.False(ServiceHelper.ServiceIsRunning(name));
            ServiceHelper.UninstallService(name);
            Assert.False(ServiceHelper.ServiceIsInstalled(name));
        }

        [Fact]
        public void ServiceHelperPrireDorStartInstallsFirst()
        {
            const string name = "HelpersTesztPrire";
            ServiceExe(name);
            var svc = new PD(name);
            // A new object reads the status at once, and the service is not installed yet.
            Assert.Equal(PD.ServiceStatus.not_installed, svc.serviceStatus);
            // StartService installs the service before starting it; LastErrorMsg becomes the
            // assertion message if it fails.
            Assert.True(svc.StartService(), svc.LastErrorMsg);
            Assert.Equal($"A szolgáltatás [{name}] fut", svc.serviceStatusMessage);
            Assert.True(svc.StopService());
            Assert.Equal(PD.ServiceStatus.not_running, svc.serviceStatus);
            Assert.True(svc.UninstallService());
            Assert.Equal(PD.ServiceStatus.not_installed, svc.serviceStatus);
            // For a name with no executable next to the assemblies, StartService fails and the
            // error names the service.
            var missing = new PD("HelpersNincsIlyen");
            Assert.False(missing.StartService());
            Assert.Contains("HelpersNincsIlyen", missing.LastErrorMsg);
        }
    }

    /// <summary>The jobs that run through the SQL Server stand-in, on a database of their own.</summary>
    [Collection(SqlServerFixture.Serial)]
    public class HelpersDbTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture db;

        public HelpersDbTests(SqlServerFixture db)
        {
            this.db = db;
            // The connection is opened only when a server is configured.
            if (SqlServerFixture.Server != null) db.Open();
        }

        [SqlFact]
        public void BankAccountCodesBecomeMessages()
        {
            // 16 or 24 characters after the hyphens, digits only, and each 8-digit group's CDV (weights 9731).
            db.Execute(@"create function dbo.func_checkbankszamla(@szla varchar(100)) returns int as begin return (
select case when s not like '________________' and s not like '________________________' then -1
  when translate(s, '0123456789', '##########') not in ('################', '########################') then -2
  when exists (select 1 from (values (1), (2), (3), (4), (5), (6), (7), (8)) d(n), (values (0), (8), (16)) g(o) where substring(s, o + 1, 1) <> ''
    group by o having sum(cast(substring(s, o + n, 1) as int) * cast(substring('97319731', n, 1) as int)) % 10 <> 0) then -3
  else 0 end from (select replace(@szla, '-', '') as s) x) end");
            // 11111018 sums to 9 + 7 + 3 + 1 + 9 + 0 + 3 + 8 = 40, so both groups pass.
            Assert.True(CheckIds.CheckBankszamla("11773016-11111018").succes);
            // 12 digits is neither 16 nor 24, which gives code -1.
            Assert.Equal("A számlaszám hossza alapján nem jó", CheckIds.CheckBankszamla("11773016-1111").msg);
            // / is not an allowed separator, which gives code -2.
            Assert.StartsWith("A számlaszámban a megengedett kötőjeleken kívul", CheckIds.CheckBankszamla("1177301/11111018").msg);
            // The second group, 11111019, sums to 41, which gives code -3.
            Assert.Equal("A számlaszám CDV hibás", CheckIds.CheckBankszamla("11773016-11111019-00000000").msg);
        }

        [SqlFact]
        public void DolgozoHasznalatMarksUntilFreedOrStale()
        {
            // An entry for D002, dated 2020 and made by someone else, is already there.
            db.Execute("create table t_TorzsTranzakcio (Egyedijel varchar(50), ComputerName varchar(50), Idopont datetime, Felhasznalo varchar(50))",
                "insert into t_TorzsTranzakcio values ('D002', 'gep', '20200101', 'valaki')");
            var d = new Helpers.Bridario.DolgozoHasznalat("D001");
            // D001 has no entry yet, so it is free.
            Assert.True(d.KihasznaljaADolgozot().succes);
            Assert.True(d.DolgozoHasznalatBejegyzese().succes);
            var used = new Helpers.Bridario.DolgozoHasznalat("D001").KihasznaljaADolgozot();
            // A second object for D001 sees the entry and fails, with the name of the user who
            // holds it, here the current user.
            Assert.Equal((false, Environment.UserName), (used.succes, used.msg));
            Assert.True(d.DolgozoHasznalatTorlese().succes);
            // After the entry is removed, D001 is free again.
            Assert.True(d.KihasznaljaADolgozot().succes);
            // The old D002 entry does not block it.
            Assert.True(new Helpers.Bridario.DolgozoHasznalat("D002").KihasznaljaADolgozot().succes);
        }

        [SqlFact]
        public void PrinerexCegByIdAndCompanyName()
        {
            db.Execute("create table t_cegadatok (Cegneve varchar(100), RoviditettCegnev varchar(50), CIrsz varchar(10), CHely varchar(50), CUtca varchar(50), CKozterJelleg varchar(20), CHazszam varchar(10), " +
                    "LevIrsz varchar(10), LevHely varchar(50), LevUtca varchar(50), LevKozterJelleg varchar(20), LevHazszam varchar(10), KapcsolattartoNeve varchar(50), KapcsolattartoTel varchar(20))",
                "insert into t_cegadatok (Cegneve, RoviditettCegnev) values ('Példa Szolgáltató Kft. (teszt)', 'Példa')");
            // ResetVars drops cached values, so the company data is read again.
            GlobalVars.Singletons.ResetVars(out _);
            // With the seeded company name, 10671 and 20028 are accepted and 12345 is not.
            Assert.Equal(new[] { true, true, false }, new[] { "10671", "20028", "12345" }.Select(Support.isPRINEREXCeg));
            db.Execute("update t_cegadatok set Cegneve = 'Más Kft.'");
            GlobalVars.Singletons.ResetVars(out _);
            // After the rename, 20028 is still accepted and 10671 no longer.
            Assert.Equal(new[] { false, true }, new[] { "10671", "20028" }.Select(Support.isPRINEREXCeg));
            // Reset again so later tests do not see this company data.
            GlobalVars.Singletons.ResetVars(out _);
        }

        [SqlFact]
        public void SynonymaRendezesRebuildsTheSynonyms()
        {
            // A table with one value and a synonym pointing at it.
            db.Execute("create table t_teszt (a int)", "insert into t_teszt values (7)", "create synonym dbo.s_teszt for dbo.t_teszt");
            // Two runs in a row both return 1.
            Assert.Equal(1, ResUtils.SynonymaRendezes(""));
            Assert.Equal(1, ResUtils.SynonymaRendezes(""));
            // The synonym still leads to the table afterwards: reading through it gives 7.
            var dt = Db.Utils.Connection.LinqCon.ExecuteReader("select a from s_teszt").ReaderToDataTable();
            Assert.Equal(7, Convert.ToInt32(dt.Rows[0]["a"]));
        }

        [SqlFact]
        public void AtadasAnykbaHandsTheFileToTheImportStarter()
        {
            // The folder gets the import starter batch file from the repository and a form file
            // whose name contains a space.
            string anyk = HelpersTests.TempDir(), xml = Path.Combine(anyk, "08 bevallás.xml"), imported = Path.Combine(anyk, "import", "08 bevallás.xml");
            File.Copy(Path.Combine(HelpersTests.Repo, "stubs", "ANYK", "abevjava_start_import.bat"), Path.Combine(anyk, "abevjava_start_import.bat"));
            File.WriteAllText(xml, "<nyomtatvanyok/>");
            db.Execute(SqlServerFixture.ConfigObjects);
            // The setting beallitasok.ANYKUtvonal points at the folder holding the starter.
            db.Setting("beallitasok.ANYKUtvonal", anyk);

            AnykHelper.AtadasAnykba(xml);
            // The imported copy appears later, so the test waits up to 50 × 100 ms = 5 s for it.
            for (int i = 0; i < 50 && !File.Exists(imported); i++) System.Threading.Thread.Sleep(100);
            // The imported file has the same content as the one handed over.
            Assert.Equal("<nyomtatvanyok/>", File.ReadAllText(imported));
        }
    }
}

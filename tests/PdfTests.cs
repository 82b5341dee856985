/*
 * Tests the PDF form jobs in two ways. PdfTests invokes the print classes by reflection inside a
 * temporary folder per test. PdfQueueTests calls the public job entry points with an XML parameter
 * block. Each test renders forms, extracts the text with pdftotext and uses InOrder to check that
 * expected values appear in sequence. The M30 test also lists embedded images with pdfimages.
 * Form08 and M30Rows build input XML that both classes share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Bridario.Tests
{
    // The PDF form jobs (PdfNyomtatvany) through their inner classes BasePrint and M30Print.
    [Collection(SqlServerFixture.Serial)]
    public class PdfTests : IDisposable
    {
        /// <summary>
        /// Base64 image bytes that PrintM30 writes as both the signature file and the stamp file.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYPgPAAEDAQAIicLsAAAAAElFTkSuQmCC";
        /// <summary>
        /// The trailing slash lets tests build file paths by plain concatenation.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "PdfTests", Guid.NewGuid().ToString("N")) + "/";

        public PdfTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// The recursive delete removes every generated PDF and image together with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        // Runs the job and answers any MessageBox it shows; returns the box's text (null: none shown).
        private static string Job(string type, string method, params object[] args)
        {
            // Passing true makes an unknown type name throw instead of returning null.
            Type t = typeof(Utils.Utils).Assembly.GetType("PdfNyomtatvany.Print." + type, true);
            using (var user = new User())
            {
                // A new instance is made with the parameterless constructor for each call; an
                // exception inside the job arrives wrapped in TargetInvocationException.
                t.GetMethod(method).Invoke(Activator.CreateInstance(t), args);
                return user.Messages.LastOrDefault();
            }
        }

        private static string Run(string tool, string args)
        {
            var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, UseShellExecute = false });
            // Reading all output before WaitForExit keeps the child from blocking on a full pipe.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Non-breaking spaces become plain ones, so expectations such as "1 234 567" match
            // however the grouping was written.
            return text.Replace('\u00a0', ' ');
        }

        /// <summary>
        /// The "-" output name sends the extracted text to standard output.
        /// </summary>
        internal static string Text(string pdf) => Run("pdftotext", pdf + " -");

        private static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                // Each part must end a line, so "2023_08" does not match inside "2023_08_v2". The
                // search resumes where the previous match ended, so a part listed twice must occur
                // twice.
                int i = text.IndexOf(part + "\n", at, StringComparison.Ordinal);
                Assert.True(i >= 0, "'" + part + "' not found in order in:\n" + text);
                at = i + part.Length;
            }
        }

        private static string Row(string fields) => "<nyomtatvany><row>" + fields + "</row></nyomtatvany>";

        /// <summary>
        /// Each record is "id=value" pairs split on ';' and then on '='. For example,
        /// "adozo_nev=X;0A0001C001A=1" becomes one nyomtatvany with two mezo elements.
        /// </summary>
        internal static string Form08(params string[] records) => "<nyomtatvanyok>" + string.Concat(records.Select(r =>
            "<nyomtatvany><mezok>" + string.Concat(r.Split(';').Select(m => "<mezo eazon=\"" + m.Split('=')[0] + "\">" + m.Split('=')[1] + "</mezo>")) + "</mezok></nyomtatvany>")) + "</nyomtatvanyok>";

        [Fact]
        public void Print08_OnePagePerFormWithTheValuesAsGiven()
        {
            string xml = Form08("adozo_nev=Kovács Őrs;0A0001C001A=1234567.89", "adozo_nev=Második;0A0001C003A=-1500");
            Assert.Null(Job("BasePrint", "Print08Pdf", "Utils.PdfNyomtato.Pdf._08.2023_08.pdf", xml, _dir + "08.pdf", 1));

            // Both forms share one file, each starting with the template title, and the values
            // appear exactly as written.
            InOrder(Text(_dir + "08.pdf"), "2023_08", "Kovács Őrs", "1234567.89", "2023_08", "Második", "-1500");
        }

        [Fact]
        public void Print08v2_CutsDecimalsAndGroupsFieldsWithADigit()
        {
            string xml = Form08("adozo_adoszam=12345678;adozo_nev=.5;0A0001C001A=1234567.89;0A0001C002A=9876543210;0A0001C003A=-1500");
            // From the expectations: 1234567.89 is cut to "1 234 567" and -1500 becomes "-1 500".
            // The tax number, ".5" and 9876543210 stay as given.
            Assert.Null(Job("BasePrint", "Print08Pdf", "Utils.PdfNyomtato.Pdf._08.2023_08_v2.pdf", xml, _dir + "v2.pdf", 2));

            InOrder(Text(_dir + "v2.pdf"), "2023_08_v2", "12345678", ".5", "1 234 567", "9876543210", "-1 500");
        }

        [Fact]
        public void Nyilvantartas_GroupsOnlySFieldsWithADigit()
        {
            // Only S1 and S2 are grouped: 1234567.5 loses its decimals and becomes "1 234 567".
            // The tax id and Szam keep their digits.
            string xml = Row("<Nev>Kiss Ödön</Nev><Adoazonosito>8312345678</Adoazonosito><Szam>12345</Szam><S1>1234567.5</S1><S2>45000</S2>");
            Assert.Null(Job("BasePrint", "PrintNyilvantartas", "Utils.PdfNyomtato.Pdf.Egyeb.2023_Igazolas_nyilvantartas.pdf", xml, _dir + "ny.pdf"));

            InOrder(Text(_dir + "ny.pdf"), "Kiss Ödön", "8312345678", "12345", "1 234 567", "45 000");
        }

        [Fact]
        public void CsedHatarozat_SFieldsGetWholeOrTwoDecimalHungarianNumbers()
        {
            // A whole S_ amount is grouped with no decimals ("450 000"). A fractional one gets two
            // decimals after a comma, so 12345.5 becomes "12 345,50". The TAJ keeps its leading
            // zero.
            string xml = Row("<Hatarozat_bold>12/2023</Hatarozat_bold><Nev>Nagy Éva</Nev><TAJ>012345678</TAJ><S_Jovedelem>450000</S_Jovedelem><S_Napidij>12345.5</S_Napidij>");
            Assert.Null(Job("BasePrint", "PrintTPHatarozat", "Utils.PdfNyomtato.Pdf.TP.CSED_Határozat_70_100.pdf", xml, _dir + "csed.pdf"));

            InOrder(Text(_dir + "csed.pdf"), "12/2023", "Nagy Éva", "012345678", "450 000", "12 345,50");
        }

        [Fact]
        public void AFieldTheFormLacksIsNamedInTheMessage()
        {
            string xml = Form08("adozo_nev=Kiss;0A9999C001A=1");
            // The unknown field id reaches the user as a message ending with that id; the invoked
            // call itself does not throw.
            string shown = Job("BasePrint", "Print08Pdf", "Utils.PdfNyomtato.Pdf._08.2023_08.pdf", xml, _dir + "hiba.pdf", 1);

            Assert.EndsWith(": 0A9999C001A", shown);
        }

        /// <summary>
        /// The three rows are a full row with two jogviszony and an Ekho section, a row without
        /// torzs, and a row whose ceg also carries a Nev.
        /// </summary>
        internal const string M30Rows =
            "<M30><row><torzs><Adoazonositojel>8312345678</Adoazonositojel><Nev>Kiss Ödön</Nev><KulsoAzonosito>K 1</KulsoAzonosito><Cim>Fő utca 1.</Cim></torzs>"
            + "<ceg><CegNev>Minta Kft.</CegNev></ceg><m30><Adoazonositojel>0012345678</Adoazonositojel><Jovedelem>1234567.8</Jovedelem></m30>"
            + "<jarulekigazolas><jogviszony><TAJszam>012345678</TAJszam><Jarulekalap>1000000</Jarulekalap></jogviszony><jogviszony><Jarulekalap>234567</Jarulekalap></jogviszony></jarulekigazolas>"
            + "<m30ekho><jogviszonyEkho><EkhoAlap>500000</EkhoAlap></jogviszonyEkho></m30ekho></row>"
            + "<row><ceg><CegNev>Torzs nelkul</CegNev></ceg><m30><Jovedelem>1</Jovedelem></m30></row>"
            + "<row><torzs><Adoazonositojel>8398765432</Adoazonositojel><Nev>Nagy Éva</Nev><KulsoAzonosito>K2</KulsoAzonosito></torzs>"
            + "<ceg><CegNev>Minta Kft.</CegNev><Nev>Cég felülírja</Nev></ceg><m30><Jovedelem>2000000</Jovedelem></m30></row></M30>";

        private void PrintM30(string dest, string elolap, string egyFile, string egyedi)
        {
            // Signature and stamp are the same image, so the image listing shows two entries per
            // signed page.
            File.WriteAllBytes(_dir + "alairas.png", Convert.FromBase64String(Png));
            File.WriteAllBytes(_dir + "pecset.png", Convert.FromBase64String(Png));
            Assert.Null(Job("M30Print", "PrintM30Pdf", "2023", M30Rows, dest, elolap, egyFile, _dir + "alairas.png", _dir + "pecset.png", egyedi));
        }

        [Fact]
        public void M30_OneFilePerPersonNamedWithTheOuterId()
        {
            // Single file is off and the unique id is on. Each person file is named tax id, outer
            // id with spaces turned into underscores, then name, so "K 1" gives "K_1". The row
            // without torzs yields no file.
            PrintM30(_dir + "nincs.pdf", "1", "0", "1");

            Assert.Equal(new[] { "8312345678_K_1_Kiss_Ödön.pdf", "8398765432_K2_Nagy_Éva.pdf" },
                Directory.GetFiles(_dir, "83*.pdf").Select(Path.GetFileName).OrderBy(n => n));
            // Cover, one jig per jogviszony, M30, Ekho: only section numbers are grouped, the ids keep their zeros.
            InOrder(Text(_dir + "8312345678_K_1_Kiss_Ödön.pdf"), "elolapbal", "Kiss Ödön", "Fő utca 1.",
                "2023_jig", "012345678", "1 000 000", "2023_jig", "234 567", "2023_M30", "0012345678", "Kiss Ödön", "Minta Kft.", "1 234 567", "2023_M30_Ekho", "500 000");
            // Signature and stamp on the jig pages (2, 3) and the M30 page (4).
            string images = Run("pdfimages", "-list " + _dir + "8312345678_K_1_Kiss_Ödön.pdf");
            // pdfimages -list prints two header lines, then one line per image that starts with
            // its page number.
            Assert.Equal(new[] { "2", "2", "3", "3", "4", "4" }, images.Split('\n').Skip(2).Where(l => l.Trim() != "").Select(l => l.Trim().Split(' ')[0]));
        }

        [Fact]
        public void M30_MergedIntoOneFileAndTheLastValueWins()
        {
            // Single file is on, the cover value is 2 and the unique id is off, so every person
            // goes into dest.
            PrintM30(_dir + "osszes.pdf", "2", "1", "0");

            // No separate file for the second person appears in the temp folder.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "8398765432_Nagy_Éva.pdf")));
            // The cover text differs for cover value 2. The second person's part follows the
            // first, and the name from ceg appears on that person's M30 page.
            InOrder(Text(_dir + "osszes.pdf"), "elolapjobb", "Kiss Ödön", "2023_M30_Ekho", "elolapjobb", "Nagy Éva", "2023_M30", "8398765432", "Cég felülírja", "2 000 000");
        }
    }

    /// <summary>The PDF form jobs as the payroll program calls them: through a Queue_Paramters row.</summary>
    [Collection(SqlServerFixture.Serial)]
    public class PdfQueueTests : IClassFixture<SqlServerFixture>
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "PdfQueue", Guid.NewGuid().ToString("N")) + "/";

        public PdfQueueTests(SqlServerFixture db)
        {
            if (SqlServerFixture.Server == null) return;
            // The table is created only if absent, so a repeated construction does not try to
            // create it twice.
            db.Execute("if object_id('Queue_Paramters') is null " + SqlServerFixture.QueueTable);
            db.Open();
            // CreateDirectory also creates _dir; the merged files are written into the osszefuzve
            // subfolder.
            Directory.CreateDirectory(_dir + "osszefuzve");
        }

        private static int Call(Func<string, int> job, params object[] xml)
        {
            using (var user = new User())
            {
                // The content is wrapped in an XML root and serialized; the job must show no
                // messages.
                int result = TestSupport.Call(job, new System.Xml.Linq.XElement("XML", xml).ToString());
                Assert.Empty(user.Messages);
                return result;
            }
        }

        private static System.Xml.Linq.XElement E(string name, params object[] content) => new System.Xml.Linq.XElement(name, content);

        [SqlFact]
        public void PrintPdfAndKilepoPDFosszefuzMergeTheFormsInListOrder()
        {
            foreach (string person in new[] { "Kiss Ödön", "Nagy Éva" })
                Assert.Equal(1, Call(Utils.PdfNyomtato.PdfNyomtatvany.PrintPdf, E("Tipus", "08"), E("AktEv", "2023"),
                    E("XmlAdat", PdfTests.Form08("adozo_nev=" + person)), E("PdfDest", _dir + "8312345678_" + person.Split(' ')[0] + "_Kilepo_1.pdf")));

            // The list names the second person first, a file that does not exist second and the
            // first person last. The missing entry does not stop the merge, which still returns 1.
            Assert.Equal(1, Call(Utils.PdfNyomtato.PdfNyomtatvany.KilepoPDFosszefuz, E("PdfHonnan", _dir),
                E("fnevek", E("fnev", "8312345678_Nagy_Kilepo_1.pdf"), E("fnev", "8312345678_Hianyzo_Kilepo_1.pdf"), E("fnev", "8312345678_Kiss_Kilepo_1.pdf"))));

            // The merged file name comes from the first listed file's tax id and surname.
            string text = PdfTests.Text(_dir + "osszefuzve/Kilepo_8312345678_Nagy.pdf");
            // The page listed first comes first, so list order decides, not file-name order.
            Assert.True(text.IndexOf("Nagy Éva") >= 0 && text.IndexOf("Nagy Éva") < text.IndexOf("Kiss Ödön"), text);
            // After a successful merge the source file is gone.
            Assert.False(File.Exists(_dir + "8312345678_Kiss_Kilepo_1.pdf"));
        }

        [SqlFact]
        public void PrintM30PdfLeavesOutAFormThatFailsRatherThanGiveABlankPage()
        {
            // No 2022 templates: each form fails with a message, and each person keeps only the cover.
            using (var user = new User())
                Assert.Equal(1, TestSupport.Call(Utils.PdfNyomtato.PdfNyomtatvany.PrintM30Pdf, E("XML", E("AktEv", "2022"), E("XmlAdat", PdfTests.M30Rows), E("PdfDest", _dir),
                    E("Elolap", "1"), E("Egyfile", "0"), E("Alairas", ""), E("Pecset", ""), E("FajlnevbeEgyediazonosito", "0")).ToString()));
            // pdftotext ends each page with a form feed, so one form feed per file means only the
            // cover page was written.
            Assert.Equal(new[] { 1, 1 }, Directory.GetFiles(_dir, "83*.pdf").Select(f => PdfTests.Text(f).Count(c => c == '\f')));
        }

        [SqlFact]
        public void KilepoPDFosszefuzKeepsTheSourcesWhenOneCannotBeMerged()
        {
            Assert.Equal(1, Call(Utils.PdfNyomtato.PdfNyomtatvany.PrintPdf, E("Tipus", "08"), E("AktEv", "2023"),
                E("XmlAdat", PdfTests.Form08("adozo_nev=Kiss Ödön")), E("PdfDest", _dir + "8312345678_Kiss_Kilepo_1.pdf")));
            // A text file under a PDF name cannot be merged.
            File.WriteAllText(_dir + "8312345678_Rossz_Kilepo_1.pdf", "nem PDF");
            using (var user = new User())
            {
                Assert.Equal(0, TestSupport.Call(Utils.PdfNyomtato.PdfNyomtatvany.KilepoPDFosszefuz, E("XML", E("PdfHonnan", _dir),
                    E("fnevek", E("fnev", "8312345678_Kiss_Kilepo_1.pdf"), E("fnev", "8312345678_Rossz_Kilepo_1.pdf"))).ToString()));
                Assert.Single(user.Messages);
            }
            // Both sources remain after the failed merge.
            Assert.Equal(2, Directory.GetFiles(_dir, "*_Kilepo_1.pdf").Length);
        }
    }
}

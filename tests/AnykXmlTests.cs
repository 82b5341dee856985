using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ClosedXML.Excel;
using Db.Model.Ceg;
using Db.Utils;
using LinqToDB;
using Xunit;

namespace Bridario.Tests
{
    /// <summary>
    /// The payroll tables the return XML jobs (J10, J13) read, in their plainest T-SQL form, and a
    /// folder with the ANYK import starter (stubs/ANYK) that the setting beallitasok.ANYKUtvonal names.
    /// </summary>
    public class AnykDbFixture : SqlServerFixture
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "anyk-" + Guid.NewGuid().ToString("N"));

        public AnykDbFixture()
        {
            if (Server == null) return;
            Directory.CreateDirectory(Dir);
            string bin = GlobalVars.Paths.GetAssemblyPath();
            File.Copy(Path.Combine(bin, "..", "..", "..", "stubs", "ANYK", "abevjava_start_import.bat"), Path.Combine(Dir, "abevjava_start_import.bat"));
            const string d = "decimal(15,2)", s = "varchar(50)";
            Execute(new[] { "create table Queue_Paramters (Id uniqueidentifier primary key, Paramter nvarchar(max))",
                "create table s_beallitasok (BeallitasNev varchar(100), BeallitasErtek varchar(max))",
                "create function dbo.ufn_GetConfig(@name varchar(100)) returns varchar(max) as begin return (select BeallitasErtek from s_beallitasok where BeallitasNev = @name) end",
                $"create table t_cegadatok (Cegneve {s}, RoviditettCegnev {s}, CIrsz {s}, CHely {s}, CUtca {s}, CKozterJelleg {s}, CHazszam {s}, LevIrsz {s}, LevHely {s}, LevUtca {s}, " +
                $"LevKozterJelleg {s}, LevHazszam {s}, KapcsolattartoNeve {s}, KapcsolattartoTel {s}, Adoszam {s}, Adoazonosito {s})",
                "insert into t_cegadatok values ('Teszt Kft.', 'Teszt', '1111', 'Budapest', 'Fő', 'utca', '1.', '1112', 'Budapest', 'Posta', 'út', '2.', 'Ügyintéző Éva', '+3611234567', '12345676-2-42', '')",
                "create table t_egyedi (Egyedijel int)",
                $"create table t_torzs (Egyedijel int, AdoazonositoJel {s}, Tajszam {s}, CsaladiNev {s}, Utonev {s}, Belepes datetime, Kilepes datetime)",
                $"create table t_munkaltatok (Egyedijel int, Sorszam int, Adoszam {s}, Nev {s}, Cimtipus {s}, Jelleg {s})",
                "create table t_Szamfejt (Egyedijel int, Honap int, HokoziSzama int)",
                $"create table t_08M (M08_Azon int, Honap int, JavSorsz int, Egyedijel int, nev {s}, adoazonosito_jel {s}, Adoszam {s}, csaladi_titulus {s}, csaladi_vnev {s}, csaladi_knev {s}, Nyugdijas int)",
                $"create table t_08A (Honap int, JavSorsz int, adoszam {s}, adoazonosito_jel {s}, nev {s}, csaladi_vnev {s}, csaladi_knev {s}, MunkaadoFormakod {s})",
                $"create table t_0804 (M08Azon int, S1A {s}, S301C {d}, S302C {d}, S305C {d}, S306C {d}, S312C {d})",
                $"create table t_0805 (M08Azon int, S321A {s}, S321B {d}, S322A {s}, S322B {d}, S323B {d}, S324B {d})",
                "create table t_0806 (M08Azon int, t0806kod int)",
                $"create table t_0806E (t0806kod int, Sorszam int, Osszeg {d})",
                $"create table t_0807 (M08Azon int, S385C {d}, S386A {s}, S386C {d}, S386D {d})",
                "create table t_0808 (M08Azon int)",
                "create table t_0809 (M08Azon int)",
                $"create table t_080901 (M08Azon int, S604C {s}, S605C {d})",
                $"create table t_080902 (M08Azon int, S07A {s}, S630C {d}, S640C {d}, S643C {d})",
                $"create table t_0810 (M08Azon int, ekho_jelolje_10 {s}, sportolo_jelolese_10 {s})",
                $"create table t_0811 (M08Azon int, _08_art1_11 {s}, S676A {s}, S676C {d}, S677A {s}, S677C {d})",
                $"create table t_0812 (M08Azon int, S5A {s}, l701 {s}, S701E {d}, S701F {s})",
                $"create table t_080103 (t_08_01_03_kod int, JavSorsz int, Honap int, lapszam_0103 int, S101C {d})",
                $"create table t_080103E (t_08_01_03_kod int, Sorszam int, Osszeg {d})",
                $"create table t_0803 (JavSorsz int, Honap int, ismetelt_onellenorzes {s}, S401C {d})",
                "create table t_080303 (JavSorsz int, Honap int)" });
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }

    // J10, J13: the return XML jobs for ANYK, run as the payroll program runs them (parameters XML in
    // Queue_Paramters, then Class.Method(guid)) on made-up payroll rows.
    [Collection(SqlServerFixture.Serial)]
    public class AnykXmlTests : IClassFixture<AnykDbFixture>
    {
        private static readonly XNamespace Ns = "http://www.apeh.hu/abev/nyomtatvanyok/2005/01";
        private readonly AnykDbFixture fx;

        public AnykXmlTests(AnykDbFixture fx)
        {
            this.fx = fx;
            if (SqlServerFixture.Server == null) return;
            fx.Open();
            foreach (string t in new[] { "s_beallitasok", "t_egyedi", "t_torzs", "t_munkaltatok", "t_Szamfejt", "t_08M", "t_08A", "t_0804", "t_0805", "t_0806", "t_0806E", "t_0807", "t_080902", "t_0812", "t_080103", "t_080103E", "t_0803" })
                fx.Execute("delete from " + t);
            fx.Execute($"insert into s_beallitasok values ('beallitasok.ANYKUtvonal', '{fx.Dir}')");
        }

        // Runs the job on the parameters XML; answers any MessageBox it shows and gives back its text.
        private static int Job(Func<string, int> job, string parameters, out string shown)
        {
            var id = Guid.NewGuid();
            Connection.LinqCon.Insert(new QueueParamter { Id = id, Paramter = "<XML>" + parameters + "</XML>" });
            string text = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray())
                    {
                        text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                        f.Close();
                    }
                };
                timer.Start();
                int result = job(id.ToString());
                shown = text;
                return result;
            }
        }

        private static int Job(Func<string, int> job, string parameters)
        {
            int result = Job(job, parameters, out string shown);
            Assert.Null(shown);
            return result;
        }

        // The mezo elements of each nyomtatvany, as "eazon=value".
        private static string[][] Forms(string path) => XDocument.Load(path).Root.Elements(Ns + "nyomtatvany")
            .Select(n => n.Element(Ns + "mezok").Elements(Ns + "mezo").Select(m => m.Attribute("eazon").Value + "=" + m.Value).ToArray()).ToArray();

        private string Imported(string file)
        {
            string path = Path.Combine(fx.Dir, "import", Path.GetFileName(file));
            for (int i = 0; i < 50 && !File.Exists(path); i++) Thread.Sleep(100);
            return path;
        }

        private void Setting(string name, string value) => fx.Execute($"insert into s_beallitasok values ('{name}', '{value}')");

        private string Out(string name) => Path.Combine(fx.Dir, name);

        private const string Params08 = "<Honap>2</Honap><JavSorsz>0</JavSorsz><EgyediTabla>t_egyedi</EgyediTabla><Telephely /><Szervezet />";

        private void Rows08()
        {
            fx.Execute("insert into t_egyedi values (1), (2)",
                "insert into t_08A values (2, 0, '12345676-2-42', '', 'Teszt Kft.', '', '', 'T')",
                "insert into t_08M values (11, 2, 0, 1, 'Nagy Béla', '8123456789', '', '', 'Nagy', 'Béla', 0), (12, 2, 0, 2, 'Kiss Anna', '8234567890', '', 'dr.', 'Kiss', 'Anna', 1)",
                "insert into t_0804 values (12, 'X', 150000.00, 0, null, null, null), (12, 'X', 20000.50, null, null, null, 0), (11, 'X', 300000, null, null, null, null)",
                "insert into t_0807 values (11, 100000, '02', 15000, 0)");
        }

        [SqlFact]
        public void CreateXml_WritesTheAPageAndAnMPagePerPersonAndHandsItToAnyk()
        {
            Rows08();
            Setting("beallitasok.AtadasANYKba.08", "True");
            Setting("NAV.XML.08Verzio", "3.0");
            string path = Out("08.xml");

            Assert.Equal(1, Job(Utils._08XML._08Xml.CreateXml, Params08 + $"<Path>{path}</Path><Valtozat>XML</Valtozat>"));

            var doc = XDocument.Load(path);
            Assert.Equal(Ns + "nyomtatvanyok", doc.Root.Name);
            var info = doc.Root.Elements(Ns + "nyomtatvany").Select(n => n.Element(Ns + "nyomtatvanyinformacio")).ToArray();
            Assert.Equal(new[] { "2308A", "2308M", "2308M" }, info.Select(i => i.Element(Ns + "nyomtatvanyazonosito").Value));
            Assert.Equal(new[] { "Kiss Anna", "Nagy Béla" }, info.Skip(1).Select(i => i.Element(Ns + "munkavallalo").Element(Ns + "nev").Value));
            Assert.Equal("3.0", info[0].Element(Ns + "nyomtatvanyverzio").Value);
            var forms = Forms(path);
            Assert.Equal(new[] { "0A0001C002A=12345676-2-42", "0A0001C014A=Teszt Kft.", "0A0001C039A=20230201", "0A0001C040A=20230228", "0A0001C044A=2", "0A0001C045A=1", "0D0001A0001A=12345676-2-42", "0H0001A0001A=12345676-2-42" }, forms[0]);
            Assert.Equal(new[] { "0A0001C001A=12345676-2-42", "0A0001C003A=Teszt Kft.", "0A0001C007A=8234567890", "0A0001C017A=dr.", "0A0001C018A=Kiss", "0A0001C019A=Anna", "0A0001E001A=20230201", "0A0001E002A=20230228",
                "0B0001A0001A=12345676-2-42", "0B0001A0002A=8234567890", "0B0001A0004A=dr.", "0B0001A0005A=Kiss", "0B0001A0006A=Anna", "0B0001C0301CA=150000", "0B0001C0302CA=0",
                "0B0002A0001A=12345676-2-42", "0B0002A0002A=8234567890", "0B0002A0004A=dr.", "0B0002A0005A=Kiss", "0B0002A0006A=Anna", "0B0002C0301CA=20000", "0B0002C0312CA=0" }, forms[1]);
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(Imported(path)));
        }
    }
}

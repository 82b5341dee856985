/*
 * Tests for the shared core: the log writers, config files and connection strings, service module
 * states, the backup comment XML, and the settings, singletons and DBSupport queries held in the
 * database. CoreTests uses plain facts, each working in a new temporary folder, and InBasePath
 * points the static IoHelper.BasePath at such a folder for the length of one call. CoreDbFixture
 * adds a common database named by Constants.KozosAdatbazis to SqlServerFixture, along with the
 * tables and functions that the core code reads. CoreDbTests opens that fixture in its
 * constructor. Its Rows helper empties a table before filling it, so an assertion sees only the
 * rows that were just written.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoBackupServicePlugin;
using BridaRioServiceCommon;
using BridaRioServiceCommon.Classes;
using BridaRioServiceCommon.Configs;
using Db.Model.Ceg;
using Db.Utils;
using GlobalVars;
using Helpers;
using LinqToDB;
using LinqToDB.Data;
using Xunit;

namespace Bridario.Tests
{
    [Collection(SqlServerFixture.Serial)]
    public class CoreTests
    {
        /// <summary>
        /// Each call creates a new uniquely named folder and returns its full path.
        /// </summary>
        private static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Reads the file that Paths.DefaultLogFile names for the folder, which is where the Log
        /// and L4NWrapper tests expect their output.
        /// </summary>
        private static string LogText(string dir) => File.ReadAllText(Paths.DefaultLogFile(dir));

        /// <summary>Runs the call with the settings files in a fresh folder (IoHelper.BasePath).</summary>
        private static void InBasePath(Action call)
        {
            // The old value is restored in finally, so a failing call cannot leave later tests
            // pointed at this folder.
            string old = IoHelper.BasePath;
            IoHelper.BasePath = NewDir();
            try { call(); }
            finally { IoHelper.BasePath = old; }
        }

        // J17: Log
        [Fact]
        public void WriteLogWritesIntoTheDatedFile()
        {
            string dir = NewDir();
            var log = new Log(dir);
            // Passing a char writes a line of 200 copies of it after the message. The MsgTyp
            // overload writes the message with Típus set to Error.
            log.WriteLog("Mentés indul", '*');
            log.WriteLog("Hiba történt", Log.MsgTyp.error);

            string text = LogText(dir);
            Assert.Contains("Típus:Info ProcessId:", text);
            Assert.Contains("Üzenet:Mentés indul\n" + new string('*', 200), text);
            Assert.Matches("Típus:Error ProcessId:.*Üzenet:Hiba történt", text);
        }

        [Fact]
        public void BufferFlushesInOrderWithoutExactDuplicates()
        {
            string dir = NewDir();
            var log = new Log(dir);
            // Buffered entries carry an order key. At flush they are sorted by it and joined into
            // one message, and an entry repeated with the same text and key is kept once. So
            // "első",1 twice and "első",3 give the lines első, második, első.
            log.AddLog("második", 2);
            // Errors are written as their own message, separate from the joined lines.
            log.AddError("hiba");
            log.AddLog("első", 1);
            log.AddLog("első", 1);
            log.AddLog("első", 3);
            // The warning must never reach the file, as the assertion below shows.
            log.AddWarning("figyelmeztetés");
            log.WriteLogsAndClearBuffer();
            // With MehetANaplozas false, plain entries are dropped at the next flush while errors
            // such as hiba2 are still written.
            log.MehetANaplozas = false;
            log.AddLog("nem kell");
            log.AddError("hiba2");
            log.WriteLogsAndClearBuffer();

            string text = LogText(dir);
            Assert.Contains("Üzenet:első\nmásodik\nelső ", text);
            Assert.Contains("Üzenet:hiba ", text);
            Assert.Contains("Üzenet:hiba2 ", text);
            Assert.DoesNotContain("figyelmeztetés", text);
            Assert.DoesNotContain("nem kell", text);
        }

        [Fact]
        public void ContextsPrefixMessagesOutermostFirst()
        {
            string dir = NewDir();
            // LogFilePath is static, so every later L4NWrapper call in this process writes into
            // this folder.
            L4NWrapper.LogFilePath = dir;
            // Nested contexts prefix the message outermost first, joined by " --- ", and the
            // arguments are formatted in. "{0} hiba" with 2 therefore becomes "Import --- Sor 5
            // --- 2 hiba".
            using (L4NWrapper.CreateThreadLogContext("Import"))
            using (L4NWrapper.CreateThreadLogContext("Sor 5"))
                L4NWrapper.Info("{0} hiba", 2);
            // Contexts belong to a thread. The other thread's line starts with its own context
            // only, without the "Fő szál" context that is open around it on this thread.
            var other = new System.Threading.Thread(() => { using (L4NWrapper.CreateThreadLogContext("Másik szál")) L4NWrapper.Info("vége"); });
            using (L4NWrapper.CreateThreadLogContext("Fő szál"))
            {
                other.Start();
                other.Join();
            }
            // An exception is logged as its type name followed by its message.
            L4NWrapper.Error(new InvalidOperationException("rossz sor"));

            string text = LogText(dir);
            Assert.Contains("Üzenet:Import --- Sor 5 --- 2 hiba", text);
            Assert.Contains("Üzenet:Másik szál --- vége", text);
            Assert.Contains("Üzenet:System.InvalidOperationException: rossz sor", text);
        }

        // J18: ConfigFileHandler and Connection
        [Fact]
        public void ConfigFileHandlerRoundTripsThroughFileAndString()
        {
            string file = Path.Combine(NewDir(), "sql.xml");
            var p = new SqlParams { SqlServer = "127.0.0.1,14344", User = "sa", Pw = "jelszó", InitialCatalog = "sc2023CegA" };

            // SerializeToXml writes the object to the handler's file and reports the outcome in
            // succes. A second handler on the same file reads the values back.
            Assert.True(ConfigFileHandler.ConfigFromFile(file).SerializeToXml(p).succes);
            SqlParams back = ConfigFileHandler.ConfigFromFile(file).DeserializeToObject<SqlParams>();
            Assert.Equal("jelszó", back.Pw);
            Assert.Equal("sc2023CegA", back.InitialCatalog);

            // SerializeToString returns XML that a string-based handler can read back, here into
            // an existing instance through ref.
            string xml = ConfigFileHandler.ConfigFromString("").SerializeToString(p, true);
            var fromString = new SqlParams();
            ConfigFileHandler.ConfigFromString(xml).DeserializeToObject(ref fromString);
            Assert.Equal("127.0.0.1,14344", fromString.SqlServer);
            Assert.Equal("jelszó", fromString.Pw);

            // SerializeToXml on a handler made from a string reports failure.
            Assert.False(ConfigFileHandler.ConfigFromString(xml).SerializeToXml(p).succes);
            xml = ConfigFileHandler.SerializeObjectToString(p); // with its XML declaration
            Assert.Equal("jelszó", ConfigFileHandler.ConfigFromString(xml).DeserializeToObject<SqlParams>().Pw);
        }

        /// <summary>
        /// An OLE DB style string with Provider and Application Name keys, used as input for the
        /// conversions below.
        /// </summary>
        private const string Ole = "Provider=SQLOLEDB.1;Password=titok;Persist Security Info=True;User ID=sa;Initial Catalog=sc2023CegA;Data Source=127.0.0.1,14344;Application Name=BaBér";

        [Fact]
        public void OleStringBecomesSqlClientString()
        {
            // GetConnectionString drops Provider and Application Name, keeps the other keys in
            // their order and appends Pooling=false. The second case shows that keys keep their
            // spelling, duplicates included, and that only the space after a separator is removed.
            Assert.Equal("Password=titok;Persist Security Info=True;User ID=sa;Initial Catalog=sc2023CegA;Data Source=127.0.0.1,14344;Pooling=false",
                Connection.GetConnectionString(Ole));
            Assert.Equal("data source=x;Password=p;Data Source=srv;Pooling=false", Connection.GetConnectionString("data source=x; Password=p;Data Source=srv"));
            // The tempdb variant differs only in Initial Catalog.
            Assert.Equal("Password=titok;Persist Security Info=True;User ID=sa;Initial Catalog=tempdb;Data Source=127.0.0.1,14344;Pooling=false",
                Connection.GetConnectionStringForTempDB(Ole));
            Assert.Equal("sc2023CegA", Connection.GetInitialCatalog(Ole));
            // A string without Initial Catalog yields master.
            Assert.Equal("master", Connection.GetInitialCatalog("Provider=SQLOLEDB.1;Data Source=srv"));
        }

        [Fact]
        public void MakeConnectionStringDropsTheLoginWithSspi()
        {
            var p = new SqlParams { SqlServer = "127.0.0.1,14344", User = "sa", Pw = "titok" };
            // With a SQL login the result carries server, catalog, user and password, with Persist
            // Security Info on and pooling off.
            var b = new SqlConnectionStringBuilder(Connection.MakeConnectionString(p, "sc2023CegA"));
            Assert.Equal(("127.0.0.1,14344", "sc2023CegA", "sa", "titok", true, false, false), (b.DataSource, b.InitialCatalog, b.UserID, b.Password, b.PersistSecurityInfo, b.IntegratedSecurity, b.Pooling));
            // Sspi switches to integrated security and leaves user and password empty. With no
            // catalog argument the catalog becomes master, and an empty SqlParams gives an empty
            // string.
            p.Sspi = true;
            b = new SqlConnectionStringBuilder(Connection.MakeConnectionString(p));
            Assert.Equal(("master", "", "", false, true), (b.InitialCatalog, b.UserID, b.Password, b.PersistSecurityInfo, b.IntegratedSecurity));
            Assert.Equal("", Connection.MakeConnectionString(new SqlParams()));
        }

        // J19: BridaRioServiceCommon
        [Fact]
        public void ConfigAutoBackupSavesProtectedAndLoadsPlainPasswords() => InBasePath(() =>
        {
            // The file must not contain the password, yet LoadConfig returns it in plain form.
            // BridarioYear "2023" comes back as Year 2023, and the Timing is kept as it was.
            var cfg = new ConfigAutoBackup();
            cfg.AutoBackupYears.Add(new ConfigAutoBackup.Years(new BridarioConnection { SQLServerName = "127.0.0.1,14344", Username = "sa", Password = "titok", BridarioYear = "2023" },
                new ServiceHelperPrireDor.ServiceTimer { Timing = "0 0 2 * * ?" }, true, true, false, "/tmp/save", "", ""));

            Assert.True(ConfigAutoBackup.SaveConfig(cfg));
            Assert.DoesNotContain("titok", File.ReadAllText(FileNames.AutoBackupConfigFileName));

            ConfigAutoBackup.Years year = ConfigAutoBackup.LoadConfig().AutoBackupYears[0];
            Assert.Equal("titok", year.bridarioConnection.Password);
            Assert.Equal(2023, year.Year);
            Assert.Equal("0 0 2 * * ?", year.serviceTimer.Timing);
        });

        [Fact]
        public void ConfigClassLoadsPlainPasswordsOnlyWhenAsked() => InBasePath(() =>
        {
            var cc = new ConfigClass();
            cc.config.bridarioConnection.SQLServerName = "127.0.0.1,14344";
            // The passwords are stored already protected. A plain new ConfigClass() keeps them
            // that way, while ConfigClass(true) has to turn them back into the plain values.
            cc.config.bridarioConnection.Password = "titok".Protect("PLACEHOLDER_ENTROPY");
            cc.config.serviceSetting.Password = "szerviz".Protect("PLACEHOLDER_ENTROPY");
            cc.SaveToXml();

            Assert.NotEqual("titok", new ConfigClass().config.bridarioConnection.Password);
            var plain = new ConfigClass(true).config;
            Assert.Equal("titok", plain.bridarioConnection.Password);
            Assert.Equal("szerviz", plain.serviceSetting.Password);
            Assert.Equal("127.0.0.1,14344", plain.bridarioConnection.SQLServerName);
        });

        /// <summary>
        /// A test module that records the Status seen inside OnStart and returns Result from both
        /// OnStart and OnStop, so that failure paths can be forced.
        /// </summary>
        private class Module : ServiceModuleBase
        {
            public ServiceModuleStatus During;
            public bool Result = true;
            protected override bool OnStart() { During = Status; return Result; }
            protected override bool OnStop() => Result;
        }

        [Fact]
        public void ServiceModuleStartsOnlyFromStopped()
        {
            var m = new Module();
            // A start from Stopped calls OnStart while Status already reads Started, and the
            // status stays Started when OnStart succeeds.
            Assert.True(m.Start());
            Assert.Equal(ServiceModuleStatus.Started, m.During);
            Assert.Equal(ServiceModuleStatus.Started, m.Status);
            // The marker shows that a second Start is refused without calling OnStart, because
            // During still holds Stopped afterwards.
            m.During = ServiceModuleStatus.Stopped;
            Assert.False(m.Start());
            Assert.Equal(ServiceModuleStatus.Stopped, m.During);
            Assert.True(m.Stop());
            // After Stop, an OnStart that returns false leaves the status Stopped, and Stop then
            // returns false.
            m.Result = false;
            Assert.False(m.Start());
            Assert.Equal(ServiceModuleStatus.Stopped, m.Status);
            Assert.False(m.Stop());
        }

        [Fact]
        public void ConfigSavesSqlServerIntoANewFile()
        {
            string file = Path.Combine(NewDir(), "Config.xml");
            // Config writes to a file that did not exist before, and a new Config on the same path
            // reads SqlServer back.
            var cfg = new BridaRioServiceCommon.Config(file) { SqlServer = "127.0.0.1,14344" };
            cfg.Save();
            Assert.Equal("127.0.0.1,14344", new BridaRioServiceCommon.Config(file).SqlServer);
        }

        [Fact]
        public void AutoBackupServiceConfigRoundTrip() => InBasePath(() =>
        {
            var abc = new AutoBackupConfig();
            var y = new Years { Year = 2023, CommonDb = true, SavePath = "/tmp/save" };
            y.CompanyDbs.CompanyDb.Add("sc2023CegA");
            y.sqlParams.SqlServer = "127.0.0.1,14344";
            abc.Years.Add(y);
            // Runs inside InBasePath, so the file is written to and read from a fresh folder.
            // Year, CommonDb flag, company list and SQL server must all come back unchanged.
            AutoBackupServiceConfigHandler.WriteConfig(abc);

            Years back = AutoBackupServiceConfigHandler.ReadConfig().Years[0];
            Assert.Equal(2023, back.Year);
            Assert.True(back.CommonDb);
            Assert.Equal("sc2023CegA", back.CompanyDbs.CompanyDb[0]);
            Assert.Equal("127.0.0.1,14344", back.sqlParams.SqlServer);
        });

        // J20: Classes
        [Fact]
        public void BackupCommentCarriesTheMachineFacts()
        {
            var mp = new Classes.MentesParams { Cegneve = "Teszt Kft.", AktualisEv = "2023", UserName = "sa" };
            // MentesParamstoXml is private, so it is reached by reflection on a BackUp built with
            // true. It returns a <COMMENT> element with the given fields plus the machine name,
            // processor type, memory in KiB and CPU speed.
            MethodInfo toXml = typeof(BackUp).GetMethod("MentesParamstoXml", BindingFlags.NonPublic | BindingFlags.Instance);
            string xml = (string)toXml.Invoke(new BackUp(true), new object[] { mp });

            Assert.StartsWith("<COMMENT>", xml);
            Assert.Contains("<Cegneve>Teszt Kft.</Cegneve>", xml);
            Assert.Contains($"<ComputerName>{Environment.MachineName}</ComputerName>", xml);
            Assert.Matches("<ProcessorType>.+</ProcessorType>\\s*<PhysMemory>[0-9 ]+ KiB</PhysMemory>\\s*<CPUSpeed>[0-9 ]+ Mhz</CPUSpeed>", xml);
        }
    }

    /// <summary>The payroll database objects the core code reads, in their plainest T-SQL form.</summary>
    public class CoreDbFixture : SqlServerFixture
    {
        public const string Kozos = Constants.KozosAdatbazis;

        /// <summary>
        /// The config objects plus s_configxml, created both in the common database and in the
        /// fixture's own database so that each settings singleton finds its tables.
        /// </summary>
        private static readonly string[] Settings = ConfigObjects.Concat(new[] { "create table s_configxml (name varchar(100), value nvarchar(max))" }).ToArray();

        public CoreDbFixture()
        {
            if (Server == null) return;
            // Drop then create, so leftovers from an earlier run do not matter.
            ExecuteIn("master", $"if db_id('{Kozos}') is not null drop database {Kozos}", $"create database {Kozos}");
            ExecuteIn(Kozos, Settings);
            Execute(Settings);
            // The company database gets one address row in t_cegadatok, an empty t_honapok and
            // syn_Kozos_t_cegek as a plain table. Its functions fix the year at 2023, the month at
            // 3 and the bounds of March. fn_GetConditions returns only the MagnetInterface group.
            Execute("create table t_cegadatok (Cegneve varchar(100), RoviditettCegnev varchar(50), CIrsz varchar(10), CHely varchar(50), CUtca varchar(50), CKozterJelleg varchar(20), CHazszam varchar(10), Clph varchar(10), CEmAjt varchar(10), LevIrsz varchar(10), LevHely varchar(50), LevUtca varchar(50), LevKozterJelleg varchar(20), LevHazszam varchar(10), KapcsolattartoNeve varchar(50), KapcsolattartoTel varchar(20))",
                "insert into t_cegadatok values ('Teszt Kft.', 'Teszt', '1111', 'Budapest', 'Fő', 'utca', '1.', 'A', '2/3', null, null, null, null, null, null, null)",
                "create table t_honapok (Honap int, Allapota int)",
                "create table syn_Kozos_t_cegek (Cegnev varchar(100), Adatbazisnev varchar(100), ElozoEviAdatbazisnev varchar(100))",
                "create function dbo.ufn_GetActYear() returns int as begin return 2023 end",
                "create function dbo.ufn_GetActMonth() returns int as begin return 3 end",
                "create function dbo.ufn_GetActMonthStart() returns datetime as begin return cast('20230301' as datetime) end",
                "create function dbo.ufn_GetActMonthEnd() returns datetime as begin return cast('20230331' as datetime) end",
                "create function dbo.fn_GetConditions() returns table as return (select 'MagnetInterface' as conditiongroupid)");
            // Links the company to this fixture's database and names the common database as the
            // previous-year database, which SingletonsComeFromTheDatabase expects back.
            ExecuteWith("insert into syn_Kozos_t_cegek values ('Teszt Kft.', @db, @kozos)", new { db = Database, kozos = Kozos });
        }

        public override void Dispose()
        {
            // Base disposal runs first, then the common database this fixture created is dropped.
            base.Dispose();
            if (Server != null) ExecuteIn("master", $"drop database {Kozos}");
        }
    }

    [Collection(SqlServerFixture.Serial)]
    public class CoreDbTests : IClassFixture<CoreDbFixture>
    {
        private readonly CoreDbFixture fx;

        public CoreDbTests(CoreDbFixture fx)
        {
            this.fx = fx;
            // xUnit builds this class anew for each test, so Open runs before every test, and only
            // when a server is configured.
            if (SqlServerFixture.Server != null) fx.Open();
        }

        /// <summary>
        /// Empties T's table through Connection.LinqCon and inserts the given rows. Called with no
        /// rows, it only clears the table.
        /// </summary>
        private static void Rows<T>(params T[] rows) where T : class
        {
            Connection.LinqCon.GetTable<T>().Truncate();
            foreach (T row in rows) Connection.LinqCon.Insert(row);
        }

        private static SBeallitasok B(string nev, string ertek) => new SBeallitasok { BeallitasNev = nev, BeallitasErtek = ertek };
        private static THonapok H(int honap, int allapota) => new THonapok { Honap = honap, Allapota = allapota };

        // J17: settings kept in the database
        [SqlFact]
        public void SettingsAreReadAndWrittenInTheirOwnDatabase()
        {
            // CegCfg writes to the company database and KozosCfg to the common one, so a key set
            // through one of them reads as empty through the other.
            Singletons.CegCfg.SetString("NAV.XML.08Verzio", "2.0");
            Singletons.KozosCfg.SetString("beallitasok.ANYKUtvonal", "/opt/abevjava");
            Assert.Equal("2.0", Singletons.CegCfg.AsString("NAV.XML.08Verzio"));
            Assert.Equal("/opt/abevjava", Singletons.KozosCfg.AsString("beallitasok.ANYKUtvonal"));
            Assert.Equal("", Singletons.CegCfg.AsString("beallitasok.ANYKUtvonal"));

            Singletons.CegCfgXml.SetString("Oszlopok", "<a/>");
            // Setting an existing name replaces its value. AsString returns the supplied default
            // for a missing name.
            Singletons.CegCfgXml.SetString("Oszlopok", "<b/>");
            Singletons.KozosCfgXml.SetString("Oszlopok", "<k/>");
            Assert.Equal("<b/>", Singletons.CegCfgXml.AsString("Oszlopok"));
            Assert.Equal("<k/>", Singletons.KozosCfgXml.AsString("Oszlopok"));
            Assert.Equal("nincs", Singletons.KozosCfgXml.AsString("Hianyzo", "nincs"));
        }

        [SqlFact]
        public void GetValueDefaultsAndConversions()
        {
            var cfg = Singletons.CegCfg;
            // A missing key gives the supplied default, or false from AsBool when no default is
            // given.
            Assert.Equal(7, cfg.AsInt("Hianyzo", 7));
            Assert.False(cfg.AsBool("Hianyzo"));
            cfg.SetInt("Int", 42);
            cfg.SetFloat("Float", 1.5f);
            cfg.SetBool("Bool", true);
            Assert.Equal(42, cfg.AsInt("Int"));
            // Numbers are stored as text, so the int reads back as "42".
            Assert.Equal("42", cfg.AsString("Int"));
            // Hungarian culture uses a comma as its decimal separator, yet the stored float still
            // reads back as 1.5.
            Assert.Equal(1.5f, TestSupport.Hungarian(() => cfg.AsFloat("Float"))); // read back under Hungarian settings
            Assert.True(cfg.AsBool("Bool", false));
            cfg.SetBool("Bool", false);
            Assert.False(cfg.AsBool("Bool", true));
            cfg.SetString("Szoveg", "abc");
            // A non-numeric value makes AsInt throw FormatException instead of falling back to a
            // default.
            Assert.Throws<FormatException>(() => cfg.AsInt("Szoveg"));
        }

        [SqlFact]
        public void SingletonsComeFromTheDatabase()
        {
            // ResetVars reloads the cached values, so they match the fixture: the short name from
            // t_cegadatok, MagnetInterface 1 because fn_GetConditions returns that group, and
            // SalarifyInterface 0 because it does not return that one.
            Singletons.ResetVars(out _);
            Assert.Equal("Teszt Kft.", Singletons.CegNev);
            Assert.Equal("Teszt", Singletons.CegRovidNev);
            Assert.Equal(2023, Singletons.ActYear);
            Assert.Equal(CoreDbFixture.Kozos, Singletons.ElozoEviCegAdatbazisNev);
            Assert.Equal(1, Singletons.MagnetInterface);
            Assert.Equal(0, Singletons.SalarifyInterface);
            Singletons.ResetVars(out _);
            // When the previous-year name points at a database the server does not have, the name
            // comes back empty.
            Connection.LinqCon.Execute("update syn_Kozos_t_cegek set ElozoEviAdatbazisnev = @n", new DataParameter("n", "sc2022Torolt"));
            Assert.Equal("", DBSupport.GetElozoEviCegAdatbazisNev());
        }

        // J18: DBSupport and SqlHelper
        [SqlFact]
        public void DbSupportQueries()
        {
            // Month 3 and its first and last day come from the fixture's functions.
            Assert.Equal(3, DBSupport.GetActMonth());
            Assert.Equal(new DateTime(2023, 3, 1), DBSupport.GetActMonthStart());
            Assert.Equal(new DateTime(2023, 3, 31), DBSupport.GetActMonthEnd());
            // The address joins postcode, town, street, street type, house number, Clph and CEmAjt
            // with single spaces. Once Clph is null its slot stays empty, which leaves two spaces
            // between "1." and "2/3".
            Assert.Equal("1111 Budapest Fő utca 1. A 2/3", DBSupport.GetAktualisCegCime());
            Connection.LinqCon.Execute("update t_cegadatok set Clph = null");
            Assert.Equal("1111 Budapest Fő utca 1.  2/3", DBSupport.GetAktualisCegCime());
            Assert.NotEmpty(DBSupport.GetSQLProperty(DBSupport.SQLPropertyType.productversion));
            // No other connection is open at first. A second one with a different WorkstationID
            // and an ApplicationName of BaBér 2023 makes the check return true while it is open.
            Assert.False(DBSupport.MasokIsHasznaljak());
            var other = new SqlConnectionStringBuilder(SqlServerFixture.ConnectionString(fx.Database)) { WorkstationID = "MASIK-GEP", ApplicationName = "BaBér 2023" };
            using (var con = new SqlConnection(other.ConnectionString))
            {
                con.Open();
                Assert.True(DBSupport.MasokIsHasznaljak());
            }
        }

        [SqlFact]
        public void PaymentDays()
        {
            // With no settings, TPfizetesNap gives the last day of the given month (2023-02-28)
            // and BerfizetesNap gives DateTime(0).
            Rows<SBeallitasok>();
            Assert.Equal(new DateTime(2023, 2, 28), DBSupport.TPfizetesNap(2023, 2));
            Assert.Equal(new DateTime(0), DBSupport.BerfizetesNap(2023, 2));

            // "T" moves the day into the next month: day 10 for month 3 gives April 10, and day 5
            // for December rolls over to 2024-01-05.
            Rows(B("TPfizetesHo", "T"), B("TPfizetesNap", "10"), B("BerfizetesHo", "T"), B("BerfizetesNap", "5"));
            Assert.Equal(new DateTime(2023, 4, 10), DBSupport.TPfizetesNap(2023, 3));
            Assert.Equal(new DateTime(2024, 1, 5), DBSupport.BerfizetesNap(2023, 12));

            // Day 31 is clamped to the month's length, so February 2023 gives the 28th. A
            // non-numeric day such as "x" gives DateTime(0).
            Rows(B("TPfizetesHo", "A"), B("TPfizetesNap", "31"), B("BerfizetesHo", "A"), B("BerfizetesNap", "x"));
            Assert.Equal(new DateTime(2023, 2, 28), DBSupport.TPfizetesNap(2023, 2));
            Assert.Equal(new DateTime(0), DBSupport.BerfizetesNap(2023, 2));
            // "A" keeps the given month: day 10 for March gives March 10, and day 31 for February
            // is clamped to February 28.
            Rows(B("TPfizetesHo", "A"), B("TPfizetesNap", "10"), B("BerfizetesHo", "A"), B("BerfizetesNap", "31"));
            Assert.Equal(new DateTime(2023, 3, 10), DBSupport.TPfizetesNap(2023, 3));
            Assert.Equal(new DateTime(2023, 2, 28), DBSupport.BerfizetesNap(2023, 2));
            // "T" with day 31 clamps in the following month: month 2 gives March 31, and month 3
            // gives April 30.
            Rows(B("TPfizetesHo", "T"), B("TPfizetesNap", "31"), B("BerfizetesHo", "T"), B("BerfizetesNap", "31"));
            Assert.Equal(new DateTime(2023, 3, 31), DBSupport.TPfizetesNap(2023, 2));
            Assert.Equal(new DateTime(2023, 4, 30), DBSupport.TPfizetesNap(2023, 3));
            Assert.Equal(new DateTime(2023, 3, 31), DBSupport.BerfizetesNap(2023, 2));
        }

        [SqlFact]
        public void AktualisHonapIsTheFirstOpenMonth()
        {
            // With these rows the default call gives 3, the month with Allapota 2, and the call
            // with true gives 2, the month with Allapota 3.
            Rows(H(1, 1), H(2, 3), H(3, 2), H(4, 0));
            Assert.Equal(3, DBSupport.AktualisHonap());
            Assert.Equal(2, DBSupport.AktualisHonap(true));
            // Month 13 with Allapota 2 still yields 12, and an empty table asked with true yields
            // 12 as well.
            Rows(H(12, 1), H(13, 2));
            Assert.Equal(12, DBSupport.AktualisHonap());
            Rows<THonapok>();
            Assert.Equal(12, DBSupport.AktualisHonap(true));
        }

        [SqlFact]
        public void SqlHelperReadsTables()
        {
            Rows(H(1, 2), H(2, 0));
            // GetDataTableFromString fills a DataTable with the query's rows in query order. The
            // cell is converted because it comes back as an object.
            DataTable dt = SqlHelper.GetDataTableFromString("select Honap, Allapota from t_honapok order by Honap");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(2, Convert.ToInt32(dt.Rows[0]["Allapota"]));
        }
    }
}

using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using AutoBackupServicePlugin;
using BridaRioServiceCommon;
using BridaRioServiceCommon.Classes;
using BridaRioServiceCommon.Configs;
using Db.Utils;
using GlobalVars;
using Helpers;
using Xunit;

namespace Bridario.Tests
{
    public class CoreTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string LogText(string dir) => File.ReadAllText(Paths.DefaultLogFile(dir));

        /// <summary>Runs the call with the settings files in a fresh folder (IoHelper.BasePath).</summary>
        private static void InBasePath(Action<string> call)
        {
            string old = IoHelper.BasePath;
            IoHelper.BasePath = NewDir();
            try { call(IoHelper.BasePath); }
            finally { IoHelper.BasePath = old; }
        }

        // J17: Log
        [Fact]
        public void WriteLogWritesIntoTheDatedFile()
        {
            string dir = NewDir();
            var log = new Log(dir);
            log.WriteLog("Mentés indul", '*');
            log.WriteLog("Hiba történt", Log.MsgTyp.error);

            string text = LogText(dir);
            Assert.Contains("Típus:Info", text);
            Assert.Contains("Üzenet:Mentés indul\n" + new string('*', 200), text);
            Assert.Contains("Típus:Error", text);
            Assert.Contains("Üzenet:Hiba történt", text);
        }

        [Fact]
        public void BufferFlushesInOrderWithoutExactDuplicates()
        {
            string dir = NewDir();
            var log = new Log(dir);
            log.AddLog("második", 2);
            log.AddError("hiba");
            log.AddLog("első", 1);
            log.AddLog("első", 1);
            log.AddLog("első", 3);
            log.AddWarning("figyelmeztetés");
            log.WriteLogsAndClearBuffer();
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
            L4NWrapper.LogFilePath = dir;
            using (L4NWrapper.CreateThreadLogContext("Import"))
            using (L4NWrapper.CreateThreadLogContext("Sor 5"))
                L4NWrapper.Info("{0} hiba", 2);
            L4NWrapper.Error("vége");

            string text = LogText(dir);
            Assert.Contains("Üzenet:Import --- Sor 5 --- 2 hiba", text);
            Assert.Contains("Üzenet:vége", text);
        }

        // J18: ConfigFileHandler and Connection
        [Fact]
        public void ConfigFileHandlerRoundTripsThroughFileAndString()
        {
            string file = Path.Combine(NewDir(), "sql.xml");
            var p = new SqlParams { SqlServer = "127.0.0.1,14344", User = "sa", Pw = "jelszó", InitialCatalog = "sc2023CegA" };

            Assert.True(ConfigFileHandler.ConfigFromFile(file).SerializeToXml(p).succes);
            SqlParams back = ConfigFileHandler.ConfigFromFile(file).DeserializeToObject<SqlParams>();
            Assert.Equal("jelszó", back.Pw);
            Assert.Equal("sc2023CegA", back.InitialCatalog);

            string xml = ConfigFileHandler.ConfigFromString("").SerializeToString(p, true);
            var fromString = new SqlParams();
            ConfigFileHandler.ConfigFromString(xml).DeserializeToObject(ref fromString);
            Assert.Equal("127.0.0.1,14344", fromString.SqlServer);
            Assert.Equal("jelszó", fromString.Pw);

            Assert.False(ConfigFileHandler.ConfigFromString(xml).SerializeToXml(p).succes);
        }

        private const string Ole = "Provider=SQLOLEDB.1;Password=titok;Persist Security Info=True;User ID=sa;Initial Catalog=sc2023CegA;Data Source=127.0.0.1,14344;Application Name=BaBér";

        [Fact]
        public void OleStringBecomesSqlClientString()
        {
            Assert.Equal("Password=titok;Persist Security Info=True;User ID=sa;Initial Catalog=sc2023CegA;Data Source=127.0.0.1,14344;Pooling=false",
                Connection.GetConnectionString(Ole));
            Assert.Equal("Data Source=srv;Pooling=false", Connection.GetConnectionString("data source=x; Password=p;Data Source=srv"));
        }

        [Fact]
        public void TempDbAndInitialCatalog()
        {
            string temp = Connection.GetConnectionStringForTempDB(Ole);
            Assert.Contains("Initial Catalog=tempdb", temp);
            Assert.DoesNotContain("sc2023CegA", temp);
            Assert.Contains("User ID=sa", temp);
            Assert.Equal("sc2023CegA", Connection.GetInitialCatalog(Ole));
        }

        [Fact]
        public void MakeConnectionStringDropsTheLoginWithSspi()
        {
            var p = new SqlParams { SqlServer = "127.0.0.1,14344", User = "sa", Pw = "titok" };
            var b = new SqlConnectionStringBuilder(Connection.MakeConnectionString(p, "sc2023CegA"));
            Assert.Equal(("127.0.0.1,14344", "sc2023CegA", "sa", "titok", true, false, false), (b.DataSource, b.InitialCatalog, b.UserID, b.Password, b.PersistSecurityInfo, b.IntegratedSecurity, b.Pooling));
            p.Sspi = true;
            b = new SqlConnectionStringBuilder(Connection.MakeConnectionString(p));
            Assert.Equal(("master", "", "", false, true), (b.InitialCatalog, b.UserID, b.Password, b.PersistSecurityInfo, b.IntegratedSecurity));
            Assert.Equal("", Connection.MakeConnectionString(new SqlParams()));
        }

        // J19: BridaRioServiceCommon
        [Fact]
        public void ConfigAutoBackupSavesProtectedAndLoadsPlainPasswords() => InBasePath(dir =>
        {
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
        public void ConfigClassLoadsPlainPasswordsOnlyWhenAsked() => InBasePath(dir =>
        {
            var cc = new ConfigClass();
            cc.config.bridarioConnection.SQLServerName = "127.0.0.1,14344";
            cc.config.bridarioConnection.Password = "titok".Protect("PLACEHOLDER_ENTROPY");
            cc.config.serviceSetting.Password = "szerviz".Protect("PLACEHOLDER_ENTROPY");
            cc.SaveToXml();

            Assert.NotEqual("titok", new ConfigClass().config.bridarioConnection.Password);
            var plain = new ConfigClass(true).config;
            Assert.Equal("titok", plain.bridarioConnection.Password);
            Assert.Equal("szerviz", plain.serviceSetting.Password);
            Assert.Equal("127.0.0.1,14344", plain.bridarioConnection.SQLServerName);
        });

        [Fact]
        public void ConfigReadsAndWritesTheSqlServerNode()
        {
            string file = Path.Combine(NewDir(), "Config.xml");
            File.WriteAllText(file, "<config><database/></config>");
            var cfg = new BridaRioServiceCommon.Config(file);
            Assert.Null(cfg.SqlServer);
            cfg.SqlServer = "127.0.0.1,14344";
            cfg.Save();
            cfg = new BridaRioServiceCommon.Config(file);
            Assert.Equal("127.0.0.1,14344", cfg.SqlServer);
            cfg.SqlServer = "srv2";
            cfg.Save();
            Assert.Equal("srv2", new BridaRioServiceCommon.Config(file).SqlServer);
        }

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
            Assert.True(m.Start());
            Assert.Equal(ServiceModuleStatus.Started, m.During);
            Assert.Equal(ServiceModuleStatus.Stopped, m.Status);
            m.Result = false;
            Assert.False(m.Start());
            Assert.False(m.Stop());
        }

        [Fact]
        public void AutoBackupServiceConfigRoundTrip() => InBasePath(dir =>
        {
            var abc = new AutoBackupConfig();
            var y = new Years { Year = 2023, CommonDb = true, SavePath = "/tmp/save" };
            y.CompanyDbs.CompanyDb.Add("sc2023CegA");
            y.sqlParams.SqlServer = "127.0.0.1,14344";
            abc.Years.Add(y);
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
            MethodInfo toXml = typeof(BackUp).GetMethod("MentesParamstoXml", BindingFlags.NonPublic | BindingFlags.Instance);
            string xml = (string)toXml.Invoke(new BackUp(true), new object[] { mp });

            Assert.StartsWith("<COMMENT>", xml);
            Assert.Contains("<Cegneve>Teszt Kft.</Cegneve>", xml);
            Assert.Contains($"<ComputerName>{Environment.MachineName}</ComputerName>", xml);
            Assert.Matches("<PhysMemory>[0-9 ]+ KiB</PhysMemory>", xml);
            Assert.Matches("<CPUSpeed>[0-9 ]+ Mhz</CPUSpeed>", xml);
            Assert.Matches("<ProcessorType>.+</ProcessorType>", xml);
            Assert.Contains("<Megjegyzes />", xml);
        }
    }
}

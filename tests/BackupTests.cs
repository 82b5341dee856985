/*
 * Runs the backup paths end to end against a live SQL Server from SqlServerFixture: the
 * command-line saver run in-process, a manual BackUp run, and the plug-in started inside the
 * example service host under mono. xUnit builds a new instance for each test, so the constructor
 * rebuilds sc2023Kozos and sc2023CegA every time, and every test starts from the same company
 * list, settings row and company data. Each test writes under its own temporary folder Dir. The
 * BackUp tests point the static IoHelper.BasePath at their settings folder and restore it in
 * finally. The Serial collection keeps these tests from running in parallel with other classes in
 * that collection.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AutoBackupServicePlugin;
using BridaRioServiceCommon.Configs;
using Helpers;
using Ionic.Zip;
using Xunit;

namespace Bridario.Tests
{
    /// <summary>
    /// The backup jobs against the SQL Server stand-in: the host's databases sc2023Kozos and
    /// sc2023CegA are made here; sc2023CegX is listed as a company but does not exist.
    /// </summary>
    [Collection(SqlServerFixture.Serial)]
    public class BackupTests
    {
        /// <summary>
        /// A fresh folder name for each instance, and so for each test; the subfolders under it are
        /// made by the code under test or by the test itself.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "bckp" + Guid.NewGuid().ToString("N"));

        public BackupTests()
        {
            // With no configured server the setup is skipped, so building the class does not fail.
            if (SqlServerFixture.Server == null) return;
            // Dropping before creating gives empty databases even when an earlier run left them
            // behind.
            foreach (string db in new[] { "sc2023Kozos", "sc2023CegA" })
                SqlServerFixture.ExecuteIn("master", $"if db_id('{db}') is not null drop database {db}", $"create database {db}");
            // ConfigObjects must create s_beallitasok here, because the settings row is inserted
            // into it below without a create.
            SqlServerFixture.ExecuteIn("sc2023Kozos", SqlServerFixture.ConfigObjects);
            // Two companies are listed, but only sc2023CegA is ever created, so the backup has to
            // cope with a listed database that is missing. The settings value True matches the
            // <Naplo>True</Naplo> that the first test expects.
            SqlServerFixture.ExecuteIn("sc2023Kozos",
                "create table t_cegek (Cegnev nvarchar(100), Adatbazisnev nvarchar(100), ElozoEviAdatbazisnev nvarchar(100), IndexHash nvarchar(100))",
                "insert into t_cegek values (N'Alfa Kft', 'sc2023CegA', '', '2023.1.5|abc'), (N'Xénia Bt', 'sc2023CegX', '', '2023.1.5|def')",
                "insert into s_beallitasok values ('mentes.kellnaplotmenteni', 'True')");
            // This row supplies the name and the oid that the first test expects in the archive
            // comment as Cegneve and DBAzonosito.
            SqlServerFixture.ExecuteIn("sc2023CegA",
                "create table t_cegadatok (oid uniqueidentifier, Cegneve nvarchar(100), RoviditettCegnev nvarchar(50))",
                "insert into t_cegadatok values ('6f9619ff-8b86-d011-b42d-00c04fc964ff', N'Alfa Kft', 'Alfa')");
        }

        /// <summary>
        /// Each access parses the fixture's connection string again, giving the data source, user
        /// and password used below.
        /// </summary>
        private static SqlConnectionStringBuilder Login => new SqlConnectionStringBuilder(SqlServerFixture.Server);

        /// <summary>
        /// Captures everything the saver prints so a test can assert on it, for example a rejected
        /// login. Console.Out is restored in finally even if Save throws, so later tests keep their
        /// console.
        /// </summary>
        private string Save(string password)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                // The switches select year 2023, both company databases and the common database
                // (/CDB=1), and point every path switch under Dir. The password comes from the
                // parameter so that a wrong one can be passed.
                BridarioSaveCmd.SaveCmd.Save(new[] { "/SQLSN=" + Login.DataSource, "/SQLUN=" + Login.UserID, "/SQLPW=" + password, "/Y=2023",
                    "/SDB=sc2023CegA,sc2023CegX", "/CDB=1", "/LP=" + Dir + "/lp", "/NP=" + Dir + "/lp", "/SP=" + Dir + "/save", "/LTF=1" });
            }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        [SqlFact]
        public void SaveCmdBacksUpTheChosenAndTheCommonDatabase()
        {
            Save(Login.Password);

            // Exactly one run folder must exist, and its name must end with the year and the
            // console suffix.
            string folder = Directory.GetDirectories(Dir + "/save").Single();
            Assert.EndsWith("_2023_console", folder);
            // The archive is named from the database name without its sc2023 prefix, so sc2023CegA
            // gives CegA.sc. It holds a single entry named after the database, and its metadata
            // sits as XML in the zip comment.
            using (ZipFile zip = ZipFile.Read(Path.Combine(folder, "CegA.sc")))
            {
                Assert.Equal("sc2023CegA", zip.Entries.Single().FileName);
                Assert.Contains("<Cegneve>Alfa Kft</Cegneve>", zip.Comment);
                Assert.Contains("<DBAzonosito>6f9619ff-8b86-d011-b42d-00c04fc964ff</DBAzonosito>", zip.Comment);
                Assert.Contains("<Naplo>True</Naplo>", zip.Comment);
            }
            Assert.True(File.Exists(Path.Combine(folder, "Kozos.sc")));
            // The missing sc2023CegX must not fail the run: the single log file has to name it as
            // skipped.
            string log = File.ReadAllText(Directory.GetFiles(folder, "*.log").Single());
            Assert.Contains("Mentés kihagyva, mert az adatbázis nem létezik: sc2023CegX", log);
        }

        [SqlFact]
        public void SaveCmdPrintsTheLoginError()
        {
            // With a wrong password the saver must print the server's login failure rather than
            // throw it out of Save.
            Assert.Contains("Login failed for user", Save("rossz"));
        }

        /// <summary>
        /// A manual run backs up a year with no schedule; without the date subfolder a second run
        /// replaces the archives and leaves no temporary files.
        /// </summary>
        [SqlFact]
        public void ManualRunsOfAnUnscheduledYear()
        {
            // BasePath is static, so it is pointed at Dir only for this test and restored in
            // finally.
            string old = IoHelper.BasePath;
            IoHelper.BasePath = Directory.CreateDirectory(Dir).FullName;
            try
            {
                var cfg = new ConfigAutoBackup();
                // The ServiceTimer has no Timing, so this year is unscheduled. The save path is
                // Dir/kezi and the two log paths are Dir/lp.
                cfg.AutoBackupYears.Add(new ConfigAutoBackup.Years(
                    new BridarioConnection { SQLServerName = Login.DataSource, Username = Login.UserID, Password = Login.Password, BridarioYear = "2023", SelectedDatabases = { "sc2023CegA" } },
                    new ServiceHelperPrireDor.ServiceTimer(), false, true, false, Dir + "/kezi", Dir + "/lp", Dir + "/lp"));
                Assert.True(ConfigAutoBackup.SaveConfig(cfg));
                // Two runs in a row: the second has to replace the archives the first one wrote.
                new BackUp().Execute(true);
                new BackUp().Execute(true);

                Assert.True(File.Exists(Dir + "/kezi/CegA.sc"));
                Assert.True(File.Exists(Dir + "/kezi/Kozos.sc"));
                // After both runs the _Mentes folder under the log path must hold no files.
                Assert.Empty(Directory.GetFiles(Dir + "/lp/_Mentes"));
            }
            finally { IoHelper.BasePath = old; }
        }

        /// <summary>
        /// The plug-in runs under the service host example, as the service runs it: one due year
        /// is backed up, and the saved config holds the new run times with the password protected.
        /// </summary>
        [SqlFact]
        public void ServiceHostStartsTheAutomaticBackup()
        {
            // Three levels above the test assembly is taken as the root that holds both the
            // example host and the plug-in's build output.
            string root = Path.GetFullPath(Path.Combine(GlobalVars.Paths.GetAssemblyPath(), "../../.."));
            string host = Path.Combine(root, "examples/ServiceHost/bin/Debug");
            string old = IoHelper.BasePath;
            // The config is saved into the host's own folder, which is where the host process
            // reads it from.
            IoHelper.BasePath = host;
            try
            {
                var cfg = new ConfigAutoBackup();
                // A year with no schedule is logged and passed over; it must not stop the start.
                cfg.AutoBackupYears.Add(new ConfigAutoBackup.Years(new BridarioConnection { BridarioYear = "2022" },
                    new ServiceHelperPrireDor.ServiceTimer(), false, true, false, Dir + "/auto2022", Dir + "/lp", Dir + "/lp"));
                // A cron-style Timing makes the 2023 year scheduled, so the host backs it up when
                // it starts.
                cfg.AutoBackupYears.Add(new ConfigAutoBackup.Years(
                    new BridarioConnection { SQLServerName = Login.DataSource, Username = Login.UserID, Password = Login.Password, BridarioYear = "2023", SelectedDatabases = { "sc2023CegA" } },
                    new ServiceHelperPrireDor.ServiceTimer { Timing = "0 0 2 * * ?" }, false, true, false, Dir + "/auto", Dir + "/lp", Dir + "/lp"));
                Assert.True(ConfigAutoBackup.SaveConfig(cfg));
                string saved = File.ReadAllText(Path.Combine(host, "Config_AutoBackup.xml"));
                Assert.DoesNotContain(Login.Password, saved);

                // The host gets the plug-in's build folder as its argument. Standard output is
                // read to the end before WaitForExit so that a full pipe cannot block the child.
                var run = Process.Start(new ProcessStartInfo("mono", $"\"{host}/ServiceHost.exe\" \"{root}/AutoBackupServicePlugin/bin/Debug\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();

                Assert.Contains("AutoBackupSP Start: True", output);
                Assert.True(File.Exists(Dir + "/auto/CegA.sc"));
                Assert.True(File.Exists(Dir + "/auto/Kozos.sc"));
                // Reloading has to give the plain password back, even though the file stores it
                // protected.
                ConfigAutoBackup.Years year = ConfigAutoBackup.LoadConfig().AutoBackupYears.Single(y => y.Year == 2023);
                Assert.Equal(Login.Password, year.bridarioConnection.Password);
                // The run must have stamped its times: a start within the last five minutes, a
                // stop no earlier than that start, and a next run in the future.
                Assert.True(year.serviceTimer.NextRun > DateTime.Now && year.serviceTimer.LastStop >= year.serviceTimer.LastStart && year.serviceTimer.LastStart > DateTime.Now.AddMinutes(-5));
                string log = File.ReadAllText(Directory.GetFiles(Path.Combine(host, "Logs_AutoBackup"), "*.log").Single());
                Assert.Contains("Automatikus mentési folyamat: 2023 évre elindult", log);
                Assert.Contains("Automatikus mentési folyamat: 2023 évre befejeződött", log);
                Assert.Contains("2022 évre nincs ütemezve automatikus mentési folyamat!", log);
            }
            finally
            {
                // The host folder is shared between runs, so the config written there is deleted
                // whatever the outcome.
                File.Delete(Path.Combine(host, "Config_AutoBackup.xml"));
                IoHelper.BasePath = old;
            }
        }
    }
}

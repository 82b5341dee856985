/*
 * Backs up SQL Server databases into .sc archives in a save folder. It takes one database for each
 * company row in a year's common table, and can also back up that year's common database. Execute
 * walks every configured year and uses its cron schedule and stored NextRun to decide whether a
 * run is due; a manual run takes every year. It then calls DoBackup and writes the changed timer
 * fields back to the config. BackCmd drives DoBackup directly for console runs. DoBackup opens the
 * static Connection.SQLCon and LinqCon on master, and getDBSize, getDBAzonosito and
 * BackupOneDatabase all query through that LinqCon.
 */
using BridaRioServiceCommon.Configs;
using Db.Utils;
using GlobalVars;
using Helpers;
using LinqToDB.Data;
using Quartz;
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.IO;

using Db.Model.Kozos;
using Utils.Compression;

namespace AutoBackupServicePlugin
{
    public class BackUp
    {
        private ConfigAutoBackup _configAutoBackup;
        /// <summary>
        /// Set at the start of each DoBackup call; it decides whether SendLogMsg writes to _log or
        /// to the console.
        /// </summary>
        private bool _logToFile;
        /// <summary>
        /// Replaced in DoBackup by a log placed in that run's save folder.
        /// </summary>
        private Log _log = new Log("");
        /// <summary>
        /// Skips Init, so _configAutoBackup stays null. An instance built this way serves only
        /// BackCmd, which calls DoBackup with its own year config; calling Execute on it would
        /// dereference the null config.
        /// </summary>
        public BackUp(bool cmd) { }

        public BackUp()
        {
            Init();
        }

        public void Init()
        {
            _configAutoBackup = ConfigAutoBackup.LoadConfig();
        }

        /// <summary>
        /// With manual set, every year runs regardless of its schedule, and its timer fields are
        /// left untouched.
        /// </summary>
        public void Execute(bool manual = false)
        {
            foreach (ConfigAutoBackup.Years backupConfig in _configAutoBackup.AutoBackupYears)
            {
                // A year with an empty Timing runs only in a manual pass; otherwise the else
                // branch just logs that it is unscheduled.
                if (!string.IsNullOrEmpty(backupConfig.serviceTimer.Timing) || manual)
                {
                    // A manual run uses no fire time, so a year with no schedule runs as well.
                    DateTime nextTime = DateTime.MaxValue;
                    if (!manual)
                    {
                        CronExpression ce = new CronExpression(backupConfig.serviceTimer.Timing);
                        ce.TimeZone = TimeZoneInfo.Local;
                        // GetNextValidTimeAfter returns a nullable value. An expression with no
                        // later fire time makes .Value throw, which ends the whole pass before
                        // SaveConfig.
                        nextTime = ce.GetNextValidTimeAfter(DateTime.Now).Value.LocalDateTime;
                    }
                    // Example with a daily 02:00 schedule. The last run stored NextRun as the
                    // coming 02:00. At 15:00 the next fire time is that same 02:00, so NextRun is
                    // not earlier and nothing runs. Just after 02:00 the next fire time becomes
                    // the following 02:00, so NextRun is earlier and the backup runs.
                    if (backupConfig.serviceTimer.NextRun < nextTime || manual)
                    {
                        //log
                        ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(string.Format("{0} mentési folyamat: {1} évre elindult (szerver neve: {2})", manual ? "Kézi" : "Automatikus", backupConfig.Year, backupConfig.bridarioConnection.SQLServerName), Log.MsgTyp.info, '*');

                        if (!manual)
                        {
                            // NextRun advances before DoBackup, so a failed run is not retried
                            // until the following fire time.
                            backupConfig.serviceTimer.NextRun = nextTime;
                            backupConfig.serviceTimer.LastStart = System.DateTime.Now; //újraírja minden alkalommal
                        }

                        // DoBackup catches its own exceptions, so a failure only yields an error
                        // log here, and the loop goes on to the next year.
                        Classes.Result res = DoBackup(backupConfig);

                        //log
                        if (!res.succes)
                            ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(res.msg, Log.MsgTyp.error);
                        ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(string.Format("{0} mentési folyamat: {1} évre befejeződött (szerver neve: {2})", manual ? "Kézi" : "Automatikus", backupConfig.Year, backupConfig.bridarioConnection.SQLServerName), Log.MsgTyp.info, '*');

                        if (!manual)
                            backupConfig.serviceTimer.LastStop = System.DateTime.Now; //újraírja minden alkalommal
                    }
                }
                else
                {
                    ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(backupConfig.Year + " évre nincs ütemezve automatikus mentési folyamat!", Log.MsgTyp.info);
                }
            }
            // Runs after all years in both modes, so the timer fields set above are persisted.
            ConfigAutoBackup.SaveConfig(_configAutoBackup);
        }

        /// <summary>
        /// {0} is the year, so for 2024 the table read is sc2024Kozos..t_cegek.
        /// </summary>
        const string cMindenceg = "select * from sc{0}Kozos..t_cegek";
        const string cKivalasztottcegek = "select * from sc{0}Kozos..t_cegek where Adatbazisnev in ('{1}')";

        /// <summary>
        /// Returns success once the run reaches its end. A single database whose backup fails is
        /// only logged and does not fail the result. Errors before or around the per-database work
        /// (folders, connection, company queries) are caught and returned as a failed result.
        /// </summary>
        private Classes.Result DoBackup(ConfigAutoBackup.Years bckpConfig, bool console = false)
        {
            Classes.Result res = new Classes.Result(false);
            try
            {
                _logToFile = bckpConfig.LogToFile;
                string savePath = bckpConfig.SavePath;
                // Example: SavePath C:\B and Year 2024 give C:\B\yyyyMMdd_HHmmss_2024, with
                // _console appended for console runs. Each run therefore gets its own folder
                // instead of overwriting earlier archives.
                if (bckpConfig.SaveToSubDirectoryByDate) savePath = string.Format("{0}\\{1:yyyyMMdd_HHmmss}_{2}{3}", savePath, System.DateTime.Now, bckpConfig.Year, console ? "_console" : ""); //yyyyMMdd_HHmmss
                res = CreateDir.Create(savePath);
                if (!res.succes)
                    throw new Exception(res.msg);

                // Created only after the save folder exists, because the log is written inside it.
                _log = new Log(savePath);

                if (bckpConfig.LogToFile)
                    SendLogMsg(string.Format(
                        "Mentés indul az alábbi paraméterekkel\n" +
                        "SQL szerver: {0}\n" +
                        "Felhasználó név: {1}\n" +
                        "Mentés éve: {2}\n" +
                        "Mentendő céges adatbázisok: {3}\n" +
                        "Közös adatbázis mentése: {4}\n" +
                        "Helyi elérési út: {5}\n" +
                        "Hálózati elérési út: {6}\n" +
                        "Mentés helye: {7}\n" +
                        "Dátum szerinti alkönyvtár: {8}\n" +
                        "{9}",
                        bckpConfig.bridarioConnection.SQLServerName,
                        bckpConfig.bridarioConnection.SSPI ? "SSPI" : bckpConfig.bridarioConnection.Username,
                        bckpConfig.Year.ToString(),
                        bckpConfig.AllCompanyDb ? "mind" : string.Join(",", bckpConfig.bridarioConnection.SelectedDatabases),
                        bckpConfig.CommonDb ? "igen" : "nem",
                        bckpConfig.LocalPath,
                        bckpConfig.NetworkPath,
                        savePath,
                        bckpConfig.SaveToSubDirectoryByDate ? "igen" : "nem",
                        new string('-', 200)), Log.MsgTyp.info);

                //ha nem üres az útvonal, létrehozva a hálózaton
                res = CreateDir.Create(bckpConfig.NetworkPath);
                // The network path is where this process reads the raw backup and builds the
                // archive, so the run cannot continue without it.
                if (!res.succes)
                    throw new Exception(res.msg);

                //lokálra létrehozás, mert lehet, hogy csak hálózati útvonal az sql-nek
                res = CreateDir.Create(bckpConfig.LocalPath);
                // The local path is how SQL Server sees the folder and may not exist from this
                // machine, so a failure here is only a warning.
                if (!res.succes)
                    SendLogMsg(res.msg, Log.MsgTyp.warn);

                Db.Utils.SqlParams sqlParams = bckpConfig.bridarioConnection.ToSqlParams();
                string connStr = Connection.MakeConnectionString(sqlParams, "master");

                string mssql;

                Classes.MentesParams mentesParams = new Classes.MentesParams();
                mentesParams.UserName = bckpConfig.bridarioConnection.SSPI ? System.Environment.UserName : bckpConfig.bridarioConnection.Username;
                mentesParams.Megjegyzes = console ? "Parancssori mentés" : "Automata mentés";
                mentesParams.AktualisEv = bckpConfig.Year.ToString();

                // SQLCon and LinqCon are static members disposed when these blocks end. Every
                // later query, including those in the helper methods called below, must run inside
                // them.
                using (Connection.SQLCon = new SqlConnection(connStr))
                {
                    using (Connection.LinqCon = new LinqToDB.Data.DataConnection("SqlServer", Connection.SQLCon.ConnectionString))
                    {
                        if (bckpConfig.AllCompanyDb)
                        {
                            mssql = string.Format(cMindenceg, bckpConfig.Year.ToString());
                        }
                        else
                        {
                            // Selected names are quoted one by one with embedded quotes doubled.
                            // For example, sc2024A and o'b become in ('sc2024A', 'o''b').
                            mssql = string.Format(cKivalasztottcegek, bckpConfig.Year.ToString(), string.Join("', '", bckpConfig.bridarioConnection.SelectedDatabases.Select(x => EscapeLiteral(x))));
                        }
                        mentesParams.Naplo = ((Config)Singletons.KozosCfg).AsString("mentes.kellnaplotmenteni");
                        // Every company row returned becomes one backup candidate in the loop
                        // below.
                        var cegek = Connection.LinqCon.Query<Db.Model.Kozos.TCegek>(mssql).ToList();


                        //végignézzük, hogy a projetben szereplő adatbázisok benne vannak-e a cégtáblában, ha nem akkor kiirjuk
                        List<string> SL = bckpConfig.bridarioConnection.SelectedDatabases.Where(x => !cegek.Any(y => x.Contains(y.Adatbazisnev))).ToList();
                        // A selected database is reported when it contains none of the returned
                        // Adatbazisnev values as a substring. The report does not stop the run,
                        // and the three conditional suffixes switch the message between singular
                        // and plural.
                        if (SL.Count != 0) SendLogMsg(string.Format(
                            "Az alábbi cég{0} nem szerepel{1} a t_Cegek táblában, ezért nem készül ról{2} mentés: {3}\n{4}",
                            SL.Count == 1 ? "" : "ek",
                            SL.Count == 1 ? "" : "nek",
                            SL.Count == 1 ? "a" : "uk",
                            string.Join(",", SL),
                            new string('-', 200)), Log.MsgTyp.error);
                        // Asks the server which of the company database names actually exist,
                        // reusing the same quoting as the company filter.
                        mssql = string.Format("select name from sys.databases where name in ('{0}')", string.Join("', '", cegek.Select(x => EscapeLiteral(x.Adatbazisnev)).ToList()));
                        SL = Connection.LinqCon.Query<string>(mssql).ToList();
                        // SL now holds the company database names that contain an existing name;
                        // the loop uses it as its lookup.
                        SL = cegek.Select(x => x.Adatbazisnev).Where(y => SL.Any(z => y.Contains(z))).ToList();
                        // The throw lands in the catch below, so neither company nor common
                        // databases are backed up.
                        if (cegek.Count() == 0) throw new Exception("Nincsenek cégek kiválasztva!");

                        foreach (TCegek ceg in cegek)
                        {
                            // Missing databases are reported through SendLogMsg even in service
                            // mode, so they go to the run's log file or to the console.
                            if (SL.IndexOf(ceg.Adatbazisnev) == -1)
                            {
                                SendLogMsg(string.Format(
                                    "Mentés kihagyva, mert az adatbázis nem létezik: {0}\n{1}", 
                                    ceg.Adatbazisnev, 
                                    new string('-', 200)), 
                                    Log.MsgTyp.error);
                                continue;
                            }

                            if (console)
                            {
                                SendLogMsg(String.Format("A cégváltás sikeres. Cég neve: {0} Adatbázis neve: {1}", ceg.Cegnev, ceg.Adatbazisnev));
                            }
                            else
                            {
                                BridaRioServiceCommon.Configs.ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(String.Format("A cégváltás sikeres. Cég neve: {0} Adatbázis neve: {1}", ceg.Cegnev, ceg.Adatbazisnev), Log.MsgTyp.info);
                            }

                            // One mentesParams instance is reused for every company and for the
                            // common database. Any field not set in an iteration keeps its earlier
                            // value.
                            mentesParams.Cegneve = ceg.Cegnev;
                            // The version is the part of IndexHash before the first '|', so "a|b"
                            // gives "a". For years before 2020, VerzioSzam keeps whatever value it
                            // already had.
                            if (bckpConfig.Year >= 2020)
                                mentesParams.VerzioSzam = ceg.IndexHash.Split('|')[0];

                            mentesParams.DBSize = getDBSize(ceg.Adatbazisnev);
                            mentesParams.DBAzonosito = getDBAzonosito(ceg.Adatbazisnev);
                            mentesParams.SQLServerVersion = Db.Utils.DBSupport.GetSQLProperty(Db.Utils.DBSupport.SQLPropertyType.productversion);
                            mentesParams.SQLServerCollation = Db.Utils.DBSupport.GetSQLProperty(Db.Utils.DBSupport.SQLPropertyType.collation);
                            // The first seven characters of the edition decide whether the backup
                            // command adds COMPRESSION.
                            mentesParams.ExpressEdition = Db.Utils.DBSupport.GetSQLProperty(Db.Utils.DBSupport.SQLPropertyType.edition).Substring(0, 7) == "Express";

                            if (console)
                            {
                                SendLogMsg(string.Format("A cég mentése folyamatban... Cég neve: {0}, Adatbázis neve: {1}   ", ceg.Cegnev, ceg.Adatbazisnev));
                            }
                            else
                            {
                                BridaRioServiceCommon.Configs.ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(String.Format("A cég mentése folyamatban... Cég neve: {0}, Adatbázis neve: {1}", ceg.Cegnev, ceg.Adatbazisnev), Log.MsgTyp.info);
                            }

                            // BackupOneDatabase does not throw; its failure comes back in result
                            // and is logged, and the loop goes on to the next company.
                            Classes.Result result = BackupOneDatabase(ceg.Adatbazisnev, bckpConfig.LocalPath, bckpConfig.NetworkPath, mentesParams, savePath);
                            if (console)
                            {
                                SendLogMsg(string.Format(
                                    "{0}\n" +
                                    "{1}",
                                    result.msg,
                                    new string('-', 200)
                                ));
                            }
                            else
                            {
                                BridaRioServiceCommon.Configs.ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(result.msg, result.succes ? Log.MsgTyp.info : Log.MsgTyp.error, '-');
                            }
                        }

                        //Közös DB mentése
                        if (bckpConfig.CommonDb)
                        {
                            // For 2024 this gives sc2024Kozos, whose archive is named Kozos.sc
                            // after BackupOneDatabase drops the first six characters.
                            string commondb = "sc{0}Kozos";
                            if (console)
                            {
                                SendLogMsg("Közös adatbázis mentése folyamatban...   ");
                            }
                            else
                            {
                                BridaRioServiceCommon.Configs.ConfigAutoBackup.autoBackupLogger.Logger.WriteLog("Közös adatbázis mentése folyamatban...", Log.MsgTyp.info);
                            }

                            // The common archive describes the common database, not the last
                            // company processed; the edition is read even if every company was
                            // skipped.
                            mentesParams.Cegneve = "";
                            mentesParams.DBSize = getDBSize(string.Format(commondb, bckpConfig.Year.ToString()));
                            mentesParams.DBAzonosito = "";
                            mentesParams.ExpressEdition = Db.Utils.DBSupport.GetSQLProperty(Db.Utils.DBSupport.SQLPropertyType.edition).Substring(0, 7) == "Express";
                            Classes.Result resultk = BackupOneDatabase(string.Format(commondb, bckpConfig.Year.ToString()), bckpConfig.LocalPath, bckpConfig.NetworkPath, mentesParams, savePath);
                            if (console)
                            {
                                SendLogMsg(string.Format(
                                    "{0}\n" +
                                    "{1}",
                                    resultk.msg,
                                    new string('-', 200)
                                ));
                            }
                            else
                            {
                                BridaRioServiceCommon.Configs.ConfigAutoBackup.autoBackupLogger.Logger.WriteLog(resultk.msg, resultk.succes ? Log.MsgTyp.info : Log.MsgTyp.error, '-');
                            }
                        }
                    }
                }
                // Reached only when no exception escaped; the per-database results above do not
                // affect this flag.
                res.succes = true;
            }
            catch (Exception ex)
            {
                // Console runs print the bare message and store it. Service runs store it with a
                // prefix for Execute to log.
                if (console)
                {
                    SendLogMsg(ex.Message, Log.MsgTyp.error);
                    res.msg = ex.Message;
                }
                else
                    res.msg = "Automantikus mentés hiba!" + "\n" + ex.Message;
                res.succes = false;
            }
            finally
            {
                if (console)
                    SendLogMsg("Mentés vége.");
            }
            return res;
        }

        /// <summary>
        /// Routes to the run's log file when LogToFile was set for this DoBackup call, otherwise to
        /// standard output.
        /// </summary>
        private void SendLogMsg(string msg, Log.MsgTyp mt = Log.MsgTyp.info)
        {
            if (_logToFile)
                _log.WriteLog(msg, mt);
            else
                Console.WriteLine(msg);
        }

        /// <summary>
        /// Makes a value safe inside a single-quoted T-SQL literal: o'b becomes o''b, and null
        /// becomes an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Brackets a T-SQL identifier with closing brackets doubled: a]b becomes [a]]b], and null
        /// becomes [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// SQL Server writes the .bak under LocalPath\_Mentes, and this process reads it back under
        /// NetworkPath\_Mentes, so both paths must reach the same folder. File.Copy overwrites the
        /// archive of an earlier run in the same save folder (no date subfolder).
        /// </summary>
        private Classes.Result BackupOneDatabase(string databaseName, string SqlLocalPath, string SqlNetworkPath, Classes.MentesParams mentesParams, string savePath)
        {
            // Has leading and trailing backslashes, so joining it with a path gives
            // Path\_Mentes\DatabaseName.
            string mentesTargetDir = "\\_Mentes\\";
            Classes.Result result = new Classes.Result(false);
            try
            {
                // Drops the first six characters of the database name: sc2024Kozos gives
                // savePath\Kozos.sc.
                string destFileName = savePath + "\\" + databaseName.Substring(6) + ".sc";
                result.msg = string.Format("Az {0} adatbázis mentése {1} fájlba", databaseName, destFileName);

                Classes.Result crRes = CreateDir.Create(SqlLocalPath + mentesTargetDir);
                if (!crRes.succes)
                    throw new Exception(crRes.msg);

                string fileName = SqlLocalPath + mentesTargetDir + databaseName;
                // Example: sc2024Kozos with LocalPath C:\S gives Backup Database [sc2024Kozos] To
                // Disk = 'C:\S\_Mentes\sc2024Kozos' With FORMAT, CHECKSUM, COMPRESSION. FORMAT
                // overwrites any earlier backup file of that name.
                string mssql = "Backup Database " + QuoteIdentifier(databaseName) + " To Disk = '" + EscapeLiteral(fileName) + "' With FORMAT, CHECKSUM" + (mentesParams.ExpressEdition ? "" : ", COMPRESSION");
                Connection.LinqCon.Execute(mssql);

                string destFile = SqlNetworkPath + mentesTargetDir + databaseName.Substring(6) + ".sc";
                string xml = MentesParamstoXml(mentesParams);
                // Reads the raw backup through the network path and writes the archive next to it,
                // with the metadata XML passed in.
                Compressor.Compression(SqlNetworkPath + mentesTargetDir + databaseName, destFile, xml);

                // The archive is built in the shared _Mentes folder and only then copied into the
                // run's save folder.
                File.Copy(destFile, destFileName, true);

                // Both intermediates are removed so the next database's FORMAT backup and archive
                // start fresh.
                if (File.Exists(SqlNetworkPath + mentesTargetDir + databaseName))
                    File.Delete(SqlNetworkPath + mentesTargetDir + databaseName);
                if (File.Exists(destFile))
                    File.Delete(destFile);

                result.msg += " sikerült! ";
                result.succes = true;
                return result;
            }
            catch (Exception ex)
            {
                // The message keeps its "Az … fájlba" prefix, so the log shows which database and
                // target failed.
                result.msg += " sikertelen! " + ex.Message;
                result.succes = false;
                return result;
            }
        }

        /// <summary>
        /// Copies the gathered metadata field by field into the serializable form. TotalPhysMem
        /// maps to PhysMemory, and Megjegyzes is written empty whatever DoBackup set.
        /// </summary>
        private string MentesParamstoXml(Classes.MentesParams mentesParams)
        {
            Classes.MentesParamsXML mentesParamsXML = new Classes.MentesParamsXML();

            mentesParamsXML.AktualisEv = mentesParams.AktualisEv;
            mentesParamsXML.Anonim = mentesParams.Anonim;
            mentesParamsXML.Cegneve = mentesParams.Cegneve;
            mentesParamsXML.ComputerName = mentesParams.ComputerName;
            mentesParamsXML.CPURevision = mentesParams.CPURevision;
            mentesParamsXML.CPUSpeed = mentesParams.CPUSpeed;
            mentesParamsXML.DBAzonosito = mentesParams.DBAzonosito;
            mentesParamsXML.DBSize = mentesParams.DBSize;
            mentesParamsXML.Naplo = mentesParams.Naplo;
            mentesParamsXML.PhysMemory = mentesParams.TotalPhysMem;
            mentesParamsXML.PlatformId = mentesParams.PlatformId;
            mentesParamsXML.ProcessorType = mentesParams.ProcessorType;
            mentesParamsXML.SQLServerCollation = mentesParams.SQLServerCollation;
            mentesParamsXML.SQLServerVersion = mentesParams.SQLServerVersion;
            mentesParamsXML.UgyfelSzam = mentesParams.UgyfelSzam;
            mentesParamsXML.UserName = mentesParams.UserName;
            mentesParamsXML.VerzioSzam = mentesParams.VerzioSzam;
            mentesParamsXML.Megjegyzes = "";
            // Built from an empty path only to reach its serializer; nothing is read from disk.
            ConfigFileHandler config = ConfigFileHandler.ConfigFromFile("");
            return config.SerializeToString<Classes.MentesParamsXML>(mentesParamsXML, true);
        }

        private Classes.MentesParams InitMentesParams(string connStr)
        {
            Classes.MentesParams mentesParams = new Classes.MentesParams();

            return mentesParams;

        }
        /// <summary>
        /// Returns the size in megabytes as a rounded whole number, or an empty string when
        /// sp_helpdb returns no row.
        /// </summary>
        public string getDBSize(string databaseName)
        {
            string dbsize = "";

            string mssql = "exec SP_HELPDB N'" + EscapeLiteral(databaseName) + "'";
            DataReaderAsync dRdr = Connection.LinqCon.ExecuteReader(mssql);
            while (dRdr.Reader.Read())
            {
                // Example: a db_size of "120.50 MB" becomes "120,50", which Convert.ToDecimal
                // parses with the current culture. Math.Round rounds halves to even, so 120.50
                // gives "120". When there are several rows, the last row wins.
                dbsize = Math.Round(Convert.ToDecimal(dRdr.Reader[1].ToString().Replace("MB", "").Replace(".", ",").Trim()), 0).ToString();
            }
            dRdr.Reader.Close();
            return dbsize;
        }

        public string getDBAzonosito(string databaseName)
        {
            string dbazonosito = "";

            // Reads oid from the company database's t_cegadatok. When there are several rows the
            // last value wins, and with no rows the result stays empty.
            string mssql = "select oid from " + QuoteIdentifier(databaseName) + "..t_cegadatok";
            DataReaderAsync dRdr = Connection.LinqCon.ExecuteReader(mssql);
            while (dRdr.Reader.Read())
            {
                dbazonosito = dRdr.Reader[0].ToString();
            }
            dRdr.Reader.Close();

            return dbazonosito;
        }

        /// <summary>
        /// Console entry point that takes one year's settings directly. It skips loading the config
        /// file, labels the backup as command-line, and suffixes the dated folder with _console.
        /// </summary>
        public static Classes.Result BackCmd(ConfigAutoBackup.Years bckpConfig)
        {
            return new BackUp(true).DoBackup(bckpConfig, true);
        }
    }
}

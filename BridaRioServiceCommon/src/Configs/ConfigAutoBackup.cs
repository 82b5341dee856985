/*
 * Keeps the automatic backup settings as a list of per-year entries and moves them to and from the
 * auto-backup config file through Db.Utils.ConfigFileHandler. LoadConfig deserializes into a fresh
 * instance and then decrypts every entry's connection password. SaveConfig encrypts those
 * passwords in place and then serializes. The nested Years and CompanyDbs classes are separate
 * from the top-level classes of the same names in AutoBackupConfig.cs. A shared static logger
 * writes to the auto-backup log path.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using BridaRioServiceCommon.Classes;
using Helpers;
using GlobalVars;

namespace BridaRioServiceCommon.Configs
{
    public class ConfigAutoBackup
    {
        public ConfigAutoBackup() { AutoBackupYears = new List<Years>(); }
        public List<Years> AutoBackupYears { get; set; }

        public static ConfigAutoBackup LoadConfig()
        {
            ConfigAutoBackup cfgab = new ConfigAutoBackup();
            Db.Utils.ConfigFileHandler.ConfigFromFile(FileNames.AutoBackupConfigFileName).DeserializeToObject<ConfigAutoBackup>(ref cfgab);

            // Each password is decrypted with machine scope, so the returned object holds plain
            // passwords. With no entries the loop does nothing.
            for (int i = 0; i < cfgab.AutoBackupYears.Count; i++)
            {
                cfgab.AutoBackupYears[i].bridarioConnection.Password = StringCrypter.Unprotect(cfgab.AutoBackupYears[i].bridarioConnection.Password, "PLACEHOLDER_ENTROPY", DataProtectionScope.LocalMachine);
            }

            return cfgab;
        }

        public static bool SaveConfig(ConfigAutoBackup configAutoBackup)
        {
            try
            {
                // Passwords are encrypted inside the caller's object, so after the call that
                // object holds protected values, and saving the same object again would encrypt
                // them a second time. If an exception stops the loop or the write, false is
                // returned with some or all passwords already protected.
                for (int i = 0; i < configAutoBackup.AutoBackupYears.Count; i++)
                {
                    configAutoBackup.AutoBackupYears[i].bridarioConnection.Password = StringCrypter.Protect(configAutoBackup.AutoBackupYears[i].bridarioConnection.Password, "PLACEHOLDER_ENTROPY", DataProtectionScope.LocalMachine);
                }

                Db.Utils.ConfigFileHandler.ConfigFromFile(FileNames.AutoBackupConfigFileName).SerializeToXml<ConfigAutoBackup>(configAutoBackup);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Created once when the type is initialized, so the log path is fixed at that moment.
        /// </summary>
        public static SingeltonModulLogger autoBackupLogger = new SingeltonModulLogger(FileNames.AutoBackupLogFilePath);

        public class Years
        {
            /// <summary>
            /// Parameterless form for serialization and defaults. Year stays 0 and LogToFile stays
            /// false, while the connection and the timer get new instances.
            /// </summary>
            public Years()
            {
                bridarioConnection = new BridarioConnection();
                serviceTimer = new Helpers.ServiceHelperPrireDor.ServiceTimer();
            }

            /// <summary>
            /// Stores the given connection as it is and leaves Year at 0.
            /// </summary>
            public Years(BridarioConnection baberconnection)
            {
                this.bridarioConnection = baberconnection;
                serviceTimer = new Helpers.ServiceHelperPrireDor.ServiceTimer();
            }

            /// <summary>
            /// Year is taken from bridarioConnection.BridarioYear; int.Parse throws when that value is
            /// null or not a whole number.
            /// </summary>
            public Years(
                BridarioConnection bridarioConnection, 
                Helpers.ServiceHelperPrireDor.ServiceTimer serviceTimer, 
                bool AllCompanyDb,
                bool CommonDb,
                bool SaveToSubDirectoryByDate,
                string SavePath,
                string LocalPath,
                string NetworkPath)
            {
                this.bridarioConnection = bridarioConnection;
                Year = int.Parse(bridarioConnection.BridarioYear);
                this.serviceTimer = serviceTimer;
                this.AllCompanyDb = AllCompanyDb;
                this.CommonDb = CommonDb;
                this.SaveToSubDirectoryByDate = SaveToSubDirectoryByDate;
                this.SavePath = SavePath;
                this.LocalPath = LocalPath;
                this.NetworkPath = NetworkPath;
            }

            public int Year { get; set; }
            public bool AllCompanyDb { get; set; }
            public bool CommonDb { get; set; }
            public bool SaveToSubDirectoryByDate { get; set; }
            public BridarioConnection bridarioConnection { get; set; }
            public string SavePath { get; set; }
            public Helpers.ServiceHelperPrireDor.ServiceTimer serviceTimer { get; set; }
            public string LocalPath { get; set; }
            public string NetworkPath { get; set; }
            
            /// <summary>
            /// None of the constructors sets it, so it is false unless it is assigned or read from
            /// the file.
            /// </summary>
            public bool LogToFile { get; set; }
        }

        public class CompanyDbs
        {
            public CompanyDbs()
            {
                CompanyDb = new List<string>();
            }
            public List<string> CompanyDb { get; set; }
        }
    }
}

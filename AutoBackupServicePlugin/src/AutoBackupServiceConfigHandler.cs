/*
 * Reads and writes the automatic-backup settings as an XML file at a fixed path through
 * ConfigFileHandler. Reading gives back a default-constructed AutoBackupConfig when the file does
 * not exist, so callers always receive an object. Writing serializes the given object to that same
 * path.
 */
using BridaRioServiceCommon.Configs;

namespace AutoBackupServicePlugin
{
    public static class AutoBackupServiceConfigHandler
    {
        public static BridaRioServiceCommon.AutoBackupConfig ReadConfig()
        {
            BridaRioServiceCommon.AutoBackupConfig abc = new BridaRioServiceCommon.AutoBackupConfig();
            // A missing file is not an error: the freshly constructed defaults are returned
            // unchanged.
            if (System.IO.File.Exists(BridaRioServiceCommon.Classes.FileNames.AutoBackupConfigFileName))
            {
                Db.Utils.ConfigFileHandler MyConfig = Db.Utils.ConfigFileHandler.ConfigFromFile(BridaRioServiceCommon.Classes.FileNames.AutoBackupConfigFileName);
                MyConfig.DeserializeToObject<BridaRioServiceCommon.AutoBackupConfig>(ref abc);
            }
            return abc;
        }
        public static void WriteConfig(BridaRioServiceCommon.AutoBackupConfig autoBackupConfig)
        {
            Db.Utils.ConfigFileHandler MyConfig = Db.Utils.ConfigFileHandler.ConfigFromFile(BridaRioServiceCommon.Classes.FileNames.AutoBackupConfigFileName);
            MyConfig.SerializeToXml(autoBackupConfig);
        }
    }
}

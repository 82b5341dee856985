/*
 * Builds each config and log location under IoHelper.BasePath. Every read recombines the path, so
 * a changed BasePath takes effect at the next access, and the Logs_ entries carry no extension.
 */
using System.IO;
using Helpers;

namespace BridaRioServiceCommon.Classes
{
    public static class FileNames
    {
        public static string ServiceConfigFileName { get => Path.Combine(IoHelper.BasePath, "Config.xml"); }
        public static string AutoBackupConfigFileName { get => Path.Combine(IoHelper.BasePath, "Config_AutoBackup.xml"); }
        public static string AutoBackupLogFilePath { get => Path.Combine(IoHelper.BasePath, "Logs_AutoBackup"); }
        public static string IKEApeciConfigFileName { get => Path.Combine(IoHelper.BasePath, "Config_NORVANIX.xml"); }
        public static string IKEApeciLogFilePath { get => Path.Combine(IoHelper.BasePath, "Logs_NORVANIX"); }
    }
}

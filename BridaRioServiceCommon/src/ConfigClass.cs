/*
 * Loads and saves the service's settings, a ServiceSetting and a BridarioConnection, through
 * Db.Utils.ConfigFileHandler at FileNames.ServiceConfigFileName. Inside this class, Config means
 * the nested class, not the XmlDocument-based BridaRioServiceCommon.Config.
 */
using Helpers;
using BridaRioServiceCommon.Classes;
using System.IO;
using System.Security.Cryptography;

namespace BridaRioServiceCommon
{
    public class ConfigClass
    {
        private string _configFileName = FileNames.ServiceConfigFileName;
        
        public ConfigClass(bool unprotect = false) 
        {
            Db.Utils.ConfigFileHandler confHandler = Db.Utils.ConfigFileHandler.ConfigFromFile(_configFileName);
            // Deserialization runs only when the file exists. Otherwise a default Config with new,
            // empty settings objects is used.
            if (File.Exists(_configFileName)) config = confHandler.DeserializeToObject<Config>();
            else config = new Config();

            // Both passwords are decrypted in place with machine scope. SaveToXml writes config as
            // it is held, with no matching Protect step.
            if (unprotect)
            {
                config.serviceSetting.Password = StringCrypter.Unprotect(config.serviceSetting.Password, "PLACEHOLDER_ENTROPY", DataProtectionScope.LocalMachine);
                config.bridarioConnection.Password = StringCrypter.Unprotect(config.bridarioConnection.Password, "PLACEHOLDER_ENTROPY", DataProtectionScope.LocalMachine);
            }
        }
         
        public Config config { get; set; }

        public void SaveToXml()
        {
            Db.Utils.ConfigFileHandler.ConfigFromFile(_configFileName).SerializeToXml<Config>(config);
        }

        public class Config
        {
            public Config() 
            {
                serviceSetting = new ServiceHelperPrireDor.ServiceSetting();
                bridarioConnection = new BridarioConnection();
            }

            public ServiceHelperPrireDor.ServiceSetting serviceSetting { get; set;}

            public BridarioConnection bridarioConnection { get; set; }
        }
    }
}

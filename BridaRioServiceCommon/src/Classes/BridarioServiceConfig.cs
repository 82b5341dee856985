/*
 * Wraps one SqlParams for the service, created in the constructor so it starts non-null.
 */
using Db.Utils;
using System.Xml.Serialization;

namespace BridaRioServiceCommon.Classes
{
    public class BridarioServiceConfig
    {
        public BridarioServiceConfig() { sqlparams = new SqlParams(); }
        
        [XmlElement("config/SqlParams")]
        public SqlParams sqlparams { get; set; }
    }
}

/*
 * Holds SQL Server login settings for XML serialization, defaulting to empty strings, catalog
 * master and Sspi false. Each property maps to an element of the same name, and the password is
 * stored as UTF-8 bytes that are turned back into a string when read.
 */
using System.Text;
using System.Xml.Serialization;

namespace Db.Utils
{
    [XmlRoot(ElementName = "config/SqlParams")]
    public class SqlParams
    {
        public SqlParams()
        {
            this.SqlServer = "";
            this.User = "";
            this.Pw = "";
            this.InitialCatalog = "master";
            this.Sspi = false;
            this.AppName = "";
        }

        [XmlElement(ElementName = "SqlServer")]
        public string SqlServer { get; set; }
        
        [XmlElement(ElementName = "User")]
        public string User { get; set; }

        /// <summary>
        /// The constructor sets this through Pw, so reading Pw on a new object returns an empty
        /// string.
        /// </summary>
        private byte[] _pw;
        [XmlElement(ElementName = "Pw")]
        public string Pw
        {
            get { return Encoding.UTF8.GetString(this._pw); }
            set
            {
                // A null value throws in GetBytes.
                this._pw = Encoding.UTF8.GetBytes(value);
            }
        }

        [XmlElement(ElementName = "Sspi")]
        public bool Sspi { get; set; }

        [XmlElement(ElementName = "InitialCatalog")]
        public string InitialCatalog { get; set; }

        [XmlElement(ElementName = "AppName")]
        public string AppName { get; set; }
    }
}

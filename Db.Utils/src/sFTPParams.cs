/*
 * Holds sFTP connection settings for XML serialization, with each property mapped to an element of
 * the same name. A new object has empty strings and port 0 until values are set or deserialized.
 */
using System.Xml.Serialization;

namespace Db.Utils
{
    public class sFTPParams
    {
        public sFTPParams()
        {
            sFTPHost = "";
            sFTPPort = 0;
            sFTPPw = "";
            sFTPUser = "";
            sFTPRoot = "";
        }

        [XmlElement(ElementName ="sFTPHost")]
        public string sFTPHost { get; set; }

        [XmlElement(ElementName ="sFTPPort")]
        public int sFTPPort { get; set; }

        [XmlElement(ElementName ="sFTPPw")]
        public string sFTPPw { get; set; }

        [XmlElement(ElementName ="sFTPUser")]
        public string sFTPUser { get; set; }

        [XmlElement(ElementName ="sFTPRoot")]
        public string sFTPRoot { get; set; }
    }
}

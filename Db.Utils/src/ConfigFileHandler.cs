/*
 * Serializes objects to and from XML held as a string, read from a file or passed in. A handler
 * made by ConfigFromFile keeps the file name so SerializeToXml can write back to it, while one
 * made by ConfigFromString has an empty name. Both DeserializeToObject overloads parse the held
 * text with XmlSerializer for the requested type. SerializeToString and the static
 * SerializeObjectToString return XML text instead of writing a file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Db.Utils
{
    public class ConfigFileHandler
    {
        private string _xml;
        private string _xmlFileName;

        private ConfigFileHandler() { }

        public static ConfigFileHandler ConfigFromFile(string xmlFileName)
        {
            var result = new ConfigFileHandler();

            result._xml = "";
            // A missing file leaves the text empty instead of throwing here; deserializing that
            // empty text later throws, because it has no root element.
            if (File.Exists(xmlFileName)) { result._xml = File.ReadAllText(xmlFileName); }
            result._xmlFileName = xmlFileName;

            return result;
        }

        public static ConfigFileHandler ConfigFromString(string xmlContent)
        {
            var result = new ConfigFileHandler();
            result._xml = xmlContent;
            result._xmlFileName = string.Empty;

            return result;
        }

        public void DeserializeToObject<T>(ref T anyobject) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            // Read as text, so the encoding named in the XML declaration (windows-1250 from
            // SerializeToString, utf-8 from SerializeToXml) does not change the characters.
            using (StringReader reader = new StringReader(this._xml)) { anyobject = (T)serializer.Deserialize(reader); }
        }

        public T DeserializeToObject<T>() where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(this._xml)) { return (T)serializer.Deserialize(reader); }
        }

        public ConfigFileResult SerializeToXml<T>(T anyobject)
        {
            ConfigFileResult result = new ConfigFileResult();

            try
            {
                // The runtime type is used, so a derived object passed as its base type writes its
                // own members; a null object throws here and is reported in msg like any other
                // failure.
                XmlSerializer serializer = new XmlSerializer(anyobject.GetType());
                // StreamWriter creates or overwrites the file; with the empty name from
                // ConfigFromString it throws, and the catch below reports it.
                using (StreamWriter sw = new StreamWriter(this._xmlFileName)) { serializer.Serialize(sw, anyobject); }
                result.succes = true;
            }
            catch (Exception ex) { result.msg = ex.Message + Environment.NewLine + ex.StackTrace; }

            return result;
        }

        class Windows1250StringWriter : StringWriter
        {
            /// <summary>
            /// The reported encoding only changes the encoding named in the written declaration.
            /// </summary>
            public override Encoding Encoding { get { return Encoding.GetEncoding(1250); } }
        }

        public string SerializeToString<T>(T anyobject, bool removeDeclaration = false)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            // A single empty namespace pair makes the serializer leave the xmlns:xsi and xmlns:xsd
            // attributes off the root.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

            using (StringWriter textWriter = new Windows1250StringWriter())
            {
                // With removeDeclaration false the writer gets default settings: no indenting and
                // a declaration naming windows-1250; with true it indents and writes no
                // declaration.
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, removeDeclaration ? settings : null))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(xmlWriter, anyobject, removeDeclaration ? ns : null);
                    return textWriter.ToString();
                }
            }
        }

        public static string SerializeObjectToString<T>(T anyobject)
        {
            return new ConfigFileHandler().SerializeToString(anyobject);
        }
    }
}

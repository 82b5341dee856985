/*
 * Reads and writes service settings in an XmlDocument loaded from a config file, by default the
 * path in FileNames.ServiceConfigFileName. Only SqlServer is backed by the document, as the
 * SQLServer child of /config/database. The other properties are plain in-memory values. Changes
 * reach disk only when Save writes the whole document back to the same file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BridaRioServiceCommon.Classes;

namespace BridaRioServiceCommon
{
    public class Config
    {
        private readonly XmlDocument xmlDoc;
        private const string mainPath = "/config/database";
        private const string mainSQLServer = "SQLServer";

        private string fileName = "";

        public Config(string _fileName = null)
        {
            fileName = _fileName ?? FileNames.ServiceConfigFileName;

            xmlDoc = new XmlDocument();

            // With no file the document stays empty, so SqlServer reads null until it is set.
            if (File.Exists(fileName))
            {
                xmlDoc.Load(fileName);
            }
        }

        public void Save()
        {
            xmlDoc.Save(fileName);
        }

        private XmlNode GetNode(string xmlPath, string node)
        {
            // Only direct children of xmlPath are examined. For /config/database and SQLServer,
            // the first child named SQLServer wins, and null comes back when the path or the child
            // is absent.
            var nodes = xmlDoc.SelectNodes(xmlPath + "/*");

            return nodes.Cast<XmlNode>().Where(e => e.Name == node).FirstOrDefault();
        }

        private string GetNodeValueStr(string xmlPath, string node)
        {
            return GetNode(xmlPath, node)?.InnerText;
        }

        /// <summary>
        /// When the elements of xmlPath do not exist yet, they are created, so the value is kept.
        /// </summary>
        private void SetNodeValueStr(string xmlPath, string node, string value)
        {
            var n = GetNode(xmlPath, node);
            if (n == null)
            {
                var e = xmlDoc.CreateElement(node);
                e.InnerText = value;
                XmlNode parent = xmlDoc;
                // For /config/database the walk visits config and then database, reusing each
                // existing element or appending a new one before the value element is added.
                foreach (string name in xmlPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    parent = parent.SelectSingleNode(name) ?? parent.AppendChild(xmlDoc.CreateElement(name));
                parent.AppendChild(e);
            }
            else
            {
                n.InnerText = value;
            }
        }

        public string SqlServer
        {
            get { return GetNodeValueStr(mainPath, mainSQLServer); }
            set { SetNodeValueStr(mainPath, mainSQLServer, value); }
        }

        public string SqlUser { get ; set ; }

        public string SqlPw { get ; set; }

        public bool Sspi { get ; set; }

        public string InitialCatalog { get ; set ; }
    }
}

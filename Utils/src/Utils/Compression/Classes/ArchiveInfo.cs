using System.Xml.Serialization;

namespace Utils.Compression.Classes
{
    /// <summary>
    /// Serialized into the job's Paramter when the archive holds a single entry.
    /// Names come from nameof, so renaming the class or a property changes the XML format.
    /// </summary>
    [XmlRoot(ElementName = nameof(ArchiveInfo))]
    public class ArchiveInfo
    {
        private string _fileName;
        private string _comment;

        [XmlElement(ElementName = nameof(Comment))]
        public string Comment
        {
            get => this._comment;
            set => this._comment = value;
        }

        [XmlElement(ElementName = nameof(FileName))]
        public string FileName
        {
            get => this._fileName;
            set => this._fileName = value;
        }
    }
}

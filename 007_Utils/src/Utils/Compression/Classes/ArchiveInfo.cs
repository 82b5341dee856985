namespace Utils.Compression.Classes
{
    /// <summary>
    /// Serialized into the job's Paramter when the archive holds a single entry.
    /// </summary>
    public class ArchiveInfo
    {
        public string FileName { get; set; }
        public string Comment { get; set; }
    }
}

/*
 * Runs zip jobs queued in the database: each public method looks up a QueueParamter row by its
 * GUID, parses the row's Paramter text as XML and reads named child elements of the root XML
 * element as its arguments. Compress and Extract pass those arguments to DotNetZip, with names
 * read and written in code page 1250. GetArchiveFileInfo also writes a description of the archive
 * back into the same row, replacing the arguments it just read. Every lookup overwrites the shared
 * static dtQueueParamter list.
 */
using Ionic.Zip;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LinqToDB;
using LinqToDB.Data;
using Db.Utils;
using Utils.Compression.Classes;
namespace Utils.Compression
{
    public static class Compressor
    {
        /// <summary>
        /// Each of the four lookups overwrites this, so it holds only the row list of the most
        /// recent call.
        /// </summary>
        public static List<Db.Model.Ceg.QueueParamter> dtQueueParamter { get; private set; }

        public static int Compress(string guid)
        {
            try
            {
                // Guid.Parse throws on a malformed id. An id with no row makes FirstOrDefault
                // return null, so reading Paramter below throws, and the exception is rethrown to
                // the caller.
                dtQueueParamter = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList();
                var _dtQueueParamter = dtQueueParamter.FirstOrDefault();
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(_dtQueueParamter.Paramter);
                var nds = doc.DocumentElement.SelectNodes("/XML");
                string filesLabel = nds[0]["fileToCompress"].InnerText;
                string archiveFile = nds[0]["destFile"].InnerText;

                string comment = nds[0]["comment"].InnerText;
                string password = nds[0]["password"].InnerText;

                Compressor.Compression(filesLabel, archiveFile, comment, password);
                return 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        public static void Compression(string fileToCompress, string destFile, string comment, string password = null)
        {
            // An existing archive is opened and the file is added beside its current entries, so
            // repeated calls grow one archive. Otherwise a new archive is created. In both cases
            // Save writes to destFile.
            if(File.Exists(destFile))
            {
                ReadOptions readOptions = new ReadOptions();
                readOptions.Encoding = Encoding.GetEncoding(1250);
                using (ZipFile zip = ZipFile.Read(destFile, readOptions))
                {
                    InnerCompress(zip, fileToCompress, destFile, comment, password);
                }
            }
            else
            {
                using (ZipFile zip = new ZipFile(Encoding.GetEncoding(1250)))
                {
                    InnerCompress(zip, fileToCompress, destFile, comment, password);
                }
            }
        }

        private static void InnerCompress(ZipFile zip,string fileToCompress, string destFile, string comment, string password = null)
        {
            // A null or empty password leaves the entry unencrypted. The password is set before
            // AddFile because DotNetZip applies it to entries added after it is set.
            if (password != null && password != string.Empty)
                zip.Password = password;
            zip.Comment = comment;
            zip.AddFile(fileToCompress);
            // AddFile keeps the source folder in the entry name. Keeping only the part after the
            // last backslash stores just the file name, so C:\in\report.txt becomes report.txt.
            zip.Entries.Last().FileName = fileToCompress.Split('\\').Last();
            zip.Save(destFile);
        }


        public static int Extract(string guid)
        {

            try
            {
                dtQueueParamter = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList();
                var _dtQueueParamter = dtQueueParamter.FirstOrDefault();
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(_dtQueueParamter.Paramter);
                var nds = doc.DocumentElement.SelectNodes("/XML");

                string filesLabel = nds[0]["fileToDecompress"].InnerText;
                string destDir = nds[0]["destDir"].InnerText;
                string password = nds[0]["password"].InnerText;
                ReadOptions readOptions = new ReadOptions();
                readOptions.Encoding = Encoding.GetEncoding(1250);
                using (ZipFile zip = ZipFile.Read(filesLabel,readOptions))
                {
                    if (password != null && password != string.Empty)
                        zip.Password = password;

                    // Every entry is checked before ExtractAll runs, so one entry that resolves
                    // outside destDir stops the job before any file is written. Files already in
                    // destDir are overwritten.
                    foreach (ZipEntry entry in zip)
                        CheckEntryPath(destDir, entry.FileName);
                    
                    zip.ExtractAll(destDir, ExtractExistingFileAction.OverwriteSilently);
                }
                                   
                return 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Resolves the entry against the target folder and throws unless the result stays inside
        /// it. The added trailing separator keeps C:\outer\a.txt from matching a C:\out target. For
        /// example, entry ..\x.txt under C:\out resolves to C:\x.txt and throws. An empty destDir
        /// means the current directory.
        /// </summary>
        private static void CheckEntryPath(string destDir, string entryFileName)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(destDir) ? "." : destDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryFileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Entry is outside the target directory: " + entryFileName);
        }


        public static int GetArchiveFileInfo(string guid)
        {
            try 
            {
                dtQueueParamter = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList();
                var _dtQueueParamter = dtQueueParamter.FirstOrDefault();
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(_dtQueueParamter.Paramter);
                var nds = doc.DocumentElement.SelectNodes("/XML");
                string fileInfoLabel = nds[0]["infoFile"].InnerText;
                string fileArchiveLabel = nds[0]["archiveFile"].InnerText;

                ConfigFileHandler infoJson = ConfigFileHandler.ConfigFromFile(fileInfoLabel);
                ArchiveInfo infoCurrent = new ArchiveInfo();
                ReadOptions readOptions = new ReadOptions();
                readOptions.Encoding = Encoding.GetEncoding(1250);

                using (ZipFile zip = ZipFile.Read(fileArchiveLabel, readOptions))
                {

                    zip.AlternateEncoding = System.Text.Encoding.GetEncoding(1250);
                    zip.AlternateEncodingUsage = ZipOption.Always;

                    // With more than one entry, the list of entry names is stored as given. With
                    // zero or one entry the else branch runs, and an empty archive writes nothing
                    // but still returns 1.
                    if (zip.Count > 1)
                    {
                        List<String> archiveInfoList = new List<string>();
                        zip.ToList().ForEach(entry =>
                        {
                            archiveInfoList.Add(entry.FileName);
                        });
                        string infoParam = infoJson.SerializeToString(archiveInfoList, false);
                        Connection.LinqCon.Execute("update Queue_Paramters set Paramter = @param where Id = @id", new { param = infoParam, id = guid });

                    }
                    else
                    {
                        // For the single entry, the folder part of its name is dropped and the
                        // archive comment is kept, and this ArchiveInfo replaces the job's
                        // Paramter.
                        foreach (ZipEntry entry in zip)
                        {
                            infoCurrent.FileName = Path.GetFileName(entry.FileName);
                            infoCurrent.Comment = zip.Comment;
                            var param = infoJson.SerializeToString(infoCurrent, false);
                            Connection.LinqCon.Execute("update Queue_Paramters set Paramter = @param where Id = @id", new { param, id = guid });
                        }
                    }
                }

                return 1;
          }
          catch (ZipException)
          {
                return -1;
          }
          catch(Exception ex)
          {
                throw ex; 
          }
        }

        /// <summary>
        /// Returns the archive-wide comment when the archive has at least one entry, and an empty
        /// string when it has none. The loop only decides which case applies.
        /// </summary>
        public static string GetArchiveComment(string guid)
        {
            dtQueueParamter = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList();
            var _dtQueueParamter = dtQueueParamter.FirstOrDefault();
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(_dtQueueParamter.Paramter);
            var nds = doc.DocumentElement.SelectNodes("/XML");
            string fileArchiveLabel = nds[0]["archiveFile"].InnerText;
            string res = "";
            using (ZipFile zf = ZipFile.Read(fileArchiveLabel, new ReadOptions { Encoding = Encoding.GetEncoding(1250) }))
            {
                zf.ToList().ForEach(entry => 
                {
                    res = zf.Comment;
                });
            }

            return res;
        }
    }
}

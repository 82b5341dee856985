/*
 * Packs and unpacks zip files with SharpZipLib without throwing. Both public methods start from a
 * failed Result and set succes only after the whole job finishes. On any exception they copy its
 * message into msg and return. CompressFiles stores each listed file under its bare file name.
 * ExtractZipContent writes each file entry under outputFolder after GetEntryPath confirms the
 * entry stays inside it.
 */
using Classes;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;


namespace Utils.Compression
{
    public class ZipFiles
    {
        public static Result CompressFiles(List<string> fileNames, string zipFileName, string password = null)
        {
            Result res = new Result(false);
            try
            {
                // File.Create truncates any existing zipFileName, so the archive holds only the
                // files in this list.
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFileName)))
                {
                    if (!String.IsNullOrEmpty(password))
                        zipStream.Password = password;
                    // compression level, allowed integer values are 0-9
                    // 0 no compression at all
                    // 9 maximum amount of compression
                    // use zero in order to have no compression, 2-3 for fast compression, 5 for compromise, 8 for maximum compression 
                    zipStream.SetLevel(0);

                    // this byte[] holds the data that is read from the filestream
                    byte[] buffer = new byte[4096];

                    foreach (string filename in fileNames)
                    {
                        // create zipEntry from filename and define timespan
                        ZipEntry entry = new ZipEntry(Path.GetFileName(filename));
                        // Only the file name is kept for the entry, so files with the same name
                        // from different folders get the same entry name.
                        entry.DateTime = DateTime.Now;
                        zipStream.PutNextEntry(entry);

                        // now read from filestream and write to zip-outputstream
                        using (FileStream fileStream = File.OpenRead(filename))
                        {
                            int sourceBytes;
                            // Copies in 4096-byte chunks. The final Read returns 0 and writes
                            // nothing, which ends the loop.
                            do
                            {
                                sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    // Finish writes the archive's central directory, and the output is not a
                    // readable zip without it.
                    zipStream.Finish();
                    zipStream.Close();
                }
                res.succes = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res;
        }

        public static Result ExtractZipContent(string zipFileName, string outputFolder, string password = null)
        {
            Result res = new Result(false);
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(zipFileName);
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                    zf.Password = password;     // AES encrypted entries are handled automatically
                foreach (ZipEntry zipEntry in zf)
                {
                    // Directory entries are skipped, because the folders a file needs are created
                    // from its own path below.
                    if (!zipEntry.IsFile)
                    {
                        // Ignore directories
                        continue;
                    }
                    String entryFileName = zipEntry.Name;

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    // Entries are checked one at a time, so files extracted before an entry
                    // outside outputFolder stay on disk when the exception stops the loop.
                    // File.Create overwrites files already there.
                    String fullZipToPath = GetEntryPath(outputFolder, entryFileName);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Extract file content
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
                res.succes = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            finally
            {
                if (zf != null)
                {
                    // This runs on failure as well. If File.OpenRead threw, zf is still null and
                    // no stream was opened.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close();
                }
                
            }
            return res;
        }

        /// <summary>
        /// Uses the same containment test as Compressor.CheckEntryPath but returns the resolved
        /// path for writing. For example, folder D:\x and entry sub\a.txt give D:\x\sub\a.txt.
        /// Entry ..\a.txt gives D:\a.txt, which lacks the D:\x\ prefix and throws.
        /// </summary>
        private static string GetEntryPath(string outputFolder, string entryFileName)
        {
            string baseDir = Path.GetFullPath(String.IsNullOrEmpty(outputFolder) ? "." : outputFolder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryFileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Entry is outside the target directory: " + entryFileName);
            return fullPath;
        }
    }
}

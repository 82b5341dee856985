using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Db.Model.Ceg;
using Db.Utils;
using ICSharpCode.SharpZipLib.Zip;
using LinqToDB;
using SQLExec;
using Utils.Compression;
using Xunit;

namespace Bridario.Tests
{
    /// <summary>The payroll tables the Utils jobs read, with made-up rows.</summary>
    public class UtilsJobsFixture : SqlServerFixture
    {
        public UtilsJobsFixture()
        {
            if (Server == null) return;
            Execute(Database, "create table Queue_Paramters (Id uniqueidentifier primary key, Paramter nvarchar(max))",
                "create table t_berstat (Nev nvarchar(50), Torzsszam varchar(10), Brutto decimal(12,2), Netto int)",
                "insert into t_berstat values (N'Kiss Anna', 'T001', 412500.50, 274000), (N'Nagy Béla', 'T002', 380000, 252700)");
        }
    }

    [Collection(SqlServerFixture.Serial)]
    public class UtilsJobsTests : IClassFixture<UtilsJobsFixture>
    {
        private readonly UtilsJobsFixture db;
        public UtilsJobsTests(UtilsJobsFixture db) { this.db = db; }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "utils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Does the payroll program's part: the parameters XML under a new Id, the Id to the job.</summary>
        private T Call<T>(Func<string, T> job, string xml)
        {
            var id = Guid.NewGuid();
            db.Open().Insert(new QueueParamter { Id = id, Paramter = xml });
            return job(id.ToString());
        }

        /// <summary>An archive (SharpZipLib) whose entries carry the given names as they are.</summary>
        private static string Zip(string dir, params string[] entries)
        {
            string path = Path.Combine(dir, "be.zip");
            using (var zip = new ZipOutputStream(File.Create(path)))
                foreach (string name in entries)
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 65 }, 0, 1);
                }
            return path;
        }

        // J3: ZipFiles (library calls)
        [Fact]
        public void ZipFilesPacksBareNamesAndExtractsThem()
        {
            string dir = NewDir(), a = Path.Combine(dir, "bér.txt"), b = Path.Combine(dir, "b.csv");
            File.WriteAllText(a, "első"); File.WriteAllText(b, "1;2");
            string zip = Path.Combine(dir, "ki.zip"), outDir = Path.Combine(dir, "ki");

            Assert.True(ZipFiles.CompressFiles(new List<string> { a, b }, zip, "jelszó").succes);
            Assert.False(ZipFiles.ExtractZipContent(zip, outDir, "rossz").succes);
            var res = ZipFiles.ExtractZipContent(zip, outDir, "jelszó");

            Assert.True(res.succes, res.msg);
            Assert.Equal("első", File.ReadAllText(Path.Combine(outDir, "bér.txt")));
            Assert.Equal("1;2", File.ReadAllText(Path.Combine(outDir, "b.csv")));
        }

        [Theory]
        [InlineData("../x.txt")]
        [InlineData("../ki2/x.txt")]
        public void ZipFilesRefusesAnEntryOutsideTheFolder(string entry)
        {
            string dir = NewDir(), zip = Zip(dir, "jo/a.txt", entry);
            var res = ZipFiles.ExtractZipContent(zip, Path.Combine(dir, "ki"));

            Assert.False(res.succes);
            Assert.Contains(entry, res.msg);
            Assert.True(File.Exists(Path.Combine(dir, "ki", "jo", "a.txt")));
            Assert.Empty(Directory.GetFiles(dir, "x.txt", SearchOption.AllDirectories));
        }
    }
}

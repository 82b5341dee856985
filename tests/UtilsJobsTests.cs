/*
 * Runs the Utils jobs against a database that belongs to this class's fixture. UtilsJobsFixture
 * adds the queue table and a two-row t_berstat. Each queue test hands a job its parameters XML
 * through TestSupport.Call, then checks the archive, workbook, rows or queue row the job left. The
 * class joins the serial collection because its constructor makes the fixture's database the
 * process-wide Connection.LinqCon. The ZipFiles tests use no database and run as plain facts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Db.Model.Ceg;
using Db.Utils;
using ICSharpCode.SharpZipLib.Zip;
using LinqToDB;
using LinqToDB.Data;
using SQLExec;
using Utils.Compression;
using Xunit;
using static Bridario.Tests.TestSupport;

namespace Bridario.Tests
{
    /// <summary>The payroll tables the Utils jobs read, with made-up rows.</summary>
    public class UtilsJobsFixture : SqlServerFixture
    {
        public UtilsJobsFixture()
        {
            // Without a server the [SqlFact] tests are skipped, so the fixture must not try to
            // create anything.
            if (Server == null) return;
            Execute(QueueTable,
                "create table t_berstat (Nev nvarchar(50), Torzsszam varchar(10), Brutto decimal(12,2), Netto int)",
                "insert into t_berstat values (N'Kiss Anna', 'T001', 412500.50, 274000), (N'Nagy Béla', 'T002', 380000, 252700)");
        }
    }

    [Collection(SqlServerFixture.Serial)]
    public class UtilsJobsTests : IClassFixture<UtilsJobsFixture>
    {
        private readonly UtilsJobsFixture db;
        public UtilsJobsTests(UtilsJobsFixture db)
        {
            this.db = db;
            // Opening replaces Connection.LinqCon, which Call and ParamRow both read.
            if (SqlServerFixture.Server != null) db.Open();
        }

        private static string NewDir()
        {
            // A fresh folder per call keeps the tests from seeing each other's files.
            // ExtractRefuses... relies on it holding only its own archive.
            string dir = Path.Combine(Path.GetTempPath(), "utils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>An archive (SharpZipLib) whose entries carry the given names as they are.</summary>
        private static string Zip(string dir, params string[] entries)
        {
            string path = Path.Combine(dir, "be.zip");
            using (var zip = new ZipOutputStream(File.Create(path)))
                foreach (string name in entries)
                {
                    // ZipEntry keeps the name exactly as passed, so "../" names reach the
                    // extractor unchanged. Each entry holds the single byte 65.
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 65 }, 0, 1);
                }
            return path;
        }

        /// <summary>
        /// Turns the path's forward slashes into backslashes, so the XML carries Windows-style
        /// paths and the job has to accept them.
        /// </summary>
        private static string Win(string path) => path.Replace('/', '\\');

        /// <summary>
        /// Reads back the queue row by Id, because GetArchiveFileInfo writes its answer into the
        /// same row it read its parameters from (checked at 324).
        /// </summary>
        private static string ParamRow(Guid id) => Connection.LinqCon.GetTable<QueueParamter>().Single(q => q.Id == id).Paramter;

        // J3: Compressor through the queue
        [SqlFact]
        public void CompressorPacksReadsAndExtractsAnArchive()
        {
            string dir = NewDir(), zip = Win(Path.Combine(dir, "mentes.zip"));
            File.WriteAllText(Path.Combine(dir, "bér.txt"), "első"); File.WriteAllText(Path.Combine(dir, "b.csv"), "1;2");
            string Pack(string file) => $"<XML><fileToCompress>{Win(Path.Combine(dir, file))}</fileToCompress><destFile>{zip}</destFile><comment>márciusi mentés</comment><password>Titok-1</password></XML>";
            string info = $"<XML><infoFile>{Win(Path.Combine(dir, "info.xml"))}</infoFile><archiveFile>{zip}</archiveFile></XML>";
            var id = Guid.NewGuid();
            // Call makes the Id inside itself, so this wrapper records it for ParamRow before
            // passing it on to the job.
            int Info(string guid) { id = Guid.Parse(guid); return Compressor.GetArchiveFileInfo(guid); }

            // Every queue job here reports success as 1. Pack writes the same archive, comment and
            // password each time, so the second Compress (326) adds b.csv to the existing archive
            // rather than replacing it (329-330 list both names).
            Assert.Equal(1, Call(Compressor.Compress, Pack("bér.txt")));
            // With one file the info XML has a <FileName> element; after the second file the names
            // come as <string> items.
            Assert.Equal(1, Call(Info, info));
            Assert.Contains("<FileName>bér.txt</FileName>", ParamRow(id));
            Assert.Contains("<Comment>márciusi mentés</Comment>", ParamRow(id));
            Assert.Equal(1, Call(Compressor.Compress, Pack("b.csv")));
            Assert.Equal("márciusi mentés", Call(Compressor.GetArchiveComment, info));
            Assert.Equal(1, Call(Info, info));
            Assert.Contains("<string>bér.txt</string>", ParamRow(id));
            Assert.Contains("<string>b.csv</string>", ParamRow(id));

            string outDir = Path.Combine(dir, "ki");
            // The destination folder ki does not exist yet. The extract must create it and
            // reproduce the accented name and both contents.
            Assert.Equal(1, Call(Compressor.Extract, $"<XML><fileToDecompress>{zip}</fileToDecompress><destDir>{Win(outDir)}</destDir><password>Titok-1</password></XML>"));
            Assert.Equal("első", File.ReadAllText(Path.Combine(outDir, "bér.txt")));
            Assert.Equal("1;2", File.ReadAllText(Path.Combine(outDir, "b.csv")));
        }

        [SqlFact]
        public void ExtractRefusesAnEntryOutsideTheFolderBeforeWritingAny()
        {
            // The first entry is harmless and the second points to a sibling of the target folder.
            string dir = NewDir(), zip = Zip(dir, "jo.txt", "../ki2/x.txt");
            var ex = Assert.Throws<IOException>(() => Call(Compressor.Extract, $"<XML><fileToDecompress>{zip}</fileToDecompress><destDir>{Path.Combine(dir, "ki")}</destDir><password></password></XML>"));
            Assert.Contains("../ki2/x.txt", ex.Message);
            // The only thing left under dir is the archive: neither jo.txt nor the ki folder was
            // written, so the whole archive is checked before any extraction.
            Assert.Equal(new[] { zip }, Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories));
        }

        // J3: ZipFiles (library calls)
        [Fact]
        public void ZipFilesPacksBareNamesAndExtractsThem()
        {
            string dir = NewDir(), a = Path.Combine(dir, "bér.txt"), b = Path.Combine(dir, "b.csv");
            File.WriteAllText(a, "első"); File.WriteAllText(b, "1;2");
            string zip = Path.Combine(dir, "ki.zip"), outDir = Path.Combine(dir, "ki");

            // These are library calls with no queue, returning a result with succes and msg.
            Assert.True(ZipFiles.CompressFiles(new List<string> { a, b }, zip, "jelszó").succes);
            // A wrong password gives succes false. The next call with the right password must
            // still extract into the same folder.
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
            // Unlike Compressor.Extract, ZipFiles writes jo/a.txt before it reaches the bad entry
            // (374 checks it exists), then reports failure naming that entry.
            string dir = NewDir(), zip = Zip(dir, "jo/a.txt", entry);
            var res = ZipFiles.ExtractZipContent(zip, Path.Combine(dir, "ki"));

            Assert.False(res.succes);
            Assert.Contains(entry, res.msg);
            Assert.True(File.Exists(Path.Combine(dir, "ki", "jo", "a.txt")));
            // Both cases, "../x.txt" directly above ki and "../ki2/x.txt" in a sibling, must leave
            // no x.txt anywhere under dir.
            Assert.Empty(Directory.GetFiles(dir, "x.txt", SearchOption.AllDirectories));
        }

        // J4: ExcelNyomtato
        [SqlFact]
        public void CreateBerstatExcelWritesTheTabMarkedColumnsAndTheirTotals()
        {
            string xlsx = Path.Combine(NewDir(), "berstat.xlsx");
            // The column aliases ending in a tab are the ones written. Torzsszam has no tab and is
            // left out, which is why the header row at 389 ends in an empty cell.
            Assert.Equal(1, Call(Utils.ExcelNyomtato.ExcelNyomtato.CreateBerstatExcel,
                $"<XML><Sql>select Nev as [Név\t], Torzsszam, Brutto as [Bruttó\t],\nNetto as [Nettó\t] from t_berstat order by Nev</Sql><FileNev>{xlsx}</FileNev><Sum>Bruttó</Sum></XML>"));

            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal(new[] { "Név\t", "Bruttó\t", "Nettó\t", "" }, Enumerable.Range(1, 4).Select(c => ws.Cell(1, c).GetString()));
                Assert.Equal("Nagy Béla", ws.Cell("A3").GetString());
                // The total goes under the last data row and its range starts at the header row:
                // rows 1-3 give SUM(B1:B3). That is 412500.50 + 380000 = 792500.5. Nettó gets its
                // own total too: 274000 + 252700 = 526700.
                Assert.Equal("SUM(B1:B3)", ws.Cell("B4").FormulaA1);
                Assert.Equal(792500.5, ws.Cell("B4").GetDouble());
                Assert.Equal(526700.0, ws.Cell("C4").GetDouble());
                // The name column gets no formula in the total row.
                Assert.False(ws.Cell("A4").HasFormula);
            }
        }

        // J6: SapCydedex
        [SqlFact]
        public void SapCydedexExcelPutsTheSumIfIntoTheNamedCell()
        {
            string xlsx = Path.Combine(NewDir(), "fokonyv.xlsx");
            using (var wb = new XLWorkbook())
            {
                // The workbook the job edits: codes in A2:A4 as text, amounts in B, and a plain 0
                // already in E2, the result cell.
                var ws = wb.AddWorksheet("Főkönyv");
                ws.Cell("A2").SetValue("5410"); ws.Cell("B2").Value = 120000;
                ws.Cell("A3").SetValue("5420"); ws.Cell("B3").Value = 30500;
                ws.Cell("A4").SetValue("5410"); ws.Cell("B4").Value = 80250;
                ws.Cell("E2").Value = 0;
                wb.SaveAs(xlsx);
            }
            // A user re-running the list: the cell still holds one formula.
            for (int run = 0; run < 2; run++)
                Assert.Equal(1, Call(Utils.Fokonyv.SapCydedex.SapCydedexExcel, $"<XML><FileName>{xlsx}</FileName><ifColName>A</ifColName><firstIfRow>2</firstIfRow><lastIfRow>4</lastIfRow>" +
                    "<sumColName>B</sumColName><firstSumRow>2</firstSumRow><lastSumRow>4</lastSumRow><resColName>E</resColName><resRowNum>2</resRowNum><condition>5410</condition></XML>"));

            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(xlsx, false))
                Assert.Single(doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>()
                    .Single(c => c.CellReference == "E2").Elements<DocumentFormat.OpenXml.Spreadsheet.CellFormula>());
            using (var wb = new XLWorkbook(xlsx))
            {
                // The condition range is column-anchored. Rows 2 and 4 match the condition, so the
                // value is 120000 + 80250 = 200250.
                Assert.Equal("SUMIF($A2:$A4,\"5410\",B2:B4)", wb.Worksheet(1).Cell("E2").FormulaA1);
                Assert.Equal(200250.0, wb.Worksheet(1).Cell("E2").GetDouble());
            }
        }

        // J14: ScriptRunner
        private string Ole => $"Provider=SQLOLEDB.1;{SqlServerFixture.Server};Initial Catalog={db.Database};Auto Translate=True;Packet Size=4096";
        /// <summary>
        /// ScriptRunner writes its error text beside its own assembly, so the test looks for it
        /// there.
        /// </summary>
        private static string ScriptHiba => Path.Combine(Path.GetDirectoryName(typeof(ScriptRunner).Assembly.Location), "ScriptHiba.txt");
        /// <summary>
        /// Flattens a table into "Id:Nev" pairs in Id order, joined by commas, e.g. "1:GO,2:go on".
        /// </summary>
        private static string Rows(string table) =>
            string.Join(",", Connection.LinqCon.Query<string>($"select cast(Id as varchar(5)) + ':' + Nev from {table} order by Id"));

        [SqlFact]
        public void SSMSExecSQLRunsTheScriptFromAnOleDbConnectionString()
        {
            // SSMSExecSQL returns 0 when every batch ran. The connection string is the OLE DB
            // form, with the provider and extra keys around the server's own settings.
            Assert.Equal(0, ScriptRunner.SSMSExecSQL(Ole, "create table t_script1 (Id int, Nev nvarchar(20))\nGO\ninsert into t_script1 values (1, N'Kiss Anna')\nGO\n"));
            Assert.Equal("1:Kiss Anna", Rows("t_script1"));
        }

        [SqlFact]
        public void OnlyLinesOfGoAloneSplitTheScript()
        {
            // A leading GO, "  go  " padded with spaces and mixed-case "Go" all split the script.
            // 'GO' inside a string literal and "go on" do not, as the rows at 445 show.
            Assert.Equal(0, ScriptRunner.SSMSExecSQL(Ole, "GO\r\ncreate table t_script2 (Id int, Nev nvarchar(20))\r\n  go  \r\n" +
                "insert into t_script2 values (1, N'GO')\r\ninsert into t_script2 values (2, N'go on')\r\nGo\r\n\r\n"));
            Assert.Equal("1:GO,2:go on", Rows("t_script2"));
        }

        [SqlFact]
        public void AFailingBatchReturns1AndWritesScriptHiba()
        {
            // The file is deleted first, so the check reads what this run wrote.
            File.Delete(ScriptHiba);
            // The third batch fails on a missing table. Return 1 and the rows at 455 show that the
            // earlier batches stay committed and the fourth batch is not run.
            Assert.Equal(1, ScriptRunner.SSMSExecSQL(Ole, "create table t_script3 (Id int, Nev nvarchar(20))\nGO\n" +
                "insert into t_script3 values (1, N'első')\nGO\ninsert into nincs_ilyen values (1)\nGO\ninsert into t_script3 values (2, N'második')"));
            Assert.Contains("nincs_ilyen", File.ReadAllText(ScriptHiba));
            Assert.Equal("1:első", Rows("t_script3"));
        }
    }
}

/*
 * Writes a one-off data report as one Excel workbook with three sheets, built by three steps that
 * must run in the order Lista calls them. The first step runs its query, loads a header table and
 * asks for the file name; the other two only append sheets to that file and skip themselves when
 * no name was chosen. The static fields carry the dialog, the chosen path and the header table
 * between the steps, and Lista resets the path and the header before each run. Each step loads the
 * Excel helpers into a separate application domain and unloads it after use. No step catches
 * exceptions.
 */
namespace Utils.TPlistak
{
    using System;
    using System.Data;
    using System.Windows.Forms;

    using ExcelHelper;

	using Db.Utils;
    using Db.Model.Ceg;
    using GlobalVars;
    using LinqToDB;
    using LinqToDB.Data;

    public static class TPegyszeriAdatszolg
    {
        /// <summary>
        /// This dialog is shared across calls; its filter, title and suggested name are set again
        /// by the first step of each run.
        /// </summary>
        static SaveFileDialog sfd = new SaveFileDialog();
        /// <summary>
        /// Empty means no file was chosen; the GYED and CSED steps test this to decide whether to
        /// run.
        /// </summary>
        static string fnev = string.Empty;
        /// <summary>
        /// The header rows are loaded once per run by the first step and reused, with a different
        /// oszlA title, for every sheet.
        /// </summary>
        static DataTable dtFej;

        public static int Lista(string guid)
        {
            // Resetting both fields keeps a previous run's file name and header rows from carrying
            // over into this one.
            dtFej = new DataTable();
            fnev = string.Empty;
            EgyszeriTP();
            EgyszeriGYED();
            EgyszeriCSED();
            return 1;
        }

        private static void EgyszeriTP()
        {
            string sqll = SqlHelper.GetSqlFromResource("Utils.TPlistak.SQL.TPegyszeriSQL.sql");
            string aktEv = DBSupport.GetActYear().ToString();
            string rovNev = DBSupport.GetAktualisCegRovidNeve();

            DataTable dt = new DataTable();
            using (var rdr = Connection.LinqCon.ExecuteReader(sqll))
            {
                dt.Load(rdr.Reader);
            }

            sqll = SqlHelper.GetSqlFromResource("Utils.TPlistak.SQL.FejlecEgyszeriSQL.sql");
            using (var rdr = Connection.LinqCon.ExecuteReader(sqll))
            {
                // The header query fills dtFej, and the code below needs at least one row in it;
                // writing to Rows[0] throws on an empty result.
                dtFej.Load(rdr.Reader);
            }

            // The first header column is made writable so the title can be replaced here and again
            // in the later steps.
            dtFej.Columns[0].ReadOnly = false;
            dtFej.Rows[0]["oszlA"] = "ADATSZOLGÁLTATÁS - táppénz, baleseti táppénz";
            
            sfd.RestoreDirectory = true;
            sfd.Filter = "Excel |*.xlsx";
            sfd.Title = "Válassza ki a mentés helyét (Egyszeri adatszolgáltatás)";
            sfd.FileName = rovNev + "_EgyszeriAdatszolg_" + aktEv + "_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".xlsx";

            // Cancelling leaves fnev empty, so the next two steps return at once and no workbook
            // is written.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                fnev = sfd.FileName;

                dt.TableName = "Táppénz";

                // The helpers are created in their own domain and used through the proxies that
                // CreateInstanceAndUnwrap returns; unloading the domain afterwards releases the
                // assemblies loaded into it.
                var domExcelHelper = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
                var excelHelper = (ExcelHelper)domExcelHelper.CreateInstanceAndUnwrap(typeof(ExcelHelper).Assembly.FullName, typeof(ExcelHelper).FullName);

                var excelFormaz = (TBExcelFormaz)domExcelHelper.CreateInstanceAndUnwrap(typeof(TBExcelFormaz).Assembly.FullName, typeof(TBExcelFormaz).FullName);

                // SaveDataSetAsExcel creates the workbook with this first sheet. The header is
                // applied only if it returned 1, but fnev stays set either way, so the later steps
                // still run.
                if (excelHelper.SaveDataSetAsExcel(dt, fnev) == 1)
                    excelFormaz.TPegyszeriFejlec(fnev, dt.TableName, 17, dtFej);
                AppDomain.Unload(domExcelHelper);
            }
        }
        private static void EgyszeriGYED()
        {
            if (fnev == string.Empty)
                return;
            string sqll = SqlHelper.GetSqlFromResource("Utils.TPlistak.SQL.GYEDegyszeriSQL.sql");
            
            DataTable dt = new DataTable();
            using (var rdr = Connection.LinqCon.ExecuteReader(sqll))
            {
                dt.Load(rdr.Reader);
            }

            dtFej.Rows[0]["oszlA"] = "ADATSZOLGÁLTATÁS - gyermekgondozási díj és örökbefogadói díj";
            dt.TableName = "GYED és ÖFD";

            var domExcelHelper = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
            var excelHelper = (ExcelHelper)domExcelHelper.CreateInstanceAndUnwrap(typeof(ExcelHelper).Assembly.FullName, typeof(ExcelHelper).FullName);

            var excelFormaz = (TBExcelFormaz)domExcelHelper.CreateInstanceAndUnwrap(typeof(TBExcelFormaz).Assembly.FullName, typeof(TBExcelFormaz).FullName);

            // The GYED sheet is added to the file the first step wrote, after the header title has
            // been switched for it.
            excelHelper.AddDataSetToExcel(dt, fnev, false);
            excelFormaz.TPegyszeriFejlec(fnev, dt.TableName, 11, dtFej);
            AppDomain.Unload(domExcelHelper);
        }
        private static void EgyszeriCSED()
        {
            if (fnev == string.Empty)
                return;
            string sqll = SqlHelper.GetSqlFromResource("Utils.TPlistak.SQL.CSEDegyszeriSQL.sql");

            DataTable dt = new DataTable();
            using (var rdr = Connection.LinqCon.ExecuteReader(sqll))
            {
                dt.Load(rdr.Reader);
            }

            dtFej.Rows[0]["oszlA"] = "ADATSZOLGÁLTATÁS - csecsemőgondozási díj";
            dt.TableName = "CSED";

            var domExcelHelper = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
            var excelHelper = (ExcelHelper)domExcelHelper.CreateInstanceAndUnwrap(typeof(ExcelHelper).Assembly.FullName, typeof(ExcelHelper).FullName);

            var excelFormaz = (TBExcelFormaz)domExcelHelper.CreateInstanceAndUnwrap(typeof(TBExcelFormaz).Assembly.FullName, typeof(TBExcelFormaz).FullName);


            excelHelper.AddDataSetToExcel(dt, fnev, false);
            // Only this last step reports completion, and only when its header formatting returned
            // 1.
            if (excelFormaz.TPegyszeriFejlec(fnev, dt.TableName, 11, dtFej) == 1)
                MessageBox.Show("A lista elkészült");
            AppDomain.Unload(domExcelHelper);
        }
    }
}

/*
 * Builds an Excel file from a queued SQL query. It reads Sql, FileNev and Sum from the job's XML,
 * runs the query and keeps only the columns whose names contain a tab. An ExcelHelper created in a
 * separate AppDomain then saves the table to FileNev. Any failure is shown in a message box and
 * returned as -1; otherwise the helper's own return value is passed back.
 */
using System;
using System.Data;
using System.Linq;
using ExcelHelper;
using System.Windows.Forms;
using Db.Utils;
using LinqToDB;
using LinqToDB.Data;
namespace Utils.ExcelNyomtato
{
    public static class ExcelNyomtato
    {

        public static int CreateBerstatExcel(string guid)
        {
            try
            {
                var _dtQueueParamer = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
                var doc = new System.Xml.XmlDocument();
                // Line breaks in the stored XML become spaces before parsing, so the SQL text
                // reaches the database on one line.
                doc.LoadXml(_dtQueueParamer.Paramter.Replace("\n", " ").Replace("\r", " "));
                var nds = doc.DocumentElement.SelectNodes("/XML");
                string sqlScript = nds[0]["Sql"].InnerText;
                string fileNev = nds[0]["FileNev"].InnerText;
                string sumar = nds[0]["Sum"].InnerText;
                DataTable res = new DataTable();
                using (var reader = Connection.LinqCon.ExecuteReader(sqlScript))
                {
                    res.Load(reader.Reader);
                }

                // Columns are removed from the end backwards so that RemoveAt does not shift
                // columns not yet visited. For example, Id, Name\t and Total\t keep only Name\t
                // and Total\t.
                for (int i = res.Columns.Count - 1; i >= 0; i--)
                {
                    if (!res.Columns[i].ColumnName.Contains("\t"))
                        res.Columns.RemoveAt(i);
                }

                if (System.IO.File.Exists(fileNev))
                    System.IO.File.Delete(fileNev);

                // This is taken after the filtering, so it indexes the last kept column.
                int lastcolumn = res.Columns.Count - 1;

                AppDomain domain = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
                ExcelHelper.ExcelHelper helper = (ExcelHelper.ExcelHelper)domain.CreateInstanceAndUnwrap(
                    typeof(ExcelHelper.ExcelHelper).Assembly.FullName,
                    typeof(ExcelHelper.ExcelHelper).FullName);

                // An empty Sum gives no total. Otherwise Sum names a kept column without its tab.
                // For example, with "A\t","B\t","C\t" and Sum "B", this passes 1 and lastcolumn 2.
                return string.IsNullOrEmpty(sumar) ?  helper.SaveDataSetAsExcel(res, fileNev, true) : helper.SaveDataSetAsExcel(res, fileNev, true, res.Columns[sumar+"\t"].Ordinal, lastcolumn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }


    }
}

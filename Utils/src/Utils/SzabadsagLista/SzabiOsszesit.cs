/*
 * Builds a leave summary report from a queued XML parameter that supplies the filter, ordering and
 * grouping flags. Those values fill a resource SQL template; if the query returns rows, the user
 * picks a file and the table is exported to Excel with readable Hungarian headers. Headers are
 * assigned by position and helper columns are removed by name, so both depend on the column order
 * and names the SQL template returns. Rows with a particular rend value are recorded before rend
 * is removed and passed to the header formatter. Errors raised before the save dialog are not
 * caught here and reach the caller.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LinqToDB;
using LinqToDB.Data;
using Db.Utils;
using Db.Model.Ceg;
using System.Data;
using System.Collections.Generic;
using GlobalVars;
using ExcelHelper;

namespace Utils.SzabadsagLista
{
    public static class SzabiOsszesit
    {
        public static int SzabiOsszesitoLista(string guid)
        {
            // A missing row or a malformed GUID throws here, and unlike its sibling entry points
            // this method has no surrounding handler.
            var qp = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(qp.Paramter);
            XmlNodeList xnl = xmlDocument.DocumentElement.SelectNodes("/XML");

            string szuroFeltetel = xnl[0]["SzuroFeltetel"].InnerText;
            string feltetel = xnl[0]["Feltetel"].InnerText;
            string rendezes = xnl[0]["Rendezes"].InnerText;

            string telepOssz = xnl[0]["TelepOssz"].InnerText;
            string szervOssz = xnl[0]["SzervOssz"].InnerText;
            string mindOssz = xnl[0]["MindOssz"].InnerText;

            var egyediTabla = xnl[0]["EgyediTabla"].InnerText;
            string rovNev = Singletons.CegRovidNev;

            if (szuroFeltetel.Length > 0)
                szuroFeltetel = "WHERE " + szuroFeltetel;

            // Drops each E. prefix and turns each Torzs. prefix into a leading rend column, so
            // Torzs.Nev, E.Szul becomes rend, Nev, Szul.
            rendezes = rendezes.Replace("E.", "").Replace("Torzs.", "rend, ");

            // The resource text is a composite format string. {0} to {5} receive, in that order,
            // the custom table name, the condition, the ordering and the three total flags; any
            // literal braces in the SQL would have to be doubled.
            string sql = string.Format(SqlHelper.GetSqlFromResource("Utils.SzabadsagLista.SQL.qrySzabadsagOsszesito.sql"), egyediTabla, feltetel, rendezes, telepOssz, szervOssz, mindOssz);

            DataTable datatable = new DataTable();
            using (var rdr = Connection.LinqCon.ExecuteReader(sql))
            {
                datatable.Load(rdr.Reader);
            }

            if (datatable.Rows.Count > 0)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.RestoreDirectory = true;
                sfd.Filter = "Excel |*.xlsx";
                sfd.Title = "Válassza ki a mentés helyét (Szabadság összesítő)";
                // The suggested name combines the company short name with a timestamp to the
                // minute.
                sfd.FileName = rovNev + "_SzabadsagOsszesito_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".xlsx";

                try
                {
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        string path = sfd.FileName;

                        datatable.TableName = "Szabadság összesítő";

                        // Renaming goes by index, so it assumes the query returns at least 43
                        // columns in this order; columns 3, 4 and 6 keep their SQL names.
                        datatable.Columns[0].ColumnName = "Sorszám";
                        datatable.Columns[1].ColumnName = "Név";
                        datatable.Columns[2].ColumnName = "Törzsszám";

                        datatable.Columns[5].ColumnName = "Telephely";
                        datatable.Columns[7].ColumnName = "Szervezeti egység";
                        
                        datatable.Columns[8].ColumnName = "Szabadság - számított";
                        datatable.Columns[9].ColumnName = "Szabadság - tényleges nap";
                        datatable.Columns[10].ColumnName = "Szabadság - tényleges óra";
                        datatable.Columns[11].ColumnName = "Szabadság - kiadott nap";
                        datatable.Columns[12].ColumnName = "Szabadság - kiadott óra";
                        datatable.Columns[13].ColumnName = "Szabadság - kiadható nap";
                        datatable.Columns[14].ColumnName = "Szabadság - kiadható óra";

                        datatable.Columns[15].ColumnName = "Tanulmányi szabadság - számított";
                        datatable.Columns[16].ColumnName = "Tanulmányi szabadság - tényleges nap";
                        datatable.Columns[17].ColumnName = "Tanulmányi szabadság - tényleges óra";
                        datatable.Columns[18].ColumnName = "Tanulmányi szabadság - kiadott nap";
                        datatable.Columns[19].ColumnName = "Tanulmányi szabadság - kiadott óra";
                        datatable.Columns[20].ColumnName = "Tanulmányi szabadság - kiadható nap";
                        datatable.Columns[21].ColumnName = "Tanulmányi szabadság - kiadható óra";

                        datatable.Columns[22].ColumnName = "Apai szabadság - számított";
                        datatable.Columns[23].ColumnName = "Apai szabadság - tényleges nap";
                        datatable.Columns[24].ColumnName = "Apai szabadság - tényleges óra";
                        datatable.Columns[25].ColumnName = "Apai szabadság - kiadott nap";
                        datatable.Columns[26].ColumnName = "Apai szabadság - kiadott óra";
                        datatable.Columns[27].ColumnName = "Apai szabadság - kiadható nap";
                        datatable.Columns[28].ColumnName = "Apai szabadság - kiadható óra";

                        datatable.Columns[29].ColumnName = "Szülői szabadság - számított";
                        datatable.Columns[30].ColumnName = "Szülői szabadság - tényleges nap";
                        datatable.Columns[31].ColumnName = "Szülői szabadság - tényleges óra";
                        datatable.Columns[32].ColumnName = "Szülői szabadság - kiadott nap";
                        datatable.Columns[33].ColumnName = "Szülői szabadság - kiadott óra";
                        datatable.Columns[34].ColumnName = "Szülői szabadság - kiadható nap";
                        datatable.Columns[35].ColumnName = "Szülői szabadság - kiadható óra";

                        datatable.Columns[36].ColumnName = "Betegszabadság - számított";
                        datatable.Columns[37].ColumnName = "Betegszabadság - tényleges nap";
                        datatable.Columns[38].ColumnName = "Betegszabadság - tényleges óra";
                        datatable.Columns[39].ColumnName = "Betegszabadság - kiadott nap";
                        datatable.Columns[40].ColumnName = "Betegszabadság - kiadott óra";
                        datatable.Columns[41].ColumnName = "Betegszabadság - kiadható nap";
                        datatable.Columns[42].ColumnName = "Betegszabadság - kiadható óra";

                        List<int> sorokDarab = new List<int>();

                        // This runs before rend is removed below. The stored index is one-based,
                        // so a match on the first data row records 1.
                        for (int i = 0; i < datatable.Rows.Count; i++)
                        {
                            if (datatable.Rows[i]["rend"].ToString() == "999999999")
                                sorokDarab.Add(i + 1);
                        }

                        // Removing by name throws if a column is absent, so the SQL must return
                        // all four of these.
                        datatable.Columns.Remove("Egyedijel");
                        datatable.Columns.Remove("PenztarKod");
                        datatable.Columns.Remove("SzervezetKod");
                        datatable.Columns.Remove("rend");

                        // A flag of 0 drops the column renamed at index 5 above, which is why the
                        // renaming has to come first.
                        if (telepOssz == "0")
                            datatable.Columns.Remove("Telephely");

                        if (szervOssz == "0")
                            datatable.Columns.Remove("Szervezeti egység");

                        // The header lines are built from the table name set above, so that name
                        // must be assigned before this call.
                        List<string> lHead = BERExcelFormaz.FixFejlecSorok(datatable.TableName,"");

                        // Formatting runs only if the save returned 1, and the completion message
                        // appears only if formatting also returned 1; otherwise nothing is shown.
                        if (new ExcelHelper.ExcelHelper().SaveDataSetAsExcel(datatable, path) == 1)
                            if (ExcelHelper.ExcelHelper.FejlecFormaz(path, datatable.TableName, null, lHead, 0, sorokDarab) == 1)
                            MessageBox.Show("A lista elkészült");
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is shown, and the method still returns 1.
                    MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
                Utils.NincsTalalatUzen(" (Szabadság összesítő)");

            // Returned whether the export succeeded, was cancelled or found no rows.
            return 1;
        }
    }
}

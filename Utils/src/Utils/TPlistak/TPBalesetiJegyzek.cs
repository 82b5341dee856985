/*
 * Exports the accident register for the current year to Excel. A fixed resource SQL is run, and if
 * it returns rows the user picks a target file, any existing file there is deleted, and the
 * columns are renamed and trimmed. The sheet is then written, and the register header with the
 * company name and year is applied. Errors while saving or formatting are shown and still return
 * 1; errors in the query, or a file that cannot be replaced, return 0.
 */
namespace Utils.TPlistak
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Db.Utils;
    using ExcelHelper;
    using LinqToDB;
    using LinqToDB.Data;
    using System.Data;
    using GlobalVars;

    public static class TPBalesetiJegyzek
    {
        public static int Lista(string guid)
        {
            try
            {
                // The year comes from the shared settings, not from the queued parameters, and is
                // used both in the file name and in the header.
                string akEv = Singletons.ActYear.ToString();

                var sql = SqlHelper.GetSqlFromResource("Utils.TPlistak.SQL.TPBalesetiJegyzekSQL.sql");
                string rovNev = Singletons.CegRovidNev;
                string cegNev = Singletons.CegNev;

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
                    sfd.Title = "Válassza ki a mentés helyét (Baleseti jegyzék)";
                    sfd.FileName = rovNev + "_BalesetiJegyzek_" + akEv + "_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".xlsx";

                    try
                    {
                        if (sfd.ShowDialog() == DialogResult.OK)
                        {
                            string path = sfd.FileName;
                            // An existing file is deleted first; if that fails, the user is told
                            // and the method returns 0 without writing anything.
                            if (File.Exists(path))
                            {
                                try
                                {
                                    File.Delete(path);
                                }
                                catch
                                {
                                    MessageBox.Show("A(z) (" + path + ") file már létezik és nem sikerült felülírni.");
                                    return 0;
                                }
                            }

                            datatable.TableName = "Baleseti jegyzék";

							// Headers are set by position, so the SQL must return at least nine
							// columns in this order; columns 2 and 4 keep their query names.
							datatable.Columns[0].ColumnName = "Sorszám";
							datatable.Columns[1].ColumnName = "Név";
							datatable.Columns[3].ColumnName = "Foglalkozás";
							datatable.Columns[5].ColumnName = "vége";
							datatable.Columns[6].ColumnName = "időtartama";
							datatable.Columns[7].ColumnName = "Baleset megjelölése ÜB, B vagy F";
							datatable.Columns[8].ColumnName = "ÜB-nél: munkavédelmi megbízott jegyzékének nyilvántartási száma, B-nél: baleset eredetének, körülményeinek rövid leírása";

							// These two query columns are removed by name after the renames, so
							// they do not appear in the sheet.
							datatable.Columns.Remove("sor");
							datatable.Columns.Remove("aaa");

							
							if (new ExcelHelper().SaveDataSetAsExcel(datatable, path) == 1)
                            {
                                try
                                {
                                    // The header formatter gets the company's full name and the
                                    // year; any return value other than 1 ends silently.
                                    if (TBExcelFormaz.TPBalesetiJegyzekFejlec(path, cegNev, akEv, "Baleseti jegyzék") == 1)
                                        MessageBox.Show("A lista elkészült");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                    Utils.NincsTalalatUzen(" (Baleseti jegyzék)");

                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return 0;
            }
        }
    }
}

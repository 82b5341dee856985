/*
 * Produces the monthly 08A-01-04 helper workbook: SegedLista reads the month and year from a
 * queued XML parameter block, queries the monthly tax rows whose payable base is nonzero, lets the
 * user pick a folder, and saves, header-formats and totals the result through ExcelHelper. The
 * chosen folder is written back to the company configuration so the next run starts there.
 */
using Helpers;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using LinqToDB;
using LinqToDB.Data;

namespace Utils.KATAsegedlet
{
    public static class KATAsegedlet
    {
        public static int SegedLista(string guid)
        {
            try
            {
                Db.Model.Ceg.QueueParamter param = Db.Utils.Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(param.Paramter);
                XmlNodeList mezokList = doc.DocumentElement.SelectNodes("/XML");

                // Both fields must exist under the /XML root; a missing one throws and reaches the
                // outer catch, which logs it.
                string honap = mezokList[0]["honap"].InnerText;
                string aktEv = mezokList[0]["AktEv"].InnerText;
                string query = @"select kv.Kv_Adoszam as [Adószám], kv.Kv_neve as [Név], kvh.Fiz_adoalap as [Fizetendő adó alapja (ezer Ft)] , kvh.Fiz_ado as [Adó összege (ezer Ft)] , case when kvh.Modositott = 1 then 'X' else '' end as [Módosított] from t_08_01_04_KV kv join t_08_01_04_KV_Honap kvh on kvh.Kv_kod = kv.Kv_kod where kvh.Honap = {0} and kvh.Fiz_adoalap <> 0 order by 1";
                string ugyfelnev = GlobalVars.Singletons.CegRovidNev;
                // honap must be numeric; the number both fills the query's {0} with invariant
                // formatting and selects the month name through the HonapNevek cast.
                int hsz = Convert.ToInt16(honap);
                string honapnev = ((GlobalVars.Constants.HonapNevek)hsz).ToString();
                string fejlecSzoveg = $"{aktEv} {honapnev}";
                DataTable dtlista = new DataTable();

                using (var dta = Db.Utils.Connection.LinqCon.ExecuteReader(
                                    string.Format(System.Globalization.CultureInfo.InvariantCulture, query, hsz)))
                {
                    dtlista.Load(dta.Reader);
                }

                if (dtlista.Rows.Count > 0) 
                { 
                    string path = GlobalVars.Singletons.CegCfg.AsString("listautvonal.segedlet08A-01-04", "");

                    FolderBrowserDialog folderDialog = new FolderBrowserDialog
                    {
                        SelectedPath = path,
                    };

                    folderDialog.Description = "Válassza ki a mentés helyét (08A-01-04 segédlet)";
                    try
                    {
                        // Cancelling the folder dialog writes nothing and still returns 1.
                        if (folderDialog.ShowDialog() == DialogResult.OK)
                        {
                            // A one-digit month gets a leading zero, e.g. honap "3" becomes "03"
                            // in the file name, followed by a yyyyMMddHHmm timestamp.
                            string mentesNev = Path.Combine(folderDialog.SelectedPath, $"{ugyfelnev}_08A-01-04 segédlet_{aktEv}_{(honap.Length == 1 ? "0" : "")}{honap}_{DateTime.Now.ToString("yyyyMMddHHmm")}.xlsx");
                            GlobalVars.Singletons.CegCfg.SetString("listautvonal.segedlet08A-01-04", folderDialog.SelectedPath);

                            dtlista.TableName = "segédlet";
                            List<string> formats = new List<string>();
                            foreach (DataColumn dc in dtlista.Columns) formats.Add(""); 
                            // Indexes 2 and 3 are the query's two thousand-forint amount columns,
                            // formatted as thousands-separated whole numbers.
                            formats[2] = "EzresEgesz";
                            formats[3] = "EzresEgesz";

                            // Each step runs only if the previous returned 1, and the confirmation
                            // appears only when all three succeed.
                            if (new ExcelHelper.ExcelHelper().SaveDataSetAsExcel(dtlista, mentesNev, true) == 1)
                                if (ExcelHelper.ExcelHelper.FejlecFormaz(mentesNev, dtlista.TableName, formats) == 1)
                                    if (ExcelHelper.ExcelHelper.OsszegSor(mentesNev, 2, 3, 2, dtlista.TableName, formats, "Mindösszesen") == 1)
                                        MessageBox.Show("A segédlet elkészült");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures from the dialog onward are shown directly and return 0 without
                        // logging; earlier ones go to the outer handler.
                        MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                        return 0;
                    }
                }
                else
                    Utils.NincsTalalatUzen(" (08A-01-04 segédlet)");
                return 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Hiba történt, nézze meg a log fájlt!");
                ErrorHelper.Loggolas(ex, $" KATA segédlet: ");
                return 0;
            }
        }



    }
}

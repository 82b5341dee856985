/*
 * Builds a payroll-checking Excel list from a queued parameter block. LoadParams reads the stored
 * XML for a GUID, the instance keeps its /XML node list, and FizetesiJegyzekEllenorzoLista pulls
 * named fields from it, runs an embedded SQL script against a caller-named table, then writes,
 * formats and totals the result through ExcelHelper in a fixed order where each Excel step runs
 * only if the previous one returned 1.
 */
using ExcelHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Db.Utils;
using LinqToDB;
using LinqToDB.Data;

namespace Utils.FizetesiJegyzekEllenorzo
{
    public class FizetesiJegyzekEllenorzo
    {
        private XmlNodeList mezokList;

        public FizetesiJegyzekEllenorzo(XmlNodeList mezokList)
        {
            this.mezokList = mezokList;
        }

        public static XmlNodeList LoadParams(string guid)
        {
            // Guid.Parse throws on a malformed GUID; if no queue row matches, param is null and
            // LoadXml's argument read throws, which in FizetesiJegyzekEllenorzoListaExcel escapes
            // to the caller because it runs before the try.
            Db.Model.Ceg.QueueParamter param = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(param.Paramter);
            // The absolute path matches the document element only when it is named XML;
            // GetStringParamField then reads child elements of that single node.
            return doc.DocumentElement.SelectNodes("/XML");
        }

        public static int FizetesiJegyzekEllenorzoListaExcel(string guid)
        {
            return new FizetesiJegyzekEllenorzo(LoadParams(guid)).FizetesiJegyzekEllenorzoLista();
        }


        public int FizetesiJegyzekEllenorzoLista()
        {
            try
            {
                string tableName = GetStringParamField("TableName");
                string fileName = GetStringParamField("FileName");
                string szovegesHonap = GetStringParamField("SzovegesHonap");
                string fejlecSzoveg = GetStringParamField("FejlecSzoveg");
                string hovegi = GetStringParamField("Hovegi");

                // The table placeholder in the resource script is replaced first, then
                // String.Format fills {0} with Hovegi, so any literal braces in the script must be
                // doubled.
                string sql = SqlHelper.GetSqlFromResource("Utils.FizetesiJegyzekEllenorzo.Res.FizetesiJegyzekEllenorzo.sql").Replace("##SegedFizetesijegyzekEgyezteto", tableName);
                string query = String.Format(sql, hovegi);

                DataTable dtjegyzek = new DataTable();
                using (var dta = Connection.LinqCon.ExecuteReader(query))
                {
                    dtjegyzek.Load(dta.Reader);
                }

                if (dtjegyzek.Rows.Count > 0)
                {
                    dtjegyzek.TableName = "Fizetési jegyzék ellenőrző lista";
                    List<string> formats = new List<string>();
                    foreach (DataColumn dc in dtjegyzek.Columns) formats.Add("");
                    // Indexes 3 and 4 require the query to return at least five columns; these get
                    // thousands-separated whole-number formatting, the rest stay unformatted.
                    formats[3] = "EzresEgesz";
                    formats[4] = "EzresEgesz";

                    List<string> BEREgyenlegSorok = ExcelHelper.BERExcelFormaz.FixFejlecSorok(fejlecSzoveg, szovegesHonap);
                    bool fobuForm = true;
                    ExcelHelper.ExcelHelper ex = new ExcelHelper.ExcelHelper();

                    if (ex.SaveDataSetAsExcel(dtjegyzek, fileName, true) == 1)
                        if (ExcelHelper.ExcelHelper.FejlecFormaz(fileName, dtjegyzek.TableName, colFormaz: formats, fejlecSorok: BEREgyenlegSorok, freezeColInd: 2) == 1)
                        if (ExcelHelper.ExcelHelper.OsszegSor(fileName, 3, 4, 8, dtjegyzek.TableName, formats, "Mindösszesen") == 1)
                        if (ExcelHelper.ExcelHelper.COUNTfunction(fileName, 3, 4, 8, dtjegyzek.TableName, formats, "Tétel összesen", fobuForm) == 1)
                            MessageBox.Show("A fizetési jegyzék ellenőrző lista elkészült");
                }
                else
                    Utils.NincsTalalatUzen(" (Fizetési jegyzék ellenőrző lista)");
                // Returns 1 whether or not rows were found and whether or not the Excel steps
                // succeeded; only an exception yields 0.
                return 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return 0;
            }
        }

        public string GetStringParamField(string fieldName)
        {
            // A missing element makes the indexer return null, so InnerText throws.
            return mezokList[0][fieldName].InnerText;            
        }

    }
}

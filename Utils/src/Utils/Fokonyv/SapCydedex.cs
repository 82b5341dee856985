/*
 * Runs a SUMIF-style update on an Excel file whose ranges, condition and path come from a queued
 * XML parameter block. The static entry point loads the parameters by GUID, CreateSumIfParams
 * turns the named fields into a sumIFParams value, and DoUpdate hands it the FileName parameter
 * for SumIf; the outcome is reduced to 1 or 0.
 */
using ExcelHelper;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Db.Utils;
using LinqToDB;
using static ExcelHelper.ExcelHelper;

namespace Utils.Fokonyv
{
    public class SapCydedex
    {
        private XmlNodeList mezokList;

        public SapCydedex(XmlNodeList mezokList)
        {
            this.mezokList = mezokList;
        }

        public static int SapCydedexExcel(string guid)
        {
            return new SapCydedex(LoadParams(guid)).UpdateSapCydedexExcel();
        }

        public static XmlNodeList LoadParams(string guid)
        {
            Db.Model.Ceg.QueueParamter param = Connection.LinqCon.GetTable<Db.Model.Ceg.QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(param.Paramter);
            return doc.DocumentElement.SelectNodes("/XML");
        }

        public int UpdateSapCydedexExcel()
        {
            try
            {
                // CreateSumIfParams runs here as Update's argument, outside Update's own handler,
                // so a missing field or a non-integer row number is caught by this outer block and
                // shown with the full exception text.
                return Update(CreateSumIfParams()) == 1 ? 1 : 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return 0;
            }
        }

        private sumIFParams CreateSumIfParams()
        {
            return new sumIFParams
            {
                ifColName = GetStringParamField("ifColName"),
                firstIfRow = GetIntParamField("firstIfRow"),
                lastIfRow = GetIntParamField("lastIfRow"),
                sumColName = GetStringParamField("sumColName"),
                firstSumRow = GetIntParamField("firstSumRow"),
                lastSumRow = GetIntParamField("lastSumRow"),
                resColName = GetStringParamField("resColName"),
                resRowNum = GetIntParamField("resRowNum"),
                condition = GetStringParamField("condition")
            };
        }

        private int Update(sumIFParams sumIfParams)
        {
            try
            {
                // Errors from reading FileName or from SumIf are caught here and shown as a short
                // message, returning 0.
                return DoUpdate(sumIfParams);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }

        private int DoUpdate(sumIFParams sumIfParams)
        {
   
            string fileName = GetStringParamField("FileName");
            return sumIfParams.SumIf(fileName);
        }

        public int GetIntParamField(string fieldName)
        {
            // Throws FormatException when the field text is not an integer.
            return int.Parse(GetStringParamField(fieldName));
        }

        public string GetStringParamField(string fieldName)
        {
            return mezokList[0][fieldName].InnerText;
        }
    }
}

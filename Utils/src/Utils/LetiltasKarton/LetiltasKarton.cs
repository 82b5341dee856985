/*
 * Looks up a queued parameter record by its guid, reads an XML data path, an identifier and a year
 * from it, and feeds them to a FastReport template embedded in the assembly. PrintReport shows the
 * prepared report in a preview window, and ExportReport renders a separate template to an xlsx
 * file. GetParam keeps the three values in static fields, so each public method calls it first and
 * every call overwrites what the previous one stored. Both public methods return 1 on success, or
 * show the exception message in a message box and return -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DataTable = System.Data.DataTable;
using Classes;
using Db.Model.Ceg;
using Db.Utils;
using ExcelHelper;
using FastReport;
using FastReport.Export.OoXML;
using FastReport.Utils;
using Helpers;
using LinqToDB;

namespace Utils.LetiltasKarton
{
    /// <summary>
    /// Letéltéki karton dll.
    /// </summary>
    public static class LetiltasKarton
    {
        /// <summary>
        /// Filled by GetParam and read by the report methods straight afterwards, so the values
        /// belong to whichever guid was loaded last.
        /// </summary>
        private static string _xmlPath;
        private static string _azonosito;
        private static string _evszam;

        #region Properties

        /// <summary>
        /// Template for the on-screen preview, read from the embedded resources every time the
        /// property is read.
        /// </summary>
        private static string Report
        {
            get
            {
                return Helpers.ResourceHelper.GetStrFromResource("Utils.LetiltasKarton.Reports.LetiltasKarton.frx");
            }
        }
        /// <summary>
        /// Separate template used only by ExportReport for the spreadsheet output.
        /// </summary>
        private static string Report_Xls
        {
            get
            {
                return Helpers.ResourceHelper.GetStrFromResource("Utils.LetiltasKarton.Reports.LetiltasKarton_xls.frx");
            }
        }
        private static string Schema
        {
            get
            {
                // The schema is embedded, but the report connection takes file paths, so it is
                // copied to a temp file for each run.
                return Helpers.ResourceHelper.GetStrFromResource("Utils.LetiltasKarton.Reports.LetiltasKarton.xsd");
            }
        }

        #endregion

        /// <summary>
        /// Returns 1 once Show returns. Any failure, including a bad guid or a missing parameter
        /// record in GetParam, ends in the message box and -1.
        /// </summary>
        public static int PrintReport(string guid)
        {
            try
            {

                GetParam(guid);

                var assembly = Assembly.GetExecutingAssembly();

                using (var report = new FastReport.Report())
                {
                    report.ReportResourceString = Report;
                    // A fresh guid in the file name keeps parallel runs from writing over each
                    // other's temp schema.
                    var xsdPath =Path.GetTempPath() + Guid.NewGuid().ToString() + ".xsd";
                    File.WriteAllText(xsdPath,Schema);
                    EnvironmentSettings env = new EnvironmentSettings()
                    {
                        UIStyle = UIStyle.Office2007Blue,
                        UseRibbonUI = false,
                        ReportSettings = { ShowProgress = false },
                        PreviewSettings = { Buttons = PreviewButtons.Print | PreviewButtons.Zoom | PreviewButtons.Navigator | PreviewButtons.Close, Text = "Letiltás karton" },

                    };

                    report.SetParameterValue("pEvszam", _evszam);
                    report.SetParameterValue("pAzonosito", _azonosito);
                    // The report reads its data through this parameter, which pairs the temp
                    // schema with the XML data file named in the queued parameters.
                    report.SetParameterValue("pConnection", $"XsdFile = {xsdPath}; XmlFile = \"{_xmlPath}\"");
                    report.Show();
                    File.Delete(xsdPath);
                }


                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Uses the same parameter loading as PrintReport, but prepares the report without showing
        /// it and then exports it. It returns 1 or -1 the same way.
        /// </summary>
        public static int ExportReport(string guid)
        {
            try
            {

                GetParam(guid);


                using (var report = new FastReport.Report())
                {
                    report.ReportResourceString = Report_Xls;
                    var xsdPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xsd";
                    File.WriteAllText(xsdPath, Schema);
                    EnvironmentSettings env = new EnvironmentSettings()
                    {
                        ReportSettings = { ShowProgress = false },

                    };

                    report.SetParameterValue("pEvszam", _evszam);
                    report.SetParameterValue("pAzonosito", _azonosito);
                    report.SetParameterValue("pConnection", $"XsdFile = {xsdPath}; XmlFile = \"{_xmlPath}\"");
                    report.Prepare();

                    // Excel2007Export writes the prepared pages as xlsx, and OpenAfterExport opens
                    // the written file in the application associated with the extension.
                    Excel2007Export excelExport = new Excel2007Export
                    {
                        OpenAfterExport = true,
                        DataOnly = true,
                        Wysiwyg = true,
                        PageBreaks = true
                    };

                    // The file name carries a timestamp to the second and no directory, so the
                    // file lands in the process's current working directory.
                    report.Export(excelExport, "letiltasKarton" + DateTime.Now.ToString("yyyyMMddHHmmss")  + ".xlsx");
                    File.Delete(xsdPath);
                }
                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Guid.Parse throws on a malformed guid. If no QueueParamter row has that Id, xmlGuid is
        /// null and the next dereference throws; the calling method catches either failure.
        /// </summary>
        private static void GetParam(string guid)
        {
            var xmlGuid = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlGuid.Paramter);
            // Only the first matched node is used, and its XmlPath, Azonosito and Evszam child
            // elements must all exist, because a missing child makes the indexer return null and
            // the InnerText read throws.
            var paramElementList = xmlDoc.DocumentElement.SelectNodes("/XML");

            _xmlPath = paramElementList[0]["XmlPath"].InnerText;
            _azonosito = paramElementList[0]["Azonosito"].InnerText;
            _evszam = paramElementList[0]["Evszam"].InnerText;
        }
    }
}

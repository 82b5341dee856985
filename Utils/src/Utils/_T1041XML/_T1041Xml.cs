/*
 * Runs a queued job. It looks up the queue row by id, copies the settings from its XML parameter
 * into a MakeT1041Xml, and returns 1 when a file was produced and 0 otherwise.
 */
using Db.Utils;
using Db.Model.Ceg;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using LinqToDB;

namespace Utils._T1041XML
{
    public static class _T1041Xml
    {
        public static int CreateT1041Xml(string guid)
        {
            try
            {
                // A malformed guid or a missing row throws here or on the next line, and the catch
                // returns 0.
                QueueParamter ejobs = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
                XmlDocument paramterXml = new XmlDocument();
                paramterXml.LoadXml(ejobs.Paramter);

                // The root element must be named XML and contain Path, Honap and the other
                // children; otherwise a lookup yields null and throws.
                XmlNodeList nodelist = paramterXml.DocumentElement.SelectNodes("/XML");

                MakeT1041Xml muv = new MakeT1041Xml();
                muv.resultPath = nodelist[0]["Path"].InnerText;
                muv.honap = nodelist[0]["Honap"].InnerText;
                muv.egyediTabla = nodelist[0]["EgyediTabla"].InnerText;
                muv.tobbmunkaltato = nodelist[0]["Tobbmunkaltato"].InnerText;
                muv.alkalmimv= nodelist[0]["Alkalmimv"].InnerText;
                muv.egynapos = nodelist[0]["Egynapos"].InnerText;
                muv.iktatoszam = nodelist[0]["Iktatoszam"].InnerText;


                if (muv.Make1041Xml())
                    return 1;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return 0;
            }
        }
    }
}

/*
 * Fetches a queued parameter row by GUID, copies seven values from its XML root into a MakeXml
 * instance, and returns 1 if Make08Xml reports success, otherwise 0. Any exception, including a
 * missing row or element, is shown in a message box and also gives 0.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.IO;

using Db.Utils;
using LinqToDB;
using Db.Utils;
using Db.Model.Ceg;

namespace Utils._08XML
{
    public static class _08Xml
    {
        public static int CreateXml(string guid)
        {
            try
            {
                var qp = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(qp.Paramter);
                // Only a root element named XML is matched, and each child read below must exist
                // or reading InnerText throws.
                XmlNodeList xnl = xmlDocument.DocumentElement.SelectNodes("/XML");

                MakeXml mx = new MakeXml();
                mx.resultPath = xnl[0]["Path"].InnerText;
                mx.honap = xnl[0]["Honap"].InnerText;
                mx.javSorsz = xnl[0]["JavSorsz"].InnerText;
                mx.egyediTabla = xnl[0]["EgyediTabla"].InnerText;
                mx.telephely = xnl[0]["Telephely"].InnerText;
                mx.szervezet = xnl[0]["Szervezet"].InnerText;
                mx.valtozat = xnl[0]["Valtozat"].InnerText;

                if (mx.Make08Xml())
                {
                    return 1;
                }
                else
                    return 0;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return 0;
            }
        }
    }
}

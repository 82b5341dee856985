/*
 * Loads a queued parameter row by its GUID, parses its XML payload and hands the values to PDF
 * printing or merging code. Each entry point reports 1 for success, or shows the exception in a
 * message box and returns 0. All three share the same first steps: fetch the QueueParamter row,
 * load its Paramter text as XML, and select the root XML element whose children carry the
 * arguments. PrintPdf chooses a template by the Tipus value, PrintM30Pdf forwards eight values as
 * they are, and KilepoPDFosszefuz merges the listed files into one and deletes the sources.
 */
namespace Utils.PdfNyomtato
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using Db.Model.Ceg;
    using LinqToDB;
    using Db.Utils;
    using global::PdfNyomtatvany.Print;
    using iText.Kernel.Pdf;
    using iText.IO.Font.Constants;
    using iText.Kernel.Font;
    using System.Linq;
    using iText.Kernel.Utils; 

    public static class PdfNyomtatvany
    {
        public static int PrintPdf(string guid)
        {
            try
            {
                // If no row has this Id, qp is null and the next line throws; Guid.Parse also
                // throws on a malformed string. Both end in the catch below and yield 0.
                var qp = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(qp.Paramter);
                // The absolute path /XML matches only a root element named XML, so xnl[0] is that
                // root. Any child read below that is missing makes the indexer return null, and
                // InnerText then throws.
                XmlNodeList xnl = xmlDocument.DocumentElement.SelectNodes("/XML");

                // Tipus selects the template; a value matching none of the four branches prints
                // nothing and still returns 1.
                string tipus = xnl[0]["Tipus"].InnerText;
                BasePrint bp = new BasePrint();

                if (tipus == "08")
                {
                    // The resource name is built from AktEv, so a value Y gives
                    // Utils.PdfNyomtato.Pdf._08.Y_08.pdf; the last argument is 1 here and 2 for
                    // the _v2 template.
                    bp.Print08Pdf(string.Format("Utils.PdfNyomtato.Pdf._08.{0}_08.pdf", xnl[0]["AktEv"].InnerText), xnl[0]["XmlAdat"].InnerText, xnl[0]["PdfDest"].InnerText, 1);
                }
                if (tipus == "08_v2")
                {
                    bp.Print08Pdf(string.Format("Utils.PdfNyomtato.Pdf._08.{0}_08_v2.pdf", xnl[0]["AktEv"].InnerText), xnl[0]["XmlAdat"].InnerText, xnl[0]["PdfDest"].InnerText, 2);
                }
                if (tipus == "Nyilvantartas")
                {
                    bp.PrintNyilvantartas(string.Format("Utils.PdfNyomtato.Pdf.Egyeb.{0}_Igazolas_nyilvantartas.pdf", xnl[0]["AktEv"].InnerText), xnl[0]["XmlAdat"].InnerText, xnl[0]["PdfDest"].InnerText);
                }
                if (tipus == "CSEDhatarozat")
                {
                    // Unlike the other branches, this template name is fixed and does not depend
                    // on AktEv.
                    bp.PrintTPHatarozat("Utils.PdfNyomtato.Pdf.TP.CSED_Határozat_70_100.pdf", xnl[0]["XmlAdat"].InnerText, xnl[0]["PdfDest"].InnerText);
                }

                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return 0;
            }
        }
        public static int PrintM30Pdf(string guid)
        {
            try
            {
                var qp = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(qp.Paramter);
                XmlNodeList xnl = xmlDocument.DocumentElement.SelectNodes("/XML");

                new M30Print().PrintM30Pdf(xnl[0]["AktEv"].InnerText,xnl[0]["XmlAdat"].InnerText, xnl[0]["PdfDest"].InnerText, xnl[0]["Elolap"].InnerText, xnl[0]["Egyfile"].InnerText,
                    xnl[0]["Alairas"].InnerText, xnl[0]["Pecset"].InnerText, xnl[0]["FajlnevbeEgyediazonosito"].InnerText);

                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return 0;
            }
        }

        public static int KilepoPDFosszefuz(string guid)
        {
            try
            {
                var qp = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(qp.Paramter);
                XmlNodeList xnl = xmlDocument.DocumentElement.SelectNodes("/XML");

                // Each fnev element under fnevek is a file name relative to PdfHonnan, listed in
                // merge order.
                XmlNodeList fnevek = xmlDocument.SelectNodes("/XML/fnevek/fnev");
                List<string> sfnevek = new List<string>();
                foreach (XmlNode n in fnevek)
                {
                    sfnevek.Add(n.InnerText);
                }

                if (sfnevek.Count() > 0)
                {
                    var nev = sfnevek[0].Split('_').ToList();

                    // The output name reorders the underscore-separated parts of the first file:
                    // X_Y_Z gives Z_X_Y.pdf. A name containing _NYJ takes the fourth part instead,
                    // so X_Y_NYJ_Z also gives Z_X_Y.pdf. Too few parts make the index throw, which
                    // is caught below.
                    string filenev = (sfnevek[0].Contains("_NYJ") ? nev[3] : nev[2]) + "_" + nev[0] + "_" + nev[1] + ".pdf";


                    string sPath = xnl[0]["PdfHonnan"].InnerText;
                    // PdfHonnan is concatenated directly, so it must end with a path separator,
                    // and the osszefuzve subfolder must already exist for the writer to open the
                    // file.
                    string dPath = sPath + @"osszefuzve\" + filenev;


                    // Smart mode lets the writer reuse identical resources that the copied pages
                    // share, instead of writing them once per source.
                    using (PdfDocument pdf = new PdfDocument(new PdfWriter(dPath).SetSmartMode(true)))
                    {
                        PdfMerger merger = new PdfMerger(pdf);

                        foreach (string s in sfnevek)
                        {
                            // Listed files that are absent are skipped, so the merge holds only
                            // the files that exist; every page of each present file is appended.
                            if (File.Exists(sPath + s))
                            {
                                using (PdfDocument firstSourcePdf = new PdfDocument(new PdfReader(sPath + s)))
                                {
                                    merger.Merge(firstSourcePdf, 1, firstSourcePdf.GetNumberOfPages());
                                }
                            }
                        }

                        pdf.Close();
                    }

                    // The sources go only once the merged file is written.
                    foreach (string s in sfnevek)
                    {
                        // File.Delete does not throw for a path that does not exist, so names
                        // skipped during the merge pass through here without error.
                        File.Delete(sPath + s);
                    }
                }
                // An empty fnevek list writes and deletes nothing but still returns 1.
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

/*
 * Builds M30 PDF packages from an XML of row elements, one package for each row with a non-empty
 * torzs section. For each row, PrintM30Pdf gets filled, flattened documents as byte arrays from
 * GetElolap and GetM30. It merges them in this order: the cover, each jarulekigazolas jogviszony,
 * the main M30 form, then each m30ekho jogviszonyEkho. GetM30 fills fields through SetFields,
 * layering torzs, then ceg, then the section data, and stamps the signature and seal images that
 * PrintM30Pdf loaded into instance fields. Each package goes to its own file. In single-file mode
 * those files are written to the temp folder, and MergeAllPdf joins them into the destination and
 * deletes the parts.
 */
using iText.IO.Image;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Utils;
using iText.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using iText.Forms.Fields;
using System.Xml;
using iText.IO.Source;
using Helpers;
using System.Globalization;
using System.IO;
using Path = System.IO.Path;

namespace PdfNyomtatvany.Print
{
    class M30Print
    {
        /// <summary>
        /// Paths of every per-row file written, in row order; MergeAllPdf reads this list. Entries
        /// are added on every call and never removed.
        /// </summary>
        List<string> _fileList = new List<string>();
        /// <summary>
        /// Signature and seal images. Each is set only when its file exists, and GetM30 stamps only
        /// the ones that are not null.
        /// </summary>
        ImageData imgDataAlairas = null;
        ImageData imgDataPecset = null;
        /// <summary>
        /// elolapTipus "1" or "2" picks the left or right cover template; any other value means no
        /// cover. egyFile "0" writes one file per row into pdfDest, or into its folder when pdfDest
        /// is not an existing directory. Any other value builds the parts in the temp folder and
        /// merges them into pdfDest. FajlnevbeEgyediazonosito "1" adds the KulsoAzonosito to the
        /// file names. Errors are shown in a message box and not rethrown.
        /// </summary>
        public void PrintM30Pdf(string ev,string srcxml, string pdfDest, string elolapTipus, string egyFile, string alairas, string pecset, string FajlnevbeEgyediazonosito)
        {
            try
            {
                if (File.Exists(alairas))
                {
                    imgDataAlairas = ImageDataFactory.Create(alairas);
                }
                if (File.Exists(pecset))
                {
                    imgDataPecset = ImageDataFactory.Create(pecset);
                }
                string fname = pdfDest;
                // When pdfDest is a file path, its directory is used, so the row files are written
                // next to it.
                if (egyFile == "0")
                {
                    if (!Directory.Exists(fname))
                    {
                        fname = Path.GetDirectoryName(fname);
                    }
                }
                else
                {
                    fname = Path.GetTempPath();
                }
                var full_fname = string.Empty;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                XmlNodeList nyomtatvanyok = xmlDoc.DocumentElement.SelectNodes("row");
                foreach (XmlNode Nyomtatvany in nyomtatvanyok)
                {
                    // Rows without a torzs section, or with an empty one, produce no file at all.
                    if (Nyomtatvany.SelectNodes("torzs").Count < 1) continue;
                    if (Nyomtatvany.SelectNodes("torzs")[0].ChildNodes.Count < 1) continue;

                    byte[] elolap = null;
                    switch (elolapTipus)
                    {
                        case "1":
                            elolap = GetElolap(string.Format("Utils.PdfNyomtato.Pdf.M30.elolapbal.pdf"), Nyomtatvany.SelectNodes("torzs")[0].OuterXml);
                            break;
                        case "2":
                            elolap = GetElolap(string.Format("Utils.PdfNyomtato.Pdf.M30.elolapjobb.pdf"), Nyomtatvany.SelectNodes("torzs")[0].OuterXml);
                            break;
                    }

                    // The template resource is chosen by the ev prefix. GetM30 returns null when
                    // the row lacks a ceg, torzs or m30 section or the form fails, and the main
                    // form is then left out.
                    byte[] m30 = GetM30(string.Format("Utils.PdfNyomtato.Pdf.M30.{0}_M30.pdf", ev), Nyomtatvany.OuterXml, "m30");

                    
                    MemoryStream elolap_mem = null;
                    if (elolap != null)
                    {
                        elolap_mem = new MemoryStream(elolap);
                    }

                    MemoryStream m30_mem = null;
                    if (m30 != null)
                    {
                        m30_mem = new MemoryStream(m30);
                    }
                    // If two rows give the same name, the later file replaces the earlier one at
                    // this path, while both entries stay in the list.
                    full_fname = Path.Combine(fname, GetFileName(Nyomtatvany.SelectNodes("torzs")[0],FajlnevbeEgyediazonosito));

                    _fileList.Add(full_fname);

                    PdfDocument bigPdf = new PdfDocument(new PdfWriter(full_fname).SetSmartMode(true));

                    PdfDocument elolap_pdf = null;
                    if (elolap != null)
                    {
                        elolap_pdf = new PdfDocument(new PdfReader(elolap_mem));
                    }

                    PdfDocument m30_pdf = null;
                    if (m30 != null)
                    {
                        m30_pdf = new PdfDocument(new PdfReader(m30_mem));
                    }

                    // The merger appends to bigPdf in the order Merge is called, and that order
                    // sets the page order of the package.
                    PdfMerger merger = new PdfMerger(bigPdf);
                    if (elolap != null)
                    {
                        merger.Merge(elolap_pdf, 1, elolap_pdf.GetNumberOfPages());
                    }

                    byte[] jig = null;
                    XmlNodeList jigs = Nyomtatvany.SelectNodes("jarulekigazolas/jogviszony");
                    foreach (XmlNode Jig in jigs)
                    {
                        // Each jogviszony gets its own filled copy of the jig template, and the
                        // child XML supplies the section fields in place of the whole
                        // jarulekigazolas section.
                        jig = GetM30(string.Format("Utils.PdfNyomtato.Pdf.M30.{0}_jig.pdf", ev), Nyomtatvany.OuterXml, "jarulekigazolas", Jig.OuterXml, "jogviszony");
                        MemoryStream jig_mem = null;
                        if (jig != null)
                        {
                            jig_mem = new MemoryStream(jig);
                        }
                        PdfDocument jig_pdf = null;
                        if (jig != null)
                        {
                            jig_pdf = new PdfDocument(new PdfReader(jig_mem));
                        }
                        if (jig != null)
                        {
                            merger.Merge(jig_pdf, 1, jig_pdf.GetNumberOfPages());
                        }
                    }
                    // The main form comes after all jig pages and before the EKHO pages.
                    if (m30_mem != null)
                    {
                        merger.Merge(m30_pdf, 1, m30_pdf.GetNumberOfPages());
                    }
                    XmlNodeList ekhos = Nyomtatvany.SelectNodes("m30ekho/jogviszonyEkho");
                    foreach (XmlNode Ekho in ekhos)
                    {
                        byte[] ekho = GetM30(string.Format("Utils.PdfNyomtato.Pdf.M30.{0}_M30_Ekho.pdf", ev), Nyomtatvany.OuterXml, "m30ekho", Ekho.OuterXml, "jogviszonyEkho");
                        MemoryStream ekho_mem = null;
                        if (ekho != null)
                        {
                            ekho_mem = new MemoryStream(ekho);
                        }
                        PdfDocument ekho_pdf = null;
                        if (ekho != null)
                        {
                            ekho_pdf = new PdfDocument(new PdfReader(ekho_mem));
                        }
                        if (ekho != null)
                        {
                            merger.Merge(ekho_pdf, 1, ekho_pdf.GetNumberOfPages());
                        }
                    }

                    // Closing completes this row's file before the next row starts.
                    bigPdf.Close();
                }
                if (egyFile != "0")
                {
                    // MergeAllPdf runs only if at least one row produced a file.
                    if (_fileList.Any()) MergeAllPdf(pdfDest);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Joins the listed files into pdfDest in list order and deletes each one after its pages
        /// are copied. Paths that no longer exist are skipped, so a path listed twice after a name
        /// clash is merged once. FlushCopiedObjects writes out each source's copied objects at
        /// once, so earlier sources need not stay in memory.
        /// </summary>
        private void MergeAllPdf(string pdfDest)
        {
            PdfDocument bigPdf = new PdfDocument(new PdfWriter(pdfDest).SetSmartMode(true));
            PdfMerger merger = new PdfMerger(bigPdf);
            foreach (var fname in _fileList)
            {
                if (File.Exists(fname))
                {
                    using (PdfDocument f1Pdf = new PdfDocument(new PdfReader(fname)))
                    {
                        merger.Merge(f1Pdf, 1, f1Pdf.GetNumberOfPages());
                        bigPdf.FlushCopiedObjects(f1Pdf);
                    }
                    File.Delete(fname);
                }
            }
            bigPdf.Close();
        }
        /// <summary>
        /// Expects Adoazonositojel, Nev and KulsoAzonosito elements in src, and spaces become
        /// underscores. For example, ado "123", kulso "K1" and nev "A B" give "123_K1_A_B.pdf" with
        /// the id option, or "123_A_B.pdf" without it.
        /// </summary>
        private string GetFileName(XmlNode src, string FajlnevbeEgyediazonosito)
        {
            var ado = src.SelectNodes("Adoazonositojel")[0].InnerText;
            var nev = src.SelectNodes("Nev")[0].InnerText;
            var kulso = src.SelectNodes("KulsoAzonosito")[0].InnerText;
            if (FajlnevbeEgyediazonosito == "1")
            {
                return (ado + "_" + kulso + "_" + nev + ".pdf").Replace(" ", "_");
            }
            else
            {
                return (ado + "_" + nev + ".pdf").Replace(" ", "_");
            }
        }
        private PdfFont GetDefaultFont()
        {
            return PdfFontFactory.CreateFont("Helvetica", "Windows-1250", PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);
        }
        /// <summary>
        /// Writes each XML element's text into the form field of the same name, in Helvetica at 8
        /// points; elements without a matching field are ignored. A later call overwrites values
        /// that an earlier call set for the same name. With needConvert, numeric text is cut at the
        /// dot and regrouped as in hu-HU, so "150000.00" becomes "150 000". The identifier fields
        /// in skip are exempt and keep their digits as written. Errors are shown and then rethrown
        /// to the caller.
        /// </summary>
        private void SetFields(IDictionary<string, PdfFormField> fields, XmlNodeList mezokList, bool needConvert)
        {
            string[] skip = new string[] { "Adoazonositojel", "Adat_azon", "TAJszam" };
            string key = "";
            int X = 0;
            try
            {
                decimal testDec;
                foreach (XmlNode node in mezokList)
                {
                    key = node.Name;
                    string txt = node.InnerText;
                    if (fields.Any(e => e.Key == key ))
                    {
                        if (needConvert)
                        {
                            if (!skip.Contains(key))
                            {
                                var Idx = txt.IndexOf(".");
                                if (Idx > 0 && decimal.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out testDec)) txt = txt.Substring(0, Idx);
                                if (int.TryParse(txt, out X))
                                {
                                    txt = X.ToString("N0", CultureInfo.CreateSpecificCulture("hu-HU"));
                                }
                            }
                        }
                        fields[key].SetValue(txt, GetDefaultFont(), 8f);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Fills the cover template from the torzs XML without number conversion and returns the
        /// flattened pages as bytes. It returns null for a torzs with no children.
        /// </summary>
        private byte[] GetElolap(string resourceName, string srcxml)
        {
            MemoryStream memoryStreamForFile = new MemoryStream();
            PdfDocument bigPdf = new PdfDocument(new PdfWriter(memoryStreamForFile).SetSmartMode(true));
            string ez = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                XmlNodeList mezok = xmlDoc.DocumentElement.ChildNodes;
                if (mezok.Count < 1) return null;
                ByteArrayOutputStream outputStream = new ByteArrayOutputStream();
                MemoryStream memstream = new MemoryStream();
                ResourceHelper.GetMemStreamFromResource(memstream, resourceName);
                PdfDocument pdfDoc = new PdfDocument(new PdfReader(memstream), new PdfWriter(outputStream));
                PdfAcroForm form = PdfAcroForm.GetAcroForm(pdfDoc, true);
                IDictionary<String, PdfFormField> fields = form.GetFormFields();
                SetFields(fields, mezok, false);
                
                form.FlattenFields();
                pdfDoc.Close();
                pdfDoc = new PdfDocument(new PdfReader(new MemoryStream(outputStream.ToArray())));
                pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), bigPdf, null);
                pdfDoc.Close();
                
                bigPdf.Close();
            }
            catch (Exception ex)
            {
                // A cover that failed is left out, as an empty torzs is.
                MessageBox.Show(ex.Message + ": " + ez);
                return null;
            }
            return memoryStreamForFile.ToArray();
        }
        /// <summary>
        /// The presence checks apply to the m30tipus section even when childxml supplies the
        /// fields. The torzs fields are set first, then ceg, then either the single child element
        /// or the m30tipus section, so a name found in several sources takes the last value. Only
        /// that last source gets number conversion.
        /// </summary>
        private byte[] GetM30(string resourceName, string srcxml, string m30tipus, string childxml = "", string childtipus = "")
        {
            PdfDocument bigPdf = null;
            MemoryStream memoryStreamForFile = null;
            string ez = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                if (xmlDoc.DocumentElement.SelectNodes("ceg").Count < 1) return null;
                if (xmlDoc.DocumentElement.SelectNodes("torzs").Count < 1) return null;
                if (xmlDoc.DocumentElement.SelectNodes("torzs")[0].ChildNodes.Count < 1) return null;
                if (xmlDoc.DocumentElement.SelectNodes(m30tipus).Count < 1) return null;
                if (xmlDoc.DocumentElement.SelectNodes(m30tipus)[0].ChildNodes.Count < 1) return null;

                memoryStreamForFile = new MemoryStream();
                bigPdf = new PdfDocument(new PdfWriter(memoryStreamForFile).SetSmartMode(true));

                ByteArrayOutputStream outputStream = new ByteArrayOutputStream();
                MemoryStream memstream = new MemoryStream();
                ResourceHelper.GetMemStreamFromResource(memstream, resourceName);
                PdfDocument pdfDoc = new PdfDocument(new PdfReader(memstream), new PdfWriter(outputStream));
                PdfAcroForm form = PdfAcroForm.GetAcroForm(pdfDoc, true);
                IDictionary<String, PdfFormField> fields = form.GetFormFields();

                XmlNodeList jmezok = xmlDoc.DocumentElement.SelectNodes("torzs"); 
                SetFields(fields, jmezok[0].ChildNodes, false);

                jmezok = xmlDoc.DocumentElement.SelectNodes("ceg");
                SetFields(fields, jmezok[0].ChildNodes, false);

                // childxml defaults to "", so Any() is false unless a child element was passed.
                if (childxml.Any())
                {
                    XmlDocument childDoc = new XmlDocument();
                    childDoc.LoadXml(childxml);
                    XmlNodeList childmezok = childDoc.DocumentElement.ChildNodes;
                    SetFields(fields, childmezok, true);
                }
                else
                {
                    XmlNodeList m30mezok = xmlDoc.DocumentElement.SelectNodes(m30tipus)[0].ChildNodes;
                    SetFields(fields, m30mezok, true);
                }

                form.FlattenFields();
                pdfDoc.Close();
                pdfDoc = new PdfDocument(new PdfReader(new MemoryStream(outputStream.ToArray())));
                pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), bigPdf, null);
                pdfDoc.Close();

                // Images go only on the last page, placed in PDF user units from the bottom-left
                // corner as x, y, width, height, and each is scaled into its box. The M30 form
                // puts the signature at 375,192 (150 by 50) and the seal at 250,145 (100 by 50).
                if (m30tipus == "m30")
                {
                    if (imgDataAlairas != null)
                    {
                        PdfPage page1 = bigPdf.GetLastPage();
                        PdfCanvas canvas1 = new PdfCanvas(page1);
                        Rectangle rectangle1 = new Rectangle(375, 192, 150, 50);
                        canvas1.AddImageFittedIntoRectangle(imgDataAlairas, rectangle1, false);
                    }
                    if (imgDataPecset != null)
                    {
                        PdfPage page2 = bigPdf.GetLastPage();
                        PdfCanvas canvas2 = new PdfCanvas(page2);
                        Rectangle rectangle2 = new Rectangle(250, 145, 100, 50);
                        canvas2.AddImageFittedIntoRectangle(imgDataPecset, rectangle2, false);
                    }
                }
                // The jig form uses other boxes: the signature at 50,120 and the seal at 240,120.
                // EKHO forms get no images.
                if (m30tipus == "jarulekigazolas")
                {
                    if (imgDataAlairas != null)
                    {
                        PdfPage page1 = bigPdf.GetLastPage();
                        PdfCanvas canvas1 = new PdfCanvas(page1);
                        Rectangle rectangle1 = new Rectangle(50, 120, 150, 50);
                        canvas1.AddImageFittedIntoRectangle(imgDataAlairas, rectangle1, false);
                    }
                    if (imgDataPecset != null)
                    {
                        PdfPage page2 = bigPdf.GetLastPage();
                        PdfCanvas canvas2 = new PdfCanvas(page2);
                        Rectangle rectangle2 = new Rectangle(240, 120, 100, 50);
                        canvas2.AddImageFittedIntoRectangle(imgDataPecset, rectangle2, false);
                    }
                }

                bigPdf.Close();
            }
            catch (Exception ex)
            {
                // A form that failed is left out, as a missing section is.
                MessageBox.Show(ex.Message + ": " + ez);
                return null;
            }
            // ToArray still works after Close has closed the stream.
            return memoryStreamForFile.ToArray();
        }
    }
}

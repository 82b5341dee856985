/*
 * Fills a PDF form template, read from a resource, once for each XML record and appends each
 * filled, flattened copy to one output file. The three public methods follow one pattern. Each
 * opens the output writer in smart mode and parses the XML. Then, for each record, it loads a
 * fresh template into memory, sets its AcroForm fields by name, flattens it, reopens the bytes and
 * copies all pages onto the output. They differ in the XPath of the records, where each field name
 * comes from and how numeric text is reformatted. An exception stops the run, shows its message
 * with the last field name and closes the output with the pages copied up to then.
 */
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Xobject;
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

namespace PdfNyomtatvany.Print
{
    class BasePrint
    {
        /// <summary>
        /// Records are the mezok elements under /nyomtatvanyok/nyomtatvany, and each child is one
        /// field named by its eazon attribute. That name must match a template field, or fields[ez]
        /// throws and ends the run. Only version 2 reformats numbers and sets an explicit font and
        /// size; any other version writes the raw text with the field's own appearance.
        /// </summary>
        public void Print08Pdf(string resourceName, string srcxml, string pdfDest, int version)
        {
            // Smart mode lets the writer reuse resources that repeat across the copied template
            // pages, so they are not written again for every record.
            PdfDocument bigPdf = new PdfDocument(new PdfWriter(pdfDest).SetSmartMode(true));
            // Holds the field name being processed so the error message can point at it.
            string ez = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                XmlNodeList nyomtatvanyok = xmlDoc.DocumentElement.SelectNodes("/nyomtatvanyok/nyomtatvany/mezok");
                foreach (XmlNode Nyomtatvany in nyomtatvanyok)
                {
                    // A fresh template is read for every record, because flattening removes the
                    // form fields from the copy it works on.
                    ByteArrayOutputStream outputStream = new ByteArrayOutputStream();
                    MemoryStream memstream = new MemoryStream();
                    ResourceHelper.GetMemStreamFromResource(memstream, resourceName);
                    PdfDocument pdfDoc = new PdfDocument(new PdfReader(memstream), new PdfWriter(outputStream));
                    PdfAcroForm form = PdfAcroForm.GetAcroForm(pdfDoc, true);
                    IDictionary<String, PdfFormField> fields = form.GetFormFields();

                    if (version == 2)
                    {
                        foreach (XmlNode Nyomtatvanymezo in Nyomtatvany.ChildNodes)
                        {
                            ez = Nyomtatvanymezo.Attributes["eazon"].Value;
                            decimal testDec;
                            string txt = Nyomtatvanymezo.InnerText;
                            var Idx = txt.IndexOf(".");
                            // Text with a dot that parses as a decimal is cut at the dot, not
                            // rounded: "12345.67" becomes "12345". Text that starts with a dot
                            // (Idx 0) is left as it is.
                            if (Idx > 0 && decimal.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out testDec)) txt = txt.Substring(0, Idx);
                            // Only whole numbers in int range whose field name contains a digit
                            // are regrouped with hu-HU thousands separators, so "12345" is shown
                            // as "12 345". "3000000000" fails int.TryParse and is written
                            // unchanged.
                            if (int.TryParse(txt, out int X) && ez.Any(char.IsDigit))
                            {
                                txt = X.ToString("N0", CultureInfo.CreateSpecificCulture("hu-HU"));
                            }
                            // Written in the Windows-1250 Helvetica at 8 points.
                            fields[ez].SetValue(txt, GetDefaultFont(), 8f);
                        }
                    }
                    else
                    {
                        foreach (XmlNode Nyomtatvanymezo in Nyomtatvany.ChildNodes)
                        {
                            string txt;
                            ez = Nyomtatvanymezo.Attributes["eazon"].Value;
                            txt = Nyomtatvanymezo.InnerText;
                            fields[ez].SetValue(txt);
                        }
                    }
                    // Flattening turns the field values into page content, so the output holds no
                    // fillable fields.
                    form.FlattenFields();
                    pdfDoc.Close();
                    // The filled document must be closed to get its bytes; it is then reopened
                    // read-only as the source for CopyPagesTo.
                    pdfDoc = new PdfDocument(new PdfReader(new MemoryStream(outputStream.ToArray())));
                    pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), bigPdf, null);
                    pdfDoc.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ": " + ez);
                bigPdf.Close();
            }
            bigPdf.Close();
        }
        /// <summary>
        /// Records are the row elements under /nyomtatvany, and each child element's own name is
        /// the field name. Numbers are regrouped only for names that start with "S" and contain a
        /// digit. Values keep the field's existing font.
        /// </summary>
        public void PrintNyilvantartas(string resourceName, string srcxml, string pdfDest)
        {
            PdfDocument bigPdf = new PdfDocument(new PdfWriter(pdfDest).SetSmartMode(true));
            string ez = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                XmlNodeList nyomtatvanyok = xmlDoc.DocumentElement.SelectNodes("/nyomtatvany/row");
                foreach (XmlNode Nyomtatvany in nyomtatvanyok)
                {
                    ByteArrayOutputStream outputStream = new ByteArrayOutputStream();
                    MemoryStream memstream = new MemoryStream();
                    ResourceHelper.GetMemStreamFromResource(memstream, resourceName);
                    PdfDocument pdfDoc = new PdfDocument(new PdfReader(memstream), new PdfWriter(outputStream));
                    PdfAcroForm form = PdfAcroForm.GetAcroForm(pdfDoc, true);
                    IDictionary<String, PdfFormField> fields = form.GetFormFields();
                    foreach (XmlNode Nyomtatvanymezo in Nyomtatvany.ChildNodes)
                    {
                        ez = Nyomtatvanymezo.Name;
                        decimal testDec;
                        string txt = Nyomtatvanymezo.InnerText;
                        var Idx = txt.IndexOf(".");
                        if (Idx > 0 && decimal.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out testDec)) txt = txt.Substring(0, Idx);
                        if (int.TryParse(txt, out int X) && ez.StartsWith("S") && ez.Any(char.IsDigit))
                        {
                            txt = X.ToString("N0", CultureInfo.CreateSpecificCulture("hu-HU"));
                        }
                        fields[ez].SetValue(txt);
                    }
                    form.FlattenFields();
                    pdfDoc.Close();
                    pdfDoc = new PdfDocument(new PdfReader(new MemoryStream(outputStream.ToArray())));
                    pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), bigPdf, null);
                    pdfDoc.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ": " + ez);
                bigPdf.Close();
            }
            bigPdf.Close();
        }
        /// <summary>
        /// Uses the same record layout as PrintNyilvantartas, but numbers in "S" fields keep their
        /// decimals, and every field gets its font and size set before flattening. Each record's
        /// template stream is disposed in the finally block, whether or not the record succeeds.
        /// </summary>
        public void PrintTPHatarozat(string resourceName, string srcxml, string pdfDest)
        {
            PdfDocument bigPdf = new PdfDocument(new PdfWriter(pdfDest).SetSmartMode(true));
            string ez = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(srcxml);
                XmlNodeList nyomtatvanyok = xmlDoc.DocumentElement.SelectNodes("/nyomtatvany/row"); 
                foreach (XmlNode Nyomtatvany in nyomtatvanyok)
                {
                    ByteArrayOutputStream outputStream = new ByteArrayOutputStream();

                    MemoryStream memstream = new MemoryStream();
                    try
                    {
                        ResourceHelper.GetMemStreamFromResource(memstream, resourceName);
                        PdfDocument pdfDoc = new PdfDocument(new PdfReader(memstream), new PdfWriter(outputStream));
                        PdfAcroForm form = PdfAcroForm.GetAcroForm(pdfDoc, true);
                        IDictionary<String, PdfFormField> fields = form.GetFormFields();
                        foreach (XmlNode Nyomtatvanymezo in Nyomtatvany.ChildNodes)
                        {
                            ez = Nyomtatvanymezo.Name;
                            string txt = Nyomtatvanymezo.InnerText;
                            // Integers are tried first: "1234" gives the hu-HU grouped "1 234".
                            // Only text that is not an int but parses as an invariant decimal,
                            // such as "1234.5", reaches the "N" branch. It is then written with
                            // the hu-HU decimal comma and the culture's default number of decimal
                            // digits.
                            if (int.TryParse(txt, out int X) && ez.StartsWith("S"))
                            {
                                txt = X.ToString("N0", CultureInfo.CreateSpecificCulture("hu-HU"));
                            }
                            else if (decimal.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal testDec) && ez.StartsWith("S"))
                            {
                                txt = testDec.ToString("N", CultureInfo.CreateSpecificCulture("hu-HU"));
                            }
                            fields[ez].SetValue(txt);
                        }
                        // Ez a bold miatt kell
                        foreach (string key in fields.Keys)
                        {
                            // A name that contains "_bold" after its first character selects
                            // Helvetica-Bold at 12 points. Every other field, filled or not, gets
                            // Helvetica at 10 points. This runs after the values are set and
                            // before flattening, so the flattened text is drawn in these fonts.
                            int bold = key.IndexOf("_bold");
                            if (bold>0) fields[key].SetFontAndSize(GetBoldFont(), 12f); else fields[key].SetFontAndSize(GetDefaultFont(), 10f);
                        }
                        form.FlattenFields();
                        pdfDoc.Close();
                        pdfDoc = new PdfDocument(new PdfReader(new MemoryStream(outputStream.ToArray())));
                        pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), bigPdf, null);
                        pdfDoc.Close();
                    }
                    finally
                    {
                       if (memstream != null) memstream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ": " + ez);
                bigPdf.Close();
            }
            bigPdf.Close();
        }
        /// <summary>
        /// Creates a new font object on each call; the Windows-1250 encoding covers Hungarian
        /// accented letters such as ő and ű.
        /// </summary>
        private PdfFont GetDefaultFont()
        {
            return PdfFontFactory.CreateFont("Helvetica", "Windows-1250", PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);
        }
        /// <summary>
        /// Bold counterpart of GetDefaultFont, used only for the _bold fields.
        /// </summary>
        private PdfFont GetBoldFont()
        {
            return PdfFontFactory.CreateFont("Helvetica-Bold", "Windows-1250", PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);
        }
    }
}

// Replacement for iText 7, which no registry serves: the classes and members that
// PdfNyomtatvany, BasePrint and M30Print call, under iText 7's namespaces. It hands the work on
// to iTextSharp.LGPLv2.Core: a PdfDocument made from a reader and a writer fills a form
// (PdfStamper); one made from a writer alone collects copied pages (and the images drawn on
// them) and writes them with PdfCopy, or PdfSmartCopy in smart mode, when flushed or closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.IO.Image;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using TS = iTextSharp.text;
using TP = iTextSharp.text.pdf;

namespace iText.IO.Source
{
    public class ByteArrayOutputStream : MemoryStream { }
}

namespace iText.IO.Font.Constants
{
    /// <summary>
    /// No font names are defined here, unlike iText 7, whose StandardFonts holds constants such as
    /// HELVETICA.
    /// </summary>
    internal static class StandardFonts { }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly TS.Image Image;
        internal ImageData(TS.Image image) { Image = image; }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(string filename) => new ImageData(TS.Image.GetInstance(filename));
    }
}

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        internal readonly float X, Y, Width, Height;
        public Rectangle(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly TP.BaseFont Font;
        internal PdfFont(TP.BaseFont font) { Font = font; }
    }

    public class PdfFontFactory
    {
        public enum EmbeddingStrategy { PREFER_EMBEDDED }

        // The standard fonts (Helvetica, Helvetica-Bold) have no program to embed.
        public static PdfFont CreateFont(string fontProgram, string encoding, EmbeddingStrategy embeddingStrategy)
            => new PdfFont(TP.BaseFont.CreateFont(fontProgram, encoding, false));
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        internal readonly Stream Stream;
        internal bool Smart;
        public PdfWriter(string filename) : this(new FileStream(filename, FileMode.Create)) { }
        public PdfWriter(Stream os) { Stream = os; }
        public PdfWriter SetSmartMode(bool smartMode) { Smart = smartMode; return this; }
    }

    public class PdfReader
    {
        internal readonly byte[] Bytes;
        public PdfReader(string filename) { Bytes = File.ReadAllBytes(filename); }
        public PdfReader(Stream inputStream)
        {
            var ms = new MemoryStream();
            inputStream.CopyTo(ms);
            Bytes = ms.ToArray();
        }
    }

    public class PdfPage
    {
        internal readonly TP.PdfReader Reader;
        internal readonly int Number;
        internal readonly List<Action<TP.PdfContentByte>> Over = new List<Action<TP.PdfContentByte>>();
        internal PdfPage(TP.PdfReader reader, int number) { Reader = reader; Number = number; }
    }

    public class PdfDocument : IDisposable
    {
        internal readonly TP.PdfReader Reader;
        internal readonly TP.PdfStamper Stamper;
        private readonly PdfWriter _writer;
        private readonly List<PdfPage> _pages = new List<PdfPage>();
        private TS.Document _doc;
        private TP.PdfCopy _copy;
        private bool _closed;

        public PdfDocument(PdfReader reader) { Reader = new TP.PdfReader(reader.Bytes); }
        public PdfDocument(PdfReader reader, PdfWriter writer) : this(reader) { Stamper = new TP.PdfStamper(Reader, writer.Stream); }
        public PdfDocument(PdfWriter writer) { _writer = writer; }

        /// <summary>
        /// Only a document built from a reader can count pages here; one built from a writer alone
        /// has no Reader and throws, unlike iText 7.
        /// </summary>
        public int GetNumberOfPages() => Reader.NumberOfPages;
        /// <summary>
        /// Only pages copied since the last flush are held, so after FlushCopiedObjects the list is
        /// empty and Last throws, unlike iText 7, which returns the document's last page.
        /// </summary>
        public PdfPage GetLastPage() => _pages.Last();

        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument, object copier)
        {
            // Pages alone are copied: PdfCopy would name the source's AcroForm without writing it.
            Reader.Catalog.Remove(TP.PdfName.Acroform);
            for (int i = pageFrom; i <= pageTo; i++) toDocument._pages.Add(new PdfPage(Reader, i));
        }

        /// <summary>
        /// The source document is ignored and every pending page is written, unlike iText 7, which
        /// flushes only the objects copied from the given document.
        /// </summary>
        public void FlushCopiedObjects(PdfDocument sourceDoc) => Flush();

        private void Flush()
        {
            if (_copy == null)
            {
                _doc = new TS.Document();
                _copy = _writer.Smart ? new TP.PdfSmartCopy(_doc, _writer.Stream) : new TP.PdfCopy(_doc, _writer.Stream);
                _doc.Open();
            }
            foreach (PdfPage page in _pages)
            {
                TP.PdfImportedPage imported = _copy.GetImportedPage(page.Reader, page.Number);
                if (page.Over.Any())
                {
                    TP.PdfCopy.PageStamp stamp = _copy.CreatePageStamp(imported);
                    foreach (var draw in page.Over) draw(stamp.GetOverContent());
                    stamp.AlterContents();
                }
                _copy.AddPage(imported);
            }
            _pages.Clear();
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            if (Stamper != null) Stamper.Close();
            if (_writer == null) return;
            if (_copy == null && !_pages.Any())
            {
                // A document closed without pages gets one empty page.
                _doc = new TS.Document();
                TP.PdfWriter empty = TP.PdfWriter.GetInstance(_doc, _writer.Stream);
                _doc.Open();
                empty.PageEmpty = false;
            }
            else Flush();
            _doc.Close();
        }

        public void Dispose() => Close();
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        private readonly PdfPage _page;
        public PdfCanvas(PdfPage page) { _page = page; }

        // The image is stretched to fill the rectangle.
        public PdfCanvas AddImageFittedIntoRectangle(ImageData image, iText.Kernel.Geom.Rectangle rect, bool asInline)
        {
            _page.Over.Add(cb => cb.AddImage(image.Image, rect.Width, 0, 0, rect.Height, rect.X, rect.Y, asInline));
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    internal static class ImageXObject { }
}

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        private readonly PdfDocument _pdfDocument;
        public PdfMerger(PdfDocument pdfDocument) { _pdfDocument = pdfDocument; }
        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage)
        {
            from.CopyPagesTo(fromPage, toPage, _pdfDocument, null);
            return this;
        }
    }
}

namespace iText.Forms
{
    using iText.Forms.Fields;

    public class PdfAcroForm
    {
        private readonly TP.PdfStamper _stamper;
        private PdfAcroForm(TP.PdfStamper stamper) { _stamper = stamper; }

        /// <summary>
        /// createIfNotExist is ignored, and a document without a stamper gives a form over null,
        /// unlike iText 7.
        /// </summary>
        public static PdfAcroForm GetAcroForm(PdfDocument document, bool createIfNotExist) => new PdfAcroForm(document.Stamper);

        public IDictionary<string, PdfFormField> GetFormFields()
            => _stamper.AcroFields.Fields.Keys.ToDictionary(k => k, k => new PdfFormField(_stamper.AcroFields, k));

        public void FlattenFields() { _stamper.FormFlattening = true; }
    }
}

namespace iText.Forms.Fields
{
    public class PdfFormField
    {
        private readonly TP.AcroFields _fields;
        private readonly string _name;
        internal PdfFormField(TP.AcroFields fields, string name) { _fields = fields; _name = name; }

        public PdfFormField SetValue(string value)
        {
            _fields.SetField(_name, value);
            return this;
        }

        public PdfFormField SetValue(string value, PdfFont font, float fontSize)
        {
            _fields.SetFieldProperty(_name, "textfont", font.Font, null);
            _fields.SetFieldProperty(_name, "textsize", fontSize, null);
            return SetValue(value);
        }

        // The field's appearance is made anew in the new font.
        public PdfFormField SetFontAndSize(PdfFont font, float fontSize)
            => SetValue(_fields.GetField(_name) ?? "", font, fontSize);
    }
}

using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelHelper
{
    /// <summary>
    /// The workbook's stylesheet, its shared strings part and streamed (OpenXmlWriter) cell writing.
    /// </summary>
    public class OpenXmlWriterHelper
    {
        /// <summary>
        /// Rewrites the workbook's stylesheet. The cell formats are numbered (StyleIndex) as in
        /// CellaStilusEnum: 1 unformatted, 2 blue bold centred (header, wrapped), 3 bordered,
        /// 4 bordered bold centred, 5 large letters centred, 6 and 7 decimal and integer with
        /// thousands separators, 8 and 9 the same on a blue background, 10 bordered centred,
        /// 11 blue bold, 12 medium-large letters left, 13 bold, 14 and 15 decimal and integer with
        /// thousands separators, bordered (15 wrapped). Fonts: 0 normal, 1 bold, 2 large,
        /// 3 medium-large; fills: 0 none, 1 pattern, 2 blue; borders: 0 none, 1 thin.
        /// </summary>
        public void SaveCustomStylesheet(WorkbookPart workbookPart)
        {
            WorkbookStylesPart stylesPart = workbookPart.WorkbookStylesPart ?? workbookPart.AddNewPart<WorkbookStylesPart>();

            Font font(double size, bool bold) => bold
                ? new Font(new Bold(), new FontSize() { Val = size }, new FontName() { Val = "Calibri" })
                : new Font(new FontSize() { Val = size }, new FontName() { Val = "Calibri" });
            var fonts = new Fonts(font(11, false), font(11, true), font(16, true), font(13, true));

            var fills = new Fills(
                new Fill(new PatternFill() { PatternType = PatternValues.None }),
                new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }),
                new Fill(new PatternFill(new ForegroundColor() { Rgb = "FFC8EEFF" }) { PatternType = PatternValues.Solid }));

            var borders = new Borders(
                new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()),
                new Border(
                    new LeftBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new RightBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                    new DiagonalBorder()));

            // numFmt 3 = #,##0, 4 = #,##0.00 (built-in formats)
            CellFormat cf(uint numFmt, uint fontId, uint fillId, uint borderId, HorizontalAlignmentValues? horizontal = null, bool wrap = false)
            {
                var f = new CellFormat() { NumberFormatId = numFmt, FontId = fontId, FillId = fillId, BorderId = borderId, FormatId = 0 };
                if (numFmt != 0) f.ApplyNumberFormat = true;
                if (fontId != 0) f.ApplyFont = true;
                if (fillId != 0) f.ApplyFill = true;
                if (borderId != 0) f.ApplyBorder = true;
                if (horizontal != null || wrap)
                {
                    f.Alignment = new Alignment() { Vertical = VerticalAlignmentValues.Center, WrapText = wrap ? true : (bool?)null };
                    if (horizontal != null) f.Alignment.Horizontal = horizontal.Value;
                    f.ApplyAlignment = true;
                }
                return f;
            }
            var center = HorizontalAlignmentValues.Center;
            var cellFormats = new CellFormats(
                cf(0, 0, 0, 0),                                     // 0 default
                cf(0, 0, 0, 0),                                     // 1 Nemformazott
                cf(0, 1, 2, 1, center, true),                       // 2 KekBoldKozepre (header)
                cf(0, 0, 0, 1),                                     // 3 Keretes
                cf(0, 1, 0, 1, center),                             // 4 KeretesBoldKozepre
                cf(0, 2, 0, 0, center),                             // 5 NagybetuKozepre
                cf(4, 0, 0, 0),                                     // 6 EzresTordelTizedes
                cf(3, 0, 0, 0),                                     // 7 EzresTordelEgesz
                cf(4, 0, 2, 0),                                     // 8 KekEzresTordelTizedes
                cf(3, 0, 2, 0),                                     // 9 KekEzresTordelEgesz
                cf(0, 0, 0, 1, center),                             // 10 SzovegKozepreKeretes
                cf(0, 1, 2, 0),                                     // 11 KekBold
                cf(0, 3, 0, 0, HorizontalAlignmentValues.Left),     // 12 KozepesennagybetuBalra
                cf(0, 1, 0, 0),                                     // 13 Bold
                cf(4, 0, 0, 1),                                     // 14 EzresTordelTizedesKeretes
                cf(3, 0, 0, 1, null, true));                        // 15 EzresTordelEgeszKeretes, wrapped
            cellFormats.Count = (uint)cellFormats.ChildElements.Count;

            stylesPart.Stylesheet = new Stylesheet(
                fonts, fills, borders,
                new CellStyleFormats(new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }),
                cellFormats,
                new CellStyles(new CellStyle() { Name = "Normal", FormatId = 0, BuiltinId = 0 }));
            stylesPart.Stylesheet.Save();
        }

        /// <summary>
        /// Adds an empty shared string table to the workbook.
        /// </summary>
        public void CreateShareStringPart(WorkbookPart workbookPart)
        {
            SharedStringTablePart part = workbookPart.AddNewPart<SharedStringTablePart>();
            part.SharedStringTable = new SharedStringTable();
            part.SharedStringTable.Save();
        }

        /// <summary>
        /// Writes one cell into the open row: its type (t), the further attributes given (e.g. s,
        /// the style) and its value; for text (InlineString) as an inline string, otherwise as a
        /// value. The decimal comma of numbers becomes a point, as xlsx expects.
        /// </summary>
        public void WriteCellValueSax(OpenXmlWriter writer, string cellValue, CellValues dataType, List<OpenXmlAttribute> attributes = null)
        {
            var attrs = new List<OpenXmlAttribute>(attributes ?? new List<OpenXmlAttribute>());
            attrs.Add(new OpenXmlAttribute("t", null, new EnumValue<CellValues>(dataType).InnerText));
            writer.WriteStartElement(new Cell(), attrs);
            if (dataType == CellValues.InlineString)
                writer.WriteElement(new InlineString(new Text(cellValue)));
            else
                writer.WriteElement(new CellValue(dataType == CellValues.Number ? cellValue.Replace(",", ".") : cellValue));
            writer.WriteEndElement();
        }
    }
}

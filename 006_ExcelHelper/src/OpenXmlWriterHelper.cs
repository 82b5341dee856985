using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelHelper
{
    /// <summary>
    /// A munkafüzet stíluslapja, a közös szövegek része és a cellák soros (OpenXmlWriter) írása.
    /// </summary>
    public class OpenXmlWriterHelper
    {
        /// <summary>
        /// Újraírja a munkafüzet stíluslapját. A cellaformátumok sorszáma (StyleIndex) a
        /// CellaStilusEnum szerinti: 1 formázatlan, 2 kék félkövér középre (fejléc, sortöréssel),
        /// 3 keretes, 4 keretes félkövér középre, 5 nagybetűs középre, 6 és 7 ezres tagolású tizedes
        /// és egész, 8 és 9 ugyanez kék háttérrel, 10 keretes középre, 11 kék félkövér,
        /// 12 közepesen nagybetűs balra, 13 félkövér, 14 és 15 ezres tagolású tizedes és egész
        /// kerettel (a 15 sortöréssel). Betűk: 0 alap, 1 félkövér, 2 nagy, 3 közepesen nagy;
        /// kitöltések: 0 nincs, 1 minta, 2 kék; keretek: 0 nincs, 1 vékony.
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

            // numFmt 3 = #,##0, 4 = #,##0.00 (beépített formátumok)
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
                cf(0, 0, 0, 0),                                     // 0 alapértelmezett
                cf(0, 0, 0, 0),                                     // 1 Nemformazott
                cf(0, 1, 2, 1, center, true),                       // 2 KekBoldKozepre (fejléc)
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
                cf(3, 0, 0, 1, null, true));                        // 15 EzresTordelEgeszKeretes, sortöréssel
            cellFormats.Count = (uint)cellFormats.ChildElements.Count;

            stylesPart.Stylesheet = new Stylesheet(
                fonts, fills, borders,
                new CellStyleFormats(new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }),
                cellFormats,
                new CellStyles(new CellStyle() { Name = "Normal", FormatId = 0, BuiltinId = 0 }));
            stylesPart.Stylesheet.Save();
        }

        /// <summary>
        /// Üres közös szöveg táblát ad a munkafüzethez.
        /// </summary>
        public void CreateShareStringPart(WorkbookPart workbookPart)
        {
            SharedStringTablePart part = workbookPart.AddNewPart<SharedStringTablePart>();
            part.SharedStringTable = new SharedStringTable();
            part.SharedStringTable.Save();
        }

        /// <summary>
        /// Egy cellát ír a nyitott sorba: a típust (t), a megadott további attribútumokat (pl. s
        /// stílus) és az értéket; szövegnél (InlineString) beágyazott szövegként, egyébként
        /// értékként. A számok tizedesvesszője ponttá alakul, ahogy az xlsx várja.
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

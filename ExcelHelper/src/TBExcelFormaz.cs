/*
 * Rewrites an existing worksheet in place as a printable report. It restyles the sheet's existing
 * table, inserts three title rows above it and appends a totals row. It then writes a detail
 * listing with four rows per DataTable row, a second totals row, and closing rows for signatures
 * and a date. One running counter, sorSzam, gives each appended row the number its cell references
 * and merge ranges use, so rows must be appended in exactly the order written. Two new cell
 * formats are added to the stylesheet first, and all merges are gathered in one MergeCells element
 * that is attached only after every row exists. Column widths, print scaling, header and footer,
 * print titles and a frozen pane follow, and the worksheet part is saved last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
// for open xml
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;

namespace ExcelHelper
{
    public partial class TBExcelFormaz : MarshalByRefObject
    {
        /// <summary>
        /// Opens the file at fnev for editing and works on one worksheet: the one named
        /// workSheetName, or the workbook's first sheet when the name is empty. The sheet is read
        /// as a header row followed by data rows. cegnev and evho only feed text into title cells
        /// and the page header. Each row of dtReszlet is read by the column names Erteknap, Nev,
        /// TAJszam, tappenz, kozeg, gyap, baleset, csed, gyed and tpharmad. Nothing is returned;
        /// every result is written into the file.
        /// </summary>
        public void SegelyPenztarFejlec(string fnev, string workSheetName, string cegnev, string evho, DataTable dtReszlet)
        {
            // The file is opened with editing enabled. It must exist and be openable for writing,
            // or Open throws before any work is done.
            using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(fnev, true))
            {
                IEnumerable<Sheet> sheets1;
                // An empty name keeps every sheet in the query, so the later First() picks the
                // workbook's first sheet. Otherwise only sheets whose Name equals the given text
                // remain.
                if (workSheetName == "")
                    sheets1 = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>();
                else
                    sheets1 = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                // sheets1 is a lazy query, so this Count() and each later First() run it again
                // over the workbook's sheets. When nothing matches, the method returns before the
                // stylesheet or any sheet is touched.
                if (sheets1.Count() == 0)
                {
                    // The specified worksheet does not exist. return
                    return;
                }
                //
                WorkbookPart wbPart = spreadSheetDocument.WorkbookPart;
                // Only the first match is used. The Sheet element's Id is the relationship id that
                // leads from the workbook part to the worksheet part holding the cells.
                WorksheetPart wsPart = (WorksheetPart)(wbPart.GetPartById(sheets1.First().Id));
                Worksheet _wsProp = wsPart.Worksheet;
                //
                // load the sheetdata
                SheetData sheetData = _wsProp.GetFirstChild<SheetData>();
                // build the style sheet
                WorkbookStylesPart stylesPart = spreadSheetDocument.WorkbookPart.WorkbookStylesPart;
                Stylesheet stylesheet = new Stylesheet();
                OpenXmlWriterHelper styler = new OpenXmlWriterHelper();
                // The two formats below are appended to the CellFormats list present after this
                // call. The fixed style indexes used throughout the method (1, 2, 3, 4, 5, 9, 10,
                // 11, 15) are positions in that same list, so they depend on what the list holds
                // at this point.
                styler.SaveCustomStylesheet(wbPart);
                // add cellformat wraptext
                CellFormats cellFormats = wbPart.WorkbookStylesPart.Stylesheet.CellFormats;
                // Left aligned, vertically centred and wrapping, with font 1, fill 2 and border 1.
                // The two long title texts in row 2 use it.
                CellFormat cellFormat1 = new CellFormat(new Alignment() { Horizontal = HorizontalAlignmentValues.Left, Vertical = VerticalAlignmentValues.Center, WrapText = true })
                {
                    NumberFormatId = 0,
                    FontId = 1,
                    FillId = 2,
                    ApplyFill = true,
                    BorderId = 1,
                    FormatId = 0
                };
                cellFormats.Append(cellFormat1);
                // The Count attribute is kept equal to the number of formats after every append.
                // The new format's index is the last zero-based position. For example, if the list
                // held 20 formats before, it now holds 21 and cellformat1Id is 20.
                cellFormats.Count = (UInt32)cellFormats.ChildElements.Count;
                int cellformat1Id = cellFormats.ChildElements.Count - 1;
                // add cellformat numberformat
                CellFormat cellFormat2 = new CellFormat(new Alignment() { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center })
                {
                    NumberFormatId = 0,
                    FontId = 0,
                    FillId = 0,
                    BorderId = 0,
                    FormatId = 0,
                    ApplyNumberFormat = true
                };
                cellFormats.Append(cellFormat2);
                cellFormats.Count = (UInt32)cellFormats.ChildElements.Count;
                // Centred on both axes with font, fill and border 0. Continuing the example above,
                // this second format gets index 21. It is used by the dotted lines, the P. H. cell
                // and the captions under them near the end of the sheet.
                int cellformat2Id = cellFormats.ChildElements.Count - 1;
                // The stylesheet lives in its own part, separate from the worksheet, so it is
                // saved here. The worksheet part is saved only at the very end.
                wbPart.WorkbookStylesPart.Stylesheet.Save();
                // képletek
                MergeCells mergeCells1 = new MergeCells();
                // freeze sor, oszlopszélesség, sorok formázása
                int i = 0;
                // This walks the rows as they stand before any insertion, so i is the zero-based
                // position in the original table. Row 0 is its header, and rows 1 and up are data
                // rows.
                foreach (Row r in sheetData.Elements<Row>())
                {
                    int count = 0;
                    // count is the position among the cells stored in the row, not the column
                    // letter. In a row that leaves a column out, the third stored cell still has
                    // count 2 and gets style 15.
                    foreach (Cell c in r.Descendants<Cell>())
                    {
                        if (i == 0)
                            c.StyleIndex = 2;        // headershader
                        else
                        {
                            // On data rows the first two stored cells get style 10 and every later
                            // cell gets style 15. All cells of the header row get style 2.
                            if (count == 0 || count == 1)
                                c.StyleIndex = 10;         // képlethez
                            else
                                c.StyleIndex = 15;      // wraptext
                        }
                        count++;
                    }
                    // Three title rows are inserted above later, so original row i ends up on
                    // sheet row i + 4. The first data row (i = 1) becomes row 5, and its A5:B5 is
                    // merged here. The header row is skipped because its A4:B4 falls inside the
                    // A3:B4 title merge.
                    if (i != 0)
                    {
                        // mergecell képletekhez
                        mergeCells1.Append(new MergeCell() { Reference = new StringValue("A" + (i + 4) + ":" + "B" + (i + 4)) });
                    }
                    i++;
                }
                // fejlécek
                Row row1 = new Row();
                // The new rows get no RowIndex; only their cells carry references, and each row's
                // position comes from where it is inserted. A1 uses style 5 and is later merged
                // across A1:O1.
                Cell cell = new Cell() { CellReference = "A1", CellValue = new CellValue("Segélyezési pénztárnapló"), DataType = CellValues.String, StyleIndex = 5 };
                row1.Append(cell);
                Row row2 = new Row();
                // Row 2 holds two texts. The cegnev text goes in A2, merged over A2:K2, and the
                // evho text goes in L2, merged over L2:O2. B2 to K2 and M2 to O2 are written as
                // empty cells with style 4, so every cell under the merged areas exists with that
                // style.
                cell = new Cell() { CellReference = "A2", CellValue = new CellValue("Kifizetőhely neve: " + cegnev), DataType = CellValues.String, StyleIndex = (UInt32)cellformat1Id };
                row2.Append(cell);
                row2.Append(new Cell() { CellReference = "B2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "C2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "D2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "E2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "F2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "G2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "H2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "I2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "J2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "K2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                cell = new Cell() { CellReference = "L2", CellValue = new CellValue("Elszámolási időszak: " + evho), DataType = CellValues.String, StyleIndex = (UInt32)cellformat1Id };
                row2.Append(cell);
                row2.Append(new Cell() { CellReference = "M2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "N2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                row2.Append(new Cell() { CellReference = "O2", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 4 });
                // CustomHeight makes the 30-point height apply instead of an automatic one. Column
                // titles sit in A3, C3, J3, K3 and L3. The empty cells fill the spans that C3:I3
                // and L3:O3 merge over.
                Row row3 = new Row() { Height = 30, CustomHeight = true };
                row3.Append(new Cell() { CellReference = "A3", CellValue = new CellValue("Kifizetés időpontja (év, hó, nap)"), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "B3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "C3", CellValue = new CellValue("E. Alapot terhelő egészségbiztosítási pénzbeli ellátások, baleseti táppénz elszámolása"), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "D3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "E3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "F3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "G3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "H3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "I3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "J3", CellValue = new CellValue("Táppénz hozzá- járulás"), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "K3", CellValue = new CellValue("Ellátás közötti választás miatti levonás"), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "L3", CellValue = new CellValue("Jogalap nélkül kifizetett/ felvett ellátás összege"), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "M3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "N3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                row3.Append(new Cell() { CellReference = "O3", CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 2 });
                // The original header row is the anchor: row1 goes before it, and row2 and row3
                // follow in turn, pushing the whole table down by three rows. ElementAt(0) throws
                // on a sheet with no rows, so the sheet must hold at least its header row.
                Row rElso = sheetData.Elements<Row>().ElementAt(0);
                if (rElso != null)
                {
                    sheetData.InsertBefore(row1, rElso);
                    sheetData.InsertAfter(row2, row1);
                    sheetData.InsertAfter(row3, row2);      // ez jól jött be a0 pozícióba
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("A1:O1") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("A2:K2") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("L2:O2") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("C3:I3") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("L3:O3") });
                    // összecellázások merge cell a fejlécekhez
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("A3:B4") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("J3:J4") });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("K3:K4") });
                }
                // összegsor
                Row rOsszeg = new Row();
                //Find the number of cells in the last row.
                int rowCount = sheetData.Descendants<Row>().Count();
                // rowCount now includes the three inserted rows. For example, 1 header and 5
                // data rows become 9 rows: data on rows 5 to 9, and the totals row on row 10.
                Row lastRow = sheetData.Elements<Row>().ElementAt(rowCount - 1);
                // The child count of the last row, meaning its cells, sets how many columns the
                // two totals rows and the listing title row get. A last row with 15 cells gives
                // columns A to O. A last row with fewer cells gives shorter totals rows.
                int lastCellIndex = lastRow.Elements<OpenXmlElement>().Count();
                //Append cells to the data section of the worksheet.  
                for (var c = 0; c < lastCellIndex; c++)
                {
                    // The helper turns the zero-based index c into the column part of a reference,
                    // and the row number is appended after it. Every cell of this row uses row
                    // rowCount + 1, which with 9 rows gives A10, B10 and so on.
                    string colIndex = ExcelHelper.GetCellReference((uint)c);
                    Cell cellO = new Cell();
                    cellO.CellReference = colIndex + (rowCount + 1);
                    // Indexes 2 to 9 are columns C to J, the amount columns that get a SUM. Any
                    // other column, including K to O, gets text instead.
                    if (c >= 2 && c <= 9)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.CellFormula formula1 = new DocumentFormat.OpenXml.Spreadsheet.CellFormula();
                        // The sum always starts at row 5, the first data row after the titles. It
                        // ends at the last existing row. With 9 rows this gives SUM(C5:C9). With
                        // no data rows the total is 0, as a range back to row 4 would take in
                        // this totals cell itself.
                        formula1.Text = rowCount >= 5 ? string.Format("SUM({0}{1}:{2}{3})", colIndex, 5, colIndex, rowCount.ToString()) : "0";
                        // Only the formula text is written. The CellValue is left empty, so this
                        // code stores no computed total in the file.
                        DocumentFormat.OpenXml.Spreadsheet.CellValue cellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue();
                        cellO.Append(formula1);
                        cellO.Append(cellValue);
                        cellO.StyleIndex = 9;       // formazás
                    }
                    else
                    {
                        // Only the first cell gets the label. The others get empty text so that
                        // the whole row carries style 11. A and B of this row are merged just
                        // below.
                        cellO.CellValue = new CellValue(c == 0 ? "Összesen:" : string.Empty);
                        cellO.DataType = new EnumValue<CellValues>(CellValues.String);
                        cellO.StyleIndex = 11;      // rightbottom
                    }
                    rOsszeg.Append(cellO);
                }
                // Appended after the last existing row. This matches the rowCount + 1 used in its
                // cell references only because no other row is added in between.
                sheetData.Append(rOsszeg);

                mergeCells1.Append(new MergeCell() { Reference = new StringValue("A" + (rowCount + 1) + ":" + "B" + (rowCount + 1)) });

                Row row4 = new Row();
                // An empty row at rowCount + 2 separates the totals from the listing title at
                // rowCount + 3.
                sheetData.Append(row4);
                Row row6 = new Row();
                // sorSzam tracks the next sheet row number, and rows are appended in the same order.
                // Totals sit at rowCount + 1, the spacer at + 2, and the listing title at +
                // 3. With 9 rows, the title is on row 12.
                uint sorSzam = (uint)rowCount + 3;
                // felsorolás tartalma
                for (int c = 0; c < lastCellIndex; c++)
                {
                    // This loop uses the same column count as the totals row. Only column A gets
                    // the title text, and these cells get no StyleIndex, so they use format 0. The
                    // row is merged from A to O right after it is appended.
                    string colIndex1 = ExcelHelper.GetCellReference((uint)c);
                    Cell cellFelsorol = new Cell()
                    {
                        CellReference = colIndex1 + sorSzam
                    };
                    cellFelsorol.CellValue = new CellValue(c == 0 ? "Bérfizetési naptól eltérő napon kifizetett ellátások" : string.Empty);
                    cellFelsorol.DataType = new EnumValue<CellValues>(CellValues.String);
                    row6.Append(cellFelsorol);
                }
                sheetData.Append(row6);

                // ide jön be a mergesor a felsorolásokhoz
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("A" + sorSzam + ":" + "O" + sorSzam) });

                // elsoNevSor is the first Név row of the detail section. The detail sum ranges start
                // there. With the title on row 12, details start on row 13 and elsoNevSor is 14.
                sorSzam++;       // felsorolású sor az adattáblához
                uint elsoNevSor = sorSzam + 1;
                // felsorolás végi értekek
                for (int k = 0; k < dtReszlet.Rows.Count; k++)
                {
                    // elso sor, dátum
                    Row rDatum = new Row();
                    // Each DataTable row produces four sheet rows in this fixed order: date row,
                    // name row with amounts, TAJ row and an empty row. sorSzam steps once per row,
                    // so it always equals the row number of the row being built.
                    rDatum.Append(new Cell()
                    {
                        CellReference = "A" + sorSzam.ToString(),
                        CellValue = new CellValue("Dátum"),
                        DataType = CellValues.String,
                        StyleIndex = 11
                    }, new Cell()
                    {
                        CellReference = "B" + sorSzam.ToString(),
                        CellValue = new CellValue(dtReszlet.Rows[k]["Erteknap"].ToString() != "0000.00.00" ? dtReszlet.Rows[k]["Erteknap"].ToString() : ""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    );
                    // Each row is appended as soon as it is built, so the order in SheetData
                    // matches the order of sorSzam.
                    sheetData.Append(rDatum);
                    sorSzam++;
                    // 2. sor nev ertek
                    Row rNev = new Row();
                    // The amount columns C to J are filled from tappenz, kozeg, gyap, baleset,
                    // csed, gyed and tpharmad, with F always 0. Convert.ToInt32 rounds halves to
                    // the even neighbour, so 1250.5 becomes 1250 and 1251.5 becomes 1252. It
                    // throws on DBNull or on text that is not a number. K to O hold empty text.
                    rNev.Append(new Cell()
                    {
                        CellReference = "A" + sorSzam.ToString(),
                        CellValue = new CellValue("Név"),
                        DataType = CellValues.String,
                        StyleIndex = 11
                    }, new Cell()
                    {
                        CellReference = "B" + sorSzam.ToString(),
                        CellValue = new CellValue(dtReszlet.Rows[k]["Nev"].ToString()),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    , new Cell()
                    {
                        CellReference = "C" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["tappenz"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "D" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["kozeg"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "E" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["gyap"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "F" + sorSzam.ToString(),
                        CellValue = new CellValue(0),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "G" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["baleset"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "H" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["csed"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "I" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["gyed"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "J" + sorSzam.ToString(),
                        CellValue = new CellValue(System.Convert.ToInt32(dtReszlet.Rows[k]["tpharmad"])),
                        DataType = CellValues.Number,
                        StyleIndex = 15
                    }
                    , new Cell()
                    {
                        CellReference = "K" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    , new Cell()
                    {
                        CellReference = "L" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    , new Cell()
                    {
                        CellReference = "M" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    , new Cell()
                    {
                        CellReference = "N" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    , new Cell()
                    {
                        CellReference = "O" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    );
                    sheetData.Append(rNev);
                    sorSzam++;
                    // 3. sor TAJ
                    Row rTaj = new Row();
                    // Only A and B hold text here. C to O are empty cells that become the lower
                    // halves of the two-row merges with the name row just above.
                    rTaj.Append(new Cell()
                    {
                        CellReference = "A" + sorSzam.ToString(),
                        CellValue = new CellValue("TAJ"),
                        DataType = CellValues.String,
                        StyleIndex = 11
                    }, new Cell()
                    {
                        CellReference = "B" + sorSzam.ToString(),
                        CellValue = new CellValue(dtReszlet.Rows[k]["TAJszam"].ToString()),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "C" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "D" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "E" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "F" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "G" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "H" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "I" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "J" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "K" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "L" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "M" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "N" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }, new Cell()
                    {
                        CellReference = "O" + sorSzam.ToString(),
                        CellValue = new CellValue(""),
                        DataType = CellValues.String,
                        StyleIndex = 3
                    }
                    );
                    sheetData.Append(rTaj);
                    // At this point sorSzam is the TAJ row and sorSzam - 1 is the Név row. Each amount
                    // column C to O is merged down across both rows, so each amount shows once per
                    // payee.
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("C" + (sorSzam - 1) + ":" + "C" + sorSzam) });
                    // The same two-row merge repeats for each column up to O. Columns K to O have
                    // empty cells in both rows, but their merges keep the block uniform.
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("D" + (sorSzam - 1) + ":" + "D" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("E" + (sorSzam - 1) + ":" + "E" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("F" + (sorSzam - 1) + ":" + "F" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("G" + (sorSzam - 1) + ":" + "G" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("H" + (sorSzam - 1) + ":" + "H" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("I" + (sorSzam - 1) + ":" + "I" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("J" + (sorSzam - 1) + ":" + "J" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("K" + (sorSzam - 1) + ":" + "K" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("L" + (sorSzam - 1) + ":" + "L" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("M" + (sorSzam - 1) + ":" + "M" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("N" + (sorSzam - 1) + ":" + "N" + sorSzam) });
                    mergeCells1.Append(new MergeCell() { Reference = new StringValue("O" + (sorSzam - 1) + ":" + "O" + sorSzam) });
                    // Moves from the TAJ row to the number of the empty row appended next.
                    sorSzam++;
                    // üres sor
                    Row ures = new Row();
                    sheetData.Append(ures);
                    // sorSzam now points at the next payee's date row, or, after the last payee,
                    // at the row that takes the detail totals. Two payees starting on row 13 use
                    // rows 13 to 20, the second name row is 18, and the loop ends with sorSzam at
                    // 21.
                    sorSzam++;
                }

                // SUM képletek oszlopösszesen 
                Row rOsszes = new Row();
                for (int c = 0; c < lastCellIndex; c++)
                {
                    string colIndex = ExcelHelper.GetCellReference((uint)c);
                    Cell cellO = new Cell();
                    cellO.CellReference = colIndex + sorSzam;
                    // These are the same C to J columns as the first totals row, so each amount
                    // column gets one total for the main table and one for the listing.
                    if (c >= 2 && c <= 9)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.CellFormula formula1 = new DocumentFormat.OpenXml.Spreadsheet.CellFormula();
                        // The range runs from the first Név row to the last row written, which is
                        // the last payee's empty row. It covers the Név, TAJ and empty rows. SUM
                        // ignores the text and blank cells there. With one payee on rows 13 to 16,
                        // this gives SUM(C14:C16). With no payees the total is 0, as the range
                        // would run back over this totals cell itself.
                        formula1.Text = dtReszlet.Rows.Count > 0 ? "SUM(" + colIndex + elsoNevSor + ":" + colIndex + (sorSzam - 1) + ")" : "0";
                        DocumentFormat.OpenXml.Spreadsheet.CellValue cellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue();
                        cellO.Append(formula1);
                        cellO.Append(cellValue);
                        cellO.StyleIndex = 9;
                    }
                    else
                    {
                        cellO.CellValue = new CellValue(c == 0 ? "Összesen:" : string.Empty);
                        cellO.DataType = new EnumValue<CellValues>(CellValues.String);
                        cellO.StyleIndex = 11;
                    }
                    rOsszes.Append(cellO);
                }
                sheetData.Append(rOsszes);
                // After the detail totals row, the two empty rows below move sorSzam two more
                // steps, to the row used for rPostasor.
                sorSzam++;

                // két üres sor
                Row kelt0 = new Row();
                sheetData.Append(kelt0);
                sorSzam++;

                Row kelt1 = new Row();
                sheetData.Append(kelt1);
                sorSzam++;

                // rPostasor has the label in A (merged A:C), dotted lines in E (merged E:G) and J
                // (merged J:L), and the P. H. text in H. E, H and J use the centred format added
                // at the start; the other cells use style 1.
                Row rPostasor = new Row(new Cell()
                {
                    CellReference = "A" + sorSzam,
                    CellValue = new CellValue("Postaköltség összesen:"),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "B" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "C" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "D" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "E" + sorSzam,
                    CellValue = new CellValue("……………………………………………"),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "F" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "G" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "H" + sorSzam,
                    CellValue = new CellValue("P. H."),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "I" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "J" + sorSzam,
                    CellValue = new CellValue("……………………………………………"),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "K" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "L" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "M" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "N" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "O" + sorSzam,
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                });
                sheetData.Append(rPostasor);
                // merge cell a postasorhoz
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("A" + sorSzam + ":" + "C" + sorSzam) });
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("E" + sorSzam + ":" + "G" + sorSzam) });
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("J" + sorSzam + ":" + "L" + sorSzam) });
                // Moves to the caption row directly under the dotted lines.
                sorSzam++;

                Row kelt3 = new Row();
                // aktRow is a second reference to the same Row object, so appending through it
                // fills kelt3.
                Row aktRow = kelt3;

                aktRow.Append(new Cell()
                {
                    CellReference = "A" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "B" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "C" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "D" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "E" + sorSzam.ToString(),
                    CellValue = new CellValue("ügyintéző aláírása"),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "F" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "G" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "H" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "I" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "J" + sorSzam.ToString(),
                    CellValue = new CellValue("felülvizsgáló aláírása"),
                    DataType = CellValues.String,
                    StyleIndex = (UInt32)cellformat2Id
                }, new Cell()
                {
                    CellReference = "K" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "L" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "M" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "N" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }, new Cell()
                {
                    CellReference = "O" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1      // postasor
                }
                );
                sheetData.Append(kelt3);
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("H" + (sorSzam - 1) + ":" + "I" + sorSzam) });
                // The two captions are merged E:G and J:L, the same spans as the dotted lines
                // directly above them.
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("E" + sorSzam + ":" + "G" + sorSzam) });
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("J" + sorSzam + ":" + "L" + sorSzam) });
                sorSzam++;

                Row kelt4 = new Row();
                // An empty row between the captions and the date line.
                sheetData.Append(kelt4);
                sorSzam++;

                // Kelt sor
                Row kelt2 = new Row();
                // aktRow is reused as an alias, now for kelt2. Appending through it fills the
                // final row of the sheet.
                aktRow = kelt2;

                aktRow.Append(new Cell()
                {
                    CellReference = "A" + sorSzam.ToString(),
                    CellValue = new CellValue("Kelt, ……………………..…………………,"),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "B" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "C" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "D" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "E" + sorSzam.ToString(),
                    CellValue = new CellValue("év"),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "F" + sorSzam.ToString(),
                    CellValue = new CellValue("hó"),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "G" + sorSzam.ToString(),
                    CellValue = new CellValue("nap"),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "H" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "I" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "J" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "K" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "L" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "M" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "N" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }, new Cell()
                {
                    CellReference = "O" + sorSzam.ToString(),
                    CellValue = new CellValue(""),
                    DataType = CellValues.String,
                    StyleIndex = 1
                }
                );
                sheetData.Append(kelt2);
                // The last merge: the date text in A spans A to C. The kelt2 row is the final row
                // written, with short texts in E, F and G.
                mergeCells1.Append(new MergeCell() { Reference = new StringValue("A" + sorSzam + ":" + "C" + sorSzam) });

                // mergecells hozzáadása
                _wsProp.InsertAfter(mergeCells1, _wsProp.Elements<SheetData>().First());
                // oszlopszélesség beállítása
                Columns columns1 = _wsProp.GetFirstChild<Columns>();
                // When the sheet already has a Columns element, the widths below are added to its
                // existing entries. Otherwise a new element is built here and inserted afterwards.
                Boolean needToInsertColumnsElement = false;

                // If the worksheet does not contain a Columns element,
                // create one and then insert it into the worksheet.
                if (columns1 == null)
                {
                    columns1 = new Columns();
                    needToInsertColumnsElement = true;
                }
                // Widths cover columns 1 to 14 (A to N): A 9, B 21, C to J 10, and K to N 9.
                // Column O gets no entry and keeps the sheet's default width.
                columns1.Append(new Column() { Min = 1, Max = 1, Width = 9, CustomWidth = true });
                columns1.Append(new Column() { Min = 2, Max = 2, Width = 21, CustomWidth = true });
                columns1.Append(new Column() { Min = 3, Max = 10, Width = 10, CustomWidth = true });
                columns1.Append(new Column() { Min = 11, Max = 14, Width = 9, CustomWidth = true });
                // insert hozzáadása
                if (needToInsertColumnsElement)
                {
                    // Index 0 puts the new Columns element first among the worksheet's children.
                    // The SheetViews built at the end is then placed in front of it.
                    _wsProp.InsertAt(columns1, 0);
                }

                // nyomtatás formázása, csak egy oldalon szabjuk
                PageSetup pageSetup1 = wsPart.Worksheet.Descendants<PageSetup>().FirstOrDefault();
                // Page setup is only written when the sheet has no PageSetup yet, and an existing
                // one is left as it is. FitToWidth 1 with FitToHeight 500 scales the print to one
                // page wide while allowing up to 500 pages down. Long listings therefore break
                // across pages rather than shrink to one page.
                if (pageSetup1 == null)
                {
                    wsPart.Worksheet.SheetProperties = new SheetProperties(new PageSetupProperties());
                    // FitToPage in the sheet properties turns on scaling by FitToWidth and
                    // FitToHeight. Without it, those two values on PageSetup are not applied when
                    // printing.
                    wsPart.Worksheet.SheetProperties.PageSetupProperties.FitToPage = BooleanValue.FromBoolean(true);
                    pageSetup1 = new PageSetup();
                    pageSetup1.Orientation = OrientationValues.Landscape;
                    pageSetup1.FitToWidth = 1;
                    pageSetup1.FitToHeight = 500;
                    wsPart.Worksheet.AppendChild(pageSetup1);
                }
                // oldal felső fejléc
                String v_datetime = DateTime.Now.ToString();

                var ht = _wsProp.Descendants<HeaderFooter>().FirstOrDefault();
                // The header and footer are only written when the sheet has none. The codes &L, &C
                // and &R pick the left, centre and right sections, the quoted part sets the font
                // and its style, and &P prints the page number. The centre header carries cegnev,
                // and the right footer carries the time of this run.
                if (ht == null)
                {
                    // failed to get
                    ht = new HeaderFooter();
                    _wsProp.AppendChild(ht);
                    ht.OddFooter = new OddFooter() { Text = "&L&\"Times New Roman,Bold\"OEP KPE 260" + "&R&\"Times New Roman,Regular\"Készült: " + v_datetime + " a Minta Szoftverház programjával." };     // bal alsó
                    ht.OddHeader = new OddHeader() { Text = "&C&\"Times New Roman,Regular\"" + cegnev + "&R&\"Times New Roman,Regular\" &P. oldal" };
                }

                // nyomtatási címsorok
                DocumentFormat.OpenXml.Spreadsheet.DefinedName cn = new DocumentFormat.OpenXml.Spreadsheet.DefinedName()
                {
                    Name = "_xlnm.Print_Titles",
                    LocalSheetId = (UInt32)wbPart.Workbook.Descendants<Sheet>().ToList().IndexOf(sheets1.First()),
                    Text = String.Format("'{0}'!${1}:${2}", sheets1.First().Name, 1, 3)
                };

                // The Print_Titles name above repeats rows 1 to 3, the inserted titles, at the top
                // of every printed page. LocalSheetId is the sheet's zero-based position in the
                // workbook's sheet list, which binds the name to this sheet; as the second sheet
                // it would be 1. The sheet name is quoted so that names with spaces still form a
                // valid reference.
                if (wbPart.Workbook.DefinedNames == null)
                {
                    // The DefinedNames container is created when the workbook has none, so that
                    // the Append below has a parent element.
                    wbPart.Workbook.Append(new DefinedNames());
                }
                wbPart.Workbook.DefinedNames.Append(cn);

                SheetViews sheetViews = new SheetViews();
                // TabSelected marks this sheet's tab as the selected one in workbook view 0.
                SheetView sheetView1 = new SheetView() { TabSelected = true, WorkbookViewId = (UInt32Value)0U };
                // VerticalSplit 4 with a frozen state keeps rows 1 to 4 on screen: the three
                // titles plus the original header. Scrolling starts at A5, and HorizontalSplit 0
                // freezes no columns. The selection is placed in the same bottom-left pane.
                Pane pane1 = new Pane()
                {
                    ActivePane = PaneValues.BottomLeft,
                    State = PaneStateValues.Frozen,
                    TopLeftCell = "A5",
                    VerticalSplit = 4,
                    HorizontalSplit = 0,
                };
                Selection selection1 = new Selection() { Pane = PaneValues.BottomLeft };
                sheetView1.Append(pane1);
                sheetView1.Append(selection1);
                sheetViews.Append(sheetView1);
                // insert this before the col
                _wsProp.InsertBefore(sheetViews, columns1);

                // This saves the worksheet part, which holds rows, merges, columns, page setup,
                // header and footer, and views. The stylesheet part was saved separately after its
                // two formats were added.
                _wsProp.Save();
            }
        }
    }
}

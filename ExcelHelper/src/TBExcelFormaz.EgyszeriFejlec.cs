/*
 * Reformats an existing worksheet in place and can add a title block and a column-numbering row
 * above its data. It opens the file, styles the cells of the existing rows, and inserts rows from
 * dtFej before the original first row, with merged cells. It then inserts a numbering row,
 * rebuilds the column widths and saves. Styling runs before any rows are inserted, so it only
 * touches the original rows. It returns 1 on success and -1 if no sheet matches or anything
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelHelper
{
    public partial class TBExcelFormaz : MarshalByRefObject
    {
        /// <summary>
        /// colFormaz is read by each cell's position within its row, so it needs an entry for every
        /// cell position of every data row; a shorter list throws, and the method returns -1.
        /// szinesSorok holds zero-based row positions counted over Row elements, where position 0
        /// is the original first row.
        /// </summary>
        public int TPegyszeriFejlec(string fnev, string workSheetName, int iOszlDb, System.Data.DataTable dtFej = null,
                    List<string> colFormaz = null, List<int> szinesSorok = null)
        {
            try {
                //Open the workbook for editing.
                using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(fnev, true)) {
                    IEnumerable<Sheet> sheets;
                    // An empty name selects the workbook's first sheet; otherwise only a sheet
                    // with exactly that name is used.
                    if (workSheetName == "") {
                        sheets = spreadSheet.WorkbookPart.Workbook.Descendants<Sheet>();
                    }
                    else {
                        sheets = spreadSheet.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                    }
                    if (sheets.Count() == 0) return -1;
                    WorkbookPart workbookPart = spreadSheet.WorkbookPart;
                    WorksheetPart worksheetPart =
                        (WorksheetPart)spreadSheet.WorkbookPart.GetPartById(sheets.First().Id);

                    Worksheet worksheet = worksheetPart.Worksheet;
                    SheetData sheetdata = worksheet.GetFirstChild<SheetData>();
                    OpenXmlWriterHelper oxh = new OpenXmlWriterHelper();
                    // The appended format's index is taken from the CellFormats count read after
                    // this call, so the call has to come first.
                    oxh.SaveCustomStylesheet(workbookPart);
                    CellFormats cellFormats = workbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
                    var cellFormatCK = new CellFormat(new Alignment() { Horizontal = HorizontalAlignmentValues.Center }) {
                        NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0
                    };
                    cellFormats.Append(cellFormatCK);
                    // Count is kept equal to the real number of formats, and the new format is the
                    // last one. For example, 16 existing formats become 17, which gives index 16.
                    cellFormats.Count = (UInt32)cellFormats.ChildElements.Count;
                    var cellFormatCKIndex = cellFormats.ChildElements.Count - 1;
                    workbookPart.WorkbookStylesPart.Stylesheet.Save();

                    var isSor = 0;

                    var iCount=sheetdata.Elements<Row>().Count();
                    // isSor counts Row elements in document order, not RowIndex values. The first
                    // row gets style 2, and later rows pick 8/9/11 when listed in szinesSorok and
                    // 14/15/3 otherwise, chosen by that cell's colFormaz entry.
                    foreach (Row r in sheetdata.Elements<Row>()) {
                        int isOszl = 0;
                        foreach (Cell c in r.Descendants<Cell>()) {
                            if (isSor == 0) {//első sor, fejléc
                                c.StyleIndex = 2;
                            }
                            else {
                                if (szinesSorok != null && szinesSorok.Count > 0 && szinesSorok.IndexOf(isSor) > -1) {
                                    if (colFormaz != null && colFormaz[isOszl] == "EzresTort")//ezres formátumú tizedes szám
                                        c.StyleIndex = 8;
                                    else if (colFormaz != null && colFormaz[isOszl] == "EzresEgesz")//ezres formátumú egész szám
                                        c.StyleIndex = 9;
                                    else
                                        c.StyleIndex = 11;
                                }
                                else {
                                    if (colFormaz != null && colFormaz[isOszl] == "EzresTort")//ezres formátumú tizedes szám
                                        c.StyleIndex = 14;
                                    else if (colFormaz != null && colFormaz[isOszl] == "EzresEgesz")//ezres formátumú egész szám
                                        c.StyleIndex = 15;
                                    else
                                        c.StyleIndex = 3;
                                }

                            }

                            isOszl++;
                        }

                        isSor++;
                    }
                    //add the title and set the style index to to the new bold style
                    var firstRow = sheetdata.Elements<Row>().ElementAt(0);
                    // ElementAt(0) just above throws on a sheet with no rows, and the catch turns
                    // that into -1.
                    if (dtFej != null && dtFej.Rows.Count > 0 && firstRow!=null) {
                        MergeCells merged = new MergeCells();
                        UInt32 styleInd;
                        // The first dtFej row uses the newly added centered format and later rows
                        // use style 1. Each row fills A from oszlA and C from oszlB, and leaves B,
                        // D and E empty.
                        for (int i = 0; i < dtFej.Rows.Count; i++) {
                            Row r = new Row();
                            if (i == 0) styleInd = (UInt32)cellFormatCKIndex;
                            else styleInd = 1;
                            r.Append(new Cell {
                                CellReference = "A" + (i + 1).ToString(),
                                CellValue = new CellValue(dtFej.Rows[i]["oszlA"].ToString()),//text A
                                DataType = CellValues.String,
                                StyleIndex = styleInd
                            });
                            r.Append(new Cell {
                                CellReference = "B" + (i + 1).ToString(),
                                CellValue = new CellValue(""),
                                DataType = CellValues.String,
                                StyleIndex = styleInd
                            });
                            r.Append(new Cell {
                                CellReference = "C" + (i + 1).ToString(),
                                CellValue = new CellValue(dtFej.Rows[i]["oszlB"].ToString()),//text B
                                DataType = CellValues.String,
                                StyleIndex = styleInd
                            });
                            r.Append(new Cell {
                                CellReference = "D" + (i + 1).ToString(),
                                CellValue = new CellValue(""),
                                DataType = CellValues.String,
                                StyleIndex = styleInd
                            });
                            r.Append(new Cell {
                                CellReference = "E" + (i + 1).ToString(),
                                CellValue = new CellValue(""),
                                DataType = CellValues.String,
                                StyleIndex = styleInd
                            });
                            // Every new row goes in front of the original first row, so the title
                            // rows keep dtFej order and sit above the original data.
                            sheetdata.InsertBefore(r, firstRow);

                            // For example, with three dtFej rows this gives A1:E1, then A2:B2,
                            // C2:E2, A3:B3 and C3:E3.
                            if (i == 0) {
                                merged.Append(new MergeCell() { Reference = "A" + (i + 1).ToString()+ ":E" + (i + 1).ToString() });
                            }
                            else {
                                merged.Append(new MergeCell() { Reference = "A" + (i + 1).ToString() + ":B" + (i + 1).ToString() });
                                merged.Append(new MergeCell() { Reference = "C" + (i + 1).ToString() + ":E" + (i + 1).ToString() });
                            }
                        }
                        // The merge list is placed directly after SheetData, as one MergeCells
                        // element for the whole title block.
                        worksheet.InsertAfter(merged, worksheet.Elements<SheetData>().First());
                        var numberRow = new Row();
                        //Adding header row - egészen számláló sor A10
                        for (var i = 0; i < iOszlDb; i++) {
                            var cell = new Cell();
                            // Each cell takes its column name from ExcelHelper.GetCellReference
                            // for the zero-based index, always with row 10. The values run from 1
                            // to iOszlDb.
                            cell.CellReference = ExcelHelper.GetCellReference((uint)i) + "10";
                            cell.CellValue = new CellValue((i + 1).ToString());
                            cell.DataType = CellValues.String;
                            cell.StyleIndex = 2;
                            numberRow.Append(cell);
                        }
                        // The numbering row goes in front of the original first row, after the
                        // title rows that were already inserted, so it ends up between the title
                        // block and the data.
                        sheetdata.InsertBefore(numberRow, firstRow);
                    }

                    // Any existing column definitions are removed first, so that only the width
                    // set built by ExcelHelper.AutoSize from the current rows is left.
                    var columns = worksheet.GetFirstChild<Columns>();
                    if (columns != null) {
                        worksheet.RemoveChild(columns);
                    }
                    columns = ExcelHelper.AutoSize(sheetdata);
                    // The rebuilt Columns element goes in as the worksheet's first child.
                    worksheet.InsertAt(columns, 0);

                    worksheet.Save();
                }
                return 1;
            }
            catch {
                // Every exception, whether from opening the file, an index that is too short, or a
                // sheet with no rows, is reported only as -1.
                return -1;
            }
        }

    }

}

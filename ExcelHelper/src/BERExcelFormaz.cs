/*
 * Formats existing .xlsx workbooks in place with the Open XML SDK. The two int-returning routines
 * open a file for editing and pick a worksheet by name, or the first sheet when no name is given.
 * They then insert header rows above the existing data, set cell style indices and add or replace
 * the column definitions. They return 1 on success and -1 when no sheet matches or any exception
 * is thrown. Column widths come from ExcelHelper.AutoSize or from AutoSizeSzbeall, which uses
 * ExcelHelper.GetMaxCharacterWidth only to learn which columns exist. FixFejlecSorok separately
 * builds header text lines from global company data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;


namespace ExcelHelper
{
    public class BERExcelFormaz : MarshalByRefObject
    {
        #region CsoportosUtalPrinteloz
        /// <summary>
        /// Writes a block of header rows above the sheet's current first row. The first is a row
        /// with the processing month, SzamfSorsz and a "Jogcímek" label, followed by one row per
        /// JCmegnevezes entry with the name in column C. The edits are written when the using block
        /// disposes the document, since a document opened for editing saves on dispose by default.
        /// </summary>
        public static int CsoportosUtalFej(string fnev, int SzamfSorsz, List<string> JCmegnevezes, string workSheetName="")
        {

            try
            {
                using (SpreadsheetDocument myWorkbook = SpreadsheetDocument.Open(fnev, true))
                {
                    // find a sheet with the name "name"
                    IEnumerable<Sheet> sheets = (workSheetName == "" ? myWorkbook.WorkbookPart.Workbook.Descendants<Sheet>() : myWorkbook.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName));
                    if (sheets.Count() == 0)
                    {
                        // The specified worksheet does not exist.
                        return -1;
                    }

                    WorkbookPart wbPart = myWorkbook.WorkbookPart;

                    WorksheetPart worksheetPart = (WorksheetPart)(myWorkbook.WorkbookPart.GetPartById(sheets.First().Id));
                    Worksheet workSheet = worksheetPart.Worksheet;
                    SheetData sheetData = workSheet.GetFirstChild<SheetData>();
                    WorkbookStylesPart stylesPart = myWorkbook.WorkbookPart.WorkbookStylesPart;
                    Stylesheet stylesheet = new Stylesheet();
                    OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();

                    // Month value from the database helper; it is only embedded in the A1 text.
                    int aktHonap = Db.Utils.DBSupport.GetActMonth();

                    // ElementAt(0) throws on a sheet with no rows, which the catch turns into -1;
                    // every new row is inserted before this row so the header block precedes the
                    // original data.
                    Row theRow = sheetData.Elements<Row>().ElementAt(0);

                    
                        // Számfejtési hónap
                        Row r = new Row();
                        r.Append(
                            new Cell() { CellReference = "A1", CellValue = new CellValue("Számfejtési hónap: " + aktHonap.ToString()),DataType = CellValues.String, StyleIndex=1  }
                         );

                        // Szamfejtes sorszama
                        r.Append(
                            new Cell() { CellReference = "B1", CellValue = new CellValue("Számfejtés sorszáma: " + SzamfSorsz.ToString()), DataType = CellValues.String, StyleIndex = 1 }
                         );

                    // Jogcímek neve
                    r.Append(
                         new Cell() { CellReference = "C1", CellValue = new CellValue("Jogcímek"), DataType = CellValues.String, StyleIndex = 1 }
                      );

                    sheetData.InsertBefore(r, theRow);

                    if (JCmegnevezes != null && JCmegnevezes.Count() > 0 && theRow != null)
                    {
                      
                        
                        // Rows are numbered from 2 because row 1 holds the header, e.g. three
                        // names land in C2, C3 and C4 beside empty styled A and B cells; each row
                        // goes just before theRow, so the names keep list order.
                        for (int i = 0; i < JCmegnevezes.Count(); i++)
                        {
                            // Jogcim nevek
                            r = new Row();
                            r.Append(
                                new Cell() { CellReference = "A" + (i + 2).ToString(), CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex=1  }
                             );

                            r.Append(
                                new Cell() { CellReference = "B" + (i + 2).ToString(), CellValue = new CellValue(""), DataType = CellValues.String, StyleIndex = 1 }
                             );

                            r.Append(
                                new Cell() { CellReference = "C" + (i + 2).ToString(), CellValue = new CellValue(JCmegnevezes[i]), DataType = CellValues.String, StyleIndex = 1 }
                             );

                            sheetData.InsertBefore(r, theRow);
                        }
                    }


                    // Existing column definitions are dropped so that widths computed from the
                    // sheet data, now including the rows just added, take their place as the
                    // worksheet's first child.
                    Columns columns = workSheet.GetFirstChild<Columns>(); ;
                   
                    if (columns != null)
                        workSheet.RemoveChild(columns);

                    columns = ExcelHelper.AutoSize(sheetData);
                    workSheet.InsertAt(columns, 0);

                    
                }

                return 1;
            }
            catch
            {
                // Any failure, including errors opening the file, ends in -1 with no further
                // detail.
                return -1;
            }

        }

        /// <summary>
        /// Returns report header lines: title, blank, company name, blank, an optional period line
        /// with a blank, then a creation timestamp and a blank; without _idoszak the list has six
        /// entries, with it eight.
        /// </summary>
        public static List<string> FixFejlecSorok(string _cim, string _idoszak="")
        {
            List<string> tomb = new List<string>();
            string cegnev = GlobalVars.Singletons.CegRovidNev;
            // Falls back to the full company name when the short name is null or empty.
            if (cegnev == null || cegnev == string.Empty) cegnev = GlobalVars.Singletons.CegNev;

            tomb.Add(_cim);
            tomb.Add("");
            tomb.Add(cegnev);
            tomb.Add("");
            if (_idoszak != "")
            {
                tomb.Add("Időszak: " + _idoszak);
                tomb.Add("");
            }
            // DateTime.Now.ToString() uses the current culture's date and time format.
            tomb.Add("Készült: " + DateTime.Now.ToString());
            tomb.Add("");

            return tomb;
        }

        /// <summary>
        /// Builds one Column per key of the width map, treating each key as a zero-based column
        /// index (key 0 becomes Min = Max = 1, column A). The measured widths are not used: the
        /// first entry enumerated gets width 110 and every other entry 40.
        /// </summary>
        public static Columns AutoSizeSzbeall(SheetData sheetData, string workSheetName = "")
        {
            Dictionary<int, int> maxColWidth = ExcelHelper.GetMaxCharacterWidth(sheetData);

            Columns columns = new Columns();
            bool first = true;
            foreach (KeyValuePair<int, int> item in maxColWidth)
            {
                double width;
                if (first)
                {
                    width = 110;
                    first = false;
                }
                else
                {
                    width = 40;
                }

                bool hidden;
                // The sheet name picks hidden columns: on "Szakszervezetek" key 1 (column B) is
                // hidden, on "Számfejtés alapok2" keys 1 and 2 (columns B and C), and any other
                // name hides nothing.
                if (workSheetName == "Szakszervezetek" && item.Key == 1) hidden = true;
                else if ((workSheetName == "Számfejtés alapok2" && (item.Key == 1 || item.Key == 2))) hidden = true;
                else hidden = false;

                Column column = new Column
                {
                    BestFit = true,
                    Min = (UInt32)(item.Key + 1),
                    Max = (UInt32)(item.Key + 1),
                    CustomWidth = true,
                    Width = width,
                    Hidden = hidden
                };

                columns.Append(column);
            }

            return columns;
        }

        #endregion

        #region Számfejtés alapok beállítások fejléc

        /// <summary>
        /// Styles a settings sheet and adds two cell formats to the workbook stylesheet. It styles
        /// the data rows and sets column widths only if the sheet has none. When kellcegadat is
        /// true, it inserts a company-name row and a list-title row on top, each merged across A to
        /// D. Returns 1 after saving the worksheet, or -1 if no sheet matches or anything throws.
        /// </summary>
        public static int SzamfBeallitasokFejlecFormaz(string fnev, bool kellcegadat, string cegnev, string listanev, string workSheetName = "")
        {
            try
            {
                using (SpreadsheetDocument myWorkbook = SpreadsheetDocument.Open(fnev, true))
                {
                    // find a sheet with the name "name"
                    IEnumerable<Sheet> sheets = (workSheetName == "" ? myWorkbook.WorkbookPart.Workbook.Descendants<Sheet>() : myWorkbook.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName));
                    if (sheets.Count() == 0)
                    {
                        // The specified worksheet does not exist.
                        return -1;
                    }

                    WorkbookPart wbPart = myWorkbook.WorkbookPart;

                    WorksheetPart worksheetPart = (WorksheetPart)(myWorkbook.WorkbookPart.GetPartById(sheets.First().Id));
                    Worksheet workSheet = worksheetPart.Worksheet;
                    SheetData sheetData = workSheet.GetFirstChild<SheetData>();
                    WorkbookStylesPart stylesPart = myWorkbook.WorkbookPart.WorkbookStylesPart;
                    Stylesheet stylesheet = new Stylesheet();
                    OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();
                    // The custom stylesheet is saved before CellFormats is read, so the two
                    // formats below are appended to the list it leaves and their indices count
                    // from there.
                    oWriter.SaveCustomStylesheet(wbPart);

                    CellFormats cfs = wbPart.WorkbookStylesPart.Stylesheet.CellFormats;
                    CellFormat cfit = new CellFormat()
                    {
                        NumberFormatId = (UInt32Value)0U,
                        FontId = (UInt32Value)2U,
                        FillId = (UInt32Value)0U,
                        ApplyFill = true,
                        BorderId = (UInt32Value)0U,
                        FormatId = (UInt32Value)0U,
                        Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center}
                    };

                    cfs.Append(cfit);
                    // Count is kept equal to the number of child formats, since the appended
                    // format sits at the last position.
                    cfs.Count = (UInt32Value)(uint)cfs.ChildElements.Count;


                    // The new format's index is the last position, e.g. with 5 formats already
                    // present cfit gets index 5 and cfit_2 index 6.
                    UInt32Value cfInd = (UInt32Value)(uint)(cfs.ChildElements.Count - 1);

                    // CellFormat próba END


                    // 2. próba CellFormat
                    CellFormat cfit_2 = new CellFormat()
                    {
                        NumberFormatId = (UInt32Value)0U,
                        FontId = (UInt32Value)1U,
                        FillId = (UInt32Value)0U,
                        ApplyFill = true,
                        BorderId = (UInt32Value)1U,
                        FormatId = (UInt32Value)0U,
                        Alignment = new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center }
                    };

                    cfs.Append(cfit_2);
                    cfs.Count = (UInt32Value)(uint)cfs.ChildElements.Count;


                    UInt32Value cfInd_2 = (UInt32Value)(uint)(cfs.ChildElements.Count - 1);

                    // Writes the two new formats to the styles part before any cell points at
                    // their indices.
                    stylesPart.Stylesheet.Save();
                    // CellFormat próba 2. END

                    int rowNum = 0;
                    
                    // The first row gets cfInd and every later row gets format 3. The loop below
                    // later sets the first row to format 2.
                    foreach (Row row in sheetData.Elements<Row>())
                    {
                        int cellNum = 0;
                        foreach (Cell cell in row.Descendants<Cell>())
                        {
                            if (rowNum == 0)
                            {
                                cell.StyleIndex = cfInd;
                            }
                            else
                            {
                                // Fixed positions 2, 3 and 4 in the cell format list are used as
                                // they stand; their look depends on the stylesheet saved earlier.
                                cell.StyleIndex = (UInt32Value)3U;
                            }

                            cellNum++;
                        }
                        rowNum++;
                    }
                    
                    Columns columns = workSheet.GetFirstChild<Columns>(); ;
                    bool ujAutoSize = false;
                    // Existing column definitions are kept; only a sheet without any gets the
                    // fixed widths from AutoSizeSzbeall, placed as the worksheet's first child.
                    if (columns == null)
                    {
                        columns = AutoSizeSzbeall(sheetData, workSheetName);
                        ujAutoSize = true;
                    }


                    if (ujAutoSize) workSheet.InsertAt(columns, 0);

                    // fejrecord formázása
                    Row theRow = sheetData.Elements<Row>().ElementAt(0);
                    foreach (Cell cell in theRow.Descendants<Cell>())
                        cell.StyleIndex = (UInt32Value)2U;

                    // Fejléc record beszúrása
                    if (kellcegadat)
                    {
                        Row r = new Row();
                        // Title row: listanev in A2 with the wrapped, centered, bordered format
                        // cfit_2.
                        Cell c = new Cell() { CellReference = "A2", CellValue = new CellValue(listanev), DataType = CellValues.String, StyleIndex = cfInd_2 };
                        
                        r.Append(
                                    c
                                 );



                        Row r_cegnev = new Row();
                        Cell c_cegnev = new Cell() { CellReference = "A1", CellValue = new CellValue(cegnev), DataType = CellValues.String, StyleIndex = (UInt32Value)4u };

                        r_cegnev.Append(
                            c_cegnev
                         );

                        // Read before any insertion, so this is still the original first row. The
                        // company row goes before it and the title row right after the company
                        // row, which puts the company name on top and the list title second.
                        Row theRow_cegnev = sheetData.Elements<Row>().ElementAt(0);
                        if (theRow_cegnev != null)
                        {
                            sheetData.InsertBefore(r_cegnev, theRow_cegnev);
                            sheetData.InsertAfter(r, r_cegnev);

                            // Both new rows are merged across columns A to D, and the MergeCells
                            // element is placed directly after SheetData.
                            MergeCells mergeCells = new MergeCells();
                            mergeCells.Append(new OpenXmlElement[] {
                                 new MergeCell() { Reference = "A1:D1" }
                            });

                            mergeCells.Append(new OpenXmlElement[] {
                                 new MergeCell() { Reference = "A2:D2" }
                            });

                            workSheet.InsertAfter(mergeCells, workSheet.Elements<SheetData>().First());
                        }

                    }

                    // Saves the worksheet explicitly; the stylesheet part was saved separately
                    // above.
                    worksheetPart.Worksheet.Save();
                    


                }

                return 1;
            }
            catch
            {
                return -1;
            }

        }

        #endregion

    }
}

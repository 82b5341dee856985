/*
 * Writes a DataTable to an xlsx file with the DevExpress Spreadsheet library, either as the only
 * sheet of a new workbook or as a new sheet added to an existing file. DataSetToExcel imports the
 * table with its column headers at A1 and calls Formaz, which adds borders, highlighted rows,
 * number formats, a totals row, column widths from GetMaxCharacterWidth, frozen panes and title
 * lines above the table. The workbook is then saved. Failures come back in the returned Result
 * instead of being thrown.
 */
using DevExpress.Spreadsheet;
using Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using GlobalVars;

namespace ExcelHelper
{
    public class ExcelDevexHelper
    {
        public static Classes.Result DataSetToExcel(DataTable dataTable, string exceloutFilePath, List<int> szinesSorok = null
            , int firstSumColIndex = -1, int lastSumColIndex = -1, List<string> colFormaz = null, string osszFelirat = "Mindösszesen", List<string> fejlecSorok = null
            , bool overWriteFile = true, int freezeRow = -1, int freezeCol = -1)
        {
            Classes.Result result = new Classes.Result(false);
            try
            {
                using (Workbook book = new Workbook())
                {
                    // The table name becomes the sheet name, so longer names are cut to 30
                    // characters. This also renames the caller's DataTable.
                    if (dataTable.TableName.Length > 30)
                    {
                        dataTable.TableName = Support.Truncate(dataTable.TableName,30);
                    }

                    Worksheet worksheet;
                    if (overWriteFile)
                    {
                        worksheet = book.Worksheets[0];
                        worksheet.Name = dataTable.TableName;
                    }
                    else
                    {
                        // Appending needs an existing file at exceloutFilePath. A missing file or
                        // a duplicate sheet name ends in the catch block.
                        book.LoadDocument(exceloutFilePath);
                        if (book.Worksheets.Contains(dataTable.TableName)) throw new Exception("Már létezik sheet ilyen névvel (" + dataTable.TableName + ")");
                        book.Worksheets.Add(dataTable.TableName);
                        worksheet = book.Worksheets[book.Worksheets.Count - 1];
                    }

                    // Column headers go to row 0 and data to rows 1..rowCount, and the row
                    // arithmetic in Formaz depends on this layout.
                    worksheet.Import(dataTable, true, 0, 0);
                    Formaz(dataTable, worksheet, szinesSorok, firstSumColIndex, lastSumColIndex, colFormaz, osszFelirat, fejlecSorok, freezeRow, freezeCol);
                    book.SaveDocument(exceloutFilePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
                result.succes = true;
            }
            catch (Exception ex)
            {
                // Any exception from loading, formatting or saving becomes a message and a false
                // succes.
                result.msg = "Az xls mentése sikertelen! " + ex.Message;
                result.succes = false;
            }

            return result;
        }
        /// <summary>
        /// All styling is applied to the imported layout before any title line is inserted, so
        /// every row index here counts from the column-header row.
        /// </summary>
        private static void Formaz(DataTable dataTable, Worksheet worksheet, List<int> szinesSorok = null
            , int firstSumColIndex = -1, int lastSumColIndex = -1, List<string> colFormaz = null, string osszFelirat = "Mindösszesen", List<string> fejlecSorok = null
            , int freezeRow = -1, int freezeCol = -1)
        {
            int colCount = dataTable.Columns.Count;
            int rowCount = dataTable.Rows.Count;
            string lastColAddress = worksheet.Columns[colCount - 1].Heading;

            // Thin borders cover the header row plus all data rows, which are rows 0..rowCount.
            CellRange range = worksheet.Range.FromLTRB(0, 0, colCount - 1, rowCount);
            range.Borders.SetAllBorders(Color.Black, BorderLineStyle.Thin);

            if (szinesSorok != null)
            {
                for (int i = 0; i < szinesSorok.Count; i++)
                {
                    // szinesSorok holds 1-based row numbers of the imported block: 1 is the
                    // column-header row and 2 is the first data row.
                    range = worksheet.Range.FromLTRB(0, szinesSorok[i] - 1, colCount - 1, szinesSorok[i] - 1);
                    Formatting rangeFormatting = range.BeginUpdateFormatting();
                    rangeFormatting.Font.FontStyle = SpreadsheetFontStyle.Bold;
                    rangeFormatting.Fill.BackgroundColor = Color.FromArgb(200, 238, 255);
                    rangeFormatting.Alignment.Vertical = SpreadsheetVerticalAlignment.Center;
                    rangeFormatting.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    rangeFormatting.Alignment.WrapText = true;
                    range.EndUpdateFormatting(rangeFormatting);
                }
            }

            if (colFormaz != null && rowCount > 0)
            {
                for (int i = 0; i < colFormaz.Count; i++)
                {
                    if (colFormaz[i] != string.Empty)
                    {
                        // Number formats start at row 1 so headers are not formatted. An empty
                        // string leaves that column as it is.
                        range = worksheet.Range.FromLTRB(i, 1, i, rowCount);
                        Formatting rangeFormatting = range.BeginUpdateFormatting();
                        rangeFormatting.NumberFormat = colFormaz[i];
                        range.EndUpdateFormatting(rangeFormatting);
                    }
                }
            }

            if (firstSumColIndex != -1 && lastSumColIndex != -1 && rowCount > 0)
            {
                for (int i = 0; i < colCount; i++)
                {
                    // The totals row sits directly under the data. For example, 3 data rows fill
                    // Excel rows 2-4, the total goes to Excel row 5 (index 4), and column C gets
                    // =SUM(C2:C4).
                    Cell osszesenCell = worksheet.Cells[rowCount + 1, i];
                    if (i >= firstSumColIndex && i <= lastSumColIndex)
                    {
                        osszesenCell.Formula = "= SUM(" + worksheet.Columns[i].Heading + "2:" + worksheet.Columns[i].Heading + (rowCount + 1).ToString() + ")";
                        osszesenCell.NumberFormat = "#0,#";
                    }
                    else if (i == 0)
                    {
                        // Column 0 gets the label only when it is not itself summed. Every column
                        // of the row gets the bold font, fill and border.
                        osszesenCell.Value = osszFelirat;
                    }
                    osszesenCell.Font.FontStyle = SpreadsheetFontStyle.Bold;
                    osszesenCell.Fill.BackgroundColor = Color.FromArgb(200, 238, 255);
                    osszesenCell.Borders.SetAllBorders(Color.Black, BorderLineStyle.Thin);
                }
            }

            // Widths are measured before the totals and title rows exist, so those rows never
            // widen a column.
            Dictionary<int, int> maxCharacterWidth = GetMaxCharacterWidth(dataTable, worksheet);
            foreach (KeyValuePair<int, int> item in maxCharacterWidth)
            {
                worksheet.Columns[item.Key].WidthInCharacters = item.Value;
            }
            //Freeze column
            if (freezeCol != -1 && freezeRow != -1) worksheet.FreezePanes(freezeRow, freezeCol);

            if (fejlecSorok != null)
            {
                for (int i = 0; i < fejlecSorok.Count; i++)
                {
                    // Each title line is inserted at row i+1, which pushes the table down, so the
                    // lines end up above it in list order.
                    worksheet.Rows[(i + 1).ToString()].Insert();
                    Cell headerCell = worksheet.Cells["A" + (i + 1).ToString()];
                    headerCell.Value = fejlecSorok[i];
                    if (i == 0)
                    {
                        headerCell.Font.FontStyle = SpreadsheetFontStyle.Bold;
                        headerCell.Font.Size = 20;
                    }
                    else if (i == 2)
                    {
                        headerCell.Font.FontStyle = SpreadsheetFontStyle.Bold;
                    }
                    // Merging out to the last table column lets a title span the table width. Its
                    // borders are then cleared.
                    worksheet.MergeCells(worksheet.Range["A" + (i + 1).ToString() + ":" + lastColAddress + (i + 1).ToString()]);
                    worksheet.Range["A" + (i + 1).ToString() + ":" + lastColAddress + (i + 1).ToString()].Borders.SetAllBorders(Color.Black, BorderLineStyle.None);
                }
                // After the inserts, the column-header row sits at row fejlecSorok.Count+1, and
                // its thin borders are set again.
                worksheet.Range["A" + (fejlecSorok.Count + 1).ToString() + ":" + lastColAddress + (fejlecSorok.Count + 1).ToString()].Borders.SetAllBorders(Color.Black, BorderLineStyle.Thin);
            }
        }
        /// <summary>
        /// Returns one character width per column index: the largest value over the header row and
        /// all data rows, never below 10.
        /// </summary>
        private static Dictionary<int, int> GetMaxCharacterWidth(DataTable dataTable, Worksheet worksheet)
        {
            Dictionary<int, int> maxCharacterWidth = new Dictionary<int, int>();
            for (int j = 0; j < dataTable.Rows.Count + 1; j++)
            {
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    int characterWidth = worksheet.Cells[j, i].Value.ToString().Length;
                    if (j == 0)
                    {
                        //az elején hosszabb kell legyen pl. számla száma miatt
                        characterWidth = 0;
                        // Header texts are sized by their longest space-separated word plus 2,
                        // because header cells wrap. For example, "Számla száma" gives 6+2=8,
                        // which is raised to the minimum of 10.
                        string[] worspaces = worksheet.Cells[j, i].Value.ToString().Split(' ');
                        for (int k = 0; k < worspaces.Count(); k++) if (worspaces[k].Length > characterWidth) characterWidth = worspaces[k].Length;
                        characterWidth += 2;
                    }
                    //Minimum 10 legyen szélesség
                    if (characterWidth < 10) characterWidth = 10;
                    if (maxCharacterWidth.ContainsKey(i))
                    {
                        int maxCharW = maxCharacterWidth[i];
                        if (characterWidth > maxCharW)
                        {
                            maxCharacterWidth[i] = characterWidth;
                        }
                    }
                    else
                    {
                        maxCharacterWidth.Add(i, characterWidth);
                    }
                }
            }
            return maxCharacterWidth;
        }
    }
}

/*
 * Writes DataTables into .xlsx workbooks with the Open XML SDK, restyles and sizes the written
 * sheets, appends total and count rows, and reads worksheets back into DataTables. Writing runs
 * AddDataSetToExcel then DataSetToExcel, which streams one new sheet per table; SaveDataSetAsExcel
 * for an array then calls FejlecFormaz on each table's sheet to set cell styles, replace column
 * widths through GetMaxCharacterWidth and AutoSize, freeze panes and insert merged rows on top.
 * OsszegSor, COUNTfunction and sumIFParams.SumIf each reopen a file by its path and add formula
 * cells to an existing sheet. The readers take column letters from a chosen row and place later
 * cells by those letters or by order. GetCellReference turns a zero-based column number into
 * letters, GetColumnIndex turns letters into a one-based number, and the style numbers used
 * throughout are CellaStilusEnum values.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using WorkbookPart = DocumentFormat.OpenXml.Packaging.WorkbookPart;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;

namespace ExcelHelper
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets SaveExcelFile create an instance inside another
    /// AppDomain and call it through a proxy; the class has no fields, so every call works only
    /// from its arguments and the file on disk.
    /// </summary>
    [Serializable]
    public class ExcelHelper:MarshalByRefObject
    {

        /// <summary>
        /// Its numbers are written as cell StyleIndex values, which index the cell formats of the
        /// workbook's stylesheet. The bare numbers used further down equal these members: 2
        /// KekBoldKozepre, 3 Keretes, 8 KekEzresTordelTizedes, 9 KekEzresTordelEgesz, 11 KekBold,
        /// 14 EzresTordelTizedesKeretes, 15 EzresTordelEgeszKeretes.
        /// </summary>
        public enum CellaStilusEnum
        {
            Nemformazott = 1,
            KekBoldKozepre = 2,
            Keretes = 3,
            KeretesBoldKozepre = 4,
            NagybetuKozepre = 5,
            EzresTordelTizedes = 6,
            EzresTordelEgesz = 7,
            KekEzresTordelTizedes = 8,
            KekEzresTordelEgesz = 9,
            SzovegKozepreKeretes = 10,
            KekBold = 11,
            KozepesennagybetuBalra = 12,
            Bold = 13,
            EzresTordelTizedesKeretes = 14,
            EzresTordelEgeszKeretes = 15
        }

        /// <summary>
        /// Number format ids. GetValue compares a cell format's NumberFormatId only against
        /// DateShort, DateLong and TimeShort to decide whether a number is shown as a date or time.
        /// </summary>
        private enum Formats
        {
            General = 0,
            Number = 1,
            Decimal = 2,
            Currency = 164,
            Accounting = 44,
            DateShort = 14,
            TimeShort = 20,
            DateLong = 165,
            Time = 166,
            Percentage = 10,
            Fraction = 12,
            Scientific = 11,
            Text = 49,
        }

        /// <summary>
        /// Settings for one table read by FillDataFromXls(List&lt;XlsData&gt;). sheetIndex is a
        /// zero-based sheet position; fejlecSor, colFrom and rowFrom are one-based positions;
        /// colTill and rowTill are one-based inclusive ends, with -1 meaning up to the last cell of
        /// the name row or the last row. Positions count row elements and cells in the order they
        /// appear, not their references.
        /// </summary>
        public class XlsData
        {
            /// <summary>
            /// The defaults read the first sheet, take names from its first row and data from the
            /// second row on, use every cell of the name row and every row, and do not rotate.
            /// </summary>
            public XlsData(string tableName, int sheetIndex = 0, int fejlecSor = 1, int colFrom = 1, int colTill = -1
                , int rowFrom = 2, int rowTill = -1, bool rotate = false)
            {
                this.tableName = tableName;
                this.sheetIndex = sheetIndex;
                this.fejlecSor = fejlecSor;
                this.colFrom = colFrom;
                this.colTill = colTill;
                this.rowFrom = rowFrom;
                this.rowTill = rowTill;
                this.rotate = rotate;
            }

            public string tableName { get; set; }
            public int sheetIndex { get; set; }
            public int fejlecSor { get; set; }
            public int colFrom { get; set; }
            public int colTill { get; set; }
            public int rowFrom { get; set; }
            public int rowTill { get; set; }
            public bool rotate { get; set; }
        }

        /// <summary>
        /// Adds one table as a new sheet. A missing file, or overWriteFile set to true, gives a
        /// fresh package; otherwise the existing workbook is opened for editing and the sheet is
        /// added next to those already in it. typeofObject, when given, takes the name row and the
        /// columns read from that type's properties rather than from the table's columns. Disposing
        /// the document at the end of each using block saves it.
        /// </summary>
        public void AddDataSetToExcel(DataTable dataTable, string exceloutFilePath, bool overWriteFile = true, Type typeofObject = null
            , int? firstColIndex = null, int? lastColIndex = null, List<string> colFormaz = null, bool useTimePartInDates = false)
        {
            try
            {
                if (!System.IO.File.Exists(exceloutFilePath) || overWriteFile)
                {
                    using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(exceloutFilePath, SpreadsheetDocumentType.Workbook))
                    {
                        CreateSpreadsheetWorkbook(spreadsheetDocument);
                        // Both branches end in DataSetToExcel; the new-file branch must first add
                        // the workbook part, since a package made by Create has none.
                        DataSetToExcel(spreadsheetDocument, dataTable, exceloutFilePath, typeofObject, firstColIndex, lastColIndex, colFormaz, useTimePartInDates);
                    }
                }
                else
                {
                    using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(exceloutFilePath, true))
                    {
                        InsertWorksheet(spreadsheetDocument);
                        DataSetToExcel(spreadsheetDocument, dataTable, exceloutFilePath, typeofObject, firstColIndex, lastColIndex, colFormaz, useTimePartInDates);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void InsertWorksheet(SpreadsheetDocument spreadSheet)
        {
            WorksheetPart newWorksheetPart = spreadSheet.WorkbookPart.AddNewPart<WorksheetPart>();
        }

        /// <summary>
        /// Adds the workbook part with an empty Workbook; the Sheets element inside it is created
        /// later by DataSetToExcel when first needed.
        /// </summary>
        private void CreateSpreadsheetWorkbook(SpreadsheetDocument spreadSheet)
        {
            WorkbookPart workbookPart = spreadSheet.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
        }

        /// <summary>
        /// Streams the table into a new worksheet part with OpenXmlWriter: one row of names, one
        /// row per DataRow, and an optional SUM row, then makes sure the style and shared string
        /// parts exist. The Sheet entry is appended to Workbook.Sheets before writing, and the
        /// table is renamed to the sheet's name, which SaveDataSetAsExcel uses afterwards to find
        /// the sheet again. Returns 1; any failure is thrown to the caller.
        /// </summary>
        private int DataSetToExcel(SpreadsheetDocument spreadSheet, DataTable dataTable, string exceloutFilePath, Type typeofObject = null, int? firstColIndex = null, int? lastColIndex = null, List<string> colFormaz = null, bool useTimePartInDates = false)
        {
            try
            {
                WorkbookPart workbookPart = spreadSheet.WorkbookPart;
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();


                Sheets sheets;
                // A workbook just created by CreateSpreadsheetWorkbook has no Sheets element yet,
                // so one is appended; an opened workbook reuses its own.
                if (workbookPart.Workbook.GetFirstChild<Sheets>() != null)
                {
                    sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
                }
                else
                {
                    sheets = workbookPart.Workbook.AppendChild(new Sheets());
                }

                uint sheetId = 1;
                // Sheet ids must differ within a workbook, so the new id is one above the largest
                // in use: sheets with ids 1 and 3 give 4, and an empty Sheets keeps 1.
                if (sheets.Count() > 0)
                {
                    sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }

                // Holds the names used to read each DataRow, in the order of the name row; a
                // field's position in this list is also its position in colFormaz.
                List<string> fields = new List<string>();

                OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();
                // Styles are written only when the workbook has no style part, so a table added to
                // an existing file keeps the styles already stored there.
                if (workbookPart.WorkbookStylesPart == null)
                {
                    oWriter.SaveCustomStylesheet(workbookPart);
                }

                dataTable.TableName = dataTable.TableName.Replace("?", "").Replace(":", "").Replace("[", "").Replace("]", "").Replace("/", "")
                    .Replace("\\", "").Replace("*", "");
                if (dataTable.TableName.Length > 30) { dataTable.TableName = Helpers.Support.Truncate(dataTable.TableName, 30); }

                // The table name is cleaned above because sheet names may not contain ? : [ ] / \
                // *, and it is cut to 30 characters because the limit for a sheet name is 31. An
                // empty name becomes "Munka" followed by the sheet id, and the table takes that
                // name too, so the sheet can be found by the table's name afterwards.
                Sheet sheet = new Sheet() { Id = spreadSheet.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId, Name = dataTable.TableName == "" ? "Munka" + sheetId : dataTable.TableName };
                sheets.Append(sheet);
                dataTable.TableName = sheet.Name;

                // OpenXmlWriter emits elements in the order they are started and ended, so each
                // WriteStartElement below needs a matching WriteEndElement for the worksheet, the
                // sheet data and every row; the worksheet is written out directly instead of being
                // built as an element tree first.
                using (OpenXmlWriter writer = OpenXmlWriter.Create(worksheetPart))
                {
                    writer.WriteStartElement(new DocumentFormat.OpenXml.Spreadsheet.Worksheet());
                    writer.WriteStartElement(new SheetData());

                    writer.WriteStartElement(new Row());

                    // With a type, each cell of the name row is a property's DisplayName, while
                    // values are later read from the DataRow by the property's Name, so the table
                    // needs a column for each such property or reading the rows throws.
                    if (typeofObject != null)
                    {
                        var propNames = TypeDescriptor.GetProperties(typeofObject)
                             .Cast<PropertyDescriptor>()
                             .ToDictionary(p => p.Name, p => p.DisplayName);

                        foreach (var kpl in propNames)
                        {
                            // DisplayName falls back to the property name, so only a property
                            // whose DisplayName is set to empty text is left out of both the name
                            // row and the data rows.
                            if (kpl.Value != string.Empty)
                            {
                                var attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, "2") };

                                oWriter.WriteCellValueSax(writer, kpl.Value, DocumentFormat.OpenXml.Spreadsheet.CellValues.String);

                                fields.Add(kpl.Key);
                            }
                        }

                    }
                    else
                    {
                        foreach (DataColumn column in dataTable.Columns)
                        {
                            if (column.ColumnName != string.Empty)
                            {
                                var attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, "2") };
                                oWriter.WriteCellValueSax(writer, column.ColumnName, DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                                fields.Add(column.ColumnName);
                            }
                        }
                    }

                    writer.WriteEndElement();

                    // Counts the rows written, with the name row as 1; after n data rows it is n +
                    // 1, the sheet row number of the last data row, which the SUM row below relies
                    // on.
                    int rowInd = 1;
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        writer.WriteStartElement(new Row());
                        foreach (string field in fields)
                        {
                            // DBNull and empty strings both give empty text, and become a Cell
                            // with no value, so every row still has one cell per field and later
                            // cells keep their column positions.
                            if (string.IsNullOrEmpty(dataRow[field].ToString()))
                            {
                                writer.WriteStartElement(new Cell() { });
                                writer.WriteEndElement();
                            }
                            else
                            {
                                int fieldIndex = fields.IndexOf(field);
                                // colFormaz is matched to fields by position; with no list, or a
                                // list shorter than the fields, colTip is empty text and the cell
                                // gets no number style. Example: colFormaz { "", "EzresTort" }
                                // affects only the second field.
                                string colTip = (colFormaz != null && fieldIndex < colFormaz.Count) ? colFormaz[fieldIndex] : "";
                                // The case is chosen by the full name of the value's runtime type,
                                // so what counts is the stored value, not the column's declared
                                // type.
                                switch (dataRow[field].GetType().ToString() )
                                {
                                    case "System.DateTime":
                                    case "DateTimeCol":
                                        // Dates are written as inline text, not as date serial
                                        // numbers, with style 1: yyyy-MM-dd, or yyyy-MM-dd - HH:mm
                                        // when useTimePartInDates is set.
                                        var attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, "1") };
                                        oWriter.WriteCellValueSax(writer, ((DateTime)dataRow[field]).ToString((useTimePartInDates) ? "yyyy-MM-dd - HH:mm" : "yyyy-MM-dd"), DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString, attributes);
                                        break;
                                    case "System.Int16":
                                    case "System.Int32":
                                    case "System.Int64":
                                        // For the integer types only EzresEgesz is checked, giving
                                        // style 7 (EzresTordelEgesz); any other colTip writes the
                                        // plain number with no style.
                                        if (colTip == "EzresEgesz")
                                        {
                                            attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, ((int)CellaStilusEnum.EzresTordelEgesz).ToString()) };
                                            oWriter.WriteCellValueSax(writer, dataRow[field].ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, attributes);
                                        }
                                        else
                                            oWriter.WriteCellValueSax(writer, dataRow[field].ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                                        break;
                                    // Decimals are turned into text with the invariant culture, so
                                    // the number text uses a dot whatever the machine's culture;
                                    // EzresEgesz gives style 7 and EzresTort gives style 6.
                                    case "System.Decimal":
                                        if (colTip == "EzresEgesz")
                                        {
                                            attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, ((int)CellaStilusEnum.EzresTordelEgesz).ToString()) };
                                            oWriter.WriteCellValueSax(writer, Convert.ToString(dataRow[field], CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, attributes);
                                        }
                                        else if (colTip == "EzresTort")
                                        {
                                            attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, ((int)CellaStilusEnum.EzresTordelTizedes).ToString()) };
                                            oWriter.WriteCellValueSax(writer, Convert.ToString(dataRow[field], CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, attributes);
                                        }
                                        else
                                            oWriter.WriteCellValueSax(writer, Convert.ToString(dataRow[field], CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                                        break;
                                    case "System.Double":
                                        // The value's current-culture text is parsed back into a
                                        // double; if parsing fails the value is converted with
                                        // Convert.ToInt32 instead, and the result is then written
                                        // with the invariant culture as for decimals.
                                        double cellDouble;
                                        if (!double.TryParse(dataRow[field].ToString(), out cellDouble))
                                            cellDouble = Convert.ToInt32(dataRow[field]);
                                        if (colTip == "EzresEgesz")
                                        {
                                            attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, ((int)CellaStilusEnum.EzresTordelEgesz).ToString()) };
                                            oWriter.WriteCellValueSax(writer, cellDouble.ToString(CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, attributes);
                                        }
                                        else if (colTip == "EzresTort")
                                        {
                                            attributes = new List<OpenXmlAttribute> { new OpenXmlAttribute("s", null, ((int)CellaStilusEnum.EzresTordelTizedes).ToString()) };
                                            oWriter.WriteCellValueSax(writer, cellDouble.ToString(CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, attributes);
                                        }
                                        else
                                            oWriter.WriteCellValueSax(writer, cellDouble.ToString(CultureInfo.InvariantCulture), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                                        break;
                                    case "System.Boolean":
                                        // Booleans become the fixed words Igen or Nem as inline
                                        // text, not spreadsheet boolean cells.
                                        oWriter.WriteCellValueSax(writer, ((bool)dataRow[field]) ? "Igen" : "Nem", DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString);
                                        break;
                                    default:
                                        // Any other type, strings included, is written as inline
                                        // text from ToString().
                                        oWriter.WriteCellValueSax(writer, dataRow[field].ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString);
                                        break;
                                }
                            }
                        }
                        writer.WriteEndElement();
                        rowInd++;
                    }

                    // Written only when both bounds are given; they are zero-based and inclusive.
                    // Example: 3 data rows leave rowInd at 4, so bounds 1 and 2 give B5 with
                    // SUM(B1:B4) and C5 with SUM(C1:C4). The range starts at row 1, whose names
                    // are text and are ignored by SUM.
                    if ((firstColIndex != null) && (lastColIndex != null))
                    {
                        writer.WriteStartElement(new Row());
                        for(int c= (int)firstColIndex; c<=lastColIndex; c++)
                        {
                            var cellRef = GetCellReference((uint)c);
                            writer.WriteStartElement(new Cell() { CellReference = cellRef + (rowInd + 1).ToString() });
                            writer.WriteElement(new CellFormula("SUM(" + cellRef + "1:" + cellRef + rowInd.ToString() + ")"));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();
                }

                // The shared string part is created only when the workbook lacks one, so a table
                // added to an existing file leaves the current part in place.
                if (workbookPart.SharedStringTablePart == null)
                {
                    oWriter.CreateShareStringPart(workbookPart);
                }

                return 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes each table in turn into the same file, always passing overWriteFile as false: the
        /// first table creates the file only when none exists, and every later table adds a sheet
        /// to it, so a fresh file needs the old one deleted first, as SaveExcelFile does. After
        /// each write FejlecFormaz restyles that table's sheet. Returns the last table's result; an
        /// empty array returns 0 and leaves the file untouched.
        /// </summary>
        public int SaveDataSetAsExcel(DataTable[] dataTable, string exceloutFilePath, bool overWriteFile = true
            ,int? firstColIndex = null, int? lastColIndex = null, List<string> colFormaz = null, bool useTimePartInDates = false)
        {
            int res = 0;
            for (int i = 0; i < dataTable.Length; i++)
            {
                res = SaveDataSetAsExcel(dataTable[i], exceloutFilePath,false,firstColIndex,lastColIndex, colFormaz, useTimePartInDates);
                // Styles are applied after each table is written, to the sheet named after that
                // table. The name used is the table name as it stands after the cleaning done
                // while writing, which for an unnamed table is its sheet's "Munka" name.
                FejlecFormaz(exceloutFilePath, dataTable[i].TableName);
            }
            return res;
        }

        /// <summary>
        /// Writes one table with no type, so the name row comes from the table's column names;
        /// returns 1 when AddDataSetToExcel finishes, and exceptions pass on to the caller.
        /// </summary>
        public int SaveDataSetAsExcel(DataTable dataTable, string exceloutFilePath, bool overWriteFile = true
            ,int? firstColIndex = null, int? lastColIndex = null, List<string> colFormaz = null, bool useTimePartInDates = false)
        {
            try
            {   
                AddDataSetToExcel(dataTable, exceloutFilePath, overWriteFile, null, firstColIndex, lastColIndex, colFormaz, useTimePartInDates);
                return 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Összegző sort fűz a munkalap végére, a kijelölt oszlopokat összegzi, az első cellába a feliratot írja
        public int ehOsszegSor(string fnev, int firstColIndex, int lastColIndex,int firstRowIndex = 1
            ,string workSheetName = "", List<string> colFormaz = null, string osszFelirat = "Mindösszesen")
        {
            // Called on an instance created in another AppDomain, this runs OsszegSor inside that
            // domain, which a direct call to the static method from the caller would not do.
            return OsszegSor(fnev, firstColIndex, lastColIndex, firstRowIndex, workSheetName, colFormaz, osszFelirat);
           
        }

        /// <summary>
        /// Összegző sort fűz a munkalap végére, a kijelölt oszlopokat összegzi, az első cellába a feliratot írja
        /// </summary>
        public static int OsszegSor(string fnev, int firstColIndex, int lastColIndex, int firstRowIndex = 1
            , string workSheetName = "", List<string> colFormaz = null, string osszFelirat = "Mindösszesen")
        {
            // Opens the file for editing, picks a sheet and appends one row under the last: SUM
            // formulas for the columns firstColIndex to lastColIndex (zero-based, inclusive), the
            // label osszFelirat in column A and empty text in the other columns. Returns 1 on
            // success, and -1 when no sheet matches or any step throws.
            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fnev, true))
                {

                    IEnumerable<Sheet> sheets;
                    // An empty name picks the first sheet of the workbook; otherwise the first
                    // sheet whose name matches exactly is used.
                    if (workSheetName == "")
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();
                    }
                    else
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                    }
                    if (sheets.Count() == 0)
                    {
                        return -1;
                    }

                    WorkbookPart wbPart = document.WorkbookPart;
                    var worksheetPart = (WorksheetPart)(document.WorkbookPart.GetPartById(sheets.First().Id));
                    Worksheet worksheet = worksheetPart.Worksheet;
                    var sheetData = worksheet.GetFirstChild<SheetData>();


                    OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();
                    oWriter.SaveCustomStylesheet(wbPart);

                    var fieldTotals = new Row();

                    // The number of rows is taken as the last row's number, which holds when rows
                    // start at 1 with none skipped, as in sheets written by DataSetToExcel.
                    // Example: 10 rows put the new cells in row 11, summing from firstRowIndex to
                    // row 10.
                    int rowIndex = worksheet.Descendants<Row>().Count();
                    Row LastRow = sheetData.Elements<Row>().ElementAt(rowIndex - 1);
                    // The new row gets one cell per child element of the last row, counted from
                    // column A, so its width follows the last row, not the widest one.
                    int cellcount = LastRow.Count();
                    for (int colIndex = 0; colIndex < cellcount; colIndex++)
                    {
                        var cellReference = GetCellReference((uint)colIndex).ToString();
                        var cell = new Cell() { CellReference = cellReference + (rowIndex + 1).ToString() };
                        if (colIndex >= firstColIndex && colIndex <= lastColIndex)
                        {
                            //write formula and value
                            DocumentFormat.OpenXml.Spreadsheet.CellFormula cellFormula = new DocumentFormat.OpenXml.Spreadsheet.CellFormula();
                            
                            // Example: firstRowIndex 2 with 10 rows gives SUM(C2:C10) for column
                            // C; the empty CellValue appended after the formula stores no computed
                            // result.
                            cellFormula.Text = $"SUM({cellReference}{firstRowIndex}:{cellReference}{rowIndex})";
                            DocumentFormat.OpenXml.Spreadsheet.CellValue cellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue();

                            cell.Append(cellFormula);
                            cell.Append(cellValue);

                            Cell xLastRow = LastRow.Elements<Cell>().ElementAt(colIndex);

                            // When colFormaz is given it is indexed by column and needs an entry
                            // for every cell of the last row, or the lookup throws and the method
                            // returns -1. EzresTort gives style 8, EzresEgesz 9, anything else 11.
                            if (colFormaz != null && colFormaz[colIndex] == "EzresTort") cell.StyleIndex = 8U;
                            else
                                if (colFormaz != null && colFormaz[colIndex] == "EzresEgesz") cell.StyleIndex = 9U;
                            else
                                cell.StyleIndex = 11U;
                        }
                        else
                        {
                            // The label appears only when column A lies outside the summed range;
                            // with firstColIndex 0 column A gets a formula and the row has no
                            // label.
                            cell.CellValue = new CellValue(colIndex == 0 ? osszFelirat : string.Empty);
                            cell.DataType = new DocumentFormat.OpenXml.EnumValue<CellValues>(CellValues.String);
                            cell.StyleIndex = 11U;
                        }

                        fieldTotals.Append(cell);

                    }
                    sheetData.Append(fieldTotals);

                    worksheet.Save();
                }
                return 1;
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// Turns the per-position character counts from GetMaxCharacterWidth into one Column entry
        /// each, with a fixed custom width and a digit width of 7 pixels. Example: 10 characters
        /// give Truncate((10 * 7 + 5) / 7 * 256) / 256 = 2742 / 256 = 10.7109375.
        /// </summary>
        public static Columns AutoSize(SheetData sheetData)
        {
            var maxColWidth = GetMaxCharacterWidth(sheetData);

            Columns cols = new Columns();

            //this is the width of my font - yours may be different
            double maxWidth = 7;
            foreach (var item in maxColWidth)
            {
                //width = Truncate([{Number of Characters} * {Maximum Digit Width} + {5 pixel padding}]/{Maximum Digit Width}*256)/256
                double width = System.Math.Truncate((item.Value * maxWidth + 5) / maxWidth * 256) / 256;

                //pixels=Truncate(((256 * {width} + Truncate(128/{Maximum Digit Width}))/256)*{Maximum Digit Width})
                double pixels = System.Math.Truncate(((256 * width + System.Math.Truncate(128 / maxWidth)) / 256) * maxWidth);

                //level of padding
                // truncate(([pixels]-5)/{Maximum Digit Width} * 100+0.5)/100
                double level = (System.Math.Truncate((pixels - 5) / maxWidth * 100 + 0.5)) / 100;

                // Min and Max are one-based column numbers, so position 0 becomes column 1 (A),
                // and each entry covers a single column.
                DocumentFormat.OpenXml.Spreadsheet.Column col = new DocumentFormat.OpenXml.Spreadsheet.Column()
                {
                    BestFit = true,
                    Min = (uint)(item.Key + 1),
                    Max = (uint)(item.Key + 1),
                    CustomWidth = true,
                    Width = width
                };
                cols.Append(col);

            }
            return cols;
        }


        /// <summary>
        /// Gives, for each cell position within a row, the largest estimated text length over all
        /// rows, never below 10. A cell's position stands for its column, which holds for rows
        /// written by DataSetToExcel since they keep a cell, empty or not, for every field.
        /// </summary>
        public static Dictionary<int, int> GetMaxCharacterWidth(SheetData sheetData)
        {
            //iterate over all cells getting a max char value for each column
            var maxColWidth = new Dictionary<int, int>();
            var rows = sheetData.Elements<Row>();

            uint[] TartalomFormaz = new uint[] { 6,7,8,9 }; //Ezreselválasztó-beosztott számok
            uint[] TizedesFormaz = new uint[] { 6, 8 }; //Tizedeles számok

            uint[] SzovegFormaz = new uint[] { 2,4,8,9 }; //Szöveges-típusú cella stílusok
            foreach (var r in rows)
            {
                //using LINQ to get all cells in the row
                var cells = r.Elements<Cell>().ToArray();

                //using cell index as my column
                for (var i = 0; i < cells.Length; i++)
                {
                    var cell = cells[i];

                    // Uses the CellValue text when there is one and otherwise all text inside the
                    // cell; for a shared string cell the CellValue text is its index, and that is
                    // what gets measured.
                    var cellValue = cell.CellValue == null ?
                          cell.InnerText :
                          cell.CellValue.InnerText;

                    int cellTextLength = cellValue.Length;

                    // Styles 6 to 9 add one character for every four, truncated, and styles 6 and
                    // 8 add 3 more. Example: 8 digits with style 8 give 8 + 2 + 3 = 13 before the
                    // step below.
                    if ((cell.StyleIndex != null) && (TartalomFormaz.Contains((uint)cell.StyleIndex)))
                    {
                        int plusChar = (int)System.Math.Truncate(cellTextLength / 4.0);
                        cellTextLength += plusChar;
                        if (TizedesFormaz.Contains((uint)cell.StyleIndex))
                            cellTextLength += 3;
                    }

                    

                    // Styles 2, 4, 8 and 9 add 1. Style 2 first measures only the longest
                    // space-separated word plus one, so its total is that word's length + 2.
                    // Example: "Total amount due" gives 6 + 2 = 8, raised to 10 by the floor
                    // below; the 8-digit style 8 cell above ends at 14.
                    if ((cell.StyleIndex != null) && (SzovegFormaz.Contains((uint)cell.StyleIndex)))
                    {
                        if((uint)cell.StyleIndex == 2)
                        {
                            cellTextLength = 0;
                            var splitted = cellValue.Split(new char[] { ' ' } );
                            for (int il = 0; il < splitted.Count(); il++)
                                if (splitted[il].Length > cellTextLength)
                                    cellTextLength = splitted[il].Length;
                            cellTextLength++;
                        }
                            cellTextLength += 1;
                    }

                    if (cellTextLength < 10)
                        cellTextLength = 10;

                    if (maxColWidth.ContainsKey(i))
                    {
                        var current = maxColWidth[i];
                        if (cellTextLength > current)
                        {
                            maxColWidth[i] = cellTextLength;
                        }
                    }

                    else
                    {
                        maxColWidth.Add(i, cellTextLength);
                    }

                }
            }

            return maxColWidth;
        }

        /// <summary>
        /// Like ehOsszegSor, an instance entry point that runs FejlecFormaz in the domain where the
        /// instance lives.
        /// </summary>
        public int ehFejlecFormaz(string fnev
            , string workSheetName = "", List<string> colFormaz = null, List<string> fejlecSorok = null
            , int freezeColInd = 0, List<int> szinesSorok = null, List<int> fejlecFormaz = null)
        {
            return FejlecFormaz(fnev, workSheetName, colFormaz, fejlecSorok, freezeColInd, szinesSorok, fejlecFormaz);
        }

        /// <summary>
        /// Restyles every cell of the chosen sheet by row and column, replaces its column widths,
        /// can freeze panes, and can insert merged rows above the first row. Styling and widths
        /// come before the rows are inserted, so those added rows keep the style given when they
        /// are made and do not affect the widths. Returns 1, and -1 when no sheet matches or any
        /// step throws.
        /// </summary>
        public static int FejlecFormaz(string fnev
            , string workSheetName = "",List<string> colFormaz = null, List<string> fejlecSorok =null
            , int freezeColInd = 0, List<int> szinesSorok = null, List<int> fejlecFormaz = null)
        {
            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fnev, true))
                {
                    IEnumerable<Sheet> sheets;
                    if (workSheetName == "")
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();
                    }
                    else
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                    }
                    if (sheets.Count() == 0)
                    {
                        return -1;
                    }

                    WorkbookPart wbPart = document.WorkbookPart;
                    var worksheetPart = (WorksheetPart)(document.WorkbookPart.GetPartById(sheets.First().Id));
                    Worksheet worksheet = worksheetPart.Worksheet;
                    var sheetData = worksheet.GetFirstChild<SheetData>();

                    OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();
                    oWriter.SaveCustomStylesheet(wbPart);

                    // rowInd is the zero-based row position: position 0, the name row, always gets
                    // style 2, and szinesSorok holds positions too, so { 3 } picks the third data
                    // row. colInd counts cells within the row, and a non-null colFormaz needs an
                    // entry for each of them or the method returns -1.
                    int rowInd = 0;
                    int rowCnt = sheetData.Elements<Row>().Count();

                    foreach (var row in sheetData.Elements<Row>())
                    {
                        int colInd = 0;
                        foreach (Cell cell in row.Descendants<Cell>())
                        {
                            if (rowInd==0)
                                cell.StyleIndex = 2U;
                            else if ((szinesSorok !=null) && (szinesSorok.Count>0) && (szinesSorok.IndexOf(rowInd)>-1))
                            {
                                // Rows listed in szinesSorok get 8 for EzresTort, 9 for EzresEgesz
                                // and 11 otherwise.
                                if (colFormaz != null && colFormaz[colInd] == "EzresTort") cell.StyleIndex = 8U;
                                else
                                if (colFormaz != null && colFormaz[colInd] == "EzresEgesz") cell.StyleIndex = 9U;
                                else
                                    cell.StyleIndex = 11U;
                            }
                            else
                            {
                                // All other rows get 14 for EzresTort, 15 for EzresEgesz and 3
                                // otherwise.
                                if (colFormaz != null && colFormaz[colInd] == "EzresTort") cell.StyleIndex = 14U;
                                else
                                if (colFormaz != null && colFormaz[colInd] == "EzresEgesz") cell.StyleIndex = 15U;
                                else
                                    cell.StyleIndex = 3U;
                            }
                            colInd++;
                        }
                        rowInd++;
                    }

                    // Any Columns element already there is removed so only the widths from this
                    // run remain. The new one is put first in the worksheet, and the SheetViews
                    // added below goes in front of it, which keeps the order the schema requires:
                    // sheetViews, then cols, then sheetData.
                    Columns lastColumns = worksheet.GetFirstChild<Columns>();
                    if (lastColumns != null) worksheet.RemoveChild(lastColumns);

                    lastColumns = AutoSize(sheetData);
                    worksheet.InsertAt(lastColumns, 0);

                    // freezeColInd is the number of columns to freeze, and the frozen top rows are
                    // the fejlecSorok rows plus one. Example: freezeColInd 2 with two fejlecSorok
                    // entries gives TopLeftCell C4, HorizontalSplit 2 and VerticalSplit 3. Zero
                    // turns freezing off, so rows cannot be frozen on their own.
                    if (freezeColInd != 0)
                    {
                        int fejlecSorokCount = (fejlecSorok != null) ? fejlecSorok.Count() : 0;
                        var freezeCol = GetCellReference((uint)freezeColInd) + (2 + fejlecSorokCount).ToString();
                        var sheetView = new SheetViews();
                        var sheetViewFr = new SheetView() { TabSelected = true, WorkbookViewId = 0U };
                        var pane = new Pane() { ActivePane = PaneValues.BottomLeft, State = PaneStateValues.Frozen, TopLeftCell = freezeCol, VerticalSplit = fejlecSorokCount + 1, HorizontalSplit = freezeColInd };
                        var selection = new Selection() { Pane = PaneValues.BottomLeft };

                        sheetViewFr.Append(pane);
                        sheetViewFr.Append(selection);
                        sheetView.Append(sheetViewFr);

                        worksheet.InsertBefore(sheetView, lastColumns);
                    }

                    // ElementAt(0) throws on a sheet with no rows, which ends in -1. Each added
                    // row is inserted directly before row1, the first original row, so the added
                    // rows keep the order of fejlecSorok.
                    Row row1 = sheetData.Elements<Row>().ElementAt(0);
                    if ((fejlecSorok != null) && (fejlecSorok.Count() > 0) && (row1 != null))
                    {
                        Row row;
                        MergeCells mergeCells = new MergeCells();

                        for (int formaInd = 1, i = 0; i < fejlecSorok.Count(); i++)
                        {
                            row = new Row();

                            // Style of each added row: fejlecFormaz[i] when the list has that
                            // entry, otherwise 12 (KozepesennagybetuBalra) for the first, 13
                            // (Bold) for the third and 1 (Nemformazott) for the rest.
                            if ((fejlecFormaz != null) && (fejlecFormaz.Count() > i))
                                formaInd = fejlecFormaz[i];
                            else
                                if (i == 0) 
                                    formaInd = (int)CellaStilusEnum.KozepesennagybetuBalra;
                                else if (i == 2)
                                    formaInd = (int)CellaStilusEnum.Bold;
                                else
                                    formaInd = (int)CellaStilusEnum.Nemformazott;

                            Cell cell = new Cell()
                            {
                                CellReference = "A" + (i + 1).ToString(),
                                CellValue = new CellValue(fejlecSorok[i]),
                                DataType = CellValues.String,
                                StyleIndex = (uint)formaInd
                            };

                            row.Append(cell);

                            sheetData.InsertBefore(row, row1);

                            // Each added row is merged from column A to the column of row1's last
                            // cell. Example: row1 with 5 cells and i = 0 gives A1:E1.
                            mergeCells.Append(new MergeCell() { Reference = "A" + (i + 1).ToString() + ":" + GetCellReference((uint)(row1.Count() - 1)) + (i + 1).ToString() });
                        }

                        // MergeCells has to come after SheetData in the worksheet, so it is placed
                        // directly behind it.
                        worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
                    }
                    worksheet.Save();
                }
                return 1;
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// Reads the first sheet into a table of strings. The row whose number equals xfejlecsor
        /// gives the column names and each name's column letters; earlier rows are ignored and
        /// every later row holding any text becomes a DataRow. An empty name gets DataTable's
        /// default column name, and a repeated name makes Columns.Add throw. Any error shows a
        /// message box and returns null.
        /// </summary>
        public static DataTable FillDataFromXls(string xlsPath, decimal xfejlecsor = 1, bool oszlopelcsuszas = true)
        {
            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(xlsPath, false))
                {
                    WorkbookPart workbookPart = document.WorkbookPart;
                    Sheet sheet = document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
                    Worksheet worksheet = (document.WorkbookPart.GetPartById(sheet.Id.Value) as WorksheetPart).Worksheet;


                    IEnumerable<Row> rows = worksheet.GetFirstChild<SheetData>().Descendants<Row>();

                    DataTable dt = new DataTable();
                    List<string> fields = new List<string>();
                    foreach (Row row in rows)
                    {
                        if (row.RowIndex == xfejlecsor)
                        {
                            //this will also include your header row...
                            foreach (Cell cell in row.Descendants<Cell>())
                            {
                                dt.Columns.Add(GetValue(document, cell));
                                // This keeps only the column letters by removing the row number's
                                // digits, so "B1" and "B12" both give "B".
                                fields.Add(Regex.Replace(cell.CellReference.ToString(), @"[\d]", string.Empty));
                            }
                        }
                        else
                        {
                            // A row whose inner text is empty holds no text at all and is skipped.
                            if ((row.InnerText != string.Empty) && (row.RowIndex > xfejlecsor))
                            {
                                //
                                // Insert the new row in to the table
                                //
                                dt.Rows.Add();

                                // Each data cell has to lie within the columns of the name row; a
                                // cell further right moves fi past the end of fields and the read
                                // ends in the message box.
                                int fi = 0;
                                foreach (Cell cell in row.Descendants<Cell>())
                                {
                                    // Without oszlopelcsuszas values are placed in the order their
                                    // cells appear, so a row that leaves out an empty cell shifts
                                    // its later values one column to the left.
                                    if (oszlopelcsuszas)
                                    {
                                        // Empty cells are left out of the row, so this fills
                                        // blanks until the expected reference matches the cell's
                                        // own. The expected reference is the column letters from
                                        // the header plus the row's own number, so empty rows
                                        // between the data rows, which are skipped, do not matter.
                                        while (fields[fi] + row.RowIndex.Value.ToString() != cell.CellReference)
                                        {
                                            dt.Rows[dt.Rows.Count - 1][fi] = "";
                                            fi++;
                                        }
                                    }
                                    dt.Rows[dt.Rows.Count - 1][fi] = GetValue(document, cell);
                                    fi++;
                                }
                            }
                        }
                    }

                    return dt;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Reads like FillDataFromXls with gap filling always on, for a worksheet that is already
        /// open, with row 1 fixed as the name row and values taken through the GetValue that does
        /// no date or time conversion.
        /// </summary>
        public static DataTable FillDataFromWorksheet(WorkbookPart workbookPart, Worksheet worksheet)
        {
            try
            {

                IEnumerable<Row> rows = worksheet.GetFirstChild<SheetData>().Descendants<Row>();
                int fejlecsor = 1;
                DataTable dt = new DataTable();
                List<string> fields = new List<string>();
                foreach (Row row in rows)
                {
                    if (row.RowIndex == fejlecsor)
                    {
                        //this will also include your header row...
                        foreach (Cell cell in row.Descendants<Cell>())
                        {
                            dt.Columns.Add(GetValue(workbookPart, cell));
                            // The name row is row 1, so every reference in it ends in the single
                            // digit 1, and dropping the last character leaves the letters: AB1
                            // gives AB.
                            fields.Add(cell.CellReference.ToString().Substring(0, cell.CellReference.ToString().Length - 1));
                        }
                    }
                    else
                    {
                        if ((row.InnerText != string.Empty) && (row.RowIndex > fejlecsor))
                        {
                            //
                            // Insert the new row in to the table
                            //
                            dt.Rows.Add();

                            int fi = 0;
                            foreach (Cell cell in row.Descendants<Cell>())
                            {
                                while (fields[fi] + row.RowIndex.Value.ToString() != cell.CellReference)
                                {
                                    dt.Rows[dt.Rows.Count - 1][fi] = "";
                                    fi++;
                                }
                                dt.Rows[dt.Rows.Count - 1][fi] = GetValue(workbookPart, cell);
                                fi++;
                            }
                        }
                    }
                }

                return dt;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Returns a cell's text: empty when there is no CellValue, the shared string for shared
        /// string cells, and for cells without a DataType the number, turned into a short date,
        /// long date or short time when its format matches DateShort, DateLong or TimeShort. Any
        /// other DataType returns the stored CellValue text.
        /// </summary>
        private static string GetValue(SpreadsheetDocument doc, Cell cell)
        {
            if (cell.CellValue == null)
            {
                return "";
            }

            string value = cell.CellValue.InnerText;
            try
            {
                if ((cell.DataType != null) && (cell.DataType.Value == CellValues.SharedString))
                {
                    // A shared string cell stores a zero-based index into the shared string table,
                    // which is looked up here.
                    return doc.WorkbookPart.SharedStringTablePart.SharedStringTable.ChildElements.GetItem(int.Parse(value)).InnerText;
                }
                else if (cell.DataType == null)
                {
                    var _numberStyle = (int)cell.StyleIndex.Value;
                    // StyleIndex picks the CellFormat within the stylesheet's CellFormats, and
                    // that format's NumberFormatId decides how the number is shown.
                    var _format = doc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements[int.Parse(cell.StyleIndex.InnerText)] as CellFormat;
                    uint styleIndex = _format.NumberFormatId.Value;
                    double number;

                    // The dot is replaced with a comma before parsing with the current culture.
                    // Example: a cell holding 0.5 whose format is TimeShort reads as noon in the
                    // current short time format.
                    if (double.TryParse(value.Replace(".", ","), out number))
                    {
                        switch (styleIndex)
                        {
                            case (uint)Formats.DateShort:
                                {
                                    value = DateTime.FromOADate(number).ToShortDateString();
                                    break;
                                }
                            case (uint)Formats.DateLong:
                                {
                                    value = DateTime.FromOADate(number).ToLongDateString();
                                    break;
                                }
                            case (uint)Formats.TimeShort:
                                {
                                    value = DateTime.FromOADate(number).ToShortTimeString();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Text that does not parse as a number is replaced with all of the cell's
                        // inner text.
                        value = cell.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
            return value;
        }

        /// <summary>
        /// Resolves shared strings as above; every other cell returns its stored CellValue text, so
        /// dates and times stay as serial numbers.
        /// </summary>
        private static string GetValue(WorkbookPart workbookPart, Cell cell)
        {
            if (cell.CellValue == null)
            {
                return "";
            }

            string value = cell.CellValue.InnerText;
            if ((cell.DataType != null) && (cell.DataType.Value == CellValues.SharedString))
            {
                return workbookPart.SharedStringTablePart.SharedStringTable.ChildElements.GetItem(int.Parse(value)).InnerText;
            }
            else
                return value;
        }


        /// <summary>
        /// Returns the column letters for a zero-based column index.
        /// </summary>
        public static StringValue GetCellReference(uint column)
        {
            // Example: 0 gives A, 25 gives Z, 26 gives AA and 27 gives AB.
            return new StringValue(GetColumnName("", column) ?? "");
        }
        private static string GetColumnName(string prefix, uint column)
        {
            // Below 26 one letter is appended to prefix; otherwise the letters for column / 26 - 1
            // become the prefix of the letter for column % 26. Example: 27 gives A for 0, then B
            // for 1, so AB; 702 gives AA for 26, then A for 0, so AAA.
            return column < 26 ? string.Format("{0}{1}", prefix, (char)('A' + column)) : GetColumnName(GetColumnName(prefix, (column - (column % 26)) / 26 - 1), column % 26);
        }


        /// <summary>
        /// Finds the cell whose reference equals columnName followed by rowIndex, ignoring case,
        /// and returns null when the row has no such cell.
        /// </summary>
        public static Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex)
        {

            Row row = GetRow(worksheet, rowIndex);
            if (row == null) return null;

            return row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName +
                  rowIndex, true) == 0).FirstOrDefault();

        }

        /// <summary>
        /// columnInd is zero-based. A missing cell is created only when letrehoz is true, as an
        /// empty string cell placed after the last cell whose column lies to its left.
        /// GetColumnIndex gives one-based numbers, so xc &lt;= columnInd means a column left of the
        /// new one. Example: columnInd 2 (C) in a row holding A, B and D leaves xInd at 1,
        /// inserting at position 2 between B and D; with no cell to its left it goes first.
        /// </summary>
        public static Cell GetCell(Worksheet worksheet, int columnInd, uint rowIndex, bool letrehoz = false)
        {
            Row row = GetRow(worksheet, rowIndex);
            if (row == null) return null;

            var columnName = (string)GetCellReference((uint)columnInd);

            List<Cell> vlst = row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0).ToList();

            if (vlst.Count > 0) return vlst.First();

            if (letrehoz)
            {
                var cell = new Cell() { CellReference = columnName + rowIndex, CellValue = new CellValue(""), DataType = new DocumentFormat.OpenXml.EnumValue<CellValues>(CellValues.String) };
                // When the row has fewer child elements than columnInd, the new cell is simply
                // appended at the end.
                if (row.ChildElements.Count < columnInd) row.AppendChild(cell);
                else
                {
                    int xInd = -1;
                    vlst = row.Elements<Cell>().ToList();
                    for (var j = 0; j < vlst.Count; j++)
                    {
                        int? xc = ExcelHelper.GetColumnIndex(vlst[j].CellReference.ToString());
                        if (xc <= columnInd) xInd = j;
                    }

                    row.InsertAt(cell, ++xInd);
                }
                return cell;
            }
            else return null;
        }
        /// <summary>
        /// Turns the letters of a reference into a one-based column number, ignoring its digits;
        /// null or empty text gives null. Example: AB starts at -1, B adds 2, A adds 1 * 26, giving
        /// 27, and the final + 1 makes 28; A gives 1 and Z gives 26.
        /// </summary>
        private static int? GetColumnIndex(string cellReference)
        {
            if (string.IsNullOrEmpty(cellReference))
            {
                return null;
            }

            //remove digits
            string columnReference = Regex.Replace(cellReference.ToUpper(), @"[\d]", string.Empty);

            int columnNumber = -1;
            int mulitplier = 1;

            //working from the end of the letters take the ASCII code less 64 (so A = 1, B =2...etc)
            //then multiply that by our multiplier (which starts at 1)
            //multiply our multiplier by 26 as there are 26 letters
            foreach (char c in columnReference.ToCharArray().Reverse())
            {
                columnNumber += mulitplier * ((int)c - 64);

                mulitplier = mulitplier * 26;
            }

            //the column is the number +1 (as we started at 0)
            return columnNumber + 1;
        }

        /// <summary>
        /// First throws when no row has that RowIndex.
        /// </summary>
        private static Row GetRow(Worksheet worksheet, uint rowIndex)
        {
            return
              worksheet.GetFirstChild<SheetData>().
                Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
        }

        // ref. 
        // https://stackoverflow.com/questions/5751238/add-formula-to-spreadsheet-cell-using-open-xml-and-c-sharp
        //
        //
        /*
        '=SUMIF( G2:G5; "01"; I2:I5 );
           =SUMIF($G$2:$G$3005,C11,$I$2:$I$3005)
        '=SUMIF( B2:B25; "<>fizetett"; C2:C25 );
           =SUMIF($G$2:$G$3005,I11,$I$2:$I$3005)*/
        public struct sumIFParams
        {
            /// <summary>
            /// Together these fields describe one SUMIF: the cells of ifColName from firstIfRow to
            /// lastIfRow are tested against condition, the matching cells of sumColName from
            /// firstSumRow to lastSumRow are summed, and the formula goes into the cell at
            /// resColName and resRowNum.
            /// </summary>
            public string ifColName;
            public int firstIfRow;
            public int lastIfRow;
            public string sumColName;
            public int firstSumRow;
            public int lastSumRow;
            public string resColName;
            public int resRowNum;
            public string condition;
            public string label;

            /// <summary>
            /// Inserts a formula-ion the condition to the worksheet
            /// </summary>
            /// <param name="fnev">path to  the Excel file</param>
            /// <param name="workSheetName">workshee name</param>
            /// <returns></returns>
            public int SumIf(string fnev,string workSheetName="")
            {
                // Puts the formula into an existing cell of the chosen sheet; GetCell by name
                // creates nothing, so a missing row or cell, like a missing sheet, ends in -1.
                try
                {
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(fnev, true))
                    {
                        // Get the worksheet

                        IEnumerable<Sheet> sheets;
                        if (workSheetName == "")
                        {
                            sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();
                        }
                        else
                        {
                            sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                        }
                        if (sheets.Count() == 0)
                        {
                            return -1;
                        }

                        var worksheetPart = (WorksheetPart)(document.WorkbookPart.GetPartById(sheets.First().Id));
                        Worksheet worksheet = worksheetPart.Worksheet;
                        var sheetData = worksheet.GetFirstChild<SheetData>();

                        // Set formula for the result cell
                        var cell = ExcelHelper.GetCell(worksheetPart.Worksheet, resColName, (uint)resRowNum);
                        // The stored value and data type are removed so the cell holds only the
                        // formula.
                        cell.CellValue = null;
                        cell.DataType = null;
                        var mCellFormula = new CellFormula();
                        // Example: ifColName G, rows 2 to 5, condition 01, sumColName I, rows 2 to
                        // 5 give SUMIF($G2:$G5,"01",I2:I5); the condition is always wrapped in
                        // quotes as text.
                        mCellFormula.Text = $"SUMIF(${ifColName}{firstIfRow}:${ifColName}{lastIfRow},\"{condition}\",{sumColName}{firstSumRow}:{sumColName}{lastSumRow})";
                        cell.CellFormula = mCellFormula;
                        worksheet.Save();

                    }
                    return 1;
                }
                catch
                {
                    return -1;
                }
            }
        }

        #region Number of not empty cells for column 

        /// <summary>
        /// Appends a row as OsszegSor does but with COUNT, which counts the numeric cells of each
        /// column from firstRowIndex to the last row; kellMinuszEgy subtracts 1 from each count.
        /// Example: 10 rows and column B from row 1 give COUNT(B1:B10), or COUNT(B1:B10)-1. The
        /// label, styles, colFormaz rule and return values are those of OsszegSor.
        /// </summary>
        public static int COUNTfunction(string fnev
            , int firstColIndex, int lastColIndex, int firstRowIndex = 1
            , string workSheetName = "", List<string> colFormaz = null, string osszFelirat = "Tétel összesen", bool kellMinuszEgy = false)
        {
            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fnev, true))
                {
                    IEnumerable<Sheet> sheets;
                    if (workSheetName == "")
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();
                    }
                    else
                    {
                        sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
                    }
                    if (sheets.Count() == 0)
                    {
                        return -1;
                    }

                    WorkbookPart wbPart = document.WorkbookPart;
                    var worksheetPart = (WorksheetPart)(document.WorkbookPart.GetPartById(sheets.First().Id));
                    Worksheet worksheet = worksheetPart.Worksheet;
                    var sheetData = worksheet.GetFirstChild<SheetData>();


                    OpenXmlWriterHelper oWriter = new OpenXmlWriterHelper();
                    oWriter.SaveCustomStylesheet(wbPart);

                    var fieldTotals = new Row();

                    int rowIndex = worksheet.Descendants<Row>().Count();
                    Row xLastRow = sheetData.Elements<Row>().ElementAt(rowIndex - 1);
                    int cellcount = xLastRow.Count();
                    for (int colIndex = 0; colIndex < cellcount; colIndex++)
                    {
                        var cellReference = GetCellReference((uint)colIndex).ToString();
                        var cell = new Cell() { CellReference = cellReference + (rowIndex + 1).ToString() };
                        DocumentFormat.OpenXml.Spreadsheet.CellValue cellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue();
                        if (colIndex >= firstColIndex && colIndex <= lastColIndex)
                        {
                            //write formula and value
                            DocumentFormat.OpenXml.Spreadsheet.CellFormula cellFormula = new DocumentFormat.OpenXml.Spreadsheet.CellFormula();

                            if (kellMinuszEgy)
                            {
                                cellFormula.Text = $"COUNT({cellReference}{firstRowIndex}:{cellReference}{rowIndex})-1";
                            }
                            else
                            {
                                cellFormula.Text = $"COUNT({cellReference}{firstRowIndex}:{cellReference}{rowIndex})";
                            }

                            cell.Append(cellFormula);
                            cell.Append(cellValue);

                            Cell xLastRowCell = xLastRow.Elements<Cell>().ElementAt(colIndex);

                            if (colFormaz != null && colFormaz[colIndex] == "EzresTort") cell.StyleIndex = 8U;
                            else
                                if (colFormaz != null && colFormaz[colIndex] == "EzresEgesz") cell.StyleIndex = 9U;
                            else
                                cell.StyleIndex = 11U;
                        }
                        else
                        {
                            cell.CellValue = new CellValue(colIndex == 0 ? osszFelirat : string.Empty);
                            cell.DataType = new DocumentFormat.OpenXml.EnumValue<CellValues>(CellValues.String);
                            cell.StyleIndex = 11U;
                        }

                        fieldTotals.Append(cell);

                    }
                    sheetData.Append(fieldTotals);

                    worksheet.Save();
                }
                return 1;
            }
            catch
            {
                return -1;
            }
        }

        #endregion

        /// <summary>
        /// Wraps the one table in a list for the list overload.
        /// </summary>
        public static bool SaveExcelFile(DataTable dataTable, string fileName)
        {
            List<DataTable> dts = new List<DataTable>();
            dts.Add(dataTable);
            return SaveExcelFile(dts, fileName);
        }

        

            /// <summary>
            /// Asks for a file name, deletes an existing file so the tables go into a new workbook
            /// rather than being added to the old one, and writes through an ExcelHelper made in an
            /// AppDomain from DomainHelper. CreateInstanceAndUnwrap returns a proxy because the
            /// class derives from MarshalByRefObject, so the writing runs in that domain. Returns
            /// false on an exception or a result other than 1; a cancelled dialog returns true.
            /// </summary>
            public static bool SaveExcelFile(List<DataTable> listDataTable, string fileName)
        {
            bool resul=true;
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();


                saveDialog.Filter = "EXCEL fájlok (*.xlsx)|*.xlsx";
                saveDialog.FileName = fileName;
                if (saveDialog.ShowDialog() == DialogResult.OK && saveDialog.FileName != "")
                {
                    if (File.Exists(saveDialog.FileName))
                    {
                        File.Delete(saveDialog.FileName);
                    }
                    // The wait cursor is reset in finally, on every path.
                    Cursor.Current = Cursors.WaitCursor;

                    AppDomain dom = DomainHelper.CreateDomain("ExcelHelper.ExcelHelper");
                    ExcelHelper helpr = (ExcelHelper)dom.CreateInstanceAndUnwrap(
                        typeof(ExcelHelper).Assembly.FullName, typeof(ExcelHelper).FullName);
                    // The tables are written with the defaults: no SUM row, no colFormaz and dates
                    // without time.
                    if (helpr.SaveDataSetAsExcel(listDataTable.ToArray(), saveDialog.FileName) != 1) resul = false;
                }
                return resul;
            }
            catch
            {
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

            /// <summary>
            /// Shows an open dialog for .xlsx files; returns true with the chosen path, and false
            /// with fileName left empty on cancel or error.
            /// </summary>
            public static bool OpenExcelFile(out string fileName)
            {
                fileName = "";
                try
                {
                    OpenFileDialog oFd = new OpenFileDialog();
                    oFd.Filter = "EXCEL fájlok (*.xlsx)|*.xlsx";
                    if (oFd.ShowDialog() == DialogResult.OK && oFd.FileName != "")
                    {
                        fileName = oFd.FileName;
                    }
                    else
                        return false;


                }
                catch
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Reads the chosen file's first sheet with row 1 as the name row and gap filling on;
            /// returns false with an empty table when no file is chosen.
            /// </summary>
            public static bool OpenExcelFile(out DataTable dt)
        {
            dt = new DataTable();
            try
            {
                string fileName;
                if (!OpenExcelFile(out fileName)) return false;

                dt = FillDataFromXls(fileName, 1, true);

            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Excel to DataTable
        /// </summary>
        /// <param name="xlsData">sheetIndex, fejlecStart, colFrom, colTill, rowFrom, rowTill </param>
        /// <returns></returns>
        public static List<DataTable> FillDataFromXls(List<XlsData> xlsData)
        {
            // Asks for one file and reads one DataTable per XlsData entry, in list order.
            // Cancelling the dialog returns an empty list; any error shows a message box and
            // returns null.
            List<DataTable> dataTables = new List<DataTable>();
            string columnName= "",originalColumnName="";
            // These names are kept across all entries, so a name already used in an earlier table
            // also gets the suffix in a later one.
            List<string> usedColumnNames = new List<string>();
            try
            {
                string fileName="";
                if (!OpenExcelFile(out fileName)) return dataTables;
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
                {
                    for (int xdti = 0; xdti < xlsData.Count; xdti++)
                    {
                        // sheetIndex is a zero-based position among the sheets listed in the
                        // workbook.
                        Sheet sheet = document.WorkbookPart.Workbook.Sheets.Cast<Sheet>().ToList()[xlsData[xdti].sheetIndex];
                        Worksheet worksheet = (document.WorkbookPart.GetPartById(sheet.Id.Value) as WorksheetPart).Worksheet;

                        DataTable dt = new DataTable(xlsData[xdti].tableName);

                        List<string> fields = new List<string>();
                        // Rows and cells are taken by their position in these lists, not by
                        // RowIndex or reference, so fejlecSor 1 means the first row element even
                        // when the sheet's first row is numbered higher.
                        List<Row> rows = worksheet.GetFirstChild<SheetData>().Descendants<Row>().ToList();

                        Row row = rows[xlsData[xdti].fejlecSor-1];
                        List<Cell> cells = row.Cast<Cell>().ToList();

                        // colTill -1 takes every cell of the name row; colFrom 2 with colTill 4
                        // takes its cells 2, 3 and 4.
                        int colIndTill = (xlsData[xdti].colTill == -1) ? cells.Count : xlsData[xdti].colTill;
                        int rowIndTill = (xlsData[xdti].rowTill == -1) ? rows.Count : xlsData[xdti].rowTill;

                        for (int fi = xlsData[xdti].colFrom - 1; fi < colIndTill; fi++)
                        {
                            originalColumnName = GetValue(document, cells[fi]);
                            var columnColIndex = Regex.Replace(cells[fi].CellReference.ToString(), @"[\d]", string.Empty);

                            // A repeated name gets an underscore and its column letters: a second
                            // Total in column F becomes Total_F.
                            if (usedColumnNames.IndexOf(originalColumnName) > -1)
                                columnName = originalColumnName + string.Format("_{0}", columnColIndex);
                            else
                                columnName = originalColumnName;

                            dt.Columns.Add(columnName);
                            fields.Add(columnColIndex);
                            usedColumnNames.Add(columnName);
                        }
                        // Data rows run from position rowFrom - 1 up to rowTill - 1, or up to the
                        // last row when rowTill is -1.
                        for (int ri = xlsData[xdti].rowFrom - 1; ri < rowIndTill; ri++)
                        {
                            cells = rows[ri].Cast<Cell>().ToList();
                            
                            DataRow newRow = dt.NewRow();
                            for (int fir = 0, rii = xlsData[xdti].colFrom - 1; rii < colIndTill; rii++)
                            {
                                // The cells in a row are picked by their column letters, as the
                                // header's were, so a row that leaves out empty cells keeps its
                                // values in their columns. A column the row has no cell in gets
                                // empty text.
                                Cell dataCell = cells.FirstOrDefault(c => Regex.Replace(c.CellReference.ToString(), @"[\d]", string.Empty) == fields[fir]);
                                newRow[fir] = (dataCell == null) ? "" : GetValue(document, dataCell);
                                fir++;
                            }
                            // The row is kept only when at least one of its values is not empty
                            // text.
                            if (dt.Columns.Count > newRow.ItemArray.Where(x => x.Equals("")).ToList().Count)
                                dt.Rows.Add(newRow);
                        }

                        // Columns that are empty in every row are dropped from the right, stopping
                        // at the first column that holds a value; with no rows at all every column
                        // is dropped, since 0 empty values equal 0 rows.
                        for(int column=dt.Columns.Count-1;column >= 0; column--)
                        {
                            var ureskolcn = dt.AsEnumerable().Select(xrow => xrow.Field<string>(dt.Columns[column].ColumnName)).Where(x => x.Equals("")).ToList().Count;
                            if (ureskolcn == dt.Rows.Count) dt.Columns.Remove(dt.Columns[column].ColumnName);
                            else
                                break; 
                        }

                        // The first column's values become the column names and each other column
                        // becomes one row. Example: rows (Name, A, B) and (Qty, 1, 2) give columns
                        // Name and Qty with rows (A, 1) and (B, 2). A repeated first-column value
                        // makes Columns.Add throw, which ends in the message box.
                        if (xlsData[xdti].rotate)
                        {
                            DataTable dT = dt;
                            dt = new DataTable(dT.TableName);

                            for(int ri=0;ri<dT.Rows.Count;ri++)
                            {
                                dt.Columns.Add(dT.Rows[ri][0].ToString());
                            }

                            for (int ci = 1; ci < dT.Columns.Count; ci++)
                            {
                                DataRow newRow = dt.NewRow();
                                for (int ri = 0; ri < dT.Rows.Count; ri++)
                                {
                                    newRow[ri] = dT.Rows[ri][ci];
                                }
                                dt.Rows.Add(newRow);
                            }
                        }

                        dataTables.Add(dt);

                    }
                    return dataTables;

                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }

        }


        /// <summary>
        /// Reads the first sheet like FillDataFromXls with gap filling always on, and also returns
        /// the texts of the name row in order. That list keeps empty text where the DataTable gave
        /// the column a default name.
        /// </summary>
        public static Tuple<DataTable,List<string>> FillTwoDataFromXls(string xlsPath, decimal xfejlecsor = 1m)
        {
            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(xlsPath, false))
                {
                    Sheet sheet = document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
                    Worksheet worksheet = (document.WorkbookPart.GetPartById(sheet.Id.Value) as WorksheetPart).Worksheet;


                    IEnumerable<Row> rows = worksheet.GetFirstChild<SheetData>().Descendants<Row>();

                    DataTable dt = new DataTable();
                    List<string> fields = new List<string>();
                    List<string> fields2 = new List<string>();

                    foreach (Row row in rows)
                    {
                        if (row.RowIndex == xfejlecsor)
                        {
                            //this will also include your header row...
                            foreach (Cell cell in row.Descendants<Cell>())
                            {
                                dt.Columns.Add(GetValue(document, cell));
                                fields.Add(Regex.Replace(cell.CellReference.ToString(), @"[\d]", string.Empty));
                                fields2.Add(GetValue(document, cell));
                            }
                        }
                        else
                        {
                            if ((row.InnerText != string.Empty) && (row.RowIndex > xfejlecsor + 2) && (row.RowIndex.Value < 38))
                            {
                                //
                                // Insert the new row in to the table
                                //
                                dt.Rows.Add();

                                int fi = 0;
                                foreach (Cell cell in row.Descendants<Cell>())
                                {
                                    // The expected reference is the column letters from the
                                    // header plus the row's own number, so empty rows between the
                                    // data rows do not matter. The filter in the condition above
                                    // keeps only rows numbered from header + 3 up to 37.
                                    while (fields[fi] + row.RowIndex.Value.ToString() != cell.CellReference)
                                    {
                                        dt.Rows[dt.Rows.Count - 1][fi] = "";
                                        fi++;
                                    }
                                    
                                    dt.Rows[dt.Rows.Count - 1][fi] = GetValue(document, cell);
                                    fi++;
                                }
                            }
                        }
                    }

                    return System.Tuple.Create(dt, fields2);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }

        }
    }


}

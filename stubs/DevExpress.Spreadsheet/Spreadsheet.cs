// Replacement for the spreadsheet library that ExcelDevexHelper, InsuranceSheetWriter and
// BERxlsDevex call (namespace DevExpress.Spreadsheet), which no registry serves: only the members
// they use, handing the work on to ClosedXML. Rows and columns are zero-based here; widths and
// heights are in 1/300 inch, widths in characters where the name says so.
using System;
using System.Data;
using System.Drawing;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Xlsx }
    public enum SpreadsheetFontStyle { Regular, Bold }
    public enum BorderLineStyle { None, Thin }
    public enum SpreadsheetHorizontalAlignment { Center }
    public enum SpreadsheetVerticalAlignment { Center }

    public class Workbook : IDisposable
    {
        internal XLWorkbook Book = new XLWorkbook();

        /// <summary>
        /// A new workbook gets one sheet named Munka1, where DevExpress names its first sheet
        /// Sheet1.
        /// </summary>
        public Workbook() { Book.AddWorksheet("Munka1"); }

        public WorksheetCollection Worksheets => new WorksheetCollection(this);

        public void LoadDocument(string fileName)
        {
            Book.Dispose();
            Book = new XLWorkbook(fileName);
        }

        /// <summary>
        /// The format argument is ignored because ClosedXML's SaveAs always writes xlsx, whereas
        /// DevExpress saves in the format it is given.
        /// </summary>
        public void SaveDocument(string fileName, DocumentFormat format) => Book.SaveAs(fileName);

        public void Dispose() => Book.Dispose();
    }

    public class WorksheetCollection
    {
        readonly Workbook wb;
        internal WorksheetCollection(Workbook wb) { this.wb = wb; }

        public Worksheet this[int index] => new Worksheet(wb.Book.Worksheet(index + 1));
        public int Count => wb.Book.Worksheets.Count;
        public bool Contains(string name) => wb.Book.Worksheets.Contains(name);
        public Worksheet Add(string name) => new Worksheet(wb.Book.AddWorksheet(name));

        /// <summary>A new sheet with a free "MunkaN" name at the given position.</summary>
        public Worksheet Insert(int index)
        {
            int n = Count + 1;
            while (Contains("Munka" + n)) n++;
            return new Worksheet(wb.Book.AddWorksheet("Munka" + n, index + 1));
        }
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet Ws;
        internal Worksheet(IXLWorksheet ws) { Ws = ws; }

        public string Name { get => Ws.Name; set => Ws.Name = value; }
        public RangeProvider Range => new RangeProvider(Ws);
        public CellCollection Cells => new CellCollection(Ws);
        public ColumnCollection Columns => new ColumnCollection(Ws);
        public RowCollection Rows => new RowCollection(Ws);

        public void MergeCells(CellRange range) => range.R.Merge();

        /// <summary>Freezes rows 0..row and columns 0..column.</summary>
        public void FreezePanes(int row, int column) => Ws.SheetView.Freeze(row + 1, column + 1);

        /// <summary>The table's column names (when asked) and values, from the given cell on.</summary>
        public void Import(DataTable table, bool addColumnNames, int firstRow, int firstColumn)
        {
            int r = firstRow + 1;
            if (addColumnNames)
            {
                for (int c = 0; c < table.Columns.Count; c++) Ws.Cell(r, firstColumn + c + 1).SetValue(table.Columns[c].ColumnName);
                r++;
            }
            foreach (DataRow row in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    var cell = Ws.Cell(r, firstColumn + c + 1);
                    if (row[c] is string s) cell.SetValue(s);
                    else if (row[c] != DBNull.Value) cell.Value = row[c];
                }
                r++;
            }
        }
    }

    public class RangeProvider
    {
        readonly IXLWorksheet ws;
        internal RangeProvider(IXLWorksheet ws) { this.ws = ws; }
        public CellRange this[string reference] => new CellRange(ws.Range(reference));
        public CellRange FromLTRB(int left, int top, int right, int bottom) => new CellRange(ws.Range(top + 1, left + 1, bottom + 1, right + 1));
    }

    public class CellCollection
    {
        readonly IXLWorksheet ws;
        internal CellCollection(IXLWorksheet ws) { this.ws = ws; }
        public Cell this[string reference] => new Cell(ws.Cell(reference));
        public Cell this[int row, int column] => new Cell(ws.Cell(row + 1, column + 1));
    }

    public class ColumnCollection
    {
        readonly IXLWorksheet ws;
        internal ColumnCollection(IXLWorksheet ws) { this.ws = ws; }
        public Column this[int index] => new Column(ws.Column(index + 1));
        public Column this[string letters] => new Column(ws.Column(letters));
    }

    public class RowCollection
    {
        readonly IXLWorksheet ws;
        internal RowCollection(IXLWorksheet ws) { this.ws = ws; }
        public Row this[int index] => new Row(ws.Row(index + 1));
        /// <summary>By the row's number as shown, "1" being the first.</summary>
        public Row this[string number] => new Row(ws.Row(int.Parse(number)));
    }

    public class Column
    {
        readonly IXLColumn col;
        internal Column(IXLColumn col) { this.col = col; }
        public string Heading => col.ColumnLetter();
        public double WidthInCharacters { set => col.Width = value; }
        /// <summary>
        /// Converts 1/300-inch units to characters by assuming 96 dpi and 7 pixels per character,
        /// for example 700 → 224 px → 32 characters. DevExpress applies the unit directly, so
        /// widths here are approximate.
        /// </summary>
        public double Width { set => col.Width = value * 96 / 300 / 7; }
    }

    public class Row
    {
        readonly IXLRow row;
        internal Row(IXLRow row) { this.row = row; }
        public double Height { set => row.Height = value * 72 / 300; }
        /// <summary>Inserts an empty row here, moving this row and those below it down.</summary>
        public void Insert() => row.InsertRowsAbove(1);
    }

    public class Formatting
    {
        internal readonly IXLRange R;
        internal Formatting(IXLRange r) { R = r; }
        public SpreadsheetFont Font => new SpreadsheetFont(R.Style.Font);
        public Fill Fill => new Fill(R.Style.Fill);
        public Alignment Alignment => new Alignment(R.Style.Alignment);
        public string NumberFormat { set => R.Style.NumberFormat.Format = value; }
    }

    public class CellRange : Formatting
    {
        internal CellRange(IXLRange r) : base(r) { }
        public Borders Borders => new Borders(R.Style.Border);
        public Formatting BeginUpdateFormatting() => this;
        /// <summary>
        /// Does nothing, because BeginUpdateFormatting returns the range itself and each setting
        /// applies at once. In DevExpress, changes made through the returned Formatting take effect
        /// when EndUpdateFormatting is called.
        /// </summary>
        public void EndUpdateFormatting(Formatting formatting) { }
    }

    public class Cell : CellRange
    {
        readonly IXLCell cell;
        internal Cell(IXLCell cell) : base(cell.AsRange()) { this.cell = cell; }

        public CellValue Value
        {
            get => new CellValue(cell.Value);
            set { if (value.V is string s) cell.SetValue(s); else cell.Value = value.V; }
        }

        public string Formula { set => cell.FormulaA1 = value.TrimStart('=', ' '); }
    }

    public class CellValue
    {
        internal readonly object V;
        internal CellValue(object v) { V = v; }
        public static implicit operator CellValue(string s) => new CellValue(s);
        public static implicit operator CellValue(int i) => new CellValue(i);
        public override string ToString() => Convert.ToString(V);
    }

    public class SpreadsheetFont
    {
        readonly IXLFont f;
        internal SpreadsheetFont(IXLFont f) { this.f = f; }
        public SpreadsheetFontStyle FontStyle { set => f.Bold = value == SpreadsheetFontStyle.Bold; }
        public double Size { set => f.FontSize = value; }
        public Color Color { set => f.FontColor = XLColor.FromColor(value); }
    }

    public class Fill
    {
        readonly IXLFill f;
        internal Fill(IXLFill f) { this.f = f; }
        public Color BackgroundColor { set => f.BackgroundColor = XLColor.FromColor(value); }
    }

    public class Alignment
    {
        readonly IXLAlignment a;
        internal Alignment(IXLAlignment a) { this.a = a; }
        public SpreadsheetHorizontalAlignment Horizontal { set => a.Horizontal = XLAlignmentHorizontalValues.Center; }
        public SpreadsheetVerticalAlignment Vertical { set => a.Vertical = XLAlignmentVerticalValues.Center; }
        public bool WrapText { set => a.WrapText = value; }
    }

    public class Borders
    {
        readonly IXLBorder b;
        internal Borders(IXLBorder b) { this.b = b; }
        public void SetAllBorders(Color color, BorderLineStyle style)
        {
            var s = style == BorderLineStyle.Thin ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;
            b.OutsideBorder = s;
            b.InsideBorder = s;
            b.OutsideBorderColor = b.InsideBorderColor = XLColor.FromColor(color);
        }
    }
}

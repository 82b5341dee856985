/*
 * Applies accident-register formatting to an existing .xlsx workbook opened for editing, working
 * on the named sheet or, if no name is given, the first sheet. It appends four cell formats to the
 * workbook stylesheet and assigns them to every cell: the first row gets the header format, and
 * other rows are styled by the cell's position in the row. It then inserts a title row and a label
 * row above the original first row, merges ranges, sets column widths, and sets page setup, header
 * and footer. It also repeats rows 1–3 as print titles. It returns 1 on success and -1 if no sheet
 * matches or any exception is thrown.
 */
using GlobalVars;
using System;
using System.Data;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DocumentFormat.OpenXml.VariantTypes;
using System.Collections;

namespace ExcelHelper
{
	public partial class TBExcelFormaz : MarshalByRefObject
	{
		/*
		 * #########################################################################################
		 * Balesetijegyzék esetén a fejlécből létrehozott cella formázások
		 * #########################################################################################
		 */
		public static int TPBalesetiJegyzekFejlec(string fnev, string cegnev, string ev, string workSheetName = "")
		{
			// Every exception inside this block is caught below and turned into -1, so callers
			// only ever get 1 or -1.
			try
			{
				// spreadsheetDocument objektum megnyitása, hogy szerkesztjük
				using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument spreadsheetDocument = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(fnev, true))
				{
					// keresés a megfelelő sheet-ekre
					IEnumerable<DocumentFormat.OpenXml.Spreadsheet.Sheet> sheets;
					// An empty name selects all sheets, but only the first of them is processed
					// below.
					if (workSheetName != "")
						sheets = spreadsheetDocument.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == workSheetName);
					else
						sheets = spreadsheetDocument.WorkbookPart.Workbook.Descendants<Sheet>();

					// van ilyen sheetünk?
					if (sheets.Count() == 0)
						return -1;

					WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
					// The sheet's Id is a relationship id, which resolves to the worksheet part
					// holding the rows.
					WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheets.First().Id);

					Worksheet worksheet = worksheetPart.Worksheet;

					SheetData? sheetData = worksheet.GetFirstChild<SheetData>();

					WorkbookStylesPart workbookStylesPart1 = spreadsheetDocument.WorkbookPart.WorkbookStylesPart;
					Stylesheet stylesheet1 = new Stylesheet();

					#region Set up Workbook format

					OpenXmlWriterHelper openXmlWriter = new OpenXmlWriterHelper();

					// This runs before CellFormats is read, so the formats below are appended to
					// whatever stylesheet this call leaves in the styles part.
					openXmlWriter.SaveCustomStylesheet(workbookPart);
					CellFormats? cellFormats = workbookPart.WorkbookStylesPart.Stylesheet.CellFormats;

					// fejléc cellák stílusa
					CellFormat cellFormat7 = new CellFormat(
						new Alignment()
						{
							WrapText = true,
							Horizontal = HorizontalAlignmentValues.Center,
							Vertical = VerticalAlignmentValues.Center
						}
					)
					{
						// FontId and BorderId are zero-based indexes into the stylesheet's Fonts
						// and Borders lists, so 1 points at the second entry of each.
						NumberFormatId = 0,
						FontId = 1,
						FillId = 0,
						ApplyFill = true,
						BorderId = 1,
						FormatId = 0
					};
					cellFormats.Append(cellFormat7);
					cellFormats.Count = (uint)cellFormats.ChildElements.Count;
					// A cell's StyleIndex is the position of its format in CellFormats, so the new
					// format's index is the last position; for example, if 4 formats existed,
					// Count becomes 5 and the index is 4.
					var cellFormat7index = cellFormats.ChildElements.Count - 1;

					// id oszlop stílusa
					CellFormat cellFormat8 = new CellFormat(
						new Alignment()
						{
							Horizontal = HorizontalAlignmentValues.Right,
							Vertical = VerticalAlignmentValues.Center
						}
					)
					{
						NumberFormatId = 0,
						FontId = 0,
						FillId = 0,
						ApplyFill = true,
						BorderId = 1,
						FormatId = 0
					};
					cellFormats.Append(cellFormat8);
					cellFormats.Count = (uint)cellFormats.ChildElements.Count;
					// The same append pattern is used here, so each new index is one higher than
					// the previous one.
					var cellFormat8index = cellFormats.ChildElements.Count - 1;

					// középre igazított oszlopok stílusa
					CellFormat cellFormat9 = new CellFormat(
						new Alignment()
						{
							Horizontal = HorizontalAlignmentValues.Center,
							Vertical = VerticalAlignmentValues.Center
						}
					)
					{
						NumberFormatId = 0,
						FontId = 0,
						FillId = 0,
						ApplyFill = true,
						BorderId = 1,
						FormatId = 0
					};
					cellFormats.Append(cellFormat9);
					cellFormats.Count = (uint)cellFormats.ChildElements.Count;
					var cellFormat9index = cellFormats.ChildElements.Count - 1;

					// többi oszlop stílusa (sortöréssel)
					CellFormat cellFormat10 = new CellFormat(
						new Alignment()
						{
							WrapText = true,
							Vertical = VerticalAlignmentValues.Center
						}
					)
					{
						NumberFormatId = 0,
						FontId = 0,
						FillId = 0,
						ApplyFill = true,
						BorderId = 1,
						FormatId = 0
					};
					cellFormats.Append(cellFormat10);
					cellFormats.Count = (uint)cellFormats.ChildElements.Count;
					var cellFormat10index = cellFormats.ChildElements.Count - 1;

					// stíluslap mentése
					workbookPart.WorkbookStylesPart.Stylesheet.Save();

					#endregion Setup

					#region Celláknak stílus adása

					// végigmegyünk minden sorban és cellában
					int sorindex = 0;
					// sorindex counts rows in document order, so only the first existing row gets
					// the header format.
					foreach (DocumentFormat.OpenXml.Spreadsheet.Row row in sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>())
					{
						int cellindex = 0;
						// cellindex counts the Cell elements actually present, not column letters,
						// so a row with an omitted cell shifts every later position.
						foreach (Cell excelcell in row.Descendants<Cell>())
						{
							// fejléc sor
							if (sorindex == 0)
							{
								// The header format applies to every cell of the first row,
								// whatever its position.
								excelcell.StyleIndex = (uint)cellFormat7index;
								continue;
							}

							// Position 7 is the eighth cell in the row.
							if (cellindex == 7)     // id oszlop
							{
								excelcell.StyleIndex = (uint)cellFormat8index;
							}
							else if ((cellindex == 0) || (cellindex == 2) || (cellindex == 4) || (cellindex == 5)) // alapértelmezett eset
							{
								// Positions 0, 2, 4 and 5 are centred without wrapping; every
								// other position except 7 wraps text.
								excelcell.StyleIndex = (uint)cellFormat9index;
							}
							else // kivételek
							{
								excelcell.StyleIndex = (uint)cellFormat10index;
							}

							cellindex += 1;
						}

						sorindex += 1;
					}

					#endregion

					#region A fejléc innentől következik

					// Új sorok beszúrása az eredeti fejléc elé: címsor és az egyesített E2:G2 cella

					DocumentFormat.OpenXml.Spreadsheet.Row newRow1 = new DocumentFormat.OpenXml.Spreadsheet.Row();
					// Style indexes 4 and 5 used in these new cells refer to formats already in
					// the stylesheet, not to the four appended above.
					Cell cellE2 = new Cell() { CellReference = "E2" };
					cellE2.CellValue = new CellValue("Baleseti keresőképtelenség");
					cellE2.DataType = new EnumValue<CellValues>(CellValues.String);
					cellE2.StyleIndex = 4;
					newRow1.Append(new OpenXmlElement[] { cellE2 });

					Cell cellF2 = new Cell() { CellReference = "F2" };
					// F2 and G2 are empty but still get the style, so borders and fill cover the
					// whole E2:G2 merge.
					cellF2.CellValue = new CellValue("");
					cellF2.DataType = CellValues.String;
					cellF2.StyleIndex = 4;
					newRow1.Append(new OpenXmlElement[] { cellF2 });

					Cell cellG2 = new Cell() { CellReference = "G2" };
					cellG2.CellValue = new CellValue("");
					cellG2.DataType = CellValues.String;
					cellG2.StyleIndex = 4;
					newRow1.Append(new OpenXmlElement[] { cellG2 });

					// Az első sor
					Cell excelcellA1 = new Cell() { CellReference = "A1" };
					// The year is appended after a space, for example "Baleseti jegyzék 2023" when
					// ev is "2023".
					excelcellA1.CellValue = new CellValue("Baleseti jegyzék " + ev);
					excelcellA1.DataType = CellValues.String;
					excelcellA1.StyleIndex = 5;

					DocumentFormat.OpenXml.Spreadsheet.Row newRow_anchor = new DocumentFormat.OpenXml.Spreadsheet.Row();
					newRow_anchor.Append(new OpenXmlElement[] { excelcellA1 });

					// az új sorok beszúrása az eredeti első sor elé
					DocumentFormat.OpenXml.Spreadsheet.Row anchor = sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>().ElementAt(0);
					if (anchor != null)
					{
						// The title row goes in first and the label row directly after it, so the
						// original header row ends up third.
						sheetData.InsertBefore(newRow_anchor, anchor);
						sheetData.InsertAfter(newRow1, newRow_anchor);

						// "Baleseti jegyzék" sor
						// S1 sor egyesítése
						MergeCells mergedCells1 = new MergeCells();
						// A1:I1 spans nine columns, the same nine that get widths below.
						mergedCells1.Append(new OpenXmlElement[] { new MergeCell() { Reference = "A1:I1" } });

						// S2 sor első fele
						mergedCells1.Append(new OpenXmlElement[] { new MergeCell() { Reference = "E2:G2" } });

						// The merge list is placed directly after SheetData, where the spreadsheet
						// schema expects mergeCells.
						worksheet.InsertAfter(mergedCells1, worksheet.Elements<SheetData>().First());
					}

					#region Oszlopszélesség állítása

					var tmp_columns = worksheet.GetFirstChild<Columns>();
					var needToInsertColumns = false;
					// An existing Columns element is reused and extended; only a newly created one
					// has to be inserted.
					if (tmp_columns == null)
					{
						tmp_columns = new Columns();
						needToInsertColumns = true;
					}

					// Columns 5 and 6 share one entry through Min=5, Max=6.
					tmp_columns.Append(new OpenXmlElement[]
									{
									new Column() { Min=1, Max=1, Width=10, CustomWidth=true},
									new Column() { Min=2, Max=2, Width=20, CustomWidth=true},
									new Column() { Min=3, Max=3, Width=11, CustomWidth=true},
									new Column() { Min=4, Max=4, Width=25, CustomWidth=true},
									new Column() { Min=5, Max=6, Width=11, CustomWidth=true},
									new Column() { Min=7, Max=7, Width=6, CustomWidth=true},
									new Column() { Min=8, Max=8, Width=11, CustomWidth=true},
									new Column() { Min=9, Max=9, Width=35, CustomWidth=true}
									});

					if (needToInsertColumns)
						worksheet.InsertAt(tmp_columns, 0);

					#endregion oszlopszélesség


					#region Oldalbeállítások - minden beállítást itt végzünk 

					// Oldalbeállítások 
					PageSetup pageSetup = worksheet.Descendants<PageSetup>().FirstOrDefault();
					// Page setup is added only when none exists; an existing PageSetup is left
					// unchanged.
					if (pageSetup == null)
					{
						worksheet.SheetProperties = new SheetProperties(new PageSetupProperties());
						worksheet.SheetProperties.PageSetupProperties.FitToPage = BooleanValue.FromBoolean(true);

						// With FitToPage on, FitToWidth 1 and FitToHeight 500 scale the sheet to
						// one page wide and up to 500 pages tall.
						pageSetup = new PageSetup()
						{
							Orientation = OrientationValues.Landscape,
							FitToWidth = 1,
							FitToHeight = 500,
						};

						worksheet.AppendChild(pageSetup);
					}


					// header footer beállítása
					string date = DateTime.Now.ToString();

					// The header and footer are written only when the sheet has none, so existing
					// ones are kept.
					HeaderFooter? hfg = worksheet.Descendants<HeaderFooter>().FirstOrDefault();
					if (hfg == null)
					{
						hfg = new HeaderFooter();
						worksheet.AppendChild(hfg);
						// &L, &C and &R select the left, centre and right sections, the quoted
						// part sets the font, and &P inserts the page number. The date uses the
						// current culture's format.
						hfg.OddFooter = new OddFooter(@"&L&""Times New Roman,Bold""OEP KPE 270&R&""Times New Roman,Regular""Készült: " + date + " a Minta Informatika Kft. programjával.");
						hfg.OddHeader = new OddHeader(@"&C&""Times New Roman,Regular""" + cegnev + @"&R&""Times New Roman,Regular"" &P. oldal");
					}

					// set the print titles
					DefinedName tp = new DefinedName
					{
						Name = "_xlnm.Print_Titles",
						LocalSheetId = 0
					};


					// The reference is fixed to the sheet named 'Baleseti jegyzék', and
					// LocalSheetId 0 scopes the name to the first sheet in workbook order.
					tp.Text = "'Baleseti jegyzék'!$1:$3";


					// The container is created only if missing, so existing defined names are kept
					// and this one is added to them.
					if (spreadsheetDocument.WorkbookPart.Workbook.DefinedNames == null)
						spreadsheetDocument.WorkbookPart.Workbook.Append(new DefinedNames());

					spreadsheetDocument.WorkbookPart.Workbook.DefinedNames.Append(tp);



					// mentés
					worksheet.Save();

					#endregion oldalbeállítások

					#endregion
				}
			}
			catch
			{
				// This is the same -1 as when no sheet matches, so callers cannot tell the two
				// failures apart.
				return -1;
			}

			// Disposing the document at the end of the using block writes the edited package back
			// to the file before 1 is returned.
			return 1;
		}
	}
}

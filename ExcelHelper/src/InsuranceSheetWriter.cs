/*
 * Builds the employer sheet of an xlsx report about social-insurance benefits paid out, and adds
 * warning lines to a workbook that must already exist at the given path. TPhaviCeges loads that
 * file and puts a new sheet at the front. It fills the sheet from the first row of a header
 * DataTable: identification, registered address, insured headcount and a table of benefit amounts
 * with collected, correction and total columns. The two header-message methods each load the same
 * file, push the first sheet's content down one row and write a red warning into the freed top
 * row. Every method opens, edits and saves the file on its own, so changes pass between calls only
 * through the saved file. Every method catches any exception and reports it through the returned
 * Result instead of throwing.
 */
using Classes;
using DevExpress.Spreadsheet;
using System;
using System.Data;

namespace ExcelHelper
{
    /// <summary>
    /// Holds only static methods and no fields. The workbook file on disk is the only thing shared
    /// between calls.
    /// </summary>
    public class InsuranceSheetWriter
    {
        /// <summary>
        /// Adds and fills the employer sheet. It reads only dtFej.Rows[0], and ev and ho go
        /// straight into the period text. All steps run inside one try, and the save is the last
        /// statement in the using block. So a failure such as an empty dtFej (Rows[0] throws), a
        /// missing column, or an amount field that is DBNull or not a boxed int (the (int) unboxing
        /// throws) leaves the file on disk as it was. The method then returns succes false with the
        /// exception text in msg.
        /// </summary>
        public static Result TPhaviCeges(string exceloutFilePath, DataTable dtFej, int ev, int ho)
        {
            // r starts as a failure. succes becomes true only after SaveDocument has returned.
            Result r = new Result(false);

            try
            {
                // The Workbook is disposed when this block ends, whether the save finished or an
                // exception left the block early.
                using (Workbook workbook = new Workbook())
                {
                    // The file must already exist. A missing or unreadable path throws here and
                    // goes to the catch with nothing written.
                    workbook.LoadDocument(exceloutFilePath);
                    // Inserting at index 0 makes the new sheet the first tab and moves the
                    // existing sheets one place to the right. Worksheets[0] on the next line is
                    // therefore the new sheet, not the one that was first before.
                    workbook.Worksheets.Insert(0);
                    Worksheet worksheet = workbook.Worksheets[0];
                    worksheet.Name = "Foglalkoztató adatai";

                    // Layout pattern used throughout: a bold label goes into the left cell of a
                    // span, and the span is then merged so the label shows across it. The value
                    // goes into the first cell of the span that follows, merged the same way.
                    worksheet.Cells["B1"].Value = "Elszámolási időszak:";
                    
                    worksheet.Cells["B1"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["B1:E1"]);


                    // ev and ho are written with plain ToString, with no padding or range check.
                    // So ho = 3 shows as "3. hó", and a value outside 1 to 12 is written as given.
                    worksheet.Cells["F1"].Value = ev.ToString() + ". év " + ho.ToString() + ". hó";
                    worksheet.MergeCells(worksheet.Range["F1:G1"]);


                    worksheet.Cells["I1"].Value = "XML készítés dátuma:";
                    worksheet.Cells["I1"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["I1:K1"]);


                    // Both dates are copied as text through ToString, so the cell holds the string
                    // form of whatever the column holds. A DBNull gives an empty cell.
                    worksheet.Cells["L1"].Value = dtFej.Rows[0]["BejelentesDatuma"].ToString();
                    worksheet.MergeCells(worksheet.Range["L1:M1"]);


                    worksheet.Cells["I2"].Value = "Gyűjtés dátuma:";
                    worksheet.Cells["I2"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["I2:K2"]);


                    worksheet.Cells["L2"].Value = dtFej.Rows[0]["GyujtesDatuma"].ToString();
                    worksheet.MergeCells(worksheet.Range["L2:M2"]);


                    worksheet.Cells["B4"].Value = "1. FOGLALKOZTATÓ AZONOSÍTÁSÁHOZ SZÜKSÉGES ADATOK";
                    worksheet.Cells["B4"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["B4"].Font.Size = 13;
                    worksheet.Cells["B4"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    // Section headings are merged across B to M and centred, so they span the
                    // whole table width used below.
                    worksheet.MergeCells(worksheet.Range["B4:M4"]);

                    worksheet.Cells["B6"].Value = "Foglalkoztató adószáma:";
                    worksheet.Cells["B6"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["B6:E6"]);

                    // The tax number and name are written as text via ToString, so they are shown
                    // as the string form of the column value and not as numbers.
                    worksheet.Cells["F6"].Value = dtFej.Rows[0]["CAdosz"].ToString();
                    worksheet.MergeCells(worksheet.Range["F6:M6"]);


                    worksheet.Cells["B7"].Value = "Foglalkoztató neve:";
                    worksheet.Cells["B7"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["B7:E7"]);

                    worksheet.Cells["F7"].Value = dtFej.Rows[0]["Cegneve"].ToString();
                    worksheet.MergeCells(worksheet.Range["F7:M7"]);

                    // A8 is centred vertically as well as horizontally so that, once merged over
                    // the four address rows, the label sits in their middle.
                    worksheet.Cells["A8"].Value = "1.2.";
                    worksheet.Cells["A8"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["A8"].Font.Size = 13;
                    worksheet.Cells["A8"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    worksheet.Cells["A8"].Alignment.Vertical = SpreadsheetVerticalAlignment.Center;

                    worksheet.Cells["B8"].Value = "Foglalkoztató székhelye:";
                    worksheet.Cells["B8"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["B8"].Font.Size = 13;
                    worksheet.MergeCells(worksheet.Range["B8:M8"]);

                    worksheet.Cells["B9"].Value = "Ország:";
                    worksheet.Cells["B9"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["C9"].Value = dtFej.Rows[0]["COrszag"].ToString();
                    // DBNull.ToString() returns an empty string, so a missing country and an empty
                    // country both reach this branch, and the cell is shaded LightCoral. The same
                    // check follows for the postal code, town, street name, street type and house
                    // number.
                    if (dtFej.Rows[0]["COrszag"].ToString() == String.Empty)
                        worksheet.Cells["C9"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["C9:D9"]);
                    
                    worksheet.Cells["E9"].Value = "Irányítószám:";
                    worksheet.Cells["E9"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["E9:F9"]);
                    worksheet.Cells["G9"].Value = dtFej.Rows[0]["CIrsz"].ToString();
                    if (dtFej.Rows[0]["CIrsz"].ToString() == String.Empty)
                        worksheet.Cells["G9"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["G9:H9"]);

                    worksheet.Cells["I9"].Value = "Település:";
                    worksheet.Cells["I9"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["I9:J9"]);
                    worksheet.Cells["K9"].Value = dtFej.Rows[0]["CHely"].ToString();
                    if (dtFej.Rows[0]["CHely"].ToString() == String.Empty)
                        worksheet.Cells["K9"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["K9:M9"]);

                    worksheet.Cells["B10"].Value = "Közterület neve:";
                    worksheet.Cells["B10"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["B10:D10"]);
                    worksheet.Cells["E10"].Value = dtFej.Rows[0]["CUtca"].ToString();
                    if (dtFej.Rows[0]["CUtca"].ToString() == String.Empty)
                        worksheet.Cells["E10"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["E10:J10"]);

                    worksheet.Cells["K10"].Value = "Jellege:";
                    worksheet.Cells["K10"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["L10"].Value = dtFej.Rows[0]["CKozterJelleg"].ToString();
                    if (dtFej.Rows[0]["CKozterJelleg"].ToString() == String.Empty)
                        worksheet.Cells["L10"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["L10:M10"]);

                    worksheet.Cells["B11"].Value = "Házszám:";
                    worksheet.Cells["B11"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["C11"].Value = dtFej.Rows[0]["CHazszam"].ToString();
                    if (dtFej.Rows[0]["CHazszam"].ToString() == String.Empty)
                        worksheet.Cells["C11"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                    worksheet.MergeCells(worksheet.Range["C11:D11"]);
                    worksheet.Cells["E11"].Value = "Épület:";
                    worksheet.Cells["E11"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["G11"].Value = "Lépcsőház:";
                    worksheet.Cells["G11"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["G11:H11"]);
                    // The values in I11 and L11 are written without the empty check, so blanks
                    // there are not highlighted. The Épület label in E11 gets no value cell.
                    worksheet.Cells["I11"].Value = dtFej.Rows[0]["CLph"].ToString();
                    worksheet.Cells["J11"].Value = "Emelet / Ajtó:";
                    worksheet.Cells["J11"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["J11:K11"]);
                    worksheet.Cells["L11"].Value = dtFej.Rows[0]["CEmAjt"].ToString();
                    worksheet.MergeCells(worksheet.Range["L11:M11"]);


                    // Column A is merged down the seat rows 8 to 11, so the "1.2." label in A8,
                    // the top-left cell the library keeps when merging, shows beside them.
                    worksheet.MergeCells(worksheet.Range["A8:A11"]);

                    //Célzó területek határolása
                    CellRange range = worksheet.Range["A6:M11"];
                    // Sets a thin black border on every cell edge in A6:M11, framing the whole
                    // identification and address block, including the label column A.
                    range.Borders.SetAllBorders(System.Drawing.Color.Black, BorderLineStyle.Thin);

                    worksheet.Cells["B13"].Value = "2. ADATSZOLGÁLTATÁSRA VONATKOZÓ RÉSZLETEK";
                    worksheet.Cells["B13"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["B13"].Font.Size = 13;
                    worksheet.Cells["B13"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    worksheet.MergeCells(worksheet.Range["B13:M13"]);

                    // Unlike the "1.2." label, "2.2." is not enlarged or bold and is not merged
                    // with the rows below it.
                    worksheet.Cells["A15"].Value = "2.2.";
                    worksheet.Cells["A15"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    worksheet.Cells["A15"].Alignment.Vertical = SpreadsheetVerticalAlignment.Center;

                    worksheet.Cells["B15"].Value = "Kifizetőhelyet fenntartó foglalkoztatónál foglalkoztatott biztosítottak létszáma";
                    worksheet.Cells["B15"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B15:J15"]);

                    // The headcount is unboxed straight to int, so the column must hold an Int32.
                    // A long, a decimal or a DBNull throws and aborts the whole sheet before
                    // anything is saved.
                    worksheet.Cells["K15"].Value = (int)dtFej.Rows[0]["MAKTotalInsuredEmployees"];
                    worksheet.Cells["K15"].Alignment.Vertical = SpreadsheetVerticalAlignment.Center;

                    //Célzó területek határolása
                    range = worksheet.Range["A15:M15"];
                    range.Borders.SetAllBorders(System.Drawing.Color.Black, BorderLineStyle.Thin);

                    worksheet.Cells["B17"].Value = "2.3. A társadalombiztosítási kifizetőhely által folyósított ellátások";
                    worksheet.Cells["B17"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["B17"].Font.Size = 13;
                    worksheet.Cells["B17"].Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    worksheet.MergeCells(worksheet.Range["B17:M17"]);

                    //Fejléc:
                    worksheet.Cells["K19"].Value = "Gyűjtött";
                    // The three column headings sit over K, L and M: the collected amount, its
                    // correction and their total, which rows 20 to 31 fill below.
                    worksheet.Cells["K19"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["L19"].Value = "Korekció";
                    worksheet.Cells["L19"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["M19"].Value = "Összesen";
                    worksheet.Cells["M19"].Font.FontStyle = SpreadsheetFontStyle.Bold;

                    //Célzó területek határolása
                    range = worksheet.Range["K19:M19"];
                    range.Borders.SetAllBorders(System.Drawing.Color.Black, BorderLineStyle.Thin);

                    //2.3.1.
                    worksheet.Cells["A20"].Value = "2.3.1.";
                    worksheet.Cells["B20"].Value = "Csecsemőgondozási díj";
                    worksheet.MergeCells(worksheet.Range["B20:J20"]);
                    // Rows 20 to 31 all have the same shape. K gets the MAKTotal column and L the
                    // matching KorrTotal column, both unboxed to int and given the same number
                    // format, and M gets a SUM formula over the two. Adding a benefit row means
                    // repeating all these steps and moving the border and alignment ranges further
                    // down.
                    worksheet.Cells["K20"].Value = (int)dtFej.Rows[0]["MAKTotalCSED"];
                    worksheet.Cells["K20"].NumberFormat = "#0,#";
                    worksheet.Cells["L20"].Value = (int)dtFej.Rows[0]["KorrTotalCSED"];
                    worksheet.Cells["L20"].NumberFormat = "#0,#";

                    // M holds a formula, not a computed value, so the sheet recalculates when a
                    // user edits K or L. For example, K20 = 120000 and L20 = -5000 show 115000 in
                    // M20.
                    worksheet.Cells["M20"].Formula = "=SUM(K20:L20)";
                    worksheet.Cells["M20"].NumberFormat = "#0,#";

                    //2.3.2.
                    worksheet.Cells["A21"].Value = "2.3.2.";
                    worksheet.Cells["B21"].Value = "Gyermekgondozási díj";
                    worksheet.MergeCells(worksheet.Range["B21:J21"]);
                    worksheet.Cells["K21"].Value = (int)dtFej.Rows[0]["MAKTotalGYED"];
                    worksheet.Cells["K21"].NumberFormat = "#0,#";
                    worksheet.Cells["L21"].Value = (int)dtFej.Rows[0]["KorrTotalGYED"];
                    worksheet.Cells["L21"].NumberFormat = "#0,#";

                    worksheet.Cells["M21"].Formula = "=SUM(K21:L21)";
                    worksheet.Cells["M21"].NumberFormat = "#0,#";

                    //2.3.3.
                    worksheet.Cells["A22"].Value = "2.3.3.";
                    worksheet.Cells["B22"].Value = "Hallgatói gyermekgondozási díj";
                    worksheet.MergeCells(worksheet.Range["B22:J22"]);
                    worksheet.Cells["K22"].Value = (int)dtFej.Rows[0]["MAKTotalStudentGYED"];
                    worksheet.Cells["K22"].NumberFormat = "#0,#";
                    worksheet.Cells["L22"].Value = (int)dtFej.Rows[0]["KorrTotalStudentGYED"];
                    worksheet.Cells["L22"].NumberFormat = "#0,#";

                    worksheet.Cells["M22"].Formula = "=SUM(K22:L22)";
                    worksheet.Cells["M22"].NumberFormat = "#0,#";

                    //2.3.4.
                    worksheet.Cells["A23"].Value = "2.3.4.";
                    worksheet.Cells["B23"].Value = "Nevelőszülői gyermekgondozási díj";
                    worksheet.MergeCells(worksheet.Range["B23:J23"]);
                    worksheet.Cells["K23"].Value = (int)dtFej.Rows[0]["MAKTotalFosterParentGYED"];
                    worksheet.Cells["K23"].NumberFormat = "#0,#";
                    worksheet.Cells["L23"].Value = (int)dtFej.Rows[0]["KorrTotalFosterParentGYED"];
                    worksheet.Cells["L23"].NumberFormat = "#0,#";

                    worksheet.Cells["M23"].Formula = "=SUM(K23:L23)";
                    worksheet.Cells["M23"].NumberFormat = "#0,#";

                    //2.3.5.
                    worksheet.Cells["A24"].Value = "2.3.5.";
                    worksheet.Cells["B24"].Value = "Örökbefogadói díj";
                    worksheet.MergeCells(worksheet.Range["B24:J24"]);
                    worksheet.Cells["K24"].Value = (int)dtFej.Rows[0]["MAKTotalAdoptionFee"];
                    worksheet.Cells["K24"].NumberFormat = "#0,#";
                    worksheet.Cells["L24"].Value = (int)dtFej.Rows[0]["KorrTotalAdoptionFee"];
                    worksheet.Cells["L24"].NumberFormat = "#0,#";

                    worksheet.Cells["M24"].Formula = "=SUM(K24:L24)";
                    worksheet.Cells["M24"].NumberFormat = "#0,#";

                    //2.3.6.
                    worksheet.Cells["A25"].Value = "2.3.6.";
                    worksheet.Cells["B25"].Value = "Táppénz";
                    worksheet.MergeCells(worksheet.Range["B25:J25"]);
                    worksheet.Cells["K25"].Value = (int)dtFej.Rows[0]["MAKTotalSickpay"];
                    worksheet.Cells["K25"].NumberFormat = "#0,#";
                    worksheet.Cells["L25"].Value = (int)dtFej.Rows[0]["KorrTotalSickpay"];
                    worksheet.Cells["L25"].NumberFormat = "#0,#";

                    worksheet.Cells["M25"].Formula = "=SUM(K25:L25)";
                    worksheet.Cells["M25"].NumberFormat = "#0,#";

                    //2.3.7.
                    worksheet.Cells["A26"].Value = "2.3.7.";
                    worksheet.Cells["B26"].Value = "ÜB elbírálásáig folyósított táppénz";
                    worksheet.MergeCells(worksheet.Range["B26:J26"]);
                    worksheet.Cells["K26"].Value = (int)dtFej.Rows[0]["MAKTotalUBDecSickpay"];
                    worksheet.Cells["K26"].NumberFormat = "#0,#";
                    worksheet.Cells["L26"].Value = (int)dtFej.Rows[0]["KorrTotalUBDecSickpay"];
                    worksheet.Cells["L26"].NumberFormat = "#0,#";

                    worksheet.Cells["M26"].Formula = "=SUM(K26:L26)";
                    worksheet.Cells["M26"].NumberFormat = "#0,#";

                    //2.3.8.
                    worksheet.Cells["A27"].Value = "2.3.8.";
                    worksheet.Cells["B27"].Value = "7-es kódos táppénz";
                    worksheet.MergeCells(worksheet.Range["B27:J27"]);
                    worksheet.Cells["K27"].Value = (int)dtFej.Rows[0]["MAKTotalSevenCodeSickpay"];
                    worksheet.Cells["K27"].NumberFormat = "#0,#";
                    worksheet.Cells["L27"].Value = (int)dtFej.Rows[0]["KorrTotalSevenCodeSickpay"];
                    worksheet.Cells["L27"].NumberFormat = "#0,#";

                    worksheet.Cells["M27"].Formula = "=SUM(K27:L27)";
                    worksheet.Cells["M27"].NumberFormat = "#0,#";

                    //2.3.9.
                    worksheet.Cells["A28"].Value = "2.3.9.";
                    worksheet.Cells["B28"].Value = "Gyermekápolási táppénz";
                    worksheet.MergeCells(worksheet.Range["B28:J28"]);
                    worksheet.Cells["K28"].Value = (int)dtFej.Rows[0]["MAKTotalGYAP"];
                    worksheet.Cells["K28"].NumberFormat = "#0,#";
                    worksheet.Cells["L28"].Value = (int)dtFej.Rows[0]["KorrTotalGYAP"];
                    worksheet.Cells["L28"].NumberFormat = "#0,#";

                    worksheet.Cells["M28"].Formula = "=SUM(K28:L28)";
                    worksheet.Cells["M28"].NumberFormat = "#0,#";

                    //2.3.10.
                    worksheet.Cells["A29"].Value = "2.3.10.";
                    worksheet.Cells["B29"].Value = "Baleseti táppénz";
                    worksheet.MergeCells(worksheet.Range["B29:J29"]);
                    worksheet.Cells["K29"].Value = (int)dtFej.Rows[0]["MAKTotalAccidentalSickpay"];
                    worksheet.Cells["K29"].NumberFormat = "#0,#";
                    worksheet.Cells["L29"].Value = (int)dtFej.Rows[0]["KorrTotalAccidentalSickpay"];
                    worksheet.Cells["L29"].NumberFormat = "#0,#";

                    worksheet.Cells["M29"].Formula = "=SUM(K29:L29)";
                    worksheet.Cells["M29"].NumberFormat = "#0,#";

                    //2.3.11.
                    worksheet.Cells["A30"].Value = "2.3.11.";
                    worksheet.Cells["B30"].Value = "Kifizetőhelyi költségtérítés";
                    worksheet.MergeCells(worksheet.Range["B30:J30"]);
                    worksheet.Cells["K30"].Value = (int)dtFej.Rows[0]["MAKTotalPaymentOfficeExpenses"];
                    worksheet.Cells["K30"].NumberFormat = "#0,#";
                    worksheet.Cells["L30"].Value = (int)dtFej.Rows[0]["KorrTotalPaymentOfficeExpenses"];
                    worksheet.Cells["L30"].NumberFormat = "#0,#";

                    worksheet.Cells["M30"].Formula = "=SUM(K30:L30)";
                    worksheet.Cells["M30"].NumberFormat = "#0,#";

                    //2.3.12.
                    worksheet.Cells["A31"].Value = "2.3.12.";
                    worksheet.Cells["B31"].Value = "Egészségbiztosítási ellátások postaköltségei";
                    worksheet.MergeCells(worksheet.Range["B31:J31"]);
                    worksheet.Cells["K31"].Value = (int)dtFej.Rows[0]["MAKTotalPostalCharges"];
                    worksheet.Cells["K31"].NumberFormat = "#0,#";
                    worksheet.Cells["L31"].Value = (int)dtFej.Rows[0]["KorrTotalPostalCharges"];
                    worksheet.Cells["L31"].NumberFormat = "#0,#";

                    worksheet.Cells["M31"].Formula = "=SUM(K31:L31)";
                    worksheet.Cells["M31"].NumberFormat = "#0,#";

                    //2.3.13.
                    worksheet.Cells["A32"].Value = "2.3.13.";
                    worksheet.Cells["B32"].Value = "Az Egészségbiztosítási Alapot terhelő kiadások összesen";
                    worksheet.MergeCells(worksheet.Range["B32:J32"]);

                    // From row 32 on, only column M is filled, straight from the data row. K and L
                    // stay empty, and no formula links M32 to the rows above, so the total shown
                    // is the value the data source supplied, not the sum of M20:M31.
                    worksheet.Cells["M32"].Value = (int)dtFej.Rows[0]["MAKTotalHealthInsExpenses"];
                    worksheet.Cells["M32"].NumberFormat = "#0,#";

                    //2.3.14.
                    worksheet.Cells["A33"].Value = "2.3.14.";
                    // Row 33 is the only table line set in bold, both its item number and its
                    // amount.
                    worksheet.Cells["A33"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["B33"].Value = "Táppénz hozzájárulás";
                    worksheet.Cells["B33"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.MergeCells(worksheet.Range["B33:J33"]);

                    worksheet.Cells["M33"].Value = (int)dtFej.Rows[0]["MAKTotalSickpayContribution"];
                    worksheet.Cells["M33"].Font.FontStyle = SpreadsheetFontStyle.Bold;
                    worksheet.Cells["M33"].NumberFormat = "#0,#";

                    //2.3.15.
                    worksheet.Cells["A34"].Value = "2.3.15.";
                    worksheet.Cells["B34"].Value = "Kamat jogalap nélküli ellátás után";
                    worksheet.MergeCells(worksheet.Range["B34:J34"]);

                    worksheet.Cells["M34"].Value = (int)dtFej.Rows[0]["MAKTotalJANInterest"];
                    worksheet.Cells["M34"].NumberFormat = "#0,#";

                    //2.3.16.
                    worksheet.Cells["A35"].Value = "2.3.16.";
                    // The long descriptions in rows 35 to 38 wrap inside the merged B:J span. The
                    // row heights set near the end of the method make room for the wrapped lines.
                    worksheet.Cells["B35"].Value = "A gyermekgondozási díjból levont gyermekgondozási támogatás (GYES, GYET) nettó összege";
                    worksheet.Cells["B35"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B35:J35"]);

                    worksheet.Cells["M35"].Value = (int)dtFej.Rows[0]["MAKGYESGYETDeductedFromGYED"];
                    worksheet.Cells["M35"].NumberFormat = "#0,#";

                    //2.3.17.
                    worksheet.Cells["A36"].Value = "2.3.17.";
                    worksheet.Cells["B36"].Value = "A csecsemőgondozási díjból levont gyermekgondozási támogatás (GYES, GYET) nettó összege";
                    worksheet.Cells["B36"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B36:J36"]);

                    worksheet.Cells["M36"].Value = (int)dtFej.Rows[0]["MAKGYESGYETDeductedFromCSED"];
                    worksheet.Cells["M36"].NumberFormat = "#0,#";

                    //2.3.18.
                    worksheet.Cells["A37"].Value = "2.3.18.";
                    worksheet.Cells["B37"].Value = "A táppénzből levont gyermekgondozási támogatás (GYES, GYET) nettó összege";
                    worksheet.Cells["B37"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B37:J37"]);

                    worksheet.Cells["M37"].Value = (int)dtFej.Rows[0]["MAKGYESGYETDeductedFromSickpay"];
                    worksheet.Cells["M37"].NumberFormat = "#0,#";

                    //2.3.19.
                    worksheet.Cells["A38"].Value = "2.3.19.";
                    worksheet.Cells["B38"].Value = "A baleseti táppénzből levont gyermekgondozási támogatás (GYES, GYET) nettó összege";
                    worksheet.Cells["B38"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B38:J38"]);

                    worksheet.Cells["M38"].Value = (int)dtFej.Rows[0]["MAKGYESGYETDeductedFromAccSickpay"];
                    worksheet.Cells["M38"].NumberFormat = "#0,#";

                    //2.3.20.
                    worksheet.Cells["A39"].Value = "2.3.20.";
                    worksheet.Cells["B39"].Value = "Kiutalandó összesen";
                    worksheet.Cells["B39"].Alignment.WrapText = true;
                    worksheet.MergeCells(worksheet.Range["B39:J39"]);

                    worksheet.Cells["M39"].Value = (int)dtFej.Rows[0]["MAKAmountAllocated"];
                    worksheet.Cells["M39"].NumberFormat = "#0,#";
                    // A negative allocated total is flagged in two ways: M39 is shaded LightCoral,
                    // and a red, wrapped notice is merged across A40:M40. The notice row lies
                    // outside the bordered table, which ends at row 39.
                    if ((int)dtFej.Rows[0]["MAKAmountAllocated"] < 0)
                    {
                        worksheet.Cells["M39"].Fill.BackgroundColor = System.Drawing.Color.LightCoral;
                        worksheet.Cells["A40"].Value = "A 2.3.20. mező értéke nem lehet negatív. Kérem olvassa el a 2023/1. számú kifizetőhelyi tájékoztató vonatkozó pontját. A leírás a Magyar Államkincstár honlapján található. A javítást az adatszolgáltatáson belül az Adatrögzítés (összesített adatok) gomb megnyomásával végezheti el.";
                        worksheet.Cells["A40"].Alignment.WrapText = true;
                        worksheet.Cells["A40"].Font.Color = System.Drawing.Color.Red;
                        worksheet.MergeCells(worksheet.Range["A40:M40"]);
                        // Rows is zero-based, so index 39 is sheet row 40, the notice row, and the
                        // height leaves room for the wrapped text. This runs only for a negative
                        // total; otherwise row 40 keeps its default height.
                        worksheet.Rows[39].Height = 185;
                    }

                    //Célzó területek határolása
                    range = worksheet.Range["A20:M39"];
                    // Borders are set after the rows are filled and cover A20:M39, including the
                    // empty K and L cells of rows 32 to 39. The heading row 19 has its own border,
                    // set earlier.
                    range.Borders.SetAllBorders(System.Drawing.Color.Black, BorderLineStyle.Thin);

                    //Tényleges adatok tábla stilizálása
                    range = worksheet.Range["A20:A39"];
                    // Column A holds the item numbers, so they are centred both ways. The rest of
                    // the table is centred only vertically, so single-line amounts line up with
                    // wrapped descriptions.
                    range.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
                    range.Alignment.Vertical = SpreadsheetVerticalAlignment.Center;

                    range = worksheet.Range["B20:M39"];
                    range.Alignment.Vertical = SpreadsheetVerticalAlignment.Center;

                    //Oszlopok méretezése                        
                    worksheet.Columns["A"].Width = 146;
                    worksheet.Columns["C"].Width = 146;
                    worksheet.Columns["D"].Width = 15;
                    worksheet.Columns["E"].Width = 146;
                    worksheet.Columns["F"].Width = 125;
                    worksheet.Columns["H"].Width = 30;
                    worksheet.Columns["I"].Width = 129;
                    worksheet.Columns["J"].Width = 129;
                    worksheet.Columns["K"].Width = 221;
                    worksheet.Columns["M"].Width = 221;

                    //Szövegburkolás továbbcsúszik a lentiekre is
                    worksheet.Rows[14].Height = 125;
                    worksheet.Rows[34].Height = 125;
                    worksheet.Rows[35].Height = 125;
                    worksheet.Rows[36].Height = 125;
                    worksheet.Rows[37].Height = 125;





                    //Mentés
                    workbook.SaveDocument(exceloutFilePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
                // Reached only when the load, every write and the save have all completed without
                // an exception.
                r.succes = true;
            }
            catch (Exception ex)
            {
                // The prefix names the sheet this method builds, so the caller can tell which step
                // failed. ex.Message is appended directly, with no separator.
                r.msg = "Az xls mentése sikertelen! (Céges fül)" + ex.Message;
                r.succes = false;
            }
            // The Result is returned in both outcomes, because the method never rethrows.
            return r;
        }



        /// <summary>
        /// Adds a warning above the first worksheet that points the reader to the error-list sheet.
        /// It loads the file, inserts an empty row above row 1 so the sheet's content moves down
        /// one row, writes a large red bold message into A1, merges A1:F1 and saves back to the
        /// same path. Each call inserts another row, so calling it twice leaves two warning rows,
        /// with the newer one on top.
        /// </summary>
        public static Result TPhaviDolgFejlecUzenet(string exceloutFilePath)
        {
            Result r = new Result(false);

            try
            {
                using (Workbook workbook = new Workbook())
                {
                    workbook.LoadDocument(exceloutFilePath);
                    Worksheet worksheet = workbook.Worksheets[0];
                    // Rows[0].Insert() adds a new row at the top and moves the sheet's existing
                    // content down one row, so the A1 used next starts out blank.
                    worksheet.Rows[0].Insert();

                    Cell cell = worksheet.Cells["A1"];
                    cell.Font.Size = 20;
                    cell.Font.FontStyle = SpreadsheetFontStyle.Bold;
                    cell.Font.Color = System.Drawing.Color.Red;
                    cell.Value = "Kérem javítsa a Hibalista fülön felsorolt hibákat!";

                    // The text and formatting were set on A1, the top-left cell the merge keeps,
                    // so they show across A to F.
                    worksheet.MergeCells(worksheet.Range["A1:F1"]);

                    //Mentés
                    workbook.SaveDocument(exceloutFilePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
                // Set only after the save has returned. Any earlier exception skips this line and
                // leaves the file unchanged.
                r.succes = true;
            }
            catch (Exception ex)
            {
                // A failure returns the exception text after a prefix naming this step, and the
                // caller decides how to show it.
                r.msg = "Az xls mentése sikertelen! (Dolgozói fül - fejléc)" + ex.Message;
                r.succes = false;
            }
            return r;
        }
        /// <summary>
        /// Follows the same steps as TPhaviDolgFejlecUzenet, with a message that points to the
        /// employer-data sheet instead. It edits whatever sheet is first in the file. After
        /// TPhaviCeges has run on the same file, that is the sheet it inserted, so the warning
        /// lands above its period header and every row of that sheet moves down one.
        /// </summary>
        public static Result TPhaviCegFejlecUzenet(string exceloutFilePath)
        {
            Result r = new Result(false);

            try
            {
                using (Workbook workbook = new Workbook())
                {
                    workbook.LoadDocument(exceloutFilePath);
                    Worksheet worksheet = workbook.Worksheets[0];
                    // Pushes the first sheet's content down one row to free row 1 for the message.
                    worksheet.Rows[0].Insert();

                    Cell cell = worksheet.Cells["A1"];
                    cell.Font.Size = 20;
                    cell.Font.FontStyle = SpreadsheetFontStyle.Bold;
                    cell.Font.Color = System.Drawing.Color.Red;
                    cell.Value = "Kérem javítsa a Foglalkoztató adatai fülön felsorolt hibákat!";

                    worksheet.MergeCells(worksheet.Range["A1:F1"]);

                    //Mentés
                    workbook.SaveDocument(exceloutFilePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
                // Reached only after the workbook has been loaded, edited and saved back to
                // exceloutFilePath.
                r.succes = true;
            }
            catch (Exception ex)
            {
                r.msg = "Az xls mentése sikertelen! (Dolgozói fül - fejléc)" + ex.Message;
                r.succes = false;
            }
            // Returns the Result in every case, and nothing is rethrown to the caller.
            return r;
        }



    }
}

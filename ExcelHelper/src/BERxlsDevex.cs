/*
 * Loads an existing workbook with DevExpress Spreadsheet, sets a long-date number format on header
 * cells I1:AM1 of the first sheet, and saves it as xlsx over the same path, returning success or
 * the exception message in a Result.
 */
using DevExpress.Spreadsheet;
using System;
using Classes;
using System.Windows.Forms;

namespace ExcelHelper
{
    public class BERxlsDevex
    {
        public static Result LedolgFejlecNapok(string exceloutFilePath)
        {
            // Starts as failed, so success is set only after the save completes without throwing.
            Result result = new Result(false);
            try
            {
                using (Workbook workbook = new Workbook())
                {
                    workbook.LoadDocument(exceloutFilePath);
                    Worksheet worksheet = workbook.Worksheets[0];
                    CellRange range = worksheet.Range["I1:AM1"];
                    range.NumberFormat = "[$-x-sysdate]dddd, mmmm dd, yyyy";
                    // Overwrites the source file, so a failed save may leave it unchanged.
                    workbook.SaveDocument(exceloutFilePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
                result.succes = true;
            }
            catch (Exception ex)
            {
                result.msg = "Az xls mentése sikertelen! " + ex.Message;
                result.succes = false;
            }
            return result;
        }
    }
}

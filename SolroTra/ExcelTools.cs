/*
 * Static helpers over Excel interop that look up or append worksheets, read cell values as trimmed
 * strings and write values, number formats and borders. Almost every failure is absorbed: the
 * write and format helpers swallow exceptions, and a failed read falls back to the range text
 * itself. SetCellValue wipes a cell's formats and borders before writing, so a number format or
 * totals border must be applied after the value is set, not before.
 */
namespace SolroTra
{
    #region Imports

    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    using Microsoft.Office.Interop.Excel;

    using SolroTra.Shared;

    using _Application = Microsoft.Office.Interop.Excel._Application;

    #endregion Imports

    [ComVisible(false)]
    internal static class ExcelTools
    {
        #region Operations

        internal static Worksheet GetSheet(_Application application, string sheetName)
        {
            // Null comes back when the name fails IsEmpty, when application is null, or when no
            // sheet matches.
            if (!sheetName.IsEmpty() && !Object.ReferenceEquals(application, null))
            {
                sheetName = sheetName.Trim().ToUpper();
                Worksheet checkSheet;
                // The Worksheets collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= application.Worksheets.Count; i++)
                {
                    checkSheet = application.Worksheets[i] as Worksheet;
                    // Both sides are trimmed and upper-cased, so a request for " sales " matches a
                    // sheet named "Sales".
                    if (checkSheet.Name.Trim().ToUpper() == sheetName)
                    {
                        return checkSheet;
                    }
                }
            }
            return null;
        }

        internal static Worksheet CreateSheet(_Application application, string sheetName)
        {
            if (!Object.ReferenceEquals(application, null))
            {
                // Passing the current last sheet as the After argument appends the new sheet at
                // the end of the workbook.
                var newSheet = application.Worksheets.Add
                            (Type.Missing, application.Worksheets[application.Worksheets.Count], Type.Missing, Type.Missing) as Worksheet;
                // Nothing here catches an error raised while setting the name.
                newSheet.Name = sheetName;
                return newSheet;
            }
            return null;
        }

        internal static string[] GetCellValues(_Application application, string[] cellRanges)
        {
            if (cellRanges != null)
            {
                // The result has the same length and order as cellRanges, and a null array gives
                // an empty result rather than null.
                return cellRanges.Select(x => GetCellValue(application, x)).ToArray();
            }
            return new string[0];
        }

        private static string GetCellValue(_Application application, string cellRange)
        {
            var cellValue = string.Empty;
            try
            {
                // A null cell value converts to an empty string, so a blank cell yields "" and a
                // cell holding 42 yields "42".
                cellValue = Convert.ToString(application.Range[cellRange].Value).Trim();
            }
            catch
            {
                // Input that is not a valid range is treated as a literal, so "\"Total\"" comes
                // back as Total with its quotes stripped.
                cellValue = cellRange.Trim(new char[] { '"' });
            }
            return cellValue;
        }

        internal static void SetCellValue(Worksheet sheet, string cellRange, object value, 
            XlHAlign align = XlHAlign.xlHAlignCenter)
        {
            try
            {
                // This runs first because it calls ClearFormats, which would otherwise erase the
                // alignment set below.
                ClearBordersAndFormats(sheet, cellRange);
                // Passing the same address as both corners targets exactly the range named by
                // cellRange.
                sheet.Cells.Range[cellRange, cellRange].Value = value;
                sheet.Cells.Range[cellRange, cellRange].HorizontalAlignment = align;
            }
            catch {}
        }

        internal static void SetCellNumberFormat(Worksheet sheet, string cellRange, string numberFormat)
        {
            try
            {
                sheet.Cells.Range[cellRange, cellRange].NumberFormat = numberFormat;
            }
            catch { }
        }

        private static void ClearBordersAndFormats(Worksheet sheet, string cellRange)
        {
            try
            {
                // Every border index is then set to no line one by one, and a failure on any
                // single edge does not stop the rest.
                sheet.Cells.Range[cellRange, cellRange].ClearFormats();
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeTop, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeBottom, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeLeft, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeRight, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlInsideHorizontal, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlInsideVertical, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlDiagonalDown, XlLineStyle.xlLineStyleNone);
                SetCellBorder(sheet, cellRange, XlBordersIndex.xlDiagonalUp, XlLineStyle.xlLineStyleNone);
            }
            catch { }
        }

        private static void SetCellBorder(Worksheet sheet, string cellRange, XlBordersIndex border, XlLineStyle lineStyle)
        {
            try
            {
                sheet.Cells.Range[cellRange, cellRange].Borders[border].LineStyle = lineStyle;
            }
            catch { }
        }

        internal static void SetCellBorderForTotals(Worksheet sheet, string cellRange)
        {
            // A thin top line over a double bottom line marks the cell as a total.
            SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeTop, XlLineStyle.xlContinuous);
            SetCellBorder(sheet, cellRange, XlBordersIndex.xlEdgeBottom, XlLineStyle.xlDouble);
        }

        #endregion Operations
    }
}

// Does Excel's part for the SolroTra add-in, and no more: opens a workbook from a text file
// (one cell a line: "Sheet1!B1 value" or "Sheet1!D1 =PL(B1,B2,B3,B4)") in the Excel stand-in,
// creates AddinModule and FinancialFunctions as Excel would, connects them, and reads commands:
//   select Sheet1!B5 | set Sheet1!B5 <value or =formula> | rightclick Sheet1!B5
//   menu <caption> | ribbon <caption> | context <caption> | print
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;

namespace SolroTra.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var excel = new ApplicationClass();
            // opening a workbook shows what it holds; its formulas calculate when asked to
            excel.Calculation = XlCalculation.xlCalculationManual;
            // args[0] must name the file. A line that is blank or only whitespace, or whose first
            // character is '#', is skipped; a '#' after leading spaces is not.
            foreach (string line in File.ReadAllLines(args[0]).Where(x => x.Trim().Length > 0 && !x.StartsWith("#")))
            {
                // With calculation manual, a formula line is stored without a value. Adding a
                // sheet also makes it active, so the first sheet is activated after the loop, and
                // addresses that name no sheet then refer to it.
                Set(excel, line);
            }
            ((Worksheet)excel.Worksheets[1]).Activate();

            var addin = new AddinModule();
            // Connect registers the module in COMAddIns under its ProgId and then raises
            // AddinInitialize.
            addin.Connect(excel);
            new FinancialFunctions().Connect(excel);
            // back to automatic only once the functions are there, so no formula calculates without them
            excel.Calculation = XlCalculation.xlCalculationAutomatic;

            Console.WriteLine("commands: select|set|rightclick Sheet!Cell, menu|ribbon|context <caption>, print");
            string command;
            // ReadLine gives null at the end of input, which ends the program.
            while ((command = Console.ReadLine()) != null)
            {
                // The verb is the text before the first space, and rest is the trimmed remainder:
                // 'set Sheet1!B5 =PL(B1,B2,B3,B4)' gives 'set' and 'Sheet1!B5 =PL(B1,B2,B3,B4)'.
                // An empty line gives verb '' and reaches default.
                string verb = command.Split(' ')[0];
                string rest = command.Substring(verb.Length).Trim();
                switch (verb)
                {
                    case "select":
                        // Text that is not a cell reference throws COMException, and nothing in
                        // Main catches it.
                        excel.Range[rest].Select();
                        break;
                    case "set":
                        Set(excel, rest);
                        break;
                    case "rightclick":
                        Range target = excel.Range[rest];
                        // Selecting first makes the target the active cell before the handler
                        // runs. Single throws unless exactly one ADXExcelAppEvents exists, and
                        // likewise one ADXContextMenu; the listing shows the buttons still visible
                        // after the handler returns.
                        target.Select();
                        Find<ADXExcelAppEvents>(addin).Single().RaiseSheetBeforeRightClick(excel.ActiveSheet, target);
                        Console.WriteLine("context menu: " + string.Join(", ", Find<ADXContextMenu>(addin).Single().Buttons.Where(x => x.Visible).Select(x => x.Caption)));
                        break;
                    case "menu":
                        // Buttons inside popups count too, and the first exact caption match
                        // across all main menus is clicked.
                        Click(Find<ADXMainMenu>(addin).SelectMany(x => x.Buttons), rest);
                        break;
                    case "context":
                        // Only visible buttons count, so a caption that the last right-click hid
                        // reports no button.
                        Click(Find<ADXContextMenu>(addin).SelectMany(x => x.Buttons).Where(x => x.Visible), rest);
                        break;
                    case "ribbon":
                        // Captions match exactly and case-sensitively, searched group by group
                        // through every tab.
                        ADXRibbonButton ribbonButton = Find<ADXRibbonTab>(addin).SelectMany(x => x.Buttons).FirstOrDefault(x => x.Caption == rest);
                        if (ribbonButton == null) Console.WriteLine("no ribbon button " + rest);
                        else ribbonButton.PerformClick();
                        break;
                    case "print":
                        Print(excel);
                        break;
                    default:
                        Console.WriteLine("unknown command: " + command);
                        break;
                }
                // lets the display drop the dialogs that the command closed
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private static void Set(_Application excel, string cellAndValue)
        {
            // Splits at the first space: 'Sheet2!C3 =PL(B1,B2,B3,B4)' gives address 'Sheet2!C3'
            // and text '=PL(B1,B2,B3,B4)'. With no space the text is empty, which clears the
            // cell's value and formula.
            int space = cellAndValue.IndexOf(' ');
            string address = space < 0 ? cellAndValue : cellAndValue.Substring(0, space);
            string text = space < 0 ? string.Empty : cellAndValue.Substring(space + 1).Trim();
            // The last '!' ends the sheet name, and surrounding quotes are trimmed. A sheet not
            // found by exact name is added after the last one.
            int bang = address.LastIndexOf('!');
            string sheetName = bang > 0 ? address.Substring(0, bang).Trim('\'') : null;
            if (sheetName != null && !Enumerable.Range(1, excel.Worksheets.Count).Any(i => ((Worksheet)excel.Worksheets[i]).Name == sheetName))
            {
                ((Worksheet)excel.Worksheets.Add(Type.Missing, excel.Worksheets[excel.Worksheets.Count], Type.Missing, Type.Missing)).Name = sheetName;
            }
            DateTime date;
            // Only yyyy-MM-dd text becomes a DateTime value. Other text goes through Formula: '='
            // text becomes a formula, a number becomes a double, and anything else stays text.
            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                excel.Range[address].Value = date;
            }
            else
            {
                excel.Range[address].Formula = text;
            }
        }

        private static System.Collections.Generic.IEnumerable<T> Find<T>(ADXAddinModule addin)
        {
            // Gives the module's components of type T in the container's order, taken from the
            // container that GetContainer returns.
            return addin.GetContainer().Components.OfType<T>();
        }

        private static void Click(System.Collections.Generic.IEnumerable<ADXCommandBarButton> buttons, string caption)
        {
            // An unknown caption prints a message instead of throwing.
            ADXCommandBarButton button = buttons.FirstOrDefault(x => x.Caption == caption);
            if (button == null) Console.WriteLine("no button " + caption);
            else button.PerformClick();
        }

        private static void Print(_Application excel)
        {
            // UsedCells gives each cell with a value or formula, row by row and then by column.
            for (int i = 1; i <= excel.Worksheets.Count; i++)
            {
                var sheet = (Worksheet)excel.Worksheets[i];
                Console.WriteLine("[" + sheet.Name + "]");
                foreach (Range cell in sheet.UsedCells)
                {
                    object value = cell.Value;
                    // Dates print as yyyy-MM-dd, the form Set reads, and other values print in
                    // invariant culture, so 1234.5 prints as 1234.5 in any locale. Any formula
                    // follows after four spaces.
                    string shown = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value, CultureInfo.InvariantCulture);
                    Console.WriteLine(cell.Address.PadRight(6) + shown + ((bool)cell.HasFormula ? "    " + cell.Formula : string.Empty));
                }
            }
        }
    }
}

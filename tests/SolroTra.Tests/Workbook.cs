using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;

namespace SolroTra.Tests
{
    /// <summary>
    /// A workbook in the Excel stand-in with AddinModule and FinancialFunctions connected as Excel connects
    /// them (as example/ does): inputs in Sheet1!B1:B6, PL, BAL, BUD and GLDesc in Sheet1!D1:D4, GLDesc in Sheet2!A1.
    /// </summary>
    internal sealed class Workbook
    {
        public readonly ApplicationClass Excel = new ApplicationClass();
        public readonly AddinModule Addin = new AddinModule();

        public Workbook()
        {
            // Calculation stays manual while the cells are filled, so no formula is evaluated on
            // half-filled inputs.
            Excel.Calculation = XlCalculation.xlCalculationManual;
            // Adds Sheet2 after the first sheet, for the GLDesc in Sheet2!A1.
            Excel.Worksheets.Add(Type.Missing, Excel.Worksheets[1], Type.Missing, Type.Missing);
            foreach (string cell in new[] { "B1 1,3", "B2 4*", "B5 B", "B6 1000", "D1 =PL(B1,B2,B3,B4)", "D2 =BAL(B1,B6,B4)",
                                            "D3 =BUD(B1,B5,B2,B3,B4)", "D4 =GLDesc(B6)" })
            {
                // Each entry is an address, a space, then the formula. Splitting at the first
                // space lets a formula contain spaces.
                Excel.Range["Sheet1!" + cell.Split(' ')[0]].Formula = cell.Substring(cell.IndexOf(' ') + 1);
            }
            // Dates are set as values so the cells hold dates, not text.
            Excel.Range["Sheet1!B3"].Value = Ledger.January1;
            Excel.Range["Sheet1!B4"].Value = Ledger.January31;
            Excel.Range["Sheet2!A1"].Formula = "=GLDesc(Sheet1!B6)";
            Excel.Calculation = XlCalculation.xlCalculationAutomatic;
            // Tests start with A1 as the active cell.
            Select("Sheet1!A1");
            Addin.Connect(Excel);
            new FinancialFunctions().Connect(Excel);
        }

        public object[] Values(params string[] addresses)
        {
            return addresses.Select(x => Excel.Range[x].Value).ToArray();
        }

        public void Select(string address)
        {
            Excel.Range[address].Select();
        }

        /// <summary>Clicks the add-in's button in the main menu, the cell context menu or the ribbon.</summary>
        public Dialogs Click(string place, string caption, params Func<Form, Action>[] answers)
        {
            // Any place other than "ribbon" or "menu" means the cell context menu. Single throws
            // unless exactly one button there has the caption.
            Action click = place == "ribbon" ? (Action)Find<ADXRibbonTab>().SelectMany(x => x.Buttons).Single(x => x.Caption == caption).PerformClick :
                (place == "menu" ? Find<ADXMainMenu>().SelectMany(x => x.Buttons) : Find<ADXContextMenu>().SelectMany(x => x.Buttons))
                .Single(x => x.Caption == caption).PerformClick;
            return Dialogs.Run(click, answers);
        }

        /// <summary>Right-clicks a cell as Excel does, and gives the context menu's visible buttons.</summary>
        public string[] RightClick(string address)
        {
            Select(address);
            // Raising the event lets the add-in show or hide its context-menu buttons for that
            // cell before they are read.
            Find<ADXExcelAppEvents>().Single().RaiseSheetBeforeRightClick(Excel.ActiveSheet, Excel.ActiveCell);
            return Find<ADXContextMenu>().SelectMany(x => x.Buttons).Where(x => x.Visible).Select(x => x.Caption).ToArray();
        }

        private IEnumerable<T> Find<T>()
        {
            return Addin.GetContainer().Components.OfType<T>();
        }
    }
}

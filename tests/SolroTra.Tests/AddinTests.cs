using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using SolroTra.Shared;
using Xunit;

namespace SolroTra.Tests
{
    public class AddinTests
    {
        private static readonly Func<Form, Action> LogIn = Dialogs.LogIn(Ledger.User, Ledger.Password);
        private static readonly object[] LedgerValues = { -1000.0, 600.0, -1600.0, "Cash" };
        private readonly Workbook _book = new Workbook();

        [Fact]
        public void LogInFromMenuAndRibbonAndCancelLeavesItUnconnected()
        {
            Assert.Equal(new[] { "Login" }, _book.Click("menu", "Log In", LogIn).Shown);
            Assert.True(_book.Addin.SessionState.ConnectionWasMade);
            Assert.Equal(new[] { "Login" }, _book.Click("ribbon", "Log In", Dialogs.Cancel<Login>()).Shown);
            Assert.False(_book.Addin.SessionState.ConnectionWasMade);
            Assert.Empty(Dialogs.Run(() => _book.Excel.CalculateFull()).Shown);
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, string.Format(Resources.Excel_GlDescError, "1000") }, _book.Values("D1", "D2", "D3", "D4"));
        }

        [Fact]
        public void AFirstFunctionOpensTheLogInAndThreeFailedTriesWarnOnce()
        {
            Func<Form, Action> wrong = Dialogs.LogIn(Ledger.User, "wrong");
            Assert.Equal(new[] { "Login", Resources.Login_InvalidPassword, "Login", Resources.Login_InvalidPassword, "Login", Resources.Login_InvalidPassword,
                                 Resources.Excel_ConnectionError }, Dialogs.Run(() => _book.Excel.CalculateFull(), wrong, wrong, wrong).Shown);
            Assert.Empty(Dialogs.Run(() => _book.Excel.CalculateFull()).Shown);
        }

        [Fact]
        public void RecalculateSheetAndAllComputeFromTheLedger()
        {
            Assert.Equal(new[] { "Login" }, _book.Click("menu", "Recalculate Sheet", LogIn).Shown);
            Assert.Equal(LedgerValues, _book.Values("D1", "D2", "D3", "D4"));
            Assert.Null(_book.Values("Sheet2!A1")[0]);
            _book.Click("ribbon", "Recalculate All");
            Assert.Equal("Cash", _book.Values("Sheet2!A1")[0]);
        }

        [Fact]
        public void FastRecalculationGivesThePlainValuesThroughTheBundles()
        {
            _book.Click("menu", "Log In", LogIn);
            _book.Click("menu", "Fast Recalculation - Sheet");
            Assert.Equal(LedgerValues, _book.Values("D1", "D2", "D3", "D4"));
            Assert.Null(_book.Values("Sheet2!A1")[0]);
            IExcellentFunctionHandler handler = _book.Addin.SessionState.FunctionHandler;
            Assert.Equal(4, ((ExcellentFunctionBundle)handler.FunctionBundles[0]).DictionaryCount());
            Assert.Equal(SharedEnums.FastRecalcModes.Inactive, handler.FastRecalcMode);

            _book.Click("context", "Fast Recalculation - All");
            Assert.Equal("Cash", _book.Values("Sheet2!A1")[0]);
            Assert.Equal(LedgerValues, _book.Values("D1", "D2", "D3", "D4"));
            Assert.Equal(SharedEnums.FastRecalcModes.Inactive, handler.FastRecalcMode);
        }

        [Fact]
        public void GetPlDetailWritesTheLinesWithTotalsAndHeadings()
        {
            _book.Click("menu", "Recalculate Sheet", LogIn);
            _book.Select("Sheet1!D1");
            Assert.Empty(_book.Click("menu", "Get PL Detail").Shown);
            Assert.Equal(ExcelGetPLDetailRecord.ColumnNames, _book.Values("A1", "B1", "C1", "D1", "E1", "F1", "G1", "H1", "I1"));
            Assert.Equal(new object[] { 1.0, "B1", "J1", Ledger.January1.AddDays(4), "day sales", "4000", 0.0, 1000.0, "Posted" },
                _book.Values("A2", "B2", "C2", "D2", "E2", "F2", "G2", "H2", "I2"));
            Assert.Equal(new object[] { null, 0.0, 1000.0 }, _book.Values("A3", "G4", "H4"));
            Worksheet sheet = (Worksheet)_book.Excel.ActiveSheet;
            Assert.Equal("PL Detail", sheet.Name);
            Assert.Equal(XlLineStyle.xlDouble, sheet.Cells.Range["H4"].Borders[XlBordersIndex.xlEdgeBottom].LineStyle);
            Assert.Equal(new object[] { true, true }, new[] { sheet.Cells.Range["A1"].Font.Bold, sheet.Cells.Range["A4"].Font.Bold });
            Assert.Equal(XlPageOrientation.xlLandscape, sheet.PageSetup.Orientation);

            _book.Select("Sheet1!D1");
            Assert.Equal(new[] { string.Format(Resources.Excel_ClearSheetNameFirst, "PL Detail") },
                _book.Click("ribbon", "Get PL Detail", Dialogs.Message(DialogResult.Yes)).Shown);
            Assert.Equal(new object[] { "Store", 1.0, 1000.0 }, _book.Values("A1", "A2", "H4"));

            // the arguments end at PL's own closing parenthesis
            _book.Excel.Range["Sheet1!D9"].Formula = "=PL(B1,B2,B3,B4)*(1+0)";
            _book.Select("Sheet1!D9");
            Assert.Equal(new[] { string.Format(Resources.Excel_ClearSheetNameFirst, "PL Detail") },
                _book.Click("menu", "Get PL Detail", Dialogs.Message(DialogResult.Yes)).Shown);
            Assert.Equal(new object[] { 1.0, 1000.0 }, _book.Values("A2", "H4"));
        }

        [Fact]
        public void GetPlDetailRefusesNoConnectionOtherCellsAndEmptyResults()
        {
            Assert.Equal(new[] { "Login", Resources.Excel_PlDetailError }, _book.Click("context", "Get PL Detail", Dialogs.Cancel<Login>()).Shown);
            _book.Click("menu", "Recalculate Sheet", LogIn);
            _book.Select("Sheet1!B1");
            Assert.Equal(new[] { Resources.Excel_PlDetailFormulaError }, _book.Click("menu", "Get PL Detail").Shown);
            _book.Excel.Range["Sheet1!D9"].Formula = "=PL(\"2\",B2,B3,B4)";
            _book.Select("Sheet1!D9");
            Assert.Equal(new[] { Resources.Excel_NoData }, _book.Click("menu", "Get PL Detail").Shown);
            // an empty store cell gives no lines, as PL gives zero
            _book.Excel.Range["Sheet1!D9"].Formula = "=PL(B8,B2,B3,B4)";
            _book.Select("Sheet1!D9");
            Assert.Equal(new[] { Resources.Excel_NoData }, _book.Click("menu", "Get PL Detail").Shown);
        }

        [Fact]
        public void RightClickShowsGetPlDetailOnlyOnAPlCell()
        {
            _book.Click("menu", "Recalculate Sheet", LogIn);
            Assert.Equal(new[] { "Fast Recalculation - Sheet", "Fast Recalculation - All", "Get PL Detail" }, _book.RightClick("Sheet1!D1"));
            Assert.Equal(new[] { "Fast Recalculation - Sheet", "Fast Recalculation - All" }, _book.RightClick("Sheet1!D4"));
        }
    }
}

// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel, Microsoft.Office.Core), with only the
// members the add-in calls: an in-memory workbook that stores cells and formats and calculates =NAME(args)
// formulas by calling the public methods of the loaded worksheet-function add-ins, as Excel does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public class COMAddIn
    {
        public object Object { get; internal set; }
    }

    public class COMAddIns
    {
        internal readonly Dictionary<string, COMAddIn> Items = new Dictionary<string, COMAddIn>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only a ProgID string works in this stub, unlike Excel, whose Item also takes a 1-based
        /// number.
        /// </summary>
        public COMAddIn Item(ref object index) => Items[(string)index];

        // Host side: Excel loading an add-in.
        public void Add(string progId, object addIn) { Items[progId] = new COMAddIn { Object = addIn }; }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp, xlEdgeLeft, xlEdgeTop, xlEdgeBottom, xlEdgeRight, xlInsideVertical, xlInsideHorizontal }
    public enum XlLineStyle { xlContinuous = 1, xlDouble = -4119, xlLineStyleNone = -4142 }
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape }

    public interface _Application
    {
        object ActiveSheet { get; }
        Range ActiveCell { get; }
        Sheets Worksheets { get; }
        RangeIndexer Range { get; }
        COMAddIns COMAddIns { get; }
        AddIns AddIns { get; }
        XlCalculation Calculation { get; set; }
        void CalculateFull();
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        bool EnableCalculation { get; set; }
        Range Cells { get; }
        Range Columns { get; }
        PageSetup PageSetup { get; }
        IEnumerable<Range> UsedCells { get; }
        void Calculate();
        void Activate();
    }

    public interface Worksheet : _Worksheet { }

    // A cell, a block of cells, whole rows or the whole sheet; values and formats are those of its first cell.
    public interface Range
    {
        object Value { get; set; }
        object Formula { get; set; }
        object HasFormula { get; }
        int Row { get; }
        string Address { get; }
        RangeIndexer Range { get; }
        Range EntireRow { get; }
        Font Font { get; }
        Borders Borders { get; }
        object HorizontalAlignment { get; set; }
        object NumberFormat { get; set; }
        object ColumnWidth { get; }
        Range get_Range(object Cell1, object Cell2);
        void Clear();
        void ClearFormats();
        void AutoFit();
        void Select();
    }

    // Automation add-ins (worksheet functions); host side: Add(progId, object).
    public class AddIns : COMAddIns { }

    public class RangeIndexer
    {
        readonly WorksheetClass sheet;
        internal RangeIndexer(WorksheetClass sheet) { this.sheet = sheet; }
        public Range this[object Cell1, object Cell2 = null] => sheet.Get(Cell1, Cell2);
    }

    public class Sheets
    {
        internal readonly List<WorksheetClass> List = new List<WorksheetClass>();
        readonly ApplicationClass app;
        internal Sheets(ApplicationClass app) { this.app = app; }

        public int Count => List.Count;
        /// <summary>
        /// Only a 1-based number is accepted in this stub; Excel's Sheets also accepts a sheet
        /// name.
        /// </summary>
        public object this[int index] => List[index - 1];

        /// <summary>
        /// Here before, count and type are ignored, unlike Excel, which places the sheet before
        /// 'before' and adds count sheets.
        /// </summary>
        public object Add(object before, object after, object count, object type)
        {
            int n = List.Count + 1;
            while (List.Any(s => s.Name == "Sheet" + n)) n++;
            var sheet = new WorksheetClass(app, "Sheet" + n);
            List.Insert(after is WorksheetClass a ? List.IndexOf(a) + 1 : List.IndexOf(app.Active), sheet);
            sheet.Activate();
            return sheet;
        }
    }

    public class PageSetup
    {
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
    }

    // Bold is kept per row: the add-in bolds whole rows.
    public class Font
    {
        readonly RangeClass range;
        internal Font(RangeClass range) { this.range = range; }

        public object Bold
        {
            get => range.Sheet.BoldRows.Contains(range.R1);
            set { if (Convert.ToBoolean(value)) range.Sheet.BoldRows.Add(range.R1); else range.Sheet.BoldRows.Remove(range.R1); }
        }
    }

    public class Borders
    {
        readonly RangeClass range;
        internal Borders(RangeClass range) { this.range = range; }
        public Border this[XlBordersIndex index] => new Border(range, index);
    }

    public class Border
    {
        readonly RangeClass range;
        readonly XlBordersIndex index;
        internal Border(RangeClass range, XlBordersIndex index) { this.range = range; this.index = index; }

        public object LineStyle
        {
            get { object style = null; range.Find()?.Borders.TryGetValue(index, out style); return style ?? XlLineStyle.xlLineStyleNone; }
            set { range.Make().Borders[index] = value; }
        }
    }

    class Cell
    {
        public object Value, Align, Format;
        public string Formula;
        public readonly Dictionary<XlBordersIndex, object> Borders = new Dictionary<XlBordersIndex, object>();
    }

    public class RangeClass : Range
    {
        internal readonly WorksheetClass Sheet;
        internal readonly int R1, C1, R2, C2;

        internal RangeClass(WorksheetClass sheet, int r1, int c1, int r2, int c2) { Sheet = sheet; R1 = r1; C1 = c1; R2 = r2; C2 = c2; }

        internal Cell Find() { Sheet.Data.TryGetValue((R1, C1), out var cell); return cell; }
        internal Cell Make() => Find() ?? (Sheet.Data[(R1, C1)] = new Cell());
        List<KeyValuePair<(int r, int c), Cell>> Inside() => Sheet.Data.Where(k => k.Key.r >= R1 && k.Key.r <= R2 && k.Key.c >= C1 && k.Key.c <= C2).ToList();
        void Unbold() { if (C1 == 1 && C2 == ApplicationClass.MaxCol) Sheet.BoldRows.RemoveWhere(r => r >= R1 && r <= R2); }

        public object Value
        {
            get => Find()?.Value;
            set { var cell = Make(); cell.Formula = null; cell.Value = ApplicationClass.Norm(value); Sheet.App.Changed(Sheet, R1, C1); }
        }

        // Text starting with '=' is a formula, other text a constant (a number if it reads as one).
        public object Formula
        {
            get { var cell = Find(); return cell?.Formula ?? ApplicationClass.Text(cell?.Value); }
            set
            {
                var cell = Make();
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                cell.Formula = text.StartsWith("=") ? text : null;
                // Only numbers are recognised: TRUE or a date typed as text stays a string here,
                // where Excel stores a boolean or a date.
                cell.Value = cell.Formula != null || text == "" ? null : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (object)text;
                if (cell.Formula != null && Sheet.App.Auto) Sheet.App.Calc(Sheet, cell);
                Sheet.App.Changed(Sheet, R1, C1);
            }
        }

        public object HasFormula => Find()?.Formula != null;
        public int Row => R1;
        /// <summary>
        /// Gives a relative address such as B5, unlike Excel's Address, which by default gives
        /// $B$5.
        /// </summary>
        public string Address => ApplicationClass.Column(C1) + R1;
        public RangeIndexer Range => new RangeIndexer(Sheet);
        public Range get_Range(object Cell1, object Cell2) => Sheet.Get(Cell1, Cell2);
        public Range EntireRow => new RangeClass(Sheet, R1, 1, R2, ApplicationClass.MaxCol);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);
        public object HorizontalAlignment { get => Find()?.Align; set => Make().Align = value; }
        public object NumberFormat { get => Find()?.Format ?? "General"; set => Make().Format = value; }
        public object ColumnWidth => Sheet.Widths.TryGetValue(C1, out var width) ? width : 8.43;

        public void Clear()
        {
            foreach (var k in Inside()) Sheet.Data.Remove(k.Key);
            Unbold();
        }

        public void ClearFormats()
        {
            foreach (var k in Inside())
            {
                k.Value.Align = k.Value.Format = null;
                k.Value.Borders.Clear();
            }
            Unbold();
        }

        // Width in characters of the longest text in each column.
        public void AutoFit()
        {
            foreach (var column in Inside().GroupBy(k => k.Key.c))
                Sheet.Widths[column.Key] = column.Max(k => ApplicationClass.Text(k.Value.Value).Length);
        }

        // Host side: the user clicking the cell.
        public void Select()
        {
            // Activates the cell's sheet in this stub; Excel's Select fails on a sheet that is not
            // active.
            Sheet.Activate();
            Sheet.Selected = (R1, C1);
        }
    }

    public class WorksheetClass : Worksheet
    {
        internal readonly ApplicationClass App;
        internal readonly Dictionary<(int r, int c), Cell> Data = new Dictionary<(int r, int c), Cell>();
        internal readonly HashSet<int> BoldRows = new HashSet<int>();
        internal readonly Dictionary<int, double> Widths = new Dictionary<int, double>();
        internal (int r, int c) Selected = (1, 1);

        internal WorksheetClass(ApplicationClass app, string name) { App = app; Name = name; }

        public string Name { get; set; }
        public bool EnableCalculation { get; set; } = true;
        public PageSetup PageSetup { get; } = new PageSetup();
        public Range Cells => new RangeClass(this, 1, 1, ApplicationClass.MaxRow, ApplicationClass.MaxCol);
        public Range Columns => Cells;

        // Host side: the cells with a value or a formula, row by row.
        public IEnumerable<Range> UsedCells =>
            Data.Where(k => k.Value.Value != null || k.Value.Formula != null).OrderBy(k => k.Key).Select(k => (Range)At(k.Key.r, k.Key.c));

        public void Calculate()
        {
            // Formulas run in dictionary order, not by dependency as in Excel, so a formula
            // reading another formula's cell gets whatever value that cell holds then.
            foreach (var cell in Data.Values.Where(x => x.Formula != null).ToList()) App.Calc(this, cell);
        }

        public void Activate() { App.Active = this; }

        internal RangeClass At(int r, int c) => new RangeClass(this, r, c, r, c);

        internal Range Get(object cell1, object cell2)
        {
            var p = App.Ref(this, cell1);
            var q = cell2 == null || cell2 is Missing ? p : App.Ref(this, cell2);
            // Only one cell or two corner cells are accepted; 'A1:B2' or a defined name, which
            // Excel takes, throws COMException here.
            if (p.s == null || q.s != p.s) throw new COMException("Not a cell reference: " + cell1);
            return new RangeClass(p.s, Math.Min(p.r, q.r), Math.Min(p.c, q.c), Math.Max(p.r, q.r), Math.Max(p.c, q.c));
        }
    }

    public class ApplicationClass : _Application
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex FormulaRx = new Regex(@"^=\s*(\w+)\s*\((.*)\)\s*$", RegexOptions.Singleline);
        static readonly Regex RefRx = new Regex(@"^\s*(?:'((?:[^']|'')+)'!|([^'!]+)!)?\$?([A-Za-z]{1,3})\$?(\d{1,7})\s*$");
        internal WorksheetClass Active;

        // Host side: a workbook with one sheet, Sheet1.
        public ApplicationClass()
        {
            Worksheets = new Sheets(this);
            Worksheets.List.Add(Active = new WorksheetClass(this, "Sheet1"));
        }

        public object ActiveSheet => Active;
        public Range ActiveCell => Active.At(Active.Selected.r, Active.Selected.c);
        public Sheets Worksheets { get; }
        public RangeIndexer Range => new RangeIndexer(Active);
        public COMAddIns COMAddIns { get; } = new COMAddIns();
        public AddIns AddIns { get; } = new AddIns();
        /// <summary>
        /// Setting automatic only stores the mode in this stub; Excel recalculates pending formulas
        /// when switched to automatic.
        /// </summary>
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        internal bool Auto => Calculation == XlCalculation.xlCalculationAutomatic;

        public void CalculateFull()
        {
            foreach (var sheet in Worksheets.List.ToList()) sheet.Calculate();
        }

        internal void Calc(WorksheetClass sheet, Cell cell)
        {
            if (sheet.EnableCalculation) cell.Value = Eval(sheet, cell.Formula);
        }

        // Automatic calculation: recalculates the formulas that refer to the changed cell.
        internal void Changed(WorksheetClass sheet, int r, int c)
        {
            if (!Auto) return;
            // Only formulas naming the changed cell directly as an argument recalculate. Since
            // Calc does not call Changed, dependents through other formulas are left alone, unlike
            // Excel.
            foreach (var s in Worksheets.List.ToList())
                foreach (var cell in s.Data.Values.Where(x => x.Formula != null && Split(FormulaRx.Match(x.Formula).Groups[2].Value).Any(a => Ref(s, a).Equals((sheet, r, c)))).ToList())
                    Calc(s, cell);
        }

        object Eval(WorksheetClass sheet, string formula)
        {
            var m = FormulaRx.Match(formula);
            var fn = AddIns.Items.Values.Select(a => a.Object).Where(o => o != null)
                .SelectMany(o => o.GetType().GetMethods().Where(x => x.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)), (o, x) => new { o, x })
                .FirstOrDefault();
            // Built-in functions and expressions such as =A1+1 give #NAME? here, unlike Excel;
            // only a public method of a loaded add-in calculates.
            if (fn == null) return "#NAME?";
            try
            {
                var ps = fn.x.GetParameters();
                var args = m.Groups[2].Value.Trim() == "" ? new List<string>() : Split(m.Groups[2].Value);
                if (args.Count > ps.Length) return "#VALUE!";
                return Norm(fn.x.Invoke(fn.o, ps.Select((p, i) => i >= args.Count || args[i] == ""
                    ? (p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException(p.Name))
                    : To(Operand(sheet, args[i]), p.ParameterType)).ToArray()));
            }
            catch
            {
                return "#VALUE!";
            }
        }

        static List<string> Split(string args)
        {
            var list = new List<string>();
            bool quoted = false;
            for (int i = 0, start = 0; i <= args.Length; i++)
                if (i == args.Length || args[i] == ',' && !quoted)
                {
                    list.Add(args.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (args[i] == '"') quoted = !quoted;
            return list;
        }

        object Operand(WorksheetClass sheet, string arg)
        {
            if (arg.Length > 1 && arg[0] == '"' && arg[arg.Length - 1] == '"') return arg.Substring(1, arg.Length - 2).Replace("\"\"", "\"");
            if (double.TryParse(arg, NumberStyles.Float, Inv, out var d)) return d;
            var r = Ref(sheet, arg);
            return r.s != null ? r.s.At(r.r, r.c).Value : throw new ArgumentException(arg);
        }

        static object To(object v, Type t)
        {
            if (t == typeof(string)) return Text(v);
            if (t == typeof(DateTime)) return v is DateTime ? v : v is string s ? DateTime.Parse(s, Inv) : DateTime.FromOADate(Convert.ToDouble(v ?? 0.0, Inv));
            if (t == typeof(object)) return v;
            return Convert.ChangeType(v is string n ? double.Parse(n, NumberStyles.Float, Inv) : v is DateTime date ? date.ToOADate() : v ?? 0.0, t, Inv);
        }

        // A cell address (A1, $A$1, Sheet2!A1, 'Sheet name'!A1) on the given sheet; s is null if it is none.
        internal (WorksheetClass s, int r, int c) Ref(WorksheetClass sheet, object address)
        {
            var m = RefRx.Match(Convert.ToString(address, Inv));
            var name = m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : m.Groups[2].Value;
            if (name != "") sheet = Worksheets.List.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            int c = m.Groups[3].Value.ToUpperInvariant().Aggregate(0, (t, ch) => t * 26 + ch - 'A' + 1), r = m.Success ? int.Parse(m.Groups[4].Value) : 0;
            return m.Success && r >= 1 && r <= MaxRow && c <= MaxCol ? (sheet, r, c) : default;
        }

        internal static string Column(int c) => c == 0 ? "" : Column((c - 1) / 26) + (char)('A' + (c - 1) % 26);

        // Text as Excel shows a value.
        internal static string Text(object v) =>
            v is double d ? d.ToString(Inv) : v is DateTime t ? t.ToString("d", Inv) : v is bool b ? (b ? "TRUE" : "FALSE") : v?.ToString() ?? "";

        // Excel keeps numbers as double.
        internal static object Norm(object v) => v == null || v is string || v is DateTime || v is bool ? v : Convert.ToDouble(v, Inv);
    }
}

// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), written for this project
// because Excel can't run here: Sheets, the sheet kinds, PageSetup, page breaks, Range, Hyperlinks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets : IEnumerable
    {
        readonly Workbook book;
        readonly List<object> list;
        internal Sheets(Workbook book, List<object> list) { this.book = book; this.list = list; }

        public int Count => list.Count;
        [IndexerName("_Default")]
        public object this[object Index] => get_Item(Index);

        public object get_Item(object Index)
        {
            if (Index is string)
                return book.Find((string)Index)?.Wrapper is object s && list.Contains(s) ? s : throw Sx.Fail("No sheet " + Index);
            int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
            return i >= 1 && i <= list.Count ? list[i - 1] : throw Sx.Fail("No sheet " + i);
        }

        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
        /// <summary>
        /// Replace is ignored here, so the sheets in this collection always become the whole
        /// selection; in Excel, Replace set to False extends the current selection instead.
        /// </summary>
        public void Select([Optional] object Replace) => book.SelectSheets(list);
    }

    public interface _Worksheet
    {
        string Name { get; }
        void Activate();
        PageSetup PageSetup { get; }
        HPageBreaks HPageBreaks { get; }
        VPageBreaks VPageBreaks { get; }
        Range UsedRange { get; }
        Range get_Range(object Cell1, [Optional] object Cell2);
        Hyperlinks Hyperlinks { get; }
        void PrintOut([Optional] object From, [Optional] object To, [Optional] object Copies, [Optional] object Preview,
            [Optional] object ActivePrinter, [Optional] object PrintToFile, [Optional] object Collate, [Optional] object PrToFileName);
    }

    public interface _Chart
    {
        string Name { get; }
        void Activate();
        PageSetup PageSetup { get; }
        void PrintOut([Optional] object From, [Optional] object To, [Optional] object Copies, [Optional] object Preview,
            [Optional] object ActivePrinter, [Optional] object PrintToFile, [Optional] object Collate, [Optional] object PrToFileName);
    }

    public class Worksheet : _Worksheet
    {
        internal readonly SheetData D;
        internal Worksheet(SheetData d) { D = d; }
        public string Name => D.Name;
        public void Activate() => D.Book.ActivateSheet(D);
        public PageSetup PageSetup => D.Setup;
        public HPageBreaks HPageBreaks => new HPageBreaks(D);
        public VPageBreaks VPageBreaks => new VPageBreaks(D);
        public Hyperlinks Hyperlinks => new Hyperlinks(D);
        public Range get_Range(object Cell1, [Optional] object Cell2) => D.GetRange(Cell1, Cell2);

        public Range UsedRange
        {
            get
            {
                int[] b = D.UsedBounds() ?? new[] { 1, 1, 1, 1 };
                return new Range(D, b[0], b[1], b[2], b[3]);
            }
        }

        /// <summary>
        /// Only From, To, PrintToFile and PrToFileName reach the print. Copies, Preview,
        /// ActivePrinter and Collate are dropped here, unlike Excel, which honours them. The same
        /// holds for the chart and dialog sheet versions below.
        /// </summary>
        public void PrintOut([Optional] object From, [Optional] object To, [Optional] object Copies, [Optional] object Preview,
            [Optional] object ActivePrinter, [Optional] object PrintToFile, [Optional] object Collate, [Optional] object PrToFileName)
            => D.PrintOut(From, To, PrintToFile, PrToFileName);
    }

    public class Chart : _Chart
    {
        internal readonly SheetData D;
        internal Chart(SheetData d) { D = d; }
        public string Name => D.Name;
        public void Activate() => D.Book.ActivateSheet(D);
        public PageSetup PageSetup => D.Setup;

        public void PrintOut([Optional] object From, [Optional] object To, [Optional] object Copies, [Optional] object Preview,
            [Optional] object ActivePrinter, [Optional] object PrintToFile, [Optional] object Collate, [Optional] object PrToFileName)
            => D.PrintOut(From, To, PrintToFile, PrToFileName);
    }

    public class DialogSheet
    {
        internal readonly SheetData D;
        internal DialogSheet(SheetData d) { D = d; }
        public string Name => D.Name;
        public void Activate() => D.Book.ActivateSheet(D);
        public PageSetup PageSetup => D.Setup;
        public HPageBreaks HPageBreaks => new HPageBreaks(D);
        public VPageBreaks VPageBreaks => new VPageBreaks(D);

        public void PrintOut([Optional] object From, [Optional] object To, [Optional] object Copies, [Optional] object Preview,
            [Optional] object ActivePrinter, [Optional] object PrintToFile, [Optional] object Collate, [Optional] object PrToFileName)
            => D.PrintOut(From, To, PrintToFile, PrToFileName);
    }

    public class PageSetup
    {
        internal int[] Area;
        internal int ZoomPercent = 100;
        internal PageSetup() { }

        public bool PrintGridlines { get; set; }
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
        public XlPaperSize PaperSize { get; set; } = XlPaperSize.xlPaperLetter;
        /// <summary>
        /// A bool value is ignored and the getter always gives the stored percentage. In Excel,
        /// setting Zoom to False makes FitToPagesWide and FitToPagesTall govern scaling, and Zoom
        /// then reads False. Excel also rejects percentages outside 10 to 400, which this stub
        /// accepts.
        /// </summary>
        public object Zoom { get => ZoomPercent; set { if (!(value is bool)) ZoomPercent = Convert.ToInt32(value, CultureInfo.InvariantCulture); } }
        public double LeftMargin { get; set; } = 0.7 * 72;
        public double RightMargin { get; set; } = 0.7 * 72;
        public double TopMargin { get; set; } = 0.75 * 72;
        public double BottomMargin { get; set; } = 0.75 * 72;
        public bool CenterHorizontally { get; set; }
        public bool CenterVertically { get; set; }
        public bool Draft { get; set; }
        public XlOrder Order { get; set; } = XlOrder.xlDownThenOver;
        public XlPrintLocation PrintComments { get; set; } = XlPrintLocation.xlPrintNoComments;

        public string PrintArea
        {
            get
            {
                if (Area == null) return "";
                string a = Sx.Addr(Area[0], Area[1], true), b = Sx.Addr(Area[2], Area[3], true);
                return a == b ? a : a + ":" + b;
            }
            set => Area = string.IsNullOrEmpty(value) ? null
                : Sx.ParseA1(Sx.SplitSheet(value.TrimStart('='), out string sheet)) ?? throw Sx.Fail("Bad print area " + value);
        }
    }

    public class HPageBreaks
    {
        readonly SheetData d;
        internal HPageBreaks(SheetData d) { this.d = d; }
        public int Count => d.Breaks(true).Count;
        public HPageBreak this[int Index] => new HPageBreak(d.BreakCell(true, Index));
    }

    public class HPageBreak
    {
        internal HPageBreak(Range location) { Location = location; }
        public Range Location { get; }
    }

    public class VPageBreaks
    {
        readonly SheetData d;
        internal VPageBreaks(SheetData d) { this.d = d; }
        public int Count => d.Breaks(false).Count;
        public VPageBreak this[int Index] => new VPageBreak(d.BreakCell(false, Index));
    }

    public class VPageBreak
    {
        internal VPageBreak(Range location) { Location = location; }
        public Range Location { get; }
    }

    public class Range
    {
        internal readonly SheetData D;
        internal readonly int R1, C1, R2, C2;
        readonly int mode; // 0 cells, 1 rows, 2 columns

        internal Range(SheetData d, int r1, int c1, int r2, int c2, int mode = 0)
        {
            D = d; R1 = r1; C1 = c1; R2 = r2; C2 = c2;
            this.mode = mode;
        }

        /// <summary>
        /// Font, alignment and indent all read the top-left cell's style, so a range with mixed
        /// formatting reports that cell's values. Excel gives null for a property whose value
        /// differs across the range.
        /// </summary>
        CellStyle Style => D.StyleAt(R1, C1);
        public object Left => D.ColLeft(C1);
        public object Top => D.RowTop(R1);
        public object Width => D.ColLeft(C2 + 1) - D.ColLeft(C1);
        public object Height => D.RowTop(R2 + 1) - D.RowTop(R1);
        public int Row => R1;
        public int Column => C1;
        public Range Rows => new Range(D, R1, C1, R2, C2, 1);
        public Range Columns => new Range(D, R1, C1, R2, C2, 2);
        public int Count => mode == 1 ? R2 - R1 + 1 : mode == 2 ? C2 - C1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1);
        // The displayed text of the first cell.
        public object Text => D.At(R1, C1)?.Text ?? "";
        public Font Font => new Font(Style);
        public object HorizontalAlignment => Style.HAlign;
        public object VerticalAlignment => Style.VAlign;
        public object IndentLevel => Style.Indent;

        // In characters of the standard font; null when the columns' widths differ, as in Excel.
        public object ColumnWidth
        {
            get
            {
                double w = D.ColWidth(C1);
                for (int c = C1 + 1; c <= C2; c++) if (D.ColWidth(c) != w) return null;
                return Math.Max(0, (w * 4 / 3 - 5) / 7);
            }
        }
    }

    public class Font
    {
        readonly CellStyle style;
        internal Font(CellStyle style) { this.style = style; }
        public object Name => style.FontName;
        public object Size => style.Size;
        public object FontStyle => style.Bold ? (style.Italic ? "Bold Italic" : "Bold") : (style.Italic ? "Italic" : "Regular");
    }

    public class Hyperlinks
    {
        readonly List<Hyperlink> links = new List<Hyperlink>();

        internal Hyperlinks(SheetData d)
        {
            foreach (Cell c in d.Cells.Values)
                if (!string.IsNullOrEmpty(c.HRef))
                    links.Add(new Hyperlink(new Range(d, c.Row, c.Col, c.Row + c.MergeDown, c.Col + c.MergeAcross), c.HRef));
        }

        public int Count => links.Count;

        public Hyperlink this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                return i >= 1 && i <= links.Count ? links[i - 1] : throw Sx.Fail("No hyperlink " + i);
            }
        }
    }

    public class Hyperlink
    {
        internal Hyperlink(Range range, string href)
        {
            Range = range;
            int hash = href.IndexOf('#');
            Address = hash == 0 ? null : hash < 0 ? href : href.Substring(0, hash);
            SubAddress = hash < 0 || hash == href.Length - 1 ? null : href.Substring(hash + 1);
        }

        // 0 for a cell link (msoHyperlinkRange), 1 for a shape link; the file holds cell links only.
        public int Type => 0;
        public Range Range { get; }
        public Shape Shape => throw Sx.Fail("This hyperlink is on a cell, not a shape.");
        public string Address { get; }
        public string SubAddress { get; }
    }

    public class Shape
    {
        internal Shape(Range topLeft, Range bottomRight) { TopLeftCell = topLeft; BottomRightCell = bottomRight; }
        public Range TopLeftCell { get; }
        public Range BottomRightCell { get; }
    }
}

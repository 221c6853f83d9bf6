// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), written for this project
// because Excel can't run here: the internal sheet model read from SpreadsheetML, its geometry,
// its page layout and its printing as DSC PostScript.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    internal static class Sx
    {
        internal const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
        internal const string O = "urn:schemas-microsoft-com:office:office";
        internal const string XL = "urn:schemas-microsoft-com:office:excel";

        // An attribute by local name, as ss:, x: or unprefixed.
        internal static string Attr(XmlElement e, string name) =>
            e.HasAttribute(name, SS) ? e.GetAttribute(name, SS) : e.HasAttribute(name, XL) ? e.GetAttribute(name, XL)
            : e.HasAttribute(name) ? e.GetAttribute(name) : null;

        internal static IEnumerable<XmlElement> Kids(XmlNode n, string local)
        {
            if (n == null) yield break;
            foreach (XmlNode k in n.ChildNodes)
                if (k is XmlElement e && (local == null || e.LocalName == local)) yield return e;
        }

        internal static XmlElement Kid(XmlNode n, string local)
        {
            foreach (XmlElement e in Kids(n, local)) return e;
            return null;
        }

        internal static bool On(string v) => v != null && (v.Trim() == "1" || v.Trim().ToLowerInvariant() == "true");

        internal static double Num(string s, double def) =>
            s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : def;

        internal static int Int(string s, int def) => (int)Math.Round(Num(s, def));
        internal static bool IsMissing(object o) => o == null || o is System.Reflection.Missing;
        internal static COMException Fail(string msg) => new COMException(msg, unchecked((int)0x800A03EC));

        internal static string Addr(int r, int c, bool abs)
        {
            string s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return abs ? "$" + s + "$" + r : s + r;
        }

        static readonly Regex A1 = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
        static readonly Regex R1C1 = new Regex(@"^R(\d+)C(\d+)(?::R(\d+)C(\d+))?$", RegexOptions.IgnoreCase);

        // "B2", "$B$2", "A1:C20" -> {r1, c1, r2, c2}; null if not such an address.
        internal static int[] ParseA1(string s)
        {
            Match m = A1.Match(s.Trim());
            if (!m.Success) return null;
            int g = m.Groups[3].Success ? 3 : 1;
            return Box(m.Groups[2].Value, Col(m.Groups[1].Value), m.Groups[g + 1].Value, Col(m.Groups[g].Value));
        }

        // "=Sheet1!R1C1:R20C3" -> {1, 1, 20, 3}; null if not a cell block.
        internal static int[] ParseR1C1(string s)
        {
            Match m = R1C1.Match(SplitSheet((s ?? "").TrimStart('=').Split(',')[0], out string sheet));
            if (!m.Success) return null;
            int g = m.Groups[3].Success ? 3 : 1;
            return Box(m.Groups[1].Value, Num(m.Groups[2].Value, 0), m.Groups[g].Value, Num(m.Groups[g + 1].Value, 0));
        }

        static double Col(string letters)
        {
            int c = 0;
            foreach (char ch in letters.ToUpperInvariant()) c = c * 26 + ch - 'A' + 1;
            return c;
        }

        static int[] Box(string r1, double c1, string r2, double c2)
        {
            int a = Int(r1, 0), b = Int(r2, 0);
            if (Math.Min(a, b) < 1 || Math.Min(c1, c2) < 1) return null;
            return new[] { Math.Min(a, b), (int)Math.Min(c1, c2), Math.Max(a, b), (int)Math.Max(c1, c2) };
        }

        // "Sheet!A1" or "'Q1 Sales'!B2" -> sheet name (null if none) and the address.
        internal static string SplitSheet(string s, out string sheet)
        {
            int bang = s.LastIndexOf('!');
            sheet = bang < 0 ? null : s.Substring(0, bang).Trim();
            if (sheet != null && sheet.Length > 1 && sheet[0] == '\'' && sheet[sheet.Length - 1] == '\'')
                sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
            return s.Substring(bang + 1);
        }
    }

    internal sealed class CellStyle
    {
        internal string FontName = "Calibri";
        internal double Size = 11;
        internal bool Bold, Italic;
        internal int HAlign = 1, VAlign = -4107, Indent;
        internal CellStyle Clone() => (CellStyle)MemberwiseClone();
    }

    internal sealed class Cell
    {
        internal int Row, Col, MergeAcross, MergeDown;
        internal string Text = "", Type, HRef, Comment;
        internal CellStyle Style;
    }

    internal enum SheetKind { Worksheet, Chart, Dialog }

    internal sealed class SheetData
    {
        internal readonly Workbook Book;
        internal readonly XmlElement Element;
        internal readonly SheetKind Kind;
        internal readonly string Name;
        internal object Wrapper;
        internal bool SelectedInFile;
        internal readonly SortedDictionary<long, Cell> Cells = new SortedDictionary<long, Cell>(); // row-major
        readonly Dictionary<int, double> colW = new Dictionary<int, double>(), rowH = new Dictionary<int, double>();
        double defColW = 48, defRowH = 15;
        internal readonly PageSetup Setup = new PageSetup();
        readonly List<int> rowBreaks = new List<int>(), colBreaks = new List<int>(); // last row/column before a break

        static long Key(int r, int c) => ((long)r << 20) | (uint)c;

        internal SheetData(Workbook book, XmlElement ws, int number)
        {
            Book = book;
            Element = ws;
            Name = Sx.Attr(ws, "Name") ?? "Sheet" + number;
            string type = Sx.Attr(ws, "SheetType");
            Kind = type == "Chart" ? SheetKind.Chart : type == "DialogSheet" ? SheetKind.Dialog : SheetKind.Worksheet;
            foreach (XmlElement nr in Sx.Kids(Sx.Kid(ws, "Names"), "NamedRange"))
                if (Sx.Attr(nr, "Name") == "Print_Area") Setup.Area = Sx.ParseR1C1(Sx.Attr(nr, "RefersTo"));
            LoadTable(Sx.Kid(ws, "Table"));
            LoadOptions(Sx.Kid(ws, "WorksheetOptions"));
            XmlElement pb = Sx.Kid(ws, "PageBreaks");
            foreach (XmlElement b in Sx.Kids(Sx.Kid(pb, "ColBreaks"), "ColBreak")) colBreaks.Add(Sx.Int(Sx.Kid(b, "Column")?.InnerText, 0));
            foreach (XmlElement b in Sx.Kids(Sx.Kid(pb, "RowBreaks"), "RowBreak")) rowBreaks.Add(Sx.Int(Sx.Kid(b, "Row")?.InnerText, 0));
        }

        void LoadTable(XmlElement t)
        {
            if (t == null) return;
            defColW = Sx.Num(Sx.Attr(t, "DefaultColumnWidth"), defColW);
            defRowH = Sx.Num(Sx.Attr(t, "DefaultRowHeight"), defRowH);
            int col = 0, row = 0;
            foreach (XmlElement e in Sx.Kids(t, null))
            {
                bool isCol = e.LocalName == "Column";
                if (!isCol && e.LocalName != "Row") continue;
                int at = Sx.Int(Sx.Attr(e, "Index"), (isCol ? col : row) + 1), span = Math.Max(0, Sx.Int(Sx.Attr(e, "Span"), 0));
                string size = Sx.On(Sx.Attr(e, "Hidden")) ? "0" : Sx.Attr(e, isCol ? "Width" : "Height");
                for (int k = 0; size != null && k <= span; k++) (isCol ? colW : rowH)[at + k] = Sx.Num(size, 0);
                if (isCol) col = at + span;
                else
                {
                    row = at + span;
                    int c = 0;
                    foreach (XmlElement ce in Sx.Kids(e, "Cell"))
                    {
                        c = Sx.Int(Sx.Attr(ce, "Index"), c + 1);
                        Cell cell = new Cell { Row = at, Col = c, Style = Book.StyleOf(Sx.Attr(ce, "StyleID")), HRef = Sx.Attr(ce, "HRef") };
                        cell.MergeAcross = Math.Max(0, Sx.Int(Sx.Attr(ce, "MergeAcross"), 0));
                        cell.MergeDown = Math.Max(0, Sx.Int(Sx.Attr(ce, "MergeDown"), 0));
                        XmlElement data = Sx.Kid(ce, "Data"), note = Sx.Kid(ce, "Comment");
                        if (data != null)
                        {
                            cell.Type = Sx.Attr(data, "Type") ?? "String";
                            cell.Text = cell.Type != "Boolean" ? data.InnerText : Sx.On(data.InnerText) ? "TRUE" : "FALSE";
                        }
                        if (note != null) cell.Comment = (Sx.Kid(note, "Data") ?? note).InnerText;
                        Cells[Key(at, c)] = cell;
                        c += cell.MergeAcross;
                    }
                }
            }
        }

        void LoadOptions(XmlElement opts)
        {
            PageSetup p = Setup;
            XmlElement layout = Sx.Kid(Sx.Kid(opts, "PageSetup"), "Layout"), m = Sx.Kid(Sx.Kid(opts, "PageSetup"), "PageMargins");
            if (layout != null)
            {
                if (Sx.Attr(layout, "Orientation") == "Landscape") p.Orientation = XlPageOrientation.xlLandscape;
                p.CenterHorizontally = Sx.On(Sx.Attr(layout, "CenterHorizontal"));
                p.CenterVertically = Sx.On(Sx.Attr(layout, "CenterVertical"));
            }
            if (m != null)
            {
                p.LeftMargin = Sx.Num(Sx.Attr(m, "Left"), 0.7) * 72;
                p.RightMargin = Sx.Num(Sx.Attr(m, "Right"), 0.7) * 72;
                p.TopMargin = Sx.Num(Sx.Attr(m, "Top"), 0.75) * 72;
                p.BottomMargin = Sx.Num(Sx.Attr(m, "Bottom"), 0.75) * 72;
            }
            XmlElement pr = Sx.Kid(opts, "Print");
            if (pr != null)
            {
                p.PaperSize = (XlPaperSize)Sx.Int(Sx.Kid(pr, "PaperSizeIndex")?.InnerText, 1);
                p.ZoomPercent = Sx.Int(Sx.Kid(pr, "Scale")?.InnerText, 100);
                if (Sx.Kid(pr, "LeftToRight") != null) p.Order = XlOrder.xlOverThenDown;
                p.Draft = Sx.Kid(pr, "Draft") != null;
                p.PrintGridlines = Sx.Kid(pr, "Gridlines") != null;
                string cl = Sx.Kid(pr, "CommentsLayout")?.InnerText.Trim();
                p.PrintComments = cl == "SheetEnd" ? XlPrintLocation.xlPrintSheetEnd
                    : cl == "InPlace" ? XlPrintLocation.xlPrintInPlace : XlPrintLocation.xlPrintNoComments;
            }
            SelectedInFile = Sx.Kid(opts, "Selected") != null;
        }

        internal Cell At(int r, int c) => Cells.TryGetValue(Key(r, c), out Cell cell) ? cell : null;
        internal CellStyle StyleAt(int r, int c) => At(r, c)?.Style ?? Book.StyleOf(null);
        internal double ColWidth(int c) => colW.TryGetValue(c, out double w) ? w : defColW;
        internal double RowHeight(int r) => rowH.TryGetValue(r, out double h) ? h : defRowH;

        // Points from the sheet's left edge to column c.
        internal double ColLeft(int c)
        {
            double x = (c - 1) * defColW;
            foreach (var kv in colW) if (kv.Key < c) x += kv.Value - defColW;
            return x;
        }

        internal double RowTop(int r)
        {
            double y = (r - 1) * defRowH;
            foreach (var kv in rowH) if (kv.Key < r) y += kv.Value - defRowH;
            return y;
        }

        // From the top-left-most to the bottom-right-most cell with text or a comment; null if none.
        internal int[] UsedBounds()
        {
            int[] b = null;
            foreach (Cell c in Cells.Values)
            {
                if (c.Text.Length == 0 && c.Comment == null) continue;
                if (b == null) b = new[] { c.Row, c.Col, c.Row, c.Col };
                b[0] = Math.Min(b[0], c.Row); b[1] = Math.Min(b[1], c.Col);
                b[2] = Math.Max(b[2], c.Row); b[3] = Math.Max(b[3], c.Col);
            }
            return b;
        }

        internal Range GetRange(object cell1, object cell2)
        {
            Range a = ToRange(cell1), b = Sx.IsMissing(cell2) ? a : ToRange(cell2);
            if (b.D != a.D) throw Sx.Fail("The two cells are on different sheets.");
            return new Range(a.D, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
        }

        Range ToRange(object o)
        {
            if (o is Range r) return r;
            string addr = Sx.SplitSheet(o as string ?? throw Sx.Fail("A range address is needed."), out string sheet);
            SheetData d = sheet == null ? this : Book.Find(sheet);
            int[] b = d == null ? null : Sx.ParseA1(addr);
            return b != null ? new Range(d, b[0], b[1], b[2], b[3]) : throw Sx.Fail("Bad range address " + o);
        }

        // Paper in points, landscape swapped.
        internal void Paper(out double w, out double h)
        {
            // Only Letter, Tabloid, Legal, A3, A4 and A5 are known to this stub, and any other
            // PaperSize index is measured as Letter because IndexOf gives -1 and so slot 0, while
            // Excel uses the real dimensions of each paper size it supports.
            int i = Array.IndexOf(new[] { 3, 5, 8, 9, 11 }, (int)Setup.PaperSize) + 1;
            w = new double[] { 612, 792, 612, 842, 595, 420 }[i];
            h = new double[] { 792, 1224, 1008, 1191, 842, 595 }[i];
            if (Setup.Orientation == XlPageOrientation.xlLandscape) { double t = w; w = h; h = t; }
        }

        // What prints: the print area, else A1 to the used range's end; null when nothing prints.
        internal int[] PrintedArea()
        {
            int[] u = UsedBounds();
            return Setup.Area ?? (u == null ? null : new[] { 1, 1, u[2], u[3] });
        }

        // The first row (or column) of each page after the first: manual breaks, and automatic ones
        // where the zoomed rows (columns) would overflow the printable height (width).
        internal List<int> Breaks(bool rows)
        {
            List<int> list = new List<int>();
            int[] a = PrintedArea();
            if (a == null || Kind == SheetKind.Chart) return list;
            Paper(out double w, out double h);
            double avail = rows ? h - Setup.TopMargin - Setup.BottomMargin : w - Setup.LeftMargin - Setup.RightMargin;
            double zoom = Setup.ZoomPercent / 100.0, used = 0;
            int first = rows ? a[0] : a[1];
            for (int i = first; i <= (rows ? a[2] : a[3]); i++)
            {
                double size = (rows ? RowHeight(i) : ColWidth(i)) * zoom;
                if ((rows ? rowBreaks : colBreaks).Contains(i - 1) && i > first || used > 0 && used + size > avail + 1e-9)
                {
                    list.Add(i);
                    first = i;
                    used = 0;
                }
                used += size;
            }
            return list;
        }

        // A break's Location: the cell in column A (row 1) of the first row (column) after the break.
        internal Range BreakCell(bool rows, int index)
        {
            List<int> b = Breaks(rows);
            if (index < 1 || index > b.Count) throw Sx.Fail("No page break " + index);
            int at = b[index - 1];
            return rows ? new Range(this, at, 1, at, 1) : new Range(this, 1, at, 1, at);
        }

        // The sheet's pages in print order as {r1, c1, r2, c2}; a chart without cells has one null page.
        internal List<int[]> Pages()
        {
            List<int[]> pages = new List<int[]>();
            int[] a = PrintedArea();
            if (Kind == SheetKind.Chart || a == null)
            {
                if (Kind == SheetKind.Chart) pages.Add(a);
                return pages;
            }
            List<int> rs = Breaks(true), cs = Breaks(false);
            rs.Insert(0, a[0]); rs.Add(a[2] + 1);
            cs.Insert(0, a[1]); cs.Add(a[3] + 1);
            int nr = rs.Count - 1, nc = cs.Count - 1;
            bool across = Setup.Order == XlOrder.xlOverThenDown;
            for (int i = 0; i < nr * nc; i++)
            {
                int pr = across ? i / nc : i % nr, pc = across ? i % nc : i / nr;
                pages.Add(new[] { rs[pr], cs[pc], rs[pr + 1] - 1, cs[pc + 1] - 1 });
            }
            return pages;
        }

        // The comments as printed at the sheet's end, a page's worth of lines each.
        internal List<List<string>> CommentPages()
        {
            Paper(out double w, out double h);
            int per = Math.Max(1, (int)((h - Setup.TopMargin - Setup.BottomMargin) / CommentLineHeight));
            List<List<string>> pages = new List<List<string>>();
            foreach (Cell c in Cells.Values)
            {
                if (c.Comment == null || Kind == SheetKind.Chart) continue; // a chart sheet prints one page only
                if (pages.Count == 0 || pages[pages.Count - 1].Count == per) pages.Add(new List<string>());
                pages[pages.Count - 1].Add("Cell: " + Sx.Addr(c.Row, c.Col, false) + "  Comment: "
                    + c.Comment.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
            }
            return pages;
        }

        internal const double CommentLineHeight = 14;
        static readonly string[] Fonts = { "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique" };

        // Pages From..To (1-based, inclusive, missing for all): the sheet's pages, then its comment
        // pages when comments print at the sheet's end. There is no printer here, only a file.
        internal void PrintOut(object from, object to, object printToFile, object fileName)
        {
            string file = fileName as string;
            // With no file name this stub prints nothing and returns, unlike Excel, which sends
            // the pages to the active printer; with PrintToFile true it throws, while Excel
            // prompts the user for an output file name.
            if (string.IsNullOrEmpty(file))
            {
                if (printToFile is bool && (bool)printToFile) throw Sx.Fail("PrintOut to a file needs PrToFileName.");
                return;
            }
            List<int[]> areas = Pages();
            List<List<string>> notes = Setup.PrintComments == XlPrintLocation.xlPrintSheetEnd
                ? CommentPages() : new List<List<string>>();
            int first = Sx.IsMissing(from) ? 1 : Math.Max(1, Convert.ToInt32(from, CultureInfo.InvariantCulture));
            int last = Math.Min(areas.Count + notes.Count, Sx.IsMissing(to) ? int.MaxValue : Convert.ToInt32(to, CultureInfo.InvariantCulture));
            Paper(out double w, out double h);
            StringBuilder ps = new StringBuilder("%!PS-Adobe-3.0\n%%Creator: Microsoft.Office.Interop.Excel stand-in\n");
            ps.Append("%%Title: ").Append(Escape(Book.Name + " - " + Name)).Append('\n');
            ps.Append("%%Pages: ").Append(Math.Max(0, last - first + 1)).Append("\n%%EndComments\n%%BeginProlog\n");
            ps.Append("/ReEnc { findfont dup length dict begin { 1 index /FID ne { def } { pop pop } ifelse } forall\n");
            ps.Append("  /Encoding ISOLatin1Encoding 256 array copy dup 45 /hyphen put def currentdict end definefont pop } bind def\n");
            foreach (string f in Fonts) ps.Append('/').Append(f).Append("-Latin1 /").Append(f).Append(" ReEnc\n");
            ps.Append("%%EndProlog\n");
            for (int p = first; p <= last; p++)
            {
                ps.Append("%%Page: ").Append(p - first + 1).Append(' ').Append(p - first + 1).Append('\n');
                ps.Append("<< /PageSize [").Append(F(w)).Append(' ').Append(F(h)).Append("] >> setpagedevice\n");
                if (p <= areas.Count) DrawArea(ps, areas[p - 1], w, h);
                else
                {
                    List<string> lines = notes[p - areas.Count - 1];
                    for (int i = 0; i < lines.Count; i++)
                        Text(ps, 0, 10, Setup.LeftMargin, h - Setup.TopMargin - (i + 1) * CommentLineHeight, lines[i]);
                }
                ps.Append("showpage\n");
            }
            File.WriteAllText(file.Replace('\\', '/'), ps.Append("%%Trailer\n%%EOF\n").ToString(), Encoding.ASCII);
        }

        // The cells of block a, at their places inside the margins, scaled by the zoom.
        void DrawArea(StringBuilder ps, int[] a, double w, double h)
        {
            double zoom = Setup.ZoomPercent / 100.0, left = Setup.LeftMargin, top = Setup.TopMargin;
            if (a == null)
            {
                // A chart sheet prints only its name as text in this stub, while Excel draws the
                // chart itself.
                Text(ps, 0, 12 * zoom, left, h - top - 12 * zoom, Name); // a chart sheet without cells
                return;
            }
            double x0 = ColLeft(a[1]), y0 = RowTop(a[0]), cw = ColLeft(a[3] + 1) - x0, ch = RowTop(a[2] + 1) - y0;
            if (Setup.CenterHorizontally) left += Math.Max(0, (w - Setup.LeftMargin - Setup.RightMargin - cw * zoom) / 2);
            if (Setup.CenterVertically) top += Math.Max(0, (h - Setup.TopMargin - Setup.BottomMargin - ch * zoom) / 2);
            // Only cell text is drawn in this stub: gridlines, borders, fills and in-place
            // comments are left out even when PrintGridlines or PrintComments asks for them,
            // unlike Excel, which prints them.
            foreach (Cell c in Cells.Values)
            {
                if (c.Text.Length == 0 || c.Row < a[0] || c.Row > a[2] || c.Col < a[1] || c.Col > a[3]) continue;
                CellStyle st = c.Style ?? Book.StyleOf(null);
                double cellLeft = ColLeft(c.Col) - x0, cellWidth = ColLeft(c.Col + c.MergeAcross + 1) - ColLeft(c.Col);
                double cellTop = RowTop(c.Row) - y0, cellHeight = RowTop(c.Row + c.MergeDown + 1) - RowTop(c.Row);
                // Text width is estimated as half the font size per character, and every font
                // becomes Helvetica in this stub, so right-aligned and centred text lands only
                // roughly where Excel puts it; Excel measures the glyphs of the cell's own font.
                double size = st.Size * zoom, textWidth = 0.5 * size * c.Text.Length;
                int align = st.HAlign != 1 ? st.HAlign : c.Type == "Number" ? -4152 : c.Type == "Boolean" ? -4108 : -4131;
                double x = align == -4152 ? left + (cellLeft + cellWidth) * zoom - 2 * zoom - textWidth
                    : align == -4108 || align == 7 ? left + cellLeft * zoom + (cellWidth * zoom - textWidth) / 2
                    : left + cellLeft * zoom + 2 * zoom;
                Text(ps, (st.Bold ? 1 : 0) + (st.Italic ? 2 : 0), size, x, h - top - (cellTop + cellHeight) * zoom + 3 * zoom, c.Text);
            }
        }

        static void Text(StringBuilder ps, int font, double size, double x, double y, string text) =>
            ps.Append('/').Append(Fonts[font]).Append("-Latin1 findfont ").Append(F(size)).Append(" scalefont setfont ")
                .Append(F(x)).Append(' ').Append(F(y)).Append(" moveto (").Append(Escape(text)).Append(") show\n");

        static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        // A PostScript string body: ( ) \ escaped, Latin-1 as octal escapes, other characters as '?'.
        static string Escape(string s)
        {
            StringBuilder b = new StringBuilder();
            foreach (char ch in s)
                if (ch == '(' || ch == ')' || ch == '\\') b.Append('\\').Append(ch);
                else if (ch > 255) b.Append('?');
                else if (ch < 32) b.Append(' ');
                else if (ch > 126) b.Append('\\').Append(Convert.ToString(ch, 8));
                else b.Append(ch);
            return b.ToString();
        }
    }
}

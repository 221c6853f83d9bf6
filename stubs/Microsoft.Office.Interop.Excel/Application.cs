// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), written for this project
// because Excel can't run here (and the real interop package isn't served). It offers only the
// types and members the project calls, with the real interop's names and signatures, and does the
// work itself: Workbooks.Open reads a workbook saved as "XML Spreadsheet 2003" (SpreadsheetML),
// Save writes it back, and PrintOut writes the sheet's pages as DSC PostScript.
// The XML Spreadsheet 2003 format has no chart or dialog sheets, so a <Worksheet> element with the
// attribute x:SheetType="Chart" or x:SheetType="DialogSheet" stands for a chart sheet or a dialog
// sheet.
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
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }

    public enum XlPaperSize
    {
        xlPaperLetter = 1, xlPaperTabloid = 3, xlPaperLegal = 5, xlPaperA3 = 8, xlPaperA4 = 9, xlPaperA5 = 11
    }

    public enum XlOrder { xlDownThenOver = 1, xlOverThenDown = 2 }

    public enum XlPrintLocation { xlPrintSheetEnd = 1, xlPrintInPlace = 16, xlPrintNoComments = -4142 }

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    }

    public class Application : AppEvents_Event
    {
        internal readonly List<Workbook> OpenBooks = new List<Workbook>();
        readonly List<Workbook> recent = new List<Workbook>(); // activation order: the last one is active
        internal int NewCount;
        AppEvents_NewWorkbookEventHandler newWorkbook;

        public Application()
        {
            Workbooks = new Workbooks(this);
            Windows = new Windows(this);
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        // Only through AppEvents_Event, as on real Excel where NewWorkbook is also a property.
        event AppEvents_NewWorkbookEventHandler AppEvents_Event.NewWorkbook
        {
            add { newWorkbook += value; }
            remove { newWorkbook -= value; }
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => recent.Count == 0 ? null : recent[recent.Count - 1];
        public Window ActiveWindow => ActiveWorkbook == null ? null : new Window(ActiveWorkbook);
        /// <summary>
        /// Visible is only stored in this stub and no window appears or hides, unlike Excel, where
        /// setting it shows or hides the application window.
        /// </summary>
        public bool Visible { get; set; }
        public Windows Windows { get; }
        /// <summary>
        /// The version is a fixed string in this stub, whereas Excel reports the version of the
        /// installation that is running.
        /// </summary>
        public string Version => "16.0";
        public Range get_Range(object Cell1, [Optional] object Cell2) => ActiveData().GetRange(Cell1, Cell2);

        static readonly Regex GetDocument = new Regex(@"^\s*GET\.DOCUMENT\(\s*(50|51)\s*(?:,\s*""([^""]*)""\s*)?\)\s*$", RegexOptions.IgnoreCase);

        // GET.DOCUMENT(50): the active sheet's printed pages; GET.DOCUMENT(51): the pages its comments
        // take when printed at the sheet's end. Other macros aren't supported.
        public object ExecuteExcel4Macro(string String)
        {
            Match m = GetDocument.Match(String ?? "");
            if (!m.Success) throw Sx.Fail("This stand-in runs only GET.DOCUMENT(50) and GET.DOCUMENT(51).");
            SheetData d = ActiveData();
            if (m.Groups[2].Success) d = d.Book.Find(m.Groups[2].Value) ?? throw Sx.Fail("No sheet " + m.Groups[2].Value);
            return m.Groups[1].Value == "50" ? d.Pages().Count : d.CommentPages().Count;
        }

        SheetData ActiveData() => (ActiveWorkbook ?? throw Sx.Fail("No workbook is open.")).Active;

        internal void Activate(Workbook wb)
        {
            if (!OpenBooks.Contains(wb)) return;
            recent.Remove(wb);
            recent.Add(wb);
        }

        internal void Added(Workbook wb, bool isNew)
        {
            OpenBooks.Add(wb);
            Activate(wb);
            if (isNew) newWorkbook?.Invoke(wb);
            else WorkbookOpen?.Invoke(wb);
        }

        internal void Remove(Workbook wb)
        {
            OpenBooks.Remove(wb);
            recent.Remove(wb);
        }

        internal void RaiseBeforeClose(Workbook wb, ref bool cancel) => WorkbookBeforeClose?.Invoke(wb, ref cancel);
        /// <summary>
        /// SaveAsUI is always false in this stub because no Save As dialog exists, while Excel
        /// passes true when it shows that dialog before saving.
        /// </summary>
        internal void RaiseBeforeSave(Workbook wb, ref bool cancel) => WorkbookBeforeSave?.Invoke(wb, false, ref cancel);
    }

    public class Workbooks
    {
        readonly Application app;
        internal Workbooks(Application app) { this.app = app; }

        public int Count => app.OpenBooks.Count;

        // Reads an XML Spreadsheet 2003 file; a file open already is just activated.
        public Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly,
            [Optional] object Format, [Optional] object Password, [Optional] object WriteResPassword,
            [Optional] object IgnoreReadOnlyRecommended, [Optional] object Origin, [Optional] object Delimiter,
            [Optional] object Editable, [Optional] object Notify, [Optional] object Converter,
            [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad)
        {
            // Every optional argument is ignored in this stub, so ReadOnly, Password, UpdateLinks,
            // Format and the rest change nothing, unlike Excel, which applies each of them when
            // opening the file.
            string path = Path.GetFullPath((Filename ?? "").Replace('\\', '/'));
            Workbook wb = app.OpenBooks.Find(b => b.Path == path);
            if (wb != null)
            {
                app.Activate(wb);
                return wb;
            }
            if (!File.Exists(path)) throw Sx.Fail("'" + path + "' could not be found.");
            // Only XML Spreadsheet 2003 files load in this stub; any other file fails as
            // unreadable XML or as not such a workbook, while Excel also opens its other file
            // formats.
            try { wb = new Workbook(app, Workbook.Read(path), path, Path.GetFileName(path)); }
            catch (System.Xml.XmlException e) { throw Sx.Fail("'" + path + "' is not readable XML: " + e.Message); }
            app.Added(wb, false);
            return wb;
        }

        // An empty unsaved workbook "Book1", "Book2", ... with one worksheet "Sheet1".
        public Workbook Add([Optional] object Template)
        {
            // Template is ignored in this stub, so every new workbook gets a single worksheet,
            // unlike Excel, where a template file or a sheet-type constant decides what the new
            // workbook contains.
            Workbook wb = new Workbook(app, Workbook.Blank(), null, "Book" + ++app.NewCount);
            app.Added(wb, true);
            return wb;
        }
    }

    public class Window
    {
        readonly Workbook book;
        internal Window(Workbook book) { this.book = book; }
        public Sheets SelectedSheets => new Sheets(book, book.SelectedObjects());
    }

    public class Windows
    {
        readonly Application app;
        internal Windows(Application app) { this.app = app; }
        /// <summary>
        /// This stub counts one window per open workbook, while Excel's Windows collection counts
        /// each window, and one workbook can have several windows open at once.
        /// </summary>
        public int Count => app.OpenBooks.Count;
    }

    public class Workbook
    {
        internal readonly Application App;
        internal string Path; // null while unsaved
        internal readonly List<SheetData> Data = new List<SheetData>();
        internal readonly List<SheetData> Selected = new List<SheetData>();
        internal SheetData Active;
        internal bool Closed;
        readonly XmlDocument doc;
        readonly List<object> sheetObjects = new List<object>();
        readonly Dictionary<string, CellStyle> styles = new Dictionary<string, CellStyle>();
        readonly DocumentProperties builtin = DocumentProperties.Builtin(), custom = new DocumentProperties();
        bool closing;

        static readonly Dictionary<string, int> Aligns = new Dictionary<string, int>
        {
            { "Left", -4131 }, { "Center", -4108 }, { "Right", -4152 }, { "Top", -4160 }, { "Bottom", -4107 },
            { "Justify", -4130 }, { "Distributed", -4117 }, { "Fill", 5 }, { "CenterAcrossSelection", 7 }, { "General", 1 }
        };

        internal Workbook(Application app, XmlDocument xml, string path, string name)
        {
            App = app;
            doc = xml;
            Path = path;
            Name = name;
            Sheets = new Sheets(this, sheetObjects);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.LocalName != "Workbook" || root.NamespaceURI != Sx.SS)
                throw Sx.Fail("Not an XML Spreadsheet 2003 workbook: " + name);
            styles[""] = new CellStyle();
            foreach (XmlElement st in Sx.Kids(Sx.Kid(root, "Styles"), "Style")) LoadStyle(st);
            foreach (XmlElement p in Sx.Kids(Sx.Kid(root, "DocumentProperties"), null)) builtin.SetFromXml(p);
            foreach (XmlElement p in Sx.Kids(Sx.Kid(root, "CustomDocumentProperties"), null)) custom.AddCustom(p);
            foreach (XmlElement nr in Sx.Kids(Sx.Kid(root, "Names"), "NamedRange"))
                Names.Set(Sx.Attr(nr, "Name"), Sx.Attr(nr, "RefersTo") ?? "=0");
            foreach (XmlElement ws in Sx.Kids(root, "Worksheet"))
            {
                SheetData d = new SheetData(this, ws, Data.Count + 1);
                d.Wrapper = d.Kind == SheetKind.Chart ? new Chart(d) : d.Kind == SheetKind.Dialog ? (object)new DialogSheet(d) : new Worksheet(d);
                Data.Add(d);
                sheetObjects.Add(d.Wrapper);
                if (d.SelectedInFile) Selected.Add(d);
            }
            if (Data.Count == 0) throw Sx.Fail("The workbook has no sheets: " + name);
            int active = Sx.Int(Sx.Kid(Sx.Kid(root, "ExcelWorkbook"), "ActiveSheet")?.InnerText, 0);
            Active = Data[Math.Max(0, Math.Min(Data.Count - 1, active))];
            if (!Selected.Contains(Active)) Selected.Add(Active);
        }

        void LoadStyle(XmlElement st)
        {
            string id = Sx.Attr(st, "ID") ?? "";
            CellStyle s = StyleOf(Sx.Attr(st, "Parent")).Clone();
            XmlElement al = Sx.Kid(st, "Alignment"), f = Sx.Kid(st, "Font");
            if (al != null)
            {
                if (Aligns.TryGetValue(Sx.Attr(al, "Horizontal") ?? "", out int ha)) s.HAlign = ha;
                if (Aligns.TryGetValue(Sx.Attr(al, "Vertical") ?? "", out int va) && va != 1 && va != 5 && va != 7) s.VAlign = va;
                s.Indent = Sx.Int(Sx.Attr(al, "Indent"), s.Indent);
            }
            if (f != null)
            {
                s.FontName = Sx.Attr(f, "FontName") ?? s.FontName;
                s.Size = Sx.Num(Sx.Attr(f, "Size"), s.Size);
                s.Bold = Sx.Attr(f, "Bold") != null ? Sx.On(Sx.Attr(f, "Bold")) : s.Bold;
                s.Italic = Sx.Attr(f, "Italic") != null ? Sx.On(Sx.Attr(f, "Italic")) : s.Italic;
            }
            styles[id] = s;
            if (id == "Default") styles[""] = s;
        }

        // A cell's style; cells without one use the "Default" style (Calibri 11, general alignment).
        internal CellStyle StyleOf(string id) => styles.TryGetValue(id ?? "", out CellStyle s) ? s : styles[""];

        internal SheetData Find(string name) =>
            Data.Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        // As in Excel: activating a sheet outside the selection makes it the only selected sheet.
        internal void ActivateSheet(SheetData d)
        {
            if (!Selected.Contains(d))
            {
                Selected.Clear();
                Selected.Add(d);
            }
            Active = d;
            App.Activate(this);
        }

        internal void SelectSheets(List<object> list)
        {
            List<SheetData> chosen = Data.FindAll(d => list.Contains(d.Wrapper));
            if (chosen.Count == 0) return;
            Selected.Clear();
            Selected.AddRange(chosen);
            if (!Selected.Contains(Active)) Active = Selected[0];
        }

        internal List<object> SelectedObjects() => Data.FindAll(Selected.Contains).ConvertAll(d => d.Wrapper);

        public string FullName => Path ?? Name;
        public string Name { get; private set; }
        public object ActiveSheet => Active.Wrapper;
        public Sheets Sheets { get; }
        public Names Names { get; } = new Names();
        public Application Application => App;
        public object BuiltinDocumentProperties => builtin;
        public object CustomDocumentProperties => custom;

        public void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook)
        {
            if (Closed) return;
            if (!closing) // a Close from inside WorkbookBeforeClose completes without raising it again
            {
                bool cancel = false;
                closing = true;
                try { App.RaiseBeforeClose(this, ref cancel); }
                finally { closing = false; }
                if (Closed || cancel) return;
            }
            // When SaveChanges is missing, this stub closes without saving, while Excel, with
            // alerts on, asks the user what to do with unsaved changes; RouteWorkbook is ignored
            // here.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                if (Filename is string file && file.Length > 0)
                {
                    Path = System.IO.Path.GetFullPath(file.Replace('\\', '/'));
                    Name = System.IO.Path.GetFileName(Path);
                }
                Save();
            }
            Closed = true;
            App.Remove(this);
        }

        public void Save()
        {
            bool cancel = false;
            App.RaiseBeforeSave(this, ref cancel);
            if (!cancel && Path != null) WriteFile();
        }

        // Writes the kept document back with the current names, active sheet and selected sheets.
        void WriteFile()
        {
            XmlElement root = doc.DocumentElement, old = Sx.Kid(root, "Names"), names = doc.CreateElement("Names", Sx.SS);
            foreach (NameItem n in Names.Items)
            {
                XmlElement nr = (XmlElement)names.AppendChild(doc.CreateElement("NamedRange", Sx.SS));
                foreach (string[] a in new[] { new[] { "Name", n.Name }, new[] { "RefersTo", (string)n.RefersTo } })
                    nr.Attributes.Append(doc.CreateAttribute("ss", a[0], Sx.SS)).Value = a[1];
            }
            if (old != null) root.RemoveChild(old);
            XmlNode firstSheet = Sx.Kid(root, "Worksheet");
            if (Names.Count > 0) root.InsertBefore(names, firstSheet);
            XmlElement wb = Sx.Kid(root, "ExcelWorkbook")
                ?? (XmlElement)root.InsertBefore(doc.CreateElement("x", "ExcelWorkbook", Sx.XL), Sx.Kid(root, "Styles") ?? Sx.Kid(root, "Names") ?? firstSheet);
            (Sx.Kid(wb, "ActiveSheet") ?? wb.AppendChild(doc.CreateElement("x", "ActiveSheet", Sx.XL))).InnerText =
                Data.IndexOf(Active).ToString(CultureInfo.InvariantCulture);
            foreach (SheetData d in Data)
            {
                XmlNode opts = Sx.Kid(d.Element, "WorksheetOptions") ?? d.Element.AppendChild(doc.CreateElement("x", "WorksheetOptions", Sx.XL));
                XmlElement sel = Sx.Kid(opts, "Selected");
                if (Selected.Contains(d) && sel == null) opts.AppendChild(doc.CreateElement("x", "Selected", Sx.XL));
                if (!Selected.Contains(d) && sel != null) opts.RemoveChild(sel);
            }
            // Names may hold characters XML 1.0 forbids (such as \u0001); they are written as character references.
            using (XmlWriter w = XmlWriter.Create(Path, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CheckCharacters = false }))
                doc.Save(w);
        }

        internal static XmlDocument Read(string path)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            using (XmlReader r = XmlReader.Create(path, new XmlReaderSettings { CheckCharacters = false, DtdProcessing = DtdProcessing.Ignore }))
                doc.Load(r);
            return doc;
        }

        internal static XmlDocument Blank()
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<?xml version=\"1.0\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n<Workbook xmlns=\"" + Sx.SS
                + "\" xmlns:o=\"" + Sx.O + "\" xmlns:x=\"" + Sx.XL + "\" xmlns:ss=\"" + Sx.SS
                + "\">\n <Worksheet ss:Name=\"Sheet1\">\n  <Table/>\n </Worksheet>\n</Workbook>\n");
            return doc;
        }
    }

    public class Names
    {
        internal readonly List<NameItem> Items = new List<NameItem>();
        internal Names() { }

        public int Count => Items.Count;

        // Adding an existing name replaces its value.
        public Name Add(object Name, object RefersTo, [Optional] object Visible, [Optional] object MacroType,
            [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal,
            [Optional] object RefersToLocal, [Optional] object CategoryLocal, [Optional] object RefersToR1C1,
            [Optional] object RefersToR1C1Local)
        {
            string name = (Sx.IsMissing(Name) ? NameLocal : Name) as string;
            object value = Sx.IsMissing(RefersTo) ? RefersToLocal : RefersTo;
            if (string.IsNullOrEmpty(name) || Sx.IsMissing(value)) throw Sx.Fail("Names.Add needs a name and a value.");
            return Set(name, NameItem.Formula(value));
        }

        public Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo)
        {
            object key = Sx.IsMissing(Index) ? IndexLocal : Index;
            if (key is string s) return Find(s) ?? throw Sx.Fail("No name " + s);
            int i = Sx.IsMissing(key) ? 0 : Convert.ToInt32(key, CultureInfo.InvariantCulture);
            return i >= 1 && i <= Items.Count ? Items[i - 1] : throw Sx.Fail("No name " + i);
        }

        NameItem Find(string name) => Items.Find(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));

        internal NameItem Set(string name, string refersTo)
        {
            NameItem n = Find(name);
            if (n == null) Items.Add(n = new NameItem(this, name));
            n.RefersTo = refersTo;
            return n;
        }
    }

    public interface Name
    {
        string Name { get; }
        object RefersTo { get; set; }
        void Delete();
    }

    internal sealed class NameItem : Name
    {
        readonly Names owner;
        string refersTo;
        internal NameItem(Names owner, string name) { this.owner = owner; Name = name; }

        public string Name { get; }
        public object RefersTo { get => refersTo; set => refersTo = Formula(value); }
        public void Delete() => owner.Items.Remove(this);

        // As Excel keeps a name's value: a formula as given, else a number ("=3") or quoted text ("=\"a\"").
        internal static string Formula(object v)
        {
            if (v is bool) return (bool)v ? "=TRUE" : "=FALSE";
            if (!(v is string s)) return "=" + Convert.ToString(v, CultureInfo.InvariantCulture);
            if (s.StartsWith("=")) return s;
            NumberStyles ns = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;
            return double.TryParse(s, ns, CultureInfo.InvariantCulture, out double d) && !double.IsInfinity(d)
                ? "=" + s : "=\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

    // Office's DocumentProperties and DocumentProperty, which the callers reach by reflection only.
    internal sealed class DocumentProperties
    {
        readonly List<DocumentProperty> items = new List<DocumentProperty>();

        internal static DocumentProperties Builtin()
        {
            DocumentProperties p = new DocumentProperties();
            foreach (string n in ("Title|Subject|Author|Keywords|Comments|Template|Last Author|Revision Number|Application Name|"
                + "Last Print Date|Creation Date|Last Save Time|Total Editing Time|Number of Pages|Number of Words|"
                + "Number of Characters|Security|Category|Format|Manager|Company|Number of Bytes|Number of Lines|"
                + "Number of Paragraphs|Hyperlink base|Content type|Content status|Language|Document version").Split('|'))
                p.items.Add(new DocumentProperty { Name = n });
            return p;
        }

        public int Count => items.Count;

        public object Item(object Index)
        {
            if (Index is string name) return Find(name) ?? throw new ArgumentException("No document property " + name);
            int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
            return i >= 1 && i <= items.Count ? items[i - 1] : throw new ArgumentException("No document property " + i);
        }

        DocumentProperty Find(string name) => items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        // <o:Author>, <o:LastAuthor>, <o:Description>, <o:Created> ... set the built-in property.
        internal void SetFromXml(XmlElement e)
        {
            string key = e.LocalName, text = e.InnerText;
            int i = Array.IndexOf("Description|LastAuthor|Revision|TotalTime|Created|LastSaved|LastPrinted|HyperlinkBase".Split('|'), key);
            if (i >= 0) key = "Comments|Last Author|Revision Number|Total Editing Time|Creation Date|Last Save Time|Last Print Date|Hyperlink base".Split('|')[i];
            DocumentProperty p = Find(key);
            if (p == null) return;
            if (i >= 4 && i <= 6 && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime when))
                p.Value = when;
            else p.Value = i == 2 || i == 3 ? (object)Sx.Int(text, 0) : text;
        }

        // <o:Project_x0020_Code dt:dt="string">X</o:Project_x0020_Code> is "Project Code" = "X".
        internal void AddCustom(XmlElement e)
        {
            string type = "string", text = e.InnerText;
            foreach (XmlAttribute a in e.Attributes) if (a.LocalName == "dt") type = a.Value;
            object value = text;
            if (type == "float" || type == "r8" || type == "number") value = Sx.Num(text, 0);
            else if (type == "i4" || type == "int") value = Sx.Int(text, 0);
            else if (type == "boolean") value = Sx.On(text);
            else if (type.StartsWith("dateTime") && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime when))
                value = when;
            items.Add(new DocumentProperty { Name = XmlConvert.DecodeName(e.LocalName), Value = value });
        }
    }

    internal sealed class DocumentProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}

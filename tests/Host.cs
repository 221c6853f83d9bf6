/*
 * Sets up one isolated Excel session per test. The constructor deletes the HKCU\Software\Mirilix
 * Software key, makes a unique temp folder, starts Excel through interop and connects a new
 * ExcelPlugin to it. Dispose clears registration and closes every workbook without saving. Tests
 * build XML Spreadsheet 2003 text with Row, Rows and Sheet, then either pass it to Write to save
 * it in Dir, or to Open, which also opens it in Excel and returns the plug-in's active document.
 * Answer runs code that shows dialogs, closes them with a timer, and returns only the log text
 * written meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Mirilix.SDK;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The plug-in, Excel and the registry are shared state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BbExcelPlus.Tests
{
    // Does the PDF program's part: Excel, the plug-in connected to it, and workbooks made for a test.
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// A fresh folder per Host ("bbx" plus a GUID without dashes), so files from different
        /// tests never share a path.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bbx" + Guid.NewGuid().ToString("N"));
        public readonly Excel.Application App = new Excel.Application();
        public readonly ExcelPlugin Plugin;

        public Host()
        {
            // The false argument makes a missing key no error; deleting it first keeps settings
            // saved by an earlier test from reaching this one, so ExcelConversionSettings starts
            // from its defaults.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Mirilix Software", false);
            Directory.CreateDirectory(Dir);
            // Initialize hands the plug-in this Excel instance before any workbook is opened in
            // it.
            Plugin = new ExcelPlugin(new[] { 1 });
            Plugin.Initialize(App);
        }

        public DataHash Settings
        {
            get { return Plugin.GlobalConversionSettings; }
        }

        // Writes an XML Spreadsheet 2003 workbook; head holds workbook-level elements.
        public string Write(string name, string head, params string[] sheets)
        {
            string path = Path.Combine(Dir, name);
            // The text is written as given, with nothing escaped, so callers must pass well-formed
            // markup; a file of the same name in Dir is overwritten.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\""
                + " xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\""
                + " xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">" + head + string.Concat(sheets) + "</Workbook>");
            return path;
        }

        public ExcelNativeDoc Open(string name, string head, params string[] sheets)
        {
            App.Workbooks.Open(Write(name, head, sheets));
            // Opening makes the new workbook the active one, so the active document is the one
            // just opened; the cast throws InvalidCastException for any other document type.
            return (ExcelNativeDoc)Plugin.GetActiveDoc();
        }

        public static string Sheet(string name, string rows, string options = "", string more = "")
        {
            // more is pasted raw into the opening tag after ss:Name, so it must start with a
            // space, as in " x:SheetType=\"Chart\""; options go inside WorksheetOptions, and
            // callers needing PageBreaks replace "</Worksheet>" to add them after it.
            return "<Worksheet ss:Name=\"" + name + "\"" + more + "><Table>" + rows + "</Table>"
                + "<WorksheetOptions xmlns=\"urn:schemas-microsoft-com:office:excel\">" + options + "</WorksheetOptions></Worksheet>";
        }

        // One row of text cells; a cell written "text|href" links to href.
        public static string Row(params string[] cells)
        {
            StringBuilder row = new StringBuilder("<Row>");
            foreach (string cell in cells)
            {
                string[] parts = cell.Split('|');
                row.Append(parts.Length > 1 ? "<Cell ss:HRef=\"" + parts[1] + "\">" : "<Cell>");
                row.Append("<Data ss:Type=\"String\">" + parts[0] + "</Data></Cell>");
            }
            return row.Append("</Row>").ToString();
        }

        public static string Rows(int count, string prefix)
        {
            StringBuilder rows = new StringBuilder();
            // Rows(3, "r") gives one-cell rows r1, r2 and r3; a count below 1 gives an empty
            // string.
            for (int i = 1; i <= count; i++)
                rows.Append(Row(prefix + i));
            return rows.ToString();
        }

        // Answers every modal dialog opened while the action runs; returns the log lines it added.
        public static string Answer(DialogResult answer, Action action)
        {
            // The log length before the action is the offset the returned text starts at;
            // FileInfo.Length throws FileNotFoundException if the log file doesn't exist yet.
            long start = new FileInfo(PushbuttonPub.log.FileName).Length;
            // A Windows Forms timer ticks through this thread's message loop, so it fires only
            // while the action sits in a modal loop such as a dialog's, which is when there is
            // something to answer.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // Setting DialogResult on a modally shown form closes it and makes ShowDialog
                    // return that value; one form per tick, and the progress window is skipped so
                    // it keeps running.
                    foreach (Form form in Application.OpenForms)
                        if (form.Modal && !(form is Mirilix.Utilities.GUI.FormProgress))
                        {
                            form.DialogResult = answer;
                            break;
                        }
                };
                timer.Start();
                // The action runs on the test thread; once it returns the timer is disposed, so
                // nothing opened later is answered.
                action();
            }
            // FileShare.ReadWrite lets the file be read even while another handle has it open for
            // writing.
            using (FileStream log = new FileStream(PushbuttonPub.log.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(start, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        public void Dispose()
        {
            // Cleared so a later test doesn't inherit this one's registration.
            PushbuttonPub.Registered = false;
            // Close(false) discards changes without a save prompt; the loop repeats until
            // Workbooks.Count is 0.
            while (App.Workbooks.Count > 0)
                App.ActiveWorkbook.Close(false);
        }
    }
}

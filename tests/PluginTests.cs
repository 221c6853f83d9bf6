/*
 * Drives ExcelPlugin through the real Excel instance held by Host. It covers workbook events, PDF
 * conversion with its choice of output folder and its failure and cancel paths, and the plot
 * layout list. It also covers settings kept in the registry, number formatting in text boxes,
 * fixed facts the plug-in reports, and message texts. Conversion tests switch off the file name
 * prompt and set PushbuttonPub.Registered before calling ConvertToPDF, and Host.Answer closes the
 * dialogs that appear. Results are read from the plug-in's Notices, from files in host.Dir, from a
 * fresh ExcelConversionSettings and from the log text Answer returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mirilix.SDK;
using Mirilix.Utilities.GUI;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BbExcelPlus.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// A one-sheet workbook whose only cell, A1, holds Hello; unlike Host.Sheet it has no
        /// WorksheetOptions.
        /// </summary>
        const string Sheet1 = "<Worksheet ss:Name=\"Sheet1\"><Table><Row><Cell><Data ss:Type=\"String\">Hello</Data></Cell></Row></Table></Worksheet>";

        [Fact]
        public void WorkbookOpenedCreatedSavedAndClosedInExcelReachesThePlugin()
        {
            using (Host host = new Host())
            {
                // Opened straight through Excel rather than Host.Open, so the DocOpen notice must
                // come from the plug-in's handling of Excel's workbook events.
                string file = host.Write("Events.xml", "", Sheet1);
                Excel.Workbook wb = host.App.Workbooks.Open(file);
                Assert.Contains("DocOpen: " + file, host.Plugin.Notices);
                // The native document wraps the very COM workbook Excel returned.
                Assert.Same(wb, ((ExcelNativeDoc)host.Plugin.GetActiveDoc()).GetWorkbook());

                wb.Save();
                Assert.Contains("DocSave: " + file, host.Plugin.Notices);
                // A new unsaved workbook has no path, so it is reported by its name, Book1.
                host.App.Workbooks.Add();
                Assert.Contains("DocOpen: Book1", host.Plugin.Notices);

                wb.Close(false);
                // Once closed, the path finds no document and the close is noted exactly once.
                Assert.Null(host.Plugin.GetDocByName(file));
                Assert.Single(host.Plugin.Notices, n => n == "DocClose: " + file);
            }
        }

        /// <summary>
        /// Opens Report.xml, converts without a prompt, passing outputFolder on when it is not
        /// null, and returns LastFolder as saved, read through a new ExcelConversionSettings.
        /// </summary>
        static string Convert(Host host, string outputFolder = null)
        {
            host.Open("Report.xml", "", Sheet1);
            host.Settings.SetString("PromptForFileName", "0");
            PushbuttonPub.Registered = true;
            Assert.True(host.Plugin.ConvertToPDF(IntPtr.Zero, null, outputFolder, false));
            return new ExcelConversionSettings().GetString("LastFolder");
        }

        [Fact]
        public void ConvertToPdfWritesThePdfBesideTheWorkbookAndKeepsItsFolder()
        {
            using (Host host = new Host())
            {
                host.Open("Report.xml", "", Sheet1);
                host.Settings.SetString("PromptForFileName", "0");
                PushbuttonPub.Registered = true;
                // IntPtr.Zero passes no owner window.
                Assert.True(host.Plugin.ConvertToPDF(IntPtr.Zero));

                string pdf = File.ReadAllText(Path.Combine(host.Dir, "Report.pdf"));
                // The \b keeps /Type /Pages from matching, so exactly one page object is counted
                // for the one-sheet workbook.
                Assert.Single(Regex.Matches(pdf, @"/Type\s*/Page\b"));
                // The folder written to is kept as LastFolder in the registry.
                Assert.Equal(host.Dir, new ExcelConversionSettings().GetString("LastFolder"));
                Assert.Contains("SaveAsEnd: " + host.Dir + "\\Report.pdf", host.Plugin.Notices);
            }
        }

        [Fact]
        public void OutputFolderComesFromLastFolderProjectsFolderOrTheCaller()
        {
            using (Host host = new Host())
            {
                string last = Directory.CreateDirectory(Path.Combine(host.Dir, "last")).FullName;
                string projects = Directory.CreateDirectory(Path.Combine(host.Dir, "projects")).FullName;
                string caller = Directory.CreateDirectory(Path.Combine(host.Dir, "caller")).FullName;
                host.Settings.SetString("LastFolder", last);
                host.Settings.SetString("ProjectsFolder", projects);

                // UseLastFolder 1 writes to LastFolder and 2 to ProjectsFolder; afterwards
                // LastFolder holds the folder used, which Convert returns.
                host.Settings.SetString("UseLastFolder", "1");
                Assert.Equal(last, Convert(host));
                host.Settings.SetString("UseLastFolder", "2");
                Assert.Equal(projects, Convert(host));
                // UseLastFolder is still 2, so the caller's folder wins over ProjectsFolder.
                Assert.Equal(caller, Convert(host, caller));
                Assert.True(File.Exists(Path.Combine(caller, "Report.pdf")));
            }
        }

        [Fact]
        public void UnwritableOutputAsksToRetryAndCancelStops()
        {
            using (Host host = new Host())
            {
                host.Open("Report.xml", "", Sheet1);
                host.Settings.SetString("PromptForFileName", "0");
                host.Settings.SetString("UseLastFolder", "1");
                // LastFolder names a folder that doesn't exist, so writing Report.pdf fails and
                // the plug-in asks whether to retry; Answer clicks Cancel.
                host.Settings.SetString("LastFolder", Path.Combine(host.Dir, "missing"));
                PushbuttonPub.Registered = true;
                bool converted = true;
                string log = Host.Answer(DialogResult.Cancel, () => converted = host.Plugin.ConvertToPDF(IntPtr.Zero));
                Assert.False(converted);
                Assert.Contains("The PDF file " + Path.Combine(host.Dir, "missing") + "\\Report.pdf can't be written", log);
                Assert.False(File.Exists(Path.Combine(host.Dir, "missing", "Report.pdf")));
            }
        }

        [Fact]
        public void PromptForFileNameAsksWhereToSaveAndCancelStops()
        {
            using (Host host = new Host())
            {
                // PromptForFileName keeps its default of 1 here, so a save dialog opens;
                // cancelling it leaves the name blank, which is logged.
                host.Open("Report.xml", "", Sheet1);
                PushbuttonPub.Registered = true;
                bool converted = true;
                string log = Host.Answer(DialogResult.Cancel, () => converted = host.Plugin.ConvertToPDF(IntPtr.Zero));
                Assert.False(converted);
                Assert.Contains("File name was blank!", log);
                Assert.Empty(Directory.GetFiles(host.Dir, "*.pdf"));
            }
        }

        [Fact]
        public void NothingToPrintIsReportedAndNoFolderKept()
        {
            using (Host host = new Host())
            {
                // The sheet's table is empty; the message is answered with OK.
                host.Open("Empty.xml", "", "<Worksheet ss:Name=\"Sheet1\"><Table/></Worksheet>");
                host.Settings.SetString("PromptForFileName", "0");
                PushbuttonPub.Registered = true;
                bool converted = true;
                string log = Host.Answer(DialogResult.OK, () => converted = host.Plugin.ConvertToPDF(IntPtr.Zero));
                Assert.False(converted);
                Assert.Contains("Excel found nothing to print in this workbook", log);
                // LastFolder keeps its default, an empty string, since no PDF was written.
                Assert.Equal("", new ExcelConversionSettings().GetString("LastFolder"));
            }
        }

        [Fact]
        public void CancelInTheProgressWindowStopsWithoutAPdf()
        {
            using (Host host = new Host())
            using (Timer cancel = new Timer { Interval = 1 })
            {
                // Enough sheets that the click lands before plotting ends, at the latest between two.
                string[] sheets = new string[40];
                for (int i = 0; i < sheets.Length; i++)
                    sheets[i] = Host.Sheet("S" + i, Host.Row("x"));
                host.Open("Report.xml", "", sheets);
                host.Settings.SetString("PromptForFileName", "0");
                // WhatToPlot 1 plots all 40 sheets.
                host.Settings.SetString("WhatToPlot", "1");
                PushbuttonPub.Registered = true;
                // Clicking the progress window's CancelButton acts as a user's click; the 1 ms
                // Windows Forms timer only ticks while a message loop runs on this thread, and
                // Answer answers every other dialog with OK.
                cancel.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (form is FormProgress)
                            form.CancelButton.PerformClick();
                };
                cancel.Start();
                bool converted = true;
                string log = Host.Answer(DialogResult.OK, () => converted = host.Plugin.ConvertToPDF(IntPtr.Zero));
                Assert.False(converted);
                Assert.Contains("User Cancelled", log);
                Assert.Empty(Directory.GetFiles(host.Dir, "*.pdf"));
            }
        }

        [Fact]
        public void NotRegisteredMakesNoPdf()
        {
            using (Host host = new Host())
            {
                host.Open("Report.xml", "", Sheet1);
                host.Settings.SetString("PromptForFileName", "0");
                // PushbuttonPub.Registered is never set to true here; the return value is not
                // checked, only that no PDF and no SaveAsBegin notice appear.
                host.Plugin.ConvertToPDF(IntPtr.Zero);
                Assert.Empty(Directory.GetFiles(host.Dir, "*.pdf"));
                Assert.DoesNotContain(host.Plugin.Notices, n => n.StartsWith("SaveAsBegin"));
            }
        }

        [Fact]
        public void PlotLayoutListHoldsAllSheetsOrTheSelectedOnes()
        {
            using (Host host = new Host())
            {
                string selected = "<Selected/>";
                // ActiveSheet 1 makes B active, and <Selected/> in the options marks B and C as
                // selected.
                ExcelNativeDoc doc = host.Open("Three.xml", "<ExcelWorkbook xmlns=\"urn:schemas-microsoft-com:office:excel\"><ActiveSheet>1</ActiveSheet></ExcelWorkbook>", Host.Sheet("A", Host.Row("a")),
                    Host.Sheet("B", Host.Row("b"), selected), Host.Sheet("C", Host.Row("c"), selected));
                // WhatToPlot 1 lists every sheet in workbook order, 0 only the selected sheets.
                host.Settings.SetString("WhatToPlot", "1");
                Assert.Equal(new[] { "A", "B", "C" }, host.Plugin.GetPlotLayoutList(doc));
                host.Settings.SetString("WhatToPlot", "0");
                Assert.Equal(new[] { "B", "C" }, host.Plugin.GetPlotLayoutList(doc));
            }
        }

        [Fact]
        public void ConversionSettingsKeepTheirValuesInTheRegistry()
        {
            using (Host host = new Host())
            {
                ExcelConversionSettings settings = new ExcelConversionSettings();
                // Host deleted the stored settings, so these are the defaults.
                Assert.Equal("1", settings.GetString("TransferHyperlinks"));
                Assert.Equal("0", settings.GetString("WhatToPlot"));
                Assert.Equal("1", settings.GetString("PromptForFileName"));
                Assert.Equal(AConversionSettings.DEFAULT_PROJECTS_FOLDER, settings.GetString("ProjectsFolder"));
                Assert.Equal(75, settings.GetInt("ImageJpegQuality"));

                settings.SetString("WhatToPlot", "1");
                settings.SetString("ColorDepth", "8");
                // Set takes typed values; Update returns 0 and saves them, so the job options and
                // a new instance both reflect them.
                settings.Set("ImageJpegQuality", 40);
                settings.Set("LineMergeOn", true);
                Assert.Equal(0, settings.Update());
                Assert.Equal(40, settings.GetJobOptsCopy().JpegQuality);
                Assert.True(settings.GetJobOptsCopy().LineMergeOn);

                ExcelConversionSettings again = new ExcelConversionSettings();
                Assert.Equal(1, again.GetInt("WhatToPlot"));
                Assert.Equal("8", again.GetString("ColorDepth"));
                Assert.Equal(40, again.GetInt("ImageJpegQuality"));
                Assert.True(again.GetBool("LineMergeOn"));

                again.SetString("WhatToPlot", "2");
                // Restore drops the unsaved change and goes back to the stored value 1.
                again.Restore();
                Assert.Equal(1, again.GetInt("WhatToPlot"));
            }
        }

        [Fact]
        public void NumberTextBoxesAreFormatted()
        {
            using (Host host = new Host())
            {
                // Built with the current culture's decimal separator; on a PushbuttonTextBox the
                // trailing zero is dropped and Data gets the double 1.5.
                PushbuttonTextBox box = new PushbuttonTextBox { Text = (1.5).ToString() + "0" };
                host.Plugin.OnTextFormat(box);
                Assert.Equal((1.5).ToString(), box.Text);
                Assert.Equal(1.5, box.Data);
                box.Text = "abc";
                // Text that isn't a number becomes "0", with Data 0.0.
                host.Plugin.OnTextFormat(box);
                Assert.Equal("0", box.Text);
                Assert.Equal(0.0, box.Data);

                // A plain TextBox has no Data: valid number text is left as typed, trailing zero
                // included, and only invalid text is replaced with "0".
                TextBox plain = new TextBox { Text = (2.5).ToString() + "0" };
                host.Plugin.OnTextFormat(plain);
                Assert.Equal((2.5).ToString() + "0", plain.Text);
                plain.Text = "x1";
                host.Plugin.OnTextFormat(plain);
                Assert.Equal("0", plain.Text);
            }
        }

        [Fact]
        public void PluginFactsForTheHost()
        {
            using (Host host = new Host())
            {
                ExcelPlugin plugin = host.Plugin;
                Assert.Equal(typeof(ExcelPlugin).Assembly.GetName().Version.ToString(), plugin.Version());
                Assert.Equal(new ArrayList { "*Current*", "All Sheets", "All Sheets by Name" }, plugin.BatchSupportedWhatToPlot);
                Assert.Equal("Sheet", plugin.PageDescriptor);
                Assert.Equal("Excel", plugin.GetProductName());
                Assert.Equal("in", plugin.DefaultUnit());
                Assert.Equal("", plugin.GetHelpFile());
                // Excel started through interop is hidden, so the plug-in reports it headless
                // until Visible is set.
                Assert.False(plugin.InitializeNoApp());
                Assert.True(plugin.IsAppHeadless());
                host.App.Visible = true;
                Assert.False(plugin.IsAppHeadless());
                Assert.True(plugin.SetBatchEnabled());
                Assert.True(plugin.ResetBatchEnabled());
            }
        }

        [Fact]
        public void EachMessageShowsItsText()
        {
            using (Host host = new Host())
            {
                // Every message dialog is answered with Cancel, which declines the unknown-error
                // message's offer to show the log; the texts are checked in the log lines Answer
                // returns.
                string log = Host.Answer(DialogResult.Cancel, () =>
                {
                    host.Plugin.ShowMessage("MSG_ERR_READER_NOT_INSTALLED", ".pdf");
                    host.Plugin.ShowMessage("MSG_ERR_NOTHING_TO_CONVERT");
                    host.Plugin.ShowMessage("MSG_ERR_TEXT_EDITING_MODE");
                    // The extra text is put in front of the question about the log.
                    host.Plugin.ShowMessage("MSG_ERR_UNKNOWN_ERROR", "Something failed.");
                    host.Plugin.ShowMessage("MSG_ERR_NO_LOG");
                });
                Assert.Contains("no program is installed to open .pdf files", log);
                Assert.Contains("Excel found nothing to print", log);
                Assert.Contains("Excel is editing a cell", log);
                Assert.Contains("Something failed. Do you want to see the log?", log);
                Assert.Contains("There is no log to show.", log);
            }
        }
    }
}

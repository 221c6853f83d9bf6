/*
 * Checks ExcelNativeDoc against real Excel. It covers plotting sheets into a PubDoc with page
 * text, bookmarks, links and document properties, along with the settings that switch these off.
 * It also covers a link split by a page break, binding and closing a workbook, private data, sheet
 * listing and filtering, and page setup. Each test makes and disposes its own Host, so workbooks
 * and settings don't carry over. Plot builds the seven-page workbook the first two tests share,
 * and Page reads one page's content file by its 1-based number.
 */
using System;
using System.IO;
using System.Linq;
using Mirilix.SDK;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BbExcelPlus.Tests
{
    public class NativeDocTests
    {
        /// <summary>
        /// Title and Author are standard properties and Project a custom one; with
        /// TransferFileProperties at 0 only Project is expected to vanish.
        /// </summary>
        const string Properties = "<DocumentProperties xmlns=\"urn:schemas-microsoft-com:office:office\"><Title>Plot test</Title>"
            + "<Author>Ada</Author></DocumentProperties><CustomDocumentProperties xmlns=\"urn:schemas-microsoft-com:office:office\">"
            + "<Project>Apollo</Project></CustomDocumentProperties>";
        /// <summary>
        /// The column break after column 1 and the row break after row 20 cut the Data sheet into
        /// four pages, printed down then across: A1:A20, A21:A30, B1:B20, B21:B30.
        /// </summary>
        const string Breaks = "<PageBreaks xmlns=\"urn:schemas-microsoft-com:office:excel\"><ColBreaks><ColBreak><Column>1</Column></ColBreak></ColBreaks>"
            + "<RowBreaks><RowBreak><Row>20</Row></RowBreak></RowBreaks></PageBreaks>";

        // Data runs over a vertical and a horizontal break (4 pages), then a worksheet whose name
        // holds a space, a chart sheet and a dialog sheet: 7 pages.
        static PubDoc Plot(Host host)
        {
            string data = Host.Row("Web|http://example.com/", "b1") + Host.Row("To Q1|#'Q1 Sales'!A2") + Host.Rows(28, "r");
            // Sheet has no slot for PageBreaks, so Breaks is spliced in before the closing tag;
            // chart and dialog sheets differ only by x:SheetType. Pages: Data 1 to 4, Q1 Sales 5,
            // Chart1 6, Dialog1 7.
            ExcelNativeDoc doc = host.Open("Plot.xml", Properties,
                Host.Sheet("Data", data, "", "").Replace("</Worksheet>", Breaks + "</Worksheet>"),
                Host.Sheet("Q1 Sales", Host.Row("Region") + Host.Row("North")),
                Host.Sheet("Chart1", Host.Row("Chart"), "", " x:SheetType=\"Chart\""),
                Host.Sheet("Dialog1", Host.Row("Dialog"), "", " x:SheetType=\"DialogSheet\""));
            // With WhatToPlot at 1 the layout list holds every sheet rather than only the selected
            // ones, so all four are plotted.
            host.Settings.SetString("WhatToPlot", "1");
            PubDoc pubDoc = new PubDoc();
            Assert.Equal(AddToPubDocResultEnu.Success, doc.PlotLayoutToPubDoc(pubDoc, host.Plugin.GetPlotLayoutList(doc),
                host.Plugin.GlobalConversionSettings.GetJobOptsCopy(), true, false, null, null));
            return pubDoc;
        }

        static string Page(PubDoc pubDoc, int page)
        {
            // PageFiles is indexed from 0 while pages are numbered from 1, so page 1 is
            // PageFiles[0].
            return File.ReadAllText(pubDoc.PageFiles[page - 1]);
        }

        [Fact]
        public void SheetsArePlottedWithBookmarksLinksAndProperties()
        {
            using (Host host = new Host())
            {
                // Turned on so the external link also appears under a Hyperlinks bookmark.
                host.Settings.SetString("TransferHyperlinkBookmarks", "1");
                PubDoc pubDoc = Plot(host);

                Assert.Equal(7, pubDoc.PageCount);
                // Text is found as a PDF literal string in parentheses; by the breaks, r19 (row
                // 21) falls on page 2 and b1 (column B, row 1) on page 3.
                Assert.Contains("(Web)", Page(pubDoc, 1));
                Assert.Contains("(r19)", Page(pubDoc, 2));
                Assert.Contains("(b1)", Page(pubDoc, 3));
                Assert.Contains("(Region)", Page(pubDoc, 5));
                Assert.Contains("(Chart)", Page(pubDoc, 6));
                Assert.Contains("(Dialog)", Page(pubDoc, 7));

                // Group bookmarks take the page of their first member, so Worksheets gets Data's
                // page 1; hyperlink bookmarks carry page 0, and only the external Web is listed,
                // not To Q1.
                Assert.Equal(new[] { "Worksheets 1", "Data 1", "Q1 Sales 5", "Charts 6", "Chart1 6", "Dialogs 7", "Dialog1 7", "Hyperlinks 0", "Web 0" },
                    pubDoc.Bookmarks.Select(b => b.Title + " " + b.Page));
                Assert.Equal("http://example.com/", pubDoc.Bookmarks.Last().Url);

                // A1 and A2 print at the top left of page 1, inside the margins (0.7in, 0.75in).
                PubDoc.Link web = pubDoc.Links.Single(l => l.Url != null);
                PubDoc.Link cell = pubDoc.Links.Single(l => l.Url == null);
                Assert.Equal("http://example.com/", web.Url);
                Assert.Equal(1, web.Page);
                // At 72 points to the inch the 0.7in left margin is 50.4pt, the lowest X1 allowed.
                Assert.InRange(web.X1, 50.4, 98.4);
                // PDF y grows upward: the 792pt page height less the 0.75in (54pt) top margin puts
                // row 1 between 738 and 723, and row 2 between 723 and 708.
                Assert.InRange((web.Y1 + web.Y2) / 2, 723, 738);
                Assert.Equal(1, cell.Page);
                // The internal link targets Q1 Sales, which prints as page 5.
                Assert.Equal(5, cell.DestPage);
                Assert.InRange((cell.Y1 + cell.Y2) / 2, 708, 723);

                // Standard and custom properties land in the same Info map.
                Assert.Equal("Plot test", pubDoc.Info["Title"]);
                Assert.Equal("Ada", pubDoc.Info["Author"]);
                Assert.Equal("Apollo", pubDoc.Info["Project"]);
            }
        }

        [Fact]
        public void SettingsOffLeaveBookmarksLinksAndCustomPropertiesOut()
        {
            using (Host host = new Host())
            {
                host.Settings.SetString("TransferBookmarks", "0");
                host.Settings.SetString("TransferHyperlinks", "0");
                host.Settings.SetString("TransferFileProperties", "0");
                PubDoc pubDoc = Plot(host);
                // With bookmarks, hyperlinks and file properties switched off, plotting must still
                // give all seven pages.
                Assert.Equal(7, pubDoc.PageCount);
                Assert.Empty(pubDoc.Bookmarks);
                Assert.Empty(pubDoc.Links);
                // The custom Project is dropped while the standard Title is still copied.
                Assert.False(pubDoc.Info.ContainsKey("Project"));
                Assert.Equal("Plot test", pubDoc.Info["Title"]);
            }
        }

        [Fact]
        public void LinkOverAHorizontalBreakReachesTheBottomOfTheUpperPage()
        {
            using (Host host = new Host())
            {
                // Style "big" has a 28pt font aligned to the top.
                string style = "<Styles><Style ss:ID=\"big\"><Alignment ss:Vertical=\"Top\"/><Font ss:Size=\"28\"/></Style></Styles>";
                // The linked cell in row 20 is merged down one row, over rows 20 and 21, so the
                // row break after row 20 cuts it in two; s1 to s5 fill rows 22 to 26.
                string rows = Host.Rows(19, "r") + "<Row><Cell ss:StyleID=\"big\" ss:MergeDown=\"1\" ss:HRef=\"http://example.com/\">"
                    + "<Data ss:Type=\"String\">Link</Data></Cell></Row>" + Host.Rows(5, "s");
                ExcelNativeDoc doc = host.Open("Span.xml", style, Host.Sheet("Span", rows).Replace("</Worksheet>",
                    "<PageBreaks xmlns=\"urn:schemas-microsoft-com:office:excel\"><RowBreaks><RowBreak><Row>20</Row></RowBreak></RowBreaks></PageBreaks></Worksheet>"));
                PubDoc pubDoc = new PubDoc();
                // The layout list is given directly, so only Span is plotted.
                doc.PlotLayoutToPubDoc(pubDoc, new[] { "Span" }, host.Plugin.GlobalConversionSettings.GetJobOptsCopy(), true, false, null, null);

                // Rows are 15pt: page 1 prints rows 1-20 from 792-54 down to 738-300 = 438.
                PubDoc.Link upper = pubDoc.Links.Single(l => l.Page == 1);
                // The upper part ends at the bottom of row 20, 438, and its top must lie between
                // 738 − 19 × 15 = 453 and 738 − 18 × 15 = 468; the last argument of Assert.Equal
                // is the decimal places compared.
                Assert.Equal(438, upper.Y1, 1);
                Assert.InRange(upper.Y2, 738 - 19 * 15, 738 - 18 * 15);
                PubDoc.Link lower = pubDoc.Links.Single(l => l.Page == 2);
                // Row 21 is the first row on page 2, so the lower part takes the band from 723 to
                // 738 that row 1 takes on page 1.
                Assert.Equal(723, lower.Y1, 1);
                Assert.Equal(738, lower.Y2, 1);
            }
        }

        [Fact]
        public void OpenDocBindsTheWorkbookAndCloseDocNotifiesOnce()
        {
            using (Host host = new Host())
            {
                string file = host.Write("Open.xml", "", Host.Sheet("Only", Host.Row("x")));
                // Made directly rather than through Host.Open, so OpenDoc itself must open the
                // file and bind this instance, which the plug-in's lookup by path then returns.
                ExcelNativeDoc doc = new ExcelNativeDoc(host.Plugin);
                object app = host.App;
                Assert.True(doc.OpenDoc(ref app, file));
                Assert.Equal(file, doc.FullName);
                Assert.Same(doc, host.Plugin.GetDocByName(file));

                Assert.True(doc.CloseDoc(false));
                // Exactly one DocClose notice for the path must be recorded, and no workbook may
                // remain open.
                Assert.Single(host.Plugin.Notices, n => n == "DocClose: " + file);
                Assert.Equal(0, host.App.Workbooks.Count);
            }
        }

        [Fact]
        public void PrivateDataIsKeptInDefinedNames()
        {
            using (Host host = new Host())
            {
                ExcelNativeDoc doc = host.Open("Data.xml", "", Host.Sheet("Only", Host.Row("x")));
                // Pieces of 200 characters, with a space, and of 150 characters, stored under a
                // key with a space, must come back whole and in order.
                string[] pieces = { new string('a', 200), "two words", new string('c', 150) };
                Assert.True(doc.SetNativeData("my key", pieces));
                Assert.Equal(pieces, doc.GetNativeData("my key"));

                // Storing an empty array removes the data: reading it then gives null, as for a
                // key never set.
                Assert.True(doc.SetNativeData("my key", new string[0]));
                Assert.Null(doc.GetNativeData("my key"));
                Assert.Null(doc.GetNativeData("unknown"));
            }
        }

        [Fact]
        public void SheetsAreListedAndFiltered()
        {
            using (Host host = new Host())
            {
                // ActiveSheet counts from 0, so 1 makes Two the current sheet.
                ExcelNativeDoc doc = host.Open("List.xml", "<ExcelWorkbook xmlns=\"urn:schemas-microsoft-com:office:excel\"><ActiveSheet>1</ActiveSheet></ExcelWorkbook>",
                    Host.Sheet("One", Host.Row("1")), Host.Sheet("Two", Host.Row("2")), Host.Sheet("Three", Host.Row("3")));
                Assert.Equal(3, doc.SheetCount);
                Assert.Equal("Two", doc.CurrentSheetName);
                // "*Current*" picks the current sheet, "All Sheets" every sheet in workbook order,
                // and a sheet name just that sheet.
                Assert.Equal(new[] { "Two" }, doc.FilterSheets("*Current*").ToArray());
                Assert.Equal(new[] { "One", "Two", "Three" }, doc.FilterSheets("All Sheets").ToArray());
                Assert.Equal(new[] { "Three" }, doc.FilterSheets("Three").ToArray());
            }
        }

        [Fact]
        public void PageSetupGivesPaperZoomCommentsAndPoints()
        {
            using (Host host = new Host())
            {
                // The A4 sheet is set landscape at 50% scale with comments printed at the sheet's
                // end.
                string a4 = "<PageSetup><Layout x:Orientation=\"Landscape\"/></PageSetup><Print><PaperSizeIndex>9</PaperSizeIndex><Scale>50</Scale>"
                    + "<CommentsLayout>SheetEnd</CommentsLayout></Print>";
                string noted = "<Row><Cell><Data ss:Type=\"String\">x</Data><Comment><Data>Check this</Data></Comment></Cell></Row>";
                ExcelNativeDoc doc = host.Open("Paper.xml", "", Host.Sheet("Letter", Host.Row("x")), Host.Sheet("A4", noted, a4));
                ExcelPageSetup setup = new ExcelPageSetup();
                setup.Initialize(doc);
                double width, height, x, y;
                Excel.XlPageOrientation orientation;
                // Before plotting, the size comes from the first and active sheet, Letter: 612 ×
                // 792 points, portrait.
                setup.GetPageSize(doc, out width, out height, out orientation);
                Assert.Equal(new[] { 612.0, 792.0 }, new[] { width, height });
                Assert.Equal(Excel.XlPageOrientation.xlPortrait, orientation);
                Assert.True(doc.TranslateCoordinates(1, 2, out x, out y));
                // Inches become points measured up from the page bottom: x = 1 × 72 = 72, y = 792
                // − 2 × 72 = 648.
                Assert.Equal(new[] { 72.0, 648.0 }, new[] { x, y });

                PubDoc pubDoc = new PubDoc();
                doc.PlotLayoutToPubDoc(pubDoc, new[] { "A4" }, host.Plugin.GlobalConversionSettings.GetJobOptsCopy(), true, false, null, null);
                // The comments printed at the sheet's end add a second page.
                Assert.Equal(2, pubDoc.PageCount);
                Assert.Contains("Check this", Page(pubDoc, 2));
                // After plotting A4 the same call reports that sheet's 842 × 595 landscape size,
                // so the page size follows the last plotted sheet.
                setup.GetPageSize(doc, out width, out height, out orientation);
                Assert.Equal(new[] { 842.0, 595.0 }, new[] { width, height });
                // RefreshPageInfo reads the named sheet's settings: the 50% scale becomes UseZoom
                // with Zoom 50, and the end-of-sheet comments give PrintComments 1.
                setup.RefreshPageInfo(doc, "A4");
                Assert.True(setup.GetBool("UseZoom"));
                Assert.Equal(50, setup.GetInt("Zoom"));
                Assert.Equal(1, setup.GetInt("PrintComments"));
                Assert.Equal(Excel.XlPageOrientation.xlLandscape, orientation);
            }
        }
    }
}

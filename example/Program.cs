// The host's part, as the PDF program's batch conversion does it: connects the plug-in to Excel,
// opens a workbook, plots the sheets the plug-in lists into a new PDF document and saves it.
using System;
using System.IO;
using Mirilix.SDK;
using Excel = Microsoft.Office.Interop.Excel;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: ExcelToPdf.exe <workbook.xml> <output.pdf>");
            return 2;
        }
        Excel.Application app = new Excel.Application();
        ExcelPlugin plugin = new ExcelPlugin(new int[] { 1 });
        plugin.Initialize(app);
        app.Workbooks.Open(Path.GetFullPath(args[0]));

        ANativeDoc doc = plugin.GetActiveDoc();
        PubDoc pubDoc = new PubDoc();
        AddToPubDocResultEnu plotted = doc.PlotLayoutToPubDoc(pubDoc, plugin.GetPlotLayoutList(doc),
            plugin.GlobalConversionSettings.GetJobOptsCopy(), true, false, null, args[1]);
        pbSaveAsResultEnu saved = pubDoc.SaveAs(IntPtr.Zero, plugin.ProductCodes, Path.GetFullPath(args[1]),
            plugin.GlobalConversionSettings.AppName);

        Console.WriteLine("Plotted: " + plotted + ", saved " + args[1] + ": " + saved + " " + pubDoc.ConverterErrorDescription);
        return saved == pbSaveAsResultEnu.pbSaveAsSuccess ? 0 : 1;
    }
}

// Stand-in for the PDF program's SDK (Mirilix.SDK), written for this project because the real
// SDK belongs to the program that loads the plug-in and can't be had here.
using System;
using Mirilix.Utilities;

namespace Mirilix.SDK
{
    public enum pbSaveAsResultEnu { pbSaveAsSuccess = 0, pbSaveAsCancelled = 1, pbSaveAsConverterError = -1, pbSaveAsReaderNotInstalled = -2, pbSaveAsNothingToPrint = -3 }
    public enum AddToPubDocResultEnu { Success = 0, Abort = 1, ErrorAddingToPub = -1 }
    public enum pbPageSetupTypeEnu { pbPageSetup_None = 0 }
    public enum PbWindowStateEnu { pbWindowState_None = 0 }

    public static class PushbuttonPub
    {
        public const string APP_NAME = "Pushbutton PDF";
        public static Logger log = new Logger();

        // The product's registration check stays in force: nothing here registers the product.
        // Only a test's own call can set this flag (the test assembly alone reaches it).
        internal static bool Registered;

        public static bool ShowRegister(IntPtr hwnd, int[] productCodes, bool showAlways)
        {
            if (!Registered)
                log.Log("PushbuttonPub.ShowRegister", "The product is not registered.");
            return Registered;
        }

        public static string GetVersion()
        {
            return typeof(PushbuttonPub).Assembly.GetName().Version.ToString();
        }

        public static string GetVersionNumber(int productCode)
        {
            return GetVersion();
        }

        // No serial number exists for this stand-in.
        public static string GetSerialNumber(int productCode)
        {
            return "";
        }

        // The program prints through its own PostScript printer; Excel's stand-in writes
        // PostScript itself, so the name only identifies it.
        public static string GetPrinterName()
        {
            return APP_NAME + " PostScript";
        }

        // The program's printer takes each sheet's paper from the sheet itself here, so there is
        // no changed page size to put back.
        public static void ResetPrinterPageSize()
        {
        }
    }
}

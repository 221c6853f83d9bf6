// Stand-in for the PDF program maker's utility library (Mirilix.Utilities.Brand), written for this
// project because the real library can't be had. BrandManager: the product's brand texts.
namespace Mirilix.Utilities.Brand
{
    public static class BrandManager
    {
        public const string SubProductExcel = "Pushbutton PDF for Excel";
        public const string ErrorUnknown = "An unknown error occurred while making the PDF.";
    }
}

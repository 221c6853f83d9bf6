using System;
using Mirilix.SDK;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Page setup of an Excel document: the values the plot reads from the sheet being plotted
/// </summary>
public class ExcelPageSetup : APageSetup
{
	/// <summary>
	/// Binds the page setup to the document and reads its active sheet
	/// </summary>
	/// <param name="pDoc">the ExcelNativeDoc</param>
	/// <returns>Success (true,false)</returns>
	public override bool Initialize(ANativeDoc pDoc)
	{
		ExcelNativeDoc doc=(ExcelNativeDoc)pDoc;
		RefreshPageInfo(doc,ExcelNativeDoc.GetSheetNameFromObject(doc.GetWorkbook().ActiveSheet));
		return(true);
	}
	/// <summary>
	/// Reads the page setup of the named sheet: UseZoom, Zoom and PrintComments
	/// </summary>
	/// <param name="pDoc">document holding the sheet</param>
	/// <param name="pSheetName">name of the sheet</param>
	public void RefreshPageInfo(ExcelNativeDoc pDoc, string pSheetName)
	{
		Excel.PageSetup setup=GetActivePageSetup(pDoc.GetWorkbook().Sheets[pSheetName]);
		// Zoom is false when the sheet is fitted to a number of pages instead of scaled.
		object zoom=setup.Zoom;
		Set("UseZoom",!(zoom is bool));
		Set("Zoom",(zoom is bool)?100:Convert.ToInt32(zoom));
		Set("PrintComments",(int)setup.PrintComments);
	}
	/// <summary>
	/// Gets the paper of the document's active sheet in points
	/// </summary>
	/// <param name="pDoc">the document</param>
	/// <param name="pWidth">[out]paper width, landscape taken into account</param>
	/// <param name="pHeight">[out]paper height, landscape taken into account</param>
	/// <param name="pOrientation">[out]the sheet's orientation</param>
	public void GetPageSize(ExcelNativeDoc pDoc, out double pWidth, out double pHeight, out Excel.XlPageOrientation pOrientation)
	{
		Excel.PageSetup setup=GetActivePageSetup(pDoc.GetWorkbook().ActiveSheet);
		pOrientation=setup.Orientation;
		switch(setup.PaperSize)
		{
			case Excel.XlPaperSize.xlPaperTabloid:
				pWidth=792; pHeight=1224;
				break;
			case Excel.XlPaperSize.xlPaperLegal:
				pWidth=612; pHeight=1008;
				break;
			case Excel.XlPaperSize.xlPaperA3:
				pWidth=842; pHeight=1191;
				break;
			case Excel.XlPaperSize.xlPaperA4:
				pWidth=595; pHeight=842;
				break;
			case Excel.XlPaperSize.xlPaperA5:
				pWidth=420; pHeight=595;
				break;
			default:	// Letter
				pWidth=612; pHeight=792;
				break;
		}
		if(pOrientation==Excel.XlPageOrientation.xlLandscape)
		{
			double swap=pWidth;
			pWidth=pHeight;
			pHeight=swap;
		}
	}
	/// <summary>
	/// Gets the PageSetup of a worksheet, chart or dialog sheet
	/// </summary>
	/// <param name="pSheet">the sheet</param>
	/// <returns>its PageSetup; null for any other object</returns>
	public static Excel.PageSetup GetActivePageSetup(object pSheet)
	{
		if(pSheet is Excel.Worksheet)
		{
			return(((Excel._Worksheet)pSheet).PageSetup);
		}
		else if(pSheet is Excel.Chart)
		{
			return(((Excel._Chart)pSheet).PageSetup);
		}
		else if(pSheet is Excel.DialogSheet)
		{
			return(((Excel.DialogSheet)pSheet).PageSetup);
		}
		return(null);
	}
}

using System;
using System.Xml;
using Mirilix.SDK;
using Excel = Microsoft.Office.Interop.Excel;

public partial class ExcelNativeDoc
{
	/// <summary>
	/// Plots one sheet to the pubDoc: its bookmark, its pages and its hyperlinks.
	/// </summary>
	/// <param name="pubDoc">[in]Pointer to PubDoc wrapper</param>
	/// <param name="pSheetName">[in]Name of the sheet to plot</param>
	/// <param name="pJobOptions">[in]JobOpts to plot to PubDoc</param>
	/// <param name="pSilent">[in]Silent status</param>
	/// <param name="pPlotByView">[in]Plot by View</param>
	/// <param name="pXw">[in]Pointer to XmlDoc to plot text to</param>
	/// <param name="pOutFile"></param>
	/// <returns>Success, or the result of the page that failed to print</returns>
	private AddToPubDocResultEnu AddToPubDocSheet(PubDoc pubDoc, string pSheetName, JobOpts pJobOptions,
		bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile)
	{
		object sheet=m_ExcelWorkbook.Sheets.get_Item(pSheetName);
		CurrentSheetName=pSheetName;
		ActivateSheet(sheet);
		((ExcelPageSetup)m_oPageSetup).RefreshPageInfo(this,pSheetName);
		int numPages=GetNumPages(sheet);
		// A sheet with nothing to print adds no pages and no bookmark.
		if(numPages<=0)
			return(AddToPubDocResultEnu.Success);
		// The bookmark points at the sheet's first page, counted from 1.
		PrintDelegate printer;
		if(sheet is Excel.Worksheet)
		{
			AddWorksheetBookmark(pSheetName,m_iCurrentPage+1);
			printer=new PrintDelegate(((Excel._Worksheet)sheet).PrintOut);
		}
		else if(sheet is Excel.Chart)
		{
			AddChartBookmark(pSheetName,m_iCurrentPage+1);
			printer=new PrintDelegate(((Excel._Chart)sheet).PrintOut);
		}
		else
		{
			AddDialogBookmark(pSheetName,m_iCurrentPage+1);
			printer=new PrintDelegate(((Excel.DialogSheet)sheet).PrintOut);
		}
		for(int page=1;page<=numPages;++page)
		{
			AddToPubDocResultEnu result=PrintOut(printer,page,page,pubDoc,pJobOptions);
			if(result!=AddToPubDocResultEnu.Success)
				return(result);
		}
		if(sheet is Excel.Worksheet)
		{
			Excel.Hyperlinks links=((Excel.Worksheet)sheet).Hyperlinks;
			// Placed while m_iCurrentPage still counts only the pages before this sheet.
			if(m_oPlugin.GlobalConversionSettings.GetBool("TransferHyperlinks"))
				AddHyperlinks(sheet,links,pubDoc);
			for(int i=1;i<=links.Count;i++)
			{
				Excel.Hyperlink link=links[i];
				if(link.Address!=null)
					AddHyperlinkTarget((string)link.Range.Text,link.Address);
			}
		}
		m_iCurrentPage+=numPages;
		return(AddToPubDocResultEnu.Success);
	}
}

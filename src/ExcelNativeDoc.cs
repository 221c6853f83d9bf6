using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Mirilix.SDK;
using Excel = Microsoft.Office.Interop.Excel;
using Mirilix.BbExcelPlus.Properties;

public partial class ExcelNativeDoc : ANativeDoc
{
	// Private Members
	private Excel.Workbook m_ExcelWorkbook=null;
	private ExcelPlugin m_ExcelPlugin;
	private string m_sActiveSheetName;
	private int m_iCurrentPage;
	private int m_iLastPage;
	private bool m_pbOldDocLost=false;
	private bool m_bInited;
	private float m_screenDpiRatio;
	private double m_XRatio;
	private double m_YRatio;
	private double m_ColumnWidthFactor;
	private double m_LeftMargin;
	private double m_RightMargin;
	private double m_BottomMargin;
	private double m_TopMargin;
	private ArrayList m_Bookmarks;
	private ArrayList m_ChartBookmarks;
	private ArrayList m_DialogBookmarks;
	private ArrayList m_Hyperlinks;
	private ExcelPageSetup m_OldPgSetup=null;
	#region Constructor
	/// <summary>
	/// Constructor for excel document
	/// </summary>
	/// <param name="pPlugin">Pointer to the parent plugin</param>
	public ExcelNativeDoc(ExcelPlugin pPlugin) : base(pPlugin)
	{
		PushbuttonPub.log.Debug("PbExcel.ExcelNativeDoc.ExcelNativeDoc()");
		m_pbOldDocLost=false;
		m_ExcelPlugin=pPlugin;
		m_SelectedPageSetupType=pbPageSetupTypeEnu.pbPageSetup_None;

		m_ExcelWorkbook=null;
		m_bInited=false;
		m_iCurrentPage=0;
		m_iLastPage=0;
		m_Bookmarks=new ArrayList();
		m_ChartBookmarks=new ArrayList();
		m_DialogBookmarks=new ArrayList();
		m_Hyperlinks=new ArrayList();
		m_OldPgSetup=null;

		try
		{
			// Adjust scale factors due to monitor dpi settings other than 96dpi (1024 by 768)
			System.Windows.Forms.Control control = new System.Windows.Forms.Control();
			System.Drawing.Graphics g = control.CreateGraphics();

			m_screenDpiRatio = g.DpiX/96f;
			// The cast truncates the DPI, so only exact 72, 120 and 144 settings pick the tuned
			// ratios. Every other DPI uses the 1.0 defaults and keeps DpiX/96 as the screen ratio.
			switch((int)(g.DpiX))
			{
				case 72:
					m_XRatio = 0.87565;
					m_YRatio = 0.912;
					m_ColumnWidthFactor = 6.435;
					m_screenDpiRatio = 0.65f;
					break;
				case 120:
					m_XRatio = 0.97;
					m_YRatio = 0.967;
					m_ColumnWidthFactor = 5.765;
					// Blends halfway toward 1. Example: at 120 dpi, 120/96=1.25, so the ratio
					// becomes (1+1.25)/2 = 1.125.
					m_screenDpiRatio = (1f+m_screenDpiRatio)/2f;
					break;
				case 144:
					m_XRatio = 0.9557;
					m_YRatio = 1.0185;
					m_ColumnWidthFactor = 5.85;
					// Weights the measured ratio two to one against 1. Example: at 144 dpi, 1.5
					// gives (1+3)/3 ≈ 1.333.
					m_screenDpiRatio = (1f+2f*m_screenDpiRatio)/3f;
					break;
				default:
					m_XRatio = 1.0;
					m_YRatio = 1.0;
					m_ColumnWidthFactor = 5.61;
					break;
			}
			g.Dispose();
			control.Dispose();
		}
		catch
		{
			m_screenDpiRatio = 1.0f;
			m_XRatio = 1.0;
			m_YRatio = 1.0;
		}
	}
	#endregion

	#region Public Interface
	/// <summary>
	/// Gets the full name of the workbook, or its name if it has no full name
	/// </summary>
	/// <param name="pWorkbook">workbook to get the name of</param>
	/// <returns>name of the workbook; "" if there is no workbook</returns>
	public static string GetWorkbookName(Excel.Workbook pWorkbook)
	{
		string name="";
		if(pWorkbook!=null)
		{
			name=pWorkbook.FullName;
			if(name.Length==0)
			{
				name=pWorkbook.Name;
			}
		}
		return name;
	}
	/// <summary>
	/// Closes the Document
	/// </summary>
	/// <param name="pSave">true - save if changed; false - don't save</param>
	/// <returns>true - success; false - failure</returns>
	public override bool CloseDoc(bool pSave)
	{
		bool result=true;
		try
		{
			PushbuttonPub.log.Begin("PbExcel.ExcelNativeDoc.CloseDoc()");
			if(m_ExcelWorkbook!=null)
			{
				NotifyDocClosing();
				m_ExcelWorkbook.Close(pSave,Type.Missing,Type.Missing);
				ReleaseComObject( m_ExcelWorkbook );
				m_ExcelWorkbook = null;
			}
		}
		catch(Exception ex)
		{
			PushbuttonPub.log.Err(null, null, ex);
			return result=false;
		}
		finally
		{
			PushbuttonPub.log.End(result.ToString());
		}
		return(true);
	}

	internal void NotifyDocClosing()
	{
		// Guards against a double notification. OpenDoc clears the flag again so a reopened
		// document notifies once more.
		if(!m_pbOldDocLost)
		{
			m_pbOldDocLost=true;
			m_oPlugin.OnDocCloseStub(FullName);
			ReleaseDoc();
		}
	}
	public static void ActivateSheet(object pSheet)
	{
		if(pSheet is Excel.Worksheet)
		{
			((Excel._Worksheet)pSheet).Activate();
		}
		else if(pSheet is Excel.Chart)
		{
			((Excel._Chart)pSheet).Activate();
		}
		else if(pSheet is Excel.DialogSheet)
		{
			((Excel.DialogSheet)pSheet).Activate();
		}
		else
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.ActivateSheet()", "Refusing to activate non-sheet object", null);
		}
	}
	/// <summary>
	/// Document's Current Page Type
	///   Used for document specific page setup.
	/// </summary>
	/// <value> "" (empty) string indicates no document override for page setup</value>
	public override string CurrentPageType
	{
		get
		{
			return null;
		}
	}		
	/// <summary>
	/// Document's Current Sheet Name 
	///    All print calls are assumed to occur for the current sheet.
	/// </summary>
	/// <value>Name of the sheet as document knows it or "" for single sheet documents</value>
	public override string CurrentSheetName
	{
		get
		{
			// The active sheet COM object is released right after its name is read. The setter
			// only stores a name and does not change the active sheet.
			object oSheet=m_ExcelWorkbook.ActiveSheet;
			string name=GetSheetNameFromObject(oSheet);
			m_ExcelPlugin.ReleaseComObjects(oSheet);
			oSheet=null;
			return name;
		}
		set
		{
			m_sActiveSheetName=value;
		}
	}		
	/// <summary>
	/// Test for Equality
	/// </summary>
	/// <param name="obj">object to determine if this one is equal to</param>
	/// <returns>true - equal; false - not equal</returns>
	public override bool Equals(object obj)
	{
		return(base.Equals(obj));
	}		
	/// <summary>
	/// Executes a native document's menu command
	/// </summary>
	/// <param name="pCmd">command string</param>
	/// <param name="pArgs">extra args for calling a print command (I.e. this.ExeCmd(App.APP_NAME,"Print"))</param>
	/// <returns>Success (true,false)</returns>
	public override bool ExeCmd(string pCmd,string pArgs)
	{
		return (false);
	}		
	public override string FullName
	{
		get
		{
			return (m_ExcelWorkbook.FullName);
		}
	}	
	/// <summary>
	/// Gets a handle to the application and document 
	/// used in other applications
	/// </summary>
	/// <param name="pNativeApp">[out]handle to native app</param>
	/// <param name="pDoc">[out]handle to native document</param>
	/// <returns></returns>
	public override bool GetDoc(ref object pNativeApp, ref object pDoc)
	{
		return(false);
	}		
	/// <summary>
	/// Hash Function
	/// </summary>
	/// <returns></returns>
	public override int GetHashCode()
	{
		return(base.GetHashCode());
	}
	/// <summary>
	/// Extracts document information from document
	/// </summary>
	/// <param name="pKey">key to use as lookup on data hash</param>
	/// <returns>null - no data; else - string data</returns>
	public override string[] GetNativeData(string pKey)
	{
		try
		{
			if(m_ExcelWorkbook != null)
			{
				// Spaces in the key become \x01 so the key can form part of a defined name. This
				// must match the encoding in SetNativeData, or stored data is never found.
				string specialKeyName="BSI"+pKey.Replace(" ","\x01");
				Excel.Names excelNames = m_ExcelWorkbook.Names;
				Excel.Name theName = excelNames.Item(specialKeyName, Type.Missing, Type.Missing );						
				string sLength=(string)theName.RefersTo;
				// RefersTo comes back with a leading '='. A text value is also wrapped in double
				// quotes, which the next step strips.
				sLength=sLength.Remove(0,1);
				if(sLength[0]=='\"')
				{
					sLength=sLength.Remove(0,1);
					sLength=sLength.Remove(sLength.Length-1,1);
				}
				int length=Int32.Parse(sLength);
				StringBuilder buffer=new StringBuilder();
				for(int i=0; i<length; ++i)
				{
					theName=excelNames.Item(specialKeyName+"_"+i.ToString(), Type.Missing, Type.Missing);
					string refersTo=(string)theName.RefersTo;
					refersTo=refersTo.Remove(0,1);
					if(refersTo[0]=='\"')
					{
						refersTo=refersTo.Remove(0,1);
						refersTo=refersTo.Remove(refersTo.Length-1,1);
					}
					buffer.Append(refersTo);
				}
				// Any missing name or parse failure raises, and the catch below turns it into
				// null, the same as "no data".
				return (buffer.ToString().Split('\xFE'));
			}
		}
		catch(Exception)
		{
		}
		return(null);
	}
	/// <summary>
	/// Stores private document information in the document
	/// </summary>
	/// <param name="pKey">key to use as lookup on data hash</param>
	/// <param name="pData">data string to store (should be &lt; ~3700 characters)</param>
	/// <returns></returns>
	public override bool SetNativeData(string pKey,string[] pData)
	{
		try
		{
			if(m_ExcelWorkbook==null)
				return(false);
			String specialKeyName="BSI"+pKey.Replace(" ","\x01");
			// remove the special range from the sheet
			if(pData==null || pData.Length==0)
			{
				try
				{
					Excel.Name currName=m_ExcelWorkbook.Names.Item(specialKeyName, Type.Missing, Type.Missing);
					if(currName!=null)
						currName.Delete();
				}
				catch(Exception)
				{
				}
				return(true);
			}
			StringBuilder buffer=new StringBuilder();
			foreach(string piece in pData)
			{
				buffer.Append(piece);
				// Each piece ends with 0xFE, the separator that GetNativeData splits on. A piece
				// that itself contains 0xFE will come back as extra pieces.
				buffer.Append((char)(0xFE));
			}
			if(buffer.Length>0)
				buffer.Remove(buffer.Length-1,1);
			// Number of 255-character chunks, rounded up. Example: 600 characters gives 600/255=2
			// plus a remainder of 90, so 3 chunks of 255, 255 and 90.
			int length=(buffer.Length/0xff)+((buffer.Length%0xff)==0?0:1);
			// The base name holds only the chunk count. GetNativeData reads it first and then
			// reads exactly that many "_i" names, so the count and the chunk names must stay in
			// step.
			m_ExcelWorkbook.Names.Add(specialKeyName,length.ToString(),false,Type.Missing, Type.Missing,
									  Type.Missing,Type.Missing,Type.Missing,Type.Missing,Type.Missing,Type.Missing);
			string fullOrigString=buffer.ToString();
			for(int i=0; i<length; ++i)
			{
				string currentString=null;
				if(i!=(length-1))
					currentString=fullOrigString.Substring(i*0xff,0xff);
				else
					currentString=fullOrigString.Substring(i*0xff);
				m_ExcelWorkbook.Names.Add(specialKeyName+"_"+i.ToString(),currentString,false,
										  Type.Missing, Type.Missing,Type.Missing,Type.Missing,Type.Missing,Type.Missing,Type.Missing,Type.Missing);
			}
			return(true);
		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.SetNativeData()","Failure On Key: "+pKey,e);
		}
		return(false);
	}
	/// <summary>
	/// Given the page number this funtion returns the name of the sheet that the
	/// page belongs to.  The sheet number and the number of sheets in the document
	/// are dumped from the native application and stored in the plugin when the
	/// document is open.  This information is subsequently given as a parameter to
	/// this function.
	/// </summary>
	/// <param name="pSheetNum">Index of sheet from 0 - (SheetCount-1)</param>
	/// <returns>Native cell range id of page to print - used for printing</returns>
	public override string GetSheetName( int pSheetNum )
	{
		// Sheet numbers passed in start at 0, but Excel's Sheets collection starts at 1.
		return(GetSheetNameFromObject(GetWorkbook().Sheets[pSheetNum+1]));
	}
	internal static string GetSheetNameFromObject(object pSheet)
	{
		if(pSheet is Excel.Worksheet)
		{
			return(((Excel._Worksheet)pSheet).Name);
		}
		else if(pSheet is Excel.Chart)
		{
			return(((Excel._Chart)pSheet).Name);
		}
		else if(pSheet is Excel.DialogSheet)
		{
			return(((Excel.DialogSheet)pSheet).Name);
		}
		else
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.GetSheetName()", "Refusing to get name of non-sheet object", null);
		}
		return null;
	}
	/// <summary>
	/// Initialize the Plugin/Document
	/// </summary>
	/// <param name="pExcelDoc">Native document object</param>
	/// <returns>Success (true,false)</returns>
	public override bool Initialize(object pExcelDoc)
	{
		bool result=true;
		try 
		{
			PushbuttonPub.log.Begin("PbExcel.ExcelNativeDoc.Initialize()");
			// Connect the Workbook member
			if(m_ExcelWorkbook != pExcelDoc)
			{
				m_ExcelWorkbook = (Excel.Workbook) pExcelDoc;
			}				
			// A page setup supplied before Initialize is kept and only re-bound to this document.
			if(m_oPageSetup==null)  // No Page Setup created for document or plugin
			{
				m_oPageSetup=new ExcelPageSetup();
			}
			m_oPageSetup.Initialize(this);
			m_bInited = true;
		}     
		catch(Exception e)
		{
			PushbuttonPub.log.Err(null,null,e);
			result=false;				// Let caller know things didn't work
		}
		finally
		{
			PushbuttonPub.log.End(result.ToString());
		}
		return(result);
	}
	/// <summary>
	/// Whether or not doc is currently active in native app.
	/// </summary>
	public override bool IsActive
	{
		get
		{
			return(false);
		}
	}
	/// <summary>
	/// Document's Name
	/// </summary>
	public override string Name
	{
		get
		{
			return(m_ExcelWorkbook.Name);
		}
	}		
	/// <summary>
	/// Opens the Excel document
	/// </summary>
	/// <param name="pNativeApp">handle to excel application</param>
	/// <param name="pFileName">filename of excel document</param>
	/// <returns>true - success; false - failure</returns>
	public override bool OpenDoc(ref object pNativeApp,string pFileName)
	{
		bool retVal=false;
		try
		{
			PushbuttonPub.log.Begin("PbExcel.ExcelNativeDoc.OpenDoc()");
			PushbuttonPub.log.Log(null,"FileName = "+pFileName);
			// The plugin's current document data is saved before opening and restored in the
			// finally block, even when the open fails.
			m_ExcelPlugin.SaveCurrentDocData();
			Excel.Application  excelApp = (Excel.Application) pNativeApp;

			object noParam = Type.Missing;

			Excel.Workbooks objBooks = excelApp.Workbooks; 
			if(objBooks!=null)
			{
				Excel.Workbook objWb=null;
				if(this.IsExcel2000())
				{
					// On the "9.0" application version the workbook is opened through "_Open", a
					// late-bound call with 13 arguments.
					objWb=(Excel.Workbook)(objBooks.GetType().InvokeMember("_Open",BindingFlags.InvokeMethod,null,objBooks,new object[]{pFileName,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam}));
				}
				else
				{
					objWb = objBooks.Open(pFileName,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam,noParam);
				}
				// Only the first opened workbook is bound, and registered when Initialize succeeds.
				// Later opens return true without binding the new workbook.
				if(!m_bInited && objWb!=null)
				{
					retVal = Initialize(objWb);
					if(retVal)
						m_ExcelPlugin.AddNativeDoc(this);
				}
				else
					retVal = true;
				ReleaseComObject( objBooks );
				m_pbOldDocLost = false;
			}
			else
			{
				PushbuttonPub.log.Err(null, "Workbooks Object Null", null );
			}

		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err(null, "Error Opening Document", e);
		}
		finally
		{
			m_ExcelPlugin.RestoreCurrentDocData();
			PushbuttonPub.log.End(retVal.ToString());
		}
		return retVal;
	}
	/// <summary>
	/// This function generates appropriate native printer output
	/// that will ultimately be plotted to the pubDoc output file
	/// provided.
	/// </summary>
	/// <param name="pubDoc">[in]Pointer to PubDoc wrapper</param>
	/// <param name="pSheetNames">[in]Array of sheet names to plot</param>
	/// <param name="pJobOptions">[in]JobOpts to plot to PubDoc</param>
	/// <param name="pSilent">[in]Silent status</param>
	/// <param name="pPlotByView">[in]Plot by View</param>
	/// <param name="pXw">[in]Pointer to XmlDoc to plot text to</param>
	/// <param name="pOutFile"></param>
	/// <returns></returns>
	public override AddToPubDocResultEnu PlotLayoutToPubDoc(PubDoc pubDoc, string[] pSheetNames, 
		JobOpts pJobOptions, bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile)
	{
		return(PlotSheets(pubDoc,pSheetNames,pJobOptions,pSilent,pPlotByView,pXw,pOutFile,null));
	}
	internal AddToPubDocResultEnu PlotSheets(PubDoc pubDoc, string[] pSheetNames, 
		JobOpts pJobOptions, bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile, Mirilix.Utilities.GUI.IProgressCallback callback)
	{
		m_iCurrentPage=0;
		m_Bookmarks.Clear();
		m_ChartBookmarks.Clear();
		m_DialogBookmarks.Clear();
		m_Hyperlinks.Clear();
		// The sheets share 80 percent of the progress bar. The +1 also guards against a divide by
		// zero when there are no sheets. Example: 3 sheets give 20 per sheet.
		int progPerSheet=80/(pSheetNames.Length+1);
		for(int i=0;i<pSheetNames.Length;++i)
		{
			Application.DoEvents();
			if(callback!=null)
			{
				callback.SetText(Mirilix.BbExcelPlus.Properties.Resources.MsgPlottingColon + " " + pSheetNames[i]);
				callback.Increment(progPerSheet);
				if(callback.IsAborting)
					return(AddToPubDocResultEnu.Abort);
			}
			// Each sheet gets its own copy of the job options, so changes made for one sheet do
			// not carry over to the next.
			AddToPubDocSheet(pubDoc,pSheetNames[i],pJobOptions.Copy(),pSilent,pPlotByView,pXw,pOutFile);
		}

		//**** Add Bookmarks ************************
		if(m_oPlugin.GlobalConversionSettings.GetBool("TransferBookmarks"))
		{			
			if(m_Bookmarks.Count>0)
			{
				// The parent node takes the child count and points at the first child's page. Its
				// children must be added right after it.
				pubDoc.AddJumpToPageBookmark("Worksheets",m_Bookmarks.Count,0,0,((PageBookmark)(m_Bookmarks[0])).PageNumber);
				foreach(PageBookmark b in m_Bookmarks)
				{
					// PageOffset is relative to the current page, which is the end of the plotted
					// document by this point. It is set to reach the bookmark's absolute page and
					// then reset to 0 before the next call.
					pubDoc.PageOffset = -this.m_iCurrentPage+b.PageNumber;
					pubDoc.AddJumpToPageBookmark(b.Name,0,0,0,0);
					pubDoc.PageOffset = 0;
				}
			}
		
			if(m_ChartBookmarks.Count>0)
			{
				pubDoc.AddJumpToPageBookmark("Charts",m_ChartBookmarks.Count,0,0,((PageBookmark)(m_ChartBookmarks[0])).PageNumber);
				foreach(PageBookmark b in m_ChartBookmarks)
				{
					pubDoc.PageOffset = -this.m_iCurrentPage+b.PageNumber;
					pubDoc.AddJumpToPageBookmark(b.Name,0,0,0,0);
					pubDoc.PageOffset = 0;
				}
			}

			if(m_DialogBookmarks.Count>0)
			{
				pubDoc.AddJumpToPageBookmark("Dialogs",m_DialogBookmarks.Count,0,0,((PageBookmark)(m_DialogBookmarks[0])).PageNumber);
				foreach(PageBookmark b in m_DialogBookmarks)
				{
					pubDoc.PageOffset = -this.m_iCurrentPage+b.PageNumber;
					pubDoc.AddJumpToPageBookmark(b.Name,0,0,0,0);
					pubDoc.PageOffset = 0;
				}
			}
		}

		//**** Add Hyperlink Bookmarks ************************
		if(m_oPlugin.GlobalConversionSettings.GetBool("TransferHyperlinkBookmarks"))
		{
			if(m_Hyperlinks.Count>0)
			{
				pubDoc.AddHyperlinkBookmark("Hyperlinks",m_Hyperlinks.Count,0,0,0,((HyperlinkBookmark)(m_Hyperlinks[0])).Address);
				int linkColor = Color.Blue.ToArgb();
				foreach(HyperlinkBookmark h in m_Hyperlinks)
				{
					pubDoc.AddHyperlinkBookmark(h.Name,0,linkColor,0,0,h.Address);
				}
			}
		}
	
		//**** Set Document Info ************************
		TransferFileProperties(pubDoc);
		return(AddToPubDocResultEnu.Success);
	}
	private int GetNumPages(object s)
	{
		// GET.DOCUMENT works on the active sheet, so the sheet must be activated before the macro
		// runs.
		ActivateSheet(s);
		string nativePages = m_ExcelWorkbook.Application.ExecuteExcel4Macro("GET.DOCUMENT(50)").ToString();
		int numPages = Int32.Parse(nativePages);  
		// A negative result from GET.DOCUMENT(50) falls back to counting the grid of page breaks.
		// Example: 2 horizontal and 1 vertical break gives 3*2 = 6 pages.
		if (numPages<0) // -4142 when pages do not fit in current print area
		{
			if (s is Excel.Worksheet)
			{
				numPages = ((((Excel.Worksheet)s).HPageBreaks.Count+1) 
					* (((Excel.Worksheet)s).VPageBreaks.Count+1));  
			}
			else if (s is Excel.Chart)
			{
				numPages=1;
			}
			else if (s is Excel.DialogSheet)
			{
				numPages=((((Excel.DialogSheet)s).HPageBreaks.Count+1)
					*(((Excel.DialogSheet)s).VPageBreaks.Count+1));
			}
		}
		if(m_oPageSetup.GetInt("PrintComments")==1)
		{
			// When comments print, GET.DOCUMENT(51) adds their pages after the sheet pages.
			int numComments = Int32.Parse(m_ExcelWorkbook.Application.ExecuteExcel4Macro("GET.DOCUMENT(51)").ToString());
			if(numComments>0)
			{
				numPages += numComments; //Notes
			}
		}
		return(numPages);
	}
	internal void AddWorksheetBookmark(string PageName, int OnPage)
	{
		m_Bookmarks.Add(new PageBookmark(PageName,OnPage));
	}
	internal void AddChartBookmark(string PageName, int OnPage)
	{
		m_ChartBookmarks.Add(new PageBookmark(PageName,OnPage));
	}
	internal void AddDialogBookmark(string PageName, int OnPage)
	{
		m_DialogBookmarks.Add(new PageBookmark(PageName,OnPage));
	}
	internal void AddHyperlinkTarget(string PageName, string PageDest)
	{
		m_Hyperlinks.Add(new HyperlinkBookmark(PageName,PageDest));
	}
	#region Properties
	private void TransferFileProperties(PubDoc pubDoc)
	{
		try
		{
			//Set AddDocInfo...
			SetDocInfo(pubDoc);
				
			if(m_oPlugin.GlobalConversionSettings.GetBool("TransferFileProperties"))
			{
				// Custom properties are copied only when the setting is on. Built-in ones are
				// always copied.
				TransferProperties(m_ExcelWorkbook.CustomDocumentProperties,pubDoc);
			}
			TransferProperties(m_ExcelWorkbook.BuiltinDocumentProperties,pubDoc);
		}
		catch (Exception exc)
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.TransferFileProperties()",null,exc);
		}
	}
	private void TransferProperties(object props,PubDoc pubDoc)
	{
		Type propsType=props.GetType();
		int count=(int)propsType.InvokeMember("Count",BindingFlags.GetProperty,null,props,null);
		for(int i=0; i<count; ++i)
		{
			try
			{
				object currentProp=propsType.InvokeMember("Item",BindingFlags.InvokeMethod,null,props,new object[]{(i+1)});
				Type currentPropType=currentProp.GetType();
				string value=(string)currentPropType.InvokeMember("Value",BindingFlags.GetProperty,null,currentProp,null);
				string name=(string)currentPropType.InvokeMember("Name",BindingFlags.GetProperty,null,currentProp,null);
				// Empty names or values are skipped. A property that is not a string throws on the
				// cast and is skipped by the catch.
				if(name!=null && name!="" && value!=null && value!="")
				{
					pubDoc.AddCustomInfo(name,value);
				}
			}
			catch(Exception)
			{
			}
		}
	}
	private void SetDocInfo(PubDoc pubDoc)
	{
		try
		{
			object _BuiltinProps = m_ExcelWorkbook.BuiltinDocumentProperties;
			object docAuthorObj=_BuiltinProps.GetType().InvokeMember("Item",BindingFlags.InvokeMethod,null,_BuiltinProps,new object[]{"Author"});			
			object propVal = docAuthorObj.GetType().InvokeMember("Value",BindingFlags.GetProperty,null,docAuthorObj,null);
			string authorVal = (string)propVal;
		
			object docTitleObj=_BuiltinProps.GetType().InvokeMember("Item",BindingFlags.InvokeMethod,null,_BuiltinProps,new object[]{"Title"});			
			propVal = docTitleObj.GetType().InvokeMember("Value",BindingFlags.GetProperty,null,docTitleObj,null);
			string titleVal = (string)propVal;
			// When the title is empty, the workbook's full path is used.
			if(titleVal == null || titleVal.Length == 0)
				titleVal = this.FullName;
			pubDoc.SetDocInfo(titleVal,authorVal,DateTime.Now, DateTime.Now);
			pubDoc.AddCustomInfo("Creator",PushbuttonPub.APP_NAME+" "+PushbuttonPub.GetVersionNumber(m_oPlugin.ProductCodes[0]));
		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err(null,"Error Setting Properties!",e);
		}
	}

	#endregion
	/// <summary>
	/// Optionally refreshes some or all of the state of the document (doc sheet list, ie) from 
	/// the native application.  May be called by the plugin when the document (or PS) has been modified.
	/// </summary>
	/// <returns>true if sheet refresh was performed; false if not performed</returns>
	public override bool Refresh()
	{
		if (m_SelectedPageSetupType == pbPageSetupTypeEnu.pbPageSetup_None)
		{
			ExcelPageSetup pageSetup=(ExcelPageSetup)m_oPageSetup;
			pageSetup.RefreshPageInfo(this, GetSheetNameFromObject(GetWorkbook().ActiveSheet));     // Note that this is bringing the data from the PS or document to the native widget
		}
		return false;
	}
	/// <summary>
	/// Releases the link to the Excel Document
	/// </summary>
	/// <returns>success (true,false)</returns>
	public override bool ReleaseDoc()
	{
		return(false);
	}		
	/// <summary>
	/// Resets the page counters.
	/// </summary>
	public void ResetPageCounters()
	{
		m_iCurrentPage=0;
		m_iLastPage=0;
	}
	/// <summary>
	/// Document's sheet count (Visible or Not.) 
	/// </summary>
	/// <value> 0 for interfaces not supporting a sheet concept </value>
	public override int SheetCount
	{
		get
		{
			return(m_ExcelWorkbook.Sheets.Count);
		}
	}		

	// Overrides
	/// <summary>
	/// Text String Version of Object
	/// </summary>
	/// <returns></returns>
	public override string ToString()
	{
		return(base.ToString ());
	}
	/// <summary>
	/// Translates native sheet coordinates to pub coordinates
	/// </summary>
	/// <param name="pXpos"></param>
	/// <param name="pYpos"></param>
	/// <param name="pX"></param>
	/// <param name="pY"></param>
	/// <returns></returns>
	public override bool TranslateCoordinates(double pXpos,double pYpos, out double pX,out double pY)
	{
		// Input is taken in inches and converted to points, then y is flipped against the page
		// height.
		pX=pXpos*72.0;
		pY=pYpos*72.0;
		double oWidth=0d, oHeight=0d;
		Excel.XlPageOrientation orient=Excel.XlPageOrientation.xlPortrait;
		ExcelPageSetup ps;
		// The older page setup, when present, takes priority for the page height used in the flip.
		if(m_OldPgSetup!=null)
		{
			ps=m_OldPgSetup;
		}
		else
		{
			ps=(ExcelPageSetup)m_oPageSetup;
		}
		ps.GetPageSize(this,out oWidth,out oHeight,out orient);
		pY=oHeight-pY;
		return(true);
	}
	/// <summary>
	/// Document's Window State (not used)
	/// </summary>
	/// <value>PbWindowStateEnu (minimized, maximized, etc.)</value>
	public override PbWindowStateEnu WindowState
	{
		get
		{
			return(PbWindowStateEnu.pbWindowState_None);
		}
		set
		{
		}
	}
	
	/// <summary>
	/// Get the excel workbook from this doc
	/// </summary>
	/// <returns></returns>
	public Excel.Workbook GetWorkbook(){return m_ExcelWorkbook;}

	public override ArrayList FilterSheets(string pSheetFilter)
	{
		ArrayList validSheets=new ArrayList();
		switch (pSheetFilter)
		{
			// Null, empty and both "All Sheets" filters list every sheet, including hidden ones.
			// Any unknown filter is taken as a single sheet name.
			case null: case "": case "All Sheets by Name": case "All Sheets":
				for(int i=0; i<this.SheetCount; ++i)
				{
					validSheets.Add(this.GetSheetName(i));
				}
				break;
			case "*Current*":
				validSheets.Add(this.CurrentSheetName);
				break;
			default:
				validSheets.Add(pSheetFilter);
				break;
		}
		return(validSheets);
	}
	public override bool GetPoint(out double pXpos,out double pYpos,string sLayout) {pXpos=0.0;pYpos=0.0;return(false);}
	public override bool GetRectangle(out double pX1,out double pY1,out double pX2,out double pY2,string sLayout) {pX1=0.0;pY1=0.0;pX2=0.0;pY2=0.0;return(false);}

	/// <summary>
	/// Prints the given page range to a temporary PostScript file and adds it to the PubDoc.
	/// </summary>
	/// <param name="printer">print function to call</param>
	/// <param name="From"></param>
	/// <param name="To"></param>
	/// <param name="pubDoc"></param>
	/// <param name="jopts"></param>
	/// <returns></returns>
	private AddToPubDocResultEnu PrintOut(PrintDelegate printer, object From, object To,
		PubDoc pubDoc, JobOpts jopts)
	{
		// We must use a seperate temporary file for each page that we print,
		// so we create a new name with the pub doc function, and a new Postscript file extension.
		string tempFileName=pubDoc.GetTempPsFileName()+".ps";
		PushbuttonPub.log.Log(null,"Temp File Name : "+tempFileName);
		System.Windows.Forms.Application.DoEvents();
		printer.Invoke(From, To, 1, false, PushbuttonPub.GetPrinterName(), true, false, tempFileName);
		//Calculate number of pages printed.
		int sheetAddResult=0;
		int numPages=1;
		if(From!=Type.Missing && To!=Type.Missing)
		{
			// Both bounds given means an inclusive range, for example From 3 and To 5 makes 3
			// pages. Otherwise the count is taken as a single page.
			numPages=((int)To)-((int)From)+1;
		}
		sheetAddResult=pubDoc.AddPage(tempFileName,numPages,jopts, 0);
		if(sheetAddResult!=0)
		{
			// A failed add resets the running page count to 0.
			m_iLastPage=0;
			return(AddToPubDocResultEnu.ErrorAddingToPub);
		}
		m_iLastPage+=numPages;
		return(AddToPubDocResultEnu.Success);
	}
	internal bool IsExcel2000()
	{
		object app=m_ExcelPlugin.NativeApp;
		string version=(string)app.GetType().InvokeMember("Version",BindingFlags.GetProperty,null,app,null);
		return(version=="9.0");
	}
	internal void ReleaseComObject(object pWin32object)
	{
		m_ExcelPlugin.ReleaseComObjects(pWin32object);
		pWin32object = null;
	}
	private bool TranslateCoordinates(double currX,double clippedEndX,double currY,int startCol,int startRow,
		double linkStartX,double linkStartY, double scaleVal, bool bTranslateChart, object sheet,
		out int newCol, out int newRow,out double outX, out double outY,bool inclusive)
	{
		double right=0, bottom=0;
		Excel.XlPageOrientation orient=Excel.XlPageOrientation.xlPortrait;
		try
		{
			((ExcelPageSetup)m_oPageSetup).GetPageSize(this,out right,out bottom,out orient);

			Excel.HPageBreaks pageBreaksRows;
			Excel.VPageBreaks pageBreaksCols;
			GetBreaks(sheet,out pageBreaksRows,out pageBreaksCols);				

			newCol=0;
			newRow=0;
			try
			{
				// Finds the last vertical break at or left of currX. Non-inclusive mode stops at a
				// break that lies exactly on currX, so an end coordinate on a boundary stays on
				// the earlier page.
				for(int i=1;i<=pageBreaksCols.Count;i++)
				{
					Excel.VPageBreak val=pageBreaksCols[i];
					if((double)(val.Location.Left)>currX)
						break;
					// A break that lies exactly on the clipped end coordinate from FitCoordsToText
					// pulls currX back to it.
					if(clippedEndX!=0 && (double)(val.Location.Left)==clippedEndX)
						currX=clippedEndX;
					if(!inclusive && (double)(val.Location.Left)==currX)
						break;
					newCol=i;
				}
			}
			catch (Exception e)
			{
				PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.TranslateCoordinates()","Page break indexing error.", e );
			}
			try
			{
				for(int i=1;i<=pageBreaksRows.Count;i++)
				{
					Excel.HPageBreak val=pageBreaksRows[i];
					if((double)(val.Location.Top)>currY || (!inclusive && (double)(val.Location.Top)==currY))
						break;
					newRow=i;
				}
			}
			catch (Exception e)
			{
				PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.TranslateCoordinates()","Page break indexing error.", e );
			}
			//Offset for multiple pages printed on same pate
			Excel.VPageBreak vPageBreakVal=null;
			Excel.HPageBreak hPageBreakVal=null;
			if(newCol!=0)
			{
				vPageBreakVal=pageBreaksCols[newCol];
			}
			if(newRow!=0)
			{
				hPageBreakVal=pageBreaksRows[newRow];
			}

			double translateX=currX;
			if(vPageBreakVal!=null)
			{
				translateX=currX-((double)(vPageBreakVal.Location.Left));
				// The link's start coordinates are reduced by the page origin and floored at 0
				// before being used as scale bases for the offsets below.
				linkStartX-=((double)(vPageBreakVal.Location.Left));
				if(linkStartX<0)
				{
					linkStartX=0;
				}
			}
			double translateY=currY;
			if(hPageBreakVal!=null)
			{
				translateY=currY-((double)(hPageBreakVal.Location.Top));
				linkStartY-=((double)(hPageBreakVal.Location.Top));
				if(linkStartY<0)
				{
					linkStartY=0;
				}
			}

			translateX*=m_XRatio;
			translateY*=m_YRatio;
			linkStartX*=m_XRatio;
			linkStartY*=m_YRatio;
			// Now that we know what page, it is time to adjust to
			//  accomodate that the actual origin may be different on the pdf page
			//  considering that the pdf might actually be larger that the printable area
			int iScaleVal=(int)(scaleVal*100);
			if(bTranslateChart)
			{
				translateX+=0.083*linkStartX;
				translateY-=0.0028*linkStartY;
				switch(iScaleVal)
				{
					case 10:
						translateX-=0.2*linkStartX;
						translateY+=0.0125*linkStartY;
						break;
					case 19:
					case 20:
						translateX-=0.045*linkStartX;
						translateY+=0.0027*linkStartY;
						break;
					case 25:
						translateY-=0.0005*linkStartY;
						break;
					case 28:
					case 29:
					case 30:
						translateX+=0.017*linkStartX;
						translateY+=0.0036*linkStartY;
						break;
					case 39:
					case 40:
						translateX-=0.042*linkStartX;
						translateY+=0.001*linkStartY;
						break;
					case 49:
					case 50:
						translateX-=0.01*linkStartX;
						translateY+=0.0008*linkStartY;
						break;
					case 60:
						translateX-=0.0004*linkStartX;
						translateY+=0.012*linkStartY;
						break;
					case 68:
					case 69:
					case 70:
						translateX-=0.017*linkStartX;
						translateY+=0.001*linkStartY;
						break;
					case 71:
					case 72:
					case 76:
					case 77:
					case 81:
					case 82:
					case 83:
					case 84:
					case 85:
						break;
					case 73:
					case 74:
					case 75:
						translateX-=0.01*linkStartX;
						translateY-=0.0027*linkStartY;
						break;
					case 78: case 79:
					case 80:
						translateY-=0.0012*linkStartY;
						break;
					case 86:
					case 87:
					case 88:
					case 89:
					case 90:
						translateX+=0.025*linkStartX;
						break;
				}
			}
			else //!bTranslateChart
			{
				translateX+=0.055*linkStartX;
				translateY-=0.03*linkStartY;
				switch(iScaleVal)
				{
					case 100:
						break;
					case 25:
						translateX+=0.044*linkStartX;
						translateY+=0.05*linkStartY;
						break;
					case 50:
						translateY+=0.011*linkStartY;
						break;
					case 110:
						translateX+=0.008*linkStartX;
						translateY+=0.015*linkStartY;
						break;
					case 120:
						translateX+=0.015*linkStartX;
						translateY+=0.011*linkStartY;
						break;
					case 125:
						translateX+=0.0125*linkStartX;
						break;
					case 140:
						translateX+=0.014*linkStartX;
						translateY+=0.0125*linkStartY;
						break;
					case 150:
						translateX+=0.019*linkStartX;
						translateY+=0.003*linkStartY;
						break;
					case 200:
						translateX+=0.015*linkStartX;
						translateY+=0.011*linkStartY;
						break;
					case 300:
						translateX+=0.003*linkStartX;
						translateY+=0.005*linkStartY;
						break;
					case 400:
						translateX+=0.01*linkStartX;
						translateY+=0.01*linkStartY;
						break;
				}
			}
			// Applied after the page-relative shift and the tuned offsets, so the page origin is
			// subtracted in unscaled sheet points.
			translateX*=scaleVal;
			translateY*=scaleVal;
			Excel.PageSetup pageSetup=ExcelPageSetup.GetActivePageSetup(sheet);
			if(pageSetup.CenterHorizontally || pageSetup.CenterVertically)
			{
				double newTransX=0;
				double newTransY=0;
				CenterCoordinates(sheet,newCol,newRow,translateX,translateY,scaleVal,out newTransX,out newTransY);
				translateX=newTransX;
				translateY=newTransY;
			}
			// Margins are added after scaling because they are not scaled on the page.
			translateY+=m_TopMargin;
			translateX+=m_LeftMargin;


			// PDF space has y going up from the bottom, so the top-based offset is flipped against
			// the page height.
			outY=bottom-translateY;
			outX=translateX;
			return (true);
		}
		catch (Exception e)
		{
			outX=outY=newRow=newCol=0;
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.TranslateCoordinates()",null, e );
			return (false);
		}
	}
	private void AddHyperlinks(object sheet,Excel.Hyperlinks links,PubDoc pubDoc)
	{
		try
		{
			double oWidth,oHeight;
			Excel.XlPageOrientation orient;
			((ExcelPageSetup)m_oPageSetup).GetPageSize(this,out oWidth,out oHeight,out orient);

			Excel.HPageBreaks pageBreaksRows;
			Excel.VPageBreaks pageBreaksCols;
			GetBreaks(sheet,out pageBreaksRows,out pageBreaksCols);
			
			Excel.PageSetup pageSetup=ExcelPageSetup.GetActivePageSetup(sheet);
			// These margins are stored in fields that TranslateCoordinates, CenterCoordinates and
			// GetAccuratePrintScale read later. They must be set here first, for each sheet.
			m_LeftMargin=pageSetup.LeftMargin;
			m_RightMargin=pageSetup.RightMargin;
			m_BottomMargin=pageSetup.BottomMargin;
			m_TopMargin=pageSetup.TopMargin;
			// Set print area, if set by user
			Excel.Range printArea=null;
			if(pageSetup.PrintArea!="")
			{
				// Dollar signs are removed from the print area address before it is resolved
				// through the application.
				printArea = m_ExcelWorkbook.Application.get_Range(pageSetup.PrintArea.Replace("$",""),Type.Missing);
			}
			double scalingFactor=1;
			bool needsScaling=GetAccuratePrintScale(sheet,printArea,out scalingFactor);
			
			//Loop through every hyper link in document
			for(int i=1;i<=links.Count;i++)
			{
				Excel.Hyperlink currLink =links[i];
				//Check to see if it is in our print area
				if(printArea!=null)
				{
					int printStartRow=printArea.Row;
					int printEndRow=printStartRow+printArea.Rows.Count-1;
					int printStartCol=printArea.Column;
					int printEndCol=printStartCol+printArea.Columns.Count-1;
					// Only the link's top-left cell is tested, so a link that starts inside the
					// print area counts even if it extends past it.
					if(currLink.Range.Row<printStartRow || currLink.Range.Row>printEndRow ||
						currLink.Range.Column<printStartCol || currLink.Range.Column>printEndCol)
					{
						continue;
					}
				}
				double currX=0, currY=0, endX=0, endY=0, clippedEndX=0, linkStartX=0, linkStartY=0;
				// Only handles charts (1) and cells (0) for now
				int origRow=1,endRow=1,origCol=1,endCol=1;
				if(currLink.Type==0) //Cell
				{
					double printAreaOffsetX=0;
					double printAreaOffsetY=0;
					if(printArea!=null)
					{
						printAreaOffsetX=(double)(printArea.Left);
						printAreaOffsetY=(double)(printArea.Top);
					}
					linkStartX=currX=(double)(currLink.Range.Left)-printAreaOffsetX;
					linkStartY=currY=(double)(currLink.Range.Top)-printAreaOffsetY;							
					endX=currX+((double)(currLink.Range.Width));
					endY=currY+((double)(currLink.Range.Height));
					origCol=currLink.Range.Column;
					origRow=currLink.Range.Row;
					endCol=origCol+currLink.Range.Columns.Count-1;
					endRow=origRow+currLink.Range.Rows.Count-1;
					// this function is specialized for shifting the link to where the text is
					FitCoordsToText(currX,currY,endX,endY,currLink,out currX,out currY,out endX,out clippedEndX,out endY);
				}
				else if(currLink.Type==1) //Chart
				{
					Excel.PageSetup chartPageSetup=ExcelPageSetup.GetActivePageSetup(sheet);
					// Charts in draft mode are skipped for chart hyperlinks.
					if(chartPageSetup.Draft)
						continue;
					linkStartX=currX=(double)(currLink.Shape.TopLeftCell.Left);
					linkStartY=currY=(double)(currLink.Shape.TopLeftCell.Top);
					endX=(double)(currLink.Shape.BottomRightCell.Left);
					endY=(double)(currLink.Shape.BottomRightCell.Top);
					origCol=currLink.Shape.TopLeftCell.Column;
					origRow=currLink.Shape.TopLeftCell.Row;
					endCol=currLink.Shape.BottomRightCell.Column;
					endRow=currLink.Shape.BottomRightCell.Row;
				}
				else 
				{
					continue;
				}
				int sColInd, sRowInd, eColInd, eRowInd;
				// The start is resolved inclusively and the end non-inclusively, so an end lying on
				// a break stays on the earlier page.
				if(TranslateCoordinates(currX,0,currY,origCol,origRow,linkStartX,linkStartY,scalingFactor,needsScaling,sheet,
						out sColInd, out sRowInd, out currX, out currY,true) &&
					TranslateCoordinates(endX,clippedEndX,endY,endCol,endRow,linkStartX,linkStartY,scalingFactor,needsScaling,sheet,
						out eColInd, out eRowInd, out endX, out endY,false))
				{
					// browse through and add to page
					for(int col=sColInd; col<=eColInd; ++col)
					{
						for(int row=sRowInd; row<=eRowInd; ++row)
						{
							int pageNumber=m_iCurrentPage+GetPageOff(col,row, sheet);
							double currXCoord=0, currYCoord=0, oppXCoord=0, oppYCoord=0;
							if(col==sColInd)
							{
								currXCoord=currX;
							}
							else
							{
								currXCoord=m_LeftMargin;
							}
							if(row==sRowInd)
							{
								currYCoord=currY;
							}
							else
							{
								currYCoord=oHeight-m_TopMargin;
							}
							if(col==eColInd)
							{
								oppXCoord=endX;
							}
							else
							{
								oppXCoord=((double)(pageBreaksCols[col+1].Location.Left));
								if(col!=0)
								{
									oppXCoord-=((double)(pageBreaksCols[col].Location.Left));
								}
								oppXCoord=oppXCoord*scalingFactor+m_LeftMargin;
							}
							if(row==eRowInd)
							{
								oppYCoord=endY;
							}		
							else
							{
								// The page's printed area ends at the next break; the edge is
								// given from the page's bottom, like every other coordinate.
								oppYCoord=((double)(pageBreaksRows[row+1].Location.Top));
								if(row!=0)
								{
									oppYCoord-=((double)(pageBreaksRows[row].Location.Top));
								}
								oppYCoord=oHeight-(oppYCoord*scalingFactor+m_TopMargin);
							}
							if(currLink.Address==null)
							{
								try
								{
									if(currLink.SubAddress!=null && currLink.SubAddress.Contains("!") && sheet is Excel.Worksheet)
									{
										int sheetScope=m_oPlugin.GlobalConversionSettings.GetInt("WhatToPlot");
										// Links into other sheets are resolved only when
										// WhatToPlot is 1. At 0 only links into the active sheet
										// are kept, and anything above 1 drops all internal links.
										if(sheetScope>1)
										{
											continue;
										}
										// Assumes a single "Sheet!Range" split. The quotes Excel
										// puts round a sheet name holding a space are taken off.
										string[] tokens=currLink.SubAddress.Split(new char[]{'!'}, StringSplitOptions.RemoveEmptyEntries);
										string sName=tokens[0].Trim('\'');
										string name=tokens[1];
										Excel.Worksheet s;
										int totalOff=0;
										if(sName==m_sActiveSheetName)
										{
											s=(Excel.Worksheet)sheet;
											totalOff=m_iCurrentPage;
										}
										else if(sheetScope==1)
										{
											s=(Excel.Worksheet)m_ExcelWorkbook.Sheets.get_Item(sName);
											// Sums the pages of the worksheets before the target
											// sheet to find its starting page. This assumes every
											// earlier worksheet is plotted.
											foreach (object checkSheet in this.GetWorkbook().Sheets)
											{
												if(checkSheet is Excel.Worksheet)
												{
													if(checkSheet==s)
														break;
													totalOff+=GetNumPages(checkSheet);
												}
											}
										}
										else
											continue;
										Excel.Range rng=s.get_Range(name,Type.Missing);
										double targetX=(double)(rng.Left);
										double targetY=(double)(rng.Top);
										if(sName!=m_sActiveSheetName)
										{
											((Excel._Worksheet)s).Activate();
										}
										int targetCol, targetRow;
										if(TranslateCoordinates(targetX,0,targetY,0,0,targetX,targetY,scalingFactor,needsScaling,s,
											out targetCol, out targetRow, out targetX, out targetY,true))
										{
											int pgNum=totalOff+GetPageOff(targetCol,targetRow,s);
											pubDoc.AddHyperlink(pageNumber,currXCoord,currYCoord,oppXCoord,oppYCoord,
																pgNum);
										}
										if(sName!=m_sActiveSheetName)
										{
											((Excel._Worksheet)sheet).Activate();
										}
									}
								}
								catch(Exception e)
								{
									PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.AddHyperlinks()","Problem creating hyperlink to cell.",e);
								}
							}
							else
							{
								pubDoc.AddHyperLink(pageNumber,currXCoord,currYCoord,oppXCoord,oppYCoord,
													currLink.Address);
							}
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.AddHyperlinks()",null,e);
		}
	}
	
	private void FitCoordsToText(double startX, double startY, double EndX, double EndY, Excel.Hyperlink hlink,
		out double modStartX,out double modStartY, out double modEndX, out double clippedEndX, out double modEndY)
	{
		try
		{
			FontStyle fStyle=FontStyleFromString((string)hlink.Range.Font.FontStyle);
			float sizeInPoints=(float)(double)(hlink.Range.Font.Size);
			Font font=new Font((string)(hlink.Range.Font.Name),sizeInPoints,fStyle);
			Size bmpSize=TextRenderer.MeasureText((string)(hlink.Range.Text),font);
			font.Dispose();
			clippedEndX=0;
			double fudgeFactorWidth=0.7;
			double fudgeFactorHeight=1;
			double indentSize=8.3;
			// Estimates the space the text can overflow into beyond the cell, from the character
			// width times the DPI-tuned factor.
			double extraSpace=((double)(hlink.Range.ColumnWidth)*m_ColumnWidthFactor-(double)(hlink.Range.Width));
			// The measured pixel size is scaled down to points by the fudge factor and the screen
			// DPI ratio. Example: at 96 dpi, text 100 px wide becomes 70 points.
			double modifiedWidth=bmpSize.Width*fudgeFactorWidth/m_screenDpiRatio;
			double modifiedHeight=bmpSize.Height*fudgeFactorHeight/m_screenDpiRatio;
			if((modifiedWidth)<((double)(hlink.Range.Width))+extraSpace)
			{
				int alignment=(int)(hlink.Range.HorizontalAlignment);
				int numIndents=(int)(hlink.Range.IndentLevel);
				if(alignment==1)//general
				{
					string potNum=(string)(hlink.Range.Text);
					// Under General alignment, booleans are centered and numbers are
					// right-aligned, as the sheet shows them. Everything else stays left.
					if(potNum=="FALSE" || potNum=="TRUE")
					{
						// The value -4108 is xlCenter, -4152 is xlRight, and -4117 and 7 are also
						// treated as centered.
						alignment=-4108;
					}
					else
					{
						try
						{
							double.Parse(potNum);
							alignment=-4152;
						}
						catch
						{
						}
					}	
				}
				if(alignment==-4108 || alignment==7 || alignment==-4117) //Center
				{
					modStartX=startX+(extraSpace+EndX-startX-modifiedWidth)/2;
				}
				else if(alignment==-4152)//Right
				{
					modStartX=startX+(extraSpace+EndX-startX-modifiedWidth-(numIndents*indentSize));
					if(modStartX<startX)
					{
						modStartX=startX;
					}
				}
				else
				{
					modStartX=startX+(numIndents*indentSize); //default Left Text
				}
				modEndX=modStartX+modifiedWidth;
				if(modEndX>EndX)
				{
					// Text wider than the cell reports the cell edge as clippedEndX so the end
					// translation can stop there. A value of 0 means no clipping.
					clippedEndX=EndX;
				}
			}
			else
			{
				modStartX=startX;
				modEndX=EndX;
			}
			if(modifiedHeight<(double)(hlink.Range.Height))
			{
				int alignment=(int)(hlink.Range.VerticalAlignment);
				if(alignment==-4108 || alignment==-4117) //Center
				{
					modStartY=startY+((double)(hlink.Range.Height)-modifiedHeight)/2;
				}
				else if(alignment==-4160 || alignment==-4130)//Top
				{
					modStartY=startY;
				}
				else
				{
					modStartY=startY+((double)(hlink.Range.Height)-modifiedHeight); //default Bottom Text
				}
				modEndY=modStartY+modifiedHeight;
				if(modEndY>EndY)
				{
					modEndY=EndY;
				}
			}
			else
			{
				modStartY=startY;
				modEndY=EndY;
			}
		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.FitCoordsToText()",null,e);
			modStartX=startX;
			modEndX=EndX;
			modStartY=startY;
			modEndY=EndY;
			clippedEndX=0;
		}

	}
	private FontStyle FontStyleFromString(string sFontStyle)
	{
		// Combined styles such as "Bold Italic" fall through to Regular.
		switch(sFontStyle.ToLower())
		{
			case "regular":
				return(FontStyle.Regular);
			case "bold":
				return(FontStyle.Bold);
			case "italic":
				return(FontStyle.Italic);
			case "strikeout":
				return(FontStyle.Strikeout);
			case "underline":
				return(FontStyle.Underline);
			default:
				return(FontStyle.Regular);
		}

	}
	private bool CenterCoordinates(object sheet, int startCol, int startRow, double startCoordX, double startCoordY, double scale, 
		out double newStartX, out double newStartY)
	{
		try
		{
			//Get crossover points
			Excel.HPageBreaks wsRows=null;
			Excel.VPageBreaks wsCols=null;
			GetBreaks(sheet,out wsRows,out wsCols);
			double width,height;  
			Excel.XlPageOrientation orient=Excel.XlPageOrientation.xlPortrait;
			((ExcelPageSetup)m_oPageSetup).GetPageSize(this,out width,out height,out orient);
			double printableWidth=width-m_LeftMargin-m_RightMargin;
			// The printable height leaves an extra 0.56 points, which GetAccuratePrintScale also
			// uses; the two must stay the same.
			double printableHeight=height-m_BottomMargin-m_TopMargin-.56;

			Excel.PageSetup pageSetup=ExcelPageSetup.GetActivePageSetup(sheet);

			double sheetWidth, sheetHeight;
			GetWorkSheetDims(sheet,out sheetWidth,out sheetHeight);
			double pageStartX;
			if(startCol==0)
			{
				pageStartX=0;
			}
			else
			{
				pageStartX=((double)wsCols[startCol].Location.Left);
			}

			double pageEndX;
			// A page index equal to the break count means the last page, which runs to the scaled
			// sheet extent.
			if(startCol==wsCols.Count)
			{
				pageEndX=sheetWidth*scale;
			}
			else
			{
				pageEndX=((double)wsCols[(startCol+1)].Location.Left);
			}


			double pageStartY;
			if(startRow==0)
			{
				pageStartY=0;
			}
			else
			{
				pageStartY=((double)wsRows[startRow].Location.Top);
			}

			double pageEndY;
			if(startRow==wsRows.Count)
			{
				pageEndY=sheetHeight*scale;
			}
			else
			{
				pageEndY=((double)wsRows[startRow+1].Location.Top);
			}

			//Get actual table size for adjustment
			double extraSpaceX=0.0;
			double extraSpaceY=0.0;
			double actWidth=(pageEndX-pageStartX);
			if(actWidth>printableWidth)
			{
				actWidth=printableWidth;
			}
			double actHeight=(pageEndY-pageStartY);
			if(actHeight>printableHeight)
			{
				actHeight=printableHeight;
			}

			// Do final calculations and transform values to return
			if(pageSetup.CenterHorizontally)
			{
				// The content is clamped to the printable area first, so the centering offset is
				// never negative.
				extraSpaceX=(printableWidth-actWidth)/2;
			}
			if(pageSetup.CenterVertically)
			{
				extraSpaceY=(printableHeight-actHeight)/2;
			}
			newStartX=startCoordX+extraSpaceX;
			newStartY=startCoordY+extraSpaceY;

			return(true);
		}
		catch(Exception e)
		{
			newStartX=newStartY=0;
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.CenterCoordinates()",null,e);
			return(false);
		}
	}
	private bool GetAccuratePrintScale(object sheet,
		Excel.Range printArea, out double usedTransRatio)
	{
		usedTransRatio=1d;
		try
		{
			bool useZoom=m_oPageSetup.GetBool("UseZoom");
			if(useZoom)
			{
				usedTransRatio=m_oPageSetup.GetInt("Zoom")/100d;
				// A zoom of 100 percent or more returns false, with the zoom kept as the ratio for
				// later scaling.
				if(usedTransRatio>=1)
				{
					return(false);
				}
			}
			//Get crossover points
			Excel.HPageBreaks wsRows=null;
			Excel.VPageBreaks wsCols=null;
			GetBreaks(sheet,out wsRows,out wsCols);

			// Get Sheet Dimensions
			double sheetWidth=0;
			double sheetHeight=0;
			GetWorkSheetDims(sheet,out sheetWidth,out sheetHeight);

			// Set print area, if set by user
			if(printArea!=null)
			{
				sheetWidth=(double)(printArea.Width);
				sheetHeight=(double)(printArea.Height);
			}

			double pageStartX=0;
			double pageEndX;
			if(wsCols.Count==0)
			{
				pageEndX=sheetWidth;
			}
			else
			{
				pageEndX=((double)wsCols[1].Location.Left);
			}

			double pageStartY=0;
			double pageEndY;
			if(wsRows.Count==0)
			{
				pageEndY=sheetHeight;
			}
			else
			{
				pageEndY=((double)wsRows[1].Location.Top);
			}

			// Get actual print area size
			double width,height;
			Excel.XlPageOrientation orient=Excel.XlPageOrientation.xlPortrait;
			((ExcelPageSetup)m_oPageSetup).GetPageSize(this,out width,out height,out orient);
			double printableWidth=width-m_LeftMargin-m_RightMargin;
			double printableHeight=height-m_TopMargin-m_BottomMargin-.56;

			//Get actual table size for adjustment
			double actWidth=(pageEndX-pageStartX);
			double actXRatio=1.0;
			if(actWidth>printableWidth)
			{
				actXRatio=printableWidth/actWidth;
				actWidth=printableWidth;
			}
			double actHeight=(pageEndY-pageStartY);
			double actYRatio=1.0;
			if(actHeight>printableHeight)
			{
				actYRatio=printableHeight/actHeight;
				actHeight=printableHeight;
			}
			// The smaller of the two ratios is the shrink needed to fit the first page.
			double actMaxRatio=Math.Min(actXRatio,actYRatio);

			// The shrink is used only if it is below the current ratio plus a tolerance of 0.01.
			// Example: a zoom of 0.5 and a fit of 0.505 still take 0.505, and the method returns
			// true.
			if(actMaxRatio<usedTransRatio+0.01)
			{
				usedTransRatio=actMaxRatio;
				return(true);
			}
			return(false);
			
		}
		catch(Exception e)
		{
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.GetAccuratePrintScale()",null,e);
			return(false);
		}
	}

	private void GetBreaks(object sheet, out Excel.HPageBreaks rowBreaks,out Excel.VPageBreaks colBreaks)
	{
		if(sheet is Excel.Worksheet)
		{
			colBreaks=((Excel.Worksheet)sheet).VPageBreaks;
			rowBreaks=((Excel.Worksheet)sheet).HPageBreaks;
		}
		else if(sheet is Excel.DialogSheet)
		{
			colBreaks=((Excel.DialogSheet)sheet).VPageBreaks;
			rowBreaks=((Excel.DialogSheet)sheet).HPageBreaks;
		}
		else
		{
			// Chart sheets have no page breaks, so both results are null. Callers that index into
			// them must not be given a chart.
			colBreaks=null;
			rowBreaks=null;
		}
	}
	private int GetPageOff(int col,int row, object sheet)
	{
		Excel.PageSetup setup;
		setup=ExcelPageSetup.GetActivePageSetup(sheet);
		Excel.HPageBreaks rowBreaks;
		Excel.VPageBreaks colBreaks;
		GetBreaks(sheet,out rowBreaks,out colBreaks);			
		int rowStride,colStride;
		if((Excel.XlOrder.xlOverThenDown)==setup.Order)
		{
			if(colBreaks!=null)
			{
				rowStride=colBreaks.Count+1;
			}
			else
			{
				rowStride=1;
			}
			colStride=1;
		}
		else
		{
			if(rowBreaks!=null)
			{
				colStride=rowBreaks.Count+1;
			}
			else
			{
				colStride=1;
			}
			rowStride=1;
		}
		// Page offset within the sheet's print order. With xlOverThenDown only the column-break
		// count is read, as the row stride; otherwise only the row-break count is read, as the
		// column stride. Example: 3 vertical breaks with over-then-down gives stride 4, so row 1,
		// col 2 yields 1*4+2+1 = 7. A chart sheet has no breaks, so both strides stay 1.
		return(row*rowStride+col*colStride+1);
	}
	private bool GetWorkSheetDims(object sheet, out double width,out double height)
	{
		try
		{
			Excel.XlPageOrientation orient=Excel.XlPageOrientation.xlPortrait;
			((ExcelPageSetup)m_oPageSetup).GetPageSize(this,out width,out height,out orient);
				
			if(sheet is Excel.Worksheet)
			{
				width=(double)(((Excel.Worksheet)sheet).UsedRange.Width);
				height=(double)(((Excel.Worksheet)sheet).UsedRange.Height);
			}
			else if(sheet is Excel.DialogSheet)
			{
				Excel.HPageBreaks rowBreaks;
				Excel.VPageBreaks colBreaks;
				GetBreaks(sheet,out rowBreaks,out colBreaks);			
				// Dialog sheets have no used range, so their size is the page size times the
				// page-break grid.
				width=width*(colBreaks.Count+1);
				height=height*(rowBreaks.Count+1);
			}
			return(true);
		}
		catch(Exception e)
		{
			width=height=0;
			PushbuttonPub.log.Err("PbExcel.ExcelNativeDoc.GetSheetDims()",null,e);
			return(false);
		}
	}
	#endregion

	#region Bookmark Class
	private struct PageBookmark
	{
		public string Name;
		public int PageNumber;
		public PageBookmark(string pName,int pPage)
		{
			Name=pName;
			PageNumber=pPage;
		}
	}
	#endregion

	#region HLink Class
	private struct HyperlinkBookmark
	{
		public string Name;
		public string Address;
		public HyperlinkBookmark(string pName,string pAddress)
		{
			Name=pName;
			Address=pAddress;
		}
	}
	#endregion

	#region Delegates
	private delegate void PrintDelegate(object From, object To, object Copies, object Preview,
		object ActivePrinter, object PrintToFile, object Collate, object PrToFileName);
	#endregion
}

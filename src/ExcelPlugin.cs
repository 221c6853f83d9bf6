using Mirilix.BbExcelPlus.Properties;
using Mirilix.SDK;
using Mirilix.Utilities;
using Mirilix.Utilities.Brand;
using Mirilix.Utilities.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;

public class ExcelPlugin : APlugin
{
    Excel.Application m_oExcelApp;

    static BBMsgBox m_MsgBox;

    //Object references
    private PubDoc m_oPubDoc = null;
    private JobOpts m_oJobOpts = null;

    //Object Strings
    private string pdfFileName;


    XmlTextWriter m_xw;

    IProgressCallback m_pc;
    int iProcessResult;
    // ----------------------------------------------------------------
    public DialogResult ShowMessage(string msgId)
    {
        // An array holding one empty parameter is passed for messages that take no argument.
        return m_MsgBox.MsgBox(new WinWrapper(base.Hwnd), msgId, new string[] { "" });
    }

    public DialogResult ShowMessage(string msgId, string par0)
    {
        return m_MsgBox.MsgBox(new WinWrapper(base.Hwnd), msgId, par0);
    }


    public ExcelPlugin(int[] pProductCodes)
        : base(pProductCodes)
    {
        PushbuttonPub.log.Open("PbPlusExcel.log", BrandManager.SubProductExcel + " v" + PushbuttonPub.GetVersion() + " dll:" + Version(), PushbuttonPub.GetSerialNumber(base.ProductCodes[0]));
        // The message box is static, so each new plugin instance replaces the one used by all
        // instances.
        m_MsgBox = new BBMsgBox("Mirilix.BbExcelPlus.Properties.Resources", Assembly.GetExecutingAssembly(), GetHelpFile(), PushbuttonPub.APP_NAME, PushbuttonPub.log);

        m_oPubDoc = null;
        m_oJobOpts = null;
        pdfFileName = null;

        m_xw = null;
        m_oGlobalConversionSettings = new ExcelConversionSettings();
    }


    public override bool ConvertToPDF(IntPtr pHwnd)
    {
        bool showSaveAs = m_oGlobalConversionSettings.GetBool("PromptForFileName");
        return ConvertToPDF(pHwnd, null, null, showSaveAs);
    }
    public override bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, bool pPromptFileName)
    {
        bool bRetVal = true;

        try
        {
            #region GOING TO WORK
            m_xw = pXw;

            PushbuttonPub.log.Log("", "");
            PushbuttonPub.log.Begin("BbExcelPdf.ExcelPlugin.ConvertToPDF");

            if (GetInterfaceLocked(pHwnd))
            {
                return false;
            }
            if (!PushbuttonPub.ShowRegister(pHwnd, base.ProductCodes, false))
                return bRetVal;

            PushbuttonPub.log.Log(null, "------------------------------");
            PushbuttonPub.log.Log(null, "-- Begin PDF Creation       --");
            PushbuttonPub.log.Log(null, "------------------------------");

            base.Hwnd = pHwnd;

            ExcelNativeDoc objDoc = (ExcelNativeDoc)GetActiveDoc();
            objDoc.ResetPageCounters();

            Excel.Workbook oActiveWorkbook = objDoc.GetWorkbook();
            try
            {
                // Writing the gridline flag back with its own value changes nothing on the sheet,
                // but Excel rejects the call while a cell or the formula bar is being edited. So
                // this works as a probe for edit mode, and the catch below reports that case and
                // stops the run.
                Excel.Worksheet oActiveSheet = (Excel.Worksheet)oActiveWorkbook.ActiveSheet;
                Excel.PageSetup oActivePageSetup = oActiveSheet.PageSetup;
                bool gridLineStatus = oActivePageSetup.PrintGridlines;
                oActivePageSetup.PrintGridlines = gridLineStatus;
            }
            catch
            {
                PushbuttonPub.log.Err(null, "Unable to convert file while cursor is in formula bar, or editing cell text.");
                ShowMessage("MSG_ERR_TEXT_EDITING_MODE");
                return false;
            }

            m_oPubDoc = new PubDoc();

            string file_path = objDoc.FullName;
            // The default output sits beside the workbook with a .pdf extension, for example
            // C:\Books\Q1.xlsx gives C:\Books\Q1.pdf and pdf_file_name "Q1".
            string parDefault = Path.GetDirectoryName(file_path) + "\\" + Path.GetFileNameWithoutExtension(file_path) + ".pdf";
            string pdf_file_name = Path.GetFileNameWithoutExtension(parDefault);

            //if this feature is used it will override the default location for the XML Batch Conversion, using they combined it will look Path+pdfFileName
            //AND  pbOption BATCH.useLastFolder is set to "1" SEE Batch folder
            if (pOutputPath != null && pOutputPath.Length > 0)
            {
                // A caller-supplied output folder takes precedence over the UseLastFolder setting;
                // only the base name of the workbook is kept.
                parDefault = pOutputPath + "\\" + pdf_file_name + ".pdf";
            }
            else
            {
                string pbOptionUseLastFolder = m_oGlobalConversionSettings.GetString("UseLastFolder");

                // "1" uses the last folder saved to and "2" the projects folder. Any other value,
                // or an empty folder string, keeps the default beside the workbook.
                switch (pbOptionUseLastFolder)
                {
                    case "1":	//use last folder
                        string lastFolder = m_oGlobalConversionSettings.GetString("LastFolder");
                        if (lastFolder.Length > 0)
                            parDefault = lastFolder + "\\" + pdf_file_name + ".pdf";

                        break;
                    case "2":	//use Projects folder
                        string projectsFolder = m_oGlobalConversionSettings.GetString("ProjectsFolder");
                        if (projectsFolder.Length > 0)
                            parDefault = projectsFolder + "\\" + pdf_file_name + ".pdf";

                        break;
                }
            }

            m_oJobOpts = m_oGlobalConversionSettings.GetJobOptsCopy();

            if (file_path == "")
            {
                PushbuttonPub.log.Err(null, "File name could not be found!");
                return false;
            }
            // show custom save-as dialog if a batch is not going on AND option is set on the custom dialog
            if (pPromptFileName || Path.GetDirectoryName(file_path).Length == 0)
            {
                pdfFileName = m_oPubDoc.ShowSaveAs(pHwnd, parDefault, m_oGlobalConversionSettings.AppName, m_oJobOpts);
                m_oGlobalConversionSettings.Reload();
            }
            else
            {
                // attempt to save to the converted file name by checking write access
                //      if failed ask it to be closed and save again
                while (true)
                {
                    try
                    {
                        FileInfo F = new FileInfo(parDefault);
                        FileStream fs = F.Create();
                        fs.Close();
                        System.IO.File.Delete(parDefault);
                        break;
                    }
                    catch (Exception)
                    {
                        if (ShowMessage("MSG_ERR_FILE_ACCESS_ERROR", parDefault) == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                }

                // Only reached after the probe succeeded, so the path was writable at that moment.
                pdfFileName = parDefault;
            }

            if (pdfFileName == "")
            {
                PushbuttonPub.log.Err(null, "File name was blank!");
                return false;
            }

            OnSaveAsBeginStub(pdfFileName);

            PushbuttonPub.log.Log(null, "PLUGIN STARTING FILE: " + pdfFileName);

            FormProgress form = FormProgress.ProgressShow(new WinWrapper(pHwnd), RunPlotWorker, Resources.MsgPlotProgress);
            // A negative result is a plotting failure, also when plotting throws, and Abort means
            // cancelled. RunPlotWorker sets Abort when running the plot itself fails.
            if (form.Result < 0)
            {
                PushbuttonPub.log.Err(null, "PlotLayoutToPubDoc Failure Code: " + form.Result);
                return false;
            }
            if (form.Result == (int)AddToPubDocResultEnu.Abort)
            {
                PushbuttonPub.log.Log("", "User Cancelled");
                return false;
            }


            OnSaveAsNotifyStub(m_oPubDoc);

            pbSaveAsResultEnu result = m_oPubDoc.SaveAs(IntPtr.Zero, base.ProductCodes, pdfFileName, m_oGlobalConversionSettings.AppName);
            bRetVal = false;

            // A cancelled save shows nothing. Negative codes other than the two named ones are
            // reported as unknown errors. Any other result counts as success, the only one that
            // returns true, and records the folder for UseLastFolder "1".
            if (result != pbSaveAsResultEnu.pbSaveAsCancelled)
            {
                if (result == pbSaveAsResultEnu.pbSaveAsReaderNotInstalled)
                {
                    PushbuttonPub.log.Err(null, "ERROR: READER NOT INSTALLED");
                    ShowMessage("MSG_ERR_READER_NOT_INSTALLED", Path.GetExtension(pdfFileName));
                }
                else if (result == pbSaveAsResultEnu.pbSaveAsNothingToPrint)
                {
                    PushbuttonPub.log.Err(null, "ERROR: EXCEL COULD NOT FIND ANYTHING TO PRINT");
                    ShowMessage("MSG_ERR_NOTHING_TO_CONVERT");
                }
                else if ((int)result < 0)
                {
                    PushbuttonPub.log.Err(null, "ERROR SAVING PDF FILE: " + (int)result + " : " + result.ToString() + ", " + m_oPubDoc.ConverterErrorDescription);
                    if (ShowMessage("MSG_ERR_UNKNOWN_ERROR", BrandManager.ErrorUnknown) == DialogResult.Yes)
                    {
                        PushbuttonPub.log.Show("");
                    }
                }
                else
                {
                    OnSaveAsEndStub(pdfFileName);
                    // Stored only after a successful save, so a failed run leaves the last folder
                    // unchanged.
                    m_oGlobalConversionSettings.SetString("LastFolder", Path.GetDirectoryName(pdfFileName));
                    m_oGlobalConversionSettings.Update();

                    PushbuttonPub.log.Log(null, "PDF FILE SAVED");
                    bRetVal = true;
                }
            }

            #endregion
        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err(null, null, ex);
            return false;
        }
        finally
        {
            // Per-run state is cleared here on every exit, including the early returns, so the
            // next conversion starts from null.
            m_oPubDoc = null;
            m_oJobOpts = null;
            pdfFileName = null;

            PushbuttonPub.ResetPrinterPageSize();

            PushbuttonPub.log.Log(null, "------------------------------");
            PushbuttonPub.log.Log(null, "-- End PDF Creation         --");
            PushbuttonPub.log.Log(null, "------------------------------");
            PushbuttonPub.log.End(null);
            PushbuttonPub.log.Log("", "");
        }
        return bRetVal;
    }

    #region ProgressForm

    /// <summary>
    /// Runs under the progress form; Begin and End bracket the work with a 0 to 100 range, and End
    /// is called even when plotting throws.
    /// </summary>
    internal void RunPlotWorker(object parameters)
    {
        IProgressCallback pc = parameters as IProgressCallback;
        try
        {
            if (pc != null)
                pc.Begin(0, 100);

            pc.Result = RunWithProgress(pc);

            Thread.Sleep(100);
        }
        catch (Exception ex)
        {
            pc.Result = (int)AddToPubDocResultEnu.Abort;
            PushbuttonPub.log.Err("BbExcelPdf.ExcelPlugin.DoProcessPlotSheets", null, ex);
        }
        finally
        {
            if (pc != null)
                pc.End();
        }
    }

    /**********************************************************************************************************
     ** GetPlotLayoutList
     ** Parameters: 
     **      pNativeDoc - Pointer to an open workbook
     **  Returns:
     **      An array containing the names of the spreadsheets contained in the current workbook
     **********************************************************************************************************/
    public override string[] GetPlotLayoutList(ANativeDoc pNativeDoc)
    {
        ExcelNativeDoc objDoc = pNativeDoc as ExcelNativeDoc;
        if (objDoc != null)
        {
            Excel.Workbook oActiveWorkbook = objDoc.GetWorkbook();
            // WhatToPlot 1 takes every sheet in the workbook; any other value takes the sheets
            // selected in the active window.
            int whatToPlot = m_oGlobalConversionSettings.GetInt("WhatToPlot");
            Excel.Sheets sht = null;

            if (whatToPlot == 1)
                sht = oActiveWorkbook.Sheets; //All Sheets
            else
                sht = m_oExcelApp.ActiveWindow.SelectedSheets; //Only when selecting multiple sheets

            string[] ary = new string[sht.Count];

            // Excel collections are 1-based, hence i + 1 while the array is 0-based; an empty
            // collection gives an empty array.
            for (int i = 0; i < sht.Count; i++)
            {
                ary[i] = ExcelNativeDoc.GetSheetNameFromObject(sht[i + 1]);
            }
            return ary;
        }

        // Returned when the document is not an ExcelNativeDoc.
        return null;
    }

    /**********************************************************************************************************
    ** PlotSheets
    ** Plots each sheet in the current open worksheets in the current user defined format.  
    **********************************************************************************************************/
    private void PlotSheets()
    {
        try
        {
            ExcelNativeDoc objDoc = (ExcelNativeDoc)GetActiveDoc();
            Excel.Workbook oActiveWorkbook = objDoc.GetWorkbook();
            int whatToPlot = m_oGlobalConversionSettings.GetInt("WhatToPlot");

            // Plotting can change which sheet is active and selected, so both are captured first
            // and put back afterwards; a failure while restoring is ignored.
            object lastActiveSheet = oActiveWorkbook.ActiveSheet;
            Excel.Sheets lastSelectedSheet = m_oExcelApp.ActiveWindow.SelectedSheets;

            string[] plotLayoutNames = GetPlotLayoutList(objDoc);


            // The flag is true only for WhatToPlot 2; the job options are copied so the plot works
            // on its own set.
            AddToPubDocResultEnu plotResult = objDoc.PlotSheets(m_oPubDoc, plotLayoutNames, m_oJobOpts.Copy(), false, whatToPlot == 2, m_xw, pdfFileName, m_pc);

            //Restore sheets that were previously selected
            try
            {
                //sets the target worksheet 
                lastSelectedSheet.Select(System.Reflection.Missing.Value);

                //sets the worksheet as the current sheet
                ExcelNativeDoc.ActivateSheet(lastActiveSheet);
            }
            catch (Exception) { }
            // Set only after plotting returns: Success, or Abort when the user cancelled; when
            // plotting throws, the catch sets the failure.
            iProcessResult = (int)plotResult;

        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("BbExcelPdf.ExcelPlugin.PlotSheets()", null, e);
            iProcessResult = (int)AddToPubDocResultEnu.ErrorAddingToPub;
        }
    }

    internal void SetProgressText(string text)
    {
        if (m_pc != null)
            m_pc.SetText(text);
    }
    internal void IncrementProgress(int amount)
    {
        if (m_pc != null)
            m_pc.Increment(amount);
    }

    /// <summary>
    /// The progress callback is expected to be a Form. Invoke runs PlotSheets on that form's thread
    /// and blocks until it finishes, so the result read below is already final.
    /// </summary>
    internal int RunWithProgress(IProgressCallback pc)
    {
        m_pc =  pc;

        (m_pc as Form).Invoke(new MethodInvoker(PlotSheets));

        return iProcessResult;
    }

    #endregion

    protected override ANativeDoc CreateNativeDoc()
    {
        return new ExcelNativeDoc(this);
    }

    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    /**********************************************************************************************************
     * GetActiveDoc- returns pointer to excel(workbook) container that the plugin is operating within
     * 
     * Parameters:
     *      NONE
     *  Returns: type ---> ANativeDoc (pointer)
     *         NULL - on error
     *      a pointer to the ANativeDoc that is actively managing the current excel workbook
     **********************************************************************************************************/

    public override ANativeDoc GetActiveDoc()
    {
        ANativeDoc objDoc = null;

        try
        {
            // ActiveWorkbook is null when no workbook is open, and then null is returned.
            Excel.Workbook doc = m_oExcelApp.ActiveWorkbook;
            if (doc != null)
            {
                string fileName = ExcelNativeDoc.GetWorkbookName(doc);

                // does this already exist?
                objDoc = GetDocByName(fileName);
                //the doc does not exist, add it
                if (objDoc == null)
                {
                    objDoc = CreateNativeDoc();
                    objDoc.Initialize(doc);
                    m_oNativeDocs.Insert(0, objDoc);
                }
            }
        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err(null, null, e);
        }

        return objDoc;
    }

    /**********************************************************************************************************
     ** GetHashCode
     ** Parameters: 
     **      NONE
     **      
     **  Returns:
     **         Hash value of the current plugin instance
     **********************************************************************************************************/
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    /**********************************************************************************************************
    ** GetHelpFile
    ** Determines  the Help file location  
    ** associated with the pushbutton plugin in question.  
    ** returns an absolute path to the help file.
    ** 
    ** Parameters: 
    **      NONE
    **      
    **  Returns:
    **         type: string
    **         The absolute path to the Pushbutton Plugin's Help/Guide (File Location)
    **********************************************************************************************************/

    public override string GetHelpFile()
    {
        // An empty string is returned when the registry key is absent or holds no HelpFile value.
        string ret = "";
        string RegKey = @"Software\Mirilix Software\Pushbutton PDF\Office";
        Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKey);
        if (localKey != null)
        {
            ret = (string)localKey.GetValue("HelpFile");
            localKey.Close();
        }
        return ret;
    }
    /**********************************************************************************************************
     ** OnBeforeClose
     ** 
     ** Parameters: 
     **      wb - A pointer to the workbook being closed
     **      ret - not used
     **********************************************************************************************************/

    private void OnBeforeClose(Excel.Workbook wb, ref bool ret)
    {
        ExcelNativeDoc closingDoc = null;
        // The wrapper is matched by workbook reference, then removed from the list before it is
        // closed.
        foreach (ExcelNativeDoc doc in m_oNativeDocs)
        {
            if (doc.GetWorkbook() == wb)
            {
                closingDoc = doc;
                break;
            }
        }
        if (closingDoc != null)
        {
            m_oNativeDocs.Remove(closingDoc);
            closingDoc.CloseDoc(false);
            closingDoc = null;
        }
    }
    /**********************************************************************************************************
     ** IsAppHeadless
     ** 
     ** Parameters: 
     **      NONE
     **      
     **  Returns:
     **         type: bool
     **         true - Excel is not visible and has no open windows
     **         false - otherwise
     **********************************************************************************************************/

    public bool IsAppHeadless()
    {
        // Headless means Excel is hidden and has no windows; a missing application object counts
        // as not headless.
        if (m_oExcelApp != null)
        {
            bool visible = m_oExcelApp.Visible;
            int wbcount = m_oExcelApp.Windows.Count;
            if (!visible && wbcount == 0)
                return true;
            else
                return false;
        }
        return false;
    }

    internal void AddNativeDoc(ExcelNativeDoc pDoc)
    {
        m_oNativeDocs.Insert(0, pDoc);
    }

    /**********************************************************************************************************
     *	InitializeNoApp 
     * 
     * Initializes the plugin.  If this function fails Mirilix Pushbutton PDF will display 
     * a message to the user describing that it cannot create native output on that 
     * computer.
     * 
     * Returns:
     *	true:  Pushbutton PDF will continue to call this plugin when other plugins 
     *			cannot print.
     *	false: Pushbutton PDF will show a message to the user saying that it cannot 
     *			print. 
     * 
     * 
     **********************************************************************************************************/
    public override bool InitializeNoApp()
    {
        return false;
    }

    /**********************************************************************************************************
     ** Initialize
     ** Called by Pushbutton PDF to connect the plugin to Excel; keeps the application and routes Excel's
     ** workbook events to the plugin.
     **********************************************************************************************************/
    public override bool Initialize(object pNativeApp)
    {
        m_oExcelApp = (Excel.Application)pNativeApp;
        Excel.AppEvents_Event events = m_oExcelApp;
        events.WorkbookBeforeClose += OnBeforeClose;
        events.WorkbookOpen += HandleDocOpen;
        events.NewWorkbook += HandleDocNew;
        events.WorkbookBeforeSave += HandleDocSave;
        return base.Initialize(pNativeApp);
    }

    /**********************************************************************************************************
     ** HandleDocOpen
     *  Parameters: 
     * doc - A pointer to the opened workbook
     *      
     *  Returns:
     *         type: void
     **********************************************************************************************************/
    internal void HandleDocOpen(Excel.Workbook doc)
    {
        try
        {
            ANativeDoc objDoc = GetActiveDoc();
            // The names are compared case-insensitively, and the open notice is raised only when
            // the opened workbook is the active one.
            if (objDoc.FullName.ToLower() == doc.FullName.ToLower())
            {
                OnDocOpenStub(objDoc.FullName);
            }
        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("BbExcelPdf.ExcelPlugin.OnDocOpenX", null, e);
        }
    }

    internal void HandleDocNew(Excel.Workbook doc)
    {
        try
        {
            OnDocOpenStub(doc.FullName);
        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("BbExcelPdf.ExcelPlugin.OnDocNewX", null, e);
        }
    }

    internal void HandleDocSave(Excel.Workbook wb, bool success, ref bool ret)
    {
        OnDocSaveStub(wb.FullName);
    }

    internal void ReleaseComObjects(Object ExcelCom)
    {
        // ReleaseComObject returns the remaining reference count, so the loop releases until it
        // reaches zero. Errors such as a non-COM argument are ignored.
        try
        {
            while (Marshal.ReleaseComObject(ExcelCom) > 0) { };
        }
        catch (Exception)
        {
        }
        finally
        {
            ExcelCom = null;
        }
    }

    // Returns:  boolean indicating 
    //      - True - The plugin supports this behavior
    //      - False - We don't support this behavior
    public override bool ResetBatchEnabled()
    {
        // ResetBatchEnabled turns the flag on and SetBatchEnabled turns it off. Both return true.
        m_bIsBatchEnabled = true;
        return m_bIsBatchEnabled;
    }
    public override bool SetBatchEnabled()
    {
        m_bIsBatchEnabled = false;
        return true;
    }
    /**********************************************************************************************************
     ** ToString
     ** 
     ** Parameters: 
     **      NONE
     **      
     **  Returns:
     **         A string containing a description of the plugin object
     **********************************************************************************************************/
    public override string ToString()
    {
        return base.ToString();
    }
    /**********************************************************************************************************
     ** Version
     ** Determines the version of this plugin assembly
     ** 
     ** Parameters: 
     **      NONE
     **      
     **  Returns:
     **         The assembly version, or "No Version" if it cannot be read.
     **********************************************************************************************************/
    public override string Version()
    {
        // Kept when the assembly name or its version cannot be read.
        string returning = "No Version";
        try
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            returning = asm.GetName().Version.ToString();
        }
        catch (System.Exception)
        {
        }
        return returning;
    }
    public override ArrayList BatchSupportedWhatToPlot
    {
        get
        {
            ArrayList retVal = new ArrayList();
            // The supported batch choices, in this fixed order.
            retVal.Add("*Current*");
            retVal.Add("All Sheets");
            retVal.Add("All Sheets by Name");
            return retVal;
        }
    }
    public override string DefaultUnit()
    {
        return base.DefaultUnit();
    }

    public override void OnTextFormat(object sender)
    {
        if (sender is PushbuttonTextBox)
        {
            PushbuttonTextBox box = (PushbuttonTextBox)sender;
            try
            {
                // Valid text is rewritten through double.ToString, so for example "1.50" becomes
                // "1.5". Unparsable text becomes "0" with Data 0; both parsing and formatting
                // follow the current culture.
                double dVal = double.Parse(box.Text);
                box.Text = dVal.ToString();
                box.Data = dVal;
            }
            catch (System.Exception)
            {
                box.Text = "0";
                box.Data = (double)0;
            }
        }
        else if (sender is System.Windows.Forms.TextBox)
        {
            System.Windows.Forms.TextBox box = (System.Windows.Forms.TextBox)sender;
            try
            {
                // A plain TextBox is only checked, and its text is reset to "0" when it does not
                // parse; valid text is left as typed.
                double dVal = double.Parse(box.Text);
            }
            catch (System.Exception)
            {
                box.Text = "0";
            }
        }
    }
    public override string PageDescriptor
    {
        get { return "Sheet"; }
    }
    public override ArrayList SupportedFileExtensions
    {
        get { return null; }
    }
    public override ArrayList SupportedFileTypes
    {
        get { return null; }
    }
    public override string GetProductName() {return "Excel"; }
    public override bool VisibleGetPoint
    {
        get { return false; }
    }

}

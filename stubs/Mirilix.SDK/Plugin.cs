// Stand-in for the PDF program's SDK (Mirilix.SDK): the base classes of a plug-in, its documents
// and their page setup, written for this project because the real SDK can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Mirilix.SDK
{
    public abstract class APageSetup : DataHash
    {
        public abstract bool Initialize(ANativeDoc pDoc);
    }

    public abstract class ANativeDoc
    {
        protected APlugin m_oPlugin;
        protected APageSetup m_oPageSetup;
        protected pbPageSetupTypeEnu m_SelectedPageSetupType;

        protected ANativeDoc(APlugin pPlugin)
        {
            m_oPlugin = pPlugin;
        }

        public abstract bool CloseDoc(bool pSave);
        public abstract string CurrentPageType { get; }
        public abstract string CurrentSheetName { get; set; }
        public abstract bool ExeCmd(string pCmd, string pArgs);
        public abstract string FullName { get; }
        public abstract bool GetDoc(ref object pNativeApp, ref object pDoc);
        public abstract string[] GetNativeData(string pKey);
        public abstract bool SetNativeData(string pKey, string[] pData);
        public abstract string GetSheetName(int pSheetNum);
        public abstract bool Initialize(object pNativeDoc);
        public abstract bool IsActive { get; }
        public abstract string Name { get; }
        public abstract bool OpenDoc(ref object pNativeApp, string pFileName);
        public abstract AddToPubDocResultEnu PlotLayoutToPubDoc(PubDoc pubDoc, string[] pSheetNames, JobOpts pJobOptions,
            bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile);
        public abstract bool Refresh();
        public abstract bool ReleaseDoc();
        public abstract int SheetCount { get; }
        public abstract bool TranslateCoordinates(double pXpos, double pYpos, out double pX, out double pY);
        public abstract PbWindowStateEnu WindowState { get; set; }
        public abstract ArrayList FilterSheets(string pSheetFilter);
        public abstract bool GetPoint(out double pXpos, out double pYpos, string sLayout);
        public abstract bool GetRectangle(out double pX1, out double pY1, out double pX2, out double pY2, string sLayout);
    }

    public abstract class APlugin
    {
        protected AConversionSettings m_oGlobalConversionSettings;
        protected ArrayList m_oNativeDocs = new ArrayList();
        protected bool m_bIsBatchEnabled;

        // What the plug-in has told the program, in order (the program's side of the On…Stub calls).
        internal readonly List<string> Notices = new List<string>();

        protected APlugin(int[] pProductCodes)
        {
            ProductCodes = pProductCodes;
        }

        public int[] ProductCodes { get; private set; }
        public IntPtr Hwnd { get; set; }
        public object NativeApp { get; private set; }

        public AConversionSettings GlobalConversionSettings
        {
            get { return m_oGlobalConversionSettings; }
        }

        // The program calls this to connect the plug-in to its application.
        public virtual bool Initialize(object pNativeApp)
        {
            NativeApp = pNativeApp;
            return true;
        }

        public ANativeDoc GetDocByName(string pName)
        {
            foreach (ANativeDoc doc in m_oNativeDocs)
            {
                try
                {
                    if (string.Equals(doc.FullName, pName, StringComparison.OrdinalIgnoreCase))
                        return doc;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        // The program locks its interface while one of its own dialogs is open; it has none here.
        public bool GetInterfaceLocked(IntPtr pHwnd)
        {
            return false;
        }

        // The program keeps and restores its own current-document state around a plug-in's open;
        // this stand-in has no such state.
        public void SaveCurrentDocData()
        {
        }

        public void RestoreCurrentDocData()
        {
        }

        public void OnDocOpenStub(string pName) { Notify("DocOpen", pName); }
        public void OnDocCloseStub(string pName) { Notify("DocClose", pName); }
        public void OnDocSaveStub(string pName) { Notify("DocSave", pName); }
        public void OnSaveAsBeginStub(string pName) { Notify("SaveAsBegin", pName); }
        public void OnSaveAsNotifyStub(PubDoc pDoc) { Notify("SaveAsNotify", pDoc.PageCount.ToString()); }
        public void OnSaveAsEndStub(string pName) { Notify("SaveAsEnd", pName); }

        private void Notify(string what, string detail)
        {
            Notices.Add(what + ": " + detail);
            PushbuttonPub.log.Log("APlugin." + what, detail);
        }

        public virtual string DefaultUnit()
        {
            return "in";
        }

        public abstract bool ConvertToPDF(IntPtr pHwnd);
        public abstract bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, bool pPromptFileName);
        public abstract string[] GetPlotLayoutList(ANativeDoc pNativeDoc);
        protected abstract ANativeDoc CreateNativeDoc();
        public abstract ANativeDoc GetActiveDoc();
        public abstract string GetHelpFile();
        public abstract bool InitializeNoApp();
        public abstract bool ResetBatchEnabled();
        public abstract bool SetBatchEnabled();
        public abstract string Version();
        public abstract ArrayList BatchSupportedWhatToPlot { get; }
        public abstract void OnTextFormat(object sender);
        public abstract string PageDescriptor { get; }
        public abstract ArrayList SupportedFileExtensions { get; }
        public abstract ArrayList SupportedFileTypes { get; }
        public abstract string GetProductName();
        public abstract bool VisibleGetPoint { get; }
    }
}

// Stand-in for the PDF program maker's utility library (Mirilix.Utilities), written for this
// project because the real library can't be had. BBMsgBox: message boxes from resource texts.
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Mirilix.Utilities
{
    public class BBMsgBox
    {
        private readonly ResourceManager m_res;
        private readonly string m_helpFile;
        private readonly string m_title;
        private readonly Logger m_log;

        public BBMsgBox(string resourceBaseName, Assembly assembly, string helpFile, string title, Logger log)
        {
            m_res = new ResourceManager(resourceBaseName, assembly);
            m_helpFile = helpFile;
            m_title = title;
            m_log = log;
        }

        /// <summary>
        /// Shows the resource text of id formatted with args. A leading "Name|" (a MessageBoxButtons
        /// name) picks the buttons, else OK; ids holding "_ERR_" get the error icon.
        /// </summary>
        public DialogResult MsgBox(IWin32Window owner, string id, params object[] args)
        {
            string text = null;
            try { text = m_res.GetString(id ?? ""); }
            catch (MissingManifestResourceException) { }
            catch (ArgumentException) { }
            if (text == null)
                text = id ?? "";

            MessageBoxButtons buttons = MessageBoxButtons.OK;
            int bar = text.IndexOf('|');
            MessageBoxButtons parsed;
            if (bar > 0 && Enum.TryParse(text.Substring(0, bar).Trim(), true, out parsed)
                && Enum.IsDefined(typeof(MessageBoxButtons), parsed))
            {
                buttons = parsed;
                text = text.Substring(bar + 1);
            }
            if (args != null)
            {
                try { text = string.Format(text, args); }
                catch (FormatException) { }
            }
            MessageBoxIcon icon = id != null && id.Contains("_ERR_") ? MessageBoxIcon.Error : MessageBoxIcon.Information;

            if (m_log != null)
                m_log.Log("BBMsgBox", text);
            if (owner == null || owner.Handle == IntPtr.Zero)
                return MessageBox.Show(text, m_title, buttons, icon);
            return MessageBox.Show(owner, text, m_title, buttons, icon);
        }
    }
}

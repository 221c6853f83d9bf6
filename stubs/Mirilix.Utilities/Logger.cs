// Stand-in for the PDF program maker's utility library (Mirilix.Utilities), written for this
// project because the real library can't be had. Logger: a plain text log in the temp folder.
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Mirilix.Utilities
{
    public class Logger
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly object m_lock = new object();
        private string m_file = Path.Combine(Path.GetTempPath(), "Mirilix.log");

        public string FileName
        {
            get { lock (m_lock) return m_file; }
        }

        /// <summary>Makes (or overwrites) the log file in the temp folder and writes the header.</summary>
        public void Open(string fileName, string header, string serial)
        {
            lock (m_lock)
            {
                m_file = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(fileName) ? "Mirilix.log" : fileName);
                File.WriteAllText(m_file, Stamp() + " " + (header ?? "") + Environment.NewLine
                    + Stamp() + " Serial: " + (serial ?? "") + Environment.NewLine, Utf8);
            }
        }

        public void Log(string func, string text) { Write("LOG", func, text); }
        public void Begin(string func) { Write("BEGIN", func, null); }
        public void End(string result) { Write("END", null, result); }
        public void Debug(string text) { Write("DEBUG", null, text); }
        public void Err(string func, string text) { Write("ERROR", func, text); }

        public void Err(string func, string text, Exception ex)
        {
            string s = text ?? "";
            if (ex != null)
                s += (s.Length > 0 ? " " : "") + "Exception: " + ex.Message + " (" + ex.GetType().FullName + ")";
            Write("ERROR", func, s);
        }

        /// <summary>Shows the log text in a message box (the last part when it is very long).</summary>
        public void Show(string title)
        {
            string text;
            lock (m_lock)
            {
                try
                {
                    using (var fs = new FileStream(m_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var r = new StreamReader(fs))
                        text = r.ReadToEnd();
                }
                catch (Exception ex)
                {
                    text = "The log " + m_file + " can't be read: " + ex.Message;
                }
            }
            const int max = 20000;
            if (text.Length > max)
                text = "..." + text.Substring(text.Length - max);
            MessageBox.Show(text, string.IsNullOrEmpty(title) ? "Log" : title);
        }

        private static string Stamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        private void Write(string tag, string func, string text)
        {
            var sb = new StringBuilder();
            sb.Append(Stamp()).Append(" [").Append(tag).Append("]");
            if (!string.IsNullOrEmpty(func))
                sb.Append(' ').Append(func);
            if (!string.IsNullOrEmpty(func) && !string.IsNullOrEmpty(text))
                sb.Append(':');
            if (!string.IsNullOrEmpty(text))
                sb.Append(' ').Append(text);
            sb.Append(Environment.NewLine);
            lock (m_lock)
            {
                try { File.AppendAllText(m_file, sb.ToString(), Utf8); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}

// Stand-in for the PDF program's SDK (Mirilix.SDK), written for this project because the real
// SDK can't be had. PubDoc: the PDF being built; it keeps the PostScript page files, bookmarks,
// links and document info, and SaveAs makes the PDF with Ghostscript (pdfwrite + pdfmark).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Mirilix.Utilities;

namespace Mirilix.SDK
{
    public class PubDoc
    {
        internal class Bookmark
        {
            internal string Title;
            internal int Page;      // 0 for a web bookmark
            internal string Url;    // null for a page bookmark
            internal int Children;
            internal int Color;     // ARGB, 0 = default
            internal int Style;     // bit 1 italic, bit 2 bold
        }

        internal class Link
        {
            internal int Page;
            internal double X1, Y1, X2, Y2;
            internal int DestPage;  // 0 for a web link
            internal string Url;    // null for a page link
        }

        internal const int GsTimeoutMs = 5 * 60 * 1000;
        internal static string GsPath = "gs";

        internal List<string> PageFiles = new List<string>();
        internal int PageCount;
        internal List<Bookmark> Bookmarks = new List<Bookmark>();
        internal List<Link> Links = new List<Link>();
        internal Dictionary<string, string> Info = new Dictionary<string, string>();
        internal JobOpts JobOptions;
        internal string PdfmarkText;    // the pdfmarks of the last SaveAs
        internal string GsArguments;    // Ghostscript's arguments of the last SaveAs

        public int PageOffset { get; set; }
        public string ConverterErrorDescription { get; private set; }

        public string GetTempPsFileName()
        {
            return Path.Combine(Path.GetTempPath(), "pbpage_" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Keeps psFile as the next pages when its DSC "%%Page:" count equals pages.</summary>
        public int AddPage(string psFile, int pages, JobOpts jobOpts, int n)
        {
            int count = 0;
            try
            {
                foreach (string line in File.ReadLines(psFile, Encoding.GetEncoding(28591)))
                    if (line.StartsWith("%%Page:", StringComparison.Ordinal))
                        count++;
            }
            catch (Exception ex)
            {
                PushbuttonPub.log.Err("PubDoc.AddPage", psFile, ex);
                return 1;
            }
            if (count != pages)
            {
                PushbuttonPub.log.Err("PubDoc.AddPage", psFile + ": " + count + " pages found, " + pages + " expected");
                return 1;
            }
            PageFiles.Add(psFile);
            PageCount += pages;
            if (jobOpts != null)
                JobOptions = jobOpts;
            return 0;
        }

        public void AddJumpToPageBookmark(string title, int children, int color, int style, int page)
        {
            Bookmarks.Add(new Bookmark { Title = title ?? "", Page = (page == 0 ? PageCount : page) + PageOffset,
                Children = children, Color = color, Style = style });
        }

        public void AddHyperlinkBookmark(string title, int children, int color, int style, int n, string address)
        {
            Bookmarks.Add(new Bookmark { Title = title ?? "", Url = address ?? "", Children = children, Color = color, Style = style });
        }

        public void AddHyperlink(int page, double x1, double y1, double x2, double y2, int destPage)
        {
            AddLink(page, x1, y1, x2, y2, destPage, null);
        }

        public void AddHyperLink(int page, double x1, double y1, double x2, double y2, string url)
        {
            AddLink(page, x1, y1, x2, y2, 0, url ?? "");
        }

        private void AddLink(int page, double x1, double y1, double x2, double y2, int dest, string url)
        {
            Links.Add(new Link { Page = page, X1 = Math.Min(x1, x2), Y1 = Math.Min(y1, y2),
                X2 = Math.Max(x1, x2), Y2 = Math.Max(y1, y2), DestPage = dest, Url = url });
        }

        public void SetDocInfo(string title, string author, DateTime created, DateTime modified)
        {
            Info["Title"] = title;
            Info["Author"] = author;
            Info["CreationDate"] = PdfDate(created);
            Info["ModDate"] = PdfDate(modified);
        }

        public void AddCustomInfo(string name, string value)
        {
            if (!string.IsNullOrEmpty(name))
                Info[name] = value;
        }

        internal static string PdfDate(DateTime t)
        {
            string s = "D:" + t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (t.Kind == DateTimeKind.Utc)
                return s + "Z";
            TimeSpan off = TimeZoneInfo.Local.GetUtcOffset(t);
            return s + (off < TimeSpan.Zero ? "-" : "+") + Math.Abs(off.Hours).ToString("00") + "'" + Math.Abs(off.Minutes).ToString("00") + "'";
        }

        /// <summary>A save dialog for the PDF; "" when cancelled.</summary>
        public string ShowSaveAs(IntPtr hwnd, string defaultPath, string appName, JobOpts jobOpts)
        {
            if (jobOpts != null)
                JobOptions = jobOpts;
            string path = (defaultPath ?? "").Replace('\\', '/');
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";
                dlg.DefaultExt = "pdf";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                dlg.Title = string.IsNullOrEmpty(appName) ? "Save As" : appName;
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                        dlg.InitialDirectory = dir;
                    dlg.FileName = Path.GetFileName(path);
                }
                catch (ArgumentException) { }
                DialogResult r = hwnd == IntPtr.Zero ? dlg.ShowDialog() : dlg.ShowDialog(new WinWrapper(hwnd));
                return r == DialogResult.OK ? dlg.FileName : "";
            }
        }

        /// <summary>Makes the PDF from the kept pages with Ghostscript.</summary>
        public pbSaveAsResultEnu SaveAs(IntPtr hwnd, int[] productCodes, string file, string appName)
        {
            ConverterErrorDescription = null;
            if (PageCount <= 0 || PageFiles.Count == 0)
                return pbSaveAsResultEnu.pbSaveAsNothingToPrint;
            file = (file ?? "").Replace('\\', '/');
            PdfmarkText = BuildPdfmarks(appName);
            string marks = Path.Combine(Path.GetTempPath(), "pbmarks_" + Guid.NewGuid().ToString("N") + ".ps");
            try
            {
                File.WriteAllText(marks, PdfmarkText, Encoding.ASCII);
                var args = new List<string> { "-q", "-dNOPAUSE", "-dBATCH", "-dSAFER", "-sDEVICE=pdfwrite" };
                JobOpts jo = JobOptions;
                if (jo != null && jo.PDFVersion >= 12 && jo.PDFVersion <= 17)
                    args.Add("-dCompatibilityLevel=1." + (jo.PDFVersion - 10));
                if (jo != null && jo.ImageResolution > 0)
                {
                    args.Add("-dDownsampleColorImages=true");
                    args.Add("-dDownsampleGrayImages=true");
                    args.Add("-dColorImageResolution=" + jo.ImageResolution);
                    args.Add("-dGrayImageResolution=" + jo.ImageResolution);
                    args.Add("-dMonoImageResolution=" + jo.ImageResolution);
                }
                args.Add("-sOutputFile=" + file);
                args.AddRange(PageFiles);
                args.Add(marks);
                var sb = new StringBuilder();
                foreach (string a in args)
                    sb.Append(sb.Length > 0 ? " " : "").Append(Quote(a));
                GsArguments = sb.ToString();
                PushbuttonPub.log.Log("PubDoc.SaveAs", GsPath + " " + GsArguments);
                return RunGs(file);
            }
            catch (Exception ex)
            {
                ConverterErrorDescription = ex.Message;
                PushbuttonPub.log.Err("PubDoc.SaveAs", "Ghostscript failed", ex);
                return pbSaveAsResultEnu.pbSaveAsConverterError;
            }
            finally
            {
                try { File.Delete(marks); } catch (Exception) { }
            }
        }

        private pbSaveAsResultEnu RunGs(string file)
        {
            var psi = new ProcessStartInfo(GsPath, GsArguments)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(GsTimeoutMs))
                {
                    try { p.Kill(); } catch (Exception) { }
                    ConverterErrorDescription = "Ghostscript did not finish within " + GsTimeoutMs / 1000 + " seconds.";
                    return pbSaveAsResultEnu.pbSaveAsConverterError;
                }
                p.WaitForExit();
                string output = (stderr.Result + stdout.Result).Trim();
                if (p.ExitCode == 0 && File.Exists(file))
                    return pbSaveAsResultEnu.pbSaveAsSuccess;
                ConverterErrorDescription = "Ghostscript exit code " + p.ExitCode + (output.Length > 0 ? ": " + output : "");
                PushbuttonPub.log.Err("PubDoc.SaveAs", ConverterErrorDescription);
                return pbSaveAsResultEnu.pbSaveAsConverterError;
            }
        }

        internal string BuildPdfmarks(string appName)
        {
            var sb = new StringBuilder("%!PS\n% pdfmarks: document info, outline, links\n");
            var info = new Dictionary<string, string>();
            info["Creator"] = appName;
            foreach (var kv in Info)
                info[kv.Key] = kv.Value;
            sb.Append("[");
            foreach (var kv in info)
                if (!string.IsNullOrEmpty(kv.Value))
                    sb.Append(' ').Append(PsName(kv.Key)).Append(' ').Append(PsString(kv.Value)).Append('\n');
            sb.Append(" /DOCINFO pdfmark\n");

            foreach (Bookmark b in Bookmarks)
            {
                sb.Append("[ /Title ").Append(PsString(b.Title));
                if (b.Children > 0)
                    sb.Append(" /Count ").Append(b.Children);
                if (b.Url != null)
                    sb.Append(" /Action << /Subtype /URI /URI ").Append(PsString(UriText(b.Url))).Append(" >>");
                else
                    sb.Append(" /Page ").Append(Math.Max(1, Math.Min(PageCount, b.Page))).Append(" /View [/XYZ null null null]");
                if (b.Color != 0)
                    sb.Append(" /C [").Append(Rgb(b.Color)).Append(']');
                if ((b.Style & 3) != 0)
                    sb.Append(" /F ").Append(b.Style & 3);
                sb.Append(" /OUT pdfmark\n");
            }

            foreach (Link l in Links)
            {
                if (l.Page < 1 || l.Page > PageCount)
                    continue;   // a link on a page the document doesn't have
                sb.Append("[ /Rect [").Append(Num(l.X1)).Append(' ').Append(Num(l.Y1)).Append(' ')
                  .Append(Num(l.X2)).Append(' ').Append(Num(l.Y2)).Append("] /Border [0 0 0] /SrcPg ").Append(l.Page);
                if (l.Url != null)
                    sb.Append(" /Action << /Subtype /URI /URI ").Append(PsString(UriText(l.Url))).Append(" >>");
                else
                    sb.Append(" /Page ").Append(Math.Max(1, Math.Min(PageCount, l.DestPage))).Append(" /View [/XYZ null null null]");
                sb.Append(" /Subtype /Link /ANN pdfmark\n");
            }
            return sb.ToString();
        }

        private static string Num(double d)
        {
            return d.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Rgb(int argb)
        {
            return Num(((argb >> 16) & 255) / 255.0) + " " + Num(((argb >> 8) & 255) / 255.0) + " " + Num((argb & 255) / 255.0);
        }

        /// <summary>A PostScript name: /Name, or (text) cvn when it holds other characters.</summary>
        private static string PsName(string name)
        {
            foreach (char c in name)
                if (c > 126 || !(char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.'))
                    return PsString(name) + " cvn";
            return "/" + name;
        }

        /// <summary>A PostScript string: (escaped) for ASCII text, else UTF-16BE hex with a BOM.</summary>
        internal static string PsString(string s)
        {
            s = s ?? "";
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c > 126)
                {
                    sb.Clear().Append("<FEFF");
                    foreach (char u in s)
                        sb.Append(((int)u).ToString("X4"));
                    return sb.Append('>').ToString();
                }
                if (c == '(' || c == ')' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < 32)
                    sb.Append('\\').Append(Convert.ToString(c, 8).PadLeft(3, '0'));
                else
                    sb.Append(c);
            }
            return "(" + sb + ")";
        }

        /// <summary>URIs are 7-bit: other characters are written %-encoded as UTF-8.</summary>
        private static string UriText(string url)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < url.Length; i++)
            {
                char c = url[i];
                if (c >= 33 && c <= 126)
                {
                    sb.Append(c);
                    continue;
                }
                int len = char.IsSurrogatePair(url, i) ? 2 : 1;
                foreach (byte b in Encoding.UTF8.GetBytes(url.Substring(i, len)))
                    sb.Append('%').Append(b.ToString("X2"));
                i += len - 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Quotes one argument for Process.Start: Mono splits the line by POSIX shell rules
        /// ('...' quoting), .NET on Windows by the C runtime's rules ("..." quoting).
        /// </summary>
        private static string Quote(string a)
        {
            if (a.Length > 0 && a.IndexOfAny(new[] { ' ', '\t', '"', '\'', '\\', '$', '`' }) < 0)
                return a;
            if (Type.GetType("Mono.Runtime") != null)
                return "'" + a.Replace("'", "'\\''") + "'";
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in a)
            {
                if (c == '\\') { slashes++; continue; }
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes).Append(c);
                slashes = 0;
            }
            return sb.Append('\\', slashes * 2).Append('"').ToString();
        }
    }
}

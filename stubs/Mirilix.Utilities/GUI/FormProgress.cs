// Stand-in for the PDF program maker's utility library (Mirilix.Utilities.GUI), written for this
// project because the real library can't be had. FormProgress: a modal progress window that runs
// a worker on a background thread once it is shown.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Mirilix.Utilities.GUI
{
    public class FormProgress : Form, IProgressCallback
    {
        private readonly Label m_label;
        private readonly ProgressBar m_bar;
        private readonly Button m_cancel;
        private ParameterizedThreadStart m_worker;
        private volatile bool m_aborting;
        private volatile bool m_ended;
        private volatile int m_result;

        public FormProgress(string text)
        {
            Text = "Progress";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 110);

            m_label = new Label { Text = text ?? "", Location = new Point(12, 10), Size = new Size(356, 32), AutoEllipsis = true };
            m_bar = new ProgressBar { Location = new Point(12, 46), Size = new Size(356, 20), Minimum = 0, Maximum = 100 };
            m_cancel = new Button { Text = "Cancel", Location = new Point(293, 76), Size = new Size(75, 25) };
            m_cancel.Click += delegate { m_aborting = true; m_cancel.Enabled = false; };
            Controls.Add(m_label);
            Controls.Add(m_bar);
            Controls.Add(m_cancel);
            CancelButton = m_cancel;
        }

        /// <summary>
        /// Shows the window modally and, once it is shown, runs worker(form) on a background
        /// thread. Returns the form after it has closed (End closes it).
        /// </summary>
        public static FormProgress ProgressShow(IWin32Window owner, ParameterizedThreadStart worker, string text)
        {
            var form = new FormProgress(text);
            form.m_worker = worker;
            if (owner == null || owner.Handle == IntPtr.Zero)
                form.ShowDialog();
            else
                form.ShowDialog(owner);
            form.Dispose();
            return form;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (m_worker == null)
                return;
            var thread = new Thread(Run) { IsBackground = true, Name = "FormProgress worker" };
            thread.Start();
        }

        private void Run()
        {
            try
            {
                m_worker(this);
            }
            catch (Exception)
            {
                // A failing worker must not leave the modal window open.
                if (!m_ended)
                    End();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing by hand while the worker still runs asks it to stop instead.
            if (!m_ended && m_worker != null && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                m_aborting = true;
                m_cancel.Enabled = false;
            }
            base.OnFormClosing(e);
        }

        public bool IsAborting
        {
            get { return m_aborting; }
        }

        public int Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public void Begin(int minimum, int maximum)
        {
            OnUi(delegate
            {
                m_bar.Minimum = Math.Min(minimum, maximum);
                m_bar.Maximum = Math.Max(minimum, maximum);
                m_bar.Value = m_bar.Minimum;
            });
        }

        public void SetText(string text)
        {
            OnUi(delegate { m_label.Text = text ?? ""; });
        }

        public void Increment(int val)
        {
            OnUi(delegate
            {
                long v = (long)m_bar.Value + val;
                m_bar.Value = (int)Math.Max(m_bar.Minimum, Math.Min(m_bar.Maximum, v));
            });
        }

        public void End()
        {
            m_ended = true;
            OnUi(delegate { Close(); });
        }

        private void OnUi(MethodInvoker action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                if (!IsHandleCreated)
                    return;
                try { BeginInvoke(action); }
                catch (InvalidOperationException) { }
            }
            else
            {
                action();
            }
        }
    }
}

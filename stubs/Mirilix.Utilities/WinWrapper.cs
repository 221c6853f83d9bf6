// Stand-in for the PDF program maker's utility library (Mirilix.Utilities), written for this
// project because the real library can't be had. WinWrapper: a window handle as an IWin32Window.
using System;
using System.Windows.Forms;

namespace Mirilix.Utilities
{
    public class WinWrapper : IWin32Window
    {
        private readonly IntPtr m_handle;

        public WinWrapper(IntPtr handle)
        {
            m_handle = handle;
        }

        public IntPtr Handle
        {
            get { return m_handle; }
        }
    }
}

// Stand-in for the PDF program maker's utility library (Mirilix.Utilities.GUI), written for this
// project because the real library can't be had. PushbuttonTextBox: a TextBox carrying a value.
using System.Windows.Forms;

namespace Mirilix.Utilities.GUI
{
    public class PushbuttonTextBox : TextBox
    {
        public object Data { get; set; }
    }
}

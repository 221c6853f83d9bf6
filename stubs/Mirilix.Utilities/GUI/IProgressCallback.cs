// Stand-in for the PDF program maker's utility library (Mirilix.Utilities.GUI), written for this
// project because the real library can't be had. IProgressCallback: what a worker reports to.
namespace Mirilix.Utilities.GUI
{
    public interface IProgressCallback
    {
        void Begin(int minimum, int maximum);
        void End();
        void SetText(string text);
        void Increment(int val);
        bool IsAborting { get; }
        int Result { get; set; }
    }
}

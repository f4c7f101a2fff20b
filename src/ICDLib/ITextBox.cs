/*
 * Contract for a text box that reports a caret point and accepts a diagnosis.
 */
using System.Windows.Forms;
using System.Drawing;
using TorroLix;

namespace TorroLix.ICDLib
{
    public interface ITextBox
    {
        Point GetCaretPosition(bool bUnderText);
        void SetICDDiagnose(string szICDCode, string szICDText, string szICDType);
    }
}

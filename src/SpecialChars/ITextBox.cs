/*
 * Contract for text boxes that insert special characters and report caret points.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TorroLix.SpecialChars
{
    public interface ITextBox
    {
        void InsertSpecialChars(string szChar);
        Point GetCaretPosition(bool bUnderText);
    }

}

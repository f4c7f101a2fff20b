/*
 * A ListBox that, while visible, takes Tab and Shift+Tab itself and reports them through
 * TabKeyPress instead of moving focus. When hidden, and for any other key, the base handling runs.
 */
using System.Windows.Forms;

namespace TorroLix.ICDLib
{
    class ICDListBox : ListBox
    {
        #region tab键的处理

        public delegate void TabKeyPressHandler(object sender, Keys keyData);

        public event TabKeyPressHandler TabKeyPress;

        public ICDListBox() : base()
        {

        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (!this.Visible)
            {
                return base.ProcessDialogKey(keyData);
            }

            switch (keyData)
            {
                // Returning true marks the key handled even with no subscriber, so the key is
                // swallowed; the handler reads keyData to tell Tab from Shift+Tab.
                case Keys.Tab:
                    if (this.TabKeyPress != null)
                    {
                        this.TabKeyPress(this, keyData);
                    }
                    return true;
                case Keys.Tab | Keys.Shift:
                    if (this.TabKeyPress != null)
                    {
                        this.TabKeyPress(this, keyData);
                    }
                    return true;
                default:
                    return base.ProcessDialogKey(keyData);
            }
        }

        #endregion
    }
}

/*
 * A TreeView that, while visible, takes Tab and Shift+Tab itself and raises TabKeyPress, and turns
 * a left-button double-click into CustomDoubleClick. When hidden it handles keys and messages like
 * a plain TreeView.
 */
using System;
using System.Windows.Forms;


namespace TorroLix.ICDLib
{
    class ICDTreeView : TreeView
    {
        /// <summary>
        /// The standard Win32 message code for a left-button double-click in the client area.
        /// </summary>
        private static int WM_LBUTTONDBLCLK = 0x0203; 

        public delegate void TabKeyPressHandler(object sender, Keys keyData);

        public event TabKeyPressHandler TabKeyPress;

        public ICDTreeView()
            : base()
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
                // Returning true keeps focus here whether or not anyone handles TabKeyPress.
                case Keys.Tab:
                    if (this.TabKeyPress != null)
                    {
                        this.TabKeyPress(this, keyData);
                    }
                    return true;
                // Only this exact combination matches; Ctrl+Tab or Ctrl+Shift+Tab fall to the
                // default case.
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

        public event EventHandler CustomDoubleClick;


        /// <summary>
        /// The message with the WM_LBUTTONDBLCLK value is answered here. It never reaches
        /// base.WndProc, so the tree's own handling of it does not run.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (this.Visible && m.Msg == ICDTreeView.WM_LBUTTONDBLCLK)
            {
                if (this.CustomDoubleClick != null)
                {
                    this.CustomDoubleClick(this, EventArgs.Empty);
                }
                // Zero is written back as the result of the handled message.
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

    }
}

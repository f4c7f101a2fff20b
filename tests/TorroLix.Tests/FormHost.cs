using System;
using System.Reflection;
using System.Windows.Forms;

namespace TorroLix.Tests
{
    /// <summary>
    /// A shown form with one text box, as a host program sets it up, and keys and mouse events
    /// delivered the way the message loop delivers them.
    /// </summary>
    class FormHost : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly TextBox TextBox;

        public FormHost(TextBox textBox)
        {
            TextBox = textBox;
            TextBox.SetBounds(10, 10, 300, 60);
            TextBox.Text = "AB";
            Form.ClientSize = new System.Drawing.Size(640, 480);
            Form.Controls.Add(TextBox);
        }

        /// <summary>
        /// Adds the picker to the form, shows the form and puts the caret between A and B.
        /// </summary>
        public void Show(Control picker)
        {
            Form.Controls.Add(picker);
            Form.Show();
            Application.DoEvents();
            TextBox.Focus();
            TextBox.SelectionStart = 1;
        }

        public T Find<T>() where T : Control
        {
            foreach (Control ctl in Form.Controls)
                if (ctl is T)
                    return (T)ctl;
            return null;
        }

        /// <summary>
        /// A key press: dialog-key processing first, then the control's own key handling.
        /// </summary>
        public static void Press(Control ctl, Keys key)
        {
            Message msg = Message.Create(ctl.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            if (!ctl.PreProcessMessage(ref msg))
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(ctl, new object[] { msg });
            Application.DoEvents();
        }

        /// <summary>
        /// A double-click as the mouse gives it: Click, then DoubleClick.
        /// </summary>
        public static void DoubleClick(Control ctl)
        {
            foreach (string name in new[] { "OnClick", "OnDoubleClick" })
                typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(ctl, new object[] { EventArgs.Empty });
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}

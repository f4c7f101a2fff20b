/*
 * P/Invoke declarations for user32's GetCaretPos, which fills a Point with the caret position, and
 * ShowWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TorroLix
{
    class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool GetCaretPos(ref Point lpPoint);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hWnd,int cmdShow);
    }
}

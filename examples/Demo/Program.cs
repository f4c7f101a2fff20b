/*
 * Builds a 640 by 480 form with one multiline text box and attaches an ICDInputer and a
 * SpecialCharsInputer to that box, then runs the form's message loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TorroLix.ICDLib;
using TorroLix.SpecialChars;

namespace Demo
{
    /// <summary>
    /// The host program's part: one text box served by both pickers (F1 diagnoses, F2 symbols).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form frmMain = new Form();
            frmMain.Text = "TorroLix";
            frmMain.ClientSize = new Size(640, 480);

            TextBox txtRecord = new TextBox();
            txtRecord.Multiline = true;
            txtRecord.SetBounds(10, 10, 620, 200);
            frmMain.Controls.Add(txtRecord);

            ICDInputer icdInputer = new ICDInputer();
            frmMain.Controls.Add(icdInputer);
            icdInputer.TextBox = txtRecord;

            SpecialCharsInputer charsInputer = new SpecialCharsInputer();
            // The symbol picker places itself in its parent's client area, so adding it to the
            // form lets F2 float it over the text box.
            frmMain.Controls.Add(charsInputer);
            charsInputer.TextBox = txtRecord;

            Application.Run(frmMain);
        }
    }
}

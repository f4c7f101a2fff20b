/*
 * xUnit tests that drive ICDInputer through FormHost. Each test shows a form, opens the picker
 * with F1, writes a key into the picker's first child and then checks the ListBox or TreeView, the
 * text, the focus and what is visible. Both the list and the tree are found among the form's own
 * controls. The data tests point DataFile at temporary files and delete those files afterwards.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TorroLix.ICDLib;
using Xunit;

namespace TorroLix.Tests
{
    public class ICDInputerTests
    {
        /// <summary>
        /// Test double for ITextBox. It reports a fixed caret point and records the three values it
        /// is given, so a test can see a diagnosis arrive without any change to Text.
        /// </summary>
        class DiagnoseTextBox : TextBox, ITextBox
        {
            public string[] Diagnose;
            public Point GetCaretPosition(bool bUnderText) { return new Point(5, 7); }
            public void SetICDDiagnose(string szICDCode, string szICDText, string szICDType)
            {
                Diagnose = new[] { szICDCode, szICDText, szICDType };
            }
        }

        /// <summary>
        /// The one item of the tests' own data files.
        /// </summary>
        const string CHECKUP_ITEM = "<ITEM><ICD10>Z00.0</ICD10><DIAG>健康查体</DIAG><INPUT>JKCT</INPUT></ITEM>";

        /// <summary>
        /// Opens the picker with the hotkey and types the key into its search box.
        /// </summary>
        static ListBox Search(FormHost host, ICDInputer icd, string szKey)
        {
            // Show adds the picker to the form and puts the caret after "A", so each insertion
            // below starts at index 1.
            host.Show(icd);
            FormHost.Press(host.TextBox, Keys.F1);
            // Setting Text directly is enough to run the search; no keys are typed into the box.
            icd.Controls[0].Text = szKey;
            return host.Find<ListBox>();
        }

        static string[] Names(ListBox list)
        {
            return list.Items.Cast<string>().ToArray();
        }

        [Fact]
        public void Search_ListsExactKeyThenPrefixMatches_EnterInsertsNameAtCaret()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox };
                // The expected order puts the exact key "GXY" first and then the names whose key
                // starts with it.
                ListBox list = Search(host, icd, "GXY");

                Assert.True(icd.Visible);
                Assert.True(list.Visible);
                Assert.Equal(new[] { "高血压", "高血压性心脏病", "高血压性肾病" }, Names(list));

                // Down moves focus from the search box into the list, and Enter inserts the first
                // entry.
                FormHost.Press(icd.Controls[0], Keys.Down);
                Assert.True(list.Focused);
                FormHost.Press(list, Keys.Enter);

                // "高血压" has 3 characters, so inserting it at index 1 of "AB" leaves the caret at 1
                // + 3 = 4.
                Assert.Equal("A高血压B", host.TextBox.Text);
                Assert.Equal(4, host.TextBox.SelectionStart);
                Assert.False(icd.Visible);
            }
        }

        [Fact]
        public void Search_TextBoxWithITextBox_GetsCodeAndNameAndPlacesThePicker()
        {
            using (FormHost host = new FormHost(new DiagnoseTextBox()))
            {
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox };
                ListBox list = Search(host, icd, "TNB");

                // The caret point (5, 7) is offset by the text box location (10, 10). The form is
                // the parent of both controls, so the result stays (15, 17).
                Assert.Equal(new Point(15, 17), icd.Location);
                FormHost.Press(icd.Controls[0], Keys.Down);
                // Space also makes a choice. Because the box implements ITextBox, the code and
                // name go to SetICDDiagnose with an empty type, and Text stays "AB".
                FormHost.Press(list, Keys.Space);

                Assert.Equal(new[] { "E14.9", "糖尿病", "" }, ((DiagnoseTextBox)host.TextBox).Diagnose);
                Assert.Equal("AB", host.TextBox.Text);
            }
        }

        [Fact]
        public void Tree_BuildsGroupsAndItems_EnterInsertsAnItem_RootCannotBeChosen()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox };
                // With an empty key, Down from the search box opens the tree and gives it the
                // focus.
                Search(host, icd, "");
                FormHost.Press(icd.Controls[0], Keys.Down);

                TreeView tree = host.Find<TreeView>();
                Assert.True(tree.Visible);
                Assert.True(tree.Focused);
                TreeNode root = tree.Nodes[0];
                // Group nodes carry their code range in Tag and item nodes carry their code.
                Assert.Equal(new[] { "E00-E90", "I00-I99", "J00-J99" }, root.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
                TreeNode hypertension = root.Nodes[1].Nodes[0];
                Assert.Equal("高血压性疾病", hypertension.Text);
                Assert.Equal(new[] { "I10", "I11.9", "I12.9", "I15.0" }, hypertension.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
                // I11.9 is a leaf with no child nodes.
                Assert.Empty(hypertension.Nodes[1].Nodes);

                // Enter on the root inserts nothing and leaves the picker open.
                tree.SelectedNode = root;
                FormHost.Press(tree, Keys.Enter);
                Assert.Equal("AB", host.TextBox.Text);
                Assert.True(icd.Visible);

                tree.SelectedNode = hypertension.Nodes[1];
                FormHost.Press(tree, Keys.Enter);
                Assert.Equal("A高血压性心脏病B", host.TextBox.Text);
                Assert.False(icd.Visible);
            }
        }

        [Fact]
        public void Keys_HotkeySwitchesListAndTree_TabMovesFocus_EscapeGivesFocusBack()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox };
                ListBox list = Search(host, icd, "GXY");
                TreeView tree = host.Find<TreeView>();
                Control search = icd.Controls[0];

                // Tab moves the focus between the search box and the list.
                FormHost.Press(search, Keys.Tab);
                Assert.True(list.Focused);
                FormHost.Press(list, Keys.Tab);
                Assert.True(search.Focused);

                // F1 inside the picker switches between the list and the tree. Going back to the
                // list puts the focus in the search box.
                FormHost.Press(search, Keys.F1);
                Assert.True(tree.Visible);
                FormHost.Press(tree, Keys.F1);
                Assert.True(list.Visible);
                Assert.False(tree.Visible);
                Assert.True(search.Focused);

                FormHost.Press(search, Keys.Down);
                // When the focus is in the list, F1 opens the tree and focuses it.
                FormHost.Press(list, Keys.F1);
                Assert.True(tree.Focused);

                // Escape closes the picker and the tree and returns the focus to the host text
                // box.
                FormHost.Press(tree, Keys.Escape);
                Assert.True(host.TextBox.Focused);
                Assert.False(icd.Visible);
                Assert.False(tree.Visible);
            }
        }

        [Fact]
        public void Data_DataFileIsUsed_AMissingOneFallsBackToTheFileBesideTheLibrary()
        {
            string szFile = Path.GetTempFileName();
            // The file holds only the checkup item, so "GXY" then finds nothing. The built-in data
            // is not added to it.
            File.WriteAllText(szFile, "<ICD10TREE>" + CHECKUP_ITEM + "</ICD10TREE>");
            try
            {
                using (FormHost host = new FormHost(new TextBox()))
                {
                    ICDInputer icd = new ICDInputer { TextBox = host.TextBox, DataFile = szFile };
                    ListBox list = Search(host, icd, "JKCT");
                    Assert.Equal(new[] { "健康查体" }, Names(list));
                    icd.Controls[0].Text = "GXY";
                    Assert.Empty(list.Items);
                }
                using (FormHost host = new FormHost(new TextBox()))
                {
                    // A path that does not exist brings back the built-in results for "GXY".
                    ICDInputer icd = new ICDInputer { TextBox = host.TextBox, DataFile = szFile + ".missing" };
                    Assert.Equal("高血压", Names(Search(host, icd, "GXY"))[0]);
                }
            }
            finally
            {
                File.Delete(szFile);
            }
        }

        [Fact]
        public void Data_BrokenFileKeepsTheItemsReadBeforeTheFault()
        {
            string szFile = Path.GetTempFileName();
            // The file breaks off inside a second ITEM, yet the first item is still searchable.
            File.WriteAllText(szFile, "<ICD10TREE>" + CHECKUP_ITEM + "<ITEM><ICD10>");
            try
            {
                using (FormHost host = new FormHost(new TextBox()))
                {
                    ICDInputer icd = new ICDInputer { TextBox = host.TextBox, DataFile = szFile };
                    Assert.Equal(new[] { "健康查体" }, Names(Search(host, icd, "JK")));
                }
            }
            finally
            {
                File.Delete(szFile);
            }
        }

        [Fact]
        public void WholeWordMath_LeavesThePrefixMatchesOut_AndReadsTheFileOnce()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                // WholeWordMath limits results to the exact key, so "GX" shows no list.
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox, WholeWordMath = true };
                ListBox list = Search(host, icd, "GXY");
                Assert.Equal(new[] { "高血压" }, Names(list));
                icd.Controls[0].Text = "GX";
                Assert.False(list.Visible);

                // Reads the private key table. The test takes a single entry under "GXY" as the
                // sign that the data was loaded only once.
                Hashtable table = (Hashtable)typeof(ICDInputer)
                    .GetField("m_htICDTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(icd);
                Assert.Single((ArrayList)table["GXY"]);
            }
        }

        [Fact]
        public void Search_KeyThatMatchesNothingOrBlank_ShowsNoList()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                ICDInputer icd = new ICDInputer { TextBox = host.TextBox };
                // A key with no match hides the list. A blank key also hides it and leaves it
                // empty.
                ListBox list = Search(host, icd, "QQQ");
                Assert.False(list.Visible);
                icd.Controls[0].Text = "  ";
                Assert.False(list.Visible);
                Assert.Empty(list.Items);
            }
        }
    }
}

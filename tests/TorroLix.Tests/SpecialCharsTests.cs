/*
 * Checks the special character picker through a host form: F2 opens it by the attached text box,
 * double-clicking a tile inserts that symbol and hides the picker, and Escape hides it. A text box
 * implementing ITextBox takes the symbol through InsertSpecialChars and supplies the caret point
 * used for placement. GroupTable tests run without a form and check that only one sibling stays
 * expanded and only one tile stays selected.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorroLix.SpecialChars;
using Xunit;

namespace TorroLix.Tests
{
    public class SpecialCharsTests
    {
        /// <summary>
        /// Records the symbol instead of editing its text and reports a fixed caret point, so the
        /// tests can tell this path from a plain TextBox.
        /// </summary>
        class SymbolTextBox : TextBox, ITextBox
        {
            public string Inserted;
            public void InsertSpecialChars(string szChar) { Inserted = szChar; }
            public Point GetCaretPosition(bool bUnderText) { return new Point(5, 7); }
        }

        /// <summary>
        /// The picker's controls are its group tables in order, so Tile(picker, 1, 1) is the second
        /// tile of the second group.
        /// </summary>
        static GroupItem Tile(SpecialCharsInputer picker, int nGroup, int nItem)
        {
            return ((GroupTable)picker.Controls[nGroup]).Items[nItem];
        }

        /// <summary>
        /// Adds the picker to the form, attached to its text box, and presses the hotkey there.
        /// </summary>
        static SpecialCharsInputer Open(FormHost host)
        {
            SpecialCharsInputer picker = new SpecialCharsInputer { TextBox = host.TextBox };
            host.Show(picker);
            FormHost.Press(host.TextBox, Keys.F2);
            return picker;
        }

        [Fact]
        public void Picker_HotkeyShows_DoubleClickInsertsAtCaret_EscapeHides()
        {
            using (FormHost host = new FormHost(new TextBox()))
            {
                SpecialCharsInputer picker = Open(host);
                Assert.True(picker.Visible);
                Assert.Equal(new Point(10, host.TextBox.Bottom), picker.Location);

                FormHost.DoubleClick(Tile(picker, 1, 1));
                Assert.Equal("A×B", host.TextBox.Text);
                // SelectionStart 2 puts the caret just after the one inserted character.
                Assert.Equal(2, host.TextBox.SelectionStart);
                Assert.False(picker.Visible);
                Assert.True(host.TextBox.Focused);

                FormHost.Press(host.TextBox, Keys.F2);
                Assert.True(picker.Visible);
                FormHost.Press(host.TextBox, Keys.Escape);
                Assert.False(picker.Visible);
            }
        }

        [Fact]
        public void Picker_TextBoxWithITextBox_GetsTheSymbol()
        {
            using (FormHost host = new FormHost(new SymbolTextBox()))
            {
                SpecialCharsInputer picker = Open(host);
                // (15, 17) is the reported caret (5, 7) moved by 10 on each axis.
                Assert.Equal(new Point(15, 17), picker.Location);

                FormHost.DoubleClick(Tile(picker, 3, 0));
                Assert.Equal("ⅰ", ((SymbolTextBox)host.TextBox).Inserted);
                // The text is unchanged, so the symbol reached the box only through
                // InsertSpecialChars.
                Assert.Equal("AB", host.TextBox.Text);
            }
        }

        [Fact]
        public void GroupTable_ExpandsBeforeItHasAParent_ExpandingOneCollapsesItsExpandedSibling()
        {
            using (FlowLayoutPanel panel = new FlowLayoutPanel())
            {
                GroupTable first = new GroupTable("a");
                GroupTable second = new GroupTable("b");
                first.Items = new[] { new GroupItem("α") }.ToList();
                first.Expand = true;
                panel.Controls.Add(first);
                panel.Controls.Add(second);

                // 21 is the collapsed height, so a taller table shows that Expand, set before the
                // table had a parent, still took effect.
                Assert.True(first.Height > 21);
                second.Expand = true;
                Assert.False(first.Expand);
                Assert.Equal(21, first.Height);
            }
        }

        [Fact]
        public void GroupTable_ClickingATileSelectsItAndUnselectsTheOthers()
        {
            using (GroupTable table = new GroupTable("a"))
            {
                table.Items = new[] { new GroupItem("α"), new GroupItem("β") }.ToList();
                // Double-clicking each tile in turn leaves only the last one selected.
                FormHost.DoubleClick(table.Items[0]);
                FormHost.DoubleClick(table.Items[1]);

                Assert.Same(table.Items[1], table.SelectedItem);
                Assert.True(table.Items[1].IsSelected);
                Assert.False(table.Items[0].IsSelected);
            }
        }
    }
}

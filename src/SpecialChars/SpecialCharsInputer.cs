using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorroLix.SpecialChars
{
    /// <summary>
    /// Pop-up symbol picker that floats over the parent of the attached text box, at its caret.
    /// The symbol groups are its direct children, so GroupTable keeps one of them expanded and
    /// scrolls a selected tile into view. A double-click on a tile inserts that symbol.
    /// </summary>
    [ToolboxItem(false)]
    public class SpecialCharsInputer : FlowLayoutPanel
    {
        #region 字段

        /// <summary>
        /// 符号组：组名，该组的符号，以及每个符号的ToolTip（可为null）
        /// </summary>
        private static readonly string[][] SYMBOL_GROUPS = new string[][]
        {
            new string[] { "希腊字母", "αβγδεζηθικλμνξοπρστυφχψω", null },
            new string[] { "数学符号", "±×÷≈≠≤≥∞√∑∠⊥°′″", null },
            new string[] { "单位符号", "℃‰μ㎎㎏㎜㎝㎞㎡㏄", null },
            new string[] { "罗马数字", "ⅰⅱⅲⅳⅴⅵⅶⅷⅸⅹ", "ⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩ" },
            new string[] { "序号", "①②③④⑤⑥⑦⑧⑨⑩", null }
        };

        /// <summary>
        /// 特殊符号所嵌套的TextBox
        /// </summary>
        private TextBoxBase _textBox;

        /// <summary>
        /// 弹出特殊符号的快捷键
        /// </summary>
        private Keys _hotKey = Keys.F2;

        #endregion

        #region 属性

        /// <summary>
        /// 特殊符号所嵌套的TextBox
        /// </summary>
        public TextBoxBase TextBox
        {
            get { return _textBox; }
            set
            {
                _textBox = value;

                if (_textBox != null)
                {
                    // Removing the handler before adding it leaves only one KeyDown subscription.
                    _textBox.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
                    _textBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
                }
            }
        }

        /// <summary>
        /// 弹出特殊符号的快捷键
        /// </summary>
        public Keys HotKey
        {
            get { return _hotKey; }
            set { _hotKey = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// Builds one GroupTable per symbol group and expands the first. The width holds one
        /// GroupTable (336 plus its margins) and a vertical scroll bar.
        /// </summary>
        public SpecialCharsInputer()
        {
            this.FlowDirection = FlowDirection.TopDown;
            this.WrapContents = false;
            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Size = new Size(336 + 8 + SystemInformation.VerticalScrollBarWidth, 240);

            // The picker stays hidden until the hotkey is pressed in the attached text box.
            this.Visible = false;

            foreach (string[] group in SYMBOL_GROUPS)
            {
                GroupTable table = new GroupTable(group[0]);
                List<GroupItem> items = new List<GroupItem>();
                for (int i = 0; i < group[1].Length; i++)
                {
                    GroupItem item = new GroupItem(group[1][i].ToString());
                    if (group[2] != null)
                        item.ToolTipText = group[2][i].ToString();
                    items.Add(item);
                }
                table.Items = items;
                table.ItemDoubleClick += new EventHandler(GroupTable_ItemDoubleClick);
                this.Controls.Add(table);
            }

            ((GroupTable)this.Controls[0]).Expand = true;
        }

        #endregion

        #region 方法

        /// <summary>
        /// 在TextBox的光标处显示特殊符号
        /// </summary>
        private void ShowInternal()
        {
            Control objParent = this.Parent;
            if (objParent == null)
                return;

            // SpecialChars.ITextBox gives the point under the caret, otherwise the point just
            // below the text box is used. Either is relative to the text box's top left corner and
            // is turned into the parent's coordinates.
            Point pt = new Point(0, _textBox.Height);
            ITextBox txtChars = _textBox as ITextBox;
            if (txtChars != null)
                pt = txtChars.GetCaretPosition(true);
            pt.Offset(_textBox.Location);
            pt = objParent.PointToClient(_textBox.Parent.PointToScreen(pt));

            // 保持在父控件的范围之内
            pt.X = Math.Max(0, Math.Min(pt.X, objParent.ClientSize.Width - Width));
            pt.Y = Math.Max(0, Math.Min(pt.Y, objParent.ClientSize.Height - Height));

            this.Location = pt;
            this.Show();
            this.BringToFront();
        }

        #endregion

        #region 事件处理

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_textBox == null || _textBox.IsDisposed || _textBox.ReadOnly)
            {
                Hide();
                return;
            }

            // The tiles take no focus, so the hotkey and Escape still reach the text box while the
            // picker is shown.
            if (e.KeyData == _hotKey && !Visible)
                ShowInternal();
            else if (e.KeyData == _hotKey || e.KeyData == Keys.Escape)
                Hide();
        }

        /// <summary>
        /// The sender is the GroupTable. The double-clicked tile is its SelectedItem, set by the
        /// tile's Click just before.
        /// </summary>
        private void GroupTable_ItemDoubleClick(object sender, EventArgs e)
        {
            GroupTable table = (GroupTable)sender;
            if (_textBox == null || _textBox.IsDisposed || table.SelectedItem == null)
                return;

            string szChar = table.SelectedItem.Text;
            ITextBox txtChars = _textBox as ITextBox;

            if (txtChars != null)
                txtChars.InsertSpecialChars(szChar);
            else
            {
                int nInsertPos = _textBox.SelectionStart;
                _textBox.Text = _textBox.Text.Insert(nInsertPos, szChar);
                _textBox.SelectionStart = nInsertPos + szChar.Length;
            }

            Hide();
            _textBox.Focus();
        }

        #endregion
    }
}

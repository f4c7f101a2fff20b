/*
 * A collapsible group of character tiles, with a title label on top and a FlowLayoutPanel of
 * GroupItem tiles below it. Height follows the state: collapsed it is the label's bottom plus 2
 * (1+18+2 = 21), and expanded it reaches the panel's bottom edge. The panel's SizeChanged handler
 * keeps this true as tiles wrap. Expanding one table collapses every other GroupTable in the same
 * parent, so several tables under one parent behave as an accordion. Clicking a tile selects it
 * and clears the others, double-clicking raises ItemDoubleClick, and pressing then releasing the
 * title toggles Expand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorroLix.SpecialChars
{
    [ToolboxItem(false)]
    class GroupTable : Control
    {
        #region 字段

        /// <summary>
        /// Title bar; releasing the mouse on it toggles Expand, and its left-aligned image shows
        /// the current state.
        /// </summary>
        private Label lblGroupName;

        /// <summary>
        /// Auto-sized panel that wraps the tiles; its bottom edge sets this control's expanded
        /// Height.
        /// </summary>
        private FlowLayoutPanel pnlItemContainer;

        /// <summary>
        /// Same list the tiles were added from; GroupItem_Click walks it to clear every tile but
        /// the clicked one.
        /// </summary>
        private List<GroupItem> _items = new List<GroupItem>();
        private bool _isExpand;


        /// <summary>
        /// Null until a tile is clicked or SelectedItem is set, and reset to null when Items is
        /// assigned.
        /// </summary>
        private GroupItem _selectedItem;

        ///   <summary>
        /// 鼠标移上去是否是小手形状，防止展开后再移动鼠标，鼠标是没有离开前一状态的标志位
        ///   </summary>
        private bool m_bMouseEnterTitle;

        #endregion

        #region 属性

        ///   <summary>
        /// 设置表名
        ///   </summary>
        public override string Text
        {
            // Only the setter is overridden, so reading Text returns base.Text, which is the
            // unpadded value.
            set
            {

                if (value == null)
                    value = string.Empty;
                lblGroupName.Text = "   " + value;
                base.Text = value;
                Invalidate();
            }
        }

        ///   <summary>
        /// 设置表是展开还是收起状态
        ///   </summary>
        public bool Expand
        {
            set
            {
                _isExpand = value;
                if (value)
                {
                    // The panel's bottom edge; with no tiles that is 21 + 0 = 21, the same as the
                    // collapsed height.
                    int nHeight = pnlItemContainer.Top + pnlItemContainer.Height;
                    if (Height != nHeight)
                        Height = nHeight;
                    lblGroupName.Image = Resources.SpecialChars_Expand;
                    // Collapsing siblings only uses the false branch, which does not loop over
                    // siblings again, so this does not recurse. A table with no parent yet has no
                    // siblings.
                    if (this.Parent != null)
                        foreach (Control ctl in this.Parent.Controls)
                        {
                            GroupTable table = ctl as GroupTable;
                            if (table != null && table != this)
                            {
                                if (table.Expand)
                                    table.Expand = false;
                            }
                        }
                    // Raised after the siblings collapse, and each collapsed sibling has already
                    // raised its own ExpandChanged.
                    OnExpandChanged(EventArgs.Empty);
                }
                else
                {
                    // 1 + 18 + 2 = 21 with the constructor's label bounds: the title plus a
                    // 2-pixel strip for the gradient line.
                    int nHeight = lblGroupName.Top + lblGroupName.Height + 2;
                    if (Height != nHeight)
                        Height = nHeight;
                    lblGroupName.Image = Resources.SpecialChars_Collapse;
                    OnExpandChanged(EventArgs.Empty);
                }
                // Repaint so OnPaint adds or removes the gradient line.
                Invalidate();
            }

            get
            {
                return _isExpand;
            }
        }

        ///   <summary>
        /// 设置本表包含的字符元素
        ///   </summary>
        public List<GroupItem> Items
        {
            set
            {
                // value must not be null. The list is kept by reference, and later changes to it
                // do not add or remove tiles in the panel.
                this._items = value;
                // Tiles from an earlier assignment leave the panel and the selection.
                pnlItemContainer.Controls.Clear();
                _selectedItem = null;
                // Height goes back to 0 so the auto-sized panel's height comes only from the new
                // tiles.
                if (pnlItemContainer.Height != 0)
                    this.pnlItemContainer.Height = 0;
                // Layout is suspended while tiles are added, so the panel lays them out once on
                // ResumeLayout.
                pnlItemContainer.SuspendLayout();
                foreach (GroupItem item in value)
                {
                    item.Click += new EventHandler(GroupItem_Click);
                    item.DoubleClick += new EventHandler(GroupItem_DoubleClick);
                    pnlItemContainer.Controls.Add(item);
                }
                pnlItemContainer.ResumeLayout();
            }
            get { return _items; }
        }

        ///   <summary>
        /// 当前表中那个符号被选中了
        ///   </summary>
        public GroupItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // The old tile is deselected first, so assigning the same tile deselects it and
                // then selects it again.
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                _selectedItem = value;
                if (_selectedItem == null) return;

                _selectedItem.IsSelected = true;
                // Only a scrollable parent, such as a Panel with AutoScroll, can bring the tile
                // into view; otherwise nothing scrolls.
                ScrollableControl p = this.Parent as ScrollableControl;
                if (p != null)
                    p.ScrollControlIntoView(_selectedItem);
            }
        }

        #endregion

        #region 扩展中的事件

        /// <summary>
        /// Raised with this table as sender; the tile itself is not passed.
        /// </summary>
        public event EventHandler ItemDoubleClick;

        /// <summary>
        /// 元素的双击处理
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnItemDoubleClick(EventArgs e)
        {
            if (ItemDoubleClick != null)
                ItemDoubleClick(this, e);
        }

        public event EventHandler ExpandChanged;

        /// <summary>
        /// 扩展情况发生变更
        /// 扩展方法：如果该事件为Null，则在此对象的派生自的类中调用此方法
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnExpandChanged(EventArgs e)
        {
            if (ExpandChanged != null)
                ExpandChanged(this, e);
        }
        #endregion

        #region 构造方法

        ///   <summary>
        /// 设置该表对象所属的字符类别
        ///   </summary>
        ///   <param name="szGroupName"></param>
        public GroupTable(string szGroupName)
            : this()
        {
            this.Text = szGroupName.Trim();
        }

        public GroupTable()
        {
            //初始化整体控件
            this.Size = new Size(336, 120);
            this.BackColor = Color.White;

            //初始化主题栏
            lblGroupName = new Label();
            lblGroupName.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            lblGroupName.Cursor = System.Windows.Forms.Cursors.Hand;
            lblGroupName.Image = Resources.SpecialChars_Collapse;
            lblGroupName.ImageAlign = ContentAlignment.MiddleLeft;
            lblGroupName.TextAlign = ContentAlignment.MiddleLeft;
            lblGroupName.MouseLeave += new EventHandler(lblGroupName_MouseLeave);
            lblGroupName.MouseDown += new MouseEventHandler(lblGroupName_MouseDown);
            lblGroupName.MouseEnter += new EventHandler(lblGroupName_MouseEnter);
            lblGroupName.MouseUp += new MouseEventHandler(lblGroupName_MouseUp);
            // Label at (1,1) and 18 pixels tall; these bounds give the collapsed height of 21 and
            // the panel top of 21.
            lblGroupName.SetBounds(1, 1, this.Width - 1, 18);
            this.Controls.Add(this.lblGroupName);

            //初始化Items显示的Panel
            pnlItemContainer = new FlowLayoutPanel();
            pnlItemContainer.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            pnlItemContainer.AutoSize = true;
            // The panel starts 8 pixels in from the label's left and 2 below it, with height 0
            // until tiles are added.
            pnlItemContainer.SetBounds(lblGroupName.Left + 8, lblGroupName.Top + lblGroupName.Height + 2,
                 Width - (lblGroupName.Left + 6), 0);
            pnlItemContainer.SizeChanged += new EventHandler(pnlItemContainer_SizeChanged);
            this.Controls.Add(pnlItemContainer);
            lblGroupName.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold);
            pnlItemContainer.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular);
        }

        #endregion

        #region Lable的事件响应

        void lblGroupName_MouseEnter(object sender, EventArgs e)
        {
            lblGroupName.ForeColor = Color.DodgerBlue;
            m_bMouseEnterTitle = true;
            // An expanded table draws the line anyway, so only a collapsed one repaints to show or
            // hide it.
            if (!_isExpand)
                Invalidate();
        }

        void lblGroupName_MouseLeave(object sender, EventArgs e)
        {
            lblGroupName.ForeColor = Color.Black;
            m_bMouseEnterTitle = false;
            if (!_isExpand)
                Invalidate();
        }

        void lblGroupName_MouseDown(object sender, MouseEventArgs e)
        {
            // Shifts the title one pixel right and down while pressed; MouseUp moves it back
            // before toggling.
            lblGroupName.Left += 1;
            lblGroupName.Top += 1;
            Invalidate();
        }

        void lblGroupName_MouseUp(object sender, MouseEventArgs e)
        {
            lblGroupName.Left -= 1;
            lblGroupName.Top -= 1;
            // Nothing is toggled while there is no parent.
            if (Parent == null)
                return;
            // Setting true collapses the sibling tables through the Expand setter.
            Expand = !Expand;
        }

        #endregion

        #region 点击项的处理 与一级菜单的呼应处理

        /// <summary>
        /// 展开或鼠标移到表头时，在表头下方绘制渐变线
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The line runs along the label's bottom edge (y = 19 with the default bounds), from
            // the label's left edge to the full width, fading from DodgerBlue to white.
            if (_isExpand || m_bMouseEnterTitle)
            {
                Point startPoint = new Point(lblGroupName.Left, lblGroupName.Top + lblGroupName.Height);
                Point endPoint = new Point(this.Width, lblGroupName.Top + lblGroupName.Height);
                LinearGradientBrush brush =
                    new LinearGradientBrush(startPoint, endPoint, Color.DodgerBlue, Color.White);
                Pen pen = new Pen(brush);
                e.Graphics.DrawLine(pen, startPoint, endPoint);
                brush.Dispose();
                pen.Dispose();
            }
        }

        /// <summary>
        /// 控件选中事件绑定的方法：处理不同组进行不同的控制方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupItem_Click(object sender, EventArgs e)
        {
            // Does not go through SelectedItem, so a click does not scroll the parent.
            foreach (GroupItem item in _items)
            {
                if (item != sender)
                    item.IsSelected = false;
                else
                {
                    item.IsSelected = true;
                    _selectedItem = item;
                }
            }
        }

        /// <summary>
        /// 元素容器愿调整大小时，触发控件的尺寸变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlItemContainer_SizeChanged(object sender, EventArgs e)
        {
            // The fields are null after Dispose, so a late size change is ignored.
            if (pnlItemContainer == null || lblGroupName == null)
                return;
            // Same heights as the Expand setter, recomputed whenever the tiles wrap onto more or
            // fewer rows.
            if (_isExpand)
                Height = pnlItemContainer.Top + pnlItemContainer.Height;
            else
                Height = lblGroupName.Top + lblGroupName.Height + 2;
        }

        private void GroupItem_DoubleClick(object sender, EventArgs e)
        {
            if (ItemDoubleClick != null)
                ItemDoubleClick(this, e);
        }
        #endregion

        #region 消除

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (lblGroupName != null)
                {
                    lblGroupName.Dispose();
                    lblGroupName = null;
                }
                if (pnlItemContainer != null)
                {
                    // Tiles are removed before the panel is disposed, so the panel's Dispose does
                    // not dispose them; the Items list still holds them.
                    pnlItemContainer.Controls.Clear();
                    pnlItemContainer.Dispose();
                    pnlItemContainer = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

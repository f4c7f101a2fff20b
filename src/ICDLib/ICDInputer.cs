/*
 * Shows a popup for choosing ICD diagnoses while typing in a host text box. Pressing the hot key
 * in that box opens a small search strip at the caret, and typing in the strip looks up keys read
 * from an XML data file, listing the matches in a list popup or browsing them in a tree popup.
 * LoadICDData fills the exact-key and prefix tables on the first show, BuildICDTree fills the tree
 * from the same file on the first tree request, and ShowInternal positions the active popup
 * relative to the strip inside the parent's client area. The list and tree are children of this
 * control's parent, so shared LostFocus, Tab and key handlers treat the three controls as one
 * unit. Choosing an entry calls SetICDDiagnose, which writes into the host box and hides
 * everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace TorroLix.ICDLib
{
    /// <summary>
    /// Kept out of the designer toolbox; the control starts invisible and appears through Show or
    /// through the hot key pressed in the host box.
    /// </summary>
    [ToolboxItem(false)]
    public class ICDInputer : Control
    {
        /// <summary>
        /// 控件之间的距离
        /// </summary>
        private const int CONTROL_SPACE = 3;

        /// <summary>
        /// 检索到的ICD结果
        /// </summary>
        private ICDListBox lb_Result;

        /// <summary>
        /// 显示ICD树
        /// </summary>
        private ICDTreeView tw_ICDView;

        /// <summary>
        /// 打开ICD树的按钮
        /// </summary>
        private PictureBox btnOpenTree;

        /// <summary>
        /// 输入法
        /// </summary>
        private TextBox txtICDSearch;

        /// <summary>
        /// 保存检索到所有的可检索到的ICD对象
        /// 
        /// Key : 可检索字段  Value : ICD(ICD对象)
        /// </summary>
        private Hashtable m_htICDTable;

        /// <summary>
        /// 保持可输入部分的关键字
        /// 
        /// Key : 可检索字段  Value : ICD(ICD对象)
        /// </summary>
        private Hashtable m_htPartWordTable;

        //ICD 汉字在列表中显示，点击后找到对应的ICD码
        private Hashtable m_htNameCode;

        /// <summary>
        /// ICD数据目录
        /// </summary>
        private string _dataFile;

        /// <summary>
        /// ICD所嵌套的TextBox
        /// </summary>
        private TextBoxBase _textBox;

        /// <summary>
        /// 是否匹配整个单词
        /// </summary>
        private bool m_bMatchWholeWord;

        /// <summary>
        /// 数据目录
        /// </summary>
        public string DataFile
        {
            get { return _dataFile; }
            // Set it before the first show: GetDataFile keeps the value only if that file exists,
            // and otherwise replaces it with icd10TREE.xml in the assembly's folder.
            set { _dataFile = value; }
        }

        /// <summary>
        /// ICD所嵌套的TextBox
        /// </summary>
        public TextBoxBase TextBox
        {
            get { return _textBox; }
            set
            {
                _textBox = value;

                if (_textBox != null)
                {
                    // Removing the handler before adding it means a box assigned twice gets only
                    // one KeyDown handler, so the hot-key logic runs once per press.
                    _textBox.KeyDown -= new KeyEventHandler(TextBox_KeyDown);
                    _textBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);

                    // The strip takes the host box's font, and ShowInternal copies this control's
                    // font to the list and tree, so all popups match the text being edited.
                    if (!this.Font.Equals(_textBox.Font))
                        this.Font = _textBox.Font;
                }
            }
        }

        /// <summary>
        /// 弹出ICD的快捷键
        /// </summary>
        public Keys HotKey
        {
            get { return _hotKey; }
            // The host box handler compares this with KeyData, so modifiers must match exactly;
            // the tree and list handlers compare it with KeyCode only.
            set { _hotKey = value; }
        }

        /// <summary>
        /// 是否匹配整个单词
        /// </summary>
        public bool WholeWordMath
        {
            get { return m_bMatchWholeWord; }
            // Only read while LoadICDData runs and in TextChanged: when true at first load no
            // prefix table is built, and changing it later does not rebuild the tables.
            set { m_bMatchWholeWord = value; }
        }

        /// <summary>
        /// 可视模式
        /// </summary>
        private ICDViewMode _viewMode = ICDViewMode.None;

        /// <summary>
        /// 弹出ICD的快捷键
        /// </summary>
        private Keys _hotKey = Keys.F1;

        /// <summary>
        /// 判断Control是不是接受过焦点事件
        /// </summary>
        private bool _hasFocused = true;

        /// <summary>
        /// InterDIAG构造函数
        /// </summary>
        public ICDInputer()
        {
            // Both tables start empty; an empty exact-key table is what makes ShowInternal call
            // LoadICDData. The name-to-code map is created lazily in TextChanged.
            this.m_htICDTable = new Hashtable();
            this.m_htPartWordTable = new Hashtable();

            //设置该控件的背景色为白色
            this.BackColor = Color.White;

            // Starts hidden; ShowInternal calls base.Show only after it has placed the strip at
            // the caret.
            this.Visible = false;

            this.txtICDSearch = new TextBox();
            this.txtICDSearch.Location = new Point(CONTROL_SPACE, CONTROL_SPACE);
            this.txtICDSearch.BorderStyle = BorderStyle.None;
            this.txtICDSearch.SizeChanged += new EventHandler(this.txtICDSearch_SizeChanged);
            this.txtICDSearch.TextChanged += new EventHandler(this.txtICDSearch_TextChanged);
            this.txtICDSearch.KeyDown += new KeyEventHandler(txtICDSearch_KeyDown);
            // The search box, list and tree all share ICDInputer_LostFocus, so focus moving among
            // them does not close the popup.
            this.txtICDSearch.LostFocus += new EventHandler(ICDInputer_LostFocus);

            btnOpenTree = new PictureBox();
            btnOpenTree.Image = global::TorroLix.Resources.ICDLib_ICDTree;
            btnOpenTree.SizeMode = PictureBoxSizeMode.CenterImage;
            btnOpenTree.MouseLeave += new EventHandler(btnOpenTree_MouseLeave);
            btnOpenTree.Click += new EventHandler(this.btnOpenTree_Click);
            // MouseDown and MouseUp nudge the button by a pixel for a pressed look; MouseEnter and
            // MouseLeave drive the hover border in OnPaint and the tooltip.
            btnOpenTree.MouseDown += new MouseEventHandler(btnOpenTree_MouseDown);
            btnOpenTree.MouseUp += new MouseEventHandler(btnOpenTree_MouseUp);
            btnOpenTree.MouseEnter += new EventHandler(btnOpenTree_MouseEnter);


            // 
            // txtICDSearch
            // 
            this.Controls.Add(this.txtICDSearch);
            // Only the search box and the button are children of this control; OnParentChanged
            // gives the list and tree this control's parent so they can extend outside its small
            // bounds.
            this.Controls.Add(this.btnOpenTree);

            // Setting the size fires txtICDSearch_SizeChanged, which reads btnOpenTree, so the
            // button must already exist here; it places the button and resizes this control, e.g.
            // a 150-wide box of height 14 gives a 173 by 20 control.
            this.txtICDSearch.Size = new Size(150, 14);

            // 
            // lb_Result
            //
            this.lb_Result = new ICDListBox();
            // With IntegralHeight off, ShowInternal can set an exact pixel height instead of one
            // rounded to a whole number of items.
            this.lb_Result.IntegralHeight = false;
            this.lb_Result.Size = new Size(180, 40);
            this.lb_Result.Visible = false;
            this.lb_Result.DoubleClick += new EventHandler(this.lb_Result_DoubleClick);
            this.lb_Result.KeyDown += new KeyEventHandler(this.lb_Result_KeyDown);
            this.lb_Result.LostFocus += new EventHandler(ICDInputer_LostFocus);
            // ICDListBox and ICDTreeView raise TabKeyPress; both go to Control_TabKeyPress, which
            // moves focus from the popup back to the search box.
            this.lb_Result.TabKeyPress += new ICDListBox.TabKeyPressHandler(Control_TabKeyPress);

            // 
            // tw_ICDView
            // 
            this.tw_ICDView = new ICDTreeView();
            // This single root holds every group and item. BuildICDTree treats a root that already
            // has children as built, and the tree's double-click ignores the root.
            this.tw_ICDView.Nodes.AddRange(new TreeNode[] { new TreeNode("ICD10") });
            this.tw_ICDView.Size = new Size(180, 172);
            this.tw_ICDView.Visible = false;
            this.tw_ICDView.CustomDoubleClick += new EventHandler(this.tw_ICDView_CustomDoubleClick);
            this.tw_ICDView.KeyDown += new KeyEventHandler(this.tw_ICDView_KeyDown);
            this.tw_ICDView.LostFocus += new EventHandler(ICDInputer_LostFocus);
            // Expanding or collapsing changes how wide and how tall the visible nodes are, so
            // ShowInternal runs again to resize the tree.
            this.tw_ICDView.AfterExpand += new TreeViewEventHandler(tw_ICDView_AfterExpand);
            this.tw_ICDView.AfterCollapse += new TreeViewEventHandler(tw_ICDView_AfterCollapse);
            this.tw_ICDView.TabKeyPress += new ICDTreeView.TabKeyPressHandler(Control_TabKeyPress);
        }

        #region 外部方法

        /// <summary>
        /// 显示ICD的树或检索列表
        /// 优先显示Tree
        /// </summary>
        public void Show()
        {
            // Reuses the last mode, so a tree or list that was open before hiding comes back; with
            // None only the search strip is shown.
            ShowInternal(_viewMode);
        }

        /// <summary>
        /// 不显示ICD的树或检索列表
        /// </summary>
        public new void Hide()
        {
            // Hiding sets Visible to false, and OnVisibleChanged then hides the list and tree as
            // well.
            if (!this.Visible || this.IsDisposed)
                return;
            base.Hide();
        }

        /// <summary>
        /// 向控件中写入综合诊断
        /// </summary>
        /// <param name="szICDCode">ICD码</param>
        /// <param name="szICDText">ICD诊断</param>
        /// <param name="szICDType">ICD类型</param>
        private void SetICDDiagnose(string szICDCode, string szICDText, string szICDType)
        {
            // Nothing is written without a live host box, and in that case the popup also stays
            // open.
            if (_textBox == null || _textBox.IsDisposed)
                return;

            // 先把焦点设置到用于显示ICD列表的textBox上
            _textBox.Focus();

            // A host that implements ITextBox receives the code, text and type and decides how to
            // insert them; a plain box receives only the diagnosis text.
            ITextBox txtICD = _textBox as ITextBox;

            if (txtICD != null)
                txtICD.SetICDDiagnose(szICDCode, szICDText, szICDType);
            else
            {
                // The text goes in at the caret, which then moves past it: "ab" with the caret at
                // 1 and "X" gives "aXb" with the caret at 2. A selected range is not removed.
                int nInserPos = _textBox.SelectionStart;

                _textBox.Text = _textBox.Text.Insert(_textBox.SelectionStart, szICDText);
                _textBox.SelectionStart = nInserPos + szICDText.Length;
            }

            // Hiding comes last, closing the strip and its popups once the text is in place.
            Hide();
        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// 显示Tree或List
        /// </summary>
        /// <param name="viewMode"></param>
        private void ShowInternal(ICDViewMode viewMode)
        {
            // The mode is stored before any early return so Show can reuse it; the None fallbacks
            // below overwrite it when the requested popup has nothing to show.
            _viewMode = viewMode;

            //Parent取得错误或没有Parent则返回
            Control objParent = this.Parent;
            // Without a parent nothing can be placed, because the strip and both popups are
            // positioned in the parent's client coordinates.
            if (objParent == null)
                return;

            // The data file is read only while the input key table is empty, so the first show
            // pays the loading cost.
            if (m_htICDTable.Count <= 0)
                LoadICDData();

            //If the InterDIAG control is not visible, the search result list will not be generated
            if (!Visible)
            {
                // Placement runs only while the strip is hidden, so repeated calls while it is
                // open keep its position and width.
                Point pt = GetDisplayPos();
                //为了不让InterDIAG超出父控件 5
                int nWidth = 150;
                // The width is 150 unless the room right of the caret is smaller. In a 400-wide
                // parent with the caret at x 320, right room is 80 and left room 320, so the width
                // becomes 148 and the strip moves to x 172, ending at the caret. With the caret at
                // x 60 in a 200-wide parent, right room 140 beats left room 60, so the width is
                // 138 and the strip stays right of the caret.
                int nx = pt.X;
                int nRightWidth = objParent.ClientSize.Width - nx;
                if (nWidth > nRightWidth)
                {
                    if (nWidth > nx)
                    {
                        if (nRightWidth > nx)
                        {
                            nWidth = nRightWidth - 2;
                        }
                        else
                        {
                            // When the left side offers more room, the strip takes that side minus
                            // 2 pixels and ends at the caret.
                            nWidth = nx - 2;
                            pt.X -= nWidth;
                        }
                    }
                    else
                    {
                        nWidth -= 2;
                        pt.X -= nWidth;
                    }
                }

                // Changing the text box width fires SizeChanged, which adds back the button width
                // and 9 pixels of spacing, so this control ends up exactly nWidth wide.
                if (Width != nWidth)
                    txtICDSearch.Width = nWidth - btnOpenTree.Width - 9;
                this.Location = pt;
                base.Show();
            }

            if (viewMode == ICDViewMode.ICDTree)
            {
                // A tree with no nodes falls back to showing only the strip, with the mode reset
                // to None.
                if (tw_ICDView.Nodes.Count <= 0)
                {
                    _viewMode = ICDViewMode.None;
                    tw_ICDView.Hide();
                    this.BringToFront();
                    return;
                }

                tw_ICDView.SuspendLayout();

                // The tree is sized from node bounds, which depend on its font, so the font is
                // synced before measuring.
                if (!tw_ICDView.Font.Equals(this.Font))
                    tw_ICDView.Font = this.Font;

                int nLeft = Left;
                int nWidth = Width;
                // Start from the strip width, widen to the rightmost edge of any visible node,
                // then add a scroll bar and 4 pixels; the result is never narrower than the strip
                // nor wider than the parent, and is shifted left if it would run past the parent's
                // right edge.
                AdjustTreeWidth(null, ref nWidth);
                nWidth += SystemInformation.VerticalScrollBarWidth + 4;

                if (nWidth < Width)
                    nWidth = Width;

                if (nWidth > objParent.ClientSize.Width)
                    nWidth = objParent.ClientSize.Width;

                //保持ICD View在视图范围之内
                if (nLeft + nWidth > objParent.ClientSize.Width)
                    nLeft = objParent.ClientSize.Width - nWidth;

                int nTop = this.Top + this.Height;
                int nHeight = tw_ICDView.Height;
                // Height needed for the root's direct children plus two rows; e.g. 20 children at
                // 16 pixels per row gives 352.
                int nRealHeight = (tw_ICDView.Nodes[0].Nodes.Count + 2) * tw_ICDView.Nodes[0].Bounds.Height;

                // The tree opens below the strip when there is at least as much room below as
                // above, capped at the needed height; otherwise it opens above and ends at the
                // strip's top.
                if (Top <= (objParent.ClientSize.Height - (Top + Height)))
                {
                    nHeight = objParent.ClientSize.Height - (Top + Height);

                    if (nHeight > nRealHeight)
                        nHeight = nRealHeight;
                    nTop = this.Top + this.Height;
                }
                else
                {
                    nHeight = Top;

                    if (nHeight > nRealHeight)
                        nHeight = nRealHeight;
                    nTop = Top - nHeight;
                }

                // Only one popup is shown at a time, so the list is hidden before the tree is
                // placed.
                lb_Result.Hide();
                tw_ICDView.SetBounds(nLeft, nTop, nWidth, nHeight);

                tw_ICDView.ResumeLayout(true);
                tw_ICDView.Show();
                tw_ICDView.BringToFront();
            }
            else if (viewMode == ICDViewMode.SearchList)
            {
                // An empty result list falls back to showing only the strip; TextChanged relies on
                // this to close the list when nothing matches.
                if (lb_Result.Items.Count <= 0)
                {
                    _viewMode = ICDViewMode.None;
                    lb_Result.Hide();
                    this.BringToFront();
                    return;
                }

                lb_Result.SuspendLayout();

                if (!lb_Result.Font.Equals(this.Font))
                    lb_Result.Font = this.Font;

                //我们可以得到最长的那一行的宽度
                int nLeft = Left;
                // TextChanged has already set the list width to the widest measured item, so the
                // width starts from there and is then clamped to the strip and the parent.
                int nWidth = lb_Result.Width;

                //宽度最小的话要大于Text
                if (nWidth < this.Width)
                    nWidth = this.Width;

                //保证搜索框的宽度小于应用程序的宽度
                if (nWidth > objParent.ClientSize.Width)
                    nWidth = objParent.ClientSize.Width;

                //保持ICDlist在视图范围之内
                if (nLeft + nWidth > objParent.ClientSize.Width)
                    nLeft = objParent.ClientSize.Width - nWidth;

                // 肯定是从上往下拉下去了...
                int nTop = Top + Height;
                // A first estimate of one font height per item; e.g. 5 items at 12 pixels gives
                // 60.
                int nHeight = (lb_Result.Font.Height * lb_Result.Items.Count);

                //如果最后一个是只有一半就已经超过了弹出框，则它被截断了。
                if (lb_Result.Items.Count > 0)
                {
                    // If the estimate differs from the bottom of the last item's rectangle, that
                    // bottom plus 8 pixels is used so the last row is not cut in half.
                    Rectangle r = lb_Result.GetItemRectangle(lb_Result.Items.Count - 1);
                    //有的话，有几个就多算几个... 给它加上8，不然最后一个刚好是半个...
                    if (nHeight != r.Y + r.Height)
                    {
                        nHeight = r.Y + r.Height + 8;
                    }
                }

                // A list that would run past the parent's bottom is moved to end at the strip's
                // top.
                if (nTop + nHeight > objParent.ClientSize.Height)
                {
                    nTop = Top - nHeight; //改到弹出搜索框的上边
                }

                //如果上边都超过了，那么就是下边和上边 选择吧。。。
                if (nTop < 0)
                {
                    // 下边超过
                    if (Top <= (objParent.ClientSize.Height - (Top + Height)))
                    {
                        // The list overflows on both sides and there is at least as much room
                        // below, so it takes all the space under the strip and scrolls.
                        nHeight = objParent.ClientSize.Height - (Top + Height);
                        nTop = Top + Height;
                    }
                    else
                    {
                        // The room above is larger, so the overflow is trimmed from the height and
                        // the list starts at y 0; e.g. height 300 with Top 100 gives nTop -200,
                        // then height 100 at y 0.
                        nHeight = nHeight + nTop;
                        nTop = 0;
                    }
                }

                tw_ICDView.Hide();
                lb_Result.SetBounds(nLeft, nTop, nWidth, nHeight);

                lb_Result.ResumeLayout(true);
                lb_Result.Show();
                lb_Result.BringToFront();
            }

            // The strip is brought to the front last so it stays above any popup that overlaps it.
            this.BringToFront();
        }

        /// <summary>
        /// 获取图标在屏幕的位置
        /// </summary>
        /// <returns></returns>
        private Point GetDisplayPos()
        {
            // Without a host box there is no caret, so the parent's own Location is used instead.
            if (_textBox == null)
            {
                if (this.Parent != null)
                {
                    return this.Parent.Location;
                }
                else
                {
                    return Point.Empty;
                }
            }
            else
            {
                //取得光标的位置
                Point ptRet = Point.Empty;
                // The caret point starts in the host box's coordinates, taken from ITextBox when
                // available and otherwise from the native caret call, with (0, box height) when
                // that call reports failure.
                ITextBox txtICD = _textBox as ITextBox;
                if (txtICD != null)
                    ptRet = txtICD.GetCaretPosition(false);
                else
                {
                    bool bRet = NativeMethods.GetCaretPos(ref ptRet);
                    if (bRet == false)
                        ptRet = new Point(0, _textBox.Height);
                }

                // Each ancestor's Left and Top is added until this control's parent is reached,
                // giving the caret in the coordinates this control is placed in; if that parent is
                // not an ancestor of the host box, the loop climbs to the top-level control.
                Control curCtrl = _textBox;

                while (curCtrl != null && curCtrl != this.Parent)
                {
                    ptRet.X += curCtrl.Left;
                    ptRet.Y += curCtrl.Top;
                    curCtrl = curCtrl.Parent;
                }

                //计算出InterDIAG搜索框显示的位置
                return ptRet;
            }
        }

        /// <summary>
        /// 获取文本textboxBase字体的高度
        /// </summary>
        /// <returns></returns>
        private int GetFontHeight()
        {
            if (_textBox == null)
            {
                // Uses the host box's font when there is one, otherwise this control's own.
                return Font.Height;
            }
            else
            {
                return _textBox.Font.Height;
            }
        }

        /// <summary>
        /// 调整Tree的宽度，循环调用，直到找到最大宽度
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nWidth"></param>
        private void AdjustTreeWidth(TreeNode node, ref int nWidth)
        {
            TreeNodeCollection nodes;
            // A null node means starting at the tree's top level, which includes the root.
            if (node == null)
            {
                nodes = tw_ICDView.Nodes;
            }
            else
            {
                nodes = node.Nodes;
            }

            // Depth-first: each node's right edge can raise nWidth, and only expanded nodes are
            // entered, because the children of collapsed nodes are not shown.
            foreach (TreeNode curNode in nodes)
            {
                //判断是否找到最大的宽度
                if (nWidth < curNode.Bounds.X + curNode.Bounds.Width)
                {
                    nWidth = curNode.Bounds.X + curNode.Bounds.Width;
                }

                if (curNode.IsExpanded)
                {
                    AdjustTreeWidth(curNode, ref nWidth);
                }
            }
        }

        /// <summary>
        /// 获取ICD的数据文件的绝对路径
        /// </summary>
        /// <returns></returns>
        private string GetDataFile()
        {
            try
            {
                // An explicitly set path is kept only if the file exists; otherwise the field is
                // overwritten with icd10TREE.xml in the assembly's folder.
                if (_dataFile != null && File.Exists(_dataFile))
                {
                    return _dataFile;
                }
                string szFilePath = Assembly.GetAssembly(typeof(ICDInputer)).Location;
                FileInfo fi = new FileInfo(szFilePath);
                _dataFile = string.Format("{0}\\{1}", fi.DirectoryName, "icd10TREE.xml");
            }
            catch
            {
                // If finding the assembly's location throws, the application's startup folder is
                // used instead.
                _dataFile = string.Format("{0}\\{1}", Application.StartupPath, "icd10TREE.xml");
            }
            return _dataFile;
        }

        /// <summary>
        /// 设置鼠标
        /// </summary>
        /// <param name="cursor">鼠标形状</param>
        private void SetCursor(Cursor cursor)
        {
            // The cursor goes on the parent when there is one, because the popups live in the
            // parent and the whole area should show it.
            if (this.Parent == null)
            {
                this.Cursor = cursor;
            }
            else
            {
                this.Parent.Cursor = cursor;
            }
        }
        #endregion

        #region 上下文
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_htICDTable != null)
                {
                    // Clearing and nulling the tables releases every loaded ICD object.
                    m_htICDTable.Clear();
                    m_htICDTable = null;
                }

                if (m_htNameCode != null)
                {
                    m_htNameCode.Clear();
                    m_htNameCode = null;
                }

                if (m_htPartWordTable != null)
                {
                    m_htPartWordTable.Clear();
                    m_htPartWordTable = null;
                }

                // The list and tree are children of the parent, not of this control, so
                // base.Dispose would not reach them; they are disposed here.
                if (lb_Result != null)
                {
                    lb_Result.Dispose();
                    lb_Result = null;
                }

                if (tw_ICDView != null)
                {
                    tw_ICDView.Dispose();
                    tw_ICDView = null;
                }

                if (txtICDSearch != null)
                {
                    txtICDSearch.Dispose();
                    txtICDSearch = null;
                }

                if (btnOpenTree != null)
                {
                    btnOpenTree.Dispose();
                    btnOpenTree = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region 事件处理

        /// <summary>
        /// Reads the data file into the lookup tables. Each ITEM is expected to be followed by its
        /// child elements, each read as a start tag, its text and an end tag: ICD10 sets the code,
        /// DIAG the name and INPUT the search key. An exception stops the reading and is swallowed,
        /// so items read before it stay usable.
        /// </summary>
        private void LoadICDData()
        {
            XmlTextReader xmlReader = null;
            try
            {
                _dataFile = GetDataFile();
                // A missing file leaves the tables empty, so the next ShowInternal tries to load
                // again.
                if (_dataFile == null || _dataFile.Trim() == string.Empty || !File.Exists(_dataFile))
                {
                    return;
                }
                xmlReader = new XmlTextReader(_dataFile);
                // With no resolver, external entities and DTDs named in the file are not fetched.
                xmlReader.XmlResolver = null;
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                while (xmlReader.Read())
                {
                    if (xmlReader.Name == "ITEM")
                    {
                        ICD objICD = new ICD();

                        ArrayList list = new ArrayList();

                        // Three reads cover the child elements of one ITEM; a child with another
                        // name uses up one of the three without being stored.
                        for (int i = 0; i < 3; i++)
                        {
                            xmlReader.Read();
                            string szKey = "*";

                            switch (xmlReader.Name)
                            {
                                case "ICD10":
                                    xmlReader.Read();
                                    objICD.Code = xmlReader.Value;
                                    xmlReader.Read();
                                    break;
                                case "DIAG":
                                    xmlReader.Read();
                                    objICD.Name = xmlReader.Value;
                                    xmlReader.Read();
                                    break;
                                case "INPUT":
                                    xmlReader.Read();
                                    szKey = xmlReader.Value;
                                    xmlReader.Read();

                                    // Items that share an INPUT key are collected in one ArrayList
                                    // under that key.
                                    if (m_htICDTable.ContainsKey(szKey))
                                    {
                                        list = (ArrayList)(m_htICDTable[szKey]);
                                        list.Add(objICD);

                                        m_htICDTable[szKey] = list;
                                    }
                                    else
                                    {
                                        list.Add(objICD);
                                        m_htICDTable.Add(szKey, list);
                                    }

                                    // Every prefix of the key also points at the item; the key ABC
                                    // adds it under A, AB and ABC, so typing any of these finds
                                    // it.
                                    if (!m_bMatchWholeWord)
                                    {
                                        int nKeyLength = szKey.Length;

                                        for (int nIndex = 0; nIndex < nKeyLength; nIndex++)
                                        {
                                            string szPartKey = szKey.Substring(0, nIndex + 1);

                                            if (m_htPartWordTable.ContainsKey(szPartKey))
                                            {
                                                ArrayList ptList = (ArrayList)(m_htPartWordTable[szPartKey]);
                                                ptList.Add(objICD);

                                                m_htPartWordTable[szPartKey] = ptList;
                                            }
                                            else
                                            {
                                                ArrayList ptList = new ArrayList();
                                                ptList.Add(objICD);

                                                m_htPartWordTable.Add(szPartKey, ptList);
                                            }
                                        }
                                    }
                                    xmlReader.Read();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }

        /// <summary>
        /// 构建ICD列表
        /// </summary>
        private void BuildICDTree()
        {
            // Runs once, because a root that already has children is left alone. It reads
            // _dataFile as LoadICDData left it and tracks GROUP nesting in nLevel.
            if (tw_ICDView.Nodes[0].Nodes.Count > 0) return;

            XmlTextReader reader = null;
            int nLevel = 0;

            try
            {
                reader = new XmlTextReader(_dataFile);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while (reader.Read())
                {
                    // Each ITEM reads two children, and its node is added when DIAG is read, so
                    // ICD10 has to come first for the node to carry its code in Tag.
                    if (reader.Name == "ITEM" && reader.NodeType == XmlNodeType.Element)
                    {
                        // 准备每一个ICD信息
                        ICD objICD = new ICD();

                        for (int i = 0; i < 2; i++)
                        {
                            reader.Read();
                            switch (reader.Name)
                            {
                                case "ICD10":
                                    reader.Read();
                                    objICD.Code = reader.Value;
                                    reader.Read();
                                    break;
                                case "DIAG":
                                    reader.Read();
                                    objICD.Name = reader.Value;

                                    // 将这条ICD添加到Tree中
                                    AddNodeAtLevel(nLevel, objICD.Name, objICD.Code);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else if (reader.Name == "GROUP")
                    {
                        // A GROUP start tag adds a node from its NAME and ICD10 attributes at the
                        // current depth and then goes one level deeper; the matching end tag goes
                        // back up.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string sICD10 = reader.GetAttribute("ICD10");
                            string sName = reader.GetAttribute("NAME");

                            AddNodeAtLevel(nLevel, sName, sICD10);

                            nLevel++;
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            nLevel--;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// 按照级别添加一个节点
        /// </summary>
        /// <param name="nLevel"></param>
        /// <param name="strName"></param>
        private void AddNodeAtLevel(int nLevel, string strName, string strTag)
        {
            // Walks down through the last child at each level, since the most recently opened
            // group is the last node added at its level; level 2 goes from the root to its last
            // group, then to that group's last subgroup, and appends there.
            TreeNode clsRoot = tw_ICDView.Nodes[0];

            while (nLevel > 0)
            {
                clsRoot = clsRoot.LastNode;
                nLevel--;
            }

            TreeNode clsNode = new TreeNode(strName);
            clsNode.Tag = strTag;

            clsRoot.Nodes.Add(clsNode);
        }

        private void txtICDSearch_TextChanged(object sender, EventArgs e)
        {
            //搜索框的变化而搜索
            tw_ICDView.Hide();
            // Every keystroke hides both popups and clears the previous results and the
            // name-to-code map before searching again.
            lb_Result.Hide();
            lb_Result.Items.Clear();
            lb_Result.Width = Width;

            if (m_htNameCode == null)
                m_htNameCode = new Hashtable();
            m_htNameCode.Clear();

            string szSearchText = txtICDSearch.Text.Trim();

            // Empty or blank input leaves both popups hidden.
            if (szSearchText == "")
                return;

            // Graphics from the list measures each name in the list's font to find the widest
            // item.
            Graphics g = lb_Result.CreateGraphics();

            int nMaxWidth = this.Width;

            // 查询全命中项目
            if (m_htICDTable.ContainsKey(szSearchText))
            {
                // Exact key matches come first, with no limit on their number.
                ArrayList list = (ArrayList)(m_htICDTable[szSearchText]);
                int nListCount = list.Count;

                for (int i = 0; i < nListCount; i++)
                {
                    ICD objICD = (ICD)list[i];

                    //insure the name of ICD is unique in the result-list
                    if (!m_htNameCode.Contains(objICD.Name))
                    {
                        m_htNameCode.Add(objICD.Name, objICD.Code);
                        lb_Result.Items.Add(objICD.Name);

                        //获得正在写的字符中最长的字符
                        int nItemWidth = (int)(g.MeasureString(objICD.Name, lb_Result.Font).Width);

                        //set the control'width equal to the ICD'name length(max width)
                        if (nMaxWidth < nItemWidth)
                            nMaxWidth = nItemWidth;
                    }
                }
            }

            //查询颗粒查询项目
            if (!m_bMatchWholeWord && m_htPartWordTable.ContainsKey(szSearchText))
            {
                // Prefix matches follow, taken from the first 20 entries of the prefix list. Names
                // already listed are skipped but still use up one of the 20, and an exact key is
                // also its own prefix, so its items come back here and are skipped.
                ArrayList ptList = (ArrayList)(m_htPartWordTable[szSearchText]);
                int ptCount = ptList.Count;

                if (ptCount > 20)
                    ptCount = 20;

                for (int j = 0; j < ptCount; j++)
                {
                    ICD objICD = (ICD)ptList[j];

                    if (!m_htNameCode.Contains(objICD.Name))
                    {
                        m_htNameCode.Add(objICD.Name, objICD.Code);
                        lb_Result.Items.Add(objICD.Name);

                        int nItemWidth = (int)g.MeasureString(objICD.Name, lb_Result.Font).Width;

                        if (nMaxWidth < nItemWidth)
                            nMaxWidth = nItemWidth;
                    }
                }
            }

            g.Dispose();
            // The list is never narrower than the strip, because nMaxWidth starts at this
            // control's width.
            lb_Result.Width = nMaxWidth;

            // ShowInternal hides the list again when no item was added.
            ShowInternal(ICDViewMode.SearchList);
        }

        private void btnOpenTree_Click(object sender, EventArgs e)
        {
            // Works as a toggle: an open tree is closed and focus returns to the search box with
            // its text selected.
            if (tw_ICDView.Visible)
            {
                txtICDSearch.Focus();
                txtICDSearch.SelectAll();
                tw_ICDView.Hide();
            }
            else
            {
                SetCursor(Cursors.WaitCursor);

                // The tree is built on the first request only, and the wait cursor covers the file
                // reading.
                BuildICDTree();
                ShowInternal(ICDViewMode.ICDTree);

                // ShowInternal may fall back to no popup; then focus goes to the search box
                // instead of the tree.
                if (tw_ICDView.Visible)
                {
                    tw_ICDView.Nodes[0].Expand();
                    tw_ICDView.Focus();
                }
                else
                {
                    txtICDSearch.Focus();
                    txtICDSearch.SelectAll();
                }

                SetCursor(Cursors.Default);
            }
        }

        private void tw_ICDView_CustomDoubleClick(object sender, EventArgs e)
        {
            // The root and nodes without a Tag are ignored. Group nodes get a Tag from their ICD10
            // attribute, so a group that has that attribute can be chosen too.
            if (tw_ICDView.SelectedNode == null || tw_ICDView.SelectedNode.Equals(tw_ICDView.Nodes[0]))
            {
                return;
            }

            string szName = tw_ICDView.SelectedNode.Text.Trim();
            string szCode = "";

            if (tw_ICDView.SelectedNode.Tag != null)
            {
                szCode = tw_ICDView.SelectedNode.Tag.ToString().Trim();
            }
            else
            {
                return;
            }

            _textBox.Focus();

            // The code comes from the node's Tag, and the tree passes no type.
            SetICDDiagnose(szCode, szName, "");
        }

        private void tw_ICDView_KeyDown(object sender, KeyEventArgs e)
        {
            // 看是不是查找热键...
            if (e.KeyCode == _hotKey)
            {
                // 弹出检索框
                this.txtICDSearch.Focus();
                // The hot key switches from the tree to the search list with nothing selected,
                // leaving focus in the search box.
                this.txtICDSearch.SelectAll();
                this.tw_ICDView.Hide();
                ShowInternal(ICDViewMode.SearchList);
                this.lb_Result.ClearSelected();
                return;
            }

            switch (e.KeyCode)
            {
                // Enter and Space both choose the selected node, as a double-click would.
                case Keys.Return:
                    tw_ICDView_CustomDoubleClick(sender, EventArgs.Empty);
                    break;
                case Keys.Space:
                    tw_ICDView_CustomDoubleClick(sender, EventArgs.Empty);
                    break;
                case Keys.Escape:
                    // Escape moves focus to the host box, and the shared LostFocus handler then
                    // hides the popups.
                    _textBox.Focus();
                    break;
                case Keys.Down:
                    // Down on the last visible node, or with nothing selected, leaves the tree for
                    // the search box; otherwise the tree moves its selection itself. Up does the
                    // same at the first node.
                    if (tw_ICDView.SelectedNode != null && tw_ICDView.SelectedNode.NextVisibleNode != null)
                    {
                        break;
                    }
                    txtICDSearch.Focus();
                    txtICDSearch.SelectAll();
                    break;
                case Keys.Up:
                    if (tw_ICDView.SelectedNode != null && tw_ICDView.SelectedNode.PrevVisibleNode != null)
                    {
                        break;
                    }
                    txtICDSearch.Focus();
                    txtICDSearch.SelectAll();
                    lb_Result.ClearSelected();
                    break;
                default:
                    break;
            }
        }

        private void tw_ICDView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            ShowInternal(ICDViewMode.ICDTree);
        }

        private void tw_ICDView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            ShowInternal(ICDViewMode.ICDTree);
        }

        private void lb_Result_DoubleClick(object sender, EventArgs e)
        {
            // Nothing happens without a selection or when the name is not in the current
            // name-to-code map.
            if (lb_Result.SelectedIndices.Count <= 0)
            {
                return;
            }

            string szName = lb_Result.SelectedItem.ToString().Trim();
            string szCode = "";
            if (m_htNameCode.Contains(szName))
            {
                szCode = m_htNameCode[szName].ToString().Trim();
            }
            else
            {
                return;
            }

            _textBox.Focus();
            SetICDDiagnose(szCode, szName, "");
        }

        private void lb_Result_KeyDown(object sender, KeyEventArgs e)
        {
            // 看是不是查找热键...
            if (e.KeyCode == _hotKey)
            {
                // 弹出检索框
                this.txtICDSearch.Focus();
                // The hot key in the list opens the tree through the button handler, the same
                // toggle a button click uses.
                this.btnOpenTree_Click(this.btnOpenTree, EventArgs.Empty);
                return;
            }

            switch (e.KeyCode)
            {
                case Keys.Return:
                    lb_Result_DoubleClick(sender, EventArgs.Empty);
                    break;
                case Keys.Space:
                    lb_Result_DoubleClick(sender, EventArgs.Empty);
                    break;
                case Keys.Escape:
                    _textBox.Focus();
                    break;
                case Keys.Down:
                    // Down on the last item or Up on the first queues a Tab key, so focus leaves
                    // the list through the normal Tab handling instead of stopping at the edge.
                    if (lb_Result.SelectedIndex >= lb_Result.Items.Count - 1)
                    {
                        // 点击了列表的最后一项时，让焦点落到BUTTON上
                        SendKeys.Send("{TAB}");
                    }
                    break;
                case Keys.Up:
                    if (lb_Result.SelectedIndex <= 0)
                    {
                        // 点击了列表的第一项时，让焦点落到BUTTON上
                        SendKeys.Send("{TAB}");

                    }
                    break;
                default:
                    break;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // A missing, disposed or read-only host box hides the popup on any key, so no
            // insertion is offered.
            if (_textBox == null || _textBox.IsDisposed || _textBox.ReadOnly)
            {
                Hide();
                return;
            }
            //判断用户按键是否是ICD，如果录入ICD窗口没有显示则弹出窗口
            if (e.KeyData == _hotKey)
            {
                // The hot key collapses any selection to its start so the chosen text goes in at
                // the caret, then reopens the strip in the last mode.
                _textBox.Select(_textBox.SelectionStart, 0);
                SetCursor(Cursors.WaitCursor);
                ShowInternal(_viewMode);
                SetCursor(Cursors.Default);

                // 如果录入过ICD，而且当前有选中的项目，则弹出检索框或TREE
                if (!_hasFocused)
                {
                    // _hasFocused is false when focus was last in the tree or list rather than the
                    // search box; focus then returns to whichever popup is showing.
                    if (tw_ICDView.Visible)
                    {
                        tw_ICDView.Focus();
                    }
                    else if (lb_Result.Visible)
                    {
                        lb_Result.Focus();
                    }
                    else
                    {
                        this.txtICDSearch.Focus();
                        this.txtICDSearch.SelectAll();
                    }
                }
                else
                {
                    this.txtICDSearch.Focus();
                    this.txtICDSearch.SelectAll();
                }
            }
        }

        private void Control_TabKeyPress(object sender, Keys e)
        {
            // ContainsFocus on this control covers only the strip, because the list and tree are
            // siblings under the parent. From the strip, Tab moves to the visible popup; from a
            // popup it returns to the search box and clears the list selection.
            if (this.ContainsFocus)
            {
                if (tw_ICDView.Visible)
                {
                    tw_ICDView.Focus();
                }
                else if (lb_Result.Visible)
                {
                    lb_Result.Focus();
                }
            }
            else
            {
                if (tw_ICDView.ContainsFocus)
                {
                    txtICDSearch.Focus();
                    txtICDSearch.SelectAll();
                }
                else if (lb_Result.ContainsFocus)
                {
                    txtICDSearch.Focus();
                    txtICDSearch.SelectAll();
                    lb_Result.ClearSelected();
                }
            }
        }

        private void ICDInputer_LostFocus(object sender, EventArgs e)
        {
            // Shared by the search box, list and tree, this clears any selection in the search box
            // whenever one of them loses focus.
            txtICDSearch.SelectionLength = 0;

            // If focus only moved among the three, the popup stays open and records whether the
            // search box holds it; otherwise everything hides and the parent repaints at once.
            if (this.ContainsFocus || tw_ICDView.ContainsFocus || lb_Result.ContainsFocus)
            {
                _hasFocused = this.ContainsFocus;
                return;
            }
            else
            {
                if (Visible)
                {
                    Hide();
                    Parent.Update();
                }
            }
        }

        private void txtICDSearch_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                    // Down selects the first list item and Up the last; with no popup open, either
                    // key opens the tree.
                    if (tw_ICDView.Visible)
                    {
                        tw_ICDView.Focus();
                    }
                    else if (lb_Result.Visible)
                    {
                        lb_Result.Focus();
                        lb_Result.SetSelected(0, true);
                    }
                    else
                    {
                        btnOpenTree_Click(btnOpenTree, EventArgs.Empty);
                    }
                    break;
                case Keys.Up:
                    if (tw_ICDView.Visible)
                    {
                        tw_ICDView.Focus();
                    }
                    else if (lb_Result.Visible)
                    {
                        lb_Result.Focus();
                        lb_Result.SetSelected(lb_Result.Items.Count - 1, true);
                    }
                    else
                    {
                        btnOpenTree_Click(btnOpenTree, EventArgs.Empty);
                    }
                    break;
                case Keys.Right:
                default:
                    break;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Dialog keys are intercepted only while the strip is visible.
            if (!Visible)
            {
                return base.ProcessDialogKey(keyData);
            }
            else if (keyData == _hotKey)
            {
                // 开启状态就关闭
                if (this._viewMode == ICDViewMode.None || this._viewMode == ICDViewMode.SearchList)
                {
                    // The hot key toggles: from the strip alone or from the list it opens the
                    // tree, and from the tree it switches back to the list.
                    this.btnOpenTree_Click(this.btnOpenTree, EventArgs.Empty);
                }
                else if (this._viewMode == ICDViewMode.ICDTree)
                {
                    this.ShowInternal(ICDViewMode.SearchList);
                }

                // Returning true marks the key as handled, so the form does not process it as
                // well.
                return true;
            }
            else
            {
                switch (keyData)
                {
                    case Keys.Tab:
                        // While visible, Tab and Shift+Tab both only toggle focus between the
                        // strip and the open popup, so tabbing does not leave the popup.
                        this.Control_TabKeyPress(this, keyData);
                        return true;
                    case Keys.Shift | Keys.Tab:
                        this.Control_TabKeyPress(this, keyData);
                        return true;
                    case Keys.Escape:
                        // Escape returns focus to the host box, which lets the LostFocus handler
                        // hide the popup.
                        _textBox.Focus();
                        return true;
                    default:
                        return base.ProcessDialogKey(keyData);
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Hiding this control also hides the list and tree, since they are separate children
            // of the parent.
            if (!this.Visible)
            {
                if (lb_Result != null)
                {
                    lb_Result.Hide();
                }
                if (tw_ICDView != null)
                {
                    tw_ICDView.Hide();
                }
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The popups follow this control into its new parent, so all three share one
            // coordinate space; the null checks cover the time after Dispose has cleared them.
            if (lb_Result != null)
            {
                lb_Result.Parent = this.Parent;
            }
            if (tw_ICDView != null)
            {
                tw_ICDView.Parent = this.Parent;
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // On the first move the stored position is empty, so it is taken from the current
            // location and the first delta is zero.
            if (m_Position.Equals(null) || m_Position.IsEmpty)
            {
                m_Position = Location;
            }
            // Open popups move by the same delta as this control; a move from (10, 20) to (15, 18)
            // shifts them 5 right and 2 up.
            if (tw_ICDView.Visible)
            {
                tw_ICDView.Left += this.Location.X - m_Position.X;
                tw_ICDView.Top += this.Location.Y - m_Position.Y;
            }
            if (lb_Result.Visible)
            {
                lb_Result.Left += this.Location.X - m_Position.X;
                lb_Result.Top += this.Location.Y - m_Position.Y;
            }
            m_Position = Location;
        }

        /// <summary>
        /// 调整PictureBox和ICDInputer控件的宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtICDSearch_SizeChanged(object sender, EventArgs e)
        {
            // The button is a square as tall as the search box, 3 pixels to its right; the control
            // then fits the box, the button and three gaps across, plus a gap above and below. A
            // 150 by 14 box gives a 14 by 14 button at x 156 and a 173 by 20 control.
            if (btnOpenTree != null)
                btnOpenTree.SetBounds(txtICDSearch.Left + txtICDSearch.Width + CONTROL_SPACE, txtICDSearch.Top, txtICDSearch.Height, txtICDSearch.Height);
            this.Size = new Size(txtICDSearch.Width + btnOpenTree.Width + CONTROL_SPACE * 3, txtICDSearch.Height + CONTROL_SPACE * 2);
        }

        private void btnOpenTree_MouseDown(object sender, MouseEventArgs e)
        {
            // Shifting the button one pixel while pressed gives a pushed look; MouseUp moves it
            // back, and Invalidate redraws the hover border at the new position.
            btnOpenTree.Left += 1;
            btnOpenTree.Top += 1;

            Invalidate();
        }

        private void btnOpenTree_MouseUp(object sender, MouseEventArgs e)
        {
            btnOpenTree.Left -= 1;
            btnOpenTree.Top -= 1;

            Invalidate();
        }

        /// <summary>
        /// True while the pointer is over the button; OnPaint draws the border around the button
        /// only then.
        /// </summary>
        bool m_bMouseEnter;
        /// <summary>
        /// Last known location, used by OnLocationChanged to move the popups by the same amount as
        /// this control.
        /// </summary>
        private Point m_Position;
        /// <summary>
        /// Created on the first hover and reused after that.
        /// </summary>
        private ToolTip m_clsToolTip;
        private void btnOpenTree_MouseEnter(object sender, EventArgs e)
        {
            m_bMouseEnter = true;
            Invalidate();

            if (m_clsToolTip == null)
                m_clsToolTip = new ToolTip();

            m_clsToolTip.SetToolTip(btnOpenTree, "从疾病列表中选择");
        }

        private void btnOpenTree_MouseLeave(object sender, EventArgs e)
        {
            m_bMouseEnter = false;
            Invalidate();

            if (m_clsToolTip == null)
                m_clsToolTip = new ToolTip();

            // Leaving removes the tooltip; the next MouseEnter sets it again.
            m_clsToolTip.RemoveAll();
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // One border traces the whole control, and a second, drawn only on hover, surrounds
            // the button with a one-pixel margin.
            Pen clsPen = new Pen(Color.DodgerBlue);

            e.Graphics.DrawRectangle(clsPen, 0, 0, Width - 1, Height - 1);

            if (m_bMouseEnter)
                e.Graphics.DrawRectangle(clsPen, btnOpenTree.Left - 1, btnOpenTree.Top - 1, btnOpenTree.Width + 1, btnOpenTree.Height + 1);
            clsPen.Dispose();
        }
    }
}

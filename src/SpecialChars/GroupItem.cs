/*
 * A fixed 28 by 28 label tile that shows one character and changes its look on hover and
 * selection. The look depends on two flags: IsSelected sets the large font and a violet
 * background, hover alone swaps only the font, and OnPaint adds a blue frame whenever either flag
 * is set. A ToolTip is created on mouse enter when ToolTipText has content and disposed on leave,
 * so at most one exists at a time. The owning table sets IsSelected; the tile never selects
 * itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace TorroLix.SpecialChars
{
    [ToolboxItem(false)]
    class GroupItem : Label
    {
        #region 字段

        /// <summary>
        /// Size is given in pixels: 25 here against 18 for the normal font.
        /// </summary>
        private Font _enterFont = new Font("宋体", 25, FontStyle.Regular, GraphicsUnit.Pixel);

        private Font _normalFont = new Font("宋体", 18, FontStyle.Regular, GraphicsUnit.Pixel);

        private ToolTip _toolTip;

        private bool _isSelected;

        private string _toolTipText;

        private bool _mouseEnter;

        #endregion

        #region 属性

        ///   <summary>
        /// 鼠标移上去后显示的大字体
        ///   </summary>
        private Font EnterFont
        {
            get
            {
                return _enterFont;
            }
            set
            {
                _enterFont = value;
            }
        }

       ///   <summary>
        /// 初始的小字体
        ///   </summary>
        private Font NormalFont
        {
            get
            {
                return _normalFont;
            }
            set
            {
                _normalFont = value;
            }
        }

        /// <summary>
        /// 判断选中项是否改变了字体大小显示（外部调用接口，鼠标点击后要判断是否被选中，如果而没点击字符显示的是原始大小字体）
        /// <remarks>
        /// 如果不设置改属性，在点击字符项时，字体虽然选中了背景色变了但是字体不改变
        /// </remarks>
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                if (_isSelected)
                {
                    Font = _enterFont;
                    BackColor = Color.BlueViolet;
                    ForeColor = Color.White;
                }

                else
                {
                    Font = _normalFont;
                    BackColor = Color.White;
                    ForeColor = Color.Black;
                }
                // Refresh repaints at once so the frame drawn in OnPaint follows the new state.
                Refresh();
            }

        }

        /// <summary>
        /// 设置ToolTip
        /// <example>
        /// 如果 Character.text = "ⅰ",你想要显示更好看的罗马数字Ⅰ，则ToolTipText= u2160
        /// 如果 Character.text = "I"，那么ToolTipText为空即可,这种情况下ToolTip默认会显示Character.Text的值
        /// </example>
        /// </summary>
        public string ToolTipText
        {
            get { return _toolTipText; }
            set { _toolTipText = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 创建一个以szText为标题用于显示的GroupItem
        /// </summary>
        /// <param name="szText"></param>
        public GroupItem(string szText):this()
        {
            // szText must not be null; surrounding whitespace is trimmed so the character sits
            // centred in the tile.
            this.Text = szText.Trim();
        }

        public GroupItem()
        {
            // AutoSize is off so the larger hover font does not resize the tile; the 28 by 28 box
            // stays fixed.
            AutoSize = false;
            Font = _normalFont;
            Width = 28;
            Height = 28;
            TextAlign = ContentAlignment.MiddleCenter;
        }

        #endregion

        #region 方法

        private void ShowToolTip()
        {
            // Empty or whitespace-only text shows no tooltip.
            if (_toolTipText == null || _toolTipText.Trim() == "")
                return;
            if (_toolTip == null)
                _toolTip = new ToolTip();
            _toolTip.SetToolTip(this, _toolTipText);
        }

        private void ClearToolTip()
        {
            if (_toolTip == null) return;
            _toolTip.Dispose();
            _toolTip = null;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _mouseEnter = true;
            // A selected tile already has the large font and frame, so it is only repainted.
            if (!_isSelected)
                Font = _enterFont;
            else
                Invalidate();
            ShowToolTip();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseEnter = false;
            // A selected tile keeps its large font after the mouse leaves; only an unselected tile
            // returns to the normal font.
            if (!_isSelected)
                Font = _normalFont;
            else
                Invalidate();
            ClearToolTip();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!_mouseEnter&&!_isSelected)
                return;
            // A 2-pixel pen on a rectangle from (1,1) sized Width-2 by Height-2; for a 28 pixel
            // tile that frames 1 to 27 on each axis.
            Pen pen = new Pen(Color.FromArgb(36,94,220),2);
            e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
            pen.Dispose();

        }

        #endregion


    }
}

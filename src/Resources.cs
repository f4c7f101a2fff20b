using System.Drawing;

namespace TorroLix
{
    /// <summary>
    /// Images embedded in the assembly from the Resources folder. Each read gives a new Bitmap.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// 打开ICD树按钮的图标
        /// </summary>
        internal static Bitmap ICDLib_ICDTree
        {
            get { return new Bitmap(typeof(Resources), "Resources.ICDLib_ICDTree.png"); }
        }

        /// <summary>
        /// 符号组展开时标题的图标
        /// </summary>
        internal static Bitmap SpecialChars_Expand
        {
            get { return new Bitmap(typeof(Resources), "Resources.SpecialChars_Expand.png"); }
        }

        /// <summary>
        /// 符号组收起时标题的图标
        /// </summary>
        internal static Bitmap SpecialChars_Collapse
        {
            get { return new Bitmap(typeof(Resources), "Resources.SpecialChars_Collapse.png"); }
        }
    }
}

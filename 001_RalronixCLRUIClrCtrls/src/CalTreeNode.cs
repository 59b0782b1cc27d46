/*
 * Tree node that carries the calibration data section and the control it represents, alongside its
 * display text.
 */
using System.Windows.Forms;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class CalTreeNode : TreeNode
    {
        public CalData CalData;
        public CalCtrl CalCtrl;

        public CalTreeNode(string str, CalData calData, CalCtrl calCtrl)
            : base(str)
        {
            this.CalData = calData;
            this.CalCtrl = calCtrl;
        }
    }
}

using System.Windows.Forms;

namespace Monitor.CustomControls
{
    /// <summary>
    /// The main window's trees of companies and features. A double click on a node's check box
    /// would toggle it without the check events that keep the selection in step, so the tree
    /// takes a double click as a single one.
    /// </summary>
    public class CustomTreeview : TreeView
    {
        private const int WM_LBUTTONDBLCLK = 0x0203;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK && CheckBoxes)
            {
                m.Msg = 0x0201; // WM_LBUTTONDOWN
            }
            base.WndProc(ref m);
        }
    }
}

// Stand-in for the FlatTabControl library, which no package registry serves: a TabControl whose
// tab pages take the back colour the main form gives it.
using System.Drawing;
using System.Windows.Forms;

namespace FlatTabControl
{
    public class FlatTabControl : TabControl
    {
        private Color _BackColor = SystemColors.Control;

        public Color myBackColor
        {
            get => _BackColor;
            set
            {
                _BackColor = value;
                foreach (TabPage page in TabPages) page.BackColor = value;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is TabPage page) page.BackColor = _BackColor;
        }
    }
}

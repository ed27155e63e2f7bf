using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The special command console, opened by typing "/" in the main form's search box: the
    /// command typed is confirmed with Enter (OK) or dropped with Esc (Cancel).
    /// </summary>
    public partial class frmSpecialCmd : Form
    {
        public frmSpecialCmd()
        {
            InitializeComponent();
        }

        /// <summary>The command typed, without the spaces around it.</summary>
        public string funcGetCommand()
        {
            return txtCommand.Text.Trim();
        }
    }
}

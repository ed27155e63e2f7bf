using System.Drawing;
using System.Windows.Forms;

namespace screen.fiscal.io
{
    /// <summary>
    /// A wait dialog with a running bar and a message that the work behind it changes
    /// (funcSetMessage, called through Invoke); the work closes it.
    /// </summary>
    public class frmProgress : Form
    {
        private readonly Label lbMessage = new Label { Name = "lbMessage", Location = new Point(20, 20), Size = new Size(380, 40), Font = new Font("Verdana", 9.75F) };
        private readonly ProgressBar pbProgress = new ProgressBar { Location = new Point(20, 70), Size = new Size(380, 18), Style = ProgressBarStyle.Marquee };

        public frmProgress(string pMessage)
        {
            Text = "Fiscal.io Monitor";
            ClientSize = new Size(420, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            Controls.AddRange(new Control[] { lbMessage, pbProgress });
            funcSetMessage(pMessage);
        }

        public void funcSetMessage(string pMessage)
        {
            lbMessage.Text = pMessage;
        }
    }
}

/*
 * Informs this session's user that another user opened the program in their own session and this
 * one will close; the single OK button ends the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace screen.fiscal.io
{
    /// <summary>
    /// Tells the user of this session that another user closed the program to open it in their own
    /// session.
    /// </summary>
    public class frmSessionShutdWarn : Form
    {
        private readonly Label lbMessage = new Label { Location = new Point(20, 20), Size = new Size(420, 80), Font = new Font("Verdana", 9.75F) };
        private readonly Button btOk = new Button { Text = "OK", Location = new Point(360, 110), Size = new Size(80, 30), DialogResult = DialogResult.OK };

        public frmSessionShutdWarn(string pOtherUserName)
        {
            Text = "Monitor Encerrado";
            ClientSize = new Size(460, 155);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // Enter and Esc both press OK, so any key that closes a dialog acknowledges the
            // notice.
            AcceptButton = CancelButton = btOk;
            lbMessage.Text = "O usuário '" + pOtherUserName + "' abriu o Monitor na sessão dele e esta sessão será encerrada."
                + System.Environment.NewLine + System.Environment.NewLine + "O banco de dados é monousuário.";
            Controls.AddRange(new Control[] { lbMessage, btOk });
        }
    }
}

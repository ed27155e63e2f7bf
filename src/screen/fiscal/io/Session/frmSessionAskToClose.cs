/*
 * Asks what to do when the single-user database is already open in another user's session. The
 * choice comes back as the dialog result: Yes to close that session and carry on, No to leave, OK
 * for the multi-user licence. The form only reports the choice; acting on it is left to the
 * caller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace screen.fiscal.io
{
    /// <summary>
    /// The database is open in another user's session: the user chooses to close that session and
    /// carry on (Yes), to leave (No) or to learn about the multi-user licence (OK).
    /// </summary>
    public class frmSessionAskToClose : Form
    {
        private readonly Label lbMessage = new Label { Location = new Point(20, 20), Size = new Size(460, 90), Font = new Font("Verdana", 9.75F) };
        private readonly Button btCloseOther = new Button { Text = "Encerrar a sessão do outro usuário", Location = new Point(20, 120), Size = new Size(230, 30), DialogResult = DialogResult.Yes };
        private readonly Button btLicense = new Button { Text = "Acesso multiusuário", Location = new Point(260, 120), Size = new Size(140, 30), DialogResult = DialogResult.OK };
        private readonly Button btExit = new Button { Text = "Sair", Location = new Point(410, 120), Size = new Size(70, 30), DialogResult = DialogResult.No };

        public frmSessionAskToClose(string pUserName)
        {
            Text = "Banco de Dados em Uso";
            ClientSize = new Size(500, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // Enter and Esc both pick Sair, so a keystroke never closes the other session; only
            // the explicit button does.
            AcceptButton = btExit;
            CancelButton = btExit;
            // The other user's name is inserted as given, between quotes.
            lbMessage.Text = "O Monitor está aberto na sessão do usuário '" + pUserName + "' e o banco de dados é monousuário."
                + System.Environment.NewLine + System.Environment.NewLine
                + "Encerrar a sessão dele para continuar aqui? O trabalho em andamento naquela sessão será interrompido.";
            Controls.AddRange(new Control[] { lbMessage, btCloseOther, btLicense, btExit });
        }
    }
}

/*
 * Two support dialogs that differ only by plan. frmHelpSupportFree explains that support belongs
 * to the paid plans and offers the help center and the price page, while frmHelpSupportPayed
 * offers the support chat and the help center. Each button only calls clsHelpService and leaves
 * the form open. The only result either form sets is Cancel through Fechar, so a caller cannot
 * tell from the result which option was used.
 */
using System.Drawing;
using System.Windows.Forms;
using srv.fiscal.io;

namespace screen.fiscal.io
{
    /// <summary>
    /// Support on a plan that does not hold the feature: the help center and the plans are
    /// offered; the support chat is not.
    /// </summary>
    public class frmHelpSupportFree : Form
    {
        private readonly Button btHelpCenter = new Button { Text = "Central de ajuda", Location = new Point(110, 130), Size = new Size(130, 30) };
        private readonly Button btPrices = new Button { Text = "Ver os planos", Location = new Point(250, 130), Size = new Size(130, 30) };
        private readonly Button btClose = new Button { Text = "Fechar", Location = new Point(390, 130), Size = new Size(90, 30), DialogResult = DialogResult.Cancel };

        public frmHelpSupportFree()
        {
            Text = "Suporte";
            ClientSize = new Size(500, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            // Esc closes; no AcceptButton is set, so Enter presses whichever button has the focus.
            CancelButton = btClose;
            Controls.Add(new Label { Location = new Point(20, 20), Size = new Size(460, 100), Font = new Font("Verdana", 10F), Text = "O atendimento pelo suporte faz parte dos planos pagos." + System.Environment.NewLine + System.Environment.NewLine + "Consulte a central de ajuda ou conheça os planos." });
            Controls.AddRange(new Control[] { btHelpCenter, btPrices, btClose });
            btHelpCenter.Click += async (s, e) => await clsHelpService.funcCallHelpCenterAsync();
            // Only the price page call receives this form; the help center call takes no
            // arguments.
            btPrices.Click += async (s, e) => await clsHelpService.funcCallProductPricePageAsync(this);
        }
    }

    /// <summary>Support on a plan that holds the feature: the support chat and the help center.</summary>
    public class frmHelpSupportPayed : Form
    {
        private readonly Button btChat = new Button { Text = "Abrir o chat", Location = new Point(110, 130), Size = new Size(130, 30) };
        private readonly Button btHelpCenter = new Button { Text = "Central de ajuda", Location = new Point(250, 130), Size = new Size(130, 30) };
        private readonly Button btClose = new Button { Text = "Fechar", Location = new Point(390, 130), Size = new Size(90, 30), DialogResult = DialogResult.Cancel };

        public frmHelpSupportPayed()
        {
            Text = "Suporte";
            ClientSize = new Size(500, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            CancelButton = btClose;
            Controls.Add(new Label { Location = new Point(20, 20), Size = new Size(460, 100), Font = new Font("Verdana", 10F), Text = "Fale com a nossa equipe de suporte pelo chat." + System.Environment.NewLine + System.Environment.NewLine + "Dúvidas frequentes estão na central de ajuda." });
            Controls.AddRange(new Control[] { btChat, btHelpCenter, btClose });
            // The chat opens through the same service, and no owner form is passed.
            btChat.Click += async (s, e) => await clsHelpService.funcCallChatWebPageAsync();
            btHelpCenter.Click += async (s, e) => await clsHelpService.funcCallHelpCenterAsync();
        }
    }
}

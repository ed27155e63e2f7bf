using System.Drawing;
using System.Windows.Forms;
using srv.fiscal.io;

namespace screen.fiscal.io
{
    /// <summary>
    /// The plan's number of companies is used up: the prices and a talk with sales are offered;
    /// nothing here buys or raises the limit.
    /// </summary>
    public class frmLimitReached : Form
    {
        private readonly Button btPrices = new Button { Text = "Ver os planos", Location = new Point(110, 130), Size = new Size(130, 30) };
        private readonly Button btSalesContact = new Button { Text = "Falar com vendas", Location = new Point(250, 130), Size = new Size(130, 30) };
        private readonly Button btClose = new Button { Text = "Agora não", Location = new Point(390, 130), Size = new Size(90, 30), DialogResult = DialogResult.Cancel };

        public frmLimitReached()
        {
            Text = "Fiscal.io Monitor";
            ClientSize = new Size(500, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            CancelButton = btClose;
            Controls.Add(new Label { Location = new Point(20, 20), Size = new Size(460, 100), Font = new Font("Verdana", 10F), Text = "O limite de empresas do seu plano foi atingido." + System.Environment.NewLine + System.Environment.NewLine + "Para monitorar mais empresas, conheça os planos ou fale com a nossa equipe." });
            Controls.AddRange(new Control[] { btPrices, btSalesContact, btClose });
            btPrices.Click += async (s, e) => await clsHelpService.funcCallProductPricePageAsync(this);
            btSalesContact.Click += async (s, e) => await clsScreenGeral.funcSalesContactAsync(this, btSalesContact, string.Empty);
        }
    }
}

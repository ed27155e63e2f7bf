/*
 * Asks for a search term and hands it, with this form as owner, to
 * clsHelpService.funcCallHelpSearch; the form closes with OK only when that call returns true.
 */
using System.Drawing;
using System.Windows.Forms;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// Asks for a term and searches the vendor's help center for it in the browser.
    /// </summary>
    public class frmHelpSearchTerm : Form
    {
        private readonly TextBox txtTerm = new TextBox { Name = "txtTerm", Location = new Point(20, 45), Size = new Size(380, 22) };
        private readonly Button btSearch = new Button { Name = "btSearch", Text = "Pesquisar", Location = new Point(230, 80), Size = new Size(80, 30) };
        private readonly Button btClose = new Button { Text = "Fechar", Location = new Point(320, 80), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };

        public frmHelpSearchTerm()
        {
            Text = "Central de Ajuda";
            ClientSize = new Size(420, 125);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            // Enter runs the search straight from the text box.
            AcceptButton = btSearch;
            CancelButton = btClose;
            Controls.Add(new Label { Text = "O que você procura na Central de Ajuda?", Location = new Point(20, 18), AutoSize = true });
            Controls.AddRange(new Control[] { txtTerm, btSearch, btClose });
            btSearch.Click += (s, e) =>
            {
                // When the call returns false the form stays open with the term kept, so the user
                // can change it and try again.
                if (clsHelpService.funcCallHelpSearch(txtTerm.Text, this))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
        }
    }
}

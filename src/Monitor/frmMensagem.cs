/*
 * Fills a list with one row per message of a clsReturn and keeps each clsMessage in its row's Tag.
 * It preselects the first row so that row's details appear at once through the selection handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Shows the messages of a clsReturn: one row per message with its type and number, and the
    /// selected message's text and exception details below.
    /// </summary>
    public class frmMensagem : Form
    {
        private readonly clsReturn _clsReturn;
        private ListView lvMessages;
        private TextBox txDetail;
        private Button btOk;

        public frmMensagem(clsReturn pclsReturn)
        {
            _clsReturn = pclsReturn;
            InitializeComponent();

            foreach (clsMessage varMessage in _clsReturn.Messages)
            {
                ListViewItem varItem = new ListViewItem(funcGetTypeName(varMessage.Type));
                varItem.SubItems.Add(varMessage.Number);
                varItem.SubItems.Add(varMessage.Message);
                varItem.Tag = varMessage;
                lvMessages.Items.Add(varItem);
            }
            if (lvMessages.Items.Count > 0)
            {
                lvMessages.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Case-insensitive: "e" gives Erro, "w" gives Aviso, and anything else, null included,
        /// gives Informação.
        /// </summary>
        private static string funcGetTypeName(string pType)
        {
            switch ((pType ?? string.Empty).ToUpper())
            {
                case "E": return "Erro";
                case "W": return "Aviso";
                default: return "Informação";
            }
        }

        private void lvMessages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event also fires when the selection is cleared, and returning keeps the last
            // message's details in view.
            if (lvMessages.SelectedItems.Count == 0)
            {
                return;
            }
            clsMessage varMessage = (clsMessage)lvMessages.SelectedItems[0].Tag;
            txDetail.Text = varMessage.Message;
            if (varMessage.TExpection != null)
            {
                // The concatenation uses the exception's ToString, so the type, message and stack
                // trace are shown, not just the message.
                txDetail.Text += Environment.NewLine + Environment.NewLine + varMessage.TExpection;
            }
        }

        private void InitializeComponent()
        {
            this.lvMessages = new ListView();
            this.txDetail = new TextBox();
            this.btOk = new Button();
            this.SuspendLayout();

            this.lvMessages.View = View.Details;
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.MultiSelect = false;
            this.lvMessages.HideSelection = false;
            this.lvMessages.Columns.Add("Tipo", 80);
            this.lvMessages.Columns.Add("Número", 60);
            this.lvMessages.Columns.Add("Mensagem", 440);
            this.lvMessages.Location = new Point(12, 12);
            this.lvMessages.Size = new Size(600, 160);
            this.lvMessages.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lvMessages.SelectedIndexChanged += new EventHandler(this.lvMessages_SelectedIndexChanged);

            this.txDetail.Multiline = true;
            this.txDetail.ReadOnly = true;
            this.txDetail.ScrollBars = ScrollBars.Both;
            this.txDetail.WordWrap = false;
            this.txDetail.Location = new Point(12, 180);
            this.txDetail.Size = new Size(600, 180);
            this.txDetail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.btOk.Text = "&OK";
            this.btOk.DialogResult = DialogResult.OK;
            this.btOk.Location = new Point(537, 370);
            this.btOk.Size = new Size(75, 25);
            this.btOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            this.AcceptButton = this.btOk;
            this.ClientSize = new Size(624, 405);
            this.Controls.Add(this.lvMessages);
            this.Controls.Add(this.txDetail);
            this.Controls.Add(this.btOk);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Mensagens";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

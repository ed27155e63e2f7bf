/*
 * Dialog that edits a channel's two EDI file names in place. The text boxes start from the
 * channel's values and are copied back only in the OK click, so Cancel leaves the channel as it
 * was. funcGetChannel returns the same object that was passed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Edits the names of the EDI files (CONEMB, NOTFIS) a sending channel writes. OK writes them
    /// into the channel; funcGetChannel gives the channel back either way.
    /// </summary>
    public class frmChannelFileMask : Form
    {
        private readonly Channel _clsChannel;
        private TextBox txConembName;
        private TextBox txNotFisName;
        private Button btOk;
        private Button btCancel;

        public frmChannelFileMask(Channel pclsChannel)
        {
            _clsChannel = pclsChannel;
            InitializeComponent();
            txConembName.Text = _clsChannel.DocOutConembName;
            txNotFisName.Text = _clsChannel.DocOutNotFisName;
        }

        public Channel funcGetChannel()
        {
            return _clsChannel;
        }

        /// <summary>
        /// The button's DialogResult closes the form after this handler has copied the names.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            _clsChannel.DocOutConembName = txConembName.Text;
            _clsChannel.DocOutNotFisName = txNotFisName.Text;
        }

        private void InitializeComponent()
        {
            Label lbConemb = new Label();
            Label lbNotFis = new Label();
            Label lbTags = new Label();
            this.txConembName = new TextBox();
            this.txNotFisName = new TextBox();
            this.btOk = new Button();
            this.btCancel = new Button();
            this.SuspendLayout();

            lbConemb.Text = "Arquivo CONEMB";
            lbConemb.Location = new Point(12, 15);
            lbConemb.AutoSize = true;
            this.txConembName.Location = new Point(120, 12);
            this.txConembName.Size = new Size(340, 20);

            lbNotFis.Text = "Arquivo NOTFIS";
            lbNotFis.Location = new Point(12, 43);
            lbNotFis.AutoSize = true;
            this.txNotFisName.Location = new Point(120, 40);
            this.txNotFisName.Size = new Size(340, 20);

            lbTags.Text = "Partes variáveis: #CNPJ# (empresa), #ANO#, #MES#, #DIA#.";
            lbTags.Location = new Point(120, 68);
            lbTags.AutoSize = true;

            this.btOk.Text = "&OK";
            this.btOk.DialogResult = DialogResult.OK;
            this.btOk.Location = new Point(290, 96);
            this.btOk.Size = new Size(80, 28);
            this.btOk.Click += new EventHandler(this.btOk_Click);

            this.btCancel.Text = "&Cancelar";
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(380, 96);
            this.btCancel.Size = new Size(80, 28);

            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(474, 136);
            this.Controls.AddRange(new Control[] { lbConemb, this.txConembName, lbNotFis, this.txNotFisName, lbTags, this.btOk, this.btCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Nome dos arquivos EDI";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Shows a paid-feature offer or notice and, when the purchase button is shown, registers the
 * user's interest through clsMktBannerService. The constructor stores trimmed copies of its
 * arguments and builds the controls; their texts are filled on Load. Given texts are used as they
 * are, and the feature is read by its external ID only to supply a missing title or message.
 * _ShowPurchase decides whether the purchase button is visible, what the close button says and
 * which button Enter presses.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace screen.fiscal.io.SalesManager
{
    /// <summary>
    /// Offers a paid feature, or only informs: a title and a message (the ones given, else the
    /// feature's own texts) and, when a purchase is offered, "Quero contratar", which sends the
    /// user's interest to the vendor as a lead of the feature and banner.
    /// </summary>
    public class frmSalesPayed02 : Form
    {
        private readonly string _FeatExtId;
        private readonly string _CustomDesc;
        private readonly string _CustomLongDesc;
        private readonly bool _ShowPurchase;
        private readonly string _MktBannerId;

        private Label lbTitle;
        private Label lbMessage;
        private Button btPurchase;
        private Button btClose;

        public frmSalesPayed02(string pFeatExtId, string pCustomDesc, string pCustomLongDesc, bool pShowPurchase, string pMktBannerId)
        {
            _FeatExtId = clsFunction.funcGetValue(pFeatExtId).Trim();
            _CustomDesc = clsFunction.funcGetValue(pCustomDesc).Trim();
            _CustomLongDesc = clsFunction.funcGetValue(pCustomLongDesc).Trim();
            _ShowPurchase = pShowPurchase;
            _MktBannerId = clsFunction.funcGetValue(pMktBannerId).Trim();
            funcBuildControls();
        }

        private void funcBuildControls()
        {
            lbTitle = new Label { Location = new Point(20, 18), Size = new Size(440, 24), Font = new Font("Verdana", 11F, FontStyle.Bold), ForeColor = Color.FromArgb(1, 67, 97) };
            lbMessage = new Label { Location = new Point(20, 52), Size = new Size(440, 120), Font = new Font("Verdana", 9F) };
            // With no offer the only choice is OK; either way, closing through this button returns
            // Cancel.
            btClose = new Button { Size = new Size(110, 30), Location = new Point(350, 186), Text = _ShowPurchase ? "Agora não" : "OK", DialogResult = DialogResult.Cancel };
            btPurchase = new Button { Size = new Size(130, 30), Location = new Point(210, 186), Text = "Quero contratar", Visible = _ShowPurchase };
            btPurchase.Click += btPurchase_Click;

            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(480, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            Text = "Fiscal.io Monitor";
            CancelButton = btClose;
            // Enter presses the purchase button when it is shown, and otherwise closes the form.
            AcceptButton = _ShowPurchase ? btPurchase : btClose;
            Controls.AddRange(new Control[] { lbTitle, lbMessage, btPurchase, btClose });
            Load += frmSalesPayed02_Load;
        }

        private async void frmSalesPayed02_Load(object sender, EventArgs e)
        {
            lbTitle.Text = _CustomDesc;
            lbMessage.Text = _CustomLongDesc;
            // When both texts were given, the feature is never read.
            if (!clsFunction.IsEmpty(_CustomDesc) && !clsFunction.IsEmpty(_CustomLongDesc))
            {
                return;
            }

            // The feature's own texts fill what was not given; the data class blocks, so it runs off
            // the screen's thread.
            Feature varFeature = clsFunction.IsEmpty(_FeatExtId) ? null : await Task.Run(() => new clsDataFeature().funcGetItemByExtId(_FeatExtId));
            // Each label is filled only while it is still blank, so a given title is kept while
            // the message can come from the feature, or the other way round.
            if (clsFunction.IsEmpty(lbTitle.Text))
            {
                // When the ID is empty or no feature is found, varFeature is null and the fixed
                // text is the one passed for that case.
                lbTitle.Text = clsFunction.funcGetValue(varFeature?.FeatDescFunc, "Recurso disponível nos planos pagos");
            }
            if (clsFunction.IsEmpty(lbMessage.Text))
            {
                lbMessage.Text = clsFunction.funcGetValue(varFeature?.FeatLongText, "Fale com a nossa equipe para conhecer os planos do Fiscal.io Monitor.");
            }
        }

        private async void btPurchase_Click(object sender, EventArgs e)
        {
            // Disabled while the request runs so that a second click cannot send another lead; it
            // is enabled again only on failure.
            btPurchase.Enabled = false;
            // Sends the title and message as displayed, so the lead carries the texts the user
            // actually read, whichever source they came from.
            clsReturn varReturn = await new clsMktBannerService().funcRegisterLeadAsync(_MktBannerId, _FeatExtId, lbTitle.Text, lbMessage.Text);
            // A warning counts as a failure just like an error, and the form stays open for
            // another try.
            if (varReturn.HasWarning || varReturn.HasError)
            {
                MessageBox.Show(this, "Não foi possível registrar seu interesse agora. Tente novamente mais tarde.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                btPurchase.Enabled = true;
                return;
            }

            MessageBox.Show(this, "Recebemos seu interesse. Nossa equipe entrará em contato.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // OK tells the caller that a lead was registered; every other way of closing returns
            // Cancel.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

/*
 * Shows a borderless pop-up built in code, and on Load hands the layout, image, icon and show
 * record to clsMktBannerUiHelper. The action button and a click on the picture both run the banner
 * action; "Fechar" and "Não mostrar novamente" record the close, the second one with the hide
 * flag. _Busy lets only the first of these actions run, and every path ends in Close. Errors are
 * swallowed unless clsFunction.IsAdmin is set, in which case they are thrown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using data.fiscal.io;
using srv.fiscal.io;

namespace Monitor.PanelManager
{
    /// <summary>
    /// A marketing pop-up: the banner's title, picture and action button, and, unless the banner
    /// forbids it, "Fechar" and "Não mostrar novamente". Showing, closing and acting are recorded
    /// through clsMktBannerUiHelper.
    /// </summary>
    public class frmDynamicPopup : Form
    {
        private readonly MktBanner _Banner;
        private readonly MktBanner _SourceBanner;
        /// <summary>
        /// These data and service objects are created once and passed to every helper call, so one
        /// form uses the same instances throughout.
        /// </summary>
        private readonly clsDataMktBanner _clsDataMktBanner = new clsDataMktBanner();
        private readonly clsMktBannerService _clsMktBannerService = new clsMktBannerService();
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();
        /// <summary>
        /// This is set by the first action or close. It is never cleared, because that action
        /// always ends by closing the form.
        /// </summary>
        private bool _Busy;

        private Label lbTitleBar;
        private PictureBox picImage;
        private Panel pnFooter;
        private Button btAction;
        private Button btDismiss;
        private LinkLabel lkDontShowAgain;

        /// <param name="pBanner">The pop-up banner shown.</param>
        /// <param name="pSourceBanner">The banner whose POPUP-ACTION opened it, the campaign of a lead; null when shown on its own.</param>
        public frmDynamicPopup(MktBanner pBanner, MktBanner pSourceBanner = null)
        {
            _Banner = pBanner;
            _SourceBanner = pSourceBanner;
            funcBuildControls();
        }

        private void funcBuildControls()
        {
            // Scaling is off so that the fixed pixel sizes below add up exactly: a 31-pixel title
            // bar, a 342-pixel picture and a 67-pixel footer make 440 pixels.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(620, 440);
            // Without a border there is no system close button, so the form can be closed only
            // through the footer controls.
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = clsMktBannerUiHelper.funcGetBannerBackColor(_Banner?.mbBackColor);
            Text = "Fiscal.io Monitor";

            lbTitleBar = new Label { Location = new Point(0, 0), Size = new Size(620, 31), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), BackColor = Color.FromArgb(1, 67, 97), ForeColor = Color.White, Font = new Font("Verdana", 9F, FontStyle.Bold) };
            picImage = new PictureBox { Location = new Point(0, 31), Size = new Size(620, 342), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, SizeMode = PictureBoxSizeMode.Zoom };
            pnFooter = new Panel { Dock = DockStyle.Bottom, Height = 67, BackColor = Color.White };
            btAction = new Button { Size = new Size(110, 34), Location = new Point(495, 10), Font = new Font("Verdana", 9F) };
            btDismiss = new Button { Size = new Size(80, 30), Location = new Point(12, 12), Text = "Fechar", FlatStyle = FlatStyle.System };
            lkDontShowAgain = new LinkLabel { AutoSize = true, Location = new Point(104, 20), Text = "Não mostrar novamente", Font = new Font("Verdana", 8.25F) };
            pnFooter.Controls.AddRange(new Control[] { btAction, btDismiss, lkDontShowAgain });
            Controls.AddRange(new Control[] { picImage, pnFooter, lbTitleBar });

            btAction.Click += btAction_Click;
            picImage.Click += picImage_Click;
            btDismiss.Click += btDismiss_Click;
            lkDontShowAgain.LinkClicked += lkDontShowAgain_LinkClicked;
            Load += frmDynamicPopup_Load;
        }

        private async void frmDynamicPopup_Load(object sender, EventArgs e)
        {
            try
            {
                // The helper decides which of the title, buttons, link, footer and picture are
                // visible from the banner.
                clsMktBannerUiHelper.funcApplyPopupLayout(lbTitleBar, btDismiss, lkDontShowAgain, btAction, pnFooter, _Banner, picImage);
                // A pop-up with neither an action nor the dismiss controls could not be closed, so
                // "Fechar" is shown then.
                if (!btAction.Visible && !btDismiss.Visible)
                {
                    btDismiss.Visible = true;
                    pnFooter.Visible = true;
                    // The picture grows into the space left over. With the default sizes, 440 - 31
                    // - 67 = 342.
                    picImage.Height = Math.Max(0, ClientSize.Height - 31 - pnFooter.Height);
                }

                clsMktBannerUiHelper.funcApplyPopupImage(picImage, _Banner);
                await clsMktBannerUiHelper.funcLoadImageAsync(picImage, _Banner, _clsDataMktBanner);
                await clsMktBannerUiHelper.funcApplyPopupButtonIconAsync(btAction, _Banner, _clsDataMktBanner);
                // The show is recorded last, so an error in an earlier step skips the record.
                await clsMktBannerUiHelper.funcRegisterShowAsync(_Banner, _clsMktBannerService, _clsDataMktBanner, _clsDataParam);
            }
            catch (Exception)
            {
                // For a non-admin the error is swallowed, and the pop-up stays open with whatever
                // was already applied.
                if (clsFunction.IsAdmin) throw;
            }
        }

        private async void btAction_Click(object sender, EventArgs e)
        {
            if (_Busy) return;
            _Busy = true;
            try
            {
                await clsMktBannerUiHelper.funcExecuteActionAsync(this, _Banner, _clsMktBannerService, _clsDataMktBanner, _SourceBanner);
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
            }
            // The form closes even when a non-admin's action failed.
            Close();
        }

        private void picImage_Click(object sender, EventArgs e)
        {
            // A picture click acts only when the helper says the banner's picture is a link;
            // otherwise it does nothing.
            if (clsMktBannerUiHelper.funcIsBannerLinkClick(_Banner))
            {
                // This reuses the button handler, so the picture click is guarded by the same
                // _Busy flag.
                btAction_Click(sender, e);
            }
        }

        private void btDismiss_Click(object sender, EventArgs e)
        {
            funcCloseAsync(false);
        }

        private void lkDontShowAgain_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            funcCloseAsync(true);
        }

        /// <summary>Records the close (with "não mostrar novamente" when pHideAppear) and closes.</summary>
        private async void funcCloseAsync(bool pHideAppear)
        {
            // Closing shares the flag with the action, so once either has started the other is
            // ignored.
            if (_Busy) return;
            _Busy = true;
            try
            {
                await clsMktBannerUiHelper.funcRegisterCloseAsync(_Banner, _clsMktBannerService, _clsDataMktBanner, pHideAppear);
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
            }
            Close();
        }
    }
}

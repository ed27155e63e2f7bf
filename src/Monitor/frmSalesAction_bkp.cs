/*
 * Shows a sales prompt for one feature. The constructor loads the feature by its external id, then
 * the feature's software, and shows the trial button and its two labels only when the software
 * service allows a trial. It then fills the description texts and lays out up to three plan
 * buttons from the feature's product list. Escape, a form click or the close button closes the
 * form, and the plan buttons, rocket picture and price button all open the price page. The trial
 * button reads the software the constructor stored in its Tag, awaits activation, and on success
 * shows a celebration dialog and closes.
 */
namespace Monitor {

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class frmSalesAction_bkp : Form {

        /// <summary>
        /// Overwritten in the constructor by the feature found for the external id.
        /// </summary>
        Feature varclsFeature = new Feature();

        /// <summary>
        /// Data-access objects the constructor uses to load the product, feature, software and
        /// feature-product records.
        /// </summary>
        clsDataProduct varclsDataProduct = new clsDataProduct();
        clsDataFeature varclsDataFeature = new clsDataFeature();
        clsDataSoftware varclsDataSoftware = new clsDataSoftware();
        clsDataFeatureProduct varclsDataFeatureProduct = new clsDataFeatureProduct();

        /// <summary>
        /// pExtId selects the feature whose texts, software and plans fill the form.
        /// </summary>
        public frmSalesAction_bkp(String pExtId) {

            InitializeComponent();

            // busco informações sobre a funcionalidade
            varclsFeature = varclsDataFeature.funcGetItemByExtId(pExtId);

            // busca informações sobre o software
            Software varclsSoftware = varclsDataSoftware.funcGetItemByKey(varclsFeature.SoftId);

            // verifica propriedades de trial do software
            var varclsSoftwareService = new clsSoftwareService();
            // When no trial is available the button stays hidden and its Tag is never set.
            if (varclsSoftwareService.funcIsTrialAvaliable(varclsSoftware) == false) {

                // não libera trial
                this.btTrialActivation.Visible = false;
                this.lbTrialActivation01.Visible = false;
                this.lbTrialActivation02.Visible = false;

            } else {

                // customiza texto pergunta
                this.btTrialActivation.Text = "Clique aqui e experimente grátis por " + varclsSoftware.SoftTrial.ToString() + " dias";
                // The Tag set below is what btTrialActivation_Click casts back to Software.
                this.btTrialActivation.Visible = true;
                this.lbTrialActivation01.Visible = true;
                this.lbTrialActivation02.Visible = true;

                // armazena objeto de controle
                this.btTrialActivation.Tag = varclsSoftware;
            }

            // customiza textos com a informações de cada produto
            this.lbDescFunc.Text = varclsFeature.FeatDescFunc;
            this.lbLongText.Text = varclsFeature.FeatLongText;

            // ativa somente um banner por padrão
            this.btPlan01.Visible = this.btPlan02.Visible = this.btPlan03.Visible = false;

            // cria uma lista que vai armazenar os botões criado
            var varclsButton = new List<Button>();

            // busca as informações dos planos dessa funcionalidade
            List<FeatureProduct> varclsListFeatureProduct = varclsDataFeatureProduct.funcGetListByFeature(varclsFeature.FeatId);

            // controla estrutura de apresentação da tela
            int i = 0;
            // i is incremented before the null check, so a missing product leaves its own slot's
            // button hidden without shifting later plans. For example, if the second lookup
            // returns null, the third product still goes to btPlan03. Entries after the third
            // match no button.
            foreach (FeatureProduct item in varclsListFeatureProduct) {

                i = i + 1;

                // busca infomrações do produto (plano)
                Product varclsProduct = varclsDataProduct.funcGetItemByKey(item.ProdId);

                // Only plans that resolve to a product are added to varclsButton, which drives the
                // label text and the centring below.
                if (varclsProduct != null) {

                    // estrutura página de acordo com informações dos planos
                    if (i.Equals(1)) {
                        // The button caption comes from the product's ProdHtmlHeader, and the Tag
                        // holds its ProdExtId.
                        this.btPlan01.Text = varclsProduct.ProdHtmlHeader;
                        this.btPlan01.Visible = true;
                        this.btPlan01.Tag = varclsProduct.ProdExtId;
                        varclsButton.Add(this.btPlan01);
                    }
                    if (i.Equals(2)) {
                        this.btPlan02.Text = varclsProduct.ProdHtmlHeader;
                        this.btPlan02.Visible = true;
                        this.btPlan02.Tag = varclsProduct.ProdExtId;
                        varclsButton.Add(this.btPlan02);
                    }
                    if (i.Equals(3)) {
                        this.btPlan03.Text = varclsProduct.ProdHtmlHeader;
                        this.btPlan03.Visible = true;
                        this.btPlan03.Tag = varclsProduct.ProdExtId;
                        varclsButton.Add(this.btPlan03);
                    }

                }

            }

            // customiza o texto da página
            if (varclsButton.Count == 1) {
                // With zero buttons the else branch runs, so the plural text is shown.
                this.lbPlans.Text = "Disponível no plano";
            } else {
                this.lbPlans.Text = "Disponível nos planos";
            }

            // não faz ajustes
            if (varclsButton.Count == 3) { return; }

            // ativa propriedades da tela para ativar os planos
            int intPadding = this.PanelRight.Width / (varclsButton.Count + 1);
            // The panel width is split into Count+1 equal gaps, and each button is centred on a
            // gap boundary. For example, with a width of 398 and two buttons, the padding is 132,
            // the centres are 132 and 264, and the Left values are 80 and 212 for 105-wide
            // buttons. With three buttons the method returns earlier and keeps the designer
            // positions. With none, the loop does nothing.
            int intPosition = intPadding;
            foreach (Button button in varclsButton) {
                button.Left = intPosition - (button.Width / 2);
                intPosition = intPosition + intPadding;
            }

        }

        /// <summary>
        /// Hides the same three controls as the constructor's no-trial branch, for callers outside
        /// the form.
        /// </summary>
        public void funcDisableTrialScreen() {

            this.btTrialActivation.Visible = false;
            this.lbTrialActivation01.Visible = false;
            this.lbTrialActivation02.Visible = false;

        }

        private void btClose_Click(object sender, EventArgs e) {

            this.Close();

        }

        private void frmSalesAction_bkp_KeyPress(object sender, KeyPressEventArgs e) {

            this.Close();

        }

        private void frmSalesAction_bkp_Click(object sender, EventArgs e) {

            this.Close();

        }

        /// <summary>
        /// KeyPreview is on in the designer, so Escape reaches the form even when a child control
        /// has focus.
        /// </summary>
        private void frmSalesAction_bkp_KeyDown(object sender, KeyEventArgs e) {

            if (e.KeyCode == Keys.Escape) { this.Close(); }

        }

        /// <summary>
        /// The price button, the three plan buttons and the rocket picture all make this same call
        /// with the form.
        /// </summary>
        private void btCallPrice_Click(object sender, EventArgs e) {

            srv.fiscal.io.clsHelpService.funcCallProductPricePageAsync(this);

        }

        private void btPlan01_Click(object sender, EventArgs e) {

            srv.fiscal.io.clsHelpService.funcCallProductPricePageAsync(this);

        }

        private void btPlan02_Click(object sender, EventArgs e) {

            srv.fiscal.io.clsHelpService.funcCallProductPricePageAsync(this);

        }

        private void btPlan03_Click(object sender, EventArgs e) {

            srv.fiscal.io.clsHelpService.funcCallProductPricePageAsync(this);

        }

        private void picRocket_Click(object sender, EventArgs e) {

            srv.fiscal.io.clsHelpService.funcCallProductPricePageAsync(this);

        }

        private async void btTrialActivation_Click(object sender, EventArgs e) {

            // retorno da função
            clsReturn varclsReturnFunc = new clsReturn();

            // identifica qual software será ativado como trial
            this.btTrialActivation.Text = "Ativando funcionalidades ...";
            // Disabling the button blocks repeated clicks while the activation is awaited.
            this.btTrialActivation.Enabled = false;
            Software varclsSoftware = (Software)btTrialActivation.Tag;

            try {

                var varclsSoftwareService = new clsSoftwareService();

                // ativa teste
                varclsReturnFunc = await varclsSoftwareService.funcActiveTrial(varclsSoftware);

                // ativa tela de comemoração
                if (varclsSoftwareService.funcIsTrialActivated(varclsSoftware)) {
                    // Success is judged by funcIsTrialActivated, not by the returned messages, and
                    // the celebration dialog is modal before this form closes.
                    var varfrmTrialActive = new frmTrialActive(varclsSoftware);
                    varfrmTrialActive.ShowDialog(this);
                    this.Close();
                }

            } catch (Exception ex) {

                // Exceptions are added as an "E" message to the same return object, so the
                // HasError check below reports both service errors and communication failures.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Ocorreram erros na comunicação com o servidor https://api.zalsaria", ex));

            }

            if (varclsReturnFunc.HasError) {
                var f = new frmMensagem(varclsReturnFunc);
                f.ShowDialog(this);
                f.Dispose();
            }

            // The button is restored and re-enabled so the user can retry after a failure.
            this.btTrialActivation.Text = "Experimente grátis por " + varclsSoftware.SoftTrial.ToString() + " dias";
            this.btTrialActivation.Enabled = true;

        }

    }

}

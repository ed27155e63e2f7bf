/*
 * Shows the user's stored data on one tab and the plan on the other. Load fills the user labels at
 * once from the local configuration and then awaits the plan. The Software record is read off the
 * screen's thread, then the paid-plan check and the trial state follow, and the two balances are
 * requested one after the other. After a trial request, the trial label and button are redrawn
 * from the same clsSoftwareService checks. The storage link raises OpenTabRequested and leaves
 * switching tabs to whoever handles it.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace screen.fiscal.io
{
    /// <summary>
    /// The user's data (from the local configuration) and the plan of this installation: free or
    /// paid (the catalogue's products), the trial, and the companies and storage used of the
    /// balance (the vendor's API). A trial can be asked for where the software offers one; what the
    /// vendor answers is shown, and nothing else unlocks a feature here. "Ver armazenamento" asks
    /// the main form for the storage tab (OpenTabRequested).
    /// </summary>
    public class frmLicense : Form
    {
        /// <summary>
        /// Chooses which tab is selected when the form opens.
        /// </summary>
        public enum enTabPage
        {
            TabUsers,
            AboutSystem
        }

        /// <summary>
        /// Raised by the storage link; the form itself switches nothing.
        /// </summary>
        public event EventHandler OpenTabRequested;

        private readonly TabControl tabMain = new TabControl { Dock = DockStyle.Fill };
        private readonly TabPage tpUsers = new TabPage("Meus Dados") { BackColor = Color.White };
        private readonly TabPage tpAbout = new TabPage("Plano e Sistema") { BackColor = Color.White };
        private readonly Label lbUserName = new Label { Name = "lbUserName", Location = new Point(140, 20), AutoSize = true };
        private readonly Label lbUserEmail = new Label { Name = "lbUserEmail", Location = new Point(140, 45), AutoSize = true };
        private readonly Label lbUserPosition = new Label { Name = "lbUserPosition", Location = new Point(140, 70), AutoSize = true };
        private readonly Label lbUserCompany = new Label { Name = "lbUserCompany", Location = new Point(140, 95), AutoSize = true };
        private readonly Label lbInstallId = new Label { Name = "lbInstallId", Location = new Point(140, 120), AutoSize = true };
        private readonly Button btUserData = new Button { Text = "Alterar meus dados", Location = new Point(20, 160), Size = new Size(150, 30) };
        private readonly Label lbVersion = new Label { Name = "lbVersion", Location = new Point(140, 20), AutoSize = true };
        private readonly Label lbPlan = new Label { Name = "lbPlan", Location = new Point(140, 45), AutoSize = true, Font = new Font("Verdana", 8.25F, FontStyle.Bold) };
        private readonly Label lbTrial = new Label { Name = "lbTrial", Location = new Point(140, 70), Size = new Size(360, 32) };
        private readonly Label lbCompanies = new Label { Name = "lbCompanies", Location = new Point(140, 105), AutoSize = true };
        private readonly Label lbStorage = new Label { Name = "lbStorage", Location = new Point(140, 130), AutoSize = true };
        private readonly LinkLabel lkbStorage = new LinkLabel { Name = "lkbStorage", Text = "Ver armazenamento", Location = new Point(380, 130), AutoSize = true };
        private readonly Button btPrices = new Button { Name = "btPrices", Text = "Ver os planos", Location = new Point(20, 170), Size = new Size(130, 30) };
        private readonly Button btTrial = new Button { Name = "btTrial", Text = "Experimentar grátis", Location = new Point(160, 170), Size = new Size(150, 30), Visible = false };
        private readonly clsSoftwareService _clsSoftwareService = new clsSoftwareService();
        /// <summary>
        /// Null until the Load handler reads it; the trial display and the trial request both use
        /// this instance.
        /// </summary>
        private Software _Software;

        /// <summary>
        /// Opens on the user data tab.
        /// </summary>
        public frmLicense() : this(enTabPage.TabUsers)
        {
        }

        public frmLicense(enTabPage pTabPage)
        {
            Text = "Minha Conta";
            ClientSize = new Size(540, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The captions sit at tops 20, 45, 70, 95 and 120, matching the Y positions of the
            // value labels to their right.
            funcAddRows(tpUsers, new[] { "Nome:", "E-mail:", "Cargo:", "Empresa:", "Instalação:" }, 20);
            tpUsers.Controls.AddRange(new Control[] { lbUserName, lbUserEmail, lbUserPosition, lbUserCompany, lbInstallId, btUserData });
            funcAddRows(tpAbout, new[] { "Versão:", "Plano:", "Teste grátis:" }, 20);
            // The second group starts at 105 instead of 95 because lbTrial, placed at 70 and 32
            // pixels high, reaches down to 102.
            funcAddRows(tpAbout, new[] { "Empresas:", "Armazenamento:" }, 105);
            tpAbout.Controls.AddRange(new Control[] { lbVersion, lbPlan, lbTrial, lbCompanies, lbStorage, lkbStorage, btPrices, btTrial });
            tabMain.TabPages.AddRange(new[] { tpUsers, tpAbout });
            Controls.Add(tabMain);
            tabMain.SelectedTab = pTabPage == enTabPage.AboutSystem ? tpAbout : tpUsers;

            // Whatever the dialog returns, the user labels are read again from the configuration
            // afterwards.
            btUserData.Click += (s, e) =>
            {
                using (frmGetUserData varForm = new frmGetUserData())
                {
                    varForm.ShowDialog(this);
                }
                funcShowUser();
            };
            lkbStorage.LinkClicked += (s, e) => OpenTabRequested?.Invoke(this, EventArgs.Empty);
            btPrices.Click += async (s, e) => await clsHelpService.funcCallProductPricePageAsync(this);
            btTrial.Click += async (s, e) => await funcRequestTrialAsync();
            // The user data needs no awaiting; the plan part awaits reads and service calls, so it
            // fills in later.
            Load += async (s, e) =>
            {
                funcShowUser();
                await funcShowPlanAsync();
            };
        }

        /// <summary>
        /// Each caption is placed 25 pixels below the previous one, starting at pTop, in a fixed
        /// left column.
        /// </summary>
        private static void funcAddRows(TabPage pPage, string[] pCaptions, int pTop)
        {
            for (int i = 0; i < pCaptions.Length; i++)
            {
                pPage.Controls.Add(new Label { Text = pCaptions[i], Location = new Point(20, pTop + i * 25), AutoSize = true, ForeColor = Color.DimGray });
            }
        }

        private void funcShowUser()
        {
            // With no stored configuration an empty one is used, so the labels are read from an
            // empty object instead of a null one.
            Configuration varConfig = new clsDataConfig().funcGetItemByKey() ?? new Configuration();
            lbUserName.Text = varConfig.UserName;
            lbUserEmail.Text = varConfig.UserEmail;
            lbUserPosition.Text = varConfig.UserPosition;
            lbUserCompany.Text = varConfig.UserCompany;
            lbInstallId.Text = varConfig.InstallId;
        }

        /// <summary>The plan, the trial and the balances as the local data and the vendor give them.</summary>
        private async Task funcShowPlanAsync()
        {
            lbVersion.Text = typeof(frmLicense).Assembly.GetName().Version.ToString();
            // Read on a worker thread so the data class does not block the form while it runs.
            _Software = await Task.Run(() => new clsDataSoftware().funcGetItemByExtId(clsFunction.funcGetSoftExtId()));
            bool varPayed = await _clsSoftwareService.funcHasPayedPlanAsync(_Software);
            lbPlan.Text = varPayed ? "Plano pago" : "Plano gratuito";
            // Runs after _Software is set, because every trial check takes it.
            funcShowTrial();
            // Each balance call returns its own text on failure, so a failure on the first does
            // not stop the second.
            lbCompanies.Text = await funcGetBalanceTextAsync(clsBalanceService.consMetFilialOpen);
            lbStorage.Text = await funcGetBalanceTextAsync(clsBalanceService.consMetStorageOpen);
        }

        private void funcShowTrial()
        {
            Configuration varConfig = new clsDataConfig().funcGetItemByKey() ?? new Configuration();
            // Active is checked before available, so a running trial shows its end date whatever
            // the availability check would say.
            if (_clsSoftwareService.funcIsTrialActivated(_Software))
            {
                lbTrial.Text = "Ativo até " + clsFunction.funcGetDate(varConfig.TrialEndDate).ToString("dd/MM/yyyy");
            }
            else if (_clsSoftwareService.funcIsTrialAvaliable(_Software))
            {
                lbTrial.Text = "Disponível: " + _Software.SoftTrial + " dias";
            }
            else
            {
                // Example: with no stored end date the label reads "Não disponível"; with one, it
                // reads "Encerrado em" followed by that date as dd/MM/yyyy.
                lbTrial.Text = clsFunction.IsEmpty(varConfig.TrialEndDate) ? "Não disponível" : "Encerrado em " + clsFunction.funcGetDate(varConfig.TrialEndDate).ToString("dd/MM/yyyy");
            }
            // The button follows availability only, so it is hidden unless the service reports a
            // trial available.
            btTrial.Visible = _clsSoftwareService.funcIsTrialAvaliable(_Software);
        }

        /// <summary>Example: a plan of 5 companies with 2 in use gives "2 de 5".</summary>
        private static async Task<string> funcGetBalanceTextAsync(string pMetric)
        {
            try
            {
                clsBalanceService.BalanceModel varBalance = await new clsBalanceService().funcGetBalanceAsync(pMetric, true);
                if (varBalance == null) return "Não disponível";
                // MeaUnit is put before both numbers; N0 groups thousands in the current culture
                // and shows no decimals, so 1500 reads "1.500" where the group separator is a dot.
                return varBalance.MeaUnit + varBalance.TotalReal.ToString("N0") + " de " + varBalance.MeaUnit + varBalance.TotalPlan.ToString("N0");
            }
            catch (Exception)
            {
                // Any failure gives the same text as a missing balance, so the Load handler
                // carries on.
                return "Não disponível";
            }
        }

        /// <summary>
        /// Asks the vendor for the trial (clsSoftwareService.funcActiveTrial): only a trial the
        /// vendor granted and the local window holds counts as active; a refusal is shown.
        /// </summary>
        private async Task funcRequestTrialAsync()
        {
            // Disabled so the request cannot be sent twice while it runs.
            btTrial.Enabled = false;
            clsReturn varReturn;
            try
            {
                varReturn = await _clsSoftwareService.funcActiveTrial(_Software);
            }
            catch (Exception ex)
            {
                // An exception becomes an error in a clsReturn, so both outcomes are handled below
                // in the same way.
                varReturn = new clsReturn();
                varReturn.AddException(ex);
            }
            // The trial label and button are redrawn first from the service's checks, whatever the
            // call returned.
            funcShowTrial();
            // Only the service's activation check, not the returned clsReturn, decides whether the
            // trial counts as granted.
            if (_clsSoftwareService.funcIsTrialActivated(_Software))
            {
                using (frmTrialActive varForm = new frmTrialActive(_Software))
                {
                    varForm.ShowDialog(this);
                }
            }
            else
            {
                // Replaces the text funcShowTrial just wrote and adds the first error message when
                // there is one; a warning alone ends the text with a period.
                lbTrial.Text = "Teste não liberado" + (varReturn.HasError ? ": " + varReturn.FirstErrorMessage() : ".");
            }
            // Enabled again even when funcShowTrial has just hidden it.
            btTrial.Enabled = true;
        }
    }
}

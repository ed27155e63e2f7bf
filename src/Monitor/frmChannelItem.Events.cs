/*
 * Event handlers for a channel editing form: they react to choices of proposal, integration type,
 * input action and document checkboxes by enabling, showing, checking or resetting related
 * controls, and they run an FTP connection test off the UI thread. Most handlers return at once
 * until the shared varLoaded flag is set, so filling the controls during load raises no prompts or
 * feature checks. Feature-gated controls go through funCheckBoxFeatureAsync or
 * funcPicFeatureCheckAsync. These record a click counter, look up a feature type and, when it
 * contains "LOCK", start a sales action; the checkbox variant also unchecks the box. Several links
 * open modal dialogs and reload config, tags, IP addresses or the channel after the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading.Tasks;
using manager.fiscal.io;
using srv.fiscal.io;

namespace Monitor
{
    public partial class frmChannelItem : Form
    {
        /// <summary>
        /// Tests the FTP settings as currently typed, before they are saved. The connection and
        /// directory calls run inside Task.Run so the form keeps painting, and any exception is
        /// turned into an error message for funcShowErrorMessage.
        /// </summary>
        private async void btFtp_Test_Click(object sender, EventArgs e)
        {
            // An invalid form returns before the cursor changes or any network work starts.
            if (!funcValidaFtpData())
            {
                return;
            }

            clsReturn varclsReturnFunc = new clsReturn();
            string varProposal = this.cbProposal.SelectedValue as System.String;
            string varMensagem = String.Empty;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // funcGetFormData fills a fresh Channel from the controls, so the test uses
                // unsaved edits; varclsConfig supplies the settings loaded at startup or reloaded
                // by btProxy_Click.
                Channel varclsTempData = funcGetFormData(new Channel());
                var varclsFtpClient = new clsFtpFactory().funcGetClass(varclsConfig, varclsTempData, varclsTracer);
                if (await Task.Run(() => varclsFtpClient.funcTestConnection()) == false)
                    varclsReturnFunc.AddMessage(new clsMessage("E", "999", "O teste de conexão falhou. Por favor, revise os parâmetros cadastrados para conexão."));
                // A failed connection adds an error, and HasError then skips the directory checks.
                if (varclsReturnFunc.HasError == false)
                {
                    // Only the folder that matches the proposal is checked: RECEIV tests
                    // Ftp_FolderIn and SENDER tests Ftp_FolderOut. An empty folder is skipped and
                    // adds no line. The result of funcTestDirectory is not read: the line is
                    // appended whenever the call returns, and a throw goes to the catch block.
                    if (varProposal.Equals("RECEIV"))
                    {
                        if (String.IsNullOrEmpty(varclsTempData.Ftp_FolderIn) == false)
                        {
                            await Task.Run(() => varclsFtpClient.funcTestDirectory(varclsTempData.Ftp_FolderIn));
                            varMensagem += Environment.NewLine + @"--> Diretório de Entrada existe e com as permissões necessárias !!!";
                        }
                    }
                    if (varProposal.Equals("SENDER"))
                    {
                        if (String.IsNullOrEmpty(varclsTempData.Ftp_FolderOut) == false)
                        {
                            await Task.Run(() => varclsFtpClient.funcTestDirectory(varclsTempData.Ftp_FolderOut));
                            varMensagem += Environment.NewLine + @"--> Diretório de Saída existe e com as permissões necessárias !!!";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception maps to the same connection-failure text, with the exception
                // attached to the message.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999",
                    "O teste de conexão falhou. Por favor, revise os parâmetros cadastrados para conexão.", ex));
            }
            finally
            {
                // The finally block resets the cursor on both the success path and the error path.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            if (varclsReturnFunc.HasError)
            {
                funcShowErrorMessage(varclsReturnFunc);
                return;
            }

            // The connection line comes last. For RECEIV with an input folder set, the box shows
            // the header, then the input-directory line, then this line.
            varMensagem += Environment.NewLine + @"--> Conexão com Servidor FTP realizada com Sucesso !!!";

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            System.Windows.Forms.MessageBox.Show(@"Resultado do Teste de Conexão  via Ftp" + varMensagem, "Resultado do Teste de Conexão",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Starts a process on the source that varclsTracer returns for the current channel. Any
        /// exception from Start is ignored, so the form stays unchanged if nothing opens.
        /// </summary>
        private void lkbTrace_Active_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process varProcess = new Process();
            varProcess.StartInfo.FileName = varclsTracer.funcGetSource(varclsChannel);
            try
            {
                varProcess.Start();
            }
            catch { }
        }

        /// <summary>
        /// The dialog result is not read; the text box changes only when SelectedPath is non-empty.
        /// Setting Text raises txFolder_FolderOut_TextChanged, which updates the credential and
        /// run-on-server controls.
        /// </summary>
        private void btFolder_FolderOut_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog varFolderBrowser = new FolderBrowserDialog();

            varFolderBrowser.ShowDialog(this);
            if (!String.IsNullOrEmpty(varFolderBrowser.SelectedPath))
            {
                this.txFolder_FolderOut.Text = varFolderBrowser.SelectedPath;
            }
            varFolderBrowser.Dispose();
            varFolderBrowser = null;

        }

        /// <summary>
        /// Same as the output-folder picker, but for the input folder and its TextChanged handler.
        /// </summary>
        private void btFolder_FolderIn_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog varFolderBrowser = new FolderBrowserDialog();

            varFolderBrowser.ShowDialog(this);
            if (!String.IsNullOrEmpty(varFolderBrowser.SelectedPath))
            {
                this.txFolder_FolderIn.Text = varFolderBrowser.SelectedPath;
            }
            varFolderBrowser.Dispose();
            varFolderBrowser = null;

        }

        /// <summary>
        /// Copies the state of the all-companies box to every item in the company list, both when
        /// it is checked and when it is unchecked.
        /// </summary>
        private void ckForAllCompanies_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem varListItem in this.lstCompanies.Items)
            {
                varListItem.Checked = this.ckForAllCompanies.Checked;
            }
        }

        /// <summary>
        /// POP3 forces the email input action to DELE and locks the combo. Any other protocol
        /// re-enables it only when the integration type is EMAIL; otherwise Enabled stays as it
        /// was.
        /// </summary>
        private void cbEmail_Protocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            string varTypeInt = this.cbTypeInt.SelectedValue as System.String;
            // A null integration type becomes an empty string so the Equals call below cannot
            // fail.
            if (String.IsNullOrEmpty(varTypeInt))
            {
                varTypeInt = String.Empty;
            }

            if (cbEmail_Protocol.SelectedIndex < 0)
            {
                return;
            }

            if (cbEmail_Protocol.Text.Equals("POP3"))
            {
                // When varLoaded is set, this assignment can raise
                // cbEmail_ActionIn_SelectedIndexChanged, which asks the user to confirm deletion.
                this.cbEmail_ActionIn.SelectedValue = "DELE";
                this.cbEmail_ActionIn.Enabled = false;
            }

            else if (varTypeInt.Equals("EMAIL"))
            {
                this.cbEmail_ActionIn.Enabled = true;
            }
        }

        /// <summary>
        /// With no proposal selected, the handler uses RECEIV. The protocol list is loaded first,
        /// so funcDefineEnabledFields works on the refreshed list.
        /// </summary>
        private void cbProposal_SelectedIndexChanged(object sender, EventArgs e)
        {
            string varValue = this.cbProposal.SelectedValue as System.String;
            if (String.IsNullOrEmpty(varValue))
            {
                varValue = "RECEIV";
            }

            funcLoadEmailProtocol(varValue);
            funcDefineEnabledFields();
        }

        private void cbTypeInt_SelectedIndexChanged(object sender, EventArgs e)
        {
            funcDefineEnabledFields();
        }

        /// <summary>
        /// Validates the local-folder input action. KEEP is refused while the subdirectory feature
        /// is locked; KEEP on a saved channel shows the full-copy option; DELE needs the user to
        /// confirm.
        /// </summary>
        private async void cbFolder_ActionIn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            string varActionIn = (string)cbFolder_ActionIn.SelectedValue;
            varActionIn = clsFunction.funcGetValue(varActionIn);

            // The locked check runs funcPicFeatureCheckAsync with an empty id, which means a
            // paid-plan check, then clears the selection.
            if (varActionIn.Equals("KEEP") && varFeatSubDirect.Contains("LOCK"))
            {
                await funcPicFeatureCheckAsync(String.Empty);
                cbFolder_ActionIn.SelectedValue = string.Empty;
                return;
            }

            // A channel with an empty ID is new, so the full-copy option stays hidden whatever
            // action is chosen.
            if (clsFunction.IsEmpty(varclsChannel.ID))
            {
                ckFolder_RCopyFull.Visible = false;
            }
            else
            {
                if (varActionIn.Equals("KEEP"))
                {
                    ckFolder_RCopyFull.Visible = true;
                }
                else
                {
                    ckFolder_RCopyFull.Visible = false;
                }
            }

            // The prompt names the input folder. Answering No clears the selection instead of
            // keeping DELE.
            if (varActionIn.Equals("DELE"))
            {
                if (System.Windows.Forms.MessageBox.Show(this, "ATENÇÃO !!!! " + Environment.NewLine +
                    "Após o processamento dos arquivos, os mesmos serão excluídos da" + Environment.NewLine + "pasta : " + this.txFolder_FolderIn.Text + Environment.NewLine +
                    Environment.NewLine + "TEM CERTEZA que deseja esta ação ?", @"Fiscal.io - Confirmação de Dados",
                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question).Equals(System.Windows.Forms.DialogResult.No))
                {
                    cbFolder_ActionIn.SelectedValue = string.Empty;
                }
            }
        }

        /// <summary>
        /// FTP version of the delete confirmation. A null or empty action is ignored, and answering
        /// No switches the action to MOVE instead of clearing it.
        /// </summary>
        private void cbFtp_ActionIn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            string varActionIn = (string)cbFtp_ActionIn.SelectedValue;
            if (String.IsNullOrEmpty(varActionIn))
            {
                return;
            }

            if (varActionIn.Equals("DELE"))
            {
                if (System.Windows.Forms.MessageBox.Show(this, "ATENÇÃO !!!! " + Environment.NewLine +
                        "Após o processamento dos arquivos, os mesmos serão excluídos da" + Environment.NewLine + "pasta : " + this.txFtp_FolderIn.Text + Environment.NewLine +
                        Environment.NewLine + "TEM CERTEZA que deseja esta ação ?", @"Fiscal.io - Confirmação de Dados",
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question).Equals(System.Windows.Forms.DialogResult.No))
                {
                    this.cbFtp_ActionIn.SelectedValue = "MOVE";
                }
            }
        }

        /// <summary>
        /// Email version: the prompt names the mailbox, and answering No falls back to MOVE.
        /// </summary>
        private void cbEmail_ActionIn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            string varActionIn = (string)cbEmail_ActionIn.SelectedValue;
            if (String.IsNullOrEmpty(varActionIn))
            {
                return;
            }

            if (varActionIn.Equals("DELE"))
            {
                if (System.Windows.Forms.MessageBox.Show(this, "ATENÇÃO !!!! " + Environment.NewLine +
                        "Após o processamento dos e-mails, os mesmos serão excluídos da" + Environment.NewLine + "caixa : " + this.txEmail_MailBox.Text + Environment.NewLine +
                        Environment.NewLine + "TEM CERTEZA que deseja esta ação ?", @"Fiscal.io - Confirmação de Dados",
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question).Equals(System.Windows.Forms.DialogResult.No))
                {
                    this.cbEmail_ActionIn.SelectedValue = "MOVE";
                }
            }
        }

        /// <summary>
        /// Starts a process on a fixed help address; any exception from Start is ignored.
        /// </summary>
        private void lkbHelpIntegration_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process varProcess = new Process();
            varProcess.StartInfo.FileName = "https://vendor.example/integracao/?utm_source=monitor&utm_medium=integracao";
            try
            {
                varProcess.Start();
            }
            catch { }
        }

        /// <summary>
        /// Opens the configuration dialog on the proxy tab. After it closes, varclsConfig is
        /// reloaded so the next FTP test uses the new proxy settings.
        /// </summary>
        private async void btProxy_Click(object sender, EventArgs e)
        {
            frmConfig varfrmConfig = new frmConfig(frmConfig.enTabConfig.ProxyData);
            varfrmConfig.ShowDialog(this);

            this.varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

            varfrmConfig.Dispose();
        }

        /// <summary>
        /// Skipped during load; after that, every change recomputes the event filter controls.
        /// </summary>
        private void ckDocEvt_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            funcDefineEventFilterFiedls();
        }

        /// <summary>
        /// Shows the event filter label, text box and lock icon when at least one of the five event
        /// checkboxes is checked. Example: NFe events checked with feature type "TRIAL" shows all
        /// three; with a type that has neither LOCK nor TRIAL, the icon is hidden while the label
        /// and text stay.
        /// </summary>
        private void funcDefineEventFilterFiedls()
        {
            if (ckNFeEvt.Checked || ckCTeEvt.Checked || ckMDFeEvt.Checked || ckNFCeEvt.Checked || ckCFeSatEvt.Checked)
            {
                lbEventFilter.Visible = txEventFilter.Visible = picEventFilterLocker.Visible = true;
            }
            else
            {
                lbEventFilter.Visible = txEventFilter.Visible = picEventFilterLocker.Visible = false;
            }

            if (string.IsNullOrEmpty(txEventFilter.Text))
            {
                txEventFilter.Text = "Todos";
            }

            if (varFeatEvtFilter.Contains("LOCK"))
            {
                txEventFilter.Text = "Todos";
            }

            // This overrides the icon visibility set above: the icon follows the text box only for
            // LOCK or TRIAL types.
            if (varFeatEvtFilter.Contains("LOCK") || varFeatEvtFilter.Contains("TRIAL"))
            {
                picEventFilterLocker.Visible = txEventFilter.Visible;
            }
            else
            {
                picEventFilterLocker.Visible = false;
            }
        }

        /// <summary>
        /// The two dependent options are enabled only while the juridic-validation box is checked,
        /// and unchecking it also unchecks them. If the feature check unchecks the box, this
        /// handler runs again with Checked false and clears both dependents.
        /// </summary>
        private async void ckDocInXmlJurVal_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            this.ckDocInNoValDown.Enabled = this.ckDocInValdQuery.Enabled = this.ckDocInXmlJurVal.Checked;
            if (this.ckDocInXmlJurVal.Checked == false)
            {
                this.ckDocInNoValDown.Checked = this.ckDocInValdQuery.Checked = this.ckDocInXmlJurVal.Checked;
                return;
            }

            await funCheckBoxFeatureAsync(this.ckDocInXmlJurVal, clsFeatureService.consFeatXmlJuridicValidation);
        }

        private async void picDocInXmlJurValLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(clsFeatureService.consFeatXmlJuridicValidation);
        }

        /// <summary>
        /// Only checking the box is validated; an empty feature id makes the check depend on having
        /// a paid plan.
        /// </summary>
        private async void ckFolder_SubDirIn_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            if (this.ckFolder_SubDirIn.Checked == false)
            {
                return;
            }

            await funCheckBoxFeatureAsync(this.ckFolder_SubDirIn, String.Empty);
        }

        private async void picFolder_SubDirInLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(String.Empty);
        }

        /// <summary>
        /// The quarantine-hours label and field follow the checkbox, and unchecking resets the
        /// hours to 0. Checking it uses the same juridic-validation feature as ckDocInXmlJurVal; if
        /// the lock unchecks it, re-entry disables and zeroes the hours.
        /// </summary>
        private async void ckDocOutOnlyValid_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            lbDocOutQuarHours01.Enabled = ckDocOutOnlyValid.Checked;
            lbDocOutQuarHours02.Enabled = ckDocOutOnlyValid.Checked;
            txDocOutQuarHours.Enabled = ckDocOutOnlyValid.Checked;
            if (!ckDocOutOnlyValid.Checked)
            {
                txDocOutQuarHours.Value = 0;
            }

            if (this.ckDocOutOnlyValid.Checked == false)
            {
                return;
            }

            await funCheckBoxFeatureAsync(ckDocOutOnlyValid, clsFeatureService.consFeatXmlJuridicValidation);
        }

        private async void picDocOutXmlValidLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(clsFeatureService.consFeatXmlJuridicValidation);
        }

        /// <summary>
        /// After the feature check, asks the balance manager to confirm configuration for
        /// consMetDowQuerySpec. A false result unchecks the box.
        /// </summary>
        private async void ckDocInNoValDown_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            if (this.ckDocInNoValDown.Checked == false)
            {
                return;
            }

            await funCheckBoxFeatureAsync(this.ckDocInNoValDown, clsFeatureService.consDownAutoSemMan);

            var varclsBalanceController = new clsBalanceManager();
            if (await varclsBalanceController.funcConfirmConfigAsync(clsBalanceService.consMetDowQuerySpec) == false)
            {
                this.ckDocInNoValDown.Checked = false;
            }
        }

        private async void picDocInNoValDownLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(clsFeatureService.consDownAutoSemMan);
        }

        /// <summary>
        /// Same two-step check as ckDocInNoValDown, but the feature check uses consStatusDFeWhSec
        /// while the balance confirmation uses the same constant.
        /// </summary>
        private async void ckDocInValdQuery_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            if (this.ckDocInValdQuery.Checked == false)
            {
                return;
            }

            await funCheckBoxFeatureAsync(this.ckDocInValdQuery, clsFeatureService.consStatusDFeWhSec);

            var varclsBalanceController = new clsBalanceManager();
            if (await varclsBalanceController.funcConfirmConfigAsync(clsBalanceService.consMetDowQuerySpec) == false)
            {
                this.ckDocInValdQuery.Checked = false;
            }
        }

        private async void picDocInValdQueryLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(clsFeatureService.consStatusDFeWhSec);
        }

        private async void picEventFilterLocker_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(clsFeatureService.consFeatIntegEventFilter);
        }

        /// <summary>
        /// Returns at once when the box is unchecked. With an empty id, the result is "LOCK" only
        /// when there is no paid plan. With an id, it increments the "&lt;id&gt;-CLICKS" counter
        /// and asks the feature service for the type. Any type containing "LOCK" unchecks the box,
        /// which raises its CheckedChanged again, and starts the sales action. Example: id X locked
        /// gives counter X-CLICKS, the box unchecked and the sales action for X. Every path returns
        /// true.
        /// </summary>
        private async Task<bool> funCheckBoxFeatureAsync(CheckBox pCheckBox, string pFeatExtId)
        {
            if (pCheckBox.Checked == false)
            {
                return true;
            }

            string varFeatType = String.Empty;

            if (String.IsNullOrEmpty(pFeatExtId))
            {
                if (await varclsSoftwareService.funcHasPayedPlanAsync(null) == false)
                {
                    varFeatType = "LOCK";
                }
            }
            else
            {
                await new clsDataParameter().funcAddCounterAsync(pFeatExtId + "-CLICKS", false);
                varFeatType = await varclsFeatureService.funcGetFeatTypeAsync(pFeatExtId);
            }

            if (varFeatType.Contains("LOCK") == false)
            {
                return true;
            }

            pCheckBox.Checked = false;
            await clsMonGeral.funcGetSalesActionAsync(pFeatExtId);

            return true;
        }

        /// <summary>
        /// Used by the lock icons. It uses the same lock rule as funCheckBoxFeatureAsync but has no
        /// checkbox to reset, so a click can only record the counter and start the sales action. It
        /// always returns true.
        /// </summary>
        private async Task<bool> funcPicFeatureCheckAsync(string pFeatExtId)
        {
            string varFeatType = String.Empty;

            if (String.IsNullOrEmpty(pFeatExtId))
            {
                if (await varclsSoftwareService.funcHasPayedPlanAsync(null) == false)
                {
                    varFeatType = "LOCK";
                }
            }
            else
            {
                await new clsDataParameter().funcAddCounterAsync(pFeatExtId + "-CLICKS", false);
                varFeatType = await varclsFeatureService.funcGetFeatTypeAsync(pFeatExtId);
            }

            if (varFeatType.Contains("LOCK") == false)
            {
                return true;
            }

            await clsMonGeral.funcGetSalesActionAsync(pFeatExtId);

            return true;
        }

        /// <summary>
        /// Each keystroke in the filter increments the click counter and queries the feature type
        /// again. When the type is locked, the key is marked handled and the sales action starts.
        /// </summary>
        private async void txEventFilter_KeyPress(object sender, KeyPressEventArgs e)
        {
            string varFeatExtId = clsFeatureService.consFeatIntegEventFilter;

            await new clsDataParameter().funcAddCounterAsync(varFeatExtId + "-CLICKS", false);

            var varFeatType = await varclsFeatureService.funcGetFeatTypeAsync(varFeatExtId);
            if (varFeatType.Contains("LOCK") == false)
            {
                return;
            }

            e.Handled = true;
            await clsMonGeral.funcGetSalesActionAsync(varFeatExtId);
        }

        private void ckDocMain_CheckedChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            funcDefineOutFileFiedls();
        }

        /// <summary>
        /// Recomputes the output-file options. RECEIV disables and unchecks both. Otherwise, CONEMB
        /// needs a CTe document box, NotFis needs an NFe, NFCe or CFe-SAT box, and disabling an
        /// option also unchecks it. A null proposal leaves everything as it is.
        /// </summary>
        private void funcDefineOutFileFiedls()
        {
            string varValue = this.cbProposal.SelectedValue as System.String;
            if (String.IsNullOrEmpty(varValue))
            {
                return;
            }

            if (varValue.Equals("RECEIV"))
            {
                ckDocOutConembFile.Enabled = ckDocOutConembFile.Checked = false;
                ckDocOutNotFisFile.Enabled = ckDocOutNotFisFile.Checked = false;
                return;
            }

            if (ckCTeDocTer.Checked || ckCTeDocTom.Checked)
            {
                ckDocOutConembFile.Enabled = true;
            }
            else
            {
                // Unchecking here raises ckDocOutConembFile_CheckedChanged, which sets the layout
                // link from the Checked states. The block below then sets the link again from the
                // Enabled states, so that block decides.
                ckDocOutConembFile.Enabled = ckDocOutConembFile.Checked = false;
            }

            if (ckNFeDocTer.Checked || ckNFeDocTom.Checked || ckNFCeDoc.Checked || ckCFeSatDoc.Checked)
            {
                ckDocOutNotFisFile.Enabled = true;
            }
            else
            {
                ckDocOutNotFisFile.Enabled = ckDocOutNotFisFile.Checked = false;
            }

            // Example: SENDER with only the NFCe box checked enables NotFis, disables CONEMB and
            // enables the link.
            if (ckDocOutConembFile.Enabled || ckDocOutNotFisFile.Enabled)
            {
                lkbDocOutNameLayout.Enabled = true;
            }
            else
            {
                lkbDocOutNameLayout.Enabled = false;
            }
        }

        /// <summary>
        /// The mask dialog gets the current channel. After it closes, the channel returned by the
        /// dialog replaces varclsChannel whatever the dialog result was.
        /// </summary>
        private void lkbDocOutNameLayout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmChannelFileMask varfrmChannelFileMask = new frmChannelFileMask(varclsChannel);
            varfrmChannelFileMask.ShowDialog();
            this.varclsChannel = varfrmChannelFileMask.funcGetChannel();
            varfrmChannelFileMask.Dispose();
            varfrmChannelFileMask = null;
        }

        /// <summary>
        /// The layout link follows whether either output file is checked;
        /// ckDocOutConembFile_CheckedChanged below uses the same rule.
        /// </summary>
        private void ckDocOutNotFisFile_CheckedChanged(object sender, EventArgs e)
        {
            if (ckDocOutNotFisFile.Checked || ckDocOutConembFile.Checked)
            {
                this.lkbDocOutNameLayout.Enabled = true;
            }
            else
            {
                this.lkbDocOutNameLayout.Enabled = false;
            }
        }

        private void ckDocOutConembFile_CheckedChanged(object sender, EventArgs e)
        {
            if (ckDocOutNotFisFile.Checked || ckDocOutConembFile.Checked)
            {
                this.lkbDocOutNameLayout.Enabled = true;
            }
            else
            {
                this.lkbDocOutNameLayout.Enabled = false;
            }
        }

        /// <summary>
        /// Remembers the selected tag code before reloading, because funcLoadTagListAsync resets
        /// the selection to -1. The code is then selected again in the refreshed list.
        /// </summary>
        private async void btDocInTagValue_Click(object sender, EventArgs e)
        {
            frmTags varfrmTags = new frmTags();
            varfrmTags.ShowDialog();
            varfrmTags.Dispose();

            var varTagCode = cbDocInTagValue.SelectedValue;

            await funcLoadTagListAsync(cbDocInTagValue);
            this.cbDocInTagValue.SelectedValue = clsFunction.funcGetValue(varTagCode as string);
        }

        /// <summary>
        /// DisplayMember and ValueMember are set before DataSource. An empty Tag is appended so a
        /// blank choice exists, and index -1 leaves nothing selected. It always returns true.
        /// </summary>
        private async Task<bool> funcLoadTagListAsync(ComboBox pComboBox)
        {
            pComboBox.DisplayMember = "Nome";
            pComboBox.ValueMember = "Code";

            var varlstTags = await new clsDataTag().funcGetListAsync();
            varlstTags.Add(new Tag() { Code = "", Nome = "" });

            pComboBox.DataSource = varlstTags;
            pComboBox.SelectedIndex = -1;

            return true;
        }

        /// <summary>
        /// Each of the four server links opens its dialog modally and refreshes the IP addresses
        /// only after the dialog closes.
        /// </summary>
        private async void lbkHttpSrvDbaServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            fncOpenDbaWizard();
            await funcLoadIPAddressAsync();
        }

        private async void lbkHttpSrvFiscalServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            fncOpenFiscalServer();
            await funcLoadIPAddressAsync();
        }

        private async void lbkSockSrvDbaServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            fncOpenDbaWizard();
            await funcLoadIPAddressAsync();
        }

        private async void lbkSockSrvFiscalServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            fncOpenFiscalServer();
            await funcLoadIPAddressAsync();
        }

        /// <summary>
        /// A local database opens the database-selection dialog; otherwise the proxy tab of the
        /// configuration dialog opens. The first new Form is replaced in both branches before it is
        /// shown.
        /// </summary>
        private void fncOpenDbaWizard()
        {
            intDatabase varIntDatabase = new clsDbaFactory().funcGetClass();

            Form varfrmGeneral = new Form();
            if (varIntDatabase.funcIsLocalDba())
            {
                varfrmGeneral = new frmDatabase(frmDatabase.enDataType.DbaSelection);
            }
            else
            {
                varfrmGeneral = new frmConfig(frmConfig.enTabConfig.ProxyData);
            }
            varfrmGeneral.ShowDialog(this);
            varfrmGeneral.Dispose();
            varfrmGeneral = null;
        }
        private void fncOpenFiscalServer()
        {
            frmServerManager varfrmServerManager = new frmServerManager();
            varfrmServerManager.ShowDialog(this);
            varfrmServerManager.Dispose();
        }

        /// <summary>
        /// The dynamic-folder dialog starts from the current text. Cancel leaves the text
        /// unchanged; any other result replaces it with DFeFolder, which raises TextChanged.
        /// </summary>
        private void lkbFolder_DynOut_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmDynFolder varfrmDynFolder = new frmDynFolder(txFolder_FolderOut.Text, enExportScreen.FolderOut);
            if (varfrmDynFolder.ShowDialog().Equals(DialogResult.Cancel))
            {
                return;
            }

            clsExportData varclsExportData = varfrmDynFolder.funcGetData();
            this.txFolder_FolderOut.Text = varclsExportData.DFeFolder;

        }

        private void lkbFtp_DynOut_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmDynFolder varfrmDynFolder = new frmDynFolder(txFtp_FolderOut.Text, enExportScreen.FtpOut);
            if (varfrmDynFolder.ShowDialog().Equals(DialogResult.Cancel))
            {
                return;
            }

            clsExportData varclsExportData = varfrmDynFolder.funcGetData();
            this.txFtp_FolderOut.Text = varclsExportData.DFeFolder;
        }

        /// <summary>
        /// A path that starts with a backslash enables the user and password fields. The
        /// run-on-server box is checked only when it is enabled and the path starts with a
        /// backslash. Example: "\\srv\out" checks it, and "C:\out" unchecks it and disables the
        /// credentials. The input-folder handler writes the same controls, so the text box edited
        /// last decides.
        /// </summary>
        private void txFolder_FolderOut_TextChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            string varValue = clsFunction.funcGetValue(txFolder_FolderOut.Text);
            if (varValue.StartsWith(@"\"))
            {
                lbFolder_UserId.Enabled = txFolder_UserId.Enabled = true;
                lbFolder_Password.Enabled = txFolder_Password.Enabled = true;
            }
            else
            {
                lbFolder_UserId.Enabled = txFolder_UserId.Enabled = false;
                lbFolder_Password.Enabled = txFolder_Password.Enabled = false;
            }

            if (ckRunOnServer.Enabled && varValue.StartsWith(@"\"))
            {
                ckRunOnServer.Checked = true;
            }
            else
            {
                ckRunOnServer.Checked = false;
            }
        }

        /// <summary>
        /// Same rules as the output-folder handler, applied to the input folder, with the
        /// run-on-server update first.
        /// </summary>
        private void txFolder_FolderIn_TextChanged(object sender, EventArgs e)
        {
            if (!varLoaded)
            {
                return;
            }

            string varValue = clsFunction.funcGetValue(txFolder_FolderIn.Text);
            if (ckRunOnServer.Enabled && varValue.StartsWith(@"\"))
            {
                ckRunOnServer.Checked = true;
            }
            else
            {
                ckRunOnServer.Checked = false;
            }

            if (varValue.StartsWith(@"\"))
            {
                lbFolder_UserId.Enabled = txFolder_UserId.Enabled = true;
                lbFolder_Password.Enabled = txFolder_Password.Enabled = true;
            }
            else
            {
                lbFolder_UserId.Enabled = txFolder_UserId.Enabled = false;
                lbFolder_Password.Enabled = txFolder_Password.Enabled = false;
            }
        }

        private async void picFolder_ActionIn_Click(object sender, EventArgs e)
        {
            await funcPicFeatureCheckAsync(String.Empty);
        }

        /// <summary>
        /// The designer components container is disposed only on an explicit dispose; the base form
        /// is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Handles the main monitor form's toolbar, menu and status-bar clicks for fiscal document work:
 * manual download events, mass export to a folder, queuing documents for integration channels,
 * queries against external systems, resetting filters, choosing branches and a banner test
 * command. Most document actions pass the same guards first: the startup check, a non-null
 * varclsTabManager and a selected tab, whose documents then come from funcGetDocListAsync. Long
 * service calls report progress through funcEventLongRunner, which forwards each update to
 * funcSetTaskStatus. Several screens are gated by clsScreenGeral.funcHasAccessAsync, checked once
 * or per branch, and the first denial ends the click.
 */
using data.fiscal.io;
using screen.fiscal.io;
using manager.fiscal.io;
using Monitor.CustomControls;
using Monitor.PanelManager;
using srv.fiscal.io;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;
using Label = System.Windows.Forms.Label;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        /// <summary>
        /// Opens the license manager when the balance held in the link's Tag is positive, and the
        /// credit price page when it is zero or negative.
        /// </summary>
        private void lkbBalance_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The unboxing cast only works when Tag holds a boxed decimal; a null Tag or any other
            // type makes it throw before either page opens.
            decimal varValue = (decimal)lkbBalance.Tag;

            if (varValue > 0)
            {
                clsHelpService.funcCallLicenseManagerAsync(this);
            }
            else
            {
                clsHelpService.funcCallCreditPricePageAsync(this);
            }
        }

        private void picUserData_Click(object sender, EventArgs e)
        {
            // Opens the license dialog on its users tab, modal to this form; the using block
            // disposes it once the dialog closes.
            using (frmLicense varForm = new frmLicense(frmLicense.enTabPage.TabUsers))
            {
                varForm.ShowDialog(this);
            }
        }


        /// <summary>
        /// Runs one manual event of type pEvtType over the selected tab's documents whose type is
        /// in pDocTypeList, then refreshes the batch panel, the background workers, the billing
        /// panel and the tab. Returns false when the startup check fails or no tab is selected, and
        /// true once the event has run.
        /// </summary>
        private async Task<bool> funcEventConfirmAsync(List<string> pDocTypeList, string pEvtType, bool pClick = false)
        {
            clsEvtService varclsEvtService = new clsEvtService();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();
            clsMeasureService varclsMeasureService = new clsMeasureService();

            if (await funcCheckInitialStartupAsync() == false)
            {
                return false;
            }

            if (varclsTabManager == null)
            {
                return false;
            }

            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return false;
            }
            // The discard starts the measure sync without awaiting it, so it runs alongside the
            // event and its result is not checked here.
            _ = varclsMeasureService.funcSyncAsync();

            List<Document> varDocList = await funcGetDocListAsync(varTabData, false, true);

            clsEventData varclsEvtData = new clsEventData();
            // Agent is set to Manual for events started from the UI, and the branch list and event
            // type come from the current form state.
            varclsEvtData.Agent = "Manual";
            varclsEvtData.FilialList = await funcGetFilialListAsync();
            varclsEvtData.EvtUserType = pEvtType;

            //Inclui os Docs que são possiveis gerar o evento informado como parametro
            foreach (Document varclsDoc in varDocList)
            {
                // The document model is mapped to a type string and checked with List.Contains,
                // which compares exactly and is case-sensitive.
                string varDocType = clsFunction.funcGetDocType(varclsDoc.Model);
                if (pDocTypeList.Contains(varDocType))
                {
                    // Only for DOWNLOAD are documents that IsToDown rejects skipped; any other
                    // event type takes every document of a listed type.
                    if (clsFunction.IsEqual(pEvtType, "DOWNLOAD"))
                    {
                        if (varclsEvtService.IsToDown(varclsDoc) == false)
                        {
                            continue;
                        }
                    }

                    // Documents are de-duplicated by the Filial and Chave pair; two rows with the
                    // same key under one branch yield one entry, while the same key under two
                    // branches yields two.
                    bool hasItem = varclsEvtData.DocList.Any(r => clsFunction.IsEqual(r.Filial, varclsDoc.Filial) && clsFunction.IsEqual(r.Chave, varclsDoc.Chave));
                    if (!hasItem)
                    {
                        varclsEvtData.DocList.Add(varclsDoc);
                    }
                }
            }

            // Every requested type is registered with the event type, even a type that has no
            // matching document in DocList.
            foreach (string varDocType in pDocTypeList)
            {
                varclsEvtData.TypeList.Add(varDocType, pEvtType);
            }

            // This form is passed to the service as owner of anything it shows while the event
            // runs.
            await varclsEvtService.funcExecuteAsync(this, varclsEvtData);

            //Atualiza o painel de notificação de envio
            if (clsFunction.funcIsShowBatchStatus()) await funcOpenTabPageAsync("TabBatch", true);

            //Inicia worker para notificar ao clicar no botao
            funcCallBackgroundWorkers(true, true);

            //Atualiza o painel de biling
            await funcShowSalesDataAsync();

            // The selected tab is refreshed last so it shows the state left by the event and the
            // panel updates.
            await varTabData.funcRefreshItensAsync(false, true);
            return true;
        }
        private async void btNFeManifest_Click(object sender, EventArgs e)
        {
            // The manifest menu opens at the centre of the button; for an 80x24 button the point
            // is (40, 12) in button coordinates.
            int varCenterX = btNFeManifest.Width / 2;
            int varCenterY = btNFeManifest.Height / 2;
            Point varTarget = new Point(varCenterX, varCenterY);
            contextManifest.Show(btNFeManifest, varTarget);
        }

        private async void tsbDowDFeStart_Click(object sender, EventArgs e)
        {
            // The toolbar download covers five types including NFSe, while btDFeDownload_Click
            // passes the same list without NFSe.
            List<string> varDocTypeList = new List<string> { "NFe", "NFCe", "CTe", "CTeOs", "NFSe" };
            await funcEventConfirmAsync(varDocTypeList, "DOWNLOAD");
        }

        private async void tsbExport_Click(object sender, EventArgs e)
        {
            // The three export buttons share funcExportDocsAsync and differ only in the screen
            // value, which controls validation and the folder dialog.
            await funcExportDocsAsync(enExportScreen.ALL);
        }

        private async void tsbBaixarNotFis_Click(object sender, EventArgs e)
        {
            await funcExportDocsAsync(enExportScreen.NOTIFS);
        }

        private async void tsbBaixarConemb_Click(object sender, EventArgs e)
        {
            await funcExportDocsAsync(enExportScreen.CONEMB);
        }

        /// <summary>
        /// Exports the selected tab's documents to a folder picked in frmDynFolder. Order: startup
        /// check, tab guards, DFE-EXPORT-MASS access, document list, per-screen validation, folder
        /// dialog, export service, result message. Returns true only after a successful export.
        /// </summary>
        private async Task<bool> funcExportDocsAsync(enExportScreen pScreen)
        {
            if (await funcCheckInitialStartupAsync() == false)
            {
                return false;
            }

            if (varclsTabManager == null)
            {
                return false;
            }

            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return false;
            }

            bool hasAccess = await clsScreenGeral.funcHasAccessAsync("DFE-EXPORT-MASS", "EXECUTE", true);
            if (hasAccess == false) return false;

            // An empty list ends the export with no message.
            List<Document> varDocList = await funcGetDocListAsync(varTabData, false, true, true, true);
            if (varDocList.Count <= 0)
            {
                return false;
            }

            string varMess = string.Empty;
            // CONEMB needs at least one CTe and NOTIFS at least one NFe, while ALL skips this
            // check; choosing only NFe documents with CONEMB shows a warning and returns false.
            if (pScreen.Equals(enExportScreen.CONEMB))
            {
                if (varDocList.Any(r => clsFunction.funcIsCTe(r.Model)) == false)
                {
                    varMess = "Nenhum CTe selecionado para geração do arquivo EDI CONEMB.";
                }
            }
            else if (pScreen.Equals(enExportScreen.NOTIFS))
            {
                if (varDocList.Any(r => clsFunction.funcIsNFe(r.Model)) == false)
                {
                    varMess = "Nenhuma NFe selecionada para geração do arquivo EDI NOTIFS.";
                }
            }

            // A non-empty message means validation failed, so it is shown and no folder dialog
            // opens.
            if (clsFunction.IsEmpty(varMess) == false)
            {
                MessageBox.Show(varMess, "Operação cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            //Obtem os dados da pasta que serao utilizados
            frmDynFolder varForm = new frmDynFolder(true, pScreen);
            // The dialog is shown with no owner, and only Cancel stops the export; any other
            // result goes on to read the export data.
            DialogResult varDR = varForm.ShowDialog();
            if (varDR.Equals(DialogResult.Cancel))
            {
                return false;
            }

            // The export settings are read before the form is disposed, since the dialog is not
            // used again after this point.
            clsExportData varclsExpData = varForm.funcGetData();
            varForm.Dispose(); varForm = null;

            //Objeto com a lista de resultados 
            List<clsObjectType> varResultList = new List<clsObjectType>();

            clsExportService varclsSrv = new clsExportService();
            // Subscribing before the send lets the service push progress into the status bar while
            // it runs.
            varclsSrv.EventLongRunner += funcEventLongRunner;
            clsReturn varclsReturnFunc = await (varclsSrv).funcSendDocsAsync(varDocList, varclsExpData);
            // On error the return is shown only in the status bar, with no message box, and the
            // method returns false.
            if (varclsReturnFunc.HasError)
            {
                funcSetTaskStatus(varclsReturnFunc);
                return false;
            }

            funcSetTaskStatus(new clsTaskStatus(false));

            // The service's first message is shown if there is one; otherwise a default success
            // text is used.
            varMess = varclsReturnFunc.FirstMessage();
            if (clsFunction.IsEmpty(varMess)) varMess = "Exportação realizada com sucesso.";
            MessageBox.Show(varMess, "Exportação de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Called after a successful export, and also at the end of integration and external
            // system queries.
            funcShowBannerNFSeIfLocked();

            return true;
        }

        /// <summary>
        /// Queues the selected tab's documents for outbound integration channels. Several menu
        /// items share this handler, and the clicked item's Name picks either one channel key or
        /// all channels.
        /// </summary>
        private async void tsbIntegrate_Click(object sender, EventArgs e)
        {
            clsXmlFactory varclsXmlFact = new clsXmlFactory();
            clsDataChannel varclsDataChannel = new clsDataChannel();

            if (await funcCheckInitialStartupAsync() == false)
            {
                return;
            }

            if (varclsTabManager == null)
            {
                return;
            }

            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return;
            }

            List<Document> varDocList = await funcGetDocListAsync(varTabData, false, true, true, true);

            // An empty selection ends the click with no message.
            if (varDocList.Count == 0)
            {
                return;
            }

            //Monta a lista dos tipos de arquivos que podem ser gerados
            List<clsObjectType> varTypeList = new List<clsObjectType>();

            //Verifica se tem algum canal de envio configurado, caso contrario sugere a criação do canal
            if ((await varclsDataChannel.funcGetSenderListAsync()).Count == 0)
            {
                // Runs only when no sender channel exists, to offer opening the channel setup.
                string varMessage = "Nenhum integração para saída de arquivos configurado.";
                varMessage += Environment.NewLine + Environment.NewLine;
                varMessage += "Deseja iniciar a configuração de um canal de integração?";

                // Answering No does not stop the click; sending continues with no sender channel
                // configured.
                DialogResult varDR = MessageBox.Show(this, varMessage, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (varDR.Equals(DialogResult.Yes))
                {
                    funcOpenChannelManager("CONFIG_CHANNEL_OUT");
                    // The sender count is read again after funcOpenChannelManager returns, and the
                    // click ends if it is still zero.
                    if ((await varclsDataChannel.funcGetSenderListAsync()).Count == 0) return;
                }
            }

            clsIntegrationService varclsService = new clsIntegrationService();
            varclsService.EventLongRunner += funcEventLongRunner;
            IEnumerable<Channel> varChannelList = null;
            // The direct cast throws if sender is not a ToolStripItem; the null check below only
            // covers a null sender.
            ToolStripItem varItem = (ToolStripItem)sender;
            if (varItem != null)
            {
                // The item name is used as the channel key; names containing ALL_INT leave
                // varChannelList null when it is passed to the service.
                string varKeyItem = clsFunction.funcGetValue(varItem.Name, "");
                if (!varItem.Name.Contains("ALL_INT"))
                    varChannelList = await varclsDataChannel.funcGetSenderListByKeyAsync(varKeyItem);
            }
            clsReturn varclsReturnFunc = await varclsService.funcSendDocsAsync(varDocList, varChannelList);
            if (varclsReturnFunc.HasError)
            {
                funcSetTaskStatus(varclsReturnFunc);
                return;
            }

            funcSetTaskStatus(new clsTaskStatus(false));

            // Both unboxing casts need the return to hold int values under TotalDocs and
            // TotalEvts.
            int varTotalDocs = (int)varclsReturnFunc.GetObject("TotalDocs");
            int varTotalEvts = (int)varclsReturnFunc.GetObject("TotalEvts");

            // With 3 documents and 0 events the info box lists both totals; only when both are 0
            // is the warning box shown.
            if (varTotalDocs + varTotalEvts > 0)
                MessageBox.Show("Documentos adicionados a fila de integração" + Environment.NewLine +
                                "conforme filtros de conteúdo configurados." + Environment.NewLine + Environment.NewLine +
                                $"Total de Documentos Fiscais : {varTotalDocs}" + Environment.NewLine +
                                $"Total de Eventos Fiscais : {varTotalEvts}" + Environment.NewLine,
                                "Integração de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else
                MessageBox.Show("Nenhum documento adicionado a fila de integração" + Environment.NewLine + Environment.NewLine +
                                "Verifique os filtros de conteúdo configurados." + Environment.NewLine,
                                "Integração de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // Background workers start with the second flag false, unlike the event path, which
            // passes true.
            funcCallBackgroundWorkers(true, false);
            funcShowBannerNFSeIfLocked();
        }


        /// <summary>
        /// Progress handler used by the export and integration services: a full return object wins,
        /// then a non-empty message, and with neither the status is cleared.
        /// </summary>
        private void funcEventLongRunner(object sender, EventLongRunnerEventArgs e)
        {
            if (e.ReturnFunc != null)
            {
                funcSetTaskStatus(e.ReturnFunc);
            }
            else
            {
                if (clsFunction.IsEmpty(e.RetMessage) == false)
                {
                    funcSetTaskStatus(new clsTaskStatus(e.RetMessage));
                }
                else
                {
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
        }

        private async void btDFeDownload_Click(object sender, EventArgs e)
        {
            // This button's download leaves out NFSe, and the result of funcEventConfirmAsync is
            // not checked before the refresh below.
            List<string> varDocTypeList = new List<string> { "NFe", "NFCe", "CTe", "CTeOs" };
            await funcEventConfirmAsync(varDocTypeList, "DOWNLOAD");

            //Atualiza os paineis com os dados
            funcDefineOnBoardScreen(null);
            await funcLoadTabViewDataAsync(false, true, true, false, null, true);
        }

        private async void tsbAuditor_Click(object sender, EventArgs e)
        {
            // Both flags are passed to the startup check, unlike the other handlers, which call it
            // without arguments.
            if (await funcCheckInitialStartupAsync(true, true) == false)
            {
                return;
            };

            string varClickKey = clsFeatureService.consFeatFiscalAudit;
            // The click counter goes up before the access checks, so a click later denied access
            // is still counted.
            await _clsDataParam.funcAddCounterAsync($"{varClickKey}-CLICKS", false);

            // Access is checked per branch; one denial ends the click, and an empty branch list
            // opens the auditor tab with no check.
            List<FilialView> varFilialList = await funcGetFilialListAsync();
            foreach (FilialView varFilial in varFilialList)
            {
                bool hasAccess = await clsScreenGeral.funcHasAccessAsync("AUDIT-MANAGER", "VIEW", varFilial.CNPJ, true);
                if (hasAccess == false) return;
            }

            await funcOpenTabPageAsync("TabAuditor");
        }

        /// <summary>
        /// Copies the selected branch and opens the copy in the branch editor, then reloads the
        /// branch list and the fiscal server functions.
        /// </summary>
        private async void tsmCopyFilial_Click(object sender, EventArgs e)
        {
            clsDataFilial varclsDataFilial = new clsDataFilial();

            if (await funcCheckInitialStartupAsync() == false)
            {
                return;
            };

            FilialView varclsFilial = await funcGetFilialSelectedAsync();
            // With no branch selected, or without FILIAL-MANAGER insert access, nothing is copied.
            if (varclsFilial == null) return;

            bool hasAccess = await clsScreenGeral.funcHasAccessAsync("FILIAL-MANAGER", "INSERT", true);
            if (hasAccess == false) return;

            //Verifica se a filial selecionada eh a filial utilizada para separar os deposito/cross-docking 
            string varMask = clsDataGeral.funcGetFilialDummnyIdnt();
            // A selected branch whose CNPJ equals funcGetFilialDummnyIdnt is not copied, and no
            // message is shown.
            if (varclsFilial.CNPJ.Equals(varMask))
            {
                return;
            }

            varclsFilial = varclsDataFilial.funcCopyFilial(varclsFilial);

            // The branch list reloads after the editor closes whatever its result, so the grid
            // reflects any copy that was saved.
            using (var var_frmFilial = new frmFilial(varclsFilial, null, false))
            {
                var_frmFilial.ShowDialog(this);
            }

            await funcLoadFiliaisAsync(true, null);
            await funcCheckFiscalServerFunctionsAsync();
        }

        private async void tsbDowDFeBatch_Click_Click(object sender, EventArgs e)
        {
            // Same per-branch rule as the auditor button, here with the DOWN-MANAGER view
            // permission, before the batch tab opens.
            var varFilialList = await funcGetFilialListAsync();
            foreach (FilialView varFilial in varFilialList)
            {
                bool hasAccess = await clsScreenGeral.funcHasAccessAsync("DOWN-MANAGER", "VIEW", varFilial.CNPJ, true);
                if (hasAccess == false) return;
            }

            await funcOpenTabPageAsync("TabBatch");
        }

        /// <summary>
        /// Checks whether the certificate text in varUserText appears in the first child of varNode
        /// whose text holds CERTIFICADO.
        /// </summary>
        private bool funcHasCert(string varUserText, TreeNode varNode)
        {
            // Takes whatever follows the first "CERT:" in the text. If "CERT:" is absent, there is
            // no certificate text and the method returns false.
            int varCertIndex = varUserText.IndexOf("CERT:");
            if (varCertIndex < 0) return false;
            string varUserCert = varUserText.Substring(varCertIndex + "CERT:".Length)?.Trim();
            if (clsFunction.IsEmpty(varUserCert)) return false;

            string varCertText = null;
            foreach (TreeNode varNodeItem in varNode.Nodes)
            {
                // Only the first child containing CERTIFICADO is compared; the search stops at the
                // first hit.
                string varCertTextAux = varNodeItem.Text?.ToUpper();
                if (varCertTextAux != null && varCertTextAux.Contains("CERTIFICADO"))
                {
                    varCertText = varCertTextAux; break;
                }
            }

            // The child text is upper-cased but the user text is not, so CERT: ABC matches a child
            // Certificado abc123 (ABC is in CERTIFICADO ABC123) and CERT: abc does not; a
            // one-character certificate such as CERT: A also fails.
            if (clsFunction.IsEmpty(varCertText) || varCertText.Contains(varUserCert) == false || varUserCert.Length < 2)
            {
                return false;
            }

            return true;
        }

        private void stsSumary_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem varItem = e.ClickedItem;
            if (varItem == null) return;
            // Items other than the three help entries return here, so the checks below see only
            // those names.
            if (!clsFunction.IsEqual(varItem.Name, "stsHelpCenter") && !clsFunction.IsEqual(varItem.Name, "stsWhatNew") && !clsFunction.IsEqual(varItem.Name, "stsYoutube")) return;

            if (clsFunction.IsEqual(varItem.Name, "stsHelpCenter"))
            {
                clsHelpService.funcCallHelpCenterAsync();
            }

            if (clsFunction.IsEqual(varItem.Name, "stsWhatNew"))
            {
                string varVersion = Application.ProductVersion.Replace(".", "");
                clsHelpService.funcCallVersionControlAsync(varVersion);
            }

            if (clsFunction.IsEqual(varItem.Name, "stsYoutube"))
            {
                clsHelpService.funcCallYoutubeChannel();
            }
        }

        /// <summary>
        /// F1 help and the title-bar help button below both open the help center.
        /// </summary>
        private void frmMonitor_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            clsHelpService.funcCallHelpCenterAsync();
        }

        private void frmMonitor_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            clsHelpService.funcCallHelpCenterAsync();
        }

        /// <summary>
        /// Asks each external system linked to the selected documents' branches about their
        /// bookkeeping state, gathering all results into one return whose error flag sets the final
        /// status.
        /// </summary>
        private async void tsbConsExtSyst_Click(object sender, EventArgs e)
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();

            if (varclsTabManager == null)
            {
                return;
            }

            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return;
            }

            funcSetTaskStatus(new clsTaskStatus("Obtendo lista de documentos ..."));

            // Status messages are set before each slow step so the user sees which stage is
            // running.
            List<Document> varDocList = await funcGetDocListAsync(varTabData, true, true, true, true);

            if (varDocList.Count <= 0)
            {
                return;
            }

            clsDataExtSyst varclsDataExtSyst = new clsDataExtSyst();
            clsDataExtSystFilial varclsDataExtSystFilial = new clsDataExtSystFilial();
            clsConnectFactory varclsFactory = new clsConnectFactory();

            //Lista os sistemas externos que vai utilizar
            funcSetTaskStatus(new clsTaskStatus("Obtendo a lista de sistemas externos ..."));

            List<ExtSyst> varExSystList = await varclsDataExtSyst.funcGetListAsync();
            // Systems with a non-empty ForAllCompanies apply to every branch and form the base
            // list.
            List<ExtSyst> varFinalExList = varExSystList.Where(r => !clsFunction.IsEmpty(r.ForAllCompanies)).ToList();

            //Obtem a lista dos cnpjs que vao ser utilizados
            List<string> varCnpjList = new List<string>();

            foreach (Document varDoc in varDocList)
            {
                varCnpjList.Add(varDoc.Filial);
            }
            // Distinct removes repeated branch CNPJs, so each branch is looked up once however
            // many documents it has.
            varCnpjList = varCnpjList.Distinct().ToList();

            List<FilialView> varFilialList = new List<FilialView>();
            foreach (string varCNPJ in varCnpjList)
            {
                // A CNPJ with no branch record is skipped along with its linked systems.
                FilialView varclsFilial = await clsSrvGeral.funcGetFilialAsync(varCNPJ);
                if (varclsFilial == null)
                {
                    continue;
                }

                List<ExtSystFilial> varFilExtList = await varclsDataExtSystFilial.funcGetListByFilialAsync(varclsFilial.CNPJ);
                foreach (ExtSystFilial varclsExtItem in varFilExtList)
                {
                    // Systems are matched by ID against the list that is growing, so a system
                    // linked to two branches is added only once.
                    bool hasItem = varFinalExList.Any(r => clsFunction.IsEqual(r.ID, varclsExtItem.ExtSystId));
                    if (!hasItem)
                    {
                        // A linked system that cannot be loaded by key is left out.
                        ExtSyst varclsExtSyst = await varclsDataExtSyst.funcGetItemByKeyAsync(varclsExtItem.ExtSystId);
                        if (varclsExtSyst != null)
                        {
                            varFinalExList.Add(varclsExtSyst);
                        }
                    }
                }
            }

            clsReturn varclsReturnFunc = new clsReturn();
            // Each system gets the full document list, not just the documents of its own branches.
            foreach (ExtSyst varclsExSyst in varFinalExList)
            {
                funcSetTaskStatus(new clsTaskStatus($"{varclsExSyst.Name} : Consultando escrituração ..."));

                // A new trace service is created per system, and systems for which the factory
                // returns no connector are skipped.
                clsTraceService varclsTraceService = new clsTraceService();
                intConnectType varclsService = varclsFactory.funcGetClass(varclsExSyst, varclsTraceService);
                if (varclsService != null)
                {
                    varclsReturnFunc.AddRange(await varclsService.funcExecuteAsync(varDocList));
                }
            }

            // Errors are checked only after every system has run, so one failing system does not
            // stop the rest.
            if (varclsReturnFunc.HasError)
            {
                funcSetTaskStatus(new clsTaskStatus(varclsReturnFunc));
            }
            else
            {
                funcSetTaskStatus(new clsTaskStatus());

                funcShowBannerNFSeIfLocked();
            }
        }


        private async void toolStripBtnFilterClear_Click(object sender, EventArgs e)
        {
            // The button is disabled and shows a loading image while the reset runs, then gets its
            // normal image and state back at the end.
            toolStripBtnFilterClear.Enabled = false;
            toolStripBtnFilterClear.Image = Resources.gif_loading;
            tsbAtualizar01.ToolTipText = "Limpando os filtros ...";

            funcSetTaskStatus(new clsTaskStatus("Atualizando filtro de dados da tela..."));
            clsDataFilter varclsDataFilter = new clsDataFilter();
            // Order matters: the stored filter is reset against the tree, a new filter is loaded,
            // and the tree is rebuilt from it before totals and tab data are recalculated.
            await varclsDataFilter.funcResetFilterAsync(trvFeatures);
            varclsDataFilter = await funcGetDataFilterAsync();
            // The rebuilt tree returned by funcCreateAsync replaces the trvFeatures reference.
            trvFeatures = await varclsDataFilter.funcCreateAsync(trvFeatures);
            funcSetTaskStatus(new clsTaskStatus(false));

            funcCalcRepTotalAsync(varclsDataFilter, false);
            await funcLoadTabViewDataAsync(true, true, true, false, null, true);

            //Atualizar o icone
            toolStripBtnFilterClear.Image = Resources.image_filter_clear;
            toolStripBtnFilterClear.ToolTipText = "Limpar Filtros";
            toolStripBtnFilterClear.Enabled = true;
            MessageBox.Show(this, "Filtros reiniciados com sucesso", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Syncs the branch tree with the combo choice: matching nodes are checked, or selected
        /// when the combo Tag contains LOCK, and the rest are unchecked.
        /// </summary>
        private void tscFiliais_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The manager's loading flag is also set while nodes are changed below, and this
            // handler returns whenever it is already set.
            if (varclsFilialManager.IsLoading())
            {
                return;
            }

            string varTagValue = clsFunction.funcGetValue(tscFiliais.ComboBox.SelectedValue, "");
            if (varTagValue == null)
            {
                return;
            }

            string varLockTag = clsFunction.funcGetValue(tscFiliais.Tag, "");
            if (varLockTag == null)
            {
                return;
            }

            bool varIsLocked = clsFunction.Contains(varLockTag, "LOCK");

            TreeNode varnd = null;
            varclsFilialManager.IsLoading(true);
            foreach (TreeNode varChildNode in trvFilial.Nodes)
            {
                string varNodeTag = String.Empty;
                // Values containing -FUNC- are matched against node Name, all others against the
                // node Tag string.
                if (clsFunction.Contains(varTagValue, "-FUNC-") == true)
                {
                    varNodeTag = varChildNode.Name;
                }
                else
                {
                    varNodeTag = (string)varChildNode.Tag;
                }

                // Nodes with no tag are left untouched, neither checked nor unchecked.
                if (varNodeTag == null) continue;

                if (clsFunction.Contains(varNodeTag, varTagValue) == false)
                {
                    varChildNode.Checked = false;
                }
                else
                {
                    // When several nodes match, varnd keeps the last one, which receives the
                    // simulated click below.
                    varnd = varChildNode;
                    if (varIsLocked == true)
                    {
                        trvFilial.SelectedNode = varChildNode;
                    }
                    else
                    {
                        varChildNode.Checked = true;
                    }
                }
            }
            varclsFilialManager.IsLoading(false);

            if (varnd == null) return;

            // A right-click at (0, 0) is simulated on the matched node so trvFilial_NodeMouseClick
            // runs its handling, with the combo as sender.
            TreeNodeMouseClickEventArgs varEV = new TreeNodeMouseClickEventArgs(varnd, MouseButtons.Right, 0, 0, 0);
            trvFilial_NodeMouseClick(tscFiliais, varEV);
        }

        private async void tsbSearch_Click(object sender, EventArgs e)
        {
            // When the selective search feature type contains LOCK, the sales action is shown in
            // place of the search.
            if (clsFunction.Contains(await varclsFeatService.funcGetFeatTypeAsync(clsFeatureService.consFeatSelectiveSearch), "LOCK"))
            {
                clsManGeral varclsManagerGeral = new clsManGeral();

                await varclsManagerGeral.funcGetSalesActionAsync(this, clsFeatureService.consFeatSelectiveSearch);

                return;
            }

            var varList = await funcGetFilialListAsync(false);

            var varForm = new frmFilialMultiSelect(varList, true, true);
            // Only Cancel stops the search, and an empty selection also returns without changing
            // anything.
            DialogResult varDR = varForm.ShowDialog();
            if (varDR.Equals(DialogResult.Cancel))
            {
                return;
            }

            List<FilialView> varclsFilialList = varForm.funcGetFilialList();
            if (varclsFilialList.Count <= 0)
            {
                return;
            }

            // Checkboxes are cleared first so that only the branches chosen now end up marked.
            await varclsFilialManager.funcSetNodeCheckBoxAsync(false);

            var varParamList = new List<Parameter>();
            foreach (var varItem in varclsFilialList)
            {
                // Each chosen branch is stored as a parameter named ActFilial- plus its CNPJ with
                // the value X.
                var varclsParam = new Parameter("ActFilial-" + varItem.CNPJ, "X");
                varParamList.Add(varclsParam);
            }

            //Garante que o filtro de empresas selecionadas fique salvo
            await _clsDataParam.funcSetAsync(varParamList, false);

            //Manter os check armazenados em uma tabela
            await funcLoadFiliaisAsync(false);
            // Branches reload before the tab data so the views are built from the new selection.
            await funcLoadTabViewDataAsync(false, true, true, false, null, true);
        }


        /// <summary>
        /// Test command that syncs one marketing banner by ID from the API and shows it in the form
        /// matching its mbLocal value: POPUP, BANNER or NOTIFY. Other values, a blank ID and a
        /// missing banner each get a message box.
        /// </summary>
        private async System.Threading.Tasks.Task funcShowMktBannerTestAsync(string pBannerId)
        {
            try
            {
                if (clsFunction.IsEmpty(pBannerId))
                {
                    System.Windows.Forms.MessageBox.Show(this,
                        "Informe o ID do banner. Exemplo: banner:MKT001",
                        "Comando inválido",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                funcSetTaskStatus(new clsTaskStatus("Sincronizando banner da API..."));

                // The status is cleared right after the sync, before the result is inspected, so
                // no later exit path leaves the sync message showing.
                clsReturn varReturn = await new srv.fiscal.io.clsMktBannerSyncService().funcSyncByIdAsync(pBannerId);

                funcSetTaskStatus(new clsTaskStatus(false));

                if (varReturn.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varReturn, false);
                    return;
                }

                // The banner is read from the return under the key Object; a null result means no
                // banner has that ID.
                data.fiscal.io.MktBanner varBanner = varReturn.GetObject<data.fiscal.io.MktBanner>("Object");
                if (varBanner == null)
                {
                    System.Windows.Forms.MessageBox.Show(this,
                        "Banner '" + pBannerId + "' não encontrado.",
                        "Banner não encontrado",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                    return;
                }

                // The local type is compared exactly and case-sensitively; calling Equals on the
                // literal also handles a null mbLocal.
                if ("POPUP".Equals(varBanner.mbLocal))
                {
                    using (frmDynamicPopup varfrmPopup = new frmDynamicPopup(varBanner))
                    {
                        varfrmPopup.ShowDialog(this);
                    }

                    return;
                }

                if ("BANNER".Equals(varBanner.mbLocal))
                {
                    // The banner is passed through funcSetTaskStatus in a status with Reload set,
                    // the MKT_BANNER_IN_CHANNEL panel name, and the banner as both object and sole
                    // parameter.
                    clsTaskStatus varStatus = new clsTaskStatus(true);
                    varStatus.Reload = true;
                    varStatus.FormName = util.fiscal.io.enPanelName.MKT_BANNER_IN_CHANNEL;
                    varStatus.ObjectItem = varBanner;
                    varStatus.ParameterList = new System.Collections.Generic.List<object> { varBanner };

                    funcSetTaskStatus(varStatus);
                    return;
                }

                if ("NOTIFY".Equals(varBanner.mbLocal))
                {
                    await funcShowMktBannerNotifyAsync(varBanner);
                    return;
                }

                System.Windows.Forms.MessageBox.Show(this,
                    "O banner foi sincronizado, mas o tipo '" + varBanner.mbLocal + "' ainda não possui tela de teste.",
                    "Tipo não suportado",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (System.Exception)
            {
                // Any failure clears the status; admins get the exception rethrown into the
                // returned Task, and other users see a warning.
                funcSetTaskStatus(new clsTaskStatus(false));

                if (clsFunction.IsAdmin)
                {
                    throw;
                }

                System.Windows.Forms.MessageBox.Show(this,
                    "Não foi possível exibir o banner de teste.",
                    "Erro",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

    }
}

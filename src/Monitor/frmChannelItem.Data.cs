/*
 * Backs the channel screen: it fills the combo boxes from value and name pairs, gives a new
 * channel its starting values, and enables the controls and tab page that fit the chosen proposal
 * and type. It also lists the companies, copies the screen into a Channel, saves it, and tests the
 * mail connection. funcGetFormData is the one path from controls to a Channel. Saving and both
 * connection tests go through it, and funcDefineEnabledFields reruns whenever the proposal or type
 * changes. The folder, FTP and e-mail action lists share the values MOVE and DELE. The event
 * handlers in the sibling partial file depend on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The lists, defaults, enabling rules, form data, saving and the e-mail test of the channel
    /// screen; the other two files call them.
    /// </summary>
    public partial class frmChannelItem : Form
    {
        /// <summary>
        /// Pairs of value and name, in that order.
        /// </summary>
        private static List<clsObjectType> funcGetList(params string[] pValueName)
        {
            List<clsObjectType> varList = new List<clsObjectType>();
            for (int i = 0; i < pValueName.Length; i += 2)
            {
                varList.Add(new clsObjectType { Value = pValueName[i], Name = pValueName[i + 1] });
            }
            return varList;
        }

        /// <summary>
        /// DisplayMember and ValueMember are set before DataSource. The list is then bound showing
        /// Name, and SelectedValue returns the Value string that funcGetFormData reads.
        /// </summary>
        private static void funcBind(ComboBox pComboBox, List<clsObjectType> pList)
        {
            pComboBox.DisplayMember = "Name";
            pComboBox.ValueMember = "Value";
            pComboBox.DataSource = pList;
        }

        private void funcLoadProposal()
        {
            funcBind(cbProposal, _ProposalList);
        }

        private void funcLoadChannelType()
        {
            funcBind(cbTypeInt, _TypeList);
        }

        private void funcLoadFolderActionIn()
        {
            // Only the folder list offers KEEP. cbFolder_ActionIn_SelectedIndexChanged gates it
            // behind the sub-directory feature and shows full copy only with it.
            funcBind(cbFolder_ActionIn, funcGetList("MOVE", "Mover para a subpasta Processados", "DELE", "Excluir o arquivo", "KEEP", "Manter o arquivo na pasta"));
        }

        private void funcLoadFtpActionIn()
        {
            funcBind(cbFtp_ActionIn, funcGetList("MOVE", "Mover para a subpasta Processados", "DELE", "Excluir o arquivo"));
        }

        private void funcLoadEmailActionIn()
        {
            funcBind(cbEmail_ActionIn, funcGetList("MOVE", "Mover para a pasta Processados", "DELE", "Excluir o e-mail"));
        }

        private void funcLoadFtpProtocol()
        {
            funcBind(cbFtp_Protocol, funcGetList("FTP", "FTP", "SSH", "SFTP (SSH)"));
        }

        /// <summary>
        /// A receiver reads mail (IMAP, POP3), a sender sends it (SMTP). The names are the values,
        /// since the protocol is matched by its text.
        /// </summary>
        private void funcLoadEmailProtocol(string pProposal)
        {
            if ("SENDER".Equals(pProposal))
            {
                funcBind(cbEmail_Protocol, funcGetList("SMTP", "SMTP"));
            }
            else
            {
                funcBind(cbEmail_Protocol, funcGetList("IMAP", "IMAP", "POP3", "POP3"));
            }
        }

        /// <summary>
        /// The IPv4 addresses of this machine, offered to the socket and HTTP servers; the text
        /// already typed is kept.
        /// </summary>
        private async Task funcLoadIPAddressAsync()
        {
            // The interfaces are read inside Task.Run, off the UI thread. The await resumes on the
            // form's thread before the combo boxes are touched. Distinct drops an address that
            // appears on more than one interface.
            string[] varAddresses = await Task.Run(() => NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(r => r.GetIPProperties().UnicastAddresses)
                .Where(r => r.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(r => r.Address.ToString()).Distinct().ToArray());
            foreach (ComboBox varComboBox in new[] { cbHttpSrvIn_IPAddress, cbSockSrvIn_IPAddress })
            {
                // The typed text is saved first because Items.Clear can blank it. An address typed
                // by hand that is not in the list is then put back.
                string varText = varComboBox.Text;
                varComboBox.Items.Clear();
                varComboBox.Items.AddRange(varAddresses);
                varComboBox.Text = varText;
            }
        }

        /// <summary>
        /// A new channel gets the defaults the screen starts from; its ID is given when it is
        /// saved.
        /// </summary>
        private async Task<Channel> funcNewChannelAsync(Channel pclsChannel)
        {
            // Proposal is resolved first, because the Email_Protocol default below reads it to
            // choose SMTP for a sender and IMAP otherwise.
            pclsChannel.Proposal = clsFunction.funcGetValue(pclsChannel.Proposal, "RECEIV");
            pclsChannel.TypeInt = clsFunction.funcGetValue(pclsChannel.TypeInt, "FOLDER");
            pclsChannel.Frequency = clsFunction.funcGetValue(pclsChannel.Frequency, "5");
            pclsChannel.Folder_ActionIn = clsFunction.funcGetValue(pclsChannel.Folder_ActionIn, "MOVE");
            pclsChannel.Ftp_Protocol = clsFunction.funcGetValue(pclsChannel.Ftp_Protocol, "FTP");
            pclsChannel.Ftp_Port = clsFunction.funcGetValue(pclsChannel.Ftp_Port, "21");
            pclsChannel.Ftp_ActionIn = clsFunction.funcGetValue(pclsChannel.Ftp_ActionIn, "MOVE");
            pclsChannel.Email_Protocol = clsFunction.funcGetValue(pclsChannel.Email_Protocol, pclsChannel.Proposal == "SENDER" ? "SMTP" : "IMAP");
            pclsChannel.Email_PortIn = clsFunction.funcGetValue(pclsChannel.Email_PortIn, "143");
            pclsChannel.Email_PortOut = clsFunction.funcGetValue(pclsChannel.Email_PortOut, "25");
            pclsChannel.Email_ActionIn = clsFunction.funcGetValue(pclsChannel.Email_ActionIn, "MOVE");
            pclsChannel.ForAllCompanies = clsFunction.funcGetValue(pclsChannel.ForAllCompanies, "X");
            return pclsChannel;
        }

        /// <summary>
        /// One row per company, checked when the channel serves it.
        /// </summary>
        private async Task funcLoadCompaniesAsync()
        {
            List<FilialView> varFilialList = await new clsDataFilial().funcGetListAsync(false);
            // A channel with no ID has no saved links, so only ckForAllCompanies can check rows
            // for it.
            List<ChannelFilial> varLinkList = clsFunction.IsEmpty(varclsChannel.ID) ? new List<ChannelFilial>() : new clsDataChannelFilial().funcGetListByChannel(varclsChannel.ID);
            lstCompanies.Items.Clear();
            foreach (FilialView varFilial in varFilialList)
            {
                // The row text is the CNPJ. btSalvar_Click stores that text as FilialId, and the
                // test below compares FilialId with the CNPJ.
                ListViewItem varItem = new ListViewItem(varFilial.CNPJ);
                varItem.SubItems.Add(varFilial.Nome);
                varItem.Checked = ckForAllCompanies.Checked || varLinkList.Any(r => r.FilialId == varFilial.CNPJ);
                lstCompanies.Items.Add(varItem);
            }
        }

        /// <summary>
        /// Matching is by substring and case-sensitive. TRIAL counts as locked here, so a trial
        /// feature shows its padlock even though funCheckBoxFeatureAsync unchecks a box only on
        /// LOCK.
        /// </summary>
        private static bool funcIsLocked(string pFeatType)
        {
            return pFeatType.Contains("LOCK") || pFeatType.Contains("TRIAL");
        }

        /// <summary>
        /// Shows the page of the channel's type, enables the input settings of a receiver or the
        /// output settings of a sender, and shows the padlock of each locked feature.
        /// </summary>
        private void funcDefineEnabledFields()
        {
            string varType = clsFunction.funcGetValue(cbTypeInt.SelectedValue as string);
            // Anything other than SENDER, including no selection, is treated as a receiver.
            bool varReceiv = !"SENDER".Equals(cbProposal.SelectedValue as string);

            // An unknown or empty type falls back to the folder page.
            TabPage varPage = varType == "FTP" ? tabFtp : varType == "EMAIL" ? tabEmail : varType == "SOCKET" ? tabApiSocket : varType == "API" ? tabApiWeb : tabFolder;
            // The page is swapped only when it differs from the single page shown, so repeat calls
            // leave the tab control untouched.
            if (tabChannel.TabPages.Count != 1 || tabChannel.TabPages[0] != varPage)
            {
                tabChannel.TabPages.Clear();
                tabChannel.TabPages.Add(varPage);
            }

            foreach (Control varControl in new Control[] { txFolder_FolderIn, btFolder_FolderIn, cbFolder_ActionIn, ckFolder_SubDirIn, txFtp_FolderIn, cbFtp_ActionIn,
                txEmail_ServerIn, txEmail_PortIn, ckEmail_SslIn, ckEmail_TlsIn, cbEmail_ActionIn, cbSockSrvIn_IPAddress, txSockSrvIn_Port, cbHttpSrvIn_IPAddress, txHttpSrvIn_Port,
                ckDocInXmlJurVal, cbDocInTagValue, btDocInTagValue, ckDocInTagReplc })
            {
                varControl.Enabled = varReceiv;
            }
            foreach (Control varControl in new Control[] { txFolder_FolderOut, btFolder_FolderOut, lkbFolder_DynOut, txFtp_FolderOut, lkbFtp_DynOut,
                txEmail_ServerOut, txEmail_PortOut, ckEmail_SslOut, ckEmail_TlsOut, txSockSrvOut_IPAddress, txSockSrvOut_Port, txHttpSrvOut_Address,
                ckDocOutOnlyValid, ckDocOutFisXmlFile, ckDocOutFisPdfFile, ckDocOutConembFile, ckDocOutNotFisFile, lkbDocOutNameLayout })
            {
                varControl.Enabled = !varReceiv;
            }
            // The two dependent receiver options need both a receiver and a checked juridic
            // validation box. This matches ckDocInXmlJurVal_CheckedChanged.
            ckDocInNoValDown.Enabled = ckDocInValdQuery.Enabled = varReceiv && ckDocInXmlJurVal.Checked;
            lbDocOutQuarHours01.Enabled = lbDocOutQuarHours02.Enabled = txDocOutQuarHours.Enabled = !varReceiv && ckDocOutOnlyValid.Checked;
            // This runs after the receiver loop so POP3 can override the enable it just set. POP3
            // always deletes the mail, so the action is locked.
            if (cbEmail_Protocol.Text == "POP3")
            {
                cbEmail_ActionIn.Enabled = false;
            }

            picFolder_SubDirInLocker.Visible = funcIsLocked(varFeatSubDirect);
            picDocInXmlJurValLocker.Visible = picDocOutXmlValidLocker.Visible = funcIsLocked(varFeatXmlValJur);
            picDocInNoValDownLocker.Visible = funcIsLocked(varFeatDownSemMan);
            picDocInValdQueryLocker.Visible = funcIsLocked(varFeatStatSemMan);
            picFolder_DynOut.Visible = picFtp_DynOut.Visible = funcIsLocked(varFeatDynFolder);

            // These run last because both read the current check boxes and funcDefineOutFileFiedls
            // reads cbProposal. They redo their part of the layout after the enabling above.
            funcDefineEventFilterFiedls();
            funcDefineOutFileFiedls();
        }

        private bool funcValidaFtpData()
        {
            string varMessage = string.Empty;
            // Every check runs and the messages pile up, so one dialog lists all the missing
            // fields at once.
            if (cbFtp_Protocol.SelectedIndex < 0) { varMessage += "Informe o protocolo." + Environment.NewLine; }
            if (clsFunction.IsEmpty(txFtp_Server.Text)) { varMessage += "Informe o servidor." + Environment.NewLine; }
            // Any text int.TryParse accepts passes, such as "21". An empty box or "abc" fails. The
            // range is not checked.
            if (!int.TryParse(txFtp_Port.Text, out int varPort)) { varMessage += "Informe a porta do servidor." + Environment.NewLine; }
            if (clsFunction.IsEmpty(txFtp_UserId.Text)) { varMessage += "Informe o usuário." + Environment.NewLine; }
            if (varMessage.Length == 0)
            {
                return true;
            }
            MessageBox.Show(this, varMessage, @"Fiscal.io - Confirmação de Dados", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        /// <summary>
        /// Writes the values on screen into pclsChannel and returns it. The single NF-e and CT-e
        /// switches give way to their recipient and third-party pairs.
        /// </summary>
        private Channel funcGetFormData(Channel pclsChannel)
        {
            // Every field is overwritten from the controls. A fresh Channel and the edited
            // varclsChannel both come back complete.
            pclsChannel.Proposal = cbProposal.SelectedValue as string;
            pclsChannel.TypeInt = cbTypeInt.SelectedValue as string;
            // The NumericUpDown decimal is stored as text, so a value of 5 becomes "5".
            pclsChannel.Frequency = txFrequency.Value.ToString();
            pclsChannel.RunOnServer = clsFunction.funcConvBoolToStr(ckRunOnServer.Checked);
            pclsChannel.Trace_Active = clsFunction.funcConvBoolToStr(ckTrace_Active.Checked);
            pclsChannel.Folder_FolderIn = txFolder_FolderIn.Text;
            pclsChannel.Folder_SubDirIn = clsFunction.funcConvBoolToStr(ckFolder_SubDirIn.Checked);
            pclsChannel.Folder_FolderOut = txFolder_FolderOut.Text;
            pclsChannel.Folder_ActionIn = clsFunction.funcGetValue(cbFolder_ActionIn.SelectedValue as string);
            pclsChannel.Folder_RCopyFull = clsFunction.funcConvBoolToStr(ckFolder_RCopyFull.Checked);
            pclsChannel.Folder_UserId = txFolder_UserId.Text;
            pclsChannel.Folder_Password = txFolder_Password.Text;
            pclsChannel.Ftp_Protocol = cbFtp_Protocol.SelectedValue as string;
            pclsChannel.Ftp_Server = txFtp_Server.Text;
            pclsChannel.Ftp_Port = txFtp_Port.Text;
            pclsChannel.Ftp_Ssl = clsFunction.funcConvBoolToStr(ckFtp_Ssl.Checked);
            pclsChannel.Ftp_Tls = clsFunction.funcConvBoolToStr(ckFtp_Tls.Checked);
            pclsChannel.Ftp_UserId = txFtp_UserId.Text;
            pclsChannel.Ftp_Password = txFtp_Password.Text;
            pclsChannel.Ftp_FolderIn = txFtp_FolderIn.Text;
            pclsChannel.Ftp_FolderOut = txFtp_FolderOut.Text;
            pclsChannel.Ftp_ActionIn = clsFunction.funcGetValue(cbFtp_ActionIn.SelectedValue as string);
            // Text is read rather than SelectedValue. The e-mail protocol values equal their
            // names, so both give the same string.
            pclsChannel.Email_Protocol = cbEmail_Protocol.Text;
            pclsChannel.Email_ServerIn = txEmail_ServerIn.Text;
            pclsChannel.Email_PortIn = txEmail_PortIn.Text;
            pclsChannel.Email_SslIn = clsFunction.funcConvBoolToStr(ckEmail_SslIn.Checked);
            pclsChannel.Email_TlsIn = clsFunction.funcConvBoolToStr(ckEmail_TlsIn.Checked);
            pclsChannel.Email_ServerOut = txEmail_ServerOut.Text;
            pclsChannel.Email_PortOut = txEmail_PortOut.Text;
            pclsChannel.Email_SslOut = clsFunction.funcConvBoolToStr(ckEmail_SslOut.Checked);
            pclsChannel.Email_TlsOut = clsFunction.funcConvBoolToStr(ckEmail_TlsOut.Checked);
            pclsChannel.Email_UserId = txEmail_UserId.Text;
            pclsChannel.Email_Password = txEmail_Password.Text;
            pclsChannel.Email_MailBox = txEmail_MailBox.Text;
            pclsChannel.Email_ActionIn = clsFunction.funcGetValue(cbEmail_ActionIn.SelectedValue as string);
            // The address is taken from Text, so a typed address not in the list is kept.
            pclsChannel.HttpSrvIn_IPAddress = cbHttpSrvIn_IPAddress.Text;
            pclsChannel.HttpSrvIn_Port = txHttpSrvIn_Port.Text;
            pclsChannel.HttpSrvOut_Address = txHttpSrvOut_Address.Text;
            pclsChannel.SockSrvIn_IPAddress = cbSockSrvIn_IPAddress.Text;
            pclsChannel.SockSrvIn_Port = txSockSrvIn_Port.Text;
            pclsChannel.SockSrvOut_IPAddress = txSockSrvOut_IPAddress.Text;
            pclsChannel.SockSrvOut_Port = txSockSrvOut_Port.Text;
            // The single NF-e and CT-e fields are emptied. The recipient and third-party pairs
            // below carry the choice instead.
            pclsChannel.NFeDoc = pclsChannel.CTeDoc = string.Empty;
            pclsChannel.NFeDocTom = clsFunction.funcConvBoolToStr(ckNFeDocTom.Checked);
            pclsChannel.NFeDocTer = clsFunction.funcConvBoolToStr(ckNFeDocTer.Checked);
            pclsChannel.NFeDist = clsFunction.funcConvBoolToStr(ckNFeDocDist.Checked);
            pclsChannel.NFeEvt = clsFunction.funcConvBoolToStr(ckNFeEvt.Checked);
            pclsChannel.NFCeDoc = clsFunction.funcConvBoolToStr(ckNFCeDoc.Checked);
            pclsChannel.NFCeEvt = clsFunction.funcConvBoolToStr(ckNFCeEvt.Checked);
            pclsChannel.CFeSatDoc = clsFunction.funcConvBoolToStr(ckCFeSatDoc.Checked);
            pclsChannel.CFeSatEvt = clsFunction.funcConvBoolToStr(ckCFeSatEvt.Checked);
            pclsChannel.CTeDocTom = clsFunction.funcConvBoolToStr(ckCTeDocTom.Checked);
            pclsChannel.CTeDocTer = clsFunction.funcConvBoolToStr(ckCTeDocTer.Checked);
            pclsChannel.CTeEvt = clsFunction.funcConvBoolToStr(ckCTeEvt.Checked);
            pclsChannel.MDFeDoc = clsFunction.funcConvBoolToStr(ckMDFeDoc.Checked);
            pclsChannel.MDFeEvt = clsFunction.funcConvBoolToStr(ckMDFeEvt.Checked);
            pclsChannel.DocIn = clsFunction.funcConvBoolToStr(ckDocIn.Checked);
            pclsChannel.DocOut = clsFunction.funcConvBoolToStr(ckDocOut.Checked);
            pclsChannel.EventFilter = txEventFilter.Text;
            pclsChannel.EventIfDocHasXML = clsFunction.funcConvBoolToStr(ckEventIfDocHasXML.Checked);
            pclsChannel.DocOutOnlyValid = clsFunction.funcConvBoolToStr(ckDocOutOnlyValid.Checked);
            pclsChannel.DocOutQuarHours = txDocOutQuarHours.Value.ToString();
            pclsChannel.DocInXmlJurVal = clsFunction.funcConvBoolToStr(ckDocInXmlJurVal.Checked);
            pclsChannel.DocInNoValDown = clsFunction.funcConvBoolToStr(ckDocInNoValDown.Checked);
            pclsChannel.DocInValdQuery = clsFunction.funcConvBoolToStr(ckDocInValdQuery.Checked);
            pclsChannel.DocInTagValue = clsFunction.funcGetValue(cbDocInTagValue.SelectedValue as string);
            pclsChannel.DocInTagReplc = clsFunction.funcConvBoolToStr(ckDocInTagReplc.Checked);
            pclsChannel.DocOutFisXmlFile = clsFunction.funcConvBoolToStr(ckDocOutFisXmlFile.Checked);
            pclsChannel.DocOutFisPdfFile = clsFunction.funcConvBoolToStr(ckDocOutFisPdfFile.Checked);
            pclsChannel.DocOutConembFile = clsFunction.funcConvBoolToStr(ckDocOutConembFile.Checked);
            pclsChannel.DocOutNotFisFile = clsFunction.funcConvBoolToStr(ckDocOutNotFisFile.Checked);
            pclsChannel.ForAllCompanies = clsFunction.funcConvBoolToStr(ckForAllCompanies.Checked);
            return pclsChannel;
        }

        private void funcShowErrorMessage(clsReturn pclsReturn)
        {
            using (frmMensagem varfrmMensagem = new frmMensagem(pclsReturn))
            {
                varfrmMensagem.ShowDialog(this);
            }
        }

        /// <summary>
        /// Saves the channel (a new one gets its ID here) and the companies checked in the list,
        /// then the receivers' tasks.
        /// </summary>
        private void btSalvar_Click(object sender, EventArgs e)
        {
            // Proposal and type are required by every channel. The FTP fields are checked only for
            // the FTP type.
            if (cbProposal.SelectedIndex < 0 || cbTypeInt.SelectedIndex < 0)
            {
                MessageBox.Show(this, "Informe a finalidade e o tipo do canal.", @"Fiscal.io - Confirmação de Dados", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // string.Equals(object) compares the boxed SelectedValue by content, so this matches
            // only the value FTP.
            if ("FTP".Equals(cbTypeInt.SelectedValue) && !funcValidaFtpData())
            {
                return;
            }

            // The screen is copied into varclsChannel before the try. It stays updated even when
            // the database write fails.
            funcGetFormData(varclsChannel);
            // This is decided before an ID is given. The catch can then tell a new channel from an
            // existing one.
            bool varNew = clsFunction.IsEmpty(varclsChannel.ID);
            try
            {
                if (varNew)
                {
                    // The "N" format gives 32 hex digits with no hyphens.
                    varclsChannel.ID = Guid.NewGuid().ToString("N");
                    new clsDataChannel().funcInsert(varclsChannel);
                }
                else
                {
                    new clsDataChannel().funcUpdate(varclsChannel);
                }
                clsDataChannelFilial varclsDataChannelFilial = new clsDataChannelFilial();
                // All links of the channel are deleted and the checked rows inserted again. The
                // saved set then matches the list exactly, and unchecked companies drop out.
                varclsDataChannelFilial.funcDeleteByChannel(varclsChannel.ID);
                foreach (ListViewItem varItem in lstCompanies.CheckedItems)
                {
                    varclsDataChannelFilial.funcInsert(new ChannelFilial { ChannelId = varclsChannel.ID, FilialId = varItem.Text });
                }
                // The receivers' tasks are synchronized only after the channel and its links are
                // written.
                new clsChannelManager().funcSyncInbound();
            }
            catch (Exception ex)
            {
                if (varNew)
                {
                    // A failed insert gives the ID back. Saving again then inserts instead of
                    // updating a row that may not exist.
                    varclsChannel.ID = null;
                }
                clsReturn varclsReturn = new clsReturn();
                varclsReturn.AddMessage(new clsMessage("E", "999", "Não foi possível gravar o canal.", ex));
                funcShowErrorMessage(varclsReturn);
                return;
            }
            // Setting DialogResult closes the modal form with OK only after everything above
            // succeeded.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Connects to the mail server with the values on screen (IMAP or POP3 for a receiver,
        /// SMTP for a sender, which sends a test message to the mailbox), like the FTP test.
        /// </summary>
        private async void btEmail_Test_Click(object sender, EventArgs e)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A fresh Channel is filled from the form. The test uses unsaved values and leaves
                // varclsChannel unchanged.
                Channel varclsTempData = funcGetFormData(new Channel());
                intEmailType varclsEmailClient = new clsEmailFactory().funcGetClass(varclsConfig, varclsTempData, varclsTracer);
                // The connection runs inside Task.Run so the form stays responsive. An exception
                // thrown there resurfaces at the await and reaches the catch.
                if (await Task.Run(() => varclsEmailClient.funcTestConnection()) == false)
                {
                    varclsReturnFunc.AddMessage(new clsMessage("E", "999", "O teste de conexão falhou. Por favor, revise os parâmetros cadastrados para conexão."));
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999",
                    "O teste de conexão falhou. Por favor, revise os parâmetros cadastrados para conexão.", ex));
            }
            finally
            {
                // The cursor is reset in finally, so it comes back after a success, a failure or
                // an exception.
                Cursor.Current = Cursors.Default;
            }

            // Both a false test result and an exception end here with the same code 999 message.
            // Only the exception path attaches the exception.
            if (varclsReturnFunc.HasError)
            {
                funcShowErrorMessage(varclsReturnFunc);
                return;
            }
            MessageBox.Show(this, @"Resultado do Teste de Conexão via E-mail" + Environment.NewLine + @"--> Conexão com Servidor de E-mail realizada com Sucesso !!!",
                "Resultado do Teste de Conexão", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
    }
}

using data.fiscal.io;
using FastReport;
using Monitor.PanelManager;
using srv.fiscal.io;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;


namespace Monitor
{
    public partial class frmMonitor : Form
    {
        #region Events

        private async void tsbSearchTerm_KeyPress(object sender, KeyPressEventArgs e)
        {
            clsCmdService varclsCmdService = new clsCmdService();
            clsDataDoc varclsDataDoc = new clsDataDoc();


            if (e.KeyChar.ToString().Equals("/") == false) { return; }
            e.Handled = true;
            tsbSearchTerm.Text = string.Empty;

            frmSpecialCmd varfrmSpecialCmd = new frmSpecialCmd();

            DialogResult varDlgResult = varfrmSpecialCmd.ShowDialog(this);
            tsbSearchTerm.Text = string.Empty;

            if (varDlgResult.Equals(DialogResult.OK) == false) { return; }

            string varCommandRaw = clsFunction.funcGetValue(varfrmSpecialCmd.funcGetCommand(), "");
            string varCommand = varCommandRaw.ToLower();

            varfrmSpecialCmd.Dispose();
            varfrmSpecialCmd = null;
            if (clsFunction.IsEmpty(varCommand)) { return; }

            clsBalanceService.BalanceModel varBalanceModel = await _clsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetStorageOpen, false);

            if (clsFunction.IsEqual(varCommand, "sqllite", "message01", false))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg07;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (varCommand.Equals("message05"))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg03;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (varCommand.Equals("message12"))
            {
                using (screen.fiscal.io.frmLimitReached varfrmLimitReached = new screen.fiscal.io.frmLimitReached())
                {
                    varfrmLimitReached.ShowDialog();
                }
            }
            else if (clsFunction.IsEqual(varCommand, "storage70perc", "message14", false))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varBalanceModel.AlertIdent = clsFeatureService.consFeatReleaseDbaStorage + "-WARN-01";
                varTaskStatus.ParameterList = new List<object>() { varBalanceModel };
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg05;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (clsFunction.IsEqual(varCommand, "storage85perc", "message15", false))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varBalanceModel.AlertIdent = clsFeatureService.consFeatReleaseDbaStorage + "-WARN-02";
                varTaskStatus.ParameterList = new List<object>() { varBalanceModel };
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg05;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (clsFunction.IsEqual(varCommand, "storage95perc", "message16", false))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;

                varBalanceModel.AlertIdent = clsFeatureService.consFeatReleaseDbaStorage + "-WARN-03";
                varTaskStatus.ParameterList = new List<object>() { varBalanceModel };
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg05;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (clsFunction.IsEqual(varCommand, "storage100perc", "storagefull", "message17", false))
            {
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;

                varBalanceModel.AlertIdent = clsFeatureService.consFeatReleaseDbaStorage + "-FULL";
                varTaskStatus.ParameterList = new List<object>() { varBalanceModel };
                varTaskStatus.FormName = enPanelName.frmTaskStatusMsg06;
                funcSetTaskStatus(varTaskStatus);
            }
            else if (varCommand.Equals("npssurvey"))
            {
                clsDataConfig _clsDataConfig = new clsDataConfig();
                clsDataNpsSurvey _clsDataNpsSurvey = new clsDataNpsSurvey();
                Configuration varConfiguration = await _clsDataConfig.funcGetItemByKeyAsync("");
                List<NpsSurvey> varNpsSurveyList = await _clsDataNpsSurvey.funcGetNotAwnserListAsync(varConfiguration.InstallId);
                NpsSurvey varObjActived = varNpsSurveyList?.FirstOrDefault();
                varObjActived = varObjActived ?? new NpsSurvey();

                using (Monitor.PanelManager.frmNpsSurvey varfrmNpsSurvey = new Monitor.PanelManager.frmNpsSurvey(varObjActived))
                {
                    varfrmNpsSurvey.ShowDialog(this);
                }
            }
            else if (varCommand.StartsWith("banner:"))
            {
                string varMode = varCommandRaw.Length > 7 ? varCommandRaw.Substring(7).Trim() : string.Empty;
                await funcShowMktBannerTestAsync(varMode);
            }
            else if (varCommand.Equals("onboard"))
            {
                funcStopTimerTaskRun();
                using (frmOnboard varfrmOnboard = new frmOnboard(frmOnboard.enDataType.Initial))
                {
                    varfrmOnboard.ShowDialog();
                }
                screen.fiscal.io.clsScreenGeral.funcCloseOnboardForms();
                _clsMetricService.funcSyncAsync(true);
                await new clsDataConfig().funcGetItemByKeyAsync("");
                await funcStartTimerTaskRunAsync();
                await funcSyncUpdateScreenAsync(true, true);
            }
            else if (varCommand.Equals("getuserdata"))
            {
                using (frmGetUserData varfrmGetUserData = new frmGetUserData())
                {
                    varfrmGetUserData.ShowDialog();
                }
            }
            else if (varCommand.Equals("license"))
            {
                screen.fiscal.io.frmLicense varfrmLicense = new screen.fiscal.io.frmLicense();
                varfrmLicense.ShowDialog(this);
                varfrmLicense.Dispose();
            }
            else if (varCommand.Equals("rundbafixer"))
            {
                funcSetTaskStatus(new clsTaskStatus("Processsando script de banco de dados..."));

                clsReturn varReturn = new clsReturn();
                using (intDatabase varclsDataBase = await new clsDbaFactory().funcGetClassAsync())
                {
                    varReturn = await varclsDataBase.funcInitializeAsync(true, true);
                }

                if (varReturn.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varReturn, false);
                }

                funcSetTaskStatus(new clsTaskStatus(false));

            }
            else if (varCommand.StartsWith("image:"))
            {
                funcSetTaskStatus(new clsTaskStatus("Enviado imagens ao Api.Zalsaria..."));
                string varImageFolderPath = varCommand.Replace("image:", "");
                if (!Directory.Exists(varImageFolderPath))
                {
                    MessageBox.Show("Diretório " + varImageFolderPath + " não existe.", "Operação cancelada");
                    return;
                }


                string varFolderDone = clsFunction.funcFixFilePath($"{varImageFolderPath}\\Done");
                if (Directory.Exists(varFolderDone) == false)
                {
                    Directory.CreateDirectory(varFolderDone);
                }


                string[] varFileArray = Directory.GetFiles(varImageFolderPath);
                clsImageService _clsImageService = new clsImageService();
                clsReturn varclsReturnFunc = new clsReturn();
                foreach (string varFilePath in varFileArray)
                {
                    FileInfo varFileInfo = new FileInfo(varFilePath);
                    string varFileContent = Convert.ToBase64String(File.ReadAllBytes(varFileInfo.FullName));

                    string varText = varFileInfo.Name.Replace(varFileInfo.Extension, "");

                    clsReturn varclsReturnItem = await _clsImageService.funcPostAsync(new
                        ImagePostModel()
                    {
                        imaType = "RECTV",
                        imaText = varText,
                        imaImage = varFileContent
                    });

                    if (varclsReturnItem.HasError)
                    {
                        varclsReturnFunc.AddRange(varclsReturnItem.Messages);
                    }

                    File.Move(varFilePath, $"{varFolderDone}\\{varFileInfo.Name}");
                }

                if (varclsReturnFunc.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("docanalizer"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Analisando os documentos..."));

                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);
                clsReturn varclsReturnFunc = await new clsAnalizer().funcExecuteAsync(varDocumentList);

                if (varclsReturnFunc.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }

                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("xmlvalidation"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Executando validação dos XMLs ..."));

                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                clsReturn varclsReturnFunc = await new clsValidatorService().funcExecuteAsync(varDocumentList);
                if (varclsReturnFunc.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }

                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Contains("consdist"))
            {
                await funcConsDistDocsAsync(varCommand);
            }
            else if (varCommand.Contains("scan"))
            {
                await funcScanDistDocsAsync(varCommand);
            }
            else if (varCommand.Contains("fixnsudoclist"))
            {
                await funcFixNsuDocListAsync();
            }
            else if (varCommand.Contains("hideprice"))
            {
                await _clsDataParam.funcSetAsync("HIDE_PRICE", "X", true, false);
                MessageBox.Show(this, "Status de PastScan Price definida.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Contains("showprice"))
            {
                await _clsDataParam.funcSetAsync("HIDE_PRICE", "", true, false);
                MessageBox.Show(this, "Status de PastScan Price removida.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.StartsWith("docreload"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }
                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                bool varExecuteEvent = varCommand.EndsWith("evt");

                clsRebuildService varclsRebuildService = new clsRebuildService();
                varclsRebuildService.EventLongRunner += funcEventLongRunner;

                clsReturn varFuncResult = await varclsRebuildService.funcReloadDocsAsync(varDocumentList, varExecuteEvent);
                if (varFuncResult.HasError)
                {
                    funcSetTaskStatus(varFuncResult);
                }
                else
                {
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
            else if (varCommand.Equals("server"))
            {
                frmServerManager varfrmServer = new frmServerManager();
                varfrmServer.ShowDialog(this);
                await funcSyncUpdateScreenAsync(true, true);
            }
            else if (varCommand.Equals("workflow"))
            {
                manager.fiscal.io.frmWorkFlowManager varfrmSpecialist = new manager.fiscal.io.frmWorkFlowManager("");
                varfrmSpecialist.ShowDialog(this);
            }
            else if (varCommand.Equals("connect"))
            {
                funcOpenExtSystManagerAsync();
            }
            else if (varCommand.Equals("dbawizard"))
            {
                funcOpenDbaWizardAsync();
            }
            else if (varCommand.Equals("fixdummny"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Corrigindo documentos in Dummny Filial"));
                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                foreach (Document varDocumentItem in varDocumentList)
                {
                    await clsDataGeral.funcClearDummyDocAsync(varDocumentItem);
                }

                funcSetTaskStatus(new clsTaskStatus(false));
            }
#if false // clsScreenGeral.funcGetSatLeadListAsync is in no file of the program, and nothing tells where the list comes from (README).
            else if (varCommand.Equals("getsatlead"))
            {
                funcSetTaskStatus(new clsTaskStatus("Obtendo lista de software houses ..."));
                clsReturn varclsReturnFunc = await screen.fiscal.io.clsScreenGeral.funcGetSatLeadListAsync();
                if (varclsReturnFunc.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }
                funcSetTaskStatus(new clsTaskStatus(false));
            }
#endif
            else if (varCommand.Equals("fixtomador"))
            {

                clsReturn varclsReturnFunc = new clsReturn();

                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                List<Document> varDocList = await funcGetDocListAsync(varDocTabData, false, true, true, true);


                funcSetTaskStatus(new clsTaskStatus("Corrigindo tomador incorreto para NFe ..."));

                clsDataFilter _clsDataFilter = await funcGetDataFilterAsync();
                long varPageSize = clsFunction.funcConvStrToLong(_clsDataFilter.PageSize);
                if (clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("DbaQueryLimit", true, true, false)) == false)
                {
                    varPageSize = 0;
                }

                if (varDocList.Count > 0)
                {
                    clsReturn varclsReturn = await varclsCmdService.funcFixTomadorAsync(varDocList);
                    varclsReturnFunc.AddRange(varclsReturn.Messages);
                }
                else
                {
                    clsReturn varclsReturn = await varclsCmdService.funcFixTomadorAsync("NFe", varPageSize);
                    varclsReturnFunc.AddRange(varclsReturn.Messages);
                }

                funcSetTaskStatus(new clsTaskStatus("Corrigindo tomador incorreto para CTe ..."));
                if (varDocList.Count > 0)
                {
                    clsReturn varclsReturn = await varclsCmdService.funcFixTomadorAsync(varDocList);
                    varclsReturnFunc.AddRange(varclsReturn.Messages);
                }
                else
                {
                    clsReturn varclsReturn = await varclsCmdService.funcFixTomadorAsync("CTe", varPageSize);
                    varclsReturnFunc.AddRange(varclsReturn.Messages);
                }


                if (varclsReturnFunc?.HasError ?? false)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }

                funcSetTaskStatus(new clsTaskStatus(false));


            }
            else if (varCommand.Equals("fixcancel"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Corrigindo status dos documentos..."));

                List<Document> varDocList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                await varclsCmdService.funcFixDocCancelAsync(varDocList);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.StartsWith("fixhasxml"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Corrigindo status do campo [HasXML] dos documentos..."));
                List<Document> varDocList = await funcGetDocListAsync(varDocTabData, false, true, true, false);

                bool varWriteLog = varCommand.EndsWith("log");
                await varclsCmdService.funcFixHasXmlAsync(varDocList, varWriteLog);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.StartsWith("fixduplevent"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Removendo eventos duplicados ..."));
                List<Document> varDocList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                bool varWriteLog = varCommand.EndsWith("log");

                await varclsCmdService.funcFixDuplEventAsync(varDocList, varWriteLog);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("fixdocaudit"))
            {
                funcSetTaskStatus(new clsTaskStatus("Recriando tabelas do Zalsaria Auditor..."));
                clsReturn varclsReturnFunc = await varclsCmdService.funcFixAuditTablesAsync();
                if (varclsReturnFunc.HasError)
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, false);
                }
                funcSetTaskStatus(new clsTaskStatus(false));
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("cienc-down"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Criando tarefa(s) para Ciência da Operação + Download..."));

                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);
                await varclsCmdService.funcAddEventCienciaDownAsync(varDocumentList);
                funcSetTaskStatus(new clsTaskStatus(false));

            }
            else if (varCommand.Equals("download-wbs"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }

                funcSetTaskStatus(new clsTaskStatus("Criando tarefa(s) para Download via Manifestação..."));

                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);
                await varclsCmdService.funcAddEventDownloadWbsAsync(varDocumentList);
                funcSetTaskStatus(new clsTaskStatus(false));

            }
            else if (varCommand.Equals("ngen"))
            {
                funcSetTaskStatus(new clsTaskStatus("Realizando otimização dos programas"));
                clsNgenService.funcExecuteNgenProcess();
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("fixemissor"))
            {
                if (varclsTabManager is null) { return; }
                intDocTabData varDocTabData = varclsTabManager.Selected();
                if (varDocTabData is null) { return; }
                funcSetTaskStatus(new clsTaskStatus("Corrigindo emissor incorreto..."));
                List<Document> varDocumentList = await funcGetDocListAsync(varDocTabData, false, true, true, true);

                await varclsCmdService.funcFixEmissorAsync(varDocumentList);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("copycert"))
            {
                Filial varFilial = await funcGetFilialSelectedAsync();
                if (varFilial is null) { return; }
                CertContent varclsCertContent = await new clsDataCertContent().funcGetItemByKeyAsync(varFilial.Certificado);
                if (varclsCertContent is null) { return; }

                clsSecurity varclsSecurity = new clsSecurity();

                string varContent = varclsSecurity.funcEncryptBytesSymetric(varclsCertContent.Content.ToArray(), true);
                Clipboard.SetText(varclsCertContent.Password + System.Environment.NewLine + System.Environment.NewLine + varContent);
                MessageBox.Show(this, "Comando executado com sucesso", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            else if (varCommand.Equals("pastcert"))
            {
                clsSecurity varclsSecurity = new clsSecurity();
                clsDataCertContent varclsDataContent = new clsDataCertContent();
                CertContent varclsCertContent = new CertContent();

                string varPergunta = "Copie o conteúdo na area de transferência e pressione ENTER";

                varDlgResult = MessageBox.Show(this, varPergunta, "Pergunta", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                if (varDlgResult.Equals(DialogResult.Cancel)) { return; }

                string varContent = Clipboard.GetText();
                if (clsFunction.IsEmpty(varContent)) { return; }

                int varNewLine = varContent.IndexOf(Environment.NewLine);
                if (varNewLine < 0) { return; }
                string varPasswordEncrypted = varContent.Substring(0, varNewLine);
                if (clsFunction.IsEmpty(varPasswordEncrypted)) { return; }
                varclsCertContent.Password = varPasswordEncrypted;

                string varImage = clsFunction.funcSubString(varContent, varNewLine + 4, 99999999);
                if (clsFunction.IsEmpty(varImage)) { return; }
                byte[] varImageBytes = varclsSecurity.funcDecryptBytesSymetric(varImage, false);
                varclsCertContent.Content = new MemoryStream(varImageBytes);

                string varPasswordDecrypted = varclsSecurity.funcDecryptSymetric(varclsCertContent.Password, false);
                X509Certificate2 varX509 = new X509Certificate2(varImageBytes, varPasswordDecrypted);
                varclsCertContent.Serial = varX509.SerialNumber;
                Certificate varclsCertificate = await clsSrvGeral.funcGetCertificateAsync(varclsCertContent);
                await varclsDataContent.funcInsertAsync(varclsCertContent, varclsCertificate);
                await clsSingleCertificates.Instance.funcGetListAsync(new CancellationToken(), null, true);
                MessageBox.Show(this, "Comando executado com sucesso", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("savecert"))
            {
                MessageBox.Show(this, "Opção desabilitada pela Zalsaria.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("savecertsecret"))
            {
                clsSecurity varclsSecurity = new clsSecurity();
                Filial varFilial = await funcGetFilialSelectedAsync();
                if (varFilial is null) { return; }
                CertContent varclsCertContent = await new clsDataCertContent().funcGetItemByKeyAsync(varFilial.Certificado);
                if (varclsCertContent is null) { return; }

                FolderBrowserDialog varFolderBrowserDialog = new FolderBrowserDialog();
                if (varFolderBrowserDialog.ShowDialog(this) != DialogResult.OK) { varFolderBrowserDialog.Dispose(); return; }
                string varFolder = varFolderBrowserDialog.SelectedPath;
                varFolderBrowserDialog.Dispose();

                string varClearPass = varclsSecurity.funcDecryptSymetric(varclsCertContent.Password, false);
                string varFilePath = clsFunction.funcFixFilePath($"{varFolder}\\Certificate - Senha {varClearPass}.pfx");

                using (var varStream = new FileStream(varFilePath, FileMode.Create, FileAccess.Write))
                {
                    varclsCertContent.Content.WriteTo(varStream);
                }
                string varMessage = "Comando executado com sucesso !!!" + System.Environment.NewLine + System.Environment.NewLine;
                varMessage = varMessage + "Arquivo : " + varFilePath + System.Environment.NewLine;
                varMessage = varMessage + "Senha : " + varClearPass + System.Environment.NewLine;


                MessageBox.Show(this, varMessage, "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            else if (varCommand.Equals("resetnsu"))
            {
                List<FilialView> varFilialList = await funcGetFilialListAsync(true);
                if (varFilialList.Count == 0) { return; }

                foreach (FilialView varItem in varFilialList)
                {
                    varItem.NSUCTe = varItem.NSUNFe = varItem.NSUMDFe = varItem.NSUNFSe = string.Empty;
                    varItem.NFeInFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.NFeInLastScan))
                    {
                        varItem.LastScanNFe = string.Empty;
                        varItem.ScanNFeFault = string.Empty;
                    }

                    varItem.CTeInFirstScan = string.Empty;
                    if (clsFunction.IsEmpty(varItem.CTeInLastScan))
                    {
                        varItem.LastScanCTe = string.Empty;
                        varItem.ScanNFeFault = string.Empty;
                    }

                    varItem.MDFeInFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.MDFeInLastScan))
                    {
                        varItem.LastScanMDFe = string.Empty;
                        varItem.ScanMDFeFault = string.Empty;
                    }

                    varItem.NFSeInFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.NFSeInLastScan))
                    {
                        varItem.LastScanNFSe = string.Empty;
                        varItem.ScanNFSeFault = string.Empty;
                    }

                    varItem.NFeOutFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.NFeOutLastScan))
                    {
                        varItem.LastScanNFeOut = string.Empty;
                    }

                    varItem.NFCeOutFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.NFCeOutLastScan))
                    {
                        varItem.LastScanNFCeOut = string.Empty;
                    }

                    varItem.CTeOutFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.CTeOutLastScan))
                    {
                        varItem.LastScanCTeOut = string.Empty;
                    }

                    varItem.CFeOutFirstScan = "X";
                    if (clsFunction.IsEmpty(varItem.CFeOutLastScan))
                    {
                        varItem.LastScanCFeOut = string.Empty;
                    }

                    await new clsDataFilial().funcUpdateAsync(varItem, true);

                    clsDataSatSerial varclsDataSatSerial = new clsDataSatSerial();
                    List<SatSerial> varSatList = await varclsDataSatSerial.funcGetListByFilialAsync(varItem.CNPJ, false);
                    foreach (SatSerial varSatSerial in varSatList)
                    {
                        varSatSerial.LastConc = varSatSerial.LastScan = string.Empty;
                        await varclsDataSatSerial.funcUpdateAsync(varSatSerial, true);
                    }
                }


                await funcLoadFiliaisAsync(false, null);
                string varMessage = "NSU reiniciado para a(s) empresa(s) :";
                foreach (FilialView varView in varFilialList)
                {
                    varMessage = varMessage + Environment.NewLine + varView.CNPJView + " - " + varView.NomeView;
                }
                varMessage = varMessage + Environment.NewLine;
                MessageBox.Show(this, varMessage, "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enable-hide-dest-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-DESTIN-DATA", "ACTIVE", true, false);
                MessageBox.Show(this, "Parâmetro CLIENTE-X ativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disable-hide-dest-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-DESTIN-DATA", string.Empty, true, false);
                MessageBox.Show(this, "Parâmetro CLIENTE-X desativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enable-hide-seltenor-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-SELTENOR-DATA", "ACTIVE", true, false);
                MessageBox.Show(this, "Parâmetro SELTENOR ativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disable-hide-seltenor-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-SELTENOR-DATA", string.Empty, true, false);
                MessageBox.Show(this, "Parâmetro SELTENOR desativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enable-hide-pelbeza-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-PELBEZA-DATA", "ACTIVE", true, false);
                MessageBox.Show(this, "Parâmetro PELBEZA ativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disable-hide-pelbeza-data"))
            {
                await _clsDataParam.funcSetAsync("HIDE-PELBEZA-DATA", string.Empty, true, false);
                MessageBox.Show(this, "Parâmetro PELBEZA desativado com sucesso!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enabledfewbsapi"))
            {
                await _clsDataParam.funcSetAsync("NOT-USE-DFE-WBS-API", string.Empty, true, false);
                MessageBox.Show(this, "Desabilitado o uso dos WebServices da SEFAZ via API.ZALSARIA!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disablefewbsapi"))
            {
                await _clsDataParam.funcSetAsync("NOT-USE-DFE-WBS-API", "ACTIVE", true, false);
                MessageBox.Show(this, "Habilitado o uso dos WebServices da SEFAZ via API.ZALSARIA!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("compactstorage"))
            {
                clsFunction.funcDefineCompactStorage();
                MessageBox.Show(this, "Função de recuperação de espaço disponível.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("removecompactstorage"))
            {
                clsFunction.funcRemoveCompactStorage();
                MessageBox.Show(this, "Função de recuperação de espaço removida.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("defineasadmin"))
            {
                clsFunction.funcDefineAsAdmin();
                MessageBox.Show(this, "Perfil de Administrador ativado!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("removeasadmin"))
            {
                clsFunction.funcRemoveAsAdmin();
                MessageBox.Show(this, "Perfil de Administrador desativado!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enablesqltrace"))
            {
                clsFunction.funcEnableSqlTracer();
                await _clsDataParam.funcSetAsync("SQL-TRACE-ACTIVE", "X", false, false);
                MessageBox.Show(this, "Trace de SQL ativado! Lembre-se de desativar, informação persistente no banco de dados.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disablesqltrace"))
            {
                clsFunction.funcDisableSqlTracer();
                await _clsDataParam.funcSetAsync("SQL-TRACE-ACTIVE", "", false, false);
                MessageBox.Show(this, "Trace de SQL desativado!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("defineasdemomode"))
            {
                clsFunction.funcDefineAsDemoMode();
                await _clsDataParam.funcSetAsync("DEMO-MODE", "ACTIVE", true, false);
                await clsSingleCertificates.Instance.funcGetListAsync(new CancellationToken(), null, true);
                await funcSyncUpdateScreenAsync(true, true);
                MessageBox.Show(this, "Modo de demonstração ativado!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("removeasdemomode"))
            {
                clsFunction.funcRemoveAsDemoMode();
                await _clsDataParam.funcSetAsync("DEMO-MODE", string.Empty, true, false);
                await funcSyncUpdateScreenAsync(true, true);
                MessageBox.Show(this, "Modo de demonstração desativado!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("setlocaldba"))
            {
                clsSecurity varclsSecurity = new clsSecurity();
                funcSetTaskStatus(new clsTaskStatus("Definindo banco de dados como local..."));

                funcStopTimerTaskRun();
                funcSetTaskStatus(new clsTaskStatus("Definindo banco de dados como local..."));
                await new clsDbaWizard(null).funcSetLocalDbaAsync();
                await funcSyncUpdateScreenAsync(true, true);
                await funcStartTimerTaskRunAsync();
                MessageBox.Show(this, "Zalsaria Monitor conectado no banco de dados local.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("dbaconstr"))
            {
                string varCStr = new clsDbaFactory().funcGetDbaCStr();
                string varCstrReturn = string.Empty;
                if (!clsFunction.IsEmpty(varCStr))
                {
                    varCstrReturn = "String de conexão copiada na área de transferência!";
                    varCstrReturn = varCstrReturn + Environment.NewLine + Environment.NewLine + varCStr;
                    Clipboard.SetText(varCStr);
                }
                else
                {
                    varCstrReturn = "Nenhuma string de conexão encontrada.";
                }
                MessageBox.Show(this, varCstrReturn, "DBA : String de Conexão", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("sqleditor"))
            {
                frmSqlEditor varfrmSqlEditor = new frmSqlEditor();
                varfrmSqlEditor.Show(this);
            }
            else if (varCommand.Equals("change"))
            {
                using (manager.fiscal.io.frmChangeManager _frmChangeManager = new manager.fiscal.io.frmChangeManager(null))
                {
                    _frmChangeManager.ShowDialog(this);
                }
            }
            else if (varCommand.Equals("dbamanager"))
            {
                using (manager.fiscal.io.frmDbaManager varfrmDbaManager = new manager.fiscal.io.frmDbaManager(false))
                {
                    varfrmDbaManager.TopMost = false;
                    varfrmDbaManager.ShowDialog(this);
                }
                await funcSyncUpdateScreenAsync(true, true);
            }
            else if (varCommand.Equals("access"))
            {
                using (manager.fiscal.io.frmAuthManager varfrmAuthManager = new manager.fiscal.io.frmAuthManager())
                {
                    varfrmAuthManager.TopMost = false;
                    varfrmAuthManager.ShowDialog(this);
                }
                await funcSyncUpdateScreenAsync(true, true);
            }
            else if (varCommand.Equals("storage"))
            {
                await funcOpenTabPageAsync("TabStorage", true);
            }
            else if (varCommand.Equals("invoice"))
            {
                await funcOpenTabPageAsync("TabInvoice", true);
            }
            else if (varCommand.Equals("vacuum"))
            {
                clsDbaStorageService varclsDbaStorageService = new clsDbaStorageService();

                funcSetTaskStatus(new clsTaskStatus($"Executando Shrink/Vacuum + Reindex Tables.."));
                using (intDatabase varclsDataBase = await new clsDbaFactory().funcGetClassAsync())
                {
                    await varclsDataBase.funcDatabaseShrinkAsync(true);
                    MessageBox.Show(this, "Processo concluído com sucesso.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
#if false // Commands.FixElneliaCommand is in no file of the program, and nothing tells what it fixes (README).
            else if (varCommand.Equals("fixelneliaorder"))
            {
                await new Commands.FixElneliaCommand
                {
                    varclsPanelManager = this.varclsPanelManager
                }.RunAsync();
            }
#endif
            else if (varCommand.StartsWith("filldocbinary"))
            {
                await new Commands.FillDocBinaryCommand(varCommand.EndsWith("log"))
                {
                    varclsPanelManager = this.varclsPanelManager,
                    varclsTabManager = this.varclsTabManager
                }.RunAsync();
            }
            else if (varCommand.Equals("dbaoptimize"))
            {
                funcSetTaskStatus(new clsTaskStatus($"Realizando migração para o SqlServer LocalDba..,"));
                funcStopTimerTaskRun();
                manager.fiscal.io.frmLocalMigration varFrmMigration = new manager.fiscal.io.frmLocalMigration();
                varFrmMigration.ShowDialog(this);

                bool varIsDbaHasError = false;
                bool varExitTimerTask = false;
                while (varExitTimerTask == false)
                {
                    varIsDbaHasError = varFrmMigration.IsDbaHasError();
                    if (varFrmMigration.IsDbaMigrated() || varIsDbaHasError)
                    {
                        varExitTimerTask = true; break;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(5));
                }

                varFrmMigration.Dispose();
                varFrmMigration = null;

                await funcStartTimerTaskRunAsync();

                if (varIsDbaHasError)
                {
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
                else
                {
                    await funcSyncUpdateScreenAsync(true, true);
                    MessageBox.Show(this, "Zalsaria Monitor conectado no SqlServer LocalDba.", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
            else if (varCommand.Equals("dbamigration"))
            {
                funcSetTaskStatus(new clsTaskStatus($"Iniciando etapas de migração de dados..."));
                funcStopTimerTaskRun();
                using (manager.fiscal.io.frmDatabase varfrmMigration = new manager.fiscal.io.frmDatabase())
                {
                    varfrmMigration.ShowDialog(this);
                }

                await funcStartTimerTaskRunAsync();
                await funcSyncUpdateScreenAsync(true, true);
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            else if (varCommand.Equals("resettask"))
            {
                clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
                await varclsDataTaskAction.funcDeletePendentAsync();
                MessageBox.Show(this, "Lista de Tarefas Pendentes reinicializada !!!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("syncbatch"))
            {
                clsDataBatchHead varclsDataBatchHead = new clsDataBatchHead();
                clsBatchService varclsBatchService = new clsBatchService();
                List<BatchHead> varBatchHeadList = await new clsDataBatchHead().funcGetListAsync();
                foreach (BatchHead varBatchHead in varBatchHeadList)
                {
                    await varclsBatchService.funcDefinePercAsync(varBatchHead.BthId, false);
                    if (clsFunction.funcConvStrToLong(varBatchHead.BthItems) <= 0)
                    {
                        await varclsDataBatchHead.funcDeleteAsync(varBatchHead);
                    }
                }
                MessageBox.Show(this, "Lotes sincronizados com sucesso !!!", "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("enable-columns-partner"))
            {
                await _clsDataParam.funcSetAsync("SHOW-COLUMNS-PARTNER", "ENABLE", true, false);
                MessageBox.Show(this, "Parâmetro ativado com sucesso! \nHabilitado no relatório 'NF-e: Dados Sintéticos' colunas adicionais de participantes!",
                    "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("disable-columns-partner"))
            {
                await _clsDataParam.funcSetAsync("SHOW-COLUMNS-PARTNER", "", true, false);
                MessageBox.Show(this, "Parâmetro desativado com sucesso! \nDesabilitado no relatório 'NF-e: Dados Sintéticos' colunas adicionais de participantes!",
                    "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (varCommand.Equals("fix-docs-with-wrong-filial"))
            {
                await varclsCmdService.funcDeleteDocsWithWrongFilial();
                MessageBox.Show("Notas associadas a filiais incorretas foram removidas com sucesso!",
                    "Operação Realizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "Comando especial não identificado !!!", "Operação cancelada", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion Events
    }
}

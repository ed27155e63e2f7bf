/*
 * A dialog for one company (Filial) that collects 44-character document access keys and shows each
 * in lstDocs with its model type, a status text, an icon and a hidden action code. Keys come from
 * the text box (Enter or the button), a Ctrl+V paste, a TXT/CSV file, or imported XML files that
 * are first saved to the database and then listed by their document key or event. funcFillDocItem
 * and funcFillEventItem build each row, and funcShowAdditionaInformation then reads the action
 * cells to show btExecutar and the manual-load labels. btExecutar_Click selects a certificate,
 * builds events for the BUSCAR/BAIXAR rows, opens frmEventConfirm, and then refills every row.
 * btFiltrar sets UserAction and closes with OK, and funcGetDocKeyList exposes the listed keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Monitor
{
    public class frmDocKey : Form
    {
        #region VARIÁVEIS PRIVADAS

        /// <summary>
        /// Company whose CNPJ scopes every document lookup and the "key belongs to us" test.
        /// btExecutar_Click overwrites it with the result of the certificate selection.
        /// </summary>
        private Filial varclsFilial;
        /// <summary>
        /// Loaded once in the Filial constructor. It is used only as an argument to the XML factory
        /// when files are imported.
        /// </summary>
        private Configuration varclsConfig;
        /// <summary>
        /// Certificate source queried by funcHasCertificate.
        /// </summary>
        private clsSingleCertificates varclsCertificates;
        /// <summary>
        /// Indexes into ImageListDocs: 0 tobesend.png, 1 ok.png, 2 error.png. Reordering the images
        /// changes the meaning.
        /// </summary>
        private const int cnt_icon_initial = 0;
        private const int cnt_icon_sucess = 1;
        private const int cnt_icon_error = 2;

        #endregion

        #region CONSTRUTOR

        /// <summary>
        /// Leaves varclsFilial, varclsConfig and varclsCertificates unset. The key, import and
        /// execute handlers read them, so they need the Filial constructor.
        /// </summary>
        public frmDocKey()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the configuration and the certificate instance once, so every later handler in
        /// this dialog uses the same objects.
        /// </summary>
        public frmDocKey(Filial pclsFilial)
        {
            InitializeComponent();

            varclsFilial = pclsFilial;

            // Recupera as configurações do sistema
            varclsConfig = new clsDataConfig().funcGetItemByKey();

            lbScreenTitle.Text = "Empresa : [ " + clsFunction.funcFormatDoc(pclsFilial.CNPJ) + " ] - " + pclsFilial.Nome;

            varclsCertificates = clsSingleCertificates.Instance;
        }

        #endregion

        #region MÉTODOS PRIVADOS

        /// <summary>
        /// btSair also carries DialogResult.Cancel, so ShowDialog returns Cancel and UserAction
        /// keeps its empty initial value.
        /// </summary>
        private void btSair_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only two keys are intercepted here: Ctrl+V sends the clipboard to funcAddKey, and Return
        /// adds the box content. Every other key reaches the text box normally.
        /// </summary>
        private void txDocKey_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Control) && (e.KeyCode == Keys.V))
                {
                    // Non-text clipboard content is ignored, but the paste is still suppressed
                    // below, so nothing reaches the box.
                    if (Clipboard.ContainsText(TextDataFormat.Text))
                    {
                        String varChaves = Clipboard.GetText(TextDataFormat.Text);

                        funcAddKey(varChaves);
                    }

                    // Suppressing the key press keeps the clipboard text out of the text box
                    // (MaxLength 255). The keys are added straight to the list instead, one per
                    // line.
                    e.SuppressKeyPress = true;

                    return;
                }

                if (e.KeyCode == Keys.Return)
                {
                    funcAddKey(txDocKey.Text);

                    // The box is cleared even when the text was rejected as a key.
                    txDocKey.Text = string.Empty;
                }
            }
            finally { }
        }

        /// <summary>
        /// Does the same as Return in the text box: it tries the current text as one or more keys
        /// and then empties the box.
        /// </summary>
        private void btEnter_Click(object sender, EventArgs e)
        {
            funcAddKey(txDocKey.Text);

            txDocKey.Text = string.Empty;
        }

        /// <summary>
        /// Accepts one or many keys, one per line. Empty input adds nothing but still refreshes the
        /// buttons and labels.
        /// </summary>
        private void funcAddKey(string pDocKeys, bool pFileUpload = false)
        {
            try
            {
                // StringReader.ReadLine splits on \r\n, \n or \r and returns a final line even
                // without a terminator. Each pasted or file line is therefore tried on its own.
                System.IO.StringReader varLeitura = new System.IO.StringReader(pDocKeys);
                string varLine = string.Empty;

                // Faz a leitura do Dataset
                while ((varLine = varLeitura.ReadLine()) != null)
                {
                    // Verifica se a chave tem o tamanho certa e se já não foi incluida no ListView
                    if ((varLine.Length >= 44) && (varLine.Length <= 44) && (lstDocs.FindItemWithText(varLine) == null))
                    {
                        // Reached only for lines of exactly 44 characters not yet found. A key
                        // followed by a space or ';' (45 characters) is skipped silently.
                        // FindItemWithText matches prefixes across subitems, so an event row "key
                        // - description" already listed also blocks the plain key.
                        ListViewItem varViewItem = lstDocs.Items.Add("");

                        // Chama a função que vai fazer o preenchimento da chave na Grid
                        funcFillDocItem(varViewItem, varLine, pFileUpload);
                    }
                }

                funcShowAdditionaInformation();
            }
            finally { }
        }

        /// <summary>
        /// Called by funcLoadFileContent when the saved file produced no Document. The event may
        /// then be null, and the method returns without touching the list or refreshing the
        /// buttons.
        /// </summary>
        private void funcAddKey(Event pEvent)
        {
            try
            {
                if (pEvent == null)
                {
                    return;
                }

                // Event rows are identified by key plus event description. This lets several
                // events of the same key sit in the list, and each is added only once.
                String varDocKey = pEvent.Chave + " - " + pEvent.xEvento;

                // Verifica se a chave já não foi incluida no ListView
                if (lstDocs.FindItemWithText(varDocKey) != null)
                {
                    // A duplicate event leaves the list and the button and label state unchanged.
                    return;
                }
                

                ListViewItem varViewItem = lstDocs.Items.Add("");

                // Chama a função que vai fazer o preenchimento da chave na Grid
                funcFillEventItem(varViewItem, pEvent);
                
                funcShowAdditionaInformation();
            }
            finally { }
        }

        /// <summary>
        /// Rebuilds one key row from the database. Whether the document exists, whether it has XML,
        /// and its model choose the status text, action code and icon. It runs on first add and on
        /// every refresh, so it must give the same layout when repeated on an already filled row.
        /// </summary>
        private void funcFillDocItem(ListViewItem pViewItem, string pDocKey, bool pFileUpload)
        {
            try
            {
                string varStatus = string.Empty;
                string varModel = string.Empty;

                // The Add calls below must keep this order, because other methods read cells by
                // position: key at index 1, type at 2, status at 3 and action code at 4, matching
                // colIcon, colChave, clTipo, colStatus, colAction.
                pViewItem.SubItems.Clear();

                // The Tag type tells the row kinds apart. A string means an entered key, an Event
                // means an imported event. Every refresh loop and funcGetDocKeyList branch on it.
                pViewItem.Tag = pDocKey;

                //SubItem : Chave da Nota Fiscal.
                pViewItem.SubItems.Add(pDocKey);

                // Recupera o Modelo do DF-e (NFe, CTe, NFCe, etc.)
                varModel = clsFunction.funcGetDFeModel(pDocKey);

                // Recupera a descrição do Modelo do DFe (NFe, CTe, NFCe, Evento, etc.)
                varStatus = clsFunction.funcGetDocType(varModel);

                pViewItem.SubItems.Add(varStatus);

                //---------------------------------
                // Verificar se o Documento existe
                //---------------------------------
                Document varDoc = new clsDataDoc().funcGetItemByKey(varclsFilial.CNPJ, pDocKey);

                // Not in the database. NFe/NFCe keys get the BUSCAR service action, and every
                // other model is marked WITHOUT_SERVICE with a hint to load it manually.
                if (varDoc == null)
                {
                    // Verifica se o DF-e é NFe ou NFCe
                    if (clsFunction.funcIsNFe(varModel))
                    {
                        // A key that contains the company CNPJ is fetched as a document. Any other
                        // NFe key only gets its events consulted. Both cases share the "BUSCAR"
                        // action.
                        if (pDocKey.Contains(varclsFilial.CNPJ))
                        {
                            pViewItem.SubItems.Add("Ação : Buscar documento na SEFAZ...");
                        }
                        else
                        {
                            pViewItem.SubItems.Add("Ação : Consultar Eventos na SEFAZ...");
                        }

                        // The action codes "BUSCAR", "BAIXAR", "WITHOUT_SERVICE" and "" drive both
                        // btExecutar visibility and which rows btExecutar_Click processes. A new
                        // code must be handled in both places.
                        pViewItem.SubItems.Add("BUSCAR");

                        pViewItem.ImageIndex = cnt_icon_initial;
                    }
                    else
                    {
                        // CTe and MDFe differ from the other models only in the status text, which
                        // also names the search option. Both paths store WITHOUT_SERVICE and the
                        // initial icon.
                        if (clsFunction.funcIsCTe(varModel) || clsFunction.funcIsMDFe(varModel))
                        {
                            pViewItem.SubItems.Add("Não encontrado. Carregue via [Buscar na SEFAZ] ou [Importar arquivo(s) XML]");
                            pViewItem.SubItems.Add("WITHOUT_SERVICE");
                        }
                        else
                        {
                            pViewItem.SubItems.Add("Não encontrado. Carregue via [Importar arquivo(s) XML]");
                            pViewItem.SubItems.Add("WITHOUT_SERVICE");
                        }

                        pViewItem.ImageIndex = cnt_icon_initial;
                    }
                }
                else
                {
                    // Verifica se o Doc tem XML.
                    if (string.IsNullOrEmpty(varDoc.HasXml))
                    {
                        // The document is stored but HasXml is null or empty. The row gets BAIXAR,
                        // which btExecutar_Click resolves from the database rather than by key
                        // lookup.
                        pViewItem.SubItems.Add("Ação : Baixar XML da SEFAZ...");
                        pViewItem.ImageIndex = cnt_icon_initial;
                        pViewItem.SubItems.Add("BAIXAR");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(varDoc.HasXml))
                        {
                            // Only funcLoadFileContent passes true. Every refresh passes false, so
                            // after the next import or execution the text changes to the database
                            // message.
                            if (pFileUpload) {
                                pViewItem.SubItems.Add("Arquivo carregado com sucesso !!!");
                            }
                            else
                            {
                                pViewItem.SubItems.Add("Documento e XML na base de dados...");
                            }

                            // An empty action marks a finished row. funcShowAdditionaInformation
                            // ignores it, and btExecutar_Click skips it.
                            pViewItem.SubItems.Add("");

                            pViewItem.ImageIndex = cnt_icon_sucess;
                        }
                    }
                }
            }
            finally { }
        }

        /// <summary>
        /// Event rows are always shown as loaded, with the success icon and an empty action. They
        /// therefore never enable btExecutar or the manual-load labels.
        /// </summary>
        private void funcFillEventItem(ListViewItem pViewItem, Event pEvent)
        {
            try
            {
                string varStatus = string.Empty;
                string varModel = string.Empty;

                pViewItem.SubItems.Clear();

                // Event rows keep the Event itself as Tag, so later refreshes redraw them from
                // memory without a database lookup.
                pViewItem.Tag = pEvent;

                //SubItem : Chave da Nota Fiscal.
                pViewItem.SubItems.Add(pEvent.Chave + " - " + pEvent.xEvento);

                // Recupera o Modelo do DF-e (NFe, CTe, NFCe, etc.)
                varModel = clsFunction.funcGetDFeModel(pEvent.Chave);

                // Recupera a descrição do Modelo do DFe (NFe, CTe, NFCe, Evento, etc.)
                varStatus = clsFunction.funcGetDocType(varModel);

                pViewItem.SubItems.Add(varStatus);

                pViewItem.SubItems.Add("Arquivo carregado com sucesso !!!");

                pViewItem.SubItems.Add("");

                pViewItem.ImageIndex = cnt_icon_sucess;
            }
            finally { }
        }


        /// <summary>
        /// btExecutar appears only if some row has a service action. The manual-load labels appear
        /// only if some row has "WITHOUT_SERVICE".
        /// </summary>
        private void funcShowAdditionaInformation()
        {
            try
            {
                bool varPossuiServico = false;
                bool varPossuiWithoutService = false;

                // Example: rows with actions BUSCAR and WITHOUT_SERVICE show btExecutar and all
                // three labels. A list whose actions are all empty, or an empty list, hides all
                // four.
                foreach (ListViewItem varViewItem in lstDocs.Items)
                {
                    // Index 4 is the hidden action column (width 0). Every row must have gone
                    // through funcFillDocItem or funcFillEventItem so that this cell exists.
                    string varSubItem = varViewItem.SubItems[4].Text;

                    if (varSubItem.Equals("BUSCAR") || varSubItem.Equals("BAIXAR"))
                    {
                        varPossuiServico = true;
                    }
                    else if (varSubItem.Equals("WITHOUT_SERVICE"))
                    {
                        varPossuiWithoutService = true;
                    }
                }

                btExecutar.Visible = varPossuiServico;

                lbInfoDownManual01.Visible = varPossuiWithoutService;
                lbInfoDownManual02.Visible = varPossuiWithoutService;
                lbInfoDownManual03.Visible = varPossuiWithoutService;
            }
            finally { }
        }


        /// <summary>
        /// Files are processed one at a time. funcLoadFileContent reports its own failures and
        /// returns false rather than throwing, so one bad file does not stop the rest.
        /// </summary>
        private void btImportXml_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog varFile = new OpenFileDialog();
                varFile.Multiselect = true;
                varFile.Filter = "XML Files (*.XML;)|*.XML";
                varFile.Title = "Informe os arquivos que deseja importar";

                if (varFile.ShowDialog() != DialogResult.OK) { return; }

                foreach (string varfilename in varFile.FileNames)
                {
                    funcLoadFileContent(varfilename);
                }

                // Executa novamente a carga para atualizar o ListViewItem

                foreach (ListViewItem varViewItem in lstDocs.Items)
                {
                    // Every row is refilled, not only the new ones. An imported XML can complete a
                    // key already listed as BUSCAR, BAIXAR or WITHOUT_SERVICE, and its row would
                    // otherwise keep the old status.
                    if (typeof(string).Equals(varViewItem.Tag.GetType()))
                    {
                        string varDocKey = (string)varViewItem.Tag;

                        // Chama a função que vai fazer o preenchimento da chave na Grid
                        funcFillDocItem(varViewItem, varDocKey, false);
                    }
                    else if (typeof(Event).Equals(varViewItem.Tag.GetType()))
                    {
                        Event varClEvent = (Event)varViewItem.Tag;

                        funcFillEventItem(varViewItem, varClEvent);
                    }

                }

                funcShowAdditionaInformation();

                varFile.Dispose();
                varFile = null;
            }
            finally { }
        }

        /// <summary>
        /// Shared error box for files that cannot be parsed or whose type the factory does not
        /// return a handler for.
        /// </summary>
        private void funcShowInvalidContent(string pFileName)
        {
            try
            {
                MessageBox.Show("O conteúdo do arquivo é inválido." + Environment.NewLine +
                                "Arquivo : " + pFileName + Environment.NewLine,
                                "Operação Cancelada",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            finally { }
        }

        /// <summary>
        /// Parses one XML file, lets the factory pick a handler for it, saves it through
        /// funcSaveXmlObj, and lists the resulting document key or event. Each failure shows a
        /// message and returns false. Exceptions are caught and shown through frmMensagem, so
        /// callers never receive them.
        /// </summary>
        private bool funcLoadFileContent(string pFileName)
        {
            clsXmlFactory varclsXmlFactory = new clsXmlFactory();

            try
            {
                // Recupera o XmlDocument do XML Selecionado pelo Usuario.
                XmlDocument varXmlDocument = clsXmlHandler.funcGetFile(pFileName);

                if (varXmlDocument == null)
                {
                    funcShowInvalidContent(pFileName);

                    return false;
                }

                // Recupera a Class intXmlObject de acordo com tipo do Documento selecionado pelo Usuario.
                intXmlObject varclsDoc = varclsXmlFactory.funcGetClass(null, varclsConfig, varXmlDocument, false);
                // A null handler is reported the same way as an unreadable file, and nothing is
                // saved.
                if (varclsDoc == null)
                {
                    funcShowInvalidContent(pFileName);

                    return false;
                }

                // Realiza a Leitura do XML e Grava na Base de Dados
                clsReturn varclsReturn = varclsDoc.funcSaveXmlObj(varXmlDocument, null, string.Empty, true);
                // The key object is extracted before the error check. On an error or warning it is
                // discarded below.
                clsObjectKey varclsObject = funcGetDocKey(varclsReturn);

                if (varXmlDocument == null)
                {
                    funcShowInvalidContent(pFileName);

                    return false;
                }

                // A warning cancels the file the same way an error does. The key is not listed,
                // and the messages are shown together with the file name.
                if (varclsReturn.HasError || varclsReturn.HasWarning)
                {
                    String varMsg = string.Empty;

                    foreach (clsMessage varclsMessage in varclsReturn.Messages)
                    {
                        varMsg = varMsg + varclsMessage.Message + Environment.NewLine;
                    }

                    varMsg = varMsg +
                             "Arquivo : " + pFileName + Environment.NewLine;

                    MessageBox.Show(varMsg, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return false;
                }

                // A returned Document wins over an Event. Its key is added with pFileUpload true,
                // so the new row reads "Arquivo carregado com sucesso".
                if (varclsObject.clsDocument != null)
                {
                    // Adiciona a chave no ListViewItem.
                    funcAddKey(varclsObject.clsDocument.Chave, true);
                }
                else
                {
                    funcAddKey(varclsObject.clsEvent);
                }

                return true;
            }
            catch (Exception e)
            {
                clsReturn varMensagem = new clsReturn();
                varMensagem.AddMessage(new clsMessage("E", "999", "Não foi possivel carregar o arquivo o " + pFileName, e));
                frmMensagem varForm = new frmMensagem(varMensagem);
                varForm.ShowDialog(this);
                varForm.Dispose();

                return false;
            }
        }

        /// <summary>
        /// Returns null only for a null input. Otherwise it returns an object whose properties stay
        /// null when no matching value exists. The type tests compare exact runtime types, so a
        /// subclass of Document or Event matches neither branch.
        /// </summary>
        private clsObjectKey funcGetDocKey(clsReturn varclsReturn)
        {
            if (varclsReturn == null)
            {
                return null;
            }

            clsObjectKey varclsObject = new clsObjectKey();

            // Only values named "Object" are used. If several are present, the last Document and
            // the last Event win.
            foreach (clsValue varclsValue in varclsReturn.Values)
            {
                if (varclsValue.Name.Equals("Object"))
                {
                    if (typeof(Document).Equals(varclsValue.ObjDoc.GetType()))
                    {
                        varclsObject.clsDocument = (Document)varclsValue.ObjDoc;
                    }
                    else if (typeof(Event).Equals(varclsValue.ObjDoc.GetType()))
                    {
                        varclsObject.clsEvent = (Event)varclsValue.ObjDoc;
                    }
                }
            }

            return varclsObject;
        }

        /// <summary>
        /// Turns the BUSCAR and BAIXAR rows into Documents and their events, hands both lists to
        /// frmEventConfirm, and then refreshes the whole list. Nothing is collected when the
        /// certificate check fails.
        /// </summary>
        private void btExecutar_Click(object sender, EventArgs e)
        {
            // The certificate is selected first and replaces varclsFilial. The validity check
            // below then runs against the selected one.
            varclsFilial = clsFunction.funcSetCertificate(this, varclsFilial, false, false);

            if (!funcHasCertificate(varclsFilial))
            {
                return;
            }

            List<Event> varListEvent = new List<Event>();

            List<Document> varListDoc = new List<Document>();

            // Verifica qual operacao deve ser executada.
            foreach (ListViewItem varAcaoLV in lstDocs.Items)
            {
                // Cells are read by fixed position: 1 key, 2 type, 4 action. For event rows cell 1
                // holds "key - description", but their action is empty, so they never reach a
                // lookup.
                string varChaveAcao = varAcaoLV.SubItems[1].Text;
                string varStatusAcao = varAcaoLV.SubItems[2].Text;
                string varExecAcao = varAcaoLV.SubItems[4].Text;

                if (!string.IsNullOrEmpty(varExecAcao))
                {
                    Document varclsDoc = null;

                    // Only "BUSCAR" and "BAIXAR" rows are processed. "WITHOUT_SERVICE" and empty
                    // actions fall through to the continue.
                    if (varExecAcao.Equals("BUSCAR"))
                    {
                        // BUSCAR obtains the Document through funcGetDataFromKey with the selected
                        // company. BAIXAR reloads the Document already stored for this CNPJ and
                        // key.
                        varclsDoc = clsFunction.funcGetDataFromKey(varclsFilial, varChaveAcao);
                    }
                    else if (varExecAcao.Equals("BAIXAR"))
                    {
                        varclsDoc = new clsDataDoc().funcGetItemByKey(varclsFilial.CNPJ, varChaveAcao);
                    }
                    else
                        continue;

                    // When no Document was obtained, the row contributes nothing, neither events
                    // nor the document.
                    if (varclsDoc != null)
                    {
                        // Only NFe/NFCe models produce events. For each event type, a stored event
                        // for the key is reused, and otherwise one is built from the template.
                        if (clsFunction.funcIsNFe(varclsDoc.Model))
                        {
                            // Each NFe/NFCe document adds two events in this order: the stored
                            // type-210210 event or a CienciaOperacao template, then the stored
                            // type-959595 event or a DownloadXml template.
                            Event varclsEvent = funcGetEvent(varclsFilial.CNPJ, varChaveAcao, "210210");

                            if (varclsEvent == null)
                            {
                                varclsEvent = new clsEventTemplate().Get(varclsFilial, varclsDoc, clsEventTemplate.enEvent.CienciaOperacao);
                            }

                            varListEvent.Add(varclsEvent);
                        }


                        if (clsFunction.funcIsNFe(varclsDoc.Model))
                        {
                            Event varclsEvent = funcGetEvent(varclsFilial.CNPJ, varChaveAcao, "959595");

                            if (varclsEvent == null)
                            {
                                varclsEvent = new clsEventTemplate().Get(varclsFilial, varclsDoc, clsEventTemplate.enEvent.DownloadXml);
                            }

                            varListEvent.Add(varclsEvent);
                        }

                        // Non-NFe documents are still listed here. If only such rows were
                        // collected, varListEvent stays empty and the method stops at the count
                        // check without a refresh.
                        varListDoc.Add(varclsDoc);
                    }
                }
            }


            // When no row produced an event, the confirmation screen is not opened, even if
            // varListDoc holds documents.
            if (varListEvent.Count == 0)
            {
                return;
            }

            // The company passed here is the one chosen by funcSetCertificate at the start, not
            // necessarily the one the form was built with.
            frmEventConfirm varclsEvents = new frmEventConfirm(varclsFilial, varListEvent, varListDoc);
            varclsEvents.ShowDialog(this);
            varclsEvents.Dispose();

            // All rows are refilled from the database after the confirmation screen, so that
            // documents or XML obtained there update their status and action.
            foreach (ListViewItem varViewItem in lstDocs.Items)
            {
                if (typeof(string).Equals(varViewItem.Tag.GetType()))
                {
                    string varDocKey = (string)varViewItem.Tag;

                    // Chama a função que vai fazer o preenchimento da chave na Grid
                    funcFillDocItem(varViewItem, varDocKey, false);
                }
                else if (typeof(Event).Equals(varViewItem.Tag.GetType()))
                {
                    Event varClEvent = (Event)varViewItem.Tag;

                    funcFillEventItem(varViewItem, varClEvent);
                }
            }

            funcShowAdditionaInformation();
        }


        /// <summary>
        /// btFiltrar also has DialogResult.OK, so Close ends ShowDialog with OK after UserAction is
        /// set.
        /// </summary>
        private void btFiltrar_Click(object sender, EventArgs e)
        {
            // Together with the OK DialogResult of btFiltrar, this tells the caller to filter by
            // funcGetDocKeyList.
            UserAction = "FILTER_BY_KEY";

            Close();
        }


        /// <summary>
        /// Returns the keys in list order. Event rows contribute their document key, so a key may
        /// appear more than once.
        /// </summary>
        public List<string> funcGetDocKeyList()
        {
            List<string> varLstKeys = new List<string>();

            foreach (ListViewItem varViewItem in lstDocs.Items)
            {
                if (typeof(string).Equals(varViewItem.Tag.GetType()))
                {
                    string varDocKey = (string)varViewItem.Tag;

                    varLstKeys.Add(varDocKey);
                }
                else if (typeof(Event).Equals(varViewItem.Tag.GetType()))
                {
                    Event varEvent = (Event)varViewItem.Tag;

                    varLstKeys.Add(varEvent.Chave);
                }

            }

            return varLstKeys;
        }

        /// <summary>
        /// The stored event is looked up by key and event type code. btExecutar_Click treats a null
        /// result as no stored event and builds one from a template.
        /// </summary>
        private Event funcGetEvent(String pFilial, String pChave, String pEvent)
        {
            Event varclsEvento = new clsDataEvent().funcGetItemByChaveTpEvento(pChave, pEvent);

            return varclsEvento;
        }

        /// <summary>
        /// Runs two checks in order, presence and then the validity window. The first that fails
        /// returns false, after a message box when the form is shown.
        /// </summary>
        public bool funcHasCertificate(Filial pFilial)
        {
            X509Certificate2 objX509 = varclsCertificates.funcGetItem(varclsFilial, false, true);

            if (objX509 == null)
            {
                // When the form is not visible, false is returned with no message box.
                if (!Visible) { return false; }

                MessageBox.Show("Nenhum Certificado Digital foi informado para a empresa.",
                                "Operação Cancelada",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);

                return false;
            }

            // The certificate is accepted only inside its NotBefore to NotAfter window, compared
            // with local time.
            if ((objX509.NotAfter < DateTime.Now) || (objX509.NotBefore > DateTime.Now))
            {
                if (!Visible) { return false; }

                MessageBox.Show("O Certificado Digital está fora do prazo de validado.",
                                "Operação Cancelada",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);

                return false;
            }

            return true;
        }

        /// <summary>
        /// One separator is chosen for the whole file: Environment.NewLine if it occurs, else ';',
        /// else a space. Example: "K1;K2" splits into two 44-character keys, but "K1;K2\r\nK3"
        /// splits only on line breaks, so "K1;K2" becomes an 89-character line and is rejected. A
        /// file with bare \n line ends still works, because funcAddKey reads each piece line by
        /// line.
        /// </summary>
        private void btTxtFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog varFile = new OpenFileDialog();
            varFile.Multiselect = false;
            varFile.Filter = "Arquivo TXT (*.TXT;)|*.TXT|Arquivo CSV (*.CSV;)|*.CSV";
            varFile.Title = "Informe um TXT ou CSV com as chaves de acesso";

            if (varFile.ShowDialog() != DialogResult.OK) { return; }

            if (!File.Exists(varFile.FileName))
            {
                return;
            }

            string varConteudo = File.ReadAllText(varFile.FileName);

            string[] varLinhas;


            if (varConteudo.Contains(Environment.NewLine))
            {
                varLinhas = varConteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
            else if (varConteudo.Contains(";"))
            {
                varLinhas = varConteudo.Split(';');
            }
            else
            {
                varLinhas = varConteudo.Split(' ');
            }

            foreach (var varLine in varLinhas)
            {
                // funcAddKey runs once per piece, so the buttons and labels are recomputed after
                // each one.
                funcAddKey(varLine);
            }

        }


        #endregion

        #region Componentes da tela

        private System.ComponentModel.IContainer components;
        private ImageList ImageListDocs;
        private ListView lstDocs;
        private ColumnHeader colChave;
        private ColumnHeader colIcon;
        private ColumnHeader colStatus;
        private TextBox txDocKey;
        private Label lbScreenTitle;
        private Label lbDocKey;
        private Label lbPartnerName;
        private Label lbWarning;
        private Button btEnter;
        private Button btSair;
        private Button btFiltrar;
        private ColumnHeader clTipo;
        private Button btImportXml;
        private Button btExecutar;
        /// <summary>
        /// Width 0 hides the action-code column that funcShowAdditionaInformation and
        /// btExecutar_Click read at index 4.
        /// </summary>
        private ColumnHeader colAction;
        /// <summary>
        /// Empty unless btFiltrar_Click sets it to FILTER_BY_KEY. It is public so it can be read
        /// after the dialog closes.
        /// </summary>
        public String UserAction = String.Empty;
        private Label lbInfoDownManual01;
        private Label lbInfoDownManual02;
        private Label lbInfoDownManual03;
        private Button btTxtFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The AddRange order of the columns here fixes the subitem indexes used throughout the
        /// form. btFiltrar and btSair get the OK and Cancel DialogResults that end ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmDocKey));
            this.ImageListDocs = new System.Windows.Forms.ImageList(this.components);
            this.lstDocs = new System.Windows.Forms.ListView();
            this.colIcon = new System.Windows.Forms.ColumnHeader();
            this.colChave = new System.Windows.Forms.ColumnHeader();
            this.clTipo = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colAction = new System.Windows.Forms.ColumnHeader();
            this.txDocKey = new System.Windows.Forms.TextBox();
            this.lbScreenTitle = new System.Windows.Forms.Label();
            this.lbDocKey = new System.Windows.Forms.Label();
            this.lbPartnerName = new System.Windows.Forms.Label();
            this.lbWarning = new System.Windows.Forms.Label();
            this.btEnter = new System.Windows.Forms.Button();
            this.btSair = new System.Windows.Forms.Button();
            this.btFiltrar = new System.Windows.Forms.Button();
            this.btImportXml = new System.Windows.Forms.Button();
            this.btExecutar = new System.Windows.Forms.Button();
            this.lbInfoDownManual01 = new System.Windows.Forms.Label();
            this.lbInfoDownManual02 = new System.Windows.Forms.Label();
            this.lbInfoDownManual03 = new System.Windows.Forms.Label();
            this.btTxtFile = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ImageListDocs
            // 
            this.ImageListDocs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListDocs.ImageStream")));
            this.ImageListDocs.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageListDocs.Images.SetKeyName(0, "tobesend.png");
            this.ImageListDocs.Images.SetKeyName(1, "ok.png");
            this.ImageListDocs.Images.SetKeyName(2, "error.png");
            // 
            // lstDocs
            // 
            this.lstDocs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colIcon,
            this.colChave,
            this.clTipo,
            this.colStatus,
            this.colAction});
            this.lstDocs.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstDocs.FullRowSelect = true;
            this.lstDocs.Location = new System.Drawing.Point(10, 81);
            this.lstDocs.MultiSelect = false;
            this.lstDocs.Name = "lstDocs";
            this.lstDocs.Size = new System.Drawing.Size(973, 250);
            this.lstDocs.SmallImageList = this.ImageListDocs;
            this.lstDocs.TabIndex = 121;
            this.lstDocs.UseCompatibleStateImageBehavior = false;
            this.lstDocs.View = System.Windows.Forms.View.Details;
            // 
            // colIcon
            // 
            this.colIcon.Text = "";
            this.colIcon.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colIcon.Width = 28;
            // 
            // colChave
            // 
            this.colChave.Text = "Chave";
            this.colChave.Width = 410;
            // 
            // clTipo
            // 
            this.clTipo.Text = "Tipo";
            this.clTipo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.clTipo.Width = 53;
            // 
            // colStatus
            // 
            this.colStatus.Text = "Status e/ou Ação";
            this.colStatus.Width = 454;
            // 
            // colAction
            // 
            this.colAction.Width = 0;
            // 
            // txDocKey
            // 
            this.txDocKey.BackColor = System.Drawing.SystemColors.Info;
            this.txDocKey.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txDocKey.Location = new System.Drawing.Point(10, 51);
            this.txDocKey.MaxLength = 255;
            this.txDocKey.Name = "txDocKey";
            this.txDocKey.Size = new System.Drawing.Size(390, 22);
            this.txDocKey.TabIndex = 120;
            this.txDocKey.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txDocKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txDocKey_KeyDown);
            // 
            // lbScreenTitle
            // 
            this.lbScreenTitle.AutoSize = true;
            this.lbScreenTitle.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbScreenTitle.Location = new System.Drawing.Point(9, 7);
            this.lbScreenTitle.Name = "lbScreenTitle";
            this.lbScreenTitle.Size = new System.Drawing.Size(77, 14);
            this.lbScreenTitle.TabIndex = 119;
            this.lbScreenTitle.Text = "Empresa : ";
            // 
            // lbDocKey
            // 
            this.lbDocKey.AutoSize = true;
            this.lbDocKey.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDocKey.Location = new System.Drawing.Point(9, 32);
            this.lbDocKey.Name = "lbDocKey";
            this.lbDocKey.Size = new System.Drawing.Size(241, 14);
            this.lbDocKey.TabIndex = 118;
            this.lbDocKey.Text = "Informe a chave e pressione [ENTER]";
            // 
            // lbPartnerName
            // 
            this.lbPartnerName.AutoSize = true;
            this.lbPartnerName.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lbPartnerName.Location = new System.Drawing.Point(550, 382);
            this.lbPartnerName.Name = "lbPartnerName";
            this.lbPartnerName.Size = new System.Drawing.Size(0, 13);
            this.lbPartnerName.TabIndex = 117;
            // 
            // lbWarning
            // 
            this.lbWarning.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbWarning.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWarning.Location = new System.Drawing.Point(525, 27);
            this.lbWarning.Name = "lbWarning";
            this.lbWarning.Size = new System.Drawing.Size(292, 45);
            this.lbWarning.TabIndex = 125;
            this.lbWarning.Text = "Para carregar varias chaves, copie as mesmas utilizando [  CTRL + C  ] e depois co" +
    "loque no campo Chave utilizando as teclas [ CTRL + V ].";
            this.lbWarning.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btEnter
            // 
            this.btEnter.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btEnter.Location = new System.Drawing.Point(404, 49);
            this.btEnter.Name = "btEnter";
            this.btEnter.Size = new System.Drawing.Size(60, 25);
            this.btEnter.TabIndex = 124;
            this.btEnter.Text = "&Enter";
            this.btEnter.UseVisualStyleBackColor = true;
            this.btEnter.Click += new System.EventHandler(this.btEnter_Click);
            // 
            // btSair
            // 
            this.btSair.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btSair.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSair.Location = new System.Drawing.Point(10, 347);
            this.btSair.Name = "btSair";
            this.btSair.Size = new System.Drawing.Size(70, 34);
            this.btSair.TabIndex = 123;
            this.btSair.Text = "&Sair";
            this.btSair.UseVisualStyleBackColor = true;
            this.btSair.Click += new System.EventHandler(this.btSair_Click);
            // 
            // btFiltrar
            // 
            this.btFiltrar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btFiltrar.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btFiltrar.Location = new System.Drawing.Point(833, 347);
            this.btFiltrar.Name = "btFiltrar";
            this.btFiltrar.Size = new System.Drawing.Size(150, 34);
            this.btFiltrar.TabIndex = 122;
            this.btFiltrar.Text = "&Filtrar por Chaves";
            this.btFiltrar.UseVisualStyleBackColor = true;
            this.btFiltrar.Click += new System.EventHandler(this.btFiltrar_Click);
            // 
            // btImportXml
            // 
            this.btImportXml.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btImportXml.ForeColor = System.Drawing.Color.Blue;
            this.btImportXml.Location = new System.Drawing.Point(849, 27);
            this.btImportXml.Name = "btImportXml";
            this.btImportXml.Size = new System.Drawing.Size(134, 37);
            this.btImportXml.TabIndex = 126;
            this.btImportXml.Text = "&Importar arquivo(s) XML de pasta ...";
            this.btImportXml.UseVisualStyleBackColor = true;
            this.btImportXml.Click += new System.EventHandler(this.btImportXml_Click);
            // 
            // btExecutar
            // 
            this.btExecutar.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btExecutar.Location = new System.Drawing.Point(677, 347);
            this.btExecutar.Name = "btExecutar";
            this.btExecutar.Size = new System.Drawing.Size(150, 34);
            this.btExecutar.TabIndex = 127;
            this.btExecutar.Text = "&Executar ações";
            this.btExecutar.UseVisualStyleBackColor = true;
            this.btExecutar.Visible = false;
            this.btExecutar.Click += new System.EventHandler(this.btExecutar_Click);
            // 
            // lbInfoDownManual01
            // 
            this.lbInfoDownManual01.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbInfoDownManual01.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lbInfoDownManual01.Location = new System.Drawing.Point(228, 332);
            this.lbInfoDownManual01.Name = "lbInfoDownManual01";
            this.lbInfoDownManual01.Size = new System.Drawing.Size(339, 28);
            this.lbInfoDownManual01.TabIndex = 128;
            this.lbInfoDownManual01.Text = "A SEFAZ não disponiliza um serviço de download de XML por Chave de Acesso para XM" +
    "L de NFCe, CTe e MDFe.";
            this.lbInfoDownManual01.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbInfoDownManual01.Visible = false;
            // 
            // lbInfoDownManual02
            // 
            this.lbInfoDownManual02.AutoSize = true;
            this.lbInfoDownManual02.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbInfoDownManual02.ForeColor = System.Drawing.Color.Purple;
            this.lbInfoDownManual02.Location = new System.Drawing.Point(257, 363);
            this.lbInfoDownManual02.Name = "lbInfoDownManual02";
            this.lbInfoDownManual02.Size = new System.Drawing.Size(280, 13);
            this.lbInfoDownManual02.TabIndex = 129;
            this.lbInfoDownManual02.Text = "Sendo assim, utilize um dos seguintes botões : ";
            this.lbInfoDownManual02.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbInfoDownManual02.Visible = false;
            // 
            // lbInfoDownManual03
            // 
            this.lbInfoDownManual03.AutoSize = true;
            this.lbInfoDownManual03.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbInfoDownManual03.ForeColor = System.Drawing.Color.Purple;
            this.lbInfoDownManual03.Location = new System.Drawing.Point(205, 380);
            this.lbInfoDownManual03.Name = "lbInfoDownManual03";
            this.lbInfoDownManual03.Size = new System.Drawing.Size(385, 13);
            this.lbInfoDownManual03.TabIndex = 130;
            this.lbInfoDownManual03.Text = "[Importar arquivo(s) XML de pasta] ou [Buscar na SEFAZ]";
            this.lbInfoDownManual03.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbInfoDownManual03.Visible = false;
            // 
            // btTxtFile
            // 
            this.btTxtFile.Location = new System.Drawing.Point(470, 50);
            this.btTxtFile.Name = "btTxtFile";
            this.btTxtFile.Size = new System.Drawing.Size(27, 22);
            this.btTxtFile.TabIndex = 225;
            this.btTxtFile.Tag = "";
            this.btTxtFile.Text = "...";
            this.btTxtFile.UseVisualStyleBackColor = true;
            this.btTxtFile.Click += new System.EventHandler(this.btTxtFile_Click);
            // 
            // frmDocKey
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(995, 398);
            this.Controls.Add(this.btTxtFile);
            this.Controls.Add(this.lbInfoDownManual03);
            this.Controls.Add(this.lbInfoDownManual02);
            this.Controls.Add(this.lbInfoDownManual01);
            this.Controls.Add(this.btExecutar);
            this.Controls.Add(this.btImportXml);
            this.Controls.Add(this.lstDocs);
            this.Controls.Add(this.txDocKey);
            this.Controls.Add(this.lbScreenTitle);
            this.Controls.Add(this.lbDocKey);
            this.Controls.Add(this.lbPartnerName);
            this.Controls.Add(this.lbWarning);
            this.Controls.Add(this.btEnter);
            this.Controls.Add(this.btSair);
            this.Controls.Add(this.btFiltrar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmDocKey";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fiscal.io - Informe a Chave dos Documentos";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }


    /// <summary>
    /// Result of funcGetDocKey. Either property may stay null when the save returned no matching
    /// object.
    /// </summary>
    public class clsObjectKey
    {
        /// <summary>
        /// Set from the last Document value found by funcGetDocKey. funcLoadFileContent uses it in
        /// preference to clsEvent.
        /// </summary>
        public Document clsDocument { get; set; }
        /// <summary>
        /// Consulted only when clsDocument is null, and passed to the event overload of funcAddKey.
        /// </summary>
        public Event clsEvent { get; set; }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Lists shared by the screens.
    /// </summary>
    public static partial class clsMonGeral
    {
        /// <summary>
        /// What a channel is for: RECEIV reads XML into the program, SENDER writes it out.
        /// </summary>
        public static List<clsObjectType> funcGetChannelProposalList()
        {
            return new List<clsObjectType>
            {
                new clsObjectType { Value = "RECEIV", Name = "Recebimento (entrada de XML)" },
                new clsObjectType { Value = "SENDER", Name = "Envio (saída de XML)" }
            };
        }

        /// <summary>
        /// Tells the user that a locked feature (its description from the catalogue, when there)
        /// is part of the paid plans.
        /// </summary>
        public static async Task funcGetSalesActionAsync(string pFeatExtId)
        {
            Feature varFeature = string.IsNullOrEmpty(pFeatExtId) ? null : await Task.Run(() => new clsDataFeature().funcGetItemByExtId(pFeatExtId));
            string varText = varFeature == null ? string.Empty : varFeature.FeatDescFunc + Environment.NewLine + Environment.NewLine + varFeature.FeatLongText + Environment.NewLine + Environment.NewLine;
            MessageBox.Show(varText + "Este recurso está disponível somente nos planos pagos.", "Recurso bloqueado", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// How a channel moves the files; the values clsInterfaceFactory and the receivers and
        /// senders test.
        /// </summary>
        public static List<clsObjectType> funcGetChannelTypeList()
        {
            return new List<clsObjectType>
            {
                new clsObjectType { Value = "FOLDER", Name = "Pasta" },
                new clsObjectType { Value = "FTP", Name = "FTP / SFTP" },
                new clsObjectType { Value = "EMAIL", Name = "E-mail" },
                new clsObjectType { Value = "SOCKET", Name = "Socket" },
                new clsObjectType { Value = "API", Name = "API Web" }
            };
        }
            /// <summary>
        /// Reads the tags into the two tables the document lists draw with (code to name, code to
        /// HTML colour) and builds their context menu: copy key, transfer company, one item per
        /// tag and "no tag" (the item's Tag holds the code), note, reset document and remove note.
        /// A null handler leaves its item out.
        /// </summary>
        public static async Task<bool> funcLoadTagsAsync(Hashtable pColorList, Hashtable pTagList, ContextMenuStrip pMenu, EventHandler pCopyDocKey, EventHandler pTransferFilial, EventHandler pSetTag, EventHandler pSetDocNote, EventHandler pDocReset, EventHandler pRemoveDocNote)
        {
            List<Tag> varTagList = await new clsDataTag().funcGetListAsync();
            pColorList.Clear();
            pTagList.Clear();
            pMenu.Items.Clear();
            funcAddMenuItem(pMenu, "Copiar chave de acesso", null, pCopyDocKey);
            funcAddMenuItem(pMenu, "Transferir para outra empresa", "TRANSFER", pTransferFilial);
            if (pSetTag != null)
            {
                pMenu.Items.Add(new ToolStripSeparator());
                foreach (Tag varTag in varTagList)
                {
                    pTagList[varTag.Code] = varTag.Nome;
                    pColorList[varTag.Code] = varTag.Color;
                    funcAddMenuItem(pMenu, "Etiqueta: " + varTag.Nome, varTag.Code, pSetTag);
                }
                funcAddMenuItem(pMenu, "Remover etiqueta", string.Empty, pSetTag);
            }
            pMenu.Items.Add(new ToolStripSeparator());
            funcAddMenuItem(pMenu, "Comentário", null, pSetDocNote);
            funcAddMenuItem(pMenu, "Reiniciar documento", null, pDocReset);
            funcAddMenuItem(pMenu, "Remover comentário", null, pRemoveDocNote);
            return true;
        }

        private static void funcAddMenuItem(ContextMenuStrip pMenu, string pText, string pTag, EventHandler pHandler)
        {
            if (pHandler == null) { return; }
            ToolStripMenuItem varItem = new ToolStripMenuItem(pText) { Tag = pTag };
            varItem.Click += pHandler;
            pMenu.Items.Add(varItem);
        }

        /// <summary>
        /// Shows each document: its PDF preview (pShowPDF), and its data and stored XML in
        /// frmDocViewer (pShowXML, or when no PDF is asked or can be made). pShowEDI has no viewer of its own, so
        /// it shows the data as well.
        /// </summary>
        public static async Task funcDocViewerAsync(Form pOwner, List<Document> pDocList, bool pShowPDF = true, bool pShowXML = false, bool pShowEDI = false)
        {
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            foreach (Document varDoc in pDocList)
            {
                clsEventData varclsEvtData = new clsEventData();
                XmlDocument varXml = await Task.Run(() => clsEvtFormHelper.funcGetDocXml(varclsEvtData, varDoc, varclsConfig));
                bool varPdfShown = false;
                if (pShowPDF)
                {
                    Filial varFilial = clsEvtFormHelper.funcGetFilial(varclsEvtData, varDoc);
                    string varModel = clsFunction.IsEmpty(varDoc.Model) ? clsFunction.funcGetDFeModel(varDoc.Chave) : varDoc.Model;
                    intXmlObject varXmlObject = varFilial == null ? null : new clsXmlFactory().funcGetDocClass(varFilial, varclsConfig, varModel, false);
                    intPdfObject varPdf = varXmlObject == null ? null : new clsPdfFactory().funcGetDocClass(varFilial, varXmlObject, varModel);
                    if (varPdf != null && varXml != null)
                    {
                        varPdf.funcPreview(varDoc.Chave, true);
                        varPdfShown = true;
                    }
                }
                if (pShowXML || pShowEDI || !varPdfShown)
                {
                    using (screen.fiscal.io.frmDocViewer varForm = new screen.fiscal.io.frmDocViewer(varDoc, varXml))
                    {
                        varForm.ShowDialog(pOwner);
                    }
                }
            }
        }

        /// <summary>
        /// The company with a certificate to sign with (clsFunction.funcSetCertificate, off the
        /// screen's thread): pReload reads the stores again first, whole, as the expiry notices
        /// look up expired certificates too. The same object comes back, its certificate saved
        /// when one of its CNPJ/CPF was chosen, unchanged when none was found (a company that
        /// never had one keeps its Certificado empty, for the caller to skip it).
        /// </summary>
        public static async Task<T> funcSetCertificateAsync<T>(IWin32Window pOwner, T pFilial, bool pReload) where T : Filial
        {
            return (T)await Task.Run(() =>
            {
                if (pReload)
                {
                    clsSingleCertificates.Instance.funcGetList(true);
                }
                return clsFunction.funcSetCertificate(pOwner, pFilial, false, false);
            });
        }
    }
}

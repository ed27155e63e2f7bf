using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Runs what the user asked for the selected documents (clsEventData.EvtUserType, or the code
    /// TypeList gives the document's type): the status query of each document (949494 simple, the
    /// documents issued in the last six months; 747474 full, any date), the XML download
    /// ("DOWNLOAD", with the Ciência before it for an NF-e not yet manifested) or one event of
    /// clsEventTemplate for each document (the manifestations, the CT-e's disagreement). Events go
    /// to the form of clsEvtFormFactory, which sends them on confirmation.
    /// </summary>
    public class clsEvtService
    {
        public const string consStatusSimple = "949494";
        public const string consStatusFull = "747474";

        /// <summary>A document whose XML is not kept yet; a cancelled one has no XML to give.</summary>
        public bool IsToDown(Document pclsDoc)
        {
            return pclsDoc != null && clsFunction.IsEmpty(pclsDoc.HasXml) && clsFunction.IsEmpty(pclsDoc.Canceled);
        }

        public async Task<clsReturn> funcExecuteAsync(Form pOwner, clsEventData pclsEvtData)
        {
            clsReturn varclsReturn = new clsReturn();
            pclsEvtData.HasDocSelect = pclsEvtData.DocList.Count > 0;
            pclsEvtData.EvtDownload = clsFunction.IsEqual(pclsEvtData.EvtUserType, "DOWNLOAD");
            pclsEvtData.EvtStatQuery = clsFunction.IsEqual(pclsEvtData.EvtUserType, consStatusSimple, consStatusFull);

            if (!pclsEvtData.HasDocSelect)
            {
                varclsReturn.AddMessage(new clsMessage("W", "001", "Nenhum documento selecionado para o evento !!!"));
                return funcShowReturn(pOwner, varclsReturn);
            }

            foreach (Document varclsDoc in pclsEvtData.DocList)
            {
                string varEvtType;
                if (!pclsEvtData.TypeList.TryGetValue(clsFunction.funcGetDocType(varclsDoc.Model), out varEvtType)) varEvtType = pclsEvtData.EvtUserType;
                Filial varclsFilial = pclsEvtData.FilialList.FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, varclsDoc.Filial));
                if (varclsFilial == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "002", "Chave " + varclsDoc.Chave + " : a empresa " + varclsDoc.Filial + " não está selecionada."));
                    continue;
                }

                if (pclsEvtData.EvtStatQuery)
                {
                    // A consulta simples fica nos documentos dos últimos seis meses.
                    DateTime varDtEmi = clsFunction.funcGetDate(varclsDoc.DtEmi, true);
                    if (clsFunction.IsEqual(varEvtType, consStatusSimple) && varDtEmi != DateTime.MinValue && varDtEmi < DateTime.Today.AddMonths(-6))
                    {
                        varclsReturn.AddMessage(new clsMessage("W", "003", "Chave " + varclsDoc.Chave + " : emitido há mais de seis meses, use a Consulta Completa."));
                        continue;
                    }
                    intDocStatus varclsStatus = new clsDocStatusFactory().funcGetClass(varclsDoc.Model, varclsFilial, varclsDoc);
                    if (varclsStatus == null)
                    {
                        varclsReturn.AddMessage(new clsMessage("W", "004", "Chave " + varclsDoc.Chave + " : modelo sem consulta de situação na SEFAZ."));
                        continue;
                    }
                    varclsReturn.AddRange(await varclsStatus.funcExecuteAsync());
                    continue;
                }

                if (pclsEvtData.EvtDownload)
                {
                    if (clsFunction.funcIsNFe(varclsDoc.Model) && clsFunction.IsEmpty(varclsDoc.ManifCode))
                    {
                        pclsEvtData.EvtList.Add(new clsEventTemplate().Get(varclsFilial, varclsDoc, clsEventTemplate.enEvent.CienciaOperacao));
                    }
                    pclsEvtData.EvtList.Add(new clsEventTemplate().Get(varclsFilial, varclsDoc, clsEventTemplate.enEvent.DownloadXml));
                    continue;
                }

                clsEventTemplate.enEvent varTemplate = funcGetTemplate(varEvtType);
                if (varTemplate == clsEventTemplate.enEvent.None)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "005", "Chave " + varclsDoc.Chave + " : o evento " + varEvtType + " não está disponível."));
                    continue;
                }
                pclsEvtData.EvtList.Add(new clsEventTemplate().Get(varclsFilial, varclsDoc, varTemplate));
            }

            if (pclsEvtData.EvtList.Count == 0)
            {
                return funcShowReturn(pOwner, varclsReturn);
            }

            // frmEventConfirm lista os eventos e os envia quando o usuário confirma.
            using (Form varForm = clsEvtFormFactory.Create(pclsEvtData.EvtUserType, pclsEvtData))
            {
                varForm.ShowDialog(pOwner);
            }
            varclsReturn.UserCancel = pclsEvtData.Cancel;
            return funcShowReturn(pOwner, varclsReturn);
        }

        private static clsEventTemplate.enEvent funcGetTemplate(string pEvtType)
        {
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();
            if (pEvtType == varclsDFeCodes.GetNFeAcknow()) return clsEventTemplate.enEvent.CienciaOperacao;
            if (pEvtType == varclsDFeCodes.GetNFeConfirm()) return clsEventTemplate.enEvent.ConfirmacaoOperacao;
            if (pEvtType == varclsDFeCodes.GetNFeDisagree()) return clsEventTemplate.enEvent.OperacaoNaoRealizada;
            if (pEvtType == varclsDFeCodes.GetNFeUnknow()) return clsEventTemplate.enEvent.OperacaoDesconhecida;
            if (pEvtType == varclsDFeCodes.GetCTeSrvDisagree()) return clsEventTemplate.enEvent.ServicoEmDesacordo;
            return clsEventTemplate.enEvent.None;
        }

        /// <summary>The messages of the run, shown to the user when the screen is on view.</summary>
        private static clsReturn funcShowReturn(Form pOwner, clsReturn pclsReturn)
        {
            if (pclsReturn.Messages.Count > 0 && pOwner != null && pOwner.Visible)
            {
                using (frmMensagem varForm = new frmMensagem(pclsReturn))
                {
                    varForm.ShowDialog(pOwner);
                }
            }
            return pclsReturn;
        }
    }
}

/*
 * Checks each NFe's freight modality (ModFrete) against the CTe that reference it. A
 * CTe_NFE_MODFRETE_ERR status row is inserted on any CTe whose taker or issuer conflicts with the
 * modality. The entry point accepts either an NFe or another document. For another document, it
 * checks every non-canceled NFe that the document references. funcAnalizeDoc then reloads all CTe
 * linked to that NFe, so analysing one CTe also re-checks the other CTe of the same NFe.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class clsTaskCheckModFrete : clsAbsAnalizer, intTaskAnalizer
    {

        public clsReturn funcExecute(Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The NFe model is tested on the Model field here. Every other model goes through
                // the link lookup instead.
                if (clsFunction.funcIsNFe(pDocument.Model) )
                {
                    funcAnalizeDoc(pDocument);
                }
                else
                {
                    foreach (Document varDocNFe in funcGetNFeListByDocKey(pDocument.Chave))
                    {
                        funcAnalizeDoc(varDocNFe);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops analysis of any remaining NFe and is returned as an E message
                // with code 999.
                varclsReturnFunc.AddMessage(new clsMessage("E" , "999","Ocorreu um erro na função clsTaskNFeRptInCTe->funcExecute" , ex));
            }


            return varclsReturnFunc;
        }


        private clsReturn funcAnalizeDoc(Document pDocNFe)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            List<Document> varDocumentCTeList = new List<Document>();

            // An NFe with no XML flag or no ModFrete value cannot be checked and produces no
            // status change.
            if (clsFunction.funcIsNFe(pDocNFe.Model) == false)
            {
                return varclsReturnFunc;
            }

            if (string.IsNullOrEmpty(pDocNFe.HasXml))
            {
                return varclsReturnFunc;
            }

            if (string.IsNullOrEmpty(pDocNFe.ModFrete))
            {
                return varclsReturnFunc;
            }

            List<Document> varDocListTemp = funcGetCTeListByRefKey(pDocNFe.Chave);
            List<Document> varDocOKList = new List<Document>();

            foreach (Document varDocument in varDocListTemp)
            {
                // A canceled CTe has its modality error removed, so an earlier flag does not
                // remain, and it skips the checks.
                if (!string.IsNullOrEmpty(varDocument.Canceled))
                {
                    funcRemoveStatus(varDocument, consCTE_NFE_MODFRETE_ERR);
                    continue;
                }

                varDocOKList.Add(varDocument);
            }

            foreach (Document varDocCTe in varDocOKList)
            {
                // These IDs are read through funcGetValue and compared with exact string equality.
                // The NFe values are the same for every CTe in the loop.
                string pDestinID = clsFunction.funcGetValue(pDocNFe.DestinID);
                string pEmitID = clsFunction.funcGetValue(pDocNFe.EmitID);
                string pTranspID = clsFunction.funcGetValue(pDocNFe.TranspID);
                string pTomaID = clsFunction.funcGetValue(varDocCTe.TomaID);
                string pTranspID2 = clsFunction.funcGetValue(varDocCTe.EmitID);


                //ModFrete = 0 (Remetente) não pode ter o Destinatário como tomador
                if (pDocNFe.ModFrete.Equals("0") && pTomaID.Equals(pDestinID))
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Frete por conta do Remetente(CIF) mas CTe emitido para Destinatário(FOB)"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }

                //ModFrete = 1 (Destinatário) não pode ter o Remetente como tomador
                else if (pDocNFe.ModFrete.Equals("1") && pTomaID.Equals(pEmitID))
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Frete por conta do Destinatário(FOB) mas CTe emitido para Remetente(CIF)"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }

                //ModFrete = 2 (Terceiros) não pode ter Destinatário nem Remetente como tomador
                else if (pDocNFe.ModFrete.Equals("2") && pTomaID.Equals(pDestinID))
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Frete por conta do Terceiros mas CTe emitido para Destinatário(FOB)"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }
                else if (pDocNFe.ModFrete.Equals("2") && pTomaID.Equals(pEmitID))
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Frete por conta do Terceiros mas CTe emitido para Remetente(CIF)"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }

                //ModFrete = 3 (Próprio Remetente) só pode se o CTe for emitido pelo Remetente
                else if (pDocNFe.ModFrete.Equals("3") && pTranspID2.Equals(pEmitID) == false)
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Transporte Próprio por conta do Remetente mas CTe emitidor por Terceiros"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }

                //ModFrete = 4 (Próprio Destinatário) só pode se o CTe for emitido pelo Destinatário
                else if (pDocNFe.ModFrete.Equals("4") && pTranspID2.Equals(pDestinID) == false)
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "Transporte Próprio por conta do Destinatário mas CTe emitidor por Terceiros"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }
                else if (pDocNFe.ModFrete.Equals("9"))
                {
                    DocStatus pDocStatus = new DocStatus
                    {
                        Filial = varDocCTe.Filial,
                        Chave = varDocCTe.Chave,
                        Status = consCTE_NFE_MODFRETE_ERR,
                        Reason = "CTE emitido para uma NFe sem incidência de Frete"
                    };
                    varclsDataDocStat.funcInsert(pDocStatus);
                }
            }

            return varclsReturnFunc;
        }

    }
}

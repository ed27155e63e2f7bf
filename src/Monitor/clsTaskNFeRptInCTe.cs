using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    /// <summary>
    /// Flags an NF-e carried by more than one CT-e that is not cancelled, writing a
    /// NFE_REPEATED_IN_CTES status on the NF-e; the status is removed once it no longer holds.
    /// </summary>
    public class clsTaskNFeRptInCTe : clsAbsAnalizer, intTaskAnalizer
    {
        public clsReturn funcExecute(Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // An NF-e is checked directly; a CT-e has each NF-e it carries checked.
                if (clsFunction.funcIsNFe(pDocument.Model))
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
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Ocorreu um erro na função clsTaskNFeRptInCTe->funcExecute", ex));
            }
            return varclsReturnFunc;
        }

        private void funcAnalizeDoc(Document pDocNFe)
        {
            List<Document> varDocCTeList = funcGetCTeListByRefKey(pDocNFe.Chave).Where(r => string.IsNullOrEmpty(r.Canceled)).ToList();

            if (varDocCTeList.Count <= 1 || !string.IsNullOrEmpty(pDocNFe.Canceled))
            {
                funcRemoveStatus(pDocNFe, consNFE_REPEATED_IN_CTES);
                return;
            }

            varclsDataDocStat.funcInsert(new DocStatus
            {
                Filial = pDocNFe.Filial,
                Chave = pDocNFe.Chave,
                Status = consNFE_REPEATED_IN_CTES,
                Reason = "NFe transportada em " + varDocCTeList.Count + " CTes: " + string.Join(", ", varDocCTeList.Select(r => r.Num))
            });
        }
    }
}

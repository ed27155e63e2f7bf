using System;

namespace Monitor
{
    /// <summary>
    /// Flags an NF-e whose freight is hired (ModFrete 0, 1 or 2) and that no CT-e that is not
    /// cancelled carries yet, writing a NFE_TRANSPORT_PENDEN status; a CT-e that carries it removes it.
    /// </summary>
    public class clsTaskNFePendCTe : clsAbsAnalizer, intTaskAnalizer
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
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Ocorreu um erro na função clsTaskNFePendCTe->funcExecute", ex));
            }
            return varclsReturnFunc;
        }

        private void funcAnalizeDoc(Document pDocNFe)
        {
            string varModFrete = clsFunction.funcGetValue(pDocNFe.ModFrete);
            bool varHiredFreight = varModFrete == "0" || varModFrete == "1" || varModFrete == "2";

            if (string.IsNullOrEmpty(pDocNFe.HasXml) || !string.IsNullOrEmpty(pDocNFe.Canceled) || !varHiredFreight
                || funcGetCTeListByRefKey(pDocNFe.Chave).Exists(r => string.IsNullOrEmpty(r.Canceled)))
            {
                funcRemoveStatus(pDocNFe, consNFE_TRANSPORT_PENDEN);
                return;
            }

            varclsDataDocStat.funcInsert(new DocStatus
            {
                Filial = pDocNFe.Filial,
                Chave = pDocNFe.Chave,
                Status = consNFE_TRANSPORT_PENDEN,
                Reason = "Frete contratado (ModFrete " + varModFrete + ") sem CTe de transporte"
            });
        }
    }
}

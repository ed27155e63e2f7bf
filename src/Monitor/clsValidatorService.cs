/*
 * Validates the stored XML of each document that has one and keeps a validation-error status in
 * step with the result. For every such document the old error status is deleted first. A new
 * status, carrying the reason, is inserted only when funcValidate returns text. A document that
 * now passes therefore loses its mark, while documents without XML are skipped and keep whatever
 * status they had. funcValidate runs on a worker thread and returns an empty string on success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// Checks the XML kept for each document that has one: it must be found, be read as XML and
    /// carry the document's access key.
    /// </summary>
    public class clsValidatorService : clsAbsValidator
    {
        public override async Task<clsReturn> funcExecuteAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            foreach (Document varDocument in pDocList)
            {
                if (clsFunction.IsEmpty(varDocument.HasXml)) { continue; }

                string varError = await Task.Run(() => funcValidate(varDocument, varclsConfig));
                varclsDataDocStat.funcDelete(new DocStatus { Filial = varDocument.Filial, Chave = varDocument.Chave, Status = consXML_VALIDATION_ERR });
                if (!clsFunction.IsEmpty(varError))
                {
                    varclsDataDocStat.funcInsert(new DocStatus { Filial = varDocument.Filial, Chave = varDocument.Chave, Status = consXML_VALIDATION_ERR, Reason = varError });
                    varclsReturn.AddMessage(new clsMessage("E", "001", varDocument.Chave + ": " + varError));
                }
            }
            return varclsReturn;
        }

        private static string funcValidate(Document pDocument, Configuration pclsConfig)
        {
            XmlDocument varXml;
            try
            {
                // Any exception while loading counts as an unreadable XML, and its message is kept
                // in the reason.
                varXml = clsEvtFormHelper.funcGetDocXml(new clsEventData(), pDocument, pclsConfig);
            }
            catch (Exception ex)
            {
                return "XML ilegível: " + ex.Message;
            }
            if (varXml == null) { return "XML não encontrado"; }

            // infNFe, infCte and infMDFe carry the key in their Id, after the model's letters.
            foreach (string varTag in new[] { "infNFe", "infCte", "infMDFe" })
            {
                // The "*" namespace matches the tag in any namespace. Only the first element of
                // each name is checked, and the first whose Id ends with the key passes.
                if (varXml.GetElementsByTagName(varTag, "*").Count > 0
                    && ((XmlElement)varXml.GetElementsByTagName(varTag, "*")[0]).GetAttribute("Id").EndsWith(pDocument.Chave))
                {
                    return string.Empty;
                }
            }
            return "A chave do XML não é a do documento";
        }
    }
}

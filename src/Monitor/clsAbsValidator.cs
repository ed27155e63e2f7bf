using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// What a check of the documents' XML finds is kept as their XML_VALIDATION_ERR status, its
    /// reason the finding; a document that passes has none.
    /// </summary>
    public abstract class clsAbsValidator
    {
        public static string consXML_VALIDATION_ERR = "XML_VALIDATION_ERR";

        protected clsDataDocStatus varclsDataDocStat = new clsDataDocStatus();

        /// <summary>Checks each document, keeping or clearing its finding.</summary>
        public abstract Task<clsReturn> funcExecuteAsync(List<Document> pDocList);

        /// <summary>The finding kept for the document; empty when it passed or was not checked.</summary>
        public string funcGetDesc(Document pDocument)
        {
            DocStatus varDocStatus = varclsDataDocStat.funcGetItemByKey(pDocument.Filial, pDocument.Chave, consXML_VALIDATION_ERR);
            return varDocStatus == null ? string.Empty : clsFunction.funcGetValue(varDocStatus.Reason);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The query of the report of NF-e carried by more than one CT-e: the documents of the filter
    /// that the analyser marked NFE_REPEATED_IN_CTES, with the name of their receiver, the
    /// analyser's reason and the XML check's finding. Its values are in Parameters.
    /// </summary>
    public class clsSrvTabDocNFeRptInCTe
    {
        public Dapper.DynamicParameters Parameters { get; private set; }

        public Task<string> funcGetSqlStrSelectAsync(clsDataFilter pclsDataFilter)
        {
            Parameters = new Dapper.DynamicParameters();
            Parameters.Add("pReasonStatus", clsAbsAnalizer.consNFE_REPEATED_IN_CTES);
            Parameters.Add("pXmlStatus", clsAbsValidator.consXML_VALIDATION_ERR);
            string varColumns = "Document.*"
                + ", (Select max(Name) from Partner Where Partner.ID = Document.RecebeID) as RecebeNome"
                + ", (Select max(Reason) from DocStatus Where DocStatus.Filial = Document.Filial and DocStatus.Chave = Document.Chave and DocStatus.Status = @pReasonStatus) as Reason"
                + ", (Select max(Reason) from DocStatus Where DocStatus.Filial = Document.Filial and DocStatus.Chave = Document.Chave and DocStatus.Status = @pXmlStatus) as XmlError";
            return Task.FromResult(new clsDataDoc().funcGetSqlByFilter(pclsDataFilter, new List<string> { clsAbsAnalizer.consNFE_REPEATED_IN_CTES }, Parameters, varColumns));
        }
    }
}

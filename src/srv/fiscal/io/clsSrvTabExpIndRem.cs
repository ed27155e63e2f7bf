using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// The query of the export remittance report: the NF-e with a CFOP of remittance with the
    /// purpose of export (5501, 5502, 6501, 6502) of the filter's companies (all, when it names
    /// none), issued in its date
    /// range (or of its access keys), newest first. By producer the companies issued them; by
    /// exporter the companies received them. The values go as parameters (SqlParam).
    /// </summary>
    public class clsSrvTabExpIndRem
    {
        public static readonly string[] consCfopRemExpList = { "5501", "5502", "6501", "6502" };

        private string _ViewType = "Producer";

        /// <summary>The parameters of the last query text made.</summary>
        public Dapper.DynamicParameters SqlParam { get; private set; } = new Dapper.DynamicParameters();

        public void funcSetViewType(clsObjectType pViewType)
        {
            _ViewType = clsFunction.funcGetValue(pViewType?.Value, "Producer");
        }

        /// <summary>Empty with no filter.</summary>
        public Task<string> funcGetSqlStrSelectAsync(clsDataFilter pclsDataFilter)
        {
            SqlParam = new Dapper.DynamicParameters();
            if (pclsDataFilter == null) { return Task.FromResult(string.Empty); }

            var varWhere = new System.Collections.Generic.List<string> { "Document.Model = '55'" };
            varWhere.Add("(" + string.Join(" or ", consCfopRemExpList.Select((r, i) => "Document.CFOPList like @pCfop" + i)) + ")");
            for (int i = 0; i < consCfopRemExpList.Length; i++) { SqlParam.Add("pCfop" + i, "%" + consCfopRemExpList[i] + "%"); }
            if (pclsDataFilter.FilialList.Count > 0)
            {
                varWhere.Add("Document.Filial in @pFilList");
                SqlParam.Add("pFilList", pclsDataFilter.FilialList.Select(r => r.CNPJ).ToList());
            }
            varWhere.Add(clsFunction.IsEqual(_ViewType, "Exporter") ? "Document.DestinID = Document.Filial" : "Document.EmitID = Document.Filial");
            if (pclsDataFilter.DocKeyList.Count > 0)
            {
                varWhere.Add("Document.Chave in @pKeyList");
                SqlParam.Add("pKeyList", pclsDataFilter.DocKeyList.ToList());
            }
            else
            {
                foreach (var varBound in new[] { (Date: pclsDataFilter.BeginDate, Operator: " >= @pBegin", Name: "pBegin"), (Date: pclsDataFilter.EndDate, Operator: " <= @pEnd", Name: "pEnd") })
                {
                    if (DateTime.TryParseExact(clsFunction.funcGetValue(varBound.Date), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime varDate))
                    {
                        varWhere.Add("Document.DtEmi" + varBound.Operator);
                        SqlParam.Add(varBound.Name, varDate.ToString("yyyy.MM.dd"));
                    }
                }
            }
            return Task.FromResult("Select * from Document Where " + string.Join(" and ", varWhere) + " Order By Document.DtEmi DESC, Document.Chave ASC");
        }
    }
}

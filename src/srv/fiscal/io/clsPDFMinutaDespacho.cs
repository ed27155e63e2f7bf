using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// The dispatch sheet of a sub-process: who carries it (driver, truck, carrier), its main
    /// document and the list of every document it takes, as a report to show or print.
    /// </summary>
    public class clsPDFMinutaDespacho
    {
        /// <summary>
        /// The report in the "Report" value. The carrier is the transport document's carrier name,
        /// or its issuer when it is a CT-e.
        /// </summary>
        public async Task<clsReturn> funcGetReportAsync(Document pDocMain, Document pDocTransp, List<Document> pDocList, SubProc pSubProc)
        {
            clsReturn varclsReturn = new clsReturn();
            if (pDocList == null || pDocList.Count == 0)
            {
                varclsReturn.AddMessage(new clsMessage("E", "999", "Nenhum documento para a minuta de despacho."));
                return varclsReturn;
            }

            // The driver, process and company as their rows name them (the ids when a row is gone).
            Driver varDriver = await new clsDataDriver().funcGetItemByKeyAsync(pSubProc?.stepDriver);
            Processes varProcess = await new clsDataProcesses().funcGetItemByKeyAsync(pSubProc?.procID);
            string varFilialId = pSubProc?.Filial ?? pDocList[0].Filial;
            Filial varFilial = await Task.Run(() => new clsDataFilial().funcGetItemByKey(varFilialId));

            FastReport.Report varReport = await Task.Run(() =>
            {
                var varTable = new DataTable("Documentos");
                foreach (string varColumn in new[] { "Modelo", "Número", "Chave", "Emitente", "Destinatário", "Valor" })
                {
                    varTable.Columns.Add(varColumn);
                }
                foreach (Document varDoc in pDocList)
                {
                    varTable.Rows.Add(varDoc.Model, varDoc.Num, varDoc.Chave, varDoc.EmitNome, varDoc.TomaNome, varDoc.Valor);
                }

                string varCarrier = pDocTransp == null ? string.Empty
                    : clsFunction.funcIsCTe(pDocTransp.Model) ? pDocTransp.EmitNome : pDocTransp.TranspNome;

                var varNewReport = new FastReport.Report();
                varNewReport.ReportInfo.Name = "MINUTA DE DESPACHO";
                varNewReport.SetParameterValue("Processo", varProcess?.ProcName ?? pSubProc?.procID);
                varNewReport.SetParameterValue("Subprocesso", pSubProc?.SubProcID);
                varNewReport.SetParameterValue("Empresa", varFilial?.Nome ?? varFilialId);
                varNewReport.SetParameterValue("Motorista", varDriver == null ? pSubProc?.stepDriver : varDriver.Nome + " - " + varDriver.CPF);
                varNewReport.SetParameterValue("Veículo", pSubProc?.stepTruck);
                varNewReport.SetParameterValue("Transportadora", varCarrier);
                varNewReport.SetParameterValue("Documento principal", pDocMain == null ? string.Empty : pDocMain.Num + " - " + pDocMain.Chave);
                varNewReport.RegisterData(varTable, "Documentos");
                return varNewReport;
            });

            varclsReturn.AddValue(new clsValue("Report", varReport));
            return varclsReturn;
        }
    }
}

using System;
using System.IO;
using DFe.Utils;
using FastReport;
using NFe.Classes.Servicos.Consulta;
using NFe.Danfe.Base.NFe;
using NFe.Danfe.Fast.NFe;
using NFe.Utils.NFe;

namespace Monitor
{
    /// <summary>
    /// Prints an NFe event. The key is the event's, as its XML is stored:
    /// "&lt;document key&gt;-&lt;tpEvento&gt;-&lt;nSeqEvento&gt;".
    /// </summary>
    public class clsPDFNFeEven : clsAbsPdfObject, intPdfObject
    {
        public clsPDFNFeEven(Filial pclsFilial, intXmlObject pXmlObject)
        {
            _clsFilial = pclsFilial;
            _XmlObject = pXmlObject;
        }

        /// <summary>
        /// Returns the existing PDF if it is already on disk; otherwise builds the printed event
        /// from the stored XML and exports it to the same path.
        /// </summary>
        public override string funcGenerate(string pChave)
        {
            try
            {
                var varFilePath = funcGetFilePath(pChave);
                if (File.Exists(varFilePath))
                { return varFilePath; }
                DanfeFrEvento varDanfeFrEvento = funcGetDanfeFrEvento(pChave);
                varFilePath = funcGetFilePath(pChave);
                if (!File.Exists(varFilePath))
                { varDanfeFrEvento.ExportarPdf(varFilePath); }

                return varFilePath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Report funcGetReport(string pChave)
        {
            return funcGetDanfeFrEvento(pChave).GetReport();
        }

        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                funcGetDanfeFrEvento(pChave).Visualizar(pModal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The event's stored XML must exist (FileNotFoundException otherwise). The document's own
        /// XML, stored under the document key in the same folder, is printed with it when it is
        /// there; without it the event is printed alone.
        /// </summary>
        private DanfeFrEvento funcGetDanfeFrEvento(string pChave)
        {
            try
            {
                procEventoNFe varProcEvento = FuncoesXml.ArquivoXmlParaClasse<procEventoNFe>(_XmlObject.funcGetBinaryFile(pChave));
                string varDocFile = _XmlObject.funcGetBinaryFile(pChave.Split('-')[0]);
                NFe.Classes.nfeProc varProc = File.Exists(varDocFile) ? ExtNfeProc.CarregarDeArquivoXml(new NFe.Classes.nfeProc(), varDocFile) : null;

                return new DanfeFrEvento(varProc, varProcEvento, new ConfiguracaoDanfeNfe(), "");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

using System;
using System.IO;
using DFe.Utils;
using NFe.Classes.Servicos.Consulta;
using NFe.Danfe.Base.NFe;
using NFe.Danfe.Fast.NFe;
using NFe.Utils.NFe;
using FastReport;

namespace Monitor
{
    /// <summary>
    /// PDF handler for NFCe events, printed with the NFCe they belong to.
    /// </summary>
    public class clsPDFNFCeEven : Monitor.clsAbsPdfObject, intPdfObject
    {
        public clsPDFNFCeEven(Monitor.Filial pclsFilial, intXmlObject pXmlObject)
        {
            this._clsFilial = pclsFilial;
            this._XmlObject = pXmlObject;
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
                DanfeFrEvento varPrinted = funcGetDanfeFrEvento(pChave);
                varFilePath = funcGetFilePath(pChave);
                if (!File.Exists(varFilePath))
                { varPrinted.ExportarPdf(varFilePath); }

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
        /// The key is the event's, as its XML is stored ("&lt;document key&gt;-&lt;tpEvento&gt;-&lt;nSeqEvento&gt;"),
        /// and that XML must exist (FileNotFoundException otherwise). The NFCe's own XML, stored
        /// under the document key in the same folder, is printed with it when it is there.
        /// </summary>
        private DanfeFrEvento funcGetDanfeFrEvento(string pChave)
        {
            try
            {
                procEventoNFe varProcEvento = FuncoesXml.ArquivoXmlParaClasse<procEventoNFe>(this._XmlObject.funcGetBinaryFile(pChave));
                string varDocFile = this._XmlObject.funcGetBinaryFile(pChave.Split('-')[0]);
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

using System;
using System.IO;
using DFe.Utils;
using FastReport;
using MDFe.Damdfe.Base;
using MDFe.Damdfe.Fast;

namespace Monitor
{
    /// <summary>
    /// Prints MDF-e events from the branch's stored XML.
    /// </summary>
    public class clsPDFMDFeEven : clsAbsPdfObject, intPdfObject
    {
        public clsPDFMDFeEven(Filial pclsFilial, intXmlObject pXmlObject)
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
                DamdfeFrEvento varPrinted = funcGetDamdfeFrEvento(pChave);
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
            return funcGetDamdfeFrEvento(pChave).GetReport();
        }

        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                funcGetDamdfeFrEvento(pChave).Visualizar(pModal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The key is the event's, as its XML is stored ("&lt;document key&gt;-&lt;tpEvento&gt;-&lt;nSeqEvento&gt;"),
        /// and that XML must exist (FileNotFoundException otherwise). The MDF-e's own XML, stored
        /// under the document key in the same folder, is printed with it when it is there.
        /// </summary>
        private DamdfeFrEvento funcGetDamdfeFrEvento(string pChave)
        {
            try
            {
                ConfiguracaoDamdfe varConfiguracaoDamdfe;
                varConfiguracaoDamdfe = new ConfiguracaoDamdfe();
                varConfiguracaoDamdfe.Desenvolvedor = "https://www.developer.example";

                var varProcEvento = FuncoesXml.ArquivoXmlParaClasse<MDFe.Classes.Retorno.MDFeProcEventoMDFe>(_XmlObject.funcGetBinaryFile(pChave));
                string varDocFile = _XmlObject.funcGetBinaryFile(pChave.Split('-')[0]);
                var varProc = File.Exists(varDocFile) ? FuncoesXml.ArquivoXmlParaClasse<MDFe.Classes.Retorno.MDFeProcMDFe>(varDocFile) : null;

                return new DamdfeFrEvento(varProc, varProcEvento, varConfiguracaoDamdfe);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

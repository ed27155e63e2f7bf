using System;
using System.IO;
using CTe.Classes;
using CTe.Dacte.Base;
using CTe.Dacte.Fast;
using DFe.Utils;
using FastReport;

namespace Monitor
{
    public class clsPDFCTeDoc : clsAbsPdfObject, intPdfObject
    {
        public clsPDFCTeDoc(Filial pclsFilial, intXmlObject pXmlObject)
        {
            _clsFilial = pclsFilial;
            _XmlObject = pXmlObject;
        }

        /// <summary>
        /// Returns the existing PDF if it is already on disk; otherwise builds the DACTE from the
        /// stored XML and exports it to the same path.
        /// </summary>
        public override string funcGenerate(string pChave)
        {
            try
            {
                var varFilePath = funcGetFilePath(pChave);
                if (File.Exists(varFilePath))
                { return varFilePath; }
                DacteFrCte varDacteFrDocumento = funcGetDacteFrCte(pChave);
                varFilePath = funcGetFilePath(pChave);
                if (!File.Exists(varFilePath))
                { varDacteFrDocumento.ExportarPdf(varFilePath); }

                return varFilePath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Report funcGetReport(string pChave)
        {
            return funcGetDacteFrCte(pChave).GetReport();
        }

        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                funcGetDacteFrCte(pChave).Visualizar(pModal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private DacteFrCte funcGetDacteFrCte(string pChave)
        {
            try
            {
                ConfiguracaoDacte varConfiguracaoDacte;
                varConfiguracaoDacte = new ConfiguracaoDacte();
                varConfiguracaoDacte.Desenvolvedor = "https://www.developer.example";

                // The stored file must load as an authorized CT-e process document (cteProc), or
                // this throws; a missing file throws FileNotFoundException.
                return new DacteFrCte(FuncoesXml.ArquivoXmlParaClasse<cteProc>(_XmlObject.funcGetBinaryFile(pChave)), varConfiguracaoDacte, "");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

/*
 * Produces the printed MDF-e for a document key as a PDF file, a FastReport report or a preview
 * window. All three are built from the XML file that the injected XML object locates for that key.
 */
using System;
using System.IO;
using DFe.Utils;
using FastReport;
using MDFe.Damdfe.Base;
using MDFe.Damdfe.Fast;

namespace Monitor
{
    public class clsPDFMDFeDoc : clsAbsPdfObject, intPdfObject
    {
        public clsPDFMDFeDoc(Filial pclsFilial, intXmlObject pXmlObject)
        {
            _clsFilial = pclsFilial;
            _XmlObject = pXmlObject;
        }

        /// <summary>
        /// An existing PDF at the key's path is returned without rebuilding. Otherwise the report
        /// is built, the path is looked up again, and the PDF is exported only if the file still
        /// does not exist.
        /// </summary>
        public override string funcGenerate(string pChave)
        {
            try
            {
                var varFilePath = funcGetFilePath(pChave);
                if (File.Exists(varFilePath))
                { return varFilePath; }
                DamdfeFrMDFe varDamdfeFrDocumento = funcGetDamdfeFrMDFe(pChave);
                varFilePath = funcGetFilePath(pChave);
                if (!File.Exists(varFilePath))
                { varDamdfeFrDocumento.ExportarPdf(varFilePath); }

                return varFilePath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Report funcGetReport(string pChave)
        {
            return funcGetDamdfeFrMDFe(pChave).GetReport();
        }

        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                funcGetDamdfeFrMDFe(pChave).Visualizar(pModal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The XML object maps the key to a stored file, which is deserialized as an MDFeProcMDFe
        /// and printed with default settings apart from the developer field.
        /// </summary>
        private DamdfeFrMDFe funcGetDamdfeFrMDFe(string pChave)
        {
            try
            {
                ConfiguracaoDamdfe varConfiguracaoDamdfe;
                varConfiguracaoDamdfe = new ConfiguracaoDamdfe();
                varConfiguracaoDamdfe.Desenvolvedor = "https://www.developer.example";

                return new DamdfeFrMDFe(FuncoesXml.ArquivoXmlParaClasse<MDFe.Classes.Retorno.MDFeProcMDFe>(_XmlObject.funcGetBinaryFile(pChave)), varConfiguracaoDamdfe, null);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

using System;
using System.IO;
using NFe.Danfe.Fast.NFe;
using NFe.Danfe.Base.NFe;
using NFe.Utils.NFe;
using FastReport;

namespace Monitor
{
    /// <summary>
    /// Builds the DANFE of an NFe as a PDF, a FastReport report or a preview, from the stored XML
    /// file.
    /// </summary>
    public class clsPDFNFeDoc : Monitor.clsAbsPdfObject, intPdfObject
    {
        public clsPDFNFeDoc(Monitor.Filial pclsFilial, intXmlObject pXmlObject)
        {
            this._clsFilial = pclsFilial;
            this._XmlObject = pXmlObject;
        }
        /// <summary>
        /// Returns the existing PDF path when the file is already there, without rebuilding it.
        /// </summary>
        public override string funcGenerate(string pChave)
        {
            try
            {
                string xPDFFilePath = funcGetFilePath(pChave);
                if (File.Exists(xPDFFilePath))
                {
                    return xPDFFilePath;
                }
                else
                {
                    // A missing XML file ends here in FileNotFoundException, before any PDF is written.
                    DanfeFrNfe xClsDanfeFrNFe = funcGetDanfeFrNfe(pChave);
                    xPDFFilePath = funcGetFilePath(pChave);
                    if (!File.Exists(xPDFFilePath))
                    {
                        xClsDanfeFrNFe.ExportarPdf(xPDFFilePath);
                    }
                    return xPDFFilePath;
                }
            }
            catch (Exception err)
            {
                throw;
            }
        }
        public Report funcGetReport(string pChave)
        {
            DanfeFrNfe pDanfeFrNFe = funcGetDanfeFrNfe(pChave);
            return pDanfeFrNFe.GetReport();
        }
        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                DanfeFrNfe pDanfeFrNFe = funcGetDanfeFrNfe(pChave);
                pDanfeFrNFe.Visualizar(pModal);
            }
            catch (Exception err)
            {
                throw;
            }
        }
        /// <summary>
        /// Loads the stored XML file of the key as an authorized NFe (nfeProc); a missing file
        /// throws FileNotFoundException.
        /// </summary>
        private DanfeFrNfe funcGetDanfeFrNfe(string pChave)
        {
            try
            {
                ConfiguracaoDanfeNfe xConfiguracaoDanfe = new ConfiguracaoDanfeNfe();
                string xBinaryFile = this._XmlObject.funcGetBinaryFile(pChave);
                DanfeFrNfe xDanfeFrNFe = new DanfeFrNfe(ExtNfeProc.CarregarDeArquivoXml(new NFe.Classes.nfeProc(), xBinaryFile), xConfiguracaoDanfe, "", "");
                return xDanfeFrNFe;
            }
            catch (Exception err)
            {
                throw;
            }
        }
    }
}

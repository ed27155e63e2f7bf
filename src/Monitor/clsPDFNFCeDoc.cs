/*
 * Produces the NFC-e DANFE from its stored XML as a PDF file, a FastReport report or a preview.
 * funcGetDanfeFrNfce loads the nfeProc from the path that _XmlObject.funcGetBinaryFile gives,
 * using a fixed A4 portrait configuration, and returns null when that file is absent. funcGenerate
 * reuses a PDF already on disk at funcGetFilePath and exports a new one only when there is none.
 */
using System;
using System.IO;
using NFe.Danfe.Fast.NFCe;
using NFe.Danfe.Base.NFCe;
using NFe.Utils.NFe;
using FastReport;

namespace Monitor
{
    public class clsPDFNFCeDoc : Monitor.clsAbsPdfObject, intPdfObject
    {
        public clsPDFNFCeDoc(Monitor.Filial pclsFilial, intXmlObject pXmlObject)
        {
            this._clsFilial = pclsFilial;
            this._XmlObject = pXmlObject;
        }
        public override string funcGenerate(string pChave)
        {
            try
            {
                string xPDFFilePath = funcGetFilePath(pChave);
                if (File.Exists(xPDFFilePath))
                {
                    // An existing PDF is returned without reading the XML again.
                    return xPDFFilePath;
                }
                else
                {
                    DanfeFrNfce xClsDAnfeFrNFCe = funcGetDanfeFrNfce(pChave);
                    // The path is recomputed and checked again after the report is built, and the
                    // export runs only if the file is still absent.
                    xPDFFilePath = funcGetFilePath(pChave);
                    if (!File.Exists(xPDFFilePath))
                    {
                        xClsDAnfeFrNFCe.ExportarPdf(xPDFFilePath);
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
            DanfeFrNfce pDAnfeFrNFCe = funcGetDanfeFrNfce(pChave);
            return pDAnfeFrNFCe.GetReport();
        }
        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                DanfeFrNfce pDAnfeFrNFCe = funcGetDanfeFrNfce(pChave);
                pDAnfeFrNFCe.Visualizar(pModal);
            }
            catch (Exception err)
            {
                throw;
            }
        }
        private DanfeFrNfce funcGetDanfeFrNfce(string pChave)
        {
            try
            {
                // Fixed settings: consumer detail for both normal and contingency sales, A4
                // portrait print mode, and a public-link QR code at version 1.00.
                ConfiguracaoDanfeNfce xConfiguracaoDanfe = new ConfiguracaoDanfeNfce(NFe.Danfe.Base.NfceDetalheVendaNormal.Consumidor,
                                                                                    NFe.Danfe.Base.NfceDetalheVendaContigencia.Consumidor,
                                                                                    null, false, 4.50F, 4.50F, NFe.Danfe.Base.NfceModoImpressao.RetratoA4,
                                                                                    false, NFe.Danfe.Base.NfceLayoutQrCode.LinkEPublico, NFe.Utils.VersaoQrCode.Versao100);
                string xBinaryFile = this._XmlObject.funcGetBinaryFile(pChave);
                if (!File.Exists(xBinaryFile))
                {
                    // Returns null when the XML is absent, and the callers in this class use the
                    // result without a null check.
                    return null;
                }
                DanfeFrNfce xDanfeFrNFCe = new DanfeFrNfce(ExtNfeProc.CarregarDeArquivoXml(new NFe.Classes.nfeProc(), xBinaryFile), xConfiguracaoDanfe, "", "", "");
                return xDanfeFrNFCe;
            }
            catch (Exception err)
            {
                throw;
            }
        }
    }
}

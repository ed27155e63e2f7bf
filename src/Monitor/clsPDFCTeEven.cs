using System;
using System.IO;
using CTe.Classes;
using CTe.Classes.Servicos.Consulta;
using CTe.Dacte.Fast;
using DFe.Utils;
using FastReport;
namespace Monitor
{
     /// <summary>
     /// PDF object for CTe events, printed with the CTe they belong to.
     /// </summary>
     public class clsPDFCTeEven : clsAbsPdfObject, intPdfObject
    {
        public clsPDFCTeEven(Filial pclsFilial, intXmlObject pXmlObject)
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
                DacteFrEvento varPrinted = funcGetDacteFrEvento(pChave);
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
            return funcGetDacteFrEvento(pChave).GetReport();
        }

        public void funcPreview(string pChave, bool pModal = false)
        {
            try
            {
                funcGetDacteFrEvento(pChave).Visualizar(pModal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The key is the event's, as its XML is stored ("&lt;document key&gt;-&lt;tpEvento&gt;-&lt;nSeqEvento&gt;"),
        /// and that XML must exist (FileNotFoundException otherwise). The CTe's own XML, stored
        /// under the document key in the same folder, is printed with it when it is there.
        /// </summary>
        private DacteFrEvento funcGetDacteFrEvento(string pChave)
        {
            try
            {
                procEventoCTe varProcEvento = FuncoesXml.ArquivoXmlParaClasse<procEventoCTe>(_XmlObject.funcGetBinaryFile(pChave));
                string varDocFile = _XmlObject.funcGetBinaryFile(pChave.Split('-')[0]);
                cteProc varProc = File.Exists(varDocFile) ? FuncoesXml.ArquivoXmlParaClasse<cteProc>(varDocFile) : null;

                return new DacteFrEvento(varProc, varProcEvento, "");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

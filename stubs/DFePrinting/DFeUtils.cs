// Stand-in for DFe.Utils.FuncoesXml of the fiscal document libraries (Zeus DFe), which no package
// registry serves: loading a document class from its XML file.
using Stubs.DFePrinting;

namespace DFe.Utils
{
    public static class FuncoesXml
    {
        /// <summary>
        /// Loads the document class from the XML file. A missing file ends in FileNotFoundException,
        /// a file holding another kind of document in InvalidOperationException.
        /// </summary>
        public static T ArquivoXmlParaClasse<T>(string arquivo) where T : DFeXmlFile, new()
        {
            var varDocument = new T();
            varDocument.Load(arquivo);
            return varDocument;
        }
    }
}

// Part of the stand-in for the fiscal document-printing libraries (NFe.*, CTe.*, MDFe.*, DFe.*),
// which no package registry serves: what their document classes and renderers share. A document
// class (nfeProc, cteProc, …) keeps the XML file it was loaded from; a renderer (DanfeFrNfe,
// DacteFrCte, …) turns it into a printed page that it exports as a PDF file, previews in a window or
// hands over as a FastReport report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Stubs.DFePrinting
{
    /// <summary>A fiscal XML document loaded from a file whose root element is the one expected.</summary>
    public abstract class DFeXmlFile
    {
        private readonly string _RootName;

        internal DFeXmlFile(string pRootName)
        {
            _RootName = pRootName;
        }

        internal DFeXml Root { get; private set; }

        /// <summary>
        /// Reads the file. A missing file ends in FileNotFoundException; a file of another kind
        /// (another root element) in InvalidOperationException, as the libraries' deserializer does.
        /// </summary>
        internal void Load(string pFile)
        {
            if (string.IsNullOrEmpty(pFile) || !File.Exists(pFile))
            {
                throw new FileNotFoundException("Arquivo " + pFile + " não encontrado.", pFile);
            }
            var varXml = new XmlDocument();
            varXml.Load(pFile);
            string varRoot = varXml.DocumentElement?.LocalName;
            if (varRoot != _RootName)
            {
                throw new InvalidOperationException("O arquivo " + pFile + " não contém um " + _RootName + " (a raiz é " + varRoot + ").");
            }
            Root = new DFeXml(varXml.DocumentElement);
        }
    }

    /// <summary>A printed form of a document or event: saved as PDF, previewed, or given as a report.</summary>
    public abstract class PrintedForm
    {
        internal PrintedForm(PrintedPage pPage)
        {
            Page = pPage;
        }

        internal PrintedPage Page { get; }

        /// <summary>Writes the printed form to the file as a one-page PDF.</summary>
        public void ExportarPdf(string arquivo)
        {
            Page.WritePdf(arquivo);
        }

        /// <summary>Shows the printed form in a window; the call waits for the window when modal.</summary>
        public void Visualizar(bool modal = true)
        {
            var varWindow = new PreviewWindow(Page);
            if (modal) varWindow.ShowDialog();
            else varWindow.Show();
        }

        public FastReport.Report GetReport()
        {
            return new FastReport.Report(Page);
        }
    }

    /// <summary>Reads elements by local name, whatever their namespace.</summary>
    internal sealed class DFeXml
    {
        private readonly XmlNode _Node;

        public DFeXml(XmlNode pNode)
        {
            _Node = pNode;
        }

        public bool Exists => _Node != null;
        public string Name => _Node?.LocalName ?? string.Empty;

        /// <summary>
        /// The first element on the path: names separated by '/', each a child of the one before;
        /// a leading "//" finds the first name anywhere below.
        /// </summary>
        public DFeXml Get(string pPath) => new DFeXml(_Node?.SelectSingleNode(XPath(pPath)));

        public List<DFeXml> All(string pPath)
        {
            var varList = new List<DFeXml>();
            if (_Node == null) return varList;
            foreach (XmlNode varNode in _Node.SelectNodes(XPath(pPath))) varList.Add(new DFeXml(varNode));
            return varList;
        }

        public string Text(string pPath) => Get(pPath)._Node?.InnerText.Trim() ?? string.Empty;

        public string Value => _Node?.InnerText.Trim() ?? string.Empty;

        public string Attr(string pName) => (_Node as XmlElement)?.GetAttribute(pName) ?? string.Empty;

        public IEnumerable<DFeXml> Children => _Node == null ? Enumerable.Empty<DFeXml>() : _Node.ChildNodes.OfType<XmlElement>().Select(r => new DFeXml(r));

        public bool IsLeaf => _Node != null && !_Node.ChildNodes.OfType<XmlElement>().Any();

        private static string XPath(string pPath)
        {
            bool varAnywhere = pPath.StartsWith("//");
            string varSteps = string.Join("/", pPath.TrimStart('/').Split('/').Select(r => "*[local-name()='" + r + "']"));
            return (varAnywhere ? ".//" : string.Empty) + varSteps;
        }
    }
}

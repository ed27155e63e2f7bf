/*
 * Turns incoming files into saved business objects for subclasses that receive them through a
 * channel. A file path or stream is parsed into an XmlDocument, and archive entries whose names
 * contain XML are parsed one by one. Every parsed document goes to funcExecuteFile, which asks
 * clsXmlFactory for a handler and saves through it. Subclasses must set varclsConfig,
 * varclsChannel and varclsTracer before calling anything here, because every step traces through
 * them and the factory reads the configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.Zip;

namespace Monitor
{
    public abstract class clsAbsInterface
    {
        protected Configuration varclsConfig;
        protected Channel varclsChannel;
        protected clsTraceService varclsTracer;

        /// <summary>
        /// Loads the file at the given path and executes it. A file that fails to parse returns
        /// false without reaching the factory, and the reason is recorded only in the trace.
        /// </summary>
        protected bool funcProcessFile(string pChannelName, string pFileName)
        {
            XmlDocument varXmlDoc = funcLoadXmlFromFile(pChannelName, pFileName);
            if (varXmlDoc == null)
            {
                return false;
            }
            return funcExecuteFile(pChannelName, varXmlDoc, pFileName);
        }

        /// <summary>
        /// The stream's name decides the path. If funcIsCompact accepts the name, the stream is
        /// scanned as an archive. Otherwise the stream is parsed only when its name contains XML,
        /// and any other name returns false untouched.
        /// </summary>
        protected bool funcProcessFile(string pChannelName, Stream pStream, string pFileName)
        {
            bool varResult = false;
            // Upper-cased once so the XML checks below match xml, Xml and XML alike.
            string varFileName = pFileName.ToUpper();
            if (clsCompress.funcIsCompact(varFileName))
            {
                var varArchive = ArchiveFactory.Open(pStream);
                varArchive.ExtractAllEntries();
                // Directory entries are skipped. The XML test runs on the whole entry key, so a
                // file inside a folder whose path contains XML also qualifies.
                var varEntries = varArchive.Entries.Where(varEntry => !varEntry.IsDirectory);
                foreach (var varEntry in varEntries) {
                    if (varEntry.Key.ToUpper().Contains("XML"))
                    {
                        Stream varFileStream = varEntry.OpenEntryStream();
                        // The archive's name, not the entry's, is passed on, so the traces name
                        // the archive.
                        XmlDocument varXmlDoc = funcLoadXmlFromStream(pChannelName, varFileStream, pFileName);
                        if (varXmlDoc != null)
                        {
                            // Each entry overwrites varResult, so the return reflects the last
                            // entry that parsed. For example, a.xml succeeding and then b.xml
                            // failing gives false. An entry that fails to parse leaves the earlier
                            // value in place.
                            varResult = funcExecuteFile(pChannelName, varXmlDoc, pFileName);
                        }
                    }
                }
            }
            else
            {
                if (varFileName.Contains("XML"))
                {
                    XmlDocument varXmlDoc = funcLoadXmlFromStream(pChannelName, pStream, pFileName);
                    if (varXmlDoc == null)
                    {
                        return false;
                    } 
                    varResult = funcExecuteFile(pChannelName, varXmlDoc, pFileName);
                }
            }
            return varResult;
        }

        /// <summary>
        /// Returns null on any failure, and every caller treats null as a rejected file.
        /// </summary>
        protected XmlDocument funcLoadXmlFromFile(string pChannelName, string pFileName)
        {
            try
            {
                XmlDocument varXmlDoc = new XmlDocument();
                // Keeps whitespace nodes so the document is passed on exactly as read.
                varXmlDoc.PreserveWhitespace = true;
                try
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName,"--> Carregando XML via XmlDocument");
                    varXmlDoc.Load(pFileName);
                }
                catch (Exception varError )
                {
                    // A failure of Load, such as a missing file or malformed XML, is traced as an
                    // invalid file rather than thrown.
                    varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Arquivo é inválido. " + varError.Message);
                    return null;
                }
                return varXmlDoc;
            }
            catch (Exception varError)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Erro ao processar o arquivo " + pFileName + ". Mensagem " + varError.Message);
                return null;
            }
        }

        /// <summary>
        /// Works like funcLoadXmlFromFile but reads the stream from its current position. The
        /// stream is neither rewound nor closed here.
        /// </summary>
        protected XmlDocument funcLoadXmlFromStream(string pChannelName, Stream pStream, string pFileName)
        {
            try
            {
                XmlDocument varXmlDoc = new XmlDocument();
                varXmlDoc.PreserveWhitespace = true;
                try
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Carregando XML via XmlDocument");
                    varXmlDoc.Load(pStream);
                }
                catch (Exception varError)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Arquivo é inválido. " + varError.Message);
                    return null;
                }
                return varXmlDoc;
            }
            catch (Exception varError)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Erro ao processar o arquivo " + pFileName + ". Mensagem " + varError.Message);
                return null;
            }
        }

        /// <summary>
        /// The factory inspects the content and returns null when it does not recognise it, which
        /// yields false. Otherwise the handler saves the document. Any non-null save result counts
        /// as success, even one with no Object value, because funcGetDocKey returns null only for a
        /// null result.
        /// </summary>
        private bool funcExecuteFile(string pChannelName, XmlDocument pXmlDoc, string pFileName)
        {
            clsXmlFactory varclsXMLFactory = new clsXmlFactory();
            varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Identificando o conteúdo do documento");
            intXmlObject varclsXmlObj = varclsXMLFactory.funcGetClass(null, varclsConfig, pXmlDoc, false);
            if (varclsXmlObj == null)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Arquivo é inválido");
                return false;
            }
            varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Conteúdo identificado com sucesso");
            var varclsReturn = varclsXmlObj.funcSaveXmlObj(pXmlDoc, varclsChannel, string.Empty, true);
            var varklObject = funcGetDocKey(varclsReturn);
            if (varklObject == null)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Arquivo é inválido : " + pFileName);
                return false;
            }
            varclsTracer.funcTrace(varclsChannel, "Integração via " + pChannelName, "--> Arquivo processado com sucesso : " + pFileName);
            return true;
        }

        /// <summary>
        /// Takes the Document and Event from values named exactly Object, with later matches
        /// overwriting earlier ones. A non-null input always yields a key, possibly with both
        /// properties null.
        /// </summary>
        protected clsObjectKey funcGetDocKey(clsReturn varclsReturn)
        {
            if (varclsReturn == null)
            {
                return null;
            }
            clsObjectKey varObjEvent = new clsObjectKey();
            foreach (clsValue varClsValue in varclsReturn.Values)
            {
                if (varClsValue.Name.Equals("Object"))
                {
                    // Compares exact runtime types, so a subclass of Document or Event is not
                    // picked up.
                    if (typeof(Document).Equals(varClsValue.ObjDoc.GetType()))
                    {
                        varObjEvent.clsDocument = (Document)varClsValue.ObjDoc;
                    }
                    else if (typeof(Event).Equals(varClsValue.ObjDoc.GetType()))
                    {
                        varObjEvent.clsEvent = (Event)varClsValue.ObjDoc;
                    }
                }
            }
            return varObjEvent;
        }

        protected class clsObjectKey
        {
            public Document clsDocument { get; set; }
            public Event clsEvent { get; set; }
        }
    }
}

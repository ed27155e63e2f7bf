// Stand-in for the SEFAZ SOAP web services (NF-e / CT-e / MDF-e distribution, protocol status and
// event reception), which can't be reached here: a plain-HTTP server on 127.0.0.1 that takes the
// SOAP 1.1 or 1.2 envelope the program posts, finds the request element in its body whatever the
// wrapping, and answers in an envelope of the same version, computed from a folder of documents.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Stubs.Sefaz
{
    public sealed class SefazServer : LoopbackHttpServer
    {
        private const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";

        private readonly object _Sync = new object();
        private readonly SefazDocumentStore _Store;
        private readonly SefazServices _Services;

        /// <summary>The documents of <paramref name="documentFolder"/> (*.xml) are served; port 0 picks a free port.</summary>
        public SefazServer(string documentFolder, int port = 0) : base(port)
        {
            if (documentFolder == null)
                throw new ArgumentNullException(nameof(documentFolder));
            _Store = new SefazDocumentStore(documentFolder);
            _Services = new SefazServices(_Store);
        }

        protected override void OnStarting()
        {
            lock (_Sync)
                _Store.Refresh();
        }

        /// <summary>
        /// Requests are taken over plain HTTP, and no client certificate is asked for or checked.
        /// The real SEFAZ services answer only over TLS, to a client that presents an ICP-Brasil
        /// certificate.
        /// </summary>
        protected override void Handle(HttpListenerContext pContext)
        {
            try
            {
                int varStatus = 200;
                bool varSoap12 = true;
                string varAnswer;
                // Every method other than POST gets a 405 with a SOAP Fault here, and that
                // includes a GET for the WSDL. The real services publish their WSDL at the service
                // address with ?wsdl.
                if (pContext.Request.HttpMethod != "POST")
                {
                    varStatus = 405;
                    varAnswer = Fault(true, "Only POST of a SOAP envelope is answered.");
                }
                else
                {
                    var varBody = new MemoryStream();
                    pContext.Request.InputStream.CopyTo(varBody);
                    varAnswer = Process(varBody.ToArray(), out varSoap12, out bool varFault);
                    if (varFault)
                        varStatus = 500;
                }
                byte[] varBytes = new UTF8Encoding(false).GetBytes(varAnswer);
                pContext.Response.StatusCode = varStatus;
                pContext.Response.ContentType = varSoap12 ? "application/soap+xml; charset=utf-8" : "text/xml; charset=utf-8";
                pContext.Response.ContentLength64 = varBytes.Length;
                pContext.Response.OutputStream.Write(varBytes, 0, varBytes.Length);
                pContext.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SEFAZ stand-in: " + ex);
                try { pContext.Response.Abort(); } catch (Exception) { }
            }
        }

        /// <summary>The answer envelope for a posted envelope (a SOAP Fault when it has no request in its body).</summary>
        private string Process(byte[] pRequest, out bool pSoap12, out bool pFault)
        {
            pSoap12 = true;
            pFault = true;
            var varDoc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                varDoc.Load(new MemoryStream(pRequest));
            }
            catch (XmlException ex)
            {
                return Fault(true, "XML mal formado: " + ex.Message);
            }
            XmlElement varEnvelope = varDoc.DocumentElement;
            if (varEnvelope.LocalName != "Envelope" || (varEnvelope.NamespaceURI != Soap11 && varEnvelope.NamespaceURI != Soap12))
                return Fault(true, "O corpo não é um envelope SOAP 1.1 ou 1.2.");
            pSoap12 = varEnvelope.NamespaceURI == Soap12;
            XmlElement varBody = varEnvelope.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == varEnvelope.NamespaceURI);
            if (varBody == null)
                return Fault(pSoap12, "Envelope SOAP sem Body.");

            // The request element by its name anywhere in the body; else the first element inside
            // …DadosMsg, or the body's first element, answered with cStat 999.
            XmlElement varDadosMsg = varBody.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName.EndsWith("DadosMsg", StringComparison.Ordinal));
            // The request is found by its element name alone and is never validated against the
            // published schemas. The real services reject a message that does not conform with
            // cStat 215.
            XmlElement varRequest = varBody.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => SefazServices.RequestNames.Contains(e.LocalName))
                ?? varDadosMsg?.ChildNodes.OfType<XmlElement>().FirstOrDefault()
                ?? varBody.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (varRequest == null)
                return Fault(pSoap12, "Body SOAP vazio.");

            string varFamily = SefazDocumentStore.FamilyOf(varRequest.NamespaceURI, varRequest.LocalName)
                ?? SefazDocumentStore.FamilyOf(null, varDadosMsg?.LocalName)
                ?? SefazDocumentStore.FamilyOf(null, varDadosMsg?.NamespaceURI)
                ?? "nfe";
            string varResult;
            lock (_Sync)
                varResult = _Services.Answer(varRequest, varFamily);

            // Wrapped as SEFAZ does: <service>Response/<service>Result when the request had a
            // service element around …DadosMsg, else <prefix>ResultMsg; in the service namespace.
            XmlElement varWrapper = varDadosMsg?.ParentNode as XmlElement;
            if (varWrapper == varBody)
                varWrapper = null;
            string varAction = varDadosMsg?.NamespaceURI ?? varWrapper?.NamespaceURI ?? ("http://www.portalfiscal.inf.br/" + varFamily + "/wsdl");
            string varContent;
            if (varWrapper != null)
            {
                string varService = varWrapper.LocalName;
                varContent = "<" + varService + "Response xmlns=\"" + SecurityElement.Escape(varAction) + "\"><" + varService + "Result>"
                    + varResult + "</" + varService + "Result></" + varService + "Response>";
            }
            else
            {
                string varPrefix = varDadosMsg != null ? varDadosMsg.LocalName.Substring(0, varDadosMsg.LocalName.Length - "DadosMsg".Length) : varFamily;
                varContent = "<" + varPrefix + "ResultMsg xmlns=\"" + SecurityElement.Escape(varAction) + "\">" + varResult + "</" + varPrefix + "ResultMsg>";
            }
            pFault = false;
            return Envelope(pSoap12, varContent);
        }

        private static string Envelope(bool pSoap12, string pContent)
        {
            string varPrefix = pSoap12 ? "soap12" : "soap";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + varPrefix + ":Envelope xmlns:" + varPrefix + "=\"" + (pSoap12 ? Soap12 : Soap11)
                + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><"
                + varPrefix + ":Body>" + pContent + "</" + varPrefix + ":Body></" + varPrefix + ":Envelope>";
        }

        private static string Fault(bool pSoap12, string pText)
        {
            string varText = SecurityElement.Escape(pText);
            if (pSoap12)
                return Envelope(true, "<soap12:Fault><soap12:Code><soap12:Value>soap12:Sender</soap12:Value></soap12:Code><soap12:Reason><soap12:Text xml:lang=\"pt-BR\">"
                    + varText + "</soap12:Text></soap12:Reason></soap12:Fault>");
            return Envelope(false, "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + varText + "</faultstring></soap:Fault>");
        }
    }
}

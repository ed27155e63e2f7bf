// Stand-in for the SEFAZ NF-e / CT-e / MDF-e web services the program calls: document
// distribution (distDFeInt: distNSU, consNSU, consChNFe/consChCTe/consChMDFe), protocol status
// (consSitNFe, consSitCTe, consSitMDFe) and event reception (envEvento, eventoCTe, eventoMDFe).
// Every answer is computed from the documents of the folder and from the request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Stubs.Sefaz
{
    internal sealed class SefazServices
    {
        public const string VerAplic = "SefazStandIn_1.0";
        private const int MaxDocsPerAnswer = 50;
        private static readonly string[] AcceptedEventStatus = { "135", "136", "155" };

        private readonly SefazDocumentStore _Store;
        private long _LastProtocol;

        public SefazServices(SefazDocumentStore pStore)
        {
            _Store = pStore;
        }

        public static readonly string[] RequestNames =
            { "distDFeInt", "consSitNFe", "consSitCTe", "consSitMDFe", "envEvento", "eventoCTe", "eventoMDFe" };

        /// <summary>The result element (retDistDFeInt, retConsSit…, retEnvEvento, retEvento…) for a request element.</summary>
        public string Answer(XmlElement pRequest, string pFamily)
        {
            _Store.Refresh();
            switch (pRequest.LocalName)
            {
                case "distDFeInt": return Distribution(pRequest, pFamily);
                case "consSitNFe": case "consSitCTe": case "consSitMDFe": return Status(pRequest, pFamily);
                case "envEvento": return EventBatch(pRequest, pFamily);
                case "eventoCTe": case "eventoMDFe": return SingleEvent(pRequest, pFamily);
            }
            var varRes = new Result("ret" + char.ToUpperInvariant(pRequest.LocalName[0]) + pRequest.LocalName.Substring(1), pFamily, pRequest);
            varRes.Head(pRequest, "999", "Rejeição: serviço não atendido pelo stand-in da SEFAZ: " + pRequest.LocalName);
            return varRes.Xml;
        }

        // ---------------------------------------------------------------- distribution

        private string Distribution(XmlElement pReq, string pFamily)
        {
            string varName = SefazDocumentStore.FamilyName(pFamily);
            // The interested CNPJ or CPF is taken from the request alone. The real distribution
            // service requires it to match the CNPJ base of the client certificate.
            string varCompany = ChildText(pReq, "CNPJ") ?? ChildText(pReq, "CPF");
            List<SefazRecord> varRecs = _Store.ForCompany(pFamily, varCompany);
            long varMax = varRecs.Count > 0 ? varRecs[varRecs.Count - 1].NSU : 0;

            var varRes = new Result("retDistDFeInt", pFamily, pReq);
            List<SefazRecord> varFound;
            long varUlt;
            XmlElement varDist = Child(pReq, "distNSU");
            XmlElement varCons = Child(pReq, "consNSU");
            XmlElement varChave = Child(pReq, "consCh" + varName);
            if (varDist != null)
            {
                long varAsked = Number(ChildText(varDist, "ultNSU"));
                // No consumption limit is applied here, so distribution calls may repeat at any
                // rate. The real service answers such overuse with cStat 656.
                varFound = varRecs.Where(r => r.NSU > varAsked).Take(MaxDocsPerAnswer).ToList();
                varUlt = varFound.Count > 0 ? varFound[varFound.Count - 1].NSU : varAsked;
            }
            else if (varCons != null)
            {
                varUlt = Number(ChildText(varCons, "NSU"));
                long varAsked = varUlt;
                varFound = varRecs.Where(r => r.NSU == varAsked).ToList();
            }
            else if (varChave != null)
            {
                string varKey = ChildText(varChave, "ch" + varName);
                List<SefazRecord> varDocs = _Store.Documents(pFamily, varKey);
                if (varDocs.Count == 0)
                    return varRes.Head(pReq, "217", "Rejeição: " + DocName(pFamily) + " não consta na base de dados da SEFAZ").Xml;
                varFound = varDocs.Where(r => _Store.Belongs(r, varCompany)).ToList();
                if (varFound.Count == 0)
                    return varRes.Head(pReq, "640", "Rejeição: CNPJ/CPF do interessado não possui permissão para consultar esta " + DocName(pFamily)).Xml;
                // The full document when there is one, rather than its summary.
                var varFull = varFound.Where(r => !r.Root.LocalName.StartsWith("res", StringComparison.Ordinal)).ToList();
                if (varFull.Count > 0)
                    varFound = varFull;
                varUlt = varFound[varFound.Count - 1].NSU;
            }
            else
            {
                return varRes.Head(pReq, "215", "Rejeição: Falha no schema XML (distNSU, consNSU ou consCh" + varName + " ausente)").Xml;
            }

            if (varFound.Count == 0)
                varRes.Head(pReq, "137", "Nenhum documento localizado");
            else
                varRes.Head(pReq, "138", "Documento(s) localizado(s)");
            varRes.Add(varRes.Root, "dhResp", Now());
            varRes.Add(varRes.Root, "ultNSU", varUlt.ToString("D15"));
            varRes.Add(varRes.Root, "maxNSU", varMax.ToString("D15"));
            if (varFound.Count > 0)
            {
                XmlElement varLote = varRes.Add(varRes.Root, "loteDistDFeInt");
                foreach (SefazRecord varRec in varFound)
                {
                    XmlElement varZip = varRes.Add(varLote, "docZip", Gzip(varRec.Xml));
                    varZip.SetAttribute("NSU", varRec.NSU.ToString("D15"));
                    varZip.SetAttribute("schema", varRec.Schema);
                }
            }
            return varRes.Xml;
        }

        // ---------------------------------------------------------------- protocol status

        private string Status(XmlElement pReq, string pFamily)
        {
            string varName = SefazDocumentStore.FamilyName(pFamily);
            // The key is used as sent, with no check of its length, check digit or state code,
            // where the real service rejects a malformed key.
            string varKey = ChildText(pReq, "ch" + varName) ?? "";
            var varRes = new Result("retConsSit" + varName, pFamily, pReq);

            List<SefazRecord> varDocs = _Store.Documents(pFamily, varKey);
            List<SefazRecord> varEvents = _Store.Events(pFamily, varKey);
            XmlElement varProt = varDocs.Select(d => SefazDocumentStore.First(d.Root, "prot" + varName)).FirstOrDefault(p => p != null)
                ?? ProtocolFromSummary(varDocs, varRes, pFamily);
            bool varCancelled = varEvents.Any(e => e.TpEvento == "110111" && IsAccepted(e));

            if (varCancelled)
                varRes.Head(pReq, "101", "Cancelamento de " + DocName(pFamily) + " homologado");
            else if (varProt != null)
                varRes.Head(pReq, SefazDocumentStore.Text(varProt, "cStat"), SefazDocumentStore.Text(varProt, "xMotivo"));
            else
                return varRes.Head(pReq, "217", "Rejeição: " + DocName(pFamily) + " não consta na base de dados da SEFAZ").Xml;

            varRes.Add(varRes.Root, "cUF", varKey.Length >= 2 ? varKey.Substring(0, 2) : "");
            if (pFamily == "nfe")
            {
                varRes.Add(varRes.Root, "dhRecbto", Now());
                varRes.Add(varRes.Root, "chNFe", varKey);
            }
            if (varProt != null)
                varRes.Root.AppendChild(varRes.Doc.ImportNode(varProt, true));
            foreach (SefazRecord varEvent in varEvents.Where(e => e.Root.LocalName == "procEvento" + varName))
                varRes.Root.AppendChild(varRes.Doc.ImportNode(varEvent.Root, true));
            return varRes.Xml;
        }

        /// <summary>A protocol built from a resNFe (key, dhRecbto, nProt, cSitNFe) when only the summary is known.</summary>
        private static XmlElement ProtocolFromSummary(List<SefazRecord> pDocs, Result pRes, string pFamily)
        {
            string varName = SefazDocumentStore.FamilyName(pFamily);
            SefazRecord varSummary = pDocs.FirstOrDefault(d => d.Root.LocalName == "res" + varName);
            if (varSummary == null)
                return null;
            bool varDenied = SefazDocumentStore.Text(varSummary.Root, "cSit" + varName) == "2";
            XmlElement varProt = pRes.Doc.CreateElement("prot" + varName, pRes.Namespace);
            varProt.SetAttribute("versao", "4.00");
            XmlElement varInf = pRes.Add(varProt, "infProt");
            pRes.Add(varInf, "tpAmb", SefazDocumentStore.Text(varSummary.Root, "tpAmb") ?? "2");
            pRes.Add(varInf, "verAplic", VerAplic);
            pRes.Add(varInf, "ch" + varName, varSummary.Key);
            pRes.Add(varInf, "dhRecbto", SefazDocumentStore.Text(varSummary.Root, "dhRecbto") ?? "");
            pRes.Add(varInf, "nProt", SefazDocumentStore.Text(varSummary.Root, "nProt") ?? "");
            pRes.Add(varInf, "cStat", varDenied ? "110" : "100");
            pRes.Add(varInf, "xMotivo", varDenied ? "Uso Denegado" : "Autorizado o uso da " + DocName(pFamily));
            return varProt;
        }

        /// <summary>An event counts unless its answer (the first cStat in it) is a rejection.</summary>
        private static bool IsAccepted(SefazRecord pEvent)
        {
            string varStat = SefazDocumentStore.Text(pEvent.Root, "cStat");
            return varStat == null || AcceptedEventStatus.Contains(varStat);
        }

        // ---------------------------------------------------------------- event reception

        /// <summary>NF-e: envEvento with idLote and one or more evento, answered by retEnvEvento.</summary>
        private string EventBatch(XmlElement pReq, string pFamily)
        {
            // The number of events in a batch is not limited here, while the real NF-e event
            // service takes at most 20 events per batch.
            List<XmlElement> varEventos = pReq.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").ToList();
            var varRes = new Result("retEnvEvento", pFamily, pReq);
            varRes.Add(varRes.Root, "idLote", ChildText(pReq, "idLote") ?? "");
            string varOrgao = varEventos.Select(e => SefazDocumentStore.Text(e, "cOrgao")).FirstOrDefault() ?? "";
            string varTpAmb = varEventos.Select(e => SefazDocumentStore.Text(e, "tpAmb")).FirstOrDefault() ?? "2";

            string[] varReject = varEventos.Count == 0
                ? new[] { "215", "Rejeição: Falha no schema XML (nenhum evento no lote)" }
                : varEventos.Select(CheckSignature).FirstOrDefault(r => r != null);
            string[] varBatch = varReject ?? new[] { "128", "Lote de evento processado" };
            varRes.Add(varRes.Root, "tpAmb", varTpAmb);
            varRes.Add(varRes.Root, "verAplic", VerAplic);
            varRes.Add(varRes.Root, "cOrgao", varOrgao);
            varRes.Add(varRes.Root, "cStat", varBatch[0]);
            varRes.Add(varRes.Root, "xMotivo", varBatch[1]);
            if (varReject == null)
            {
                foreach (XmlElement varEvento in varEventos)
                    varRes.Root.AppendChild(Register(varEvento, pFamily, varRes, "retEvento", null));
            }
            return varRes.Xml;
        }

        /// <summary>CT-e / MDF-e: one eventoCTe / eventoMDFe, answered by retEventoCTe / retEventoMDFe.</summary>
        private string SingleEvent(XmlElement pReq, string pFamily)
        {
            string varName = SefazDocumentStore.FamilyName(pFamily);
            var varRes = new Result("retEvento" + varName, pFamily, pReq);
            varRes.Doc.RemoveAll();
            varRes.Doc.AppendChild(Register(pReq, pFamily, varRes, "retEvento" + varName, CheckSignature(pReq)));
            return varRes.Doc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// The answer to one event (retEvento with infEvento); an accepted event gets a protocol
        /// and is kept as procEvento… (the event as received + the answer) under the next NSU.
        /// </summary>
        private XmlElement Register(XmlElement pEvento, string pFamily, Result pRes, string pRetName, string[] pReject)
        {
            string varName = SefazDocumentStore.FamilyName(pFamily);
            XmlElement varInf = SefazDocumentStore.First(pEvento, "infEvento");
            string varKey = SefazDocumentStore.Text(varInf, "ch" + varName) ?? "";
            string varTpEvento = SefazDocumentStore.Text(varInf, "tpEvento") ?? "";
            string varSeq = SefazDocumentStore.Text(varInf, "nSeqEvento") ?? "";
            string varOrgao = SefazDocumentStore.Text(varInf, "cOrgao") ?? "";

            string[] varStat = pReject;
            // Any tpEvento is registered here, with no check of its fields, its author or its
            // deadline against the document. The real services make these checks for each event
            // type. Only a repeated accepted tpEvento and nSeqEvento is refused.
            if (varStat == null && _Store.Events(pFamily, varKey).Any(e => e.TpEvento == varTpEvento && Number(e.NSeqEvento) == Number(varSeq) && IsAccepted(e)))
                varStat = new[] { "573", "Rejeição: Duplicidade de evento" };
            if (varStat == null)
                varStat = _Store.Documents(pFamily, varKey).Count > 0
                    ? new[] { "135", "Evento registrado e vinculado a " + DocName(pFamily) }
                    : new[] { "136", "Evento registrado, mas não vinculado a " + DocName(pFamily) };
            bool varAccepted = varStat[0] == "135" || varStat[0] == "136";

            XmlElement varRet = pRes.Doc.CreateElement(pRetName, pRes.Namespace);
            varRet.SetAttribute("versao", pEvento.GetAttribute("versao"));
            XmlElement varRetInf = pRes.Add(varRet, "infEvento");
            string varProt = null;
            if (varAccepted)
            {
                varProt = "1" + varOrgao.PadLeft(2, '0').Substring(0, 2) + DateTime.Now.ToString("yy") + (++_LastProtocol).ToString("D10");
                varRetInf.SetAttribute("Id", "ID" + varProt);
            }
            pRes.Add(varRetInf, "tpAmb", SefazDocumentStore.Text(varInf, "tpAmb") ?? "2");
            pRes.Add(varRetInf, "verAplic", VerAplic);
            pRes.Add(varRetInf, "cOrgao", varOrgao);
            pRes.Add(varRetInf, "cStat", varStat[0]);
            pRes.Add(varRetInf, "xMotivo", varStat[1]);
            pRes.Add(varRetInf, "ch" + varName, varKey);
            pRes.Add(varRetInf, "tpEvento", varTpEvento);
            pRes.Add(varRetInf, "xEvento", SefazDocumentStore.Text(varInf, "descEvento") ?? "");
            pRes.Add(varRetInf, "nSeqEvento", varSeq);
            if (varAccepted)
            {
                pRes.Add(varRetInf, "dhRegEvento", Now());
                pRes.Add(varRetInf, "nProt", varProt);
                _Store.Add("<procEvento" + varName + " xmlns=\"" + pRes.Namespace + "\" versao=\"" + pEvento.GetAttribute("versao") + "\">"
                    + pEvento.OuterXml + varRet.OuterXml + "</procEvento" + varName + ">");
            }
            return varRet;
        }

        /// <summary>
        /// Null when the event's signature checks against the certificate in its KeyInfo; else the
        /// rejection (cStat, xMotivo). The signature is checked where the event stands in the
        /// request and, failing that, on the event alone (signed before it was put in the envelope).
        /// </summary>
        private static string[] CheckSignature(XmlElement pEvento)
        {
            XmlElement varSig = pEvento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            string varCertText = SefazDocumentStore.Text(varSig, "X509Certificate");
            X509Certificate2 varCert = null;
            try
            {
                if (!string.IsNullOrEmpty(varCertText))
                    varCert = new X509Certificate2(Convert.FromBase64String(varCertText));
            }
            catch (Exception)
            {
                varCert = null;
            }
            if (varCert == null)
                return new[] { "290", "Rejeição: Certificado Assinatura inválido (evento sem assinatura ou sem certificado)" };

            if (Verify(pEvento, varSig, varCert))
                return null;
            var varAlone = new XmlDocument { PreserveWhitespace = true };
            varAlone.LoadXml(pEvento.OuterXml);
            XmlElement varAloneSig = varAlone.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().First();
            if (Verify(varAlone.DocumentElement, varAloneSig, varCert))
                return null;
            return new[] { "297", "Rejeição: Assinatura difere do calculado" };
        }

        private static bool Verify(XmlElement pSigned, XmlElement pSignature, X509Certificate2 pCert)
        {
            try
            {
                var varSigned = new SignedXml(pSigned);
                varSigned.LoadXml(pSignature);
                // With verifySignatureOnly true, only the signature value is checked, against the
                // certificate in the event's own KeyInfo. Its chain, validity period and owner are
                // never examined, where the real services reject an untrusted, expired or foreign
                // certificate.
                return varSigned.CheckSignature(pCert, true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ---------------------------------------------------------------- helpers

        private static string DocName(string pFamily) => pFamily == "cte" ? "CT-e" : pFamily == "mdfe" ? "MDF-e" : "NF-e";

        private static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

        private static long Number(string pText) => long.TryParse((pText ?? "").Trim(), out long varN) ? varN : 0;

        private static XmlElement Child(XmlElement pParent, string pLocalName) =>
            pParent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == pLocalName);

        private static string ChildText(XmlElement pParent, string pLocalName) => Child(pParent, pLocalName)?.InnerText.Trim();

        /// <summary>base64(gzip(UTF-8 text)), as docZip carries a document.</summary>
        private static string Gzip(string pXml)
        {
            byte[] varBytes = new System.Text.UTF8Encoding(false).GetBytes(pXml);
            using (var varOut = new System.IO.MemoryStream())
            {
                using (var varZip = new System.IO.Compression.GZipStream(varOut, System.IO.Compression.CompressionMode.Compress))
                    varZip.Write(varBytes, 0, varBytes.Length);
                return Convert.ToBase64String(varOut.ToArray());
            }
        }

        /// <summary>A result element in the family's portal namespace, with versao taken from the request.</summary>
        private sealed class Result
        {
            public readonly XmlDocument Doc = new XmlDocument { PreserveWhitespace = true };
            public readonly XmlElement Root;
            public readonly string Namespace;

            public Result(string pName, string pFamily, XmlElement pRequest)
            {
                Namespace = "http://www.portalfiscal.inf.br/" + pFamily;
                Root = Doc.CreateElement(pName, Namespace);
                string varVersion = pRequest.GetAttribute("versao");
                if (varVersion.Length > 0)
                    Root.SetAttribute("versao", varVersion);
                Doc.AppendChild(Root);
            }

            public string Xml => Root.OuterXml;

            public XmlElement Add(XmlElement pParent, string pName, string pText = null)
            {
                XmlElement varEl = Doc.CreateElement(pName, Namespace);
                if (pText != null)
                    varEl.InnerText = pText;
                pParent.AppendChild(varEl);
                return varEl;
            }

            /// <summary>tpAmb, verAplic, cStat, xMotivo: how every answer starts.</summary>
            public Result Head(XmlElement pRequest, string pStat, string pMotivo)
            {
                Add(Root, "tpAmb", ChildText(pRequest, "tpAmb") ?? "2");
                Add(Root, "verAplic", VerAplic);
                Add(Root, "cStat", pStat);
                Add(Root, "xMotivo", pMotivo);
                return this;
            }
        }
    }
}

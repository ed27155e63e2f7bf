using System.Collections.Generic;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The SEFAZ status (cStat) and event (tpEvento) codes the services and XML classes check,
    /// with the status descriptions.
    /// </summary>
    public class clsDFeCodes
    {
        private static readonly Dictionary<string, string> _StatusDesc = new Dictionary<string, string>
        {
            { "100", "Autorizado o uso da {0}" },
            { "101", "Cancelamento de {0} homologado" },
            { "110", "Uso Denegado" },
            { "128", "Lote de Evento Processado" },
            { "135", "Evento registrado e vinculado a {0}" },
            { "136", "Evento registrado, mas não vinculado a {0}" },
            { "137", "Nenhum documento localizado" },
            { "138", "Documento localizado" },
            { "150", "Autorizado o uso da {0}, autorização fora de prazo" },
            { "151", "Cancelamento de {0} homologado fora de prazo" },
            { "155", "Cancelamento homologado fora de prazo" },
            { "217", "Rejeição: {0} não consta na base de dados da SEFAZ" },
            { "301", "Uso Denegado: Irregularidade fiscal do emitente" },
            { "302", "Uso Denegado: Irregularidade fiscal do destinatário" },
            { "656", "Rejeição: Consumo Indevido" },
        };

        public string GetCancelEvent() => "110111";
        public string GetCCeEvent() => "110110";
        public string GetNFeConfirm() => "210200";
        public string GetNFeAcknow() => "210210";
        public string GetNFeDisagree() => "210240";
        public string GetNFeUnknow() => "210220";
        public string GetCTeSrvDisagree() => "610110";
        public string GetCTeDisagree() => GetCTeSrvDisagree();
        public string GetCTeDisagreeCanc() => "610111";
        public string GetNFeAverbConfirm() => "790700";

        /// <summary>Events that cancel the document itself.</summary>
        public bool IsDocCancel(string pTpEvento) => pTpEvento == GetCancelEvent();

        /// <summary>Events that cancel an earlier event of the document.</summary>
        public bool IsEventCancel(string pTpEvento) => pTpEvento == "110001" || pTpEvento == "610111";

        public bool IsNFeAverbConfirm(string pTpEvento) => pTpEvento == GetNFeAverbConfirm();

        /// <summary>The recipient's manifestation events (NF-e) and the CT-e's service disagreement.</summary>
        public bool IsManifestation(string pTpEvento) => pTpEvento == GetNFeConfirm() || pTpEvento == GetNFeAcknow()
            || pTpEvento == GetNFeDisagree() || pTpEvento == GetNFeUnknow() || pTpEvento == GetCTeSrvDisagree();

        /// <summary>The name of a manifestation event; empty for none, the code for any other.</summary>
        public string GetEventDesc(string pModel, string pTpEvento)
        {
            switch (pTpEvento ?? string.Empty)
            {
                case "": return string.Empty;
                case "210200": return "Confirmação da Operação";
                case "210210": return "Ciência da Operação";
                case "210220": return "Desconhecimento da Operação";
                case "210240": return "Operação não Realizada";
                case "610110": return "Prestação do Serviço em Desacordo";
                default: return pTpEvento;
            }
        }

        /// <summary>
        /// The kind of document its tpNF (NF-e, NFC-e: 0 entry, 1 exit) or tpCTe (CT-e: 0 normal,
        /// 1 complement, 2 annulment, 3 substitute) gives; the code itself for any other.
        /// </summary>
        public string funcGetTipoDoc(string pModel, string pTpDoc)
        {
            string[] varNames = clsFunction.funcIsCTe(pModel) ? new[] { "Normal", "Complemento", "Anulação", "Substituto" } : new[] { "Entrada", "Saída" };
            int varIndex = clsFunction.funcConvStrToInt(pTpDoc);
            return !clsFunction.IsEmpty(pTpDoc) && varIndex >= 0 && varIndex < varNames.Length ? varNames[varIndex] : clsFunction.funcGetValue(pTpDoc);
        }

        /// <summary>Distribution answered: documents found, or none after the NSU asked.</summary>
        public bool IsStatusOKDFeDist(string pStat) => pStat == "137" || pStat == "138";

        /// <summary>A document was found for the NSU or key asked.</summary>
        public bool IsStatusOKDownload(string pStat) => pStat == "138";

        /// <summary>The protocol query found the document: authorised, cancelled or denied.</summary>
        public bool IsStatusOKConsProt(string pStat) => pStat == "100" || pStat == "150" || pStat == "110" || pStat == "301" || pStat == "302" || IsStatusCancel(pStat);

        public bool IsStatusCancel(string pStat) => pStat == "101" || pStat == "151" || pStat == "155";

        public bool IsStatusOKBatch(string pStat) => pStat == "128";

        public bool IsStatusOKEvent(string pStat) => pStat == "135" || pStat == "136" || pStat == "155";

        /// <summary>
        /// Adds up the counters of new documents and events (values named as the fields of
        /// clsDFeObjects, "NFeDocInb", "CTeEventOut", ...) in a scan's result; null for no result.
        /// </summary>
        public clsDFeObjects funcGetDFeObjects(clsReturn pclsReturn)
        {
            if (pclsReturn == null) return null;
            clsDFeObjects varclsObjects = new clsDFeObjects();
            foreach (clsValue varValue in pclsReturn.Values)
            {
                var varField = typeof(clsDFeObjects).GetField(varValue.Name);
                if (varField != null && varValue.ObjDoc == null)
                {
                    varField.SetValue(varclsObjects, (long)varField.GetValue(varclsObjects) + clsFunction.funcConvStrToLong(varValue.Value));
                }
            }
            return varclsObjects;
        }

        public string GetStatusDesc(string pModel, string pStat)
        {
            if (pStat == null || !_StatusDesc.TryGetValue(pStat, out string varDesc))
            {
                return string.Empty;
            }
            return string.Format(varDesc, clsFunction.funcGetDocName(pModel));
        }

        /// <summary>The NFS-e (national standard) taker's events: confirmation and refusal.</summary>
        public string GetNFSeConfirm() => "203202";
        public string GetNFSeDisagree() => "203206";
    }
}

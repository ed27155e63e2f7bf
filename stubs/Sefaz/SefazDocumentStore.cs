// Stand-in for the SEFAZ document base behind the NF-e / CT-e / MDF-e web services: the documents
// and events the tax authority would hold, read from a folder of XML files. Each file gets the next
// NSU of its family (NF-e, CT-e and MDF-e are numbered apart, files sorted by name: 1, 2, 3…);
// files that appear later and events received by the stand-in get the next NSUs of theirs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Stubs.Sefaz
{
    /// <summary>One document or event of the base, with what the services compute from it.</summary>
    internal sealed class SefazRecord
    {
        public long NSU;
        public string Xml;
        public XmlElement Root;
        public string Family;      // nfe, cte or mdfe
        public string Key;         // access key of the document (of the referenced document for events)
        public bool IsEvent;       // procEvento… or resEvento
        public string TpEvento;
        public string NSeqEvento;
        public string Schema;      // schema attribute of docZip
        public HashSet<string> Parties = new HashSet<string>();
    }

    internal sealed class SefazDocumentStore
    {
        private readonly string _Folder;
        private readonly List<SefazRecord> _Records = new List<SefazRecord>();
        private readonly HashSet<string> _LoadedFiles = new HashSet<string>(StringComparer.Ordinal);

        public SefazDocumentStore(string pFolder)
        {
            _Folder = Path.GetFullPath(pFolder);
        }

        /// <summary>Reads the files of the folder not read yet, in name order, giving them the next NSUs.</summary>
        public void Refresh()
        {
            if (!Directory.Exists(_Folder))
                return;
            var varFiles = Directory.GetFiles(_Folder, "*.xml")
                .Where(f => !_LoadedFiles.Contains(f))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);
            foreach (string varFile in varFiles)
            {
                _LoadedFiles.Add(varFile);
                try
                {
                    Add(File.ReadAllText(varFile));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("SEFAZ stand-in: skipped " + varFile + ": " + ex.Message);
                }
            }
        }

        public SefazRecord Add(string pXml)
        {
            var varDoc = new XmlDocument { PreserveWhitespace = true };
            varDoc.LoadXml(pXml.TrimStart('\uFEFF'));
            XmlElement varRoot = varDoc.DocumentElement;
            string varName = varRoot.LocalName;

            var varRec = new SefazRecord
            {
                Xml = pXml.TrimStart('\uFEFF'),
                Root = varRoot,
                Family = FamilyOf(varRoot.NamespaceURI, varName) ?? "nfe",
                IsEvent = varName.StartsWith("procEvento", StringComparison.Ordinal) || varName == "resEvento",
                TpEvento = Text(varRoot, "tpEvento"),
                NSeqEvento = Text(varRoot, "nSeqEvento"),
            };
            varRec.NSU = _Records.Where(r => r.Family == varRec.Family).Select(r => r.NSU).DefaultIfEmpty(0).Max() + 1;
            // Documents by the Id of infNFe/infCte/infMDFe, events by their chNFe/chCTe/chMDFe (an
            // MDF-e also holds the chNFe/chCTe of what it carries, so the family's own name is used).
            string varKeyName = "ch" + FamilyName(varRec.Family);
            varRec.Key = varRec.IsEvent ? Text(varRoot, varKeyName) : KeyFromId(varRoot, varRec.Family) ?? Text(varRoot, varKeyName);
            varRec.Schema = SchemaOf(varRoot);
            foreach (XmlElement varEl in varRoot.GetElementsByTagName("*"))
            {
                if ((varEl.LocalName == "CNPJ" || varEl.LocalName == "CPF") && varEl.InnerText.Trim().Length > 0)
                    varRec.Parties.Add(varEl.InnerText.Trim());
            }
            _Records.Add(varRec);
            return varRec;
        }

        public IEnumerable<SefazRecord> All(string pFamily) => _Records.Where(r => r.Family == pFamily);

        /// <summary>Documents without events, of the family, with that access key.</summary>
        public List<SefazRecord> Documents(string pFamily, string pKey) =>
            All(pFamily).Where(r => !r.IsEvent && r.Key == pKey).ToList();

        public List<SefazRecord> Events(string pFamily, string pKey) =>
            All(pFamily).Where(r => r.IsEvent && r.Key == pKey).ToList();

        /// <summary>
        /// A record belongs to a company when the number is in one of its CNPJ/CPF elements; an
        /// event also belongs to the companies of the document it refers to.
        /// </summary>
        public bool Belongs(SefazRecord pRec, string pId)
        {
            if (string.IsNullOrEmpty(pId))
                return false;
            if (pRec.Parties.Contains(pId))
                return true;
            return pRec.IsEvent && Documents(pRec.Family, pRec.Key).Any(d => d.Parties.Contains(pId));
        }

        public List<SefazRecord> ForCompany(string pFamily, string pId) =>
            All(pFamily).Where(r => Belongs(r, pId)).OrderBy(r => r.NSU).ToList();

        // ---------------------------------------------------------------- helpers

        /// <summary>nfe, cte or mdfe from a portal namespace, else from the element name.</summary>
        public static string FamilyOf(string pNamespace, string pName)
        {
            string varLast = (pNamespace ?? "").TrimEnd('/');
            varLast = varLast.Substring(varLast.LastIndexOf('/') + 1).ToLowerInvariant();
            if (varLast == "nfe" || varLast == "cte" || varLast == "mdfe")
                return varLast;
            string varName = (pName ?? "").ToLowerInvariant();
            if (varName.Contains("mdfe")) return "mdfe";
            if (varName.Contains("cte")) return "cte";
            if (varName.Contains("nfe")) return "nfe";
            return null;
        }

        /// <summary>Text of the first descendant element with that local name, or null.</summary>
        public static string Text(XmlElement pParent, string pLocalName)
        {
            XmlElement varEl = First(pParent, pLocalName);
            return varEl == null ? null : varEl.InnerText.Trim();
        }

        public static XmlElement First(XmlElement pParent, string pLocalName)
        {
            if (pParent == null) return null;
            foreach (XmlElement varEl in pParent.GetElementsByTagName("*"))
            {
                if (varEl.LocalName == pLocalName)
                    return varEl;
            }
            return null;
        }

        /// <summary>NFe, CTe or MDFe: the family as element names spell it.</summary>
        public static string FamilyName(string pFamily) => pFamily == "cte" ? "CTe" : pFamily == "mdfe" ? "MDFe" : "NFe";

        private static string KeyFromId(XmlElement pRoot, string pFamily)
        {
            XmlElement varInf = First(pRoot, pFamily == "cte" ? "infCte" : pFamily == "mdfe" ? "infMDFe" : "infNFe");
            string varId = varInf?.GetAttribute("Id") ?? "";
            return varId.Length > 0 ? new string(varId.Where(char.IsDigit).ToArray()) : null;
        }

        /// <summary>docZip schema name from the root element and its versao.</summary>
        private static string SchemaOf(XmlElement pRoot)
        {
            string varName = pRoot.LocalName;
            string varVersion = "1.00";
            switch (varName)
            {
                case "nfeProc": varName = "procNFe"; varVersion = "4.00"; break;
                case "cteProc": varName = "procCTe"; varVersion = "4.00"; break;
                case "cteOSProc": varName = "procCTeOS"; varVersion = "4.00"; break;
                case "mdfeProc": varName = "procMDFe"; varVersion = "3.00"; break;
                case "resNFe": case "resEvento": varVersion = "1.01"; break;
                case "procEventoCTe": varVersion = "4.00"; break;
                case "procEventoMDFe": varVersion = "3.00"; break;
            }
            string varAttr = pRoot.GetAttribute("versao");
            return varName + "_v" + (varAttr.Length > 0 ? varAttr : varVersion) + ".xsd";
        }
    }
}

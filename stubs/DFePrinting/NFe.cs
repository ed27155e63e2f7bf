// Stand-in for the NF-e / NFC-e printing libraries (Zeus DFe: NFe.Classes, NFe.Utils, NFe.Danfe.Base,
// NFe.Danfe.Fast on FastReport), which no package registry serves. Only what the program calls:
// the nfeProc and procEventoNFe documents loaded from their XML files, the DANFE configurations,
// and the DANFE, DANFE NFC-e and event renderers, which print a plain page with the document's own
// data (see Layouts.cs) to a PDF file, a preview window or a report.
using NFe.Classes;
using NFe.Classes.Servicos.Consulta;
using Stubs.DFePrinting;

namespace NFe.Classes
{
    /// <summary>An authorized NF-e or NFC-e (root nfeProc).</summary>
    public class nfeProc : DFeXmlFile
    {
        public nfeProc() : base("nfeProc")
        {
        }
    }
}

namespace NFe.Classes.Servicos.Consulta
{
    /// <summary>An NF-e or NFC-e event with its answer (root procEventoNFe).</summary>
    public class procEventoNFe : DFeXmlFile
    {
        public procEventoNFe() : base("procEventoNFe")
        {
        }
    }
}

namespace NFe.Utils
{
    public enum VersaoQrCode
    {
        Versao100
    }
}

namespace NFe.Utils.NFe
{
    public static class ExtNfeProc
    {
        /// <summary>Loads the nfeProc from the XML file; a missing file ends in FileNotFoundException.</summary>
        public static nfeProc CarregarDeArquivoXml(this nfeProc nfeProc, string arquivoXml)
        {
            nfeProc.Load(arquivoXml);
            return nfeProc;
        }
    }
}

namespace NFe.Danfe.Base
{
    public enum NfceDetalheVendaNormal
    {
        Consumidor
    }

    public enum NfceDetalheVendaContigencia
    {
        Consumidor
    }

    public enum NfceModoImpressao
    {
        RetratoA4
    }

    public enum NfceLayoutQrCode
    {
        LinkEPublico
    }
}

namespace NFe.Danfe.Base.NFCe
{
    /// <summary>How the DANFE NFC-e is printed. The plain page uses only the cancelled mark.</summary>
    public class ConfiguracaoDanfeNfce
    {
        public ConfiguracaoDanfeNfce(global::NFe.Danfe.Base.NfceDetalheVendaNormal detalheVendaNormal, global::NFe.Danfe.Base.NfceDetalheVendaContigencia detalheVendaContigencia,
            byte[] logomarca, bool imprimeDescontoItem, float margemEsquerda, float margemDireita, global::NFe.Danfe.Base.NfceModoImpressao modoImpressao,
            bool documentoCancelado, global::NFe.Danfe.Base.NfceLayoutQrCode nfceLayoutQrCode, global::NFe.Utils.VersaoQrCode versaoQrCode)
        {
            DocumentoCancelado = documentoCancelado;
        }

        internal bool DocumentoCancelado { get; }
    }
}

namespace NFe.Danfe.Base.NFe
{
    /// <summary>How the DANFE of an NF-e is printed.</summary>
    public class ConfiguracaoDanfeNfe
    {
    }
}

namespace NFe.Danfe.Fast.NFCe
{
    /// <summary>The DANFE NFC-e.</summary>
    public class DanfeFrNfce : PrintedForm
    {
        public DanfeFrNfce(nfeProc proc, global::NFe.Danfe.Base.NFCe.ConfiguracaoDanfeNfce configuracaoDanfeNfce, string cIdToken, string csc, string arquivoRelatorio = "")
            : base(Layouts.NFe(proc.Root, configuracaoDanfeNfce.DocumentoCancelado, string.Empty))
        {
        }
    }
}

namespace NFe.Danfe.Fast.NFe
{
    /// <summary>The DANFE of an NF-e.</summary>
    public class DanfeFrNfe : PrintedForm
    {
        public DanfeFrNfe(nfeProc proc, global::NFe.Danfe.Base.NFe.ConfiguracaoDanfeNfe configuracaoDanfeNfe, string desenvolvedor = "", string arquivoRelatorio = "")
            : base(Layouts.NFe(proc.Root, false, desenvolvedor))
        {
        }
    }

    /// <summary>
    /// The printed event of an NF-e or NFC-e, with its document's data when the document was given
    /// (proc may be null).
    /// </summary>
    public class DanfeFrEvento : PrintedForm
    {
        public DanfeFrEvento(nfeProc proc, procEventoNFe procEventoNFe, global::NFe.Danfe.Base.NFe.ConfiguracaoDanfeNfe configuracaoDanfeNfe, string desenvolvedor = "")
            : base(Layouts.Event(procEventoNFe.Root, proc?.Root, desenvolvedor))
        {
        }
    }
}

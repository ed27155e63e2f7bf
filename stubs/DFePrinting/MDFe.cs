// Stand-in for the MDF-e printing libraries (Zeus DFe: MDFe.Classes.Retorno, MDFe.Damdfe.Base,
// MDFe.Damdfe.Fast on FastReport), which no package registry serves. Only what the program calls:
// the MDFeProcMDFe and MDFeProcEventoMDFe documents loaded from their XML files (through
// DFe.Utils.FuncoesXml), the DAMDFE configuration, and the DAMDFE renderer, which prints a plain
// page with the document's own data (see Layouts.cs) to a PDF file, a preview window or a report.
// The library prints no MDF-e events; DamdfeFrEvento stands in for that printed form beside it.
using MDFe.Classes.Retorno;
using Stubs.DFePrinting;

namespace MDFe.Classes.Retorno
{
    /// <summary>An authorized MDF-e (root mdfeProc).</summary>
    public class MDFeProcMDFe : DFeXmlFile
    {
        public MDFeProcMDFe() : base("mdfeProc")
        {
        }
    }

    /// <summary>An MDF-e event with its answer (root procEventoMDFe).</summary>
    public class MDFeProcEventoMDFe : DFeXmlFile
    {
        public MDFeProcEventoMDFe() : base("procEventoMDFe")
        {
        }
    }
}

namespace MDFe.Damdfe.Base
{
    /// <summary>How the DAMDFE is printed.</summary>
    public class ConfiguracaoDamdfe
    {
        /// <summary>Printed at the foot of the page.</summary>
        public string Desenvolvedor { get; set; }
    }
}

namespace MDFe.Damdfe.Fast
{
    /// <summary>The DAMDFE of an MDF-e.</summary>
    public class DamdfeFrMDFe : PrintedForm
    {
        public DamdfeFrMDFe(MDFeProcMDFe proc, global::MDFe.Damdfe.Base.ConfiguracaoDamdfe config, string arquivoRelatorio = null)
            : base(Layouts.MDFe(proc.Root, config.Desenvolvedor))
        {
        }
    }

    /// <summary>The printed event of an MDF-e, with the MDF-e's data when it was given (proc may be null).</summary>
    public class DamdfeFrEvento : PrintedForm
    {
        public DamdfeFrEvento(MDFeProcMDFe proc, MDFeProcEventoMDFe procEventoMDFe, global::MDFe.Damdfe.Base.ConfiguracaoDamdfe config)
            : base(Layouts.Event(procEventoMDFe.Root, proc?.Root, config.Desenvolvedor))
        {
        }
    }
}

// Stand-in for the CT-e printing libraries (Zeus DFe: CTe.Classes, CTe.Dacte.Base, CTe.Dacte.Fast on
// FastReport), which no package registry serves. Only what the program calls: the cteProc and
// procEventoCTe documents loaded from their XML files (through DFe.Utils.FuncoesXml), the DACTE
// configuration, and the DACTE and CT-e event renderers, which print a plain page with the
// document's own data (see Layouts.cs) to a PDF file, a preview window or a report.
using CTe.Classes;
using CTe.Classes.Servicos.Consulta;
using Stubs.DFePrinting;

namespace CTe.Classes
{
    /// <summary>An authorized CT-e (root cteProc).</summary>
    public class cteProc : DFeXmlFile
    {
        public cteProc() : base("cteProc")
        {
        }
    }
}

namespace CTe.Classes.Servicos.Consulta
{
    /// <summary>A CT-e event with its answer (root procEventoCTe).</summary>
    public class procEventoCTe : DFeXmlFile
    {
        public procEventoCTe() : base("procEventoCTe")
        {
        }
    }
}

namespace CTe.Dacte.Base
{
    /// <summary>How the DACTE is printed.</summary>
    public class ConfiguracaoDacte
    {
        /// <summary>Printed at the foot of the page.</summary>
        public string Desenvolvedor { get; set; }
    }
}

namespace CTe.Dacte.Fast
{
    /// <summary>The DACTE of a CT-e.</summary>
    public class DacteFrCte : PrintedForm
    {
        public DacteFrCte(cteProc proc, global::CTe.Dacte.Base.ConfiguracaoDacte config, string arquivoRelatorio = "")
            : base(Layouts.CTe(proc.Root, config.Desenvolvedor))
        {
        }
    }

    /// <summary>The printed event of a CT-e, with the CT-e's data when it was given (proc may be null).</summary>
    public class DacteFrEvento : PrintedForm
    {
        public DacteFrEvento(cteProc proc, procEventoCTe procEventoCTe, string desenvolvedor = "", string arquivoRelatorio = "")
            : base(Layouts.Event(procEventoCTe.Root, proc?.Root, desenvolvedor))
        {
        }
    }
}

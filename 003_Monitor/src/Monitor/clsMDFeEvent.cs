using DFe.Classes;
using DFe.Utils;
using MDFe.Classes.Retorno;

namespace Monitor
{
    /// <summary>
    /// Holds the branch and event that an MDF-e event request is built from.
    /// </summary>
    public class clsMDFeEvent : clsAbsWebService, intDocEvent
    {
        private Event _Event { get; set; }

        public clsMDFeEvent(Filial pFilial, Event pEvent)
        {
            _Filial = pFilial;
            _Event = pEvent;
        }
    }
}

namespace Monitor
{
    /// <summary>
    /// Chooses the web-service class for an event on a document of the given model: the XML
    /// download (959595) goes to the model's download class, any other event to its event class.
    /// </summary>
    public class clsDocEventFactory
    {
        public intDocEvent funcGetClass(string pModel, Filial pFilial, Event pEvent)
        {
            bool varDownload = pEvent.tpEvento == "959595";

            if (clsFunction.funcIsNFe(pModel)) { return varDownload ? (intDocEvent)new clsNFeDownload(pFilial, pEvent) : new clsNFeEvent(pFilial, pEvent); }
            if (clsFunction.funcIsNFCe(pModel)) { return varDownload ? (intDocEvent)new clsNFCeDownload(pFilial, pEvent) : new clsNFCeEvent(pFilial, pEvent); }
            if (clsFunction.funcIsCTe(pModel)) { return varDownload ? (intDocEvent)new clsCTeDownload(pFilial, pEvent) : new clsCTeEvent(pFilial, pEvent); }
            if (clsFunction.funcIsMDFe(pModel)) { return varDownload ? (intDocEvent)new clsMDFeDownload(pFilial, pEvent) : new clsMDFeEvent(pFilial, pEvent); }
            return null;
        }
    }
}

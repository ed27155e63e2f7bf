namespace srv.fiscal.io
{
    /// <summary>
    /// The new documents and events a scan brought, by model and direction: the counters the
    /// XML classes put into their clsReturn (clsDFeCodes.funcGetDFeObjects adds them up).
    /// </summary>
    public class clsDFeObjects
    {
        public long NFeDocInb, NFeDocOut, NFeEventInb, NFeEventOut;
        public long NFSeDocInb, NFSeDocOut, NFSeEventInb, NFSeEventOut;
        public long CTeDocToma, CTeDocOther, CTeEventInb, CTeEventOut;
        public long NFCeDocInb, NFCeDocOut, NFCeEventInb, NFCeEventOut;
        public long CFeSatDocInb, CFeSatDocOut;
        public long MDFeDocInb, MDFeDocOut, MDFeEventInb, MDFeEventOut;

        public long TotalObjects => NFeDocInb + NFeDocOut + NFeEventInb + NFeEventOut + NFSeDocInb + NFSeDocOut + NFSeEventInb + NFSeEventOut
            + CTeDocToma + CTeDocOther + CTeEventInb + CTeEventOut + NFCeDocInb + NFCeDocOut + NFCeEventInb + NFCeEventOut
            + CFeSatDocInb + CFeSatDocOut + MDFeDocInb + MDFeDocOut + MDFeEventInb + MDFeEventOut;
    }
}

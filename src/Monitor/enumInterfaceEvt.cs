namespace Monitor
{
    /// <summary>
    /// The number of tries of the outbound interface task of an event; the NF-e, CT-e and MDF-e
    /// summary classes pass the same 3.
    /// </summary>
    public enum enumInterfaceEvt
    {
        OUT = 3
    }
}

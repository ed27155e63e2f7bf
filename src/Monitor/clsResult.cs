namespace Monitor
{
    /// <summary>
    /// The outcome of a command run outside the program (e.g. closing another session's Monitor).
    /// </summary>
    public class clsResult
    {
        public bool HasError { get; set; }
    }
}

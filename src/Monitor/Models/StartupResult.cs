namespace Monitor.Models
{
    /// <summary>What clsNamedPipeService.funcHandleStartup decides for this start: run the program, or leave.</summary>
    public enum StartupResult
    {
        Run,
        Exit
    }
}

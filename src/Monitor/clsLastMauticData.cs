namespace Monitor
{
    /// <summary>
    /// Shared holder for the most recent marketing data; starts empty, not null.
    /// </summary>
    public static class clsLastMauticData
    {
        public static string LastData = string.Empty;
    }
}

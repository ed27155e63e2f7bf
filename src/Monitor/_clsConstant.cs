namespace Monitor
{
    /// <summary>
    /// Constants shared by the services; enumCategory names the trace category of a message.
    /// </summary>
    public class _clsConstant
    {
        public enum enumCategory
        {
            EMAIL
        }
    }
}

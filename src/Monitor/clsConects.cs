namespace Monitor
{
    /// <summary>
    /// Addresses of the vendor's services. The API's base address is the "ApiUrlBase" setting of
    /// the registry, so a run can point it at a stand-in; without it, the vendor's address.
    /// </summary>
    public static class clsConects
    {
        public static string consApiUrlBase => clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("ApiUrlBase"), "https://api.service.example/");
    }
}

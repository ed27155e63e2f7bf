namespace Monitor
{
    /// <summary>
    /// Adds display fields to Filial for screens and lists; the stored columns come from Filial.
    /// </summary>
    public class FilialView : Filial
    {
        public string CNPJView { get; set; }
        public string NomeView { get; set; }
    }
}

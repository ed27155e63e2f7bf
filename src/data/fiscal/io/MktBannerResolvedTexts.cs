namespace data.fiscal.io
{
    /// <summary>
    /// A banner's title and message as they are shown, measure tokens already replaced.
    /// </summary>
    public class MktBannerResolvedTexts
    {
        public string Title { get; }
        public string Message { get; }

        public MktBannerResolvedTexts(string pTitle, string pMessage)
        {
            Title = pTitle ?? string.Empty;
            Message = pMessage ?? string.Empty;
        }

        public static MktBannerResolvedTexts funcEmpty()
        {
            return new MktBannerResolvedTexts(string.Empty, string.Empty);
        }
    }
}

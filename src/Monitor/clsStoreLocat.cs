/*
 * Plain data holder pairing a Store string with a Location string.
 */
namespace Monitor
{
    public class clsStoreLocat
    {
        public string Store { get; set; }
        public string Location { get; set; }
    }
}

// Stand-in for the FastReport reporting engine, which no package registry serves. Only the
// members the program calls are here.
namespace FastReport
{
    /// <summary>A printable report.</summary>
    public class Report
    {
    }
}

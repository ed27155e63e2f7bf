// Stand-in for the FastReport reporting engine, which no package registry serves. Only the
// members the program calls: a report is the printed page of a fiscal document (made by the
// document-printing stand-ins in DFePrinting/), and Show() opens it in a preview window.
using Stubs.DFePrinting;

namespace FastReport
{
    /// <summary>A printable report.</summary>
    public class Report
    {
        private readonly PrintedPage _Page;

        internal Report(PrintedPage pPage)
        {
            _Page = pPage;
        }

        /// <summary>Shows the report in a preview window and waits for it to be closed.</summary>
        public void Show()
        {
            new PreviewWindow(_Page).ShowDialog();
        }
    }
}

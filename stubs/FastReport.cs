// Stand-in for the FastReport reporting engine, which no package registry serves. Only the
// members the program calls: a report is a printed page, either of a fiscal document (made by
// the document-printing stand-ins in DFePrinting/) or built from the parameters and data tables
// the program gives it (named by ReportInfo.Name); Show() opens it in a preview window, Print()
// sends it to the printer through System.Drawing.Printing.
using System;
using System.Data;
using System.Linq;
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

        /// <summary>A report the program fills: each parameter is a labelled value, each data table a list.</summary>
        public Report()
        {
        }

        public ReportInfo ReportInfo { get; } = new ReportInfo();

        private readonly System.Collections.Generic.List<Action<PrintedPage>> _Content = new System.Collections.Generic.List<Action<PrintedPage>>();

        public void SetParameterValue(string complexName, object value)
        {
            _Content.Add(p => p.Field(complexName, Convert.ToString(value)));
        }

        public void RegisterData(DataTable data, string name)
        {
            _Content.Add(p =>
            {
                p.Heading(name);
                p.Text(string.Join(" | ", data.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow varRow in data.Rows)
                    p.Text(string.Join(" | ", varRow.ItemArray.Select(v => Convert.ToString(v))));
            });
        }

        private PrintedPage Page()
        {
            if (_Page != null)
                return _Page;
            var varPage = new PrintedPage(ReportInfo.Name ?? string.Empty, ReportInfo.Name ?? "Relatório");
            foreach (Action<PrintedPage> varContent in _Content)
                varContent(varPage);
            return varPage;
        }

        /// <summary>Shows the report in a preview window and waits for it to be closed.</summary>
        public void Show()
        {
            new PreviewWindow(Page()).ShowDialog();
        }

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        /// <summary>
        /// Prints the page on the default printer (asking for one first when PrintSettings.ShowDialog);
        /// PrintDocument.Print throws when no printer is installed.
        /// </summary>
        public void Print()
        {
            PrintedPage varPage = Page();
            using (var varDoc = new System.Drawing.Printing.PrintDocument { DocumentName = varPage.Caption })
            {
                if (PrintSettings.ShowDialog)
                {
                    using (var varDialog = new System.Windows.Forms.PrintDialog { Document = varDoc })
                    {
                        if (varDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    }
                }
                varDoc.PrintPage += (s, e) =>
                {
                    // Page points are 1/72 inch, the unit the page is laid out in.
                    e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Point;
                    PreviewWindow.DrawPage(e.Graphics, varPage, 1f, System.Drawing.GraphicsUnit.Point);
                    e.HasMorePages = false;
                };
                varDoc.Print();
            }
        }
    }

    /// <summary>How a report is printed.</summary>
    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;
    }

    /// <summary>The report's description; its name is printed on top.</summary>
    public class ReportInfo
    {
        public string Name { get; set; }
    }
}

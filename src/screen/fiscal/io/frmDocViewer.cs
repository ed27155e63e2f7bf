/*
 * Shows a document in two tabs. The first lists every public property of Document, read by
 * reflection, as a name and value row. The second shows the given XML, written out again with
 * indentation. With no XML, the XML tab is still added but stays empty.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Monitor;

namespace screen.fiscal.io
{
    /// <summary>
    /// A document's stored data, field by field, and its XML as kept (empty when only the summary
    /// was received).
    /// </summary>
    public class frmDocViewer : Form
    {
        private readonly TabControl tabViewer = new TabControl { Dock = DockStyle.Fill };
        private readonly ListView lsvData = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        private readonly TextBox txtXml = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9) };

        public frmDocViewer(Document pDocument, XmlDocument pXml)
        {
            Text = "Documento " + pDocument.Chave;
            Size = new Size(820, 600);
            StartPosition = FormStartPosition.CenterParent;
            lsvData.Columns.Add("Campo", 180);
            lsvData.Columns.Add("Valor", 580);
            // Because reflection drives the rows, every public property of Document is listed
            // without being named here.
            foreach (var varProperty in typeof(Document).GetProperties())
            {
                lsvData.Items.Add(new ListViewItem(new[] { varProperty.Name, clsFunction.funcGetValue(varProperty.GetValue(pDocument), "") }));
            }
            if (pXml != null)
            {
                using (StringWriter varWriter = new StringWriter())
                using (XmlTextWriter varXmlWriter = new XmlTextWriter(varWriter) { Formatting = Formatting.Indented })
                {
                    pXml.WriteTo(varXmlWriter);
                    // Flushed before the StringWriter is read, so no buffered output is missing
                    // from the text.
                    varXmlWriter.Flush();
                    txtXml.Text = varWriter.ToString();
                }
            }
            TabPage varPageData = new TabPage("Dados");
            varPageData.Controls.Add(lsvData);
            TabPage varPageXml = new TabPage("XML");
            varPageXml.Controls.Add(txtXml);
            tabViewer.TabPages.AddRange(new[] { varPageData, varPageXml });
            Controls.Add(tabViewer);
        }
    }
}

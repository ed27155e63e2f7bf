// Part of the stand-in for the fiscal document-printing libraries and FastReport (their preview
// window, which no package registry serves): a WinForms window that shows the printed page.
using System.Drawing;
using System.Windows.Forms;

namespace Stubs.DFePrinting
{
    /// <summary>Shows a printed page as it is laid out for the PDF, zoomed for the screen.</summary>
    internal sealed class PreviewWindow : Form
    {
        private const float Zoom = 1.2f;

        public PreviewWindow(PrintedPage pPage)
        {
            Text = pPage.Caption;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size((int)(PrintedPage.Width * Zoom) + 40, 820);
            BackColor = Color.DimGray;

            var varPaper = new PagePanel(pPage)
            {
                Location = new Point(10, 10),
                Size = new Size((int)(PrintedPage.Width * Zoom), (int)(PrintedPage.Height * Zoom))
            };
            var varScroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            varScroll.Controls.Add(varPaper);
            Controls.Add(varScroll);
        }

        /// <summary>Draws the page on a screen or a printer page, zoomed, with fonts in the given unit.</summary>
        internal static void DrawPage(Graphics pGraphics, PrintedPage pPage, float pZoom, GraphicsUnit pFontUnit)
        {
            using (var varPen = new Pen(Color.Black, 0.5f * pZoom))
            {
                foreach (PageItem varItem in pPage.Layout())
                {
                    // Page points count from the bottom; the screen counts from the top.
                    float varTop = (PrintedPage.Height - varItem.Y) * pZoom;
                    if (varItem.IsRule)
                    {
                        pGraphics.DrawLine(varPen, varItem.X * pZoom, varTop, varItem.X2 * pZoom, varTop);
                        continue;
                    }
                    using (var varFont = new Font("Arial", varItem.Size * pZoom, varItem.Bold ? FontStyle.Bold : FontStyle.Regular, pFontUnit))
                    {
                        pGraphics.DrawString(varItem.Text, varFont, Brushes.Black, varItem.X * pZoom, varTop - varFont.GetHeight(pGraphics) * 0.8f);
                    }
                }
            }
        }

        private sealed class PagePanel : Panel
        {
            private readonly PrintedPage _Page;

            public PagePanel(PrintedPage pPage)
            {
                _Page = pPage;
                BackColor = Color.White;
                DoubleBuffered = true;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                DrawPage(e.Graphics, _Page, Zoom, GraphicsUnit.Pixel);
            }
        }
    }
}

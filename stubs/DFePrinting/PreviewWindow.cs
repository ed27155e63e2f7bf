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
                Graphics varGraphics = e.Graphics;
                using (var varPen = new Pen(Color.Black, 0.5f * Zoom))
                {
                    foreach (PageItem varItem in _Page.Layout())
                    {
                        // Page points count from the bottom; the screen counts from the top.
                        float varTop = (PrintedPage.Height - varItem.Y) * Zoom;
                        if (varItem.IsRule)
                        {
                            varGraphics.DrawLine(varPen, varItem.X * Zoom, varTop, varItem.X2 * Zoom, varTop);
                            continue;
                        }
                        using (var varFont = new Font("Arial", varItem.Size * Zoom, varItem.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                        {
                            varGraphics.DrawString(varItem.Text, varFont, Brushes.Black, varItem.X * Zoom, varTop - varFont.GetHeight(varGraphics) * 0.8f);
                        }
                    }
                }
            }
        }
    }
}

// Stand-in for HTML Renderer (namespace TheArtOfDev.HtmlRenderer.WinForms), which no package registry
// serves: a tool tip that shows the text of its HTML with the tags left out.
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TheArtOfDev.HtmlRenderer.WinForms
{
    public class HtmlToolTip : ToolTip
    {
        public HtmlToolTip()
        {
            OwnerDraw = true;
            Popup += (s, e) => e.ToolTipSize = TextRenderer.MeasureText(PlainText(GetToolTip(e.AssociatedControl)), SystemFonts.DefaultFont) + new Size(8, 6);
            Draw += (s, e) =>
            {
                e.DrawBackground();
                e.DrawBorder();
                TextRenderer.DrawText(e.Graphics, PlainText(e.ToolTipText), SystemFonts.DefaultFont, new Point(e.Bounds.X + 4, e.Bounds.Y + 3), SystemColors.InfoText);
            };
        }

        public bool AllowLinksHandling { get; set; }
        public string BaseStylesheet { get; set; }
        public string TooltipCssClass { get; set; }
        public Size MaximumSize { get; set; }

        private static string PlainText(string html) =>
            System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? string.Empty, @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase), "<[^>]+>", string.Empty)).Trim();
    }
}

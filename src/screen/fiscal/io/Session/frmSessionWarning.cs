/*
 * Shows why the program cannot open: pTitle becomes the window caption, pMessage the bold text,
 * and each suggestion one bulleted line below it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace screen.fiscal.io
{
    /// <summary>
    /// Why the program can't open (title and message) and what the user can do, one suggestion a
    /// line.
    /// </summary>
    public class frmSessionWarning : Form
    {
        private readonly Label lbMessage = new Label { Location = new Point(20, 20), Size = new Size(460, 50), Font = new Font("Verdana", 9.75F, FontStyle.Bold) };
        private readonly Label lbSuggestions = new Label { Location = new Point(20, 80), Size = new Size(460, 110), Font = new Font("Verdana", 9F) };
        private readonly Button btOk = new Button { Text = "OK", Location = new Point(400, 200), Size = new Size(80, 30), DialogResult = DialogResult.OK };

        public frmSessionWarning(string pTitle, string pMessage, List<string> pSuggestions)
        {
            Text = pTitle;
            ClientSize = new Size(500, 245);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            AcceptButton = CancelButton = btOk;
            lbMessage.Text = pMessage;
            List<string> varLines = new List<string>();
            // A null list leaves the suggestions area empty instead of failing.
            if (pSuggestions != null)
            {
                foreach (string varSuggestion in pSuggestions) varLines.Add("• " + varSuggestion);
            }
            // Example: the suggestions "A" and "B" give "• A" and "• B" on two lines; an empty
            // list gives an empty text.
            lbSuggestions.Text = string.Join(System.Environment.NewLine, varLines);
            Controls.AddRange(new Control[] { lbMessage, lbSuggestions, btOk });
        }
    }
}

/*
 * The alert is built in the constructor with a one-line height. Load fetches the companies
 * asynchronously, and funcShowList then grows the form, and the container that hosts it as a
 * panel, to fit the list. The title comes from the virtual funcGetTitle, so a subclass can change
 * the wording without touching the layout. The certificate-manager button hands the request to the
 * base panel and closes the alert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor.PanelManager
{
    /// <summary>
    /// Notice of the companies whose digital certificate expires between pDaysFrom and pDaysTo days
    /// from today (clsCertAlertService): a dialog on the day it expires, a panel above the tabs 5,
    /// 15 and 30 days before. "Gerenciar certificados" asks the main form for the certificate
    /// manager (OPEN_CERTMANAGER).
    /// </summary>
    public class frmCertAlert : clsAbsPanel
    {
        protected readonly Label lbTitle = new Label { Location = new Point(16, 10), AutoSize = true, MaximumSize = new Size(550, 0), Font = new Font("Verdana", 8.25F, FontStyle.Bold), ForeColor = Color.FromArgb(1, 67, 97) };
        protected readonly Label lbCompanies = new Label { Name = "lbCompanies", Location = new Point(16, 30), AutoSize = true, Font = new Font("Verdana", 8.25F), ForeColor = Color.FromArgb(1, 67, 97) };
        protected readonly Button btCertManager = new Button { Name = "btCertManager", Text = "Gerenciar certificados", Size = new Size(160, 29), Anchor = AnchorStyles.Top | AnchorStyles.Right, BackColor = Color.White };
        protected readonly Button btClose = new Button { Text = "X", Size = new Size(22, 22), Anchor = AnchorStyles.Top | AnchorStyles.Right, FlatStyle = FlatStyle.Flat, DialogResult = DialogResult.Cancel };
        private readonly int _DaysFrom;
        private readonly int _DaysTo;

        public frmCertAlert(int pDaysFrom, int pDaysTo)
        {
            _DaysFrom = pDaysFrom;
            _DaysTo = pDaysTo;
            Text = "Certificado Digital";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.FromArgb(255, 244, 229);
            ClientSize = new Size(776, 60);
            // The buttons are placed from the right edge of the client width and anchored right,
            // so they stay in place when the panel is resized.
            btCertManager.Location = new Point(ClientSize.Width - 200, 8);
            btClose.Location = new Point(ClientSize.Width - 30, 10);
            CancelButton = btClose;
            Controls.AddRange(new Control[] { lbTitle, lbCompanies, btCertManager, btClose });
            lbTitle.Text = funcGetTitle(pDaysFrom, pDaysTo);
            // The title text is set before this line so that the auto-sized label has its real
            // height and the company list starts below it.
            lbCompanies.Top = lbTitle.Bottom + 6;
            btCertManager.Click += (s, e) =>
            {
                // The request is raised before Close, while the panel is still alive.
                funcRaisePanelManager("OPEN_CERTMANAGER");
                Close();
            };
            btClose.Click += (s, e) => Close();
            // The list arrives after the form has been shown, so the form first appears at its
            // minimum height.
            Load += async (s, e) => funcShowList(await new clsCertAlertService().funcGetCertListAsync(_DaysFrom, _DaysTo));
        }

        /// <summary>
        /// Example: (5, 5) gives "Certificado digital vence em 5 dias"; (0, 0) "vence hoje".
        /// </summary>
        protected virtual string funcGetTitle(int pDaysFrom, int pDaysTo)
        {
            if (pDaysFrom == 0 && pDaysTo == 0) return "Certificado digital vence hoje: renove-o para continuar a busca.";
            if (pDaysFrom == pDaysTo) return "Certificado digital vence em " + pDaysFrom + " dias: renove-o a tempo.";
            return "Certificado digital vence entre " + pDaysFrom + " e " + pDaysTo + " dias: renove-o a tempo.";
        }

        /// <summary>One line a company: name, CNPJ and the certificate's last day.</summary>
        private void funcShowList(List<KeyValuePair<Filial, DateTime>> pList)
        {
            // The awaited list can come back after the alert has been closed, and then nothing is
            // updated.
            if (IsDisposed) return;
            lbCompanies.Text = string.Join(Environment.NewLine, pList.Select(r => r.Key.Nome + " (" + r.Key.CNPJ + ") - válido até " + r.Value.ToString("dd/MM/yyyy")));
            // The height never drops below 60, even when the list is empty.
            ClientSize = new Size(ClientSize.Width, Math.Max(60, lbCompanies.Bottom + 10));
            // When the alert is hosted inside another control, that control is resized to match.
            if (Parent != null) Parent.Height = Height;
        }
    }
}

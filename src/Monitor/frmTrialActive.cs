/*
 * Tells the user that a trial is active, naming the software and, when the stored configuration
 * holds a trial end date, its last day; the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Shown once a trial of the software is active (the stored trial window, see
    /// clsSoftwareService.funcIsTrialActivated): its name and the trial's last day.
    /// </summary>
    public class frmTrialActive : Form
    {
        private readonly Button btOk = new Button { Text = "Começar", Location = new Point(360, 120), Size = new Size(100, 30), DialogResult = DialogResult.OK };

        public frmTrialActive(Software pSoftware)
        {
            Text = "Período de Teste Ativado";
            ClientSize = new Size(480, 165);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            // Enter and Esc both go to the one button, so either key closes the dialog with
            // DialogResult.OK.
            AcceptButton = CancelButton = btOk;
            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            // The end-date part is empty when no configuration is stored or its TrialEndDate is
            // empty, so the sentence then ends right after the word for active.
            string varEnd = varConfig == null || clsFunction.IsEmpty(varConfig.TrialEndDate) ? "" : " até " + clsFunction.funcGetDate(varConfig.TrialEndDate).ToString("dd/MM/yyyy");
            Controls.Add(new Label
            {
                Location = new Point(20, 20), Size = new Size(440, 90), Font = new Font("Verdana", 10F),
                Text = "Pronto! O teste do " + pSoftware.SoftDesc + " está ativo" + varEnd + "." + Environment.NewLine + Environment.NewLine
                    + "Aproveite todas as funcionalidades do plano durante o período de teste."
            });
            Controls.Add(btOk);
        }
    }
}

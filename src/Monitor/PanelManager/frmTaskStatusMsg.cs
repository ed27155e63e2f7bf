using System;
using System.Drawing;
using System.Windows.Forms;
using srv.fiscal.io;
using util.fiscal.io;

namespace Monitor.PanelManager
{
    /// <summary>
    /// A notice above the main form's tabs (clsPanelManager): a bold line, a line of text, a button
    /// that hands its action to the main form (EventPanelManager) and closes the notice, and "X"
    /// that closes it.
    /// </summary>
    public abstract class frmTaskStatusMsg : clsAbsPanel
    {
        protected readonly Label lbMessage01 = new Label { Name = "lbMessage01", Location = new Point(16, 6), AutoSize = true, Font = new Font("Verdana", 8.25F, FontStyle.Bold) };
        protected readonly Label lbMessage02 = new Label { Name = "lbMessage02", Location = new Point(16, 24), AutoSize = true, Font = new Font("Verdana", 8.25F) };
        protected readonly Button btAction = new Button { Name = "btAction", Size = new Size(160, 29), Anchor = AnchorStyles.Top | AnchorStyles.Right, BackColor = Color.White };
        protected readonly Button btClose = new Button { Name = "btClose", Text = "X", Size = new Size(22, 22), Anchor = AnchorStyles.Top | AnchorStyles.Right, FlatStyle = FlatStyle.Flat };

        protected frmTaskStatusMsg(string pMessage01, string pMessage02, string pButtonText, string pUserAction, Color pBackColor, Color pForeColor)
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = pBackColor;
            ClientSize = new Size(776, 44);
            lbMessage01.ForeColor = lbMessage02.ForeColor = pForeColor;
            lbMessage01.Text = pMessage01;
            lbMessage02.Text = pMessage02;
            btAction.Text = pButtonText;
            btAction.Location = new Point(ClientSize.Width - 200, 8);
            btClose.Location = new Point(ClientSize.Width - 30, 11);
            Controls.AddRange(new Control[] { lbMessage01, lbMessage02, btAction, btClose });
            btAction.Click += (s, e) =>
            {
                funcRaisePanelManager(pUserAction);
                Close();
            };
            btClose.Click += (s, e) => Close();
        }

        protected static readonly Color consInfoBack = Color.FromArgb(229, 246, 253);
        protected static readonly Color consInfoFore = Color.FromArgb(1, 67, 97);
        protected static readonly Color consWarnBack = Color.FromArgb(255, 244, 229);
        protected static readonly Color consWarnFore = Color.FromArgb(102, 60, 0);
        protected static readonly Color consErrorBack = Color.FromArgb(253, 237, 237);
        protected static readonly Color consErrorFore = Color.FromArgb(95, 33, 32);

        /// <summary>What the storage balance holds, e.g. "Usado: 850 de 1.000 MB".</summary>
        protected static string funcGetUsedText(clsBalanceService.BalanceModel pBalance)
        {
            if (pBalance == null || pBalance.TotalPlan <= 0)
            {
                return string.Empty;
            }
            clsBalanceService varclsBalanceService = new clsBalanceService();
            return "Usado: " + varclsBalanceService.funcGetValStr(pBalance.MeaType, pBalance.TotalReal) + " de "
                + varclsBalanceService.funcGetValStr(pBalance.MeaType, pBalance.TotalPlan) + " " + clsFunction.funcGetValue(pBalance.MeaUnit);
        }
    }

    /// <summary>
    /// The backup notice: the data have no daily backup yet; "Configurar backup" asks the main form
    /// for the backup screen (CONFIG_BACKUP).
    /// </summary>
    public class frmTaskStatusMsg03 : frmTaskStatusMsg
    {
        public frmTaskStatusMsg03()
            : base("Proteja seus dados com o backup diário.",
                  "Uma cópia do banco de dados e dos XML é feita todo dia na pasta que você escolher.",
                  "Configurar backup", "CONFIG_BACKUP", consInfoBack, consInfoFore)
        {
        }
    }

    /// <summary>
    /// The storage alert: the plan's storage has reached a level of the balance's AlertIdent
    /// (-WARN-01 70%, -WARN-02 85%, -WARN-03 95%); "Ver armazenamento" asks for the storage tab
    /// (OPEN_STORAGE).
    /// </summary>
    public class frmTaskStatusMsg05 : frmTaskStatusMsg
    {
        public frmTaskStatusMsg05(clsBalanceService.BalanceModel pBalance)
            : base("Seu armazenamento atingiu " + funcGetLevel(pBalance) + " do plano.",
                  funcGetUsedText(pBalance),
                  "Ver armazenamento", "OPEN_STORAGE", consWarnBack, consWarnFore)
        {
        }

        private static string funcGetLevel(clsBalanceService.BalanceModel pBalance)
        {
            string varAlertIdent = pBalance == null ? string.Empty : clsFunction.funcGetValue(pBalance.AlertIdent);
            if (varAlertIdent.EndsWith("-WARN-03")) return "95%";
            if (varAlertIdent.EndsWith("-WARN-02")) return "85%";
            if (varAlertIdent.EndsWith("-WARN-01")) return "70%";
            return Math.Floor(pBalance == null ? 0 : pBalance.TotalPerc) + "%";
        }
    }

    /// <summary>
    /// The storage used up (the balance's AlertIdent -FULL): "Ver armazenamento" asks for the
    /// storage tab (OPEN_STORAGE).
    /// </summary>
    public class frmTaskStatusMsg06 : frmTaskStatusMsg
    {
        public frmTaskStatusMsg06(clsBalanceService.BalanceModel pBalance)
            : base("O armazenamento do seu plano se esgotou.",
                  clsFunction.IsEmpty(funcGetUsedText(pBalance)) ? "Libere espaço ou amplie o plano para continuar guardando documentos." : funcGetUsedText(pBalance) + ". Libere espaço ou amplie o plano.",
                  "Ver armazenamento", "OPEN_STORAGE", consErrorBack, consErrorFore)
        {
        }
    }

    /// <summary>
    /// The local database notice: the data are in this computer's SQLite file; with the database
    /// on a server several computers share them. "Banco de dados" asks the main form for the
    /// database wizard (CONFIG_DATABASE), which keeps the server databases to the plans that hold
    /// them.
    /// </summary>
    public class frmTaskStatusMsg07 : frmTaskStatusMsg
    {
        public frmTaskStatusMsg07()
            : base("Seus dados estão no banco local (SQLite), só neste computador.",
                  "No servidor (MariaDB/MySQL, PostgreSQL), vários computadores usam os mesmos dados.",
                  "Banco de dados", "CONFIG_DATABASE", consInfoBack, consInfoFore)
        {
        }
    }
}

using System.Threading.Tasks;
using System.Windows.Forms;
using srv.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// Confirms with the user a setting that spends a metered balance of the plan.
    /// </summary>
    public class clsBalanceManager
    {
        /// <summary>
        /// False when the plan has no balance of the metric left (or it can't be read); otherwise
        /// the user's answer to using it.
        /// </summary>
        public async Task<bool> funcConfirmConfigAsync(string pMetric)
        {
            clsBalanceService.BalanceModel varclsBalance = await new clsBalanceService().funcGetBalanceAsync(pMetric);
            if (varclsBalance == null || varclsBalance.TotalBalc <= 0)
            {
                MessageBox.Show("O seu plano não tem saldo disponível para esta opção.", "Saldo do plano", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            string varMessage = string.Format("Esta opção consome o saldo do seu plano ({0} de {1} disponíveis).\n\nDeseja continuar?", varclsBalance.TotalBalc, varclsBalance.TotalPlan);
            return MessageBox.Show(varMessage, "Saldo do plano", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}

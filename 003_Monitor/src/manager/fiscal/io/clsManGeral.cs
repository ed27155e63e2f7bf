using System.Threading.Tasks;
using System.Windows.Forms;
using screen.fiscal.io.SalesManager;

namespace manager.fiscal.io
{
    /// <summary>
    /// What the main form's actions share.
    /// </summary>
    public class clsManGeral
    {
        /// <summary>
        /// Offers a locked feature: the sales screen with the feature's texts and "Quero
        /// contratar", which sends the user's interest; nothing here unlocks it.
        /// </summary>
        public Task<DialogResult> funcGetSalesActionAsync(IWin32Window pOwner, string pFeatExtId)
        {
            using (frmSalesPayed02 varForm = new frmSalesPayed02(pFeatExtId, string.Empty, string.Empty, true, string.Empty))
            {
                return Task.FromResult(varForm.ShowDialog(pOwner));
            }
        }
    }
}

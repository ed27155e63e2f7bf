using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// The main form's companies: the tree (a node "all companies", then one per company, checked
    /// as kept in the parameters "ActFilial-CNPJ"), the combo that stands for it while the panel is
    /// collapsed (one item per node, in the same order) and the button that shows only the checked
    /// companies. A company beyond the plan's number of companies is a locked node
    /// ("FILIAL-OPEN-LOCKED"), which the main form answers with the limit screen.
    /// </summary>
    public class clsFilialManager
    {
        public const string consNodeAll = "MON-FUNC-FILIAL-ALL";
        const string consNodeOpen = "FILIAL-";
        const string consNodeLocked = "FILIAL-OPEN-LOCKED-";

        private readonly TreeView _TreeView;
        private readonly ToolStripComboBox _ComboBox;
        private readonly ToolStripButton _FilterButton;
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();
        private readonly clsDataFilial _clsDataFilial = new clsDataFilial();
        private bool _IsLoading;
        private bool? _OnlySelected;

        public clsFilialManager(TreeView pTreeView, ToolStripComboBox pComboBox, ToolStripButton pFilterButton)
        {
            _TreeView = pTreeView;
            _ComboBox = pComboBox;
            _FilterButton = pFilterButton;
        }

        /// <summary>True while the tree or the combo is being filled, so their events are left alone.</summary>
        public bool IsLoading() => _IsLoading;

        public void IsLoading(bool pIsLoading) { _IsLoading = pIsLoading; }

        /// <summary>The "all companies" node, or null before the tree is loaded.</summary>
        public TreeNode funcGetNodeSelectAll()
        {
            return _TreeView.Nodes.Find(consNodeAll, false).FirstOrDefault();
        }

        /// <summary>
        /// "X" shows only the checked companies (all of them while none is checked); the button
        /// tells which. The caller keeps the value (FilialShowHideFilter) and loads the tree again.
        /// </summary>
        public async Task funcDefineFilterListAsync(string pValue)
        {
            _OnlySelected = clsFunction.funcConvStrToBool(pValue);
            _FilterButton.Checked = _OnlySelected.Value;
            _FilterButton.ToolTipText = _OnlySelected.Value ? "Exibir todas as empresas" : "Exibir somente as empresas selecionadas";
        }

        /// <summary>Checks or clears every open company and the "all" node, and keeps it in the parameters.</summary>
        public async Task funcSetNodeCheckBoxAsync(bool pChecked)
        {
            bool varWasLoading = _IsLoading;
            _IsLoading = true;
            try
            {
                foreach (TreeNode varNode in _TreeView.Nodes)
                {
                    bool varLocked = varNode.Name.StartsWith(consNodeLocked);
                    varNode.Checked = pChecked && !varLocked;
                    await _clsDataParam.funcSetAsync("ActFilial-" + funcGetValue(varNode), varNode.Checked ? "X" : string.Empty);
                }
            }
            finally
            {
                _IsLoading = varWasLoading;
            }
        }

        /// <summary>
        /// Fills the tree and the combo with the companies (pUseBuffer: as last read), sorted as the
        /// parameters FILIAL_ORDERBY_IDENT (by CNPJ/CPF, otherwise by name) and FILIAL_ORDERBY_DESCT
        /// (descending) say, and selects pclsFilial, else the company last focused. When the plan
        /// holds fewer companies than recorded, the open ones come first in the plan's order and the
        /// rest are locked; the value "Object" is then true (no sorting).
        /// </summary>
        public async Task<clsReturn> funcLoadAsync(bool pUseBuffer = true, FilialView pclsFilial = null)
        {
            clsReturn varclsReturn = new clsReturn();
            bool varWasLoading = _IsLoading;
            _IsLoading = true;
            try
            {
                if (_OnlySelected == null)
                {
                    await funcDefineFilterListAsync(await _clsDataParam.funcGetAsync("FilialShowHideFilter"));
                }

                List<FilialView> varList = await _clsDataFilial.funcGetListAsync(pUseBuffer);
                bool varHasLocked = await funcSetOpenAsync(varList);

                IEnumerable<FilialView> varSorted;
                if (varHasLocked)
                {
                    varSorted = varList.OrderByDescending(r => r.funcIsOpen()).ThenBy(r => r.CNPJ, StringComparer.Ordinal);
                }
                else
                {
                    bool varByIdent = clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("FILIAL_ORDERBY_IDENT"));
                    bool varDesc = clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("FILIAL_ORDERBY_DESCT"));
                    Func<FilialView, string> varKey = r => varByIdent ? r.CNPJ : clsFunction.funcGetValue(r.Nome).ToUpperInvariant();
                    varSorted = varDesc ? varList.OrderByDescending(varKey, StringComparer.Ordinal) : varList.OrderBy(varKey, StringComparer.Ordinal);
                }

                // the checked companies, as kept
                var varChecked = new HashSet<string>();
                foreach (FilialView varItem in varList)
                {
                    if (varItem.funcIsOpen() && clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("ActFilial-" + varItem.CNPJ)))
                        varChecked.Add(varItem.CNPJ);
                }
                if (_OnlySelected.Value && varChecked.Count > 0)
                {
                    varSorted = varSorted.Where(r => varChecked.Contains(r.CNPJ));
                }

                string varFocused = pclsFilial?.CNPJ ?? await _clsDataParam.funcGetAsync("LAST-FILIAL-FOCUSED");

                TreeNode varNodeAll = new TreeNode("Todas as empresas") { Name = consNodeAll, Tag = consNodeAll, ImageIndex = clsFunction.icon_default, SelectedImageIndex = clsFunction.icon_default };
                varNodeAll.Checked = clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("ActFilial-" + consNodeAll));
                var varNodes = new List<TreeNode> { varNodeAll };
                foreach (FilialView varItem in varSorted)
                {
                    bool varOpen = varItem.funcIsOpen();
                    int varIcon = varOpen ? clsFunction.icon_default : clsFunction.icon_locker;
                    TreeNode varNode = new TreeNode(funcGetText(varItem))
                    {
                        Name = (varOpen ? consNodeOpen : consNodeLocked) + varItem.CNPJ,
                        Tag = varItem.CNPJ,
                        ImageIndex = varIcon,
                        SelectedImageIndex = varIcon,
                        ToolTipText = funcGetToolTip(varItem, varOpen),
                        Checked = varChecked.Contains(varItem.CNPJ),
                    };
                    if (!varOpen)
                        varNode.ForeColor = Color.Gray;
                    varNodes.Add(varNode);
                }

                _TreeView.BeginUpdate();
                _TreeView.Nodes.Clear();
                _TreeView.Nodes.AddRange(varNodes.ToArray());
                _TreeView.EndUpdate();

                TreeNode varSelected = _TreeView.Nodes.Cast<TreeNode>().FirstOrDefault(r => clsFunction.IsEqual(varFocused, funcGetValue(r)))
                                       ?? (_TreeView.Nodes.Count > 1 ? _TreeView.Nodes[1] : varNodeAll);
                _TreeView.SelectedNode = varSelected;
                varSelected.BackColor = Color.CornflowerBlue;

                // the combo of the collapsed panel: one item per node, in the tree's order
                _ComboBox.ComboBox.DataSource = null;
                // a hidden tool-strip combo has no binding context of its own under Mono, and without one it lists nothing
                _ComboBox.ComboBox.BindingContext = _ComboBox.ComboBox.BindingContext ?? new BindingContext();
                _ComboBox.ComboBox.ValueMember = "Value";
                _ComboBox.ComboBox.DisplayMember = "Name";
                _ComboBox.ComboBox.DataSource = _TreeView.Nodes.Cast<TreeNode>().Select(r => new clsObjectType { Name = r.Text, Value = funcGetValue(r) }).ToList();
                _ComboBox.ComboBox.SelectedIndex = varSelected.Index;

                varclsReturn.AddValue(new clsValue("Object", varHasLocked));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
                if (clsFunction.IsAdmin)
                    throw;
            }
            finally
            {
                _IsLoading = varWasLoading;
            }
            return varclsReturn;
        }

        /// <summary>
        /// Brings the tree up to date: a company added or removed elsewhere loads the tree again;
        /// otherwise the names and last scans are rewritten. pReadData reads the companies from the
        /// database (after a scan); without it only their number is asked.
        /// </summary>
        public async Task<clsReturn> funcRefreshAsync(bool pReadData)
        {
            clsReturn varclsReturn = new clsReturn();
            if (_IsLoading)
                return varclsReturn;
            try
            {
                var varNodes = _TreeView.Nodes.Cast<TreeNode>().Where(r => r.Name != consNodeAll).ToList();
                long varTotal = await _clsDataFilial.funcGetTotalAsync();
                List<FilialView> varList = await _clsDataFilial.funcGetListAsync(true);
                if (pReadData || varTotal != varList.Count)
                    varList = await _clsDataFilial.funcGetListAsync(false);

                bool varShownAll = !_OnlySelected.GetValueOrDefault() || !varNodes.Any(r => r.Checked);
                bool varChanged = varNodes.Any(r => !varList.Any(f => f.CNPJ == (string)r.Tag)) || (varShownAll && varNodes.Count != varList.Count);
                if (varChanged)
                {
                    TreeNode varSelected = _TreeView.SelectedNode;
                    return await funcLoadAsync(true, varSelected == null ? null : varList.FirstOrDefault(r => r.CNPJ == (string)varSelected.Tag));
                }

                foreach (TreeNode varNode in varNodes)
                {
                    FilialView varItem = varList.First(r => r.CNPJ == (string)varNode.Tag);
                    varNode.Text = funcGetText(varItem);
                    varNode.ToolTipText = funcGetToolTip(varItem, varItem.funcIsOpen());
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Marks the companies within the plan's number (MET-FILIAL-OPEN) as open (TreeOpen "X"):
        /// those open before first, then by CNPJ/CPF. With no plan figure (0, or the vendor not
        /// reached) none is locked. True when some company is locked.
        /// </summary>
        private async Task<bool> funcSetOpenAsync(List<FilialView> pList)
        {
            decimal varPlan = 0;
            try
            {
                var varBalance = await new clsBalanceService().funcGetBalanceAsync(clsBalanceService.consMetFilialOpen, false);
                varPlan = varBalance?.TotalPlan ?? 0;
            }
            catch (Exception)
            {
                varPlan = 0;
            }

            bool varHasLocked = false;
            int varPosition = 0;
            foreach (FilialView varItem in pList.OrderByDescending(r => r.funcIsOpen()).ThenBy(r => r.CNPJ, StringComparer.Ordinal).ToList())
            {
                varPosition++;
                bool varOpen = varPlan <= 0 || varPosition <= varPlan;
                varHasLocked |= !varOpen;
                if (varOpen != varItem.funcIsOpen())
                {
                    varItem.TreeOpen = varOpen ? "X" : string.Empty;
                    _clsDataFilial.funcUpdate(varItem);
                }
            }
            return varHasLocked;
        }

        /// <summary>The node's key: the company's CNPJ/CPF, or the name of the "all" node.</summary>
        private static string funcGetValue(TreeNode pNode)
        {
            return pNode.Name == consNodeAll ? consNodeAll : clsFunction.funcGetValue(pNode.Tag);
        }

        private static string funcGetText(FilialView pItem)
        {
            return clsFunction.funcGetValue(pItem.NomeView, pItem.Nome) + " (" + clsFunction.funcFormatDoc(pItem.CNPJ) + ")";
        }

        private static string funcGetToolTip(FilialView pItem, bool pOpen)
        {
            string varText = clsFunction.funcFormatDoc(pItem.CNPJ) + Environment.NewLine + pItem.Nome;
            if (!pOpen)
                return varText + Environment.NewLine + "Fora do limite de empresas do plano";
            varText += Environment.NewLine + "Última busca NF-e: " + clsFunction.funcGetValue(pItem.LastScanNFe, "-");
            varText += Environment.NewLine + "Última busca CT-e: " + clsFunction.funcGetValue(pItem.LastScanCTe, "-");
            return varText + Environment.NewLine + "Última busca MDF-e: " + clsFunction.funcGetValue(pItem.LastScanMDFe, "-");
        }
    }
}

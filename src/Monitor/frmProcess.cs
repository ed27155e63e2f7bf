/*
 * Manages processes in a tree window, where each process shows its linked filiais and its steps,
 * and a right-click menu offers create, edit and delete actions fitted to the clicked node.
 * funcLoadProcessAsync reads processes, filial links and steps through the data-class fields and
 * builds a new node tree. funcLoadObjectsAsync swaps that tree into trvObjects and then calls
 * funcSetNodeFocusItem to reselect the node that was selected before. Each data-changing handler
 * that gets past its checks ends by calling funcLoadObjectsAsync, so the tree is rebuilt from
 * storage instead of being edited in place. Handlers find their record through the clicked node's
 * Tag, read as a process key string, and for filiais and steps also through the node's Text.
 */
using Monitor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using data.fiscal.io;
using srv.fiscal.io;
using screen.fiscal.io;
using manager.fiscal.io;
using util.fiscal.io;
using static Monitor.clsFunction;

namespace monitor
{
    public partial class frmProcess : Form
    {
        private const int cons_img_default = 0;

        /// <summary>
        /// Data-access objects kept for the form's lifetime and shared by the loading code and the
        /// menu handlers; the subprocess, parameter and tag data classes are created per call
        /// instead.
        /// </summary>
        private clsDataProcesses _clsDataProcesso = new clsDataProcesses();
        private clsDataFilial _clsDataFilial = new clsDataFilial();
        private clsDataProcFilial _clsDataProcFilial = new clsDataProcFilial();
        private clsDataProcStep _clsDataProcStep = new clsDataProcStep();

        /// <summary>
        ///  construtor da classe frmProcess
        /// </summary>
        public frmProcess()
        {
            InitializeComponent();

            // For administrators the form's internal name is put ahead of the title, e.g.
            // "frmProcess | Cadastro de Processo - Controle de Processos".
            if (clsFunction.IsAdmin)
            {
                this.lbTitleBar.Text = this.Name + " | " + this.lbTitleBar.Text;
            }
        }

        /// <summary>
        /// The handler takes no action for help requests.
        /// </summary>
        private void frmTemplate_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
        }

        private async void frmProcess_Load(object sender, EventArgs e)
        {
            // Initial fill: a null node means there is no previous selection to restore, and false
            // skips the move-to-parent rule used after deletes.
            await funcLoadObjectsAsync(null, false);
            
        }

        /// <summary>
        ///  function responsável em construir o treeview com objetos de acesso
        /// </summary>
        /// <returns></returns>
        private async Task<bool> funcLoadObjectsAsync(TreeNode pTreeNode, bool pIsDelete)
        {
            // Holds a copy of the node to reselect after the rebuild; it stays null when nothing
            // was selected, and the focus step is then skipped.
            TreeNode varTreeNode = null;

            if (pTreeNode != null)
            {
                // A clone is taken because Nodes.Clear below detaches the original; TreeNode.Clone
                // keeps Name, Text and Tag, the three values funcSetNodeFocusItem matches on.
                varTreeNode = (TreeNode)pTreeNode.Clone();
                string varType = clsFunction.funcGetValue(varTreeNode.Name, "");

                // After a delete the selected record no longer exists, so for leaf-type nodes
                // (type text starting with "node", such as nodeProcess or nodeSteps) focus moves
                // to the parent instead: deleting a step reselects its Etapas Vinculadas node, and
                // deleting a process reselects the root.
                if (pIsDelete)
                {
                    if (varType.StartsWith("node"))
                    {
                        varTreeNode = (TreeNode)pTreeNode.Parent.Clone();
                    }
                }
            }

            // The whole tree is built off-screen first, so the visible tree is cleared only after
            // all data queries have finished.
            TreeNode varRootProcess = await funcLoadProcessAsync();

            // suspende o layout
            this.trvObjects.BeginUpdate();
            // Together with BeginUpdate this keeps the TreeView from repainting or relaying out
            // once per node while the tree is replaced.
            this.trvObjects.SuspendLayout();
            this.trvObjects.Nodes.Clear();

            // adiciona os nodes no treeview
            this.trvObjects.Nodes.Add(varRootProcess);

            // expande a lista de nós
            varRootProcess.Expand();
            
           

            // habilita o controle para desenhar
            this.trvObjects.EndUpdate();
            this.trvObjects.ResumeLayout();
            
             // When no node matches, for example because the record's name changed, nothing is
             // selected after the rebuild.
             if (varTreeNode != null)
            {
                this.funcSetNodeFocusItem(this.trvObjects.Nodes, varTreeNode); // seta para a posição anterior a alteração
            }


            // limpa o buffer
            await new clsDataFilial().funcResetBufferAsync();
            // After every rebuild the filial and tag data classes get their buffers reset through
            // new instances; the method returns true on every path that completes.
            await new clsDataTag().funcResetBufferAsync();
            return true;
        }

        /// <summary>
        ///  function responsável em criar a arvore de objetos de acordo com os niveis hierarquicos
        /// </summary>
        private async Task<TreeNode> funcLoadProcessAsync()
        {
            // Tree shape: root, then one node per process, then two category nodes (Filiais
            // vinculadas, Etapas Vinculadas), then leaves. The type strings passed here are the
            // ones trvObjects_NodeMouseClick and funcLoadObjectsAsync look for in node names.
            TreeNode varRootProcess = funcGetDefaultNode("rootProcess", "Cadastro de Processos");
            varRootProcess.ImageIndex = 0;
            varRootProcess.SelectedImageIndex = 0;

            //  gera lista com os processos
            foreach (Processes varclsProcessItem in await this._clsDataProcesso.funcGetListAsync())
            {
                // Process nodes are built with ProcID as the third argument; the edit and delete
                // handlers later read the selected node's Tag as the process key.
                TreeNode varNodeProcess = funcGetDefaultNode("nodeProcess", varclsProcessItem.ProcName, varclsProcessItem.ProcID);
                varRootProcess.Nodes.Add(varNodeProcess);

                // 1 - Filiais
                TreeNode varRootFiliais = funcGetDefaultNode("rootFiliais", "Filiais vinculadas", varclsProcessItem.ProcID);
                varNodeProcess.Nodes.Add(varRootFiliais);
                // Queries run one after another. For N processes this makes 1 process query plus,
                // per process, one filial-link query, one filial lookup per link and one step
                // query; e.g. 3 processes with 2 links each cost 1 + 3×(1+2+1) = 13 awaited calls.
                foreach (ProcFilial varclsItem in await this._clsDataProcFilial.funcGetListByProcAsync(varclsProcessItem.ProcID))
                {
                    FilialView varclsFilial = await this._clsDataFilial.funcGetItemByKeyAsync(varclsItem.pFilial);
                    // Links whose filial lookup returns null are left out of the tree, while the
                    // link record itself stays untouched.
                    if (varclsFilial != null)
                    {
                        // The label format "Nome - CNPJ: digits" is parsed back by
                        // tsmFilialDelete_Click, so changing it here breaks filial removal.
                        string varFilialNome = varclsFilial.Nome + " - CNPJ: " + varclsFilial.CNPJ;
                        // Filial leaves are built with the process ID rather than the filial key,
                        // so leaves under one process share that value and differ only by Text.
                        TreeNode varNodeFilial = funcGetDefaultNode("nodeFiliais", varFilialNome, varclsItem.ProcID);
                        varRootFiliais.Nodes.Add(varNodeFilial);
                    }
                }


                //2 - Etapas 
                TreeNode varRootSteps = funcGetDefaultNode("rootSteps", "Etapas Vinculadas", varclsProcessItem.ProcID);
                varNodeProcess.Nodes.Add(varRootSteps);
                foreach (ProcStep varclsStepItem in await this._clsDataProcStep.funcGetListByProcIDAsync(varclsProcessItem.ProcID))
                {
                    // Step leaves are labelled with stepName; tsmStepEdit_Click and
                    // tsmStepDelete_Click look the step up by process ID and this text, so the
                    // label acts as the lookup key.
                    TreeNode varNodeStep = funcGetDefaultNode("nodeSteps", varclsStepItem.stepName, varclsStepItem.ProcID);
                    varRootSteps.Nodes.Add(varNodeStep);
                }

                varNodeProcess.Expand();
            }

            varRootProcess.Expand();

            return varRootProcess;
        }

        /// <summary>
        ///  function responsável em abrir a tela de suporte
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void tsbSupport_Click(object sender, EventArgs e)
        {
            clsFeatureService varSrvFeatureStore = new clsFeatureService();

            string varFeatExtId = clsFeatureService.consFeatPortaria;
            string varFeatType = await varSrvFeatureStore.funcGetFeatTypeAsync(varFeatExtId, true);

            Form varfrmHelpSupport = new Form();

            // A feature type containing LOCK opens the free support form, and any other value
            // opens the paid one; the plain Form created above is replaced in both branches.
            if (varFeatType.Contains("LOCK"))
            {
                varfrmHelpSupport = new frmHelpSupportFree();
            }

            else
            {
                varfrmHelpSupport = new frmHelpSupportPayed();
            }

            // A click counter keyed by the feature ID plus "-CLICKS" is incremented before the
            // dialog is shown, whichever form was chosen.
            await new clsDataParameter().funcAddCounterAsync(varFeatExtId + "-CLICKS");

            varfrmHelpSupport.ShowDialog(this);
            // Disposed explicitly because a form shown with ShowDialog is not disposed when it
            // closes.
            varfrmHelpSupport.Dispose();
        }

        /// <summary>
        ///  function responsável em ajustar o clique no botão de atualizar registros
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void tsbRefresh_Click(object sender, EventArgs e)
        {
            // atualiza a tela
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        /// <summary>
        /// Runs for any mouse button, so a right-click selects the node before contMenuObject
        /// opens, and the menu then shows only the items made visible here.
        /// </summary>
        private void trvObjects_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode varSelectedNode = e.Node;
            this.trvObjects.SelectedNode = varSelectedNode;
            TreeNode varParentNode = varSelectedNode.Parent;

            // All nine items are hidden first; each branch below turns on only its own items, and
            // the checks run in order so the first match wins.
            funcHideContextMenu();
            // The root has no parent; using the node itself lets the parent checks below run
            // without a null parent.
            if (varParentNode == null)
            {
                varParentNode = varSelectedNode;
            }

            if (varSelectedNode.Name.Contains("rootProcess"))
            {
                this.tsmProcessNew.Visible = true;
                return;
            }

            // Example: a process node named nodeProcess with parent rootProcess fails the check
            // above and gets Edit and Delete here, while the root stops above with only New.
            if (varParentNode.Name.Contains("rootProcess"))
            {
                this.tsmProcessNew.Visible = false;
                this.tsmProcessEdit.Visible = true;
                this.tsmProcessDel.Visible = true;
                return;
            }

            // The Filiais vinculadas category shows link and edit-links, and a filial leaf (parent
            // rootFiliais) shows link and remove; Contains matches substrings, and nodeFiliais
            // does not contain rootFiliais.
            if (varSelectedNode.Name.Contains("rootFiliais"))
            {
                this.tsmFilialAdd.Visible = true;
                this.tsmFilialEdit.Visible = true;
                return;
            }

            if (varParentNode.Name.Contains("rootFiliais"))
            {
                this.tsmFilialAdd.Visible = true;
                this.tsmFilialDel.Visible = true;
                return;
            }

            // The steps category offers only adding a step, and a step leaf offers edit and
            // delete; any other node ends with every item hidden.
            if (varSelectedNode.Name.Contains("rootSteps"))
            {
                this.tsmStepNew.Visible = true;
                return;
            }

            if (varParentNode.Name.Contains("rootSteps"))
            {
                this.tsmStepDel.Visible = true;
                this.tsmStepEdit.Visible = true;
            }
        }

        /// <summary>
        /// Sets every context-menu item to hidden; trvObjects_NodeMouseClick relies on this so
        /// items from the previous click do not stay visible.
        /// </summary>
        private void funcHideContextMenu()
        {
            this.tsmProcessNew.Visible = false;
            this.tsmProcessEdit.Visible = false;
            this.tsmProcessDel.Visible = false;

            this.tsmFilialAdd.Visible = false;
            this.tsmFilialEdit.Visible = false;
            this.tsmFilialDel.Visible = false;

            this.tsmStepNew.Visible = false;
            this.tsmStepEdit.Visible = false;
            this.tsmStepDel.Visible = false;
        }

        private async void tsmProcessNew_Click(object sender, EventArgs e)
        {
            // Access is checked before the editor opens; a false result ends the handler without
            // reloading the tree.
            if (await clsScreenGeral.funcHasAccessAsync("PROCESS-MANAGER", "INSERT", true) == false)
            {
                return;
            }
          

            // The editor gets an empty Processes object; the tree is reloaded after the dialog
            // closes, whatever its result, keeping the current selection.
            using (frmProcessItem varfrmProcessItem = new frmProcessItem(new Processes()))
            {
                varfrmProcessItem.ShowDialog(this);
            }
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmProcessEdit_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

           
            if (await clsScreenGeral.funcHasAccessAsync("PROCESS-MANAGER", "EDIT", true) == false)
            {
                return;
            }


            //  gets the key to search the selected item
            object varProcessKey = this.trvObjects.SelectedNode.Tag;
            // A node without a Tag ends the handler here.
            if (varProcessKey == null)
            {
                return;
            }
            // The cast needs Tag to be a string; any other type throws InvalidCastException.
            string varProcessKeyStr = (string)varProcessKey;

            // The editor gets the record read from storage by key; a missing record ends the
            // handler with no dialog.
            Processes varclsItem = await this._clsDataProcesso.funcGetItemByKeyAsync(varProcessKeyStr);
            if (varclsItem == null)
            {
                return;
            }
            
            using (frmProcessItem varfrmProcessItem = new frmProcessItem(varclsItem))
            {
                varfrmProcessItem.ShowDialog(this);
            }
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmProcessDelete_Click(object sender, EventArgs e)
        {

            if (this.trvObjects.SelectedNode == null) 
            {
                return;
            }

          

            if (await clsScreenGeral.funcHasAccessAsync("PROCESS-MANAGER", "DELETE", true) == false)
            {
                return;
            }

            //  gets the key to search the selected item
            object varProcessKey = this.trvObjects.SelectedNode.Tag;
            if (varProcessKey == null)
            {
                return;
            }
            string varProcessKeyStr = (string)varProcessKey;

            Processes varclsProcess = await this._clsDataProcesso.funcGetItemByKeyAsync(varProcessKeyStr);
            if (varclsProcess == null)
            {
                return;
            }

            // Deletion is refused when any subprocess references this process; with ?. and > 0, a
            // null list counts as no links.
            List<SubProc> varclsLinkedSubProcList = await new clsDataSubProc().funcGetListByProcAsync(varclsProcess.ProcID);
            if (varclsLinkedSubProcList?.Count > 0)
            {
                MessageBox.Show("O processo não pode ser excluído, pois  está vinculado a um subprocesso.\nNo entanto, é posível editá-lo ou inativá-lo", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("Deseja excluir o Processo [ " + varclsProcess.ProcName + " ] ?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            // Order: the process record, then its steps, then its filial links, the last two by
            // ProcID.
            await this._clsDataProcesso.funcDeleteAsync(varclsProcess);
            await this._clsDataProcStep.funcDeleteAsync(varclsProcess.ProcID);
            await this._clsDataProcFilial.funcDeleteAsync(varclsProcess.ProcID);
            // true makes the reload reselect the parent of the deleted process node, since that
            // node is gone after the rebuild.
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, true);
        }

        private async void tsmFilialNew_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            // Both the selected node and its parent must carry a Tag before any filial is linked.
            if (this.trvObjects.SelectedNode.Parent == null || this.trvObjects.SelectedNode.Parent.Tag == null)
            {
                return;
            }

            // The process key comes from the selected node's own Tag; both the Filiais vinculadas
            // node and its filial leaves are built with the process ID.
            object varProcKey = this.trvObjects.SelectedNode.Tag;

            if (varProcKey == null)
            {
                return;
            }

            string varIdent = (string)varProcKey;
            bool varIsNew = false;

            List<FilialView> varclsFilialList = await this._clsDataFilial.funcGetListAsync(false, true);
            using (frmFilialMultiSelect varFrmSelect = new frmFilialMultiSelect(varclsFilialList, true, true))
            {
                // Cancel or an empty selection ends the handler without touching links or
                // reloading the tree.
                if (varFrmSelect.ShowDialog().Equals(DialogResult.Cancel))
                {
                    return;
                }

                List<FilialView> varclsSelectedFiliais = varFrmSelect.funcGetFilialList();
                if (varclsSelectedFiliais.Count <= 0)
                {
                    return;
                }

                ProcFilial varclsProcFilial;
                // Each selected filial is upserted by process ID and CNPJ: an existing link is
                // updated and a missing one inserted. Unselected links are kept, so existing A,B
                // plus selection B,C leaves A,B,C.
                foreach (FilialView varclsFilialItem in varclsSelectedFiliais)
                {
                    // Reset per item; otherwise a previous new link would leave the flag true and
                    // an existing link would be inserted again.
                    varIsNew = false;
                    varclsProcFilial = await this._clsDataProcFilial.funcGetItemByKeyAndFilialAsync(varIdent, varclsFilialItem.CNPJ);
                    if (varclsProcFilial == null)
                    {
                        varclsProcFilial = new ProcFilial();
                        varIsNew = true;
                    }

                    varclsProcFilial.ProcID = varIdent;
                    varclsProcFilial.pFilial = varclsFilialItem.CNPJ;

                    if (varIsNew)
                    {
                        await this._clsDataProcFilial.funcInsertAsync(varclsProcFilial);
                    }
                    else
                    {
                        await this._clsDataProcFilial.funcUpdateAsync(varclsProcFilial);
                    }
                }
            }

            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmFilialEdit_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            if (this.trvObjects.SelectedNode.Parent == null || this.trvObjects.SelectedNode.Parent.Tag == null)
            {
                return;
            }

            object varProcKey = this.trvObjects.SelectedNode.Tag;
            if (varProcKey == null)
            {
                return;
            }
            string varIdent = (string)varProcKey;

            List<FilialView> varclsFilialList = await this._clsDataFilial.funcGetListAsync(false, true);
            using (frmFilialMultiSelect varFrmSelect = new frmFilialMultiSelect(varclsFilialList, true, true))
            {
                if (varFrmSelect.ShowDialog().Equals(DialogResult.Cancel))
                {
                    return;
                }
                List<FilialView> varclsFilialListSel = varFrmSelect.funcGetFilialList();
                if (varclsFilialListSel.Count <= 0)
                {
                    return;
                }

                // Replace semantics: every link of the process is deleted and then the selection
                // is inserted, so existing A,B with selection B,C leaves B,C. The delete runs only
                // after a non-empty selection is confirmed.
                await this._clsDataProcFilial.funcDeleteByIdAsync(varIdent);

                ProcFilial varclsProcFilial;
                foreach (FilialView varclsFilialItem in varclsFilialListSel)
                {
                    varclsProcFilial = new ProcFilial();
                    varclsProcFilial.ProcID = varIdent;
                    varclsProcFilial.pFilial = varclsFilialItem.CNPJ;
                    await this._clsDataProcFilial.funcInsertAsync(varclsProcFilial);
                }
            }

            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmFilialDelete_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            TreeNode varNodeFilial = this.trvObjects.SelectedNode;
            TreeNode varParentNode = varNodeFilial.Parent;

            // Here the process key comes from the parent, the Filiais vinculadas node, and not
            // from the leaf.
            if (varParentNode == null || varParentNode.Tag == null)
            {
                return;
            }

            object varProcKey = varParentNode.Tag;
            if (varProcKey == null)
            {
                return;
            }
            string varIdent = (string)varProcKey;
            string varNodeFilialTxt = varNodeFilial.Text;
            // The CNPJ is parsed back out of the leaf label: "Loja A - CNPJ: 0011" gives "0011",
            // and since \d+ stops at the first non-digit, "12.34" gives only "12". When no CNPJ is
            // found the handler ends.
            Match varMatchCNPJ = Regex.Match(varNodeFilialTxt, @"CNPJ:\s*(\d+)");

            if (!varMatchCNPJ.Success)
            {
                return;
            }
            string varCNPJ = varMatchCNPJ.Groups[1].Value;

            Match varMatchNome = Regex.Match(varNodeFilialTxt, @"^(.*?)\s-\sCNPJ:");
            // The lazy match takes the text before " - CNPJ:", giving "Loja A" above; without a
            // match the whole label is used in the prompt.
            string varNomeFilial = varMatchNome.Success ? varMatchNome.Groups[1].Value.Trim() : varNodeFilialTxt;

            ProcFilial varclsProcFilial = await this._clsDataProcFilial.funcGetItemByKeyAndFilialAsync(varIdent, varCNPJ);
            if (varclsProcFilial == null)
            {
                return;
            }
            // Removal is refused when the subprocess count for this CNPJ is above zero; the count
            // query receives only the filial's CNPJ, not the process ID.
            long varTotalSubProcFil = await new clsDataSubProc().funcGetTotalByFilialKeyAsync(varclsProcFilial.pFilial);

            if (varTotalSubProcFil > 0)
            {
                MessageBox.Show("A filial não pode ser excluída, pois está vinculada a um subprocesso.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("Deseja remover a Filial [" + varNomeFilial + "] ", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            await this._clsDataProcFilial.funcDeleteAsync(varclsProcFilial);

            // The removed leaf is absent from the rebuilt tree, so funcSetNodeFocusItem finds no
            // match and nothing is reselected.
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmStepNew_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            if (this.trvObjects.SelectedNode.Parent == null || this.trvObjects.SelectedNode.Parent.Tag == null)
            {
                return;
            }

            object varProcKey = this.trvObjects.SelectedNode.Tag;

            if (varProcKey == null)
            {
                return;
            }
            string varIdent = (string)varProcKey;

            // A new ProcStep carrying only the process ID is handed to frmStepItem, and the tree
            // is reloaded after the dialog closes.
            ProcStep varclsProcStep = new ProcStep();
            varclsProcStep.ProcID = varIdent;

            using (frmStepItem varfrmStepItem = new frmStepItem(varclsProcStep))
            {
                varfrmStepItem.ShowDialog(this);
            }
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmStepEdit_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            if (this.trvObjects.SelectedNode.Parent == null || this.trvObjects.SelectedNode.Parent.Tag == null)
            {
                return;
            }

            object varProcKey = this.trvObjects.SelectedNode.Tag;
            if (varProcKey == null)
            {
                return;
            }
            string varIdent = (string)varProcKey;

            TreeNode varNodeStep = this.trvObjects.SelectedNode;

            // Lookup by process ID and the node text, i.e. stepName; a step whose name changed
            // since the last reload is not found and the handler stops.
            ProcStep varclsProcStep = await this._clsDataProcStep.funcGetItemByProcIdAndName(varIdent, varNodeStep.Text);
            if (varclsProcStep == null)
            {
                return;
            }

            using (frmStepItem varfrmStepItem = new frmStepItem(varclsProcStep))
            {
                varfrmStepItem.ShowDialog(this);
            }

            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, false);
        }

        private async void tsmStepDelete_Click(object sender, EventArgs e)
        {
            if (this.trvObjects.SelectedNode == null)
            {
                return;
            }

            TreeNode varNodeStep = this.trvObjects.SelectedNode;

            // The step leaf's own Tag supplies the process ID.
            object varProcKey = this.trvObjects.SelectedNode.Tag;
            if (varProcKey == null)
            {
                return;
            }
            string varIdent = (string)varProcKey;

            ProcStep varclsProcStep = await this._clsDataProcStep.funcGetItemByProcIdAndName(varIdent, varNodeStep.Text);
            if (varclsProcStep == null)
            {
                return;
            }

            clsDataSubProcStep varclsDataSubProcSt = new clsDataSubProcStep();
            // Deletion is refused when any subprocess step references this stepID.
            var varclsLinkedSubProcList = await varclsDataSubProcSt.funcGetListBySubProcStepKeyAsync(varclsProcStep.stepID);

            if (varclsLinkedSubProcList.Count > 0)
            {
                MessageBox.Show("A etapa não pode ser excluída, pois está vinculada a um subprocesso.\nNo entanto, é possível editá-la ou inativá-la", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("Deseja excluir a etapa [ " + varNodeStep.Text + " ] ?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            await this._clsDataProcStep.funcDeleteAsync(varclsProcStep);
            // true lets funcLoadObjectsAsync refocus on the parent Etapas Vinculadas node, because
            // the deleted step's node is gone after the rebuild.
            await funcLoadObjectsAsync(this.trvObjects.SelectedNode, true);
        }

        /// <summary>
        ///  function responsável em definir o foco em um item especifico na lista
        /// </summary>
        /// <param name="pNodeList"></param>
        /// <param name="pNodeFocus"></param>
        /// <returns></returns>
        public bool funcSetNodeFocusItem(TreeNodeCollection pNodeList, TreeNode pNodeFocus)
        {
            // faz a verificação em cada value da coluna de pesquisa
            bool varFocus = false;
            // Depth-first search: each node is tested before its children, and the first node
            // whose Name, Text and Tag all equal the target's wins. Tag separates look-alikes such
            // as the Etapas Vinculadas nodes of two different processes.
            foreach (TreeNode varNodeInList in pNodeList)
            {
                // Tag as string yields null for a non-string tag, so such tags reach
                // clsFunction.IsEqual as null.
                if (clsFunction.IsEqual(varNodeInList.Name, pNodeFocus.Name) && clsFunction.IsEqual(varNodeInList.Text, pNodeFocus.Text) && clsFunction.IsEqual(varNodeInList.Tag as string, pNodeFocus.Tag as string))
                {
                    // The match is scrolled into view and expanded, and selecting it sets the
                    // SelectedNode that later menu handlers read.
                    varNodeInList.EnsureVisible();
                    varNodeInList.Expand();

                    this.trvObjects.SelectedNode = varNodeInList;
                    varFocus = true;
                    return varFocus;
                }

                if (varNodeInList.Nodes.Count > 0)
                {
                    // A match in a subtree stops the whole search; otherwise scanning goes on with
                    // the next sibling.
                    varFocus = this.funcSetNodeFocusItem(varNodeInList.Nodes, pNodeFocus);
                    if (varFocus)
                    {
                        return varFocus;
                    }
                }
            }

            // false when no node in this collection or below matched.
            return varFocus;
        }

        /// <summary>
        ///  function responsável em fechar a tela
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        ///  function responsável em ajustar o movimento do mouse ao clicar e arrastar na tela
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbTitleBar_MouseDown(object sender, MouseEventArgs e)
        {
            // The form has no border (FormBorderStyle.None), so the title label serves as the drag
            // area, and only the left button starts a move.
            if (e.Button == MouseButtons.Left)
            {
                clsScreenGeral.funcFormMouseMove(this.Handle);
            }
        }

    }
}

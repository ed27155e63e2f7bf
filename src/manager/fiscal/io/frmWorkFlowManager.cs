/*
 * Keeps the decision flows of one process, or of all processes when _Process is empty, together
 * with each flow's rules. Everything is read through the data classes and redrawn after every
 * change. Selecting a row in the flow list sets _WorkFlow and loads that flow's rules; a null
 * _WorkFlow stands for a flow still being typed and not yet saved. Tags are read before the flows,
 * so the tag combo, the tag names in the rule list and the tag picked for a new rule all come from
 * the same _TagList. Each insert, update or delete awaits clsWorkFlowService.funcResetBufferAsync
 * and only then reloads the lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// The decision flows of a process (every process, with none given) and their rules: adds,
    /// renames and deletes flows, adds and removes rules. A flow of PROC-SETTING-TAG sets the tag
    /// of the documents it is run on (clsWorkFlowService.funcSetTagAsync).
    /// </summary>
    public class frmWorkFlowManager : Form
    {
        /// <summary>
        /// Passed unchanged to the flow query; when it is empty, a new flow is saved under the
        /// tag-setting process instead.
        /// </summary>
        private readonly string _Process;
        /// <summary>
        /// The flow being edited, taken from the selected list item; it is null until a flow is
        /// selected or after New, and Save and both rule actions branch on it.
        /// </summary>
        private WorkFlow _WorkFlow;
        /// <summary>
        /// Kept in the same order as the items of cbTag, so the combo's SelectedIndex picks the
        /// matching tag in this list.
        /// </summary>
        private List<Tag> _TagList = new List<Tag>();
        private ListView lvWorkFlows;
        private TextBox txDescription;
        private Button btNew;
        private Button btSave;
        private Button btDelete;
        private ListView lvRules;
        private ComboBox cbField;
        private ComboBox cbOperator;
        private TextBox txValue;
        private ComboBox cbTag;
        private Button btAddRule;
        private Button btRemoveRule;
        private Label lbMessage;
        private Button btClose;

        public frmWorkFlowManager(string pProcess)
        {
            _Process = pProcess;
            InitializeComponent();
            cbField.Items.AddRange(clsWorkFlowService.funcGetFieldList().ToArray());
            cbOperator.Items.AddRange(clsWorkFlowService.consOperatorList);
            // The first load passes no ID, so nothing gets selected and the form opens ready for a
            // new flow.
            this.Load += async (s, e) => await funcLoadListAsync(null);
        }

        /// <summary>Reads the tags and the flows again and selects the flow of this ID.</summary>
        private async Task funcLoadListAsync(string pSelectID)
        {
            // Reloaded before the flows because selecting a flow below loads its rules, and those
            // resolve tag names against this list.
            _TagList = await new clsDataTag().funcGetListAsync();
            cbTag.Items.Clear();
            cbTag.Items.AddRange(_TagList.Select(r => (object)r.Nome).ToArray());
            lvWorkFlows.Items.Clear();
            foreach (WorkFlow varWorkFlow in await new clsDataWorkFlow().funcGetListAsync(_Process))
            {
                ListViewItem varItem = new ListViewItem(varWorkFlow.ID) { Tag = varWorkFlow };
                varItem.SubItems.Add(varWorkFlow.Description);
                lvWorkFlows.Items.Add(varItem);
                // Setting Selected raises SelectedIndexChanged, which loads that flow's rules;
                // only the row whose ID equals pSelectID ends up selected.
                varItem.Selected = varWorkFlow.ID == pSelectID;
            }
            // When nothing is selected (no ID given, or that ID is no longer listed) the editor is
            // reset, so _WorkFlow never keeps pointing at a flow that has left the list.
            if (lvWorkFlows.SelectedItems.Count == 0)
            {
                btNew_Click(null, EventArgs.Empty);
            }
        }

        private async Task funcLoadRulesAsync()
        {
            lvRules.Items.Clear();
            // Returns after clearing, so a new flow shows an empty rule list.
            if (_WorkFlow == null)
            {
                return;
            }
            foreach (WorkFlowRule varRule in await new clsDataWorkFlowRule().funcGetListByWorkFlowAsync(_WorkFlow.ID))
            {
                ListViewItem varItem = new ListViewItem(varRule.Seq.ToString()) { Tag = varRule };
                varItem.SubItems.Add(varRule.Field);
                varItem.SubItems.Add(varRule.Operator);
                varItem.SubItems.Add(varRule.Value);
                // A rule whose tag was deleted shows the code it keeps.
                varItem.SubItems.Add(_TagList.FirstOrDefault(r => r.Code == varRule.TagCode)?.Nome ?? varRule.TagCode);
                lvRules.Items.Add(varItem);
            }
        }

        private async void lvWorkFlows_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection also raises this event with no items; it is ignored so that
            // _WorkFlow keeps its value.
            if (lvWorkFlows.SelectedItems.Count == 0)
            {
                return;
            }
            _WorkFlow = (WorkFlow)lvWorkFlows.SelectedItems[0].Tag;
            txDescription.Text = _WorkFlow.Description;
            await funcLoadRulesAsync();
        }

        private void btNew_Click(object sender, EventArgs e)
        {
            _WorkFlow = null;
            lvWorkFlows.SelectedItems.Clear();
            lvRules.Items.Clear();
            txDescription.Text = string.Empty;
            txDescription.Focus();
        }

        private async void btSave_Click(object sender, EventArgs e)
        {
            if (clsFunction.IsEmpty(txDescription.Text.Trim()))
            {
                lbMessage.Text = "Informe a descrição do fluxo.";
                return;
            }
            clsDataWorkFlow varclsDataWorkFlow = new clsDataWorkFlow();
            // An existing flow is the same object held in the list item's Tag, and it is changed
            // in place before the update.
            WorkFlow varWorkFlow = _WorkFlow ?? new WorkFlow();
            varWorkFlow.Description = txDescription.Text.Trim();
            if (_WorkFlow == null)
            {
                // Opened for every process, a new flow sets tags: the only process flows serve.
                varWorkFlow.Process = clsFunction.IsEmpty(_Process) ? clsWorkFlowService.consProcSettingTag : _Process;
                await varclsDataWorkFlow.funcInsertAsync(varWorkFlow);
            }
            else
            {
                await varclsDataWorkFlow.funcUpdateAsync(varWorkFlow);
            }
            await new clsWorkFlowService().funcResetBufferAsync();
            // Passing the saved flow's ID reselects it and so refreshes its rules; the tag list is
            // read again as well.
            await funcLoadListAsync(varWorkFlow.ID);
            lbMessage.Text = "Fluxo " + varWorkFlow.Description + " salvo.";
        }

        private async void btDelete_Click(object sender, EventArgs e)
        {
            if (_WorkFlow == null)
            {
                lbMessage.Text = "Escolha o fluxo a excluir.";
                return;
            }
            // Kept before the reload, because the reload sets _WorkFlow to null through
            // btNew_Click.
            string varDescription = _WorkFlow.Description;
            await new clsDataWorkFlow().funcDeleteAsync(_WorkFlow);
            await new clsWorkFlowService().funcResetBufferAsync();
            await funcLoadListAsync(null);
            lbMessage.Text = "Fluxo " + varDescription + " excluído.";
        }

        private async void btAddRule_Click(object sender, EventArgs e)
        {
            // Rules are stored against the flow's ID, and a flow that was never saved has none.
            if (_WorkFlow == null)
            {
                lbMessage.Text = "Salve o fluxo antes de incluir regras.";
                return;
            }
            // All three combos are drop-down lists, so an index of -1 means nothing was picked;
            // the value box may stay empty.
            if (cbField.SelectedIndex < 0 || cbOperator.SelectedIndex < 0 || cbTag.SelectedIndex < 0)
            {
                lbMessage.Text = "Escolha o campo, o operador e a etiqueta da regra.";
                return;
            }
            // The tag code comes from _TagList at the combo's index, which holds only because both
            // were filled from the same list in the same order.
            WorkFlowRule varRule = new WorkFlowRule
            {
                WorkFlowID = _WorkFlow.ID,
                Field = (string)cbField.SelectedItem,
                Operator = (string)cbOperator.SelectedItem,
                Value = txValue.Text.Trim(),
                TagCode = _TagList[cbTag.SelectedIndex].Code
            };
            await new clsDataWorkFlowRule().funcInsertAsync(varRule);
            await new clsWorkFlowService().funcResetBufferAsync();
            await funcLoadRulesAsync();
            lbMessage.Text = "Regra " + varRule.Seq + " incluída.";
        }

        private async void btRemoveRule_Click(object sender, EventArgs e)
        {
            if (lvRules.SelectedItems.Count == 0)
            {
                lbMessage.Text = "Escolha a regra a remover.";
                return;
            }
            WorkFlowRule varRule = (WorkFlowRule)lvRules.SelectedItems[0].Tag;
            await new clsDataWorkFlowRule().funcDeleteAsync(varRule);
            await new clsWorkFlowService().funcResetBufferAsync();
            await funcLoadRulesAsync();
            lbMessage.Text = "Regra " + varRule.Seq + " removida.";
        }

        /// <summary>
        /// The two labels stay local because nothing reads them later. btClose closes the form
        /// through its DialogResult and, as CancelButton, also on Esc; it has no Click handler of
        /// its own.
        /// </summary>
        private void InitializeComponent()
        {
            Label lbDescription = new Label();
            Label lbRule = new Label();
            this.lvWorkFlows = new ListView();
            this.txDescription = new TextBox();
            this.btNew = new Button();
            this.btSave = new Button();
            this.btDelete = new Button();
            this.lvRules = new ListView();
            this.cbField = new ComboBox();
            this.cbOperator = new ComboBox();
            this.txValue = new TextBox();
            this.cbTag = new ComboBox();
            this.btAddRule = new Button();
            this.btRemoveRule = new Button();
            this.lbMessage = new Label();
            this.btClose = new Button();
            this.SuspendLayout();

            this.lvWorkFlows.Name = "lvWorkFlows";
            this.lvWorkFlows.View = View.Details;
            this.lvWorkFlows.FullRowSelect = true;
            this.lvWorkFlows.MultiSelect = false;
            this.lvWorkFlows.HideSelection = false;
            this.lvWorkFlows.Columns.Add("Código", 60);
            this.lvWorkFlows.Columns.Add("Fluxo de decisão", 190);
            this.lvWorkFlows.Location = new Point(12, 12);
            this.lvWorkFlows.Size = new Size(260, 262);
            this.lvWorkFlows.SelectedIndexChanged += new EventHandler(this.lvWorkFlows_SelectedIndexChanged);

            lbDescription.Text = "Descrição";
            lbDescription.Location = new Point(12, 289);
            lbDescription.AutoSize = true;
            this.txDescription.Name = "txDescription";
            this.txDescription.Location = new Point(80, 286);
            this.txDescription.Size = new Size(192, 20);

            this.btNew.Name = "btNew";
            this.btNew.Text = "&Novo";
            this.btNew.Location = new Point(12, 318);
            this.btNew.Size = new Size(80, 28);
            this.btNew.Click += new EventHandler(this.btNew_Click);

            this.btSave.Name = "btSave";
            this.btSave.Text = "&Salvar";
            this.btSave.Location = new Point(102, 318);
            this.btSave.Size = new Size(80, 28);
            this.btSave.Click += new EventHandler(this.btSave_Click);

            this.btDelete.Name = "btDelete";
            this.btDelete.Text = "E&xcluir";
            this.btDelete.Location = new Point(192, 318);
            this.btDelete.Size = new Size(80, 28);
            this.btDelete.Click += new EventHandler(this.btDelete_Click);

            this.lvRules.Name = "lvRules";
            this.lvRules.View = View.Details;
            this.lvRules.FullRowSelect = true;
            this.lvRules.MultiSelect = false;
            this.lvRules.HideSelection = false;
            this.lvRules.Columns.Add("#", 30);
            this.lvRules.Columns.Add("Campo", 110);
            this.lvRules.Columns.Add("Operador", 80);
            this.lvRules.Columns.Add("Valor", 120);
            this.lvRules.Columns.Add("Etiqueta", 110);
            this.lvRules.Location = new Point(290, 12);
            this.lvRules.Size = new Size(458, 206);

            lbRule.Text = "Nova regra (vale a primeira atendida): campo, operador, valor, etiqueta";
            lbRule.Location = new Point(290, 224);
            lbRule.Size = new Size(458, 16);

            this.cbField.Name = "cbField";
            this.cbField.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbField.Location = new Point(290, 244);
            this.cbField.Size = new Size(120, 21);

            this.cbOperator.Name = "cbOperator";
            this.cbOperator.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbOperator.Location = new Point(415, 244);
            this.cbOperator.Size = new Size(90, 21);

            this.txValue.Name = "txValue";
            this.txValue.Location = new Point(510, 244);
            this.txValue.Size = new Size(110, 20);

            this.cbTag.Name = "cbTag";
            this.cbTag.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTag.Location = new Point(625, 244);
            this.cbTag.Size = new Size(123, 21);

            this.btAddRule.Name = "btAddRule";
            this.btAddRule.Text = "&Adicionar regra";
            this.btAddRule.Location = new Point(290, 274);
            this.btAddRule.Size = new Size(120, 28);
            this.btAddRule.Click += new EventHandler(this.btAddRule_Click);

            this.btRemoveRule.Name = "btRemoveRule";
            this.btRemoveRule.Text = "&Remover regra";
            this.btRemoveRule.Location = new Point(415, 274);
            this.btRemoveRule.Size = new Size(120, 28);
            this.btRemoveRule.Click += new EventHandler(this.btRemoveRule_Click);

            this.lbMessage.Name = "lbMessage";
            this.lbMessage.ForeColor = Color.DarkRed;
            this.lbMessage.Location = new Point(290, 312);
            this.lbMessage.Size = new Size(360, 34);

            this.btClose.Name = "btClose";
            this.btClose.Text = "&Fechar";
            this.btClose.DialogResult = DialogResult.Cancel;
            this.btClose.Location = new Point(668, 318);
            this.btClose.Size = new Size(80, 28);

            this.CancelButton = this.btClose;
            this.ClientSize = new Size(760, 358);
            this.Controls.AddRange(new Control[] { this.lvWorkFlows, lbDescription, this.txDescription, this.btNew, this.btSave, this.btDelete, this.lvRules, lbRule, this.cbField, this.cbOperator, this.txValue, this.cbTag, this.btAddRule, this.btRemoveRule, this.lbMessage, this.btClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Fluxos de Decisão";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * The form registers a passage by filling three dependent lists. Load binds the companies; a
 * change of company loads that company's processes, and a change of process loads the process's
 * steps and enables the driver and truck fields the chosen step allows. When a registration is
 * being continued, the company and process lists are disabled so that their change handlers do
 * nothing, and Load sets the selections and loads the lists itself in order. Save validates
 * everything before writing. Only then does it write the sub-process, its step, the document
 * links, the tag and, on the last step, the finished mark. _StepList is shared between loading and
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal;
using data.fiscal.io;
using Monitor.DriverManager;

namespace Monitor.DRASATOR.Register
{
    /// <summary>
    /// Registers a passage at the gatehouse: a company's process step, with its driver, truck and
    /// documents. Without a registration to continue it starts a new sub-process; with one, the
    /// company and process stay, the next step is offered and the running sub-process of that
    /// truck and driver goes on. The step asks for the driver and truck as its flags say; its tag
    /// goes on the documents, and its last step finishes the sub-process.
    /// </summary>
    public class frmRegister : Form
    {
        private readonly RegisterPortaria _Register;
        private readonly ComboBox cbFilial = new ComboBox { Name = "cbFilial", DropDownStyle = ComboBoxStyle.DropDownList, Width = 360 };
        private readonly ComboBox cbProcess = new ComboBox { Name = "cbProcess", DropDownStyle = ComboBoxStyle.DropDownList, Width = 360 };
        private readonly ComboBox cbStep = new ComboBox { Name = "cbStep", DropDownStyle = ComboBoxStyle.DropDownList, Width = 360 };
        private readonly TextBox txDriver = new TextBox { Name = "txDriver", Width = 320 };
        private readonly TextBox txTruck = new TextBox { Name = "txTruck", Width = 320 };
        private readonly TextBox txKeys = new TextBox { Name = "txKeys", Width = 360, Height = 110, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button btDriver = new Button { Text = "...", Width = 36 };
        private readonly Button btTruck = new Button { Text = "...", Width = 36 };
        private readonly Button btSave = new Button { Name = "btSave", Text = "Registrar", Width = 100 };
        private readonly Button btCancel = new Button { Text = "Cancelar", Width = 100, DialogResult = DialogResult.Cancel };
        private readonly Label lbMessage = new Label { Name = "lbMessage", AutoSize = true, ForeColor = Color.Firebrick };
        /// <summary>
        /// This must be the same list object that is bound to cbStep, because funcRegisterAsync
        /// finds the last step by comparing references with this list.
        /// </summary>
        private List<ProcStep> _StepList = new List<ProcStep>();

        public frmRegister(RegisterPortaria pRegister)
        {
            _Register = pRegister;
            // A null registration means a new passage; otherwise an existing one is continued.
            Text = pRegister == null ? "Novo registro" : "Continuar registro";
            Size = new Size(520, 440);
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel pnFields = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            pnFields.Controls.AddRange(new Control[] { new Label { Text = "Empresa", AutoSize = true }, cbFilial, new Label { Text = "Processo", AutoSize = true }, cbProcess,
                new Label { Text = "Etapa", AutoSize = true }, cbStep, new Label { Text = "Motorista (CPF)", AutoSize = true }, funcRow(txDriver, btDriver),
                new Label { Text = "Caminhão (placa)", AutoSize = true }, funcRow(txTruck, btTruck), new Label { Text = "Chaves de acesso (uma por linha)", AutoSize = true }, txKeys, lbMessage });
            FlowLayoutPanel pnButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            pnButtons.Controls.AddRange(new Control[] { btCancel, btSave });
            Controls.Add(pnFields);
            Controls.Add(pnButtons);
            CancelButton = btCancel;
            Load += frmRegister_Load;
            cbFilial.SelectedIndexChanged += cbFilial_SelectedIndexChanged;
            cbProcess.SelectedIndexChanged += cbProcess_SelectedIndexChanged;
            // Changing the step only switches the driver and truck inputs on or off; it loads
            // nothing.
            cbStep.SelectedIndexChanged += (s, e) => funcSetStepFields();
            btDriver.Click += btDriver_Click;
            btTruck.Click += btTruck_Click;
            btSave.Click += btSave_Click;
        }

        /// <summary>
        /// Puts a text box and its "..." picker button on one line of the top-down panel.
        /// </summary>
        private static FlowLayoutPanel funcRow(Control pText, Control pButton)
        {
            FlowLayoutPanel varRow = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
            varRow.Controls.AddRange(new[] { pText, pButton });
            return varRow;
        }

        private async void frmRegister_Load(object sender, EventArgs e)
        {
            // Continuing, the company and process are set here, not by their lists' handlers.
            cbFilial.Enabled = cbProcess.Enabled = _Register == null;
            cbFilial.DisplayMember = nameof(FilialView.NomeView);
            // For a new registration, binding the list selects a company, and the enabled change
            // handler then loads its processes.
            cbFilial.DataSource = await new clsDataFilial().funcGetListAsync(true);
            if (_Register == null) { return; }

            // The registration continued keeps its company and process, its truck, driver and documents.
            cbFilial.SelectedItem = ((List<FilialView>)cbFilial.DataSource).FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, _Register.Planta));
            // The lists are loaded explicitly here because their disabled handlers skip the
            // reload.
            await funcLoadProcessListAsync();
            cbProcess.SelectedItem = ((List<Processes>)cbProcess.DataSource).FirstOrDefault(r => clsFunction.IsEqual(r.ProcName, _Register.Processo));
            await funcLoadStepListAsync();
            txDriver.Text = _Register.Motorista;
            txTruck.Text = _Register.Caminhao;
            // A registration without documents shows an empty key box.
            txKeys.Lines = (_Register.chaves ?? new List<string>()).ToArray();
        }

        private async void cbFilial_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the list is disabled during a continuation, Load itself drives the reload, so
            // the handler does nothing.
            if (cbFilial.Enabled) { await funcLoadProcessListAsync(); }
        }

        private async void cbProcess_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbProcess.Enabled) { await funcLoadStepListAsync(); }
        }

        /// <summary>The processes the chosen company runs.</summary>
        private async Task funcLoadProcessListAsync()
        {
            // With no company selected, every process is skipped and the list comes out empty.
            FilialView varFilial = cbFilial.SelectedItem as FilialView;
            clsDataProcFilial varclsDataProcFilial = new clsDataProcFilial();
            List<Processes> varList = new List<Processes>();
            foreach (Processes varProcess in await new clsDataProcesses().funcGetListAsync())
            {
                // A process is offered only if a link row for this process and the company's CNPJ
                // exists; this makes one lookup per process.
                if (varFilial != null && (await varclsDataProcFilial.funcGetItemByKeyAndFilialAsync(varProcess.ProcID, varFilial.CNPJ)) != null) { varList.Add(varProcess); }
            }
            cbProcess.DisplayMember = nameof(Processes.ProcName);
            cbProcess.DataSource = varList;
        }

        /// <summary>The active steps of the chosen process, in their order; continuing, the one after the last step done.</summary>
        private async Task funcLoadStepListAsync()
        {
            Processes varProcess = cbProcess.SelectedItem as Processes;
            // Steps whose active flag is "false" are dropped. The rest are sorted by stepID as a
            // number, so "10" comes after "2" and not before it as it would in a string sort.
            _StepList = varProcess == null ? new List<ProcStep>() : (await new clsDataProcStep().funcGetListByProcIDAsync(varProcess.ProcID))
                .Where(r => !clsFunction.IsEqual(r.stepActive, "false")).OrderBy(r => clsFunction.funcConvStrToLong(r.stepID)).ToList();
            cbStep.DisplayMember = nameof(ProcStep.stepName);
            cbStep.DataSource = _StepList;
            // For example, with steps A, B, C and Etapa "B", varDone is 1 and C (index 2) is
            // selected. If Etapa is the last step or is not found, the selection made by binding
            // is kept.
            int varDone = _Register == null ? -1 : _StepList.FindIndex(r => clsFunction.IsEqual(r.stepName, _Register.Etapa));
            if (varDone >= 0 && varDone + 1 < _StepList.Count) { cbStep.SelectedIndex = varDone + 1; }
            // This is called directly because the selected index may not change after rebinding,
            // and then the step handler would not fire.
            funcSetStepFields();
        }

        /// <summary>The driver and truck are asked for when the step requires them or lets them be given.</summary>
        private void funcSetStepFields()
        {
            ProcStep varStep = cbStep.SelectedItem as ProcStep;
            // A field is enabled when the step either requires it or allows it; with no step, both
            // fields are off.
            txDriver.Enabled = btDriver.Enabled = varStep != null && (clsFunction.funcConvStrToBool(varStep.stepReqDriver) || clsFunction.funcConvStrToBool(varStep.stepDriverOpt));
            txTruck.Enabled = btTruck.Enabled = varStep != null && (clsFunction.funcConvStrToBool(varStep.stepReqTruck) || clsFunction.funcConvStrToBool(varStep.stepTruckOpt));
        }

        private void btDriver_Click(object sender, EventArgs e)
        {
            using (frmDriverManager varForm = new frmDriverManager())
            {
                // The driver picker fills in only the CPF, and only when a driver was actually
                // chosen.
                if (varForm.ShowDialog(this) == DialogResult.OK && varForm.funcGetDriver() != null) { txDriver.Text = varForm.funcGetDriver().CPF; }
            }
        }

        private void btTruck_Click(object sender, EventArgs e)
        {
            using (frmTruckManager varForm = new frmTruckManager())
            {
                if (varForm.ShowDialog(this) == DialogResult.OK && varForm.funcGetTruck() != null) { txTruck.Text = varForm.funcGetTruck().Placa; }
            }
        }

        private async void btSave_Click(object sender, EventArgs e)
        {
            // The button stays disabled during the awaits so that a second click cannot register
            // the same passage twice.
            btSave.Enabled = false;
            string varError = await funcRegisterAsync();
            btSave.Enabled = true;
            lbMessage.Text = clsFunction.funcGetValue(varError);
            // Setting DialogResult on a modal form closes it; after an error the form stays open
            // and shows the message.
            if (varError == null) { DialogResult = DialogResult.OK; }
        }

        /// <summary>Keeps the passage; gives why it can't be kept, or null.</summary>
        public async Task<string> funcRegisterAsync()
        {
            FilialView varFilial = cbFilial.SelectedItem as FilialView;
            Processes varProcess = cbProcess.SelectedItem as Processes;
            ProcStep varStep = cbStep.SelectedItem as ProcStep;
            // All of the checks down to the document loop run before anything is written, so a
            // rejected passage leaves no rows behind.
            if (varFilial == null || varProcess == null || varStep == null) { return "Escolha a empresa, o processo e a etapa."; }

            // A disabled field counts as empty even if it still holds text, and it is stored as
            // empty.
            string varCPF = txDriver.Enabled ? clsFunction.funcGetValue(txDriver.Text).Trim() : string.Empty;
            // Plates are stored upper-cased, so "abc1d23" becomes "ABC1D23".
            string varPlaca = txTruck.Enabled ? clsFunction.funcGetValue(txTruck.Text).Trim().ToUpper() : string.Empty;
            // Only a required driver or truck must be filled in; an optional one may be left
            // empty.
            if (clsFunction.funcConvStrToBool(varStep.stepReqDriver) && clsFunction.IsEmpty(varCPF)) { return "A etapa exige o motorista."; }
            if (clsFunction.funcConvStrToBool(varStep.stepReqTruck) && clsFunction.IsEmpty(varPlaca)) { return "A etapa exige o caminhão."; }
            if (!clsFunction.IsEmpty(varCPF))
            {
                Driver varDriver = await new clsDataDriver().funcGetItemByKeyAsync(varCPF);
                if (varDriver == null) { return "Motorista não cadastrado: " + varCPF; }
                // Only an IsAuthorized value of "N" blocks the driver; any other value lets the
                // passage through.
                if (clsFunction.IsEqual(varDriver.IsAuthorized, "N")) { return "Motorista não autorizado: " + varDriver.Nome; }
            }
            if (!clsFunction.IsEmpty(varPlaca) && await new clsDataTruck().funcGetItemByKeyAsync(varPlaca) == null) { return "Caminhão não cadastrado: " + varPlaca; }

            // The documents are the company's stored ones.
            clsDataDoc varclsDataDoc = new clsDataDoc();
            List<Document> varDocList = new List<Document>();
            // Keys are trimmed, blank lines are skipped and repeated keys are taken once. For
            // example, " K1 ", "", "K1" yields the single key "K1".
            foreach (string varKey in txKeys.Lines.Select(r => r.Trim()).Where(r => r.Length > 0).Distinct())
            {
                Document varDoc = varclsDataDoc.funcGetItemByKey(varFilial.CNPJ, varKey);
                // The first key that is not stored under the chosen company stops the whole
                // registration.
                if (varDoc == null) { return "Documento não encontrado na empresa: " + varKey; }
                varDocList.Add(varDoc);
            }

            // Continuing, the running sub-process of this company, process, truck and driver goes on.
            clsDataSubProc varclsDataSubProc = new clsDataSubProc();
            // The search uses the truck and driver of the registration being continued, not the
            // values now typed in. It takes the latest sub-process that is not finished, and if
            // none matches, a new one is started.
            SubProc varSubProc = _Register == null ? null : (await varclsDataSubProc.funcGetListByProcAsync(varProcess.ProcID)).LastOrDefault(r => clsFunction.IsEqual(r.Filial, varFilial.CNPJ)
                && clsFunction.IsEqual(r.stepTruck, _Register.Caminhao) && clsFunction.IsEqual(r.stepDriver, _Register.Motorista) && clsFunction.IsEmpty(r.subProcFinished));
            if (varSubProc == null)
            {
                // A new sub-process records the driver and truck entered on this form.
                varSubProc = new SubProc { procID = varProcess.ProcID, Filial = varFilial.CNPJ, stepDriver = varCPF, stepTruck = varPlaca };
                await varclsDataSubProc.funcInsertAsync(varSubProc);
            }

            // The step is recorded as starting and ending at the same moment.
            string varNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Configuration varConfig = await new clsDataConfig().funcGetItemByKeyAsync();
            SubProcStep varSubProcStep = new SubProcStep { SubProcID = varSubProc.SubProcID, stepID = varStep.stepID, stepStartDtTime = varNow, stepEndDtTime = varNow, stepUserEmail = clsFunction.funcGetValue(varConfig?.UserEmail) };
            await new clsDataSubProcStep().funcInsertAsync(varSubProcStep);

            clsDataSubProcDfe varclsDataSubProcDfe = new clsDataSubProcDfe();
            foreach (Document varDoc in varDocList)
            {
                // Each document is linked to this step by its key and the issuer's name.
                await varclsDataSubProcDfe.funcInsertAsync(new SubProcDfe { SubProcStepId = varSubProcStep.SubProcStepID, Chave = varDoc.Chave, Parceiro = varDoc.EmitNome });
            }
            if (!clsFunction.IsEmpty(varStep.stepTag)) { await new clsWorkFlowService().funcSetTagAsync(varDocList, varStep.stepTag); }

            // This is a reference comparison with the last element of the ordered active list, so
            // only the step with the highest stepID finishes the sub-process. The "X" mark then
            // hides the sub-process from the continuation search above.
            if (varStep == _StepList.Last())
            {
                varSubProc.subProcFinished = "X";
                await varclsDataSubProc.funcUpdateAsync(varSubProc);
            }
            // A null result means success, which btSave_Click treats as the signal to close the
            // form.
            return null;
        }
    }
}

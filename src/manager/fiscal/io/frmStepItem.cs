/*
 * Edits one process step. Its name box, flag checkboxes and tag dropdown are filled from a
 * ProcStep; on confirm they are written into a clone of that step, which is then inserted or
 * updated. Both the constructor and the Load handler call funcLoadViewAsync. Load also fills the
 * dropdown with a blank entry and one ComboBoxItem per tag. Saving runs funcValidateFields, then
 * funcValidateUnique against the other steps of the same ProcID, then the insert or update, and
 * closes the form only after that succeeds.
 */
using Monitor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using data.fiscal.io.Models;
using util.fiscal.io;

namespace manager.fiscal.io
{
    using BrightIdeasSoftware;

    public partial class frmStepItem : Form
    {
        clsDataProcStep _clsDataProcStep = new clsDataProcStep();
        clsDataAuthProfile _clsDataHanlder = new clsDataAuthProfile();
        clsDataTag _clsDataTag = new clsDataTag();

        AuthProfile _clsAuthProfile;
        /// <summary>
        /// The step handed to the constructor; funcGetFormData writes edits to its GetClone result,
        /// not to this instance.
        /// </summary>
        ProcStep _clsProcStep;
        public frmStepItem(ProcStep pclsModel)
        {
            InitializeComponent();

            _clsProcStep = pclsModel;
            // funcLoadViewAsync is async void and is not awaited, so the tag lookup may finish
            // after the constructor returns.
            funcLoadViewAsync();
        }


        private async void frmProcStepItem_Load(object sender, EventArgs e)
        {
            funcLoadViewAsync();

            List<Tag> varTags =await _clsDataTag.funcGetListAsync(false);
            // The blank first entry lets the user clear the tag; funcGetFormData maps it to a null
            // stepTag.
            dropdownTag.Items.Add("");
            foreach (var item in varTags)
            {
                BrightIdeasSoftware.ComboBoxItem varComboboxItem = new ComboBoxItem((item.Code), item.Nome);

                dropdownTag.Items.Add(varComboboxItem);
            }

        }


        private async void funcLoadViewAsync()
        {
            // A null stepActive leaves the box checked, so a step without that value starts
            // active; the other flags are converted as they are.
            checkActive.Checked = (_clsProcStep.stepActive != null) ? clsFunction.funcConvStrToBool(_clsProcStep.stepActive) : true;
            checkStatusQuery.Checked = clsFunction.funcConvStrToBool(_clsProcStep.stepStatusQuery);
            checkReqTruck.Checked = clsFunction.funcConvStrToBool(_clsProcStep.stepReqTruck);
            checkTruckOpt.Checked = clsFunction.funcConvStrToBool(_clsProcStep.stepTruckOpt);
            checkReqDriver.Checked = clsFunction.funcConvStrToBool(_clsProcStep.stepReqDriver);
            checkDriverOpt.Checked = clsFunction.funcConvStrToBool(_clsProcStep.stepDriverOpt);

            // This sets only the dropdown text, not SelectedItem. Unless the user picks an item,
            // SelectedItem stays null and funcGetFormData keeps the step's existing tag.
            var t = await _clsDataTag.funcGetItemByKeyAsync(_clsProcStep.stepTag);
            if (t != null)
            {
                dropdownTag.Text = t.Nome.ToString();
            }
            txtName.Text = _clsProcStep.stepName;

        }
        private void btCancelar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Field checks run before the status label shows; the uniqueness check needs a data call,
        /// so it runs after the button is disabled.
        /// </summary>
        private async void btSalvar_Click(object sender, EventArgs e)
        {
            if (!funcValidateFields())
            {
                return;
            }


            var varclsModel = funcGetFormData();
            try
            {
                btSalvar.Enabled = false;
                lbStatusSave.Text = "Aguarde, salvando os dados...";
                lbStatusSave.Visible = true;

                if (!await funcValidateUnique())
                {
                    lbStatusSave.Visible = false;
                    btSalvar.Enabled = true;
                    return;
                }

                // An empty stepID marks a new step.
                if (clsFunction.IsEmpty(varclsModel.stepID))
                {
                    varclsModel = await _clsDataProcStep.funcInsertAsync(varclsModel);
                }

                else
                {
                    varclsModel = await _clsDataProcStep.funcUpdateAsync(varclsModel);
                }
                MessageBox.Show("Operação realizada com sucesso!", "Operação Concluída", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lbStatusSave.Text = "";
                lbStatusSave.Visible = false;
                btSalvar.Enabled = true;
            }
            catch (Exception ex)
            {
                lbStatusSave.Text = "";
                lbStatusSave.Visible = false;
                btSalvar.Enabled = true;
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            // Reached only when the save succeeded; validation failures and the catch block return
            // earlier and leave the form open.
            Close();

        }


        private async Task<bool> funcValidateUnique()
        {
            string varMensagem = string.Empty;

            List<ProcStep> varLista = await _clsDataProcStep.funcGetListByProcIDAsync(_clsProcStep.ProcID);
            // Drops the step being edited, so saving a step under its own name is not reported as
            // a duplicate.
            varLista.RemoveAll(r => clsFunction.IsEqual(r.stepID, _clsProcStep?.stepID));

            // Names are compared trimmed and ignoring case, so " Pesagem " clashes with a stored
            // "pesagem".
            if (varLista.Any(r => clsFunction.IsEqual(r.stepName, txtName.Text?.Trim(),ignoreCase:true)))
            {
                varMensagem += Environment.NewLine + @"-->Já existe uma etapa com este nome !!!";
            }

            if (!String.IsNullOrEmpty(varMensagem))
            {
                MessageBox.Show(@"Confirme os dados antes de continuar" + varMensagem, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }


        private bool funcValidateFields()
        {
            string varMensagem = string.Empty;

            if (clsFunction.IsEmpty(txtName.Text))
            {
                varMensagem += Environment.NewLine + @"-->O nome da etapa não foi informado !!!";
            }

            // The length is measured before trimming, so 98 letters plus 3 trailing spaces (101)
            // fails here, even though only 98 would be saved.
            if (txtName.Text.Length > 100)
            {
                varMensagem += Environment.NewLine + @"-->O nome do processo atingiu o limite de 100 caracteres !!!";
            }

            if (!String.IsNullOrEmpty(varMensagem))
            {
                MessageBox.Show(@"Confirme os dados antes de continuar" + varMensagem, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }


        private ProcStep funcGetFormData()
        {
            var varclsModel = _clsProcStep.GetClone();

            varclsModel.stepName = txtName.Text?.Trim();
            // Flags are stored as the strings "true"/"false", which funcLoadViewAsync reads back
            // through funcConvStrToBool.
            varclsModel.stepStatusQuery = (checkStatusQuery.Checked) ? "true" : "false";
            varclsModel.stepReqDriver = (checkReqDriver.Checked) ? "true" : "false";
            varclsModel.stepDriverOpt = (checkDriverOpt.Checked) ? "true" : "false";
            varclsModel.stepReqTruck = (checkReqTruck.Checked) ? "true" : "false";
            varclsModel.stepTruckOpt = (checkTruckOpt.Checked) ? "true" : "false";
            varclsModel.stepActive = checkActive.Checked ? "true" : "false";

            // Three cases: no selection keeps the existing tag, the blank entry clears it, and a
            // ComboBoxItem stores its Key as a string.
            if (dropdownTag.SelectedItem == null)
            {
                varclsModel.stepTag = varclsModel.stepTag != null ? varclsModel.stepTag : null;
            }
            else if (dropdownTag.SelectedItem.Equals(""))
            {
                varclsModel.stepTag = null;
            }

            else
            {
                ComboBoxItem item = (ComboBoxItem)dropdownTag.SelectedItem;
                if (item != null)
                {
                    varclsModel.stepTag = (item.Key).ToString();
                }
            }

            return varclsModel;
        }

        private void btNewTag_Click(object sender, EventArgs e)
        {
            using (frmTags view = new frmTags())
            {
                // The tag list is filled only in the Load handler, so this dialog does not add
                // entries to the open dropdown.
                view.ShowDialog(this);
            }
        }

     

        private void dropdownTag_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking every key press handled blocks typing, so a tag can only be chosen from the
            // list.
            e.Handled = true;

        }

        /// <summary>
        /// Focus is set on Shown rather than Load because a control cannot take focus before the
        /// form is visible.
        /// </summary>
        private void frmStepItem_Shown(object sender, EventArgs e)
        {
            txtName.Focus();
        }
    }
}

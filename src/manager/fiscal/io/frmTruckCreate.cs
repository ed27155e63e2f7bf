/*
 * Creates, edits or shows one truck record (plate, carrier, model) in a dialog. The parameterless
 * constructor opens an empty form for a new truck. The other constructor takes an existing truck
 * and an operation string: "PUT" for editing, "READ" for viewing only. On load the fields are
 * filled from the truck. On confirm the form validates the inputs, then saves through
 * funcSaveDataAsync, which returns an empty string on success or the error text to show.
 */
using data.fiscal;
using data.fiscal.io;
using util.fiscal.io;
using Monitor;
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace manager.fiscal.io
{
    public partial class frmTruckCreate : Form
    {
        #region attributes
        /// <summary>
        /// Data access used for the duplicate-plate lookup, insert and update.
        /// </summary>
        private clsDataTruck _clsDataHandler = new clsDataTruck();
        /// <summary>
        /// Truck being edited or viewed; null in creation mode, where funcLoadViewAsync fills
        /// nothing.
        /// </summary>
        private Truck _clsObjItem = null;
        /// <summary>
        /// Empty means a new truck; "PUT" updates an existing one and "READ" locks the form for
        /// viewing only.
        /// </summary>
        private string _Operation = string.Empty;
        private bool _ColumnsLoaded = false;

        #endregion
        #region constructors
        /// <summary>
        /// Construtor para novo Caminhão.
        /// </summary>
        public frmTruckCreate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Construtor para editar um caminhão existente.
        /// </summary>
        /// <param name="pTruck">Instância a ser editada.</param>
        public frmTruckCreate(Truck pTruck, string pOperation)
        {
            InitializeComponent();
            _clsObjItem = pTruck;
            _Operation = pOperation;
            // The plate cannot be changed when editing or viewing, so an update sends the same
            // plate that was loaded, after formatting.
            txPlaca.ReadOnly = true;
        }
        #endregion
        #region load
        private async void frmTruckCreate_Load(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }
        private async Task funcLoadViewAsync()
        {
            // In creation mode the fields stay blank and the designer title is kept.
            if (_clsObjItem == null)
            {
                return;
            }
            txPlaca.Text = _clsObjItem.Placa;
            txModel.Text = _clsObjItem.Modelo;
            txTransp.Text = _clsObjItem.Transportadora;
            if (clsFunction.IsEqual(_Operation, "PUT"))
            {
                this.Text = "Edição de Caminhão - Controle de Processos";
            }
            if (clsFunction.IsEqual(_Operation, "READ"))
            {
                txTransp.ReadOnly = true;
                txModel.ReadOnly = true;
                btConfirmar.Enabled = false;
                this.Text = "Caminhão - Controle de Processos";
            }
        }
        #endregion
        #region button
        private void btCancelar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private async void btConfirmar_Click(object sender, EventArgs e)
        {
            if (!funcValidate())
            {
                return;
            }

            // An empty result means the save worked; otherwise the error is shown and the form
            // stays open so the user can retry.
            string varMessage = await funcSaveDataAsync();

            if (!clsFunction.IsEmpty(varMessage))
            {
                MessageBox.Show(varMessage, "Operação Cancelada",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);                
                return;
            }

            if (clsFunction.IsEqual(_Operation, "PUT"))
            {
                varMessage = "Caminhão atualizado com sucesso!";
            }
            else
            {
                varMessage = "Caminhão cadastrado com sucesso!";
            }
            MessageBox.Show(varMessage, "Operação Concluída",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }
        #endregion
        #region functions
        /// <summary>
        /// Collects error text, so an empty return means success. Any exception is turned into one
        /// generic database message rather than escaping to the click handler.
        /// </summary>
        private async Task<string> funcSaveDataAsync()
        {
            string varMessage = string.Empty;
            try
            {
                // The plate is normalized before the duplicate check, so "abc-1234" and "ABC1234"
                // compare as the same plate.
                string varPlaca = funcFormatPlaca(txPlaca.Text);
                if (clsFunction.IsEmpty(_Operation))
                {
                    // Only new trucks are checked for duplicates; the whole list is loaded and
                    // filtered in memory.
                    List<Truck> varEmail = (await _clsDataHandler.funcGetListAsync()).Where(r => clsFunction.IsEqual(varPlaca, r.Placa)).ToList();
                    if (varEmail.Count > 0)
                    {
                        return "Esta Placa já está vinculada a outro caminhão no sistema.";
                    }
                }
                // The configuration supplies the user email stamped on the saved truck.
                Configuration varConfig = await new clsDataConfig().funcGetItemByKeyAsync("");

                Truck varTruck = new Truck()
                {
                    Placa = varPlaca,
                    Transportadora = txTransp.Text,
                    Modelo = txModel.Text,
                    UserEmail = varConfig.UserEmail
                };

                if (clsFunction.IsEqual(_Operation, "PUT"))
                {
                    // The returned count of affected rows must be positive; zero or less is
                    // reported as a failure.
                    if (await _clsDataHandler.funcUpdateAsync(varTruck) <= 0)
                    {
                        varMessage += "Erro ao atualizar caminhão no banco de dados.\n";
                    }
                }
                else
                {
                    if (await _clsDataHandler.funcInsertAsync(varTruck) <= 0)
                    {
                        varMessage += "Erro ao inserir caminhão no banco de dados.\n";
                    }
                }

            }
            catch
            {
                varMessage += "Erro ao gravar no banco de dados.\n";
                return varMessage;
            }

            return varMessage;
        }
        /// <summary>
        /// Collects every missing field, each on its own line, so the user sees all problems in a
        /// single message box.
        /// </summary>
        public bool funcValidate()
        {
            string varMessage = string.Empty;

            if (clsFunction.IsEmpty(txPlaca.Text))
            {
                varMessage += Environment.NewLine + "A Placa não foi preenchida!";
            }
            if (clsFunction.IsEmpty(txTransp.Text))
            {
                varMessage += Environment.NewLine + "A Transportadora não foi preenchida!";
            }
            if (clsFunction.IsEmpty(txModel.Text))
            {
                varMessage += Environment.NewLine + "O Modelo não foi preenchido!";
            }

            if (!clsFunction.IsEmpty(varMessage))
            {
                MessageBox.Show($"Confirme os dados antes de continuar." + varMessage, "Operação Cancelada",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// When the form loses focus, the held truck is released and the dialog closes.
        /// </summary>
        private void frmTruckCreate_Leave(object sender, EventArgs e)
        {
            this._clsObjItem = null;
            Close();
        }
        /// <summary>
        /// Removes every character except ASCII letters, digits and whitespace, then converts to
        /// uppercase. For example, "abc-1d23" becomes "ABC1D23" and "abc 123" stays "ABC 123".
        /// Empty input returns an empty string. If the regex throws, the raw input is uppercased
        /// instead.
        /// </summary>
        public static string funcFormatPlaca(string pPlaca)
        {
            string varPlaca = string.Empty;
            if (clsFunction.IsEmpty(pPlaca))
            {
                return varPlaca;
            }
            try
            {
                varPlaca = System.Text.RegularExpressions.Regex.Replace(pPlaca, @"[^a-zA-Z0-9\s]", "");
            }
            catch
            {
                varPlaca = pPlaca;
            }
            return varPlaca.ToUpper();
        }

        private void frmTruckCreate_Shown(object sender, EventArgs e)
        {
            // In edit mode the plate box is read-only but still enabled, so it still receives
            // focus.
            if (txPlaca.Enabled)
            {
                txPlaca.Focus();
            }
        }
    }
}

/*
 * Edits one Processes record in a small dialog and saves it through clsDataProcesses. The
 * constructor copies the name and direction into the controls. Confirm checks the name, writes the
 * trimmed name and the chosen direction back into the object the caller passed in, then inserts or
 * updates it and closes with OK. Cancel closes with Cancel and leaves the object untouched.
 */
using Monitor;
using System;
using System.Drawing;
using System.Windows.Forms;
using data.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// Edits a process of the gatehouse: its name and whether its goods come in ("IN") or go out
    /// ("OUT"). An empty ProcID marks a new process, which is inserted; otherwise it is updated.
    /// </summary>
    public class frmProcessItem : Form
    {
        private clsDataProcesses _clsDataProcesses = new clsDataProcesses();
        private Processes _clsProcess;

        private TextBox txtName;
        private ComboBox cbInOut;
        private Button btSalvar;
        private Button btCancelar;

        public frmProcessItem(Processes pclsModel)
        {
            InitializeComponent();

            // The caller's object is kept and changed in place, so after OK the caller already
            // holds the saved values.
            _clsProcess = pclsModel;
            txtName.Text = _clsProcess.ProcName;
            // A process with no direction yet shows as "IN".
            cbInOut.SelectedIndex = clsFunction.IsEqual(_clsProcess.ProcInOut, "OUT", true) ? 1 : 0;
        }

        private void InitializeComponent()
        {
            this.txtName = new TextBox { Location = new Point(95, 15), Size = new Size(330, 21), MaxLength = 100, Name = "txtName" };
            this.cbInOut = new ComboBox { Location = new Point(95, 48), Size = new Size(170, 21), DropDownStyle = ComboBoxStyle.DropDownList, Name = "cbInOut" };
            this.cbInOut.Items.AddRange(new object[] { "IN - Entrada", "OUT - Saída" });
            this.btSalvar = new Button { Location = new Point(315, 90), Size = new Size(110, 35), Text = "&Confirmar", Name = "btSalvar", Font = new Font("Verdana", 8.25F, FontStyle.Bold) };
            this.btCancelar = new Button { Location = new Point(10, 90), Size = new Size(110, 35), Text = "&Cancelar", Name = "btCancelar", DialogResult = DialogResult.Cancel };
            this.btSalvar.Click += new EventHandler(this.btSalvar_Click);

            this.Controls.AddRange(new Control[] { new Label { Location = new Point(10, 18), AutoSize = true, Text = "Nome:" }, this.txtName,
                new Label { Location = new Point(10, 51), AutoSize = true, Text = "Tipo:" }, this.cbInOut, this.btCancelar, this.btSalvar });
            this.AcceptButton = this.btSalvar;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new Size(437, 135);
            this.Font = new Font("Verdana", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProcessItem";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Processo";
        }

        private async void btSalvar_Click(object sender, EventArgs e)
        {
            if (clsFunction.IsEmpty(txtName.Text))
            {
                MessageBox.Show(@"Confirme os dados antes de continuar" + Environment.NewLine + @"-->O nome do processo não foi informado !!!", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Disabled so a second press cannot start another save while the first one is awaited.
            btSalvar.Enabled = false;
            _clsProcess.ProcName = txtName.Text.Trim();
            // Index 1 is the second item added in InitializeComponent, "OUT - Saída"; any other
            // index saves IN.
            _clsProcess.ProcInOut = cbInOut.SelectedIndex == 1 ? "OUT" : "IN";

            if (clsFunction.IsEmpty(_clsProcess.ProcID))
            {
                await _clsDataProcesses.funcInsertAsync(_clsProcess);
            }
            else
            {
                await _clsDataProcesses.funcUpdateAsync(_clsProcess);
            }

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

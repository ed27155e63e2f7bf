/*
 * Loads the stored configuration into four text boxes when the form is built, then on Save
 * validates the name and e-mail and writes all four values back. The dialog closes with OK only
 * after a successful save; Cancel leaves the stored data unchanged.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The user's name, e-mail, position and company, kept in the local configuration (the
    /// vendor's installation record takes them from there).
    /// </summary>
    public class frmGetUserData : Form
    {
        private readonly TextBox txtUserName = new TextBox { Name = "txtUserName", Location = new Point(120, 20), Size = new Size(300, 22) };
        private readonly TextBox txtUserEmail = new TextBox { Name = "txtUserEmail", Location = new Point(120, 50), Size = new Size(300, 22) };
        private readonly TextBox txtUserPosition = new TextBox { Name = "txtUserPosition", Location = new Point(120, 80), Size = new Size(300, 22) };
        private readonly TextBox txtUserCompany = new TextBox { Name = "txtUserCompany", Location = new Point(120, 110), Size = new Size(300, 22) };
        private readonly Label lbError = new Label { Name = "lbError", Location = new Point(20, 145), Size = new Size(400, 20), ForeColor = Color.Firebrick };
        private readonly Button btSave = new Button { Name = "btSave", Text = "Salvar", Location = new Point(250, 175), Size = new Size(80, 30) };
        private readonly Button btCancel = new Button { Text = "Cancelar", Location = new Point(340, 175), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };

        public frmGetUserData()
        {
            Text = "Meus Dados";
            ClientSize = new Size(440, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            // Pressing Enter runs the same validation and save as the button.
            AcceptButton = btSave;
            CancelButton = btCancel;
            string[] varCaptions = { "Nome:", "E-mail:", "Cargo:", "Empresa:" };
            for (int i = 0; i < varCaptions.Length; i++)
            {
                // The labels sit 30 pixels apart, three pixels below their text boxes at 20, 50,
                // 80 and 110.
                Controls.Add(new Label { Text = varCaptions[i], Location = new Point(20, 23 + i * 30), AutoSize = true });
            }
            Controls.AddRange(new Control[] { txtUserName, txtUserEmail, txtUserPosition, txtUserCompany, lbError, btSave, btCancel });

            // When no configuration is stored yet, the fields start empty.
            Configuration varConfig = new clsDataConfig().funcGetItemByKey() ?? new Configuration();
            txtUserName.Text = varConfig.UserName;
            txtUserEmail.Text = varConfig.UserEmail;
            txtUserPosition.Text = varConfig.UserPosition;
            txtUserCompany.Text = varConfig.UserCompany;
            // When validation fails, the message stays on the form and the dialog remains open.
            btSave.Click += (s, e) =>
            {
                if (funcSave())
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
        }

        /// <summary>Name and a valid e-mail are required; the data are then kept.</summary>
        private bool funcSave()
        {
            // Only the name and the e-mail are checked; position and company may be left empty.
            if (clsFunction.IsEmpty(txtUserName.Text.Trim()))
            {
                lbError.Text = "Informe o seu nome.";
                return false;
            }
            if (!clsFunction.funcIsValidEmail(txtUserEmail.Text.Trim()))
            {
                lbError.Text = "Informe um e-mail válido.";
                return false;
            }
            var varDataConfig = new clsDataConfig();
            // The configuration is read again here, so values stored since the form opened are
            // kept apart from the four edited here.
            Configuration varConfig = varDataConfig.funcGetItemByKey();
            varConfig.UserName = txtUserName.Text.Trim();
            varConfig.UserEmail = txtUserEmail.Text.Trim();
            varConfig.UserPosition = txtUserPosition.Text.Trim();
            varConfig.UserCompany = txtUserCompany.Text.Trim();
            // A configuration without an ID has not been stored yet, so it gets the clsFingerPrint
            // value as its key and is inserted; otherwise it is updated.
            if (clsFunction.IsEmpty(varConfig.ID))
            {
                varConfig.ID = clsFingerPrint.Value();
                varDataConfig.funcInsert(varConfig);
            }
            else varDataConfig.funcUpdate(varConfig);
            return true;
        }
    }
}

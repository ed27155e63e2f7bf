/*
 * Dialog for editing access profiles: a list on the left and, for the chosen profile, its name,
 * its users one a line and a checklist of the rights in AuthObjects. Load reads the profiles into
 * _ProfileList and the list box in the same order, so a list index picks its profile. Save and
 * delete first build the profile list as it would be after the change and pass it to
 * funcCheckChangeAsync, which refuses unless the user holds AUTH-MANAGER now and still would
 * afterwards. Only then is the store changed and the list reloaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// The access profiles (AuthProfile): a name, its users (Windows logins, one a line) and the
    /// rights it gives. While no profile exists every user holds every right; once one exists a
    /// user holds only those of his profiles, and changing the profiles needs AUTH-MANAGER. A
    /// change that would take AUTH-MANAGER from the user making it is refused.
    /// </summary>
    public class frmAuthManager : Form
    {
        public const string consAuthManager = "AUTH-MANAGER";

        /// <summary>The rights the program checks (clsScreenGeral.funcHasAccessAsync).</summary>
        public static readonly string[] AuthObjects =
        {
            "ACCESS-REPORT", "AUDIT-MANAGER", consAuthManager, "BACKUP-MANAGER", "CHANNEL-MANAGER", "CONFIG-MANAGER", "DFE-EXPORT-EXCEL",
            "DFE-EXPORT-MASS", "DFE-IMPORT-MASS", "DFE-PRINTER-MASS", "DOCNOTE-ASSIGN", "DOWN-MANAGER", "DRIVER-MANAGER", "EMAIL-EXECUTE",
            "EXTSYS-MANAGER", "FILIAL-MANAGER", "PROCESS-MANAGER", "PROCESS-STEP-MANAGER", "SERVER-MANAGER", "STATFISC-RESET",
            "STORAGE-MANAGER", "TAG-ASSIGN", "TAG-MANAGER", "TAG-SET-ITEM", "TASK-MANAGER", "TRUCK-MANAGER", "WORKFLOW-MANAGER"
        };

        private readonly clsDataAuthProfile _clsDataAuthProfile = new clsDataAuthProfile();
        /// <summary>
        /// Kept in step with lsbProfiles: item i of the list box is _ProfileList[i].
        /// </summary>
        private List<AuthProfile> _ProfileList = new List<AuthProfile>();
        /// <summary>
        /// The profile on screen; null while a new one is being typed, which makes the save an
        /// insert.
        /// </summary>
        private AuthProfile _clsAuthProfile;

        private ListBox lsbProfiles;
        private TextBox txtName, txtUsers;
        private CheckedListBox clbObjects;
        private Label lbName, lbUsers, lbObjects, lbStatus;
        private Button btNew, btSave, btDelete, btClose;

        public frmAuthManager()
        {
            InitializeComponent();
        }

        private async void frmAuthManager_Load(object sender, EventArgs e)
        {
            await funcLoadListAsync();
            funcShowProfile(null);
        }

        public async Task funcLoadListAsync()
        {
            _ProfileList = await _clsDataAuthProfile.funcGetListAsync();
            lsbProfiles.Items.Clear();
            // Items go in the same order as _ProfileList, which the selection handler relies on.
            lsbProfiles.Items.AddRange(_ProfileList.Select(r => (object)r.ProfileName).ToArray());
        }

        private void funcShowProfile(AuthProfile pclsAuthProfile)
        {
            _clsAuthProfile = pclsAuthProfile;
            txtName.Text = pclsAuthProfile?.ProfileName ?? string.Empty;
            txtUsers.Text = pclsAuthProfile == null ? string.Empty : string.Join(Environment.NewLine, clsDataAuthProfile.funcGetUserList(pclsAuthProfile));
            List<string> varObjectList = pclsAuthProfile == null ? new List<string>() : clsDataAuthProfile.funcGetObjectList(pclsAuthProfile);
            for (int i = 0; i < clbObjects.Items.Count; i++)
            {
                // Only rights shown in the checklist can be ticked; a stored entry not in
                // AuthObjects, such as one with an action, shows nowhere and is not written back
                // by a save from this form.
                clbObjects.SetItemChecked(i, varObjectList.Contains((string)clbObjects.Items[i]));
            }
            btDelete.Enabled = pclsAuthProfile != null;
        }

        private AuthProfile funcGetFormData()
        {
            // ProfileId comes from the profile on screen, null for a new one; blank user lines are
            // dropped and the ticked rights are joined with semicolons, the form funcGetObjectList
            // reads.
            return new AuthProfile
            {
                ProfileId = _clsAuthProfile?.ProfileId,
                ProfileName = txtName.Text.Trim(),
                ProfileUsers = string.Join(Environment.NewLine, txtUsers.Lines.Select(r => r.Trim()).Where(r => r.Length > 0)),
                ProfileObjects = string.Join(";", clbObjects.CheckedItems.Cast<string>())
            };
        }

        /// <summary>Saves (inserts or updates) the profile, after the checks.</summary>
        public async Task<clsReturn> funcSaveAsync(AuthProfile pclsAuthProfile)
        {
            clsReturn varclsReturn = new clsReturn();
            if (clsFunction.IsEmpty(pclsAuthProfile.ProfileName))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Informe o nome do perfil."));
                return varclsReturn;
            }
            // Names must be unique without regard to case, ignoring the profile being saved
            // itself.
            if (_ProfileList.Any(r => r.ProfileId != pclsAuthProfile.ProfileId && string.Equals(r.ProfileName, pclsAuthProfile.ProfileName, StringComparison.OrdinalIgnoreCase)))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Já existe um perfil com o nome [ " + pclsAuthProfile.ProfileName + " ]."));
                return varclsReturn;
            }
            // The stored list with this profile in place of its old version, or added if new, is
            // what the access check is run against.
            List<AuthProfile> varNewList = _ProfileList.Where(r => r.ProfileId != pclsAuthProfile.ProfileId).Concat(new[] { pclsAuthProfile }).ToList();
            if (!await funcCheckChangeAsync(varNewList, varclsReturn)) { return varclsReturn; }

            // No ID means insert, where clsDataAuthProfile assigns a new one on this same object.
            if (clsFunction.IsEmpty(pclsAuthProfile.ProfileId))
            {
                await _clsDataAuthProfile.funcInsertAsync(pclsAuthProfile);
            }
            else
            {
                await _clsDataAuthProfile.funcUpdateAsync(pclsAuthProfile);
            }
            varclsReturn.ActionDone = true;
            await funcLoadListAsync();
            return varclsReturn;
        }

        public async Task<clsReturn> funcDeleteAsync(AuthProfile pclsAuthProfile)
        {
            clsReturn varclsReturn = new clsReturn();
            if (!await funcCheckChangeAsync(_ProfileList.Where(r => r.ProfileId != pclsAuthProfile.ProfileId).ToList(), varclsReturn)) { return varclsReturn; }
            await _clsDataAuthProfile.funcDeleteAsync(pclsAuthProfile);
            varclsReturn.ActionDone = true;
            await funcLoadListAsync();
            return varclsReturn;
        }

        /// <summary>The user must hold AUTH-MANAGER now and keep it after the change.</summary>
        private async Task<bool> funcCheckChangeAsync(List<AuthProfile> pNewList, clsReturn pclsReturn)
        {
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync(consAuthManager, "EXECUTE"))
            {
                pclsReturn.AddMessage(new clsMessage("E", "9999", "O usuário [ " + Environment.UserName + " ] não tem acesso ao gerenciador de acessos (" + consAuthManager + ")."));
                return false;
            }
            // Checked on the list as it would be: deleting the last profile gives an empty list,
            // which passes because everyone then holds every right; a first profile passes only if
            // it lists the user and ticks AUTH-MANAGER.
            if (!clsDataAuthProfile.funcHasAccess(pNewList, Environment.UserName, consAuthManager, "EXECUTE"))
            {
                pclsReturn.AddMessage(new clsMessage("E", "9999", "Alteração recusada: o usuário [ " + Environment.UserName + " ] perderia o acesso ao gerenciador de acessos (" + consAuthManager + ")."));
                return false;
            }
            return true;
        }

        private void lsbProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (-1) shows an empty form, as for a new profile.
            funcShowProfile(lsbProfiles.SelectedIndex < 0 ? null : _ProfileList[lsbProfiles.SelectedIndex]);
        }

        private void btNew_Click(object sender, EventArgs e)
        {
            lsbProfiles.ClearSelected();
            funcShowProfile(null);
            // Prefilled with the current login so a new profile can pass funcCheckChangeAsync,
            // which needs the user to keep AUTH-MANAGER.
            txtUsers.Text = Environment.UserName;
            txtName.Focus();
        }

        private async void btSave_Click(object sender, EventArgs e)
        {
            AuthProfile varclsAuthProfile = funcGetFormData();
            clsReturn varclsReturn = await funcSaveAsync(varclsAuthProfile);
            lbStatus.Text = varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : "Perfil [ " + varclsAuthProfile.ProfileName + " ] salvo.";
            // The inserted profile got its ID on this object, so it can be found in the reloaded
            // list; setting SelectedIndex raises SelectedIndexChanged, which shows the stored
            // version.
            if (!varclsReturn.HasError) { lsbProfiles.SelectedIndex = _ProfileList.FindIndex(r => r.ProfileId == varclsAuthProfile.ProfileId); }
        }

        private async void btDelete_Click(object sender, EventArgs e)
        {
            // Nothing to delete while a new, unsaved profile is on screen.
            if (_clsAuthProfile == null) { return; }
            // A local copy keeps the name for the status message whatever happens to
            // _clsAuthProfile during the delete.
            AuthProfile varclsAuthProfile = _clsAuthProfile;
            clsReturn varclsReturn = await funcDeleteAsync(varclsAuthProfile);
            lbStatus.Text = varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : "Perfil [ " + varclsAuthProfile.ProfileName + " ] excluído.";
            if (!varclsReturn.HasError) { funcShowProfile(null); }
        }

        private void InitializeComponent()
        {
            this.lsbProfiles = new ListBox { Location = new Point(12, 12), Size = new Size(200, 340), IntegralHeight = false };
            this.lbName = new Label { Location = new Point(225, 12), Size = new Size(300, 18), Text = "Nome do perfil" };
            this.txtName = new TextBox { Location = new Point(225, 30), Size = new Size(330, 20) };
            this.lbUsers = new Label { Location = new Point(225, 58), Size = new Size(330, 18), Text = "Usuários do Windows (um por linha)" };
            this.txtUsers = new TextBox { Location = new Point(225, 76), Size = new Size(330, 80), Multiline = true, ScrollBars = ScrollBars.Vertical };
            this.lbObjects = new Label { Location = new Point(225, 164), Size = new Size(330, 18), Text = "Acessos" };
            this.clbObjects = new CheckedListBox { Location = new Point(225, 182), Size = new Size(330, 170), CheckOnClick = true, IntegralHeight = false };
            this.clbObjects.Items.AddRange(AuthObjects.Cast<object>().ToArray());
            this.lbStatus = new Label { Location = new Point(12, 362), Size = new Size(543, 32) };
            this.btNew = new Button { Location = new Point(225, 400), Size = new Size(75, 25), Text = "Novo" };
            this.btSave = new Button { Location = new Point(310, 400), Size = new Size(75, 25), Text = "Salvar" };
            this.btDelete = new Button { Location = new Point(395, 400), Size = new Size(75, 25), Text = "Excluir" };
            this.btClose = new Button { Location = new Point(480, 400), Size = new Size(75, 25), Text = "Fechar", DialogResult = DialogResult.Cancel };
            this.lsbProfiles.SelectedIndexChanged += lsbProfiles_SelectedIndexChanged;
            this.btNew.Click += btNew_Click;
            this.btSave.Click += btSave_Click;
            this.btDelete.Click += btDelete_Click;
            this.Controls.AddRange(new Control[] { lsbProfiles, lbName, txtName, lbUsers, txtUsers, lbObjects, clbObjects, lbStatus, btNew, btSave, btDelete, btClose });
            this.CancelButton = btClose;
            this.ClientSize = new Size(567, 437);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Gerenciador de Acessos";
            this.Load += frmAuthManager_Load;
        }
    }
}

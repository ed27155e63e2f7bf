/*
 * Shows every stored channel as one row (purpose, type, place, minutes, companies), with the row's
 * Tag holding its Channel. New, edit and the preset opened on Shown all go through funcOpenItem,
 * which shows frmChannelItem modally and then rebuilds the whole list. Deleting removes the
 * channel's company links, the channel and its task actions, then calls funcSyncInbound and
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Lists the channels with the companies each serves, and adds, edits (frmChannelItem) and
    /// deletes them. A user action ending in _OUT or _IN opens a new sender or receiver at once.
    /// </summary>
    public class frmChannelManager : Form
    {
        /// <summary>
        /// Passed through clsFunction.funcGetValue once; only its ending is tested, in
        /// frmChannelManager_Shown.
        /// </summary>
        private readonly string _UserAction;
        private ListView lvChannels;
        private Button btNew;
        private Button btEdit;
        private Button btDelete;
        private Button btClose;

        public frmChannelManager(string pUserAction = "")
        {
            _UserAction = clsFunction.funcGetValue(pUserAction);
            InitializeComponent();
        }

        private static string funcGetName(List<clsObjectType> pList, string pValue)
        {
            // Falls back to the raw value when no entry matches; e.g. a type "XYZ" missing from
            // the list shows funcGetValue("XYZ") in its cell.
            return pList.FirstOrDefault(r => r.Value == pValue)?.Name ?? clsFunction.funcGetValue(pValue);
        }

        /// <summary>
        /// Where the channel reads or writes: its folder, server or address.
        /// </summary>
        private static string funcGetPlace(Channel pclsChannel)
        {
            // Any proposal other than "SENDER" counts as reading, so the In fields are shown; e.g.
            // an FTP receiver gives user@server:port followed by Ftp_FolderIn.
            bool varIn = pclsChannel.Proposal != "SENDER";
            switch (pclsChannel.TypeInt)
            {
                case "FTP":
                    return pclsChannel.Ftp_UserId + "@" + pclsChannel.Ftp_Server + ":" + pclsChannel.Ftp_Port + " " + (varIn ? pclsChannel.Ftp_FolderIn : pclsChannel.Ftp_FolderOut);
                case "EMAIL":
                    return pclsChannel.Email_Protocol + " " + pclsChannel.Email_UserId + "@" + (varIn ? pclsChannel.Email_ServerIn : pclsChannel.Email_ServerOut);
                case "SOCKET":
                    return varIn ? pclsChannel.SockSrvIn_IPAddress + ":" + pclsChannel.SockSrvIn_Port : pclsChannel.SockSrvOut_IPAddress + ":" + pclsChannel.SockSrvOut_Port;
                case "API":
                    return varIn ? pclsChannel.HttpSrvIn_IPAddress + ":" + pclsChannel.HttpSrvIn_Port : pclsChannel.HttpSrvOut_Address;
                // Any type not matched above, including the folder type, shows the folder path.
                default:
                    return varIn ? pclsChannel.Folder_FolderIn : pclsChannel.Folder_FolderOut;
            }
        }

        private void funcLoadList()
        {
            List<clsObjectType> varProposalList = clsMonGeral.funcGetChannelProposalList();
            List<clsObjectType> varTypeList = clsMonGeral.funcGetChannelTypeList();
            lvChannels.Items.Clear();
            foreach (Channel varChannel in new clsDataChannel().funcGetList())
            {
                ListViewItem varItem = new ListViewItem(funcGetName(varProposalList, varChannel.Proposal));
                varItem.SubItems.Add(funcGetName(varTypeList, varChannel.TypeInt));
                varItem.SubItems.Add(funcGetPlace(varChannel));
                varItem.SubItems.Add(varChannel.Frequency);
                // "Todas" when ForAllCompanies converts to true; otherwise the FilialId of each
                // linked company joined with ", ", empty when there are none. This runs one query
                // per channel.
                varItem.SubItems.Add(clsFunction.funcConvStrToBool(varChannel.ForAllCompanies) ? "Todas"
                    : string.Join(", ", new clsDataChannelFilial().funcGetListByChannel(varChannel.ID).Select(r => r.FilialId)));
                // Keeps the Channel on the row so selection and delete can reach it without
                // another query.
                varItem.Tag = varChannel;
                lvChannels.Items.Add(varItem);
            }
        }

        private void funcOpenItem(Channel pclsChannel)
        {
            using (frmChannelItem varfrmChannelItem = new frmChannelItem(pclsChannel))
            {
                varfrmChannelItem.ShowDialog(this);
            }
            // Reloads whatever the dialog returned, so a save shows at once and a cancel just
            // redraws the same rows.
            funcLoadList();
        }

        private Channel funcGetSelected()
        {
            // MultiSelect is off, so there is at most one selected item; null when none.
            return lvChannels.SelectedItems.Count == 0 ? null : (Channel)lvChannels.SelectedItems[0].Tag;
        }

        private void frmChannelManager_Load(object sender, EventArgs e)
        {
            funcLoadList();
        }

        private void frmChannelManager_Shown(object sender, EventArgs e)
        {
            // Runs on Shown, after Load has filled the list, so the preset dialog opens over the
            // visible list; "_OUT" is tested before "_IN".
            if (_UserAction.EndsWith("_OUT"))
            {
                funcOpenItem(new Channel { Proposal = "SENDER" });
            }
            else if (_UserAction.EndsWith("_IN"))
            {
                funcOpenItem(new Channel { Proposal = "RECEIV" });
            }
        }

        private void btNew_Click(object sender, EventArgs e)
        {
            funcOpenItem(null);
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            Channel varChannel = funcGetSelected();
            if (varChannel != null)
            {
                // Rereads the stored channel by ID so the dialog edits current data; the row's
                // copy is used when the lookup returns null. Double-clicking the list also lands
                // here.
                funcOpenItem(new clsDataChannel().funcGetItemByKey(varChannel.ID) ?? varChannel);
            }
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            Channel varChannel = funcGetSelected();
            if (varChannel == null)
            {
                return;
            }
            // The question quotes the row's purpose (column 0) and place (column 2).
            if (MessageBox.Show(this, "Excluir o canal " + lvChannels.SelectedItems[0].Text + " - " + lvChannels.SelectedItems[0].SubItems[2].Text + " ?",
                "Fiscal.io - Confirmação de Dados", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            new clsDataChannelFilial().funcDeleteByChannel(varChannel.ID);
            new clsDataChannel().funcDelete(varChannel);
            new clsDataTaskAction().funcDeleteByChannel(varChannel.ID);
            // Runs after all three deletions, so it sees the channel already gone.
            new clsChannelManager().funcSyncInbound();
            funcLoadList();
        }

        private void InitializeComponent()
        {
            this.lvChannels = new ListView();
            this.btNew = new Button();
            this.btEdit = new Button();
            this.btDelete = new Button();
            this.btClose = new Button();
            this.SuspendLayout();

            this.lvChannels.View = View.Details;
            this.lvChannels.FullRowSelect = true;
            this.lvChannels.MultiSelect = false;
            this.lvChannels.HideSelection = false;
            this.lvChannels.Columns.Add("Finalidade", 190);
            this.lvChannels.Columns.Add("Tipo", 90);
            this.lvChannels.Columns.Add("Local", 330);
            this.lvChannels.Columns.Add("Minutos", 60);
            this.lvChannels.Columns.Add("Empresas", 180);
            this.lvChannels.Location = new Point(12, 12);
            this.lvChannels.Size = new Size(870, 320);
            this.lvChannels.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvChannels.DoubleClick += new EventHandler(this.btEdit_Click);

            this.btNew.Text = "&Novo";
            this.btNew.Size = new Size(90, 28);
            this.btNew.Location = new Point(12, 342);
            this.btNew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btNew.Click += new EventHandler(this.btNew_Click);

            this.btEdit.Text = "&Editar";
            this.btEdit.Size = new Size(90, 28);
            this.btEdit.Location = new Point(108, 342);
            this.btEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btEdit.Click += new EventHandler(this.btEdit_Click);

            this.btDelete.Text = "E&xcluir";
            this.btDelete.Size = new Size(90, 28);
            this.btDelete.Location = new Point(204, 342);
            this.btDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btDelete.Click += new EventHandler(this.btDelete_Click);

            this.btClose.Text = "&Fechar";
            this.btClose.Size = new Size(90, 28);
            this.btClose.Location = new Point(792, 342);
            this.btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btClose.DialogResult = DialogResult.Cancel;

            this.ClientSize = new Size(894, 382);
            this.Controls.Add(this.lvChannels);
            this.Controls.Add(this.btNew);
            this.Controls.Add(this.btEdit);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btClose);
            this.CancelButton = this.btClose;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Canais de integração";
            this.Load += new EventHandler(this.frmChannelManager_Load);
            this.Shown += new EventHandler(this.frmChannelManager_Shown);
            this.ResumeLayout(false);
        }
    }
}

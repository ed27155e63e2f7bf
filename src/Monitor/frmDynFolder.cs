/*
 * Splits a folder path into a base part and trailing level tags, lets the user edit both, and
 * joins them again with the separator chosen for the screen. The first constructor peels known
 * tags off the end of the given path and checks them. funcGetFolder rebuilds the path, which the
 * preview shows after every change and funcGetData returns. The second constructor loads the last
 * folder, and funcGetData saves it, under a register key named after the screen.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Builds a dynamic output folder: a base folder followed by the levels checked, each named by
    /// its tag (#CNPJ#, #EMITENTE#, #MODELO#, #ANO#, #MES#, #DIA#), which the senders fill in for
    /// each file (clsFunction.funcDynamicValue). FTP folders are joined with "/", local ones with
    /// the system's separator.
    /// </summary>
    public class frmDynFolder : Form
    {
        /// <summary>
        /// Index i of _Levels pairs with _LevelNames[i] and with row i of clbLevels, so the three
        /// must stay in the same order.
        /// </summary>
        private static readonly string[] _Levels = { "#CNPJ#", "#EMITENTE#", "#MODELO#", "#ANO#", "#MES#", "#DIA#" };
        private static readonly string[] _LevelNames = { "CNPJ da empresa", "CNPJ do emitente", "Modelo do documento", "Ano", "Mês", "Dia" };
        private readonly enExportScreen _Screen;
        private readonly string _Separator;
        /// <summary>Where the folder last used for this screen is kept, or null.</summary>
        private readonly string _LastFolderKey;
        private TextBox txFolder;
        private Button btFolder;
        private CheckedListBox clbLevels;
        private Label lbPreview;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// The levels at the end of pFolder come checked; the rest of it is the base folder.
        /// </summary>
        public frmDynFolder(string pFolder, enExportScreen pScreen)
        {
            // Must be set before InitializeComponent, which reads it to label the folder box and
            // to hide the browse button for FTP.
            _Screen = pScreen;
            _Separator = pScreen == enExportScreen.FtpOut ? "/" : Path.DirectorySeparatorChar.ToString();
            InitializeComponent();

            string varFolder = clsFunction.funcGetValue(pFolder);
            // Tags are peeled from the end one at a time: C:\Out\#CNPJ#\#ANO# checks #ANO#, then
            // #CNPJ#, and leaves C:\Out as the base; a tag in the middle stays in the base text.
            string varLevel = _Levels.FirstOrDefault(r => varFolder.EndsWith(r));
            while (varLevel != null)
            {
                clbLevels.SetItemChecked(Array.IndexOf(_Levels, varLevel), true);
                varFolder = varFolder.Substring(0, varFolder.Length - varLevel.Length).TrimEnd('/', '\\');
                varLevel = _Levels.FirstOrDefault(r => varFolder.EndsWith(r));
            }
            txFolder.Text = varFolder;
            funcShowPreview();
        }

        /// <summary>
        /// The main form's export: with pLastFolder, the dialog starts at the folder last chosen for
        /// this screen, and keeps the one chosen now for the next time.
        /// </summary>
        public frmDynFolder(bool pLastFolder, enExportScreen pScreen)
            : this(pLastFolder ? clsFunction.funcGetRegisterValue("ExportFolder" + pScreen) : string.Empty, pScreen)
        {
            // Runs after the chained constructor, so the key is still null during the initial load
            // and is set only for the later save.
            _LastFolderKey = pLastFolder ? "ExportFolder" + pScreen : null;
        }

        private string funcGetFolder()
        {
            // Checked tags always follow _Levels order, whatever order they had in the given path,
            // and an empty base is dropped; for FTP, base "/saida" with #CNPJ# and #ANO# gives
            // "/saida/#CNPJ#/#ANO#".
            return string.Join(_Separator, new[] { txFolder.Text.TrimEnd('/', '\\') }
                .Concat(clbLevels.CheckedIndices.Cast<int>().Select(r => _Levels[r])).Where(r => r.Length > 0));
        }

        public clsExportData funcGetData()
        {
            clsExportData varclsExportData = new clsExportData { DFeFolder = funcGetFolder(), Screen = _Screen };
            // The save happens here, so each call to funcGetData stores the folder for the next
            // time.
            if (_LastFolderKey != null)
            {
                clsFunction.funcSetRegisterValue(_LastFolderKey, varclsExportData.DFeFolder);
            }
            return varclsExportData;
        }

        private void funcShowPreview()
        {
            lbPreview.Text = funcGetFolder();
        }

        private void btFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog varFolderBrowser = new FolderBrowserDialog())
            {
                if (varFolderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                    // Setting Text raises TextChanged, which refreshes the preview.
                    txFolder.Text = varFolderBrowser.SelectedPath;
                }
            }
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so its preview refresh is deferred with
        /// BeginInvoke. The IsHandleCreated test skips this while the constructor checks items
        /// before the form has a handle, and the constructor then refreshes the preview itself.
        /// </summary>
        private void InitializeComponent()
        {
            Label lbFolder = new Label();
            Label lbLevels = new Label();
            this.txFolder = new TextBox();
            this.btFolder = new Button();
            this.clbLevels = new CheckedListBox();
            this.lbPreview = new Label();
            this.btOk = new Button();
            this.btCancel = new Button();
            this.SuspendLayout();

            lbFolder.Text = _Screen == enExportScreen.FtpOut ? "Pasta no servidor" : "Pasta";
            lbFolder.Location = new Point(12, 15);
            lbFolder.AutoSize = true;

            this.txFolder.Location = new Point(130, 12);
            this.txFolder.Size = new Size(330, 20);
            this.txFolder.TextChanged += (s, e) => funcShowPreview();

            this.btFolder.Text = "...";
            this.btFolder.Location = new Point(465, 11);
            this.btFolder.Size = new Size(30, 22);
            this.btFolder.Visible = _Screen != enExportScreen.FtpOut;
            this.btFolder.Click += new EventHandler(this.btFolder_Click);

            lbLevels.Text = "Subpastas";
            lbLevels.Location = new Point(12, 45);
            lbLevels.AutoSize = true;

            this.clbLevels.CheckOnClick = true;
            this.clbLevels.Location = new Point(130, 42);
            this.clbLevels.Size = new Size(330, 110);
            for (int i = 0; i < _Levels.Length; i++)
            {
                this.clbLevels.Items.Add(_Levels[i] + "  " + _LevelNames[i]);
            }
            this.clbLevels.ItemCheck += (s, e) => { if (IsHandleCreated) { BeginInvoke(new Action(funcShowPreview)); } };

            this.lbPreview.Location = new Point(130, 160);
            this.lbPreview.Size = new Size(365, 20);
            this.lbPreview.ForeColor = Color.DarkBlue;

            this.btOk.Text = "&OK";
            this.btOk.DialogResult = DialogResult.OK;
            this.btOk.Location = new Point(324, 190);
            this.btOk.Size = new Size(80, 28);

            this.btCancel.Text = "&Cancelar";
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(414, 190);
            this.btCancel.Size = new Size(80, 28);

            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(508, 230);
            this.Controls.AddRange(new Control[] { lbFolder, this.txFolder, this.btFolder, lbLevels, this.clbLevels, this.lbPreview, this.btOk, this.btCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Pasta dinâmica";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

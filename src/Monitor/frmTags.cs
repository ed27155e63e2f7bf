/*
 * A dialog, built in code, for editing the tag list. The constructor lays out the controls and
 * loads the list. Picking a row copies that tag into the name box and colour button, while New
 * clears them. Save inserts or updates depending on whether a tag was picked, and Delete asks for
 * confirmation first. Every change reloads the list, which puts the editor back into new-tag mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Lists the tags (Tag table) and adds, renames, recolours and deletes them. A new tag's code
    /// is the next number; its colour is kept as an HTML colour.
    /// </summary>
    public class frmTags : Form
    {
        /// <summary>
        /// Holds the tag being edited; null means Save will insert a new tag.
        /// </summary>
        private Tag _clsTag;
        private ListView lvTags;
        private TextBox txName;
        private Button btColor;
        private Button btNew;
        private Button btSave;
        private Button btDelete;
        private Button btClose;

        public frmTags()
        {
            InitializeComponent();
            funcLoadList();
        }

        private void funcLoadList()
        {
            lvTags.Items.Clear();
            // The tag menus read the buffered list: drop it, so they show the tags as kept here.
            new clsDataTag().funcResetBufferAsync();
            foreach (Tag varTag in new clsDataTag().funcGetList())
            {
                ListViewItem varItem = new ListViewItem(varTag.Code);
                // Without this, the item's style would override each cell's own BackColor, and the
                // colour column would not show.
                varItem.UseItemStyleForSubItems = false;
                varItem.SubItems.Add(varTag.Nome);
                // The third column holds no text; its cell is painted in the tag's colour.
                varItem.SubItems.Add(string.Empty).BackColor = funcGetColor(varTag.Color);
                varItem.Tag = varTag;
                lvTags.Items.Add(varItem);
            }
            // Ends in new-tag mode so no tag object from before the reload stays selected.
            btNew_Click(null, EventArgs.Empty);
        }

        private static Color funcGetColor(string pColor)
        {
            try
            {
                // Null or empty text gives the window colour. Unparsable text throws, and the
                // catch below returns the same colour.
                return string.IsNullOrEmpty(pColor) ? SystemColors.Window : ColorTranslator.FromHtml(pColor);
            }
            catch
            {
                return SystemColors.Window;
            }
        }

        private void lvTags_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection fires this too; returning keeps the editor as it is.
            if (lvTags.SelectedItems.Count == 0)
            {
                return;
            }
            // Each row's Tag holds its Tag object, set when the list was loaded.
            _clsTag = (Tag)lvTags.SelectedItems[0].Tag;
            txName.Text = _clsTag.Nome;
            btColor.BackColor = funcGetColor(_clsTag.Color);
        }

        private void btNew_Click(object sender, EventArgs e)
        {
            _clsTag = null;
            lvTags.SelectedItems.Clear();
            txName.Text = string.Empty;
            btColor.BackColor = SystemColors.Window;
            txName.Focus();
        }

        private void btColor_Click(object sender, EventArgs e)
        {
            // The dialog opens on the current colour, so cancelling leaves it unchanged.
            using (ColorDialog varColorDialog = new ColorDialog { Color = btColor.BackColor })
            {
                if (varColorDialog.ShowDialog(this) == DialogResult.OK)
                {
                    btColor.BackColor = varColorDialog.Color;
                }
            }
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txName.Text))
            {
                MessageBox.Show(this, "Informe o nome da etiqueta.", "Etiquetas", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            clsDataTag varclsDataTag = new clsDataTag();
            Tag varTag = _clsTag ?? new Tag();
            varTag.Nome = txName.Text.Trim();
            // Stored as HTML text, the form funcGetColor reads back.
            varTag.Color = ColorTranslator.ToHtml(btColor.BackColor);
            if (_clsTag == null)
            {
                List<Tag> varTagList = varclsDataTag.funcGetList();
                // The new code is the highest numeric code plus one, and non-numeric codes count
                // as 0. For example, codes "1", "3" and "X" give "4", and an empty table gives
                // "1".
                varTag.Code = (varTagList.Select(r => int.TryParse(r.Code, out int varCode) ? varCode : 0).DefaultIfEmpty(0).Max() + 1).ToString();
                varclsDataTag.funcInsert(varTag);
            }
            else
            {
                varclsDataTag.funcUpdate(varTag);
            }
            // Reloading shows the change and resets the editor to a new tag.
            funcLoadList();
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            if (_clsTag == null)
            {
                return;
            }
            if (MessageBox.Show(this, "Excluir a etiqueta " + _clsTag.Nome + " ?", "Etiquetas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                new clsDataTag().funcDelete(_clsTag);
                funcLoadList();
            }
        }

        /// <summary>
        /// Close carries DialogResult.Cancel and is the CancelButton, so both it and Esc close the
        /// dialog when it is shown modally.
        /// </summary>
        private void InitializeComponent()
        {
            Label lbName = new Label();
            this.lvTags = new ListView();
            this.txName = new TextBox();
            this.btColor = new Button();
            this.btNew = new Button();
            this.btSave = new Button();
            this.btDelete = new Button();
            this.btClose = new Button();
            this.SuspendLayout();

            this.lvTags.View = View.Details;
            this.lvTags.FullRowSelect = true;
            this.lvTags.MultiSelect = false;
            this.lvTags.HideSelection = false;
            this.lvTags.Columns.Add("Código", 60);
            this.lvTags.Columns.Add("Nome", 220);
            this.lvTags.Columns.Add("Cor", 60);
            this.lvTags.Location = new Point(12, 12);
            this.lvTags.Size = new Size(360, 220);
            this.lvTags.SelectedIndexChanged += new EventHandler(this.lvTags_SelectedIndexChanged);

            lbName.Text = "Nome";
            lbName.Location = new Point(12, 245);
            lbName.AutoSize = true;
            this.txName.Location = new Point(60, 242);
            this.txName.Size = new Size(220, 20);

            this.btColor.Text = "Cor...";
            this.btColor.Location = new Point(290, 240);
            this.btColor.Size = new Size(82, 24);
            this.btColor.Click += new EventHandler(this.btColor_Click);

            this.btNew.Text = "&Nova";
            this.btNew.Location = new Point(12, 278);
            this.btNew.Size = new Size(80, 28);
            this.btNew.Click += new EventHandler(this.btNew_Click);

            this.btSave.Text = "&Salvar";
            this.btSave.Location = new Point(98, 278);
            this.btSave.Size = new Size(80, 28);
            this.btSave.Click += new EventHandler(this.btSave_Click);

            this.btDelete.Text = "E&xcluir";
            this.btDelete.Location = new Point(184, 278);
            this.btDelete.Size = new Size(80, 28);
            this.btDelete.Click += new EventHandler(this.btDelete_Click);

            this.btClose.Text = "&Fechar";
            this.btClose.DialogResult = DialogResult.Cancel;
            this.btClose.Location = new Point(292, 278);
            this.btClose.Size = new Size(80, 28);

            this.CancelButton = this.btClose;
            this.ClientSize = new Size(384, 318);
            this.Controls.AddRange(new Control[] { this.lvTags, lbName, this.txName, this.btColor, this.btNew, this.btSave, this.btDelete, this.btClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Etiquetas";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

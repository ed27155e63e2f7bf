/*
 * Edits one note for a list of documents handed in by ref. The box opens with the first document's
 * note. Saving writes the trimmed text on every document, reloads them, and swaps the contents of
 * the caller's own list object before setting DialogResult to OK; cancelling leaves the list as it
 * was.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The note of the chosen documents: it opens with the first one's note, and saving writes
    /// the text on all of them and hands them back as stored.
    /// </summary>
    public class frmDocNote : Form
    {
        private readonly List<Document> _DocList;
        private readonly TextBox txtDocNote = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button btSave = new Button { Text = "Salvar", Dock = DockStyle.Right, Width = 100 };
        private readonly Button btCancel = new Button { Text = "Cancelar", Dock = DockStyle.Right, Width = 100, DialogResult = DialogResult.Cancel };

        public frmDocNote(ref List<Document> pDocList)
        {
            // Holds the caller's list object itself; saving changes its contents instead of
            // replacing the reference.
            _DocList = pDocList;
            Text = string.Format("Comentário ({0} documento(s))", pDocList.Count);
            Size = new Size(480, 260);
            StartPosition = FormStartPosition.CenterParent;
            // An empty list or a null first note both start the box empty.
            txtDocNote.Text = pDocList.Select(r => r.DocNote).FirstOrDefault() ?? string.Empty;
            Panel pnButtons = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            pnButtons.Controls.Add(btSave);
            pnButtons.Controls.Add(btCancel);
            Controls.Add(txtDocNote);
            Controls.Add(pnButtons);
            CancelButton = btCancel;
            btSave.Click += btSave_Click;
        }

        private async void btSave_Click(object sender, System.EventArgs e)
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();
            await varclsDataDoc.funcSetDocNoteAsync(_DocList, txtDocNote.Text.Trim());
            List<Document> varStoredList = await varclsDataDoc.funcGetSyncListByListAsync(_DocList);
            // Both awaits finish before the list is touched, so it is replaced only once the
            // stored copies are in hand.
            _DocList.Clear();
            _DocList.AddRange(varStoredList);
            DialogResult = DialogResult.OK;
        }
    }
}

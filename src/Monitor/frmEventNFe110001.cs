/*
 * Lists, per chosen NF-e, the company's own authorised events that event 110001 can cancel, lets
 * the user tick at most one per document and type a justification, and on confirmation turns each
 * tick into a new 110001 event. Row tags pair the document with the event to cancel, and both the
 * one-per-document rule and the confirm step read them back. The new events reach clsEventData
 * only after every check passes, at the same moment Cancel is cleared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Event 110001 (Cancelamento de Evento): the company's authorised tax-reform events on the
    /// NF-e of the event data, one of which per document is checked to be cancelled, and the
    /// justification. On confirmation one Event per checked event goes into EvtList, naming the
    /// cancelled event and its protocol in xObs; Cancel stays true unless confirmed.
    /// </summary>
    public class frmEventNFe110001 : Form
    {
        private const string consEvtType = "110001";
        private readonly clsEventData _clsEventData;
        /// <summary>
        /// Set while lvEvents_ItemChecked unchecks sibling rows, because each uncheck raises
        /// ItemChecked again.
        /// </summary>
        private bool _Checking;
        private Label lbEvent;
        private ListView lvEvents;
        private Label lbJust;
        private TextBox txJust;
        private Label lbMessage;
        private Button btConfirm;
        private Button btCancel;

        public frmEventNFe110001(clsEventData pclsEvtData)
        {
            _clsEventData = pclsEvtData;
            _clsEventData.Cancel = true;
            InitializeComponent();
            funcLoadList();
        }

        /// <summary>Each authorised event the company made on the documents and that 110001 can cancel.</summary>
        private void funcLoadList()
        {
            foreach (Document varDocument in clsEvtFormHelper.funcGetNFeList(_clsEventData))
            {
                // A null list from the data layer is treated as no events.
                List<Event> varEvents = new clsDataEvent().funcGetListByDoc(varDocument) ?? new List<Event>();
                // Keeps events of a cancelable type that were issued under the document's own
                // branch CNPJ and hold a protocol. They are sorted by type, then by sequence read
                // as a number, so 10 comes after 9.
                foreach (Event varEvent in varEvents.Where(r => clsEvtFormHelper.CancelableEvents.Contains(r.tpEvento)
                    && r.Cnpj == varDocument.Filial && !string.IsNullOrEmpty(r.Protc)).OrderBy(r => r.tpEvento).ThenBy(r => clsFunction.funcConvStrToLong(r.nSeqEvento)))
                {
                    ListViewItem varItem = new ListViewItem(clsEvtFormHelper.funcGetDocLabel(varDocument));
                    varItem.SubItems.Add(varEvent.tpEvento + " - " + clsFunction.funcGetValue(varEvent.xEvento, clsEvtFormHelper.funcGetEventDesc(varEvent.tpEvento)));
                    varItem.SubItems.Add(varEvent.nSeqEvento);
                    varItem.SubItems.Add(varEvent.Protc);
                    // Trim drops the joining space when the date or the hour is empty.
                    varItem.SubItems.Add((clsFunction.funcGetValue(varEvent.DtAut) + " " + clsFunction.funcGetValue(varEvent.HrAut)).Trim());
                    varItem.SubItems.Add(varDocument.Chave);
                    varItem.Tag = new KeyValuePair<Document, Event>(varDocument, varEvent);
                    lvEvents.Items.Add(varItem);
                }
            }
            // With no rows the message explains why there is nothing to tick, and confirming then
            // stops at the no-selection check.
            if (lvEvents.Items.Count == 0)
            {
                lbMessage.Text = "Nenhum evento autorizado da empresa, que se possa cancelar, nas NF-e escolhidas.";
            }
        }

        /// <summary>Only one event per document: checking one unchecks the others of its document.</summary>
        private void lvEvents_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Unchecks need no further work, and re-entrant calls raised by the loop below return
            // here.
            if (_Checking || !e.Item.Checked) return;
            _Checking = true;
            try
            {
                string varChave = ((KeyValuePair<Document, Event>)e.Item.Tag).Key.Chave;
                foreach (ListViewItem varItem in lvEvents.Items)
                {
                    if (varItem != e.Item && varItem.Checked && ((KeyValuePair<Document, Event>)varItem.Tag).Key.Chave == varChave) varItem.Checked = false;
                }
            }
            finally
            {
                _Checking = false;
            }
        }

        private void btConfirm_Click(object sender, EventArgs e)
        {
            List<KeyValuePair<Document, Event>> varChosen = lvEvents.Items.Cast<ListViewItem>().Where(r => r.Checked).Select(r => (KeyValuePair<Document, Event>)r.Tag).ToList();
            string varJust = txJust.Text.Trim();
            if (varChosen.Count == 0)
            {
                lbMessage.Text = "Marque o evento a cancelar.";
                return;
            }
            // Length is measured after trimming, so 20 characters of which 6 are surrounding
            // spaces count as 14 and are refused. MaxLength on the box caps typing at 255.
            if (varJust.Length < 15 || varJust.Length > 255)
            {
                lbMessage.Text = "A justificativa deve ter de 15 a 255 caracteres.";
                return;
            }

            List<Event> varEvents = new List<Event>();
            foreach (KeyValuePair<Document, Event> varPair in varChosen)
            {
                Event varCancelled = varPair.Value;
                string varObs = "tpEventoAut " + varCancelled.tpEvento + ", nProtEvento " + varCancelled.Protc;
                // An event without cOrgao is cancelled under "91".
                string varOrgao = string.IsNullOrEmpty(varCancelled.cOrgao) ? "91" : varCancelled.cOrgao;
                // The list built so far is passed along with each new event's arguments.
                varEvents.Add(clsEvtFormHelper.funcNewEvent(_clsEventData, varPair.Key, consEvtType, varOrgao, varJust, varObs, varEvents));
            }
            // Appended only here, after validation, so a refused confirmation leaves EvtList
            // untouched.
            _clsEventData.EvtList.AddRange(varEvents);
            _clsEventData.Cancel = false;
            DialogResult = DialogResult.OK;
            // Setting DialogResult closes a modal form, while a non-modal one must be closed
            // explicitly.
            if (!Modal) Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Cancel stays true from the constructor, and a modal form is closed by the button's
            // DialogResult.
            if (!Modal) Close();
        }

        private void InitializeComponent()
        {
            this.lbEvent = new Label();
            this.lvEvents = new ListView();
            this.lbJust = new Label();
            this.txJust = new TextBox();
            this.lbMessage = new Label();
            this.btConfirm = new Button();
            this.btCancel = new Button();
            this.SuspendLayout();

            this.lbEvent.Text = consEvtType + " - " + clsEvtFormHelper.funcGetEventDesc(consEvtType) + ": marque o evento a cancelar em cada NF-e.";
            this.lbEvent.Location = new Point(12, 10);
            this.lbEvent.Size = new Size(880, 20);
            this.lbEvent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.lvEvents.Name = "lvEvents";
            this.lvEvents.View = View.Details;
            this.lvEvents.CheckBoxes = true;
            this.lvEvents.FullRowSelect = true;
            this.lvEvents.Columns.Add("NF-e", 80);
            this.lvEvents.Columns.Add("Evento", 260);
            this.lvEvents.Columns.Add("Seq.", 40);
            this.lvEvents.Columns.Add("Protocolo", 120);
            this.lvEvents.Columns.Add("Autorização", 130);
            this.lvEvents.Columns.Add("Chave", 300);
            this.lvEvents.Location = new Point(12, 34);
            this.lvEvents.Size = new Size(880, 200);
            this.lvEvents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvEvents.ItemChecked += new ItemCheckedEventHandler(this.lvEvents_ItemChecked);

            this.lbJust.Text = "Justificativa (15 a 255 caracteres):";
            this.lbJust.Location = new Point(12, 242);
            this.lbJust.Size = new Size(400, 18);
            this.lbJust.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            this.txJust.Name = "txJust";
            this.txJust.Multiline = true;
            this.txJust.MaxLength = 255;
            this.txJust.Location = new Point(12, 262);
            this.txJust.Size = new Size(880, 50);
            this.txJust.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.lbMessage.Name = "lbMessage";
            this.lbMessage.ForeColor = Color.Firebrick;
            this.lbMessage.Location = new Point(12, 318);
            this.lbMessage.Size = new Size(660, 36);
            this.lbMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Text = "&Confirmar";
            this.btConfirm.Size = new Size(100, 28);
            this.btConfirm.Location = new Point(686, 322);
            this.btConfirm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btConfirm.Click += new EventHandler(this.btConfirm_Click);

            this.btCancel.Name = "btCancel";
            this.btCancel.Text = "C&ancelar";
            this.btCancel.Size = new Size(100, 28);
            this.btCancel.Location = new Point(792, 322);
            this.btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);

            this.ClientSize = new Size(904, 362);
            this.Controls.Add(this.lbEvent);
            this.Controls.Add(this.lvEvents);
            this.Controls.Add(this.lbJust);
            this.Controls.Add(this.txJust);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.btConfirm);
            this.Controls.Add(this.btCancel);
            this.CancelButton = this.btCancel;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Evento " + consEvtType + " - " + clsEvtFormHelper.funcGetEventDesc(consEvtType);
            this.ResumeLayout(false);
        }
    }
}

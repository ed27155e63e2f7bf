/*
 * Shows each event to send as a row keyed by its access key and, on confirmation, sends the events
 * in order, writing each answer into the row's status column. The events, documents and branches
 * come either from a single Filial, copied into a FilialView, or from a clsEventData whose Cancel
 * flag is set on entry and cleared only after a full send loop. For each row the click handler
 * resolves the document, the branch and the model, gets the event class from clsDocEventFactory
 * and awaits it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Lists the events to send to the SEFAZ, one row per event with its document, and sends them
    /// on confirmation through the event class of each document's model, showing each answer.
    /// </summary>
    public class frmEventConfirm : Form
    {
        private readonly List<FilialView> _FilialList;
        private readonly List<Event> _EventList;
        private readonly List<Document> _DocList;
        private readonly clsEventData _clsEventData;
        private ListView lvEvents;
        private Button btConfirm;
        private Button btClose;

        /// <summary>
        /// Copies each public property of Filial onto a new FilialView. This constructor keeps no
        /// clsEventData, so no Cancel flag is set.
        /// </summary>
        public frmEventConfirm(Filial pclsFilial, List<Event> pEventList, List<Document> pDocList)
        {
            FilialView varFilial = new FilialView();
            foreach (var varProperty in typeof(Filial).GetProperties())
            {
                varProperty.SetValue(varFilial, varProperty.GetValue(pclsFilial));
            }
            _FilialList = new List<FilialView> { varFilial };
            _EventList = pEventList;
            _DocList = pDocList;
            InitializeComponent();
            funcLoadList();
        }

        /// <summary>
        /// The events of pclsEvtData; Cancel stays true unless they are sent.
        /// </summary>
        public frmEventConfirm(clsEventData pclsEvtData)
        {
            _clsEventData = pclsEvtData;
            _clsEventData.Cancel = true;
            _FilialList = pclsEvtData.FilialList;
            _EventList = pclsEvtData.EvtList;
            _DocList = pclsEvtData.DocList;
            InitializeComponent();
            funcLoadList();
        }

        private void funcLoadList()
        {
            foreach (Event varEvent in _EventList)
            {
                ListViewItem varItem = new ListViewItem(varEvent.Chave);
                varItem.SubItems.Add(varEvent.tpEvento + " - " + varEvent.xEvento);
                varItem.SubItems.Add("Aguardando confirmação");
                varItem.Tag = varEvent;
                lvEvents.Items.Add(varItem);
            }
        }

        private async void btConfirm_Click(object sender, EventArgs e)
        {
            btConfirm.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                foreach (ListViewItem varItem in lvEvents.Items)
                {
                    Event varEvent = (Event)varItem.Tag;
                    // A missing document is allowed: the branch CNPJ then comes from the event,
                    // and the model is derived from the access key.
                    Document varDocument = _DocList.FirstOrDefault(r => r.Chave == varEvent.Chave);
                    string varCnpj = varDocument?.Filial ?? varEvent.Cnpj;
                    // Falls back to the first branch when none matches the CNPJ, so a one-branch
                    // list always yields that branch.
                    Filial varFilial = _FilialList.FirstOrDefault(r => r.CNPJ == varCnpj) ?? _FilialList.FirstOrDefault();
                    string varModel = varDocument?.Model ?? clsFunction.funcGetDFeModel(varEvent.Chave);

                    intDocEvent varclsEvent = new clsDocEventFactory().funcGetClass(varModel, varFilial, varEvent);
                    // A model without an event service marks its row and moves on, and the other
                    // rows are still sent.
                    if (varclsEvent == null)
                    {
                        varItem.SubItems[2].Text = "Modelo " + varModel + " sem serviço de eventos";
                        continue;
                    }

                    clsReturn varclsReturn = await varclsEvent.funcExecuteAsync();
                    // All answer messages go into the status column, so two messages become "N1 -
                    // M1 | N2 - M2". Red marks any error or warning and dark green a clean answer.
                    varItem.SubItems[2].Text = string.Join(" | ", varclsReturn.Messages.Select(r => r.Number + " - " + r.Message));
                    varItem.ForeColor = varclsReturn.HasError || varclsReturn.HasWarning ? Color.Red : Color.DarkGreen;
                }
                // Reached only when every row was processed without an exception, so an exception
                // leaves Cancel true.
                if (_clsEventData != null)
                {
                    _clsEventData.Cancel = false;
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void InitializeComponent()
        {
            this.lvEvents = new ListView();
            this.btConfirm = new Button();
            this.btClose = new Button();
            this.SuspendLayout();

            this.lvEvents.View = View.Details;
            this.lvEvents.FullRowSelect = true;
            this.lvEvents.Columns.Add("Chave", 300);
            this.lvEvents.Columns.Add("Evento", 200);
            this.lvEvents.Columns.Add("Situação", 360);
            this.lvEvents.Location = new Point(12, 12);
            this.lvEvents.Size = new Size(880, 300);
            this.lvEvents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.btConfirm.Text = "&Confirmar";
            this.btConfirm.Size = new Size(100, 28);
            this.btConfirm.Location = new Point(686, 322);
            this.btConfirm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btConfirm.Click += new EventHandler(this.btConfirm_Click);

            this.btClose.Text = "&Fechar";
            this.btClose.Size = new Size(100, 28);
            this.btClose.Location = new Point(792, 322);
            this.btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btClose.DialogResult = DialogResult.Cancel;

            this.ClientSize = new Size(904, 362);
            this.Controls.Add(this.lvEvents);
            this.Controls.Add(this.btConfirm);
            this.Controls.Add(this.btClose);
            this.CancelButton = this.btClose;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Eventos para a SEFAZ";
            this.ResumeLayout(false);
        }
    }
}

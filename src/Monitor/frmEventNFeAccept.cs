/*
 * Lists every NF-e among the chosen documents, all ticked at first, and asks whether the company
 * accepts. On confirmation each ticked NF-e becomes one new event, with the code taken from
 * TypeList. The answer is written as indAceitacao text in xObs and shared by all the new events.
 * Nothing reaches EvtList, and Cancel stays true, until the event code, the ticks and the answer
 * all pass their checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Events 212110, 212120 (manifestation on a request to transfer IBS or CBS credit in a
    /// succession) and 211128 (acceptance of a debit by a credit note): the NF-e of the event
    /// data, each checked to take part, and whether the company accepts. The event code comes
    /// from TypeList (the NF-e entry, else the first). On confirmation one Event per checked NF-e
    /// goes into EvtList, the answer written in xObs; Cancel stays true unless confirmed.
    /// </summary>
    public class frmEventNFeAccept : Form
    {
        private readonly clsEventData _clsEventData;
        private readonly string _EvtType;
        private Label lbEvent;
        private ListView lvDocs;
        private RadioButton rbAccept;
        private RadioButton rbRefuse;
        private Label lbMessage;
        private Button btConfirm;
        private Button btCancel;

        public frmEventNFeAccept(clsEventData pclsEvtData)
        {
            _clsEventData = pclsEvtData;
            _clsEventData.Cancel = true;
            // Must run before InitializeComponent, which puts _EvtType into the header and the
            // title. An empty TypeList leaves it null.
            _EvtType = pclsEvtData.TypeList.TryGetValue("NFe", out string varType) ? varType : pclsEvtData.TypeList.Values.FirstOrDefault();
            InitializeComponent();
            funcLoadList();
        }

        private void funcLoadList()
        {
            foreach (Document varDocument in clsEvtFormHelper.funcGetNFeList(_clsEventData))
            {
                ListViewItem varItem = new ListViewItem(clsEvtFormHelper.funcGetDocLabel(varDocument));
                varItem.SubItems.Add(clsFunction.funcGetValue(varDocument.EmitID) + " - " + clsFunction.funcGetValue(varDocument.EmitNome));
                varItem.SubItems.Add(clsFunction.funcGetValue(varDocument.DtEmi));
                varItem.SubItems.Add(clsFunction.funcGetValue(varDocument.Valor));
                varItem.SubItems.Add(clsFunction.funcGetValue(varDocument.Protc));
                varItem.SubItems.Add(varDocument.Chave);
                varItem.Tag = varDocument;
                // Rows start ticked, so confirming without changes sends the event for every NF-e
                // listed.
                varItem.Checked = true;
                lvDocs.Items.Add(varItem);
            }
            // A missing event code is reported ahead of an empty list, because it blocks
            // confirmation anyway.
            if (string.IsNullOrEmpty(_EvtType))
            {
                lbMessage.Text = "Código do evento não informado.";
            }
            else if (lvDocs.Items.Count == 0)
            {
                lbMessage.Text = "Nenhuma NF-e entre os documentos escolhidos.";
            }
        }

        private void btConfirm_Click(object sender, EventArgs e)
        {
            List<Document> varDocs = lvDocs.Items.Cast<ListViewItem>().Where(r => r.Checked).Select(r => (Document)r.Tag).ToList();
            if (string.IsNullOrEmpty(_EvtType))
            {
                lbMessage.Text = "Código do evento não informado.";
                return;
            }
            if (varDocs.Count == 0)
            {
                lbMessage.Text = "Marque ao menos uma NF-e.";
                return;
            }
            // Neither radio button starts checked, so the user must choose explicitly.
            if (!rbAccept.Checked && !rbRefuse.Checked)
            {
                lbMessage.Text = "Escolha se aceita ou não.";
                return;
            }

            // One xObs text serves all events: indAceitacao 1 when accepted, 0 otherwise.
            string varObs = rbAccept.Checked ? "indAceitacao 1 (aceito)" : "indAceitacao 0 (não aceito)";
            List<Event> varEvents = new List<Event>();
            foreach (Document varDocument in varDocs)
            {
                // Every event here uses cOrgao "91" and carries no justification.
                varEvents.Add(clsEvtFormHelper.funcNewEvent(_clsEventData, varDocument, _EvtType, "91", null, varObs, varEvents));
            }
            // Added only after all checks pass, together with clearing Cancel.
            _clsEventData.EvtList.AddRange(varEvents);
            _clsEventData.Cancel = false;
            DialogResult = DialogResult.OK;
            // A modal form closes when DialogResult is set, so only a non-modal one needs Close.
            if (!Modal) Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            if (!Modal) Close();
        }

        private void InitializeComponent()
        {
            this.lbEvent = new Label();
            this.lvDocs = new ListView();
            this.rbAccept = new RadioButton();
            this.rbRefuse = new RadioButton();
            this.lbMessage = new Label();
            this.btConfirm = new Button();
            this.btCancel = new Button();
            this.SuspendLayout();

            this.lbEvent.Text = _EvtType + " - " + clsEvtFormHelper.funcGetEventDesc(_EvtType);
            this.lbEvent.Location = new Point(12, 10);
            this.lbEvent.Size = new Size(880, 20);
            this.lbEvent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.lvDocs.Name = "lvDocs";
            this.lvDocs.View = View.Details;
            this.lvDocs.CheckBoxes = true;
            this.lvDocs.FullRowSelect = true;
            this.lvDocs.Columns.Add("NF-e", 80);
            this.lvDocs.Columns.Add("Emitente", 260);
            this.lvDocs.Columns.Add("Emissão", 90);
            this.lvDocs.Columns.Add("Valor", 80);
            this.lvDocs.Columns.Add("Protocolo", 120);
            this.lvDocs.Columns.Add("Chave", 300);
            this.lvDocs.Location = new Point(12, 34);
            this.lvDocs.Size = new Size(880, 240);
            this.lvDocs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            this.rbAccept.Name = "rbAccept";
            this.rbAccept.Text = "Aceito (indAceitacao 1)";
            this.rbAccept.Location = new Point(12, 282);
            this.rbAccept.Size = new Size(220, 24);
            this.rbAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            this.rbRefuse.Name = "rbRefuse";
            this.rbRefuse.Text = "Não aceito (indAceitacao 0)";
            this.rbRefuse.Location = new Point(240, 282);
            this.rbRefuse.Size = new Size(240, 24);
            this.rbRefuse.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            this.lbMessage.Name = "lbMessage";
            this.lbMessage.ForeColor = Color.Firebrick;
            this.lbMessage.Location = new Point(12, 314);
            this.lbMessage.Size = new Size(660, 40);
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
            this.Controls.Add(this.lvDocs);
            this.Controls.Add(this.rbAccept);
            this.Controls.Add(this.rbRefuse);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.btConfirm);
            this.Controls.Add(this.btCancel);
            this.CancelButton = this.btCancel;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Evento " + _EvtType + " - " + clsEvtFormHelper.funcGetEventDesc(_EvtType);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows a one-line "invoices issued" banner whose saved state is keyed by a banner id made from a
 * fixed prefix plus the start and end day counts. Load saves the current time as the last-show
 * value. An hourly timer saves it again and closes the form. The close button saves the invoice
 * list and a next-show time one day ahead before closing. The view button sets the Tag status
 * action and raises EventOpenNewTab.
 */
using data.fiscal.io;
using srv.fiscal.io;
using System;
using System.Windows.Forms;

namespace Monitor
{
    public partial class frmPanelInvoiceIssued : Form, intOpenNewTab
    {
        #region Member Variables

        private Timer _timer;
        private clsInvoiceAlertService _clsInvoiceAlertService;
        private int _StartDays = 0;
        private int _EndDays = 0;

        #endregion

        #region Event Handler Declaration

        public event EventHandler EventOpenNewTab;

        #endregion

        #region Attributes

        private clsDataParameter _clsDataParam = new clsDataParameter();


        #endregion

        #region Constructor

        private string funcGetBannerId()
        {
            // For example, with days 3 and 7 the id is "INVOICEALERTISSUED-3-7", so each day range
            // keeps its own last-show and next-show parameters.
            return $"{_BannerIdent}-{_StartDays}-{_EndDays}";
        }

        string _BannerIdent = "INVOICEALERTISSUED";

        public frmPanelInvoiceIssued(int pStartDays, int pEndDays, Configuration pclsConfig)
        {
            InitializeComponent();
            _StartDays = pStartDays;
            _EndDays = pEndDays;

            // Built from the passed configuration. It is used only by funcSetNextScreenShowAsync
            // when the banner is closed.
            _clsInvoiceAlertService = new clsInvoiceAlertService(pclsConfig);

            _timer = new Timer();
            _timer.Tick += async (b, c) =>
            {
                // salva a última vez que o banner foi visto, fecha o formulario, cancela o timer
                var lclDataAtual = DateTime.Now.ToString(format: "yyyy-MM-ddTHH:mm:sszzz");
                // Uses the same key and format as the Load handler, so a banner that closes itself
                // after the hour still records when it was last on screen.
                await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyLastShowParamKey(funcGetBannerId()), paramValue: lclDataAtual);
                this.Close();
                _timer.Stop();
                _timer.Enabled = false;
            };
            // 60 minutes is 3,600,000 ms, well within int range, so the timer fires once an hour
            // after the form is created.
            _timer.Interval = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
            _timer.Start();

        }

        #endregion


        // desativa o timer
        private void frmPanelInvoiceIssued_Leave(object sender, EventArgs e)
        {
            if (_timer == null)
            {
                return;
            }
            // Once focus leaves the form, the hourly tick can no longer close it or rewrite the
            // last-show time.
            _timer.Stop();
            _timer.Enabled = false;
            _timer.Dispose();
        }

        // abrir aba gerenciador de notas
        #region Button Events

        private void btnViewInvoices_Click(object sender, EventArgs e)
        {
            var lclStatus = (clsTaskStatus)Tag;
            if (lclStatus == null) lclStatus = new clsTaskStatus();

            // Set before the event is raised, so a handler reading Tag sees the action.
            lclStatus.FormAction = "OPEN_TABINVOICE";

            EventOpenNewTab(this, EventArgs.Empty);
        }
        #endregion

        // atualiza metadata do banner de última vez em que foi visto
        private async void frmPanelInvoiceIssued_Load(object sender, EventArgs e)
        {
            var lclDataAtual = DateTime.Now.ToString(format: "yyyy-MM-ddTHH:mm:sszzz");
            await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyLastShowParamKey(funcGetBannerId()), paramValue: lclDataAtual);
        }

        private async void btClose_Click(object sender, EventArgs e)
        {
            // Awaited first so both parameter writes finish before the Tag status changes and the
            // form closes.
            await funcSetNextScreenShowAsync();
            var lclStatus = (clsTaskStatus)Tag;
            if (lclStatus == null) lclStatus = new clsTaskStatus();
            lclStatus.FormAction = "FORM_CLOSE";
            Close();
        }
        private async System.Threading.Tasks.Task<bool> funcSetNextScreenShowAsync()
        {
            // The list returned for this prefix and day range is inserted again under the full
            // banner id.
            var lclJaExistentes = await _clsInvoiceAlertService.funcGetInvListBetweenDaysAsync(_BannerIdent, pStartDays: _StartDays, pEndDays: _EndDays, funcGetBannerId());
            await _clsInvoiceAlertService.funcInsertAsync(lclJaExistentes, funcGetBannerId());

            // One day ahead of local time. The "zzz" part of the format adds the local UTC offset,
            // for example +02:00.
            var lcl24hHoursFromNow = DateTime.Now.AddDays(1);
            var lclData24HFromNow = lcl24hHoursFromNow.ToString("yyyy-MM-ddTHH:mm:sszzz");
            await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyNextShowParamKey(funcGetBannerId()), paramValue: lclData24HFromNow);
            return true;
        }
    }
}

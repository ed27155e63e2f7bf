/*
 * Shows a one-line "overdue invoices" banner, keyed by a banner id made from a fixed prefix plus
 * the start and end day counts. Load saves the current time as the last-show value. An hourly
 * timer saves it again and closes the form. The close button saves only a next-show time one day
 * ahead, then sets the Tag status action and closes. The view button sets the action and raises
 * EventOpenNewTab.
 */
using data.fiscal.io;
using manager.fiscal.io;
using System;
using System.Windows.Forms;

namespace Monitor
{
    public partial class frmPanelInvoiceOverdue : Form, intOpenNewTab
    {
        #region Member Variables

        private Timer _timer;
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
            // For example, with days 0 and 5 the id is "INVOICEALERTOVERDUE-0-5". Its prefix
            // differs from the issued banner, so the two keep separate stored times.
            return $"{_BannerIdent}-{_StartDays}-{_EndDays}";
        }

        string _BannerIdent = "INVOICEALERTOVERDUE";

        public frmPanelInvoiceOverdue(int pStartDays, int pEndDays)
        {
            InitializeComponent();

            _StartDays = pStartDays;
            _EndDays = pEndDays;

            _timer = new Timer();
            _timer.Tick += async (b, c) =>
            {
                // salva a última vez que o banner foi visto, fecha o formulario, cancela o timer
                var lclDataAtual = DateTime.Now.ToString(format: "yyyy-MM-ddTHH:mm:sszzz");
                // Uses the same key as the Load handler, so closing itself after the hour still
                // updates the last-show time.
                await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyLastShowParamKey(funcGetBannerId()), paramValue: lclDataAtual);
                this.Close();
                _timer.Stop();
                _timer.Enabled = false;
            };
            // 60 minutes is 3,600,000 ms, which fits in the int Interval.
            _timer.Interval = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
            _timer.Start();
        }

        #endregion


        // desativa o timer
        private void frmPanelInvoiceOverdue_Leave(object sender, EventArgs e)
        {
            if (_timer == null)
            {
                return;
            }
            // Stopping here keeps the hourly tick from closing the form or writing the last-show
            // time after focus has left.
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

            // Set before raising the event, so a handler reading Tag sees the action.
            lclStatus.FormAction = "OPEN_TABINVOICE";

            EventOpenNewTab(this, EventArgs.Empty);
        }
        #endregion

        // atualiza metadata do banner de última vez em que foi visto
        private async void frmPanelInvoiceOverdue_Load(object sender, EventArgs e)
        {
            var lclDataAtual = DateTime.Now.ToString(format: "yyyy-MM-ddTHH:mm:sszzz");
            await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyLastShowParamKey(funcGetBannerId()), paramValue: lclDataAtual);
        }

        private async void btClose_Click(object sender, EventArgs e)
        {
            // The next-show time is written before the form closes.
            await funcSetNextScreenShowAsync();
            var lclStatus = (clsTaskStatus)Tag;
            if (lclStatus == null) lclStatus = new clsTaskStatus();
            lclStatus.FormAction = "FORM_CLOSE";
            Close();
        }

        private async System.Threading.Tasks.Task<bool> funcSetNextScreenShowAsync()
        {
            // Unlike the issued banner, no invoice list is stored. Only the next-show time is
            // saved, one day from local now with its UTC offset appended by "zzz".
            var lcl24hHoursFromNow = DateTime.Now.AddDays(1);
            var lclData24HFromNow = lcl24hHoursFromNow.ToString("yyyy-MM-ddTHH:mm:sszzz");
            await _clsDataParam.funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyNextShowParamKey(funcGetBannerId()), paramValue: lclData24HFromNow);
            return true;
        }
    }
}

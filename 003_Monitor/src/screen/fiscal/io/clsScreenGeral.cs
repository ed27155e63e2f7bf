using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace screen.fiscal.io
{
    /// <summary>
    /// What the screens share. The main form registers here how a permanent marketing pop-up is
    /// shown and how a banner's monitor command is run, so that screens which don't know the main
    /// form can ask for either.
    /// </summary>
    public static class clsScreenGeral
    {
        public delegate Task MktBannerPopupShowHandler(Form pOwner, string pBannerId);
        public delegate Task MktBannerMonitorCommandHandler(Form pOwner, string pCommand);

        private static MktBannerPopupShowHandler _MktBannerPopupShowHandler;
        private static MktBannerMonitorCommandHandler _MktBannerMonitorCommandHandler;

        public static void funcSetMktBannerPopupShowHandler(MktBannerPopupShowHandler pHandler)
        {
            _MktBannerPopupShowHandler = pHandler;
        }

        public static void funcSetMktBannerMonitorCommandHandler(MktBannerMonitorCommandHandler pHandler)
        {
            _MktBannerMonitorCommandHandler = pHandler;
        }

        /// <summary>Shows the banner's pop-up through the registered handler; nothing happens before one is registered.</summary>
        public static async Task funcShowMktBannerPopupAsync(Form pOwner, string pBannerId)
        {
            MktBannerPopupShowHandler varHandler = _MktBannerPopupShowHandler;
            if (varHandler != null)
            {
                await varHandler(pOwner, pBannerId);
            }
        }

        /// <summary>Runs a banner's monitor command (e.g. "OPEN_TABINVOICE") through the registered handler.</summary>
        public static async Task funcRunMktBannerMonitorCommandAsync(Form pOwner, string pCommand)
        {
            MktBannerMonitorCommandHandler varHandler = _MktBannerMonitorCommandHandler;
            if (varHandler != null)
            {
                await varHandler(pOwner, pCommand);
            }
        }
            /// <summary>
        /// Whether the user may use an object of the program (e.g. "TAG-ASSIGN") for an activity
        /// ("ASSIGN", "VIEW", ...) on a scope (a company's CNPJ, tags, a tab name). No access
        /// profile is kept in this database, so every user holds every right: the program's
        /// default with no profile set.
        /// </summary>
        public static Task<bool> funcHasAccessAsync(string pAuthObject, string pPeriod, object pScope, bool pAutoFocus = false)
        {
            return Task.FromResult(!string.IsNullOrEmpty(pAuthObject));
        }

        public static Task<bool> funcHasAccessAsync(string pAuthObject, string pPeriod, bool pAutoFocus = false)
        {
            return funcHasAccessAsync(pAuthObject, pPeriod, null, pAutoFocus);
        }

        public static Task<bool> funcHasAccessAsync(string pAuthObject, bool pAutoFocus = false)
        {
            return funcHasAccessAsync(pAuthObject, string.Empty, null, pAutoFocus);
        }

        /// <summary>Shows the result's first error (or, with pIsError false, its first message); nothing when it has none.</summary>
        public static void funcShowUserMessage(IWin32Window pOwner, clsReturn pclsReturn, bool pIsError = true)
        {
            if (pclsReturn == null) { return; }
            string varText = pIsError ? pclsReturn.FirstErrorMessage() : pclsReturn.FirstMessage();
            if (string.IsNullOrEmpty(varText)) { return; }
            MessageBox.Show(pOwner, varText, pIsError ? "Erro" : "Atenção", MessageBoxButtons.OK, pIsError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        /// <summary>Puts the text on the clipboard; false when there is none.</summary>
        public static Task<bool> funcCopyDocKeyAsync(string pValue, string pFieldName)
        {
            if (string.IsNullOrEmpty(pValue)) { return Task.FromResult(false); }
            Clipboard.SetText(pValue);
            return Task.FromResult(true);
        }

        /// <summary>The documents' access keys, one a line, on the clipboard.</summary>
        public static Task<bool> funcCopyDocKeyAsync(List<Document> pDocList)
        {
            return funcCopyDocKeyAsync(string.Join(Environment.NewLine, pDocList.Select(r => r.Chave).Distinct()), "Chave");
        }

        /// <summary>
        /// Writes the list's columns and rows, as shown, to a CSV file that Excel opens (";"
        /// between fields, UTF-8). With no file name it asks where; a cancelled question writes
        /// nothing. The progress goes from 0 to 100.
        /// </summary>
        public static async Task<clsReturn> funcExportToCsvAsync(ListView pListView, Action<decimal> onProgressChange, string pFileName = null)
        {
            clsReturn varclsReturn = new clsReturn();
            if (string.IsNullOrEmpty(pFileName))
            {
                using (SaveFileDialog varDialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "documentos.csv" })
                {
                    if (varDialog.ShowDialog(pListView.FindForm()) != DialogResult.OK) { return varclsReturn; }
                    pFileName = varDialog.FileName;
                }
            }
            List<string[]> varRowList = new List<string[]> { pListView.Columns.Cast<ColumnHeader>().Select(r => r.Text).ToArray() };
            varRowList.AddRange(pListView.Items.Cast<ListViewItem>().Select(r => r.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray()));
            try
            {
                using (StreamWriter varWriter = new StreamWriter(pFileName, false, new UTF8Encoding(true)))
                {
                    for (int i = 0; i < varRowList.Count; i++)
                    {
                        await varWriter.WriteLineAsync(string.Join(";", varRowList[i].Select(r => "\"" + (r ?? string.Empty).Replace("\"", "\"\"") + "\"")));
                        onProgressChange?.Invoke(Math.Round(100m * (i + 1) / varRowList.Count, 2));
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Sends the user's wish to talk to sales about the feature to the vendor, as a lead; the
        /// button waits meanwhile and stays off once the lead is taken.
        /// </summary>
        public static async Task<bool> funcSalesContactAsync(Form pOwner, Button pButton, string pFeatExtId)
        {
            pButton.Enabled = false;
            clsReturn varReturn = await new srv.fiscal.io.clsMktBannerService().funcRegisterLeadAsync(string.Empty, pFeatExtId, pOwner.Text, "Contato com vendas");
            bool varDone = !varReturn.HasError && !varReturn.HasWarning;
            pButton.Enabled = !varDone;
            MessageBox.Show(pOwner, varDone ? "Recebemos seu pedido. Nossa equipe entrará em contato." : "Não foi possível enviar seu pedido agora. Tente novamente mais tarde.", "Fiscal.io Monitor", MessageBoxButtons.OK, varDone ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            return varDone;
        }
    }
}

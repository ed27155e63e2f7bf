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
        /// ("ASSIGN", "VIEW", ...) on a scope (a company's CNPJ, tags, a tab name). The rights are
        /// those of this Windows user's access profiles (frmAuthManager); with no profile set,
        /// every user holds every right. With pAutoFocus a refusal is told to the user.
        /// </summary>
        public static async Task<bool> funcHasAccessAsync(string pAuthObject, string pPeriod, object pScope, bool pAutoFocus = false)
        {
            if (string.IsNullOrEmpty(pAuthObject)) { return false; }
            bool varHasAccess = await new data.fiscal.io.clsDataAuthProfile().funcHasAccessAsync(Environment.UserName, pAuthObject, pPeriod);
            if (!varHasAccess && pAutoFocus)
            {
                MessageBox.Show("O usuário [ " + Environment.UserName + " ] não tem acesso a [ " + pAuthObject + " ]. Peça a liberação no gerenciador de acessos.", "Acesso negado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return varHasAccess;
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
        public static Task<clsReturn> funcExportToCsvAsync(ListView pListView, Action<decimal> onProgressChange, string pFileName = null)
        {
            List<string[]> varRowList = new List<string[]> { pListView.Columns.Cast<ColumnHeader>().Select(r => r.Text).ToArray() };
            varRowList.AddRange(pListView.Items.Cast<ListViewItem>().Select(r => r.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray()));
            return funcWriteCsvAsync(pListView, varRowList, onProgressChange, pFileName);
        }

        /// <summary>The rows of the object list as its visible columns show them, to a CSV file (see funcExportToCsvAsync).</summary>
        public static Task<clsReturn> funcExportDocToExcelAsync<T>(BrightIdeasSoftware.ObjectListView pListView, Action<decimal> onProgressChange, string pFileName = null)
        {
            List<BrightIdeasSoftware.OLVColumn> varColumnList = pListView.Columns.OfType<BrightIdeasSoftware.OLVColumn>().OrderBy(r => r.DisplayIndex).ToList();
            List<string[]> varRowList = new List<string[]> { varColumnList.Select(r => r.Text).ToArray() };
            varRowList.AddRange(pListView.FilteredObjects.OfType<T>().Select(o => varColumnList.Select(c => c.GetStringValue(o)).ToArray()));
            return funcWriteCsvAsync(pListView, varRowList, onProgressChange, pFileName);
        }

        /// <summary>
        /// The tree's rows down to pLevel levels (1 the roots alone), each row's first column
        /// indented by its level, to a CSV file (see funcExportToCsvAsync).
        /// </summary>
        public static Task<clsReturn> funcExportDocTreeToExcelAsync<T>(BrightIdeasSoftware.TreeListView pTreeView, int pLevel, string pFileName = null)
        {
            List<BrightIdeasSoftware.OLVColumn> varColumnList = pTreeView.Columns.OfType<BrightIdeasSoftware.OLVColumn>().OrderBy(r => r.DisplayIndex).ToList();
            List<string[]> varRowList = new List<string[]> { varColumnList.Select(r => r.Text).ToArray() };
            void funcAdd(object pModel, int pDepth)
            {
                if (!(pModel is T) || pDepth >= pLevel) { return; }
                varRowList.Add(varColumnList.Select((c, i) => (i == 0 ? new string(' ', pDepth * 2) : string.Empty) + c.GetStringValue(pModel)).ToArray());
                if (pTreeView.CanExpandGetter == null || pTreeView.ChildrenGetter == null || !pTreeView.CanExpandGetter(pModel)) { return; }
                foreach (object varChild in pTreeView.ChildrenGetter(pModel) ?? new object[0])
                {
                    funcAdd(varChild, pDepth + 1);
                }
            }
            foreach (object varRoot in pTreeView.Roots)
            {
                funcAdd(varRoot, 0);
            }
            return funcWriteCsvAsync(pTreeView, varRowList, null, pFileName);
        }

        private static async Task<clsReturn> funcWriteCsvAsync(Control pOwner, List<string[]> pRowList, Action<decimal> onProgressChange, string pFileName)
        {
            clsReturn varclsReturn = new clsReturn();
            if (string.IsNullOrEmpty(pFileName))
            {
                using (SaveFileDialog varDialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "documentos.csv" })
                {
                    if (varDialog.ShowDialog(pOwner.FindForm()) != DialogResult.OK) { return varclsReturn; }
                    pFileName = varDialog.FileName;
                }
            }
            try
            {
                using (StreamWriter varWriter = new StreamWriter(pFileName, false, new UTF8Encoding(true)))
                {
                    for (int i = 0; i < pRowList.Count; i++)
                    {
                        await varWriter.WriteLineAsync(string.Join(";", pRowList[i].Select(r => "\"" + (r ?? string.Empty).Replace("\"", "\"\"") + "\"")));
                        onProgressChange?.Invoke(Math.Round(100m * (i + 1) / pRowList.Count, 2));
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>The name a column's settings are kept under: its own name, else its aspect.</summary>
        public static string funcGetColumnName(BrightIdeasSoftware.OLVColumn pColumn)
        {
            return pColumn == null ? string.Empty : clsFunction.funcGetValue(pColumn.Name, clsFunction.funcGetValue(pColumn.AspectName));
        }

        /// <summary>
        /// Gives the list's columns the width, visibility and place the user left them with: the
        /// registry settings "form-list-column-Width", "-Hidden" ("X") and "-Order".
        /// </summary>
        public static void funcSetColumnsObjectListView(Form pForm, BrightIdeasSoftware.ObjectListView pListView)
        {
            Dictionary<BrightIdeasSoftware.OLVColumn, int> varOrderList = new Dictionary<BrightIdeasSoftware.OLVColumn, int>();
            foreach (BrightIdeasSoftware.OLVColumn varColumn in pListView.AllColumns)
            {
                string varName = funcGetColumnName(varColumn);
                if (clsFunction.IsEmpty(varName)) { continue; }
                string varKey = pForm.Name + "-" + pListView.Name + "-" + varName;
                int varWidth = clsFunction.funcConvStrToInt(clsFunction.funcGetRegisterValue(varKey + "-Width"));
                if (varWidth > 0) { varColumn.Width = varWidth; }
                varColumn.IsVisible = !clsFunction.funcConvStrToBool(clsFunction.funcGetRegisterValue(varKey + "-Hidden"));
                string varOrder = clsFunction.funcGetRegisterValue(varKey + "-Order");
                if (!clsFunction.IsEmpty(varOrder)) { varOrderList[varColumn] = clsFunction.funcConvStrToInt(varOrder); }
            }
            pListView.RebuildColumns();
            foreach (KeyValuePair<BrightIdeasSoftware.OLVColumn, int> varOrder in varOrderList.OrderBy(r => r.Value))
            {
                if (varOrder.Key.IsVisible) { varOrder.Key.DisplayIndex = Math.Min(Math.Max(varOrder.Value, 0), pListView.Columns.Count - 1); }
            }
        }

        /// <summary>
        /// Sorts the list by the column, grouped by it; with no column, by the default column and
        /// order, ungrouped. The list is built again so it is never left blank.
        /// </summary>
        public static T funcSetLsvSortGroup<T>(Form pForm, T pListView, BrightIdeasSoftware.OLVColumn pColumn, SortOrder pOrder, BrightIdeasSoftware.OLVColumn pDefaultColumn, SortOrder pDefaultOrder) where T : BrightIdeasSoftware.ObjectListView
        {
            pListView.ShowGroups = pColumn != null;
            pListView.Sort(pColumn ?? pDefaultColumn, pColumn == null ? pDefaultOrder : pOrder);
            pListView.BuildGroups();
            return pListView;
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

        /// <summary>Whether a dialog is open, so nothing else should pop up now.</summary>
        public static bool funcHasFormOpenAsModal()
        {
            return Application.OpenForms.Cast<Form>().Any(r => r.Modal && r.Visible);
        }

        /// <summary>
        /// Moves the borderless form whose handle is given with the mouse while the left button
        /// stays down, as a drag of its title bar (Windows' caption drag, done in plain WinForms).
        /// </summary>
        public static void funcFormMouseMove(IntPtr pHandle)
        {
            Form varForm = Control.FromHandle(pHandle) as Form;
            if (varForm == null) { return; }
            System.Drawing.Point varMouseStart = Cursor.Position;
            System.Drawing.Point varFormStart = varForm.Location;
            while (Control.MouseButtons == MouseButtons.Left && !varForm.IsDisposed)
            {
                varForm.Location = new System.Drawing.Point(varFormStart.X + Cursor.Position.X - varMouseStart.X, varFormStart.Y + Cursor.Position.Y - varMouseStart.Y);
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Whether the plan holds the NFS-e documents (the scan of incoming NFS-e).</summary>
        public static async Task<bool> funcHasNFSeNacionalFeatureAsync()
        {
            return !clsFunction.Contains(await new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consFeatScanDocNFSeIn), "LOCK");
        }

        /// <summary>Whether the plan holds the connection to the fiscal posting systems, whose fields the screens then show.</summary>
        public static async Task<bool> funcMustShowRegFieldsAsync()
        {
            return !clsFunction.Contains(await new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consFeatFiscalConnect), "LOCK");
        }

        /// <summary>
        /// For the administrator: each column's tool tip names the row type's field it shows, or
        /// says the type has no such field.
        /// </summary>
        public static void funcCheckListViewDdic(Type pRowType, BrightIdeasSoftware.ObjectListView pListView)
        {
            foreach (BrightIdeasSoftware.OLVColumn varColumn in pListView.AllColumns.Where(r => !string.IsNullOrEmpty(r.AspectName)))
            {
                bool varExists = pRowType.GetProperty(varColumn.AspectName.Split('.')[0]) != null;
                varColumn.ToolTipText = (varExists ? "Campo " : "Campo inexistente em " + pRowType.Name + ": ") + varColumn.AspectName;
            }
        }

        /// <summary>Whether the plan holds the LPCO control of the exports.</summary>
        public static async Task<bool> funcHasLpcoControlFeatureAsync()
        {
            return !clsFunction.Contains(await new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consReportExpLpcoControl), "LOCK");
        }

        // The report lists' image list: 0 XML held, 2 summary only, 3 authorised, 4 cancelled,
        // 7 to 10 the manifestations (acknowledged, confirmed, not carried out, unknown).
        private static readonly Dictionary<string, int> _ManifIcon = new Dictionary<string, int> { { "210210", 7 }, { "210200", 8 }, { "210240", 9 }, { "210220", 10 }, { "610110", 9 } };

        /// <summary>
        /// The XML icon of a document: held or summary only. The NFS-e, which the plan may lock
        /// (pHasNFSeFeat), are not among the models the documents table holds.
        /// </summary>
        public static int funcGetDocXmlIcon(Document pDocument, bool pHasNFSeFeat)
        {
            return clsFunction.IsEmpty(pDocument.HasXml) ? 2 : 0;
        }

        /// <summary>The icon given for a document that carries a note; none without.</summary>
        public static object funcGetDocNotesIcon(Document pDocument, int pIcon)
        {
            return clsFunction.IsEmpty(pDocument.DocNote) ? null : (object)pIcon;
        }

        /// <summary>The status icon: cancelled, else the last manifestation, else authorised.</summary>
        public static object funcGetDocStatIcon(Document pDocument)
        {
            if (!clsFunction.IsEmpty(pDocument.Canceled)) { return 4; }
            return _ManifIcon.TryGetValue(clsFunction.funcGetValue(pDocument.ManifCode), out int varIcon) ? varIcon : 3;
        }

        /// <summary>The SEFAZ status of the document and its last manifestation.</summary>
        public static string funcGetDocStatDesc(Document pDocument)
        {
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();
            string varStatus = clsFunction.funcGetValue(varclsDFeCodes.GetStatusDesc(pDocument.Model, pDocument.cStat), clsFunction.funcGetValue(pDocument.xMotivo));
            string varManif = varclsDFeCodes.GetEventDesc(pDocument.Model, pDocument.ManifCode);
            return clsFunction.IsEmpty(varManif) ? varStatus : varStatus + " - " + varManif;
        }

        /// <summary>Closes the onboarding dialogs still open (after the onboarding ends).</summary>
        public static void funcCloseOnboardForms()
        {
            foreach (Form varForm in Application.OpenForms.OfType<frmOnboard>().ToList())
            {
                varForm.Close();
            }
        }
    }
}

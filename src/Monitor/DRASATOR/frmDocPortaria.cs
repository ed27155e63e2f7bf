/*
 * Shows the documents linked to one sub-process step and acts on them. Load fetches the
 * sub-process and its process, shows the dispatch-report button only for processes whose ProcInOut
 * matches "OUT", and then builds one grid row per DFe record of the step. Column order, width and
 * visibility changes are saved through clsFunction.funcSetRegisterValue, keyed by form, list and
 * column name; _ColumnsLoaded keeps those handlers quiet while the saved layout is being applied.
 * The buttons copy the keys, build the report from the listed documents, or delete the whole
 * sub-process. Callers read _isDeleted through funcGetIsDeleted after the form closes.
 */
using BrightIdeasSoftware;
using data.fiscal.io;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using screen.fiscal.io;
using util.fiscal.io;

namespace Monitor.DRASATOR
{
    public partial class frmDocPortaria : Form
    {
        /// <summary>
        /// Becomes true only after every delete call in btDeleteSubproc_Click has finished without
        /// throwing.
        /// </summary>
        public bool _isDeleted;
        /// <summary>
        /// Stays false while funcSetListViewConfig applies the saved layout, so the column handlers
        /// don't write those values straight back.
        /// </summary>
        private bool _ColumnsLoaded;
        /// <summary>
        /// Lists the step's DFe rows for funcLoadViewAsync; deletion uses the separate
        /// _clsDataSubProcDfe instance.
        /// </summary>
        private readonly clsDataSubProcDfe _clsDataHandler = new clsDataSubProcDfe();


        /// <summary>
        /// Only builds the controls: _SubProcID stays "" and _SubProcStepID stays null, so Load
        /// then queries with those values.
        /// </summary>
        public frmDocPortaria(bool pNotSelect = false)
        {
            InitializeComponent();
        }

        private clsDataSubProc _clsDataSubProc = new clsDataSubProc();
        private clsDataProcesses _clsDataProcesses = new clsDataProcesses();

        /// <summary>
        /// Row model for lsvData; the Num, Parceiro and Chave properties match the columns'
        /// AspectName values. Filial is not shown but is carried into ImprimirAsync.
        /// </summary>
        public class clsOlvDocPort
        {
            public string Filial { get; set; }
            public string Chave { get; set; }
            public string Num { get; set; }
            public string Parceiro { get; set; }
        }

        private string _SubProcID = "";
        private SubProc _clsSubProc = new SubProc();
        private clsDataSubProcStep _clsDataSubProcStep = new clsDataSubProcStep();
        private clsDataProcesses _clsDataProcesso = new clsDataProcesses();
        private clsDataSubProcDfe _clsDataSubProcDfe = new clsDataSubProcDfe();

        /// <summary>
        /// The ids must be stored here, before Load runs, because Load and funcLoadViewAsync read
        /// them.
        /// </summary>
        public frmDocPortaria(string pSubProcStepID, string pSubProcId)
        {
            _SubProcStepID = pSubProcStepID;

            _SubProcID = pSubProcId;
            InitializeComponent();
        }
        private string _SubProcStepID;
        /// <summary>
        /// Order matters: the layout is applied with the flag down, and the sub-process is fetched
        /// before funcLoadViewAsync, which needs its Filial.
        /// </summary>
        private async void frmDocPortaria_Load(object sender, EventArgs e)
        {
            this._ColumnsLoaded = false;
            this.funcSetListViewConfig(this.lsvData);
            this._ColumnsLoaded = true;

            _clsSubProc = await _clsDataSubProc.funcGetItemByKeyAsync(_SubProcID);

            // A missing process is replaced by an empty Processes, so the ProcInOut check runs on
            // an empty object and the report button stays hidden.
            var processFromDB = await _clsDataProcesses.funcGetItemByKeyAsync(_clsSubProc.procID) ?? new data.fiscal.io.Processes();

            if (clsFunction.IsEqual(processFromDB.ProcInOut, "OUT", true))
            {
                btImprimir.Visible = true;
            }
            else
            {
                btImprimir.Visible = false;
            }

            
            await funcLoadViewAsync();
        }

        /// <summary>
        /// Joins each DFe record of the step with its document, looked up by the sub-process's
        /// Filial and the DFe key. Num and Filial come from the document, Parceiro from the DFe
        /// record. The grid is then replaced as a whole; the result is always true.
        /// </summary>
        private async Task<bool> funcLoadViewAsync()
        {
            var clsDataDoc = new clsDataDoc();

            var subProcDfeList = await _clsDataHandler.funcGetListBySubProcStepAsync(_SubProcStepID);

            var olvList = new List<clsOlvDocPort>();

            foreach (var subProcDfe in subProcDfeList)
            {
                var doc = new clsDataDoc().funcGetItemByKey(_clsSubProc.Filial, subProcDfe.Chave);

                olvList.Add(new clsOlvDocPort
                {
                    Filial = doc.Filial,
                    Chave = subProcDfe.Chave,
                    Num = doc.Num,
                    Parceiro = subProcDfe.Parceiro,
                });
            }

            // Batches the redraw so SetObjects, which replaces every row at once, repaints only
            // once.
            this.lsvData.BeginUpdate();
            this.lsvData.SuspendLayout();

            this.lsvData.SetObjects(olvList);

            this.lsvData.EndUpdate();
            this.lsvData.ResumeLayout();

            return true;
        }

        /// <summary>
        /// Fecha o formulário
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btCancelar_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        public bool funcGetIsDeleted()
        {
            return _isDeleted;
        }

        /// <summary>
        /// The saved columns are applied before the handlers are attached, and every column in
        /// AllColumns, hidden or not, gets a visibility handler.
        /// </summary>
        private void funcSetListViewConfig(BrightIdeasSoftware.ObjectListView pListView)
        {
            screen.fiscal.io.clsScreenGeral.funcSetColumnsObjectListView(this, pListView);

            pListView.ColumnReordered += new ColumnReorderedEventHandler(this.ObjListView_ColumnReordered);
            pListView.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.ObjListView_ColumnWidthChanged);

            foreach (OLVColumn col in pListView.AllColumns)
            {
                col.VisibilityChanged += new EventHandler<EventArgs>(this.OlvColumn_VisibilityChanged);
            }
        }

        /// <summary>
        /// Saves the new display position under "&lt;form&gt;-&lt;list&gt;-&lt;column&gt;-Order".
        /// Dragging a column to the far left, for example, stores "0". Columns for which
        /// funcGetColumnName returns nothing are not saved.
        /// </summary>
        private void ObjListView_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            if (!this._ColumnsLoaded) return;

            ObjectListView olv = (ObjectListView)sender;
            if (olv == null) return;

            string colName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(olv.AllColumns[e.Header.Index]);
            if (String.IsNullOrEmpty(colName)) return;

            clsFunction.funcSetRegisterValue(this.Name + "-" + olv.Name + "-" + colName + "-Order", e.NewDisplayIndex.ToString(), false);
        }

        private void ObjListView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (!this._ColumnsLoaded) return;

            ObjectListView olv = (ObjectListView)sender;
            if (olv == null) return;

            // The width is read from the column after the change, under a key ending in "-Width".
            OLVColumn col = olv.AllColumns[e.ColumnIndex];
            string colName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(col);
            if (String.IsNullOrEmpty(colName)) return;

            clsFunction.funcSetRegisterValue(this.Name + "-" + olv.Name + "-" + colName + "-Width", col.Width.ToString(), false);
        }

        /// <summary>
        /// Stores "X" under the "-Hidden" key when a column is hidden and an empty string when it
        /// is shown again.
        /// </summary>
        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            if (!this._ColumnsLoaded) return;

            OLVColumn col = (OLVColumn)sender;
            if (col == null) return;

            string colName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(col);
            if (String.IsNullOrEmpty(colName)) return;

            string key = this.Name + "-" + this.lsvData.Name + "-" + colName + "-Hidden";

            if (!col.IsVisible)
                clsFunction.funcSetRegisterValue(key, "X", false);
            else
                clsFunction.funcSetRegisterValue(key, string.Empty, false);
        }

        private void tstSearchText_TextChanged(object sender, EventArgs e)
        {
            this.funcSearchByText(this.tstSearchText.Text);
        }

        /// <summary>
        /// Empty text removes the filter. Otherwise a case-insensitive "contains" filter is applied
        /// over the columns. The highlight renderer is installed only when no default renderer
        /// exists yet, so it is built around the first filter used. Groups are rebuilt only when
        /// ShowGroups is on, and the designer turns it off.
        /// </summary>
        private void funcSearchByText(String pSearchText)
        {

            if (clsFunction.IsEmpty(pSearchText))
            {
                this.lsvData.AdditionalFilter = null;
            }
            else
            {
                TextMatchFilter filter = TextMatchFilter.Contains(this.lsvData, pSearchText);

                if (this.lsvData.DefaultRenderer == null)
                    this.lsvData.DefaultRenderer = new HighlightTextRenderer(filter);

                this.lsvData.AdditionalFilter = filter;
            }

            if (this.lsvData.ShowGroups)
            {
                this.lsvData.BuildGroups();
            }
        }

        /// <summary>
        /// Puts the non-empty Chave values on the clipboard, one per line.
        /// </summary>
        private void copyKeys_Click(object sender, EventArgs e)
        {
            var olvItems = this.lsvData.Objects

                .Cast<clsOlvDocPort>()
                .ToList();

            // The warning does not return. With no rows, varChaveList stays empty, so the
            // clipboard is left as it was and no success message is shown.
            if (olvItems.Count == 0)
            {
                MessageBox.Show(this, "Nenhuma chave encontrada para copiar.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            var varChaveList = new List<string>();

            foreach (var olv in olvItems)
            {
                if (!string.IsNullOrEmpty(olv.Chave))
                {
                    varChaveList.Add(olv.Chave);
                }
            }

            if (varChaveList.Count > 0)
            {
                Clipboard.SetText(string.Join(Environment.NewLine, varChaveList));

                MessageBox.Show(this, "Chaves copiadas para a área de transferência.", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        /// <summary>
        /// The async void handler catches here so that a failure during the report shows as a
        /// message and does not escape the event.
        /// </summary>
        private async void btImprimir_Click(object sender, EventArgs e)
        {
            try
            {
                await ImprimirAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao imprimir: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds key-only Document stubs from the rows and fills them through
        /// funcGetSyncListByListAsync. It then picks a main NFe and a transport document and passes
        /// both, with the full list and the sub-process, to the dispatch-report generator.
        /// </summary>
        private async Task ImprimirAsync()
        {
            var olvItems = this.lsvData.Objects
                .Cast<clsOlvDocPort>()
                .ToList();

            var varclsDataDoc = new clsDataDoc();
            var varclsDataDocLink = new clsDataDocLink();
            var varclsDataSubProc = new clsDataSubProc();
            var srvDFeCodes = new clsDFeCodes();

            var varDocKeyList = new List<string>();
            var varDbaDocList = new List<Document>();

            foreach (var olv in olvItems)
            {
                var doc = new Document
                {
                    Filial = olv.Filial,
                    Chave = olv.Chave
                };
                varDbaDocList.Add(doc);
                varDocKeyList.Add(olv.Chave);
            }

            varDbaDocList = await varclsDataDoc.funcGetSyncListByListAsync(varDbaDocList);

            // The main document is the first NFe with a freight mode (ModFrete); it may be null.
            Document varDocMain = varDbaDocList.FirstOrDefault(r =>
                !clsFunction.IsEmpty(r.ModFrete) && clsFunction.funcIsNFe(r.Model));

            // Prefers a CTe that has XML, then any document with a carrier name (TranspNome) and
            // XML.
            Document varDBADocToCTe =
                varDbaDocList.FirstOrDefault(x => clsFunction.funcIsCTe(x.Model) && !clsFunction.IsEmpty(x.HasXml)) ??

                varDbaDocList.FirstOrDefault(x => !clsFunction.IsEmpty(x.TranspNome) && !clsFunction.IsEmpty(x.HasXml));

            if (varDBADocToCTe == null)
            {
                // Se ainda não encontrou o CTe, desce um nível na cadeia de links
                var varDocLinkList = await varclsDataDocLink.funcGetListByDocKeyListAsync(varDocKeyList);

                // Follows each document link's RefKey to reach the referenced documents, one level
                // only.
                var varDocRefKeys = varDocLinkList.Select(doc => doc.RefKey).ToList();

                var varRefDocList = await varclsDataDoc.funcGetListByKeyListAsync(varDocRefKeys);

                varDBADocToCTe =
                    varRefDocList.FirstOrDefault(
                        x => clsFunction.funcIsCTe(x.Model) && !clsFunction.IsEmpty(x.HasXml)) ??

                    varRefDocList.FirstOrDefault(
                        x => !clsFunction.IsEmpty(x.TranspNome) && !clsFunction.IsEmpty(x.HasXml));
            }

            // Fallback final
            varDBADocToCTe = varDBADocToCTe ?? varDbaDocList.FirstOrDefault();

            // Gerar relatório
            var varReturn = await new srv.fiscal.io.clsPDFMinutaDespacho()
                .funcGetReportAsync(varDocMain, varDBADocToCTe, varDbaDocList, _clsSubProc);

            // Generation errors are shown to the user and stop here; a missing "Report" object
            // ends the call silently.
            if (varReturn.HasError)
            {
                clsScreenGeral.funcShowUserMessage(this, varReturn, true);
                return;
            }

            var varReport = varReturn.GetObject<FastReport.Report>("Report");

            if (varReport == null) return;

            varReport.Show();
        }

        /// <summary>
        /// Deletes the whole sub-process after a Yes/No confirmation and a delete-permission check
        /// on every one of its steps.
        /// </summary>
        private async void btDeleteSubproc_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show("Tem certeza de que deseja excluir?", 
                Text,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (dialogResult == System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            bool hasAccess = false;
            // Each step is checked with the key "<stepID>-<procID>", and the loop stops at the
            // first denial. With no steps, hasAccess stays false and access is refused.
            List<SubProcStep> varsubprocStepList = await _clsDataSubProcStep.funcGetListByProcAsync(_SubProcID);
            foreach (var varsubprocStep in varsubprocStepList)
            {
                string varKeyAccess = varsubprocStep.stepID + "-" + _clsSubProc.procID;
                hasAccess = await clsScreenGeral.funcHasAccessAsync("PROCESS-STEP-MANAGER", "DELETE", varKeyAccess, false);
                if (!hasAccess) break;
            }

            if (!hasAccess)
            {
                funcShowAcessoNegado();
                return;
            }

            // The grid is disabled during deletion. DFe records and steps are removed before the
            // sub-process, and the grid is re-enabled in finally even on error.
            this.lsvData.Enabled = false;
            try
            {
                var varsubprocDfeList = await _clsDataSubProcDfe.funcGetListBySubProcIdAsync(_SubProcID);
                // The sub-process is read fresh, and that copy is what gets deleted.
                var varsubproc = await _clsDataSubProc.funcGetItemByKeyAsync(_SubProcID);
                foreach (var subprocDfe in varsubprocDfeList)
                    await _clsDataSubProcDfe.funcDeleteAsync(subprocDfe);
                foreach (var varsubprocStep in varsubprocStepList)
                    await _clsDataSubProcStep.funcDeleteAsync(varsubprocStep);
                await _clsDataSubProc.funcDeleteAsync(varsubproc);
                // When the form is shown with ShowDialog, setting DialogResult to OK also closes
                // it once the handler returns.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                _isDeleted = true;
                MessageBox.Show("Exclusão realizada com sucesso!", "Operação realizada com sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception exc)
            {
                MessageBox.Show("Erro ao excluir: " + exc.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.lsvData.Enabled = true;
            }
        }

        /// <summary>
        /// Always returns true; the caller ignores the result.
        /// </summary>
        private bool funcShowAcessoNegado()
        {
            MessageBox.Show("Você não tem permissão de acesso a esta funcionalidade." + Environment.NewLine + Environment.NewLine + "Para mais detalhes entre em contato com o Administrador do Sistema." +
            Environment.NewLine + Environment.NewLine, "Acesso negado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return true;
        }
    }
}

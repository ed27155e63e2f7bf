/*
 * Shows records as a two-level tree in an ObjectListView grid: each header row is one SubProc and
 * each child row is one of its steps. funcLoadDataAsync reads steps for the filter's date range
 * and keeps only SubProcs of the chosen branches. It then reads their documents, step definitions
 * and processes, and funcLoadDataListAsync and funcLoadDataItemAsync turn these into rows with
 * durations. The four toolbar combos are refilled from the loaded headers, and the choices are
 * restored from stored parameters. Every combo change stores its value and then rebuilds the
 * ModelFilter from the stored values. The continue button, the "Novo Registro" buttons and
 * double-click open modal dialogs; where the code reloads afterwards, it reuses the filter kept in
 * _clsDataFilter.
 */
using BrightIdeasSoftware;
using data.fiscal.io;
using Monitor.DriverManager;
using Monitor.DRASATOR;
using Monitor.DRASATOR.Register;
using screen.fiscal.io;
using srv.fiscal.io;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace Monitor
{

    public partial class frmTabPortaria : Form, intDocTabData
    {

        #region Eventos
        /// <summary>
        /// Subscribers receive this form as sender; the event is raised through OnEventTabManager.
        /// </summary>
        public event EventTabManagerHandler EventTabManager;

        /// <summary>
        /// Reports the lock state computed by the most recent funcLoadDataAsync; before the first
        /// load it is false.
        /// </summary>
        public bool funcIsLocked()
        {
            return _IsLocked;
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnEventTabManager(EventTabManagerEventArgs e)
        {
            var handler = EventTabManager;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Variáveis Locais
        /// <summary>
        /// Feature key sent to the feature service on every load; its type decides _IsLocked.
        /// </summary>
        string _FeatExtId = string.Empty;
        /// <summary>
        /// The data-access objects are created once with the form and reused by every load, button
        /// click and double-click.
        /// </summary>
        data.fiscal.io.clsDataSubProc _clsDataSubProc = new clsDataSubProc();
        data.fiscal.io.clsDataSubProcStep _clsDataSubProcStep = new clsDataSubProcStep();
        data.fiscal.io.clsDataProcesses _clsDataProcesso = new clsDataProcesses();
        data.fiscal.io.clsDataSubProcDfe _clsDataSubProcDfe = new clsDataSubProcDfe();
        data.fiscal.io.clsDataProcStep _clsDataProcStep = new clsDataProcStep();
        clsDataParameter _clsDataParameter = new clsDataParameter();
        data.fiscal.io.clsDataDriver _clsDataDriver = new clsDataDriver();
        data.fiscal.io.clsDataTruck _clsDataTruck = new clsDataTruck();
        /// <summary>
        /// Holds the filter of the last funcLoadDataAsync call. Reloads after dialogs reuse it, and
        /// the double-click handler reuses its date range. Until the first load it is a fresh,
        /// unfilled instance.
        /// </summary>
        clsDataFilter _clsDataFilter = new clsDataFilter();
        Color _ColumnColor;
        /// <summary>
        /// Set on each load when the feature type contains "LOCK". While true, the toolbar is
        /// disabled and the continue button does nothing, but double-click still opens documents.
        /// </summary>
        bool _IsLocked;
        /// <summary>
        /// False while saved column widths and visibility are being applied in Load; both column
        /// change handlers return early while it is false.
        /// </summary>
        bool _ColumnsLoaded;
        #endregion

        #region Componentes
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenuDocs;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton helpBtn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox processComboBox;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox statusComboBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripComboBox truckComboBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton newRegister;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem NewTruck;
        private System.Windows.Forms.ToolStripMenuItem NewDriver;
        private System.Windows.Forms.ToolStripMenuItem NewProcess;
        private BrightIdeasSoftware.TreeListView lsvData;
        private BrightIdeasSoftware.OLVColumn visual_ID;
        private BrightIdeasSoftware.OLVColumn Process_Id;
        private BrightIdeasSoftware.OLVColumn Process;
        /// <summary>
        /// Bound to TruckDesc in InitializeComponent, while the truck combo and filter work with
        /// the raw Truck key.
        /// </summary>
        private BrightIdeasSoftware.OLVColumn Truck;
        /// <summary>
        /// Bound to DriverDesc, the "name : CPF" text, which is empty when the driver has no CPF.
        /// </summary>
        private BrightIdeasSoftware.OLVColumn Driver;
        /// <summary>
        /// This column is bound to TruckDesc (plate : model : carrier), not Truck, so the grid
        /// shows the description while the truck filter compares the raw Truck key.
        /// </summary>
        private BrightIdeasSoftware.OLVColumn step;
        private BrightIdeasSoftware.OLVColumn DtIni;
        private BrightIdeasSoftware.OLVColumn DtFim;
        private BrightIdeasSoftware.OLVColumn duration;
        private BrightIdeasSoftware.OLVColumn stepsTime;
        private BrightIdeasSoftware.OLVColumn stepDuration;
        private BrightIdeasSoftware.OLVColumn Parceiro;
        private BrightIdeasSoftware.OLVColumn regDuration;
        private BrightIdeasSoftware.OLVColumn docs;
        private BrightIdeasSoftware.OLVColumn user;
        /// <summary>
        /// Button column; its cell text comes from the AspectGetter set in
        /// funcDefineListViewFeatures.
        /// </summary>
        private BrightIdeasSoftware.OLVColumn subprocContinue;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripComboBox stepComboBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        /// <summary>
        /// Image 0 is image_working and image 1 is image_lancfiscal; the visual_ID ImageGetter
        /// returns these indexes.
        /// </summary>
        private System.Windows.Forms.ImageList imageListDocs;
        private System.Windows.Forms.ToolStripButton tsbNewRecord;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        #endregion

        #region Construtores
        /// <summary>
        /// No data is read here; rows appear only once funcLoadDataAsync is called. pColumnColor is
        /// only stored.
        /// </summary>
        public frmTabPortaria(string pTitle, Color pColumnColor, string pFeatExtId)
        {
            InitializeComponent();
            this.Text = pTitle;
            _ColumnColor = pColumnColor;
            _FeatExtId = pFeatExtId;
        }
        #endregion

        #region Eventos do Formulário

        private void frmTabPortaria_Load(object sender, EventArgs e)
        {
            // The flag stays false while the saved widths and visibility are applied, so the
            // change handlers do not save them again.
            _ColumnsLoaded = false;
            funcDefineListViewLayout();
            clsScreenGeral.funcSetColumnsObjectListView(this, lsvData);
            _ColumnsLoaded = true;
            
            // The handler is attached after the layout restore, so restoring hidden columns does
            // not write them back.
            foreach (OLVColumn column in lsvData.AllColumns)
            {
                column.VisibilityChanged += OlvColumn_VisibilityChanged;
            }

            // The tree getters and the button aspect are installed after the column layout is in
            // place.
            funcDefineListViewFeatures();

        }

        private void funcDefineListViewLayout()
        {
            // 25 pixels matches the 25x25 continue button, so the button fills the row height.
            lsvData.RowHeight = 25;

            // The continue column is a fixed 25x25 button; its text comes from the AspectGetter,
            // which is null for finished processes and child rows, so no button shows there.
            subprocContinue.IsButton = true;
            subprocContinue.ButtonSizing = OLVColumn.ButtonSizingMode.FixedBounds;
            subprocContinue.ButtonSize = new Size(25, 25);
            subprocContinue.TextAlign = HorizontalAlignment.Center;

            lsvData.ButtonClick += lsvData_ButtonClick;
        }

        /// <summary>
        /// Continues an unfinished process. It re-reads the clicked SubProc and rejects the click
        /// if the step count changed meanwhile. Otherwise it opens frmRegister prefilled with
        /// plant, process, current step, truck, driver and the last step's document keys, then
        /// reloads the grid.
        /// </summary>
        private async void lsvData_ButtonClick(object sender, CellClickEventArgs e)
        {
            // The exact-type check plus the lock flag stop clicks when the tab is locked or the
            // model is not a row object.
            if (_IsLocked || e.Model.GetType() != typeof(clsOlvPortaria)) return;

            clsOlvPortaria? varclsObject = (clsOlvPortaria)e.Model;

            if (varclsObject == null) return;

            // The clone is taken before reloading so the old child count survives; MemberwiseClone
            // shares the Children list, which is safe here only because the reload builds new
            // objects instead of mutating this one.
            clsOlvPortaria varObjClone = varclsObject.GetClone();

            // Process_Id holds the SubProc ID (see funcLoadDataItemAsync), so this reads the steps
            // of that one SubProc. The same chain of lookups as funcLoadDataAsync follows, without
            // date or branch filtering.
            List<SubProcStep> varSubProcStepList = await _clsDataSubProcStep.funcGetListByProcAsync(varclsObject.Process_Id);

            List<SubProc> varSubProcList = await _clsDataSubProc.funcGetListBySubProcListAsync(varSubProcStepList);

            List<SubProcDfe> varListSubProcDFe = await _clsDataSubProcDfe.funcGetListBySubProcListAsync(varSubProcStepList);

            List<ProcStep> varProcStepList = await _clsDataProcStep.funcGetListByStepListAsync(varSubProcStepList);

            List<Processes> varProcessList = await _clsDataProcesso.funcGetListBySubProcListAsync(varSubProcList);

            List<clsOlvPortaria> varListLoad = await funcLoadDataListAsync(varSubProcStepList, varSubProcList, varListSubProcDFe, varProcStepList, varProcessList);

            // funcLoadDataListAsync returns one header per SubProc, so after loading by this
            // Process_Id the first item is taken as the refreshed version of the clicked row.
            if (varListLoad.Count == 0) return;

            varclsObject = varListLoad.FirstOrDefault();

            if (varclsObject == null) return;

            // The row was loaded earlier; if the freshly read process now has a different number
            // of steps, someone else added or removed a step meanwhile, so the registration is not
            // continued on stale data.
            if(varclsObject.Children.Count != varObjClone.Children.Count)
            {
                MessageBox.Show("Processo alterado por outro usuário. Atualize os dados antes de prosseguir!", "Operação Candelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Etapa gets the header's step, which is the name of its last step in list order.
            RegisterPortaria varRegister = new RegisterPortaria();

            varRegister.Planta = varclsObject.Planta;
            varRegister.Processo = varclsObject.Process;
            varRegister.Etapa = varclsObject.step;

            // The last child is the most recently added step; its document keys are handed to the
            // registration form so the next step starts with them.
            string varLastChildren = varclsObject.Children.LastOrDefault().ID;

            clsDataDoc _clsDataDoc = new clsDataDoc();
            // The last child's ID is a SubProcStepID, so this returns the documents attached to
            // that step.
            var list = await _clsDataSubProcDfe.funcGetListBySubProcStepAsync(varLastChildren);

            // A new list is always set, so Chaves is empty rather than null when the last step has
            // no documents.
            varRegister.chaves = new List<string>();

            foreach (var item in list)
            {
                varRegister.chaves.Add(item.Chave);
            }

            // These are the raw truck and driver keys, not the "plate : model : carrier" or "name
            // : CPF" descriptions.
            varRegister.Caminhao = varclsObject?.Truck;
            varRegister.Motorista = varclsObject?.Driver;

            // Modal dialog; the using block disposes it as soon as it closes.
            using (frmRegister cfrmObject = new frmRegister(varRegister))
            {
                cfrmObject.ShowDialog();
            }

            // The grid is reloaded with the last filter whether or not the dialog saved anything.
            await funcLoadDataAsync(_clsDataFilter);
        }

        /// <summary>
        /// Installs the delegates the TreeListView calls per row. Each delegate casts its argument
        /// to clsOlvPortaria, so any other model type throws instead of returning null.
        /// </summary>
        private void funcDefineListViewFeatures()
        {
            // Only rows with at least one child are expandable; in practice these are headers,
            // because child rows keep an empty Children list.
            lsvData.CanExpandGetter = delegate (object x)
            {
                clsOlvPortaria obj = (clsOlvPortaria)x;

                if (obj == null) return false;

                if (obj.Children == null) return false;

                return obj.Children.Count > 0;
            };

            // Returns the same list instance the row holds, so the grid shows children in the
            // order funcLoadDataItemAsync added them.
            lsvData.ChildrenGetter = delegate (object x)
            {
                clsOlvPortaria obj = (clsOlvPortaria)x;

                if (obj == null) return null;

                return obj.Children;
            };

            visual_ID.ImageGetter = delegate (object x)
            {
                clsOlvPortaria obj = (clsOlvPortaria)x;

                if (obj == null)  return null;

                if (obj.Children != null && obj.Children.Count > 0)
                {

                    // The index picks from imageListDocs: 1 for finished headers and 0 for running
                    // ones; child rows get no image.
                    if (clsFunction.IsEqual(obj.SubProcFinished, "X")) return 1;

                    else return 0;
                }

                return null;
            };

            // ButtonClick only fires where a button is drawn, so the arrow makes unfinished
            // headers the only rows that reach lsvData_ButtonClick.
            subprocContinue.AspectGetter = delegate (object x)
            {
                clsOlvPortaria obj = (clsOlvPortaria)x;

                if (obj == null) return null;

                if (obj.Children != null && obj.Children.Count > 0)
                {
                    if (clsFunction.IsEqual(obj.SubProcFinished, "X")) return null;
                    else return "🡢";
                }

                return null;
            };
        }

        /// <summary>
        /// Main load. Failures are collected into the returned clsReturn instead of being thrown.
        /// When a read or parse fails part-way, the grid keeps its previous rows.
        /// </summary>
        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                _clsDataFilter = pclsDataFilter;
                // As the other tabs: a tab of a locked feature (kept from a paid time) registers nothing.
                _IsLocked = clsFunction.Contains(await new clsFeatureService().funcGetFeatTypeAsync(_FeatExtId), "LOCK");
                // Only the toolbar is disabled; the grid, its double-click and column settings
                // stay usable.
                toolStrip1.Enabled = !_IsLocked;

                // Steps are selected by the filter's begin and end dates, each passed through
                // funcParDate first.
                List<SubProcStep> varSubProcStepList = await _clsDataSubProcStep.funcGetListByDateAsync(clsFunction.funcParDate(pclsDataFilter.BeginDate), clsFunction.funcParDate(pclsDataFilter.EndDate));
                
                // SubProcs are limited to the filter's branch list and to those that have steps in
                // the date range.
                List<SubProc> varSubProcList = await _clsDataSubProc.funcGetListByFilialSubProcListAsync(pclsDataFilter.FilialList, varSubProcStepList);

                // Steps whose SubProc was filtered out by branch are dropped so later lookups and
                // doc counts only see rows of the selected branches.
                varSubProcStepList.RemoveAll(r => varSubProcList.Any(x => clsFunction.IsEqual(r.SubProcID, x.SubProcID)) == false);

                // The documents, step definitions and processes are read for the surviving steps
                // and SubProcs only.
                List<SubProcDfe> varListSubProcDFe = await _clsDataSubProcDfe.funcGetListBySubProcListAsync(varSubProcStepList);

                List<ProcStep> varProcStepList = await _clsDataProcStep.funcGetListByStepListAsync(varSubProcStepList);

                List<Processes> varProcList = await _clsDataProcesso.funcGetListBySubProcListAsync(varSubProcList);


                List<frmTabPortaria.clsOlvPortaria> varList = await funcLoadDataListAsync(varSubProcStepList, varSubProcList, varListSubProcDFe, varProcStepList, varProcList);

                // IDs are strings; parsing sorts them numerically (2 before 10) and any
                // non-numeric ID goes last via int.MaxValue.
                varList = varList.OrderBy(p => int.TryParse(p.ID, out int id) ? id : int.MaxValue).ToList();

                // SetObjects replaces every row with the new headers; children are reached through
                // ChildrenGetter.
                lsvData.SetObjects(varList);
                _IsLoaded = true;

                // The combos are refilled from header rows only. The step combo therefore lists
                // each SubProc's current step name, not every step name that appears in child
                // rows.
                truckComboBox.Items.Clear();
                var truckUnique = varList.Select(x => x.Truck).Distinct().ToList();
                funcLoadTruckCombobox(truckUnique);

                processComboBox.Items.Clear();
                var processUnique = varList.Select(x => x.Process).Distinct().ToList();
                funcLoadProcessCombobox(processUnique);

                stepComboBox.Items.Clear();
                var stepUnique = varList.Select(x => x.step).Distinct().ToList();
                funcLoadStepCombobox(stepUnique);

                // Setting SelectedItem fires SelectedIndexChanged, which saves the same value back
                // and reapplies the ModelFilter.
                await funcLoadFilters();
            }catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;

        }

        /// <summary>
        /// Builds one header per SubProc in pSubProcList order, awaiting each one in turn. Each
        /// header needs a truck lookup and a driver lookup. It then fills the process duration on
        /// headers and the step gaps on children.
        /// </summary>
        private async Task<List<clsOlvPortaria>> funcLoadDataListAsync(List<SubProcStep> pSubProcStepList, List<SubProc> pSubProcList, List<SubProcDfe> pSubProcDFeList, List<ProcStep> pProcStepList, List<Processes> pProcList)
        {
            List<clsOlvPortaria> pList = new List<clsOlvPortaria>();

            foreach (var varSubProc in pSubProcList)
            {
                var LoadedSubProc = await funcLoadDataItemAsync(pSubProcStepList, varSubProc, pSubProcDFeList, pProcStepList, pProcList);

                if (LoadedSubProc != null)
                {
                    pList.Add(LoadedSubProc);
                }
            }

            foreach (var item in pList)
            {
                // Headers without children keep an empty duration.
                if (item.Children.Any())
                {
                    // Children are reordered by parsed DtIni here only for the duration maths; the
                    // Children list itself keeps the order in which steps were added.
                    var orderedChildren = item?.Children.OrderBy(c => DateTime.Parse(c.DtIni)).ToList();

                    // Despite the names, varLastDateTime holds the earliest start and
                    // varFirstDateTime the end of the latest-starting step, so duration runs from
                    // the first step's start to the last step's end.
                    string? varLastDateTime = orderedChildren?.FirstOrDefault()?.DtIni;
                    string? varFirstDateTime = orderedChildren?.LastOrDefault()?.DtFim;

                    var start = DateTime.Parse(varLastDateTime);
                    var end = DateTime.Parse(varFirstDateTime);

                    // Example: the first step starts 08:00 and the latest-starting step ends
                    // 09:30, giving "01:30:00".
                    var duration = end.Subtract(start);

                    item.duration = duration.ToString();

                    // The loop stops one short of the end because each row needs the next step's
                    // start; the last child always keeps empty stepsTime and stepDuration.
                    for (int i = 0; i < orderedChildren.Count - 1; i++)
                    {
                        // endPrevious and startCurrent both come from index i: the gap is from
                        // this step's end to the next step's start, e.g. end 10:05, next start
                        // 10:20 gives 00:15:00.
                        var endPrevious = DateTime.Parse(orderedChildren[i]?.DtFim);
                        var startCurrent = DateTime.Parse(orderedChildren[i]?.DtIni);
                        var startNext = DateTime.Parse(orderedChildren[i + 1]?.DtIni);

                        // Tempo entre etapas
                        TimeSpan gap = startNext - endPrevious;

                        // Duração da etapa
                        TimeSpan stepDuration = startNext - startCurrent;

                        // OrderBy copies references, not rows, so writing to orderedChildren[i]
                        // updates the child objects that the grid displays.
                        orderedChildren[i].stepsTime = gap.ToString();
                        orderedChildren[i].stepDuration = stepDuration.ToString();
                    }


                }
            }
                // Headers are returned in SubProc order; funcLoadDataAsync sorts them by ID
                // afterwards.
                return pList;
        }

        /// <summary>
        /// Builds the header row for one SubProc plus one child row per step; the first and last
        /// steps in list order give the header's start, end and current step name.
        /// </summary>
        private async Task<clsOlvPortaria?> funcLoadDataItemAsync(List<SubProcStep> pSubProcStepList, SubProc pSubProc, List<SubProcDfe> pSubProcDFeList, List<ProcStep> pProcStepList, List<Processes> pProcList)
        {

            // The process is matched by the SubProc's procID; the process name, and later IsOut,
            // come from it.
            Processes? varProcess = pProcList.FirstOrDefault(r => clsFunction.IsEqual(r?.ProcID, pSubProc?.procID));

            // First and last are taken in the order the step list arrived, not by date.
            SubProcStep varLastStepItem = pSubProcStepList.LastOrDefault(r => clsFunction.IsEqual(r?.SubProcID, pSubProc?.SubProcID));

            SubProcStep varFirstStepItem = pSubProcStepList.FirstOrDefault(r => clsFunction.IsEqual(r?.SubProcID, pSubProc?.SubProcID));

            int varStepsCount = pSubProcStepList.Count(r => clsFunction.IsEqual(r?.SubProcID, pSubProc?.SubProcID));

            // varLastStepItem is null when the SubProc has no steps in the list, and this lambda
            // dereferences it without a null check.
            ProcStep? varLastStep = pProcStepList.FirstOrDefault(r => clsFunction.IsEqual(r.stepID, varLastStepItem.stepID));

            // When no step definition matches, an empty ProcStep stands in, so the header's step
            // name ends up empty.
            if (varLastStep == null) varLastStep = new ProcStep();

            // The header's doc count and partner list come only from the first step's documents,
            // while each child counts its own.
            string varDocCount = pSubProcDFeList.Count(r => clsFunction.IsEqual(r?.SubProcStepId, varFirstStepItem?.SubProcStepID)).ToString();

            var varSubProcDfeList = pSubProcDFeList.Where(r => clsFunction.IsEqual(r?.SubProcStepId, varFirstStepItem?.SubProcStepID)).ToList();

            string varParceiroList = string.Empty;

            // Partner names are joined with ";" after dropping empties and duplicates, e.g. "A",
            // "", "B", "A" becomes "A;B".
            varParceiroList = string.Join(";", varSubProcDfeList.Select(r => r.Parceiro).Where(f => !string.IsNullOrEmpty(f)).Distinct());

            // The truck is looked up by the SubProc's stepTruck key; when none is found, an empty
            // Truck is used so the description is blanked below.
            var varclsTruck = await _clsDataTruck.funcGetItemByKeyAsync(pSubProc.stepTruck);

            if (varclsTruck == null) varclsTruck = new data.fiscal.Truck();

            string TruckDesc = varclsTruck.Placa + " : " + varclsTruck.Modelo + " : " + varclsTruck.Transportadora;

            // Without a plate the description is dropped entirely instead of showing " :  : ".
            if (clsFunction.IsEmpty(varclsTruck.Placa)) TruckDesc = string.Empty;

            TruckDesc = clsFunction.funcGetValue(TruckDesc, "");

            // -----------------------

            var varclsDriver = await _clsDataDriver.funcGetItemByKeyAsync(pSubProc.stepDriver);

            if (varclsDriver == null) varclsDriver = new data.fiscal.io.Driver();

            string DriverDesc = varclsDriver.Nome + " : " + varclsDriver.CPF;

            // The driver description is kept only when a CPF is present, even if a name exists.
            if (clsFunction.IsEmpty(varclsDriver.CPF)) DriverDesc = string.Empty;

            DriverDesc = clsFunction.funcGetValue(DriverDesc, "");

            // ------------------

            clsOlvPortaria varItem = new clsOlvPortaria()
            {
                ID = pSubProc.SubProcID,
                visual_ID = pSubProc?.SubProcID,
                Process_Id = pSubProc?.SubProcID,
                Process = varProcess?.ProcName,
                Truck = clsFunction.funcGetValue(pSubProc?.stepTruck, ""),
                TruckDesc = TruckDesc,
                Driver = clsFunction.funcGetValue(pSubProc?.stepDriver, ""),
                DriverDesc = DriverDesc,
                step = clsFunction.funcGetValue(varLastStep?.stepName, ""),
                DtIni = varFirstStepItem.stepStartDtTime != null ? DateTime.Parse(varFirstStepItem?.stepStartDtTime).ToString("dd/MM/yyyy HH:mm:ss") : "",
                DtFim = varLastStepItem.stepEndDtTime != null ? DateTime.Parse(varLastStepItem?.stepEndDtTime).ToString("dd/MM/yyyy HH:mm:ss") : "",
                duration = string.Empty,
                regDuration = string.Empty,
                stepsTime = string.Empty,
                stepDuration = string.Empty,
                docs = varDocCount != null ? varDocCount : "",
                user = string.Empty,
                SubProcFinished = pSubProc?.subProcFinished  != null ? pSubProc.subProcFinished : "",
                Planta = pSubProc?.Filial != null ? pSubProc.Filial : "",
                Parceiro = varParceiroList.ToString(),
                IsOut = varProcess.ProcInOut
            };

            // count numbers children 1..N for the ID column; the wrap to 1 cannot trigger since
            // the loop visits exactly varStepsCount items.
            int count = 0;

            // Children are added in step-list order, the same order used to pick the header's
            // first and last step.
            foreach (var varSubProcStep in pSubProcStepList.Where(r => clsFunction.IsEqual(r.SubProcID, pSubProc.SubProcID)))
            {

                // Each child counts only the documents attached to its own SubProcStepID.
                varDocCount = pSubProcDFeList.Count(r => clsFunction.IsEqual(r?.SubProcStepId, varSubProcStep?.SubProcStepID)).ToString();

                count++;

                if (count > varStepsCount) count = 1;

                var x = varSubProcStep?.stepStartDtTime.ToString();
                var y = varSubProcStep?.stepEndDtTime.ToString();

                // Each step needs both start and end times parseable; DateTime.Parse throws on
                // null or bad text, which aborts the whole load and is caught in
                // funcLoadDataAsync.
                DateTime startDate = DateTime.Parse(x);
                DateTime endDate = DateTime.Parse(y);

                // regDuration is the step's own length, e.g. start 10:00 and end 10:05 give
                // "00:05:00".
                TimeSpan difference = endDate.Subtract(startDate);

                // When no definition matches, varProcStep is null and the child's step name stays
                // null.
                var varProcStep = pProcStepList.FirstOrDefault(r => clsFunction.IsEqual(r?.stepID, varSubProcStep?.stepID));

                // Truck and driver texts repeat the header's, since a SubProc carries one truck
                // and one driver for all its steps.
                var varTruck = varclsTruck.Placa + " : " + varclsTruck.Modelo + " : " + varclsTruck.Transportadora;
                if (clsFunction.IsEmpty(varclsTruck.Placa)) varTruck = string.Empty;
                varTruck = clsFunction.funcGetValue(varTruck, "");

                var varDrive = varclsDriver.Nome + " : " + varclsDriver.CPF;
                if (clsFunction.IsEmpty(varclsDriver.CPF)) varDrive = string.Empty;
                varDrive = clsFunction.funcGetValue(varDrive, "");

                clsOlvPortaria varItem2 = new clsOlvPortaria()
                {
                    ID = varSubProcStep?.SubProcStepID.ToString(),
                    visual_ID = count.ToString(),
                    Process_Id = varItem?.Process_Id.ToString(),
                    Process = varItem?.Process.ToString(),
                    Truck = clsFunction.funcGetValue(varItem?.Truck, ""),
                    TruckDesc = clsFunction.funcGetValue(varTruck, ""),
                    Driver = clsFunction.funcGetValue(varItem?.Driver, ""),
                    DriverDesc = clsFunction.funcGetValue(varDrive, ""),
                    step = varProcStep?.stepName,
                    DtIni = DateTime.Parse(x).ToString("dd/MM/yyyy HH:mm:ss"),
                    DtFim = DateTime.Parse(y).ToString("dd/MM/yyyy HH:mm:ss"),
                    stepsTime = string.Empty,
                    duration = string.Empty,
                    regDuration = difference.ToString() != null ? difference.ToString() : "",
                    stepDuration = string.Empty,
                    docs = varDocCount != null ? varDocCount : "",
                    user = varSubProcStep?.stepUserEmail.ToString(),
                    SubProcFinished = varItem.SubProcFinished,
                    Parceiro = string.Empty,
                    IsOut = string.Empty
                };

                // Children copy the header's Process_Id, Truck, Driver and SubProcFinished.
                // Because of this, the filter fields and the continue logic see the same values on
                // both levels.
                varItem.Children.Add(varItem2);

            }

            return varItem;
        }

        public async Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            return false;
        }

        public async Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked)
        {
            return false;
        }

        private async Task funcApplyFilters()
        {

            var selectedProcess = await funcGetValueAsync("PortSelectedProcess");

            var selectedStatus = await funcGetValueAsync("PortSelectedStatus");

            var selectedTruck = await funcGetValueAsync("PortSelectedTruck");

            var selectedStep = await funcGetValueAsync("PortSelectedStep");

            lsvData.ModelFilter = new ModelFilter(obj =>
            {
                if (!(obj is clsOlvPortaria item)) return false;

                bool processMatch = selectedProcess == "Todos" || item.Process == selectedProcess;
                // The truck combo holds raw Truck keys, the same values this compares, not the
                // TruckDesc text shown in the grid.
                bool truckMatch = selectedTruck == "Todos" || item.Truck == selectedTruck;
                bool stepMatch = selectedStep == "Todos" || item.step == selectedStep;
                // Status is derived from the "X" flag: "Finalizado" needs SubProcFinished == "X",
                // "Em andamento" is anything else, including empty.
                bool statusMatch = selectedStatus == "Todos" ||
                                    (selectedStatus == "Finalizado" && item.SubProcFinished == "X") ||
                                    (selectedStatus == "Em andamento" && item.SubProcFinished != "X");
                return processMatch && statusMatch && truckMatch && stepMatch;
            });
        }

        /// <summary>
        /// The value is saved before filtering because funcApplyFilters reads the filters back from
        /// stored parameters, not from the combos.
        /// </summary>
        private async void processComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The await ensures the parameter is written before funcApplyFilters reads it back.
            await funcSaveFilterAsync("PROCESS");
            await funcApplyFilters();
        }

        private async void statusComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            await funcSaveFilterAsync("PROCESS_STATUS");
            await funcApplyFilters();
        }

        private async void truckComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            await funcSaveFilterAsync("TRUCK");
            await funcApplyFilters();
        }

        private async void stepComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            await funcSaveFilterAsync("STEP");
            await funcApplyFilters();
        }
        private void funcLoadProcessCombobox(List<string> uniqueList)
        {
            processComboBox.Items.Add("Todos");

            foreach (var process in uniqueList)
            {
                processComboBox.Items.Add(process);
            }

        }

        private void funcLoadStepCombobox(List<string> uniqueList)
        {
            stepComboBox.Items.Add("Todos");

            foreach (var step in uniqueList)
            {
                stepComboBox.Items.Add(step);
            }
        }

        /// <summary>
        /// Items are raw truck keys, so the combo shows keys, not descriptions.
        /// </summary>
        private void funcLoadTruckCombobox(List<string> uniqueList)
        {
            truckComboBox.Items.Add("Todos");

            foreach (var truck in uniqueList)
            {
                truckComboBox.Items.Add(truck);
            }
        }

        /// <summary>
        /// A null register opens the form for a fresh record with nothing prefilled. The grid is
        /// reloaded with the last filter once the dialog closes, whatever the user did.
        /// </summary>
        private async void newRegister_Click(object sender, EventArgs e)
        {
            using (frmRegister cfrm = new frmRegister(null))
            {
                cfrm.ShowDialog(this);
            }

            await funcLoadDataAsync(_clsDataFilter);
        }

        /// <summary>
        /// The dialog opens only after the "PROCESS-MANAGER" / "VIEW" access check passes; no
        /// reload follows.
        /// </summary>
        private async void NewProcess_Click(object sender, EventArgs e)
        {
            bool varHasAccess = await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("PROCESS-MANAGER", "VIEW", true);

            if (!varHasAccess) return;

            using (monitor.frmProcess cfrm = new monitor.frmProcess())
            {
                cfrm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Guarded by the "DRIVER-MANAGER" / "VIEW" check; the manager form receives true in its
        /// constructor.
        /// </summary>
        private async void NewDriver_Click(object sender, EventArgs e)
        {
            bool varHasAccess = await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("DRIVER-MANAGER", "VIEW", true);

            if (!varHasAccess) return;

            using (Monitor.DriverManager.frmDriverManager cfrm = new Monitor.DriverManager.frmDriverManager(true))
            {
                cfrm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Guarded by the "TRUCK-MANAGER" / "VIEW" check, like the driver manager.
        /// </summary>
        private async void NewTruck_Click(object sender, EventArgs e)
        {
            bool varHasAccess = await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("TRUCK-MANAGER", "VIEW", true);

            if (!varHasAccess) return;

            using (Monitor.DriverManager.frmTruckManager cfrm = new Monitor.DriverManager.frmTruckManager(true))
            {
                cfrm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Opens frmDocPortaria for one step and drops the row from the grid if the document form
        /// reports a deletion.
        /// </summary>
        private async void lsvData_DoubleClick(object sender, EventArgs e)
        {
            var varItem = (clsOlvPortaria)lsvData.SelectedObject;

            bool varIsHeader = false;

            // Rows without a step name have nothing to open, so double-click is ignored for them.
            if(clsFunction.IsEmpty(varItem?.step))
            {
                return;
            }

            // A header's ID is a SubProc ID, so its last child, whose ID is a SubProcStepID,
            // supplies the key to look up.
            clsOlvPortaria? varLastChildren = varItem.Children?.LastOrDefault();

            // A row with children is a header; for it the document form opens on its last step
            // instead of the header's own ID, which is a SubProc ID.
            if (varLastChildren != null) varIsHeader = true;

            // Steps are re-read with the current date filter, so a row outside that range finds no
            // match and nothing opens.
            var varListSubProcStep = await _clsDataSubProcStep.funcGetListByDateAsync(clsFunction.funcParDate(_clsDataFilter.BeginDate), clsFunction.funcParDate(_clsDataFilter.EndDate));

            SubProcStep? varLastSubProcStep = null;
            
            if(varIsHeader)
            {
                 varLastSubProcStep = varListSubProcStep.FirstOrDefault(r => clsFunction.IsEqual(r?.SubProcStepID, varLastChildren?.ID));

            }else 
            {
                 varLastSubProcStep = varListSubProcStep.FirstOrDefault(r => clsFunction.IsEqual(r?.SubProcStepID, varItem?.ID));

            }

            if (varLastSubProcStep == null) return;

            // The form receives both the step ID and its SubProc ID of the step found in the
            // re-read list.
            using (frmDocPortaria cfrmDocPortaria = new frmDocPortaria(varLastSubProcStep.SubProcStepID, varLastSubProcStep.SubProcID))
            {
                cfrmDocPortaria.ShowDialog(this);
                if (cfrmDocPortaria.funcGetIsDeleted())
                {
                    // Only the clicked row is removed locally; the list is not reloaded.
                    lsvData.RemoveObject(varItem);
                    lsvData.Refresh();
                }
            }
        }

        /// <summary>
        /// Stores a column's new width under a per-form, per-list, per-column key once loading has
        /// finished.
        /// </summary>
        private void lsvData_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Widths set while restoring the saved layout on load would otherwise be written
            // straight back.
            if (!_ColumnsLoaded) return;

            var varObjListView = (System.Windows.Forms.ListView)sender;

            if (varObjListView == null) return;

            // e.ColumnIndex is used as a position in AllColumns; InitializeComponent adds columns
            // to AllColumns and Columns in the same order.
            var column = lsvData.AllColumns[e.ColumnIndex];

            string varColumnName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(column);

            if (string.IsNullOrEmpty(varColumnName)) return;

            // The key combines form, list and column names, so renaming any of them loses the
            // stored width and visibility.
            string varKeyBase = $"{this.Name}-{varObjListView.Name}-{varColumnName}";

            // For example, a key looks like "frmTabPortaria-lsvData-<column>-Width", where the
            // column part is whatever funcGetColumnName returns.
            clsFunction.funcSetRegisterValue($"{varKeyBase}-Width", column.Width.ToString(), false);
        }

        /// <summary>
        /// Stores whether a column is hidden under the same key scheme as widths, with a "-Hidden"
        /// suffix.
        /// </summary>
        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            // Same guard as the width handler: visibility changes during layout restore are not
            // persisted.
            if (!_ColumnsLoaded) return;

            OLVColumn varColumn = (OLVColumn)sender;

            string varObjName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(varColumn);

            if (String.IsNullOrEmpty(varObjName)) return;

            string varKeyBase = $"{this.Name}-{lsvData.Name}-{varObjName}";

            // "X" marks a hidden column; an empty value clears the mark when it is shown again.
            if (varColumn.IsVisible == false)
                clsFunction.funcSetRegisterValue(varKeyBase + "-Hidden", "X", false);
            else
                clsFunction.funcSetRegisterValue(varKeyBase + "-Hidden", string.Empty, false);

        }

        /// <summary>
        /// Exports the tree to Excel; errors are added to the returned clsReturn instead of being
        /// thrown.
        /// </summary>
        public async Task<clsReturn> funcExportToExcelAsync()
        {
            clsReturn cReturnFunc = new clsReturn();


            try
            {
                // Collapsing first makes the tree export start from header rows only; the second
                // argument is passed to the exporter unchanged.
                lsvData.CollapseAll();

                cReturnFunc = await clsScreenGeral.funcExportDocTreeToExcelAsync<frmTabPortaria.clsOlvPortaria>(lsvData, 1);
            }
            catch (Exception ex)
            {
                cReturnFunc.AddException(ex);
            }

            return cReturnFunc;

        }

        #endregion

        /// <summary>
        /// Delegates to clsHelpService; the form passes nothing to it.
        /// </summary>
        private void helpBtn_Click(object sender, EventArgs e)
        {
            clsHelpService.funcCallPortariaHelp();
        }

        /// <summary>
        /// Only the parameter named by pFilter is written; the other three keep their stored
        /// values.
        /// </summary>
        private async Task funcSaveFilterAsync(string pFilter)
        {

            string varProcess = processComboBox.SelectedItem?.ToString() ?? "Todos";

            string varStatus = statusComboBox.SelectedItem?.ToString() ?? "Todos";

            string varTruck = truckComboBox.SelectedItem?.ToString() ?? "Todos";

            string varStep = stepComboBox.SelectedItem?.ToString() ?? "Todos";

            // An unknown pFilter writes nothing, and the four branches compare with
            // clsFunction.IsEqual.
            if (clsFunction.IsEqual(pFilter, "PROCESS"))
                await _clsDataParameter.funcSetAsync($"PortSelectedProcess", varProcess, false, false);

            else if (clsFunction.IsEqual(pFilter, "TRUCK"))
            {
                await _clsDataParameter.funcSetAsync($"PortSelectedTruck", varTruck, false, false);
            }

            else if (clsFunction.IsEqual(pFilter, "STEP"))
            {
                await _clsDataParameter.funcSetAsync($"PortSelectedStep", varStep, false, false);
            }

            else if (clsFunction.IsEqual(pFilter, "PROCESS_STATUS"))
            {
                await _clsDataParameter.funcSetAsync($"PortSelectedStatus", varStatus, false, false);
            }

        }

        /// <summary>
        /// Selects the stored choices in the toolbar order: process, status, truck, step. Each
        /// assignment can trigger its combo's SelectedIndexChanged handler.
        /// </summary>
        private async Task funcLoadFilters()
        {
            processComboBox.SelectedItem = await funcGetValueAsync("PortSelectedProcess");

            statusComboBox.SelectedItem = await funcGetValueAsync("PortSelectedStatus");

            truckComboBox.SelectedItem = await funcGetValueAsync("PortSelectedTruck");

            stepComboBox.SelectedItem = await funcGetValueAsync("PortSelectedStep");
        }
        public async Task<string> funcGetValueAsync(string pParameter, bool pBuffer = true)
        {
            string varValor = await _clsDataParameter.funcGetAsync(pParameter, pBuffer, false, false);
            if (clsFunction.IsEmpty(varValor))
            {
                varValor = "Todos";
            }
            return varValor;
        }

        /// <summary>
        /// Row model for both levels of the tree: headers hold SubProc data and children, child
        /// rows hold one step each with an empty Children list.
        /// </summary>
        public class clsOlvPortaria : ICloneable
        {
            /// <summary>
            /// On headers this is the SubProc ID; on child rows it is the SubProcStepID.
            /// lsvData_ButtonClick and lsvData_DoubleClick rely on this split.
            /// </summary>
            public string ID { get; set; }
            /// <summary>
            /// Headers show their SubProc ID; child rows show their 1..N position within the
            /// SubProc.
            /// </summary>
            public string visual_ID { get; set; }
            /// <summary>
            /// Holds the SubProc ID on both levels, because children copy it from their header.
            /// </summary>
            public string Process_Id { get; set; }
            public string Process { get; set; }
            public string Truck { get; set; }
            public string TruckDesc { get; set; }
            public string Driver { get; set; }
            public string DriverDesc { get; set; }
            public string step { get; set; }
            public string DtIni { get; set; }
            public string DtFim { get; set; }
            public string duration { get; set; }
            public string regDuration { get; set; }
            public string stepsTime { get; set; }
            public string stepDuration { get; set; }
            public string docs { get; set; }
            public string user { get; set; }
            /// <summary>
            /// "X" marks a finished SubProc; the status filter, the header image and the continue
            /// button all test for it.
            /// </summary>
            public string SubProcFinished { get; set; }
            public string SubProcContinue { get; set; }
            /// <summary>
            /// Filled from the SubProc's Filial on headers only; it is passed to RegisterPortaria
            /// as Planta.
            /// </summary>
            public string Planta { get; set; }
            public string Parceiro { get; set; }
            /// <summary>
            /// Headers take the process's ProcInOut; child rows get an empty string.
            /// </summary>
            public string IsOut { get; set; }

            /// <summary>
            /// Initialized so every row has a non-null list; the getters and Children.Count checks
            /// read it directly.
            /// </summary>
            public List<clsOlvPortaria> Children { get; set; } = new List<clsOlvPortaria>();

            /// <summary>
            /// Shallow copy: strings and the Children reference are shared with the source, so only
            /// reassigning fields on the original leaves the clone untouched.
            /// </summary>
            public clsOlvPortaria GetClone()
            {
                return (clsOlvPortaria)this.MemberwiseClone();
            }

            /// <summary>
            /// The explicit ICloneable implementation returns the same shallow copy as GetClone.
            /// </summary>
            object ICloneable.Clone()
            {
                return this.MemberwiseClone();
            }
        }

        /// <summary>
        /// The toolbar icon and the "Novo Registro" button share the same action.
        /// </summary>
        private void tsbNewRecord_Click(object sender, EventArgs e)
        {
            newRegister_Click(sender, e);
        }

        #region Componentes do Formulário

        /// <summary>
        /// The components container disposes of the context menu and image list that
        /// InitializeComponent created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and the grid. The status combo gets its three fixed items here, while
        /// the process, truck and step combos are filled on each load.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTabPortaria));
            this.contextMenuDocs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbNewRecord = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.processComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.statusComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.truckComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.stepComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.newRegister = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.NewTruck = new System.Windows.Forms.ToolStripMenuItem();
            this.NewDriver = new System.Windows.Forms.ToolStripMenuItem();
            this.NewProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.helpBtn = new System.Windows.Forms.ToolStripButton();
            this.lsvData = new BrightIdeasSoftware.TreeListView();
            this.visual_ID = new BrightIdeasSoftware.OLVColumn();
            this.subprocContinue = new BrightIdeasSoftware.OLVColumn();
            this.Process_Id = new BrightIdeasSoftware.OLVColumn();
            this.Process = new BrightIdeasSoftware.OLVColumn();
            this.Truck = new BrightIdeasSoftware.OLVColumn();
            this.Driver = new BrightIdeasSoftware.OLVColumn();
            this.Parceiro = new BrightIdeasSoftware.OLVColumn();
            this.step = new BrightIdeasSoftware.OLVColumn();
            this.DtIni = new BrightIdeasSoftware.OLVColumn();
            this.DtFim = new BrightIdeasSoftware.OLVColumn();
            this.duration = new BrightIdeasSoftware.OLVColumn();
            this.regDuration = new BrightIdeasSoftware.OLVColumn();
            this.stepsTime = new BrightIdeasSoftware.OLVColumn();
            this.stepDuration = new BrightIdeasSoftware.OLVColumn();
            this.docs = new BrightIdeasSoftware.OLVColumn();
            this.user = new BrightIdeasSoftware.OLVColumn();
            this.imageListDocs = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuDocs
            // 
            this.contextMenuDocs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuDocs.Name = "contextMenuDocs";
            this.contextMenuDocs.Size = new System.Drawing.Size(61, 4);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNewRecord,
            this.toolStripSeparator7,
            this.toolStripLabel1,
            this.processComboBox,
            this.toolStripSeparator1,
            this.toolStripLabel2,
            this.statusComboBox,
            this.toolStripSeparator3,
            this.toolStripLabel3,
            this.truckComboBox,
            this.toolStripSeparator4,
            this.toolStripLabel4,
            this.stepComboBox,
            this.toolStripSeparator6,
            this.newRegister,
            this.toolStripSeparator2,
            this.toolStripDropDownButton1,
            this.toolStripSeparator5,
            this.helpBtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1094, 29);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbNewRecord
            // 
            this.tsbNewRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNewRecord.Image = Resources.image_add_object;
            this.tsbNewRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNewRecord.Name = "tsbNewRecord";
            this.tsbNewRecord.Size = new System.Drawing.Size(24, 26);
            this.tsbNewRecord.ToolTipText = "Iniciar novo processo";
            this.tsbNewRecord.Click += new System.EventHandler(this.tsbNewRecord_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 29);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(57, 26);
            this.toolStripLabel1.Text = "Processo:";
            // 
            // processComboBox
            // 
            this.processComboBox.Name = "processComboBox";
            this.processComboBox.Size = new System.Drawing.Size(121, 29);
            this.processComboBox.SelectedIndexChanged += new System.EventHandler(this.processComboBox_SelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 29);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(42, 26);
            this.toolStripLabel2.Text = "Status:";
            // 
            // statusComboBox
            // 
            this.statusComboBox.Items.AddRange(new object[] {
            "Todos",
            "Em andamento",
            "Finalizado"});
            this.statusComboBox.Name = "statusComboBox";
            this.statusComboBox.Size = new System.Drawing.Size(121, 29);
            this.statusComboBox.SelectedIndexChanged += new System.EventHandler(this.statusComboBox_SelectedIndexChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 29);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(65, 26);
            this.toolStripLabel3.Text = "Caminhão:";
            // 
            // truckComboBox
            // 
            this.truckComboBox.Name = "truckComboBox";
            this.truckComboBox.Size = new System.Drawing.Size(121, 29);
            this.truckComboBox.SelectedIndexChanged += new System.EventHandler(this.truckComboBox_SelectedIndexChanged);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 29);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(39, 26);
            this.toolStripLabel4.Text = "Etapa:";
            // 
            // stepComboBox
            // 
            this.stepComboBox.Name = "stepComboBox";
            this.stepComboBox.Size = new System.Drawing.Size(121, 29);
            this.stepComboBox.SelectedIndexChanged += new System.EventHandler(this.stepComboBox_SelectedIndexChanged);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 29);
            // 
            // newRegister
            // 
            this.newRegister.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.newRegister.Image = Resources.image_add_object;
            this.newRegister.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.newRegister.Name = "newRegister";
            this.newRegister.Size = new System.Drawing.Size(106, 26);
            this.newRegister.Text = "Novo Registro";
            this.newRegister.Click += new System.EventHandler(this.newRegister_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 29);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewTruck,
            this.NewDriver,
            this.NewProcess});
            this.toolStripDropDownButton1.Image = Resources.image_add_object;
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(90, 26);
            this.toolStripDropDownButton1.Text = "Cadastrar";
            // 
            // NewTruck
            // 
            this.NewTruck.Image = Resources.image_add_object;
            this.NewTruck.Name = "NewTruck";
            this.NewTruck.Size = new System.Drawing.Size(182, 22);
            this.NewTruck.Text = "Cadastrar Caminhão";
            this.NewTruck.Click += new System.EventHandler(this.NewTruck_Click);
            // 
            // NewDriver
            // 
            this.NewDriver.Image = Resources.image_add_object;
            this.NewDriver.Name = "NewDriver";
            this.NewDriver.Size = new System.Drawing.Size(182, 22);
            this.NewDriver.Text = "Cadastrar Motorista";
            this.NewDriver.Click += new System.EventHandler(this.NewDriver_Click);
            // 
            // NewProcess
            // 
            this.NewProcess.Image = Resources.image_add_object;
            this.NewProcess.Name = "NewProcess";
            this.NewProcess.Size = new System.Drawing.Size(182, 22);
            this.NewProcess.Text = "Cadastrar Processos";
            this.NewProcess.Click += new System.EventHandler(this.NewProcess_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 29);
            // 
            // helpBtn
            // 
            this.helpBtn.BackColor = System.Drawing.Color.CornflowerBlue;
            this.helpBtn.ForeColor = System.Drawing.SystemColors.Window;
            this.helpBtn.Image = Resources.image_form_help;
            this.helpBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.helpBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpBtn.Name = "helpBtn";
            this.helpBtn.Size = new System.Drawing.Size(74, 26);
            this.helpBtn.Click += new System.EventHandler(this.helpBtn_Click);
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add(this.visual_ID);
            this.lsvData.AllColumns.Add(this.subprocContinue);
            this.lsvData.AllColumns.Add(this.Process_Id);
            this.lsvData.AllColumns.Add(this.Process);
            this.lsvData.AllColumns.Add(this.step);
            this.lsvData.AllColumns.Add(this.Truck);
            this.lsvData.AllColumns.Add(this.Driver);
            this.lsvData.AllColumns.Add(this.Parceiro);
            this.lsvData.AllColumns.Add(this.DtIni);
            this.lsvData.AllColumns.Add(this.DtFim);
            this.lsvData.AllColumns.Add(this.duration);
            this.lsvData.AllColumns.Add(this.regDuration);
            this.lsvData.AllColumns.Add(this.stepsTime);
            this.lsvData.AllColumns.Add(this.stepDuration);
            this.lsvData.AllColumns.Add(this.docs);
            this.lsvData.AllColumns.Add(this.user);
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.visual_ID,
            this.subprocContinue,
            this.Process_Id,
            this.Process,
            this.step,
            this.Truck,
            this.Driver,
            this.Parceiro,
            this.DtIni,
            this.DtFim,
            this.duration,
            this.regDuration,
            this.stepsTime,
            this.stepDuration,
            this.docs,
            this.user});
            this.lsvData.ContextMenuStrip = this.contextMenuDocs;
            this.lsvData.Cursor = System.Windows.Forms.Cursors.Default;
            this.lsvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsvData.EmptyListMsg = "";
            this.lsvData.FullRowSelect = true;
            this.lsvData.GridLines = true;
            this.lsvData.HideSelection = false;
            this.lsvData.Location = new System.Drawing.Point(0, 29);
            this.lsvData.Margin = new System.Windows.Forms.Padding(6);
            this.lsvData.MenuLabelColumns = "Colunas";
            this.lsvData.MenuLabelGroupBy = "Agrupar por \'{0}\'";
            this.lsvData.MenuLabelLockGroupingOn = "Fixar  grupo em \'{0}\'";
            this.lsvData.MenuLabelSelectColumns = "Selecionar colunas...";
            this.lsvData.MenuLabelSortAscending = "Ordenar crescente por \'{0}\'";
            this.lsvData.MenuLabelSortDescending = "Ordenar decrescente por \'{0}\'";
            this.lsvData.MenuLabelTurnOffGroups = "Desativar agrupamento";
            this.lsvData.MenuLabelUnlockGroupingOn = "Desafixar grupo em \'{0}\'";
            this.lsvData.MenuLabelUnsort = "Remover ordenação";
            this.lsvData.Name = "lsvData";
            this.lsvData.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.ModelDialog;
            this.lsvData.ShowGroups = false;
            this.lsvData.ShowImagesOnSubItems = true;
            this.lsvData.Size = new System.Drawing.Size(1094, 449);
            this.lsvData.SmallImageList = this.imageListDocs;
            this.lsvData.TabIndex = 3;
            this.lsvData.UseCellFormatEvents = true;
            this.lsvData.UseCompatibleStateImageBehavior = false;
            this.lsvData.UseFilterIndicator = true;
            this.lsvData.UseFiltering = true;
            this.lsvData.UseHotControls = false;
            this.lsvData.UseHyperlinks = true;
            this.lsvData.View = System.Windows.Forms.View.Details;
            this.lsvData.VirtualMode = true;
            this.lsvData.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lsvData_ColumnWidthChanged);
            this.lsvData.DoubleClick += new System.EventHandler(this.lsvData_DoubleClick);
            // 
            // visual_ID
            // 
            this.visual_ID.AspectName = "visual_ID";
            this.visual_ID.Text = "ID";
            this.visual_ID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // subprocContinue
            // 
            this.subprocContinue.AspectName = "subproccontinue";
            this.subprocContinue.HeaderFont = new System.Drawing.Font("Microsoft Tai Le", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subprocContinue.Text = "🛈";
            this.subprocContinue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.subprocContinue.ToolTipText = "Continuar processo";
            this.subprocContinue.Width = 50;
            // 
            // Process_Id
            // 
            this.Process_Id.AspectName = "Process_Id";
            this.Process_Id.Text = "ID do Processo";
            this.Process_Id.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Process_Id.Width = 97;
            // 
            // Process
            // 
            this.Process.AspectName = "Process";
            this.Process.Text = "Processo";
            this.Process.Width = 120;
            // 
            // Truck
            // 
            this.Truck.AspectName = "TruckDesc";
            this.Truck.Text = "Caminhão";
            this.Truck.Width = 120;
            // 
            // Driver
            // 
            this.Driver.AspectName = "DriverDesc";
            this.Driver.Text = "Motorista";
            this.Driver.Width = 120;
            // 
            // Parceiro
            // 
            this.Parceiro.AspectName = "Parceiro";
            this.Parceiro.Text = "Parceiro";
            this.Parceiro.Width = 160;
            // 
            // step
            // 
            this.step.AspectName = "step";
            this.step.Text = "Etapa";
            this.step.Width = 120;
            // 
            // DtIni
            // 
            this.DtIni.AspectName = "DtIni";
            this.DtIni.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.DtIni.Text = "Data Inicio";
            this.DtIni.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.DtIni.Width = 100;
            // 
            // DtFim
            // 
            this.DtFim.AspectName = "DtFim";
            this.DtFim.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.DtFim.Text = "Data Fim";
            this.DtFim.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.DtFim.Width = 100;
            // 
            // duration
            // 
            this.duration.AspectName = "duration";
            this.duration.Text = "Duração processo";
            this.duration.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.duration.Width = 70;
            // 
            // regDuration
            // 
            this.regDuration.AspectName = "regDuration";
            this.regDuration.Text = "Duração registro";
            this.regDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.regDuration.Width = 70;
            // 
            // stepsTime
            // 
            this.stepsTime.AspectName = "stepsTime";
            this.stepsTime.Text = "Tempo entre etapas";
            this.stepsTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.stepsTime.Width = 160;
            // 
            // stepDuration
            // 
            this.stepDuration.AspectName = "stepDuration";
            this.stepDuration.Text = "Duração da etapa";
            this.stepDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.stepDuration.Width = 160;
            // 
            // docs
            // 
            this.docs.AspectName = "docs";
            this.docs.Text = "Documentos";
            this.docs.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.docs.Width = 100;
            // 
            // user
            // 
            this.user.AspectName = "user";
            this.user.Text = "Operador";
            this.user.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.user.Width = 120;
            // 
            // imageListDocs
            // 
            this.imageListDocs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDocs.ImageStream")));
            this.imageListDocs.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListDocs.Images.SetKeyName(0, "image_working.png");
            this.imageListDocs.Images.SetKeyName(1, "image_lancfiscal.png");
            // 
            // frmTabPortaria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1094, 478);
            this.ControlBox = false;
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmTabPortaria";
            this.Text = "frmTabPortaria";
            this.Load += new System.EventHandler(this.frmTabPortaria_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

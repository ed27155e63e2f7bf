/*
 * Lists trucks in a checkbox list and lets the user add, edit, view or delete them, or pick one
 * truck to hand back to the caller. Every list load goes through funcLoadViewAsync, and create,
 * edit and delete each reload afterwards so the list reflects the data store. funcDefineTruck
 * decides which truck is picked and stores it in _selectTruck, which the caller reads through
 * funcGetTruck once the dialog closes. funcGetDocItemList turns the checked rows into the working
 * set for view, edit and delete. Column order, width and visibility changes are written to a
 * register under keys built from form, list and column names, but only after _ColumnsLoaded is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using data.fiscal;
using data.fiscal.io;
using manager.fiscal.io;
using screen.fiscal.io;
using util.fiscal.io;
using Monitor;
using System.Threading.Tasks;
using System.Drawing;

namespace Monitor.DriverManager
{
    public partial class frmTruckManager : Form
    {
        private clsDataTruck _clsDataHandler = new clsDataTruck();
        private Truck _clsObjItem;
        /// <summary>
        /// Starts as an empty Truck, but funcDefineTruck resets it to null first, so after a failed
        /// pick funcGetTruck returns null.
        /// </summary>
        private Truck _selectTruck = new Truck();

        /// <summary>
        /// Blocks the column handlers from persisting the layout while funcSetListViewConfig is
        /// restoring it.
        /// </summary>
        private bool _ColumnsLoaded;

        /// <summary>
        /// With pNotSelect the form is management only: Confirm is hidden and Cancel takes its
        /// position. A call with no arguments binds to the parameterless constructor below, so this
        /// one runs only when the flag is passed explicitly.
        /// </summary>
        public frmTruckManager(bool pNotSelect = false)
        {
            InitializeComponent();
            if (pNotSelect)
            {
                btConfirmar.Visible = false;
                btCancelar.Left = btConfirmar.Left;
            }
        }

        public frmTruckManager()
        {
            InitializeComponent();
        }

        private async void frmTruckManager_Load(object sender, EventArgs e)
        {
            // The flag stays false around configuration so restoring saved widths or order does
            // not write the same values back.
            _ColumnsLoaded = false;
            funcSetListViewConfig(lsvData);
            _ColumnsLoaded = true;

            if (clsFunction.IsAdmin)
            {
                clsScreenGeral.funcCheckListViewDdic(typeof(Truck), lsvData);
            }

            await funcLoadViewAsync();
        }

        /// <summary>
        /// Replaces the whole list content with a fresh fetch; always returns true.
        /// </summary>
        private async Task<bool> funcLoadViewAsync()
        {
            var varListItens = await _clsDataHandler.funcGetListAsync();

            lsvData.BeginUpdate();
            lsvData.SuspendLayout();

            lsvData.SetObjects(varListItens);

            lsvData.EndUpdate();
            lsvData.ResumeLayout();
            return true;
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lsvData_DoubleClick(object sender, EventArgs e)
        {
            // Confirm being visible means the form is in pick mode, so a double-click selects and
            // closes; otherwise it opens the checked truck read-only.
            if (btConfirmar.Visible)
            {
                if (!funcDefineTruck())
                {
                    return;
                }
                this.Close();
            }
            else
            {
                var varListItens = funcGetDocItemList(false, true);

                // With more than one truck checked only the message shows; with none nothing
                // happens.
                if (varListItens.Count() > 1)
                {
                    MessageBox.Show("Somente 1 caminhão pode ser visualizado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                if (varListItens.Count() == 1)
                {
                    using (var frm = new frmTruckCreate(varListItens.FirstOrDefault(), "READ"))
                    {
                        frm.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The button's DialogResult is OK, so funcDefineTruck sets None on failure to keep the
        /// modal dialog open.
        /// </summary>
        private void btConfirmar_Click(object sender, EventArgs e)
        {
            if (!funcDefineTruck())
            {
                return;
            }
            this.Close();
        }

        public Truck funcGetTruck()
        {
            return _selectTruck;
        }

        /// <summary>
        /// The focused row is used only when no box is checked; otherwise exactly one checked truck
        /// is required. Example: two checked trucks give the "only 1" message, DialogResult None
        /// and false, and _selectTruck stays null.
        /// </summary>
        private bool funcDefineTruck()
        {
            _selectTruck = null;
            if ((lsvData.CheckedObjects.Count <= 0) && (lsvData.FocusedObject != null))
            {
                _selectTruck = (Truck)lsvData.FocusedObject;
            }
            if (_selectTruck != null)
            {
                DialogResult = DialogResult.OK;
                return true;
            }

            if (lsvData.CheckedObjects.Count <= 0)
            {
                MessageBox.Show("Nenhum caminhão foi selecionado.", "Fiscal.io Monitor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
                return false;
            }
            if (lsvData.CheckedObjects.Count > 1)
            {
                MessageBox.Show("Somente 1 caminhão pode ser selecionado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
                return false;
            }

            // The count is exactly one here, so the loop just takes that single checked object.
            foreach (Truck varDrv in lsvData.CheckedObjects)
            {
                _selectTruck = varDrv;
                break;
            }

            DialogResult = DialogResult.OK;
            return true;
        }

        private void frmTruckManager_Leave(object sender, EventArgs e)
        {
            _clsObjItem = null;
        }

        /// <summary>
        /// The designer also wires the reorder and width events on lsvData; visibility events are
        /// wired only here, once per column in AllColumns.
        /// </summary>
        private void funcSetListViewConfig(ObjectListView pListView)
        {
            clsScreenGeral.funcSetColumnsObjectListView(this, pListView);

            pListView.ColumnReordered += ObjListView_ColumnReordered;
            pListView.ColumnWidthChanged += ObjListView_ColumnWidthChanged;

            foreach (OLVColumn varColumn in pListView.AllColumns)
            {
                varColumn.VisibilityChanged += OlvColumn_VisibilityChanged;
            }
        }

        private void ObjListView_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            if (!_ColumnsLoaded) return;

            var objList = (ObjectListView)sender;
            if (objList == null) return;

            string colName = clsScreenGeral.funcGetColumnName(objList.AllColumns[e.Header.Index]);
            if (string.IsNullOrEmpty(colName)) return;

            // Stores the new display position under "<form>-<list>-<column>-Order".
            clsFunction.funcSetRegisterValue(this.Name + "-" + objList.Name + "-" + colName + "-Order", e.NewDisplayIndex.ToString(), false);
        }

        private void ObjListView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (!_ColumnsLoaded) return;

            var objList = (ObjectListView)sender;
            if (objList == null) return;

            var varColumn = objList.AllColumns[e.ColumnIndex];
            string colName = clsScreenGeral.funcGetColumnName(varColumn);
            if (string.IsNullOrEmpty(colName)) return;

            // Stores the column's current width under "<form>-<list>-<column>-Width".
            clsFunction.funcSetRegisterValue(this.Name + "-" + objList.Name + "-" + colName + "-Width", varColumn.Width.ToString(), false);
        }

        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            if (!_ColumnsLoaded) return;

            var colObj = (OLVColumn)sender;
            if (colObj == null) return;

            string colName = clsScreenGeral.funcGetColumnName(colObj);
            if (string.IsNullOrEmpty(colName)) return;

            // The stored value is "X" when the column is hidden and an empty string when it is
            // shown again.
            string key = this.Name + "-" + lsvData.Name + "-" + colName + "-Hidden";
            if (!colObj.IsVisible)
            {
                clsFunction.funcSetRegisterValue(key, "X", false);
            }
            else
            {
                clsFunction.funcSetRegisterValue(key, string.Empty, false);
            }
        }

        private void tstSearchText_TextChanged(object sender, EventArgs e)
        {
            funcSearchByText(tstSearchText.Text);
        }

        private void funcSearchByText(string pSearchText)
        {
            // An empty search removes the text filter and shows every row again.
            if (clsFunction.IsEmpty(pSearchText))
            {
                lsvData.AdditionalFilter = null;
            }
            else
            {
                var filter = TextMatchFilter.Contains(lsvData, pSearchText);
                // The highlight renderer is created only once, with the first non-empty filter,
                // and not replaced on later searches.
                if (lsvData.DefaultRenderer == null)
                {
                    lsvData.DefaultRenderer = new HighlightTextRenderer(filter);
                }
                lsvData.AdditionalFilter = filter;
            }

            // Groups are built from the filtered rows, so they must be rebuilt when the filter
            // changes.
            if (lsvData.ShowGroups)
            {
                lsvData.BuildGroups();
            }
        }

        private async void btNovo_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("TRUCK-MANAGER", "INSERT", true))
            {
                return;
            }

            using (var frm = new frmTruckCreate())
            {
                frm.ShowDialog(this);
            }

            // Reloads whatever the dialog result, including when the create dialog was cancelled.
            await funcLoadViewAsync();
        }

        private async void btExcluir_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("TRUCK-MANAGER", "DELETE", true))
            {
                return;
            }

            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // Shows a loading image on the button during the delete; finally restores the
                // normal icon even if an exception occurs.
                btExcluir.Image = Resources.gif_loading;
                varclsReturnFunc = await funcDeleteTruckList(lsvData);

                await funcLoadViewAsync();
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            finally
            {
                btExcluir.Image = Resources.image_delete_object;
                Cursor.Current = Cursors.Default;
            }
        }

        private async Task<clsReturn> funcDeleteTruckList(ObjectListView pListView)
        {
            var varclsReturnFunc = new clsReturn();
            var varclsDataSubProc = new clsDataSubProc();

            // Repeats the DELETE access check, so this method refuses on its own as well as
            // through the button.
            if (!await clsScreenGeral.funcHasAccessAsync("TRUCK-MANAGER", "DELETE", true))
            {
                return varclsReturnFunc;
            }
            try
            {
                var varListItens = funcGetDocItemList(false, true);

                if (varListItens.Count <= 0)
                {
                    return varclsReturnFunc;
                }

                var varQuest = MessageBox.Show("Confirma a exclusão de todos os caminhões selecionados?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (varQuest == DialogResult.No)
                {
                    return varclsReturnFunc;
                }

                string varTruckIdents = string.Empty;
                int varCounter = 0;

                // Each checked truck is deleted separately; a truck whose plate still has
                // subprocesses is skipped and its plate collected for the message.
                foreach (var varDriverItem in varListItens)
                {
                    if (await varclsDataSubProc.funcGetTotalByTruckKeyAsync(varDriverItem.Placa) > 0)
                    {
                        // Example: blocked plates P1 and P2 build " (P1)  (P2) " with counter 2,
                        // which selects the plural message.
                        varTruckIdents += " (" + varDriverItem.Placa + ") ";
                        varCounter += 1;
                    }
                    else
                    {
                        await _clsDataHandler.funcDeleteAsync(varDriverItem);
                    }
                }
                if (!clsFunction.IsEmpty(varTruckIdents))
                {
                    MessageBox.Show((varCounter > 1) ?
                        ("Os caminhões (" + varTruckIdents + ") não foram excluídos, pois já estão vinculados a um subprocesso") :
                        ("O caminhão (" + varTruckIdents + ") não foi excluído, pois já está vinculado a um subprocesso."),
                        "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                varclsReturnFunc.AddException(e);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds the working set from the focused row and/or the checked rows; callers here always
        /// pass (false, true), meaning checked rows only.
        /// </summary>
        private List<Truck> funcGetDocItemList(bool pFocused, bool pChecked)
        {
            var varListItens = new List<Truck>();
            Truck varItem = new Truck();

            if (pFocused)
            {
                if (lsvData.FocusedItem != null)
                {
                    try
                    {
                        // A failed lookup or cast is swallowed and leaves the focused item out.
                        varItem = (Truck)lsvData.GetItem(lsvData.FocusedItem.Index).RowObject;
                        varListItens.Add(varItem);
                    }
                    catch
                    {
                        varItem = new Truck();
                    }
                }
            }
            if (pChecked)
            {
                foreach (Truck varItemChecked in lsvData.CheckedObjects)
                {
                    // When the focused item is already in the list, the same checked object is not
                    // added twice.
                    if ((!pFocused) || (!varItemChecked.Equals(varItem)))
                    {
                        varListItens.Add(varItemChecked);
                    }
                }

                if (varListItens.Count > 0)
                {
                    // Intersect keeps only items still present in the list, removes duplicates and
                    // returns them in the list's own order.
                    varListItens = (from ObjList in lsvData.Objects.Cast<Truck>()
                                    .Intersect(varListItens)
                                    select ObjList).ToList();
                }
            }
            if ((!pFocused) && (!pChecked))
            {
                // With neither flag set, returns the visible filtered rows, or every row when the
                // filter leaves none.
                varListItens = (from ObjList in lsvData.FilteredObjects.Cast<Truck>() select ObjList).ToList();

                if (varListItens.Count <= 0)
                {
                    varListItens = (from ObjList in lsvData.Objects.Cast<Truck>() select ObjList).ToList();
                }
            }

            return varListItens;
        }

        private async void btEditar_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("TRUCK-MANAGER", "EDIT", true))
            {
                return;
            }

            var varListItens = funcGetDocItemList(false, true);

            // Same rule as the read-only view: several checked trucks only show a message, and
            // none does nothing.
            if (varListItens.Count() > 1)
            {
                MessageBox.Show("Somente 1 caminhão pode ser editado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (varListItens.Count() == 1)
            {
                using (var frm = new frmTruckCreate(varListItens.FirstOrDefault(), "PUT"))
                {
                    frm.ShowDialog(this);
                }
                // Reloads only after an edit dialog was shown.
                await funcLoadViewAsync();
            }
        }
    }
}

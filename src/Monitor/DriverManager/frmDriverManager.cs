/*
 * Shows all drivers in a filterable list where the user can add, edit and delete them and, unless
 * built with pNotSelect, pick one driver for the caller. Load applies the saved column layout
 * while _ColumnsLoaded is false, installs the cell formatters and then fetches the list. Confirm
 * and double-click both go through funcDefineDriver, which validates the choice, stores it in
 * _selectDriver and sets DialogResult; the caller reads it with funcGetDriver after the dialog
 * closes. Column order, width and visibility changes are written through
 * clsFunction.funcSetRegisterValue under keys built from the form, list and column names.
 */
using BrightIdeasSoftware;
using data.fiscal.io;
using screen.fiscal.io;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor.DriverManager
{
    public partial class frmDriverManager : Form
    {
        private clsDataDriver _clsDataHandler = new clsDataDriver();
        private Driver _clsObjItem;
        private bool _ColumnsLoaded;
        /// <summary>
        /// Used only to remove a deleted driver's attachments in funcDeleteFromDocBinaryAsync.
        /// </summary>
        private clsDataDocBinary _clsDataDocBinary = new clsDataDocBinary();
        /// <summary>
        /// Starts as an empty Driver, so funcGetDriver returns a non-null object even if nothing
        /// was confirmed. After a rejected choice it can be null or hold the rejected driver, so
        /// callers should check DialogResult first.
        /// </summary>
        private Driver _selectDriver = new Driver();

        /// <summary>
        /// With new frmDriverManager() C# picks this overload over the optional-parameter one, so
        /// the confirm button stays visible.
        /// </summary>
        public frmDriverManager()
        {
            InitializeComponent();
        }

        public frmDriverManager( bool pNotSelect = false )
        {
            InitializeComponent();
            // Hiding Confirmar also switches double-click from selecting to read-only viewing,
            // because lsvData_DoubleClick branches on btConfirmar.Visible.
            if (pNotSelect == true)
            {
                btConfirmar.Visible = false;
                btCancelar.Left = btConfirmar.Left;
            }
        }

        private async void frmDriverManager_Load( object sender, EventArgs e )
        {
            // The layout handlers return early while this is false, so applying the saved layout
            // does not write the same values back.
            _ColumnsLoaded = false;
            funcSetListViewConfig( lsvData );
            _ColumnsLoaded = true;

            if (clsFunction.IsAdmin == true)
                clsScreenGeral.funcCheckListViewDdic( typeof( Driver ), lsvData );

            // Aspect getters are set before the objects arrive, so the first render already shows
            // formatted values.
            funcDefineListViewFeatures();
            await funcLoadViewAsync();
        }

        /// <summary>
        /// Função de definição dos valores exibidos nas colunas do list view
        /// </summary>
        private void funcDefineListViewFeatures()
        {
            this.olvIsAuthorized.AspectGetter = delegate ( Object x )
            {
                Driver ObjItem = (Driver)x;

                if (ObjItem == null)
                    return null;

                // Only "S" shows "Sim"; "N", empty or any other value shows "Não".
                return clsFunction.IsEqual( ObjItem.IsAuthorized, "S" ) ? "Sim" : "Não";
            };

            this.olvCpf.AspectGetter = delegate ( Object x )
            {
                Driver ObjItem = (Driver)x;

                if (ObjItem == null)
                    return null;

                return clsFunction.funcFormatDoc( ObjItem.CPF );
            };
        }

        /// <summary>
        /// Carga da lista de motoristas no list view lsvData
        /// </summary>
        private async Task<bool> funcLoadViewAsync()
        {
            List<Driver> LstObjItem;

            // The whole list is fetched again on every call; SetObjects replaces all rows. An
            // exception from the fetch reaches the caller, otherwise the result is always true.
            LstObjItem = await _clsDataHandler.funcGetListAsync();

            lsvData.BeginUpdate();
            lsvData.SuspendLayout();
            lsvData.SetObjects( LstObjItem );
            lsvData.EndUpdate();
            lsvData.ResumeLayout();

            return true;
        }

        private void btCancelar_Click( object sender, EventArgs e )
        {
            this.Close();
        }

        private void lsvData_DoubleClick( object sender, EventArgs e )
        {
            if (btConfirmar.Visible == true)
            {
                if (funcDefineDriver() == false)
                    return;

                this.Close();
            }
            else
            {
                // Only checked rows count here, not the row that was double-clicked; with nothing
                // checked no dialog opens, and with two or more only the message is shown.
                var lst = funcGetDocItemList( false, true );

                if (lst.Count > 1)
                    MessageBox.Show( "Somente 1 motorista pode ser visualizado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );

                if (lst.Count == 1)
                    using (var varfrmShowDriver = new manager.fiscal.io.frmDriverCreate( lst.FirstOrDefault(), "READ" ))
                        varfrmShowDriver.ShowDialog();
            }
        }

        private void btConfirmar_Click( object sender, EventArgs e )
        {
            if (funcDefineDriver() == false)
                return;

            this.Close();
        }

        public Driver funcGetDriver()
        {
            return _selectDriver;
        }

        /// <summary>
        /// Picks the driver to return and sets DialogResult: OK lets the modal form close, None
        /// keeps it open even though Confirmar's own DialogResult is OK. A focused row is used only
        /// when nothing is checked, and that path checks authorization but not the licence date.
        /// </summary>
        private bool funcDefineDriver()
        {
            string DtCnhExpire;

            _selectDriver = null;

            // Example: no checked rows and a focused row makes that driver the choice; one checked
            // row overrides the focus.
            if (lsvData.CheckedObjects.Count <= 0 && lsvData.FocusedObject != null)
                _selectDriver = (Driver)lsvData.FocusedObject;

            if (_selectDriver != null)
            {
                if (clsFunction.IsEqual( _selectDriver.IsAuthorized, "N" ) == true)
                {
                    MessageBox.Show( "Motorista selecionado não autorizado.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );
                    this.DialogResult = DialogResult.None;

                    return false;
                }

                this.DialogResult = DialogResult.OK;

                return true;
            }

            if (lsvData.CheckedObjects.Count <= 0)
            {
                MessageBox.Show( "Nenhum motorista foi selecionado.", "Fiscal.io Monitor", MessageBoxButtons.OK, MessageBoxIcon.Information );
                this.DialogResult = DialogResult.None;

                return false;
            }

            if (lsvData.CheckedObjects.Count > 1)
            {
                MessageBox.Show( "Somente 1 motorista pode ser selecionado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );
                this.DialogResult = DialogResult.None;

                return false;
            }

            // The count checks above guarantee exactly one checked object here.
            foreach (var SelItem in lsvData.CheckedObjects)
            {
                _selectDriver = (Driver)SelItem;
                break;
            }

            DtCnhExpire = clsFunction.funcClear( _selectDriver.DtCnhExpire );

            // An empty date skips the check. A licence is rejected only when its date is earlier
            // than today minus 30 days: one that expired 10 days ago still passes, one that
            // expired 31 days ago fails.
            if (clsFunction.IsEmpty( DtCnhExpire ) == false)
                if (clsFunction.funcGetBrlDate( DtCnhExpire ) < DateTime.Now.AddDays( -30 ))
                {
                    MessageBox.Show( "Carteira de Motorista Vencida. Favor atualizar.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );
                    this.DialogResult = DialogResult.None;

                    return false;
                }

            if (clsFunction.IsEqual( _selectDriver.IsAuthorized, "N" ) == true)
            {
                MessageBox.Show( "Motorista selecionado não autorizado.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );
                this.DialogResult = DialogResult.None;

                return false;
            }

            this.DialogResult = DialogResult.OK;

            return true;
        }

        private void frmDriverManager_Leave( object sender, EventArgs e )
        {
            _clsObjItem = null;
        }

        private void funcSetListViewConfig( ObjectListView pListView )
        {
            // Runs while _ColumnsLoaded is false; the handlers attached below start saving only
            // after Load sets it true.
            clsScreenGeral.funcSetColumnsObjectListView( this, pListView );
            pListView.ColumnReordered += ObjListView_ColumnReordered;
            pListView.ColumnWidthChanged += ObjListView_ColumnWidthChanged;

            // Every column in AllColumns is subscribed, including those not currently shown, so
            // re-showing a hidden column is also saved.
            foreach (OLVColumn column in pListView.AllColumns)
                column.VisibilityChanged += OlvColumn_VisibilityChanged;
        }

        private void ObjListView_ColumnReordered( object sender, ColumnReorderedEventArgs e )
        {
            if (_ColumnsLoaded == false)
                return;

            var ObjItem = (ObjectListView)sender;

            if (ObjItem == null)
                return;

            // Key example: a column named X on lsvData in this form is saved as
            // "frmDriverManager-lsvData-X-Order" with the new display index; columns with no name
            // are not saved.
            var ColumnName = clsScreenGeral.funcGetColumnName( ObjItem.AllColumns[e.Header.Index] );

            if (string.IsNullOrEmpty( ColumnName ) == true)
                return;

            clsFunction.funcSetRegisterValue( Name + "-" + ObjItem.Name + "-" + ColumnName + "-Order", e.NewDisplayIndex.ToString(), false );
        }

        private void ObjListView_ColumnWidthChanged( object sender, ColumnWidthChangedEventArgs e )
        {
            if (_ColumnsLoaded == false)
                return;

            var ObjItem = (ObjectListView)sender;

            if (ObjItem == null)
                return;

            OLVColumn Column = ObjItem.AllColumns[e.ColumnIndex];
            var ColumnName = clsScreenGeral.funcGetColumnName( Column );

            if (string.IsNullOrEmpty( ColumnName ) == true)
                return;

            // Saves the width after the change under the same key pattern ending in "-Width".
            clsFunction.funcSetRegisterValue( Name + "-" + ObjItem.Name + "-" + ColumnName + "-Width", Column.Width.ToString(), false );
        }

        private void OlvColumn_VisibilityChanged( Object sender, EventArgs e )
        {
            if (_ColumnsLoaded == false)
                return;

            var ObjItem = (OLVColumn)sender;

            if (ObjItem == null)
                return;

            var ColumnName = clsScreenGeral.funcGetColumnName( ObjItem );

            if (string.IsNullOrEmpty( ColumnName ) == true)
                return;

            // The sender is a column, not the list, so the list name comes from lsvData directly.
            var RegKey = Name + "-" + lsvData.Name + "-" + ColumnName + "-Hidden";

            if (ObjItem.IsVisible == false)
            {
                // A hidden column is stored as "X"; showing it again stores an empty string.
                clsFunction.funcSetRegisterValue( RegKey, "X", false );
                return;
            }

            clsFunction.funcSetRegisterValue( RegKey, string.Empty, false );
        }

        private void tstSearchText_TextChanged( object sender, EventArgs e )
        {
            funcSearchByText( tstSearchText.Text );
        }

        private void funcSearchByText( string pSearchText )
        {
            // Clearing the text removes the filter so every row is shown again.
            if (clsFunction.IsEmpty( pSearchText ) == true)
                lsvData.AdditionalFilter = null;
            else
            {
                TextMatchFilter filter = TextMatchFilter.Contains( lsvData, pSearchText );
                // The highlight renderer is created only once, with the first filter typed; later
                // searches only replace AdditionalFilter.
                if (lsvData.DefaultRenderer == null)
                    lsvData.DefaultRenderer = new HighlightTextRenderer( filter );

                lsvData.AdditionalFilter = filter;
            }

            // Groups are rebuilt only when grouping is on, which the designer turns off.
            if (lsvData.ShowGroups == true)
                lsvData.BuildGroups();
        }

        /// <summary>
        /// Criação de novo motorista
        /// </summary>
        private async void btNovo_Click( object sender, EventArgs e )
        {
            // Each toolbar action first checks the matching "DRIVER-MANAGER" permission and does
            // nothing if it is denied.
            if (await clsScreenGeral.funcHasAccessAsync( "DRIVER-MANAGER", "INSERT", true ) == false)
                return;

            using (manager.fiscal.io.frmDriverCreate varfrmDriverCreate = new manager.fiscal.io.frmDriverCreate())
                varfrmDriverCreate.ShowDialog( this );

            // Reloads whether or not the dialog saved anything, so the list reflects any new
            // driver.
            await funcLoadViewAsync();
        }

        async private void btExcluir_Click( object sender, EventArgs e )
        {
            if (await clsScreenGeral.funcHasAccessAsync( "DRIVER-MANAGER", "DELETE", true ) == false)
                return;

            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The loading image stays until the delete and the reload finish; finally restores
                // the normal icon even on error.
                btExcluir.Image = Resources.gif_loading;

                varclsReturnFunc = await funcDeleteDriverList();
                await funcLoadViewAsync();
            }
            catch (Exception ex)
            {
                // Errors are gathered in varclsReturnFunc and not shown here.
                varclsReturnFunc.AddException( ex );
            }
            finally
            {
                btExcluir.Image = Resources.image_delete_object;
                Cursor.Current = Cursors.Default;
            }
        }

        async private Task<clsReturn> funcDeleteDriverList()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDataSubProc varclsDataSubProc = new clsDataSubProc();

            // Permission is checked again, so this method is guarded even when called from
            // elsewhere.
            if (await clsScreenGeral.funcHasAccessAsync( "DRIVER-MANAGER", "DELETE", true ) == false)
                return varclsReturnFunc;

            try
            {
                // Only checked drivers are deleted; with none checked the method returns before
                // asking.
                List<Driver> varlstDocItem = funcGetDocItemList( false, true );
                if (varlstDocItem.Count <= 0)
                    return varclsReturnFunc;

                if (MessageBox.Show( "Confirma a exclusão de todos os motoristas selecionados?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.No)
                    return varclsReturnFunc;

                string varDriverNames = string.Empty;
                int varCounter = 0;

                foreach (var varDriverItem in varlstDocItem)
                {
                    // A driver whose CPF is used by any subprocess is skipped and listed in the
                    // message. Example: three checked, one linked gives two deletions and the
                    // singular message naming one driver.
                    if (await varclsDataSubProc.funcGetTotalByDriverKeyAsync( varDriverItem.CPF ) > 0)
                    {
                        varDriverNames += " (" + varDriverItem.Nome + " - " + varDriverItem.CPF + ") ";
                        varCounter++;
                    }
                    else
                    {
                        // The record is deleted before its attachments; if an exception stops the
                        // loop, drivers deleted earlier stay deleted and the error goes into the
                        // result.
                        await _clsDataHandler.funcDeleteAsync( varDriverItem );
                        // The bool from the attachment delete is not checked, so a failed
                        // attachment delete does not stop the loop.
                        await funcDeleteFromDocBinaryAsync( varDriverItem.Anexo );
                    }
                }

                if (clsFunction.IsEmpty( varDriverNames ) == false)
                    MessageBox.Show( varCounter > 1 ? "Os motoristas (" + varDriverNames + ") não foram excluídos, pois já estão vinculados a um subprocesso" : "O motorista (" + varDriverNames + ") não foi excluído, pois já está vinculado a um subprocesso.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException( ex );
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Collects drivers from the focused row, the checked rows, or, with both flags false, the
        /// filtered rows, falling back to all rows when the filter leaves none. Every caller in
        /// this form passes (false, true).
        /// </summary>
        private List<Driver> funcGetDocItemList( bool pFocused, bool pChecked )
        {
            List<Driver> LstData = new List<Driver>();

            Driver ObjItem = new Driver();

            if (pFocused == true && lsvData.FocusedItem != null)
            {
                try
                {
                    ObjItem = (Driver)(lsvData.GetItem( lsvData.FocusedItem.Index ).RowObject);
                    LstData.Add( ObjItem );
                }
                catch
                {
                    // A focused row that cannot be read as a Driver is dropped, and an empty
                    // Driver takes its place for the comparison below.
                    ObjItem = new Driver();
                }
            }

            if (pChecked == true)
            {
                foreach (Driver DriverItem in lsvData.CheckedObjects)
                    if (pFocused == false || !DriverItem.Equals( ObjItem ))
                        LstData.Add( DriverItem );

                if (LstData.Count > 0)
                    LstData = lsvData.Objects.Cast<Driver>().Intersect( LstData ).ToList();
            }

            if (pFocused == false && pChecked == false)
            {
                LstData = lsvData.FilteredObjects.Cast<Driver>().ToList();

                if (LstData.Count <= 0)
                    LstData = lsvData.Objects.Cast<Driver>().ToList();
            }

            return LstData;
        }

        /// <summary>
        ///  Edição das informações do motorista
        /// </summary>
        private async void btEditar_Click( object sender, EventArgs e )
        {
            if (await clsScreenGeral.funcHasAccessAsync( "DRIVER-MANAGER", "EDIT", true ) == false)
                return;

            var lst = funcGetDocItemList( false, true );

            if (lst.Count > 1)
                MessageBox.Show( "Somente 1 motorista pode ser visualizado por vez.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Information );

            if (lst.Count == 1)
            {
                // Opens the same editor as the read-only view, in "PUT" mode, with the one checked
                // driver; the list is reloaded afterwards.
                using (var varfrmShowDriver = new manager.fiscal.io.frmDriverCreate( lst.FirstOrDefault(), "PUT" ))
                    varfrmShowDriver.ShowDialog( this );

                await funcLoadViewAsync();
            }
        }

        /// <summary>
        /// pDocs holds attachment ids separated by ';'; empty or null means nothing to delete and
        /// counts as success.
        /// </summary>
        async public Task<bool> funcDeleteFromDocBinaryAsync( string pDocs )
        {
            if (clsFunction.IsEmpty( pDocs ) == true)
                return true;

            try
            {
                // Empty pieces, such as the one after a trailing ';', are passed on unchanged.
                var varlstDocNo = pDocs.Split( ';' );

                foreach (var varDocNoItem in varlstDocNo)
                    await _clsDataDocBinary.funcDeleteAsync( varDocNoItem );
            }
            catch
            {
                // The first failure stops the loop and returns false; attachments deleted before
                // it stay deleted.
                return false;
            }

            return true;
        }
    }
}

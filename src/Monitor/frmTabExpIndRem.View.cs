/*
 * Lists the remittance rows behind indirect export as a grid, and syncs them with the Siscomex
 * single portal. A status filter is rebuilt from three toolbar toggles, and totals are recomputed
 * from the checked or visible rows whenever the grid's items change. A sync checks the certificate
 * profile per row, connects when needed and pulls DUE data in an exporter flow or a producer flow,
 * then reloads the grid. The unit-type and view-type combos save their choice and reload the grid.
 * In the exporter view, the docs button gathers the DUE headers linked to the selected rows and
 * shows them in a dialog.
 */
using BrightIdeasSoftware;
using data.fiscal.io;
using manager.fiscal.io;
using NLog;
using screen.fiscal.io;
using srv.fiscal.io;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;


namespace Monitor
{
    public partial class frmTabExpIndRem : System.Windows.Forms.Form
    {
        #region "Rotinas"

        #region "funcRebuildFilters"

        /// <summary>
        /// Builds one model filter from the three status toggles. Only rows whose RegType is
        /// "REM-DOC-HEAD" are tested against Status; every other row passes through the "||"
        /// branch, so child rows stay visible whatever the toggles say.
        /// </summary>
        private void funcRebuildFilters()
        {
            List<IModelFilter> varFilterList = new List<IModelFilter>();
            
            // The else-if chain picks exactly one combination. The empty status is accepted only
            // in the combinations that include both warning and error. Error alone does not accept
            // it.
            if (tsbSuccess.Checked && tsbWarning.Checked && tsbError.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("SUCCESS", "WARNING", "ERROR", "") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbSuccess.Checked && tsbWarning.Checked)
            {
                // Example with success and warning checked: a head row with status "ERROR" is
                // hidden, while a non-head row with status "ERROR" is still shown.
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("SUCCESS", "WARNING") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbWarning.Checked && tsbError.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("WARNING", "ERROR", "") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbSuccess.Checked && tsbError.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("SUCCESS", "ERROR") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbError.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("ERROR") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbWarning.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("WARNING") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }
            else if (tsbSuccess.Checked)
            {
                varFilterList.Add(new ModelFilter(delegate (object model)
                {
                    return ((clsOlvIndRem)model).Status.IsEqual("SUCCESS") ||
                                 !((clsOlvIndRem)model).RegType.IsEqual("REM-DOC-HEAD");
                }));
            }

            // When no toggle is checked the list stays empty and AdditionalFilter becomes null,
            // which removes the filter and shows all rows rather than none.
            lsvData.AdditionalFilter = varFilterList.Count == 0 ? null : new CompositeAllFilter(varFilterList);
        }

        #endregion
        #region "tsbSync_Click"

        /// <summary>
        /// Runs a full sync, then reloads the grid. Errors from both steps build up in one
        /// clsReturn, which is shown to the user only once, in the finally block.
        /// </summary>
        private async void tsbSync_Click(object sender, EventArgs e)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Disabling the button keeps a second click from starting an overlapping sync
                // while awaits yield to the message loop. DoEvents lets the progress panel paint
                // before the first await.
                tsbSync.Enabled = false;
                tsbSync.Text = "Sincronizando...";
                plnMessage.Visible = true;
                System.Windows.Forms.Application.DoEvents();

                // The view-type combo decides the flow. "Exporter" looks up DUEs through each NFe
                // and then syncs each distinct DUE, while any other value scans the DUE list per
                // NFe.
                if (((clsObjectType)tscViewType.SelectedItem).Value.IsEqual("Exporter"))
                {
                    varclsReturnFunc = await funcGetComexExporterAsync(); 
                }
                else
                {
                    varclsReturnFunc = await funcGetComexProducerAsync();
                }
                lbProgress.Text = "Recarregando dados da tela ...";
                System.Windows.Forms.Application.DoEvents();

                //Recarregando os valores da tela
                clsReturn varclsReturn01 = await funcLoadDataAsync(_clsDataFilter);
                // Load results are merged only when they carry an error, so reload warnings or
                // messages are not shown after a sync.
                if (varclsReturn01.HasError)
                {
                    varclsReturnFunc.AddRange(varclsReturn01);
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            finally
            {
                // The finally block runs on success and on exceptions, so the button, its caption
                // and the progress panel are always restored.
                tsbSync.Enabled = true;
                tsbSync.Text = "Siscomex";
                lbProgress.Text = string.Empty;
                plnMessage.Visible = false;
                System.Windows.Forms.Application.DoEvents();

                // If any message mentions authentication, the cached certificate profile is
                // cleared. The next sync then passes null to funcGetCertComexAsync instead of
                // reusing the failing profile. The flag is also passed on to the message dialog.
                bool varIsAuth = varclsReturnFunc.Messages.Any(r => r.Message.Contains("Autenticação", true));
                if (varIsAuth)
                {
                    _clsComexProfile = null;
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc, varIsAuth);
                }
                else
                {
                    screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc);
                }
            }
        }

        #endregion
            #region "funcGetComexExporterAsync"

            /// <summary>
            /// Exporter sync runs in two phases. First it collects the DUE objects linked to each
            /// NFe key. Then it removes duplicate DUE numbers and fetches each DUE once. It returns
            /// the collected messages rather than throwing.
            /// </summary>
            private async Task<clsReturn> funcGetComexExporterAsync()
            {
                clsReturn varclsReturnFunc = new clsReturn();

                // The API object and its connection state live only for this call, so each sync
                // connects at least once before its first request.
                clsComexApi varclsComexApi = new clsComexApi();

                try
                {
                    lbProgress.Text = "Definindo NFes para Sincronização de DUE ...";
                    System.Windows.Forms.Application.DoEvents();

                    //*** OBTENDO NFE PARA SINCRONISMO S
                    List<clsOlvIndRem> varclsOlvList = funcGetObjList(false, true, true);

                    //*** FILTANDO DUES ATRAVÉS DAS NFES
                    List<clsComexApi.clsDueObject> varclsDbaDueList = new List<clsComexApi.clsDueObject>();
                    int varCounter01 = 0; int varTotal01 = varclsOlvList.Count;
                    FilialView varclsFilial = new FilialView();
                    foreach (clsOlvIndRem varclsItem in varclsOlvList)
                    {
                        varCounter01 += 1;

                        // The branch lookup is repeated only when the row's branch differs from
                        // the last one looked up. Consecutive rows of the same branch share one
                        // lookup.
                        if (varclsFilial == null || !varclsFilial.CNPJ.IsEqual(varclsItem.Filial))
                        {
                            varclsFilial = await clsSrvGeral.funcGetFilialAsync(varclsItem.Filial, false);
                        }

                        // Rows whose branch lookup returns null are skipped silently, with no
                        // message added.
                        if (varclsFilial != null)
                        {
                            //VERIFICA O WEB CERT
                            string varLastCertSerial = _clsComexProfile?.CrtSerial;
                            // The profile is checked again for every row because the branch can
                            // change. A null result stops the NFe loop but still lets phase two
                            // run on the DUEs gathered so far.
                            _clsComexProfile = await clsMonGeral.funcGetCertComexAsync(this, _clsComexProfile, varclsFilial); ;
                            if (_clsComexProfile == null)
                            {
                                break;
                            }

                            //Forçando a reconexao caso tenha alterado o Certificado Digital
                            if (!varLastCertSerial.IsEqual(_clsComexProfile?.CrtSerial))
                            { varclsComexApi.IsConnected = false; }

                            //*** CONECTANDO NO SISCOMEX
                            if (!varclsComexApi.IsConnected)
                            {
                                lbProgress.Text = "Conectando ao Portal Único : Siscomex ...";
                                System.Windows.Forms.Application.DoEvents();
                                clsReturn varclsReturn = await varclsComexApi.funcConnectAsync(_clsComexProfile);
                                varclsReturnFunc.AddRange(varclsReturn);
                                // A connect error, or even a warning, clears the cached profile
                                // and returns at once. This skips the rest of the rows and all of
                                // phase two.
                                if (varclsReturn.HasError || varclsReturn.HasWarning)
                                {
                                    _clsComexProfile = null;
                                    return varclsReturnFunc;
                                }
                            }

                            //*** INICIANDO O PROCESSAMENTO
                            lbProgress.Text = $"[ {varCounter01} de {varTotal01} ] Procurando DUEs relacionadas a {varclsItem.DocNum}...";
                            System.Windows.Forms.Application.DoEvents();
                            //*** INICIANDO O PROCESSAMENTO
                            clsReturn varclsReturn02 = await varclsComexApi.funcGetDataByDocKeyLinkAsync(varclsFilial, varclsItem.Chave);
                            // A user cancel stops the NFe loop but still falls through to phase
                            // two. A plain error is recorded and the loop moves on to the next
                            // NFe.
                            if (varclsReturn02.UserCancel)
                            {
                                varclsReturnFunc.AddRange(varclsReturn02);
                                break;
                            }
                            else if (varclsReturn02.HasError)
                            {
                                varclsReturnFunc.AddRange(varclsReturn02);
                            }
                            else
                            {
                                // The DUE list comes back in the result under the "Object" key. A
                                // null list adds nothing.
                                List<clsComexApi.clsDueObject> varclsDueList = varclsReturn02.GetObject<List<clsComexApi.clsDueObject>>("Object");
                                if (varclsDueList != null)
                                {
                                    varclsDbaDueList.AddRange(varclsDueList);
                                }
                            }

                        }

                    }

                    //*** VERIFICANDO SE EXISTE DUES
                    if (varclsDbaDueList.Count <= 0)
                    {
                        // Returning here skips phase two when no NFe yielded a DUE, whether the
                        // rows were empty, unmatched or cancelled early.
                        return varclsReturnFunc;
                    }

                    //*** OBTENDO AS DUES UNICAS PARA PROCESSAR
                    List<clsComexApi.clsDueObject> varclsExcDueList = new List<clsComexApi.clsDueObject>();
                    // Keeps the first object for each DueNum, and with it that object's branch.
                    // For example, if NFes A and B both link to DUE X, X is fetched only once,
                    // using A's branch.
                    foreach (clsComexApi.clsDueObject varclsDbaDueItem in varclsDbaDueList)
                    {
                        if (!varclsExcDueList.Any(r => r.DueNum.IsEqual(varclsDbaDueItem.DueNum)))
                        {
                            varclsExcDueList.Add(varclsDbaDueItem);
                        }
                    }

                    //*** OBTENDO AS INFORMAÇÕES DA DUE
                    int varCounter02 = 0; int varTotal02 = varclsExcDueList.Count;
                    foreach (clsComexApi.clsDueObject varclsExcDueItem in varclsExcDueList)
                    {
                        varCounter02 += 1;
                        lbProgress.Text = $"[ {varCounter02} de {varTotal02} ] Sincronizando dados da DUE {varclsExcDueItem.DueNum}...";
                        System.Windows.Forms.Application.DoEvents();

                        //*** INICIANDO O PROCESSAMENTO
                        clsReturn varclsReturn = await varclsComexApi.funcGetDataByDueKeyLinkAsync(varclsExcDueItem.Filial, varclsExcDueItem.DueNum, false);
                        if (varclsReturn.HasError)
                        {
                            varclsReturnFunc.AddRange(varclsReturn);
                        }
                    }

                }
                catch (Exception ex)
                {
                    varclsReturnFunc.AddException(ex);
                }

                return varclsReturnFunc;
            }

            #endregion
            #region "funcGetComexProducerAsync"

            /// <summary>
            /// Producer sync makes one pass over the NFe rows. It uses the same branch caching,
            /// certificate check and reconnect rules as the exporter flow, then scans the DUE list
            /// for each NFe key. There is no separate DUE phase.
            /// </summary>
            private async Task<clsReturn> funcGetComexProducerAsync()
            {
                clsReturn varclsReturnFunc = new clsReturn();


                clsComexApi varclsComexApi = new clsComexApi();

                try
                {
                    lbProgress.Text = "Definindo NFes para Sincronização de DUE ...";
                    System.Windows.Forms.Application.DoEvents();

                    //*** OBTENDO NFE PARA SINCRONISMO S
                    List<clsOlvIndRem> varclsOlvList = funcGetObjList(false, true, true);

                    //*** PROCESSANDO NFE POR NFE NO SINCRONISMO
                    int varCounter02 = 0; int varTotal02 = varclsOlvList.Count;
                    FilialView varclsFilial = new FilialView();
                    foreach (clsOlvIndRem varclsItem in varclsOlvList)
                    {
                        varCounter02 += 1;

                        // The branch lookup is cached the same way as in the exporter flow, keyed
                        // on the previous row's CNPJ.
                        if (varclsFilial == null || !varclsFilial.CNPJ.IsEqual(varclsItem.Filial))
                        {
                            varclsFilial = await clsSrvGeral.funcGetFilialAsync(varclsItem.Filial, false);
                        }

                        if (varclsFilial != null)
                        {
                            //VERIFICA O WEB CERT
                            string varLastCertSerial = _clsComexProfile?.CrtSerial;
                            // A null profile stops processing. Rows already handled keep their
                            // results.
                            _clsComexProfile = await clsMonGeral.funcGetCertComexAsync(this, _clsComexProfile, varclsFilial); ;
                            if (_clsComexProfile == null)
                            {
                                break;
                            }

                            //Forçando a reconexao caso tenha alterado o Certificado Digital
                            if (!varLastCertSerial.IsEqual(_clsComexProfile?.CrtSerial))
                            { varclsComexApi.IsConnected = false; }

                            //*** CONECTANDO NO SISCOMEX
                            if (!varclsComexApi.IsConnected)
                            {
                                lbProgress.Text = "Conectando ao Portal Único : Siscomex ...";
                                System.Windows.Forms.Application.DoEvents();
                                clsReturn varclsReturn = await varclsComexApi.funcConnectAsync(_clsComexProfile);
                                varclsReturnFunc.AddRange(varclsReturn);
                                // A connect failure or warning clears the profile and returns with
                                // the connect messages.
                                if (varclsReturn.HasError || varclsReturn.HasWarning)
                                {
                                    _clsComexProfile = null;
                                    return varclsReturnFunc;
                                }
                            }

                            //*** INICIANDO O PROCESSAMENTO
                            lbProgress.Text = $"[ {varCounter02} de {varTotal02} ] Sincronizando dados da {varclsItem.DocNum}...";
                            System.Windows.Forms.Application.DoEvents();
                            clsReturn varclsReturn02 = await varclsComexApi.funcGetDataByNFeDueListScanAsync(varclsFilial, varclsItem.Chave);
                            // Errors and cancels are both recorded, and a cancel also ends the
                            // loop. This way the cancel message reaches the user together with any
                            // earlier errors.
                            if ((varclsReturn02.HasError) || (varclsReturn02.UserCancel))
                            {
                                varclsReturnFunc.AddRange(varclsReturn02);
                            }

                            if (varclsReturn02.UserCancel)
                            {
                                break;
                            }

                        }

                    }

                }
                catch (Exception ex)
                {
                    varclsReturnFunc.AddException(ex);
                }

                return varclsReturnFunc;
            }

            #endregion

		#region "tscUnitType_SelectedIndexChanged"

		/// <summary>
		/// Saves the chosen unit type under "TabExpIndRem-UnitType" and reloads the grid. The
		/// _IsLoading guard keeps the form's own combo setup from saving and reloading.
		/// </summary>
		private async void tscUnitType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_IsLoading) { return; }

            //*** SALVANTO O NOVO TIPO DE UNIDADE
            string varRetVazio = clsFunction.funcGetValue(((clsObjectType)tscUnitType.SelectedItem).Value, string.Empty);
            await _clsDataParam.funcSetAsync("TabExpIndRem-UnitType", varRetVazio);

            //*** RECARREGANDO OS DADOS DA TELA
            try
            {
                lbProgress.Text = "Recarregando os dados...";
                plnMessage.Visible = true;
                System.Windows.Forms.Application.DoEvents();

                await funcLoadDataAsync(_clsDataFilter);
            }
            finally
            {
                lbProgress.Text = string.Empty;
                plnMessage.Visible = false;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        #endregion
        #region "tscViewType_SelectedIndexChanged"

        /// <summary>
        /// Shows the DUE documents button and its separator only in the "Exporter" view, then saves
        /// the view under "TabExpIndRem-ViewType" and reloads.
        /// </summary>
        private async void tscViewType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_IsLoading) { return; }

            //*** CONTROLANDO O BOTÃO PARA DOCUMENTOS DA DUE
            bool varEnb = ((clsObjectType)tscViewType.SelectedItem).Value.IsEqual("Exporter");
            tsbDocs.Visible = tssSepDocs.Visible = varEnb;

            //*** SALVANTO O NOVO TIPO DE VISAO
            string varRetVazio = clsFunction.funcGetValue(((clsObjectType)tscViewType.SelectedItem).Value, string.Empty);
            await _clsDataParam.funcSetAsync("TabExpIndRem-ViewType", varRetVazio);

            //*** RECARREGANDO OS DADOS DA TELA
            try
            {
                lbProgress.Text = "Recarregando os dados...";
                plnMessage.Visible = true;
                System.Windows.Forms.Application.DoEvents();

                await funcLoadDataAsync(_clsDataFilter);
            }
            finally
            {
                lbProgress.Text = string.Empty;
                plnMessage.Visible = false;
                System.Windows.Forms.Application.DoEvents();
            }


        }

        #endregion
        #region "funcSetCollumnFormat"

        /// <summary>
        /// Switches the quantity and difference columns between plain numbers and two-decimal
        /// amounts. Only the three main columns get new header text. The three difference columns
        /// keep their headers.
        /// </summary>
        public void funcSetCollumnFormat(string pUnitType)
        {
            string varRetVazio = string.Empty;

            // For "Quantity" an empty format string is assigned. Any other unit type, including
            // null or empty, gets the money format.
            if (pUnitType.IsEqual("Quantity"))
            {
                olvQtRem.AspectToStringFormat = olvQtExport.AspectToStringFormat =
                olvQtAverb.AspectToStringFormat = varRetVazio;

                olvQtDif01.AspectToStringFormat = olvQtDif02.AspectToStringFormat =
                olvQtDif03.AspectToStringFormat = varRetVazio;

                olvQtRem.Text = "QtdRemessa";
                olvQtExport.Text = "QtdExportação";
                olvQtAverb.Text = "QtdAverbação";
            }
            else
            {
                // "{0:0,0.00}" groups thousands and keeps two decimals. In a culture with comma
                // grouping and dot decimals, 1234.5 shows as "1,234.50".
                olvQtRem.AspectToStringFormat = olvQtExport.AspectToStringFormat =
                olvQtAverb.AspectToStringFormat = "{0:0,0.00}";

                olvQtDif01.AspectToStringFormat = olvQtDif02.AspectToStringFormat =
                olvQtDif03.AspectToStringFormat = "{0:0,0.00}";

                olvQtRem.Text = "ValorRemessa";
                olvQtExport.Text = "ValorExportação";
                olvQtAverb.Text = "ValorAverbação";
            }

        }

        #endregion
        #region "olv_CellToolTipShowing"

        /// <summary>
        /// Replaces the tooltip only for the tag column, showing the row's DocNote. Other columns
        /// keep the default tooltip.
        /// </summary>
        private void olv_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            //*** DETALHAMENTO DAS LIMIAÇÕES DA NOTA
            if (e.ColumnIndex.Equals(olvTag.Index))
            {
                clsOlvIndRem varclsItem = (clsOlvIndRem)e.Model;
                // A null model leaves the default text unchanged.
                if (varclsItem == null) { return; }
                e.Text = varclsItem.DocNote;
            }

        }

        #endregion
        #region "btClose_Click"

        /// <summary>
        /// Dismisses the market panel for this session only. The grid is re-docked to fill the
        /// space, and the panel is removed from the form's controls.
        /// </summary>
        private void btClose_Click(object sender, EventArgs e)
        {
            lsvData.Dock = DockStyle.Fill;
            pnMarket.Visible = false;
            this.Controls.Remove(pnMarket);

        }

        #endregion
        #region "lknClose_LinkClicked"

        /// <summary>
        /// Does the same as btClose_Click, and also saves "X" under the _consMarketScreenUser
        /// setting key.
        /// </summary>
        private async void lknClose_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            lsvData.Dock = DockStyle.Fill;
            pnMarket.Visible = false;
            this.Controls.Remove(pnMarket);

            //*** Fechando e marcando o setting do sistema.
            await _clsDataParam.funcSetAsync(_consMarketScreenUser, "X");
        }

        #endregion
        #region "lknAction_LinkClicked"

        private void lknAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            clsHelpService.funcCallTipReportExportIndirectAsync();
        }

        #endregion
        #region "btSalesAction_Click"

        private void btSalesAction_Click(object sender, EventArgs e)
        {
            clsHelpService.funcCallProductPricePageAsync(this);
        }

        #endregion

        #region "lsvData_ItemsChanged"

        /// <summary>
        /// Every change to the grid's items recalculates the totals shown by the tab manager.
        /// </summary>
        private void lsvData_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            funcSetTabDataTotalValues();
        }

        #endregion
            #region "funcSetTabDataTotalValues"

            /// <summary>
            /// Totals cover the checked rows when any are checked, and otherwise all rows that pass
            /// the current filter. For example, with two checked rows worth 10 and 5.5, TotalValue
            /// is 15.5 and TotalQuant is 2, whatever other rows are visible.
            /// </summary>
            private void funcSetTabDataTotalValues()
            {
                IEnumerable varList = null;
                if (lsvData?.CheckedObjects?.Count > 0) { varList = lsvData.CheckedObjectsEnumerable; }
                else { varList = lsvData.FilteredObjects; }

                List<clsOlvIndRem> varclsItemList = varList.Cast<clsOlvIndRem>().ToList();
                if (varclsItemList == null) { varclsItemList = new List<clsOlvIndRem>(); }

                // Valor is kept as a string, so each row goes through funcConvStrToDec before
                // summing.
                _TotalValue = varclsItemList.Sum(r => clsFunction.funcConvStrToDec(r.Valor));

                //*** EVENTO PARA ATUALIZAR O TOTAL
                var varArgs = new EventTabManagerEventArgs();
                varArgs.TotalValue = _TotalValue;
                varArgs.TotalQuant = varclsItemList.Count;
                // Consumers get both numbers through a single event raised on every recalculation,
                // even if nothing changed.
                OnEventTabManager(varArgs);
            }

            #endregion

        #region "btSalesContact_Click"

        private async void btSalesContact_Click(object sender, EventArgs e)
        {
            await clsScreenGeral.funcSalesContactAsync(this, btSalesContact, _FeatExtId);
        }

        #endregion

		#region "funcGetDueObjItem"

		/// <summary>
		/// Finds the first DUE reference in a row's subtree, searching depth-first. The row's own
		/// DueNum wins, and otherwise children are searched in order, each with its own subtree.
		/// The result carries only the branch CNPJ and the DUE number.
		/// </summary>
		private clsComexApi.clsDueObject funcGetDueObjItem(clsOlvIndRem pclsObject)
        {
            clsComexApi.clsDueObject varReturn = null;

            //*** SEPACIFICO PARA DUE
            if (!pclsObject.DueNum.IsEmpty())
            {
                varReturn = new clsComexApi.clsDueObject()
                {
                    Filial = new FilialView() { CNPJ = pclsObject.Filial },
                    DueNum = pclsObject.DueNum
                };
                return varReturn;
            }

            // A row with no DueNum and no children yields null.
            if (pclsObject.Children == null) { return varReturn; }

            foreach (clsOlvIndRem varItem in pclsObject.Children)
            {
                // Example: a head row with no DueNum whose children are c1 (no DUE) and c2 (DUE
                // "X") returns X with c2's CNPJ, and any later children are not visited.
                varReturn = funcGetDueObjItem(varItem);
                if (varReturn != null) { return varReturn; }
            }  

            return varReturn;
        }

        #endregion
        #region "funcGetDueObjList"

        /// <summary>
        /// Maps each row returned by funcGetObjList to at most one DUE object. Rows whose subtree
        /// has no DUE are dropped, and duplicates are kept for the caller to remove.
        /// </summary>
        private List<clsComexApi.clsDueObject> funcGetDueObjList()
        {
            List<clsOlvIndRem> varObjList = funcGetObjList(true, true, false);

            List<clsComexApi.clsDueObject> varDueObjList = new List<clsComexApi.clsDueObject>();
            foreach (clsOlvIndRem varObjItem in varObjList)
            {
                clsComexApi.clsDueObject varDueItem = funcGetDueObjItem(varObjItem);
                if (varDueItem != null) { varDueObjList.Add(varDueItem); }
            }

            return varDueObjList;

        }

        #endregion
        #region "tsbDocs_Click"

        /// <summary>
        /// Every click is counted, including locked ones. When the feature type contains "LOCK",
        /// the sales action is shown instead of the documents.
        /// </summary>
        private async void tsbDocs_Click(object sender, EventArgs e)
        {
            string varFeatExtId = clsFeatureService.consReportExpDueControl;
            await _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");
            if (clsFunction.Contains(await _clsFeatService.funcGetFeatTypeAsync(varFeatExtId, true), "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatExtId);
                return;
            }


            List<clsComexApi.clsDueObject> varObjList = funcGetDueObjList();
            List<DueHeader> varclsExcDueList = new List<DueHeader>();
            foreach (clsComexApi.clsDueObject varclsDueObj in varObjList)
            {
                // Duplicate DUE numbers are skipped only after a header for that number has been
                // loaded. A number whose header was not found is queried again if it appears
                // again.
                if (varclsExcDueList.Any(r => r.Num.IsEqual(varclsDueObj.DueNum))) { continue; }
                
                // Headers are read one by one, keyed by branch CNPJ and DUE number. Missing
                // headers are left out of the list handed to the dialog.
                DueHeader varclsItem = await _clsDataDueHeader.funcGetItemByKeyAsync(varclsDueObj.Filial.CNPJ, varclsDueObj.DueNum);
                if (varclsItem != null) { varclsExcDueList.Add(varclsItem); }
            }

            // The dialog is modal and owned by this form. The using block disposes it once it
            // closes.
            using (frmDueExport varForm = new frmDueExport(varclsExcDueList))
            {
                varForm.ShowDialog(this);
            }
        }

        #endregion
        #endregion

        #region "Dispose"

        /// <summary>
        /// Disposes the designer's component container before the base form releases its own
        /// resources. The null check covers forms whose designer created no components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

    }
}

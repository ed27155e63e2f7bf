/*
 * Saves the begin date, end date and page size typed in the toolbar through _clsDataParam, and
 * reloads the tab view only when Enter is pressed. It also closes the selected content tab when
 * its small icon area is clicked, picks the filial tab from the checked tree nodes, and runs a
 * license sync. That sync clears several buffers, waits for the updater process to exit, syncs
 * metrics and then refreshes the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using data.fiscal.io;
using manager.fiscal.io;
using util.fiscal.io;
using screen.fiscal.io;
using srv.fiscal.io;
using Monitor.CustomControls;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using FlatTabControl;

namespace Monitor
{
    partial class frmMonitor
    {
        #region KEED EVENTS
        private async void tsbDataIni_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter stores and reloads; every other key returns at once, so typing does not
            // fire a reload per keystroke.
            if (e.KeyCode != Keys.Return)
                return;

            // The set is awaited first, so the reload below starts only after the new begin date
            // has been stored.
            await _clsDataParam.funcSetAsync("BeginDate", tsbDataIni.Text);
            await this.funcLoadTabViewDataAsync(false, true, true, false, null, true);
        }

        private async void tsbDataIni_Leave(object sender, EventArgs e)
        {
            await _clsDataParam.funcSetAsync("BeginDate", tsbDataIni.Text);
            // Formatting runs after the set, so the stored value is the raw text the user typed,
            // not the formatted one.
            tsbDataIni.Text = clsFunction.funcFormatData(tsbDataIni.Text, true);
        }

        private async void tsbDataFim_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;
            
            await _clsDataParam.funcSetAsync("EndDate", tsbDataFim.Text);
            await this.funcLoadTabViewDataAsync(false, true, true, false, null, true);
        }

        private async void tsbDataFim_Leave(object sender, EventArgs e)
        {
            await _clsDataParam.funcSetAsync("EndDate", tsbDataFim.Text);
            tsbDataFim.Text = clsFunction.funcFormatData(tsbDataFim.Text, true);
        }

        private async void tsbPageSize_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            await _clsDataParam.funcSetAsync("PageSize", tsbPageSize.Text);
            await this.funcLoadTabViewDataAsync(false, true, true, false, null, true);
        }

        private async void tsbPageSize_Leave(object sender, EventArgs e)
        {
            // Leaving the box stores the size without reloading; it is used at the next load.
            await _clsDataParam.funcSetAsync("PageSize", tsbPageSize.Text);
        }

        private void tabContent_MouseClick(object sender, MouseEventArgs e)
        {
            TabControl tab = (TabControl)sender;
            if (tab.SelectedIndex < 0) return; // no tab open: no close icon to hit

            Point loc = e.Location;
            int width = 0;
            // The hit box starts _imgHitArea.X pixels left of the tab's right edge, e.g. a 120 px
            // tab with X = 20 gives an offset of 100 from its left.
            width = tabContent.GetTabRect(tab.SelectedIndex).Width
            - _imgHitArea.X;
            Rectangle rect = tabContent.GetTabRect(tab.SelectedIndex);
            rect.Offset(width, _imgHitArea.Y);

            // The hit box is a fixed 13 by 13 pixels, whatever the tab size.
            rect.Width = 13;
            rect.Height = 13;
            if (rect.Contains(loc))
            {
                // Only the selected tab's icon area is tested, so only that tab can be removed
                // here.
                TabPage temp = tab.TabPages[tab.SelectedIndex];
                tab.TabPages.Remove(temp);
            }
        }
        #endregion

        #region SPLIT MON TAREFAS
        private async Task<bool> funcSetSelectedTscFilialAsync()
        {
            var retorno = true;

            try
            {
                // Nothing is done unless Panel1 is collapsed; false then means the tab was not
                // changed.
                if (!splitMonData.Panel1Collapsed)
                    return false;

                // A "LOCK" marker in the tree's Tag blocks the tab change.
                if (clsFunction.Contains((string)trvFilial.Tag, "LOCK"))
                    return false;

                Int32 varLoopCont = 0;
                TreeNode varTreeNodeSelected = null;
                // Only top-level nodes are counted, and the last checked one is kept.
                foreach (TreeNode item in trvFilial.Nodes)
                {
                    if (item.Checked)
                    {
                        varTreeNodeSelected = item;
                        varLoopCont++;
                    }
                }

                bool isSigleView = false;
                // With zero or several nodes checked, the check boxes are reset and the first tab
                // is shown, e.g. two checked gives index 0. With exactly one checked, the tab
                // index equals that node's index.
                if (varLoopCont > 1 || varTreeNodeSelected == null)
                {
                    await varclsFilialManager.funcSetNodeCheckBoxAsync(true);
                    tscFiliais.SelectedIndex = 0;
                    isSigleView = true;
                }
                else
                    tscFiliais.SelectedIndex = varTreeNodeSelected.Index;
                
                if (isSigleView)
                {
                    // Calls the after-check handler directly with the top node, so its logic runs
                    // without a real check event.
                    TreeViewEventArgs varArgs = new TreeViewEventArgs(trvFilial.TopNode, TreeViewAction.ByMouse);
                    this.trvFilial_AfterCheck(trvFilial, varArgs);
                }
            }
            catch
            {
                // For non-admins, errors are swallowed and the method still returns true.
                if (clsFunction.IsAdmin)
                    throw;
            }

            return retorno;
        }

        private async Task<bool> funcLicenseSyncFiscalAsync()
        {
            // If the startup check fails, the sync stops before any buffer is reset.
            if (await this.funcCheckInitialStartupAsync() == false)
                return false;

            //reset all buffer before new select
            var clsDataFilial_ = new clsDataFilial();
            await clsDataFilial_.funcResetBufferAsync();

            var clsDataChannelHttpHeader_ = new clsDataChannelHttpHeader();
            await clsDataChannelHttpHeader_.funcResetBufferAsync();

            var clsWorkFlowService_ = new clsWorkFlowService();
            await clsWorkFlowService_.funcResetBufferAsync();

            var clsDataTag_ = new clsDataTag();
            await clsDataTag_.funcResetBufferAsync();

            var clsDataParameter_ = new clsDataParameter();
            clsDataParameter_.funcResetBuffer();

            //sincronizando update - check version
            this.funcSetTaskStatus(new clsTaskStatus("Obtendo informações sobre atualizações ..."));

            var updateService = new clsUpdaterService();
            updateService.funcUserCheckNow();

            Boolean varExitLoop_ = false;
            while (!varExitLoop_)
            {
                // Polls every two seconds with no timeout, so it waits as long as any process
                // named "updater" is running.
                if (Process.GetProcessesByName("updater").Length == 0)
                {
                    varExitLoop_ = true;
                    break;
                }

                await Task.Delay(TimeSpan.FromSeconds(2));
            }

            //sincronizando licenças
            this.funcSetTaskStatus(new clsTaskStatus("Obtendo informações sobre licenças de uso ..."));

            var varReturnSync_ = await _clsMetricService.funcSyncAsync(false);
            // A sync error is shown, but the method still refreshes the screen, shows the success
            // message and returns true.
            if (varReturnSync_.HasError)
                clsScreenGeral.funcShowUserMessage(this, varReturnSync_);

            await this.funcSyncUpdateScreenAsync(true, true);

            // Clears the task status before the final message box.
            this.funcSetTaskStatus(new clsTaskStatus(false));
            MessageBox.Show("Sincronização de licenças executada com sucesso!", "Operação realizada com sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);

            return true;
        }
        #endregion
    }
}

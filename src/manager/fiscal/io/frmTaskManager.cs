/*
 * Shows the TaskAction rows in a list and lets the user run the selected ones now or delete them.
 * Loading reads the rows on a worker thread, sorts them by Action and then DocType, and keeps each
 * TaskAction in its row's Tag, which is how the buttons get the selected tasks back. Run now and
 * delete are public and return a clsReturn. Both refuse an empty selection or any task with
 * Running set. The buttons show only the first error and then reload the list, so it matches what
 * the database now holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// The scheduled tasks (TaskAction rows): the list, a run now of the selected ones through the
    /// task runner, and their deletion. At startup (pIsStartup) only the tasks still pending are
    /// listed.
    /// </summary>
    public class frmTaskManager : Form
    {
        /// <summary>
        /// Fixed at construction: true lists only funcGetPendentList, false lists every task.
        /// </summary>
        private readonly bool _IsStartup;
        private readonly clsDataTaskAction _clsDataTaskAction = new clsDataTaskAction();

        private ListView lsvTask;
        private Button btRunNow;
        private Button btDelete;
        private Button btRefresh;
        private Button btClose;

        //----------------------------------------------------
        public frmTaskManager(bool pIsStartup)
        {
            _IsStartup = pIsStartup;
            InitializeComponent();
        }

        //----------------------------------------------------
        private async void frmTaskManager_Load(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        public async Task funcLoadViewAsync()
        {
            // The read runs on a thread-pool thread, and the list is filled after the await, back
            // on the UI thread.
            List<TaskAction> varTaskList = await Task.Run(() => _IsStartup ? _clsDataTaskAction.funcGetPendentList() : _clsDataTaskAction.funcGetList());
            this.lsvTask.BeginUpdate();
            this.lsvTask.Items.Clear();
            // Example: tasks A/2, B/1 and A/1 (Action/DocType) are listed as A/1, A/2, B/1.
            foreach (TaskAction varTask in varTaskList.OrderBy(r => r.Action).ThenBy(r => r.DocType))
            {
                // Status column: a non-empty Running shows Executando whatever Finished holds;
                // otherwise a non-empty Finished shows Finalizada and an empty one Pendente.
                ListViewItem varItem = new ListViewItem(new[]
                {
                    varTask.Action, varTask.DocType, varTask.DocKey, varTask.Channel, varTask.Filial,
                    funcGetDateText(varTask.LastRun), funcGetDateText(varTask.NextRun),
                    clsFunction.IsEmpty(varTask.Running) ? (clsFunction.IsEmpty(varTask.Finished) ? "Pendente" : "Finalizada") : "Executando",
                    varTask.Message
                });
                // funcGetSelected reads this Tag back, so the actions work on these objects rather
                // than on the cell texts.
                varItem.Tag = varTask;
                this.lsvTask.Items.Add(varItem);
            }
            this.lsvTask.EndUpdate();
        }

        //----------------------------------------------------
        private static string funcGetDateText(string pDate)
        {
            // An empty date stays blank; any other is parsed by clsFunction.funcGetDateTime and
            // shown day first, with seconds.
            return clsFunction.IsEmpty(pDate) ? string.Empty : clsFunction.funcGetDateTime(pDate).ToString("dd/MM/yyyy HH:mm:ss");
        }

        //----------------------------------------------------
        private List<TaskAction> funcGetSelected()
        {
            // An empty selection gives an empty list, which both actions reject with code 0001.
            return this.lsvTask.SelectedItems.Cast<ListViewItem>().Select(r => (TaskAction)r.Tag).ToList();
        }

        /// <summary>
        /// The tasks become due now and the runner runs every due task once; a task that is running
        /// is left alone. The result holds the first error of the check.
        /// </summary>
        public async Task<clsReturn> funcRunNowAsync(List<TaskAction> pTaskList)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            if (pTaskList == null || pTaskList.Count == 0)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "0001", "Selecione uma tarefa."));
                return varclsReturnFunc;
            }
            // A single running task refuses the whole list, and no task is changed.
            if (pTaskList.Any(r => !clsFunction.IsEmpty(r.Running)))
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "0002", "A tarefa já está em execução."));
                return varclsReturnFunc;
            }
            try
            {
                await Task.Run(() =>
                {
                    foreach (TaskAction varTask in pTaskList)
                    {
                        // Setting NextRun one second before now, written with its time offset,
                        // makes the task due for the runner that follows; clearing Finished lets a
                        // finished task run again.
                        varTask.NextRun = DateTime.Now.AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:sszzz");
                        varTask.Finished = string.Empty;
                        _clsDataTaskAction.funcUpdate(varTask);
                    }
                    // The runner starts only after every selected task has been saved, so it reads
                    // their new NextRun and Finished values.
                    new clsTaskRunner(new clsDataConfig().funcGetItemByKey(), new clsTraceService()).funcExecute();
                });
                // Set only when the updates and the run end without an exception; an exception is
                // kept in the result instead.
                varclsReturnFunc.ActionDone = true;
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Deletes the tasks; a task that is running is refused.
        /// </summary>
        public async Task<clsReturn> funcDeleteAsync(List<TaskAction> pTaskList)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            if (pTaskList == null || pTaskList.Count == 0)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "0001", "Selecione uma tarefa."));
                return varclsReturnFunc;
            }
            if (pTaskList.Any(r => !clsFunction.IsEmpty(r.Running)))
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "0002", "A tarefa está em execução e não pode ser excluída."));
                return varclsReturnFunc;
            }
            try
            {
                // The whole range is deleted in one call, on a worker thread.
                await Task.Run(() => _clsDataTaskAction.funcDeleteRange(pTaskList));
                varclsReturnFunc.ActionDone = true;
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        //----------------------------------------------------
        private async void btRunNow_Click(object sender, EventArgs e)
        {
            funcShowResult(await funcRunNowAsync(funcGetSelected()));
            // The list is reloaded even after an error, so the status, dates and messages shown
            // are current.
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private async void btDelete_Click(object sender, EventArgs e)
        {
            List<TaskAction> varTaskList = funcGetSelected();
            // The question is asked only when something is selected; with nothing selected
            // funcDeleteAsync returns the 0001 message instead.
            if (varTaskList.Count > 0 && MessageBox.Show(this, "Excluir " + varTaskList.Count + " tarefa(s)?", "Gerenciador de Tarefas",
                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            funcShowResult(await funcDeleteAsync(varTaskList));
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private async void btRefresh_Click(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private void funcShowResult(clsReturn pclsReturn)
        {
            // A success shows nothing, and the reloaded list is the only sign of it.
            if (pclsReturn.HasError)
            {
                MessageBox.Show(this, pclsReturn.FirstErrorMessage(), "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        //----------------------------------------------------
        private void InitializeComponent()
        {
            // The size comes first: the anchored controls below are placed for it.
            this.ClientSize    = new Size(884, 399);
            this.lsvTask = new ListView
            {
                Location = new Point(12, 12), Size = new Size(860, 340), View = View.Details, FullRowSelect = true,
                HideSelection = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            foreach (var varColumn in new[] { ("Ação", 140), ("Tipo", 80), ("Chave", 120), ("Canal", 70), ("Empresa", 110), ("Última execução", 125), ("Próxima execução", 125), ("Situação", 80), ("Mensagem", 200) })
            {
                this.lsvTask.Columns.Add(varColumn.Item1, varColumn.Item2);
            }

            AnchorStyles varBottomLeft = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btRunNow  = new Button { Text = "Executar agora", Location = new Point(12, 362), Size = new Size(110, 25), Anchor = varBottomLeft };
            this.btDelete  = new Button { Text = "Excluir", Location = new Point(128, 362), Size = new Size(80, 25), Anchor = varBottomLeft };
            this.btRefresh = new Button { Text = "Atualizar", Location = new Point(214, 362), Size = new Size(80, 25), Anchor = varBottomLeft };
            this.btClose   = new Button { Text = "Fechar", Location = new Point(792, 362), Size = new Size(80, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            this.btRunNow.Click  += new EventHandler(this.btRunNow_Click);
            this.btDelete.Click  += new EventHandler(this.btDelete_Click);
            this.btRefresh.Click += new EventHandler(this.btRefresh_Click);

            this.Controls.Add(this.lsvTask);
            this.Controls.Add(this.btRunNow);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btRefresh);
            this.Controls.Add(this.btClose);
            this.CancelButton  = this.btClose;
            this.MinimizeBox   = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text          = "Gerenciador de Tarefas";
            this.Load         += new EventHandler(this.frmTaskManager_Load);
        }
    }
}

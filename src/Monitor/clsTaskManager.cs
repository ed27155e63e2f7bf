using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// What the main form's task timers run on this workstation: the due TaskAction rows of one
    /// kind, through clsTaskRunner (ObjectsTask: the rows of the documents and channels,
    /// SystemMtrc: the program's own rows, marked SystemAct).
    /// </summary>
    public class clsTaskManager
    {
        private readonly clsTraceService _clsTracer;

        public clsTaskManager(clsTraceService pclsTracer)
        {
            _clsTracer = pclsTracer;
        }

        public async Task funcExecuteByLocalAsync(clsDataTaskAction.enProcType pProcType)
        {
            Configuration varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync("");
            // The runner works synchronously (its actions wait on the database and the services),
            // so it runs on a worker thread.
            await Task.Run(() => new clsTaskRunner(varclsConfig, _clsTracer).funcExecute(pProcType));
        }
    }
}

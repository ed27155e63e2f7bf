/*
 * Runs the analyzer tasks over one document or a list of documents and gathers all their messages
 * into a single clsReturn. For each document, every task in funcTaskList runs in list order.
 * Messages are appended in that same order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace Monitor
{
    public class clsAnalizer : clsAbsAnalizer
    {
        public clsReturn funcExecute(Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            // Every task receives the same document. A task that throws is not caught here, so the
            // exception leaves funcExecute.
            foreach (intTaskAnalizer varintTaskAnalizer in funcTaskList(pDocument.Model))
            {
                clsReturn varclsReturnRule = varintTaskAnalizer.funcExecute(pDocument);
                varclsReturnFunc.AddRange(varclsReturnRule.Messages);
            }

            return varclsReturnFunc;
        }

        public clsReturn funcExecute(List<Document> pDocList)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            foreach (Document varDocument in pDocList)
            {
                // Each document goes through the single-document overload, so the tasks run once
                // per document in list order.
                clsReturn varclsReturnRule = funcExecute(varDocument);
                varclsReturnFunc.AddRange(varclsReturnRule.Messages);
            }

            return varclsReturnFunc;
        }

        private List<intTaskAnalizer> funcTaskList(string pModel)
        {
            // New task instances are built on every call, which means each one also gets fresh
            // data-access objects.
            return new List<intTaskAnalizer>()
       {
           new clsTaskNFePendCTe(),
           new clsTaskNFeRptInCTe(),
           new clsTaskCheckModFrete(),
       };
        }

        /// <summary>funcExecute of the documents off the calling thread.</summary>
        public Task<clsReturn> funcExecuteAsync(List<Document> pDocList)
        {
            // The list is read on a thread-pool thread, so the caller should not modify it until
            // the task completes.
            return Task.Run(() => funcExecute(pDocList));
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// What the document workflow does to documents: their tag.
    /// </summary>
    public class clsWorkFlowService
    {
        /// <summary>
        /// Writes the tag (empty removes it) on each document of the list, as stored (or, without
        /// pSyncFromDbaFirst, as given).
        /// </summary>
        public async Task funcSetTagAsync(List<Document> pDocList, string pTagCode, bool pSyncFromDbaFirst = true)
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();
            foreach (Document varDoc in pSyncFromDbaFirst ? await varclsDataDoc.funcGetSyncListByListAsync(pDocList) : pDocList)
            {
                varDoc.Tag = pTagCode;
                varclsDataDoc.funcUpdate(varDoc);
            }
        }
    }
}

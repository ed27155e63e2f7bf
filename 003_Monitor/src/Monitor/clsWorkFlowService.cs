using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// What the document workflow does to documents: their tag.
    /// </summary>
    public class clsWorkFlowService
    {
        /// <summary>Writes the tag (empty removes it) on each stored document of the list.</summary>
        public async Task funcSetTagAsync(List<Document> pDocList, string pTagCode)
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();
            foreach (Document varDoc in await varclsDataDoc.funcGetSyncListByListAsync(pDocList))
            {
                varDoc.Tag = pTagCode;
                varclsDataDoc.funcUpdate(varDoc);
            }
        }
    }
}

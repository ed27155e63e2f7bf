/*
 * Shared base for the analyzer tasks. It holds the status code strings, a data-access object for
 * each table, and helpers that follow document links. DocLink rows pair a DocKey with a RefKey.
 * funcGetCTeListByRefKey and funcGetMDFeListByRefKey start from a referenced key and return the
 * stored documents that point at it. funcGetNFeListByDocKey starts from one document and returns
 * the stored, non-canceled NFe it points at. funcRemoveStatus deletes a status row identified by
 * branch, key and status code.
 */
using System.Collections.Generic;
using System.Windows.Forms;


namespace Monitor
{
    public abstract class clsAbsAnalizer
    {
        /// <summary>
        /// Status codes written into DocStatus rows. They are public static fields and not
        /// readonly, so any code can reassign them at run time.
        /// </summary>
        public static string consNFE_REPEATED_IN_CTES = "NFE_REPEATED_IN_CTES";

        public static string consEVENT_DOCUMENT_CANCL = "EVENT_DOCUMENT_CANCL";
        public static string consEVENT_CORRECT_LETTER = "EVENT_CORRECT_LETTER";
        public static string consEVENT_DOCUMENT_REJEC = "EVENT_DOCUMENT_REJEC";
        public static string consEVENT_DOCUMENT_ACEPT = "EVENT_DOCUMENT_ACEPT";
        public static string consEVENT_DISAGREE_SERVC = "EVENT_DISAGREE_SERVC";
        public static string consEVENT_CONFIRM_RECEIV = "EVENT_CONFIRM_RECEIV";

        public static string consCTE_WITH_NFE_MODELA1 = "CTE_WITH_NFE_MODELA1";
        public static string consCTE_WITHOUT_NFE_TOMA = "CTE_WITHOUT_NFE_TOMA";
        public static string consCTE_NFE_MODFRETE_ERR = "CTE_NFE_MODFRETE_ERR";
        public static string consNFE_RETURN_NFE_PROPR = "NFE_RETURN_NFE_PROPR";
        public static string consNFE_RETURN_NFE_TERCR = "NFE_RETURN_NFE_TERCR";
        public static string consNFE_TRANSPORT_PENDEN = "NFE_TRANSPORT_PENDEN";
        public static string consNFE_COLLECT_PENDENCY = "NFE_COLLECT_PENDENCY";
        public static string consNFE_SENDERT_PENDENCY = "NFE_SENDERT_PENDENCY";
        public static string consEVENT_AVERBA_CONFIRM = "EVENT_AVERBA_CONFIRM";
        /// <summary>Booked in the company's fiscal system (its bookkeeping query).</summary>
        public static string consDOC_FISCAL_BOOKED = "DOC_FISCAL_BOOKED";

        /// <summary>
        /// Each analyzer instance creates its own data-access objects. Subclasses use
        /// varclsDataDocStat directly to insert status rows.
        /// </summary>
        protected clsDataDocLink varclsDataDocLink = new clsDataDocLink();
        protected clsDataDoc varclsDataDoc = new clsDataDoc();
        protected clsDataDocStatus varclsDataDocStat = new clsDataDocStatus();
        protected clsDFeCodes varclsDFeCodes = new clsDFeCodes();

        /// <summary>
        /// Applies the single-document overload to every document in the list, in order. An empty
        /// list deletes nothing.
        /// </summary>
        protected void funcRemoveStatus(List<Document> pDocList, string pStatus)
        {
            foreach (Document varDocument in pDocList)
            {
                funcRemoveStatus(varDocument, pStatus);
            }
        }

        protected void funcRemoveStatus(Document pDocument, string pStatus)
        {
            // Only Filial, Chave and Status are filled in, and these three values select the row
            // for funcDelete. Reason is left unset.
            DocStatus pDocStatus = new DocStatus();
            pDocStatus.Filial = pDocument.Filial;
            pDocStatus.Chave = pDocument.Chave;
            pDocStatus.Status = pStatus;

            varclsDataDocStat.funcDelete(pDocStatus);
        }

        protected List<Document> funcGetCTeListByRefKey(string pRefKey)
        {
            List<Document> list = new List<Document>();

            // Each link found for pRefKey names a referencing document in DocKey. The model is
            // read from that key, so links to other models are skipped without a database lookup.
            foreach (DocLink varDocLink in varclsDataDocLink.funcGetListRefKey(pRefKey))
            {
                if (clsFunction.funcIsCTe(clsFunction.funcGetDFeModel(varDocLink.DocKey)))
                {
                    Document varDocOK = varclsDataDoc.funcGetItemByChave(varDocLink.DocKey);
                    // Links whose document is not stored are silently dropped. Canceled CTe are
                    // kept, and callers have to handle them.
                    if (varDocOK != null)
                    {
                        list.Add(varDocOK);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Same traversal as the CTe version, filtered to MDFe. Canceled documents are not excluded
        /// here either.
        /// </summary>
        protected List<Document> funcGetMDFeListByRefKey(string pRefKey)
        {
            List<Document> list = new List<Document>();

            foreach (DocLink varDocLink in varclsDataDocLink.funcGetListRefKey(pRefKey))
            {
                if (clsFunction.funcIsMDFe(clsFunction.funcGetDFeModel(varDocLink.DocKey)))
                {
                    Document varDocOK = varclsDataDoc.funcGetItemByChave(varDocLink.DocKey);
                    if (varDocOK != null)
                    {
                        list.Add(varDocOK);
                    }
                }
            }

            return list;
        }

        protected List<Document> funcGetNFeListByDocKey(string pDocKey)
        {
            List<Document> list = new List<Document>();

            // Walks the links in the other direction: the document's own key gives its links, and
            // each RefKey is the referenced document.
            foreach (DocLink varDocLink in varclsDataDocLink.funcGetListByDocKey(pDocKey))
            {
                if (clsFunction.funcIsNFe(clsFunction.funcGetDFeModel(varDocLink.RefKey)))
                {
                    Document varDocOK = varclsDataDoc.funcGetItemByChave(varDocLink.RefKey);
                    if (varDocOK != null)
                    {
                        // A non-empty Canceled value marks the NFe as canceled, and it is left out
                        // of the result.
                        if (string.IsNullOrEmpty(varDocOK.Canceled))
                        {
                            list.Add(varDocOK);
                        }
                    }
                }
            }

            return list;
        }
    }
}

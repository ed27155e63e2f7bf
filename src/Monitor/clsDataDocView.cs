/*
 * Builds DocumentView records by copying a Document row found by Filial and Chave. When an event
 * key is given, it overlays fields of the matching Event row. Every filter is spliced into the SQL
 * as text with its quotes doubled. Lists come from a full SQL text, and updates copy the view back
 * into a Document and write only that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataDocView : clsAbsDataAccess
    {
        public DocumentView funcGetItemByKey(ObjDocView pObjDocView)
        {
            // The caller always gets an object, never null: an empty DocumentView when no document
            // matches.
            DocumentView varDocument = new DocumentView();

            try
            {
                //Carregando na Document
                var strWhere = $" Filial = '{pObjDocView.FiliaKey?.Replace("'", "''")}' and " +
                               $" Chave = '{pObjDocView.DocmtKey?.Replace("'", "''")}'";

                var varReturnObjects = funcGetByFilter<Document>(strWhere, "", 0, 0).Result;
                var varDocument_ = varReturnObjects.FirstOrDefault();
                if (varDocument_ == null) { return varDocument; }

                varDocument = (DocumentView)funcCopy<Document, DocumentView>(varDocument_);

                //Carregando na Event
                if (!string.IsNullOrEmpty(pObjDocView.EventKey))
                {
                    // A null SequcKey yields null from the null-conditional, and concatenating
                    // null adds nothing, so the filter becomes nSeqEvento = ''. EventKey cannot be
                    // null here because of the IsNullOrEmpty check above.
                    var strWhere2 = " Chave = '" + pObjDocView.DocmtKey?.Replace("'", "''") + "' and " +
                                    " tpEvento = '" + pObjDocView.EventKey.Replace("'", "''") + "' and " +
                                    " nSeqEvento = '" + Convert.ToString(pObjDocView.SequcKey)?.Replace("'", "''") + "'";


                    var varReturnObjects2 = funcGetByFilter<Event>(strWhere2, "", 0, 0).Result;
                    var varEvent = varReturnObjects2.FirstOrDefault();
                    if (varEvent == null) { return varDocument; }

                    // The event's DtAut, xJust, xMotivo and xObs land in the Evt-prefixed view
                    // fields, which keeps them apart from the document's own fields.
                    varDocument.TpEvento = varEvent.tpEvento;
                    varDocument.nSeqEvento = varEvent.nSeqEvento;
                    varDocument.EvtDtAut = varEvent.DtAut;
                    varDocument.EvtxJust = varEvent.xJust;
                    varDocument.EvtxMotivo = varEvent.xMotivo;
                    varDocument.EvtxObs = varEvent.xObs;
                }

                return varDocument;

            }
            catch { throw; }


        }
        public async Task<List<DocumentView>> funcGetListByFullSqlAsync(string pFullSql)
        {
            try
            {                
                var varReturnObjects = await funcGetByFullSqlAsync<DocumentView>(pFullSql);
                return varReturnObjects;
            }
            catch { throw; }
        }
        public int funcUpdateDoc(DocumentView pObject)
        {
            try
            {
                // Only the Document part is written; the event fields of the view are not saved by
                // this call.
                var varDocument = (Document)funcCopy<DocumentView, Document>(pObject);
                var intResult = funcUpdateByObject(typeof(Document), varDocument, ""); 
                                
                return intResult;                
            }
            catch { throw; }
        }
    }
}

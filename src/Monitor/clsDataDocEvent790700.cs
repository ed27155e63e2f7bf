/*
 * Builds DocEvent790700 records by copying a Document row found by Filial and Chave. When an event
 * key is given, it overlays the fields of the matching Event790700 row. Lists come either from a
 * full SQL text or from a list of Chave values, and the event list is ordered for display. Updates
 * copy the record back into a Document and write only that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataDocEvent790700 : clsAbsDataAccess
    {
        public DocEvent790700 funcGetItemByKey(ObjDocView pObjDocView)
        {
            // The caller always gets an object, never null: an empty DocEvent790700 when no
            // document matches.
            DocEvent790700 varDocument = new DocEvent790700();

            try
            {
                //Carregando na Document
                var strWhere = $" Filial = '{pObjDocView.FiliaKey?.Replace("'", "''")}' and " +
                               $" Chave = '{pObjDocView.DocmtKey?.Replace("'", "''")}'";

                // Filial and Chave are spliced in with quotes doubled; a null key compares against
                // ''.
                var varReturnObjects = funcGetByFilter<Document>(strWhere, "", 0, 0).Result;
                var varDocument_ = varReturnObjects.FirstOrDefault();
                if (varDocument_ == null) { return varDocument; }

                // Copies the shared fields of the Document into a new DocEvent790700, which then
                // receives the event fields below.
                varDocument = (DocEvent790700)funcCopy<Document, DocEvent790700>(varDocument_);

                //Carregando na Event
                if (!string.IsNullOrEmpty(pObjDocView.EventKey))
                {
                    // The event is matched by Chave, tpEvento and nSeqEvento; Event790700 has no Filial.
                    var varReturnObjects2 = funcGetByFilter<Event790700>("Chave = @Chave and tpEvento = @tpEvento and nSeqEvento = @nSeqEvento", "", 0, 0,
                        new { Chave = pObjDocView.DocmtKey, tpEvento = pObjDocView.EventKey, nSeqEvento = pObjDocView.SequcKey ?? string.Empty }).Result;
                    var varEvent790700 = varReturnObjects2.FirstOrDefault();
                    // With no matching event, the document fields alone are returned, and the
                    // event fields keep their defaults.
                    if (varEvent790700 == null) { return varDocument; }

                    // Only these event fields are carried over; the other Event790700 columns are
                    // not copied.
                    varDocument.TpEvento = varEvent790700.tpEvento;
                    varDocument.nSeqEvento = varEvent790700.nSeqEvento;
                    varDocument.nDue = varEvent790700.nDue;
                    varDocument.nItem = varEvent790700.nItem;
                    varDocument.nItemDue = varEvent790700.nItemDue;
                    varDocument.qItem = varEvent790700.qItem;
                    varDocument.dtEmbarque = varEvent790700.dtEmbarque;
                    varDocument.hrEmbarque = varEvent790700.hrEmbarque;
                    varDocument.dtAverbacao = varEvent790700.dtAverbacao;
                    varDocument.hrAverbacao = varEvent790700.hrAverbacao;
                    varDocument.motAlteracao = varEvent790700.motAlteracao;                    
                }

                return varDocument;

            }
            catch { throw; }


        }
        public async Task<List<DocEvent790700>> funcGetListByFullSqlAsync(string pFullSql)
        {
            try
            {                
                // The SQL is run as given, so its column names must match DocEvent790700's members
                // for the mapping.
                var varReturnObjects = await funcGetByFullSqlAsync<DocEvent790700>(pFullSql);
                return varReturnObjects;
            }
            catch { throw; }
        }
        /// <summary>
        /// The endorsement events of the NF-e of those keys, the events of one item, DU-E and DU-E
        /// item together.
        /// </summary>
        public async Task<List<Event790700>> funcGetListByChaveListAsync(List<string> pKeyList)
        {
            // Dapper expands @pKeyList into one parameter per key. nItem and nItemDue are sorted
            // as numbers, so items 2 and 10 come out as 2 then 10, where text order would put 10
            // first; nDue is sorted as text.
            return (await funcGetByFilter<Event790700>("Chave in @pKeyList", "", 0, 0, new { pKeyList }))
                .OrderBy(r => r.Chave).ThenBy(r => clsFunction.funcConvStrToInt(r.nItem)).ThenBy(r => r.nDue).ThenBy(r => clsFunction.funcConvStrToInt(r.nItemDue)).ToList();
        }
        public int funcUpdateDoc(DocEvent790700 pObject)
        {
            try
            {
                // Only the Document part is written; the event values in pObject are not saved by
                // this call.
                var objDocument = (Document)funcCopy<DocEvent790700, Document>(pObject);
                var intResult = funcUpdateByObject(typeof(Document), objDocument, ""); 
                                
                return intResult;                
            }
            catch { throw; }
        }
    }
}

/*
 * Keeps a local configuration record and a Mautic contact in step, using metric data gathered by
 * the monitor. funcSync loads the configuration and looks up the contact by email, then by stored
 * id, then by a generic lookup. It decides whether the contact belongs to this user and machine
 * and merges profile fields in the direction the modification dates favour. It then saves the
 * contact and persists the configuration and id. The save path builds a dynamic field object from
 * the contact's JSON, overlays reflected properties, feature metrics and tags, and skips an edit
 * when the payload equals the last one sent, kept in clsLastMauticData.LastData across calls.
 */
using MauticApiClient.Net;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using System.Xml.Linq;

namespace Monitor
{
    public class clsMauticService : clsAbsMautic
    {
        /// <summary>
        /// Runs funcSync on the thread pool. Exceptions raised inside funcSync's try block come
        /// back as messages in the clsReturn rather than faulting the task.
        /// </summary>
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync(MetricModel pclsMetricData) => System.Threading.Tasks.Task.Run(() => funcSync(pclsMetricData));
        public clsReturn funcSync(MetricModel pclsMetricData)
        {
            clsReturn clsResult = new clsReturn();

            try
            {
                // With no metric data the method returns an empty result without reading the
                // configuration or calling Mautic.
                if (pclsMetricData == null)
                {
                    return clsResult;
                }

                // This configuration instance is changed throughout the method and written back
                // only after a successful save.
                Configuration clsMauticConfig = new clsDataConfig().funcGetItemByKey();

                Boolean blnNewContact = false;

                MauticContact funcMtcContato = new MauticContact();


                try
                {
                    // A lookup failure is recorded as an error, and the method returns before any
                    // field is merged or saved.
                    funcMtcContato = funcGetContact(clsMauticConfig);
                }
                catch (Exception exc)
                {
                    clsResult.AddMessage(new clsMessage("E", "9999", "Erro ao obter o contato do Mautic.", exc));
                }

                if (clsResult.HasError)
                {
                    return clsResult;
                }

                // A null lookup result becomes a blank contact with no id, so the save later
                // creates it instead of editing.
                if(funcMtcContato==null)
                {
                    funcMtcContato = new MauticContact();
                }


                funcMtcContato = funcPreparaData(funcMtcContato);


                // Name and email are captured before the identity checks below can replace the
                // contact object. They later feed the name copied into the configuration and the
                // suffixed email.
                var mtcFirstName = (funcMtcContato.firstname + " " + funcMtcContato.lastname).Trim();
                var mtcMail_1 = funcMtcContato.email;

                clsMauticConfig.DateModified = clsFunction.funcGetValue(clsMauticConfig.DateModified);
                clsMauticConfig.UserEmail = clsFunction.funcGetValue(clsMauticConfig.UserEmail);

                var clsFirstName = funcGetFirstName(clsMauticConfig.UserName);
                var clsLastName = funcGetLastName(clsMauticConfig.UserName);
                var clsFullName = clsMauticConfig.UserName;

                var clsSerialNumber = clsFingerPrint.Value();

                // When both emails are known and differ, the fetched contact is treated as someone
                // else's, and a fresh contact is started with the configuration email. The
                // comparison is case-sensitive.
                if (!String.IsNullOrEmpty(funcMtcContato.email) && !String.IsNullOrEmpty(clsMauticConfig.UserEmail) && !funcMtcContato.email.Equals( clsMauticConfig.UserEmail))
                {
                    funcMtcContato = new MauticContact();
                    blnNewContact = true;
                    funcMtcContato.email = clsMauticConfig.UserEmail;
                }

                if (!String.IsNullOrEmpty(funcMtcContato.monitor_serial_number) && !funcMtcContato.monitor_serial_number.Equals(clsSerialNumber))
                {
                    funcMtcContato = new MauticContact();
                    blnNewContact = true;
                    int iRnd = new Random().Next(100, 999);

                    if (!String.IsNullOrEmpty(clsMauticConfig.UserEmail))
                    {
                        clsMauticConfig.UserEmail = clsMauticConfig.UserEmail + "-RND-" + iRnd.ToString();
                        funcMtcContato.email = clsMauticConfig.UserEmail;
                    }
                    else if(!String.IsNullOrEmpty(mtcMail_1))
                    {
                        funcMtcContato.email = mtcMail_1+ "-RND-" + iRnd.ToString();
                        clsMauticConfig.UserEmail = funcMtcContato.email;
                    }
                }

                if (String.IsNullOrEmpty(clsMauticConfig.UserEmail))
                {
                    clsMauticConfig.UserEmail = funcMtcContato.email;
                }


                // Only an existing contact is filled from the configuration here; a new contact
                // already received its email above, or has none.
                if (!blnNewContact && String.IsNullOrEmpty(funcMtcContato.email))
                {
                    funcMtcContato.email = clsMauticConfig.UserEmail;
                }



                // ST - Firstname, Lastname
                if (blnNewContact)
                {
                    // A new contact takes its whole profile from the configuration, even empty
                    // values.
                    funcMtcContato.firstname = clsFirstName;
                    funcMtcContato.lastname = clsLastName;

                    funcMtcContato.position = clsMauticConfig.UserPosition;
                    funcMtcContato.company = clsMauticConfig.UserCompany;
                    funcMtcContato.contact_business = clsMauticConfig.UserBusiness;
                }
                else if (funcMtcContato.DateModified.CompareTo(clsMauticConfig.DateModified) <= 0)
                {
                    // The contact is not newer than the configuration, so non-empty configuration
                    // values overwrite it. DateModified is compared with CompareTo, and because
                    // equality also lands here, the branch below runs only when the contact is
                    // strictly newer. Both name halves are guarded by the full name.
                    if (!String.IsNullOrEmpty(clsFullName))
                    {
                        funcMtcContato.firstname = clsFirstName;
                    }

                    if (!String.IsNullOrEmpty(clsFullName))
                    {
                        funcMtcContato.lastname = clsLastName;
                    }

                    if (!String.IsNullOrEmpty(clsMauticConfig.UserPosition))
                    {
                        funcMtcContato.position = clsMauticConfig.UserPosition;
                    }

                    if (!String.IsNullOrEmpty(clsMauticConfig.UserCompany))
                    {
                        funcMtcContato.company = clsMauticConfig.UserCompany;
                    }

                    if (!String.IsNullOrEmpty(clsMauticConfig.UserBusiness))
                    {
                        funcMtcContato.contact_business = clsMauticConfig.UserBusiness;
                    }
                }
                else if (funcMtcContato.DateModified.CompareTo(clsMauticConfig.DateModified) >= 0)
                {
                    // The contact is newer, so its non-empty values flow into the configuration.
                    // The user name receives the combined "first last" text.
                    if (!String.IsNullOrEmpty(mtcFirstName))
                    {
                        clsMauticConfig.UserName = mtcFirstName;
                    }

                    if (!String.IsNullOrEmpty(funcMtcContato.position))
                    {
                        clsMauticConfig.UserPosition = funcMtcContato.position;
                    }

                    if (!String.IsNullOrEmpty(funcMtcContato.company))
                    {
                        clsMauticConfig.UserCompany = funcMtcContato.company;
                    }

                    if (!String.IsNullOrEmpty(funcMtcContato.contact_business))
                    {
                        clsMauticConfig.UserBusiness = funcMtcContato.contact_business;
                    }
                }

                // Gaps are filled both ways after the merge. The configuration always receives
                // missing values from the contact, but a new contact is not back-filled from the
                // configuration.
                if (String.IsNullOrEmpty(clsMauticConfig.UserPosition))
                {
                    clsMauticConfig.UserPosition = funcMtcContato.position;
                }

                if (!blnNewContact && String.IsNullOrEmpty(funcMtcContato.position))
                {
                    funcMtcContato.position = clsMauticConfig.UserPosition;
                }


                if (String.IsNullOrEmpty(clsMauticConfig.UserCompany))
                {
                    clsMauticConfig.UserCompany = funcMtcContato.company;
                }

                if (!blnNewContact && String.IsNullOrEmpty(funcMtcContato.company))
                {
                    funcMtcContato.company = clsMauticConfig.UserCompany;
                }


                if (String.IsNullOrEmpty(clsMauticConfig.UserBusiness))
                {
                    clsMauticConfig.UserBusiness = funcMtcContato.contact_business;
                }

                if (!blnNewContact && String.IsNullOrEmpty(funcMtcContato.contact_business))
                {
                    funcMtcContato.contact_business = clsMauticConfig.UserBusiness;
                }

                // ED - Firstname, Lastname




                funcMtcContato.monitor_serial_number = clsSerialNumber;

                // The first-access date flows only from contact to configuration, and only when
                // the contact has one.
                var clsFirstAccessDate = clsFunction.funcGetValue(funcMtcContato.monitor_first_access);

                if (!String.IsNullOrEmpty(clsFirstAccessDate))
                {
                    clsMauticConfig.FirstAccessDate = clsFirstAccessDate;
                }


                try
                {
                    // A save failure is recorded, and the method returns before the configuration
                    // or registry is touched.
                    funcMtcContato = funcSaveContactAsync(funcMtcContato, pclsMetricData);
                }
                catch (Exception exc)
                {
                    clsResult.AddMessage(new clsMessage("E", "9999", "Erro ao salvar o contato no Mautic.", exc));
                }

                if (clsResult.HasError)
                {
                    return clsResult;
                }


                // The id returned from the save is kept, so a newly created contact is found by id
                // on later runs.
                if (!String.IsNullOrEmpty(funcMtcContato.id))
                {
                    clsMauticConfig.MauticId = funcMtcContato.id;
                }

                // The id is also written to the registry, where funcGetContact looks when the
                // configuration has no MauticId.
                new clsDataConfig().funcUpdate(clsMauticConfig);

                if (!String.IsNullOrEmpty(clsMauticConfig.MauticId))
                {
                    clsFunction.funcSetRegisterValue("MauticId", clsMauticConfig.MauticId);
                }
        }
            catch (Exception exc)
            {
                clsResult.AddMessage(new clsMessage("E", "9999", "Erro ao sincronizar o contato com o Mautic.", exc));
            }

            return clsResult;
        }

        /// <summary>
        /// Passes each profile field compared in funcSync through clsFunction.funcGetValue, in
        /// place, and returns the same instance.
        /// </summary>
        private MauticContact funcPreparaData(MauticContact pMauticContact)
        {
            // DateModified
            pMauticContact.DateModified = clsFunction.funcGetValue(pMauticContact.DateModified);

            // email
            pMauticContact.email = clsFunction.funcGetValue(pMauticContact.email);

            // firstname
            pMauticContact.firstname = clsFunction.funcGetValue(pMauticContact.firstname);

            // lastname
            pMauticContact.lastname = clsFunction.funcGetValue(pMauticContact.lastname);

            // position
            pMauticContact.position = clsFunction.funcGetValue(pMauticContact.position);

            // company
            pMauticContact.company = clsFunction.funcGetValue(pMauticContact.company);

            // contact_business
            pMauticContact.contact_business = clsFunction.funcGetValue(pMauticContact.contact_business);

            return pMauticContact;
        }

        /// <summary>
        /// Lookup order: by the configuration email, accepted when the result has an id. Next by
        /// MauticId, taken from the configuration or else the registry, and accepted only when
        /// funcIsEmailEqual holds. Otherwise the generic lookup's result is returned as is. Filling
        /// pclsConfig.MauticId from the registry changes the configuration that funcSync later
        /// persists.
        /// </summary>
        private MauticContact funcGetContact(Configuration pclsConfig)
        {
            MauticContact clsMauticData = new MauticContact();

            if (!String.IsNullOrEmpty(pclsConfig.UserEmail))
            {
                clsMauticData = funcGetContactByEmail(pclsConfig.UserEmail);

                if (clsMauticData.id != null)
                {
                    return clsMauticData;
                }
            }

            if (String.IsNullOrEmpty(pclsConfig.MauticId))
            {
                pclsConfig.MauticId = clsFunction.funcGetRegisterValue("MauticId");
            }

            if (!String.IsNullOrEmpty(pclsConfig.MauticId))
            {
                clsMauticData = funcGetContactById(pclsConfig.MauticId);
                if (clsMauticData.id != null && funcIsEmailEqual(clsMauticData, pclsConfig))
                {
                    return clsMauticData;
                }
            }

            clsMauticData = funcGetContactByGeneric();

            return clsMauticData;
        }

        /// <summary>
        /// Dispatches on the id: an empty id creates the contact, any other id edits it.
        /// </summary>
        private MauticContact funcSaveContactAsync(MauticContact pMauticContact, MetricModel pclsMetricData)
        {
            if (String.IsNullOrEmpty(pMauticContact.id))
            {
                return funcNewContact(pMauticContact, pclsMetricData);
            }
            else
            {
                return funcEditContact(pMauticContact, pclsMetricData);
            }
        }

        private MauticContact funcEditContact(MauticContact pMauticContact, MetricModel pclsMetricData) 
        {
            try
            {
                // ST - INICIO

                MauticContact mtcOld = pMauticContact;
                dynamic objFields = funcSetMauticData(mtcOld, pclsMetricData);
                // The id travels in the URL argument of Edit, so it is removed from the body.
                // Removing it before serializing keeps the text comparable with LastData.
                objFields.Remove("id");

                string strOldMtc = (string)objFields.ToString();
                dynamic objNewMtc = null;


                // When the payload text equals the last one sent, no request is made and the local
                // fields stand in for the response. If Edit throws, LastData is not updated below,
                // so the next call retries the request.
                if (!clsLastMauticData.LastData.Equals(strOldMtc))
                {
                    objNewMtc = funcGetService().Edit(pMauticContact.id, objFields);
                }
                else
                {
                    objNewMtc = objFields;
                }

                // ED - INICIO
                clsLastMauticData.LastData = (string)objFields.ToString();

                // Maps the response, or the local fields when the request was skipped, back onto
                // the contact.
                MauticContact mtcContact = funcGetMauticData(objNewMtc, pMauticContact);

                return mtcContact;
            }
            catch
            {
                throw;
            }
        }


        private MauticContact funcNewContact(MauticContact pMauticContact, MetricModel pclsMetricData)
        {
            try
            {
                MauticContact mtcOld = pMauticContact;
                dynamic objFields = funcSetMauticData(mtcOld, pclsMetricData);


                // ST - INICIO
                string strClientIp = clsFunction.funcGetExternalIp();
                // Only new contacts send an ipAddress field; edits leave it out.
                objFields = funcSetValue(objFields, "ipAddress", strClientIp);
                // ED - INICIO

                dynamic response = funcGetService().New(objFields);
                

                MauticContact mtcContact = funcGetMauticData(response, pMauticContact);

                return mtcContact;
            }
            catch
            {
                throw;
            }
        }

        private dynamic funcSetMauticData(MauticContact pClassData, MetricModel pMetricData)
        {
            // The payload starts from the fields already in the contact's JSON. The contact's
            // properties are applied first, then the metric model's, so a property name present in
            // both takes the metric value. The feature metrics are added last.
            dynamic ctFields = funcGetMauticFields(pClassData.MauticJson);

            ctFields = funcTransferDataObject(ctFields, typeof(MauticContact),  pClassData);
            ctFields = funcTransferDataObject(ctFields, typeof(MetricModel), pMetricData);
            ctFields = funcTransferDataList(ctFields, pMetricData.FeatureList);

            // ST - DadosOriginaisPelaPriemiraVez
            string strMauticTags = funcGetMauticTags(pClassData.MauticJson);

            if(String.IsNullOrEmpty(strMauticTags))
            {
                // Without existing tags, the default pair is used.
                strMauticTags = "BAIXOU_APP_MONITOR_DFE, CAPTURED_IN_MONITOR_DFE";
            }

            // The three replacements, in this order, remove the tag from any position. "A,
            // MONITOR_UNINSTALLED, B" becomes "A, B" at the first step, "MONITOR_UNINSTALLED, B"
            // becomes "B" at the second, and a lone tag becomes "" at the third.
            strMauticTags = strMauticTags.Replace(", MONITOR_UNINSTALLED", "");
            strMauticTags = strMauticTags.Replace("MONITOR_UNINSTALLED, ", "");
            strMauticTags = strMauticTags.Replace("MONITOR_UNINSTALLED", "");

            ctFields = funcSetValue(ctFields, "tags", strMauticTags);
            // ED - DadosOriginaisPelaPriemiraVez

            return ctFields;
        }

        /// <summary>
        /// Tries the indexer first and falls back to Add when it throws. The object is changed in
        /// place and the same reference is returned.
        /// </summary>
        private dynamic funcSetValue(dynamic pContactFields, String pFieldName, String pFieldValue)
        {
            try
            {
                pContactFields[pFieldName] = pFieldValue;
            }
            catch
            {
                pContactFields.Add(pFieldName, pFieldValue);
            }


            return pContactFields;
        }



        /// <summary>
        /// Ajusta os campos de acordo com as propriedades da classe.
        /// </summary>
        /// <param name="pContatFields">Dinamic Object.</param>
        /// <param name="pObjType">Tipo Typo.</param>
        /// <param name="pSourceData">Classe de origem.</param>
        /// <returns></returns>
        private dynamic funcTransferDataObject(dynamic pContatFields, Type pObjType, dynamic pSourceData)
        {
            // Set when any copied property differs from the value already in the fields; it drives
            // the lastActive stamp.
            Boolean blnDifForData = false;

            foreach (PropertyInfo propMauticData in pObjType.GetProperties())
            {

                // These properties are never copied into the payload.
                if (propMauticData.Name.Equals("SearchType") || propMauticData.Name.Equals("MauticJson") || propMauticData.Name.Equals("DateModified") || propMauticData.Name.Equals("doNotContact"))
                {
                    continue;
                }

                // Any name containing "LIST", in any case, is skipped; FeatureList, for example,
                // is handled by funcTransferDataList.
                if (propMauticData.Name.ToUpper().Contains("LIST"))
                {
                    continue;
                }

                // Reading an absent key throws, and the name is then added so the assignment below
                // has a field to write.
                try
                {
                    var objField = pContatFields[propMauticData.Name];
                }
                catch
                {
                    pContatFields.Add(propMauticData.Name);
                }

                try
                {
                    // Any exception in this block skips the property silently; a non-string
                    // property value fails this cast.
                    String strSrcValue = (string)propMauticData.GetValue(pSourceData);

                    strSrcValue = clsFunction.funcGetValue(strSrcValue);
                    string strTrgValue = (string)pContatFields[propMauticData.Name];
                    // The old value was read first, so the comparison below sees the previous
                    // payload value, not the new one.
                    pContatFields[propMauticData.Name] = strSrcValue;

                    if (!strSrcValue.Equals(strTrgValue))
                    {
                        blnDifForData = true;
                    }
                }
                catch{}
            }

            if (blnDifForData)
            {
                // Local time. The "/" in a custom format is the culture's date separator, so the
                // text follows the current culture. Each call stamps separately, and the metric
                // pass overwrites the stamp from the contact pass.
                string strUpdate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                pContatFields = funcSetValue(pContatFields, "lastActive", strUpdate);
            }

            return pContatFields;
        }


        /// <summary>
        /// Each feature adds up to three fields named by its FeatExtId plus a suffix. For example,
        /// FeatExtId "f1" with FeatClicks "5" sets "f1_clicks" to "5". Empty values are skipped,
        /// leaving any value already in the JSON.
        /// </summary>
        private dynamic funcTransferDataList(dynamic pContatFields, List<MetricModelItem> pFeatMetrList)
        {
            foreach (MetricModelItem metrData in pFeatMetrList)
            {
                if(!String.IsNullOrEmpty(metrData.FeatClicks))
                {
                    // The return value is ignored because funcSetValue changes the object in
                    // place.
                    funcSetValue(pContatFields, metrData.FeatExtId + "_clicks", metrData.FeatClicks);
                }

                if (!String.IsNullOrEmpty(metrData.FeatQuants))
                {
                    funcSetValue(pContatFields, metrData.FeatExtId + "_quants", metrData.FeatQuants);
                }

                if (!String.IsNullOrEmpty(metrData.FeatValues))
                {
                    funcSetValue(pContatFields, metrData.FeatExtId + "_values", metrData.FeatValues);
                }
            }

            return pContatFields;

        }



    }


}

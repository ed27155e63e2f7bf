/*
 * Synchronizes the local monitor configuration with one contact record on a Mautic server, in both
 * directions. funcSyncData obtains a contact through funcGetContact (by email, then by a cached
 * id, then by a generic lookup) and runs its fields through funcPreparaData. It then decides
 * whether to start a fresh contact and merges profile fields toward whichever side has the later
 * DateModified. It stamps the machine fingerprint and sends the record through
 * funcSaveContactAsync, which routes to funcNewContact or funcEditContact. Both save paths collect
 * usage counts with funcGetMetricData and build the outgoing field set with funcSetMauticData. The
 * shared _clsConfig object is read and changed at every stage, and the returned id is persisted
 * last.
 */
using Monitor;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Management;
using Microsoft.CSharp.RuntimeBinder;

namespace Monitor
{
    #region Mautic.clsData
    /// <summary>
    /// The configuration given to the constructor goes to clsAbsMautic; every method here reads or
    /// changes _clsConfig and calls helpers such as funcGetContactByEmail and _ContactService that
    /// this class does not declare.
    /// </summary>
    public class clsMauticData : clsAbsMautic
    {
        #region funcSyncData: Sincroniza dos dados do monitor-dfe com os do Mautic
        public clsMauticData(Configuration pConfig) : base(pConfig) { }
        /// <summary>
        /// Runs one full sync. Any exception inside ends the run quietly because of the outer
        /// catch, and the early returns skip the final persistence of _clsConfig, so local changes
        /// made during the merge are kept only when the save succeeds.
        /// </summary>
        public void funcSyncData()
        {
            try
            {
                // Becomes true when the fetched contact is replaced by an empty one. The merge
                // then copies every local field unconditionally and skips the later steps that
                // fill empty contact fields from local values.
                bool IsNewClientMautic = false;
                //-----------------------------------------------
                #region Verificar a Existência dos dados de configuração
                if (_clsConfig == null)
                {
                    // Creating a Configuration here keeps the email check below from dereferencing
                    // null.
                    _clsConfig = new Configuration();
                }
                // A sync only proceeds when the local configuration already carries a user email.
                if (string.IsNullOrEmpty(_clsConfig.UserEmail))
                {
                    return;
                }
                #endregion

                #region Declaração das Variáveis do Escopo da Função
                MauticContact clsMauticContact = new MauticContact();
                string MonitorName = "";
                string MonitorEmail = "";
                string MonitorFirstName = "";
                string MonitorLastName = "";
                string MonitorFullName = "";
                string MonitorSerialNumber = "";
                #endregion

                #region Criar uma nova Instância do Mautic
                // A lookup failure aborts the whole sync; the exception text is assembled into a
                // local string and not used further.
                try { clsMauticContact = funcGetContact(); }
                catch (Exception exc) { string strFileExcError = exc.GetType().ToString() + " - " + exc.Message; return; }
                // A null lookup result becomes an empty contact so later property reads cannot
                // fail; with no id it will be created rather than edited when saved.
                if (clsMauticContact == null) { clsMauticContact = new MauticContact(); }
                // Every field read from the server passes through clsFunction.funcGetValue before
                // the comparisons below use it.
                clsMauticContact = funcPreparaData(clsMauticContact);
                #endregion

                #region Ler e Preparar os Dados do Monitor DFE
                // Captures the server-side name before the contact may be replaced. For example,
                // firstname "Ana" and an empty lastname give "Ana" after Trim. It is used only
                // when the server data wins the merge.
                MonitorName = (clsMauticContact.firstname + " " + clsMauticContact.lastname).Trim();
                // Keeps the server email so the serial-number branch can still build an address
                // after the contact object is replaced.
                MonitorEmail = clsMauticContact.email;
                _clsConfig.DateModified = clsFunction.funcGetValue(_clsConfig.DateModified);
                _clsConfig.UserEmail = clsFunction.funcGetValue(_clsConfig.UserEmail);
                // The local UserName is split into first and last names here so both merge
                // branches can use the same values.
                MonitorFirstName = funcGetFirstName(_clsConfig.UserName);
                MonitorLastName = funcGetLastName(_clsConfig.UserName);
                MonitorFullName = _clsConfig.UserName;
                // The machine fingerprint is compared with the contact's stored serial number and
                // written onto the contact before saving.
                MonitorSerialNumber = clsFingerPrint.Value();
                #endregion

                #region Primeira Verificação: Cosidera Distrintos MonitorDFE               
                if (!string.IsNullOrEmpty(clsMauticContact.email) && !string.IsNullOrEmpty(_clsConfig.UserEmail) && !clsMauticContact.email.Equals(_clsConfig.UserEmail))
                {
                    clsMauticContact = new MauticContact();
                    IsNewClientMautic = true;
                    clsMauticContact.email = _clsConfig.UserEmail;
                }
                #endregion

                #region Segunda Verificação: Email repetido com outro Número de Série
                if (!string.IsNullOrEmpty(clsMauticContact.monitor_serial_number) && !clsMauticContact.monitor_serial_number.Equals(MonitorSerialNumber))
                {
                    clsMauticContact = new MauticContact();
                    IsNewClientMautic = true;
                    Random clsRandom = new Random();
                    int intRandom = clsRandom.Next(100, 999);
                    // The local email is preferred for the suffix; the server email is used only
                    // when the local one is empty. Either way, config and contact end up with the
                    // same suffixed address, so later syncs search by it.
                    if (!string.IsNullOrEmpty(_clsConfig.UserEmail))
                    {
                        _clsConfig.UserEmail = _clsConfig.UserEmail + "-RND-" + intRandom.ToString();
                        clsMauticContact.email = _clsConfig.UserEmail;
                    }
                    else if (!string.IsNullOrEmpty(MonitorEmail))
                    {
                        clsMauticContact.email = MonitorEmail + "-RND-" + intRandom.ToString();
                        _clsConfig.UserEmail = clsMauticContact.email;
                    }
                }
                #endregion

                // Fills the local email from the contact when it is empty at this point.
                if (string.IsNullOrEmpty(_clsConfig.UserEmail))
                {
                    _clsConfig.UserEmail = clsMauticContact.email;
                }

                #region Verificar se o Client do Mautic é um novo Cliente 
                // An existing contact with no email takes the local address so the saved record
                // carries one.
                if (!IsNewClientMautic && string.IsNullOrEmpty(clsMauticContact.email))
                {
                    clsMauticContact.email = _clsConfig.UserEmail;
                }
                #endregion

                #region Sincronizar os Dados do Monitor, prevalecendo apenas a data do Cliente mais recente
                // For a fresh contact, all local profile values and incorrect_* flags are copied,
                // including empty ones.
                if (IsNewClientMautic)
                {
                    clsMauticContact.firstname = MonitorFirstName;
                    clsMauticContact.lastname = MonitorLastName;
                    clsMauticContact.position = _clsConfig.UserPosition;
                    clsMauticContact.company = _clsConfig.UserCompany;
                    clsMauticContact.contact_business = _clsConfig.UserBusiness;
                    clsMauticContact.incorrect_email = _clsConfig.IncorrectEmail;
                    clsMauticContact.incorrect_name = _clsConfig.IncorrectName;
                    clsMauticContact.incorrect_position = _clsConfig.IncorrectPosition;
                    clsMauticContact.incorrect_company = _clsConfig.IncorrectCompany;
                    clsMauticContact.incorrect_industry = _clsConfig.IncorrectIndustry;
                }
                else if (clsMauticContact.DateModified.CompareTo(_clsConfig.DateModified) <= 0)
                {
                    // Both name assignments test MonitorFullName because first and last names are
                    // derived from it; an empty UserName leaves both server names untouched.
                    if (!string.IsNullOrEmpty(MonitorFullName))
                    {
                        clsMauticContact.firstname = MonitorFirstName;
                    }
                    if (!string.IsNullOrEmpty(MonitorFullName))
                    {
                        clsMauticContact.lastname = MonitorLastName;
                    }
                    if (!string.IsNullOrEmpty(_clsConfig.UserPosition))
                    {
                        clsMauticContact.position = _clsConfig.UserPosition;
                    }
                    if (!string.IsNullOrEmpty(_clsConfig.UserCompany))
                    {
                        clsMauticContact.company = _clsConfig.UserCompany;
                    }
                    if (!string.IsNullOrEmpty(_clsConfig.UserBusiness))
                    {
                        clsMauticContact.contact_business = _clsConfig.UserBusiness;
                    }
                    clsMauticContact.incorrect_email = _clsConfig.IncorrectEmail;
                    clsMauticContact.incorrect_name = _clsConfig.IncorrectName;
                    clsMauticContact.incorrect_position = _clsConfig.IncorrectPosition;
                    clsMauticContact.incorrect_company = _clsConfig.IncorrectCompany;
                    clsMauticContact.incorrect_industry = _clsConfig.IncorrectIndustry;
                }
                else if (clsMauticContact.DateModified.CompareTo(_clsConfig.DateModified) >= 0)
                {
                    if (!string.IsNullOrEmpty(MonitorName))
                    {
                        _clsConfig.UserName = MonitorName;
                    }
                    if (!string.IsNullOrEmpty(clsMauticContact.position))
                    {
                        _clsConfig.UserPosition = clsMauticContact.position;
                    }
                    if (!string.IsNullOrEmpty(clsMauticContact.company))
                    {
                        _clsConfig.UserCompany = clsMauticContact.company;
                    }
                    if (!string.IsNullOrEmpty(clsMauticContact.contact_business))
                    {
                        _clsConfig.UserBusiness = clsMauticContact.contact_business;
                    }
                    _clsConfig.IncorrectEmail = clsMauticContact.incorrect_email;
                    _clsConfig.IncorrectName = clsMauticContact.incorrect_name;
                    _clsConfig.IncorrectPosition = clsMauticContact.incorrect_position;
                    _clsConfig.IncorrectCompany = clsMauticContact.incorrect_company;
                    _clsConfig.IncorrectIndustry = clsMauticContact.incorrect_industry;
                }
                // After the directional merge, position, company and business are filled both ways
                // wherever one side is empty. For example, an empty local company takes the
                // server's, and an empty server company on an existing contact takes the local
                // one. New contacts keep what the first branch set.
                if (string.IsNullOrEmpty(_clsConfig.UserPosition))
                {
                    _clsConfig.UserPosition = clsMauticContact.position;
                }
                if (!IsNewClientMautic && string.IsNullOrEmpty(clsMauticContact.position))
                {
                    clsMauticContact.position = _clsConfig.UserPosition;
                }
                if (string.IsNullOrEmpty(_clsConfig.UserCompany))
                {
                    _clsConfig.UserCompany = clsMauticContact.company;
                }
                if (!IsNewClientMautic && string.IsNullOrEmpty(clsMauticContact.company))
                {
                    clsMauticContact.company = _clsConfig.UserCompany;
                }
                if (string.IsNullOrEmpty(_clsConfig.UserBusiness))
                {
                    _clsConfig.UserBusiness = clsMauticContact.contact_business;
                }
                if (!IsNewClientMautic && string.IsNullOrEmpty(clsMauticContact.contact_business))
                {
                    clsMauticContact.contact_business = _clsConfig.UserBusiness;
                }
                #endregion

                // Stamping this machine's fingerprint lets the second check pass on the next sync
                // from the same machine.
                clsMauticContact.monitor_serial_number = MonitorSerialNumber;
                // The blocked flag and updater link are read from the contact before saving, so
                // they reflect the server values from the lookup, not the save response.
                _clsConfig.MauticBlocked = clsFunction.funcGetValue(clsMauticContact.monitor_blocked);
                _clsConfig.MauticUpdater = clsFunction.funcGetValue(clsMauticContact.monitor_updater_link);

                // A null result or an exception from saving ends the run before _clsConfig is
                // persisted, so a suffixed email or merged values are not stored locally in that
                // case.
                try
                {
                    clsMauticContact = funcSaveContactAsync(clsMauticContact);
                    if (clsMauticContact == null) return;
                }
                catch { return; }
                // An empty id in the response leaves any MauticId already in the configuration
                // unchanged.
                if (!string.IsNullOrEmpty(clsMauticContact.id))
                {
                    _clsConfig.MauticId = clsMauticContact.id;
                }
                clsDataConfig clsDataConfig = new clsDataConfig();
                // Persists the merged configuration, including the values pulled from the server
                // in the server-wins branch.
                clsDataConfig.funcUpdate(_clsConfig);
                if (!string.IsNullOrEmpty(_clsConfig.MauticId))
                {
                    // The id is mirrored to the registry under "MauticId", where funcGetContact
                    // looks when the configuration has no id.
                    clsFunction.funcSetRegisterValue("MauticId", _clsConfig.MauticId);
                }
            }
            catch { }
        }
        #endregion

        #region funcPreparaData: Prepara os dados lidos no Atributos da classe de dados do Mautic
        /// <summary>
        /// Prepara os dados lidos no Atributos da classe de dados do Mautic
        /// </summary>
        /// <param name="pMauticContact"></param>
        /// <returns></returns>
        private MauticContact funcPreparaData(MauticContact pMauticContact)
        {
            // Runs each field read from the server through funcGetValue. The same object is
            // changed in place and returned, so callers may ignore the return value or reassign
            // it.
            pMauticContact.DateModified = clsFunction.funcGetValue(pMauticContact.DateModified);
            pMauticContact.email = clsFunction.funcGetValue(pMauticContact.email);
            pMauticContact.monitor_serial_number = clsFunction.funcGetValue(pMauticContact.monitor_serial_number);
            pMauticContact.firstname = clsFunction.funcGetValue(pMauticContact.firstname);
            pMauticContact.lastname = clsFunction.funcGetValue(pMauticContact.lastname);
            pMauticContact.position = clsFunction.funcGetValue(pMauticContact.position);
            pMauticContact.company = clsFunction.funcGetValue(pMauticContact.company);
            pMauticContact.contact_business = clsFunction.funcGetValue(pMauticContact.contact_business);
            pMauticContact.doNotContact = clsFunction.funcGetValue(pMauticContact.doNotContact);
            pMauticContact.incorrect_email = clsFunction.funcGetValue(pMauticContact.incorrect_email);
            pMauticContact.incorrect_name = clsFunction.funcGetValue(pMauticContact.incorrect_name);
            pMauticContact.incorrect_position = clsFunction.funcGetValue(pMauticContact.incorrect_position);
            pMauticContact.incorrect_company = clsFunction.funcGetValue(pMauticContact.incorrect_company);
            pMauticContact.incorrect_industry = clsFunction.funcGetValue(pMauticContact.incorrect_industry);
            return pMauticContact;
        }
        #endregion

        #region funcGetContact: Ler os dados do contato atual do monitor-dfe
        private MauticContact funcGetContact()
        {
            // Tries three lookups in order. An email or id match is accepted only when it has an
            // id and funcIsEmailEqual agrees with the configuration; otherwise the next lookup is
            // tried. The generic lookup's result is returned without that check.
            MauticContact clsMauticContact = new MauticContact();
            //-----------------------------------------------

            #region Ler os dados do contato pelo email
            if (!string.IsNullOrEmpty(_clsConfig.UserEmail))
            {
                // A contact found by email but failing the id or email test falls through to the
                // cached-id lookup.
                clsMauticContact = funcGetContactByEmail(_clsConfig.UserEmail);
                if (clsMauticContact.id != null && funcIsEmailEqual(clsMauticContact, _clsConfig))
                {
                    return clsMauticContact;
                }
            }
            #endregion

            #region Ler os dados do contato pelo Cache
            // When the configuration has no id, the registry value is loaded into
            // _clsConfig.MauticId. It stays there and is persisted at the end of a successful
            // sync.
            if (string.IsNullOrEmpty(_clsConfig.MauticId))
            {
                _clsConfig.MauticId = clsFunction.funcGetRegisterValue("MauticId");
            }
            if (!string.IsNullOrEmpty(_clsConfig.MauticId))
            {
                clsMauticContact = funcGetContactById(_clsConfig.MauticId);
                if (clsMauticContact.id != null && funcIsEmailEqual(clsMauticContact, _clsConfig))
                {
                    return clsMauticContact;
                }
            }
            #endregion

            #region Ler os dados do contato pelo Uniqued generico enquanta da instalação
            // Last resort; whatever this returns, including a contact without an id, becomes the
            // sync's starting point.
            clsMauticContact = funcGetContactByGeneric();
            #endregion

            //-----------------------------------------------
            return clsMauticContact;
        }
        #endregion

        #region funcSaveContactAsync: Grava dados no banco de dados
        /// <summary>
        /// Grava dados no banco de dados
        /// </summary>
        /// <param name="pMauticContact">classe de dados a ser gravada no Mautic</param>
        /// <returns></returns>
        private MauticContact funcSaveContactAsync(MauticContact pMauticContact)
        {
            // An empty or null id means the contact has never been saved, so it is created;
            // otherwise it is edited in place.
            if (string.IsNullOrEmpty(pMauticContact.id))
            {
                return funcNewContact(pMauticContact);
            }
            else
            {
                return funcEditContact(pMauticContact);
            }
        }
        #endregion

        #region funcEditContact: Editar o contato do monitor-dfe
        private MauticContact funcEditContact(MauticContact pMauticContact)
        {
            #region Gravar os dados no Monitor-DFE do Cliente
            try
            {
                // Builds the payload from the contact with fresh metrics and sends an edit only
                // when the payload text differs from the last one sent.
                MauticContact clsMauticContact = pMauticContact;
                clsMauticContact = funcGetMetricData(clsMauticContact);
                dynamic clsDataTmpConfig = funcSetMauticData(clsMauticContact);

                #region Alterar o contato
                // "id" is removed from the field set because Edit receives the id as a separate
                // argument.
                clsDataTmpConfig.Remove("id");
                // The payload already carries today's date from funcGetMetricData; this sets it
                // again on the contact object.
                pMauticContact.monitor_last_access = DateTime.Now.ToString("yyyy-MM-dd");
                string strConfigData1 = (string)clsDataTmpConfig.ToString();
                dynamic clsData1 = null;
                // When the payload text equals the last one sent, no request is made and the
                // payload itself stands in for the response. This avoids a repeat edit when
                // nothing changed. The comparison includes lastActive, which changes whenever
                // funcSetMauticData marks an update.
                if (!clsLastMauticData.LastData.Equals(strConfigData1))
                {
                    clsData1 = _ContactService.Edit(pMauticContact.id, clsDataTmpConfig);
                }
                else
                {
                    clsData1 = clsDataTmpConfig;
                }
                string strConfigData2 = (string)clsDataTmpConfig.ToString();
                // Records the payload text for the next comparison, whether or not a request was
                // sent.
                clsLastMauticData.LastData = strConfigData2;
                // Maps the response, or the reused payload, back onto the contact so the caller
                // can read its id and fields.
                clsMauticContact = funcGetMauticData(clsData1, clsMauticContact);
                #endregion

                return clsMauticContact;
            }
            catch { throw; }
            #endregion
        }
        #endregion

        #region funcNewContact: Criar o contato do monitor-dfe
        private MauticContact funcNewContact(MauticContact pMauticContact)
        {
            #region Gravar os dados no Monitor-DFE do Cliente
            try
            {
                // Creates the contact with fresh metrics and the machine's external IP added to
                // the fields.
                MauticContact clsMauticContact = pMauticContact;
                clsMauticContact = funcGetMetricData(clsMauticContact);
                dynamic clsDataTmpConfig = funcSetMauticData(clsMauticContact);
                string strIPv4 = funcGetExternalIp();
                // The indexer assignment is tried first; if it throws, the key is added instead.
                // funcSetMauticData uses the same pattern.
                try { clsDataTmpConfig["ipAddress"] = strIPv4; }
                catch { clsDataTmpConfig.Add("ipAddress", strIPv4); }
                dynamic clsData0 = _ContactService.New(clsDataTmpConfig);
                dynamic clsData1 = clsData0;
                // The id in the response lets funcSyncData store MauticId.
                clsMauticContact = funcGetMauticData(clsData1, clsMauticContact);
                return clsMauticContact;
            }
            catch { throw; }
            #endregion
        }
        #endregion

        #region funcSetMauticData:
        private dynamic funcSetMauticData(MauticContact pClassData)
        {
            // Starts from the fields already in the contact's MauticJson and overlays each
            // MauticContact property except the four skipped below. Only non-empty local values
            // overwrite, so an empty value leaves the server's value in place. Updated becomes
            // true when any written value differs, when default tags are added, and lastActive is
            // then set.
            PropertyInfo[] lstProperties = typeof(MauticContact).GetProperties();
            dynamic clsDataTmpConfig = funcGetMauticFields(pClassData.MauticJson);
            bool Updated = false;
            foreach (PropertyInfo clsPropertyInfo in lstProperties)
            {
                #region Verificar se Coluna entra na lista
                // These four properties are never sent.
                if (clsPropertyInfo.Name.Equals("SearchType")) { continue; }
                if (clsPropertyInfo.Name.Equals("MauticJson")) { continue; }
                if (clsPropertyInfo.Name.Equals("DateModified")) { continue; }
                if (clsPropertyInfo.Name.Equals("doNotContact")) { continue; }
                #endregion

                #region Verifica se a coluna existe no geral-dfe do mautic : caso não exista criar uma nova coluna
                // Reading a missing key throws, and the property name is then added with no value
                // so the assignment below can write to it.
                try { dynamic StrTmp = clsDataTmpConfig[clsPropertyInfo.Name]; }
                catch { clsDataTmpConfig.Add(clsPropertyInfo.Name); }
                #endregion

                #region Setar os valores
                try
                {
                    // A property that is not a string fails this cast; the exception is caught and
                    // that property is skipped.
                    string strValueFieldClass = (string)clsPropertyInfo.GetValue(pClassData);
                    string strValueFieldMautic = (string)clsDataTmpConfig[clsPropertyInfo.Name];
                    if (!string.IsNullOrEmpty(strValueFieldClass))
                    {
                        clsDataTmpConfig[clsPropertyInfo.Name] = strValueFieldClass;
                        if (!strValueFieldClass.Equals(strValueFieldMautic)) Updated = true;
                    }
                }
                catch { }
                #endregion
            }

            #region Gravar as Tags do Contato
            // A contact with no tags receives two default tags, which also counts as an update.
            string strTags = funcGetMauticTags(pClassData.MauticJson);
            if (string.IsNullOrEmpty(strTags))
            {
                strTags = "BAIXOU_APP_MONITOR_DFE, CAPTURED_IN_MONITOR_DFE";
                Updated = true;
            }

            // Removes MONITOR_UNINSTALLED wherever it sits. The first form covers a middle or last
            // position, the second a leading one, and the third the tag alone. For example, "A,
            // MONITOR_UNINSTALLED, B" becomes "A, B", and "MONITOR_UNINSTALLED, A" becomes "A".
            strTags = strTags.Replace(", MONITOR_UNINSTALLED", "");
            strTags = strTags.Replace("MONITOR_UNINSTALLED, ", "");
            strTags = strTags.Replace("MONITOR_UNINSTALLED", "");

            try { clsDataTmpConfig["tags"] = strTags; }
            catch { clsDataTmpConfig.Add("tags", strTags); }
            #endregion

            #region Gravar os Campos de Datas do Contato
            // The uninstall date is blanked on every save, matching the value funcGetMetricData
            // puts on the contact.
            try { clsDataTmpConfig["monitor_uninstaller_date"] = ""; }
            catch { clsDataTmpConfig.Add("monitor_uninstaller_date", ""); }
            #endregion

            #region Verificar a Necessidade da Gravação das Tags e Datas do Contato
            if (Updated)
            {
                // lastActive is written only when something changed, in the format MM/dd/yyyy
                // HH:mm:ss.
                string strLastActive = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                try { clsDataTmpConfig["lastActive"] = strLastActive; }
                catch { clsDataTmpConfig.Add("lastActive", strLastActive); }
            }
            #endregion

            // Callers treat the result as a mutable field set with Remove, indexer access and
            // ToString.
            return clsDataTmpConfig;
        }
        #endregion

        #region funcGetMetricData: ler os dados de metricas do sistema
        private MauticContact funcGetMetricData(MauticContact pMauticContact)
        {
            // Fills usage counters and status fields on the contact. Each source has its own try,
            // so one failure sets that field to "0" or an empty string without stopping the rest.
            // The same object is changed and returned.
            MauticContact clsMauticContact = pMauticContact;

            #region Definir Total de CNPJs Cadastrados
            try
            {
                clsDataFilial clsDataFilial = new clsDataFilial();
                long longFilialRecorded = clsDataFilial.funcGetTotal();
                // Total number of registered filial records, as counted by
                // clsDataFilial.funcGetTotal.
                pMauticContact.monitor_cnpj_recorded = longFilialRecorded.ToString();
            }
            catch
            {
                pMauticContact.monitor_cnpj_recorded = "0";
            }
            #endregion

            #region Definir Total de Raiz de CNPJs Cadastrados
            try
            {
                clsDataFilial clsDataFilial = new clsDataFilial();
                // Counted by funcGetTotalCnpjSubstr with the arguments 0 and 7.
                long lngFilialByte8Total = clsDataFilial.funcGetTotalCnpjSubstr(0, 7);
                pMauticContact.monitor_company_recorded = lngFilialByte8Total.ToString();
            }
            catch
            {
                pMauticContact.monitor_company_recorded = "0";
            }
            #endregion

            //-----------------------------------------------------

            #region Definir Total de Eventos de NFe
            try
            {
                clsDataEvent clsDataEvent = new clsDataEvent();
                // Several event codes are counted together in one call and stored as a single
                // total.
                long TMPNfeEvents = clsDataEvent.funcGetTotal("210210", "210200", "210240", "210220");
                pMauticContact.monitor_nfe_events = TMPNfeEvents.ToString();
            }
            catch
            {
                pMauticContact.monitor_nfe_events = "0";
            }
            #endregion

            #region Definir Total de Eventos de CTe
            try
            {
                clsDataEvent clsDataEvent = new clsDataEvent();
                long TMP610110 = clsDataEvent.funcGetTotal("610110");
                pMauticContact.monitor_cte_events = TMP610110.ToString();
            }
            catch
            {
                pMauticContact.monitor_cte_events = "0";
            }
            #endregion

            #region Definir Total de Eventos de MDFe
            try
            {
                clsDataEvent clsDataEvent = new clsDataEvent();
                long TMP310620 = clsDataEvent.funcGetTotal("310620");
                pMauticContact.monitor_mdfe_events = TMP310620.ToString();
            }
            catch
            {
                pMauticContact.monitor_mdfe_events = "0";
            }
            #endregion

            //-----------------------------------------------------

            #region Definir Total de NFe
            try
            {
                clsDataDoc clsDataDoc = new clsDataDoc();
                long TMP55 = clsDataDoc.funcGetTotal("55");
                pMauticContact.monitor_nfe_total_docs = TMP55.ToString();
            }
            catch
            {
                pMauticContact.monitor_nfe_total_docs = "0";
            }
            #endregion

            #region Definir Total de CTe
            try
            {
                clsDataDoc clsDataDoc = new clsDataDoc();
                long TMP57 = clsDataDoc.funcGetTotal("57");
                long TMP67 = clsDataDoc.funcGetTotal("67");
                // The total is the sum of the counts for document codes "57" and "67".
                pMauticContact.monitor_cte_total_docs = (TMP57 + TMP67).ToString();
            }
            catch
            {
                pMauticContact.monitor_cte_total_docs = "0";
            }
            #endregion

            #region Definir Total de MDFe
            try
            {
                clsDataDoc clsDataDoc = new clsDataDoc();
                long TMP58 = clsDataDoc.funcGetTotal("58");
                pMauticContact.monitor_mdfe_total_docs = TMP58.ToString();
            }
            catch
            {
                pMauticContact.monitor_mdfe_total_docs = "0";
            }
            #endregion

            //-----------------------------------------------------

            #region Definir Versão do Software
            try
            {
                // The version string comes from the running Windows Forms application.
                pMauticContact.monitor_software_version = Application.ProductVersion;
            }
            catch
            {
                pMauticContact.monitor_software_version = string.Empty;
            }
            #endregion

            #region Definir Total de Convite
            try
            {
                clsDataReferralEmail clsDataRef = new clsDataReferralEmail();
                // A failed count leaves an empty string here rather than "0".
                pMauticContact.monitor_total_referral = clsDataRef.funcGetTotal().ToString();
            }
            catch
            {
                pMauticContact.monitor_total_referral = string.Empty;
            }
            #endregion

            //-----------------------------------------------------

            #region Definir Data do Primeiro Acesso
            try
            {
                // The first-access date is set only when the contact has none, so a value from the
                // server is kept.
                if (string.IsNullOrEmpty(pMauticContact.monitor_first_access))
                {
                    pMauticContact.monitor_first_access = DateTime.Now.ToString("yyyy-MM-dd");
                }
            }
            catch
            {
                pMauticContact.monitor_first_access = string.Empty;
            }
            #endregion

            #region Definir Data do Ultimo Acesso
            try
            {
                // Every save stamps today's date as the last access.
                pMauticContact.monitor_last_access = DateTime.Now.ToString("yyyy-MM-dd");
            }
            catch
            {
                pMauticContact.monitor_last_access = string.Empty;
            }
            #endregion

            #region Limpar Data de Desinstalação
            try
            {
                pMauticContact.monitor_uninstaller_date = string.Empty;
            }
            catch
            {
                pMauticContact.monitor_uninstaller_date = string.Empty;
            }
            #endregion

            #region Definir o Email de Documentos
            try
            {
                // The document and event email settings are copied from the configuration.
                pMauticContact.monitor_email_docs = _clsConfig.EmailForDocs;
            }
            catch
            {
                pMauticContact.monitor_email_docs = "0";
            }
            #endregion

            #region Definir o Email de Eventos
            try
            {
                pMauticContact.monitor_email_events = _clsConfig.EmailForEvents;
            }
            catch
            {
                pMauticContact.monitor_email_events = "0";
            }
            #endregion

            //-----------------------------------------------------

            #region Definir Auto Startup
            bool HasAutoStartup = false;
            // Both checks start false and stay false if their call throws; a failure in the second
            // call keeps the first result.
            bool HasAutoStartupFile = false;
            try
            {
                HasAutoStartup = clsStartUpManager.HasAutoStartup();
                HasAutoStartupFile = clsFileManager.HasAutoStartup();
            }
            catch
            {

            }
            
            // A non-empty NotAutoStartup setting takes precedence over both checks.
            if (!string.IsNullOrEmpty(_clsConfig.NotAutoStartup))
            {
                pMauticContact.monitor_auto_startup = "Inativo pelo Usuário";
            }
            else
            {
                // Either source reporting auto startup is enough for the active status.
                if (HasAutoStartup | HasAutoStartupFile)
                {
                    pMauticContact.monitor_auto_startup = "Ativo pelo Monitor";
                }
                else
                {
                    pMauticContact.monitor_auto_startup = "Inativo pelo S.O";
                }
            }
            #endregion

            //-----------------------------------------------------

            return clsMauticContact;
        }
        #endregion
    }
    #endregion
}

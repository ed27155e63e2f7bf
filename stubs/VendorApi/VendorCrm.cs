// Stand-in for the vendor's CRM (a Mautic marketing server, reached by the program through the
// MauticApiClient.Net library): the contacts store behind the /api/contacts routes of
// VendorApiServer. It keeps every contact it is sent, answers searches from what it holds, and
// shapes its answers like Mautic's REST API (contact = { id, dateAdded, dateModified, lastActive,
// ipAddresses, tags, doNotContact, fields: { all: { ... } } }).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.VendorApi
{
    /// <summary>
    /// Holds CRM contacts in memory behind one lock and answers in the shape of Mautic's contact
    /// API. Create and Edit pass a field map through Apply, which sends tags, ipAddress and
    /// lastActive to their own slots, stores other values in Fields (non-scalar values as their
    /// JSON text) and reports whether anything changed; Edit sets dateModified only then. Show
    /// builds every answer afresh from the held contact, and Search filters through Matches before
    /// paging. Records and Restore carry the next id, the tag ids and the contacts through the
    /// server's records file.
    /// </summary>
    public sealed class VendorCrm
    {
        private sealed class Contact
        {
            public int Id;
            public string DateAdded;
            public string DateModified;
            public string LastActive;
            public readonly JObject Fields = new JObject();
            public readonly List<string> Tags = new List<string>();
            public readonly List<string> IpAddresses = new List<string>();
        }

        private readonly object _Sync = new object();
        private readonly List<Contact> _Contacts = new List<Contact>();
        private readonly Dictionary<string, int> _TagIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private int _NextId = 1;
        private DateTime _LastStamp = DateTime.MinValue;

        /// <summary>Every contact held, as the API shows it (a copy).</summary>
        public IList<JObject> Contacts
        {
            get
            {
                lock (_Sync)
                    return _Contacts.Select(Show).ToList();
            }
        }

        /// <summary>The contact with this id as the API shows it, or null.</summary>
        public JObject Find(int pId)
        {
            lock (_Sync)
            {
                Contact varContact = _Contacts.FirstOrDefault(r => r.Id == pId);
                return varContact == null ? null : Show(varContact);
            }
        }

        /// <summary>Creates a contact from a field map (same rules as POST /api/contacts/new) and returns it as shown.</summary>
        public JObject Create(JObject pFields)
        {
            lock (_Sync)
            {
                var varContact = new Contact { Id = _NextId++ };
                varContact.DateAdded = Stamp();
                Apply(varContact, pFields ?? new JObject(), false);
                varContact.DateModified = null;
                _Contacts.Add(varContact);
                return Show(varContact);
            }
        }

        /// <summary>
        /// Changes a contact: PATCH merges the fields sent; PUT replaces them. Tags sent are added
        /// (a tag written "-NAME" is removed), as Mautic does. Null when there is no such contact.
        /// </summary>
        public JObject Edit(int pId, JObject pFields, bool pReplace)
        {
            lock (_Sync)
            {
                Contact varContact = _Contacts.FirstOrDefault(r => r.Id == pId);
                if (varContact == null)
                    return null;
                if (Apply(varContact, pFields ?? new JObject(), pReplace))
                    varContact.DateModified = Stamp();
                return Show(varContact);
            }
        }

        /// <summary>
        /// The contacts that match a search, in id order: "email:VALUE", "ip:VALUE", "id:VALUE" or
        /// "FIELD:VALUE" compare whole values (case-insensitive); any other text matches a field
        /// that contains it; an empty search matches all. Answers { total, contacts: { id: contact } }.
        /// </summary>
        public JObject Search(string pSearch, int pLimit, int pStart)
        {
            lock (_Sync)
            {
                List<Contact> varMatches = _Contacts.Where(r => Matches(r, (pSearch ?? string.Empty).Trim())).OrderBy(r => r.Id).ToList();
                if (pLimit <= 0)
                    pLimit = 30;
                if (pStart < 0)
                    pStart = 0;
                var varPage = new JObject();
                foreach (Contact varContact in varMatches.Skip(pStart).Take(pLimit))
                    varPage.Add(varContact.Id.ToString(CultureInfo.InvariantCulture), Show(varContact));
                return new JObject { ["total"] = varMatches.Count, ["contacts"] = varPage };
            }
        }

        /// <summary>What the CRM holds, for the server's records file (VendorApiServer.KeepRecords).</summary>
        internal JObject Records()
        {
            lock (_Sync)
                return new JObject { ["NextId"] = _NextId, ["TagIds"] = JObject.FromObject(_TagIds), ["Contacts"] = JArray.FromObject(_Contacts) };
        }

        /// <summary>Takes back what Records() gave.</summary>
        internal void Restore(JObject pRecords)
        {
            lock (_Sync)
            {
                _NextId = (int)pRecords["NextId"];
                foreach (JProperty varTag in ((JObject)pRecords["TagIds"]).Properties())
                    _TagIds[varTag.Name] = (int)varTag.Value;
                foreach (JObject varHeld in pRecords["Contacts"].OfType<JObject>())
                {
                    Contact varContact = varHeld.ToObject<Contact>();
                    varContact.Fields.Merge(varHeld["Fields"]);
                    _Contacts.Add(varContact);
                }
            }
        }

        private static bool Matches(Contact pContact, string pSearch)
        {
            if (pSearch.Length == 0)
                return true;
            int varColon = pSearch.IndexOf(':');
            if (varColon > 0)
            {
                string varField = pSearch.Substring(0, varColon).Trim();
                string varValue = pSearch.Substring(varColon + 1).Trim();
                if (varValue.Length == 0)
                    return false;
                if (varField.Equals("ip", StringComparison.OrdinalIgnoreCase))
                    return pContact.IpAddresses.Any(r => r.Equals(varValue, StringComparison.OrdinalIgnoreCase));
                if (varField.Equals("id", StringComparison.OrdinalIgnoreCase))
                    return pContact.Id.ToString(CultureInfo.InvariantCulture) == varValue;
                string varHeld = Text(pContact.Fields[varField]);
                return varHeld != null && varHeld.Equals(varValue, StringComparison.OrdinalIgnoreCase);
            }
            return pContact.Fields.Properties().Any(r => (Text(r.Value) ?? string.Empty).IndexOf(pSearch, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>Writes the fields sent into the contact; true when anything changed.</summary>
        private bool Apply(Contact pContact, JObject pFields, bool pReplace)
        {
            bool varChanged = false;
            if (pReplace)
            {
                varChanged = pContact.Fields.Count > 0;
                pContact.Fields.RemoveAll();
            }
            foreach (JProperty varProperty in pFields.Properties().ToList())
            {
                string varName = varProperty.Name;
                if (varName.Equals("id", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (varName.Equals("tags", StringComparison.OrdinalIgnoreCase))
                {
                    varChanged |= ApplyTags(pContact, varProperty.Value);
                    continue;
                }
                if (varName.Equals("ipAddress", StringComparison.OrdinalIgnoreCase))
                {
                    string varIp = Text(varProperty.Value);
                    if (!string.IsNullOrEmpty(varIp) && !pContact.IpAddresses.Contains(varIp))
                    {
                        pContact.IpAddresses.Add(varIp);
                        varChanged = true;
                    }
                    continue;
                }
                if (varName.Equals("lastActive", StringComparison.OrdinalIgnoreCase))
                {
                    string varLastActive = Text(varProperty.Value);
                    varChanged |= varLastActive != pContact.LastActive;
                    pContact.LastActive = varLastActive;
                    continue;
                }
                JToken varOld = pContact.Fields[varName];
                JToken varNew = varProperty.Value is JValue ? varProperty.Value.DeepClone() : new JValue(varProperty.Value.ToString(Newtonsoft.Json.Formatting.None));
                if (varOld == null || !JToken.DeepEquals(varOld, varNew))
                {
                    pContact.Fields[varName] = varNew;
                    varChanged = true;
                }
            }
            return varChanged;
        }

        private bool ApplyTags(Contact pContact, JToken pTags)
        {
            IEnumerable<string> varNames;
            if (pTags is JArray varArray)
                varNames = varArray.Select(r => r is JObject varTag ? Text(varTag["tag"]) : Text(r));
            else
                varNames = (Text(pTags) ?? string.Empty).Split(',');
            bool varChanged = false;
            foreach (string varRaw in varNames)
            {
                string varName = (varRaw ?? string.Empty).Trim();
                if (varName.StartsWith("-", StringComparison.Ordinal))
                {
                    varChanged |= pContact.Tags.RemoveAll(r => r.Equals(varName.Substring(1).Trim(), StringComparison.OrdinalIgnoreCase)) > 0;
                }
                else if (varName.Length > 0 && !pContact.Tags.Any(r => r.Equals(varName, StringComparison.OrdinalIgnoreCase)))
                {
                    pContact.Tags.Add(varName);
                    if (!_TagIds.ContainsKey(varName))
                        _TagIds[varName] = _TagIds.Count + 1;
                    varChanged = true;
                }
            }
            return varChanged;
        }

        private JObject Show(Contact pContact)
        {
            var varAll = new JObject { ["id"] = pContact.Id };
            foreach (JProperty varProperty in pContact.Fields.Properties())
                varAll[varProperty.Name] = varProperty.Value.DeepClone();
            // Here points is always 0 and doNotContact always an empty array, whatever the contact
            // was sent; in Mautic these follow the contact's points and its do-not-contact
            // entries.
            return new JObject
            {
                ["id"] = pContact.Id,
                ["isPublished"] = true,
                ["dateAdded"] = pContact.DateAdded,
                ["dateModified"] = pContact.DateModified,
                ["lastActive"] = pContact.LastActive,
                ["points"] = 0,
                ["ipAddresses"] = new JArray(pContact.IpAddresses.Select(r => new JObject { ["ipAddress"] = r })),
                ["tags"] = new JArray(pContact.Tags.Select(r => new JObject { ["id"] = _TagIds[r], ["tag"] = r })),
                ["doNotContact"] = new JArray(),
                ["fields"] = new JObject { ["all"] = varAll }
            };
        }

        /// <summary>Now in Mautic's form (UTC, ISO 8601), strictly later than the previous stamp so edits sort after.</summary>
        private string Stamp()
        {
            DateTime varNow = DateTime.UtcNow;
            varNow = new DateTime(varNow.Ticks - varNow.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            if (varNow <= _LastStamp)
                varNow = _LastStamp.AddSeconds(1);
            _LastStamp = varNow;
            return varNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'", CultureInfo.InvariantCulture);
        }

        private static string Text(JToken pToken)
        {
            if (pToken == null || pToken.Type == JTokenType.Null || pToken.Type == JTokenType.Undefined)
                return null;
            if (pToken is JValue varValue)
                return Convert.ToString(varValue.Value, CultureInfo.InvariantCulture);
            return pToken.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

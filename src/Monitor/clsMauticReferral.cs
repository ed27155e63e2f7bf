using MauticApiClient.Net;
using MauticApiClient.Net.Objects;
using Newtonsoft.Json.Linq;
using System;

namespace Monitor
{
    /// <summary>
    /// Creates referral contacts in the marketing service, never updating a contact that already
    /// exists.
    /// </summary>
    public class clsMauticReferral : clsAbsMautic
    {
        #region "Create"
        public bool funcCreateContact(ReferralEmail pReferralEmail)
        {
            try
            {
                var config = new clsDataConfig().funcGetItemByKey();

                MauticContact _contactMutic = new MauticContact();
                _contactMutic = funcGetContactByEmail(pReferralEmail.Email);
                if (_contactMutic == null)
                {
                    _contactMutic = new MauticContact();
                }
                // A found contact has an id, so returning true here counts an existing contact as
                // success without changing it.
                if (!string.IsNullOrEmpty(_contactMutic.id))
                {
                    return true;
                }

                JObject jsonContact = new JObject();
                jsonContact.Add("email", pReferralEmail.Email);
                jsonContact.Add("firstname", funcGetFirstName(pReferralEmail.Name));
                jsonContact.Add("lastname", funcGetLastName(pReferralEmail.Name));
                jsonContact.Add("referral_owner_name", config.UserName);
                jsonContact.Add("referral_owner_email", clsFunction.funcFixEmail(config.UserEmail));
                jsonContact.Add("referral_owner_proposal", pReferralEmail.Proposal);
                // Referral date is date-only, while lastActive below carries month-first date and
                // time.
                jsonContact.Add("referral_date", DateTime.Now.ToString("yyyy-MM-dd"));
                jsonContact.Add("lastActive", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                jsonContact.Add("tags", "MONITOR_REFERRAL");

                funcGetService().New(jsonContact);
                return true;
            }
            catch
            {
                // Any failure, including lookup, config or the create call, is reported only as
                // false.
                return false;
            }
        }
        #endregion
    }
}

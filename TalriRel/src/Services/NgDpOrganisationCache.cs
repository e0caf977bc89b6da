/*
 * Caches organisations by CVR and derives MeMo limits for one contact point from them. The
 * supplied delegate is called only on a cache miss. Cache reads and writes lock on the instance,
 * but the fetch runs outside the lock, so two callers can fetch the same CVR and the later Add
 * wins. Anything that cannot be resolved falls back to 10 attachments and 99.5 MB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using DorneNia.Types;

namespace TalriRel.Services
{
    [Service(typeof(INgDpOrganisationCache), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class NgDpOrganisationCache : INgDpOrganisationCache
    {
        private readonly MemoLimitation defaultLimitation = new MemoLimitation() { AllowedNumberOfAttachments = 10, MemoSizeThresholdMb = 99.5 };
        private Dictionary<string, Organisation> cache = new Dictionary<string, Organisation>();

        public void Add(Organisation org)
        {
            lock (this)
            {
                if (!string.IsNullOrWhiteSpace(org?.Cvr))
                {
                    cache[org.Cvr] = org;
                }
            }
        }
        
        public MemoLimitation Get(string recipient, string contactPointId, Func<Organisation> fetchData)
        {
            // Only an 8-character recipient with a contact point id is looked up. Anything else,
            // for example a 10-character recipient, gets the default limits without calling
            // fetchData.
            if (string.IsNullOrWhiteSpace(recipient) || string.IsNullOrWhiteSpace(contactPointId) || recipient.Length != 8)
            {
                return defaultLimitation;
            }
            
            Organisation org = null;
            lock (this)
            {
                cache.TryGetValue(recipient, out org);
            }

            if (org == null)
            {
                org = fetchData.Invoke();
                // Add ignores a null organisation or one without a CVR, so such fetches are
                // repeated on later calls.
                Add(org);
            }

            // The contact point id is compared with each Id's string form, ignoring case. A null
            // organisation or a null contact point list also leads to the default limits.
            var orgContactPoint = org?.OrganisationContactPoints?.FirstOrDefault(c => c.Id.ToString().Equals(contactPointId, StringComparison.InvariantCultureIgnoreCase));
            if (orgContactPoint == null)
            {
                return defaultLimitation;
            }

            return new MemoLimitation { AllowedNumberOfAttachments = orgContactPoint.AllowedNumberOfAttachments, MemoSizeThresholdMb = orgContactPoint.MemoSizeThresholdMB };
        }


    }
}

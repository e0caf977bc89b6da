/*
 * In-memory matcher between outgoing tunnel mails and incoming replies. Adding a mail stores one
 * entry per recipient under the customer alias. A lookup searches that alias's entries for a
 * matching subject and recipient and returns the stored sender. A matched entry is removed, so it
 * answers at most one lookup. Entries older than 60 minutes are pruned, but only during a lookup
 * and only for the alias looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core;
using DorneNia.Container;
using DorneNia.Types;

namespace BraraTor
{
    /// <summary>
    /// One remembered recipient of one tunnel mail, with the time it was stored for age-based
    /// pruning.
    /// </summary>
    public class TunnelMailAutoReplyRecipientMapperItem
    {
        public string Subject { get; set; }
        public string From { get; set; }
        public string OriginalRecipient { get; set; }
        public DateTime ReceivedTime { get; set; }
    }

    /// <summary>
    /// The Service attribute registers this class under its interface with Castle's Singleton
    /// lifestyle, so one cache instance holds entries for every alias.
    /// </summary>
    [Service(typeof(ITunnelMailAutoReplyRecipientMapper), Lifestyle = LifestyleType.Singleton)]
    public class TunnelMailAutoReplyRecipientMapper : ITunnelMailAutoReplyRecipientMapper
    {
        /// <summary>
        /// Alias to list of entries. Lists are created on first add and are never removed from the
        /// dictionary.
        /// </summary>
        private Dictionary<string, List<TunnelMailAutoReplyRecipientMapperItem>> cache = new Dictionary<string, List<TunnelMailAutoReplyRecipientMapperItem>>();

        /// <summary>
        /// One call fans out into one entry per recipient. For example, a subject with three
        /// recipients adds three entries sharing From, Subject and the same Time.Now() stamp.
        /// </summary>
        public void AddTunnelMailForPossibleAutoReplyHandling(string subject, string from, List<string> recipients, string customerAlias)
        {
            // Blank subjects are skipped, since matching relies on subject text.
            if (string.IsNullOrWhiteSpace(subject))
                return;
            
            if (!cache.ContainsKey(customerAlias))
                cache[customerAlias] = new List<TunnelMailAutoReplyRecipientMapperItem>();

            recipients.ForEach(r => cache[customerAlias].Add(new TunnelMailAutoReplyRecipientMapperItem() { From = from, OriginalRecipient = r, Subject = subject, ReceivedTime = Time.Now() }));
        }

        /// <summary>
        /// Returns the stored From of the first match, or null when the alias is unknown, either
        /// input is blank, or nothing matches.
        /// </summary>
        public string LookForReplyRecipientMatch(string subject, string originalRecipient, string customerAlias)
        {
            if (!cache.ContainsKey(customerAlias) || string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(originalRecipient))
                return null;

            // Search order follows insertion order, so the oldest matching entry wins.
            var cacheItem = cache[customerAlias].FirstOrDefault(i => { 
                if (!string.IsNullOrWhiteSpace(i.Subject))
                {
                    // Subject matching is containment in either direction. A stored "Invoice 42"
                    // matches the reply subject "RE: Invoice 42", and a shorter subject inside a
                    // longer stored one also matches. The recipient must then equal the stored
                    // one, ignoring case.
                    if (subject.Contains(i.Subject) || i.Subject.Contains(subject))
                        return i.OriginalRecipient.Equals(originalRecipient, StringComparison.InvariantCultureIgnoreCase);
                } 
                return false;
            });

            // Removing the matched entry stops a second reply from reusing the same recipient
            // mapping.
            if (cacheItem != null)
                cache[customerAlias].Remove(cacheItem);

            // Pruning happens after the search and only here; adding entries never prunes.
            CleanUpOldEntries(customerAlias);

            return cacheItem?.From;
        }

        private void CleanUpOldEntries(string customerAlias)
        {
            // A single "now" is used for the whole pass. With an entry stored at 10:00, a check at
            // 11:01 gives 61 minutes, which exceeds 60, so the entry goes. An entry exactly 60
            // minutes old stays.
            var now = Time.Now();
            // ToList copies the old entries first, so removing them does not change the list while
            // it is being enumerated.
            cache[customerAlias].Where(i => now.Subtract(i.ReceivedTime).TotalMinutes > 60).ToList().ForEach(i => cache[customerAlias].Remove(i));

        }
    }
}

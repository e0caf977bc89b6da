/*
 * Keeps per-customer details of mail (subject, sender, To, Cc, Bcc and reply flags) so that a mail
 * handled later can be paired with them. AddMailItemData stores items under a customer alias.
 * GetInfo finds the first item that matches by LinkId or, when the fallback parameter is on, by
 * subject and address key, and DeleteCacheItem removes that item after use. One shared instance
 * guards its dictionary with a single lock, and expired items are pruned only during lookups. The
 * dictionary is loaded from a JSON file at construction and written back only when SaveCacheToDisk
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using Newtonsoft.Json;
using Polly;

namespace BraraTor
{
    /// <summary>
    /// Snapshot of one mail's sender, recipients and flags, which Match compares against an
    /// incoming mail.
    /// </summary>
    public class AddInMailCacheItem
    {
        /// <summary>
        /// Null recipient lists become empty lists so StringToMatch can sort them without null
        /// checks; AddedTime is stamped here and later drives expiry in GetInfo.
        /// </summary>
        public AddInMailCacheItem(string linkId, string subject, string from, List<string> toAdd, List<string> ccAdd, List<string> bccAdd, bool allowEboksReply, string ngDpSecureMailbox)
        {
            Subject = subject;
            ToAdd = toAdd ?? new List<string>();
            CcAdd = ccAdd ?? new List<string>();
            BccAdd = bccAdd ?? new List<string>();
            AddedTime = Time.Now();
            AllowEboksReply = allowEboksReply;
	        From = from;
	        LinkId = linkId;
            NgDpSecureMailbox = ngDpSecureMailbox;
        }

        public DateTime AddedTime { get; set; }

        public string LinkId { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public List<string> ToAdd { get; set; }
	    public List<string> CcAdd { get; set; }
	    public List<string> BccAdd { get; set; }

	    public bool AllowEboksReply { get; set; }

	    public string NgDpSecureMailbox { get; set; }

	    /// <summary>
	    /// A non-blank linkId equal to LinkId matches at once, while a non-blank but different
	    /// linkId never falls back. Fallback matching therefore applies only when the incoming
	    /// linkId is blank and useFallback is set. The incoming subject must then contain the
	    /// stored subject, ignoring case and outer spaces, and the address keys must be equal.
	    /// Example: incoming "SV: Budget 2" contains stored "budget 2", so the subject test passes
	    /// and the addresses decide.
	    /// </summary>
	    public bool Match(string linkId, string subject, string from, List<string> toAdd, List<string> ccAdd, bool useFallback)  // Bruges når match skal approveres - hvis linkId er tom teste vi på fallback
        {
            if(!string.IsNullOrWhiteSpace(linkId) && linkId == LinkId)
                return true;

            if(!useFallback || !string.IsNullOrWhiteSpace(linkId))
                return false;

            if (!string.IsNullOrWhiteSpace(subject) && !string.IsNullOrWhiteSpace(Subject) && !subject.Trim().ToLowerInvariant().Contains(Subject.Trim().ToLowerInvariant())) // Match på emnet bliver ignoreret, hvis en af de to er tom
                return false;

            // Bcc is left out of the key, so only sender, To and Cc must agree.
            string info1 = StringToMatch(From, ToAdd, CcAdd);
            string info2 = StringToMatch(from, toAdd, ccAdd);
            return info1 == info2;
        }

	    public string StringToMatch()
	    {
		    return StringToMatch(From, ToAdd, CcAdd);
	    }
        /// <summary>
        /// Sorting To and Cc first means ["b@y","a@y"] and ["a@y","b@y"] give the same key, and
        /// lowercasing makes the final comparison case-insensitive.
        /// </summary>
        private static string StringToMatch(string from, List<string> toAdd, List<string> ccAdd)
	    {
		    return (from + "-" + toAdd.OrderBy(a => a).JoinToString(";") + "-" + ccAdd.OrderBy(a => a).JoinToString(";")).ToLowerInvariant();
	    }
    }

    [Service(typeof(IAddInMailItemCache), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class AddInMailItemCache : IAddInMailItemCache
    {
        /// <summary>
        /// Keyed by customer alias; each list keeps insertion order, which decides which item
        /// GetInfo returns first. The constructor replaces the whole dictionary when loading from
        /// disk.
        /// </summary>
        private Dictionary<string, List<AddInMailCacheItem>> cacheItems = new Dictionary<string, List<AddInMailCacheItem>>();
        private readonly IDataAccessCache dataAccessCache;

        /// <summary>
        /// With loadFromDisk true, a missing file yields an empty cache, and a file that fails to
        /// read or parse is logged and also replaced by an empty cache.
        /// </summary>
        public AddInMailItemCache(IDataAccessCache dataAccessCache, bool loadFromDisk = true)
        {
	        this.dataAccessCache = dataAccessCache;
            if (loadFromDisk)
            {
                try
                {
                    var path = Path.Combine(GetPath(), CacheFileName);
                    cacheItems = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, List<AddInMailCacheItem>>>(File.ReadAllText(path, Encoding.UTF8)) : new Dictionary<string, List<AddInMailCacheItem>>();
                }
                catch (Exception e)
                {
                        dataAccessCache.LogError(e, "default", generalLocalLog: true, msg: "Failed to load AddIn Mail item Cache file from disk (Bcc data will be lost for that period)");
                    cacheItems = new Dictionary<string, List<AddInMailCacheItem>>();
                }
            }
        }

        public void AddMailItemData(AddInMailCacheItem item, string customerAlias)
        {
            lock (this)
            {
                // When the customer's settings turn the cache off, any items left for that alias
                // are discarded and nothing is stored.
                if (!IsEnabled(customerAlias))
                {
                    if(cacheItems.ContainsKey(customerAlias))
                        cacheItems.Remove(customerAlias); // rydder hvis bruges
                    return;
                }

                // Blank LinkIds are never treated as duplicates, so items without one are always
                // appended.
                if (LinkIdAlreadyExist(item.LinkId, customerAlias)) // hvis linkId allerede findes springer vi over. Dette kan ske hvis en mail sendes med ét ccinfo og siden videresendes med en ny header med en ccinfo der allerede findes på mailen som nu sendes internt. Den skal ikke sendes som ekstra mail
                {
                    LocalSerilogLogger.Warning(customerAlias,
                        $"AddIn Mail item already received with specific LinkId (this input will be ignored): subject=[{item.Subject}], MatchMessage=[{item.StringToMatch()}] and LinkId=[{item.LinkId}]");
                    return;
                }

                if (!cacheItems.ContainsKey(customerAlias))
                    cacheItems[customerAlias] = new List<AddInMailCacheItem>();
                LocalSerilogLogger.Information(customerAlias,
                    $"AddIn Mail item received for subject=[{item.Subject}], MatchMessage=[{item.StringToMatch()}] {(string.IsNullOrWhiteSpace(item.NgDpSecureMailbox) ? "" : $", NgDpSecureMailbox=[{item.NgDpSecureMailbox}]")} and LinkId=[{item.LinkId}]");
                cacheItems[customerAlias].Add(item);
            }
        }

        public AddInMailCacheItem GetInfo(string linkId, string subject, string from, List<string> toAdd, List<string> ccAdd, string customerAlias)
        {
            lock (this)
            {
                var useFallback = dataAccessCache.GetSystemParameterAsBool(SystemParameterType.AddInRestMailInfoUseFallback, customerAlias);
                // Lifetime is clamped to at least one day: a configured 0 or negative value
                // becomes 1, so an item added 1.5 days earlier is removed while one added 0.5 days
                // earlier can still match.
                int numberOfDaysConsideredExpired = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.AddInRestMailInfoBccCacheItemLifetimeInDays, customerAlias);
                if (numberOfDaysConsideredExpired < 1)
                    numberOfDaysConsideredExpired = 1;

                if (!IsEnabled(customerAlias))
                {
                    if (cacheItems.ContainsKey(customerAlias))
                        cacheItems.Remove(customerAlias); // rydder hvis bruges
                    return null;
                }

                var now = Time.Now();
                if (!cacheItems.ContainsKey(customerAlias))
                    return null;
                // Loops over a copy so expired items can be removed from the live list during the
                // loop. Only items checked before the first match are pruned, and the rest wait
                // for a later lookup. The match is returned without being removed; DeleteCacheItem
                // removes it.
                foreach (var cacheItem in cacheItems[customerAlias].ToList())
                {
                    if (now.Subtract(cacheItem.AddedTime).TotalDays > numberOfDaysConsideredExpired)
                    {
                        cacheItems[customerAlias].Remove(cacheItem);
                        LocalSerilogLogger.Warning(customerAlias, $"Found expired AddIn mail item in cache  MatchMessage=[{cacheItem.StringToMatch()}] and LinkId=[{cacheItem.LinkId}]. Item is removed (this often happens if data was added by the AddIn but the mail is not directed to the IXNEBEX)");
                    }
                    else if (cacheItem.Match(linkId, subject, @from, toAdd, ccAdd, useFallback))
                    {
                        LocalSerilogLogger.Information(customerAlias,
                            $"Found AddIn mail item match in cache for mail with subject=[{subject}], MatchMessage=[{cacheItem.StringToMatch()}] {(string.IsNullOrWhiteSpace(cacheItem.NgDpSecureMailbox) ? "" : $", NgDpSecureMailbox=[{cacheItem.NgDpSecureMailbox}]")} and LinkId=[{cacheItem.LinkId}]");
                        return cacheItem;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Null items are ignored. Removal compares by reference, since the class does not override
        /// Equals, so only the instance GetInfo returned is removed.
        /// </summary>
        public void DeleteCacheItem(AddInMailCacheItem item, string customerAlias)
        {
            if (item == null)
                return;
            lock (this)
            {
                LocalSerilogLogger.Information(customerAlias, $"Removing AddIn mail item in cache for mail with MatchMessage=[{item.StringToMatch()}] and LinkId=[{item.LinkId}]");
                cacheItems[customerAlias].Remove(item);
            }
        }

        /// <summary>
        /// Passes a null subject and null lists with fallback off; Match returns before using them,
        /// so no address key is built.
        /// </summary>
        private bool LinkIdAlreadyExist(string linkId, string customerAlias)
        {
            if (string.IsNullOrWhiteSpace(linkId) || !cacheItems.ContainsKey(customerAlias))
                return false;

            foreach (var item in cacheItems[customerAlias])
            {
                if(item.Match(linkId, null,null,null,null,false)) // når linkid some sendes skal der bare testes på linkid
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true, meaning the cache is used, when the SMTP server or password parameter is
        /// blank or OverrideRegularSendMail is false. The cache is off only when server and
        /// password are both set and the override flag is true.
        /// </summary>
        private bool IsEnabled(string customerAlias)
        {
            return string.IsNullOrWhiteSpace(dataAccessCache.GetSystemParameter(SystemParameterType.SmtpServer, customerAlias))
                   || string.IsNullOrWhiteSpace(dataAccessCache.GetSystemParameter(SystemParameterType.SmtPassword, customerAlias))
                   || !dataAccessCache.GetSystemParameterAsBool(SystemParameterType.OverrideRegularSendMail, customerAlias);
        }

        /// <summary>
        /// Serializes under the lock so the snapshot is consistent. The retry policy waits one
        /// second after a failed write and tries once more, and a second failure is logged rather
        /// than thrown.
        /// </summary>
        public void SaveCacheToDisk()
        {
            lock (this)
            {
                try
                {
                    var path = Path.Combine(GetPath(), CacheFileName);
                    var text = JsonConvert.SerializeObject(cacheItems);
                    Policy.Handle<Exception>().WaitAndRetry(new[]
                    {
                        TimeSpan.FromSeconds(1),
                    }).Execute(() => File.WriteAllText(path, text, Encoding.UTF8));
                }
                catch (Exception e)
                {
                    dataAccessCache.LogError(e, "default", generalLocalLog: true, msg: "Failed to save AddinMailItems to disk (Ekstra Mail data like BCC information might be lost)");
                }
            }
        }

        private const string CacheFileName = "bccAndEboksCache.json";

        /// <summary>
        /// Builds a folder under the user's local application data and creates it if missing, on
        /// every load and save.
        /// </summary>
        private static string GetPath()
        {
            var basePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var path = Path.Combine(basePath, @"Calvevel\BccAndEboksCache");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }
    }
}

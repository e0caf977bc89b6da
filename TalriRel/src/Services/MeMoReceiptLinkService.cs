/*
 * Tracks, per customer alias and per message id, where receipts for sent MeMos must be forwarded,
 * and releases that routing once every MeMo of a message has a final receipt or the entry has aged
 * out. StoreReceiptReceivingAddress adds one link item per sent MeMo, DoneSendingMessage marks the
 * message as complete, and GetReceiptReceivingAddress attaches incoming receipts and returns the
 * whole group when it is finished. GetOldUnfinishedElements drains entries older than a configured
 * number of hours. These methods share one nested dictionary, and each locks on that dictionary
 * while using it. StoreDataAndDisableFurtherReceival writes each customer's entries to a JSON
 * file, encrypted when a key is configured, and stops reception; LoadData reads such a file back
 * and deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BraraTor;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using DorneNia.Types;
using DorneNia.EnumTypes;
using DorneNia.Logging;
using DorneNia.Container;
using SyraVan.Crypto;
using Newtonsoft.Json;

namespace TalriRel.Services
{
    /// <summary>
    /// The Singleton lifestyle keeps one instance, so the in-memory link data below is shared by
    /// every caller of the service for the life of the container.
    /// </summary>
    [Service(typeof(IMeMoReceiptLinkService), Lifestyle = Castle.Core.LifestyleType.Singleton)]
    public class MeMoReceiptLinkService : IMeMoReceiptLinkService
    {
        private readonly IDataAccessCache dataAccessCache;
        private readonly ICryptoService cryptoService;
        /// <summary>
        /// The outer key is the customer alias and the inner key is the message id. Each value
        /// holds the message's routing details and its link items, keyed by MeMo uuid. The
        /// dictionary is also the lock object for the link data, the disabled flag and the throttle
        /// check in AbleToReceive.
        /// </summary>
        private Dictionary<string, Dictionary<string, NgDpReceiptLinkData>> receiptLinkDataDictionary = new Dictionary<string, Dictionary<string, NgDpReceiptLinkData>>();
        /// <summary>
        /// Set by StoreDataAndDisableFurtherReceival. Once set, AbleToReceive returns false and
        /// later persistence calls return at once.
        /// </summary>
        private bool disabled;
        /// <summary>
        /// Kept between calls so that the activate and deactivate limits form a hysteresis band
        /// instead of flipping on every count.
        /// </summary>
        private bool throttlingStatusReadyToReceive;

        public MeMoReceiptLinkService(IDataAccessCache dataAccessCache, ICryptoService cryptoService)
        {
            this.dataAccessCache = dataAccessCache;
            this.cryptoService = cryptoService;
            disabled = false;
            throttlingStatusReadyToReceive = true;
        }

        /// <summary>
        /// Retrieving info on where the receipt shall be sent to
        /// </summary>
        /// <param name="businessReceipt"></param>
        /// <param name="customerAlias"></param>
        /// <returns></returns>
        public (MessageLinkInfo info, List<NgDpReceiptLinkItem> linkInfo, bool exist) GetReceiptReceivingAddress(Receipt businessReceipt, string customerAlias)
        {
            // The exist flag (done) becomes true whenever the receipt matches a known link, even
            // when the group is still incomplete and null info is returned. Callers must tell that
            // case apart from an unknown receipt, which returns false.
            MessageLinkInfo link = null;
            var done = false;
            try
            {
                // Was originally sent from old IXNEBEX version without ng link support
                var oldLookupFilename = Path.Combine(GetPath(customerAlias), string.Format("{0}.json", businessReceipt.MessageUuid));
                // The per-uuid file is checked before the in-memory lookup, so a file match wins
                // and the dictionary is never consulted for that receipt.
                if (File.Exists(oldLookupFilename))
                {
                    link = JsonConvert.DeserializeObject<MessageLinkInfo>(File.ReadAllText(oldLookupFilename, Encoding.UTF8));
                    // A Received (RECEIVED) receipt is not final, so the file is kept for the later
                    // receipts of the same message.
                    if (businessReceipt.ReceiptStatus != ReceiptStatus.Received)
                    {
                        File.Delete(oldLookupFilename);
                    }
                    done = true;
                    // The file carries no per-recipient list, so a single item is built for this
                    // uuid, with no recipient id and the current receipt attached.
                    return (link, new List<NgDpReceiptLinkItem> { new NgDpReceiptLinkItem { MessageUuid = businessReceipt.MessageUuid.ToString("D"), Created = Time.Now(), RecipientId = null, Receipt = businessReceipt } }, done);
                }

                lock (receiptLinkDataDictionary)
                {
                    if (receiptLinkDataDictionary.ContainsKey(customerAlias))
                    {
                        // MeMo 3 - Receipts
                        if (!string.IsNullOrWhiteSpace(businessReceipt.MessageId) && receiptLinkDataDictionary[customerAlias].ContainsKey(businessReceipt.MessageId))
                        {
                            done = true;
                            // From here done stays true, even if the completion check below fails
                            // and the method falls through to the null result.
                            var linkList = receiptLinkDataDictionary[customerAlias][businessReceipt.MessageId];
                            // Only non-Received receipts are stored on the item, so an item
                            // counts as finished only once a final receipt has arrived.
                            if (businessReceipt.ReceiptStatus != ReceiptStatus.Received && linkList.LinkItems.ContainsKey(businessReceipt.MessageUuid.ToString("D")))
                            {
                                linkList.LinkItems[businessReceipt.MessageUuid.ToString("D")].Receipt = businessReceipt;
                            }

                            // The group is released only after DoneSendingMessage has set
                            // AllLinksAdded and every item holds a final receipt. For example,
                            // take a message with uuids A and B, where A is Received, then A is
                            // final, then B is final. Only the last call returns both items; the
                            // earlier calls return null info with exist true.
                            if (linkList.AllLinksAdded && linkList.LinkItems != null && linkList.LinkItems.Values.All(i => i.Receipt != null && i.Receipt.ReceiptStatus != ReceiptStatus.Received))
                            {
                                var removed = linkList.LinkItems;
                                // Removing the entry inside the lock means a completed group is
                                // returned once; later receipts for the same MessageId no longer
                                // match.
                                receiptLinkDataDictionary[customerAlias].Remove(businessReceipt.MessageId);
                                LocalSerilogLogger.Information(customerAlias, $"All MeMo's {removed.Count} for MessageId {linkList.MessageId}. Remaining items in cache {receiptLinkDataDictionary[customerAlias].Count}");
                                return (new MessageLinkInfo { ContactPointId = linkList.ContactPointId, Cvr = linkList.Cvr, MailAddress = linkList.MailAddress, Subject = linkList.Subject, MessageId = linkList.MessageId, Created = linkList.Created }, removed.Values.ToList(), done);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "failed to handle NgDP receipt receiving address");
                // If the failure happened after the file was read, the caller still gets the
                // file's link with one item for this receipt. Failures anywhere else fall through
                // to the null result.
                if (link != null)
                {
                    return (link, new List<NgDpReceiptLinkItem> { new NgDpReceiptLinkItem { Created = Time.Now(), RecipientId = null, Receipt = businessReceipt } }, done);
                }
            }

            return (null, null, done);
        }


        /// <summary>
        /// Drains every entry of the customer whose Created time is more than the configured number
        /// of hours in the past, whether it is complete or not. Each entry is returned with its
        /// routing info and its link items.
        /// </summary>
        public List<(MessageLinkInfo, List<NgDpReceiptLinkItem>)> GetOldUnfinishedElements(string customerAlias)
        {
            // Math.Max raises the limit to at least one hour, so a zero or negative parameter
            // cannot flush entries immediately.
            var receiptHoursLimit = Math.Max(1, dataAccessCache.GetSystemParameterAsInt(SystemParameterType.NgDpReceiptMaxAcceptedDelayInHoursBeforeNotification, customerAlias));
            var res = new List<(MessageLinkInfo, List<NgDpReceiptLinkItem>)>();
            lock (receiptLinkDataDictionary)
            {
                if (receiptLinkDataDictionary.ContainsKey(customerAlias))
                {
                    // The keys are copied with ToList because entries are removed inside the loop,
                    // and removing them would otherwise invalidate the enumerator.
                    foreach (var messageId in receiptLinkDataDictionary[customerAlias].Keys.ToList())
                    {
                        // Each entry has its own try, so one faulty entry is logged and skipped
                        // while the others are still checked.
                        try
                        {
                            MessageLinkInfo link = null;
                            var value = receiptLinkDataDictionary[customerAlias][messageId];
                            // With a limit of 24, an entry created 30 hours ago gives 30 > 24 and
                            // is drained. An entry created exactly 24 hours ago is kept until a
                            // later call.
                            if (Time.Now().Subtract(value.Created).TotalHours > receiptHoursLimit)
                            {
                                link = new MessageLinkInfo
                                {
                                    Cvr = value.Cvr,
                                    MailAddress = value.MailAddress,
                                    Subject = value.Subject,
                                    ContactPointId = value.ContactPointId,
                                    MessageId = value.MessageId,
                                    Created = value.Created
                                };
                                // When LinkItems is null, the null-conditional returns the pair
                                // with a null list instead of throwing.
                                res.Add((link, value.LinkItems?.Values.Select(v => v).ToList()));
                                receiptLinkDataDictionary[customerAlias].Remove(messageId);
                            }
                        }
                        catch (Exception ex)
                        {
                            LocalSerilogLogger.Error(ex, customerAlias, "Unexpected error in GetOldUnfinishedElements");
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Marks that all MeMos with this message id have been added.
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="customerAlias"></param>
        public void DoneSendingMessage(string messageId, string customerAlias)
        {
            // An unknown customer or message id is ignored silently. The flag is only read by the
            // completion check in GetReceiptReceivingAddress, which runs when the next receipt for
            // the message arrives.
            lock (receiptLinkDataDictionary)
            {
                if (receiptLinkDataDictionary.ContainsKey(customerAlias) && receiptLinkDataDictionary[customerAlias].ContainsKey(messageId))
                {
                    receiptLinkDataDictionary[customerAlias][messageId].AllLinksAdded = true;
                }
            }
        }

        /// <summary>
        /// Stores in memory where the receipt for a sent MeMo shall be sent to.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="recipientId"></param>
        /// <param name="messageUuid"></param>
        /// <param name="customerAlias"></param>
        public void StoreReceiptReceivingAddress(MessageLinkInfo info, string recipientId, string messageUuid, string customerAlias)
        {
            try
            {
                lock (receiptLinkDataDictionary)
                {
                    if (!receiptLinkDataDictionary.ContainsKey(customerAlias))
                    {
                        receiptLinkDataDictionary.Add(customerAlias, new Dictionary<string, NgDpReceiptLinkData>());
                    }
                    // The first MeMo of a message creates the entry and copies the routing fields
                    // from info. Later MeMos of the same message only add items, so any differing
                    // info they carry is ignored.
                    if (!receiptLinkDataDictionary[customerAlias].ContainsKey(info.MessageId))
                    {
                        receiptLinkDataDictionary[customerAlias].Add(info.MessageId, new NgDpReceiptLinkData { Created = info.Created, MessageId = info.MessageId, Cvr = info.Cvr, ContactPointId = info.ContactPointId, MailAddress = info.MailAddress, Subject = info.Subject, LinkItems = new Dictionary<string, NgDpReceiptLinkItem>() });
                    }
                    // Dictionary.Add throws on a duplicate uuid within the same message. The catch
                    // below logs it, and the existing item is kept.
                    receiptLinkDataDictionary[customerAlias][info.MessageId].LinkItems.Add(messageUuid, new NgDpReceiptLinkItem { Created = info.Created, RecipientId = recipientId, MessageUuid = messageUuid });
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "failed store NgDP receipt receiving address");
            }
        }

        /// <summary>
        /// Runs entirely under the lock, so no other link-data method interleaves with the writes;
        /// a second call returns at once because disabled is already set.
        /// </summary>
        public void StoreDataAndDisableFurtherReceival()
        {
            lock (receiptLinkDataDictionary)
            {
                if (disabled)
                {
                    return;
                }

                foreach (var customer in receiptLinkDataDictionary.Keys)
                {
                    var passwordForCrypto = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpReceiptCacheEncryptionKey, customer);
                    try
                    {
                        var tempFile = Path.Combine(GetPath(customer), "NgDpLinkData.json");
                        var tempData = JsonConvert.SerializeObject(receiptLinkDataDictionary[customer], Formatting.Indented);
                        // With an empty key parameter the JSON is written as plain text. LoadData
                        // decrypts only when the file text contains the #IV# marker and a key is
                        // configured.
                        if (!string.IsNullOrWhiteSpace(passwordForCrypto))
                        {
                            tempData = cryptoService.Encrypt(tempData, passwordForCrypto, 256, true);
                        }
                        File.WriteAllText(tempFile, tempData, Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        // The catch is per customer, so one failed write does not stop the others,
                        // and disabled is still set afterwards.
                        LocalSerilogLogger.Error(ex, customer, "error when storing NgDP linkdata from memory");
                    }
                }

                disabled = true;
            }
        }

        /// <summary>
        /// Replaces the customer's in-memory entries with the file's content rather than merging
        /// them, so it must run before new links are stored for that customer. The file is deleted
        /// afterwards, so it is loaded only once.
        /// </summary>
        public void LoadData(string customerAlias)
        {
            try
            {
                var passwordForCrypto = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpReceiptCacheEncryptionKey, customerAlias);

                lock (receiptLinkDataDictionary)
                {
                    var tempFile = Path.Combine(GetPath(customerAlias), "NgDpLinkData.json");
                    if (File.Exists(tempFile))
                    {
                        var tempData = File.ReadAllText(tempFile, Encoding.UTF8);
                        if (tempData.Contains("#IV#") && !string.IsNullOrWhiteSpace(passwordForCrypto))
                        {
                            tempData = cryptoService.Decrypt(tempData, passwordForCrypto, 256);
                        }
                        var cache = JsonConvert.DeserializeObject<Dictionary<string, NgDpReceiptLinkData>>(tempData);
                        receiptLinkDataDictionary[customerAlias] = cache;
                        if (cache.Keys.Any())
                        {
                            LocalSerilogLogger.Information(customerAlias, $"{tempFile} loaded with existing data");
                        }
                        // The delete is the last step, so a failure in reading, decrypting or
                        // parsing is caught and logged, and the file is left in place.
                        File.Delete(tempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "error when loading existing NgDP linkdata");
            }
        }

        public bool AbleToReceive()
        {
            lock (receiptLinkDataDictionary)
            {
                // The throttle is checked only while not disabled, because && short-circuits. Both
                // checks run under the dictionary lock, so they cannot interleave with the other
                // locked methods.
                return !disabled && DetermineThrottlingStatusReadyToReceive();
            }
        }

        public bool DetermineThrottlingStatusReadyToReceive()
        {
            var countOfMessages = dataAccessCache.GetNgDpReceiptsCountWithEmailsNotHandledYet();
            // Both limits are read with the "default" alias, so the throttle applies to all
            // customers at once.
            var countLimit = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.NgDpMemoReceiveThrottlingActivateLimit, "default");
            var countResumeLimit = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.NgDpMemoReceiveThrottlingDeactivateLimit, "default");

            // Example with an activate limit of 1000 and a deactivate limit of 800. At a count of
            // 1000 the status becomes not ready. At 900 it stays not ready. It becomes ready again
            // only at 800 or below.
            if (throttlingStatusReadyToReceive && countOfMessages >= countLimit)
            {
                // The current throttling status is ready and the count of NgDP receipts not handled yet has reached the threshold
                throttlingStatusReadyToReceive = false;
                LocalSerilogLogger.Warning(null, $"NgDP throttling: The IXNEBEXService currently holds {countOfMessages}>={countLimit} NgDP Memos received which has not be processed yet so throttling has been enabled");
            }
            else if (!throttlingStatusReadyToReceive && countOfMessages <= countResumeLimit)
            {
                // The current throttling status is not ready and the count of NgDP receipts not handled yet has dropped to the resume threshold
                throttlingStatusReadyToReceive = true;
                LocalSerilogLogger.Information(null, $"NgDP throttling: The IXNEBEX has previously been disabled to receive new messages, but currently holds {countOfMessages}<={countResumeLimit} NgDP Memos received which has not be processed yet so throttling has been disabled again to accept new messages");
            }

            return throttlingStatusReadyToReceive;
        }

        /// <summary>
        /// Builds the customer's folder under the local application data folder and creates it if
        /// it is missing, so callers can read and write files in it directly.
        /// </summary>
        private static string GetPath(string customerAlias)
        {
            string localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Calvevel\NgDpReceiptHandling\" + customerAlias);
            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }

            return localFolder;
        }
    }
}

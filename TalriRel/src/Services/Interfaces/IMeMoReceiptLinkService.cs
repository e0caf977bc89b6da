using System.Collections.Generic;
using DorneNia.Types;
using TalriRel.Models;

namespace TalriRel.Services.Interfaces
{
    /// <summary>
    /// Creates convention based email address for the receipt.
    /// </summary>
    public interface IMeMoReceiptLinkService
    {

        /// <summary>
        /// Get all elements which are over 7 days old (the SLA for sending business memo is 7 days)
        /// but does not yet have received a business receipt
        ///
        /// Send these info back for later logging
        /// </summary>
        /// <returns></returns>
        List<(MessageLinkInfo, List<NgDpReceiptLinkItem>)> GetOldUnfinishedElements(string customerAlias);

        /// <summary>
        /// Get the mail address the memo was send to. Will be moved from uuid till Info if/when we receive a receipt for that memoUuid
        /// </summary>
        /// <param name="businessReceipt"></param>
        /// <returns>info, linkInfo</returns>
        (MessageLinkInfo info, List<NgDpReceiptLinkItem> linkInfo, bool exist) GetReceiptReceivingAddress(Receipt businessReceipt, string customerAlias);

        /// <summary>
        /// Done processesing message. Will remove element from awayForReceipt list so we would not try to log this as unprocessedDone
        /// </summary>
        /// <param name="messageId"></param>
        void DoneSendingMessage(string messageId, string customerAlias);

        /// <summary>
        /// We've chosen to cache original memos for a short period to use the ConventionMail etc to pull correct NgDp event when a business receipt is received
        ///
        /// </summary>
        /// <param name="messageUuid"></param>
        void StoreReceiptReceivingAddress(MessageLinkInfo info, string recipientId, string messageUuid, string customerAlias);

        /// <summary>
        /// After this call AbleToReceive should report false, so no new link data is stored while
        /// it is persisted.
        /// </summary>
        void StoreDataAndDisableFurtherReceival();

        /// <summary>
        /// Loads stored link data for one customer; call it before the lookups for that customer.
        /// </summary>
        void LoadData(string customerAlias);

        /// <summary>
        /// Check this before storing links so nothing is lost while data is being saved.
        /// </summary>
        bool AbleToReceive();
    }
}

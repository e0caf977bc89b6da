/*
 * Service contract for Eboks file share work. It reports delivery for an outbound mail and mailbox
 * and handles incoming signature info XML. It processes batch receipt data and cleans up batch
 * receipts per alias.
 */
using System;
using DorneNia.Types;

namespace BraraTor
{
    public interface IEboksFileShareService
    {  
        void EboksDelivery(string messageId, string materialType, string recipient, IOutboundMail mail, MailBox mailBox, string errMsg, bool signatureRequest);
        void SignatureInfoMessageRecieved(string xmlMessage, string customerAlias);
        /// <summary>
        /// The caller passes a callback over EboksBatchReciptDataItem values, so the per-item
        /// handling is decided outside this service.
        /// </summary>
        void EboksBatchRecipt(string data, Action<EboksBatchReciptDataItem> processAction, string customerAlias);
        void EboksBatchReciptCleanup(String customerAlias);
    }
}

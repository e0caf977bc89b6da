/*
 * Full view of one processed mail. It builds on IRawMime, so each mail is disposable and exposes
 * its EWS, Graph and Chilkat MIME forms. On top of that come parsed addresses and subject, signing
 * and encryption state, and classification by MailClassType. Delivery results for Eboks, NgDp and
 * Mitdk and recipient counters are carried on the mail and set as it is processed. A running
 * MailFlow list records processing steps through AddToMailFlow and AddInitialMailFlowInfo.
 */
using System;
using System.Collections.Generic;
using Chilkat;
using DorneNia.Types;
using SyraVan.Certificates;
using SyraVan.Validation;
using DorneNia.EnumTypes;

namespace BraraTor
{
    public interface IMail : IRawMime
    {
        List<string> MailAddressSuccessList { get; set; }
        List<string> GetMailAddresssFromEncryptionCertificates();
        /// <summary>
        /// Size is returned as a double in megabytes.
        /// </summary>
        double MailSizeInMb();
        DateTime? GetReceivedDate();
        List<string> GetSigners();
        void AddInitialMailFlowInfo();
        string EboksSignatureMessageId { get; set; }
        string EboksSignatureDocumentName { get; set; }
        string EboksSignatureSigners { get; set; }

        bool EboksSignatureFlowInitiated { get; set; }
        string EboksReceiptCsvMailLink { get; set; }
        bool EboksReplyAllowed { get; }
        DateTime? EmailDate { get; }
        /// <summary>
        /// alternativeMime defaults to null, so callers supply it only when a different MIME part
        /// should be used. The NDR variant below takes no MIME argument.
        /// </summary>
        string GetInboundForwardingMailAddress(MailBox mailBox, List<string> internalDomains, string messageIdEncryptionPassword, Chilkat.Mime alternativeMime = null);

        bool SendAsRequired { get; }

        string GetInboundNdrForwardingMailAddress(MailBox mailbox, List<string> internalDomains, string messageIdEncryptionPassword);
        string UnwrapSecurityInfo { get; set; }

        Guid IxnebexMailId { get; }
        Email Email { get; }
        MailType MailType { get; }
        MailClassType MailClassType { get; set; }
        /// <summary>
        /// Maps each class type of a multi-part outbound mail to a count. The two methods below
        /// query one entry by type; the count is nullable.
        /// </summary>
        Dictionary<MailClassType, int> MultiPartOutboundMailClassTypes { get; set; }
        bool ContainedEboksRecipentsForBatchDelivery { get; set; }
        List<EboksMassDeliveryItemResult> EboksMassDeliveryResult { get; set; }
        EboksHeaderInfo EboksHeaderInfo { get; set; }
        bool IsCalendarInvite { get; }
        int InboundTunnelmailRecipientCount { get; set; }
        bool FromJunkFolder { get; set; }
        bool AllRecipientsNotHandled { get; set; }
        string RetryId { get; }
        NgDpDeliveryResult NgDpDeliveryResult { get; set; }
        MitdkDeliveryResult MitdkDeliveryResult { get; set; }
        bool MultiPartOutboundMailClassTypeProcessed(MailClassType mailClassType);
        int? MultiPartOutboundMailClassTypeCount(MailClassType mailClassType);
        /// <summary>
        /// Nullable, so a mail with no split count can return no value.
        /// </summary>
        int? GetDigitalPostMailSplitCount();

        bool IsSigned { get; }
        bool IsEncrypted { get; }
        bool IsInboundTunnelMail { get; }
        bool HasOutboundTunnelMailTag { get; }
        bool ReceivedFromAddIn { get; set; }
        string ForwardRuleNameActivated { get; set; }
        string EboksMessageId { get; set; }        
        List<string> GetEboksMessageIds();
        string EboksMessageErrorId { get; set; }
        int SmtpExternalRecipientCount { get; set; }
        int SmtpInternalRecipientCount { get; set; }
        /// <summary>
        /// The SMTP counters are settable and separate from InboundTunnelmailRecipientCount. The
        /// two "InOriginalMail" counters refer to the mail as first received.
        /// </summary>
        int SmtpTunnelmailRecipientCountInOriginalMail { get; set; }
        int SmtpDigitalRecipientCountInOriginalMail { get; set; }
        List<String> GetEboksMessageErrorIds();

        bool WasSingedOrEncryptedWithOces2Certificates();
        void ChangeBody(String newHtmlBody);

        bool IsValid { get; }

        ExtraInternetMessageHeaders InternetMessageHeaders { get; }
        string FromAdd { get; }
        string OriginalFromAdd { get; }
        List<string> ToAdd { get; }
        List<string> CcAdd { get; }
        List<string> BccAdd { get; }
        List<string> AllAdd { get; }
        /// <summary>
        /// The only address-related member with a setter; the From and recipient lists are
        /// read-only here.
        /// </summary>
        String Subject { get; set; }
        (bool deliveryOk, string message, bool userMessageInPn) GetUserMessage(CustomerDataAccessCache dataAccessCache, SyraVan.Validation.IRevocationChecker revocationChecker, bool includeMailInfo = true);
        bool AllReceiversAreInternal { get; }

        bool ForceSignOnly { get; }
        AddInMailCacheItem AddInMailCacheItem { get; }
        string TunnelMailSubject { get; set; }
        string TunnelMailFromAddress { get; set; }
        List<string> TunnelMailRecipientList { get; set; }
        /// <summary>
        /// Outbound limits are queried per LimitedOutboundMailType, alongside an overall limited
        /// flag and a string form of the allowed types.
        /// </summary>
        bool IsOutboundTypeAllowedForMail(LimitedOutboundMailType type);
        bool IsOutboundMailsLimited();
        string GetLimitedOutboundMailTypesAsString();

        List<string> MailFlow { get; }
        void AddToMailFlow(String flowinfo);
        IAdditionalLogInfo AdditionalLogInfo { get; }
    }
}

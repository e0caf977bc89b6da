/*
 * Implements IMail as an inert mail object whose one live member is the AdditionalLogInfo created
 * in the constructor. Every other get-only property keeps its type's default (null, false, zero or
 * Guid.Empty) because nothing assigns it. The settable properties only hold what callers store in
 * them. Every method either does nothing or returns a fixed false, null, zero or constant tuple. A
 * caller working through IMail therefore sees a mail with no addresses, headers, flow entries or
 * size, and gets null from any list, string or object lookup.
 */
using Chilkat;
using DorneNia;
using DorneNia.Types;
using SyraVan.Validation;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;

namespace BraraTor
{
    public class MailForAdditionalLogging : IMail
    {
        /// <summary>
        /// AdditionalLogInfo is get-only, so this is the one place it can be set, and it is never
        /// null after construction.
        /// </summary>
        public MailForAdditionalLogging()
        {
            AdditionalLogInfo = new AdditionalLogInfo();
        }

        /// <summary>
        /// Holds no resources, so disposing does nothing and leaves every property as it was.
        /// </summary>
        public void Dispose()
        {
            
        }

        public EmailMessage EwsMail { get; }

        public GraphMessage GraphMessage { get; }

        public string CustomerAlias { get; }

        public uint MsgId { get; }

        public Mime Mime { get; }

        /// <summary>
        /// Ignores both arguments and never matches, even for empty names or filters.
        /// </summary>
        public bool CheckHeader(string headerName, string headerFilter)
        {
            return false;
        }

        /// <summary>
        /// Starts null, and the class never creates or fills it, so only a caller's assignment
        /// makes it non-null.
        /// </summary>
        public List<string> MailAddressSuccessList { get; set; }

        public DateTime? EmailDate { get; }

        public string UnwrapSecurityInfo { get; set; }

        public bool EboksReplyAllowed { get; }

        public bool SendAsRequired { get; }

        public Guid IxnebexMailId { get; }

        public Email Email { get; }

        public MailType MailType { get; }

        /// <summary>
        /// Holds the enum's zero value until a caller sets it.
        /// </summary>
        public MailClassType MailClassType { get; set; }

        /// <summary>
        /// Starts null, and neither MultiPartOutboundMailClassType method reads it, so values
        /// stored here do not change their results.
        /// </summary>
        public Dictionary<MailClassType, int> MultiPartOutboundMailClassTypes { get; set; }
        public EboksHeaderInfo EboksHeaderInfo { get; set; }

        public bool IsCalendarInvite { get; }

        public bool IsSigned { get; }

        public bool IsEncrypted { get; }

        public bool IsInboundTunnelMail { get; }

        public bool HasOutboundTunnelMailTag { get; }

        public bool ReceivedFromAddIn { get; set; }

        public string ForwardRuleNameActivated { get; set; }

        public bool IsValid { get; }

        public bool AllReceiversAreInternal { get; }

        public bool ForceSignOnly { get; }

        /// <summary>
        /// Stays null because AddToMailFlow and AddInitialMailFlowInfo discard their input instead
        /// of appending here.
        /// </summary>
        public List<string> MailFlow { get; }

        /// <summary>
        /// Reports every outbound type as not allowed, while IsOutboundMailsLimited reports no
        /// limit, whatever the argument.
        /// </summary>
        public bool IsOutboundTypeAllowedForMail(LimitedOutboundMailType type)
        {
            return false;
        }

        public bool IsOutboundMailsLimited()
        {
            return false;
        }

        public string GetLimitedOutboundMailTypesAsString()
        {
            return null;
        }

        public void AddToMailFlow(string flowinfo)
        {
        }

        public string FromAdd { get; }

        public string OriginalFromAdd { get; }

        public List<string> ToAdd { get; }

        public List<string> CcAdd { get; }

        public List<string> BccAdd { get; }

        public List<string> AllAdd { get; }

        public string Subject { get; set; }

        public string TunnelMailSubject { get; set; }
        public string TunnelMailFromAddress { get; set; }

        public List<string> TunnelMailRecipientList { get; set; }

        /// <summary>
        /// Returns a fixed tuple with a null message, so callers must not rely on message being set.
        /// </summary>
        public (bool deliveryOk, string message, bool userMessageInPn) GetUserMessage(CustomerDataAccessCache dataAccessCache, IRevocationChecker revocationChecker, bool includeMailInfo = true)
        {
            // Both flags come back true whatever the cache, checker or includeMailInfo arguments
            // are, since none of them is read.
            return (true, null, true);
        }

        public List<string> GetMailAddresssFromEncryptionCertificates()
        {
            return null;
        }

        /// <summary>
        /// Reports zero size, so any size threshold a caller compares against is never exceeded.
        /// </summary>
        public double MailSizeInMb() 
        {
            return 0;
        }

        public DateTime? GetReceivedDate()
        {
            return null;
        }

        public List<string> GetSigners()
        {
            return null;
        }

        public void AddInitialMailFlowInfo()
        {
            
        }

        public string EboksSignatureMessageId { get; set; }
        public string EboksSignatureDocumentName { get; set; }
        public string EboksSignatureSigners { get; set; }

        public bool EboksSignatureFlowInitiated { get; set; }

        public string EboksReceiptCsvMailLink { get; set; }
        /// <summary>
        /// Returns null for every mailbox and domain list, and the optional alternativeMime is not
        /// read either.
        /// </summary>
        public string GetInboundForwardingMailAddress(MailBox mailBox, List<string> internalDomains, string messageIdEncryptionPassword, Mime alternativeMime = null)
        {
            return null;
        }

        public string GetInboundNdrForwardingMailAddress(MailBox mailbox, List<string> internalDomains, string messageIdEncryptionPassword)
        {
            return null;
        }

        public bool ContainedEboksRecipentsForBatchDelivery { get; set; }

        public List<EboksMassDeliveryItemResult> EboksMassDeliveryResult { get; set; }

        public int InboundTunnelmailRecipientCount { get; set; }

        public bool FromJunkFolder { get; set; }

        public bool AllRecipientsNotHandled { get; set; }

        public string RetryId { get; }
        public NgDpDeliveryResult NgDpDeliveryResult { get; set; }

        public MitdkDeliveryResult MitdkDeliveryResult { get; set; }

        /// <summary>
        /// Reports every class type as unprocessed and without a count, independent of
        /// MultiPartOutboundMailClassTypes.
        /// </summary>
        public bool MultiPartOutboundMailClassTypeProcessed(MailClassType mailClassType)
        {
            return false;
        }

        public int? MultiPartOutboundMailClassTypeCount(MailClassType mailClassType)
        {
            return null;
        }

        public int? GetDigitalPostMailSplitCount()
        {
            return null;
        }

        public string EboksMessageId { get; set; }

        public List<string> GetEboksMessageIds()
        {
            return null;
        }

        public string EboksMessageErrorId { get; set; }

        public int SmtpExternalRecipientCount { get; set; }
        public int SmtpInternalRecipientCount { get; set; }
        public int SmtpTunnelmailRecipientCountInOriginalMail { get; set; }
        public int SmtpDigitalRecipientCountInOriginalMail {get; set;}

        public List<string> GetEboksMessageErrorIds()
        {
            return null;
        }

        public bool WasSingedOrEncryptedWithOces2Certificates()
        {
            return false;
        }
        /// <summary>
        /// Discards the new body, since this object holds no body to change.
        /// </summary>
        public void ChangeBody(string newHtmlBody)
        {
            
        }

        public ExtraInternetMessageHeaders InternetMessageHeaders { get; }

        public AddInMailCacheItem AddInMailCacheItem { get; }

        /// <summary>
        /// Always set, so log details can be recorded on it even though every other part of the
        /// mail is empty.
        /// </summary>
        public IAdditionalLogInfo AdditionalLogInfo { get; }
    }
}

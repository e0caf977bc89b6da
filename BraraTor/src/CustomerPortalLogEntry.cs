/*
 * Data record for one handled mail that holds its dates, addresses, subject, per-channel outbound
 * and inbound counts, message identifiers, size, timing, error text and headers. It has no
 * behavior, and every value is set by the code that fills it. Counts are nullable, so an unset
 * count stays distinct from zero, while recipient counts and size are plain values that default to
 * zero.
 */
using System;
using System.Collections.Generic;
using DorneNia.Types;

namespace BraraTor
{
    public class CustomerPortalLogEntry
    {
        public string CustomerAlias { get; set; }
        public string CustomerId { get; set; }
        public DateTime HandledDate { get; set; }
        /// <summary>
        /// Nullable, unlike HandledDate, so a record can exist without a received or mail date.
        /// </summary>
        public DateTime? ReceivedDate { get; set; }
        public DateTime? EmailDate { get; set; }
        public string From { get; set; }
        public string OriginalFrom { get; set; }
        public List<string> To { get; set; }
        public List<string> Cc { get; set; }
        public List<string> Bcc { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// Each outbound and inbound count is nullable and left null when not set, which keeps "not
        /// counted" apart from a count of 0.
        /// </summary>
        public int? OutboundCountUnsecure { get; set; }
        public int? OutboundCountSecure { get; set; }
        public int? OutboundCountTunnelMail { get; set; }
        public int? OutboundCountDigitalPost { get; set; }
        public int? OutboundCountNdr { get; set; }
        public int? OutboundCountDigitalPostSignature { get; set; }
        public int? OutboundCountSecuredByTls { get; set; }
        public int? OutboundCountOme { get; set; }
        public int? OutboundCountInternal { get; set; }
        public int? OutboundCountUnsecureCalendarInvite { get; set; }
        public int? OutboundCountTlsCalendarInvite { get; set; }
        public int? OutboundCountInternalCalendarInvite { get; set; }
        public int? InboundCountUnsecure { get; set; }
        public int? InboundCountSecure { get; set; }
        public int? InboundCountTunnelMail { get; set; }
        public int? InboundCountDigitalPost { get; set; }
        public int? OutboundCountDigitalPostVerification { get; set; }
        public int? OutboundCountNgDp { get; set; }
        public int? InboundCountNgDp { get; set; }
        public int? OutboundCountMitdk { get; set; }
        public int? OutboundCountMitdkSignature { get; set; }
        public int? InboundCountMitdk { get; set; }
        public string NgDpMessageId { get; set; }
        /// <summary>
        /// Paired lists hold message UUIDs and error UUIDs; they and the other lists stay null
        /// unless the filler assigns them.
        /// </summary>
        public List<Guid> NgDpMessageUuids { get; set; }
        public List<Guid> NgDpMessageErrorUuids { get; set; }
        public string MitdkMessageId { get; set; }
        public List<Guid> MitdkMessageUuids { get; set; }
        public List<Guid> MitdkMessageErrorUuids { get; set; }
        public List<Guid> MitdkSignatureUuids { get; set; }
        public List<Guid> MitdkSignatureErrorUuids { get; set; }
        public List<string> EboksMessageIds { get; set; }
        public List<string> EboksMessageErrorIds { get; set; }
        public string MailFlowDetails { get; set; }
        public MailType MailType { get; set; }
        public double? TimeToProcessInMilliseconds { get; set; }
        public double MailSizeInMb { get; set; }
        public string Error { get; set; }
        public string CorrelationId { get; set; }
        public string ForwardRuleNameActivated { get; set; }
        /// <summary>
        /// Non-nullable, so an unset recipient count reads as 0.
        /// </summary>
        public int SmtpExternalRecipientCount { get; set; }
        public int SmtpInternalRecipientCount { get; set; }
        public int SmtpTunnelmailRecipientCountInOriginalMail { get; set; }
        public int SmtpDigitalRecipientCountInOriginalMail { get; set; }

        public string InboundTunnelMailBox { get; set; }
        /// <summary>
        /// Maps each header name to a list, so a header that appears several times keeps all its
        /// values.
        /// </summary>
        public Dictionary<string, List<string>> MessageHeaders { get; set; }

        public List<AverageSmtpBytes> AverageSmtpBytesForMailTypeInMb { get; set; }
    }
}

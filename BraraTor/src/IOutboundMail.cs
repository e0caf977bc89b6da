/*
 * Contract for one outbound mail derived from an inbound IMail. It carries alias, MIME, addresses,
 * certificates and type, plus settable Eboks, NgDp and Mitdk result fields that are filled in as
 * delivery proceeds.
 */
using System.Collections.Generic;
using Chilkat;
using DorneNia.Types;
using SyraVan.Certificates;

namespace BraraTor
{
    public interface IOutboundMail
    {
        string CustomerAlias { get; }
        Mime Mime { get; }
        Email Email { get; }
        string FromAdd { get; }
        string OriginalFromAdd { get; }
        bool SendAsRequired { get; }
        /// <summary>
        /// Address lists are exposed as IList, unlike the List properties on IMail.
        /// </summary>
        IList<string> ToAdd { get; }
        IList<string> CcAdd { get; }
        IList<string> BccAdd { get; }
        IList<string> AllAdd { get; }
        /// <summary>
        /// Read-only here; AssignOriginalMail below is the way the link to the inbound mail is set.
        /// </summary>
        IMail OriginalMail { get; }
        OutboundMailType Type { get; }
        IList<ICertificate> Certificates { get; }
        bool EboksMassDelivery { get; }
        string Subject { get; }
        
        bool HandleAsTunnelMailPart { get; set; }
        bool EboksReplyAllowed { get; set; }

        bool ReceivedFromAddIn { get; set; }
        bool ForceSignOnly { get; set; }

        /// <summary>
        /// Appends one verification result; the full list is also reachable through
        /// EboksMassVerificationResult.
        /// </summary>
        void AddToEboksMassVerificationResult(EboksMassVerificationItemResult result);

        string EboksSignatureMessageId { get; set; }
        string EboksMessageId { get; set; }
        string EboksMessageErrorId { get; set; }
        string EboksMaterialTypeUsed { get; set; }
        string EboksSignatureDocumentName { get; set; }
        string EboksReceiptCsvMailLink { get; set; }
        EboksHeaderInfo EboksHeaderInfo { get; }
        List<EboksMassDeliveryItemResult> EboksMassDeliveryResult { get; set; }
        List<EboksMassVerificationItemResult> EboksMassVerificationResult { get; set; }
        NgDpDeliveryResult NgDpDeliveryResult { get; set; }
        MitdkDeliveryResult MitdkDeliveryResult { get; set; }
        void AssignOriginalMail(IMail mail);
        /// <summary>
        /// Nullable, so a mail can leave the sign order unspecified.
        /// </summary>
        bool? MitdkRequireSignOrder { get; }
        void AddToMailFlow(string flowinfo);
    }
}

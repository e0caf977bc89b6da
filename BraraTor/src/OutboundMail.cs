/*
 * Represents one outgoing mail built from a Mime and an Email, with its recipient lists,
 * certificates and delivery settings. Several Eboks, NgDp and Mitdk result properties have no
 * storage of their own and read and write through the IMail linked by AssignOriginalMail, so
 * results set on the outbound mail are what the original mail reports. Until that link is made,
 * the null-checked forwarders return null and drop writes, and AddToMailFlow does nothing.
 * EboksMassVerificationResult is kept locally and filled under a lock so concurrent callers can
 * add to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chilkat;
using DorneNia.Extensions;
using DorneNia.Types;
using SyraVan.Certificates;
using Newtonsoft.Json;

namespace BraraTor
{
    public class OutboundMail : IOutboundMail
    {
        /// <summary>
        /// Set only through AssignOriginalMail and null until then; all forwarding properties read
        /// it.
        /// </summary>
        private IMail originalMail;

        /// <summary>
        /// Creates the three recipient lists and the certificate list empty rather than null, so
        /// callers can add to them at once.
        /// </summary>
        public OutboundMail(Mime mime, Email email, string fromAdd, string originalFromAdd, string customerAlias)
        {
            ToAdd = new List<string>();
            CcAdd = new List<string>();
            BccAdd = new List<string>();
            Certificates = new List<ICertificate>();
            Mime = mime;
            Email = email;
            FromAdd = fromAdd;
            OriginalFromAdd = originalFromAdd;
            CustomerAlias = customerAlias;
        }
        public bool EboksMassDelivery { get; set; }
        public bool ForceSignOnly { get; set; }
        public string CustomerAlias { get; private set; }
        public Mime Mime { get; private set; }
        public Email Email { get; private set; }
        public string FromAdd { get; private set; }
        public string OriginalFromAdd { get; private set; }
        public bool SendAsRequired { get; set; }
        public IList<string> ToAdd { get; set; }
        public IList<string> CcAdd { get; set; }
        public IList<string> BccAdd { get; set; }
        /// <summary>
        /// Builds a new list on each read in To, Cc, Bcc order, skipping any list set to null and
        /// keeping duplicates; adding to the result does not change the mail. Example: To [a], Cc
        /// null, Bcc [b, a] gives [a, b, a].
        /// </summary>
        public IList<string> AllAdd
        {
            get
            {
                var result = new List<string>();
                if (ToAdd != null)
                {
                    result.AddRange(ToAdd);
                }
                if (CcAdd != null)
                {
                    result.AddRange(CcAdd);
                }
                if (BccAdd != null)
                {
                    result.AddRange(BccAdd);
                }
                return result;
            }
        }
        public OutboundMailType Type { get; set; }
        public IList<ICertificate> Certificates { get; set; }
        /// <summary>
        /// A missing Email gives an empty string instead of an exception.
        /// </summary>
        public string Subject
        {
            get
            {
                if (Email == null)
                {
                    return "";
                }
                return Email.Subject;
            }
        }

        public bool HandleAsTunnelMailPart { get; set; }

        public bool EboksReplyAllowed { get; set; }
        public bool ReceivedFromAddIn { get; set; }
        public string EboksSignatureMessageId { get; set; }

        /// <summary>
        /// Has no storage of its own, so a value set here is the original mail's value, and it is
        /// lost if no original mail is linked.
        /// </summary>
        public string EboksMessageId
        {
            get
            {
                return originalMail?.EboksMessageId;
            }
            set
            {
                if (originalMail != null)
                {
                    originalMail.EboksMessageId = value;
                }
            }
        }

        public string EboksMessageErrorId
        {
            get
            {
                return originalMail?.EboksMessageErrorId;
            }
            set
            {
                if (originalMail != null)
                {
                    originalMail.EboksMessageErrorId = value;
                }
            }
        }

        public string EboksMaterialTypeUsed { get; set; }
        public string EboksSignatureDocumentName { get; set; }

        public string EboksReceiptCsvMailLink { get; set; }

        /// <summary>
        /// Unlike the neighbouring forwarders, this one dereferences originalMail without a null
        /// check, so AssignOriginalMail must have been called before it is read or written.
        /// </summary>
        public List<EboksMassDeliveryItemResult> EboksMassDeliveryResult 
        { 
            get
            {
                return originalMail.EboksMassDeliveryResult;
            }
            set
            {
                originalMail.EboksMassDeliveryResult = value;
            }
        }
        /// <summary>
        /// Read-only view of the original mail's header info, null before AssignOriginalMail.
        /// </summary>
        public EboksHeaderInfo EboksHeaderInfo { get => originalMail?.EboksHeaderInfo; }

        public List<EboksMassVerificationItemResult> EboksMassVerificationResult { get; set; }

        public NgDpDeliveryResult NgDpDeliveryResult
        {
            get
            {
                return originalMail?.NgDpDeliveryResult;
            }
            set
            {
                if (originalMail != null)
                {
                    originalMail.NgDpDeliveryResult = value;
                }
            }
        }

        public MitdkDeliveryResult MitdkDeliveryResult
        {
            get
            {
                return originalMail?.MitdkDeliveryResult;
            }
            set
            {
                if (originalMail != null)
                {
                    originalMail.MitdkDeliveryResult = value;
                }
            }
        }

        /// <summary>
        /// The instance lock keeps the lazy creation and the Add together; without it, two first
        /// calls could each create a list and one item would be lost.
        /// </summary>
        public void AddToEboksMassVerificationResult(EboksMassVerificationItemResult result)
        {
            lock(this)
            {
                if (EboksMassVerificationResult == null)
                {
                    EboksMassVerificationResult = new List<EboksMassVerificationItemResult>();
                }

                EboksMassVerificationResult.Add(result);
            }
        }

        public IMail OriginalMail { get { return originalMail; } }

        public bool? MitdkRequireSignOrder { get; set; }
        /// <summary>
        /// Replaces any previous link, so every forwarding property uses the mail assigned last.
        /// </summary>
        public void AssignOriginalMail(IMail mail)
        {
            originalMail = mail;
        }

        public void AddToMailFlow(string flowinfo)
        {
            if (originalMail != null)
            {
                originalMail.AddToMailFlow(flowinfo);
            }
        }

        /// <summary>
        /// Formats each To address through Mail.LogMailAddress, so ToAdd must be non-null here,
        /// while a missing Email gives an empty subject.
        /// </summary>
        public override string ToString()
            => $"OutboundMail - From: [{FromAdd}], OrgFrom: [{OriginalFromAdd}], To: [{string.Join(";", ToAdd.Select(Mail.LogMailAddress))}], Type:[{Type}], Subject:[{Email?.Subject ?? ""}]";
    }
}

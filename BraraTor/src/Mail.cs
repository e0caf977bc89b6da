/*
 * Wraps one parsed Chilkat MIME message for processing and keeps it in two forms: the inherited
 * mime field and the Email view built from it. The constructor reads the control headers (reply
 * rule, link id, allowed outbound types) before stripping them. It then converts to Email to
 * derive trimmed, validated To, Cc, Bcc and sender addresses, and adds extra Bcc addresses from an
 * add-in cache item or from a password-encrypted JSON attachment. Methods that edit one form
 * rebuild the other with ConvertToMime or ConvertToEmail, so the two stay in step. Other members
 * decode IXNEBEX# tags from In-Reply-To and References to find a forwarding address, build a
 * localized signature and certificate report, and keep a logged mail-flow list.
 */
using Chilkat;

using DorneNia;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using DorneNia.Validation;
using EnumTypes = DorneNia.EnumTypes;
using SyraVan.Certificates;
using SyraVan.Crypto;
using SyraVan.Extensions;
using SyraVan.Validation;

using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using StringBuilder = System.Text.StringBuilder;

namespace BraraTor
{
    /// <summary>
    /// The mime field, CustomerAlias, InternetMessageHeaders and GetInternetMessageHeader are used
    /// here without being declared, so they come through the RawMime base, which also receives the
    /// EWS and Graph message objects.
    /// </summary>
    public class Mail : RawMime, IMail
    {
        /// <summary>
        /// Indentation placed in front of the recipient and certificate detail lines in the
        /// GetUserMessage report.
        /// </summary>
        private const string TabSpaces = "    ";

        /// <summary>
        /// Email view of mime. It stays null when the constructor gets a null mime, and Dispose
        /// sets it back to null.
        /// </summary>
        private Email? email;
        /// <summary>
        /// Created once per instance with Guid.NewGuid. Two Mail objects built from the same MIME
        /// therefore get different ids, so the id identifies the processing object rather than the
        /// message.
        /// </summary>
        private readonly Guid ixnebexMailId;

        public IAdditionalLogInfo AdditionalLogInfo { get; set; }

        /// <summary>
        /// Null means no restriction at all. A non-null list means only the listed types are
        /// allowed. If the header was present but none of its values parsed, the list is empty and
        /// every type check returns false.
        /// </summary>
        private List<LimitedOutboundMailType>? limitedOutboundMailTypes = null;
        /// <summary>
        /// Returns true when no x-calvevelallowedmailtypes header was seen. Otherwise it returns
        /// whether the list built by HandleLimitedOutboundTypesHeader contains the type.
        /// </summary>
        public bool IsOutboundTypeAllowedForMail(LimitedOutboundMailType type)
        {
            if (limitedOutboundMailTypes == null)
            {
                return true;
            }
            return limitedOutboundMailTypes.Exists(l => l == type);
        }

        /// <summary>
        /// Tells "no header" apart from "header present". This still returns true when the header
        /// held only invalid values and the list is empty.
        /// </summary>
        public bool IsOutboundMailsLimited()
        {
            return limitedOutboundMailTypes != null;
        }

        /// <summary>
        /// Returns null when unrestricted. Otherwise it returns the enum names passed to
        /// JoinToString with ";", for example two parsed types give their two names separated by
        /// ";".
        /// </summary>
        public string? GetLimitedOutboundMailTypesAsString()
        {
            return limitedOutboundMailTypes?.Select(l => l.ToString()).JoinToString(";");
        }

        /// <summary>
        /// Order matters here. The reply rule, the link id and the allowed-types header are read
        /// first, the internal headers are removed next, and only then is Email derived and the
        /// address lists computed. Calendar-invite and tunnelmail types skip the Bcc merging. For
        /// other types, the constructor throws when a link id header was present but the add-in
        /// cache returned nothing, so such a mail never gets a half-built Mail object.
        /// </summary>
        public Mail(Mime mimemessage, uint msgId, string customerAlias, string? extraInfoAttachmentFile, string? extraInfoAttachemntFilePassword, MailType mailType, IAddInMailItemCache addInMailItemCache, EmailMessage? ewsMail = null, GraphMessage? graphMessage = null, ExtraInternetMessageHeaders internetMailHeaders = null, string? unwrapSecurityInfo = null) : base(
            mimemessage,
            msgId,
            ewsMail,
            graphMessage,
            customerAlias)
        {
            ixnebexMailId = Guid.NewGuid();

            AdditionalLogInfo = new AdditionalLogInfo();
            MailType = mailType;
            InternetMessageHeaders = internetMailHeaders; // Internet message headers are stored here even though Mail variable is remove from it. We need to store it so that we can restore it when we send legacy reply to sender and delivery reports for new way exchange server receive. So don't remove this statement. 
            string? linkId = null;
            UnwrapSecurityInfo = unwrapSecurityInfo;
            // MailFlow must exist before GetToAdd, GetCcAdd and GetBccAdd run below. They receive
            // this and call AddToMailFlow to log ignored invalid addresses, which would fail on a
            // null list.
            MailFlow = new List<string>();
            // This reads the reply-rule header before the removal loop below deletes
            // x-calveveltunnelmailreplyrule from mime. Moving it after the loop would lose the
            // NOREPLY setting.
            EboksReplyAllowed = CheckIfEboksReplyIsAllowedAndCleanUp(mime);
            // The link id must also be read before x-calvevelbcclinkid is removed below. It keys
            // the add-in cache lookup further down.
            linkId = GetInternetMessageHeader("x-calvevelbcclinkid", true);

            // With a null mime, email stays null, the three recipient lists are empty and FromAdd
            // and OriginalFromAdd remain null.
            if (mime != null)
            {
                HandleLimitedOutboundTypesHeader(mime,internetMailHeaders); // <- needs to happen prior to removing those headers from the mails header fields below

                // The second argument asks Chilkat to remove every occurrence of the header, not
                // just the first, so a duplicated control header cannot survive into the Email
                // view built below.
                mime.RemoveHeaderField("X-IXNEBEX-Secret", true);
                mime.RemoveHeaderField("x-calveveltunnelmailndrreturnpath", true);
                mime.RemoveHeaderField("x-calveveltransportrule", true);
                mime.RemoveHeaderField("x-calvevelometransportrule", true);
                mime.RemoveHeaderField("x-calveveltunnelmailreplyrule", true);
                mime.RemoveHeaderField("X-IXNEBEX-Directionality", true);
                mime.RemoveHeaderField("x-calveveltunnelmailtag", true);
                mime.RemoveHeaderField("x-calveveltls", true);
                mime.RemoveHeaderField("x-calvevelbcclinkid", true);
                mime.RemoveHeaderField("x-calveveladdinhandled", true);
                mime.RemoveHeaderField("x-calvevelofficeaddinhandled", true);
                mime.RemoveHeaderField("x-calvevelallowedmailtypes", true);
                mime.RemoveHeaderField("x-calveveladdinversionnumber", true);
                mime.RemoveHeaderField("x-calvevelofficeaddinversionnumber", true);

                IsCalendarInvite = mime.IsCalendarInvite();
                if (IsCalendarInvite && mailType == MailType.Outbound)
                {
                    //This is a hack to remove the sender address from the mail.
                    //In situations where the calendar invite comes from a different email address than the sender
                    //It is normal for a sender to be invited by the receiving party to a meeting
                    //But the meeting request then comes from the receiving customers email address as a forward.
                    mime.RemoveHeaderField("Sender", true);
                }

                // Converted only after the header removals, so the Email view and everything
                // derived from it lack the control headers. For outbound invites it also lacks
                // Sender.
                email = mime.ConvertToEmail();

                // Passing this lets each helper record ignored invalid addresses in MailFlow. Each
                // list is deduplicated and validated separately, so one address may still appear
                // in both To and Cc.
                ToAdd = GetToAdd(email, this);
                CcAdd = GetCcAdd(email, this);
                BccAdd = GetBccAdd(email, this);
                // FromAdd always comes from From. OriginalFromAdd prefers a valid Sender and falls
                // back to From, so for outbound calendar invites, whose Sender was just removed,
                // both end up equal.
                FromAdd = GetFromAddress(mime);
                OriginalFromAdd = GetOriginalFromAddress(mime);
            }
            else
            {
                // Empty lists rather than null, so AllAdd and the BccAdd.AddRange call below work
                // without null checks.
                ToAdd = new List<string>();
                CcAdd = new List<string>();
                BccAdd = new List<string>();

            }

            // Only mail types other than CalendarInvite and Tunnelmail get the eBoks header
            // attachment and the extra Bcc addresses.
            if (mailType != MailType.CalendarInvite && mailType != MailType.Tunnelmail)
            {
                // Returns null when email is null, so mime-less mails simply have no
                // EboksHeaderInfo.
                EboksHeaderInfo = GetAndRemoveEboksHeaderInfo(email);

                // Collects the extra Bcc addresses. The add-in cache fills it first, and a
                // decrypted info attachment later replaces it entirely, so the attachment wins
                // when both exist.
                var bccAdd = new List<string>();
                
                if (addInMailItemCache != null)
                {
                    // Tries the cache with OriginalFromAdd first and, only if that finds nothing,
                    // with FromAdd. This matters when Sender and From differ. Subject is "" when
                    // email is null.
                    var item =
                        addInMailItemCache.GetInfo(linkId, Subject, OriginalFromAdd, ToAdd, CcAdd, customerAlias)
                        ?? addInMailItemCache.GetInfo(linkId, Subject, FromAdd, ToAdd, CcAdd, customerAlias);

                    if (item != null)
                    {
                        // The cache item overrides the value computed from the reply-rule header,
                        // so the header's NOREPLY can be reversed here.
                        EboksReplyAllowed = item.AllowEboksReply;
                        AddInMailCacheItem = item;
                        bccAdd = item.BccAdd;
                    }
                }

                // A blank or missing link id never throws. Only a present link id without a cache
                // match aborts construction.
                if (!string.IsNullOrWhiteSpace(linkId) && AddInMailCacheItem == null)
                {
                    throw new Exception($"The mail had a linkId {linkId} but no AddInMailCacheItem was found! Without the AddInMailCacheItem we can not be sure to process the mail correctly");
                }

                // The attachment is looked for only when there is an Email view and both the file
                // name and the password are non-blank.
                if (email != null && !string.IsNullOrWhiteSpace(extraInfoAttachmentFile) && !string.IsNullOrWhiteSpace(extraInfoAttachemntFilePassword))
                {
                    for (int i = 0; i < email.NumAttachments; i++)
                    {
                        string attachedFilename = email.GetAttachmentFilename(i);
                        // The name is compared case-insensitively, and a null attachment name is
                        // treated as "" so it never matches a non-blank file name.
                        if ((attachedFilename ?? "").Equals(extraInfoAttachmentFile, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Read before the drop, because DropSingleAttachment removes the
                            // content at that index. The text is decoded as iso-8859-1.
                            string attachmentData = email.GetAttachmentString(i, "iso-8859-1");

                            if (!email.DropSingleAttachment(i))
                            {
                                throw new Exception($"Unable to drop {attachedFilename} from mail: {email.LastErrorText}");
                            }

                            // Rebuilding mime from email carries the dropped attachment over, so
                            // the MIME form no longer contains it either.
                            mime = email.ConvertToMime();

                            // For non-outbound types the info attachment is still removed, but its
                            // content is not used.
                            if (mailType == MailType.Outbound)
                            {
                                // Exactly one quote is stripped from each end, independently. For
                                // example "\"abc\"" becomes "abc", and text with only a leading
                                // quote loses just that one.
                                if (attachmentData.StartsWith("\""))
                                {
                                    attachmentData = attachmentData.Substring(1);
                                }
                                if (attachmentData.EndsWith("\""))
                                {
                                    attachmentData = attachmentData.Substring(0, attachmentData.Length - 1);
                                }

                                if (attachmentData.IsAesEncryptedWithIv()) //Possible encrypted with a password
                                {
                                    LocalSerilogLogger.Information(customerAlias, $"Decrypting attachment file with Bcc info.");
                                    // The 256 passed here differs from the 128 used for message
                                    // tags in TryToDecryptMessageTag, so the two kinds of
                                    // encrypted text are not interchangeable.
                                    attachmentData = CryptoService.DecryptWithPassword(attachmentData, extraInfoAttachemntFilePassword, 256);
                                    // The decrypted JSON goes through HideLast4ValuesInCpr before
                                    // it is logged.
                                    LocalSerilogLogger.Information(customerAlias, $"Attachement file with Bcc info will be used and will overide Bcc addresses: {attachmentData.HideLast4ValuesInCpr()}");

                                    // A null result or a null BccList gives an empty list, which
                                    // still replaces any Bcc list taken from the cache. Entries
                                    // failing EmailValidation.IsValid are dropped silently.
                                    var extraInfo = JsonConvert.DeserializeObject<ExtraMailAttachmentInfo>(attachmentData);
                                    bccAdd = extraInfo?.BccList?.Where(EmailValidation.IsValid).ToList() ?? new List<string>();

                                    break; //only one attachment with info
                                }
                            }
                        }
                    }
                }

                // Appended after the Bcc addresses from the message itself. Duplicates between the
                // two sources are not removed here.
                BccAdd.AddRange(bccAdd);
            }

        }

        /// <summary>
        /// Each entry is logged and stored. The first call also inserts a headline, so a first call
        /// with "Outbound Mail" leaves ["Mailflow details:", "Outbound Mail"] in MailFlow.
        /// </summary>
        public void AddToMailFlow(string flowinfo)
        {
            if (MailFlow.Count == 0)
            {
                string headline = "Mailflow details:";
                MailFlow.Add(headline);
                LocalSerilogLogger.Information(CustomerAlias, headline);
            }

            LocalSerilogLogger.Information(CustomerAlias, flowinfo);

            MailFlow.Add(flowinfo);
        }


        /// <summary>
        /// Set by the constructor when the add-in cache lookup succeeds. Otherwise it stays null.
        /// </summary>
        public AddInMailCacheItem AddInMailCacheItem { get; set; }

        public string ForwardRuleNameActivated { get; set; }
        public List<string> MailAddressSuccessList { get; set; }
        public string UnwrapSecurityInfo { get; set; }
        public bool SendAsRequired { get; set; }

        /// <summary>
        /// Read-only view of the per-instance id created in the constructor.
        /// </summary>
        public Guid IxnebexMailId { get { return ixnebexMailId; } }
        /// <summary>
        /// Can be null: a mail constructed without MIME never gets one, and Dispose clears it.
        /// </summary>
        public Email Email { get { return email; } }
        public MailType MailType { get; set; }
        public MailClassType MailClassType { get; set; }
        /// <summary>
        /// Maps each processed class type to a count. Null means nothing was recorded, and both
        /// lookup methods below treat that as "not processed".
        /// </summary>
        public Dictionary<MailClassType, int> MultiPartOutboundMailClassTypes { get; set; }

        public EboksHeaderInfo? EboksHeaderInfo { get; set; }
        /// <summary>
        /// Starts from the reply-rule header check and may be overridden by the add-in cache item.
        /// </summary>
        public bool EboksReplyAllowed  { get; set; }
        public bool IsCalendarInvite { get; set; }
        public bool IsSigned { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsInboundTunnelMail { get; set; }
        public bool HasOutboundTunnelMailTag { get; set; }
        public bool IsValid { get; set; }
        public bool AllReceiversAreInternal { get; set; }
        public bool ForceSignOnly { get; set; }
        /// <summary>
        /// The constructor creates the list and AddToMailFlow fills it. Callers can read it but
        /// cannot replace it.
        /// </summary>
        public List<string> MailFlow { get; private set; }
        public string? EboksSignatureMessageId { get; set; }
        public string? EboksSignatureDocumentName { get; set; }
        public string EboksSignatureSigners { get; set; }
        public bool EboksSignatureFlowInitiated { get; set; }
        /// <summary>
        /// Null whenever email is null, which also makes RetryId fall back to Subject.
        /// </summary>
        public DateTime? EmailDate => email?.GetDt().GetAsDateTime(false);

        public string OriginalFromAdd { get; set; }
        public string FromAdd { get; set; }

        public List<string> ToAdd { get; set; }
        public List<string> CcAdd { get; set; }
        public List<string> BccAdd { get; set; }

        /// <summary>
        /// Builds a new list on every call, in To, Cc, Bcc order, keeping duplicates. For example
        /// To [A] and Cc [A] give [A, A]. Changing the returned list does not change the three
        /// properties.
        /// </summary>
        public List<string> AllAdd
        {
            get
            {
                var retVal = new List<string>();
                retVal.AddRange(ToAdd);
                retVal.AddRange(CcAdd);
                retVal.AddRange(BccAdd);

                return retVal;
            }
        }

        /// <summary>
        /// The getter returns "" without an Email view. The setter does nothing then; otherwise it
        /// updates both the Email subject and the MIME Subject header, so both forms agree.
        /// </summary>
        public string Subject
        {
            get
            {
                return email == null ? "" : email.Subject;
            }
            set
            {
                if (email != null)
                {
                    email.Subject = value;
                    mime.SetHeaderField("Subject", value);
                }
            }
        }

        /// <summary>
        /// Uses the Thread-Topic header when it is non-blank. Otherwise, or when mime is null, it
        /// returns Subject.
        /// </summary>
        public string ThreadTopicSubject
        {
            get
            {
                if (mime == null)
                {
                    return Subject;
                }
                string retVal = mime.GetHeaderField("Thread-Topic");
                if (string.IsNullOrWhiteSpace(retVal))
                {
                    return Subject;
                }
                return retVal;
            }
        }

        public string? TunnelMailSubject { get; set; }

        public string? TunnelMailFromAddress { get; set; }

        public List<string>? TunnelMailRecipientList { get; set; }

        public bool ReceivedFromAddIn { get; set; }



        public string EboksReceiptCsvMailLink { get; set; }

        public bool ContainedEboksRecipentsForBatchDelivery { get; set; }

        public List<EboksMassDeliveryItemResult>? EboksMassDeliveryResult { get; set; }

        public NgDpDeliveryResult NgDpDeliveryResult { get; set; }

        public MitdkDeliveryResult MitdkDeliveryResult { get; set; }

        public int InboundTunnelmailRecipientCount { get; set; }
        public bool FromJunkFolder { get; set; }
        public bool AllRecipientsNotHandled { get; set; }
        public List<Guid> NgDpMessageUuids { get; set; }
        public bool InvalidInboundSigners { get; set; }

        /// <summary>
        /// The pattern yields 19 digits: a four-digit year, then two each for month, day, hour,
        /// minute and second, then five fraction digits. Without an EmailDate the subject is used
        /// instead.
        /// </summary>
        public string RetryId => EmailDate?.ToString("yyyyMMddHHmmssfffff") ?? Subject;

        public bool MultiPartOutboundMailClassTypeProcessed(MailClassType mailClassType)
        {
            // False both when no dictionary was assigned and when the type has no entry.
            return MultiPartOutboundMailClassTypes == null ? false : MultiPartOutboundMailClassTypes.ContainsKey(mailClassType);
        }

        public int? MultiPartOutboundMailClassTypeCount(MailClassType mailClassType)
        {
            // Null both when no dictionary was assigned and when the type has no entry. Otherwise
            // it returns the stored count.
            return MultiPartOutboundMailClassTypes == null || !MultiPartOutboundMailClassTypes.ContainsKey(mailClassType) ? null : MultiPartOutboundMailClassTypes[mailClassType];
        }

        /// <summary>
        /// Only a stored count of exactly 1 is replaced, by the number of mass-delivery results
        /// without an error. For example three results with one error give 2. With no mass results
        /// the 1 is kept. Any other count, or null, is returned unchanged.
        /// </summary>
        public int? GetDigitalPostMailSplitCount()
        {
            var count = MultiPartOutboundMailClassTypeCount(MailClassType.DigitalPost);
            if (count == 1)
            {
                return EboksMassDeliveryResult?.Where(e => e.ErrorMessage == null).Count() ?? count;
            }

            return count;
        }

        public string EboksMessageId { get; set; }

        /// <summary>
        /// A single EboksMessageId takes precedence. Otherwise it returns the ids of the error-free
        /// mass-delivery results, or null when neither exists.
        /// </summary>
        public List<string>? GetEboksMessageIds()
        {
            if (EboksMessageId != null)
            {
                return new List<string> { EboksMessageId };
            }
            return EboksMassDeliveryResult?.Where(r => r.ErrorMessage == null).Select(r => r.MessageId).ToList();
        }

        public string EboksMessageErrorId { get; set; }

        public int SmtpExternalRecipientCount { get; set; }
        public int SmtpInternalRecipientCount { get; set; }
        public int SmtpTunnelmailRecipientCountInOriginalMail { get; set; }
        public int SmtpDigitalRecipientCountInOriginalMail { get; set; }

        /// <summary>
        /// Mirrors GetEboksMessageIds for failures. A single error id wins; otherwise it returns
        /// ids of mass results that carry an ErrorMessage.
        /// </summary>
        public List<string>? GetEboksMessageErrorIds()
        {
            if (EboksMessageErrorId != null)
            {
                return new List<string> { EboksMessageErrorId };
            }
            return EboksMassDeliveryResult?.Where(r => r.ErrorMessage != null).Select(r => r.MessageId).ToList();
        }

        /// <summary>
        /// Checks signer certificates first, then encryption certificates, and returns true at the
        /// first one whose IsOces2Cert is true.
        /// </summary>
        public bool WasSingedOrEncryptedWithOces2Certificates()
        {
            if (mime.NumSignerCerts > 0)
            {
                for (int i = 0; i <= mime.NumSignerCerts - 1; i++)
                {
                    var cert = new Certificate(mime.GetSignerCert(i), null);
                    if (cert.IsOces2Cert())
                    {
                        return true;
                    }
                }
            }

            if (mime.NumEncryptCerts > 0)
            {
                for (int i = 0; i <= mime.NumEncryptCerts - 1; i++)
                {
                    var cert = new Certificate(mime.GetEncryptCert(i), null);
                    if (cert.IsOces2Cert())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike GetInboundForwardingMailAddress, this reads only In-Reply-To, always from email,
        /// and ignores References. The accepted domains are the mailbox's own domain plus the given
        /// internal domains.
        /// </summary>
        public string? GetInboundNdrForwardingMailAddress(MailBox mailbox, List<string> internalDomains, string messageIdEncryptionPassword)
        {
            var inReplyToHeader = email.GetHeaderField("In-Reply-To");
            var domainsToCheckAgainst = new List<string> { mailbox.GetDomainFromMailAddress() };
            domainsToCheckAgainst.AddRange(internalDomains);

            // This captures the text between "IXNEBEX#" and the next ">". For example "<IXNEBEX#abc@x>"
            // yields "abc@x".
            var findIxnebexRegex = new Regex("IXNEBEX#([^>]+)>", RegexOptions.IgnoreCase);

            var messageIdForAuthentication = new List<string>();

            if (!string.IsNullOrWhiteSpace(inReplyToHeader))
            {
                var matches = findIxnebexRegex.Matches(inReplyToHeader);
                foreach (Match match in matches)
                {
                    // Groups[1] holds the captured tag without the IXNEBEX# prefix and closing
                    // ">". Tags that fail to decrypt or validate come back null or blank and are
                    // skipped.
                    var forwardReverseMailAd = TryToDecryptMessageTag(match.Groups[1].Value, messageIdEncryptionPassword);
                    if (!string.IsNullOrWhiteSpace(forwardReverseMailAd))
                    {
                        messageIdForAuthentication.Add(forwardReverseMailAd);
                    }
                }
            }

            // The first tag that names this mailbox and points to an accepted domain decides the
            // result. Null means none matched.
            return FindForwardingMailAddress(mailbox, messageIdForAuthentication, domainsToCheckAgainst);
        }

        /// <summary>
        /// Reads In-Reply-To and References, from alternativeMime when one is given and from email
        /// otherwise. Accepted target domains are the mailbox domain plus internalDomains.
        /// </summary>
        public string? GetInboundForwardingMailAddress(MailBox mailbox, List<string> internalDomains, string messageIdEncryptionPassword, Mime alternativeMime = null)
        {
            var domainsToCheckAgainst = new List<string> { mailbox.GetDomainFromMailAddress() };
            domainsToCheckAgainst.AddRange(internalDomains);

            List<string> mailsToCheckFor = ExtractMessageIdTagsToCheck(messageIdEncryptionPassword, alternativeMime, true);

            return FindForwardingMailAddress(mailbox, mailsToCheckFor, domainsToCheckAgainst);
        }

        /// <summary>
        /// Finds an attachment whose trimmed name equals eBoksHeaderInfo.json case-insensitively,
        /// reads it as iso-8859-1, drops it from email and parses it as JSON. Failing to drop
        /// throws.
        /// </summary>
        private EboksHeaderInfo? GetAndRemoveEboksHeaderInfo(Email? email)
        {
            EboksHeaderInfo? retVal = null;

            if (email == null)
            {
                return null;
            }

            for (int i = 0; i < email.NumAttachments; i++)
            {
                string attachedFilename = email.GetAttachmentFilename(i);

                if ((attachedFilename ?? "").Trim().Equals("eBoksHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase))
                {
                    string attachmentData = email.GetAttachmentString(i, "iso-8859-1");

                    if (!email.DropSingleAttachment(i))
                    {
                        throw new Exception($"Unable to drop {attachedFilename} from mail: {email.LastErrorText}");
                    }

                    // Trimming U+FEFF removes byte-order-mark characters from both ends, so the
                    // JSON text starts at its first real character. Null attachment text becomes
                    // "".
                    retVal = JsonConvert.DeserializeObject<EboksHeaderInfo>(attachmentData?.Trim('\uFEFF') ?? "");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each tag has the form A#@#B. A tag is accepted when A, trimmed, equals the mailbox
        /// address case-insensitively and B's domain is in domainsToCheck; then trimmed B is
        /// returned. Tags are tried in list order and the first match wins.
        /// </summary>
        private static string? FindForwardingMailAddress(MailBox mailbox, List<string> messageIdMailTags, List<string> domainsToCheck)
        {
            foreach (string messageIdMailTag in messageIdMailTags)
            {
                if (messageIdMailTag.Contains("#@#"))
                {
                    // Empty parts are discarded, so a tag with more than one separator, such as
                    // A#@#B#@#C, gives three parts and is skipped.
                    var mailboxSplit = messageIdMailTag.Split(new[] { "#@#" }, StringSplitOptions.RemoveEmptyEntries);
                    if (mailboxSplit.Length == 2
                        && mailboxSplit[0].TrimMailAddress().Equals(mailbox.MailAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (domainsToCheck.Exists(d => mailboxSplit[1].TrimMailAddress().GetMailDomain().Equals(d, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            return mailboxSplit[1].TrimMailAddress();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// In-Reply-To tags come first. References tags follow in reverse order, so the last entry,
        /// normally the nearest ancestor, is tried before older ones. Because
        /// FindForwardingMailAddress takes the first match, this order decides which address wins.
        /// When alternativeMime is null, email must be set.
        /// </summary>
        private List<string> ExtractMessageIdTagsToCheck(string messageIdEncryptionPassword, Mime? alternativeMime, bool includeRefHeaders)
        {
            List<string> retVal = new List<string>();

            var inReplyToHeader = alternativeMime != null ? alternativeMime.GetHeaderField("In-Reply-To") : email.GetHeaderField("In-Reply-To");
            var referencesHeader = alternativeMime != null ? alternativeMime.GetHeaderField("References") : email.GetHeaderField("References");

            var findIxnebexRegex = new Regex("IXNEBEX#([^>]+)>", RegexOptions.IgnoreCase);

            if (!string.IsNullOrWhiteSpace(inReplyToHeader))
            {
                var matches = findIxnebexRegex.Matches(inReplyToHeader);
                foreach (Match match in matches)
                {
                    var addressTag = TryToDecryptMessageTag(match.Groups[1].Value, messageIdEncryptionPassword);
                    if(!string.IsNullOrWhiteSpace(addressTag))
                    {
                        retVal.Add(addressTag);
                    }
                }
            }

            if (includeRefHeaders && !string.IsNullOrWhiteSpace(referencesHeader))
            {
                var matches = findIxnebexRegex.Matches(referencesHeader);
                if (matches.Count > 0)
                {
                    // Walks from the last match down to index 0.
                    for (int i = matches.Count-1; i >= 0; i--)
                    {
                        var match = matches[i];

                        var addressTag = TryToDecryptMessageTag(match.Groups[1].Value, messageIdEncryptionPassword);
                        if (!string.IsNullOrWhiteSpace(addressTag))
                        {
                            retVal.Add(addressTag);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// With a blank password the captured tag is returned unchanged and unvalidated. Otherwise
        /// the tag must end up as two valid addresses joined by #@#. Anything else, including a
        /// decryption exception, is logged as a warning and gives null.
        /// </summary>
        public string? TryToDecryptMessageTag(string messageMailTag, string messageIdEncryptionPassword)
        {
            if (string.IsNullOrWhiteSpace(messageIdEncryptionPassword))
            {
                return messageMailTag;
            }

            try
            {
                // Removes the message-id host part. For example, a captured "XYZ@host" becomes
                // "XYZ" before the encryption check. Plain A#@#B tags contain the separator and
                // are left whole.
                if (messageMailTag.Contains("@") && !messageMailTag.Contains("#@#"))
                {
                    messageMailTag = messageMailTag.Substring(0, messageMailTag.IndexOf('@'));
                }

                if (messageMailTag.IsAesEncryptedWithIv() || messageMailTag.IsEncryptedBase64())
                {
                    messageMailTag = CryptoService.DecryptWithPassword(messageMailTag, messageIdEncryptionPassword, 128); //keep using 128 since 256 will generate longer header tags which cannot be read by mimecast
                }

                // A tag that was neither encrypted nor in A#@#B form splits into one part and is
                // rejected below.
                var mailboxSplit = messageMailTag.Split(new[] { "#@#" }, StringSplitOptions.RemoveEmptyEntries);
                if (mailboxSplit.Length == 2
                    && EmailValidation.IsValid(mailboxSplit[0].TrimMailAddress())
                    && EmailValidation.IsValid(mailboxSplit[1].TrimMailAddress()))
                {
                    return messageMailTag;
                }

                LocalSerilogLogger.Warning(CustomerAlias, $"MessageTag is not valid mail addresses (MessageTag is skipped): {messageMailTag}");
                return null;
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Warning(ex, CustomerAlias, $"Unable to decrypt MessageTag:{messageMailTag}");
                return null;
            }
        }

        /// <summary>
        /// Returns an empty list without mime. For each signer certificate it uses the trimmed
        /// Rfc822Name when valid, falls back to the trimmed SubjectE, and skips the certificate
        /// when neither is valid.
        /// </summary>
        public List<string> GetSigners()
        {
            List<string> retVal = new List<string>();
            if (mime == null)
            {
                return retVal;
            }
            if (mime.NumSignerCerts > 0)
            {
                for (int i = 0; i <= mime.NumSignerCerts - 1; i++)
                {
                    var cert = mime.GetSignerCert(i);
                    var mail = cert.Rfc822Name.TrimMailAddress();
                    if (mail.IsValid())
                    {
                        retVal.Add(mail);
                    }
                    else
                    {
                        mail = cert.SubjectE.TrimMailAddress();
                        if (mail.IsValid())
                        {
                            retVal.Add(mail);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// deliveryOk starts true and turns false on any of: invalid inbound signers, a signed mail
        /// whose IsValid is false, an expired certificate, an unverified signer signature, or a
        /// revoked certificate. With includeMailInfo false the header section is skipped, but both
        /// certificate sections are still written and still affect deliveryOk. Without mime it
        /// returns (true, "", false).
        /// </summary>
        public (bool deliveryOk, string message, bool userMessageInPn) GetUserMessage(CustomerDataAccessCache dataAccessCache, IRevocationChecker revocationChecker, bool includeMailInfo = true)
        {
            bool userMessageInPn = false;

            StringBuilder sb = new StringBuilder();
            bool retVal = true;

            if (mime == null)
            {
                return (retVal, sb.ToString(), userMessageInPn);
            }

            // True only for mail that is neither signed nor encrypted.
            userMessageInPn = !IsSigned && !IsEncrypted;

            if (includeMailInfo)
            {
                // The four flag combinations each choose exactly one headline message.
                if (IsEncrypted && IsSigned)
                {
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgEncryptedAndSigned));
                }
                else if (IsEncrypted)
                {
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgReceivedEncrypted));
                }
                else if (IsSigned)
                {
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgReceivedSigned));
                }
                else
                {
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgUnencryptedAndUnsigned));
                }

                // The time written is the moment the report is built, as a local long date.
                sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgTimeOfSignatureValidation) + ": " + Time.Now().ToLocalTime().ToLongDateString());

                // A wrong-signer warning replaces the signature-approved or invalid-signature
                // line, so at most one of those lines appears.
                if (InvalidInboundSigners)
                {
                    retVal = false;
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgWarningAboutWrongSigner));
                }
                else if (IsSigned)
                {
                    // Only clears deliveryOk; it never sets it back to true.
                    retVal &= IsValid;
                    sb.AppendLine(IsValid ? dataAccessCache.GetMessage(EnumTypes.MessageType.MsgSignatureApproved) : dataAccessCache.GetMessage(EnumTypes.MessageType.MsgWarningAboutInvalidSignature));
                }

                try
                {
                    // If the Date header does not parse, the catch writes the raw header text
                    // instead, so the report never fails on a bad date.
                    var got = DateTime.Parse(mime.GetHeaderField("Date"));
                    // In .NET custom formats "/" is replaced by the current culture's date
                    // separator, so the printed separator can differ between machines.
                    string timestamp = got.ToString("dd/MM yyyy HH:mm:ss");
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgEmailReceived) + ": " + timestamp);
                }
                catch
                {
                    sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgEmailReceived) + ": " + mime.GetHeaderField("Date"));
                }

                sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgSenderEmail) + ": " + mime.GetHeaderField("From"));
                sb.AppendLine();
                sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgMailSendToFollowingReceivers) + ": " + Environment.NewLine);
                sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgToEmailAddress) + ": " + mime.GetHeaderField("To"));
                var cc = mime.GetHeaderField("Cc");
                if (!string.IsNullOrEmpty(cc))
                {
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgToEmailCcAddress) + ": " + cc);
                }
            }

            // Each signer certificate gets serial number, address (Rfc822Name, else SubjectE),
            // subject fields, validity period, signature check, revocation and issuer fields.
            if (mime.NumSignerCerts > 0)
            {
                sb.AppendLine();
                sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgPrivateKeyCertificate) + ": ");
                for (int i = 0; i <= mime.NumSignerCerts - 1; i++)
                {
                    var signingCert = mime.GetSignerCert(i);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateSerialNumber) + ": " + signingCert.SerialNumber);
                    var mail = signingCert.Rfc822Name;
                    if (string.IsNullOrWhiteSpace(mail))
                    {
                        mail = signingCert.SubjectE;
                    }
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgEmailAddress) + ": " + mail);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedToCompanyInContries) + ": " + signingCert.SubjectC);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedTo) + ": " + signingCert.SubjectCN);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedToCompany) + ": " + signingCert.SubjectO);

                    if (signingCert.Expired)
                    {
                        retVal = false;
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateIsNotValidInPeriod) + ": " + signingCert.ValidFrom.ToString() + " " + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgTo) + ": " + signingCert.ValidTo.ToString());
                    }
                    else
                    {
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsValidDateWise));
                    }

                    // Only signer certificates get the alteration check. The encryption section
                    // below has no such line.
                    if (signingCert.SignatureVerified)
                    {
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgNoAlteration));
                    }
                    else
                    {
                        retVal = false;
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgAlterations));
                    }

                    var cert = new Certificate(signingCert, null);
                    if (cert.Revoked(false, false, revocationChecker))
                    {
                        retVal = false;
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateRevoked) + ": " + signingCert.IssuerCN);
                    }
                    else
                    {
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsNotRevokedAtChecktime));
                    }

                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByCa) + ": " + signingCert.IssuerC);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByUnit) + ": " + signingCert.IssuerCN);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByCompany) + ": " + signingCert.IssuerO);

                }
            }

            // Encryption certificates affect deliveryOk only through expiry and revocation.
            if (mime.NumEncryptCerts > 0)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(dataAccessCache.GetMessage(EnumTypes.MessageType.MsgPublicKeyCertValidated) + ": ");
                for (int i = 0; i <= mime.NumEncryptCerts - 1; i++)
                {
                    var encryptCert = mime.GetEncryptCert(i);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateSerialNumber) + ": " + encryptCert.SerialNumber);
                    var mail = encryptCert.Rfc822Name;
                    if (string.IsNullOrWhiteSpace(mail))
                    {
                        mail = encryptCert.SubjectE;
                    }
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgEmailAddress) + ": " + mail);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedToCompanyInContries) + ": " + encryptCert.SubjectC);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedTo) + ": " + encryptCert.SubjectCN);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIssuedToCompany) + ": " + encryptCert.SubjectO);

                    if (encryptCert.Expired)
                    {
                        retVal = false;
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateIsNotValidInPeriod) + ": " + encryptCert.ValidFrom.ToString() + " " + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgTo) + ": " + encryptCert.ValidTo.ToString());
                    }
                    else
                    {
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsValidDateWise));
                    }

                    var cert = new Certificate(encryptCert, null);
                    if (cert.Revoked(false, false, revocationChecker))
                    {
                        retVal = false;
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgCertificateRevoked) + ": " + encryptCert.IssuerCN);
                    }
                    else
                    {
                        sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsNotRevokedAtChecktime));
                    }

                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByCa) + ": " + encryptCert.IssuerC);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByUnit) + ": " + encryptCert.IssuerCN);
                    sb.AppendLine(TabSpaces + dataAccessCache.GetMessage(EnumTypes.MessageType.MsgIsIssuedByCompany) + ": " + encryptCert.IssuerO);

                }
            }

            return (retVal, sb.ToString(), userMessageInPn);
        }

        public List<string> GetMailAddresssFromEncryptionCertificates()
        {
            if(mime == null)
            {
                return new List<string>();
            }
            // Uses Rfc822Name only, untrimmed, with no SubjectE fallback as in GetSigners.
            // Certificates with an empty name are left out, and there is no list when mime is
            // null.
            return Enumerable.Range(0, mime.NumEncryptCerts).Select(i => mime.GetEncryptCert(i).Rfc822Name).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        /// <summary>
        /// Filled on the first successful MailSizeInMb call and never reset, including by methods
        /// that later rebuild mime.
        /// </summary>
        private double? mimeSizeInMbCached = null;

        public double MailSizeInMb()
        {
            if (mimeSizeInMbCached.HasValue)
            {
                return mimeSizeInMbCached.Value;
            }

            if (mime == null)
            {
                return 0;
            }

            // Divides by 1048576 (2^20), so 3145728 bytes give 3.0. A null mime returns 0 without
            // caching, so a later call can still compute the size.
            mimeSizeInMbCached = mime.GetMimeBytes().Length / 1048576.0;

            return mimeSizeInMbCached.Value;
        }

        /// <summary>
        /// Null when mime is missing, when Date is blank, or when Convert.ToDateTime cannot parse
        /// it under the current culture.
        /// </summary>
        public DateTime? GetReceivedDate()
        {
            if (mime == null) return null;

            var retVal = mime.GetHeaderField("Date");

            if (string.IsNullOrWhiteSpace(retVal))
                return null;

            try
            {
                return Convert.ToDateTime(retVal);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Normally gives the first entries after the headline. For example MailType Outbound adds
        /// "Outbound Mail", followed by a junk-folder note when FromJunkFolder is set.
        /// </summary>
        public void AddInitialMailFlowInfo()
        {
            AddToMailFlow(MailType.ToString() + " Mail");
            if (FromJunkFolder)
            {
                AddToMailFlow("Mail fetched from junk folder");
            }

        }

        public override string ToString()
        {
            // Every address passes through LogMailAddress before it is logged. The To addresses
            // are joined with ";", and EmailDate uses the same 19-digit pattern as RetryId.
            return string.Format("Mail - Id [{0}] From: [{1}], OrgFrom: [{2}], To: [{3}], Type:[{4}], Subject:[{5}], EmailDate:[{6}]", IxnebexMailId, LogMailAddress(FromAdd), LogMailAddress(OriginalFromAdd), ToAdd == null ? "" : ToAdd.Select(LogMailAddress).JoinToString(";"), MailType, email == null ? "" : email.Subject, EmailDate?.ToString("yyyyMMddHHmmssfffff"));
        }

        /// <summary>
        /// A Sender header is used only when its trimmed value is a valid address. Otherwise the
        /// trimmed From address is returned.
        /// </summary>
        public static string GetOriginalFromAddress(Mime mime)
        {
            string retVal = mime.GetHeaderField("Sender");
            if (!retVal.TrimMailAddress().IsValid())
            {
                return GetFromAddress(mime);
            }
            return retVal.TrimMailAddress();
        }

        public static string GetFromAddress(Mime mime)
        {
            return mime.GetHeaderField("From").TrimMailAddress();
        }

        /// <summary>
        /// Same Sender-then-From rule as the Mime overload, applied to an Email object.
        /// </summary>
        public static string GetOriginalFromAddress(Email email)
        {
            string retVal = email.GetHeaderField("Sender");
            if (!retVal.TrimMailAddress().IsValid())
            {
                return GetFromAddress(email);
            }
            return retVal.TrimMailAddress();
        }

        public static string GetFromAddress(Email email)
        {
            return email.GetHeaderField("From").TrimMailAddress();
        }

        public static string LogMailAddress(string address)
        {
            // Applies HideLast4ValuesInCpr so logged addresses go through the same masking as
            // other logged data.
            return address.HideLast4ValuesInCpr();
        }

        public static List<string> GetToAdd(Email email, Mail? mailBeingConstructed = null)
        {
            // Addresses are trimmed, deduplicated with ordinal, case-sensitive Distinct, then
            // grouped by validity. For example ["A", "A", "bad"] becomes [A, bad], returns [A],
            // and logs "Invalid To addresses ignored: bad". GroupBy keeps first-seen order within
            // each group.
            var list = Enumerable.Range(0, email.NumTo).Select(i => email.GetToAddr(i).TrimMailAddress()).Distinct().GroupBy(i => i.IsValid()).ToList();
            if (list.Exists(g => g.Key == false) && mailBeingConstructed != null)
            {
                mailBeingConstructed.AddToMailFlow($"Invalid To addresses ignored: {list.Where(g => g.Key == false).SelectMany(g => g).JoinToString(",")}");
            }
            return list.Where(g => g.Key == true).SelectMany(g => g).ToList();
        }

        public static List<string> GetCcAdd(Email email, Mail mailBeingConstructed = null)
        {
            // Same trim, distinct and validity split as GetToAdd, applied to Cc.
            var list = Enumerable.Range(0, email.NumCC).Select(i => email.GetCcAddr(i).TrimMailAddress()).Distinct().GroupBy(i => i.IsValid()).ToList();
            if (list.Exists(g => g.Key == false) && mailBeingConstructed != null)
            {
                mailBeingConstructed.AddToMailFlow($"Invalid Cc addresses ignored: {list.Where(g => g.Key == false).SelectMany(g => g).JoinToString(",")}");
            }
            return list.Where(g => g.Key == true).SelectMany(g => g).ToList();
        }

        public static List<string> GetBccAdd(Email email, Mail mailBeingConstructed = null)
        {
            // Same trim, distinct and validity split as GetToAdd, applied to Bcc.
            var list = Enumerable.Range(0, email.NumBcc).Select(i => email.GetBccAddr(i).TrimMailAddress()).Distinct().GroupBy(i => i.IsValid()).ToList();
            if (list.Exists(g => g.Key == false) && mailBeingConstructed != null)
            {
                mailBeingConstructed.AddToMailFlow($"Invalid Bcc addresses ignored: {list.Where(g => g.Key == false).SelectMany(g => g).JoinToString(",")}");
            }
            return list.Where(g => g.Key == true).SelectMany(g => g).ToList();
        }

        /// <summary>
        /// Reads the allowed-types header from mime, or from the saved internet headers when mime's
        /// copy is blank. Values are split on ";", trimmed, lowercased, deduplicated and parsed
        /// case-insensitively. For example "Tunnel; tls;;bogus" yields two types and one error log
        /// for "bogus".
        /// </summary>
        private void HandleLimitedOutboundTypesHeader(Mime mimeToUse, ExtraInternetMessageHeaders? extraInternetMessageHeaders)
        {
            // Used only in log text, not for parsing.
            var allowedTypesNames = "secure;tunnel;digitalpost;tls;ome;internal";

            // Header can be in mime and InternetMailHeaders since we remove all header that start with "x-calvevel" in it before email is wrapped into nettrack building message
            string allowedTypes = mimeToUse.GetHeaderField("x-calvevelallowedmailtypes");
            if (string.IsNullOrWhiteSpace(allowedTypes) && extraInternetMessageHeaders != null && extraInternetMessageHeaders.ContainsHeader("x-calvevelallowedmailtypes"))
            {
                allowedTypes = extraInternetMessageHeaders.GetInternetMessageHeader("x-calvevelallowedmailtypes");
            }

            if (!string.IsNullOrWhiteSpace(allowedTypes))
            {
                LocalSerilogLogger.Information(CustomerAlias, $"Outbound mail types are limited by the header x-calvevelallowedmailtypes to '{allowedTypes}'. Valid types are '{allowedTypesNames}'");
                // Created before any value is parsed, so a header whose values all fail still
                // marks the mail as limited, with nothing allowed.
                limitedOutboundMailTypes = new List<LimitedOutboundMailType>();

                var distinctTypes = allowedTypes.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim().ToLower()).Distinct().ToList();
                foreach (var distinctType in distinctTypes)
                {
                    if (!Enum.TryParse(distinctType, true, out LimitedOutboundMailType type))
                    {
                        LocalSerilogLogger.Error(CustomerAlias, $"The header x-calvevelallowedmailtypes has an invalid value ({distinctType}). Valid types are '{allowedTypesNames}' (this value is just ignored)");
                    }
                    else
                    {
                        limitedOutboundMailTypes.Add(type);
                    }
                }
            }
        }

        /// <summary>
        /// Despite the name, this removes nothing: the constructor strips the header afterwards. It
        /// returns false without mime, and otherwise true unless the reply-rule header equals
        /// NOREPLY case-insensitively.
        /// </summary>
        private bool CheckIfEboksReplyIsAllowedAndCleanUp(Mime? mime)
        {
            if (mime == null)
            {
                return false;
            }

            var noReplyHeaderValue = GetInternetMessageHeader("x-calveveltunnelmailreplyrule", true);

            //Default is true. We only disable it, if header with noreply is found.
            var retVal = string.IsNullOrWhiteSpace(noReplyHeaderValue) || !noReplyHeaderValue.Equals("NOREPLY", StringComparison.InvariantCultureIgnoreCase);

            if (!retVal)
            {
                LocalSerilogLogger.Information(CustomerAlias, $"Eboks Reply is not allowed as {"x-calveveltunnelmailreplyrule"} header was found int the mail");
            }

            return retVal;
        }

        /// <summary>
        /// Dispose sets email and mime object to null! So do not called after dispose
        /// </summary>
        public override void Dispose()
        {
            // Encryption certificates are cleared before each object is disposed. Both fields are
            // then nulled, so a second call finds nothing to dispose.
            if (mime != null)
            {
                mime.ClearEncryptCerts();
                mime.Dispose();
            }

            if (email != null)
            {
                email.ClearEncryptCerts();
                email.Dispose();
            }


            mime = null;
            email = null;

        }

        /// <summary>
        /// Turns the mail into an outbound mail to a single recipient. The To header is edited
        /// through Mime, and email is then rebuilt from mime so both forms agree. Cc and Bcc are
        /// untouched.
        /// </summary>
        public void UpdateToAutoreplyReceiver(string toAddress)
        {
            //This mail is now an autoreply mail for a tunnelmail
            MailType = MailType.Outbound;
            HasOutboundTunnelMailTag = true;
            ToAdd.Clear();
            ToAdd.Add(toAddress);
            Mime.RemoveHeaderField("To", true);
            Mime.AddHeaderField("To", toAddress);

            //Need to update the mailbeing constructed
            email = mime.ConvertToEmail();
        }

        /// <summary>
        /// A blank password leaves all three lists as they are. Otherwise every address is passed
        /// through DecryptMailAddress and each list is replaced by a new one.
        /// </summary>
        public void DecryptMailAddresses(string password, string customerAlias)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return;
            }

            ToAdd = ToAdd?.Select(m => DecryptMailAddress(m, password, customerAlias)).ToList();
            CcAdd = CcAdd?.Select(m => DecryptMailAddress(m, password, customerAlias)).ToList();
            BccAdd = BccAdd?.Select(m => DecryptMailAddress(m, password, customerAlias)).ToList();
        }

        private string DecryptMailAddress(string mailAddress, string password, string customerAlias)
        {
            var split = mailAddress.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2)
            {
                return mailAddress;
            }

            if (split[0].IsHexEncrypted())
            {
                try
                {
                    LocalSerilogLogger.Information(customerAlias, $"decrypting mail address");
                    return CryptoService.DecryptHexWithPassword(split[0], password, 256) + "@" + split[1];
                }
                catch (Exception ex)
                {
                    LocalSerilogLogger.Warning(ex, customerAlias, $"mail address does not seem to be an encrypted address: {mailAddress}. We will just use as is");
                }
            }

            return mailAddress;
        }


        /// <summary>
        /// Removes the address case-insensitively from the Email recipients, keeping display names
        /// (the address stands in when a name is null). It then filters ToAdd, CcAdd and BccAdd the
        /// same way and rebuilds mime from email, so the Email edits must happen first. Requires
        /// email to be set.
        /// </summary>
        public void RemoveSendAsMailAddress(string mailAddress)
        {
            var newTos = Enumerable.Range(0, email.NumTo).Select(index => new { displayName = email.GetToName(index), address = email.GetToAddr(index) }).Where(e => !e.address.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();
            var newCcs = Enumerable.Range(0, email.NumCC).Select(index => new { displayName = email.GetCcName(index), address = email.GetCcAddr(index) }).Where(e => !e.address.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();
            var newBccs = Enumerable.Range(0, email.NumBcc).Select(index => new { displayName = email.GetBccName(index), address = email.GetBccAddr(index) }).Where(e => !e.address.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();

            // A list is rewritten only when its count shrank, which leaves untouched recipient
            // headers exactly as they were.
            if (newTos.Count != email.NumTo)
            {
                email.ClearTo();
                foreach (var addr in newTos)
                {
                    email.AddTo(addr.displayName ?? addr.address, addr.address);
                }
            }
            if (newCcs.Count != email.NumCC)
            {
                email.ClearCC();
                foreach (var addr in newCcs)
                {
                    email.AddCC(addr.displayName ?? addr.address, addr.address);
                }
            }
            if (newBccs.Count != email.NumBcc)
            {
                email.ClearBcc();
                foreach (var addr in newBccs)
                {
                    email.AddBcc(addr.displayName ?? addr.address, addr.address);
                }
            }

            ToAdd = ToAdd.Where(a => !a.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();
            CcAdd = CcAdd.Where(a => !a.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();
            BccAdd = BccAdd.Where(a => !a.Equals(mailAddress, StringComparison.InvariantCultureIgnoreCase)).ToList();

            mime = email.ConvertToMime();
        }

        /// <summary>
        /// The HTML body is set on email and mime is rebuilt from it. Requires email.
        /// mimeSizeInMbCached keeps any earlier size.
        /// </summary>
        public void ChangeBody(string newHtmlBody)
        {
            email.SetHtmlBody(newHtmlBody);
            mime = email.ConvertToMime();
        }
    }
}

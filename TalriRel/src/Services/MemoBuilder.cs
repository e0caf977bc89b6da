/*
 * Turns an outbound mail into MeMo digital post messages, one per recipient, all sharing one
 * message body. Sender and recipients come from an attached MemoHeaderInfo.json or, if there is
 * none, from recipient addresses in a fixed form. The sender is checked against the customer's
 * organisations, contact points and secure mailboxes, and the body is built from the mail body and
 * its attachments. CreateMemo and CreateMemoThreadParts both use ExtractNgDPMessageHeaderInfo,
 * BuildMessageBody and the lazy CreateMessageHeader enumeration. That enumeration stores
 * receipt-link records as it goes and calls DoneSendingMessage only after the last recipient, so
 * callers must enumerate it to the end. ToXmlContent and MessageSizeInBytes serialize a finished
 * message to MeMo XML text.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Exceptions;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using DorneNia.Validation;
using BraraTor;
using Dk.Digst.Digital.Post.Memolib.Builder;
using Dk.Digst.Digital.Post.Memolib.Factory;
using Dk.Digst.Digital.Post.Memolib.Model;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ContactPoint = Dk.Digst.Digital.Post.Memolib.Model.ContactPoint;
using File = Dk.Digst.Digital.Post.Memolib.Model.File;

namespace TalriRel.Services
{
    [Service(typeof(IMemoBuilder))]
    public class MemoBuilder : IMemoBuilder
    {
        /// <summary>
        /// Per-customer source for system parameters, organisations with their contact points,
        /// secure mailboxes and customer-facing messages; nearly every step below reads from it
        /// using the mail's CustomerAlias.
        /// </summary>
        private readonly IDataAccessCache dataAccessCache;
        private readonly INgDpContentLogger contentLogger;
        /// <summary>
        /// Records where receipts for each sent message UUID must be delivered, and is told when
        /// all messages of one messageId have been handled.
        /// </summary>
        private readonly IMeMoReceiptLinkService meMoReceiptLinkService;

        public MemoBuilder(IDataAccessCache dataAccessCache, INgDpContentLogger contentLogger, IMeMoReceiptLinkService meMoReceiptLinkService)
        {
            this.dataAccessCache = dataAccessCache;
            this.contentLogger = contentLogger;
            this.meMoReceiptLinkService = meMoReceiptLinkService;
        }

        /// <summary>
        /// Serializes the message with the MeMo writer, reads the stream back as text and returns
        /// the length of that text encoded as UTF-8.
        /// </summary>
        public int MessageSizeInBytes(Message message)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var writer = MeMoWriterFactory.CreateWriter(ms);
                writer.Write(message);

                // The writer leaves the stream positioned at its end; without rewinding, the
                // reader would return an empty string and the size would be 0.
                ms.Position = 0;
                StreamReader reader = new StreamReader(ms);
                string text = reader.ReadToEnd();

                return Encoding.UTF8.GetBytes(text).Length;
            }
        }

        /// <summary>
        /// Uses the same serialization as MessageSizeInBytes, but logs the XML under a key that
        /// contains the message UUID before returning the text.
        /// </summary>
        public string ToXmlContent(Message message, string customerAlias)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var writer = MeMoWriterFactory.CreateWriter(ms);
                writer.Write(message);

                // Rewinds for the same reason as in MessageSizeInBytes; without it the logged and
                // returned XML would be empty.
                ms.Position = 0;
                StreamReader reader = new StreamReader(ms);
                string text = reader.ReadToEnd();

                contentLogger.LogContent($"IxnebexToNgDp-MeMoToSend.{message.MessageHeader.messageUUID}", text, customerAlias, "xml");

                return text;
            }
        }

        /// <summary>
        /// Lazily yields one message per recipient, each followed by its notification message when
        /// one is built. For two recipients with notifications the order is memo 1, notification 1,
        /// memo 2, notification 2.
        /// </summary>
        public IEnumerable<Message> CreateMemo(IOutboundMail mail)
        {
            // Holds the first built message; its body is reused for every later recipient, so
            // attachments are read, converted and encoded only once.
            Message memo = null;
            var memoHeaderInfo = this.ExtractNgDPMessageHeaderInfo(mail);
            // Each tuple comes from ProcessMemoHeaderInfo, which stores receipt links before
            // yielding and calls DoneSendingMessage only after the last tuple, so stopping the
            // enumeration early skips that final call.
            foreach ((MessageHeader header, Message notification) in this.CreateMessageHeader(mail, memoHeaderInfo))
            {
                if (memo == null)
                {
                    // The body is built after the first header has been produced, so an invalid
                    // sender or secure mailbox throws before any HTML-to-PDF conversion runs.
                    memo = MessageBuilder
                        .NewBuilder()
                        .MessageHeader(header)
                        .MessageBody(this.BuildMessageBody(mail, memoHeaderInfo))
                        .Build();

                    yield return memo;
                }
                else
                {
                    // Later recipients get a new Message that takes its own header and copies the
                    // first message's body and version fields, instead of building a new body.
                    var duplicateMemo = new Message();
                    duplicateMemo.MessageHeader = header;
                    duplicateMemo.MessageBody = memo.MessageBody;
                    duplicateMemo.memoSchVersion = memo.memoSchVersion;
                    duplicateMemo.memoVersion = memo.memoVersion;
                    yield return duplicateMemo;
                }
                // A notification is only present when the recipient entry had non-blank
                // notification text; see BuildNemSmsMessage.
                if (notification != null)
                {
                    yield return notification;
                }
            }
        }

        /// <summary>
        /// Builds the body once and collects all headers with their notifications. ToList
        /// enumerates ProcessMemoHeaderInfo to its end, so every receipt link and
        /// DoneSendingMessage are handled before the items are split by the customer's
        /// NgDpMaxMassDeliveryThreads setting.
        /// </summary>
        public List<MassDeliveryData> CreateMemoThreadParts(IOutboundMail mail)
        {
            var memoHeaderInfo = this.ExtractNgDPMessageHeaderInfo(mail);
            var massDeliveryData = new MassDeliveryData()
            {
                MassDeliveryItems = new List<MassDeliveryItem>(),
                MessageBody = this.BuildMessageBody(mail, memoHeaderInfo),
            };
            massDeliveryData.MassDeliveryItems = this
                .CreateMessageHeader(mail, memoHeaderInfo)
                .Select(han => new MassDeliveryItem { MessageHeader = han.header, Notification = han.notification })
                .ToList();
            // The split count comes from a per-customer parameter; how the items are spread over
            // the parts is decided by SplitToTreads.
            return massDeliveryData.SplitToTreads(
                this.dataAccessCache.GetSystemParameterAsInt(SystemParameterType.NgDpMaxMassDeliveryThreads, mail.CustomerAlias));
        }

        /// <summary>
        /// Passes the tuples from ProcessMemoHeaderInfo through one at a time, so their side
        /// effects still happen only as the caller enumerates.
        /// </summary>
        private IEnumerable<(MessageHeader header, Message notification)> CreateMessageHeader(IOutboundMail mail, NgDpMessageHeaderInfo headerInfo)
        {
            foreach ((MessageHeader header, Message notification) in this.ProcessMemoHeaderInfo(mail, headerInfo))
            {
                yield return (header, notification);
            }
        }

        /// <summary>
        /// Gets the header template either from an attachment or from the recipient addresses, then
        /// applies the organisation's forced sender label if it has one.
        /// </summary>
        private NgDpMessageHeaderInfo ExtractNgDPMessageHeaderInfo(IOutboundMail mail)
        {
            NgDpMessageHeaderInfo memoHeaderInfo = null;
            for (int i = 0; i < mail.Email.NumAttachments; i++)
            {
                // The filename is compared without regard to case. The first matching attachment
                // that parses is used; a match that parses to null throws rather than falling back
                // to the recipient addresses.
                if (mail.Email.GetAttachmentFilename(i).Equals("MemoHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase))
                {
                    memoHeaderInfo = this.ParseMemoHeader(mail.Email.GetAttachmentData(i));
                    if (memoHeaderInfo != null) break;
                    throw new Exception("It was not possible to Parse MemoHeaderInfo.json");
                }
            }

            // Without a usable header attachment, the sender and recipients are parsed from the
            // mail's addresses, which throws if none of them fit the expected form.
            memoHeaderInfo = memoHeaderInfo ?? CreateMessageHeaderInfoFromRecipients(mail);

            // The organisation is matched by CVR equal to the header's senderID. A non-blank
            // ForcedLabelAsSender then replaces the sender label whichever way the header was
            // obtained.
            NgDpOrganisation Org = this.dataAccessCache.GetNgDpOrganisations(mail.CustomerAlias)
                .FirstOrDefault(o => o.Cvr == memoHeaderInfo.MessageHeader.Sender.senderID);

            if (Org != null && !string.IsNullOrWhiteSpace(Org.ForcedLabelAsSender))
            {
                memoHeaderInfo.MessageHeader.Sender.label = Org.ForcedLabelAsSender;
                // The contact point label is only replaced when the header has a sender contact
                // point.
                if (memoHeaderInfo.MessageHeader.Sender.ContactPoint != null)
                    memoHeaderInfo.MessageHeader.Sender.ContactPoint.label = Org.ForcedLabelAsSender;
            }

            return memoHeaderInfo;
        }

        /// <summary>
        /// Builds the header template from addresses under the domain "NgDP." plus the
        /// DigitalPostLinkDomain parameter. Only addresses ending in "@" or "." followed by that
        /// domain are parsed; all others are ignored.
        /// </summary>
        public NgDpMessageHeaderInfo CreateMessageHeaderInfoFromRecipients(IOutboundMail mail)
        {
            string ngdpDomain = "NgDP." + dataAccessCache.GetSystemParameter(SystemParameterType.DigitalPostLinkDomain, mail.CustomerAlias);
            var ngdpMessageRecipients = mail.AllAdd.Where(a => a.Trim().EndsWith($"@{ngdpDomain}", StringComparison.InvariantCultureIgnoreCase) || a.Trim().EndsWith($".{ngdpDomain}", StringComparison.InvariantCultureIgnoreCase)).ToList();

            var messageHeader = new NgDpMessageHeaderInfo();
            messageHeader.Recipients = new List<NgDpRecipient>();

            var organizationsAndContactPoints = this.dataAccessCache.GetNgDpOrganisations(mail.CustomerAlias);

            string senderContactPoint = null;
            bool? reply = null;

            // Worked example: local part "12345678.sales-reply" and domain part "sales.NgDP." plus
            // the parameter. The id is "12345678", eight digits, so CVR; the contact point is
            // "sales"; reply is true; the sender contact point is "sales".
            foreach (string ngdpMessageRecipient in ngdpMessageRecipients)
            {
                //We expect the message recipient to beformatted as [<cpr|cvr>[.<recipientContactPoint>](-reply)?@<senderContactPoint>.NgDP.XXXXXXXX.YYY
                string recipientContactPoint = null;
                // Exactly one "@" is required; empty pieces are dropped, so an address ending in
                // "@" also fails here.
                var recipientNameAndSendercp = ngdpMessageRecipient.Split(new[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                if (recipientNameAndSendercp.Length != 2) throw new Exception("NgDPRecipeintParsingError: Unable to parse NgDP recipient: " + ngdpMessageRecipient.HideLast4ValuesInCpr());
                // The local part is split on "." into the id and an optional recipient contact
                // point; three or more pieces throw.
                var recipientCpCvrAndRecipientCp = recipientNameAndSendercp[0].Trim().Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                if (recipientCpCvrAndRecipientCp.Length != 1 && recipientCpCvrAndRecipientCp.Length != 2) throw new Exception("NgDPRecipeintParsingError: Unable to parse NgDP recipient: " + ngdpMessageRecipient.HideLast4ValuesInCpr());
                string recipientCpCvr = recipientCpCvrAndRecipientCp[0].Trim();

                string replyStr = "-reply";
                // The -reply flag (after the id or after the contact point) must be the same on every
                // recipient. The first recipient sets it, and any recipient that differs throws.
                if (recipientNameAndSendercp[0].ToLower().Contains(replyStr) && reply == false)
                    throw new Exception("If -reply is part of the mailaddress it must be part of all the recipients");
                if (!recipientNameAndSendercp[0].ToLower().Contains(replyStr) && reply == true)
                    throw new Exception("If -reply is part of the mailaddress it must be part of all the recipients");

                // Set after both checks above, so the first recipient fixes the flag and the first
                // later recipient that differs throws.
                reply = recipientNameAndSendercp[0].ToLower().Contains(replyStr);

                // Removes the flag from the id, so "12345678-reply" becomes "12345678" before the
                // digit check.
                recipientCpCvr = recipientCpCvr.Replace(replyStr, "").Trim();

                // The id must be digits only and either 8 long (treated as CVR) or 10 long
                // (treated as CPR); any other length throws.
                if (!Regex.IsMatch(recipientCpCvr, @"^\d+$") || recipientCpCvr.Length != 8 && recipientCpCvr.Length != 10)
                    throw new Exception("NgDPRecipeintParsingError: Unable to parse NgDP recipient as a Cpr or Cvr number: " + ngdpMessageRecipient.HideLast4ValuesInCpr());
                // The contact point is the second piece without "-reply". When it equals the id,
                // for example "12345678.12345678", it is treated as no contact point, meaning the
                // organisation itself.
                recipientContactPoint = recipientCpCvrAndRecipientCp.Length == 2 && recipientCpCvrAndRecipientCp[1].Replace(replyStr, "").Trim() != recipientCpCvr ? recipientCpCvrAndRecipientCp[1].Replace(replyStr, "").Trim() : null;
                // A 10-digit id (CPR) cannot be combined with a recipient contact point.
                if (recipientCpCvr.Length == 10 && recipientContactPoint != null)
                    throw new Exception("NgDPRecipeintParsingError: recipient Cpr can not have recipient contact point: " + ngdpMessageRecipient.HideLast4ValuesInCpr());

                var senderCompanyContactPoint = recipientNameAndSendercp[1].Trim();
                // Group 1 holds the characters before the domain, for example "sales" from
                // "sales.NgDP." plus the parameter; matching ignores case.
                var memoSenderRegex = new Regex(@"([^.]+)." + ngdpDomain, RegexOptions.IgnoreCase);
                var memoSenderMatch = memoSenderRegex.Match(senderCompanyContactPoint);
                if (!memoSenderMatch.Success) throw new Exception("NgDPRecipeintParsingError: Unable to parse NgDP recipient domain as @senderContactPoint." + ngdpDomain + ": " + ngdpMessageRecipient.HideLast4ValuesInCpr());
                // Every recipient must name the same sender contact point, compared without case;
                // the first recipient sets it.
                if (senderContactPoint != null && !senderContactPoint.Equals(memoSenderMatch.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
                    throw new Exception("NgDPRecipeintParsingError: All NgDP recipients must have the same domain @senderContactPoint." + ngdpDomain);
                senderContactPoint = memoSenderMatch.Groups[1].Value;

                // Each recipient gets its own GUID, which later becomes that recipient's
                // messageUUID and the key for its receipt link.
                messageHeader.Recipients.Add(new NgDpRecipient
                {
                    MessageUuid = Guid.NewGuid().ToString("D"),
                    Recipient = new Recipient
                    {
                        idType = recipientCpCvr.Length == 10 ? "CPR" : "CVR",
                        recipientID = recipientCpCvr,
                        ContactPoint = recipientContactPoint == null ? null : new ContactPoint
                        {
                            contactPointID = recipientContactPoint
                        }
                    }
                });

            }

            // Only null when no address matched the domain filter; this check also ensures that
            // reply has a value where reply.Value is read below.
            if (senderContactPoint == null) throw new Exception("NgDPRecipientParsingError: no senderContactPoint identified from recipients");
            (var org, var cp) = organizationsAndContactPoints
                .SelectMany(o => o.ContactPoints.Select(c => (o, c)))
                .FirstOrDefault(c => senderContactPoint.Equals(c.c.ContactPointId, StringComparison.InvariantCultureIgnoreCase));

            // The sender contact point is searched across all organisations' contact points, and
            // the first case-insensitive match wins. It must be active in IXNEBEX and its secure
            // mailbox address must equal the mail's From address.
            if (cp == null) throw new Exception("NgDPRecipeintParsingError: unable to identify the sender contact point");
            if (!cp.ActiveInIxnebex) throw new Exception("NgDPRecipeintParsingError: the sender contact point specified is not active in the IXNEBEX");
            if (!cp.SecureMailBoxMailAddress.Equals(mail.FromAdd, StringComparison.InvariantCultureIgnoreCase)) throw new Exception("NgDPRecipeintParsingError: the sender contact point specified is not linked to the from address of the mail");

            // messageUUID is a placeholder that ProcessMemoHeaderInfo replaces for each recipient.
            // The sender contact point is left out when its id equals the organisation's CVR,
            // matching the check in ProcessMemoHeaderInfo that treats a contact point with the CVR
            // as its id as the organisation's own.
            messageHeader.MessageHeader = new Dk.Digst.Digital.Post.Memolib.Model.MessageHeader
            {
                messageType = memoMessageType.DIGITALPOST,
                messageUUID = "#MESSAGEUUID#",
                Sender = new Sender
                {
                    idType = "CVR",
                    senderID = org.Cvr,
                    ContactPoint = cp.ContactPointId == org.Cvr ? null : new ContactPoint
                    {
                        contactPointID = cp.ContactPointId
                    },
                    label = cp.Name
                },
                reply = reply.Value
            };

            return messageHeader;
        }

        /// <summary>
        /// Lazily turns the template into one header per recipient, all sharing one messageId. For
        /// each recipient it stores receipt links, builds an optional notification and yields both;
        /// after the last recipient it reports the messageId as done.
        /// </summary>
        private IEnumerable<(MessageHeader, Message)> ProcessMemoHeaderInfo(IOutboundMail mail, NgDpMessageHeaderInfo messageHeaderInfo)
        {
            var messageId = Guid.NewGuid().ToString("D");

            // The secure mailbox is found by the From address, compared without case; without one
            // the mail cannot be sent at all.
            DorneNia.Types.MailBox securemailbox = dataAccessCache.GetSecureMailBoxes(true, mail.CustomerAlias).FirstOrDefault(s => s.MailAddress.Equals(mail.FromAdd, StringComparison.InvariantCultureIgnoreCase));
            // Read once per mail; when true, each stored recipient id has its last four CPR digits
            // hidden.
            var anonymizeRecipientIdInLinkData = dataAccessCache.GetSystemParameterAsBool(SystemParameterType.EboksNgdpAndMitdkAnonymizeRecipientsInReceipt, mail.CustomerAlias);

            if (securemailbox == null)
                throw new Exception("Unable to link the mail to a secure mailbox");

            // Validation below requires the sender organisation to exist. With a contact point in
            // the header, one of its contact points must match that id, be active and belong to
            // the From mailbox. Without one, the same must hold for the contact point whose id is
            // the organisation's CVR.
            var sender = dataAccessCache.GetNgDpOrganisation(messageHeaderInfo.MessageHeader.Sender.senderID, mail.CustomerAlias);

            // Sender checks: the organisation must exist. If a contact point is given, it must be
            // active, tied to the From mailbox and match the header. Without a contact point, the
            // organisation's own contact point (its CVR) must be active and tied to the From mailbox.
            if (sender == null
                || (messageHeaderInfo.MessageHeader.Sender.ContactPoint != null
                    && (sender.ContactPoints == null || !sender.ContactPoints.Any(c => c.ActiveInIxnebex && c.SecureMailBoxMailAddress.Equals(securemailbox.MailAddress, StringComparison.InvariantCultureIgnoreCase) && c.ContactPointId.Equals(messageHeaderInfo.MessageHeader.Sender.ContactPoint.contactPointID, StringComparison.InvariantCultureIgnoreCase))))
                || (messageHeaderInfo.MessageHeader.Sender.ContactPoint == null
                    && (sender.ContactPoints == null || !sender.ContactPoints.Any(c => c.ActiveInIxnebex && c.SecureMailBoxMailAddress.Equals(securemailbox.MailAddress, StringComparison.InvariantCultureIgnoreCase) && c.ContactPointId.Equals(sender.Cvr, StringComparison.InvariantCultureIgnoreCase)))))
                //don't allow if client registers the contactpoint sikker mail and doesn't use contactpoint in memo message
                throw new Exception("Invalid Sender in messageHeader, does not comply with selected sender secure mailbox");

            // A single timestamp is shared by every link record of this mail.
            DateTime created = Time.Now();
            foreach (var recipient in messageHeaderInfo.Recipients)
            {
                // A JSON round trip gives each recipient its own copy of the template header, so
                // setting Recipient, messageUUID and reply data does not change the headers of
                // other recipients.
                Dk.Digst.Digital.Post.Memolib.Model.MessageHeader senderHeader = JsonConvert.DeserializeObject<Dk.Digst.Digital.Post.Memolib.Model.MessageHeader>(JsonConvert.SerializeObject(messageHeaderInfo.MessageHeader));
                senderHeader.Recipient = recipient.Recipient;
                senderHeader.messageID = messageId;

                if (senderHeader.Sender == null) throw new Exception("Invalid Sender in messageHeader");

                // Reply data that points at the template's messageUUID, read before it is replaced
                // below, is moved to this recipient's UUID.
                var replyData = senderHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == senderHeader.messageUUID);
                if (replyData != null) replyData.messageUUID = recipient.MessageUuid;

                string originalMailAddress = securemailbox.MailAddress;
                // When reply data has a senderID and a DPGLINKID entry whose value is a valid
                // e-mail address, that address receives the receipts instead of the secure
                // mailbox, and the value in the header is replaced by its encrypted form. Any
                // other value is left unchanged.
                if (replyData?.senderID != null && replyData.AdditionalReplyData != null && replyData.AdditionalReplyData.Any(r => r.label == "DPGLINKID"))
                {
                    var ixnebexLinkData = replyData.AdditionalReplyData.First(r => r.label == "DPGLINKID");

                    if (EmailValidation.IsValid(ixnebexLinkData.value))
                    {
                        originalMailAddress = ixnebexLinkData.value;
                        ixnebexLinkData.value = EncryptCaseId(ixnebexLinkData.value, mail.CustomerAlias);
                    }
                }

                // The MeMo label is the mail subject, for every recipient.
                senderHeader.label = mail.Subject;
                senderHeader.messageUUID = recipient.MessageUuid;

                // Stores the receipt address under this memo's messageUUID, which now holds the
                // recipient's GUID.
                this.meMoReceiptLinkService.StoreReceiptReceivingAddress(
                    new MessageLinkInfo 
                    { 
                        MessageId = messageId, 
                        MailAddress = originalMailAddress, 
                        Subject = mail.Subject, 
                        Cvr = senderHeader.Sender.senderID, 
                        ContactPointId = senderHeader.Sender.ContactPoint?.contactPointID, 
                        Created = created
                    }, 
                anonymizeRecipientIdInLinkData 
                    ? senderHeader.Recipient.recipientID.HideLast4ValuesInCpr() 
                    : senderHeader.Recipient.recipientID, 
                senderHeader.messageUUID, 
                mail.CustomerAlias);

                // Returns null when the recipient has no notification text, in which case only the
                // memo's link is stored.
                Message nemSmsMemo = BuildNemSmsMessage(senderHeader, messageId, recipient.Notification);

                if (nemSmsMemo != null)
                {
                    // A second link under the notification's own UUID, so receipts for the
                    // notification go to the same address as receipts for the memo.
                    this.meMoReceiptLinkService.StoreReceiptReceivingAddress(
                        new MessageLinkInfo
                        {
                            MessageId = messageId,
                            MailAddress = originalMailAddress,
                            Subject = mail.Subject,
                            Cvr = senderHeader.Sender.senderID,
                            ContactPointId = senderHeader.Sender.ContactPoint?.contactPointID,
                            Created = created
                        },
                        anonymizeRecipientIdInLinkData
                            ? senderHeader.Recipient.recipientID.HideLast4ValuesInCpr()
                            : senderHeader.Recipient.recipientID,
                        nemSmsMemo.MessageHeader.messageUUID,
                        mail.CustomerAlias);

                }

                yield return (senderHeader, nemSmsMemo);
            }

            // Reached only when the caller enumerates past the last recipient; it is not called
            // when no tuple is consumed to the end or when an exception is thrown earlier.
            this.meMoReceiptLinkService.DoneSendingMessage(messageId, mail.CustomerAlias);
        }

        /// <summary>
        /// Builds a NEMSMS message for one memo. It gets a new UUID, the same messageID, and the
        /// memo header's Sender and Recipient objects.
        /// </summary>
        private Message BuildNemSmsMessage(MessageHeader memoToNotifyAbout, string messageId, string notification)
        {
            if (string.IsNullOrWhiteSpace(notification))
                return null;

            return MessageBuilder
                .NewBuilder()
                .MessageHeader(new Dk.Digst.Digital.Post.Memolib.Model.MessageHeader
                {
                    messageType = memoMessageType.NEMSMS,
                    messageUUID = Guid.NewGuid().ToString("D"),
                    messageID = messageId,
                    label = "Besked",
                    notification = notification,
                    postType = "VIRKSOMHEDSPOST",
                    Sender = memoToNotifyAbout.Sender,
                    Recipient = memoToNotifyAbout.Recipient
                })
                .Build();
        }

        /// <summary>
        /// The main document and the attachment lists all come from ExtractAttachedDocuments, which
        /// can throw on unsupported extensions or too many attachments before any builder runs.
        /// </summary>
        private MessageBody BuildMessageBody(IOutboundMail mail, NgDpMessageHeaderInfo messageHeaderInfo)
        {
            (File mailHtmlBody, List<AdditionalDocument> additionalDocuments, List<TechnicalDocument> technicalDocuments) = this.ExtractAttachedDocuments(mail, messageHeaderInfo);

            // Converting UtcNow to local time gives the local current time used as the body's
            // creation time.
            var memoMessage = MessageBodyBuilder.NewBuilder()
                .CreatedDateTime(DateTime.UtcNow.ToLocalTime())
                .MainDocument(this.BuildMainDocumentation(mailHtmlBody));

            foreach (var additionalDocument in additionalDocuments)
            {
                memoMessage.AddAdditionalDocument(additionalDocument);
            }

            foreach (var technicalDocument in technicalDocuments)
            {
                memoMessage.AddTechnicalDocument(technicalDocument);
            }

            return memoMessage.Build();
        }

        /// <summary>
        /// The "N" format gives 32 hexadecimal digits without hyphens as the document id.
        /// </summary>
        private MainDocument BuildMainDocumentation(File mainFile)
        {
            string docID = Guid.NewGuid().ToString("N");
            return MainDocumentBuilder.NewBuilder()
                .DocumentID(docID)
                .AddFile(mainFile)
                .Build();
        }

        /// <summary>
        /// Starts from the mail body as the main document: HTML is converted to PDF, and otherwise
        /// the plain text is used. An attachment can then replace it, and the remaining attachments
        /// are sorted into additional and technical documents.
        /// </summary>
        private (File file, List<AdditionalDocument> additionalDocuments, List<TechnicalDocument> technicalDocuments) ExtractAttachedDocuments(IOutboundMail mail, NgDpMessageHeaderInfo messageHeaderInfo)
        {
            string mainDocEncoding;
            string mainDocFile;
            string mainDocContentBase64;

            //hvis vi har en bodytekst så laver vi den om til PDF og bruger det som hoveddokument.
            // laver ikke ændringer i dokumenterne vedhæftet. Disse tilføjes som andre dokumenter.
            if (mail.Email.HasHtmlBody())
            {
                // Encoding and file name are set first; a matching attachment in the loop below
                // can overwrite all three main-document values.
                mainDocEncoding = GetEncodingFromExtension("pdf", mail.CustomerAlias);
                mainDocFile = $"hoveddokument.pdf";
                var htmlBody = new Chilkat.StringBuilder();
                // A failed read of the HTML body throws with the customer message
                // MsgInvalidHtmlMailBody and the library's last error text.
                if (!mail.Email.GetHtmlBodySb(true, htmlBody))
                    throw new IxnebexSystemExceptionWithMailDeletion("Invalid mail html mailBody: " + htmlBody.LastErrorText, dataAccessCache.GetMessage(MessageType.MsgInvalidHtmlMailBody, mail.CustomerAlias));

                var htmlBodyAsString = htmlBody.GetAsString();

                mainDocContentBase64 = Convert.ToBase64String(ConvertMailHtmlBodyToPdf(htmlBodyAsString, mail));

            }
            else
            {
                // The plain text body is encoded as UTF-8 bytes before Base64.
                mainDocEncoding = GetEncodingFromExtension("txt", mail.CustomerAlias);
                mainDocFile = $"hoveddokument.txt";
                mainDocContentBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(mail.Email.GetPlainTextBody()));
            }

            //grunden til at vi beder om de nævnte dokumenter som ikke skal vedhæftes mainDocument, er at det så respekterer 
            //forskellige værdier for encodingformat udfra, hvilken fil der der er tale om.
            //alle de øvrige dokumenter bliver vedhæftet som enten additional eller technical dokumenter alt efter hvad der er 
            //tilknyttet dem.

            var additionalDocuments = new List<AdditionalDocument>();
            var technicalDocuments = new List<TechnicalDocument>();

            // Attachments are checked in order and each one takes the first branch that fits. If
            // several attachments match the main document, the last one wins.
            for (int i = 0; i < mail.Email.NumAttachments; i++)
            {
                string attachedFileName = mail.Email.GetAttachmentFilename(i);
                string attachedFileExtension = attachedFileName.GetFileExtension();

                //match main document 
                if (!string.IsNullOrWhiteSpace(messageHeaderInfo.MainDocumentFile) && messageHeaderInfo.MainDocumentFile.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase) && attachedFileName.Equals(messageHeaderInfo.MainDocumentFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The named attachment replaces the body-derived main document and keeps its
                    // own file name. A MainDocumentFile that does not end in ".pdf" never matches
                    // here, so that attachment is handled by the branches below.
                    mainDocContentBase64 = Convert.ToBase64String(mail.Email.GetAttachmentData(i));
                    mainDocEncoding = GetEncodingFromExtension("pdf", mail.CustomerAlias);
                    mainDocFile = attachedFileName;
                }
                //also match main document if not MemoHeaderInfo.json MainDocumentFile is empty and a file is named 'body.pdf'
                else if (string.IsNullOrWhiteSpace(messageHeaderInfo.MainDocumentFile) && attachedFileName.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only used when MainDocumentFile is blank; the attachment is renamed to the
                    // standard main document name. With a MainDocumentFile set, a body.pdf
                    // attachment becomes an additional document.
                    mainDocContentBase64 = Convert.ToBase64String(mail.Email.GetAttachmentData(i));
                    mainDocEncoding = GetEncodingFromExtension("pdf", mail.CustomerAlias);
                    mainDocFile = $"hoveddokument.pdf";
                }
                else if (!attachedFileName.Equals("MemoHeader.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MemoHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MitdkMemoHeader.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MitdkMemoHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase)
                    && attachedFileExtension.ToLowerInvariant() != "json")
                {
                    // Every attachment that is not JSON and not one of the four header file names
                    // becomes an additional document; an extension without a mapping throws in
                    // GetEncodingFromExtension.
                    additionalDocuments.Add(
                        AdditionalDocumentBuilder.NewBuilder()
                        .AddFile(
                            FileBuilder.NewBuilder()
                                .Language("da")
                                .EncodingFormat(GetEncodingFromExtension(attachedFileExtension, mail.CustomerAlias))
                                .Filename(attachedFileName)
                                .Content(
                                    FileContentBuilder.NewBuilder()
                                        .Base64Content(Convert.ToBase64String(mail.Email.GetAttachmentData(i)))
                                        .Build()
                                )
                                .Build()
                        )
                        .Build()
                    );
                }
                else if (!attachedFileName.Equals("MemoHeader.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MemoHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MitdkMemoHeader.json", StringComparison.InvariantCultureIgnoreCase)
                    && !attachedFileName.Equals("MitdkMemoHeaderInfo.json", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only JSON attachments with other names reach this branch and become
                    // technical documents. The four header file names fall through every branch
                    // and are not sent.
                    technicalDocuments.Add(
                        TechnicalDocumentBuilder.NewBuilder()
                        .AddFile(
                            FileBuilder.NewBuilder()
                                .Language("da")
                                .EncodingFormat(GetEncodingFromExtension(attachedFileExtension, mail.CustomerAlias))
                                .Filename(attachedFileName)
                                .Content(
                                    FileContentBuilder.NewBuilder()
                                        .Base64Content(Convert.ToBase64String(mail.Email.GetAttachmentData(i)))
                                        .Build()
                                )
                                .Build()
                        )
                        .Build()
                    );
                }
            }

            // Built after the loop so it uses whichever main-document values were set last.
            var mainFile = FileBuilder.NewBuilder()
                .Language("da")
                .EncodingFormat(mainDocEncoding)
                .Filename(mainDocFile)
                .Content(
                    FileContentBuilder.NewBuilder()
                        .Base64Content(mainDocContentBase64)
                        .Build()
                )
                .Build();

            // Up to 10 additional and technical documents together are accepted, and 11 throws.
            // The main document and the skipped header files do not count.
            if (additionalDocuments.Count + technicalDocuments.Count > 10)
                throw new IxnebexSystemException("To many attachments", dataAccessCache.GetMessage(MessageType.MsgNgDpMaxNumberOfAttachments, mail.CustomerAlias));

            return (mainFile, additionalDocuments, technicalDocuments);
        }

        /// <summary>
        /// Renders the HTML to PDF and, when the customer enables it, sets the PDF's document
        /// language.
        /// </summary>
        public byte[] ConvertMailHtmlBodyToPdf(string htmlBody, IOutboundMail mail)
        {
            var topdfconverter = new NReco.PdfGenerator.HtmlToPdfConverter();
            topdfconverter.License.SetLicenseKey("<NRECO_LICENSE_OWNER>", "<NRECO_LICENSE_KEY>");

            if (dataAccessCache.GetSystemParameterAsBool(SystemParameterType.MailBodyPdfUseMailSubjectAsTitle, mail.CustomerAlias))
            {
                // Double quotes in the subject are replaced by apostrophes so the title stays a
                // single quoted argument.
                topdfconverter.CustomWkHtmlArgs = $"  --title \"{mail.Subject.Replace("\"", "'")}\"";
            }
            var bytes = topdfconverter.GeneratePdf(htmlBody);

            if (dataAccessCache.GetSystemParameterAsBool(SystemParameterType.MailBodyPdfDetermineAndSpecifyLanguage, mail.CustomerAlias))
            {
                //We don't know which language the document is determined to be in
                //We trust the xhtml lang attribute which should hold the info.
                var language = dataAccessCache.GetSystemParameter(SystemParameterType.MailBodyPdfDefaultLanguage, mail.CustomerAlias);
                // The first lang attribute in the HTML wins and is cut at the first "-", so
                // lang="da-DK" gives "da". Without a match the customer's default language stays.
                var match = Regex.Match(htmlBody, @"lang=""([^-\"">]*)", RegexOptions.IgnorePatternWhitespace);
                if (match.Success)
                {
                    language = match.Groups[1].Value;
                }

                // A blank language returns the PDF unchanged. Otherwise the PDF is opened again,
                // its Language is set and it is saved to a new byte array.
                if (!string.IsNullOrWhiteSpace(language))
                {
                    using (MemoryStream pdfMemStream = new MemoryStream(bytes))
                    {
                        PdfDocument pdfDocument = PdfReader.Open(pdfMemStream);
                        pdfDocument.Language = language;
                        using (MemoryStream outputStream = new MemoryStream())
                        {
                            pdfDocument.Save(outputStream);
                            return outputStream.ToArray();
                        }
                    }

                }
            }

            return bytes;
        }

        /// <summary>
        /// A JSON text of "null" yields null, which ExtractNgDPMessageHeaderInfo turns into an
        /// exception.
        /// </summary>
        private NgDpMessageHeaderInfo ParseMemoHeader(byte[] memoHeader)
        {
            // removes utf-8 bom-bytes
            var json = Encoding.UTF8.GetString(memoHeader).Trim(new char[] { '\uFEFF' });
            return JsonConvert.DeserializeObject<NgDpMessageHeaderInfo>(json);
        }

        /// <summary>
        /// Maps a file extension, without regard to case, to the MIME type written as the file's
        /// encoding format; several extensions, such as "htm" and "html", share one type.
        /// </summary>
        private string GetEncodingFromExtension(string fileExtension, string customerAlias)
        {
            switch (fileExtension.ToLowerInvariant())
            {
                case "pdf":
                    return "application/pdf";
                case "html":
                case "htm":
                    return "text/html";
                case "txt":
                    return "text/plain";
                case "bmp":
                    return "image/bmp";
                case "csv":
                    return "text/csv";
                case "ddd":
                    return "application/vnd.fujixerox.ddd";
                case "doc":
                    return "application/msword";
                case "docx":
                    return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case "dta":
                    return "application/x-stata-dta";
                case "gif":
                    return "image/gif";
                case "ics":
                case "ical":
                    return "text/calendar";
                case "jpg":
                case "jpeg":
                    return "image/jpeg";
                case "mov":
                    return "video/quicktime";
                case "mp3":
                    return "audio/mpeg";
                case "mp4":
                    return "video/mp4";
                case "ods":
                    return "application/vnd.oasis.opendocument.spreadsheet";
                case "odt":
                    return "application/vnd.oasis.opendocument.text";
                case "png":
                    return "image/png";
                case "rtf":
                    return "application/rtf";
                case "sav":
                    return "application/x-spss-sav";
                case "tif":
                case "tiff":
                    return "image/tiff";
                case "wav":
                    return "audio/wav";
                case "xls":
                    return "application/vnd.ms-excel";
                case "xlsx":
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case "xml":
                    return "application/xml";
                case "json":
                    return "application/json";
                default:
                    // Any unmapped extension throws. The customer message is formatted with the
                    // extension and the list of accepted extensions.
                    throw new IxnebexSystemException($"Unsupported file extension: [{fileExtension}]", String.Format(this.dataAccessCache.GetMessage(MessageType.MsgNgDpUnsupportedFiletype, customerAlias), fileExtension, ".pdf, .htm, .html, .txt, .bmp, .csv, .ddd, .doc, .docx, .dta, .gif, .htm, .html, .ics, .ical, .jpeg, .jpg, .mov, .mp3, .mp4, .ods, .odt, .pdf, .png, .rtf, .sav, .tif, .tiff, .wav, .xls, .xlsx, .xml, .json"));
            }
        }

        /// <summary>
        /// Returns null for a blank value, the value unchanged when the customer has no
        /// NgDpLinkIdEncryptionPassword, and otherwise the encrypted value.
        /// </summary>
        private string EncryptCaseId(string caseId, string customerAlias)
        {
            if (string.IsNullOrWhiteSpace(caseId))
            {
                return null;
            }

            var password = this.dataAccessCache.GetSystemParameter(SystemParameterType.NgDpLinkIdEncryptionPassword, customerAlias);
            if (string.IsNullOrWhiteSpace(password))
            {
                return caseId;
            }

            try
            {
                // The "DPGID" prefix marks the value as encrypted.
                return "DPGID" + SyraVan.Crypto.CryptoService.EncryptWithPassword(caseId, password, 128, false);
            }
            catch (Exception ex)
            {
                // When encryption fails, a warning is logged and the value is returned unencrypted
                // below.
                LocalSerilogLogger.Warning(ex, customerAlias, "Unable to encrypt caseId:" + caseId);
            }

            return caseId;
        }
    }


}

/*
 * Turns a received memo message into a MIME email and reports the addresses it resolved. The
 * customer alias, organisation, contact points, system parameters and configured messages all come
 * from the injected cache, keyed by the recipient id. The delivery address is tried in a set
 * order: the recipient's contact point, then the contact point named in reply data of an earlier
 * message, then the organisation-level contact point. If none of these gives an address, it
 * throws. The body is either an HTML summary of the header or the single text main document. The
 * remaining files and the header JSON become attachments.
 */
using System;
using System.Text;
using System.Linq;
using DorneNia.Types;
using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.Container;
using DorneNia.Extensions;
using SyraVan.Crypto;
using DorneNia.Logging;
using DorneNia.Validation;
using IXNEBEXRestCaching;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;

namespace TalriRel.Services
{
    [Service(typeof(IMailBuilder))]
    public class MailBuilder : IMailBuilder
    {
        /// <summary>
        /// HTML body used when the header-as-body parameter is on. CreateMail replaces every
        /// #TOKEN# with an ordinal, case-sensitive Replace (note #Label#). A token added here
        /// without a matching Replace call would show up literally in the mail.
        /// </summary>
        private const string NgDpHtmlTemplate = "\r\n<h1>Digital Post - Leveret af Calvevel IXNEBEX.</h1> \r\n#OBS-INFO#\r\n<p id=\"RULEENGINE\"></p>\r\n<table style=\"border-collapse: collapse; width: 100%; height: 54px;\" border=\"1\">\r\n<tbody>\r\n<tr style=\"height: 18px;\">\r\n<td style=\"width: 30%; height: 18px;\"><strong>Emne / Label:</strong></td>\r\n<td style=\"width: 70%; height: 18px;\">#Label#</td>\r\n</tr>\r\n<tr style=\"height: 18px;\">\r\n<td style=\"width: 30%; height: 18px;\">&nbsp;</td>\r\n<td style=\"width: 70%; height: 18px;\">&nbsp;</td>\r\n</tr>\r\n<tr style=\"height: 18px;\">\r\n<td style=\"width: 30%; height: 18px;\"><strong>Afsender:</strong></td>\r\n<td style=\"width: 70%; height: 18px;\">&nbsp;</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">CVR/CPR</td>\r\n<td style=\"width: 70%;\">#SENDERCVRORCPR#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Navn</td>\r\n<td style=\"width: 70%;\">#SENDERNAME#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Sags ID</td>\r\n<td style=\"width: 70%;\">#SENDERCASEID#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Att.</td>\r\n<td style=\"width: 70%;\">#SENDERATT#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Kontaktpunkt ID</td>\r\n<td style=\"width: 70%;\">#SENDERCONTACTPOINTID#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Kontaktpunkt Navn</td>\r\n<td style=\"width: 70%;\">#SENDERCONTACTPOINTNAME#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Gruppe Navne</td>\r\n<td style=\"width: 70%;\">#SENDERGROUPNAMES#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">&nbsp;</td>\r\n<td style=\"width: 70%;\">&nbsp;</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\"><strong>Modtager:</strong></td>\r\n<td style=\"width: 70%;\">&nbsp;</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">CVR</td>\r\n<td style=\"width: 70%;\">#RECEIVERCVR#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Navn</td>\r\n<td style=\"width: 70%;\">#RECEIVERNAME#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Sags ID</td>\r\n<td style=\"width: 70%;\">#RECEIVERCASEID#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Att.</td>\r\n<td style=\"width: 70%;\">#RECEIVERATT#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Kontaktpunkt ID</td>\r\n<td style=\"width: 70%;\">#RECEIVERCONTACTPOINTID#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Kontaktpunkt Navn</td>\r\n<td style=\"width: 70%;\">#RECEIVERCONTACTPOINTNAME#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Gruppe Navne</td>\r\n<td style=\"width: 70%;\">#RECEIVERGROUPNAMES#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Modtager P-nummer</td>\r\n<td style=\"width: 70%;\">#RECEIVERPNUMBER#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">&nbsp;</td>\r\n<td style=\"width: 70%;\">&nbsp;</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\"><strong>&Oslash;vrige data:</strong></td>\r\n<td style=\"width: 70%;\">&nbsp;</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Vedr. CVR</td>\r\n<td style=\"width: 70%;\">#ADDITIONALCVRDATA#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Vedr. CPR</td>\r\n<td style=\"width: 70%;\">#ADDITIONALCPRDATA#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Besvarelse muligt</td>\r\n<td style=\"width: 70%;\">#REPLYPOSSIBLE#</td>\r\n</tr>\r\n<tr>\r\n<td style=\"width: 30%;\">Videresendelsesbesked</td>\r\n<td style=\"width: 70%;\">#FORWARDMESSAGE#</td>\r\n</tr>\r\n</tbody>\r\n</table>\r\n<pre>\r\n#JSONDATA#\r\n</pre>";

        /// <summary>
        /// Only source of organisation data, system parameters and configured messages used by this
        /// class.
        /// </summary>
        private readonly IRestCache restCache;

        public MailBuilder(IRestCache restCache)
        {
            this.restCache = restCache;
        }

        /// <summary>
        /// Resolves the organisation and the delivery address before building any content, so a
        /// failed lookup throws before the mail is assembled. OrganizationMainMailAddress may be
        /// null. UserMailAddress is set only when a link-id address differs from the delivery
        /// address.
        /// </summary>
        public MemoEmailReceived CreateMail(Message message)
        {
            string customerAlias = restCache.GetCustomerAliasFromNgDPRecipientID(message.MessageHeader.Recipient.recipientID);
            // When true, the body is the header summary template and every main-document file is
            // attached. When false, a single text main document can become the body.
            bool onlyBodyAsBody = restCache.DataAccessCache.GetSystemParameterAsBool(DorneNia.EnumTypes.SystemParameterType.NgDpUseReceivedMessageHeaderAsBody, customerAlias);

            Chilkat.Email mail = new Chilkat.Email();
            mail.Subject = message.MessageHeader.label;

            NgDpOrganisation organisation = restCache.GetNgDpOrganisation(message.MessageHeader.Recipient.recipientID, customerAlias);
            if (organisation == null)
            {
                throw new Exception("Unable to determine organisation");
            }

            // First choice of delivery address. If the recipient names a contact point id, the
            // organisation's contact point with that id is used. Otherwise it is the contact point
            // whose id equals the recipient id. An id with no match leaves null, which the later
            // fallbacks handle.
            string toMail = !string.IsNullOrWhiteSpace(message.MessageHeader.Recipient.ContactPoint?.contactPointID) ? organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(message.MessageHeader.Recipient.ContactPoint?.contactPointID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress : organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(message.MessageHeader.Recipient.recipientID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress;
            // The organisation-level contact point, whose id equals the recipient id. It is
            // reported separately, whichever address the mail is sent to.
            string organisationMainMailAddress = organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(message.MessageHeader.Recipient.recipientID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress;

            string mailaddressFromLinkId = null;

            // The reply data describing this message itself: the last entry whose messageUUID is
            // this message's UUID.
            ReplyData? sendReplyData = message.MessageHeader.ReplyData?.LastOrDefault(r => r.messageUUID == message.MessageHeader.messageUUID);
            // The reply data of the message this one answers. Its messageUUID is the replyUUID
            // found above, and its sender must be the current recipient, so it describes a message
            // the recipient organisation sent earlier.
            ReplyData? replyData = message.MessageHeader.ReplyData?.LastOrDefault(r => r.senderID == message.MessageHeader.Recipient.recipientID && r.messageUUID == sendReplyData?.replyUUID);

            if (replyData?.AdditionalReplyData != null)
            {
                if (replyData.AdditionalReplyData.Any(r => r.label == "DPGLINKID"))
                {
                    string linkId = replyData.AdditionalReplyData.First(r => r.label == "DPGLINKID").value;
                    // A link id that cannot be resolved falls back to toMail as it stands at this
                    // point, before the reply-data override below. In that case UserMailAddress
                    // comes out null if the delivery address stays unchanged.
                    mailaddressFromLinkId = TryToDecryptCaseId(linkId, customerAlias) ?? toMail;
                }
            }

            if (replyData != null)
            {
                // A reply to an earlier message goes back to the contact point that sent it: its
                // contactPointID, or else its senderID. If neither matches a contact point, the
                // address found so far is kept.
                toMail = (!string.IsNullOrWhiteSpace(replyData.contactPointID)
                    ? organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(replyData.contactPointID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress
                    : organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(replyData.senderID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress) ?? toMail;
            }

            string obsInfo = string.Empty;

            // Last fallback is the organisation-level contact point. The configured notice stored
            // in obsInfo fills #OBS-INFO# in the header template, so the reader can see the
            // intended contact point was not found.
            if (string.IsNullOrWhiteSpace(toMail))
            {
                LocalSerilogLogger.Information(customerAlias, "Unable to determine NgDP contactpoint mail address to send to. We will try to use the 'Organization' contact point");
                toMail = organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(message.MessageHeader.Recipient.recipientID, StringComparison.InvariantCultureIgnoreCase))?.SecureMailBoxMailAddress;
                obsInfo = restCache.DataAccessCache.GetMessage(DorneNia.EnumTypes.MessageType.MsgNgDpContactPointNotFound, customerAlias);
            }

            // Still no address, meaning even the organisation-level contact point has no mailbox.
            // This throws with the ids that were tried.
            if (string.IsNullOrWhiteSpace(toMail))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("It was not possible to determine the mail address to send to. This can happen if MessageHeader.Recipient is referencing a ContactPoint and the CVR number directly which is not active in the IXNEBEX or has not been linked to a secure mailbox.");
                sb.AppendLine("Details:");
                sb.AppendLine("RecipientId: " + message.MessageHeader.Recipient.recipientID);
                sb.AppendLine("ContactPointId: " + message.MessageHeader.Recipient.ContactPoint?.contactPointID);
                throw new Exception(sb.ToString());
            }

            if (onlyBodyAsBody)
            {
                // Uses FirstOrDefault, while the routing lookups above use LastOrDefault. The
                // second lookup also has no senderID condition, so with duplicate entries these
                // case ids can come from different entries than those used for routing.
                ReplyData? senderReplyData = message.MessageHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == message.MessageHeader.messageUUID);
                ReplyData? s = senderReplyData != null ? message.MessageHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == senderReplyData.replyUUID) : null;

                // Prefers the contact point label carried in the header. If it is blank, uses the
                // name of the organisation's contact point with the recipient's contact point id.
                string recipientContactPointName = string.IsNullOrWhiteSpace(message.MessageHeader.Recipient?.ContactPoint?.label)
                    ? organisation.ContactPoints?.FirstOrDefault(c => c.ContactPointId.Equals(message.MessageHeader.Recipient.ContactPoint?.contactPointID, StringComparison.InvariantCultureIgnoreCase))?.Name
                    : message.MessageHeader.Recipient?.ContactPoint?.label;

                // Each value passes through HtmlText. A null value makes Replace remove the token,
                // so missing header fields leave empty cells. obsInfo is inserted without
                // encoding, and #REPLYPOSSIBLE# becomes Ja or Nej from the reply flag.
                mail.SetHtmlBody(NgDpHtmlTemplate
                    .Replace("#OBS-INFO#", obsInfo)
                    .Replace("#Label#", HtmlText(message.MessageHeader.label))
                    .Replace("#SENDERCVRORCPR#", HtmlText(message.MessageHeader.Sender?.senderID))
                    .Replace("#SENDERNAME#", HtmlText(message.MessageHeader.Sender?.label))
                    .Replace("#SENDERCASEID#", HtmlText(senderReplyData?.caseID))
                    .Replace("#SENDERATT#", HtmlText(message.MessageHeader.Sender?.AttentionData?.AttentionPerson?.label))
                    .Replace("#SENDERCONTACTPOINTID#", HtmlText(message.MessageHeader.Sender?.ContactPoint?.contactPointID))
                    .Replace("#SENDERCONTACTPOINTNAME#", HtmlText(message.MessageHeader.Sender?.ContactPoint?.label))
                    .Replace("#SENDERGROUPNAMES#", HtmlText(message.MessageHeader.Sender?.ContactPoint?.contactGroup))
                    .Replace("#RECEIVERCVR#", HtmlText(message.MessageHeader.Recipient?.recipientID))
                    .Replace("#RECEIVERNAME#", HtmlText(string.IsNullOrWhiteSpace(message.MessageHeader.Recipient?.label) ? organisation.Name : message.MessageHeader.Recipient?.label))
                    .Replace("#RECEIVERCASEID#", HtmlText(s?.caseID))
                    .Replace("#RECEIVERATT#", HtmlText(message.MessageHeader.Recipient?.AttentionData?.AttentionPerson?.label))
                    .Replace("#RECEIVERCONTACTPOINTID#", HtmlText(message.MessageHeader.Recipient?.ContactPoint?.contactPointID))
                    .Replace("#RECEIVERCONTACTPOINTNAME#", HtmlText(recipientContactPointName))
                    .Replace("#RECEIVERGROUPNAMES#", HtmlText(message.MessageHeader.Recipient?.ContactPoint?.contactGroup))
                    .Replace("#RECEIVERPNUMBER#", HtmlText(message.MessageHeader.Recipient?.AttentionData?.ProductionUnit?.productionUnitNumber.ToString()))
                    .Replace("#ADDITIONALCVRDATA#", HtmlText(message.MessageHeader.ContentData?.CVRdata?.cvrNumber))
                    .Replace("#ADDITIONALCPRDATA#", HtmlText(message.MessageHeader.ContentData?.CPRdata?.cprNumber))
                    .Replace("#REPLYPOSSIBLE#", message.MessageHeader.reply ? "Ja" : "Nej")
                    .Replace("#JSONDATA#", HtmlText(JsonConvert.SerializeObject(message.MessageHeader, Formatting.Indented)))
                    .Replace("#FORWARDMESSAGE#", HtmlText(GetForwardComment(message.MessageHeader))));
            }
            if (message.MessageBody?.MainDocument?.File != null)
            {
                // The main document becomes the body only when the header template is off, there
                // is exactly one file, and its format is text/html or text/plain in any letter
                // case. Two files, a PDF, or the template switched on all send every file to the
                // attachment branch.
                if (!onlyBodyAsBody && message.MessageBody.MainDocument.File.Length == 1 && (message.MessageBody.MainDocument.File[0].encodingFormat?.ToLowerInvariant() == "text/html" || message.MessageBody.MainDocument.File[0].encodingFormat?.ToLowerInvariant() == "text/plain"))
                {
                    // This comparison is case-sensitive, unlike the check above. A format of
                    // Text/HTML therefore passes the outer test but is set as a plain-text body.
                    if (message.MessageBody.MainDocument.File[0].encodingFormat == "text/html")
                    {
                        mail.SetHtmlBody(Encoding.UTF8.GetString(GetContentFromBase64String(message.MessageBody.MainDocument.File[0])));
                    }
                    else
                    {
                        mail.Body = Encoding.UTF8.GetString(GetContentFromBase64String(message.MessageBody.MainDocument.File[0]));
                    }
                }
                else
                {
                    // Each main-document file is attached under its own filename and format,
                    // decoded from base64 by GetContentFromBase64String.
                    foreach (var mailFile in message.MessageBody.MainDocument.File)
                    {
                        mail.AddDataAttachment2(mailFile.filename, GetContentFromBase64String(mailFile), mailFile.encodingFormat);
                    }
                }
            }

            // A non-blank forward comment is also attached as a UTF-8 text file, alongside its
            // escaped form in the header template.
            if (!string.IsNullOrWhiteSpace(message.MessageHeader.ForwardData?.comment))
            {
                mail.AddDataAttachment2("Videresendelsesbesked.txt", Encoding.UTF8.GetBytes(message.MessageHeader.ForwardData?.comment), "text/plain");
            }

            // Additional documents follow the main document. A document whose File array is null
            // is skipped rather than failing the mail.
            if (message.MessageBody?.AdditionalDocument != null)
            {
                foreach (AdditionalDocument additionalDocument in message.MessageBody.AdditionalDocument)
                {
                    if (additionalDocument.File != null)
                    {
                        foreach (var mailFile in additionalDocument.File)
                        {
                            mail.AddDataAttachment2(mailFile.filename, GetContentFromBase64String(mailFile), mailFile.encodingFormat);
                        }
                    }
                }
            }

            // Technical documents are attached the same way, after the additional documents.
            if (message.MessageBody?.TechnicalDocument != null)
            {
                foreach (TechnicalDocument technicalFile in message.MessageBody.TechnicalDocument)
                {
                    if (technicalFile.File != null)
                    {
                        foreach (var mailFile in technicalFile.File)
                        {
                            mail.AddDataAttachment2(mailFile.filename, GetContentFromBase64String(mailFile), mailFile.encodingFormat);
                        }
                    }
                }
            }

            // The full header is always attached as indented JSON, whichever body was chosen.
            mail.AddDataAttachment2("MemoHeader.json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message.MessageHeader, Formatting.Indented)), "application/json");

            // The sender address is built from the sender id plus a configured domain, then passed
            // through HideLast4ValuesInCpr.
            mail.From = (message.MessageHeader.Sender.senderID + "@NgDP." + this.restCache.GetSystemParamAsString(customerAlias, DorneNia.EnumTypes.SystemParameterType.DigitalPostLinkDomain)).HideLast4ValuesInCpr(null);
            // The resolved address is used as both the display name and the address of the single
            // recipient.
            mail.AddTo(toMail, toMail);
            return new MemoEmailReceived()
            {
                Email = mail.GetMimeBinary(),
                ToMailAddress = toMail,
                UserMailAddress = toMail.Equals(mailaddressFromLinkId, StringComparison.InvariantCultureIgnoreCase) ? null : mailaddressFromLinkId,
                OrganizationMainMailAddress = organisationMainMailAddress
            };
        }

        /// <summary>
        /// HtmlEncode passes null through as null, which CreateMail relies on to blank out template
        /// tokens for missing values.
        /// </summary>
        private static string HtmlText(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no comment, so #FORWARDMESSAGE#
        /// is replaced by nothing.
        /// </summary>
        private static string GetForwardComment(MessageHeader header)
        {
            if (string.IsNullOrWhiteSpace(header.ForwardData?.comment))
            {
                return string.Empty;
            }
            // Escapes the comment as a C# literal without quotes, so a line break appears as the
            // two characters \r\n. Multi-line comments therefore show on one line in the table,
            // before HTML encoding is applied.
            return Microsoft.CodeAnalysis.CSharp.SymbolDisplay.FormatLiteral(header.ForwardData.comment, false);
        }

        /// <summary>
        /// The file content holds base64 text as bytes. It is read back as an ASCII string and
        /// decoded to the raw file bytes. Invalid base64 throws FormatException, which aborts
        /// CreateMail.
        /// </summary>
        private static byte[] GetContentFromBase64String(Dk.Digst.Digital.Post.Memolib.Model.File file)
        {
            return Convert.FromBase64String(Encoding.ASCII.GetString(file.content));
        }

        /// <summary>
        /// Resolves a link id to a mailbox address, or returns null. A link id that is already a
        /// valid address is used as it is. Otherwise it must decrypt, using the customer's key, to
        /// a valid address; the "DPGID" prefix that MemoBuilder.EncryptCaseId puts on is taken off first.
        /// </summary>
        private string TryToDecryptCaseId(string linkId, string customerAlias)
        {
            if (string.IsNullOrWhiteSpace(linkId))
            {
                return null;
            }

            if (EmailValidation.IsValid(linkId))
            {
                return linkId;
            }

            // Without a configured password nothing can be decrypted, so any link id that is not
            // already an address resolves to null.
            string systemParam = restCache.GetSystemParamAsString(customerAlias, DorneNia.EnumTypes.SystemParameterType.NgDpLinkIdEncryptionPassword);
            if (string.IsNullOrWhiteSpace(systemParam))
            {
                return null;
            }

            try
            {
                string decrypted = CryptoService.DecryptWithPassword(linkId.StartsWith("DPGID") ? linkId.Substring("DPGID".Length) : linkId, systemParam, 128);
                // Decryption that succeeds but yields something other than a valid address also
                // returns null.
                if (EmailValidation.IsValid(decrypted))
                {
                    return decrypted;
                }
            }
            catch (Exception ex)
            {
                // Decryption errors are logged and swallowed, so a bad link id never stops the
                // mail from being built.
                LocalSerilogLogger.Warning(ex, customerAlias, "Unable to decrypt linkId:" + linkId);
            }

            return null;
        }
    }
}

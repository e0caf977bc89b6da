/*
 * Builds the header for a reply to a received message. ConvertToReply deep-copies the incoming
 * header and strips its content, forwarding, notification and deadline data. It appends a
 * reply-data entry that links back to the received message. It then swaps the roles, so the
 * original recipient becomes the sender and the original sender becomes the single new recipient.
 * CreateSender and CreateRecipientFromSender read the untouched original header, which is why the
 * working copy can be cleared freely. Headers whose recipient idType is not "CVR", or that lack
 * reply data for their own message UUID, throw.
 */
using System;
using System.Linq;
using Dk.Digst.Digital.Post.Memolib.Model;
using TalriRel.Services;
using Newtonsoft.Json;

namespace TalriRel
{
    public class NgDpUtility
    {
        public static NgDpMessageHeaderInfo ConvertToReply(MessageHeader originalHeader)
        {
            // Only CVR recipients can become the sender of the reply, and CreateSender always
            // stamps idType "CVR" on that sender.
            if (originalHeader.Recipient.idType != "CVR")
            {
                throw new Exception("Invalid Recipient type " + originalHeader.Recipient.idType);
            }

            // Serializing and deserializing through JSON yields a separate object graph, so the
            // edits below never touch originalHeader, which CreateSender and
            // CreateRecipientFromSender still read afterwards.
            var header = JsonConvert.DeserializeObject<MessageHeader>(JsonConvert.SerializeObject(originalHeader));
            // The entry describing the received message itself is the one whose messageUUID
            // matches the header's own messageUUID.
            var senderReplyData = header.ReplyData?.FirstOrDefault(r => r.messageUUID == header.messageUUID);
            if (senderReplyData == null)
            {
                throw new Exception("Invalid senderReplyData");
            }

            // If the received message was itself a reply, its replyUUID points to the entry of the
            // earlier message. That entry, when present, supplies the case, system and party IDs
            // carried into the new entry. It may be null.
            var recipientReplyData = header.ReplyData?.FirstOrDefault(r => r.messageUUID == senderReplyData.replyUUID);

            header.Recipient = null;

            // ReplyData cannot be null here, because senderReplyData was found in it; the existing
            // entries are kept and one new entry is appended.
            var replyData = header.ReplyData.ToList();
            if (recipientReplyData != null)
            {
                replyData.Add(new ReplyData
                {
                    AdditionalReplyData = CopyAdditionalReplyData(recipientReplyData),
                    caseID = recipientReplyData.caseID,
                    contactPointID = recipientReplyData.contactPointID,
                    generatingSystemID = recipientReplyData.generatingSystemID,
                    messageID = recipientReplyData.messageID,
                    messageUUID = "#MESSAGEUUID#",
                    recipientID = recipientReplyData.recipientID,
                    replyUUID = senderReplyData.messageUUID,
                    senderID = recipientReplyData.senderID
                });
            }
            else
            {
                // Without an earlier entry, the new entry takes its sender and contact point from
                // the original recipient and leaves case, comment and message IDs empty.
                replyData.Add(new ReplyData
                {
                    contactPointID = originalHeader.Recipient.ContactPoint?.contactPointID,
                    messageUUID = "#MESSAGEUUID#",
                    recipientID = null,
                    replyUUID = senderReplyData.messageUUID,
                    senderID = originalHeader.Recipient.recipientID,
                    caseID = null,
                    comment = null,
                    messageID = null
                });
            }

            // Empty the content, since there is no content in a Reply
            header.ContentData = null;

            // the sender is now a recipient in a Reply, remove the forwardData
            header.ForwardData = null;

            // Replace the replyData
            header.ReplyData = replyData.ToArray();
            header.messageUUID = "#MESSAGEUUID#";

            // Clear Notification data
            header.additionalNotification = null;
            header.doNotDeliverUntilDateSpecified = false;
            header.doNotDeliverUntilDate = DateTime.MinValue;
            header.legalNotification = false;

            // Clear ReplyByDatetime
            header.replyByDateTimeSpecified = false;
            header.replyByDateTime = DateTime.MinValue;

            // Original Sender is now a recipient
            header.Sender = CreateSender(originalHeader, recipientReplyData);
            var newRecipient = CreateRecipientFromSender(originalHeader);

            // Indicate that this is a reply
            header.reply = true;

            // The result holds the stripped header plus exactly one recipient, the original
            // sender, with a freshly generated UUID.
            var ixnebexNgHeaderInfo = new NgDpMessageHeaderInfo
            {
                MessageHeader = header,
                Recipients = new()
                {
                    new NgDpRecipient
                    {
                        MessageUuid = Guid.NewGuid()
                            .ToString(),
                        Recipient = newRecipient
                    }
                }
            };
            header.Recipient = null;
            return ixnebexNgHeaderInfo;
        }

        /// <summary>
        /// The sender ID falls back from recipientReplyData.senderID to the original recipient's
        /// recipientID when no earlier entry exists. The contact point starts as the original
        /// recipient's. It is replaced by one holding only recipientReplyData.contactPointID when
        /// that ID is non-blank and differs case-insensitively; for example, "CP1" against "cp1"
        /// keeps the original contact point.
        /// </summary>
        private static Sender CreateSender(MessageHeader originalHeader, ReplyData recipientReplyData)
        {
            var sender = new Sender();
            sender.AttentionData = null;
            sender.ContactPoint = originalHeader.Recipient.ContactPoint;
            sender.senderID = recipientReplyData?.senderID ?? originalHeader.Recipient.recipientID;
            sender.idType = "CVR";
            sender.label = recipientReplyData?.senderID ?? originalHeader.Recipient.label;
            if (!string.IsNullOrWhiteSpace(recipientReplyData?.contactPointID))
            {
                if (recipientReplyData.contactPointID.ToLower() != originalHeader.Recipient?.ContactPoint?.contactPointID?.ToLower())
                {
                    sender.ContactPoint = new ContactPoint
                    {
                        contactPointID = recipientReplyData.contactPointID
                    };
                }
            }

            return sender;
        }

        /// <summary>
        /// Takes over the original sender's ID, idType, label, attention data and contact point,
        /// turning the sender into the reply's recipient.
        /// </summary>
        private static Recipient CreateRecipientFromSender(MessageHeader originalHeader)
        {
            return new()
            {
                AttentionData = originalHeader.Sender.AttentionData,
                idType = originalHeader.Sender.idType,
                label = originalHeader.Sender.label,
                recipientID = originalHeader.Sender.senderID,
                ContactPoint = originalHeader.Sender.ContactPoint
            };
        }


        /// <summary>
        /// Returns null when the source has no additional data; otherwise builds new
        /// AdditionalReplyData objects that take over only label and value.
        /// </summary>
        private static AdditionalReplyData[] CopyAdditionalReplyData(ReplyData recipientReplyData)
        {
            var data = recipientReplyData.AdditionalReplyData;
            if (data == null)
            {
                return null;
            }

            return data.Select(a => new AdditionalReplyData
            {
                label = a.label,
                value = a.value
            })
                .ToArray();
        }
    }
}

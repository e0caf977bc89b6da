// Stand-in for the Chilkat library's Email class (Chilkat is not served), written from the project's
// callers (002 ChilkatExtensions, 003 ForwardRulesViewModel, 006 Mail/DataAccessCache, 008
// ForwardRuleEngine, 009 MailBuilder/MemoBuilder): an e-mail message over MimeKit's MimeMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Chilkat
{
    public class Email : IDisposable
    {
        private MimeMessage message = new MimeMessage();

        public Email()
        {
            // A new MimeMessage holds empty From and Subject headers; they are dropped so that a
            // header added later (AddHeaderField("From", ...)) is the first of its name.
            message.Headers.RemoveAll(HeaderId.From);
            message.Headers.RemoveAll(HeaderId.Subject);
        }

        public string LastErrorText { get; private set; } = "";

        public bool SetFromMimeText(string mimeText)
        {
            try
            {
                using (var stream = new MemoryStream(Mime.TextToBytes(mimeText)))
                {
                    message = MimeMessage.Load(stream);
                }
                LastErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "SetFromMimeText: " + ex.Message;
                return false;
            }
        }

        public byte[] GetMimeBinary()
        {
            using (var stream = new MemoryStream())
            {
                message.WriteTo(stream);
                return stream.ToArray();
            }
        }

        public string GetMime() => Mime.BytesToText(GetMimeBinary());

        /// <summary>Size of the whole message in bytes.</summary>
        public int Size => GetMimeBinary().Length;

        public string Subject
        {
            get => message.Subject ?? "";
            set => message.Subject = value;
        }

        /// <summary>The From header as written (e.g. "Name &lt;a@b&gt;"); set from an address list.</summary>
        public string From
        {
            get => message.From.ToString();
            set
            {
                if (InternetAddressList.TryParse(value, out var addresses))
                {
                    message.From.Clear();
                    message.From.AddRange(addresses);
                }
                else
                {
                    message.Headers[HeaderId.From] = value;
                }
            }
        }

        /// <summary>The value of the first header of that name, or null when there is none.</summary>
        public string GetHeaderField(string name) => message.Headers[name];

        public void AddHeaderField(string name, string value) => message.Headers.Add(name, value);

        public CkDateTime GetDt() => new CkDateTime(message.Date);

        /// <summary>The plain-text body, else the HTML body, else "".</summary>
        public string Body
        {
            get => message.TextBody ?? message.HtmlBody ?? "";
            set => SetBody("plain", value);
        }

        public void SetHtmlBody(string html) => SetBody("html", html);

        public bool HasHtmlBody() => message.HtmlBody != null;

        public string GetPlainTextBody() => message.TextBody ?? "";

        /// <summary>
        /// Appends the HTML body to <paramref name="sb"/>; with <paramref name="inlineImageData"/> the
        /// cid: references to parts of the message are replaced by data: URLs holding those parts, so
        /// the HTML stands alone. False when the message has no HTML body.
        /// </summary>
        public bool GetHtmlBodySb(bool inlineImageData, StringBuilder sb)
        {
            var html = message.HtmlBody;
            if (html == null)
            {
                sb.LastErrorText = LastErrorText = "GetHtmlBodySb: the message has no HTML body";
                return false;
            }
            if (inlineImageData)
            {
                foreach (var part in message.BodyParts.OfType<MimePart>().Where(p => !string.IsNullOrEmpty(p.ContentId)))
                {
                    html = html.Replace("cid:" + part.ContentId, "data:" + part.ContentType.MimeType + ";base64," + Convert.ToBase64String(Decoded(part)), StringComparison.OrdinalIgnoreCase);
                }
            }
            sb.Text.Append(html);
            return true;
        }

        public int NumTo => message.To.Mailboxes.Count();
        public int NumCC => message.Cc.Mailboxes.Count();
        public int NumBcc => message.Bcc.Mailboxes.Count();
        public string GetToAddr(int index) => message.To.Mailboxes.ElementAt(index).Address;
        public string GetCcAddr(int index) => message.Cc.Mailboxes.ElementAt(index).Address;
        public string GetBccAddr(int index) => message.Bcc.Mailboxes.ElementAt(index).Address;

        /// <summary>The display name, or null when the address has none.</summary>
        public string GetToName(int index) => NameOrNull(message.To.Mailboxes.ElementAt(index));
        public string GetCcName(int index) => NameOrNull(message.Cc.Mailboxes.ElementAt(index));
        public string GetBccName(int index) => NameOrNull(message.Bcc.Mailboxes.ElementAt(index));
        public void ClearTo() => message.To.Clear();
        public void ClearCC() => message.Cc.Clear();
        public void ClearBcc() => message.Bcc.Clear();
        public bool AddTo(string name, string address) => AddAddress(message.To, name, address);
        public bool AddCC(string name, string address) => AddAddress(message.Cc, name, address);
        public bool AddBcc(string name, string address) => AddAddress(message.Bcc, name, address);

        public int NumAttachments => message.Attachments.Count();

        public string GetAttachmentFilename(int index)
        {
            var attachment = Attachment(index);
            return (attachment as MimePart)?.FileName ?? attachment?.ContentDisposition?.FileName;
        }

        /// <summary>The decoded content of the attachment; null when the index is out of range.</summary>
        public byte[] GetAttachmentData(int index)
        {
            var attachment = Attachment(index);
            if (attachment is MessagePart attached)
            {
                using (var stream = new MemoryStream())
                {
                    attached.Message.WriteTo(stream);
                    return stream.ToArray();
                }
            }
            return attachment == null ? null : Decoded((MimePart)attachment);
        }

        public string GetAttachmentString(int index, string charset)
        {
            var data = GetAttachmentData(index);
            return data == null ? null : Encoding.GetEncoding(charset).GetString(data);
        }

        /// <summary>Adds an attachment whose content type follows from the file name.</summary>
        public bool AddDataAttachment(string fileName, byte[] data) => AddDataAttachment2(fileName, data, MimeTypes.GetMimeType(fileName));

        public bool AddDataAttachment2(string fileName, byte[] data, string contentType)
        {
            var part = new MimePart(MimeKit.ContentType.TryParse(contentType ?? "", out var type) ? type : MimeKit.ContentType.Parse(MimeTypes.GetMimeType(fileName)))
            {
                Content = new MimeContent(new MemoryStream(data ?? Array.Empty<byte>())),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName,
            };
            if (message.Body is Multipart mixed && mixed.ContentType.IsMimeType("multipart", "mixed"))
            {
                mixed.Add(part);
            }
            else
            {
                var body = new Multipart("mixed");
                if (message.Body != null)
                {
                    body.Add(message.Body);
                }
                body.Add(part);
                message.Body = body;
            }
            return true;
        }

        /// <summary>Removes the attachment at that index from the message.</summary>
        public bool DropSingleAttachment(int index)
        {
            var attachment = Attachment(index);
            var parent = attachment == null ? null : ParentOf(message.Body, attachment);
            if (parent == null)
            {
                LastErrorText = $"DropSingleAttachment: no attachment {index} to drop";
                return false;
            }
            parent.Remove(attachment);
            return true;
        }

        /// <summary>The stand-in's Email is given no encryption certificates, so there are none to clear.</summary>
        public void ClearEncryptCerts()
        {
        }

        public void Dispose()
        {
            message?.Dispose();
        }

        private MimeEntity Attachment(int index)
        {
            var attachment = message.Attachments.ElementAtOrDefault(index);
            if (attachment == null)
            {
                LastErrorText = $"attachment index {index} is out of range";
            }
            return attachment;
        }

        private bool AddAddress(InternetAddressList list, string name, string address)
        {
            try
            {
                list.Add(new MailboxAddress(name, address));
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = $"invalid address {address}: {ex.Message}";
                return false;
            }
        }

        private static string NameOrNull(MailboxAddress mailbox) => string.IsNullOrEmpty(mailbox.Name) ? null : mailbox.Name;

        private static byte[] Decoded(MimePart part)
        {
            using (var stream = new MemoryStream())
            {
                part.Content?.DecodeTo(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Sets the text/<paramref name="subtype"/> body: its existing body part gets the text, or a
        /// new part joins the other text body in a multipart/alternative, or leads the multipart/mixed
        /// body, or becomes the body.
        /// </summary>
        private void SetBody(string subtype, string text)
        {
            var part = new TextPart(subtype);
            var existing = TextBodyPart(message.Body, subtype) ?? part;
            existing.Text = text ?? "";
            existing.ContentTransferEncoding = existing.GetBestEncoding(EncodingConstraint.SevenBit);
            if (existing != part)
            {
                return;
            }
            var other = TextBodyPart(message.Body, subtype == "html" ? "plain" : "html");
            var parent = other == null ? null : ParentOf(message.Body, other);
            if (other != null && parent is MultipartAlternative sameAlternative)
            {
                sameAlternative.Insert(subtype == "html" ? sameAlternative.IndexOf(other) + 1 : sameAlternative.IndexOf(other), part);
            }
            else if (other != null)
            {
                var alternative = subtype == "html" ? new MultipartAlternative { other, part } : new MultipartAlternative { part, other };
                if (parent == null)
                {
                    message.Body = alternative;
                }
                else
                {
                    parent[parent.IndexOf(other)] = alternative;
                }
            }
            else if (message.Body is Multipart multipart)
            {
                multipart.Insert(0, part);
            }
            else
            {
                message.Body = message.Body == null ? part : new Multipart("mixed") { part, message.Body };
            }
        }

        private static TextPart TextBodyPart(MimeEntity entity, string subtype) => entity switch
        {
            Multipart multipart => multipart.Select(e => TextBodyPart(e, subtype)).FirstOrDefault(p => p != null),
            TextPart text when !text.IsAttachment && text.ContentType.IsMimeType("text", subtype) => text,
            _ => null,
        };

        private static Multipart ParentOf(MimeEntity entity, MimeEntity child)
        {
            if (entity is Multipart multipart)
            {
                return multipart.Contains(child) ? multipart : multipart.Select(e => ParentOf(e, child)).FirstOrDefault(p => p != null);
            }
            return null;
        }
    }
}

/*
 * Holds one mailbox's settings for IMAP, SMTP, relay, Exchange and e-Boks delivery, plus helpers
 * that read them. MailAddress falls back to SmtpMailAddress, and
 * MatchMailAddressOrInboundMailAlias, GetDomainFromMailAddress and ToString all read through that
 * fallback. GetContentType picks an EboksMaterialType for a recipient address. It tries the
 * address domain against EboksMaterialTypes first, then tagged lines in DigitalPostConfig filtered
 * by IncludeDkalString. IsRelay and ToString use the same two-type relay test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;

namespace DorneNia.Types
{
    public class MailBox
    {
        public MailBox()
        {
            // AlwaysSecure starts true; every other bool starts false and every reference property
            // starts null, including EboksMaterialTypes.
            AlwaysSecure = true;
        }

        public string CustomerAlias { get; set; }
        public string DisplaySenderName { get; set; }
        public MailBoxType MailBoxType { get; set; }
        public ReceiptMailType ReceiptMailType { get; set; }
        public SaveCopyOfOutboundEmailInSentItemsFolderType SaveOutboundEmailInSentItems { get; set; }
        public ReceiptMailRecipient ErrorReceiptMailRecipient { get; set; }
        public ReceiptMailRecipient SuccessReceiptMailRecipient { get; set; }
        public string PasswordToMailAccount { get; set; }
        public string SmtpPasswordToMailAccount { get; set; }
        public string Username { get; set; }
        public string SmtpUsername { get; set; }
        public string ImapServer { get; set; }
        public bool SupportTunnelmail { get; set; }
        private string mailAddress;
        public string MailAddress
        {
            get
            {
                // Null, empty or whitespace-only values fall back to SmtpMailAddress, so a mailbox
                // configured with only an SMTP address still reports one. A stored value is
                // returned untrimmed.
                if (mailAddress == null || string.IsNullOrEmpty(mailAddress.Trim()))
                {
                    return SmtpMailAddress;
                }
                return mailAddress;
            }
            set { mailAddress = value; }
        }

        public string InboundMailAliases { get; set; }
        public string SmtpMailAddress { get; set; }
        
        public int ImapPort { get; set; }
        public int SendBufferSize { get; set; }
        public int ConnectTimeout { get; set; }
        public bool ImapSsl { get; set; }
        public bool SmtpSsl { get; set; }
        public bool StartTls { get; set; }
        public bool ImapStartTls { get; set; }
        public int SmtpPort { get; set; }
        public string SmtpServer { get; set; }
        public bool AlwaysSecure { get; set; }
        public string SmtpAuth { get; set; }
        public string SmtpDomain { get; set; }
        public string ImapAuth { get; set; }
        public string ImapDomain { get; set; }
        public string DigitalPostConfig { get; set; }

        //Auto reply
        public bool InboundAutoReply { get; set; }
        public string InboundAutoReplySubjectPrefix { get; set; }
        public string InboundAutoReplyBody { get; set; }
        public string SubjectTagLinkage { get; set; }

        public bool SendAsMailBox { get; set; }
        public string ExchangePickupFolder { get; set; }
        public string SubjectTagForceSignOnly { get; set; }

        //EboksRest
        public string EboksRestSysId { get; set; }
        public string EboksSignatureSysId { get; set; }
        public string EboksRestPublicRegisterSysId { get; set; }
        public string EboksRestSignedListSysId { get; set; }
        public string EboksCprReplyMaterialType { get; set; }
        public string EboksCvrReplyMaterialType { get; set; }
        public string EboksRestAlternativeCertRfc822NameOrThumbprint { get; set; }
        public bool DisableSmime { get; set; }
        public bool VisibleInAddIn { get; set; }
        public bool UseInboundEwsInsteadOfSmtp { get; set; }
        public bool UseExchangeRestInsteadOfImap { get; set; }
        public bool UseEwsImpersonationOnMailBox { get; set; }
        public List<EboksMaterialType> EboksMaterialTypes { get; set; }
        public string RelayDomain { get; set; }
        public string SmtpClientCertificateThumbprint { get; set; }
        public string MsipLabel { get; set; }
        public bool Unconfigured { get; set; }
        public string AlternativeExchangeRestVersion { get; set; }
        public string AlternativeExchangeRestApplicationId { get; set; }
        public string AlternativeExchangeRestTenantId { get; set; }
        public string AlternativeExchangeRestMaxNumberOfMailsPerCycle { get; set; }
        public string AlternativeExchangeRestCertificateRfc822NameOrThumbprint { get; set; }
        public string AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover { get; set; }
        public string AlternativeUnconfiguredMailboxExchangeGroup { get; set; }
        public string AlternativeInboxNames { get; set; }
        public string JunkEmailFolderNames { get; set; }


        public bool MatchMailAddressOrInboundMailAlias(string mailAddressToMatch)
        {
            //1. first match against main mail address
            if (mailAddressToMatch.Equals(MailAddress, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            //2. match against aliases
            var isalias = (InboundMailAliases ?? "").Trim()
                .Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries)
                .Any(m => m.Trim().Equals(mailAddressToMatch, StringComparison.InvariantCultureIgnoreCase));
            if (isalias)
            {
                LocalSerilogLogger.Information(CustomerAlias, $"Mail alias {mailAddressToMatch} matched to mailbox with mail address {MailAddress}");
            }
            return isalias;
        }

        public override string ToString()
        {
            // Relay mailboxes print only SMTP and relay fields; other mailboxes add IMAP, address
            // and timeout fields. Neither form includes the password properties.
            if (MailBoxType == MailBoxType.DefaultRelay || MailBoxType == MailBoxType.Relay)
            {
                return
                    $"Name:{DisplaySenderName};MailBoxType:{MailBoxType};RelayDomain:{RelayDomain};SmtpUsername:{SmtpUsername};SmtpSsl:{SmtpSsl};StartTls:{StartTls};SmtpPort:{SmtpPort};SmtpServer:{SmtpServer};SmtpAuth:{SmtpAuth}";
            }
            else
            {
                return
                    $"Name:{DisplaySenderName};MailBoxType:{MailBoxType};MailAdd:{MailAddress};Username:{Username};ImapServer:{ImapServer};SmtpMailAdd:{SmtpMailAddress};ImapPort:{ImapPort};SendBufferSize:{SendBufferSize};ConnectTimeOut:{ConnectTimeout};ImapSsl:{ImapSsl};SmtpSsl:{SmtpSsl};StartTls:{StartTls};SmtpPort:{SmtpPort};SmtpServer:{SmtpServer};AlwaysSecure:{AlwaysSecure};SmtpAuth:{SmtpAuth};AutoReply:{InboundAutoReply}";
            }
        }

        public string GetDomainFromMailAddress()
        {
            if (string.IsNullOrEmpty(MailAddress))
            {
                return string.Empty;
            }
            return MailAddress.Split('@').Last().Trim();
        }

        public bool IsRelay()
        {
            return MailBoxType == MailBoxType.DefaultRelay || MailBoxType == MailBoxType.Relay;
        }

        /// <summary>
        /// Returns null when nothing fits, and replayAllowed left null counts as true. When the
        /// domain has more than two dot parts and EboksMaterialTypes has entries, the answer comes
        /// only from that list, even when it is null. Otherwise DigitalPostConfig is searched.
        /// </summary>
        public EboksMaterialType GetContentType(string mailaddress, bool? replayAllowed = null)
        {
            // The recipient counts as CPR when its local part, with hyphens removed, is exactly 10
            // characters. "123456-7890@x" gives "1234567890" and so CPR; any other length is
            // treated as CVR.
            bool isCpr = mailaddress.Split(new[] { "@" }, StringSplitOptions.RemoveEmptyEntries).First().Trim().Replace("-", "").Length == 10;

            var matreialstring = mailaddress.GetMailDomain();
            if (matreialstring.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries).Length > 2)
            {
                //get first part of mail and use as type
                if (EboksMaterialTypes != null && EboksMaterialTypes.Count > 0)
                {
                    // The text before the first dot is the material type: a domain value of
                    // "abc.example.dk" (three parts) gives "abc".
                    var index = matreialstring.IndexOf(".", 0);
                    var matrialType = matreialstring.Substring(0, index);

                    // The first entry wins if it allows this recipient kind (Cvr for non-CPR, Cpr
                    // for CPR) and its Name or Type equals the material type, ignoring case.
                    return
                        EboksMaterialTypes.FirstOrDefault(
                            m =>
                                ((!isCpr && m.Cvr) || (m.Cpr & isCpr)) &&
                                (m.Name.Equals(matrialType, StringComparison.InvariantCultureIgnoreCase) ||
                                 m.Type.Equals(matrialType, StringComparison.InvariantCultureIgnoreCase)));
                }
            }

            if (string.IsNullOrWhiteSpace(DigitalPostConfig))
            {
                return null;
            }
            
            // Lines are split on Environment.NewLine, so a config using other line endings stays a
            // single line. Each line is filtered before its spaces are removed; the lines that
            // remain are then stripped of spaces and rejoined.
            var excludeSpace = DigitalPostConfig.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries)
                .Where(s =>  IncludeDkalString(isCpr, s, replayAllowed ?? true)).Select(s => s.Trim().Replace(" ", "")).JoinToString(Environment.NewLine);
            // Only the first match in the joined text is used, so line order decides. Given
            // "CVR=##DKALIndholdstype=12##" and "CPR=##DKALIndholdstype=7##", a CVR recipient with
            // reply allowed drops the CPR line and gets Type "12". Spaced forms such as "##
            // DKALIndholdstype = 12 ##" still match, because the spaces are already gone.
            var pattern = @"##DKALIndholdstype=(\d+)##";
            if (!Regex.IsMatch(excludeSpace, pattern, RegexOptions.IgnoreCase))
            {
                return null;
            }
            var type = Regex.Match(excludeSpace, pattern, RegexOptions.IgnoreCase).Groups[1].Value;
            return new EboksMaterialType{Lookup = true, Type = type};

        }

        /// <summary>
        /// Keeps a config line unless its trimmed start, ignoring case, marks it for the other
        /// recipient kind or the other reply mode. Lines with none of the four prefixes are always
        /// kept. "CVR=" never matches "CVRNOREPLY=" because their fourth characters differ, so the
        /// two prefixes stay distinct.
        /// </summary>
        private static bool IncludeDkalString(bool isCpr, string s, bool allowReply)
        {
            if (!isCpr)
            {
                if (s.Trim().StartsWith("CPR=", true, System.Globalization.CultureInfo.InvariantCulture) ||
                    s.Trim().StartsWith("CPRNOREPLY=", true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    return false;
                }
                // For a CVR recipient, reply allowed drops CVRNOREPLY= lines and keeps CVR= lines;
                // reply disallowed does the opposite.
                return !s.Trim().StartsWith(allowReply ? "CVRNOREPLY=" : "CVR=", true,
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            // For a CPR recipient, every CVR line drops, and the CPR prefix of the unwanted reply
            // mode drops, just as in the CVR branch.
            return !(s.Trim().StartsWith("CVR=", true, System.Globalization.CultureInfo.InvariantCulture) || s.Trim().StartsWith("CVRNOREPLY=", true, System.Globalization.CultureInfo.InvariantCulture) || s.Trim().StartsWith(allowReply ? "CPRNOREPLY=" : "CPR=", true,
                System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}

/*
 * Stores one mailbox of a customer as a database row, whose schema automatic migration builds from
 * these properties, so adding, removing or renaming a property changes the MailBoxes table.
 * Display sender name and customer together form the key, so two customers may share a name but
 * one customer cannot have the name twice. Most properties match DorneNia.Types.MailBox by name
 * and type. The password is kept encrypted in AuthorizationData and the material types as a JSON
 * string, so both must be converted when a row is mapped to or from that type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DorneNia.EnumTypes;

namespace LorveTix.Entities
{
    /// <summary>
    /// Stored settings of one mailbox of a customer, as <see cref="DorneNia.Types.MailBox" />
    /// without the plain mail-account password.
    /// </summary>
    public class MailBox
    {
        /// <summary>
        /// First part of the composite key. Column Order fixes the key order as display sender
        /// name, then customer, and key lookups such as Find must pass the values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string DisplaySenderName { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        /// <summary>
        /// Enum columns hold the member's underlying integer, so renumbering members of these enums
        /// would change what existing rows mean.
        /// </summary>
        public MailBoxType MailBoxType { get; set; }
        public ReceiptMailType ReceiptMailType { get; set; }
        public SaveCopyOfOutboundEmailInSentItemsFolderType SaveOutboundEmailInSentItems { get; set; }
        public ReceiptMailRecipient ErrorReceiptMailRecipient { get; set; }
        public ReceiptMailRecipient SuccessReceiptMailRecipient { get; set; }

        /// <summary>
        /// The mail-account password encrypted with the root password; written and read only
        /// through <see cref="LorveTix.Services.MailBoxAuthorizationData" />.
        /// </summary>
        public string AuthorizationData { get; set; }

        /// <summary>
        /// Encrypted with the plain mail-account password.
        /// </summary>
        public string SmtpPasswordToMailAccount { get; set; }
        public string Username { get; set; }
        public string SmtpUsername { get; set; }
        public string ImapServer { get; set; }
        public bool SupportTunnelmail { get; set; }
        public string MailAddress { get; set; }
        public string InboundMailAliases { get; set; }
        public string SmtpMailAddress { get; set; }
        public int ImapPort { get; set; }
        public int SendBufferSize { get; set; }
        /// <summary>
        /// Non-nullable ints read back as a number, and a new entity holds zero until a value is
        /// set.
        /// </summary>
        public int ConnectTimeout { get; set; }
        public bool ImapSsl { get; set; }
        public bool SmtpSsl { get; set; }
        public bool StartTls { get; set; }
        public bool ImapStartTls { get; set; }
        public int SmtpPort { get; set; }
        public string SmtpServer { get; set; }
        /// <summary>
        /// Unlike DorneNia.Types.MailBox, this entity sets no default in a constructor, so a new
        /// entity starts with AlwaysSecure false until a value is copied in.
        /// </summary>
        public bool AlwaysSecure { get; set; }
        public string SmtpAuth { get; set; }
        public string SmtpDomain { get; set; }
        public string ImapAuth { get; set; }
        public string ImapDomain { get; set; }
        public string DigitalPostConfig { get; set; }
        public bool InboundAutoReply { get; set; }
        public string InboundAutoReplySubjectPrefix { get; set; }
        public string InboundAutoReplyBody { get; set; }
        public string SubjectTagLinkage { get; set; }
        public bool SendAsMailBox { get; set; }
        public string ExchangePickupFolder { get; set; }
        public string SubjectTagForceSignOnly { get; set; }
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

        /// <summary>
        /// JSON of a list of <see cref="DorneNia.Types.EboksMaterialType" />.
        /// </summary>
        public string EboksMaterialTypes { get; set; }
        public string RelayDomain { get; set; }
        public string SmtpClientCertificateThumbprint { get; set; }
        public string MsipLabel { get; set; }
        public string AlternativeExchangeRestVersion { get; set; }
        public string AlternativeExchangeRestApplicationId { get; set; }
        public string AlternativeExchangeRestTenantId { get; set; }
        /// <summary>
        /// Kept as a string here, as in DorneNia.Types.MailBox, so the entity never parses it as a
        /// number.
        /// </summary>
        public string AlternativeExchangeRestMaxNumberOfMailsPerCycle { get; set; }
        public string AlternativeExchangeRestCertificateRfc822NameOrThumbprint { get; set; }
        public string AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover { get; set; }
        public string AlternativeUnconfiguredMailboxExchangeGroup { get; set; }
        public string AlternativeInboxNames { get; set; }
        /// <summary>
        /// The last property of the entity; a property added after it also becomes a column through
        /// automatic migration.
        /// </summary>
        public string JunkEmailFolderNames { get; set; }
    }
}

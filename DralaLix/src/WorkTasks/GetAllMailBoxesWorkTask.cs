/*
 * Reads every mailbox of a customer from the repository and converts each stored entity into the
 * mailbox type, including credentials obtained through the crypto service. Execute defaults a
 * blank Customer to "default", maps each entity through the static ConverterToMailBoxType with the
 * injected crypto service and root password, and sorts the result. The converter copies fields one
 * to one, fills defaults for a few blank ones and parses the stored material-type JSON. It then
 * derives the mailbox password and, from it, the SMTP password, so those two steps must keep their
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using SyraVan.Crypto;
using LorveTix.Services;
using Newtonsoft.Json;
using DorneNia.Extensions;
using MailBox = DorneNia.Types.MailBox;
using MailBoxEntity = LorveTix.Entities.MailBox;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllMailBoxesWorkTask))]
    public class GetAllMailBoxesWorkTask : IWorkTask
    {
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly ICryptoService crypto;
        private readonly IRootPassword rootPassword;

        /// <summary>
        /// Leaves the repository, crypto service and root password null; Execute calls into all
        /// three, so it needs the three-argument constructor.
        /// </summary>
        public GetAllMailBoxesWorkTask()
        {

        }

        public GetAllMailBoxesWorkTask(IMailBoxRepository mailBoxRepository, ICryptoService crypto, IRootPassword rootPassword)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.crypto = crypto;
            this.rootPassword = rootPassword;
        }

        public string Customer { get; set; }
        /// <summary>
        /// Output of Execute, replaced on each run; only Execute sets it.
        /// </summary>
        public List<MailBox> MailBoxes { get; private set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Send-as mailboxes sort under key 100 and all others under the numeric value of
            // MailBoxType, so send-as entries come after every type whose value is below 100. Ties
            // are ordered by DisplaySenderName: a type valued 1 named "B" precedes one valued 1
            // named "C", and both precede any send-as box.
            MailBoxes = mailBoxRepository.GetAllByCustomer(Customer).ToList().Select(m => ConverterToMailBoxType(m,rootPassword,crypto)).OrderBy(m => 
                m.SendAsMailBox ? 100 : (int)m.MailBoxType).ThenBy(m => m.DisplaySenderName).ToList();
        }

        /// <summary>
        /// Static, so it can be called without an instance; it reads no fields, which is why the
        /// root password and crypto service are passed in.
        /// </summary>
        public static MailBox ConverterToMailBoxType(MailBoxEntity mailBox, IRootPassword rootPassword, ICryptoService crypto)
        {
       
            // Most properties are copied as they are. ImapAuth becomes "LOGIN" when blank, while
            // JunkEmailFolderNames gets its two-name default only when null, so an empty string is
            // kept. EboksMaterialTypes is an empty list when the stored JSON is blank. Otherwise
            // it is the parsed list ordered by Order, with a null Order sorting last through
            // int.MaxValue, then by Name: orders 2, null, 1 come out as 1, 2, null.
            var mb = new MailBox
            {
                CustomerAlias = mailBox.Customer,
                AlwaysSecure = mailBox.AlwaysSecure,
                ImapServer = mailBox.ImapServer,
                ConnectTimeout = mailBox.ConnectTimeout,
                DisplaySenderName = mailBox.DisplaySenderName,
                ImapPort = mailBox.ImapPort,
                ImapSsl = mailBox.ImapSsl,
                MailBoxType = mailBox.MailBoxType,
                SendBufferSize = mailBox.SendBufferSize,
                SmtpAuth = mailBox.SmtpAuth,
                SmtpDomain = mailBox.SmtpDomain,
                InboundMailAliases = mailBox.InboundMailAliases,
                ImapAuth = string.IsNullOrWhiteSpace(mailBox.ImapAuth) ? "LOGIN" : mailBox.ImapAuth,
                ImapDomain = mailBox.ImapDomain,
                DigitalPostConfig = mailBox.DigitalPostConfig,
                SmtpMailAddress = mailBox.SmtpMailAddress,
                MailAddress = mailBox.MailAddress,
                SmtpPort = mailBox.SmtpPort,
                SmtpServer = mailBox.SmtpServer,
                SmtpSsl = mailBox.SmtpSsl,
                StartTls = mailBox.StartTls,
                ImapStartTls = mailBox.ImapStartTls,
                
                Username = mailBox.Username,
                SmtpUsername = mailBox.SmtpUsername,
                ReceiptMailType = mailBox.ReceiptMailType,
                SaveOutboundEmailInSentItems = mailBox.SaveOutboundEmailInSentItems,
                SuccessReceiptMailRecipient = mailBox.SuccessReceiptMailRecipient,
                ErrorReceiptMailRecipient = mailBox.ErrorReceiptMailRecipient,
                InboundAutoReply = mailBox.InboundAutoReply,
                VisibleInAddIn = mailBox.VisibleInAddIn,
                RelayDomain = mailBox.RelayDomain,
                SmtpClientCertificateThumbprint = mailBox.SmtpClientCertificateThumbprint,
                MsipLabel = mailBox.MsipLabel,
                UseInboundEwsInsteadOfSmtp = mailBox.UseInboundEwsInsteadOfSmtp,
                UseExchangeRestInsteadOfImap = mailBox.UseExchangeRestInsteadOfImap,
                UseEwsImpersonationOnMailBox = mailBox.UseEwsImpersonationOnMailBox,
                InboundAutoReplySubjectPrefix = mailBox.InboundAutoReplySubjectPrefix,
                InboundAutoReplyBody = mailBox.InboundAutoReplyBody,
                SubjectTagLinkage = mailBox.SubjectTagLinkage,
                SendAsMailBox = mailBox.SendAsMailBox,
                SubjectTagForceSignOnly = mailBox.SubjectTagForceSignOnly,
                
                EboksRestSysId = mailBox.EboksRestSysId,
                EboksSignatureSysId = mailBox.EboksSignatureSysId,
                EboksRestSignedListSysId = mailBox.EboksRestSignedListSysId,
                EboksRestPublicRegisterSysId = mailBox.EboksRestPublicRegisterSysId,
                EboksCprReplyMaterialType = mailBox.EboksCprReplyMaterialType,
                EboksCvrReplyMaterialType = mailBox.EboksCvrReplyMaterialType,
                DisableSmime = mailBox.DisableSmime,
                SupportTunnelmail = mailBox.SupportTunnelmail,
                
                AlternativeExchangeRestVersion = mailBox.AlternativeExchangeRestVersion,
                AlternativeExchangeRestApplicationId = mailBox.AlternativeExchangeRestApplicationId,
                AlternativeExchangeRestTenantId = mailBox.AlternativeExchangeRestTenantId,
                AlternativeExchangeRestMaxNumberOfMailsPerCycle = mailBox.AlternativeExchangeRestMaxNumberOfMailsPerCycle,
                AlternativeExchangeRestCertificateRfc822NameOrThumbprint = mailBox.AlternativeExchangeRestCertificateRfc822NameOrThumbprint,

                AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover = mailBox.AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover,
                AlternativeUnconfiguredMailboxExchangeGroup = mailBox.AlternativeUnconfiguredMailboxExchangeGroup,
                
                AlternativeInboxNames = mailBox.AlternativeInboxNames,

                JunkEmailFolderNames = mailBox.JunkEmailFolderNames ?? "Junk Email;Uønsket mail",
                ExchangePickupFolder = mailBox.ExchangePickupFolder,

                EboksRestAlternativeCertRfc822NameOrThumbprint = mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint,
                EboksMaterialTypes = string.IsNullOrWhiteSpace(mailBox.EboksMaterialTypes)? new List<EboksMaterialType>(): JsonConvert.DeserializeObject<List<EboksMaterialType>>(mailBox.EboksMaterialTypes).OrderBy(e => e.Order ?? int.MaxValue).ThenBy(e => e.Name).ToList()
            };

            // Computed before the SMTP password, because that step uses this value both as its
            // fallback and as its decryption key.
            mb.PasswordToMailAccount = MailBoxAuthorizationData.GetAuthorizationData(crypto, rootPassword.GetPassword(), mailBox);
            
            // A blank stored SMTP password reuses the mailbox password. Otherwise the stored value
            // is decrypted with the mailbox password as key, passing 256 when IsAesEncryptedWithIv
            // reports true and 128 when it does not.
            mb.SmtpPasswordToMailAccount = string.IsNullOrWhiteSpace(mailBox.SmtpPasswordToMailAccount) ? mb.PasswordToMailAccount :
                     mailBox.SmtpPasswordToMailAccount.IsAesEncryptedWithIv()? crypto.Decrypt(mailBox.SmtpPasswordToMailAccount, mb.PasswordToMailAccount, 256) : crypto.Decrypt(mailBox.SmtpPasswordToMailAccount, mb.PasswordToMailAccount,128);

            // Overrides the SmtpUsername copied in the initializer, falling back to Username when
            // the stored one is blank.
            mb.SmtpUsername = string.IsNullOrWhiteSpace(mailBox.SmtpUsername) ? mailBox.Username : mailBox.SmtpUsername;
            return mb;
        }
    }
}

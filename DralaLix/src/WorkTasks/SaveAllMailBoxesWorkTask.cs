/*
 * Validates a customer's full set of mailbox definitions and then replaces that customer's stored
 * mailboxes with it. Execute first defaults a blank customer, then runs ValidateMailBoxes, which
 * throws on the first broken rule before anything is deleted. Once validation passes,
 * redistribution actions naming no submitted mailbox are deleted, the stored mailboxes are
 * removed, and each submitted mailbox is inserted as a new entity with encrypted passwords. A
 * latest-update time is recorded last. Validation checks rules within each mailbox, across all
 * submitted mailboxes, and against NgDP organisations, Mit.dk organisations and unconfigured
 * addresses stored for the same customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using DorneNia.Validation;
using LorveTix.Repositories;
using LorveTix.Services;
using SyraVan.Crypto;
using LorveTix.Entities;
using System.Text.RegularExpressions;
using DorneNia.EnumTypes;
using Newtonsoft.Json;
using MailBox = DorneNia.Types.MailBox;
using MailBoxEntity = LorveTix.Entities.MailBox;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// The attribute passes the class's own type, so the container registration is keyed on this
    /// concrete class.
    /// </summary>
    [Service(typeof(SaveAllMailBoxesWorkTask))]
    public class SaveAllMailBoxesWorkTask : IWorkTask
    {
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly ICryptoService crypto;
        /// <summary>
        /// Supplies the key used to encrypt each mailbox's mail-account password in Execute.
        /// </summary>
        private readonly IRootPassword rootPassword;
        /// <summary>
        /// Only actions for the current customer are read, and only those that name no submitted
        /// mailbox are deleted.
        /// </summary>
        private readonly IRedistributionActionRepository redistributionActionRepository;
        /// <summary>
        /// Stamped once, after every mailbox has been inserted.
        /// </summary>
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        /// <summary>
        /// Read only during validation, to find stored unconfigured addresses that would clash with
        /// the submitted mailbox addresses or aliases.
        /// </summary>
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        /// <summary>
        /// Read only during validation, to find main mailbox addresses that must still exist after
        /// the save.
        /// </summary>
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;
        private readonly IMitdkOrganisationRepository mitdkOrganisationRepository;

        // To be used by the container
        public SaveAllMailBoxesWorkTask()
        {

        }

        /// <summary>
        /// Execute and its validation use all eight fields, so an instance that runs Execute needs
        /// this constructor rather than the parameterless one.
        /// </summary>
        public SaveAllMailBoxesWorkTask(IMailBoxRepository mailBoxRepository, ICryptoService crypto, IRootPassword rootPassword, IRedistributionActionRepository redistributionActionRepository, IDatabaseUpdateRepository databaseUpdateRepository, IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository, INgDpOrganisationRepository ngDpOrganisationRepository, IMitdkOrganisationRepository mitdkOrganisationRepository)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.crypto = crypto;
            this.rootPassword = rootPassword;
            this.redistributionActionRepository = redistributionActionRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
            this.mitdkOrganisationRepository = mitdkOrganisationRepository;
        }


        /// <summary>
        /// A null or whitespace value is overwritten with "default" when Execute runs, and that
        /// value is then used for every repository query and every stored entity.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// The complete target set for the customer: any stored mailbox that is not in this list is
        /// gone after Execute.
        /// </summary>
        public List<MailBox> MailBoxes { get; set; }

        /// <summary>
        /// Replaces every mailbox of one customer with MailBoxes, storing the passwords encrypted.
        /// Validation runs before the delete, so a rejected list leaves the stored set untouched.
        /// </summary>
        public void Execute()
        {
            // This runs before validation because the NgDP, Mit.dk and unconfigured-address checks
            // query their repositories by Customer.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Any failure throws, so no redistribution action or mailbox is touched when the list
            // is rejected.
            ValidateMailBoxes();

            // Redistribution actions that refer to none of the saved mailboxes are removed.
            redistributionActionRepository.GetAllByCustomer(Customer).Where(RedistributionActionPartOfMailBox).ToList().ForEach(redistributionActionRepository.Delete);

            // The root password is fetched once and reused as the encryption key for every mailbox
            // in the loop.
            var password = rootPassword.GetPassword();
            // All of the customer's mailboxes are deleted before any insert, so each mailbox is
            // written as a fresh row rather than updated.
            mailBoxRepository.DeleteByCustomer(Customer);

            foreach (var m in MailBoxes)
            {
                // Passwords are left out of the initializer and set below. EboksMaterialTypes is
                // stored as a Newtonsoft JSON string, and a null list stays null rather than
                // becoming "[]".
                var mailBox = new MailBoxEntity
                {
                    Customer = Customer,
                    AlwaysSecure = m.AlwaysSecure,
                    ImapServer = m.ImapServer,
                    ConnectTimeout = m.ConnectTimeout,
                    DisplaySenderName = m.DisplaySenderName,
                    ImapPort = m.ImapPort,
                    ImapSsl = m.ImapSsl,
                    MailBoxType = m.MailBoxType,
                    SendBufferSize = m.SendBufferSize,
                    SmtpAuth = m.SmtpAuth,
                    SmtpDomain = m.SmtpDomain,
                    InboundMailAliases = m.InboundMailAliases,
                    ImapAuth = m.ImapAuth,
                    ImapDomain = m.ImapDomain,
                    DigitalPostConfig = m.DigitalPostConfig,
                    SmtpMailAddress = m.SmtpMailAddress,
                    MailAddress = m.MailAddress,
                    SmtpPort = m.SmtpPort,
                    SmtpServer = m.SmtpServer,
                    SmtpSsl = m.SmtpSsl,
                    StartTls = m.StartTls,
                    ImapStartTls = m.ImapStartTls,
                    Username = m.Username,
                    SmtpUsername = m.SmtpUsername,
                    ReceiptMailType = m.ReceiptMailType,
                    SaveOutboundEmailInSentItems = m.SaveOutboundEmailInSentItems,
                    SuccessReceiptMailRecipient = m.SuccessReceiptMailRecipient,
                    ErrorReceiptMailRecipient = m.ErrorReceiptMailRecipient,
                    InboundAutoReply = m.InboundAutoReply,
                    VisibleInAddIn = m.VisibleInAddIn,
                    RelayDomain = m.RelayDomain,
                    SmtpClientCertificateThumbprint = m.SmtpClientCertificateThumbprint,
                    MsipLabel = m.MsipLabel,
                    UseInboundEwsInsteadOfSmtp = m.UseInboundEwsInsteadOfSmtp,
                    UseExchangeRestInsteadOfImap = m.UseExchangeRestInsteadOfImap,
                    UseEwsImpersonationOnMailBox = m.UseEwsImpersonationOnMailBox,
                    InboundAutoReplySubjectPrefix = m.InboundAutoReplySubjectPrefix,
                    InboundAutoReplyBody = m.InboundAutoReplyBody,
                    SubjectTagLinkage = m.SubjectTagLinkage,
                    SendAsMailBox = m.SendAsMailBox,
                    SubjectTagForceSignOnly = m.SubjectTagForceSignOnly,
                    EboksRestSysId = m.EboksRestSysId,
                    EboksSignatureSysId = m.EboksSignatureSysId,
                    EboksRestSignedListSysId = m.EboksRestSignedListSysId,
                    EboksRestPublicRegisterSysId = m.EboksRestPublicRegisterSysId,
                    EboksCprReplyMaterialType = m.EboksCprReplyMaterialType,
                    EboksCvrReplyMaterialType = m.EboksCvrReplyMaterialType,
                    DisableSmime = m.DisableSmime,
                    SupportTunnelmail = m.SupportTunnelmail,
                    AlternativeExchangeRestVersion = m.AlternativeExchangeRestVersion,
                    AlternativeExchangeRestApplicationId = m.AlternativeExchangeRestApplicationId,
                    AlternativeExchangeRestTenantId = m.AlternativeExchangeRestTenantId,
                    AlternativeExchangeRestMaxNumberOfMailsPerCycle = m.AlternativeExchangeRestMaxNumberOfMailsPerCycle,
                    AlternativeExchangeRestCertificateRfc822NameOrThumbprint = m.AlternativeExchangeRestCertificateRfc822NameOrThumbprint,
                    AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover = m.AlternativeEwsExchangeServiceUrlInsteadOfAutodiscover,
                    AlternativeUnconfiguredMailboxExchangeGroup = m.AlternativeUnconfiguredMailboxExchangeGroup,
                    AlternativeInboxNames = m.AlternativeInboxNames,
                    JunkEmailFolderNames = m.JunkEmailFolderNames,
                    ExchangePickupFolder = m.ExchangePickupFolder,
                    EboksRestAlternativeCertRfc822NameOrThumbprint = m.EboksRestAlternativeCertRfc822NameOrThumbprint,
                    EboksMaterialTypes = m.EboksMaterialTypes == null ? null : JsonConvert.SerializeObject(m.EboksMaterialTypes)
                };

                // The reverse of GetAllMailBoxesWorkTask: the mail-account password is encrypted
                // with the root password, and an SMTP password that differs from it is encrypted
                // with the mail-account password (256 with IV); an equal or blank one is not stored.
                MailBoxAuthorizationData.UpdateAuthorizationData(crypto, password, m.PasswordToMailAccount, mailBox);
                mailBox.SmtpPasswordToMailAccount = string.IsNullOrWhiteSpace(m.SmtpPasswordToMailAccount) || m.SmtpPasswordToMailAccount == m.PasswordToMailAccount
                    ? null
                    : crypto.Encrypt(m.SmtpPasswordToMailAccount, m.PasswordToMailAccount, 256, true);

                // One insert per submitted mailbox, in list order.
                mailBoxRepository.Insert(mailBox);
            }

            // Reached only if every insert succeeded. Otherwise the exception skips the timestamp.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        /// <summary>
        /// Each check throws a plain Exception with a message on the first violation, so the caller
        /// sees only the first rule broken. The order matters in places: the Single call further
        /// down depends on the earlier exactly-one check.
        /// </summary>
        private void ValidateMailBoxes()
        {
            // DisplaySenderName must be specified

            if (MailBoxes.Exists(m => string.IsNullOrWhiteSpace(m.DisplaySenderName)))
                throw new Exception("The display name must be specified for a Mailbox");

            // Names are compared exactly and case-sensitively. For example, three mailboxes named
            // "Sales", "Sales" and "Support" form two groups against a count of three, so this
            // throws, while "Sales" and "sales" would pass. Redistribution actions are also
            // matched by this name.
            if (MailBoxes.GroupBy(m => m.DisplaySenderName).Count() != MailBoxes.Count)
                throw new Exception("The display name for a Mailbox must be unique for a customer");

            // Together with the checks at 172 and 175, a SendAs mailbox must be a SecuredMailBox,
            // there may be at most one, and it may not be visible in the add-in.
            if (MailBoxes.Any(m => m.SendAsMailBox && m.MailBoxType != MailBoxType.SecuredMailBox))
                throw new Exception("Only a secure mailbox must be marked as SendAs Mailbox");

            if (MailBoxes.Count(m => m.MailBoxType == MailBoxType.SecuredTemplate) > 1)
                throw new Exception("Only one secured template may exist");

            if (MailBoxes.Count(m => m.SendAsMailBox) > 1)
                throw new Exception("Only one secure mailbox must be marked as SendAs Mailbox");

            if (MailBoxes.Any(m => m.SendAsMailBox && m.VisibleInAddIn))
                throw new Exception("A secure mailbox marked as SendAs Mailbox may not be marked as visible in AddIn");

            if (MailBoxes.Count(m => m.MailBoxType == MailBoxType.DefaultRelay) > 1)
                throw new Exception("Only on DefaultRelay may be specified");

            // IsNullOrEmpty is used here and at 184, so a whitespace-only RelayDomain counts as
            // specified in both checks.
            if (MailBoxes.Any(m => m.MailBoxType != MailBoxType.DefaultRelay && m.MailBoxType != MailBoxType.Relay && !string.IsNullOrEmpty(m.RelayDomain)))
                throw new Exception("RelayDomain may only be specified for DefaultRelay and Relay");

            if (MailBoxes.Any(m => (m.MailBoxType == MailBoxType.DefaultRelay || m.MailBoxType == MailBoxType.Relay) && string.IsNullOrEmpty(m.RelayDomain)))
                throw new Exception("RelayDomain must be specified for DefaultRelay and Relay");

            // A missing address and a malformed one are both rejected for these five types. Other
            // types may leave SmtpMailAddress empty.
            if (MailBoxes.Any(m => (m.MailBoxType == MailBoxType.SystemMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox || m.MailBoxType == MailBoxType.AutoReplyMailBox || m.MailBoxType == MailBoxType.AutoReplyDomainMailBox || m.MailBoxType == MailBoxType.SecuredMailBox) && (string.IsNullOrEmpty(m.SmtpMailAddress) || !EmailValidation.IsValid(m.SmtpMailAddress))))
                throw new Exception("A valid SmtpMailAddress must be specified for SystemMailBox, SecuredDefaultTunnelMailBox, AutoReplyMailBox, AutoReplyDomainMailBox and SecuredMailBoxes");

            // Relay domains are compared exactly. For example, two relay-type mailboxes with
            // "a.dk" and "a.dk" give 1 distinct value against a count of 2, so this throws.
            if (MailBoxes.Where(m => m.MailBoxType == MailBoxType.DefaultRelay || m.MailBoxType == MailBoxType.Relay).Select(m => m.RelayDomain).Distinct().Count() != MailBoxes.Count(m => m.MailBoxType == MailBoxType.DefaultRelay || m.MailBoxType == MailBoxType.Relay))
                throw new Exception("The RelayDomain must be unique for each Relay and DefaultRelay");

            // With the next check, every valid list holds at least two mailboxes: one
            // SystemMailBox and one SecuredDefaultTunnelMailBox.
            if (MailBoxes.Count(m => m.MailBoxType == MailBoxType.SystemMailBox) != 1)
                throw new Exception("There always has to be one an only one System MailBox");

            if (MailBoxes.Count(m => m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) != 1)
                throw new Exception("There always has to be one an only one Secure Default Tunnel MailBox");

            if (MailBoxes.Count(m => m.MailBoxType == MailBoxType.AutoReplyMailBox) > 1)
                throw new Exception("Only one AutoReply MailBox is allowed");

            // The check covers every mailbox type that has a non-blank label. Blank labels are
            // ignored, so any number of mailboxes may leave the label empty.
            if (MailBoxes.Where(m => !string.IsNullOrWhiteSpace(m.MsipLabel)).GroupBy(m => m.MsipLabel).Any(g => g.Count() > 1))
                throw new Exception("The MSIP label must be unique accross all secure mailboxes");

            // Single cannot fail here, because the check at 196 already required exactly one such
            // mailbox.
            var tunnelmailbox = MailBoxes.Single(m => m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox);

            if (MailBoxes.Any(m => m.MailBoxType == MailBoxType.SecuredMailBox && m.SupportTunnelmail && tunnelmailbox.MailAddress.GetMailDomain().Equals(m.MailAddress.GetMailDomain())))
                throw new Exception("A SecureMailbox market to SupportTunnelmail may not have the same mail domain as the SecuredDefaultTunnelMailBox");

            if (MailBoxes.Any(m => m.MailBoxType != MailBoxType.SecuredMailBox && m.SupportTunnelmail))
                throw new Exception("Only a SecureMailbox can be market to SupportTunnelmail");

            // Domains are lowercased before grouping, so "X.dk" and "x.dk" on two
            // tunnel-supporting SecuredMailBoxes count as the same domain.
            if (MailBoxes.Where(m => m.MailBoxType == MailBoxType.SecuredMailBox && m.SupportTunnelmail).GroupBy(m => m.MailAddress.GetMailDomain().ToLowerInvariant()).Any(g => g.Count() > 1))
                throw new Exception("A SecureMailbox market to SupportTunnelmail must have unique mail domain (compared to other SecureMailboxes marked to SupportTunnelmail)");


            // Material types from all mailboxes are pooled and grouped by Type. A group is
            // reported when it holds both signing and non-signing entries. For example, Type "12"
            // with Sign=true in one mailbox and Sign=false in another lists "12". The same Type
            // with matching Sign in several mailboxes is allowed.
            var listOfEboksMaterialTypesWhereSignIsMixedInsideTheGroup = MailBoxes.SelectMany(m => m.EboksMaterialTypes ?? new List<EboksMaterialType>()).GroupBy(e => e.Type).Where(g => !g.All(e => e.Sign) && !g.All(e => !e.Sign)).Select(g => g.Key).ToList();
            if (listOfEboksMaterialTypesWhereSignIsMixedInsideTheGroup.Any())
                throw new Exception("The following eBoks contenttype values have been used for both signing and message which is not allowed: " + listOfEboksMaterialTypesWhereSignIsMixedInsideTheGroup.JoinToString(","));

            // The same mixed-Sign rule applied to Name instead of Type.
            var listOfEboksMaterialTypesNameWhereSignIsMixedInsideTheGroup = MailBoxes.SelectMany(m => m.EboksMaterialTypes ?? new List<EboksMaterialType>()).GroupBy(e => e.Name).Where(g => !g.All(e => e.Sign) && !g.All(e => !e.Sign)).Select(g => g.Key).ToList();
            if (listOfEboksMaterialTypesNameWhereSignIsMixedInsideTheGroup.Any())
                throw new Exception("The following eBoks contenttype names have been used for both signing and message which is not allowed: " + listOfEboksMaterialTypesNameWhereSignIsMixedInsideTheGroup.JoinToString(","));

            // Lowercased aliases and addresses from every mailbox are gathered in the loop and
            // checked for clashes after it.
            var allMailAliaes = new List<string>();
            var allMailAddressesAcrossMailBoxes = new List<string>();
            foreach (var mailbox in MailBoxes)
            {
                // A blank MailAddress is allowed. Only a non-blank one has to be a valid address.
                if (!string.IsNullOrWhiteSpace(mailbox.MailAddress) && !EmailValidation.IsValid(mailbox.MailAddress))
                    throw new Exception("The MailAddress specified on mailbox " + mailbox.DisplaySenderName + " is not a valid mail address: " + mailbox.MailAddress + " (trimmed: " + mailbox.MailAddress.TrimmSpecialCharacters() + ")");

                var types = mailbox.EboksMaterialTypes ?? new List<EboksMaterialType>();

                foreach (var t in types)
                {
                    // Type must consist only of digits. For example, "0042" passes, while "-1" and
                    // "12a" are rejected.
                    if (string.IsNullOrWhiteSpace(t.Type) || !new Regex(@"^[0-9]+$").IsMatch(t.Type))
                    {
                        throw new Exception("The eboks material type for mailbox " + mailbox.DisplaySenderName + " must be a number for type: " + t.Type);
                    }
                    if (string.IsNullOrWhiteSpace(t.Name))
                        throw new Exception("The eboks material type for mailbox " + mailbox.DisplaySenderName + " must have a name");

                    // The name "NgDP" is reserved in any letter case, so "ngdp" is rejected too.
                    if (t.Name.Equals("NgDP", StringComparison.InvariantCultureIgnoreCase))
                        throw new Exception("The eboks material type name may not be NgDP in mailbox " + mailbox.DisplaySenderName);


                    if (!t.Cpr && !t.Cvr)
                        throw new Exception("All eboks material type for mailbox " + mailbox.DisplaySenderName + " must have Cvr, Cpr or both specified");
                }

                // This and the next check enforce uniqueness only within one mailbox. Across
                // mailboxes, repeats are allowed when their Sign values agree, per the checks at
                // 217 and 221.
                if (types.GroupBy(t => t.Type).Any(g => g.Count() > 1))
                    throw new Exception("All eboks material types for mailbox " + mailbox.DisplaySenderName + " must have a unique material types");

                if (types.GroupBy(t => t.Name).Any(g => g.Count() > 1))
                    throw new Exception("All eboks material types for mailbox " + mailbox.DisplaySenderName + " must have a unique names");

                var aliaes = (mailbox.InboundMailAliases ?? "").Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                if (aliaes.Any(m => !EmailValidation.IsValid(m)))
                    throw new Exception("InboundMailAliases for mailbox" + mailbox.DisplaySenderName + " must contain valid mail addressees separated by ;");

                allMailAliaes.AddRange(aliaes.Select(m => m.ToLower()));

                if (!string.IsNullOrWhiteSpace(mailbox.MailAddress))
                    allMailAddressesAcrossMailBoxes.Add(mailbox.MailAddress.ToLower());

                if (!string.IsNullOrWhiteSpace(mailbox.AlternativeExchangeRestMaxNumberOfMailsPerCycle))
                {
                    // int.TryParse accepts surrounding whitespace and a sign. For example, " 10 "
                    // passes, "abc" fails here, and "0" or "-5" fail on the next check.
                    if (!int.TryParse(mailbox.AlternativeExchangeRestMaxNumberOfMailsPerCycle, out var num))
                        throw new Exception("AlternativeExchangeRestMaxNumberOfMailsPerCycle for mailbox" + mailbox.DisplaySenderName + " must be a positive integer if specified");

                    if (num <= 0)
                        throw new Exception("AlternativeExchangeRestMaxNumberOfMailsPerCycle for mailbox" + mailbox.DisplaySenderName + " must be a positive integer if specified");

                }

                if (!string.IsNullOrWhiteSpace(mailbox.AlternativeExchangeRestVersion))
                {
                    var validVersions = "NotInUse;GraphAPI;Exchange2007_SP1;Exchange2010;Exchange2010_SP1;Exchange2010_SP2;Exchange2013;Exchange2013_SP1".Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    // The match is exact and case-sensitive, so "graphapi" is rejected while
                    // "GraphAPI" passes.
                    if (!validVersions.Any(v => v.Equals(mailbox.AlternativeExchangeRestVersion)))
                        throw new Exception("AlternativeExchangeRestVersion for mailbox" + mailbox.DisplaySenderName + " has an invalid value. Valid values are " + "NotInUse;GraphAPI;Exchange2007_SP1;Exchange2010;Exchange2010_SP1;Exchange2010_SP2;Exchange2013;Exchange2013_SP1");
                }
            }

            // Check that the mailboxes referenced by NgDP-organisations still exist
            foreach (var ngdpMainMailbox in ngDpOrganisationRepository.GetAllByCustomer(Customer).Select(o => o.ContactPoints.FirstOrDefault(c => c.ContactPointId.Length == 8)?.SecureMailBoxMailAddress).Where(m => !string.IsNullOrWhiteSpace(m)).Distinct().ToList())
            {
                // For each NgDP organisation, the address comes from its first contact point with
                // an 8-character ContactPointId. That address must equal, ignoring case, the
                // MailAddress of a submitted SecuredDefaultTunnelMailBox or SecuredMailBox.
                // Organisations without such an address are skipped.
                if (!MailBoxes.Exists(m => (m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox || m.MailBoxType == MailBoxType.SecuredMailBox) && m.MailAddress.Equals(ngdpMainMailbox, StringComparison.InvariantCultureIgnoreCase)))
                    throw new Exception(ngdpMainMailbox + " is configured as a main NgDP mailbox and can therefore not be deleted or have the mail address changed. Fix this before deleting or changing the mailbox");
            }

            // Check that the mailboxes referenced by Mit.dk-organisations still exist
            foreach (var mitdkMainMailbox in mitdkOrganisationRepository.GetAllByCustomer(Customer).Select(o => o.ContactPoints.FirstOrDefault(c => c.ContactPointId.Length == 8)?.SecureMailBoxMailAddress).Where(m => !string.IsNullOrWhiteSpace(m)).Distinct().ToList())
            {
                // Same rule as the NgDP check, applied to the customer's Mit.dk organisations.
                if (!MailBoxes.Exists(m => (m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox || m.MailBoxType == MailBoxType.SecuredMailBox) && m.MailAddress.Equals(mitdkMainMailbox, StringComparison.InvariantCultureIgnoreCase)))
                    throw new Exception(mitdkMainMailbox + " is configured as a main Mit.dk mailbox and can therefore not be deleted or have the mail address changed. Fix this before deleting or changing the mailbox");
            }

            var duplicates = allMailAliaes.GroupBy(m => m).FirstOrDefault(g => g.Count() > 1);
            if (duplicates != null)
                throw new Exception("InboundMailAliases specified on mailboxes must be unique across all mailboxes. " + duplicates.Key + " was found multiple places");

            // This also catches a mailbox that lists its own address as one of its aliases.
            var outboundMatchInboundMailAddress = allMailAddressesAcrossMailBoxes.FirstOrDefault(m => allMailAliaes.Any(a => a == m));
            if (outboundMatchInboundMailAddress != null)
                throw new Exception("The Mailbox Mailaddress " + outboundMatchInboundMailAddress + " was found specified as an InboundMailAliases. This is not allowed");

            // Concat is lazy, so this sequence is only enumerated inside the Any calls in the next
            // statement.
            var allConfiguredMailAddresses = allMailAddressesAcrossMailBoxes.Concat(allMailAliaes); // To make sure that  unconfigured mailaddresses are not being used as outbound or inbound aliases


            // Each stored unconfigured entry contributes its split aliases plus its MailAddress,
            // and blanks are dropped. The first one that matches any configured address or alias,
            // ignoring case, is reported.
            var unconfiguredMailAddressesDuplicate = mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer).SelectMany(m => (m.InboundMailAliases ?? "").Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { m.MailAddress })).Where(a => !string.IsNullOrWhiteSpace(a)).ToList().FirstOrDefault(m => allConfiguredMailAddresses.Any(a => m.Equals(a, StringComparison.InvariantCultureIgnoreCase)));
            if (unconfiguredMailAddressesDuplicate != null)
                throw new Exception("The mailaddress " + unconfiguredMailAddressesDuplicate + " was found on both configured mailboxes as mail address or inboundalias and as an unconfigured mail address. This is not allowed, because all mail addresses must be unique");

        }

        /// <summary>
        /// Determines whether the redistribution action passed as an argument is referenced by none of the configured mailboxes
        /// </summary>
        private bool RedistributionActionPartOfMailBox(RedistributionAction r)
        {
            // Used as the filter for deletion in Execute: it returns true only when no mailbox's
            // display name equals either FromMailBox or ToMailBox, compared case-sensitively.
            // Validation guarantees at least two mailboxes, so the list is never empty here.
            return MailBoxes.All(m => m.DisplaySenderName != r.FromMailBox && m.DisplaySenderName != r.ToMailBox);
        }
    }
}

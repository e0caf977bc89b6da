/*
 * Prepares a new installation. It optionally migrates mailboxes and tunnel mailboxes from an old
 * configuration file, then sets the root password and records the database update time. Migration
 * runs only when OldIxnebexPassword is given: the file's mailboxes are read with that password,
 * mapped to mailbox entities for the "default" customer with their account credentials stored
 * under the new Password, and the tunnel mailboxes are inserted as they are. The root password is
 * set after any inserts, on both paths.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using LorveTix.Services;

using DralaLix.MailboxFile;
using System;

namespace DralaLix.WorkTasks
{
    [Service(typeof(InitializeWorkTask), new Type[] { })]
    public class InitializeWorkTask : IWorkTask
    {

        private readonly IMailBoxRepository mailBoxRepository;
        private readonly ITunnelMailBoxRepository tunnelMailBoxRepository;
        private readonly ICryptoService crypto;
        private readonly IRootPassword rootPassword;
        private readonly IMailboxConfigurationFileService fileService;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;

        // Leaves every dependency null; Execute needs the injected constructor.
        public InitializeWorkTask() { }

        public InitializeWorkTask(IMailBoxRepository mailBoxRepository, ITunnelMailBoxRepository tunnelMailBoxRepository, ICryptoService crypto, IRootPassword rootPassword, IMailboxConfigurationFileService fileService, IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.tunnelMailBoxRepository = tunnelMailBoxRepository;
            this.crypto = crypto;
            this.rootPassword = rootPassword;
            this.fileService = fileService;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        // Becomes the root password and is also the password under which migrated mailbox
        // credentials are stored, so both use the same value.
        public string Password { get; set; }

        // Passed together with Password to SetPassword.
        public string IxnebexAccessRfc822NameOrThumbprint { get; set; }

        // Password for reading mailboxes from the old file; only needed when migrating.
        public string OldIxnebexPassword { get; set; }

        public void Execute()
        {         

            
            // An empty or null OldIxnebexPassword means a fresh install with no import.
            if(!string.IsNullOrEmpty(OldIxnebexPassword)) //Check if we should import old data. Used when upgrading from the old IXNEBEX
            {
                // Checked before any reading or insert, so a missing file leaves the repositories
                // untouched.
                if(!fileService.FileExist)
                {
                    throw new Exception("It is not possible to migrate the old IXNEBEX because the file can not be found!");
                }

                foreach (var m in fileService.ReadMailBoxesFromFile(OldIxnebexPassword))
                {
                    // Most settings are copied field by field. The receipt settings get fixed
                    // values (no receipt mail, both recipients), and every migrated mailbox
                    // belongs to the "default" customer.
                    var mail = new LorveTix.Entities.MailBox
                    {
                        AlwaysSecure = m.AlwaysSecure,
                        SmtpAuth = m.SmtpAuth,
                        DigitalPostConfig = m.DigitalPostConfig,
                        SmtpServer = m.SmtpServer,
                        MailBoxType = m.MailBoxType,
                        DisplaySenderName = m.DisplaySenderName,
                        ImapServer = m.ImapServer,
                        SmtpPort = m.SmtpPort,
                        ConnectTimeout = m.ConnectTimeout,
                        ImapPort = m.ImapPort,
                        ImapSsl = m.ImapSsl,
                        SendBufferSize = m.SendBufferSize,
                        SmtpMailAddress = m.SmtpMailAddress,
                        MailAddress = m.MailAddress,
                        SmtpSsl = m.SmtpSsl,
                        StartTls = m.StartTls,
                        ImapStartTls = m.ImapStartTls,
                        Username = m.Username,
                        ReceiptMailType = ReceiptMailType.None,
                        SuccessReceiptMailRecipient = ReceiptMailRecipient.BOTH,
                        ErrorReceiptMailRecipient = ReceiptMailRecipient.BOTH,
                        InboundAutoReply = m.InboundAutoReply,
                        VisibleInAddIn = m.VisibleInAddIn,
                        RelayDomain = m.RelayDomain,
                        SmtpClientCertificateThumbprint = m.SmtpClientCertificateThumbprint,
                        MsipLabel = m.MsipLabel,
                        UseInboundEwsInsteadOfSmtp = m.UseInboundEwsInsteadOfSmtp,
                        UseExchangeRestInsteadOfImap=m.UseExchangeRestInsteadOfImap,
                        UseEwsImpersonationOnMailBox=m.UseEwsImpersonationOnMailBox,
                        Customer = "default"
                    };

                    // Before the insert, the file's account password is stored on the entity
                    // through the crypto service and the new Password.
                    MailBoxAuthorizationData.UpdateAuthorizationData(crypto, Password, m.PasswordToMailAccount, mail);
                    mailBoxRepository.Insert(mail);
                }

                // Tunnel mailboxes are read without the old password and copied by name, domain
                // and mailbox.
                foreach (var t in fileService.ReadTunnalMailBoxesFromFile())
                {
                    var tunnel = new LorveTix.Entities.TunnelMailBox
                    {
                        Name = t.Name,
                        MailBoxDomaine = t.MailBoxDomaine,
                        MailBox = t.MailBox
                    };
                    tunnelMailBoxRepository.Insert(tunnel);
                }
            }

            // Runs on both paths, after any migration.
            rootPassword.SetPassword(Password, IxnebexAccessRfc822NameOrThumbprint);


            // Records the current time as the latest database update.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }


    }
}

/*
 * Turns an unconfigured mail address entry into a secured mailbox for a customer. It deletes the
 * matching address-and-aliases record and clones the customer's secured template mailbox. The
 * clone takes over the address and inbound aliases, gets fresh authorization data and is inserted,
 * and then the last-update time is stamped. A blank Customer becomes "default".
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using LorveTix.Services;

namespace DralaLix.WorkTasks
{
    [Service(typeof (ConvertToConfiguredMailboxWorkTask))]
    public class ConvertToConfiguredMailboxWorkTask : IWorkTask
    {
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly ICryptoService crypto;
        private readonly IRootPassword rootPassword;

        /// <summary>
        /// Leaves every dependency null, so an instance built this way can only carry Customer and
        /// the entry to convert; Execute needs the injected constructor.
        /// </summary>
        public ConvertToConfiguredMailboxWorkTask()
        {
        }

        public ConvertToConfiguredMailboxWorkTask(IMailBoxRepository mailBoxRepository, 
            IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository, 
            IDatabaseUpdateRepository databaseUpdateRepository, 
            ICryptoService crypto,
            IRootPassword rootPassword)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.crypto = crypto;
            this.rootPassword = rootPassword;
        }

        public string Customer { get; set; }
        public DorneNia.Types.MailAddressAndInboundAliases UnconfiguredMailboxToConvert { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // The address comparison ignores case, and more than one match makes SingleOrDefault
            // throw. A null UnconfiguredMailboxToConvert fails as soon as a record is compared.
            var maa =
                mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer)
                    .SingleOrDefault(m => m.MailAddress.Equals(UnconfiguredMailboxToConvert.MailAddress, StringComparison.InvariantCultureIgnoreCase));

            if (maa != null)
            {
                // The delete comes before the template check, so a missing template throws after
                // the record was already deleted in this unit of work. Under WorkManager that
                // exception triggers the rollback.
                mailAddressAndInboundAliasesRepository.Delete(maa);
            }
            else
            {
                throw new Exception("The item to convert was not found in the database.");
            }

            //get example mailbox for configured mail account
            var exampleMailbox =
                mailBoxRepository.GetAllByCustomer(Customer).SingleOrDefault(m => m.MailBoxType == MailBoxType.SecuredTemplate);

            // Exactly one SecuredTemplate mailbox per customer is expected. Zero stops here, and
            // two or more already threw inside SingleOrDefault.
            if (exampleMailbox == null)
            {
                throw new Exception("Unable to locate template mailbox.");
            }
            
            // Serializing to JSON and back gives a separate object, so edits to the clone leave
            // exampleMailbox as loaded. Only members that Json.NET serializes carry over.
            LorveTix.Entities.MailBox newMb = JsonConvert.DeserializeObject<LorveTix.Entities.MailBox>(JsonConvert.SerializeObject(exampleMailbox));
            newMb.DisplaySenderName = maa.MailAddress;
            newMb.MailAddress = maa.MailAddress;
            newMb.SmtpMailAddress = maa.MailAddress;
            newMb.InboundMailAliases = maa.InboundMailAliases;
            newMb.MailBoxType = MailBoxType.SecuredMailBox;

            // Clear store password property as it will not be in database
            newMb.SmtpPasswordToMailAccount = null;

            //update auth data
            MailBoxAuthorizationData.UpdateAuthorizationData(crypto, rootPassword.GetPassword(), null, newMb);
            
            mailBoxRepository.Insert(newMb);

            databaseUpdateRepository.UpdateLatest(Time.Now());
        }
    }
}

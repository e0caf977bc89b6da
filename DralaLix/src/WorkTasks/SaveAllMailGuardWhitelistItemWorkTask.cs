/*
 * Replaces one customer's mail-guard whitelist with the list in MailGuardWhitelistItems, where
 * each entry is either a full mail address or a bare domain. Execute uses the "default" customer
 * when none is given and validates the whole list. It then deletes the customer's stored entries,
 * inserts the new ones trimmed, and stamps the database update time. Validation throws before the
 * delete, so a rejected list leaves the stored whitelist unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Validation;
using LorveTix.Entities;
using LorveTix.Repositories;
using DorneNia.Types;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllMailGuardWhitelistItemWorkTask))]
    public class SaveAllMailGuardWhitelistItemWorkTask : IWorkTask
    {
        public SaveAllMailGuardWhitelistItemWorkTask()
        {
        }

        public SaveAllMailGuardWhitelistItemWorkTask(
            IDatabaseUpdateRepository databaseUpdateRepository,
            IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository)
        {
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mailGuardWhitelistItemRepository = mailGuardWhitelistItemRepository;
        }

        public string Customer { get; set; }

        public List<MailGuardWhitelistItem> MailGuardWhitelistItems { get; set; }

        public bool InputDataProcessedWithErrors { get; set; }

        public void Execute()
        {
            // A null, empty or whitespace customer is stored under "default", so the delete and
            // the inserts below always use a real key.
            if (string.IsNullOrWhiteSpace(this.Customer))
            {
                this.Customer = "default";
            }
            
            // Must run before DeleteByCustomer, because any exception here aborts the task with
            // nothing removed.
            this.ValidatInput();

            this.mailGuardWhitelistItemRepository.DeleteByCustomer(this.Customer);

            foreach (var item in this.MailGuardWhitelistItems)
            {
                var entity = new MailGuardWhitelistItemEntity
                {
                    Customer = this.Customer,
                    MailAddressOrDomain = item.MailAddressOrDomain.Trim(),
                };

                this.mailGuardWhitelistItemRepository.Insert(entity);
            }

            this.databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        private void ValidatInput()
        {
            foreach (var item in this.MailGuardWhitelistItems.ToList())
            {
                if (string.IsNullOrWhiteSpace(item.MailAddressOrDomain?.Trim()))
                {
                    throw new Exception("The mailaddress or domain must be specified");
                }

                if (item.MailAddressOrDomain.Trim().Contains("@") && !EmailValidation.IsValid(item.MailAddressOrDomain.Trim()))
                {
                    throw new Exception(item.MailAddressOrDomain.Trim() + " is not a valid mailaddress");
                }

                if (!item.MailAddressOrDomain.Trim().Contains("@") && !EmailValidation.IsValid("abc@" + item.MailAddressOrDomain.Trim()))
                {
                    throw new Exception(item.MailAddressOrDomain.Trim() + " is not a valid domain");
                }
            }

            // Duplicates are found after trimming and lowercasing, so " Example.COM" and
            // "example.com" share the key "example.com", and that key is named in the message.
            var duplicates = MailGuardWhitelistItems
                .GroupBy(i => i.MailAddressOrDomain.Trim().ToLowerInvariant())
                .Where(g => g.Count() > 1)
                .ToList();

            if (duplicates.Any())
            {
                throw new Exception("Duplicates detected: " + duplicates.Select(d => d.Key).JoinToString(", "));
            }
        }

        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository;
    }
}

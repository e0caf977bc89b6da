/*
 * Replaces a customer's whole set of custom mail flow rules with the list in CustomMailFlowItems.
 * Execute normalises each entry and runs ValidatInput, which cross-checks entries against the
 * customer's system parameters, mailboxes and mail addresses. It then deletes the stored rules for
 * the customer and inserts one entity per item. A failed rule throws a plain Exception before the
 * delete, so the stored rules are left as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Repositories;
using LorveTix.Entities;
using DorneNia.EnumTypes;
using LorveTix.Services;
using DorneNia.Validation;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllCustomMailFlowWorkTask))]
    public class SaveAllCustomMailFlowWorkTask : IWorkTask
    {
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly ICustomMailFlowEntityRepository customMailFlowRepository;
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        public SaveAllCustomMailFlowWorkTask()
        {
        }
        public SaveAllCustomMailFlowWorkTask(ICustomMailFlowEntityRepository customMailFlowRepository, ISystemParameterRepository systemParameterRepository, IMailBoxRepository mailBoxRepository, IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository, IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.customMailFlowRepository= customMailFlowRepository;
            this.systemParameterRepository= systemParameterRepository;
            this.mailBoxRepository= mailBoxRepository;
            this.mailAddressAndInboundAliasesRepository=mailAddressAndInboundAliasesRepository;
        }

        public string Customer { get; set; }
        public List<CustomMailFlow> CustomMailFlowItems { get; set;}
        /// <summary>
        /// Customer and CustomMailFlowItems must be set before calling. A blank Customer falls back
        /// to "default", which is then used for every lookup, for the delete and for each inserted
        /// row.
        /// </summary>
        public void Execute()
        {
            if(string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Entries are normalised before validation so that every later check compares
            // canonical values: " Example.COM " becomes "example.com". A null address stays null
            // and is rejected in ValidatInput.
            CustomMailFlowItems.ForEach(i => i.MailAddressOrDomain = i.MailAddressOrDomain?.Trim().ToLowerInvariant());

            ValidatInput();
            
            // Deleting and then inserting makes the saved set exactly the submitted list, so any
            // stored rule missing from CustomMailFlowItems is removed.
            customMailFlowRepository.DeleteByCustomer(Customer);
            
            foreach (var c in CustomMailFlowItems)
            {
                customMailFlowRepository.Insert(new CustomMailFlowEntity { Customer = Customer, MailAddressOrDomain = c.MailAddressOrDomain, MailFlowType = c.MailFlowType });
            }

            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        /// <summary>
        /// Throws on the first rule that fails. Per-item checks run first, then the duplicate
        /// check, then ForcedTls entries are compared against four domain lists built from the
        /// customer's stored data.
        /// </summary>
        private void ValidatInput()
        {
            // A missing InternalDomains parameter becomes an empty string, which gives an empty
            // list below, so that check passes.
            var internalDomains = systemParameterRepository.GetAllByCustomer(Customer).FirstOrDefault(s => s.ParameterType == SystemParameterType.InternalDomains)?.Value ?? "";
            // Pieces may be separated by semicolons or commas. For example, "a.com; ,b.com" splits
            // into three pieces, and the whitespace-only piece is dropped.
            var internalDomainsList = internalDomains.Split(new[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i=> i.TrimmSpecialCharacters().Trim()).ToList();
            // Only system, secured and secured default tunnel mailboxes count here, and each one
            // contributes the domain of its address.
            var securedMailDomains = mailBoxRepository.GetAllByCustomer(Customer).Where(c => c.MailBoxType == MailBoxType.SystemMailBox || c.MailBoxType == MailBoxType.SecuredMailBox || c.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox).Select(m => m.MailAddress.GetMailDomain()).ToList();
            var nonConfiguredMailDomains = mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer).Select(u => u.MailAddress.GetMailDomain()).ToList();
            
            foreach (var c in CustomMailFlowItems.ToList())
            {
                if(string.IsNullOrWhiteSpace(c.MailAddressOrDomain))
                {
                    throw new Exception("The mailaddress or domain must be specified");
                }
                if(c.MailAddressOrDomain.Contains("@") && !EmailValidation.IsValid(c.MailAddressOrDomain))
                {
                    throw new Exception (c.MailAddressOrDomain.Trim() + " is not a valid mailaddress");
                }
                if(!c.MailAddressOrDomain.Contains("@") && !EmailValidation.IsValid("abc@"+c.MailAddressOrDomain))
                {
                    throw new Exception (c.MailAddressOrDomain+ " is not a valid domain");
                }
                // Internal and AssumeTlsTrue rules apply to whole domains only, so an entry
                // containing "@" is refused for those types.
                if(c.MailFlowType == CustomMailFlowType.Internal && c.MailAddressOrDomain.Contains("@"))
                {
                    throw new Exception("Internal may not be a mailaddress: " + c.MailAddressOrDomain);
                }
                if(c.MailFlowType == CustomMailFlowType.AssumeTlsTrue && c.MailAddressOrDomain.Contains("@"))
                {
                    throw new Exception("AssumeTlsTrue may not be a mailaddress: " + c.MailAddressOrDomain);
                }
            }

            // Grouping works on the normalised values, so differences in case or surrounding
            // spaces cannot hide a duplicate.
            var duplicates = CustomMailFlowItems.GroupBy(i => i.MailAddressOrDomain).Where(g => g.Count() > 1).ToList();
            if(duplicates.Any())
            {
                throw new Exception("Duplicates detected: " + duplicates.Select(d => d.Key).JoinToString(", "));
            }
            var internalCustomDomains = CustomMailFlowItems.Where(i => i.MailFlowType == CustomMailFlowType.Internal).Select(i => i.MailAddressOrDomain).ToList();

            var forcedTlsDomains = CustomMailFlowItems.Where(i => i.MailFlowType == CustomMailFlowType.ForcedTls).Select(i => i.MailAddressOrDomain?.Split(new[] { "@" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault()).ToList();
            CheckForcedTlsAgainstList(forcedTlsDomains, internalCustomDomains, "internal domains specified in custom mail flow");
            CheckForcedTlsAgainstList(forcedTlsDomains, internalDomainsList, "internal domains specified in InternalDomains system parameter");
            CheckForcedTlsAgainstList(forcedTlsDomains, securedMailDomains, "domains specified as secure mailbox domains");
            CheckForcedTlsAgainstList(forcedTlsDomains, nonConfiguredMailDomains, "domains specified as unconfigured mailbox domains");
        }

        /// <summary>
        /// Throws when any ForcedTls domain equals an entry of the given list, ignoring case, and
        /// names every clashing domain. An empty list never throws.
        /// </summary>
        private static void CheckForcedTlsAgainstList(List<string> forcedTlsList, List<string> internalListToUse, string nameOfList)
        {
            var checkForcedTls = forcedTlsList.Where(f => internalListToUse.Any(i => i.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
            if (checkForcedTls.Any())
            {
                throw new Exception("ForcedTls domains may not be any of the " + nameOfList + ": " + checkForcedTls.JoinToString(", "));
            }
        }
    }
}

/*
 * Loads a customer's mail guard whitelist entries, keeping only each entry's address or domain. A
 * blank Customer is replaced by "default", and that value stays on the property.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllMailGuardWhitelistItemWorkTask))]
    public class GetAllMailGuardWhitelistItemWorkTask : IWorkTask
    {
        private readonly IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository;

        /// <summary>
        /// Leaves the repository null; Execute needs the one-argument constructor.
        /// </summary>
        public GetAllMailGuardWhitelistItemWorkTask()
        {

        }

        public GetAllMailGuardWhitelistItemWorkTask(IMailGuardWhitelistItemRepository mailGuardWhitelistItemRepository)
        {
            this.mailGuardWhitelistItemRepository = mailGuardWhitelistItemRepository;
        }

        public string Customer { get; set; }
        public List<MailGuardWhitelistItem> MailGuardWhitelistItems { get; set; }
      

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

          // Entries keep the order the repository returns them in; no sorting or duplicate removal
          // happens here.
          MailGuardWhitelistItems = mailGuardWhitelistItemRepository.GetAllByCustomer(Customer).Select(m => new MailGuardWhitelistItem
            {
                MailAddressOrDomain = m.MailAddressOrDomain
            }).ToList();
        }
    }
}

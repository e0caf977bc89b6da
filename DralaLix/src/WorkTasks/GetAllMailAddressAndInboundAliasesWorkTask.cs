/*
 * Loads a customer's mail addresses together with their inbound aliases, turns the stored
 * semicolon-separated alias text into a list and sorts the entries by mail address. A blank
 * Customer is replaced by "default" before the repository is queried, and the replaced value stays
 * on the property.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllMailAddressAndInboundAliasesWorkTask))]
    public class GetAllMailAddressAndInboundAliasesWorkTask : IWorkTask
    {
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;

        public GetAllMailAddressAndInboundAliasesWorkTask()
        {

        }

        public GetAllMailAddressAndInboundAliasesWorkTask(IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository)
        {
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
        }

        public string Customer { get; set; }
        public List<MailAddressAndInboundAliases> MailAddressAndInboundAliases { get; private set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Null aliases become an empty list. Trim acts only on the whole string, not on each
            // entry, so " a; b;; " yields "a" and " b".
            MailAddressAndInboundAliases =
                mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer).ToList().Select(m => new MailAddressAndInboundAliases
                {
                    MailAddress = m.MailAddress,
                    InboundMailAliases = (m.InboundMailAliases ?? "").Trim().Split(new[] {";"}, System.StringSplitOptions.RemoveEmptyEntries).ToList(),
                }).OrderBy(m => m.MailAddress).ToList();
                
        }
    }
}

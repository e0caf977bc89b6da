/*
 * Lists tunnel mailboxes known to the system that are not among the customer's own tunnel-capable
 * mailboxes. Execute first gathers the customer's own mailboxes that are either of the default
 * tunnel type or secured mailboxes with tunnel support. It then keeps every tunnel mailbox record
 * with a non-blank mailbox and domain whose address matches no own mailbox, ignoring case, and
 * sorts them by domain, then name.
 */
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using LorveTix.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace DralaLix.WorkTasks
{

    [Service(typeof(GetAllTunnelMailBoxesWorkTask))]
    public class GetAllTunnelMailBoxesWorkTask : IWorkTask
    {
        private readonly ITunnelMailBoxRepository tunnelMailBoxRepository;
        private readonly IMailBoxRepository mailBoxRepository;

        public GetAllTunnelMailBoxesWorkTask() { }
        public GetAllTunnelMailBoxesWorkTask(ITunnelMailBoxRepository tunnelMailBoxRepository, IMailBoxRepository mailBoxRepository)
        {
            this.tunnelMailBoxRepository = tunnelMailBoxRepository;
            this.mailBoxRepository = mailBoxRepository;
        }

        public List<TunnelMailBox> TunnelMailBoxs { get; private set; }
        public string Customer { get; set; }

        public void Execute()
        {

            //Find all own mailboxes that either supports tunnelmail or is of the tunnelmail type (classic or keystore).
            var allOwnTunnelmailBoxes = mailBoxRepository.GetAllByCustomer(Customer).Where(m => m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox || (m.MailBoxType == MailBoxType.SecuredMailBox && m.SupportTunnelmail)).ToList();

            // Records with a blank MailBox or MailBoxDomaine are dropped before the comparison, so
            // Equals always runs on a non-null MailBox. The exclusion scans the whole own-mailbox
            // list for each record. Customer is used as set, with no fallback to "default".
            TunnelMailBoxs = (
                from i in tunnelMailBoxRepository.GetAll().ToList().Where(i => !string.IsNullOrWhiteSpace(i.MailBox) && !string.IsNullOrWhiteSpace(i.MailBoxDomaine)).Where(i => !allOwnTunnelmailBoxes.Any(t => i.MailBox.Equals(t.MailAddress, System.StringComparison.InvariantCultureIgnoreCase)))
                select new TunnelMailBox
                {
                    MailBox = i.MailBox,
                    MailBoxDomaine = i.MailBoxDomaine,
                    Name = i.Name,
                    ValidFrom = i.ValidFrom
                }).OrderBy(m => m.MailBoxDomaine).ThenBy(m => m.Name).ToList();
        }
    }
}

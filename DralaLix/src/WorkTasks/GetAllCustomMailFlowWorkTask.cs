/*
 * Returns a customer's custom mail flow entries as CustomMailFlow objects that hold only the
 * address-or-domain and the flow type. A blank Customer is replaced by "default" before the query,
 * and the changed value stays on the property.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof (GetAllCustomMailFlowWorkTask))]
    public class GetAllCustomMailFlowWorkTask : IWorkTask
    {
        private readonly ICustomMailFlowEntityRepository customMailFlowRepository;

        /// <summary>
        /// Leaves the repository null, so Execute on such an instance throws; it can only carry
        /// Customer and the results.
        /// </summary>
        public GetAllCustomMailFlowWorkTask()
        {
        }

        public GetAllCustomMailFlowWorkTask(ICustomMailFlowEntityRepository customMailFlowRepository)
        {
            this.customMailFlowRepository = customMailFlowRepository;
        }

        public string Customer { get; set; }
        public List<CustomMailFlow> CustomMailFlowItems { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            CustomMailFlowItems =
                customMailFlowRepository.GetAllByCustomer(Customer)
                    .Select(m => new CustomMailFlow
                    {
                        MailAddressOrDomain = m.MailAddressOrDomain,
                        MailFlowType = m.MailFlowType
                    }).ToList();
        }
    }
}

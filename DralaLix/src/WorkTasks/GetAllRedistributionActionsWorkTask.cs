/*
 * Loads a customer's redistribution actions from the repository, copies each into a
 * CommonRedistributionAction and exposes them sorted by priority, then by name. Callers set
 * Customer, call Execute, then read RedistributionActions. A blank Customer falls back to the
 * "default" customer.
 */
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllRedistributionActionsWorkTask))]
    public class GetAllRedistributionActionsWorkTask : IWorkTask
    {
        private readonly IRedistributionActionRepository redistributionActionRepository;

        public GetAllRedistributionActionsWorkTask() { }
        public GetAllRedistributionActionsWorkTask(IRedistributionActionRepository redistributionActionRepository)
        {
            this.redistributionActionRepository = redistributionActionRepository;
        }

        public string Customer { get; set; }
        public List<CommonRedistributionAction> RedistributionActions { get; set; }

        public void Execute()
        {
            // A null, empty or whitespace-only Customer is replaced with "default", and the
            // property keeps that replaced value after Execute returns.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // The repository result is materialised with ToList before projection, then ordered
            // ascending by Priority with Name as tie-breaker, e.g. priorities 2, 1, 1 named C, B,
            // A come out as A(1), B(1), C(2).
            RedistributionActions = (
                from m in redistributionActionRepository.GetAllByCustomer(Customer).ToList()
                select new CommonRedistributionAction()
                {
                    Name = m.Name,
                    Action = m.Action,
                    Priority = m.Priority,
                    EncryptedMailsOnly = m.EncryptedMailsOnly,
                    HeaderField1 = m.HeaderField1,
                    HeaderField1Filter = m.HeaderField1Filter,
                    HeaderField2 = m.HeaderField2,
                    HeaderField2Filter = m.HeaderField2Filter,
                    HeaderField3 = m.HeaderField3,
                    HeaderField3Filter = m.HeaderField3Filter,
                    HeaderField4 = m.HeaderField4,
                    HeaderField4Filter = m.HeaderField4Filter,
                    ReadMailsOnly = m.ReadMailsOnly,
                    FromMailBox = m.FromMailBox,
                    FromMailBoxFolder = m.FromMailBoxFolder,
                    RelayMailAddress = m.RelayMailAddress,
                    ToMailBox = m.ToMailBox,
                    ToMailBoxFolder = m.ToMailBoxFolder
                }).OrderBy(m => m.Priority).ThenBy(m => m.Name).ToList();
        }
    }
}

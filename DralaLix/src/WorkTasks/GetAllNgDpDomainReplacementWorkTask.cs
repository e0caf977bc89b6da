using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllNgDpDomainReplacementWorkTask))]
    public class GetAllNgDpDomainReplacementWorkTask : IWorkTask
    {
        private readonly INgDpDomainReplacementRepository ngDpDomainReplacementRepository;

        public GetAllNgDpDomainReplacementWorkTask()
        {

        }

        public GetAllNgDpDomainReplacementWorkTask(INgDpDomainReplacementRepository ngDpDomainReplacementRepository)
        {
            this.ngDpDomainReplacementRepository = ngDpDomainReplacementRepository;
        }

        public string Customer { get; set; }
        public List<NgDpDomainReplacementItem> ReplacementItems { get; set; }
      

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Pairs keep the repository's order; nothing is sorted, merged or checked for
            // duplicates here.
            ReplacementItems = ngDpDomainReplacementRepository.GetAllByCustomer(Customer).ToList().Select(m => new NgDpDomainReplacementItem
            {
                FromDomain = m.FromDomain,
                ToDomain = m.ToDomain
            }).ToList();
        }
    }
}

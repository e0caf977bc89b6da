/*
 * Lists and deletes NgDpDomainReplacement rows for one customer through the generic Repository.
 * DeleteByCustomer first fetches the rows with GetAllByCustomer and then removes each one. It has
 * no dependent rows to handle.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(INgDpDomainReplacementRepository))]
    public class NgDpDomainReplacementRepository : Repository<NgDpDomainReplacement>, INgDpDomainReplacementRepository
    {
        private readonly IIxnebexContext context;

        public NgDpDomainReplacementRepository(IIxnebexContext context)
            : base(context)
        {
            this.context = context;
        }

        public List<NgDpDomainReplacement> GetAllByCustomer(string customer)
        {
            return
                GetAll()
                    .Where(d => d.Customer == customer)
                    .ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // Each row returned for the customer is marked deleted. Nothing is written until the
            // shared context is saved.
            GetAllByCustomer(customer)
                .ToList()
                .ForEach(o => Delete(o));
        }
    }
}

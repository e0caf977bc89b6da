/*
 * Lists and deletes RedistributionAction rows for one customer via the generic Repository.
 * Customer is compared by exact equality, and deletions wait for the caller's save.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for RedistributionAction
    /// </summary>
    [Service(typeof(IRedistributionActionRepository))]
    public class RedistributionActionRepository : Repository<RedistributionAction>, IRedistributionActionRepository
    {
        public RedistributionActionRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<RedistributionAction> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The matching actions are gathered into a list, and then each one is passed to the
            // base Delete.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

/*
 * Repository contract for redistribution actions, adding listing and deletion by customer.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IRedistributionActionRepository : IRepository<RedistributionAction>
    {
        List<RedistributionAction> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

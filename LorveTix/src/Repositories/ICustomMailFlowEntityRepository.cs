/*
 * Repository contract for custom mail flow entities, adding lookup and deletion by customer.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface ICustomMailFlowEntityRepository : IRepository<CustomMailFlowEntity>
    {
        List<CustomMailFlowEntity> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

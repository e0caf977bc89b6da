/*
 * Reads and deletes CustomMailFlowEntity rows for one customer on top of the generic Repository,
 * matching the Customer property by exact equality. Deletions only mark entities as removed in the
 * shared context, and nothing here saves them.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(ICustomMailFlowEntityRepository))]
    public class CustomMailFlowEntityRepository : Repository<CustomMailFlowEntity>, ICustomMailFlowEntityRepository
    {
        public CustomMailFlowEntityRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<CustomMailFlowEntity> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // ToList loads every match before the first Remove runs, so no row is deleted while
            // the query is still being read. It also gives the List.ForEach that passes each
            // entity to the base Delete.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

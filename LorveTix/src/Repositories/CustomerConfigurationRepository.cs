/*
 * Exposes CustomerConfiguration through the generic Repository with no extra queries. Every read,
 * insert, update and delete comes from the base class.
 */
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(ICustomerConfigurationRepository))]
    public class CustomerConfigurationRepository : Repository<CustomerConfiguration>, ICustomerConfigurationRepository
    {
        public CustomerConfigurationRepository(IIxnebexContext context)
            : base(context)
        {
        }
    }
}

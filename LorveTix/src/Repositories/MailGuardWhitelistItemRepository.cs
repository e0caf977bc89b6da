/*
 * Gives customer-scoped reads and bulk deletion of MailGuardWhitelistItemEntity rows via the
 * generic Repository. Rows match only on exact Customer equality.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(IMailGuardWhitelistItemRepository))]
    public class MailGuardWhitelistItemRepository : Repository<MailGuardWhitelistItemEntity>, IMailGuardWhitelistItemRepository
    {
        public MailGuardWhitelistItemRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<MailGuardWhitelistItemEntity> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The list of a customer's items is loaded first and then removed item by item. The
            // removals are pending until the context is saved.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

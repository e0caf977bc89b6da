/*
 * Lists and deletes MailAddressAndInboundAliases entries belonging to one customer through the
 * generic Repository. Customer must match exactly. Deletions only mark entities in the context and
 * are committed when the caller saves.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(IMailAddressAndInboundAliasesRepository))]
    public class MailAddressAndInboundAliasesRepository : Repository<MailAddressAndInboundAliases>, IMailAddressAndInboundAliasesRepository
    {
        public MailAddressAndInboundAliasesRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<MailAddressAndInboundAliases> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // Matches are loaded into a list before Delete is called on each, so removal never
            // runs against a query that is still being enumerated.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

/*
 * Repository contract for MailAddressAndInboundAliases entities, adding listing and deletion
 * scoped to one customer.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IMailAddressAndInboundAliasesRepository : IRepository<MailAddressAndInboundAliases>
    {
        List<MailAddressAndInboundAliases> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

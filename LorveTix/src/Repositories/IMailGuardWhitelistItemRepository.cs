/*
 * Repository contract for mail guard whitelist items, adding listing and deletion by customer
 * string.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IMailGuardWhitelistItemRepository : IRepository<MailGuardWhitelistItemEntity>
    {
        List<MailGuardWhitelistItemEntity> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

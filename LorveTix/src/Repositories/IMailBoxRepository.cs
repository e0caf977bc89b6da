/*
 * Repository contract for mailboxes, adding per-customer listing and deletion on top of
 * IRepository.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IMailBoxRepository : IRepository<MailBox>
    {
        List<MailBox> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

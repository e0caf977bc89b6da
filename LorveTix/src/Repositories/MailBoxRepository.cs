/*
 * Filters and removes MailBox rows by the Customer property on top of the generic Repository.
 * Nothing is saved here, so the caller commits the deletes.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for MailBox
    /// </summary>
    [Service(typeof(IMailBoxRepository))]
    public class MailBoxRepository : Repository<MailBox>, IMailBoxRepository
    {
        public MailBoxRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<MailBox> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The match list is built first, and then each mailbox is marked deleted in the
            // context.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

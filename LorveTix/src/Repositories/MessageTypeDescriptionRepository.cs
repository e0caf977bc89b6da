/*
 * Reads and deletes MessageTypeDescription rows for a single customer through the generic
 * Repository. The customer's rows are selected by exact equality on Customer.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for MessageTypeDescription
    /// </summary>
    [Service(typeof(IMessageTypeDescriptionRepository))]
    public class MessageTypeDescriptionRepository : Repository<MessageTypeDescription>, IMessageTypeDescriptionRepository
    {
        public MessageTypeDescriptionRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<MessageTypeDescription> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The rows are materialised into a list before Delete is called on each one. An
            // unknown customer yields an empty list, and nothing is removed.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

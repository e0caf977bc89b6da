/*
 * Repository contract for message type descriptions, adding per-customer listing and deletion.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IMessageTypeDescriptionRepository : IRepository<MessageTypeDescription>
    {
        List<MessageTypeDescription> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

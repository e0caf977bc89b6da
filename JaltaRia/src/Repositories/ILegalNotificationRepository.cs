/*
 * Repository contract adding deletion by message GUID.
 */
using System;
using JaltaRia.Entities;

namespace JaltaRia.Repositories
{
    public interface ILegalNotificationRepository : IRepository<LegalNotification>
    {
        void DeleteById(Guid messageUuid);
    }
}

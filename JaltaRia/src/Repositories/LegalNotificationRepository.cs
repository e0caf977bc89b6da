/*
 * Repository for legal notifications that adds deletion by message GUID.
 */
using System;

// ReSharper disable once CheckNamespace
using JaltaRia;
using JaltaRia.DataContext;
using JaltaRia.Entities;
using DorneNia.Container;

namespace JaltaRia.Repositories
{
    [Service(typeof(ILegalNotificationRepository))]
    public class LegalNotificationRepository : Repository<LegalNotification>, ILegalNotificationRepository
    {
        public LegalNotificationRepository(ILegalNotificationContext context) : base(context) {}

        /// <summary>
        /// An unknown GUID is ignored without error; a found entity is only marked for removal
        /// until SaveChanges runs.
        /// </summary>
        public void DeleteById(Guid messageUuid)
        {
            var entity = GetById(messageUuid);
            if (entity != null)
            {
                Delete(entity);
            }
        }
    }
}

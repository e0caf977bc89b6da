/*
 * Repository contract for reading and replacing the checked-until timestamp.
 */
using System;

// ReSharper disable once CheckNamespace
using JaltaRia;
using JaltaRia.Entities;

namespace JaltaRia.Repositories
{
    public interface ILegalNotificationCheckRepository : IRepository<LegalNotificationCheck>
    {
        DateTime? GetCheckedUntil();
        void SetCheckedUntil(DateTime checkedUntil);
    }
}

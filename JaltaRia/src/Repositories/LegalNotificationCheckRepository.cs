/*
 * Repository keeping the checked-until timestamp as a single row, replaced whenever a new value is
 * set.
 */
using System;
using System.Linq;

// ReSharper disable once CheckNamespace
using JaltaRia;
using JaltaRia.DataContext;
using JaltaRia.Entities;
using DorneNia.Container;
using static System.DateTimeKind;

namespace JaltaRia.Repositories
{
    [Service(typeof(ILegalNotificationCheckRepository))]
    public class LegalNotificationCheckRepository : Repository<LegalNotificationCheck>, ILegalNotificationCheckRepository
    {
        public LegalNotificationCheckRepository(ILegalNotificationContext context) : base(context) {}

        /// <summary>
        /// Returns null on an empty table, otherwise the latest value; SpecifyKind only marks it as
        /// UTC and does not convert it.
        /// </summary>
        public DateTime? GetCheckedUntil()
        {
            var checks = GetAll().ToList();
            return checks.Any() ? DateTime.SpecifyKind(checks.Max(a => a.CheckedUntil), Utc) : (DateTime?)null;
        }

        public void SetCheckedUntil(DateTime checkedUntil)
        {
            // Every existing row is removed before the single new one is added; ToList loads them
            // first so removal does not alter the set being enumerated, and nothing is stored
            // until SaveChanges runs.
            GetAll().ToList().ForEach(Delete);
            Insert(new LegalNotificationCheck
            {
                CheckedUntil = checkedUntil
            });
        }
    }
}

/*
 * Keeps one last-update timestamp in the DatabaseUpdate set. UpdateLatest replaces all stored rows
 * with a single new row, and GetLatest reads back the largest stored value.
 */
using System;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(IDatabaseUpdateRepository))]
    public class DatabaseUpdateRepository : Repository<DatabaseUpdate>, IDatabaseUpdateRepository
    {
        public DatabaseUpdateRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public void UpdateLatest(DateTime time)
        {
            // GetAll queries the store, so a row added here shows up in GetLatest only after the
            // context is saved.
            GetAll().ToList().ForEach(e=>Delete(e));
            Insert(new DatabaseUpdate {LastUpdate = time});
        }

        public DateTime GetLatest()
        {
            var entries = GetAll().ToList();
            // An empty set returns DateTime.MinValue instead of letting Max throw.
            return entries.Any() ? entries.Max(a => a.LastUpdate) : DateTime.MinValue;
        }
    }
}

/*
 * Repository contract for database update records, reading and writing a latest update time.
 */
using LorveTix.Entities;
using System;

namespace LorveTix.Repositories
{
    public interface IDatabaseUpdateRepository : IRepository<DatabaseUpdate>
    {
        void UpdateLatest(DateTime time);
        DateTime GetLatest();
    }
}

/*
 * Generic repository base that reaches the context's DbSet for an entity type through reflection
 * and offers querying, lookup by key, insertion and removal on that set.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using JaltaRia.DataContext;

namespace JaltaRia.Repositories
{
    public interface IRepository<TEntity> where TEntity : class
    {
        IQueryable<TEntity> GetAll();
        TEntity GetById(params object[] id);
        void Insert(TEntity entity);
        void Delete(TEntity entity);
    }

    public abstract class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private ILegalNotificationContext Context { get; }

        /// <summary>
        /// Looks up, on every access, the context property typed DbSet&lt;TEntity&gt; on the
        /// runtime type, so sets absent from the interface are found too; Single throws when no
        /// such property exists or more than one does.
        /// </summary>
        private IDbSet<TEntity> Entities => Context
            .GetType()
            .GetProperties()
            .Single(p => p.PropertyType == typeof(DbSet<TEntity>).UnderlyingSystemType)
            .GetValue(Context) as IDbSet<TEntity>;

        protected Repository(ILegalNotificationContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Returns the set itself as a query, so filters added by callers run in the database when
        /// enumerated.
        /// </summary>
        public IQueryable<TEntity> GetAll()
        {
            return Entities;
        }

        /// <summary>
        /// Key values must be given in key column order; Find returns null when nothing matches.
        /// </summary>
        public TEntity GetById(params object[] id)
        {
            return Entities.Find(id);
        }

        public void Insert(TEntity entity)
        {
            Entities.Add(entity);
        }

        public void Delete(TEntity entity)
        {
            Entities.Remove(entity);
        }
    }
}

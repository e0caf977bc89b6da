/*
 * Generic base for the entity repositories. It finds the context's DbSet property for TEntity by
 * reflection and runs all reads and writes through it. Writes only change tracking state in the
 * context, and no method here saves.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using LorveTix.DataContext;

namespace LorveTix.Repositories
{
    public abstract class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private IIxnebexContext Context;

        protected Repository(IIxnebexContext context)
        {
            Context = context;
        }

        private IDbSet<TEntity> Entities
        {
            get
            {
                // On each access, this looks for the one context property whose declared type is
                // exactly DbSet<TEntity>. Single throws if no property has that type or if several
                // do. A property declared as IDbSet<TEntity> would not match.
                return (from p in Context.GetType().GetProperties() where p.PropertyType == typeof (DbSet<TEntity>).UnderlyingSystemType select p).Single().GetValue(Context) as IDbSet<TEntity>;
            }
        }

        public IQueryable<TEntity> GetAll()
        {
            return Entities.AsQueryable();
        }

        public TEntity GetById(params object[] id)
        {
            // Find takes the key values in key order. It checks entities already tracked by the
            // context before querying, and returns null when there is no match.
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

        public List<TEntity> FindAll(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().Where(predicate).ToList();
        }

        public TEntity FindSingle(Expression<Func<TEntity, bool>> predicate)
        {
            // Single throws when no entity matches the predicate or when more than one does.
            return GetAll().Single(predicate);
        }

        public void Update(TEntity entity)
        {
            // Attaches a detached entity too; the context behind the interface is a DbContext.
            ((DbContext)Context).Entry(entity).State = EntityState.Modified;
        }
    }
}

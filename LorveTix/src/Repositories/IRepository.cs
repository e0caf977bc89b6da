using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Basic data access shared by every entity repository.
    /// </summary>
    public interface IRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// Returns a query that can be filtered further before it runs.
        /// </summary>
        IQueryable<TEntity> GetAll();
        /// <summary>
        /// Takes key values in key order, so composite keys pass several values.
        /// </summary>
        TEntity GetById(params object[] id);
        void Insert(TEntity entity);
        void Delete(TEntity entity);
        /// <summary>
        /// The matching entities; the predicate runs in the database.
        /// </summary>
        List<TEntity> FindAll(Expression<Func<TEntity, bool>> predicate);
        /// <summary>
        /// Throws unless exactly one entity matches.
        /// </summary>
        TEntity FindSingle(Expression<Func<TEntity, bool>> predicate);
        /// <summary>
        /// Marks the entity as changed; saved with the context like the other operations.
        /// </summary>
        void Update(TEntity entity);
    }
}

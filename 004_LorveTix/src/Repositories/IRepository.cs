using System.Linq;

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
    }
}

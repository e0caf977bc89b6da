using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for <see cref="T:LorveTix.Entities.SystemParameter" />.
    /// </summary>
    [Service(typeof(ISystemParameterRepository))]
    public class SystemParameterRepository : Repository<SystemParameter>, ISystemParameterRepository, IRepository<SystemParameter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:LorveTix.Repositories.SystemParameterRepository" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public SystemParameterRepository(IIxnebexContext context) : base(context)
        {
        }

        /// <summary>
        /// Gets all parameters belonging to a customer.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <returns></returns>
        public List<SystemParameter> GetAllByCustomer(string customer)
        {
            // Matching uses exact string equality on Customer, and an unknown customer yields an
            // empty list rather than null.
            return GetAll().Where(d => d.Customer == customer).ToList<SystemParameter>();
        }

        /// <summary>
        /// Gets all parameters of a specific type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public List<SystemParameter> GetAllOfType(SystemParameterType type)
        {
            // The result is a new list, so callers may change it without touching the repository.
            return GetAll().Where(d => d.ParameterType == type).ToList<SystemParameter>();
        }

        /// <summary>
        /// Deletes all parameters belonging to a specified customer.
        /// </summary>
        /// <param name="customer">The customer.</param>
        public void DeleteByCustomer(string customer)
        {
            // The matches are copied into a list before any Delete runs, so deleting never alters
            // the sequence still being walked. Each matching parameter goes through Delete one at
            // a time, and a customer with no parameters leaves nothing deleted.
            GetAll().Where(d => d.Customer == customer).ToList<SystemParameter>().ForEach(new System.Action<SystemParameter>(Delete));
        }
    }
}

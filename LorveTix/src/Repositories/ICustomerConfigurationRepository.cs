using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for customers; only the generic operations.
    /// </summary>
    public interface ICustomerConfigurationRepository : IRepository<CustomerConfiguration>
    {
    }
}

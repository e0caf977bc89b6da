/*
 * Repository contract for diagnostic configurations, adding lookup and bulk deletion by customer
 * string.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IDiagnosticConfigurationRepository : IRepository<DiagnosticConfiguration>
    {
        List<DiagnosticConfiguration> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

/*
 * Gives per-customer listing and bulk removal of DiagnosticConfiguration on top of the generic
 * Repository. Rows match only when Customer equals the argument exactly.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    [Service(typeof(IDiagnosticConfigurationRepository))]
    public class DiagnosticConfigurationRepository : Repository<DiagnosticConfiguration>, IDiagnosticConfigurationRepository
    {
        public DiagnosticConfigurationRepository(IIxnebexContext context)
            : base(context)
        {
        }

        public List<DiagnosticConfiguration> GetAllByCustomer(string customer)
        {
            return GetAll().Where(d => d.Customer == customer).ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            // The matches are copied to a list first, and then each one is marked deleted. The
            // change reaches the database only when the shared context is saved.
            GetAll().Where(d => d.Customer == customer).ToList().ForEach(Delete);
        }
    }
}

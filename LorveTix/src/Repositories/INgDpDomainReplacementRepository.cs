/*
 * Repository contract for NgDp domain replacements, adding listing and deletion by customer.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface INgDpDomainReplacementRepository : IRepository<NgDpDomainReplacement>
    {
        List<NgDpDomainReplacement> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

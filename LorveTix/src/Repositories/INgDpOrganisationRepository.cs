/*
 * Repository contract for NgDp organisations, adding per-customer listing and deletion on top of
 * IRepository.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface INgDpOrganisationRepository : IRepository<NgDpOrganisation>
    {
        List<NgDpOrganisation> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

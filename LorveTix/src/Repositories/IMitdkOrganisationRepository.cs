/*
 * Repository contract for Mitdk organisation entities, adding listing and deletion by customer.
 */
using LorveTix.Entities;
using System.Collections.Generic;

namespace LorveTix.Repositories
{
    public interface IMitdkOrganisationRepository : IRepository<MitdkOrganisationEntity>
    {
        List<MitdkOrganisationEntity> GetAllByCustomer(string customer);
        void DeleteByCustomer(string customer);
    }
}

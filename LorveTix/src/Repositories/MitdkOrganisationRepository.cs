/*
 * Lists and deletes MitdkOrganisationEntity rows for one customer, including their contact points.
 * DeleteByCustomer reuses GetAllByCustomer, which eager-loads ContactPoints. Each organisation's
 * contact points are removed through the context's own set before the organisation is deleted. All
 * changes stay pending until the context is saved.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;
using System.Data.Entity;


namespace LorveTix.Repositories
{
    [Service(typeof(IMitdkOrganisationRepository))]
    public class MitdkOrganisationRepository : Repository<MitdkOrganisationEntity>, IMitdkOrganisationRepository
    {
        private readonly IIxnebexContext context;

        public MitdkOrganisationRepository(IIxnebexContext context)
            : base(context)
        {
            this.context = context;
        }

        public List<MitdkOrganisationEntity> GetAllByCustomer(string customer)
        {
            // Include loads each organisation's ContactPoints in the same query. DeleteByCustomer
            // depends on this to reach them.
            return
                GetAll().Include(d => d.ContactPoints)
                    .Where(d => d.Customer == customer)
                    .ToList();
        }

        public void DeleteByCustomer(string customer)
        {
            GetAllByCustomer(customer)
                .ToList()
                .ForEach(o =>
            {
                // The null check lets an organisation whose ContactPoints collection is not set
                // still be deleted.
                if (o.ContactPoints != null)
                {
                    // The contact points are copied to a list so that removing them does not
                    // change the collection while it is being walked.
                    o.ContactPoints.ToList().ForEach(c => context.MitdkContactPoints.Remove(c));
                }
                Delete(o);
            });
        }
    }
}

/*
 * Reads and deletes NgDpOrganisation rows for one customer, together with their contact points.
 * GetAllByCustomer eager-loads ContactPoints, and DeleteByCustomer reuses it. Each organisation's
 * contact points are removed through the NgDpContactPoints set before the organisation itself is
 * deleted.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;
using System.Data.Entity;


namespace LorveTix.Repositories
{
    [Service(typeof(INgDpOrganisationRepository))]
    public class NgDpOrganisationRepository : Repository<NgDpOrganisation>, INgDpOrganisationRepository
    {
        private readonly IIxnebexContext context;

        public NgDpOrganisationRepository(IIxnebexContext context)
            : base(context)
        {
            this.context = context;
        }

        public List<NgDpOrganisation> GetAllByCustomer(string customer)
        {
            // Eager-loading ContactPoints makes them available to DeleteByCustomer without another
            // query.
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
                    // An organisation with no ContactPoints collection skips straight to its own
                    // deletion.
                    if (o.ContactPoints != null)
                    {
                        // Contact points are copied before removal so that the loop does not
                        // enumerate a collection the Remove calls may change.
                        o.ContactPoints.ToList().ForEach(c => context.NgDpContactPoints.Remove(c));
                    }
                    Delete(o);
                });
        }
    }
}

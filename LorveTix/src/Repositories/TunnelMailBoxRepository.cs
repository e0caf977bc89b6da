using DorneNia.Container;
using LorveTix.DataContext;
using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for <see cref="T:LorveTix.Entities.TunnelMailBox" />.
    /// </summary>
    [Service(typeof(ITunnelMailBoxRepository))]
    public class TunnelMailBoxRepository : Repository<TunnelMailBox>, ITunnelMailBoxRepository, IRepository<TunnelMailBox>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:LorveTix.Repositories.TunnelMailBoxRepository" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public TunnelMailBoxRepository(IIxnebexContext context) : base(context)
        {
        }
    }
}

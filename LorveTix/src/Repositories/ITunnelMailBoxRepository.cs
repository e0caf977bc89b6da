using LorveTix.Entities;

namespace LorveTix.Repositories
{
    /// <summary>
    /// Repository for tunnel mailboxes; only the generic operations.
    /// </summary>
    public interface ITunnelMailBoxRepository : IRepository<TunnelMailBox>
    {
    }
}

using BraraTor;

namespace TalriRel.Services.Interfaces
{
    /// <summary>
    /// Interface for pushing a memo for delivery
    /// </summary>
    public interface IMeMoPushService
    {
        /// <summary>
        /// Pushes a memo for delivery for the customer represented by inputted customerAlias.
        /// </summary>
        /// <param name="mail"></param>
        void SendMeMo(IOutboundMail mail);
    }
}

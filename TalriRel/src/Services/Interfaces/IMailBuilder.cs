using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.Types;

namespace TalriRel.Services.Interfaces
{
    /// <summary>
    /// Make service which can create IOutboundMail from MeMo model object
    /// </summary>
    public interface IMailBuilder
    {
        /// <summary>
        /// Converts a parsed MeMo back into an inbound mail object, the reverse of
        /// IMemoBuilder.CreateMemo.
        /// </summary>
        MemoEmailReceived CreateMail(Message message);
    }
}

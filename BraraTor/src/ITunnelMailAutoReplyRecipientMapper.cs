/*
 * Remembers tunnel mail subjects, senders and recipients per alias, so a later reply can be traced
 * back to the original sender.
 */
using System.Collections.Generic;

namespace BraraTor
{
    public interface ITunnelMailAutoReplyRecipientMapper
    {
        void AddTunnelMailForPossibleAutoReplyHandling(string subject, string from, List<string> recipients, string customerAlias);
        string LookForReplyRecipientMatch(string subject, string originalRecipient, string customerAlias);
    }
}

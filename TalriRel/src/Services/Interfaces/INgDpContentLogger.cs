/*
 * Contract for logging content per customer alias: either a raw string, with an extension that
 * defaults to xml, or a MeMo message.
 */
using Dk.Digst.Digital.Post.Memolib.Model;

namespace TalriRel.Services.Interfaces
{
    public interface INgDpContentLogger
    {
        void LogContent(string filePostFix, string content, string customerAlias, string fileExt = "xml");

        void LogContent(string filePostFix, Message memoMessage, string customerAlias);
    }
}

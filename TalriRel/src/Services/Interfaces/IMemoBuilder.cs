/*
 * Contract for turning an outbound mail into MeMo messages, either all at once or split into
 * MassDeliveryData groups. It also serializes a message to XML and measures its size in bytes.
 */
using System.Collections.Generic;
using Dk.Digst.Digital.Post.Memolib.Model;
using BraraTor;
using TalriRel.Models;

namespace TalriRel.Services.Interfaces
{
    public interface IMemoBuilder
    {
        /// <summary>
        /// Turn IOutboundMail into a MeMo (https://github.com/DIGST/memolib)
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        IEnumerable<Message> CreateMemo(IOutboundMail mail);

        List<MassDeliveryData> CreateMemoThreadParts(IOutboundMail mail);

        string ToXmlContent(Message message, string customerAlias);

        int MessageSizeInBytes(Message message);
    }
}

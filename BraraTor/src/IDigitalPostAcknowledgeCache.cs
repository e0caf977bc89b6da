/*
 * Per-customer store of digital post acknowledge link items. An item is found by message id,
 * receiver and subject.
 */
using System;

namespace BraraTor
{
    public interface IDigitalPostAcknowledgeCache
    {
        void AddDigitalPostAcknowledgeLinkItem(DigitalPostAcknowledgeLinkItem item, String customerAlias);
        DigitalPostAcknowledgeLinkItem FindDigitalPostAcknowledgeLinkItem(string msgId, string dkalReceiver, string subject, string customerAlias);
    }
}

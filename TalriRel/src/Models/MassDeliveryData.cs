/*
 * Holds a batch of mass-delivery recipients that share one message body. It splits the batch
 * round-robin into groups for parallel sending and expands each item into the MeMo messages to
 * send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dk.Digst.Digital.Post.Memolib.Builder;
using Dk.Digst.Digital.Post.Memolib.Model;

namespace TalriRel.Models
{
    public class MassDeliveryData
    {
        public List<MassDeliveryItem> MassDeliveryItems { get; set; } = null!;
        public MessageBody? MessageBody { get; set; }

        public List<MassDeliveryData> SplitToTreads(int maxTreads)
        {
            // With 5 items and maxTreads 3, treads is 3 and indexes map to groups 0,1,2,0,1,
            // giving groups of 2, 2 and 1. An empty item list yields no groups. A maxTreads of 0
            // with items present makes the modulo divide by zero.
            var treads = Math.Min(MassDeliveryItems.Count, maxTreads);

            // Every group gets the same MessageBody reference as this batch.
            return MassDeliveryItems.Select((i, index) => new { i, index })
                                    .GroupBy(i => i.index % treads)
                                    .Select(g => new MassDeliveryData { MassDeliveryItems = g.Select(i => i.i).ToList(), MessageBody = MessageBody})
                                    .ToList();
        }

        public List<Message> MessagesFromMassDeliveryItem(MassDeliveryItem item)
        {
            var result = new List<Message>();
            // When present, the notification is added first, so it comes before the main message
            // in the returned list.
            if (item.Notification != null)
            {
                result.Add(item.Notification);
            }

            result.Add(MessageBuilder.NewBuilder()
                                     .MessageHeader(item.MessageHeader)
                                     .MessageBody(MessageBody)
                                     .Build());
            return result;
        }
    }

    public class MassDeliveryItem
    {
        public MessageHeader MessageHeader { get; set; } = null!;
        public Message? Notification { get; set; }
    }
}

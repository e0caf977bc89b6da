/*
 * Holds the outcome of one Mitdk message to one recipient: its type, UUID, start time, duration
 * and any error text.
 */
using DorneNia.Extensions;
using System;

namespace BraraTor
{
    public class MitdkDeliveryItemResult
    {            
        public MitdkMessageType Type { get; set; }
        public Guid MessageUuid { get; set; }
        public DateTime ExecutionTime { get; set; }
        public TimeSpan Duration { get; set; }
        public string ErrorMessage { get; set; }
        public string Recipient { get; set; }

        public MitdkDeliveryItemResult()
        {
        }
    }
}

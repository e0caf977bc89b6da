/*
 * Holds one message type's description and a flag marking whether it was changed.
 */
using DorneNia.EnumTypes;

namespace DralaLix.WorkTasks
{
    public class Message
    {
        public MessageType MessageType { get; set; }

        public string Description { get; set; }

        public bool Changed { get; set; }
    }
}

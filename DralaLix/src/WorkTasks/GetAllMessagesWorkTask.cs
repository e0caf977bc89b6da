/*
 * Builds the full list of message types with descriptions for a customer. Stored descriptions from
 * the repository come first, and each MessageType member with no stored entry is then added with
 * its default description. The list is finally sorted by the numeric enum value. Stored entries
 * are marked Changed, while added defaults leave Changed at its default.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using LorveTix.Repositories;
using DorneNia.Extensions;
using System.Reflection;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllMessagesWorkTask))]
    public class GetAllMessagesWorkTask : IWorkTask
    {
        private readonly IMessageTypeDescriptionRepository messageRepository;

        public GetAllMessagesWorkTask()
        {

        }

        public GetAllMessagesWorkTask(IMessageTypeDescriptionRepository messageRepository)
        {
            this.messageRepository = messageRepository;
        }

        public string Customer { get; set; }
        public List<Message> Messages { get; private set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            Messages = messageRepository.GetAllByCustomer(Customer).ToList().Select(m => new Message
            {
                MessageType = m.MessageType,
                Changed = true,
                Description = m.Decription
            }).ToList();

            // Must run after the stored entries are loaded, because it checks Messages to decide
            // which members are missing.
            AddMissingDefaultMessageTypes();
            Messages = Messages.OrderBy(m => (int)m.MessageType).ToList();
        }

        private void AddMissingDefaultMessageTypes()
        {
            // The public static fields of an enum type are exactly its members; GetValue ignores
            // its argument for static fields.
            typeof(MessageType).GetFields(BindingFlags.Public | BindingFlags.Static).ForEach(f =>
            {
                var messageType = (MessageType)f.GetValue(f);
                if (Messages.All(m => m.MessageType != messageType))
                {
                    // First throws if a member lacks DefaultDescriptionAttribute, so every
                    // MessageType member must carry one.
                    var description = ((DefaultDescriptionAttribute)f.GetCustomAttributes(typeof(DefaultDescriptionAttribute)).First()).Description;

                    Messages.Add(new Message
                    {
                        MessageType = messageType,
                        Description = description
                    });
                }
            });
        }
    }
}

/*
 * Stores a customer's customized message texts. Execute uses "default" when no customer is given,
 * clears all stored texts for that customer, writes back only the entries flagged Changed, and
 * then stamps the database update time.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using LorveTix.Entities;
using LorveTix.Repositories;
using DorneNia.Types;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllMessagesWorkTask))]
    public class SaveAllMessagesWorkTask : IWorkTask
    {
        public SaveAllMessagesWorkTask()
        {
        }

        public SaveAllMessagesWorkTask(
            IMessageTypeDescriptionRepository messageRepository,
            IDatabaseUpdateRepository databaseUpdateRepository
        )
        {
            this.messageRepository = messageRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        public string Customer { get; set; }

        public List<Message> Messages { get; set; }

        /// <summary>
        /// Replaces the customer's stored message texts with the changed ones in Messages; the
        /// others keep following the built-in default (see GetAllMessagesWorkTask).
        /// </summary>
        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Deleting first means a message left unchanged in this save loses any text stored for
            // it earlier.
            messageRepository.DeleteByCustomer(Customer);

            foreach (var m in Messages.Where(m => m.Changed))
            {
                // Each changed entry becomes one row with its MessageType and its Description,
                // stored in Decription.
                messageRepository.Insert(new MessageTypeDescription { MessageType = m.MessageType, Customer = Customer, Decription = m.Description });
            }

            // Marks the database as updated at the current time once the new rows are written.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }
        
        private readonly IMessageTypeDescriptionRepository messageRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
    }
}

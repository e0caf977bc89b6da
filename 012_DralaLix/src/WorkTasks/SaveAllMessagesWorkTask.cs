using System.Collections.Generic;
using DorneNia.Container;
using LorveTix.Entities;
using LorveTix.Repositories;
using DorneNia.Types;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// Holds the customer and messages to save along with the repositories for them. This class has
    /// no Execute body, so nothing here writes the messages.
    /// </summary>
    [Service(typeof(SaveAllMessagesWorkTask))]
    public class SaveAllMessagesWorkTask : IWorkTask
    {
        public SaveAllMessagesWorkTask()
        {
        }

        /// <summary>
        /// Both repositories are kept for the save. The parameterless constructor leaves them null.
        /// </summary>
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
        
        private readonly IMessageTypeDescriptionRepository messageRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
    }
}

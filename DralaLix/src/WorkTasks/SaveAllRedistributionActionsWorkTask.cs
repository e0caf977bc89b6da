/*
 * Replaces all redistribution actions of one customer with the RedistributionActions list. Execute
 * sets a blank customer to "default" and checks each action against the customer's stored
 * mailboxes. It then deletes the customer's stored actions, inserts one entity per input with its
 * fields copied across, and records the update time. Customer and RedistributionActions must be
 * set before Execute is called.
 */
using System;
using System.Collections.Generic;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using MailBox = LorveTix.Entities.MailBox;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllRedistributionActionsWorkTask))]
    public class SaveAllRedistributionActionsWorkTask : IWorkTask
    {
        private readonly IRedistributionActionRepository redistributionActionRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;

        public SaveAllRedistributionActionsWorkTask()
        {
            // Required for service construction
        }

        public SaveAllRedistributionActionsWorkTask(IRedistributionActionRepository redistributionActionRepository, IMailBoxRepository mailBoxRepository, IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.redistributionActionRepository = redistributionActionRepository;
            this.mailBoxRepository = mailBoxRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        /// <summary>
        /// Execute overwrites a blank or whitespace value with "default".
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// An empty list passes validation and leaves the customer with no actions after the
        /// delete.
        /// </summary>
        public List<CommonRedistributionAction> RedistributionActions { get; set; }

        /// <summary>
        /// Replaces every redistribution action of one customer with RedistributionActions.
        /// Validation against the customer's stored mailboxes runs before the delete, so a rejected
        /// list leaves the stored actions untouched.
        /// </summary>
        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            ValidateRedistributionActions(mailBoxRepository.GetAllByCustomer(Customer), RedistributionActions);

            // Full replacement: any action not in the list is removed.
            redistributionActionRepository.DeleteByCustomer(Customer);

            foreach (var r in RedistributionActions)
            {
                // Straight field-by-field copy. Only Customer comes from the task instead of the
                // input item.
                redistributionActionRepository.Insert(new RedistributionAction
                {
                    Name = r.Name,
                    Customer = Customer,
                    Action = r.Action,
                    Priority = r.Priority,
                    EncryptedMailsOnly = r.EncryptedMailsOnly,
                    HeaderField1 = r.HeaderField1,
                    HeaderField1Filter = r.HeaderField1Filter,
                    HeaderField2 = r.HeaderField2,
                    HeaderField2Filter = r.HeaderField2Filter,
                    HeaderField3 = r.HeaderField3,
                    HeaderField3Filter = r.HeaderField3Filter,
                    HeaderField4 = r.HeaderField4,
                    HeaderField4Filter = r.HeaderField4Filter,
                    ReadMailsOnly = r.ReadMailsOnly,
                    FromMailBox = r.FromMailBox,
                    FromMailBoxFolder = r.FromMailBoxFolder,
                    RelayMailAddress = r.RelayMailAddress,
                    ToMailBox = r.ToMailBox,
                    ToMailBoxFolder = r.ToMailBoxFolder
                });
            }

            // Stamps the latest database update time once all inserts are done.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        /// <summary>
        /// Throws on the first action that fails. Nothing is checked across actions, so duplicate
        /// names or priorities pass.
        /// </summary>
        private void ValidateRedistributionActions(List<MailBox> mailBoxes, List<CommonRedistributionAction> redistributionActions)
        {
            foreach (var action in redistributionActions)
            {
                // Mailboxes are matched by DisplaySenderName with case-sensitive Equals, not by
                // mail address. For example, "Sales" does not match "sales".
                if (!mailBoxes.Exists(m => m.DisplaySenderName.Equals(action.FromMailBox)))
                    throw new Exception("FromMailBox: " + action.FromMailBox + " does not exist for" + action.Name);

                if (!mailBoxes.Exists(m => m.DisplaySenderName.Equals(action.ToMailBox)))
                    throw new Exception("ToMailBox " + action.ToMailBox + " does not exist for" + action.Name);

                // Move is the only accepted action type. Any other value is rejected, but only
                // after both mailbox checks have passed.
                if (action.Action != RedistributionActionType.Move)
                    throw new Exception("Invalid action for " + action.Name);                
            }
        }
    }
}

/*
 * Replaces one customer's stored organisations, with their contact points and contact groups, by
 * the list in Organisations. Execute uses "default" when no customer is given and runs
 * ValidateMitdkOrganisations. It then deletes the customer's stored organisations, inserts one new
 * entity per organisation, and stamps the database update time. Validation reads the customer's
 * secure mailboxes, its inbound aliases and every other customer's organisations, and throws on
 * the first broken rule, so a rejected list leaves stored data unchanged. MapContactGroups turns
 * each contact point's groups into one JSON string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using Newtonsoft.Json;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllMitdkOrganisationsWorkTask))]
    public class SaveAllMitdkOrganisationsWorkTask : IWorkTask
    {
        public SaveAllMitdkOrganisationsWorkTask()
        {
        }

        public SaveAllMitdkOrganisationsWorkTask(
            IMailBoxRepository mailBoxRepository,
            IMitdkOrganisationRepository mitdkOrganisationRepository,
            IDatabaseUpdateRepository databaseUpdateRepository,
            IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository
        )
        {
            this.mailBoxRepository = mailBoxRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.mitdkOrganisationRepository = mitdkOrganisationRepository;
        }

        public string Customer { get; set; }

        public List<MitdkOrganisation> Organisations { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Must run before the delete, so an exception here aborts with nothing removed; an
            // empty list passes and then clears all of the customer's organisations.
            ValidateMitdkOrganisations();

            mitdkOrganisationRepository.DeleteByCustomer(Customer);

            foreach (var organisation in Organisations)
            {
                var entity = new MitdkOrganisationEntity()
                {
                    Customer = Customer,
                    Cvr = organisation.Cvr,
                    Name = organisation.Name,
                    ForcedLabelAsSender = organisation.ForcedLabelAsSender,
                    ReceiverSystemApiKey = organisation.ReceiverSystemApiKey,
                    SenderSystemApiKey = organisation.SenderSystemApiKey,
                    ContactPoints = organisation.ContactPoints?.Select(c => new MitdkContactPointEntity() { 
                        ContactPointId = c.ContactPointId,
                        Name = c.Name,
                        SecureMailBoxMailAddress = c.SecureMailBoxMailAddress, 
                        Active = c.Active,
                        IsVisible = c.IsVisible,
                        ActiveInIxnebex = c.ActiveInIxnebex,
                        ContactGroups = MapContactGroups(c.ContactGroups)
                    }).ToList()
                };
                mitdkOrganisationRepository.Insert(entity);
            }
            
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        private void ValidateMitdkOrganisations()
        {
            // An empty list skips every check below, including the repository reads.
            if (!Organisations.Any())
            {
                return;
            }

            // Configured addresses come from the customer's mailboxes of type SecuredMailBox or
            // SecuredDefaultTunnelMailBox that are not send-as mailboxes; the CVR contact point
            // check further down accepts only these.
            var configuredMailAddresses = mailBoxRepository.GetAllByCustomer(Customer).Where(m => (m.MailBoxType == MailBoxType.SecuredMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) && !m.SendAsMailBox).Select(m => m.MailAddress).ToList();
            // This is a copy, so adding aliases below leaves configuredMailAddresses alone;
            // mailAddresses (configured mailboxes plus inbound aliases) is the wider set used for
            // the other contact points.
            var mailAddresses = configuredMailAddresses.ToList();
            mailAddresses.AddRange(mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer).Select(m => m.MailAddress));

            // Loads the organisations of all customers and keeps only those of other customers,
            // for the cross-customer CVR check after the loop.
            var organisationsForOtherCustomers = mitdkOrganisationRepository.GetAll().ToList().Where(o=>o.Customer != Customer).ToList();
            foreach (var org in Organisations)
            {
                if (string.IsNullOrWhiteSpace(org.Cvr))
                {
                    throw new Exception("The CVR number must be specified for an organisation " + org.Cvr);
                }

                if (string.IsNullOrWhiteSpace(org.Name))
                {
                    throw new Exception("The Name must be specified for an organisation " + org.Cvr);
                }

                if (string.IsNullOrWhiteSpace(org.ReceiverSystemApiKey))
                {
                    throw new Exception("The ReceiverSystemApiKey must be specified for an organisation " + org.Cvr);
                }

                if (string.IsNullOrWhiteSpace(org.SenderSystemApiKey))
                {
                    throw new Exception("The SenderSystemApiKey must be specified for an organisation " + org.Cvr);
                }

                // Every organisation needs a non-null contact point list with at least one point
                // that is ActiveInIxnebex. The later checks rely on the list not being null.
                if (org.ContactPoints == null || org.ContactPoints.Count(c=>c.ActiveInIxnebex)==0)
                {
                    throw new Exception("At least one ContactPoint for organisation " + org.Cvr + " must be ActiveInIxnebex");
                }

                if (org.ContactPoints.Any(c => c.ActiveInIxnebex && string.IsNullOrWhiteSpace(c.SecureMailBoxMailAddress)))
                {
                    throw new Exception(
                        "The SecureMailBoxMailAddress must be specified for all contact points that are ActiveInIxnebex for organisation " +
                        org.Cvr);
                }

                if (org.ContactPoints.Any(c => string.IsNullOrWhiteSpace(c.ContactPointId)))
                {
                    throw new Exception("The ContactPointId must be specified for all contact points for organisation  " + org.Cvr);
                }

                if (org.ContactPoints.Any(c=>string.IsNullOrWhiteSpace(c.Name)))
                {
                    throw new Exception("The Name must be specified for all contact points for organisation " + org.Cvr);
                }

                if (org.ContactPoints.Any(c => (c.ActiveInIxnebex || !string.IsNullOrWhiteSpace(c.SecureMailBoxMailAddress)) &&
                                               !mailAddresses.Any(add => add.Equals(c.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase))))
                {
                    throw new Exception(
                        "The SecureMailBoxMailAddress must exist as a secure (configured/unconfigured) mailbox ContactPoints ActiveInIxnebex for organisation " + org.Cvr);
                }

                // The contact point whose id equals the organisation's CVR, ignoring case, must
                // exist even when it is inactive. For example, CVR "12345678" needs a contact
                // point with ContactPointId "12345678".
                var cvrContactPoint = org.ContactPoints.FirstOrDefault(c=>c.ContactPointId.Equals(org.Cvr,StringComparison.InvariantCultureIgnoreCase));
                if (cvrContactPoint == null)
                {
                    throw new Exception("The ContactPoint with ContactPointId "+org.Cvr+" must exist for the organisation " + org.Cvr);
                }

                if (string.IsNullOrWhiteSpace(cvrContactPoint.SecureMailBoxMailAddress))
                {
                    throw new Exception("The ContactPoint with ContactPointId "+ org.Cvr + " must always have a SecureMailBoxMailAddress for the organisation " + org.Cvr + " (even when ActiveInIxnebex=false)");
                }

                // This check uses only configured mailboxes, not aliases, and ignores case, like
                // the check above.
                if (!configuredMailAddresses.Exists(m => m.Equals(cvrContactPoint.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception("The ContactPoint with ContactPointId "+ org.Cvr + " must have a configured secure mailbox assigned for the organisation " + org.Cvr + " (unconfigured are not allowed as they might be removed automatically)");
                }
            }

            // Compares CVRs with ordinal, case-sensitive Equals against organisations stored for
            // other customers, and names every clashing CVR from this list in one message.
            var otherCustomerCvrDuplicates = Organisations.Where(o=>organisationsForOtherCustomers.Any(other=>other.Cvr.Equals(o.Cvr))).ToList();
            if (otherCustomerCvrDuplicates.Any())
            {
                throw new Exception("The following CVR numbers are already used by other customers which is not allowed: " + otherCustomerCvrDuplicates.Select(c => c.Cvr).JoinToString(","));
            }
            
            // Catches duplicate CVRs within the submitted list itself, also compared
            // case-sensitively.
            var cvrDuplicates = Organisations.GroupBy(m => m.Cvr).Where(g => g.Count() > 1);
            if (cvrDuplicates.Any())
            {
                throw new Exception("The CVR number must be unique per organisation for a customer");
            }

            // Contact point ids must be unique across all organisations of this customer, not just
            // within one, so two organisations that each have a point "A" are rejected.
            var contactPoints = Organisations.SelectMany(o => o.ContactPoints).GroupBy(m => m.ContactPointId).Where(g => g.Count() > 1);
            if (contactPoints.Any())
            {
                throw new Exception("The ContactPointId must be unique across all organisations for a customer");
            }
        }

        /// <summary>
        /// Turns each group into an entity with name N and visibility V, then walks the Parent
        /// links and nests each ancestor as P of the one before it. A group "Team" with parent
        /// "Dept" becomes Team, then P Dept, then P null. Null input gives null, while an empty
        /// list gives a serialized empty list.
        /// </summary>
        private string MapContactGroups(List<MitdkContactGroup> groups)
        {
            if (groups == null)
            {
                return null;
            }

            var list = new List<MitdkContactGroupEntity>();
            foreach (var g in groups)
            {
                var gg = new MitdkContactGroupEntity() { N = g.Name, V = g.Visible };
                var parent = g.Parent;
                var current = gg;
                while (parent != null)
                {
                    current.P = new MitdkContactGroupEntity() { N = parent.Name, V = parent.Visible };
                    current = current.P;
                    parent = parent.Parent;
                }
                list.Add(gg);
            }

            // The whole list, parent chains included, becomes one JSON string that is assigned to
            // the contact point entity's ContactGroups.
            return JsonConvert.SerializeObject(list);
        }

        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;
        private readonly IMitdkOrganisationRepository mitdkOrganisationRepository;
    }
}

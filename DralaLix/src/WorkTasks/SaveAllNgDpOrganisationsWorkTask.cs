/*
 * Replaces all stored NgDp organisations of one customer with the Organisations list after
 * checking it against the customer's secure mailboxes, inbound aliases and the organisations
 * stored for other customers. Execute sets a blank customer to "default" and runs
 * ValidateNgDpOrganisations. It then deletes the customer's stored organisations and inserts one
 * entity per input organisation, copying its contact points and serializing their contact groups
 * with MapContactGroups. Finally it records the update time. Every failed check throws before the
 * delete, so the stored rows stay as they were. Customer and Organisations must be set before
 * Execute is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof(SaveAllNgDpOrganisationsWorkTask))]
    public class SaveAllNgDpOrganisationsWorkTask: IWorkTask
    {
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository;

        public SaveAllNgDpOrganisationsWorkTask()
        {
            // Required for service construction
        }

        public SaveAllNgDpOrganisationsWorkTask(IMailBoxRepository mailBoxRepository, INgDpOrganisationRepository ngDpOrganisationRepository, IDatabaseUpdateRepository databaseUpdateRepository, IMailAddressAndInboundAliasesRepository mailAddressAndInboundAliasesRepository)
        {
            this.mailBoxRepository = mailBoxRepository;
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.mailAddressAndInboundAliasesRepository = mailAddressAndInboundAliasesRepository;
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
        }

        /// <summary>
        /// Execute overwrites a blank or whitespace value with "default", so the property itself
        /// changes.
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// An empty list passes validation and simply removes all of the customer's stored
        /// organisations.
        /// </summary>
        public List<DorneNia.Types.NgDpOrganisation> Organisations { get; set; }

        /// <summary>
        /// Add or update new DpOrganisation
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void Execute()
        {
            if (String.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            ValidateNgDpOrganisations();

            // Delete-then-insert: the list fully replaces the customer's organisations, and any
            // organisation missing from it is removed.
            ngDpOrganisationRepository.DeleteByCustomer(Customer);

            foreach (var item in Organisations)
            {
                // Copies the input type into the stored entity, field by field. Contact groups
                // become a JSON string.
                var newNgDpOrg = new LorveTix.Entities.NgDpOrganisation
                {
                    Customer = Customer,
                    Cvr = item.Cvr,
                    Name = item.Name,
                    ForcedLabelAsSender = item.ForcedLabelAsSender,
                    IsPrivate = item.IsPrivate,
                    ReceiverSystemApiKey = item.ReceiverSystemApiKey,
                    SenderSystemApiKey = item.SenderSystemApiKey,
                    ContactPoints = item.ContactPoints?.Select(c => new NgDpContactPoint
                    {
                        ContactPointId = c.ContactPointId,
                        Name = c.Name,
                        SecureMailBoxMailAddress = c.SecureMailBoxMailAddress,
                        Active = c.Active,
                        IsVisible = c.IsVisible,
                        ActiveInIxnebex = c.ActiveInIxnebex,
                        ContactGroups = MapContactGroups(c.ContactGroups)
                    }).ToList()
                };

                ngDpOrganisationRepository.Insert(newNgDpOrg);
            }

            // Stamps the latest database update time once all inserts are done.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        private void ValidateNgDpOrganisations()
        {
            if (!Organisations.Any())
                return;

            // Find all configured secure mailboxes - they need to be checked as well if any ActiveinIxnebex ContactPoints have been added using them as SecureMailBoxMailAddress
            var allConfiguredSecureMailBoxMailAddresses = mailBoxRepository.GetAllByCustomer(Customer).Where(m => (m.MailBoxType == MailBoxType.SecuredMailBox || m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox) && !m.SendAsMailBox).Select(m => m.MailAddress).ToList();

            // A copy, so that adding the aliases below leaves the configured-only list intact
            // for the later per-organisation check.
            var mailAddresses = allConfiguredSecureMailBoxMailAddresses.ToList();

            // Find all inbound aliases for all recipient mailboxes.
            mailAddresses.AddRange(mailAddressAndInboundAliasesRepository.GetAllByCustomer(Customer).Select(m => m.MailAddress));

            // Loaded once before the loop and used only by the cross-customer CVR check at the
            // end.
            var organisationsForOtherCustomers = ngDpOrganisationRepository.GetAll().ToList().Where(o => o.Customer != Customer).ToList();

            foreach (var org in Organisations)
            {
                // Checks run in this order and the first failure throws, so only one problem is
                // reported per call.
                if (string.IsNullOrWhiteSpace(org.Cvr))
                    throw new Exception("The CVR number must be specified for an organisation " + org.Cvr);
                if (String.IsNullOrWhiteSpace(org.Name))
                    throw new Exception("The Name must be specified for an organisation " + org.Cvr);
                if (String.IsNullOrWhiteSpace(org.ReceiverSystemApiKey))
                    throw new Exception("The ReceiverSystemApiKey must be specified for an organisation " + org.Cvr);
                if (String.IsNullOrWhiteSpace(org.SenderSystemApiKey))
                    throw new Exception("The SenderSystemApiKey must be specified for an organisation " + org.Cvr);

                // Requiring at least one ActiveInIxnebex contact point also guarantees that
                // ContactPoints is non-null for the checks below and for the SelectMany at the
                // end.
                if (org.ContactPoints == null || org.ContactPoints.Count(c => c.ActiveInIxnebex) == 0)
                    throw new Exception("At least one ContactPoint for organisation " + org.Cvr + " must be ActiveInIxnebex");
                if (org.ContactPoints.Any(c => (c.ActiveInIxnebex) && (String.IsNullOrWhiteSpace(c.SecureMailBoxMailAddress))))
                    throw new Exception("The SecureMailBoxMailAddress must be specified for all contact points that are ActiveInIxnebex for organisation " + org.Cvr);
                // Must come before the CVR lookup below, which calls Equals on every
                // ContactPointId.
                if (org.ContactPoints.Any(c => string.IsNullOrWhiteSpace(c.ContactPointId)))
                    throw new Exception("The ContactPointId must be specified for all contact points for organisation  " + org.Cvr);
                if (org.ContactPoints.Any(c => string.IsNullOrWhiteSpace(c.Name)))
                    throw new Exception("The Name must be specified for all contact points for organisation " + org.Cvr);

                // Any contact point that is ActiveInIxnebex or names an address must point at a known
                // configured secure mailbox or an unconfigured address. The comparison ignores case. An
                // inactive contact point with no address is allowed.
                if (org.ContactPoints.Any(c => (c.ActiveInIxnebex || !String.IsNullOrWhiteSpace(c.SecureMailBoxMailAddress)) && !mailAddresses.Any(add => add.Equals(c.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase))))
                    throw new Exception("The SecureMailBoxMailAddress must exist as a secure (configured/unconfigured) mailbox ContactPoints ActiveInIxnebex for organisation " + org.Cvr);

                // The contact point whose id equals the CVR, ignoring case. For example, an
                // organisation with CVR 12345678 needs a contact point with ContactPointId
                // 12345678.
                var cvrContactPoint = org.ContactPoints.FirstOrDefault(c => c.ContactPointId.Equals(org.Cvr, StringComparison.InvariantCultureIgnoreCase));
                if (cvrContactPoint == null)
                    throw new Exception("The ContactPoint with ContactPointId " + org.Cvr + " must exist for the organisation " + org.Cvr);
                // This CVR contact point needs an address even when it is not ActiveInIxnebex.
                if (string.IsNullOrWhiteSpace(cvrContactPoint.SecureMailBoxMailAddress))
                    throw new Exception("The ContactPoint with ContactPointId " + org.Cvr + " must always have a SecureMailBoxMailAddress for the organisation " + org.Cvr + " (even when ActiveInIxnebex=false)");

                // Checked against the configured-only list, not the one extended with aliases. An
                // address that is only an inbound alias passes the earlier check but fails here.
                if (!allConfiguredSecureMailBoxMailAddresses.Exists(m => m.Equals(cvrContactPoint.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase)))
                    throw new Exception("The ContactPoint with ContactPointId " + org.Cvr + " must have a configured secure mailbox assigned for the organisation " + org.Cvr + " (unconfigured are not allowed as they might be removed automatically)");
            }

            // Compares CVRs with case-sensitive Equals and collects every clash, so the message
            // lists all of them at once.
            var duplicates = Organisations.Where(o => organisationsForOtherCustomers.Any(other => other.Cvr.Equals(o.Cvr))).ToList();
            if (duplicates.Any())
                throw new Exception("The following CVR numbers are already used by other customers which is not allowed: " + duplicates.Select(c => c.Cvr).JoinToString(","));

            // Catches repeats within the input itself. For example, two entries with CVR 111 form
            // a group of count 2 and throw.
            if (Organisations.GroupBy(m => m.Cvr).Any(g => g.Count() != 1))
                throw new Exception("The CVR number must be unique per organisation for a customer");

            // Uniqueness spans every organisation of this customer and is case-sensitive through
            // GroupBy, although the CVR lookup above ignores case.
            if (Organisations.SelectMany(o => o.ContactPoints).GroupBy(m => m.ContactPointId).Any(g => g.Count() != 1))
                throw new Exception("The ContactPointId must be unique across all organisations for a customer");
        }

        /// <summary>
        /// Copies each group and its chain of Parent groups into nested NgDpContactGroupEntity
        /// objects and returns them as one JSON string. Null input gives null, and an empty list
        /// serializes to "[]".
        /// </summary>
        private string MapContactGroups(List<ContactGroup> groups)
        {
            if (groups == null)
                return null;

            var res = new List<NgDpContactGroupEntity>();
            foreach (var group in groups)
            {
                var entity = new NgDpContactGroupEntity()
                {
                    N = group.Name,
                    V = group.Visible
                };

                // Walks up the parents and hangs each copy on the P of the previous one. A group A
                // whose parent is B, whose parent is C, becomes A.P = B, B.P = C, with C.P left
                // unset.
                var p = group.Parent;
                var parentEntity = entity;

                while (p != null)
                {
                    parentEntity.P = new NgDpContactGroupEntity()
                    {
                        N = p.Name,
                        V = p.Visible
                    };
                    p = p.Parent;
                    parentEntity = parentEntity.P;
                }

                // Only the starting group is added to the result; its ancestors exist only inside
                // its P chain. A parent shared by two groups is therefore copied into each of
                // them.
                res.Add(entity);
            }

            return JsonConvert.SerializeObject(res);
        }
    }
}

/*
 * Loads a customer's organisations, including the IsPrivate flag, with their contact points, and
 * rebuilds each contact point's contact groups from stored JSON into linked ContactGroup objects.
 * Execute replaces a blank Customer with "default", orders organisations by Cvr and each
 * organisation's contact points by ContactPointId, and calls MapContactGroups once per contact
 * point. The alias at the top pins NgDpOrganisation to DorneNia.Types.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using Newtonsoft.Json;
using NgDpOrganisation = DorneNia.Types.NgDpOrganisation;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllNgDpOrganisationsWorkTask))]
    public class GetAllNgDpOrganisationsWorkTask : IWorkTask
    {
        private readonly INgDpOrganisationRepository ngDpOrganisationRepository;

        public GetAllNgDpOrganisationsWorkTask()
        {

        }

        public GetAllNgDpOrganisationsWorkTask(INgDpOrganisationRepository ngDpOrganisationRepository)
        {
            this.ngDpOrganisationRepository = ngDpOrganisationRepository;
        }

        public string Customer { get; set; }
        public List<NgDpOrganisation> Organisations { get; set; }

        public void Execute()
        {
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // A null ContactPoints on the entity stays null in the result instead of becoming an
            // empty list.
            Organisations = ngDpOrganisationRepository.GetAllByCustomer(Customer).ToList().Select(o => new NgDpOrganisation
            {
                Cvr = o.Cvr,
                Name = o.Name,
                ForcedLabelAsSender = o.ForcedLabelAsSender,
                IsPrivate = o.IsPrivate,
                ReceiverSystemApiKey = o.ReceiverSystemApiKey,
                SenderSystemApiKey = o.SenderSystemApiKey,
                ContactPoints = o.ContactPoints? .Select(c => new ContactPoint
                {
                    ContactPointId = c.ContactPointId,
                    Name = c.Name,
                    SecureMailBoxMailAddress = c.SecureMailBoxMailAddress,
                    Active = c.Active,
                    IsVisible = c.IsVisible,
                    ActiveInIxnebex = c.ActiveInIxnebex,
                    ContactGroups = MapContactGroups(c.ContactGroups)
                }).OrderBy(c => c.ContactPointId).ToList()

            }).OrderBy(o => o.Cvr).ToList();
        }

        /// <summary>
        /// Returns null for blank text; otherwise it returns one ContactGroup per stored entry,
        /// each with a freshly built parent chain.
        /// </summary>
        private List<ContactGroup> MapContactGroups(string groupsAsString)
        {
            if (string.IsNullOrWhiteSpace(groupsAsString))
            {
                return null;
            }

            var groups = JsonConvert.DeserializeObject<List<NgDpContactGroupEntity>>(groupsAsString);
            var result = new List<ContactGroup>();
            foreach (var group in groups)
            {
                var newGroup = new ContactGroup { Name = group.N, Visible = group.V };
                var parent = group.P;
                var tempNewGroup = newGroup;
                // parent walks the stored chain while tempNewGroup follows the new one. An entry A
                // whose P is B, whose own P is null, yields A.Parent = B and B.Parent = null, and
                // groups sharing a stored parent get separate copies.
                while (parent != null)
                {
                    tempNewGroup.Parent = new ContactGroup { Name = parent.N, Visible = parent.V };
                    tempNewGroup = tempNewGroup.Parent;
                    parent = parent.P;
                }

                result.Add(newGroup);
            }

            return result;
        }
    }
}

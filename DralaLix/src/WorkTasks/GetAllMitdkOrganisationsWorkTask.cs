/*
 * Loads a customer's organisations with their contact points and rebuilds each contact point's
 * contact groups from stored JSON. Execute defaults a blank Customer to "default" and sorts
 * organisations by Cvr, with contact points sorted by ContactPointId. It hands each contact
 * point's group text to MapContactGroups, which turns each stored parent chain into linked
 * MitdkContactGroup objects.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Entities;
using LorveTix.Repositories;
using Newtonsoft.Json;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetAllMitdkOrganisationsWorkTask))]
    public class GetAllMitdkOrganisationsWorkTask : IWorkTask
    {
        private readonly IMitdkOrganisationRepository mitdkOrganisationRepository;

        public GetAllMitdkOrganisationsWorkTask()
        {

        }

        public GetAllMitdkOrganisationsWorkTask(IMitdkOrganisationRepository mitdkOrganisationRepository)
        {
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

            // An organisation whose ContactPoints is null keeps a null list rather than an empty
            // one.
            Organisations = mitdkOrganisationRepository.GetAllByCustomer(Customer).ToList().Select(o => new MitdkOrganisation
            {
                Cvr = o.Cvr,
                Name = o.Name,
                ForcedLabelAsSender = o.ForcedLabelAsSender,
                ReceiverSystemApiKey = o.ReceiverSystemApiKey,
                SenderSystemApiKey = o.SenderSystemApiKey,
                ContactPoints = o.ContactPoints? .Select(c => new MitdkContactPoint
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
         /// Blank input gives null, not an empty list.
         /// </summary>
         private List<MitdkContactGroup> MapContactGroups(string groupsAsString)
        {
            if (string.IsNullOrWhiteSpace(groupsAsString))
            {
                return null;
            }

            var groups = JsonConvert.DeserializeObject<List<MitdkContactGroupEntity>>(groupsAsString);
            var result = new List<MitdkContactGroup>();
            foreach (var group in groups)
            {
                // tempNewGroup tracks the tail of the new chain while parent walks the stored one.
                // A stored group A whose P is B, whose own P is null, therefore becomes A with
                // Parent B, and B keeps a null Parent.
                var newGroup = new MitdkContactGroup { Name = group.N, Visible = group.V };
                var parent = group.P;
                var tempNewGroup = newGroup;
                while (parent != null)
                {
                    tempNewGroup.Parent = new MitdkContactGroup { Name = parent.N, Visible = parent.V };
                    tempNewGroup = tempNewGroup.Parent;
                    parent = parent.P;
                }

                // Each entry builds its own parent objects, so two groups with the same stored
                // parent get separate copies.
                result.Add(newGroup);
            }

            return result;
        }
    }
}

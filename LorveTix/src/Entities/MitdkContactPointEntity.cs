/*
 * Contact point row keyed by ContactPointId alone, with no customer column;
 * MitdkOrganisationEntity.ContactPoints links these rows to an organisation, and ContactGroups
 * holds JSON text.
 */
using System.ComponentModel.DataAnnotations;

namespace LorveTix.Entities
{
    public class MitdkContactPointEntity
    {
        [Key]
        public string ContactPointId { get; set; }

        public string SecureMailBoxMailAddress { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsVisible { get; set; }
        public bool ActiveInIxnebex { get; set; }

        /// <summary>
        /// JSON of a list of <see cref="MitdkContactGroupEntity" />.
        /// </summary>
        public string ContactGroups { get; set; }
    }
}

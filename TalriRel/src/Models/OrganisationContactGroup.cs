/*
 * JSON model of a contact group. Parent refers to another group, so groups form a chain that ends
 * where Parent is null.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
namespace TalriRel.Models
{
    public class OrganisationContactGroup
    {
        [JsonProperty(PropertyName = "visible")]
        public bool? Visible { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string? Description { get; set; }

        [JsonProperty(PropertyName = "parent")]
        public OrganisationContactGroup? Parent { get; set; }
    }
}

/*
 * One organisation entry in a search result page. Name, CVR number, type and targets are kept as
 * raw strings, not as ContactPointTargetType values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalriRel.Models
{
    public class OrganizationSearchItem
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "cvrNumber")]
        public string CvrNumber { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "targets")]
        public List<string> Targets { get; set; }
    }
}

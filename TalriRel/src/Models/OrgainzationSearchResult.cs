/*
 * One page of an organisation search response: paging counters plus the organisations listed on
 * that page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalriRel.Models
{
    public class OrgainzationSearchResult
    {
        [JsonProperty(PropertyName = "currentPage")]
        public int CurrentPage { get; set; }

        [JsonProperty(PropertyName = "totalPages")]
        public int TotalPages { get; set; }

        [JsonProperty(PropertyName = "elementsOnPage")]
        public int ElementsOnPage { get; set; }

        [JsonProperty(PropertyName = "totalElements")]
        public int TotalElements { get; set; }

        /// <summary>
        /// There is no initializer, so this is null if the JSON has no organisations key.
        /// </summary>
        [JsonProperty(PropertyName = "organisations")]
        public List<OrganizationSearchItem> Organisations { get; set; }
    }
}

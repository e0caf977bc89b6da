/*
 * JSON model of one contact point of an organisation. It holds identity, the target types it
 * accepts, memo size and attachment limits, active and visible flags, and its contact groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace TalriRel.Models
{
    public class OrganisationContactPoint
    {
        [JsonProperty(PropertyName = "id"), Required]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string? Description { get; set; }

        /// <summary>
        /// Null when the key is absent; otherwise each entry is a ContactPointTargetType value.
        /// </summary>
        [JsonProperty(PropertyName = "targets")]
        public List<ContactPointTargetType>? Targets { get; set; }

        /// <summary>
        /// A megabyte limit held as a double. A missing key leaves 0, as does a missing
        /// allowedNumberOfAttachments below.
        /// </summary>
        [JsonProperty(PropertyName = "memoSizeThresholdMB")]
        public double MemoSizeThresholdMB { get; set; }

        [JsonProperty(PropertyName = "allowedNumberOfAttachments")]
        public int AllowedNumberOfAttachments { get; set; }

        /// <summary>
        /// Active and Visible are nullable, so an absent key can be told apart from an explicit
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool? Active { get; set; }

        [JsonProperty(PropertyName = "visible")]
        public bool? Visible { get; set; }

        [JsonProperty(PropertyName = "contactGroups")]
        public List<OrganisationContactGroup>? ContactGroups { get; set; }
    }
}

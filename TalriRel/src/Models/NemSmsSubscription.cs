/*
 * JSON model of a NemSms subscription: a required mobile number plus verification and confirmation
 * times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace TalriRel.Models
{
    public class NemSmsSubscription
    {
        [JsonProperty(PropertyName = "id"), Required]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "version"), Required]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "mobileNumber"), Required]
        public string MobileNumber { get; set; }

        /// <summary>
        /// These times are not nullable, so a missing key leaves DateTime.MinValue rather than
        /// null.
        /// </summary>
        [JsonProperty(PropertyName = "verificationTime")]
        public DateTime VerificationTime { get; set; }

        [JsonProperty(PropertyName = "confirmedDateTime")]
        public DateTime ConfirmedDateTime { get; set; }
    }
}

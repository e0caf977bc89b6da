/*
 * Data models for a recipient's contact record, read from JSON through Newtonsoft property names.
 * Contact identifies the record by Id, version, type and transaction, and carries a CPR or CVR
 * number. It may also hold a NemSms subscription and a mailbox subscription, plus timestamps.
 * MailboxSubscription records the registration status and start time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using RestSharp;
using Newtonsoft.Json;

namespace TalriRel.Models
{
    /*
    * Contact object as returned from Post en Danmark metadata-dlr-system https://prod.metadata-dlr.digital.post.dk/#/
    * Note a contact object contains many more fields than relevant for NgDp
    */
    public class Contact
    {
        /// <summary>
        /// Contact UUID
        /// </summary>
        [JsonProperty(PropertyName = "id"), Required]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "version"), Required]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "type"), Required]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "transactionId"), Required]
        public string TransactionId { get; set; }

        /// <summary>
        /// Both numbers are nullable, so code reading a Contact must handle either one being
        /// absent.
        /// </summary>
        [JsonProperty(PropertyName = "cprNumber")]
        public string? CprNumber { get; set; }

        [JsonProperty(PropertyName = "cvrNumber")]
        public string? CvrNumber { get; set; }

        /// <summary>
        /// Both subscriptions stay null when their JSON key is missing, so check them before use.
        /// </summary>
        [JsonProperty(PropertyName = "nemSmsSubscription")]
        public NemSmsSubscription? NemSmsSubscription { get; set; }

        [JsonProperty(PropertyName = "mailboxSubscription")]
        public MailboxSubscription? MailboxSubscription { get; set; }

        [JsonProperty(PropertyName = "lastUpdated"), Required]
        public DateTime LastUpdated { get; set; }

        [JsonProperty(PropertyName = "createdDate"), Required]
        public DateTime CreatedDate { get; set; }

        [JsonProperty(PropertyName = "eligibleForVoluntaryRegistration"), Required]
        public bool EligibleForVoluntaryRegistration { get; set; }

        /// <summary>
        /// Optional free-text field; it is null unless the JSON supplies infoOnError.
        /// </summary>
        [JsonProperty("infoOnError")]
        public string? InfoOnError { get; set; }
    }

    public class MailboxSubscription
    {
        [JsonProperty(PropertyName = "id"), Required]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "version"), Required]
        public int Version { get; set; }

        /// <summary>
        /// The status is kept as the raw JSON string, not an enum, so any comparison must match the
        /// service's text exactly.
        /// </summary>
        [JsonProperty(PropertyName = "publicRegistrationStatus"), Required]
        public string PublicRegistrationStatus { get; set; }

        [JsonProperty(PropertyName = "startTime"), Required]
        public DateTime StartTime { get; set; }
    }
}

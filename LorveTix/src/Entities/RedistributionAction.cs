/*
 * Entity keyed by name then customer, so action names can repeat across customers. It holds the
 * action type, a source and a target mailbox with folders, a relay address, a priority, two read
 * and encryption flags, and up to four header name and filter pairs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DorneNia.EnumTypes;

namespace LorveTix.Entities
{
    public class RedistributionAction
    {
        [Key]
        [Column(Order = 0)]
        public string Name { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public RedistributionActionType Action { get; set; }
        public string FromMailBox { get; set; }
        public string FromMailBoxFolder { get; set; }
        public string RelayMailAddress { get; set; }
        public string ToMailBox { get; set; }
        public string ToMailBoxFolder { get; set; }
        /// <summary>
        /// Priority is a plain int; nothing in the entity keeps it unique per customer.
        /// </summary>
        public int Priority { get; set; }
        public bool ReadMailsOnly { get; set; }
        public bool EncryptedMailsOnly { get; set; }
        public string HeaderField1 { get; set; }
        public string HeaderField1Filter { get; set; }
        public string HeaderField2 { get; set; }
        public string HeaderField2Filter { get; set; }
        public string HeaderField3 { get; set; }
        public string HeaderField3Filter { get; set; }
        public string HeaderField4 { get; set; }
        public string HeaderField4Filter { get; set; }
    }
}

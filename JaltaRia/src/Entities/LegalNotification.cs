/*
 * Entity for one legal notification, keyed by its message GUID, with creation time and sender
 * fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JaltaRia.Entities
{
    public class LegalNotification
    {
        [Key]
        [Column(Order = 0)]
        public Guid MessageUuid { get; set; }

        public DateTime Created { get; set; }

        public string From { get; set; }

        public string OriginalFrom { get; set; }
    }
}

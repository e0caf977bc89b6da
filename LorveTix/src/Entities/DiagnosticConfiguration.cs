/*
 * Plain Entity Framework entity with no behaviour: a row of flags, a per-day count and a last-run
 * time. Its composite key of MailAddress then Customer lets one address hold separate settings for
 * each customer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DorneNia.Types;

namespace LorveTix.Entities
{
    /// <summary>
    /// Diagnostic mail settings for one recipient address of a customer.
    /// </summary>
    public class DiagnosticConfiguration
    {
        /// <summary>
        /// Column Order 0 and 1 set the key order that Entity Framework needs for a composite key,
        /// so Find takes the mail address first and the customer second.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string MailAddress { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public bool NumberOfMailsHandled { get; set; }
        public bool NumberOfMailsWithError { get; set; }
        public bool DetailedError { get; set; }
        public bool IxnebexVersion { get; set; }
        public int TimesPrDay { get; set; }
        public DateTime LastRun { get; set; }
        public bool SendUnsecure { get; set; }
        public bool ImmediateMailOnError { get; set; }
        public TriggerType TriggerType { get; set; }
        public bool CheckWhenCertificateExpires { get; set; }
        public bool CheckReadMails { get; set; }
        public bool IncludeAttachmentDetails { get; set; }
        public bool IncludeCvrCprLookupInfo { get; set; }
        public bool IsActive { get; set; }
    }
}

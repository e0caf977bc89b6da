/*
 * Holds one mailbox's diagnostic report settings as plain auto-properties with no checks, so null
 * strings or odd numbers are accepted as given.
 */
namespace DorneNia.Types
{
    using System;

    /// <summary>
    /// Diagnostic report settings per mailbox; the count and detail flags are switches for report
    /// content, not counts.
    /// </summary>
    public class CommonDiagnostic
    {
        public string MailAddress { get; set; }
        public string Customer { get; set; }
        public bool NumberOfMailsHandled { get; set; }
        public bool NumberOfMailsWithError { get; set; }
        public bool DetailedError { get; set; }
        public bool IxnebexVersion { get; set; }
        /// <summary>
        /// Any int is accepted, including zero or negative; a new instance starts at 0.
        /// </summary>
        public int TimesPrDay { get; set; }
        /// <summary>
        /// Starts at DateTime.MinValue until assigned, because DateTime is a value type.
        /// </summary>
        public DateTime LastRun { get; set; }
        public bool SendUnsecure { get; set; }
        public bool ImmediateMailOnError { get; set; }
        public TriggerType TriggerType { get; set; }
        public bool CheckWhenCertificateExpires { get; set; }
        public bool CheckReadMails { get; set; }
        public bool IncludeAttachmentDetails { get; set; }
        public bool IncludeCvrCprLookupInfo { get; set; }
        /// <summary>
        /// Defaults to false, so a newly created instance is inactive until set.
        /// </summary>
        public bool IsActive { get; set; }
    }
}

using System;

namespace TalriRel.Models
{
    /// <summary>
    /// Information used to later attach a NgDp event to the correct memo if and when a receipt is received.
    /// </summary>
    public class MessageLinkInfo
    {
        /// <summary>
        /// When the memo was created/sent. Used to find memos which does not have receipts attached.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The identifier tied to the MeMo. This is the identifier used by NgDp to pull the NgDpEvent
            /// </summary>
        public string MessageId { get; set; } = null!;

        /// <summary>
        /// The mail address used when the memo (our email) was SMTP sent to NgDp.
        /// </summary>
        public string MailAddress { get; set; } = null!;

        /// <summary>
        /// Subject to later log if receipt for what memo we received
        /// </summary>
        public string Subject { get; set; } = null!;

        /// <summary>
        /// Cvr we used to connect to NgDp as owner the organisation.
        /// </summary>
        public string Cvr { get; set; } = null!;

        /// <summary>
        /// ContactPointId we used to connect to NgDp as owner the organisation.
        /// </summary>
        public string ContactPointId { get; set; } = null!;
    }
}

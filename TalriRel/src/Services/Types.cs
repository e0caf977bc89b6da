/*
 * Plain data holders: a memo header with its per-recipient entries (message id, recipient,
 * notification text) and a main-document file string.
 */
using System.Collections.Generic;
using Dk.Digst.Digital.Post.Memolib.Model;

namespace TalriRel.Services;

public class NgDpRecipient
{
    public string MessageUuid { get; set; }

    public Recipient Recipient { get; set; }

    public string Notification { get; set; }
}

public class NgDpMessageHeaderInfo
{
    public MessageHeader MessageHeader { get; set; }

    public List<NgDpRecipient> Recipients { get; set; }
    public string MainDocumentFile { get; set; }
}

/*
 * Records one received MeMo message and what happened to its copies in the secure mailbox, the
 * user mailbox and the organisation's main mailbox. Each copy is tracked by a message ID and an
 * NDR flag. SerializedInfo turns part of that state into JSON, passing the subject and addresses
 * through HideLast4ValuesInCpr. MemoEmailReceived carries the raw mail bytes and the three
 * addresses.
 */
using System;
using DorneNia.Extensions;
using Newtonsoft.Json;

namespace DorneNia.Types
{
    public class MeMoReceived
    {

        public MeMoReceived()
        {
            // Created comes from Time.Now, so it is UTC unless Time.SetTime has fixed the value.
            Created = Time.Now();
        }
        /// <summary>
        /// owner of the maibox
        /// </summary>
        public string Cvr { get; set; }
        public MemoEmailReceived MemoEmail { get; set; }

        public string SecureMailBoxMessageId { get; set; }
        public bool SecureMailBoxNdrMailReceived { get; set; }
        public bool SecureMailBoxErrorNotificationSend { get; set; }

        public string UserMailBoxMessageId { get; set; }
        public bool UserMailBoxNdrMailReceived { get; set; }
        public bool UserMailBoxErrorNotificationSend { get; set; }

        public string OrganisationMainMailBoxMessageId { get; set; }
        public bool OrganisationMainMailBoxNdrMailReceived { get; set; }

        public string ForwardRuleNameActivated { get; set; }

        public DateTime? ReceivedMemoMailSentDateTime { get; set; }
        public string MemoMessageUuid { get; set; }
        public string MemoMessageId { get; set; }
        public Receipt Receipt { get; set; }
        public string Subject { get; set; }
        public bool BusinessReceiptSend { get; set; }
        public DateTime Created { get; set; }

        public string SerializedInfo()
        {
            // Leaves out the raw Email bytes, Receipt, Cvr, ForwardRuleNameActivated and both
            // error-notification flags. A null MemoEmail or null address gives a null field rather
            // than an exception. Dates use the "u" format, yyyy-MM-dd HH:mm:ssZ, which appends Z
            // without converting the value's time zone.
            return JsonConvert.SerializeObject(new
            {
                MemoMessageId,
                MemoMessageUuid,
                Subject = Subject.HideLast4ValuesInCpr(),
                ToAddress = MemoEmail?.ToMailAddress?.HideLast4ValuesInCpr(),
                UserAddress = MemoEmail?.UserMailAddress?.HideLast4ValuesInCpr(),
                OrgAddress = MemoEmail?.OrganizationMainMailAddress?.HideLast4ValuesInCpr(),
                SecureMailBoxMessageId,
                UserMailBoxMessageId,
                OrganisationMainMailBoxMessageId,
                SecureMailBoxNdrMailReceived,
                UserMailBoxNdrMailReceived,
                OrganisationMainMailBoxNdrMailReceived,
                ReceivedMemoMailSentDateTime =ReceivedMemoMailSentDateTime.HasValue? ReceivedMemoMailSentDateTime.Value.ToString("u"):null,
                BusinessReceiptSend,
                Created = Created.ToString("u")
            });
        }
    }

    public class MemoEmailReceived
    {
        public Byte[] Email { get; set; }
        public string UserMailAddress { get; set; }
        public string ToMailAddress { get; set; }
        public string OrganizationMainMailAddress { get; set; }
    }
}

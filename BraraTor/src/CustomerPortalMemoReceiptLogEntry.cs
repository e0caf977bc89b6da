/*
 * Data record of one memo receipt, holding customer, dates, message identifiers, text and receipt
 * type. ReceivedDate is nullable, and it has no behavior.
 */
using System;

namespace BraraTor
{
    public class CustomerPortalMemoReceiptLogEntry
    {
        public string CustomerAlias { get; set; }
        public string CustomerId { get; set; }
        public DateTime HandledDate { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public string MessageId { get; set; }
        public Guid MessageUuid { get; set; }
        public string Message { get; set; }
        public CustomerPortalMemoReceiptType MemoReceiptType { get; set; }
    }
}

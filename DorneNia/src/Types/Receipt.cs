using System;

namespace DorneNia.Types
{
    /// <summary>
    /// Business receipt for a MeMo message, sent as JSON.
    /// </summary>
    public class Receipt
    {
        public Guid MessageUuid { get; set; }
        public string MessageId { get; set; }
        public Guid TransmissionId { get; set; }
        public DateTime TimeStamp { get; set; }
        public ReceiptStatus ReceiptStatus { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}

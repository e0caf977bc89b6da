/*
 * Builds business receipts for received MeMo messages, each with a new transmission ID and a UTC
 * timestamp, adding an error code and message when the status reports a failure.
 */
using System;
using DorneNia.Container;
using DorneNia.Types;
using TalriRel.Services.Interfaces;

namespace TalriRel.Services
{
    [Service(typeof(IBusinessReceiptFactory))]
    public class BusinessReceiptFactory : IBusinessReceiptFactory
    {
        public Receipt CreateBusinessReceipt(string memoUuid, string messageId, ReceiptStatus status, string errorDetail)
        {
            var receipt = CreateBusinessReceipt(memoUuid, messageId);
            receipt.ReceiptStatus = status;
            // Only these two statuses carry error details: Error maps to "memo.processing.error"
            // and ContentFileTooLarge to "memo.file.size.too.large"; any other status leaves
            // ErrorCode and ErrorMessage unset.
            if (status is ReceiptStatus.ContentFileTooLarge or ReceiptStatus.Error)
            {
                receipt.ErrorCode = status == ReceiptStatus.Error ? "memo.processing.error" : "memo.file.size.too.large";
                receipt.ErrorMessage = $"Error occurred during processing of received MeMo with id {memoUuid}, {errorDetail}";
            }

            return receipt;
        }

        private Receipt CreateBusinessReceipt(string memoUuid, string messageId)
        {
            return new Receipt
            {
                MessageUuid = memoUuid != null ? new Guid(memoUuid) : Guid.Empty,
                MessageId = messageId,
                TransmissionId = Guid.NewGuid(),
                TimeStamp = DateTime.UtcNow
            };
        }
    }
}

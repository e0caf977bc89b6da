using DorneNia.Types;

namespace TalriRel.Services.Interfaces
{
    /// <summary>
    /// Builds a receipt object only; sending it is done separately by IBusinessReceiptService.
    /// </summary>
    public interface IBusinessReceiptFactory
    {
        /// <summary>
        /// Create receipt for a Business Memo (Invoice, kuvert etc)
        /// </summary>
        /// <param name="memoUuid"></param>
        /// <param name="messageId"></param>
        /// <param name="status"></param>
        /// <param name="errorDetail"></param>
        /// <returns></returns>
        Receipt CreateBusinessReceipt(string memoUuid, string messageId, ReceiptStatus status, string errorDetail);
    }
}

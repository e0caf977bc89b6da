using DorneNia.Types;
using RestSharp;

namespace TalriRel.Services.Interfaces
{
    /// <summary>
    /// Create and send rest receipt to Naeste Gen Digital Post via API
    /// </summary>
    public interface IBusinessReceiptService
    {
        /// <summary>
        /// Returns the raw RestResponse, so the caller must check its status itself.
        /// </summary>
        RestResponse SendRestBusinessReceiptToNgDP(Receipt receipt, string memoUuid, string cvr, string customerAlias);
    }
}

/*
 * Eight customer portal receipt kinds: two channels, each split by success or failure and by
 * received or sent.
 */
namespace BraraTor
{
    public enum CustomerPortalMemoReceiptType
    {
        NgDpSuccesReceiptReceived,
        NgDpFailurReceiptReceived,
        NgDpSuccesReceiptSend,
        NgDpFailurReceiptSend,
        MitdkSuccesReceiptReceived,
        MitdkFailurReceiptReceived,
        MitdkSuccesReceiptSend,
        MitdkFailurReceiptSend
    }
}

/*
 * Kinds of immediate errors, passed to AddMailDiagnosticError to tag each recorded error.
 */
namespace BraraTor
{
    public enum ImmediateErrorType
    {
        LegalNotificationIssue,
        FetchMailIssue,
        MailRetryFailed,
        MailProcessError,
        MitdkMemoReceivedIssue,
        NgDpMemoReceivedIssue,
        ServerDateTimeAndLanguageConfigurationIssue,
        UnconfiguredMailboxIssue,
        CustomerDisabledInMemory,
        EwsDeliveryIssue,
        ForwardRuleIssue,
        MitdkBusinessReceiptError,
        NgDpBusinessReceiptError
    }
}

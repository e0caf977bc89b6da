/*
 * Enumerates log categories for mail processing stages and errors, updates, REST API,
 * initialization, keepalive, address book and Eboks.
 */
namespace DorneNia.Logging
{
    public enum LogType
    {
        /// <summary>
        /// Members have implicit values by declaration order, so inserting or reordering shifts
        /// every later number.
        /// </summary>
        MailProcess,
        MailProcessRetryError,
        MailProcessError,
        MailProcessCompleted,
        MailProcessSecurityUnwrapError,
        AutoUpdateProcess,
        TunnelMailUpdateProcess,
        RestApi,
        Initialize,
        TunnelMailMismatch,
        MailProcessFlow,
        MailInboundProcess,
        MailOutboundProcess,
        Keepalive,
        AddressBook,
        Eboks,
        EboksSignature,
        EwsError,
        GeneralProcess,
    }
}

/*
 * Per-customer data store and service hub. Almost every member takes a customer alias that selects
 * which customer's cached configuration, mailboxes, organisations, receipts or log target is used.
 * Bulk lists enter through the Update overloads and single records through the Add overloads. Many
 * typed getters read from them: system parameters, mailboxes, forward rules and subject tags. A
 * few members take no alias and span the whole store: the service start time, logger flushing, the
 * unhandled receipt counts and receipt storing. Logging is also routed through here, so the
 * customer portal and local logs share the same alias key.
 */
using DorneNia;
using DorneNia.Types;
using DralaLix.WorkTasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DorneNia.EnumTypes;

namespace BraraTor
{
    public interface IDataAccessCache
    {
        /// <summary>
        /// Settable stamp for the cached data, separate from the read-only ServiceStartupTime
        /// below.
        /// </summary>
        DateTime CacheDataTimeStamp { get; set; }
        List<String> GetAllCustomerAliases();
        CustomerDataAccessCache GetByCustomer(String customerAlias);
        Customer GetCustomerByName(String customerName);
        Customer GetCustomerByAlias(String customerAlias);
        DebugActivationTimes GetDebugLogState(String customerAlias);
        /// <summary>
        /// No alias parameter, so this acts on the portal loggers of every customer at once.
        /// </summary>
        void FlushCustomPortalLoggers();
        /// <summary>
        /// The optional flag defaults to false, so plain callers pass only the customer.
        /// </summary>
        void Initialize(Customer customer, bool logIpIssue = false);
        DateTime ServiceStartupTime { get; }

        /// <summary>
        /// Lets callers check whether a customer has been set up before reading its per-alias data.
        /// </summary>
        bool IsInitialized(string customerAlias);

        /// <summary>
        /// One Update overload per element type. The compiler picks the overload from the list's
        /// declared element type, so the list type alone decides which cached collection is
        /// targeted.
        /// </summary>
        void Update(List<MailAddressAndInboundAliases> unconfiguredMailboxes, String customerAlias);
        void Update(List<Message> messages, String customerAlias);
        void Update(List<SystemParameter> parameters, String customerAlias);
        void Update(List<MailBox> mailBoxes, String customerAlias);
        void Update(List<NgDpOrganisation> organisations, String customerAlias);
        void Update(List<MitdkOrganisation> organisations, String customerAlias);
        void Update(List<NgDpDomainReplacementItem> items, String customerAlias);
        void Update(List<TunnelMailBox> tunnelMailBoxes, String customerAlias);
        void Update(List<CommonRedistributionAction> actions, String customerAlias);
        void Update(List<ForwardRule> forwardRules, String customerAlias);
        void Update(List<MailGuardWhitelistItem> items, String customerAlias);
        void Update(List<CustomMailFlow> items, String customerAlias);

        /// <summary>
        /// Single-record counterparts of Update, for messages, system parameters, mailboxes and
        /// tunnel mailboxes only.
        /// </summary>
        void Add(Message message, String customerAlias);
        void Add(SystemParameter parameter, String customerAlias);
        void Add(MailBox mailBox, String customerAlias);
        void Add(TunnelMailBox tunnelMailBox, String customerAlias);

        // Utilities
        bool IsAssumeTlsTrue(String mailaddress, String customerAlias);
        /// <summary>
        /// Like IsAssumeTlsTrue and IsInternalDomain, it answers a yes or no question about one
        /// address within one customer's configuration.
        /// </summary>
        bool IsForcedTls(String mailaddress, String customerAlias);
        bool IsInternalDomain(String mailaddress, String customerAlias);
        List<CommonRedistributionAction> GetActions(String customerAlias);
        string GetMessage(MessageType messageType, String customerAlias);
        /// <summary>
        /// The overload with alternativeValue supplies a fallback string. The int variants below
        /// follow the same two-overload pattern, while the DateTime and bool variants have only the
        /// plain form.
        /// </summary>
        string GetSystemParameter(SystemParameterType parameterType, String customerAlias);
        string GetSystemParameter(SystemParameterType parameterType, string alternativeValue, String customerAlias);
        int GetSystemParameterAsInt(SystemParameterType param, string customerAlias);
        int GetSystemParameterAsInt(SystemParameterType param, string alternativeValue, string customerAlias);
        DateTime GetSystemParameterAsDateTime(SystemParameterType param, string customerAlias);
        bool GetSystemParameterAsBool(SystemParameterType param, string customerAlias);
        DocToMailSettings GetDocToMailSettings(String customerAlias);
        /// <summary>
        /// The singular form is chosen by mail domain; the plural GetSystemMailBoxs returns all of
        /// them as an array.
        /// </summary>
        MailBox GetSystemMailBox(String customerAlias, String mailBoxDomain);
        MailBox[] GetSystemMailBoxs(String customerAlias);
        MailBox GetNdrMailBoxFromAddress(String address, String customerAlias);
        MailBox GetRelayFromAddress(String address, String customerAlias);       
        MailBox GetMailBox(MailBoxType mailBoxType, String name, String customerAlias);
        /// <summary>
        /// Array-returning and alias-keyed. GetSecureMailboxes below returns a List and takes the
        /// mail itself, whose IRawMime base already carries CustomerAlias.
        /// </summary>
        MailBox[] GetSecureMailBoxes(bool excludeSystemMailBox, String customerAlias);
        List<MailBox> GetSecureMailboxes(IMail mail);
        List<MailBox> GetAllCustomerMailboxes(String customerAlias);
        MailBox GetAutoReplayDomainMailBox(String mailAddress, String customerAlias);
        MailBox GetDefaultAutoReplayMailBox(String customerAlias);
        MailBox GetSendAsSecureMailbox(String customerAlias);
        MailBox GetTemplateSecureMailbox(String customerAlias);
        /// <summary>
        /// The parameters are a sender address and the mail's customer alias rather than the plain
        /// alias used elsewhere.
        /// </summary>
        MailBox GetClonedTemplateSecureMailbox(String mailFromAdd, String mailCustomerAlias);
        
        TunnelMailBox[] GetTunnelMailBoxs(String customerAlias);
        /// <summary>
        /// Finds the one tunnel mailbox matching a given address; GetTunnelMailBoxs returns the
        /// full array.
        /// </summary>
        TunnelMailBox GetTunnelMailBoxForMailAddress(string mailAddress, String customerAlias);

        MailBox[] GetRedistributionMailBoxes(String customerAlias);
        List<ForwardRule> GetForwardRules(String customerAlias);
        bool IsMailGuardWhitelisted(String mailaddress, String customerAlias);
        List<string> GetLdapServers(String customerAlias);
        /// <summary>
        /// Maps a subject tag to its mailbox. GetSubjectTagLinkageUsed works from a whole subject
        /// string and returns the tag found in it.
        /// </summary>
        MailBox GetMailBoxOnSubjectTagLinkage(string subjectTag, String customerAlias);
        String GetSubjectTagLinkageUsed(String subject, String customerAlias);
        List<String> GetAllSubjectTags(String customerAlias);
        List<String> GetAllSubjectTagForceSignOnly(String customerAlias);
        /// <summary>
        /// updateCount defaults to true, so a plain call both reads and advances the retry counter
        /// for the mail id. Pass false to only read it.
        /// </summary>
        int MailRetryCount(String mailid, String customerAlias, bool updateCount = true);
        /// <summary>
        /// Resets the retry tracking that MailRetryCount keeps for this mail id and alias.
        /// </summary>
        void ClearMailRetry(string mailid, string customerAlias);

        // Other
        bool AutoUpdateServiceMustBeUpdated();
        /// <summary>
        /// Decides from a subject whether debug logging applies for this alias.
        /// </summary>
        bool LogForDebuggingBasedOnSubject(String subject, String customerAlias);
        bool IsEboks(String mailAddress, String customerAlias);
        bool IsEboksSignature(String mailAddress, String customerAlias);
        String GetCustomerId(String customerAlias);
        String GetCustomerNetworkInterfaceIpAddress(String customerAlias);
        /// <summary>
        /// Records one CVR/CPR lookup of the given type in the customer portal.
        /// </summary>
        void LogToCustomerPortalForCvrCprLookup(String customerAlias, String lookupType);
        /// <summary>
        /// Takes no alias; the customer comes from the IMail. The stopwatch supplies timing, and
        /// the flag can downgrade info entries to warnings.
        /// </summary>
        void LogToCustomerPortal(String errorMsg, IMail mail, Stopwatch stopWatch, bool customerPortalLogInfoAsWarning);
        /// <summary>
        /// The NgDp and Mitdk inbound log methods share one signature: the Chilkat email, a message
        /// UUID, a date, the recipient, the activated forward rule name, the processing time in
        /// milliseconds and extra log info.
        /// </summary>
        void LogToCustomerPortalForNgDpInbound(String customerAlias, Chilkat.Email email, String ngDpMessageUuid, DateTime date, String toadd, String forwardRuleNameActivated, double timeToProcessInMs, IAdditionalLogInfo additionalLogInfo);
        void LogToCustomerPortalForMitdkInbound(String customerAlias, Chilkat.Email email, String ngDpMessageUuid, DateTime date, String toadd, String forwardRuleNameActivated, double timeToProcessInMs, IAdditionalLogInfo additionalLogInfo);
        /// <summary>
        /// The receipt type picks one of the eight CustomerPortalMemoReceiptType kinds.
        /// receivedDate is nullable for receipts that have no received time.
        /// </summary>
        void LogMemoReceiptToCustomerPortal(CustomerPortalMemoReceiptType receiptType, string messageId, Guid messageUuid, DateTime? receivedDate, String message, String customerAlias);
        /// <summary>
        /// The four-level log family uses format-style params arguments. generalLocalLog chooses
        /// whether the general local log also receives the entry. Exceptions are optional for
        /// errors and required for fatal entries.
        /// </summary>
        void LogInformation(string customerAlias, bool generalLocalLog, String msg, params Object[] paramValues);
        void LogWarning(string customerAlias, bool generalLocalLog, String msg, params Object[] paramValues);
        void LogError(Exception ex, string customerAlias, bool generalLocalLog, String msg, params Object[] paramValues);
        void LogError(string customerAlias, bool generalLocalLog, String msg, params Object[] paramValues);
        void LogFatal(Exception ex, string customerAlias, bool generalLocalLog, String msg, params Object[] paramValues);        
        // MAIL ADDRESSING AND REPLACEMENTS
        bool IsFallbackRedundencyIxnebex();
        /// <summary>
        /// Returns the internal domain list that IsInternalDomain checks single addresses against.
        /// </summary>
        List<string> GetInternalDomains(String mailCustomerAlias);
        /// <summary>
        /// A query and notify pair, both keyed by alias, around the Update overload for
        /// unconfigured mailboxes.
        /// </summary>
        bool ReadyToUpdateUnconfiguredMailboxes(String customerAlias);
        void UnconfiguredMailboxesUpdated(String customerAlias);
        /// <summary>
        /// Both API checks take an alternative Exchange REST version string along with the alias.
        /// </summary>
        bool GraphApiUsed(String alternativeExchangeRestVersion, String customerAlias);
        bool EwsApiUsed(String alternativeExchangeRestVersion, String customerAlias);

        // NG & MitDK
        List<NgDpOrganisation> GetNgDpOrganisations(string customerAlias);
        /// <summary>
        /// Looks up a single organisation by CVR within the alias; the Mitdk side has a matching
        /// method.
        /// </summary>
        NgDpOrganisation GetNgDpOrganisation(String cvr, string customerAlias);
        /// <summary>
        /// Receipt list management per alias. Receipts can be added, listed and removed, and marked
        /// with an NDR by message id.
        /// </summary>
        void AddNgDpReceipt(MeMoReceived received, string customerAlias);
        List<MeMoReceived> GetNgDpReceipts(string customerAlias);
        void RemoveNgDpReceipt(MeMoReceived received, string customerAlias);
        void UpdateNgDpReceiptWithNdr(string messageId, string customerAlias);
        /// <summary>
        /// No alias parameter, so the count covers every customer's receipts.
        /// </summary>
        int GetNgDpReceiptsCountWithEmailsNotHandledYet();

        /// <summary>
        /// Mirrors the NgDp receipt and organisation members for Mitdk, one for one.
        /// </summary>
        List<MitdkOrganisation> GetMitdkOrganisations(string customerAlias);
        MitdkOrganisation GetMitdkOrganisation(String cvr, string customerAlias);
        void AddMitdkReceipt(MeMoReceived received, string customerAlias);
        List<MeMoReceived> GetMitdkReceipts(string customerAlias);
        void RemoveMitdkReceipt(MeMoReceived received, string customerAlias);
        void UpdateMitdkReceiptWithNdr(string messageId, string customerAlias);
        int GetMitdkReceiptsCountWithEmailsNotHandledYet();

        List<NgDpDomainReplacementItem> GetNgDpDomainReplacements(string customerAlias);
        /// <summary>
        /// Nullable DateTime. Passing null to the setter is allowed by the signature.
        /// </summary>
        DateTime? GraphRetryAfter(String customerAlias);
        void SetGraphRetryAfter(DateTime? retryAfter, String customerAlias);
        /// <summary>
        /// Collects forward rules that failed, per alias, for later retrieval through
        /// GetFailedRulesMarkedToBeDisabled.
        /// </summary>
        void AddFailedRulesMarkedToBeDisabled(ForwardRule forwardRule, string customerAlias);
        List<ForwardRule> GetFailedRulesMarkedToBeDisabled(String customerAlias);
        /// <summary>
        /// Both store calls take no alias and act across all customers.
        /// </summary>
        void StoreMitdkMemoReceiptData();
        void StoreNgDpMemoReceiptData();
    }
}

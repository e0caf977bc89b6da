/*
 * Keeps one customer's configuration and runtime state in memory and answers lookups against it:
 * system parameters, messages, mailboxes, tunnel mailboxes, organisations, forward rules,
 * whitelist entries and custom mail flows. The Update overloads swap in whole lists and the Add
 * overloads append single items. The getters filter or combine these lists, and the secure-mailbox
 * queries also merge in mailboxes cloned from the SecuredTemplate mailbox, one per unconfigured
 * address. Most public members take lock(this); because that monitor is reentrant, locked methods
 * call each other freely. The internal-domain list is cached and is cleared by the updates that
 * feed it. NgDp and Mit.dk receipt lists are written to a per-customer JSON file by the Store
 * methods, read back once on the first system-parameter list update, and the file is then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorneNia.EnumTypes;
using DorneNia.Exceptions;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using DralaLix.WorkTasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Globalization;
using DorneNia;
using DorneNia.Validation;

namespace BraraTor
{
    /// <summary>
    /// There is one instance per customer; the Customer passed in supplies the alias used in every
    /// log entry and in the receipt folder path.
    /// </summary>
    public class CustomerDataAccessCache
    {
        /// <summary>
        /// Counts retries per mail id. The "key" prefix means even a null mail id gives a non-null
        /// dictionary key, "key". Entries stay until ClearMailRetry removes them.
        /// </summary>
        private readonly Dictionary<string, int> mailRetryCountDic = new Dictionary<string, int>();

        /// <summary>
        /// MinValue lets the first AutoUpdateServiceMustBeUpdated call pass the 10-minute gate at
        /// once.
        /// </summary>
        private DateTime lastAutoUpdateServiceCheck = DateTime.MinValue;
        /// <summary>
        /// MinValue lets the first ReadyToUpdateUnconfiguredMailboxes call pass its interval test,
        /// provided the exchange-group parameter is set.
        /// </summary>
        private DateTime lastUpdateOfUnconfiguredMailbox = DateTime.MinValue;
        /// <summary>
        /// Null means no throttling deadline is stored; SetGraphRetryAfter moves it only later,
        /// except when either value is null.
        /// </summary>
        private DateTime? graphRetryAfter = null;
        /// <summary>
        /// Holds when each debug parameter was first seen switched on; UpdateDebugHandling
        /// recomputes it on every parameter list update.
        /// </summary>
        DebugActivationTimes debugActivation;
        /// <summary>
        /// Both flags are set before the load is attempted, so each receipt file is read at most
        /// once per instance, even when that attempt throws.
        /// </summary>
        bool mitdkMemoReceiptDataLoaded = false;
        bool ngdpMemoReceiptDataLoaded = false;
        private List<Message> Messages { get; set; }
        /// <summary>
        /// GetSystemParameter searches this with First, so when two entries share a type, the
        /// earlier one wins.
        /// </summary>
        private List<SystemParameter> Parameters { get; set; }
        private List<MeMoReceived> NgDpRecipts { get; set; }
        private List<MeMoReceived> MitdkRecipts { get; set; }
        /// <summary>
        /// The constructor does not set this, so GetNgDpOrganisations returns null until the first
        /// organisation update.
        /// </summary>
        private List<NgDpOrganisation> Organisations { get; set; }
        private List<MitdkOrganisation> MitdkOrganisations { get; set; }
        private List<MailBox> MailBoxes { get; set; }
        private List<TunnelMailBox> TunnelMailBoxes { get; set; }
        private List<CommonRedistributionAction> Actions { get; set; }
        private List<ForwardRule> ForwardRules { get; set; }
        /// <summary>
        /// Keyed by MailAddressOrDomain lower-cased with ToLowerInvariant, so
        /// IsMailGuardWhitelisted can do exact lookups ignoring case.
        /// </summary>
        private Dictionary<string, MailGuardWhitelistItem> MailGuardWhitelistItems { get; set; }
        private List<CustomMailFlow> CustomMailFlow { get; set; }
        private List<NgDpDomainReplacementItem> NgDpDomainReplacementItems { get; set; }
        /// <summary>
        /// Collects rules until GetFailedRulesMarkedToBeDisabled swaps in an empty list.
        /// </summary>
        private List<ForwardRule> FailedRulesMarkedToBeDisabled { get; set; }
        private Dictionary<string, Dictionary<string, bool>> EboksIdentities { get; set; }
        /// <summary>
        /// Null marks the cache as stale; GetInternalDomains rebuilds it when it is null or empty.
        /// </summary>
        private List<string> cachedInternalDomains { get; set; }
        /// <summary>
        /// Addresses that have no configured mailbox; each one becomes a clone of the template
        /// mailbox in CreateSecuredTemplateMailboxes.
        /// </summary>
        private List<MailAddressAndInboundAliases> UnconfiguredMailBoxes { get; set; }

        /// <summary>
        /// Most collections start empty so the getters can enumerate them before the first Update.
        /// Organisations and MitdkOrganisations are left null, and cachedInternalDomains starts
        /// null so that the first GetInternalDomains call builds it.
        /// </summary>
        public CustomerDataAccessCache(Customer customer)
        {
            Messages = new List<Message>();
            Parameters = new List<SystemParameter>();
            MailBoxes = new List<MailBox>();
            TunnelMailBoxes = new List<TunnelMailBox>();
            Actions = new List<CommonRedistributionAction>();
            EboksIdentities = new Dictionary<string, Dictionary<string, bool>>();
            UnconfiguredMailBoxes = new List<MailAddressAndInboundAliases>();
            NgDpRecipts = new List<MeMoReceived>();
            MitdkRecipts = new List<MeMoReceived>();
            ForwardRules = new List<ForwardRule>();
            NgDpDomainReplacementItems = new List<NgDpDomainReplacementItem>();
            FailedRulesMarkedToBeDisabled = new List<ForwardRule>();

            Customer = customer;
            debugActivation = new DebugActivationTimes();
            MailGuardWhitelistItems = new Dictionary<string, MailGuardWhitelistItem>();
            CustomMailFlow = new List<CustomMailFlow>();
            cachedInternalDomains = null;
        }

        public Customer Customer { get; set; }

        public List<string> GetInternalDomains()
        {
            lock (this)
            {
                // An empty list also counts as stale, so a customer with no internal domains at
                // all rebuilds the list on every call.
                if (cachedInternalDomains == null || !cachedInternalDomains.Any())
                {
                    // GetSystemParameter throws InvalidOperationException when no InternalDomains
                    // entry exists in Parameters, and that exception leaves this method.
                    cachedInternalDomains = (GetSystemParameter(SystemParameterType.InternalDomains) ?? "")
                        .Split(new[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Select(i => i.TrimmSpecialCharacters().Trim())
                        .ToList();

                    foreach (CustomMailFlow mf in GetCustomMailFlowItems().Where(i => i.MailFlowType == CustomMailFlowType.Internal))
                    {
                        if (!cachedInternalDomains.Exists(d => mf.MailAddressOrDomain.Equals(d, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            cachedInternalDomains.Add(mf.MailAddressOrDomain);
                        }
                    }

                    // GetSecureMailBoxes(true) leaves out the system mailbox but includes the
                    // mailboxes cloned from the template for unconfigured addresses.
                    foreach (var secureMailBox in GetSecureMailBoxes(true))
                    {
                        if (!cachedInternalDomains.Exists(d => secureMailBox.GetDomainFromMailAddress().Equals(d, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            cachedInternalDomains.Add(secureMailBox.GetDomainFromMailAddress());
                        }
                    }
                }

                return cachedInternalDomains;
            }
        }

        /// <summary>
        /// Stores the caller's list itself. CreateSecuredTemplateMailboxes reads it on every
        /// secure-mailbox query, so those queries see the change at once. This overload does not
        /// clear cachedInternalDomains, so GetInternalDomains keeps its previous list until another
        /// update clears it.
        /// </summary>
        public void Update(List<MailAddressAndInboundAliases> unconfiguredMailboxes)
        {
            lock (this)
            {
                UnconfiguredMailBoxes = unconfiguredMailboxes;
            }
        }

        /// <summary>
        /// A null or empty list is stored exactly as given. Otherwise the organisations are copied
        /// and their contact points filtered before storing.
        /// </summary>
        public void Update(List<NgDpOrganisation> organisations)
        {
            lock (this)
            {
                if (organisations == null || organisations.Count == 0)
                {
                    Organisations = organisations;
                }
                else
                {
                    // The JSON round trip builds new organisation objects, so filtering
                    // ContactPoints below leaves the caller's objects untouched.
                    Organisations = JsonConvert.DeserializeObject<List<NgDpOrganisation>>(JsonConvert.SerializeObject(organisations));
                    foreach (NgDpOrganisation org in Organisations)
                    {
                        // Keeps a contact point when it is ActiveInIxnebex or its ContactPointId
                        // equals the organisation's Cvr. Example: points {Cvr, inactive}, {X,
                        // active}, {Y, inactive} keep the first two.
                        org.ContactPoints = org.ContactPoints.Where(c => c.ActiveInIxnebex || c.ContactPointId == org.Cvr).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Same copy-and-filter steps as the NgDp overload, applied to Mit.dk organisations.
        /// </summary>
        public void Update(List<MitdkOrganisation> organisations)
        {
            lock (this)
            {
                if (organisations == null || organisations.Count == 0)
                {
                    MitdkOrganisations = organisations;
                }
                else
                {
                    MitdkOrganisations = JsonConvert.DeserializeObject<List<MitdkOrganisation>>(JsonConvert.SerializeObject(organisations));
                    foreach (MitdkOrganisation org in MitdkOrganisations)
                    {
                        org.ContactPoints = org.ContactPoints.Where(c => c.ActiveInIxnebex || c.ContactPointId == org.Cvr).ToList();
                    }
                }
            }
        }

        public void Update(List<Message> messages)
        {
            lock (this)
            {
                Messages = messages;
            }
        }

        /// <summary>
        /// The order matters. The domain cache is cleared because InternalDomains may change.
        /// Parameters is replaced first because the receipt loads read their encryption keys from
        /// it and UpdateDebugHandling reads the debug switches from it. If UpdateDebugHandling
        /// throws, the new parameters are already in place.
        /// </summary>
        public void Update(List<SystemParameter> parameters)
        {
            lock (this)
            {
                cachedInternalDomains = null;
                Parameters = parameters;
                // These loads do real work only on the first call; on later parameter updates the
                // loaded flags make them return at once.
                LoadMitdkMemoReceiptData();
                LoadNgDpMemoReceiptData();
                UpdateDebugHandling();
            }
        }

        /// <summary>
        /// For each debug parameter: when it is off (blank text, or false for the boolean ones),
        /// its timestamp becomes null. When it is on, an existing timestamp is kept, and only a
        /// missing one is set through StartTime, which also logs a warning. Example: switched on at
        /// update 1, it gets time T; still on at update 2, it keeps T; off at update 3, it becomes
        /// null; switched on again, it gets a new time.
        /// </summary>
        private void UpdateDebugHandling()
        {
            // int.Parse throws when this parameter is empty or not numeric, so every debug field
            // after it keeps its old value.
            debugActivation.MaxTimeForDebugSessionInMinutes = GetSystemParameterAsInt(SystemParameterType.MaxTimeForDebugSessionInMinutes);
            debugActivation.DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt =
                string.IsNullOrWhiteSpace(GetSystemParameter(SystemParameterType.DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt)) ? (DateTime?)null : debugActivation.DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt ?? StartTime(SystemParameterType.DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt);

            // bool.Parse accepts only true or false (in any case), so any other text here throws.
            debugActivation.EboksRestSignatureSaveXmlForDebugging =
                !GetSystemParameterAsBool(SystemParameterType.EboksRestSignatureSaveXmlForDebugging) ? (DateTime?)null : debugActivation.EboksRestSignatureSaveXmlForDebugging ?? StartTime(SystemParameterType.EboksRestSignatureSaveXmlForDebugging);
            debugActivation.LogSecureMailsForDebug =
               !GetSystemParameterAsBool(SystemParameterType.LogSecureMailsForDebug) ? (DateTime?)null : debugActivation.LogSecureMailsForDebug ?? StartTime(SystemParameterType.LogSecureMailsForDebug);
            debugActivation.LogDebugForMailSubjectContaining =
               string.IsNullOrWhiteSpace(GetSystemParameter(SystemParameterType.LogDebugForMailSubjectContaining)) ? (DateTime?)null : debugActivation.LogDebugForMailSubjectContaining ?? StartTime(SystemParameterType.LogDebugForMailSubjectContaining);
            debugActivation.MitdkDebugLogFolder =
               string.IsNullOrWhiteSpace(GetSystemParameter(SystemParameterType.MitdkDebugLogFolder)) ? (DateTime?)null : debugActivation.MitdkDebugLogFolder ?? StartTime(SystemParameterType.MitdkDebugLogFolder);
            debugActivation.NgDpDebugLogFolder =
               string.IsNullOrWhiteSpace(GetSystemParameter(SystemParameterType.NgDpDebugLogFolder)) ? (DateTime?)null : debugActivation.NgDpDebugLogFolder ?? StartTime(SystemParameterType.NgDpDebugLogFolder);

        }

        /// <summary>
        /// Logs a warning with the parameter's name and current value, then returns Time.Now() as
        /// its activation time. It is reached only when a timestamp goes from null to set.
        /// </summary>
        DateTime StartTime(SystemParameterType parameterType)
        {
            LocalSerilogLogger.Warning(Customer.Alias,
                $"Debugging system parameter {parameterType} ({GetSystemParameter(parameterType)}) has been activated. Remember to cleanup disk afterwards!");
            return Time.Now();
        }

        /// <summary>
        /// Returns the shared instance, not a copy, so later parameter updates change what callers
        /// already hold.
        /// </summary>
        public DebugActivationTimes GetDebugLogState()
        {
            lock (this)
            {
                return debugActivation;
            }
        }

        /// <summary>
        /// Mailbox domains feed GetInternalDomains, so the domain cache is cleared along with the
        /// swap.
        /// </summary>
        public void Update(List<MailBox> mailBoxes)
        {
            lock (this)
            {
                cachedInternalDomains = null;
                MailBoxes = mailBoxes;
            }
        }

        public void Update(List<TunnelMailBox> tunnelMailBoxes)
        {
            lock (this)
            {
                TunnelMailBoxes = tunnelMailBoxes;
            }
        }

        public void Update(List<CommonRedistributionAction> actions)
        {
            lock (this)
            {
                Actions = actions;
            }
        }

        /// <summary>
        /// Appends even when a message of the same MessageType exists; GetMessage then still
        /// returns the earlier one.
        /// </summary>
        public void Add(Message message)
        {
            lock (this)
            {
                Messages.Add(message);
            }
        }

        /// <summary>
        /// Appends without replacing. GetSystemParameter returns the first match, so this value is
        /// ignored when an earlier entry of the same type exists. Unlike the list Update, this does
        /// not rerun UpdateDebugHandling.
        /// </summary>
        public void Add(SystemParameter parameter)
        {
            lock (this)
            {
                cachedInternalDomains = null;
                Parameters.Add(parameter);
            }
        }

        public void Add(MailBox mailBox)
        {
            lock (this)
            {
                cachedInternalDomains = null;
                MailBoxes.Add(mailBox);
            }
        }

        public void Add(TunnelMailBox tunnelMailBox)
        {
            lock (this)
            {
                TunnelMailBoxes.Add(tunnelMailBox);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so callers enumerate it outside the lock.
        /// </summary>
        public List<CommonRedistributionAction> GetActions()
        {
            lock (this)
            {
                return Actions;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no message of that type exists.
        /// </summary>
        public string GetMessage(MessageType messageType)
        {
            lock (this)
            {
                return Messages.First(m => m.MessageType == messageType).Description;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when the type is absent. A present entry with a
        /// null Value reads as an empty string, which the int and bool parsers below reject.
        /// </summary>
        public string GetSystemParameter(SystemParameterType parameterType)
        {
            lock (this)
            {
                return Parameters.First(p => p.SystemParameterType == parameterType).Value ?? string.Empty;
            }
        }

        /// <summary>
        /// Throws when no SystemMailBox is configured.
        /// </summary>
        public MailBox GetSystemMailBox()
        {
            lock (this)
            {
                return MailBoxes.First(m => m.MailBoxType == MailBoxType.SystemMailBox);
            }
        }

        public MailBox[] GetSystemMailBoxAlternatives()
        {
            lock (this)
            {
                return MailBoxes.Where(m => m.MailBoxType == MailBoxType.SystemMailBoxAlternative).ToArray();
            }
        }

        /// <summary>
        /// Matches in two stages over the secure mailboxes, without the system mailbox. First it
        /// returns every mailbox whose address or inbound alias matches any address in AllAdd. If
        /// there is none, it returns the first mailbox whose MailAddress ends an address taken from
        /// the mail's encryption certificates. Otherwise it throws IxnebexSystemException carrying
        /// the configured not-found message.
        /// </summary>
        public List<MailBox> GetSecureMailboxes(IMail mail)
        {
            lock (this)
            {
                MailBox[] secureMailBoxes = GetSecureMailBoxes(true);
                var matchingSecureMailBoxes = secureMailBoxes.Where(m => mail.AllAdd.Any(m.MatchMailAddressOrInboundMailAlias)).ToList();

                if (matchingSecureMailBoxes.Count > 0)
                {
                    return matchingSecureMailBoxes;
                }

                //looking for using Encryption certificate e-mail addresses 
                MailBox mb = secureMailBoxes.FirstOrDefault(m => mail.GetMailAddresssFromEncryptionCertificates().Any(e => e.EndsWith(m.MailAddress, StringComparison.InvariantCultureIgnoreCase)));
                if (mb != null)
                {
                    return new List<MailBox> { mb };
                }

                // GetMessage throws InvalidOperationException instead when the not-found message
                // type itself is missing.
                throw new IxnebexSystemException($"Unable to find the correct mailbox for: {mail}", GetMessage(MessageType.ImapErrorMailboxNotFoundInIxnebexDatabase));
            }
        }

        /// <summary>
        /// Among AutoReplyDomainMailBox entries, returns the first whose domain is a
        /// case-insensitive suffix of the address, or null when none is.
        /// </summary>
        public MailBox GetAutoReplayDomainMailBox(string mailAddress)
        {
            lock (this)
            {
                return MailBoxes.Where(m => m.MailBoxType == MailBoxType.AutoReplyDomainMailBox).FirstOrDefault(m => mailAddress.EndsWith(m.GetDomainFromMailAddress(), StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public MailBox GetDefaultAutoReplayMailBox()
        {
            lock (this)
            {
                return MailBoxes.FirstOrDefault(m => m.MailBoxType == MailBoxType.AutoReplyMailBox);
            }
        }

        /// <summary>
        /// DisplaySenderName is compared exactly and case-sensitively.
        /// </summary>
        public MailBox GetMailBox(MailBoxType mailBoxType, string name)
        {
            lock (this)
            {
                return MailBoxes.FirstOrDefault(m => m.MailBoxType == mailBoxType && m.DisplaySenderName == name);
            }
        }

        /// <summary>
        /// Copies MailBoxes before appending the template clones, so changing the returned list
        /// does not alter the cached one.
        /// </summary>
        public List<MailBox> GetAllCustomerMailboxes()
        {
            lock (this)
            {
                List<MailBox> mailBoxes = MailBoxes.ToList();
                //Add converted unconfigured mailboxes to configured mailboxes
                mailBoxes.AddRange(CreateSecuredTemplateMailboxes());
                return mailBoxes;
            }
        }

        /// <summary>
        /// Includes SecuredMailBox, SecuredDefaultTunnelMailBox and, unless excluded,
        /// SystemMailBox; the template clones are always appended, and the SecuredTemplate mailbox
        /// itself is never included. The clones are rebuilt on every call, so each call returns new
        /// objects and changes to them are not kept.
        /// </summary>
        public MailBox[] GetSecureMailBoxes(bool excludeSystemMailBox = false)
        {
            lock (this)
            {
                List<MailBox> mailBoxes = MailBoxes.Where(m => m.MailBoxType == MailBoxType.SecuredMailBox ||
                                                               m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox ||
                                                               (m.MailBoxType == MailBoxType.SystemMailBox && !excludeSystemMailBox)).ToList();
                //Add converted unconfigured mailboxes to configured mailboxes
                mailBoxes.AddRange(CreateSecuredTemplateMailboxes());
                return mailBoxes.ToArray();
            }
        }

        /// <summary>
        /// Create a list of secure mailboxes that have been converted from the template mailbox in NGDP
        /// The template mailbox is never added to this result, only the converted mailboxes are added
        /// </summary>
        /// <returns></returns>
        private List<MailBox> CreateSecuredTemplateMailboxes()
        {
            List<MailBox> mailBoxes = new List<MailBox>();

            // Only the first SecuredTemplate mailbox is used; when there is none, the result is
            // empty whatever UnconfiguredMailBoxes holds.
            MailBox templateMailbox = MailBoxes.FirstOrDefault(m => m.MailBoxType == MailBoxType.SecuredTemplate);
            if (templateMailbox != null)
            {
                foreach (MailAddressAndInboundAliases umb in UnconfiguredMailBoxes)
                {
                    // The JSON round trip gives each address its own copy, so the property changes
                    // below never reach the stored template.
                    MailBox convertedMailBox = JsonConvert.DeserializeObject<MailBox>(JsonConvert.SerializeObject(templateMailbox));
                    //We can't change the display name of the template mailbox in NGDP, but we will replace the name on all converted mailboxes with a human readable name of the key
                    convertedMailBox.DisplaySenderName = umb.MailAddress;
                    convertedMailBox.MailAddress = umb.MailAddress;
                    convertedMailBox.SmtpMailAddress = umb.MailAddress;
                    // Aliases are joined with ';', and a null alias list leaves InboundMailAliases
                    // null.
                    convertedMailBox.InboundMailAliases = umb.InboundMailAliases?.JoinToString(";");
                    convertedMailBox.MailBoxType = MailBoxType.SecuredMailBox;
                    convertedMailBox.Unconfigured = true;
                    mailBoxes.Add(convertedMailBox);
                }
            }

            return mailBoxes;
        }

        public MailBox GetNdrMailBoxFromAddress(string address)
        {
            lock (this)
            {
                MailBox securedMailBoxFound = GetSecureMailBoxes().FirstOrDefault(m => address.Equals(m.MailAddress, StringComparison.InvariantCultureIgnoreCase));
                MailBox domainMailBox = MailBoxes.Where(m => m.MailBoxType == MailBoxType.AutoReplyDomainMailBox || m.MailBoxType == MailBoxType.AutoReplyMailBox)
                                                 .FirstOrDefault(m => address.EndsWith(m.GetDomainFromMailAddress(), StringComparison.InvariantCultureIgnoreCase));
                MailBox securedDomainMailBoxFound = GetSecureMailBoxes(true).FirstOrDefault(m => address.EndsWith(m.GetDomainFromMailAddress(), StringComparison.InvariantCultureIgnoreCase));

                if (domainMailBox == null)
                {
                    domainMailBox = securedMailBoxFound ?? securedDomainMailBoxFound;
                }

                return domainMailBox;
            }
        }

        public MailBox GetRelayFromAddress(string address)
        {
            lock (this)
            {
                // Trimming keeps trailing whitespace from breaking the suffix tests below.
                address = address?.Trim();

                MailBox mailBox = MailBoxes.Where(m => m.MailBoxType == MailBoxType.Relay ||
                                                       m.MailBoxType == MailBoxType.SecuredDefaultTunnelMailBox)
                                                 .FirstOrDefault(m => !string.IsNullOrWhiteSpace(m.RelayDomain) && (address.EndsWith("@" + m.RelayDomain, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                                   address.EndsWith("." + m.RelayDomain, StringComparison.InvariantCultureIgnoreCase)));
                if (mailBox != null)
                {
                    return mailBox;
                }

                MailBox defaultMailBox = MailBoxes.FirstOrDefault(m => m.MailBoxType == MailBoxType.Relay);

                if (defaultMailBox == null)
                {
                    return null;
                }

                // Reads the raw parameter here rather than GetInternalDomains, so Internal custom
                // mail flows and secure mailbox domains are not part of this test.
                string customerDomainName = GetSystemParameter(SystemParameterType.InternalDomains);
                if (customerDomainName != null && customerDomainName.Split(new[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries).Any(m => address.EndsWith("@" + m.Trim(), StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                                      address.EndsWith("." + m.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    return defaultMailBox;
                }

                // GetSecureMailBoxes() with no argument includes the system mailbox and the
                // template clones.
                if (GetSecureMailBoxes().Any(m => address.EndsWith("@" + m.GetDomainFromMailAddress(), StringComparison.InvariantCultureIgnoreCase) ||
                                                                   address.EndsWith("." + m.GetDomainFromMailAddress(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    return defaultMailBox;
                }

                return null;
            }
        }

        public MailBox[] GetRedistributionMailBoxes()
        {
            lock (this)
            {
                return MailBoxes.Where(m => m.MailBoxType == MailBoxType.RedistributionMailBox).ToArray();
            }
        }

        /// <summary>
        /// Groups tunnel mailboxes by lower-cased MailBoxDomaine and keeps, per domain, the entry
        /// with the latest ValidFrom not after Time.Now(). A null ValidFrom counts as MinValue and
        /// so is always valid. Domains whose entries all start in the future are dropped. Example:
        /// ValidFrom null, T-10 days and T+5 days at time T give the T-10 entry. Equal ValidFrom
        /// values keep list order, so the later entry wins.
        /// </summary>
        public TunnelMailBox[] GetTunnelMailBoxs()
        {
            lock (this)
            {
                return TunnelMailBoxes.GroupBy(m => m.MailBoxDomaine.ToLower())
                                      .Select(g => g.OrderBy(m => m.ValidFrom ?? DateTime.MinValue)
                                      .Where(m => (m.ValidFrom ?? DateTime.MinValue) <= Time.Now())
                                      .LastOrDefault()).Where(m => m != null).ToArray();
            }
        }

        /// <summary>
        /// From the current tunnel mailboxes that pass
        /// MailAddressMatchesDomainAndValidFromIsActive, picks the longest domain after removing
        /// "*.", so the most specific pattern wins. Example: if both "*.x.dk" (length 4) and
        /// "a.x.dk" (length 6) match, "a.x.dk" is returned. Equal lengths go to the later entry
        /// because OrderBy is stable.
        /// </summary>
        public TunnelMailBox GetTunnelMailBoxForMailAddress(string mailAddress)
        {
            lock (this)
            {
                return GetTunnelMailBoxs()
                    .Where(m => m.MailAddressMatchesDomainAndValidFromIsActive(mailAddress))
                    .OrderBy(m => m.MailBoxDomaine.Replace("*.", "").Length)
                    .LastOrDefault();
            }
        }

        /// <summary>
        /// Splits on ';' only and drops blank entries; the kept entries are returned untrimmed.
        /// </summary>
        public List<string> GetLdapServers()
        {
            lock (this)
            {
                return GetSystemParameter(SystemParameterType.LdapServers).Split(';').Where(s => s != null && !string.IsNullOrEmpty(s.Trim())).ToList();
            }
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException when more than one secure mailbox
        /// (system mailbox excluded, template clones included) has SendAsMailBox set. The clones
        /// copy that flag from the template.
        /// </summary>
        public MailBox GetSendAsSecureMailbox()
        {
            return GetSecureMailBoxes(true).SingleOrDefault(m => m.SendAsMailBox);
        }

        /// <summary>
        /// SingleOrDefault throws when two SecuredTemplate mailboxes exist. A null MailAddress is
        /// replaced with an empty string on the stored template object itself.
        /// </summary>
        public MailBox GetTemplateSecureMailbox()
        {
            var ret = MailBoxes.SingleOrDefault(m => m.MailBoxType == MailBoxType.SecuredTemplate);
            if (ret != null && ret.MailAddress == null) ret.MailAddress = "";
            return ret;
        }

        /// <summary>
        /// Returns a JSON copy of the template with DisplaySenderName "Template " plus the address,
        /// and MailAddress and SmtpMailAddress both set to mailFromAdd. Its MailBoxType and
        /// Unconfigured stay as copied from the template, unlike the clones from
        /// CreateSecuredTemplateMailboxes. Returns null when no template exists.
        /// </summary>
        public MailBox GetClonedTemplateSecureMailbox(string mailFromAdd)
        {
            MailBox templateMailboxFound = GetTemplateSecureMailbox();
            if (templateMailboxFound != null)
            {
                MailBox mailBox = JsonConvert.DeserializeObject<MailBox>(JsonConvert.SerializeObject(templateMailboxFound));
                mailBox.DisplaySenderName = $"Template {mailFromAdd}";
                mailBox.MailAddress = mailFromAdd;
                mailBox.SmtpMailAddress = mailFromAdd;
                return mailBox;
            }
            return null;
        }

        /// <summary>
        /// Returns the first secure mailbox (system mailbox excluded) where any ';'-separated
        /// SubjectTagLinkage entry occurs in subjectTag, ignoring case. Example: tags "SECURE;[k]"
        /// match "re: secure mail" on SECURE. Tags are not trimmed, so a tag with a leading space
        /// needs that space in the text. A null or empty subjectTag gives null.
        /// </summary>
        public MailBox GetMailBoxOnSubjectTagLinkage(string subjectTag)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(subjectTag))
                {
                    return null;
                }

                return GetSecureMailBoxes(true)
                    .FirstOrDefault(m => (m.SubjectTagLinkage ?? "").Split(';').Any(t => !string.IsNullOrWhiteSpace(t) && subjectTag.ToLowerInvariant().Contains(t.ToLowerInvariant())));
            }
        }

        /// <summary>
        /// Returns the first tag from GetAllSubjectTags that occurs anywhere in the subject,
        /// ignoring case; tags are checked in mailbox order, then in their order inside each
        /// mailbox.
        /// </summary>
        public string GetSubjectTagLinkageUsed(string subject)
        {
            lock (this)
            {
                return GetAllSubjectTags().FirstOrDefault(tag => subject.ToLowerInvariant().Contains(tag.ToLowerInvariant()));
            }
        }

        public List<string> GetAllSubjectTags()
        {
            lock (this)
            {
                // Tags are split on ';' and blank ones dropped, but they are neither trimmed nor
                // de-duplicated across mailboxes.
                return GetSecureMailBoxes(true).SelectMany(m => (m.SubjectTagLinkage ?? "").Split(';')).Where(tag => !string.IsNullOrWhiteSpace(tag)).ToList();
            }
        }

        public List<string> GetAllSubjectTagForceSignOnly()
        {
            lock (this)
            {
                return GetSecureMailBoxes(true).SelectMany(m => (m.SubjectTagForceSignOnly ?? "").Split(';')).Where(tag => !string.IsNullOrWhiteSpace(tag)).ToList();
            }
        }

        /// <summary>
        /// With updateCount true it increments the count, starting at 1 for an unseen id. With
        /// false it only reads, but it still stores 0 for an unseen id. Example: calls with true,
        /// true, false return 1, 2, 2.
        /// </summary>
        public int MailRetryCount(string mailid, bool updateCount)
        {
            lock (this)
            {
                string key = "key" + mailid;
                if (mailRetryCountDic.ContainsKey(key))
                {
                    mailRetryCountDic[key] = mailRetryCountDic[key] + (updateCount ? 1 : 0);
                }
                else
                {
                    mailRetryCountDic[key] = updateCount ? 1 : 0;
                }

                return mailRetryCountDic[key];
            }
        }

        /// <summary>
        /// Removing an id that has no entry does nothing.
        /// </summary>
        public void ClearMailRetry(string mailid)
        {
            lock (this)
            {
                string key = "key" + mailid;
                mailRetryCountDic.Remove(key);
            }
        }

        /// <summary>
        /// Returns true at most once per 10-minute window, and only when the two version parameters
        /// differ; inside the window it returns false without comparing. The timestamp moves on
        /// every check past the window, whatever the comparison gives. Example: with differing
        /// versions, checks at minutes 0, 5 and 11 give true, false, true.
        /// </summary>
        public bool AutoUpdateServiceMustBeUpdated()
        {
            lock (this)
            {
                if (Time.Now().Subtract(lastAutoUpdateServiceCheck).TotalMinutes > 10)
                {
                    lastAutoUpdateServiceCheck = Time.Now();

                    // A plain string inequality, so case or whitespace differences in the versions
                    // also count as a mismatch.
                    return GetSystemParameter(SystemParameterType.IxnebexAutoUpdateServiceVersion) != GetSystemParameter(SystemParameterType.IxnebexServiceVersion);
                }

                return false;
            }
        }

        /// <summary>
        /// int.Parse uses the current culture and throws FormatException on empty or non-numeric
        /// text.
        /// </summary>
        public int GetSystemParameterAsInt(SystemParameterType param)
        {
            lock (this)
            {
                return int.Parse(GetSystemParameter(param));
            }
        }

        /// <summary>
        /// The text must be day/month, a space, a four-digit year, then 24-hour time.
        /// AssumeUniversal reads it as UTC, and the result is returned converted to local time.
        /// </summary>
        public DateTime GetSystemParameterAsDateTime(SystemParameterType param)
        {
            lock (this)
            {
                return DateTime.ParseExact(GetSystemParameter(param), "dd/MM yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }
        }

        /// <summary>
        /// Accepts true or false in any case, with surrounding whitespace; empty or any other text
        /// throws FormatException.
        /// </summary>
        public bool GetSystemParameterAsBool(SystemParameterType param)
        {
            lock (this)
            {
                return bool.Parse(GetSystemParameter(param));
            }
        }

        /// <summary>
        /// Built fresh from the current parameters on every call, so any missing parameter throws.
        /// UseAsEboksInterface is true only when EboksInterface equals the fixed value, ignoring
        /// case.
        /// </summary>
        public DocToMailSettings GetDocToMailSettings()
        {
            lock (this)
            {
                return new DocToMailSettings
                {
                    Certificate = GetSystemParameter(SystemParameterType.KmdCertificate),
                    Url = GetSystemParameter(SystemParameterType.KmdUrl),
                    UseAsEboksInterface = "KMD".Equals(GetSystemParameter(SystemParameterType.EboksInterface), StringComparison.InvariantCultureIgnoreCase),
                    DocumentType = GetSystemParameter(SystemParameterType.KmdDocumentType),
                    Sender = GetSystemParameter(SystemParameterType.KmdSender),
                    UserName = GetSystemParameter(SystemParameterType.KmdUserName)
                };
            }
        }

        /// <summary>
        /// True only when the exchange-group parameter is non-blank and more than the configured
        /// interval has passed since the last UnconfiguredMailboxesUpdated call. The interval is
        /// parsed even when the group is blank, so it must always be numeric. Example: interval 30
        /// with the last update at T gives false at T+30 and true at T+31. This method never resets
        /// the timer itself.
        /// </summary>
        public bool ReadyToUpdateUnconfiguredMailboxes()
        {
            lock (this)
            {
                string unconfiguredMailServer = GetSystemParameter(SystemParameterType.UnconfiguredMailboxExchangeGroup);
                var interval = TimeSpan.FromMinutes(GetSystemParameterAsInt(SystemParameterType.UnconfiguredMailboxUpdateIntervalInMinutes));

                return !string.IsNullOrWhiteSpace(unconfiguredMailServer) && Time.Now().Subtract(lastUpdateOfUnconfiguredMailbox) > interval;
            }
        }

        public void UnconfiguredMailboxesUpdated()
        {
            lock (this)
            {
                lastUpdateOfUnconfiguredMailbox = Time.Now();
            }
        }

        #region NgDp receipts

        /// <summary>
        /// Null until the organisation update runs; returns the stored filtered copy itself.
        /// </summary>
        public List<NgDpOrganisation> GetNgDpOrganisations()
        {
            lock (this)
            {
                return Organisations;
            }
        }

        /// <summary>
        /// Receipts are de-duplicated by MemoMessageUuid. A repeat keeps the stored object and its
        /// secure-mailbox and user-mailbox fields, takes the new MemoEmail, and resets the
        /// organisation-mailbox fields and BusinessReceiptSend to their initial values. A new uuid
        /// is appended. Receipts loaded from disk also pass through here, so duplicates in the file
        /// merge too.
        /// </summary>
        public void AddNgDpReceipt(MeMoReceived received)
        {
            lock (this)
            {
                MeMoReceived existingReceipt = NgDpRecipts.FirstOrDefault(r => r.MemoMessageUuid == received.MemoMessageUuid);

                if (existingReceipt != null)
                {
                    LocalSerilogLogger.Information(Customer.Alias, "NgDp Memo Received with messageUuid for message we have already tried to deliver (will be delivered to Organization mailbox instead)");
                    existingReceipt.MemoEmail = received.MemoEmail;
                    existingReceipt.OrganisationMainMailBoxNdrMailReceived = false;
                    existingReceipt.OrganisationMainMailBoxMessageId = null;
                    existingReceipt.ReceivedMemoMailSentDateTime = null;
                    existingReceipt.BusinessReceiptSend = false;
                }
                else
                {
                    NgDpRecipts.Add(received);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the list, but the MeMoReceived objects in it are shared, so changes to
        /// them show up in the cache.
        /// </summary>
        public List<MeMoReceived> GetNgDpReceipts()
        {
            lock (this)
            {
                return NgDpRecipts.ToList();
            }
        }

        /// <summary>
        /// Removes the first element equal to received and does nothing when there is none.
        /// </summary>
        public void RemoveNgDpReceipt(MeMoReceived received)
        {
            lock (this)
            {
                NgDpRecipts.Remove(received);
            }
        }

        /// <summary>
        /// Finds the first receipt where any of the three message ids equals messageId, then sets
        /// the NDR flag for every field that matches. The three checks are independent, so an id
        /// stored in several fields flags all of them. When nothing matches, it logs an error and
        /// changes nothing.
        /// </summary>
        public void UpdateNgDpReceiptWithNdr(string messageId)
        {
            lock (this)
            {
                MeMoReceived received = NgDpRecipts.FirstOrDefault(r => r.SecureMailBoxMessageId == messageId ||
                                                                        r.UserMailBoxMessageId == messageId ||
                                                                        r.OrganisationMainMailBoxMessageId == messageId);

                if (received != null)
                {
                    if (received.OrganisationMainMailBoxMessageId == messageId)
                    {
                        received.OrganisationMainMailBoxNdrMailReceived = true;
                    }
                    if (received.UserMailBoxMessageId == messageId)
                    {
                        received.UserMailBoxNdrMailReceived = true;
                    }
                    if (received.SecureMailBoxMessageId == messageId)
                    {
                        received.SecureMailBoxNdrMailReceived = true;
                    }

                    LocalSerilogLogger.Information(Customer.Alias, $"NgDP receipt data found for the NDR mail with messageId={messageId}: {received.SerializedInfo()}");
                }
                else
                {
                    LocalSerilogLogger.Error(Customer.Alias, $"NgDp receipt data was not found for the NDR mail with messageId={messageId}");
                }
            }
        }

        #endregion

        #region Mit.dk receipts

        public List<MitdkOrganisation> GetMitdkOrganisations()
        {
            lock (this)
            {
                return MitdkOrganisations;
            }
        }

        /// <summary>
        /// Same merge-by-uuid logic as AddNgDpReceipt, applied to the Mit.dk list.
        /// </summary>
        public void AddMitdkReceipt(MeMoReceived received)
        {
            lock (this)
            {
                MeMoReceived existingReceipt = MitdkRecipts.FirstOrDefault(r => r.MemoMessageUuid == received.MemoMessageUuid);

                if (existingReceipt != null)
                {
                    LocalSerilogLogger.Information(Customer.Alias, "Mit.dk Memo Received with messageUuid for message we have already tried to deliver (will be delivered to Organization mailbox instead)");
                    existingReceipt.MemoEmail = received.MemoEmail;
                    existingReceipt.OrganisationMainMailBoxNdrMailReceived = false;
                    existingReceipt.OrganisationMainMailBoxMessageId = null;
                    existingReceipt.ReceivedMemoMailSentDateTime = null;
                    existingReceipt.BusinessReceiptSend = false;
                }
                else
                {
                    MitdkRecipts.Add(received);
                }
            }
        }

        public List<MeMoReceived> GetMitdkReceipts()
        {
            lock (this)
            {
                return MitdkRecipts.ToList();
            }
        }

        public void RemoveMitdkReceipt(MeMoReceived received)
        {
            lock (this)
            {
                MitdkRecipts.Remove(received);
            }
        }

        /// <summary>
        /// Same NDR matching as UpdateNgDpReceiptWithNdr, applied to the Mit.dk list.
        /// </summary>
        public void UpdateMitdkReceiptWithNdr(string messageId)
        {
            lock (this)
            {
                MeMoReceived received = MitdkRecipts.FirstOrDefault(r => r.SecureMailBoxMessageId == messageId ||
                                                                         r.UserMailBoxMessageId == messageId ||
                                                                         r.OrganisationMainMailBoxMessageId == messageId);

                if (received != null)
                {
                    if (received.OrganisationMainMailBoxMessageId == messageId)
                    {
                        received.OrganisationMainMailBoxNdrMailReceived = true;
                    }
                    if (received.UserMailBoxMessageId == messageId)
                    {
                        received.UserMailBoxNdrMailReceived = true;
                    }
                    if (received.SecureMailBoxMessageId == messageId)
                    {
                        received.SecureMailBoxNdrMailReceived = true;
                    }

                    LocalSerilogLogger.Information(Customer.Alias, $"Mit.dk receipt data found for the NDR mail with messageId={messageId}: {received.SerializedInfo()}");
                }
                else
                {
                    LocalSerilogLogger.Error(Customer.Alias, $"Mit.dk receipt data was not found for the NDR mail with messageId={messageId}");
                }
            }
        }

        #endregion

        /// <summary>
        /// Stored as given; GetForwardRules validates the rules each time it is read rather than
        /// here.
        /// </summary>
        public void Update(List<ForwardRule> forwardRules)
        {
            lock (this)
            {
                ForwardRules = forwardRules;
            }
        }

        /// <summary>
        /// ToDictionary throws ArgumentException when two items are equal after lower-casing; the
        /// earlier dictionary then stays in place.
        /// </summary>
        public void Update(List<MailGuardWhitelistItem> items)
        {
            lock (this)
            {
                MailGuardWhitelistItems = items.ToDictionary(i => i.MailAddressOrDomain.ToLowerInvariant(), i => i);
            }
        }

        /// <summary>
        /// ToList copies the list, so later changes to the caller's list do not reach the cache.
        /// Internal flows feed GetInternalDomains, hence the cache reset.
        /// </summary>
        public void Update(List<CustomMailFlow> items)
        {
            lock (this)
            {
                cachedInternalDomains = null;
                CustomMailFlow = items.ToList();
            }
        }

        public List<CustomMailFlow> GetCustomMailFlowItems()
        {
            lock (this)
            {
                return CustomMailFlow;
            }
        }

        /// <summary>
        /// Checks the whole address first, then its domain, both lower-cased. A domain entry
        /// matches only when GetMailDomain returns exactly that domain.
        /// </summary>
        public bool IsMailGuardWhitelisted(string mailaddress)
        {
            return MailGuardWhitelistItems.ContainsKey(mailaddress.ToLowerInvariant()) || MailGuardWhitelistItems.ContainsKey(mailaddress.GetMailDomain().ToLowerInvariant());
        }

        public List<ForwardRule> GetForwardRules(List<string> internalDomains)
        {
            lock (this)
            {
                List<ForwardRule> returnList = new List<ForwardRule>();

                foreach (ForwardRule forwardRule in ForwardRules)
                {
                    // Validation runs on the trimmed address, and the trimmed form is kept.
                    List<string> validMailAddresses = forwardRule.Mailaddresses
                                                                 .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)
                                                                 .Where(a => EmailValidation.IsValid(a.Trim()))
                                                                 .Select(a => a.Trim())
                                                                 .ToList();

                    List<string> validInternalMailAddresses = new List<string>();

                    foreach (string validMailAddress in validMailAddresses)
                    {
                        string domain = validMailAddress.GetMailDomain();
                        // A null domain is handled like an external one and goes to the error log.
                        if (domain != null && internalDomains.Any(localDomain => domain.Equals(localDomain.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            validInternalMailAddresses.Add(validMailAddress);
                        }
                        else
                        {
                            LocalSerilogLogger.Error(Customer.Alias, $"Forward Rule {forwardRule.RuleName} has a mail address {validMailAddress} that is not an internal domain (address is ignored)");
                        }
                    }

                    if (validInternalMailAddresses.Count > 0)
                    {
                        returnList.Add(forwardRule);
                    }
                    else
                    {
                        LocalSerilogLogger.Error(Customer.Alias, $"Forward Rule {forwardRule.RuleName} has no valid internal mail address (rule is ignored)");
                    }
                }

                return returnList;
            }
        }

        public List<NgDpDomainReplacementItem> GetNgDpDomainReplacements()
        {
            lock (this)
            {
                return NgDpDomainReplacementItems;
            }
        }

        public void Update(List<NgDpDomainReplacementItem> ngDpDomainReplacementItems)
        {
            lock (this)
            {
                NgDpDomainReplacementItems = ngDpDomainReplacementItems;
            }
        }

        /// <summary>
        /// Keeps the later of the stored and new deadlines. A null on either side overwrites
        /// without comparing, so passing null clears the deadline and any value replaces a cleared
        /// one. Example: with T+60s stored, T+30s is ignored, T+90s replaces it, and null clears
        /// it.
        /// </summary>
        public void SetGraphRetryAfter(DateTime? retryAfter)
        {
            lock (this)
            {
                if (!graphRetryAfter.HasValue || !retryAfter.HasValue)
                {
                    LocalSerilogLogger.Information(Customer.Alias, "Graph throttling, setting RetryAfter to: " + (retryAfter?.ToString("u") ?? "null"));
                    graphRetryAfter = retryAfter;
                    return;
                }

                if (retryAfter.Value > graphRetryAfter.Value)
                {
                    LocalSerilogLogger.Information(Customer.Alias, "Graph throttling, setting RetryAfter to: " + retryAfter?.ToString("u"));
                    graphRetryAfter = retryAfter;
                }

            }
        }

        public DateTime? GraphRetryAfter()
        {
            lock (this)
            {
                return graphRetryAfter;
            }
        }

        public void AddFailedRulesMarkedToBeDisabled(ForwardRule forwardRule)
        {
            lock (this)
            {
                FailedRulesMarkedToBeDisabled.Add(forwardRule);
            }
        }

        /// <summary>
        /// Hands back the collected list and puts a new empty one in its place under the lock, so
        /// each added rule is returned by one call only.
        /// </summary>
        public List<ForwardRule> GetFailedRulesMarkedToBeDisabled()
        {
            lock (this)
            {
                var failedRulesMarkedToBeDisabled = FailedRulesMarkedToBeDisabled;
                FailedRulesMarkedToBeDisabled = new List<ForwardRule>();
                return failedRulesMarkedToBeDisabled;
            }
        }

        /// <summary>
        /// Serialises the current receipts as indented JSON. When MitdkReceiptCacheEncryptionKey is
        /// non-blank, the text is encrypted with it before it overwrites the file in the
        /// per-customer Mitdk folder. Errors inside the try are logged, not thrown. The key is read
        /// before the try, so a missing key parameter throws to the caller.
        /// </summary>
        public void StoreMitdkMemoReceiptData()
        {
            lock (this)
            {
                string password = GetSystemParameter(SystemParameterType.MitdkReceiptCacheEncryptionKey);

                try
                {
                    string folderPath = GetPath("Mitdk");
                    string filePath = Path.Combine(folderPath, "MitdkMemoReceivedData.json");
                    List<MeMoReceived> data = GetMitdkReceipts();
                    string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        json = SyraVan.Crypto.CryptoService.EncryptWithPassword(json, password, 256, true);
                    }

                    File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
                    LocalSerilogLogger.Information(Customer.Alias, $"MitdkMemoReceivedData.json with {data.Count} elements stored to disk");
                }
                catch (Exception ex)
                {
                    LocalSerilogLogger.Error(ex, Customer.Alias, $"error when storing MitdkMemoReceivedData.json from memory");
                }
            }
        }

        /// <summary>
        /// Runs from Update(List&lt;SystemParameter&gt;) while that method holds the lock.
        /// Decryption is tried only when the file text contains "#IV#" and a key is set, so JSON
        /// stored without a key loads as it is. Each entry goes through AddMitdkReceipt and merges
        /// by uuid with the cached receipts. The file is then deleted so it is read only once.
        /// </summary>
        private void LoadMitdkMemoReceiptData()
        {
            if (mitdkMemoReceiptDataLoaded)
            {
                return;
            }
            // Set before the try, so a failed load is not retried on later parameter updates; if
            // the failure comes before File.Delete, the file stays on disk.
            mitdkMemoReceiptDataLoaded = true;

            try
            {
                string password = GetSystemParameter(SystemParameterType.MitdkReceiptCacheEncryptionKey);

                string folderPath = GetPath("Mitdk");
                string filePath = Path.Combine(folderPath, "MitdkMemoReceivedData.json");

                if (File.Exists(filePath))
                {
                    string data = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    if (data.Contains("#IV#") && !string.IsNullOrWhiteSpace(password))
                    {
                        data = SyraVan.Crypto.CryptoService.DecryptWithPassword(data, password, 256);
                    }

                    List<MeMoReceived> dataList = JsonConvert.DeserializeObject<List<MeMoReceived>>(data);
                    foreach (MeMoReceived item in dataList)
                    {
                        AddMitdkReceipt(item);
                    }

                    File.Delete(filePath);
                    LocalSerilogLogger.Information(Customer.Alias, $"MitdkMemoReceivedData.json with {dataList.Count} elements loaded from disk");
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, Customer.Alias, $"error when loading existing MitdkMemoReceivedData.json from disk");
            }
        }

        /// <summary>
        /// Same steps as StoreMitdkMemoReceiptData, using the NgDp key, list and folder. The nested
        /// lock on the same object re-enters the monitor the outer lock already holds.
        /// </summary>
        public void StoreNgDpMemoReceiptData()
        {
            lock (this)
            {
                lock (this)
                {
                    string password = GetSystemParameter(SystemParameterType.NgDpReceiptCacheEncryptionKey);

                    try
                    {
                        string folderPath = GetPath("NgDp");
                        string filePath = Path.Combine(folderPath, "NgDpMemoReceivedData.json");
                        List<MeMoReceived> data = GetNgDpReceipts();
                        string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                        if (!string.IsNullOrWhiteSpace(password))
                        {
                            json = SyraVan.Crypto.CryptoService.EncryptWithPassword(json, password, 256, true);
                        }

                        File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
                        LocalSerilogLogger.Information(Customer.Alias, $"NgDpMemoReceivedData.json with {data.Count} elements stored to disk");
                    }
                    catch (Exception ex)
                    {
                        LocalSerilogLogger.Error(ex, Customer.Alias, $"error when storing NgDpMemoReceivedData.json from memory");
                    }
                }
            }
        }

        /// <summary>
        /// Same one-time load as LoadMitdkMemoReceiptData, using the NgDp key and folder; each
        /// entry goes through AddNgDpReceipt.
        /// </summary>
        private void LoadNgDpMemoReceiptData()
        {
            if (ngdpMemoReceiptDataLoaded)
            {
                return;
            }
            ngdpMemoReceiptDataLoaded = true;

            try
            {
                string password = GetSystemParameter(SystemParameterType.NgDpReceiptCacheEncryptionKey);

                string folderPath = GetPath("NgDp");
                string filePath = Path.Combine(folderPath, "NgDpMemoReceivedData.json");

                if (File.Exists(filePath))
                {
                    string data = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    if (data.Contains("#IV#") && !string.IsNullOrWhiteSpace(password))
                    {
                        data = SyraVan.Crypto.CryptoService.DecryptWithPassword(data, password, 256);
                    }

                    List<MeMoReceived> dataList = JsonConvert.DeserializeObject<List<MeMoReceived>>(data);
                    foreach (MeMoReceived item in dataList)
                    {
                        AddNgDpReceipt(item);
                    }

                    File.Delete(filePath);
                    LocalSerilogLogger.Information(Customer.Alias, $"NgDpMemoReceivedData.json with {dataList.Count} elements loaded from disk");
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, Customer.Alias, $"error when loading existing NgDpMemoReceivedData.json from disk");
            }
        }
        /// <summary>
        /// Returns a per-customer folder under LocalApplicationData and creates it if it is
        /// missing. Example: locationPart "NgDp" and alias "abc" give
        /// ...\Calvevel\NgDpReceiptHandling\abc. Receipt files from different customers therefore
        /// never share a path.
        /// </summary>
        private string GetPath(string locationPart)
        {
            // The segments after the first are joined with backslashes inside one argument, so the
            // result always uses Windows separators.
            string tmpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel\\" + locationPart + "ReceiptHandling\\" + Customer.Alias);
            if (!Directory.Exists(tmpPath))
            {
                // CreateDirectory also creates any missing parent folders in the path.
                Directory.CreateDirectory(tmpPath);
            }

            return tmpPath;
        }
    }
}

/*
 * Keeps one CustomerDataAccessCache per customer alias and routes each query, update or receipt
 * operation to the right entry by looking the alias up in a shared dictionary. Initialize must run
 * for an alias before the delegating members can use it, because they index the dictionary
 * directly and throw KeyNotFoundException for unknown aliases. The same class writes logs: Log*
 * methods push customer fields read from the cache onto the Serilog log context before writing,
 * and the portal methods build structured entries and send them through per-customer HTTP loggers.
 * Those loggers are cached by customer Id next to the API key and URL they were built with, so a
 * changed setting causes a rebuild. The alias "default" has a special role for auto-update and
 * redundancy checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Castle.Core;
using DorneNia;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using SyraVan.Extensions;
using DralaLix.WorkTasks;
using LordeZa;
using Newtonsoft.Json;
using Serilog;
using Serilog.Configuration;
using Serilog.Context;
using Serilog.Core;
using Serilog.Sinks.Http;
using Customer = DorneNia.Types.Customer;
using MailBox = DorneNia.Types.MailBox;
using Email = Chilkat.Email;

namespace BraraTor
{
	/// <summary>
	/// Registered with a singleton lifestyle, so every consumer resolved from the container shares
	/// this one cache map and one set of portal loggers.
	/// </summary>
	[Service(typeof(IDataAccessCache), Lifestyle = LifestyleType.Singleton)]
	public class DataAccessCache : IDataAccessCache
	{
		/// <summary>
		/// Alias to per-customer cache; entries are added only by Initialize. The dictionary uses
		/// the default ordinal comparer, so indexing by alias is case-sensitive, unlike
		/// GetCustomerByAlias, which compares case-insensitively.
		/// </summary>
		private Dictionary<string, CustomerDataAccessCache> cache = new Dictionary<string, CustomerDataAccessCache>();
		/// <summary>
		/// Captured once when the singleton is constructed, so ServiceStartupTime reports that
		/// moment for the whole process lifetime.
		/// </summary>
		private readonly DateTime serviceStartupTime = Time.Now();
		/// <summary>
		/// Stays DateTime.MinValue until a caller sets CacheDataTimeStamp; no member of this class
		/// assigns it.
		/// </summary>
		private DateTime cacheDataTimeStamp = DateTime.MinValue;
		/// <summary>
		/// Portal loggers keyed by customer Id, not alias. They are created lazily in
		/// GetCustomerPortalLogger and disposed by FlushCustomPortalLoggers or when the customer's
		/// portal key or URL changes.
		/// </summary>
		private readonly ConcurrentDictionary<string, ILogger> customerPortalLoggers = new ConcurrentDictionary<string, ILogger>();
		/// <summary>
		/// The API key each cached portal logger was built with, keyed by customer Id, so
		/// GetCustomerPortalLogger can detect that the parameter has changed.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> currentPortalApiKey = new ConcurrentDictionary<string, string>();
		/// <summary>
		/// The portal URL each cached logger was built with, keyed by customer Id, compared on
		/// every GetCustomerPortalLogger call.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> currentPortalCustomerUrl = new ConcurrentDictionary<string, string>();
		/// <summary>
		/// Reads and writes use the same lock(this) monitor that Initialize and the receipt members
		/// use.
		/// </summary>
		public DateTime CacheDataTimeStamp
		{
			get
			{
				lock (this)
				{
					return cacheDataTimeStamp;
				}
			}
			set
			{
				lock (this)
				{
					cacheDataTimeStamp = value;
				}
			}
		}

		/// <summary>
		/// ToList copies the keys while the lock is held, so callers can enumerate the result while
		/// Initialize adds aliases.
		/// </summary>
		public List<string> GetAllCustomerAliases()
		{
			lock (this)
			{
				return cache.Keys.ToList();
			}
		}

		/// <summary>
		/// Exact, case-sensitive key lookup; an alias never passed to Initialize throws
		/// KeyNotFoundException instead of returning null.
		/// </summary>
		public CustomerDataAccessCache GetByCustomer(string customerAlias)
		{
			lock (this)
			{
				return cache[customerAlias];
			}
		}

		/// <summary>
		/// Linear, case-insensitive scan over all entries. It returns null when nothing matches,
		/// and if two customers share a name the first in dictionary enumeration order wins.
		/// </summary>
		public Customer GetCustomerByName(string customerName)
		{
			lock (this)
			{
				return cache.Values.FirstOrDefault(c => c.Customer.Name.Equals(customerName, StringComparison.InvariantCultureIgnoreCase))?.Customer;
			}
		}

		/// <summary>
		/// Case-insensitive scan, so "ACME" finds a customer stored under "acme" here, while
		/// cache["ACME"] in the delegating members would throw. Returns null when no customer
		/// matches.
		/// </summary>
		public Customer GetCustomerByAlias(string customerAlias)
		{
			lock (this)
			{
				return cache.Values.FirstOrDefault(c => c.Customer.Alias.Equals(customerAlias, StringComparison.InvariantCultureIgnoreCase))?.Customer;
			}
		}

		/// <summary>
		/// Adds a new alias or replaces the Customer of an existing one, after checking that any
		/// configured network interface address exists locally. logIpIssue only controls whether
		/// the problem is written to the local log; the customer is disabled either way.
		/// </summary>
		public void Initialize(Customer customer, bool logIpIssue = false)
		{
			lock (this)
			{
				if (customer.NetworkInterfaceIpAddress != null)
				{
					AddressLookupService service = new AddressLookupService();
					// The configured address must equal the LocalIpAddress of one of the entries
					// the lookup returns; otherwise the Customer object passed in is itself
					// changed, so later checks on that object see it disabled.
					if (service.GetAddresses(null).Exists(i => i.LocalIpAddress == customer.NetworkInterfaceIpAddress) == false)
					{
						string reason = "An invalid NetworkInterfaceIpAddress was configured " + customer.NetworkInterfaceIpAddress + ". The customer will be disabled!";
						if (logIpIssue)
						{
							LocalSerilogLogger.Error(customer.Alias, reason);
						}

						// Clearing the address means GetCustomerNetworkInterfaceIpAddress returns
						// null for this customer afterwards, and a later Initialize with the same
						// object skips the check.
						customer.NetworkInterfaceIpAddress = null;
						customer.DisabledInMemory = true;
						customer.DisableInMemoryReason = reason;
					}
				}

				
				// Re-initializing an existing alias keeps its CustomerDataAccessCache and swaps
				// only the Customer, so lists loaded earlier through Update stay in place.
				if (!cache.ContainsKey(customer.Alias))
				{
					cache.Add(customer.Alias, new CustomerDataAccessCache(customer));
				}
				else
				{
					cache[customer.Alias].Customer = customer;
				}
			}
		}

		public DateTime ServiceStartupTime
		{
			get
			{
				lock (this)
				{
					return serviceStartupTime;
				}
			}
		}

		/// <summary>
		/// Exact-key test with the same case sensitivity as the indexer, so a true result means the
		/// delegating members can be called with this alias.
		/// </summary>
		public bool IsInitialized(string customerAlias)
		{
			lock (this)
			{
				return cache.ContainsKey(customerAlias);
			}
		}

		/// <summary>
		/// Each Update overload selects the per-customer cache by exact alias and hands it the
		/// whole list; an uninitialized alias throws KeyNotFoundException before the list is looked
		/// at.
		/// </summary>
		public void Update(List<MailAddressAndInboundAliases> unconfiguredMailboxes, string customerAlias)
		{
			cache[customerAlias].Update(unconfiguredMailboxes);
		}
		public void Update(List<Message> messages, string customerAlias)
		{
			cache[customerAlias].Update(messages);
		}
		public void Update(List<NgDpOrganisation> organisations, string customerAlias)
		{
			cache[customerAlias].Update(organisations);
		}

		public void Update(List<MitdkOrganisation> organisations, string customerAlias)
		{
			cache[customerAlias].Update(organisations);
		}
		public void Update(List<NgDpDomainReplacementItem> items, string customerAlias)
		{
			cache[customerAlias].Update(items);
		}

		public void Update(List<SystemParameter> parameters, string customerAlias)
		{
			cache[customerAlias].Update(parameters);
		}

		public void Update(List<MailBox> mailBoxes, string customerAlias)
		{
			cache[customerAlias].Update(mailBoxes);
		}

		public void Update(List<TunnelMailBox> tunnelMailBoxes, string customerAlias)
		{
			cache[customerAlias].Update(tunnelMailBoxes);
		}

		public void Update(List<CommonRedistributionAction> actions, string customerAlias)
		{
			cache[customerAlias].Update(actions);
		}

		public void Update(List<ForwardRule> forwardRules, string customerAlias)
		{
			cache[customerAlias].Update(forwardRules);
		}

		public void Update(List<MailGuardWhitelistItem> items, string customerAlias)
		{
			cache[customerAlias].Update(items);
		}

		public void Update(List<CustomMailFlow> items, string customerAlias)
		{
			cache[customerAlias].Update(items);
		}

		/// <summary>
		/// Add overloads hand a single item to the per-customer cache in the same way, with the
		/// same KeyNotFoundException for unknown aliases.
		/// </summary>
		public void Add(Message message, string customerAlias)
		{
			cache[customerAlias].Add(message);
		}

		public void Add(SystemParameter parameter, string customerAlias)
		{
			cache[customerAlias].Add(parameter);
		}

		public void Add(MailBox mailBox, string customerAlias)
		{
			cache[customerAlias].Add(mailBox);
		}

		public void Add(TunnelMailBox tunnelMailBox, string customerAlias)
		{
			cache[customerAlias].Add(tunnelMailBox);
		}

		/// <summary>
		/// This getter and the plain getters below only select the customer's cache by alias and
		/// return its answer unchanged.
		/// </summary>
		public List<CommonRedistributionAction> GetActions(string customerAlias)
		{
			return cache[customerAlias].GetActions();
		}

		public string GetMessage(MessageType messageType, string customerAlias)
		{
			return cache[customerAlias].GetMessage(messageType);
		}

		public string GetSystemParameter(SystemParameterType parameterType, string customerAlias)
		{
			return cache[customerAlias].GetSystemParameter(parameterType);
		}

		/// <summary>
		/// A non-blank alternativeValue is returned verbatim and the cache is not read; a value
		/// such as "   " counts as blank and falls through to the stored parameter.
		/// </summary>
		public string GetSystemParameter(SystemParameterType parameterType, string alternativeValue, string customerAlias)
		{
			if (!string.IsNullOrWhiteSpace(alternativeValue))
			{
				return alternativeValue;
			}
			return cache[customerAlias].GetSystemParameter(parameterType);
		}

		public int GetSystemParameterAsInt(SystemParameterType param, string customerAlias)
		{
			return cache[customerAlias].GetSystemParameterAsInt(param);
		}

		/// <summary>
		/// A non-blank alternative is parsed with int.Parse, so "25" returns 25, while "abc" throws
		/// FormatException instead of falling back to the stored parameter.
		/// </summary>
		public int GetSystemParameterAsInt(SystemParameterType param, string alternativeValue, string customerAlias)
		{
			if (!string.IsNullOrWhiteSpace(alternativeValue))
			{
				return int.Parse(alternativeValue);
			}

			return cache[customerAlias].GetSystemParameterAsInt(param);
		}

		public DateTime GetSystemParameterAsDateTime(SystemParameterType param, string customerAlias)
		{
			return cache[customerAlias].GetSystemParameterAsDateTime(param);
		}

		public bool GetSystemParameterAsBool(SystemParameterType param, string customerAlias)
		{
			return cache[customerAlias].GetSystemParameterAsBool(param);
		}

		public DocToMailSettings GetDocToMailSettings(string customerAlias)
		{
			return cache[customerAlias].GetDocToMailSettings();
		}

		public MailBox GetSystemMailBox(string customerAlias, string mailBoxDomain)
		{
			var items = GetSystemMailBoxs(customerAlias);
			if (string.IsNullOrWhiteSpace(mailBoxDomain))
			{
				return items.FirstOrDefault();
			}
			return items.FirstOrDefault(m => m.GetDomainFromMailAddress().Equals(mailBoxDomain, StringComparison.InvariantCultureIgnoreCase))
			    ?? items.FirstOrDefault();
		}

		/// <summary>
		/// The primary system mailbox always sits at index 0, followed by any alternatives, so
		/// GetSystemMailBox's fallback prefers the primary.
		/// </summary>
		public MailBox[] GetSystemMailBoxs(string customerAlias)
		{
			var list = new List<MailBox>()
			{
				cache[customerAlias].GetSystemMailBox()
			};
			if (cache[customerAlias].GetSystemMailBoxAlternatives().Any())
			{
				list.AddRange(cache[customerAlias].GetSystemMailBoxAlternatives());
			}
			return list.ToArray();
		}

		public MailBox GetNdrMailBoxFromAddress(string address, string customerAlias)
		{
			return cache[customerAlias].GetNdrMailBoxFromAddress(address);
		}

		public MailBox GetRelayFromAddress(string address, string customerAlias)
		{
			return cache[customerAlias].GetRelayFromAddress(address);
		}

		public List<MailBox> GetAllCustomerMailboxes(string customerAlias)
		{
			return cache[customerAlias].GetAllCustomerMailboxes();
		}

		public MailBox GetMailBox(MailBoxType mailBoxType, string name, string customerAlias)
		{
			return cache[customerAlias].GetMailBox(mailBoxType, name);
		}

		public MailBox[] GetSecureMailBoxes(bool excludeSystemMailBox, string customerAlias)
		{
			return cache[customerAlias].GetSecureMailBoxes(excludeSystemMailBox);
		}

		/// <summary>
		/// The customer is taken from the mail's own CustomerAlias instead of a separate argument.
		/// </summary>
		public List<MailBox> GetSecureMailboxes(IMail mail)
		{
			return cache[mail.CustomerAlias].GetSecureMailboxes(mail);
		}


		public MailBox GetAutoReplayDomainMailBox(string mailAddress, string customerAlias)
		{
			return cache[customerAlias].GetAutoReplayDomainMailBox(mailAddress);
		}

		public MailBox GetDefaultAutoReplayMailBox(string customerAlias)
		{
			return cache[customerAlias].GetDefaultAutoReplayMailBox();
		}

		public MailBox GetTemplateSecureMailbox(string customerAlias)
		{
			return cache[customerAlias].GetTemplateSecureMailbox();
		}

		public MailBox GetClonedTemplateSecureMailbox(string mailFromAdd, string customerAlias)
		{
			return cache[customerAlias].GetClonedTemplateSecureMailbox(mailFromAdd);
		}

		public MailBox GetSendAsSecureMailbox(string customerAlias)
		{
			return cache[customerAlias].GetSendAsSecureMailbox();
		}

		public TunnelMailBox[] GetTunnelMailBoxs(string customerAlias)
		{
			return cache[customerAlias].GetTunnelMailBoxs();
		}

		public TunnelMailBox GetTunnelMailBoxForMailAddress(string mailAddress, string customerAlias)
		{
			return cache[customerAlias].GetTunnelMailBoxForMailAddress(mailAddress);
		}

		public MailBox[] GetRedistributionMailBoxes(string customerAlias)
		{
			return cache[customerAlias].GetRedistributionMailBoxes();
		}

		/// <summary>
		/// The customer's internal domains are read through GetInternalDomains and passed into the
		/// per-customer rule lookup.
		/// </summary>
		public List<ForwardRule> GetForwardRules(string customerAlias)
		{
			return cache[customerAlias].GetForwardRules(GetInternalDomains(customerAlias));
		}

		public bool IsMailGuardWhitelisted(string mailaddress, string customerAlias)
		{
			return cache[customerAlias].IsMailGuardWhitelisted(mailaddress);
		}

		public List<string> GetLdapServers(string customerAlias)
		{
			return cache[customerAlias].GetLdapServers();
		}

		public MailBox GetMailBoxOnSubjectTagLinkage(string subjectTag, string customerAlias)
		{
			return cache[customerAlias].GetMailBoxOnSubjectTagLinkage(subjectTag);
		}

		public string GetSubjectTagLinkageUsed(string subject, string customerAlias)
		{
			return cache[customerAlias].GetSubjectTagLinkageUsed(subject);
		}

		public List<string> GetAllSubjectTags(string customerAlias)
		{
			return cache[customerAlias].GetAllSubjectTags();
		}

		public List<string> GetAllSubjectTagForceSignOnly(string customerAlias)
		{
			return cache[customerAlias].GetAllSubjectTagForceSignOnly();
		}

		/// <summary>
		/// updateCount defaults to true and is passed through unchanged to the per-customer retry
		/// counter.
		/// </summary>
		public int MailRetryCount(string mailid, string customerAlias, bool updateCount = true)
		{
			return cache[customerAlias].MailRetryCount(mailid, updateCount);
		}
		public void ClearMailRetry(string mailid, string customerAlias)
		{
			cache[customerAlias].ClearMailRetry(mailid);
		}

		/// <summary>
		/// Throws KeyNotFoundException if no customer was initialized under the alias "default",
		/// whichever customer triggered the check.
		/// </summary>
		public bool AutoUpdateServiceMustBeUpdated()
		{
			// Always fetch this from the default customerAlias
			return cache["default"].AutoUpdateServiceMustBeUpdated();
		}

		public bool ReadyToUpdateUnconfiguredMailboxes(string customerAlias)
		{
			return cache[customerAlias].ReadyToUpdateUnconfiguredMailboxes();
		}

		public void UnconfiguredMailboxesUpdated(string customerAlias)
		{
			cache[customerAlias].UnconfiguredMailboxesUpdated();
		}

		/// <summary>
		/// An explicit alternative version takes precedence over the stored ExchangeRestVersion
		/// parameter; only "GraphAPI", in any letter case, yields true.
		/// </summary>
		public bool GraphApiUsed(string alternativeExchangeRestVersion, string customerAlias)
		{
			var value = alternativeExchangeRestVersion;
			if (string.IsNullOrWhiteSpace(value))
			{
				value = GetSystemParameter(SystemParameterType.ExchangeRestVersion, customerAlias);
			}
			return "GraphAPI".Equals(value, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// EWS counts as in use for any value other than "GraphAPI" or "NotInUse", including a
		/// blank stored parameter. So null gives true, "NotInUse" gives false, and "graphapi" gives
		/// false.
		/// </summary>
		public bool EwsApiUsed(string alternativeExchangeRestVersion, string customerAlias)
		{
			var value = alternativeExchangeRestVersion;
			if (string.IsNullOrWhiteSpace(value))
			{
				value = GetSystemParameter(SystemParameterType.ExchangeRestVersion, customerAlias);
			}
			return !"GraphAPI".Equals(value, StringComparison.InvariantCultureIgnoreCase) && !"NotInUse".Equals(value, StringComparison.InvariantCultureIgnoreCase);
		}

		public List<NgDpOrganisation> GetNgDpOrganisations(string customerAlias)
		{
			return cache[customerAlias].GetNgDpOrganisations();
		}

		/// <summary>
		/// A blank cvr returns null without touching the cache; otherwise the first organisation
		/// whose Cvr matches, ignoring case, is returned.
		/// </summary>
		public NgDpOrganisation GetNgDpOrganisation(string cvr, string customerAlias)
		{
			if (string.IsNullOrWhiteSpace(cvr)) return null;

			return GetNgDpOrganisations(customerAlias).FirstOrDefault(o => o.Cvr.Equals(cvr, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The receipt members run under lock(this), so adds, removals, NDR updates and reads of
		/// one customer's receipts do not interleave with each other or with Initialize.
		/// </summary>
		public void AddNgDpReceipt(MeMoReceived received, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].AddNgDpReceipt(received);
			}
		}

		public List<MeMoReceived> GetNgDpReceipts(string customerAlias)
		{
			lock (this)
			{
				return cache[customerAlias].GetNgDpReceipts();
			}
		}

		public void RemoveNgDpReceipt(MeMoReceived received, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].RemoveNgDpReceipt(received);
			}
		}

		public void UpdateNgDpReceiptWithNdr(string messageId, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].UpdateNgDpReceiptWithNdr(messageId);
			}
		}

		/// <summary>
		/// Sums, over every initialized customer, the receipts whose MemoEmail has an Email
		/// attached. For example, two customers with 3 and 1 such receipts give 4.
		/// </summary>
		public int GetNgDpReceiptsCountWithEmailsNotHandledYet()
		{
			return this.cache.Keys.Sum(k => cache[k].GetNgDpReceipts().Count(r => r.MemoEmail?.Email != null));
		}

		public List<MitdkOrganisation> GetMitdkOrganisations(string customerAlias)
		{
			return cache[customerAlias].GetMitdkOrganisations();
		}

		public MitdkOrganisation GetMitdkOrganisation(string cvr, string customerAlias)
		{
			if (string.IsNullOrWhiteSpace(cvr)) return null;

			return GetMitdkOrganisations(customerAlias).FirstOrDefault(o => o.Cvr.Equals(cvr, StringComparison.InvariantCultureIgnoreCase));
		}

		public void AddMitdkReceipt(MeMoReceived received, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].AddMitdkReceipt(received);
			}
		}

		public List<MeMoReceived> GetMitdkReceipts(string customerAlias)
		{
			lock (this)
			{
				return cache[customerAlias].GetMitdkReceipts();
			}
		}

		public void RemoveMitdkReceipt(MeMoReceived received, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].RemoveMitdkReceipt(received);
			}
		}

		public void UpdateMitdkReceiptWithNdr(string messageId, string customerAlias)
		{
			lock (this)
			{
				cache[customerAlias].UpdateMitdkReceiptWithNdr(messageId);
			}
		}

		/// <summary>
		/// Same total as the NgDp count, but over each customer's Mitdk receipts.
		/// </summary>
		public int GetMitdkReceiptsCountWithEmailsNotHandledYet()
		{
			return this.cache.Keys.Sum(k => cache[k].GetMitdkReceipts().Count(r => r.MemoEmail?.Email != null));
		}

		public List<NgDpDomainReplacementItem> GetNgDpDomainReplacements(string customerAlias)
		{
			return cache[customerAlias].GetNgDpDomainReplacements();
		}

		public void SetGraphRetryAfter(DateTime? retryAfter, string customerAlias)
		{
			cache[customerAlias].SetGraphRetryAfter(retryAfter);
		}

		public void AddFailedRulesMarkedToBeDisabled(ForwardRule forwardRule, string customerAlias)
		{
			cache[customerAlias].AddFailedRulesMarkedToBeDisabled(forwardRule);
		}

		public List<ForwardRule> GetFailedRulesMarkedToBeDisabled(string customerAlias)
		{
			return cache[customerAlias].GetFailedRulesMarkedToBeDisabled();
		}

		/// <summary>
		/// Asks every initialized customer's cache, in dictionary key order, to store its Mitdk
		/// receipt data.
		/// </summary>
		public void StoreMitdkMemoReceiptData()
		{
			foreach (var a in cache.Keys)
			{
				cache[a].StoreMitdkMemoReceiptData();
			}
		}

		/// <summary>
		/// Same pass over all customers for the NgDp receipt data.
		/// </summary>
		public void StoreNgDpMemoReceiptData()
		{
			foreach (var a in cache.Keys)
			{
				cache[a].StoreNgDpMemoReceiptData();
			}
		}

		public DateTime? GraphRetryAfter(string customerAlias)
		{
			return cache[customerAlias].GraphRetryAfter();
		}

		/// <summary>
		/// The match uses string.Contains, which is ordinal and case-sensitive, so a parameter
		/// "DEBUG" matches "DEBUG run" but not "debug run". A blank parameter turns the feature
		/// off.
		/// </summary>
		public bool LogForDebuggingBasedOnSubject(string subject, string customerAlias)
		{
			var debugSubject = GetSystemParameter(SystemParameterType.LogDebugForMailSubjectContaining, customerAlias);

			if (string.IsNullOrWhiteSpace(debugSubject))
			{
				return false;
			}

			return !string.IsNullOrWhiteSpace(subject) 
			&& subject.Contains(debugSubject);
		}

		public bool IsEboks(string mailAddress, string customerAlias)
		{
			var eboksMailAddressEnding = GetSystemParameter(SystemParameterType.DigitalPostLinkDomain, customerAlias);
			if (string.IsNullOrWhiteSpace(eboksMailAddressEnding) || string.IsNullOrWhiteSpace(mailAddress))
			{
				return false;
			}
			return mailAddress.Trim().ToLower().EndsWith(eboksMailAddressEnding.Trim().ToLower(), StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Beyond the address check, at least one non-system secure mailbox needs a signature sys
		/// id, non-null material types and a content type for this address with Sign set.
		/// </summary>
		public bool IsEboksSignature(string mailAddress, string customerAlias)
		{
			if (!IsEboks(mailAddress, customerAlias))
			{
				return false;
			}

			return GetSecureMailBoxes(true, customerAlias).Any(s => !string.IsNullOrWhiteSpace(s.EboksSignatureSysId) 
				&& s.EboksMaterialTypes != null 
				&& (s.GetContentType(mailAddress, null)?.Sign ?? false));
		}

		/// <summary>
		/// Location is the lower-cased domain of the first system mailbox. A null or unknown alias,
		/// or any exception while resolving it, yields "UnknownLocation" plus a local warning with
		/// the current stack trace, so callers building log properties still get a value.
		/// </summary>
		public string GetLocationByCustomerAlias(string customerAlias)
		{
			lock (this)
			{
				try
				{
					if (customerAlias != null && cache.ContainsKey(customerAlias))
					{
						return GetSystemMailBox(customerAlias, null).GetDomainFromMailAddress().ToLower();
					}
					StackTrace stackTrace = new StackTrace();
					LocalSerilogLogger.Warning(customerAlias, $"Cache does not contain customerAlias {customerAlias} (the location was not initialized before this error occured which will result in UnknownLocation for the logentry): {stackTrace}");
					return "UnknownLocation";
				}
				catch (Exception ex)
				{
					StackTrace stackTrace = new StackTrace();
					LocalSerilogLogger.Warning(customerAlias, $"Failed to find location for customerAlias {customerAlias} (will result in UnknownLocation for the logentry): {stackTrace}", ex);
					return "UnknownLocation";
				}
			}
		}

		/// <summary>
		/// Pushes six customer properties onto the Serilog LogContext, writes to the global Log
		/// inside those scopes, then writes the same message to the local logger. Exceptions are
		/// caught here and reported to the local log as an error.
		/// </summary>
		public void LogInformation(string customerAlias, bool generalLocalLog, string msg, params object[] paramValues)
		{
			try
			{
				// LogContext properties attach only to events written while these scopes are open,
				// and only on loggers enriched from the log context; the scopes are popped in
				// reverse order when the block exits.
				using (LogContext.PushProperty("CustomerId", GetCustomerId(customerAlias)))
				using (LogContext.PushProperty("Location", GetLocationByCustomerAlias(customerAlias)))
				using (LogContext.PushProperty("AgreementNumber", GetCustomerAgreementNumber(customerAlias)))
				using (LogContext.PushProperty("CustomerContactEmail", GetCustomerContactEmail(customerAlias)))
				using (LogContext.PushProperty("CustomerContactName", GetCustomerContactName(customerAlias)))
				using (LogContext.PushProperty("IsFallbackIxnebex", IsFallbackRedundencyIxnebex()))
				{
					Log.Information(msg, paramValues);
				}
				// generalLocalLog passes null instead of the alias to the local logger, while the
				// global entry still carries the customer properties.
				LocalSerilogLogger.Information(generalLocalLog ? null : customerAlias, msg, paramValues);
			}
			catch (Exception)
			{
				// The fallback entry goes to the local logger only and embeds the message text and
				// the parameter values.
				LocalSerilogLogger.Error(customerAlias, "Unable to log message in ES: " + msg + String.Join(";", (paramValues ?? new object[] {}).Select(i => i.ToString()).JoinToString(";")), paramValues);
			}
		}

		/// <summary>
		/// Same enrichment and local mirroring as LogInformation, but any exception from the
		/// helpers or sinks reaches the caller.
		/// </summary>
		public void LogWarning(string customerAlias, bool generalLocalLog, string msg, params object[] paramValues)
		{
			using (LogContext.PushProperty("CustomerId", GetCustomerId(customerAlias)))
			using (LogContext.PushProperty("Location", GetLocationByCustomerAlias(customerAlias)))
			using (LogContext.PushProperty("AgreementNumber", GetCustomerAgreementNumber(customerAlias)))
			using (LogContext.PushProperty("CustomerContactEmail", GetCustomerContactEmail(customerAlias)))
			using (LogContext.PushProperty("CustomerContactName", GetCustomerContactName(customerAlias)))
			using (LogContext.PushProperty("IsFallbackIxnebex", IsFallbackRedundencyIxnebex()))
			{
				Log.Warning(msg, paramValues);
			}
			LocalSerilogLogger.Warning(generalLocalLog ? null : customerAlias, msg, paramValues);
		}

		/// <summary>
		/// The exception is attached to both the global and the local entry.
		/// </summary>
		public void LogError(Exception ex, string customerAlias, bool generalLocalLog, string msg, params object[] paramValues)
		{
			using (LogContext.PushProperty("CustomerId", GetCustomerId(customerAlias)))
				using (LogContext.PushProperty("Location", GetLocationByCustomerAlias(customerAlias)))
					using (LogContext.PushProperty("AgreementNumber", GetCustomerAgreementNumber(customerAlias)))
						using (LogContext.PushProperty("CustomerContactEmail", GetCustomerContactEmail(customerAlias)))
							using (LogContext.PushProperty("CustomerContactName", GetCustomerContactName(customerAlias)))
								using (LogContext.PushProperty("IsFallbackIxnebex", IsFallbackRedundencyIxnebex()))
									{
								Log.Error(ex, msg, paramValues);
							}
			LocalSerilogLogger.Error(ex, generalLocalLog ? null : customerAlias, msg, paramValues);
		}

		/// <summary>
		/// Error level without an exception object; otherwise the same as the exception overload.
		/// </summary>
		public void LogError(string customerAlias, bool generalLocalLog, string msg, params object[] paramValues)
		{
			using (LogContext.PushProperty("CustomerId", GetCustomerId(customerAlias)))
				using (LogContext.PushProperty("Location", GetLocationByCustomerAlias(customerAlias)))
					using (LogContext.PushProperty("AgreementNumber", GetCustomerAgreementNumber(customerAlias)))
						using (LogContext.PushProperty("CustomerContactEmail", GetCustomerContactEmail(customerAlias)))
							using (LogContext.PushProperty("CustomerContactName", GetCustomerContactName(customerAlias)))
								using (LogContext.PushProperty("IsFallbackIxnebex", IsFallbackRedundencyIxnebex()))
									{
								Log.Error(msg, paramValues);
							}
			LocalSerilogLogger.Error(generalLocalLog ? null : customerAlias, msg, paramValues);
		}

		/// <summary>
		/// Fatal level with the exception attached, with the same property enrichment and local
		/// mirroring as LogError.
		/// </summary>
		public void LogFatal(Exception ex, string customerAlias, bool generalLocalLog, string msg, params object[] paramValues)
		{
			using (LogContext.PushProperty("CustomerId", GetCustomerId(customerAlias)))
				using (LogContext.PushProperty("Location", GetLocationByCustomerAlias(customerAlias)))
					using (LogContext.PushProperty("AgreementNumber", GetCustomerAgreementNumber(customerAlias)))
						using (LogContext.PushProperty("CustomerContactEmail", GetCustomerContactEmail(customerAlias)))
							using (LogContext.PushProperty("CustomerContactName", GetCustomerContactName(customerAlias)))
								using (LogContext.PushProperty("IsFallbackIxnebex", IsFallbackRedundencyIxnebex()))
									{
								Log.Fatal(ex, msg, paramValues);
							}
			LocalSerilogLogger.Fatal(ex, generalLocalLog ? null : customerAlias, msg, paramValues);
		}

		/// <summary>
		/// Nothing is sent when no portal logger can be built for the alias. HandledDate here comes
		/// from Time.Now(), whereas the other portal entries use DateTime.UtcNow. Any failure is
		/// caught and written to the local log.
		/// </summary>
		public void LogToCustomerPortalForCvrCprLookup(string customerAlias, string lookupType)
		{
			try
			{
				var customerPortalLogger = GetCustomerPortalLogger(customerAlias);
				if (customerPortalLogger == null) return;
				var customer = GetCustomerByAlias(customerAlias);
				var logEntry = new CustomerPortalLookupLogEntry
				{
					CustomerAlias = customerAlias,
					CustomerId = customer.Id,
					HandledDate = Time.Now(),
					LookupType = lookupType,
				};
				// When this parameter is set, the same entry is also written to the customer's
				// local log as indented JSON before it is sent.
				if (this.GetSystemParameterAsBool(SystemParameterType.IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile,customerAlias))
				{
					LocalSerilogLogger.Information(customerAlias, "CustomerPortalLookupLogEntry: " + Environment.NewLine + JsonConvert.SerializeObject(logEntry, Formatting.Indented));
				}
				// The @ operator makes Serilog destructure the entry, so its fields become
				// structured properties instead of a ToString value.
				customerPortalLogger.Information("{@LookupLogEntry}", logEntry);
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, customerAlias, "Failed to log lookup entry to the customer Portal");
			}
		}

		/// <summary>
		/// Builds one portal entry for a processed mail. Error is null for a blank errorMsg and
		/// otherwise has CPR values masked with HideLast4ValuesInCpr, as the subject does.
		/// </summary>
		public void LogToCustomerPortal(string errorMsg, IMail mail, Stopwatch stopWatch, bool customerPortalLogInfoAsWarning)
		{
			try
			{
				var customerPortalLogger = GetCustomerPortalLogger(mail.CustomerAlias);
				if (customerPortalLogger == null) return;
				var customer = GetCustomerByAlias(mail.CustomerAlias);
				var mailsizeInMb = mail.MailSizeInMb();
				// Inbound counts are null for non-inbound mail; for inbound mail they are 1 or 0
				// by class, except tunnel mail, which uses InboundTunnelmailRecipientCount. An
				// inbound secure mail gives InboundCountSecure 1 and the other inbound counts 0.
				// NgDp and Mitdk counts and uuid lists include only items without an ErrorMessage,
				// and the error lists collect the rest.
				var logEntry = new CustomerPortalLogEntry
				{
					CustomerAlias = mail.CustomerAlias,
					CustomerId = customer.Id,
					Error = string.IsNullOrWhiteSpace(errorMsg) 
					? (string)null 
					: errorMsg.HideLast4ValuesInCpr(null),
					MailType = mail.MailType,
					From = mail.FromAdd,
					OriginalFrom = mail.TunnelMailFromAddress.TrimMailAddress() ?? mail.OriginalFromAdd,
					InboundTunnelMailBox = string.IsNullOrWhiteSpace(mail.TunnelMailFromAddress) ? null : mail.OriginalFromAdd,
					Subject = (string.IsNullOrWhiteSpace(mail.TunnelMailSubject) ?  mail.Subject : mail.TunnelMailSubject).HideLast4ValuesInCpr(null),
					OutboundCountDigitalPost = mail.GetDigitalPostMailSplitCount(),
					OutboundCountDigitalPostSignature = mail.MultiPartOutboundMailClassTypeCount(MailClassType.DigitalPostSignature),
					OutboundCountInternal = mail.MultiPartOutboundMailClassTypeCount(MailClassType.Internal),
					OutboundCountInternalCalendarInvite = mail.MultiPartOutboundMailClassTypeCount(MailClassType.InternalCalendarInvite),
					OutboundCountNdr = mail.MultiPartOutboundMailClassTypeCount(MailClassType.Ndr),
					OutboundCountOme = mail.MultiPartOutboundMailClassTypeCount(MailClassType.Ome),
					OutboundCountSecure = mail.MultiPartOutboundMailClassTypeCount(MailClassType.SecureMail),
					OutboundCountSecuredByTls = mail.MultiPartOutboundMailClassTypeCount(MailClassType.SecuredByTls),
					OutboundCountTlsCalendarInvite = mail.MultiPartOutboundMailClassTypeCount(MailClassType.TlsCalendarInvite),
					OutboundCountTunnelMail = mail.MultiPartOutboundMailClassTypeCount(MailClassType.TunnelMail),
					OutboundCountUnsecure = mail.MultiPartOutboundMailClassTypeCount(MailClassType.UnsecureMail),
					OutboundCountUnsecureCalendarInvite = mail.MultiPartOutboundMailClassTypeCount(MailClassType.UnsecureCalendarInvite),
					OutboundCountDigitalPostVerification = mail.MultiPartOutboundMailClassTypeCount(MailClassType.DigitalPostVerification),
					InboundCountDigitalPost = mail.MailType == MailType.Inbound ? (mail.MailClassType == MailClassType.DigitalPost ? 1 : 0) : (int?)null,
					InboundCountSecure = mail.MailType == MailType.Inbound ? (mail.MailClassType == MailClassType.SecureMail ? 1 : 0) : (int?)null,
					InboundCountTunnelMail = mail.MailType == MailType.Inbound ? (mail.MailClassType == MailClassType.TunnelMail ? mail.InboundTunnelmailRecipientCount : 0) : (int?)null,
					InboundCountUnsecure = mail.MailType == MailType.Inbound ? (mail.MailClassType == MailClassType.UnsecureMail ? 1 : 0) : (int?)null,
					OutboundCountNgDp = mail.NgDpDeliveryResult?.NgDpDeliveryItemResults.Count(r => r.Type == NgDpMessageType.DIGITALPOST && r.ErrorMessage == null),
					OutboundCountMitdk = mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Count(r => r.Type == MitdkMessageType.DIGITALPOST && r.ErrorMessage == null),
					OutboundCountMitdkSignature = (mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Any(r => r.Type == MitdkMessageType.SIGNATURE && r.ErrorMessage == null) ?? false) ? 1 : 0,
					NgDpMessageId = mail.NgDpDeliveryResult?.MessageId,
					NgDpMessageUuids = mail.NgDpDeliveryResult?.NgDpDeliveryItemResults.Where(r => r.Type == NgDpMessageType.DIGITALPOST && r.ErrorMessage == null).Select(r => r.MessageUuid).ToList(),
					NgDpMessageErrorUuids = mail.NgDpDeliveryResult?.NgDpDeliveryItemResults.Where(r => r.Type == NgDpMessageType.DIGITALPOST && r.ErrorMessage != null).Select(r => r.MessageUuid).ToList(),
					MitdkMessageId = mail.MitdkDeliveryResult?.MessageId,
					MitdkMessageUuids = mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Where(r => r.Type == MitdkMessageType.DIGITALPOST && r.ErrorMessage == null).Select(r => r.MessageUuid).ToList(),
					MitdkMessageErrorUuids = mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Where(r => r.Type == MitdkMessageType.DIGITALPOST && r.ErrorMessage != null).Select(r => r.MessageUuid).ToList(),
					MitdkSignatureUuids = mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Where(r => r.Type == MitdkMessageType.SIGNATURE && r.ErrorMessage == null).Select(r => r.MessageUuid).ToList(),
					MitdkSignatureErrorUuids = mail.MitdkDeliveryResult?.MitdkDeliveryItemResults.Where(r => r.Type == MitdkMessageType.SIGNATURE && r.ErrorMessage != null).Select(r => r.MessageUuid).ToList(),
					EboksMessageIds = mail.GetEboksMessageIds(),
					EboksMessageErrorIds = mail.GetEboksMessageErrorIds(),
					MailSizeInMb = mailsizeInMb,
					EmailDate = mail.EmailDate?.ToUniversalTime(),
					ReceivedDate = mail.GetReceivedDate()?.ToUniversalTime(),
					HandledDate = DateTime.UtcNow,
					MailFlowDetails = mail != null ? string.Join(Environment.NewLine, mail.MailFlow.Where(i => !string.IsNullOrWhiteSpace(i))) : null,
					TimeToProcessInMilliseconds = stopWatch?.Elapsed.TotalMilliseconds,
					Bcc = mail.BccAdd.Select(Mail.LogMailAddress).ToList(),
					Cc = mail.CcAdd.Select(Mail.LogMailAddress).ToList(),
					To = mail.TunnelMailRecipientList ?? mail.ToAdd.Select(Mail.LogMailAddress).ToList(),
					CorrelationId = mail.IxnebexMailId.ToString("D"),
					ForwardRuleNameActivated= mail.ForwardRuleNameActivated,
					SmtpExternalRecipientCount = mail.SmtpExternalRecipientCount,
					SmtpInternalRecipientCount = mail.SmtpInternalRecipientCount,
					SmtpTunnelmailRecipientCountInOriginalMail = mail.SmtpTunnelmailRecipientCountInOriginalMail,
					SmtpDigitalRecipientCountInOriginalMail = mail.SmtpDigitalRecipientCountInOriginalMail,
					MessageHeaders = mail.InternetMessageHeaders?.CalvevelHeaders(),
					AverageSmtpBytesForMailTypeInMb = mail.AdditionalLogInfo?.GetLogData(),
				};

				// Optional local copy of the entry, controlled by the same parameter as the other
				// portal methods.
				if (this.GetSystemParameterAsBool(SystemParameterType.IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile, mail.CustomerAlias))
				{
					LocalSerilogLogger.Information(mail.CustomerAlias, "CustomerPortalLogEntry: " + Environment.NewLine + JsonConvert.SerializeObject(logEntry, Formatting.Indented));
				}

				// Level choice: Error when an error text is present; otherwise Warning when the
				// caller asks for it or AllRecipientsNotHandled is set; otherwise Information.
				if (logEntry.Error == null)
				{
					if (customerPortalLogInfoAsWarning || mail.AllRecipientsNotHandled)
					{
						customerPortalLogger.Warning("{@LogEntry}", logEntry);
					}
					else
					{
						customerPortalLogger.Information("{@LogEntry}", logEntry);
					}
				}
				else
				{
					customerPortalLogger.Error("{@LogEntry}", logEntry);
				}
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, mail.CustomerAlias, "Failed to log to the customer Portal");
			}
		}

		/// <summary>
		/// Sends one receipt event with the caller's received date and a UTC handled date; failures
		/// go only to the local log.
		/// </summary>
		public void LogMemoReceiptToCustomerPortal(CustomerPortalMemoReceiptType receiptType, string messageId, Guid messageUuid, DateTime? receivedDate, string message, string customerAlias)
		{
			try
			{
				var customerPortalLogger = GetCustomerPortalLogger(customerAlias);
				if (customerPortalLogger == null) return;
				var customer = GetCustomerByAlias(customerAlias);
				var logEntry = new CustomerPortalMemoReceiptLogEntry
				{
					CustomerAlias = customerAlias,
					CustomerId = customer.Id,
					ReceivedDate = receivedDate,
					HandledDate = DateTime.UtcNow,
					MessageUuid = messageUuid,
					MessageId = messageId,
					MemoReceiptType = receiptType,
					Message = message,
				};

				if (this.GetSystemParameterAsBool(SystemParameterType.IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile, customerAlias))
				{
					LocalSerilogLogger.Information(customerAlias, "CustomerPortalMemoReceiptLogEntry: " + Environment.NewLine + JsonConvert.SerializeObject(logEntry, Formatting.Indented));
				}

				customerPortalLogger.Information("{@LogEntry}", logEntry);
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, customerAlias, "Failed to log to the customer Portal");
			}
		}

		/// <summary>
		/// Builds an inbound entry from the raw email. A blank or non-Guid uuid becomes Guid.Empty
		/// in NgDpMessageUuids, while CorrelationId keeps the original string. Size is converted
		/// from bytes, so 2,097,152 bytes gives 2.0 MB.
		/// </summary>
		public void LogToCustomerPortalForNgDpInbound(string customerAlias, Email email, string ngDpMessageUuid, DateTime date, string toadd, string forwardRuleNameActivated, double timeToProcessInMs, IAdditionalLogInfo additionalLogInfo)
		{
			try
			{
				var customerPortalLogger = GetCustomerPortalLogger(customerAlias);
				if (customerPortalLogger == null) return;
				
				// Parse the ngDpMessageUuid to a guid, sets to empty guid, if string is not valid guid.
				if (string.IsNullOrWhiteSpace(ngDpMessageUuid) || !Guid.TryParse(ngDpMessageUuid, out var ngDpMessageUuidGuid))
				{
					ngDpMessageUuidGuid = Guid.Empty;
				}

				// ReceivedDate and HandledDate share one UtcNow value, so both report the same
				// instant.
				var customer = GetCustomerByAlias(customerAlias);
				var now = DateTime.UtcNow;
				var logEntry = new CustomerPortalLogEntry
				{
					CustomerAlias = customerAlias,
					CustomerId = customer.Id,
					Error = null,
					MailType = MailType.Inbound,
					From = email.From,
					OriginalFrom = email.From,
					Subject = email.Subject.HideLast4ValuesInCpr(null),
					NgDpMessageUuids = new List<Guid> { ngDpMessageUuidGuid },
					MailSizeInMb = (double)email.Size / (1024.0 * 1024.0),
					EmailDate = date,
					ReceivedDate = now,
					HandledDate = now,
					MailFlowDetails = "NgDp Message received.",
					InboundCountNgDp = 1,
					TimeToProcessInMilliseconds = timeToProcessInMs,
					To = new List<string> { toadd },
					CorrelationId = ngDpMessageUuid,
					ForwardRuleNameActivated = forwardRuleNameActivated,
					AverageSmtpBytesForMailTypeInMb = additionalLogInfo?.GetLogData(),
				};
				if (this.GetSystemParameterAsBool(SystemParameterType.IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile, customerAlias))
				{
					LocalSerilogLogger.Information(customerAlias, "CustomerPortalLogEntry: " + Environment.NewLine + JsonConvert.SerializeObject(logEntry, Formatting.Indented));
				}
				if (logEntry.Error == null)
				{
					customerPortalLogger.Information("{@LogEntry}", logEntry);
				}
				else
				{
					customerPortalLogger.Error("{@LogEntry}", logEntry);
				}
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, customerAlias, "Failed to log NgDP inbound message to the customer Portal");
			}
		}

		/// <summary>
		/// Mitdk counterpart of the NgDp inbound method, filling MitdkMessageUuids and
		/// InboundCountMitdk instead.
		/// </summary>
		public void LogToCustomerPortalForMitdkInbound(string customerAlias, Email email, string mitdkMessageUuid, DateTime date, string toadd, string forwardRuleNameActivated, double timeToProcessInMs, IAdditionalLogInfo additionalLogInfo)
		{
			try
			{
				var customerPortalLogger = GetCustomerPortalLogger(customerAlias);
				if (customerPortalLogger == null) return;

				// Parse the mitdkMessageUuid to a guid, sets to empty guid, if string is not valid guid.
				if (string.IsNullOrWhiteSpace(mitdkMessageUuid) || !Guid.TryParse(mitdkMessageUuid, out var mitdkMessageUuidGuid))
				{
					mitdkMessageUuidGuid = Guid.Empty;
				}

				// One UtcNow value is used for both ReceivedDate and HandledDate.
				var customer = GetCustomerByAlias(customerAlias);
				var now = DateTime.UtcNow;
				var logEntry = new CustomerPortalLogEntry
				{
					CustomerAlias = customerAlias,
					CustomerId = customer.Id,
					Error = null,
					MailType = MailType.Inbound,
					From = email.From,
					OriginalFrom = email.From,
					Subject = email.Subject.HideLast4ValuesInCpr(null),
					MitdkMessageUuids = new List<Guid> { mitdkMessageUuidGuid },
					MailSizeInMb = (double)email.Size / (1024.0 * 1024.0),
					EmailDate = date,
					ReceivedDate = now,
					HandledDate = now,
					MailFlowDetails = "mit.dk Message received.",
					InboundCountMitdk = 1,
					TimeToProcessInMilliseconds = timeToProcessInMs,
					To = new List<string> { toadd },
					CorrelationId = mitdkMessageUuid,
					ForwardRuleNameActivated = forwardRuleNameActivated,
					AverageSmtpBytesForMailTypeInMb = additionalLogInfo?.GetLogData()
				};
				if (this.GetSystemParameterAsBool(SystemParameterType.IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile, customerAlias))
				{
					LocalSerilogLogger.Information(customerAlias, "CustomerPortalLogEntry: " + Environment.NewLine + JsonConvert.SerializeObject(logEntry, Formatting.Indented));
				}
				if (logEntry.Error == null)
				{
					customerPortalLogger.Information("{@LogEntry}", logEntry);
				}
				else
				{
					customerPortalLogger.Error("{@LogEntry}", logEntry);
				}
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, customerAlias, "Failed to log Mitdk inbound message to the customer Portal");
			}
		}

		/// <summary>
		/// True only when "default" is initialized and its RedundancyPrimaryIxnebexUrl parameter is
		/// non-blank. Checking ContainsKey first keeps GetSystemParameter from throwing, and every
		/// Log* call pushes this result as a property.
		/// </summary>
		public bool IsFallbackRedundencyIxnebex()
		{
			return cache.ContainsKey("default") && !string.IsNullOrWhiteSpace(this.GetSystemParameter(SystemParameterType.RedundancyPrimaryIxnebexUrl, "default"));
		}

		/// <summary>
		/// Matches only AssumeTlsTrue items whose value equals the address's domain, ignoring case;
		/// a null or unknown alias gives false.
		/// </summary>
		public bool IsAssumeTlsTrue(string mailaddress, string customerAlias)
		{
			if (customerAlias != null && cache.ContainsKey(customerAlias))
			{
				var domain = mailaddress.GetMailDomain();

				return cache[customerAlias].GetCustomMailFlowItems().Any(i => i.MailFlowType == CustomMailFlowType.AssumeTlsTrue && i.MailAddressOrDomain.Equals(domain, StringComparison.InvariantCultureIgnoreCase));
			}
			return false;
		}

		public bool IsForcedTls(string mailaddress, string customerAlias)
		{
			if (customerAlias != null && cache.ContainsKey(customerAlias))
			{
				if (this.IsInternalDomain(mailaddress, customerAlias))
				{
					return false;
				}

				var domain = mailaddress.GetMailDomain();
				
				return cache[customerAlias].GetCustomMailFlowItems().Any(i => i.MailFlowType == CustomMailFlowType.ForcedTls
																			  && (i.MailAddressOrDomain.Equals(domain, StringComparison.InvariantCultureIgnoreCase)
																			      || i.MailAddressOrDomain.Equals(mailaddress, StringComparison.InvariantCultureIgnoreCase)));
			}
			return false;
		}

		/// <summary>
		/// Exact case-insensitive equality between the extracted domain and a configured internal
		/// domain; a null or unknown alias gives false instead of throwing.
		/// </summary>
		public bool IsInternalDomain(string mailaddress, string customerAlias)
		{
			if (customerAlias != null && cache.ContainsKey(customerAlias))
			{
				var domain = mailaddress.GetMailDomain();
				
				return cache[customerAlias].GetInternalDomains().Any(i => i.Equals(domain, StringComparison.InvariantCultureIgnoreCase));
			}
			return false;
		}

		/// <summary>
		/// Returns a new empty list for a null or unknown alias, so callers can enumerate without a
		/// null check.
		/// </summary>
		public List<string> GetInternalDomains(string customerAlias)
		{
			if (customerAlias != null && cache.ContainsKey(customerAlias))
			{
				return cache[customerAlias].GetInternalDomains();
			}
			return new List<string>();
		}

		/// <summary>
		/// The helpers below return null instead of throwing for a null or unknown alias, so log
		/// enrichment works even before Initialize has run.
		/// </summary>
		private string GetCustomerAgreementNumber(string customerAlias)
		{
			return customerAlias != null && cache.ContainsKey(customerAlias) ? cache[customerAlias].Customer?.AgreementNumber : null;
		}

		public string GetCustomerId(string customerAlias)
		{
			return customerAlias != null && cache.ContainsKey(customerAlias) ? cache[customerAlias].Customer?.Id : null;
		}

		public string GetCustomerNetworkInterfaceIpAddress(string customerAlias)
		{
			return customerAlias != null && cache.ContainsKey(customerAlias) ? cache[customerAlias].Customer?.NetworkInterfaceIpAddress : null;
		}

		private string GetCustomerContactEmail(string customerAlias)
		{
			return customerAlias != null && cache.ContainsKey(customerAlias) ? cache[customerAlias].Customer?.ContactEmail : null;
		}

		private string GetCustomerContactName(string customerAlias)
		{
			return customerAlias != null && cache.ContainsKey(customerAlias) ? cache[customerAlias].Customer?.ContactName : null;
		}


		/// <summary>
		/// Runs under the lock and returns null for a null or unknown alias.
		/// </summary>
		public DebugActivationTimes GetDebugLogState(string customerAlias)
		{
			lock (this)
			{
				if (customerAlias != null && cache.ContainsKey(customerAlias))
				{
					return cache[customerAlias].GetDebugLogState();
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the cached portal logger for the customer or builds one. It returns null when
		/// the customer is missing, the Id is not a Guid, or the key or URL is blank; exceptions
		/// are logged locally and also give null.
		/// </summary>
		private ILogger GetCustomerPortalLogger(string customerAlias)
		{
			try
			{
				string apiUrl;
				string apiKey;
				Customer customer;
				lock (this)
				{
					apiKey = GetSystemParameter(SystemParameterType.IxnebexPortalApiKey, customerAlias);
					apiUrl = GetSystemParameter(SystemParameterType.IxnebexPortalLoggerUrl, customerAlias);
					customer = GetCustomerByAlias(customerAlias);

					// Dispose logger if Parameters has changed
					if (customer != null && customerPortalLoggers.ContainsKey(customer.Id) && ((currentPortalApiKey.ContainsKey(customer.Id) && currentPortalApiKey[customer.Id] != apiKey) || (currentPortalCustomerUrl.ContainsKey(customer.Id) && currentPortalCustomerUrl[customer.Id] != apiUrl)))
					{
						// The stored key or URL differs from the current parameter, so all three
						// entries for this Id are removed and the old logger is disposed, which
						// disposes its sinks. GetOrAdd below then builds a logger with the new
						// settings.
						currentPortalApiKey.TryRemove(customer.Id, out _);
						currentPortalCustomerUrl.TryRemove(customer.Id, out _);
						if (customerPortalLoggers.TryRemove(customer.Id, out var logger))
						{
							(logger as Serilog.Core.Logger)?.Dispose();
						}
					}

					// A logger is built only for a Guid customer Id with both a portal key and a
					// URL set; anything else returns null, and the portal methods skip sending.
					if (customer != null && !string.IsNullOrWhiteSpace(customer.Id) && Guid.TryParse(customer.Id, out _) && !string.IsNullOrWhiteSpace(apiKey) && !string.IsNullOrWhiteSpace(apiUrl))
					{
						// The factory runs only when no logger exists for this Id. It records the
						// key and URL it used so that the change check above has values to compare
						// on later calls.
						var logger = customerPortalLoggers.GetOrAdd(customer.Id, id =>
						{
							var l = new LoggerConfiguration()
								.Enrich.WithProperty("Version", LogHelper.Version)
								// Use property pushed / popped over calls on the log context to have these added to all log entries
								.Enrich.FromLogContext();
							
							// The durable HTTP sink buffers events in files under the user's local
							// application data, in a folder named by alias, before posting them in
							// batches. The HTTP client carries the API key and customer Id.
							l.WriteTo.DurableHttpUsingFileSizeRolledBuffers(
								apiUrl,
								// The parent folder where all the buffer and failure files will be written. Under here a subfolder is created per customer
								// C:\Users\[IXNEBEXService user]\AppData\Local\Calvevel\SerilogBuffer\CustomerPortal\[customerAlias]\PortalBuffer-[timstamp]...
								Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"Calvevel\\SerilogBuffer\\CustomerPortal\\{customerAlias}\\PortalBuffer"),
								bufferFileSizeLimitBytes: 10 * 1024 * 1024, // Break if file is above 10 MB
								bufferFileShared: true,
								retainedBufferFileCountLimit: 31, // Keep 1 month of buffer files only
								logEventsInBatchLimit: 1000, // Max number of log events sent in one batch
								httpClient: new CustomHttpClient(apiKey, customer.Id),
								textFormatter: new Serilog.Formatting.Json.JsonFormatter());

							currentPortalApiKey.TryAdd(customer.Id, apiKey);
							currentPortalCustomerUrl.TryAdd(customer.Id, apiUrl);

							return l.CreateLogger();
						});

						return logger;
					}
					return null;
				}
			}
			catch (Exception ex)
			{
				LocalSerilogLogger.Error(ex, customerAlias, "Failed to configure CustomerPortalLogger");
			}
			return null;
		}

		/// <summary>
		/// Removes and disposes every portal logger under the lock; the next portal log call for a
		/// customer builds a fresh logger through GetCustomerPortalLogger.
		/// </summary>
		public void FlushCustomPortalLoggers()
		{
			lock (this)
			{
				foreach (var key in customerPortalLoggers.Keys.ToList())
				{
					if (customerPortalLoggers.TryRemove(key, out var customerPortalLogger))
					{
						(customerPortalLogger as Serilog.Core.Logger)?.Dispose();
					}
				}
			}
		}
	}
}

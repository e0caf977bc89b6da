/*
 * Serves per-customer REST delivery configuration by reading system parameters through
 * IDataAccessCache, and keeps some values in static dictionaries that Initialize fills for every
 * customer alias. Credentials are keyed by customer name, while thumbprints and doc-to-mail
 * settings are keyed by alias. A separate map turns customer names into aliases, so the static
 * helpers used to resolve logins work without an instance once Initialize has run. Instance
 * members lock on the object and the static maps lock on lockObj, and Initialize takes both in
 * that order. The eboksIdentities sets use their own dictionary as the lock. Most other members
 * pass straight through to IDataAccessCache, with a null alias treated as "default".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using SyraVan.Certificates;
using BraraTor;

namespace IXNEBEXRestCaching
{
	[Service(typeof (IRestCache), Lifestyle = LifestyleType.Singleton)]
	public class RestCache : IRestCache
	{
		/// <summary>
		/// Guards the static dictionaries and defaultCustomerName. Static methods have no instance
		/// to lock, so each public static method takes this lock.
		/// </summary>
		private static object lockObj = new object();

		private static Dictionary<string, string> ixnebexServiceRestApiClientCertificateTumbPrints =
			new Dictionary<string, string>();

		/// <summary>
		/// The credential maps are keyed by customer name rather than alias, because the static
		/// username lookups below resolve a login to a customer name.
		/// </summary>
		private static Dictionary<string, string> customerPasswords = new Dictionary<string, string>();
		private static Dictionary<string, string> customerUsernames = new Dictionary<string, string>();
		private static Dictionary<string, string> customerNameToAliasMapping = new Dictionary<string, string>();

		/// <summary>
		/// Holds one identity set per alias. Reads and writes lock on this dictionary itself, not
		/// on lockObj.
		/// </summary>
		private static Dictionary<string, Dictionary<string, bool>> eboksIdentities =
			new Dictionary<string, Dictionary<string, bool>>();

		private static Dictionary<string, DocToMailSettings> docTomailSettings =
			new Dictionary<string, DocToMailSettings>();

		private static Dictionary<string, string> customerAdminPasswords = new Dictionary<string, string>();
		private static Dictionary<string, string> customerAdminUsernames = new Dictionary<string, string>();

		private readonly IDataAccessCache dataAccessCache;
		private readonly ICertificateService certificateService;
		private static string defaultCustomerName;

		/// <summary>
		/// LastUpdate records when a set was last stored. LastUpdateInitiated records when
		/// TimeToUpdateEboksIdentities last granted a refresh. MinValue means never.
		/// </summary>
		private DateTime eboksIdentitiesLastUpdate = DateTime.MinValue;
		private DateTime eboksIdentitiesLastUpdateInitiated = DateTime.MinValue;

		public RestCache(IDataAccessCache dataAccessCache,
			ICertificateService certificateService)
		{
			this.dataAccessCache = dataAccessCache;
			this.certificateService = certificateService;
		}

		public void Initialize()
		{
			// Holding the instance lock while the static maps are rebuilt means DocToMailSettings,
			// which locks only the instance, cannot read a half-built settings map. Any code
			// needing both locks must take them in this same order.
			lock (this)
			{
				lock (lockObj)
				{
					foreach (var customerAlias in dataAccessCache.GetAllCustomerAliases())
					{
						var customer = dataAccessCache.GetCustomerByAlias(customerAlias);
						// Only the customer whose alias is exactly "default" sets the name
						// returned by DefaultCustomerName.
						if (customer.Alias == "default") defaultCustomerName = customer.Name;
						// When two aliases share a customer name, the first alias enumerated keeps
						// the mapping, and later runs of Initialize never change an existing
						// entry.
						if (!customerNameToAliasMapping.ContainsKey(customer.Name))
						{
							customerNameToAliasMapping.Add(customer.Name, customer.Alias);
						}

						var pwd = dataAccessCache.GetSystemParameter(SystemParameterType.AddInRestApiPassword,
							customerAlias);
						var users = dataAccessCache.GetSystemParameter(SystemParameterType.AddInRestApiUsername,
							customerAlias);
						var adminPasswd =
							dataAccessCache.GetSystemParameter(SystemParameterType.AddInRestApiAdminPassword, customerAlias);
						var adminUsers =
							dataAccessCache.GetSystemParameter(SystemParameterType.AddInRestApiAdminUsername, customerAlias);

						// Credentials are overwritten on every pass. A later alias with the same
						// customer name therefore replaces earlier credentials, even though the
						// name still maps to the first alias.
						customerPasswords[customer.Name] = pwd;
						customerUsernames[customer.Name] = users;
						customerAdminPasswords[customer.Name] = adminPasswd;
						customerAdminUsernames[customer.Name] = adminUsers;

						ixnebexServiceRestApiClientCertificateTumbPrints[customerAlias] =
							dataAccessCache.GetSystemParameter(SystemParameterType.IxnebexServiceRestApiClientCertificateThumbPrint, customerAlias);
						// UseAsEboksInterface is true only when the EboksInterface parameter
						// equals the fixed interface name ignoring case. The other fields copy
						// their parameters as stored.
						docTomailSettings[customerAlias] = new DocToMailSettings
						{
							UseAsEboksInterface =
								"KMD".Equals(
									dataAccessCache.GetSystemParameter(SystemParameterType.EboksInterface, customerAlias),
									StringComparison.InvariantCultureIgnoreCase),
							Certificate = dataAccessCache.GetSystemParameter(SystemParameterType.KmdCertificate,
								customerAlias),
							Url = dataAccessCache.GetSystemParameter(SystemParameterType.KmdUrl,
								customerAlias),
							UserName =
								dataAccessCache.GetSystemParameter(SystemParameterType.KmdUserName,
									customerAlias),
							Sender = dataAccessCache.GetSystemParameter(SystemParameterType.KmdSender, customerAlias),
							DocumentType = dataAccessCache.GetSystemParameter(SystemParameterType.KmdDocumentType, customerAlias)
						};
					}
				}
			}
		}

		public IDataAccessCache DataAccessCache => dataAccessCache;

		public static DateTime InvalidEboksClientCertUsedTimeStamp { get; set; }

		public string GetCustomerName(string customerAlias)
		{
			lock (this)
			{
				// Returns null when no customer has this alias, which RestApiWithSslAndSecured
				// treats as not secured.
				return dataAccessCache.GetCustomerByAlias(customerAlias)?.Name;
			}
		}

		public virtual string GetCustomerAlias(string customerName)
		{
			return GetCustomerAliasFromName(customerName);
		}

		public string GetCustomerAliasFromNgDPRecipientID(string recipientId)
		{
			// Scans aliases in GetAllCustomerAliases order and returns the first one whose NgDp
			// organisations include a Cvr equal to recipientId, ignoring case. Both a blank id and
			// an unmatched id throw.
			if (string.IsNullOrWhiteSpace(recipientId))
				throw new Exception("Unable to determine CustomerAlias because of missing recipientID");
			foreach (var customerAlias in DataAccessCache.GetAllCustomerAliases())
			{
				var ngDpOrganisations =
					DataAccessCache.GetNgDpOrganisations(customerAlias);

				if (ngDpOrganisations != null &&
				    ngDpOrganisations.Any(o => o.Cvr.Equals(recipientId, StringComparison.InvariantCultureIgnoreCase)))
				{
					return customerAlias;
				}
			}
			throw new Exception("Unable to determine CustomerAlias because of unknown recipientID in message: " + recipientId);
		}

		public string GetCustomerAliasFromMitdkRecipientID(string recipientId)
		{
			if (string.IsNullOrWhiteSpace(recipientId))
				throw new Exception("Unable to determine CustomerAlias because of missing mit.dk recipientID");

			// Uses the same first-match scan as the NgDp lookup, against the Mitdk organisation
			// lists.
			foreach (var customerAlias in DataAccessCache.GetAllCustomerAliases())
			{
				var mitdkOrganisations = DataAccessCache.GetMitdkOrganisations(customerAlias);

				if (mitdkOrganisations != null &&
				    mitdkOrganisations.Any(o => o.Cvr.Equals(recipientId, StringComparison.InvariantCultureIgnoreCase)))
				{
					return customerAlias;
				}
			}

			throw new Exception("Unable to determine CustomerAlias because of unknown mit.dk recipientID in message: " +
			                    recipientId);
		}

		public NgDpOrganisation GetNgDpOrganisation(string recipientId, string customerAlias)
		{
			return DataAccessCache.GetNgDpOrganisation(recipientId, customerAlias);
		}

		public List<NgDpOrganisation> GetNgDpOrganisations(string customerAlias)
		{
			return DataAccessCache.GetNgDpOrganisations(customerAlias);
		}

		public void AddNgDpReciept(MeMoReceived received,string customerAlias)
		{
			DataAccessCache.AddNgDpReceipt(received, customerAlias);
		}

		public MitdkOrganisation GetMitdkOrganisation(string recipientId, string customerAlias)
		{
			return DataAccessCache.GetMitdkOrganisation(recipientId, customerAlias);
		}

		public List<MitdkOrganisation> GetMitdkOrganisations(string customerAlias)
		{
			return DataAccessCache.GetMitdkOrganisations(customerAlias);
		}

		public void AddMitdkReciept(MeMoReceived received, string customerAlias)
		{
			DataAccessCache.AddMitdkReceipt(received, customerAlias);
		}


		/// <summary>
		/// Resolves in two steps: first find the stored key spelled like the input ignoring case,
		/// then read its alias. For example, "customer one" finds the key "Customer One" and
		/// returns that entry's alias. An unknown name, or a call made before Initialize, throws.
		/// </summary>
		public static string GetCustomerAliasFromName(string caseInsensitiveCustomerName)
		{
			lock (lockObj)
			{
				var customerName = GetCorrectCustomerNameCasing(caseInsensitiveCustomerName);
				if (customerName != null && customerNameToAliasMapping.ContainsKey(customerName))
				{
					return customerNameToAliasMapping[customerName];
				}
				throw new Exception("failed to map customerName to a customerAlias: " + caseInsensitiveCustomerName);
			}
		}

		public string AddInRestMailInfoAttachmentEncryptionPassword(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.AddInRestMailInfoAttachmentEncryptionPassword);
			}
		}

		public bool InternalDomainAddressesAreHandled(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.InternalDomainAddressesAreHandled);
			}
		}

		public string AddInRestMailInfoAttachmentFilename(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.AddInRestMailInfoAttachmentFilename);
			}
		}

		public string GetCustomerAliasFromWebAddInId(string customerwebaddinid)
		{
			lock (this)
			{
				// The blank check comes first, so Equals is never called on a null id. The first
				// alias whose WebAddInId parameter matches ignoring case wins.
				if (string.IsNullOrWhiteSpace(customerwebaddinid))
				{
					throw new Exception("CustomerWebAddInId is not specified!");
				}
				foreach (var customerAlias in dataAccessCache.GetAllCustomerAliases())
				{
					if (customerwebaddinid.Equals(
						dataAccessCache.GetSystemParameter(SystemParameterType.WebAddInId,
							customerAlias), StringComparison.InvariantCultureIgnoreCase))
					{
						return customerAlias;
					}
				}
				throw new Exception("Customer not located based on CustomerWebAddInId: " + customerwebaddinid);
			}
		}

		public  string GetCustomerId(string customerAlias)
		{
			return dataAccessCache.GetCustomerId(customerAlias);
		}

		public string CheckTlsSslVersionPattern(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.CheckTlsSslVersionPattern);
			}
		}

		public int CheckTlsMinConfidenceFactor(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsInt(customerAlias,
						SystemParameterType.CheckTlsMinConfidenceFactor);
			}
		}

		public string TlsLookupCustomerCode(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.TlsLookupAccessId);
			}
		}

		public string TlsLookupCustomerPassword(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.TlsLookupAccessPwd);
			}
		}

		public int TlsCacheItemTrueExpiryInDays(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsInt(customerAlias,
						SystemParameterType.TlsCacheItemTrueExpiryInDays);
			}
		}

		public int TlsCacheItemFalseExpiryInDays(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsInt(customerAlias,
						SystemParameterType.TlsCacheItemFalseExpiryInDays);
			}
		}


		public string SendAsMailBoxAddress(string customerAlias)
		{
			lock (this)
			{
				// SingleOrDefault returns null when no mailbox is flagged SendAsMailBox and throws
				// InvalidOperationException when more than one is, so each customer may flag at
				// most one.
				return MailBoxes(customerAlias).SingleOrDefault(m => m.SendAsMailBox)?.MailAddress;
			}
		}

		public bool AddInAlwaysCheckAddressForTlsDeliveryIfEnabled(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.AddInAlwaysCheckAddressForTlsDeliveryIfEnabled);
			}
		}

		public bool AllowTunnelmailToTunnelAddress(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.AllowTunnelmailToTunnelAddress);
			}
		}

		public bool DisableSmimeForRidCertificates(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.DisableSmimeForRidCertificates);
			}
		}

		public bool DisableSmimeForPidCertificates(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.DisableSmimeForPidCertificates);
			}
		}

		public bool DisableSmimeForOces3EmployeeCertificates(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.DisableSmimeForOces3EmployeeCertificates);
			}
		}

		public virtual RestDeliveryConfig GetConfig(string deliveryId, string customerAlias)
		{
			return new RestDeliveryConfig
			{
				DeliveryId = deliveryId,
				EboksDeliveryConfig = new RestEboksDeliveryConfig
				{
					Name = "Besvarbart",
					SecureMailBoxMailAddress = "sikkerpost@dev1.securegateway.example",
					Cpr = true,
					Cvr = true,
					Lookup = true,
					Order = 0,
					SysId = "SYS_ID_PLACEHOLDER",
					Type = "174025"
				},
				PhysicalMailDelivery = RestPhysicalMailDeliveryType.DeliverAsMailForFurtherProcessing,
				SecureMailBoxForMailDelivery = "sikkerpost@dev1.securegateway.example"
			};
		}


		public List<string> InternalDomains(string customerAlias)
		{
			lock (this)
			{
				return dataAccessCache.GetInternalDomains(customerAlias);
			}
		}

		public bool IsForcedTls(string mailaddress, string customerAlias)
		{
			lock (this)
			{
				return dataAccessCache.IsForcedTls(mailaddress, customerAlias);
			}
		}

		public DocToMailSettings DocToMailSettings(string customerAlias)
		{
			lock (this)
			{
				// A null alias falls back to "default". An alias that Initialize did not load
				// throws KeyNotFoundException from the indexer.
				return docTomailSettings[customerAlias ?? "default"];
			}
		}


		public bool IsEboks(string mailAddress, string customerAlias)
		{
			lock (this)
			{
				// Matches by suffix after trimming and lower-casing both sides, so an address that
				// ends in the configured domain written in upper case with trailing spaces still
				// matches. A blank domain parameter or a blank address gives false.
				var eboksPostfix = GetSystemParamAsString(customerAlias,
					SystemParameterType.DigitalPostLinkDomain);
				if (string.IsNullOrWhiteSpace(eboksPostfix) || string.IsNullOrWhiteSpace(mailAddress))
				{
					return false;
				}
				return mailAddress.Trim().ToLower().EndsWith(eboksPostfix.Trim().ToLower());
			}
		}

		public List<TunnelMailBox> TunnelMailBoxes
		{
			get
			{
				lock (this)
				{
					// Tunnel mailboxes are always read from the "default" customer, which is why
					// this property takes no alias.
					return (dataAccessCache.GetTunnelMailBoxs("default")).ToList();
				}
			}
		}

		public List<MailBox> MailBoxes(string customerAlias)
		{
			lock (this)
			{
				return (dataAccessCache.GetAllCustomerMailboxes(customerAlias ?? "default")).ToList();
			}
		}

		public List<MailBox> GetSecureMailBoxes(string customerAlias)
		{
			lock (this)
			{
				return (dataAccessCache.GetSecureMailBoxes(true, customerAlias ?? "default")).ToList();
			}
		}

		public List<string> LdapServers(string customerAlias)
		{
			lock (this)
			{
				// Splits on ';' and drops empty or whitespace-only entries without trimming the
				// others. For example, "a; ;b" gives ["a", "b"], while "a; b" keeps " b" with its
				// leading space.
				return
					GetSystemParamAsString(customerAlias, SystemParameterType.LdapServers)
						.Split(';')
						.Where(s => s != null && !string.IsNullOrEmpty(s.Trim()))
						.ToList();
			}
		}

		public string EboksUrl(string customerAlias)
		{
			lock (this)
			{
				return GetSystemParamAsString(customerAlias, SystemParameterType.EboksRestUrl);
			}
		}

		public string EboksInterface(string customerName)
		{
			lock (this)
			{
				return GetSystemParamAsString(customerName, SystemParameterType.EboksInterface);
			}
		}

		public string EboksSignatureUrl(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.EboksRestSignatureUrl);
			}
		}

		public string EboksSignatureClientCertificateThumbprint(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsString(customerAlias,
						SystemParameterType.EboksRestSignatureClientCertificateThumbprint);
			}
		}

		public bool EboksSignatureSaveXmlForDebugging(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias, SystemParameterType.EboksRestSignatureSaveXmlForDebugging);
			}
		}

		public bool EboksRestSignatureDisableFlowMails(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.EboksRestSignatureDisableFlowMails);
			}
		}

		public bool TlsTreatAsSecureDelivery(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.TlsTreatAsSecureDelivery);
			}
		}

		public bool OmeForUnsecureMails(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.OmeForUnsecureMails);
			}
		}

		public ICertificateService CertificateService
		{
			get
			{
				lock (this)
				{
					return certificateService;
				}
			}
		}

		public bool UnableToCheckCertMeansNotRevoked(string customerAlias)
		{
			lock (this)
			{
				return
					GetSystemParamAsBool(customerAlias,
						SystemParameterType.UnableToCheckCertMeansNotRevoked);
			}
		}

		public bool RestApiWithSslAndSecured(string customerAlias)
		{
			// Returns false at the first failed check. The alias must name an existing customer,
			// the AddInRestApiUrl read now must start with "https" ignoring case, and both the
			// username and the password cached by Initialize for that customer name must be
			// non-blank.
			var customerName = GetCustomerName(customerAlias);

			if (string.IsNullOrWhiteSpace(customerName))
			{
				return false;
			}

			var url = dataAccessCache.GetSystemParameter(SystemParameterType.AddInRestApiUrl,
				customerAlias);

			if (!url.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}

			// The credentials come from the snapshot taken by Initialize, while the URL above is
			// read fresh on every call.
			if (!customerPasswords.ContainsKey(customerName) ||
			    string.IsNullOrWhiteSpace(customerPasswords[customerName]) ||
			    !customerUsernames.ContainsKey(customerName) || string.IsNullOrWhiteSpace(customerUsernames[customerName]))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null for an unknown name. The lookup is exact, so the name must have the casing
		/// stored by Initialize.
		/// </summary>
		public static string CustomerPassword(string customerName)
		{
			lock (lockObj)
			{
				if (customerPasswords.ContainsKey(customerName))
				{
					return customerPasswords[customerName];
				}
				return null;
			}
		}

		public static string CustomerAdminPassword(string customerName)
		{
			lock (lockObj)
			{
				if (customerAdminPasswords.ContainsKey(customerName))
				{
					return customerAdminPasswords[customerName];
				}
				return null;
			}
		}

		public static string DefaultCustomerName()
		{
			lock (lockObj)
			{
				return defaultCustomerName;
			}
		}

		public void UpdateEboksIdentities(Dictionary<string, bool> newEboksIdentities, string customerAlias)
		{
			lock (eboksIdentities)
			{
				// Stores the caller's dictionary itself, so later changes to it show through
				// GetEboksIdentities. The single timestamp covers every alias, so an update for
				// any alias counts as the update for all of them.
				eboksIdentities[customerAlias] = newEboksIdentities;
				eboksIdentitiesLastUpdate = Time.Now();
			}
		}

		public Dictionary<string, bool> GetEboksIdentities(string customerAlias)
		{
			lock (eboksIdentities)
			{
				return eboksIdentities.ContainsKey(customerAlias) ? eboksIdentities[customerAlias] : null;
			}
		}

		/// <summary>
		/// Gives false while no set is stored and false if a set was stored today. Otherwise it
		/// gives true only when no refresh was granted today, and records now as the grant.
		/// Example: with both the last update and the last grant dated yesterday, the first call
		/// returns true and stamps today, and a second call the same day returns false even if the
		/// refresh has not finished.
		/// </summary>
		public bool TimeToUpdateEboksIdentities()
		{
			lock (eboksIdentities)
			{
				if (!eboksIdentities.Any())
				{
					return false;
				}
				if (eboksIdentitiesLastUpdate.Date < Time.Now().Date)
				{
					if (eboksIdentitiesLastUpdateInitiated.Date < Time.Now().Date)
					{
						eboksIdentitiesLastUpdateInitiated = Time.Now();
						return true;
					}
				}
				return false;
			}
		}


		public static string GetCustomerNameFromUsername(string username)
		{
			lock (lockObj)
			{
				// Returns the first customer name whose configured username matches ignoring case,
				// skipping blank usernames. With no match, the input is returned unchanged.
				foreach (var item in customerUsernames)
				{
					if (!string.IsNullOrWhiteSpace(item.Value) &&
					    item.Value.Equals(username,
						    StringComparison.InvariantCultureIgnoreCase))
					{
						return item.Key;
					}
				}
				return username;
			}
		}

		public static string GetCustomerNameFromAdminUsername(string username)
		{
			lock (lockObj)
			{
				// Uses the same lookup as GetCustomerNameFromUsername, against the admin
				// usernames.
				foreach (var item in customerAdminUsernames)
				{
					if (!string.IsNullOrWhiteSpace(item.Value) &&
					    item.Value.Equals(username,
						    StringComparison.InvariantCultureIgnoreCase))
					{
						return item.Key;
					}
				}
				return username;
			}
		}

		public static string IxnebexServiceRestApiClientCertificateThumbprint(string customerAlias)
		{
			lock (lockObj)
			{
				// An unknown alias yields a freshly generated GUID string instead of null, and the
				// value differs on every call.
				if (!ixnebexServiceRestApiClientCertificateTumbPrints.ContainsKey(customerAlias))
				{
					var uniqueFailedId = Guid.NewGuid();
					return uniqueFailedId.ToString();
				}
				return ixnebexServiceRestApiClientCertificateTumbPrints[customerAlias];
			}
		}

		public int GetSystemParamAsInt(string customerAlias, SystemParameterType type)
		{
			// int.Parse throws ArgumentNullException for a null value and FormatException for
			// non-numeric text. The null alias is mapped to "default" before the string lookup.
			return int.Parse(GetSystemParamAsString(customerAlias ?? "default", type));
		}

		public bool GetSystemParamAsBool(string customerAlias, SystemParameterType type)
		{
			// bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace.
			// Any other value, such as "1", throws FormatException.
			return bool.Parse(GetSystemParamAsString(customerAlias ?? "default", type));
		}

		public string GetSystemParamAsString(string customerAlias, SystemParameterType type)
		{
			lock (this)
			{
				return dataAccessCache.GetSystemParameter(type, customerAlias ?? "default");
			}
		}

		private static string GetCorrectCustomerNameCasing(string caseInsensitiveCustomerName)
		{
			// Scans the mapping keys one by one and returns the stored spelling, or null when none
			// matches. It takes no lock itself and is called only from inside the lockObj lock in
			// GetCustomerAliasFromName.
			return customerNameToAliasMapping.Keys.FirstOrDefault(
				v => v.Equals(caseInsensitiveCustomerName,
					StringComparison.InvariantCultureIgnoreCase));
		}

	}
}

/*
 * Declares the per-customer configuration lookup used by REST delivery code. Nearly every member
 * takes a customer alias and returns a setting, mailbox list, organisation or credential-related
 * value. A few members translate between customer names, aliases, add-in ids and recipient ids. In
 * RestCache, the implementation in this document, Initialize must run before the name-to-alias
 * mapping or the doc-to-mail settings can be read.
 */
using System.Collections.Generic;
using DorneNia.Types;
using SyraVan.Certificates;
using BraraTor;

namespace IXNEBEXRestCaching
{
	public interface IRestCache
	{
		/// <summary>
		/// RestCache fills its cached maps from every customer alias here, and GetCustomerAlias and
		/// DocToMailSettings depend on this having run first.
		/// </summary>
		void Initialize();
		IDataAccessCache DataAccessCache { get; }
		/// <summary>
		/// RestCache parses the stored string with int.Parse or bool.Parse, so a null or malformed
		/// value throws instead of yielding a default. A null alias is read as "default".
		/// </summary>
		int GetSystemParamAsInt(string customerAlias, DorneNia.EnumTypes.SystemParameterType type);
		bool GetSystemParamAsBool(string customerAlias, DorneNia.EnumTypes.SystemParameterType type);
		string GetSystemParamAsString(string customerAlias, DorneNia.EnumTypes.SystemParameterType type);
		/// <summary>
		/// Replaces the whole identity set for one alias. TimeToUpdateEboksIdentities compares
		/// against the time of the last such call.
		/// </summary>
		void UpdateEboksIdentities(Dictionary<string, bool> toDictionary, string customerAlias);
		Dictionary<string, bool> GetEboksIdentities(string customerAlias);
		/// <summary>
		/// In RestCache this answers true at most once per calendar day and records the grant when
		/// it does, so a caller receiving true is expected to perform the refresh.
		/// </summary>
		bool TimeToUpdateEboksIdentities();
		DocToMailSettings DocToMailSettings(string customerAlias);
		bool IsEboks(string mailAddress, string customerAlias);
		List<TunnelMailBox> TunnelMailBoxes { get; }
		List<MailBox> MailBoxes(string customerAlias);
		List<MailBox> GetSecureMailBoxes(string customerAlias);
		List<string> LdapServers(string customerAlias);
		ICertificateService CertificateService { get; }
		string EboksUrl(string customerAlias);
		string EboksInterface(string customerAlias);
		string EboksSignatureUrl(string customerAlias);
		string EboksSignatureClientCertificateThumbprint(string customerAlias);
		bool EboksSignatureSaveXmlForDebugging(string customerAlias);
		List<string> InternalDomains(string customerAlias);
		bool IsForcedTls(string mailaddress, string customerAlias);
		bool EboksRestSignatureDisableFlowMails(string customerAlias);
		bool TlsTreatAsSecureDelivery(string customerAlias);
		string SendAsMailBoxAddress(string customerAlias);
		bool AddInAlwaysCheckAddressForTlsDeliveryIfEnabled(string customerAlias);
		bool OmeForUnsecureMails(string customerAlias);
		bool UnableToCheckCertMeansNotRevoked(string customerAlias);
		bool RestApiWithSslAndSecured(string customerAlias);
		string TlsLookupCustomerCode(string customerAlias);
		string TlsLookupCustomerPassword(string customerAlias);
		string CheckTlsSslVersionPattern(string customerAlias);
		int CheckTlsMinConfidenceFactor(string customerAlias);
		int TlsCacheItemTrueExpiryInDays(string customerAlias);
		int TlsCacheItemFalseExpiryInDays(string customerAlias);
		bool AllowTunnelmailToTunnelAddress(string customerAlias);
		bool DisableSmimeForRidCertificates(string customerAlias);
		bool DisableSmimeForPidCertificates(string customerAlias);
		bool DisableSmimeForOces3EmployeeCertificates(string customerAlias);
		RestDeliveryConfig GetConfig(string deliveryId, string customerAlias);
		/// <summary>
		/// RestCache matches the name ignoring case and throws for an unknown name instead of
		/// returning null.
		/// </summary>
		string GetCustomerAlias(string customerName);
		string GetCustomerName(string customerAlias);
		string AddInRestMailInfoAttachmentEncryptionPassword(string customerAlias);
		bool InternalDomainAddressesAreHandled(string customerAlias);
		string AddInRestMailInfoAttachmentFilename(string customerAlias);
		string GetCustomerAliasFromWebAddInId(string customerwebaddinid);
		string GetCustomerId(string customerAlias);
		string GetCustomerAliasFromNgDPRecipientID(string recipientId);
		string GetCustomerAliasFromMitdkRecipientID(string recipientId);
		NgDpOrganisation GetNgDpOrganisation(string recipientId, string customerAlias);
		List<NgDpOrganisation> GetNgDpOrganisations(string customerAlias);
		void AddNgDpReciept(MeMoReceived received, string customerAlias);
		MitdkOrganisation GetMitdkOrganisation(string recipientId, string customerAlias);
		List<MitdkOrganisation> GetMitdkOrganisations(string customerAlias);
		void AddMitdkReciept(MeMoReceived received, string customerAlias);
	}
}

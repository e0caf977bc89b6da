/*
 * Lists the program's settings as an enum whose members map to fixed integers, and every member
 * carries a DefaultDescription attribute holding its default and its metadata. The attribute's
 * named properties give the default text in Description, the kind of value in DescriptionType
 * (Text, Integer, Boolean or SecureString), the allowed texts in ValidValues, a RegExFilter
 * pattern, and the IsGeneral and Hide flags. Most free-text entries share the pattern \n|\r. As a
 * regular expression it matches a single line feed or a single carriage return. Entries limited by
 * ValidValues carry no RegExFilter.
 */
using System;

namespace DorneNia.EnumTypes
{
    /// <summary>
    /// Each member's DefaultDescription holds its default as text in Description, even for Integer
    /// and Boolean entries. Where ValidValues is given, it lists the allowed texts separated by
    /// ';'.
    /// </summary>
    public enum SystemParameterType
    {
        /// <summary>
        /// Every member has an explicit number, and the numbers skip values (49, 57, 63, 97, 99 and
        /// others). Changing a number changes the integer the member maps to, and neither the
        /// member count nor the highest value tells how many settings exist. Members without
        /// IsGeneral leave that property at its default in the attribute.
        /// </summary>
        [DefaultDescription(IsGeneral = true, RegExFilter = "\n|\r")]
        RootPassword = 0,
        /// <summary>
        /// RootPassword above sets neither Description nor DescriptionType, so both stay at the
        /// attribute's own defaults. This entry gives an explicit one-word default text and is
        /// marked IsGeneral.
        /// </summary>
        [DefaultDescription(Description = "IXNEBEXAccessProvider", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexAccessRfc822NameOrThumbprint = 1,
        /// <summary>
        /// Semicolon-separated list with two folder names as default; the order of entries is kept
        /// as written.
        /// </summary>
        [DefaultDescription(Description = "Indbakke;Inbox", RegExFilter = "\n|\r")]
        InboxNames = 2,
        /// <summary>
        /// Three folder names, separated by ';', are listed in one default.
        /// </summary>
        [DefaultDescription(Description = "Sendt Post;Sent Items;Sendte elementer", RegExFilter = "\n|\r")]
        X_SendFolderNames = 3,
        /// <summary>
        /// Splitting this default on ';' gives three names: "Slettet post", "Deleted Items" and
        /// "Slettede elementer". The names contain spaces, so only ';' separates entries, as in
        /// X_SendFolderNames.
        /// </summary>
        [DefaultDescription(Description = "Slettet post;Deleted Items;Slettede elementer", RegExFilter = "\n|\r")]
        X_DeleteFolderNames = 4,
        /// <summary>
        /// The host and port are written together as "host:port" in a single string.
        /// </summary>
        [DefaultDescription(Description = "ldap.ca1.gov.dk:389", RegExFilter = "\n|\r")]
        LdapServers = 5,
        /// <summary>
        /// Members 6 to 10 and 15 share the TunnelMail prefix. This default is written as a dashed
        /// header name, while the next two start with ':'.
        /// </summary>
        [DefaultDescription(Description = "X-SEPO-Tunnel-Email", RegExFilter = "\n|\r")]
        TunnelMailSepoTag = 6,
        /// <summary>
        /// The leading colon is part of the stored text, so ":sender" is kept as seven characters,
        /// not as "sender".
        /// </summary>
        [DefaultDescription(Description = ":sender", RegExFilter = "\n|\r")]
        TunnelMailSenderTag = 7,
        [DefaultDescription(Description = ":recipient", RegExFilter = "\n|\r")]
        TunnelMailRecipientTag = 8,
        /// <summary>
        /// The default keeps the leading 'v' and is plain Text rather than Integer, so it is held
        /// as the string "v0.1", not as a number.
        /// </summary>
        [DefaultDescription(Description = "v0.1", RegExFilter = "\n|\r")]
        TunnelMailVersionTag = 9,
        /// <summary>
        /// The default is written in MIME type/subtype form, with a single '/' between the two
        /// parts.
        /// </summary>
        [DefaultDescription(Description = "application/x-sepo-tunnel-envelope", RegExFilter = "\n|\r")]
        TunnelMailContentType = 10,
        /// <summary>
        /// The default is a complete mail address with a local part and a domain, unlike
        /// FixInvalidFromContaining further down, which holds only the part up to '@'.
        /// </summary>
        [DefaultDescription(Description = "indgaaende@prod.e-boks.dk", RegExFilter = "\n|\r")]
        DigitalPostMailAddress = 11,
        [DefaultDescription(Description = "Digital Post", RegExFilter = "\n|\r")]
        DigitalPostName = 12,
        /// <summary>
        /// The default domain is written entirely in upper case.
        /// </summary>
        [DefaultDescription(Description = "DIGITAL-POST.DK", RegExFilter = "\n|\r")]
        DigitalPostLinkDomain = 13,
        /// <summary>
        /// Boolean settings store "true" or "false" as text and list exactly those two strings in
        /// ValidValues. They carry no RegExFilter.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        LogSecureMailsForDebug = 14,
        /// <summary>
        /// The default is enclosed by '#' at both ends, the same framing used by the subject link
        /// pattern of member 108.
        /// </summary>
        [DefaultDescription(Description = "#TUNNELMAIL#", RegExFilter = "\n|\r")]
        TunnelMailSubjectTag = 15,
        /// <summary>
        /// Members 16 and 17 form a name and value pair for one header field, and both default to
        /// empty text with the line-break filter.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        DigitalPostHeaderFieldName = 16,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        DigitalPostHeaderFieldValue = 17,
        /// <summary>
        /// An Integer setting with Description "1" has the default text "1", not a number; the
        /// value is read as an integer elsewhere.
        /// </summary>
        [DefaultDescription(Description = "1", DescriptionType = DescriptionType.Integer)]
        SmtpConnectRetryDelayInSec = 18,
        /// <summary>
        /// With the defaults, connecting pairs three tries with the 1-second delay of member 18,
        /// while sending (members 20 and 21) pairs three tries with 2 seconds.
        /// </summary>
        [DefaultDescription(Description = "3", DescriptionType = DescriptionType.Integer)]
        SmtpConnectTries = 19,
        [DefaultDescription(Description = "2", DescriptionType = DescriptionType.Integer)]
        SmtpSendRetryDelayInSec = 20,
        [DefaultDescription(Description = "3", DescriptionType = DescriptionType.Integer)]
        SmtpSendTries = 21,
        /// <summary>
        /// Unlike most Boolean entries here, this one defaults to "true".
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ImapFetchMailsAsBundle = 22,
        /// <summary>
        /// The default is "90", and the member name gives no unit. The attribute holds only the
        /// number as text.
        /// </summary>
        [DefaultDescription(Description = "90", DescriptionType = DescriptionType.Integer)]
        ImapReadTimeout = 23,
        /// <summary>
        /// This general setting's default is an https address pointing at a .txt resource. It works
        /// together with the folders, user and password in members 25, 26, 41, 42 and 29.
        /// </summary>
        [DefaultDescription(Description = "https://update.gateway-vendor.example/IXNEBEX64.txt", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexUpdateUrl = 24,
        /// <summary>
        /// The C# literal doubles the backslash, so the stored default is C:\IXNEBEX, ten
        /// characters with a single backslash.
        /// </summary>
        [DefaultDescription(Description = "C:\\IXNEBEX", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexUpdateDestinationFolder = 25,
        /// <summary>
        /// The download folder has its own default path, separate from the destination folder of
        /// member 25, and is written with the same single stored backslash.
        /// </summary>
        [DefaultDescription(Description = "C:\\IXNEBEXDownload", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexUpdateDownloadFolder = 26,
        /// <summary>
        /// SecureString marks a value type distinct from Text. The default here is empty.
        /// </summary>
        [DefaultDescription(Description = "", IsGeneral = true, DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        ElasticSearchConnection = 27,
        /// <summary>
        /// The default is a sentence rather than a version, and the value is expected to be
        /// overwritten at start-up.
        /// </summary>
        [DefaultDescription(Description = "Will be updated by the service when started", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexServiceVersion = 28,
        /// <summary>
        /// Marked SecureString with a non-empty bracketed default, unlike ElasticSearchConnection
        /// and IxnebexRestApiPassword, whose defaults are empty.
        /// </summary>
        [DefaultDescription(Description = "<ixnebex-update-password>", IsGeneral = true, DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        IxnebexUpdatePassword = 29,
        /// <summary>
        /// This URL, the user in 31 and the password in 32 are all general. Only the password is
        /// typed SecureString.
        /// </summary>
        [DefaultDescription(Description = "https://rest.gateway-vendor.example", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexRestApiUrl = 30,
        /// <summary>
        /// The user name is plain Text with an empty default, while its paired password in member
        /// 32 is SecureString.
        /// </summary>
        [DefaultDescription(Description = "", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexRestApiUser = 31,
        [DefaultDescription(Description = "", IsGeneral = true, DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        IxnebexRestApiPassword = 32,
        /// <summary>
        /// Boolean entries may also be general. This one combines ValidValues with IsGeneral = true
        /// and defaults to "true".
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, IsGeneral = true, ValidValues = "true;false")]
        TunnelMailUpdateViaRestApi = 33,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        OpaqueSigningForMailAndDomains = 34,
        [DefaultDescription(Description = "", IsGeneral = true, RegExFilter = "\n|\r")]
        AddInRestApiUrl = 35,
        /// <summary>
        /// The default text is identical to that of IxnebexServiceVersion (member 28).
        /// </summary>
        [DefaultDescription(Description = "Will be updated by the service when started", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexAutoUpdateServiceVersion = 36,
        /// <summary>
        /// The default is an https address whose path ends in a .svc resource. It is not general,
        /// so IsGeneral stays at its default.
        /// </summary>
        [DefaultDescription(Description = "https://rest.e-boks.dk/v1.svc", RegExFilter = "\n|\r")]
        EboksRestUrl = 37,
        /// <summary>
        /// Four SMTP response texts are separated by ';'. Unlike most text settings, this entry has
        /// no RegExFilter.
        /// </summary>
        [DefaultDescription(Description = "550 5.1.1 RESOLVER.ADR.RecipNotFound;550 5.1.10 RESOLVER.ADR.RecipientNotFound;550 5.2.3 RESOLVER.RST.RecipSizeLimit;550 5.2.11 RESOLVER.RST.SendSizeLimit")]
        NdrBodyMatch = 38,
        /// <summary>
        /// Defaults to "false", the other of the two allowed texts.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        UnableToCheckCertMeansNotRevoked = 39,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        UseSmtpMailAddressAsSmtpUser = 40,
        /// <summary>
        /// The password (41) is SecureString and numbered before its user (42), which is plain Text
        /// with a non-empty default.
        /// </summary>
        [DefaultDescription(Description = "<ixnebex-update-url-password>", IsGeneral = true, DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        IxnebexUpdateUrlPassword = 41,
        [DefaultDescription(Description = "update-user", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexUpdateUrlUser = 42,
        /// <summary>
        /// The name is used exactly as spelled. The default is "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableNonOcesCertIntallation = 43,
        /// <summary>
        /// ValidValues limits the algorithm to one of three names. The default "3des" pairs with
        /// the key length default "192" below.
        /// </summary>
        [DefaultDescription(Description = "3des", DescriptionType = DescriptionType.Text, ValidValues = "aes;3des;rc2")]
        Pkcs7CipherAlgo = 44,
        /// <summary>
        /// The key length is Text rather than Integer, so "192" is matched as one of the strings
        /// "128;192;256".
        /// </summary>
        [DefaultDescription(Description = "192", DescriptionType = DescriptionType.Text, ValidValues = "128;192;256")]
        Pkcs7CipherKeyLength = 45,
        /// <summary>
        /// Six hash names are allowed, with "sha256" as the default.
        /// </summary>
        [DefaultDescription(Description = "sha256", DescriptionType = DescriptionType.Text, ValidValues = "sha1;sha256;sha384;sha512;md5;md2")]
        SigningHashAlgo = 46,
        /// <summary>
        /// Unlike IxnebexRestApiPassword (32), this SecureString entry is not marked IsGeneral.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        AddInRestApiPassword = 47,
        /// <summary>
        /// The next member is numbered 50, so 49 maps to no member.
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AllowTunnelmailToTunnelAddress = 48,
        /// <summary>
        /// Members 50 to 54 share the Kmd prefix. Only 50 and 51 have non-empty defaults, and 52 to
        /// 54 start empty.
        /// </summary>
        [DefaultDescription(Description = "dpguser", RegExFilter = "\n|\r")]
        KmdUserName = 50,
        [DefaultDescription(Description = "IXNEBEX", RegExFilter = "\n|\r")]
        KmdSender = 51,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        KmdDocumentType = 52,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        KmdUrl = 53,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        KmdCertificate = 54,
        /// <summary>
        /// Four status texts are allowed, and the default is "Done".
        /// </summary>
        [DefaultDescription(Description = "Done", DescriptionType = DescriptionType.Text, ValidValues = "Done;Scheduled;Acknowledged;Updated")]
        IxnebexServiceUpdateStatus = 55,
        /// <summary>
        /// Member 58 follows, so 57 maps to no member.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksRestLookupForSmime = 56,
        /// <summary>
        /// Named attribute arguments may appear in any order in C#, so writing IsGeneral after
        /// ValidValues gives the same result as writing it first.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        LogPerformanceInfo = 58,
        /// <summary>
        /// Members 59, 127 and 135 share the same ValidValues "OriginalFrom;From". This one
        /// defaults to "OriginalFrom", while the other two default to "From".
        /// </summary>
        [DefaultDescription(Description = "OriginalFrom", DescriptionType = DescriptionType.Text, ValidValues = "OriginalFrom;From")]
        TunnelMailFromHeader = 59,
        /// <summary>
        /// This thread count is general. The per-customer count ParallelServiceCustomerThreads
        /// (168) defaults to the same "1" but is not general.
        /// </summary>
        [DefaultDescription(Description = "1", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        ParallelServiceThreads = 60,
        /// <summary>
        /// The default points at the local machine over plain http on a fixed port, and
        /// DescriptionType is set to Text explicitly.
        /// </summary>
        [DefaultDescription(Description = "http://localhost:8089", DescriptionType = DescriptionType.Text, IsGeneral = true, RegExFilter = "\n|\r")]
        ConfigRestApiUrl = 61,
        /// <summary>
        /// Typed SecureString, unlike SurveillanceApplicationInsightsKey (77), which is plain Text.
        /// Member 63 is skipped after this entry.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, IsGeneral = true, RegExFilter = "\n|\r")]
        SinkAzureApplicationInsightsKey = 62,
        /// <summary>
        /// The URI is plain Text while its key in member 65 is SecureString. Both are general with
        /// empty defaults.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, IsGeneral = true, RegExFilter = "\n|\r")]
        SinkAzureDocDbUri = 64,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, IsGeneral = true, RegExFilter = "\n|\r")]
        SinkAzureDocDbKey = 65,
        /// <summary>
        /// The default of 62 days is roughly two months.
        /// </summary>
        [DefaultDescription(Description = "62", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        SinkAzureDocDbTtlInDays = 66,
        /// <summary>
        /// Members 67 and 68 are both general close-request flags defaulting to "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        RentaRexCloseRequest = 67,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        IxnebexServiceCloseRequest = 68,
        /// <summary>
        /// Not general, unlike the two close-request flags just above.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableCustomer = 69,
        /// <summary>
        /// Entries are separated by ';', and '|' separates alternative texts inside one entry. For
        /// example, the first entry offers two wordings of the delivery text.
        /// </summary>
        [DefaultDescription(Description = "Advanced Threat Protection Dynamic Delivery|ATP Dynamic Delivery;ATP Scan In Progress|currently being scanned by Advanced Threat Protection", DescriptionType = DescriptionType.Text)]
        AtpScanInProgressString = 70,
        /// <summary>
        /// Splitting on ';' gives two entries. The first splits on '|' into "Advanced Threat
        /// Protection Dynamic Delivery" and "ATP Dynamic Delivery", and the second, "Unsafe
        /// Attachments Blocked", has no alternative. The first entry matches the first entry of
        /// member 70.
        /// </summary>
        [DefaultDescription(Description = "Advanced Threat Protection Dynamic Delivery|ATP Dynamic Delivery;Unsafe Attachments Blocked", DescriptionType = DescriptionType.Text)]
        AtpUnsafeAttachmentsBlocked = 71,
        /// <summary>
        /// Free text with an empty default. Any value keeps the line-break filter.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        LogDebugForMailSubjectContaining = 72,
        /// <summary>
        /// The default "SMIME" is one of four interface names, and values outside that list are not
        /// among the ValidValues.
        /// </summary>
        [DefaultDescription(Description = "SMIME", DescriptionType = DescriptionType.Text, ValidValues = "SMIME;REST;KMD;PRIVATEREST")]
        EboksInterface = 73,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        EboksRestFileTypeFilter = 74,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        InternalDomains = 75,
        /// <summary>
        /// The default is "60", as an Integer setting, not as a date.
        /// </summary>
        [DefaultDescription(Description = "60", DescriptionType = DescriptionType.Integer)]
        CertExpiryWithinDaysCheck = 76,
        /// <summary>
        /// Plain Text even though it is a key, and given a non-empty default.
        /// </summary>
        [DefaultDescription(Description = "<surveillance-application-insights-key>", IsGeneral = true, RegExFilter = "\n|\r")]
        SurveillanceApplicationInsightsKey = 77,
        /// <summary>
        /// The default is an https address ending in a .json resource. Members 78 to 83 are all
        /// general.
        /// </summary>
        [DefaultDescription(Description = "https://update.gateway-vendor.example/versioninfo.json", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexVersionInfoUrl = 78,
        [DefaultDescription(Description = "", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexVersionNotificationPerformed = 79,
        [DefaultDescription(Description = "", IsGeneral = true, RegExFilter = "\n|\r")]
        RedundancyPrimaryIxnebexUrl = 80,
        /// <summary>
        /// The default of 0 seconds stands beside a fallback default of 600 seconds, which is 10
        /// minutes.
        /// </summary>
        [DefaultDescription(Description = "0", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        RedundancyIxnebexMailHandlingDelayInSec = 81,
        [DefaultDescription(Description = "600", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        RedundancyFallbackIxnebexMailHandlingDelayInSec = 82,
        /// <summary>
        /// 720 minutes is 12 hours.
        /// </summary>
        [DefaultDescription(Description = "720", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        RedundancyFallbackIxnebexAutoupdateDelayInMin = 83,
        /// <summary>
        /// Only Description is set, so this text has neither a DescriptionType nor a RegExFilter,
        /// like NdrBodyMatch. The default holds no ';', so it is one entry.
        /// </summary>
        [DefaultDescription(Description = "Message submission rate for this client has exceeded the configured limit")]
        SmtpResponseMsgThenRetryLater = 84,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksSmimeDkalReceiptUserMailboxRedirectDisabled = 85,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OmeForUnsecureMails = 86,
        /// <summary>
        /// Member 89 follows, so 88 maps to no member.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EboksRestSignatureUrl = 87,
        /// <summary>
        /// Hide = true is set on only a few members, including this one.
        /// </summary>
        [DefaultDescription(Description = "", Hide = true, RegExFilter = "\n|\r")]
        EboksRestSignatureContentType = 89,
        [DefaultDescription(Description = "", Hide = true, RegExFilter = "\n|\r")]
        EboksRestSignatureSysId = 90,
        /// <summary>
        /// The default is a non-empty thumbprint text, while the other signature entries 87, 89 and
        /// 90 default to empty.
        /// </summary>
        [DefaultDescription(Description = "BDF558E09BAA553868CCE688E7E2D337A2402065", RegExFilter = "\n|\r")]
        EboksRestSignatureClientCertificateThumbprint = 91,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksRestSignatureSaveXmlForDebugging = 92,
        /// <summary>
        /// Defaults to "false", while TunnelmailTreatAsSecureDelivery (262) defaults to "true".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        TlsTreatAsSecureDelivery = 93,
        /// <summary>
        /// The access id is plain Text and its password in member 95 is SecureString. Both have
        /// non-empty bracketed defaults.
        /// </summary>
        [DefaultDescription(Description = "<tls-lookup-access-id>", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        TlsLookupAccessId = 94,
        [DefaultDescription(Description = "<tls-lookup-access-password>", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        TlsLookupAccessPwd = 95,
        /// <summary>
        /// The true-result cache lifetime and TlsCacheItemFalseExpiryInDays (134) both default to
        /// 31 days and are both general.
        /// </summary>
        [DefaultDescription(Description = "31", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        TlsCacheItemTrueExpiryInDays = 96,
        /// <summary>
        /// Members 97 and 99 are skipped around this entry.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SendInboundMailAsAttachment = 98,
        /// <summary>
        /// Eight choices are allowed, and the default "NotInUse" is one of them.
        /// </summary>
        [DefaultDescription(Description = "NotInUse", DescriptionType = DescriptionType.Text, ValidValues = "NotInUse;GraphAPI;Exchange2007_SP1;Exchange2010;Exchange2010_SP1;Exchange2010_SP2;Exchange2013;Exchange2013_SP1")]
        ExchangeRestVersion = 100,
        /// <summary>
        /// Members 101 to 103 and 109 are shared-folder settings, all defaulting to empty text.
        /// Names such as "Registred" are used as spelled.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EboksPrivateRestSignatureXmlResponseSharedFolder = 101,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EboksPrivateRestOutboundReceiptSharedFolder = 102,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EboksPrivateRestRegistredEntitiesSharedFolder = 103,
        /// <summary>
        /// The default is 24 hours, one day. Member 104 maps to no member.
        /// </summary>
        [DefaultDescription(Description = "24", DescriptionType = DescriptionType.Integer)]
        EboksPrivateRestRegistredEntitiesHoursBetweenEachCall = 105,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksPrivateRestDeliverImmediatelyDefault = 106,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksRestSignatureDeliverImmediatelyDefault = 107,
        /// <summary>
        /// The backslash is doubled in the C# string, so the stored text is
        /// "#EboksMailLinkTag:(\d+)#", which contains a digits capture group.
        /// </summary>
        [DefaultDescription(Description = "#EboksMailLinkTag:(\\d+)#", RegExFilter = "\n|\r")]
        EboksPrivateRestOutboundReceiptSubjectLinkTag = 108,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EboksPrivateRestBatchDeliveryTrackingSharedFolder = 109,
        /// <summary>
        /// Members 110 to 112 and 114 to 116 form two parallel groups with the same defaults:
        /// forwarding "false", keeping a copy "true" and marking the copy unseen "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardSecureMailToUserMailbox = 110,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardSecureMailToUserMailboxKeepCopyInSecureMailbox = 111,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardSecureMailToUserMailboxMarkCopyInSecureMailboxUnseenIfImap = 112,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        X_InboundSmtpMailDeliveryNoRelayKeepOriginalSenderHeader = 113,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardEboksMailToUserMailbox = 114,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardEboksMailToUserMailboxKeepCopyInSecureMailbox = 115,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        ForwardEboksMailToUserMailboxMarkCopyInSecureMailboxUnseenIfImap = 116,
        /// <summary>
        /// Plain Text with an empty default, while JunkEmailFolderSecretHeaderValue (195) has a
        /// non-empty default. Members 117 to 119 are skipped.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        SMTPRelaySecretHeaderValue = 120,
        /// <summary>
        /// Members 121 and 122 are skipped before this entry.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AddInAlwaysCheckAddressForTlsDeliveryIfEnabled = 123,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        TunnelMailAddSignatureInfoAttachment = 124,
        /// <summary>
        /// Defaults to "true", while the outbound counterpart SMTPRelayIfPresentForOutboundOme
        /// (128) defaults to "false".
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SMTPRelayIfPresentForInbound = 125,
        /// <summary>
        /// Only the two mail type orders listed are allowed.
        /// </summary>
        [DefaultDescription(Description = "SmimeOverTunnelmailOverTls", DescriptionType = DescriptionType.Text, ValidValues = "SmimeOverTunnelmailOverTls;TunnelmailOverSmimeOverTls")]
        OutboundMailtypeOrder = 126,
        [DefaultDescription(Description = "From", DescriptionType = DescriptionType.Text, ValidValues = "OriginalFrom;From")]
        OmeFromHeader = 127,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SMTPRelayIfPresentForOutboundOme = 128,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SMTPRelayInsteadOfImapForInboundMailForSecuremailbox = 129,
        /// <summary>
        /// Members 130 and 131 and DisableSmimeForOces3EmployeeCertificates (222) are separate
        /// switches, one per certificate kind, all defaulting to "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableSmimeForRidCertificates = 130,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableSmimeForPidCertificates = 131,
        /// <summary>
        /// This user name is numbered apart from its password AddInRestApiPassword (47), and only
        /// the password is SecureString.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        AddInRestApiUsername = 132,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksRestSignatureDisableFlowMails = 133,
        [DefaultDescription(Description = "31", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        TlsCacheItemFalseExpiryInDays = 134,
        [DefaultDescription(Description = "From", DescriptionType = DescriptionType.Text, ValidValues = "OriginalFrom;From")]
        TlsFromHeader = 135,
        /// <summary>
        /// One of the few Boolean entries that default to "true".
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        TunnelMailRequireInboundSignature = 136,
        /// <summary>
        /// Typed SecureString, while encryption passwords such as NgDpLinkIdEncryptionPassword
        /// (203) are plain Text.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        ForwardMessageIdEncryptionPassword = 137,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeRestApplicationId = 138,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeRestTenantId = 139,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksUpdateInboundMailSender = 140,
        /// <summary>
        /// The default "200" is an Integer, with no ValidValues to bound it.
        /// </summary>
        [DefaultDescription(Description = "200", DescriptionType = DescriptionType.Integer)]
        ExchangeRestMaxNumberOfMailsPerCycle = 141,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        InternalDomainAddressesAreHandled = 142,
        /// <summary>
        /// The semicolon separates option groups, and ':' and '=' appear inside the value. For that
        /// reason, ';' cannot be treated as a plain list separator here without splitting the value
        /// into groups.
        /// </summary>
        [DefaultDescription(Description = "SSLv23:!SSLv3:!SSLv2:!TLSv1:!TLSv11;MXENTRYLIMIT=1;CHECKMTASTS=off;CHECKDANE=off", RegExFilter = "\n|\r")]
        CheckTlsSslVersionPattern = 143,
        /// <summary>
        /// The thread count defaults to "0", and the enabling flag in member 145 defaults to
        /// "false".
        /// </summary>
        [DefaultDescription(Description = "0", DescriptionType = DescriptionType.Integer)]
        EboksMassDeliveryMaxThreads = 144,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksMassDeliveryEnabled = 145,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeRestCertificateRfc822NameOrThumbprint = 146,
        /// <summary>
        /// Integer default "90", with no ValidValues range given.
        /// </summary>
        [DefaultDescription(Description = "90", DescriptionType = DescriptionType.Integer)]
        CheckTlsMinConfidenceFactor = 147,
        /// <summary>
        /// Two SMTP response prefixes are given, separated by ';'.
        /// </summary>
        [DefaultDescription(Description = "SmtpCmdResp: 550 5.4.1;SmtpCmdResp: 552 5.3.4", RegExFilter = "\n|\r")]
        SmtpResponseMsgWithNoRetry = 148,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksMassDeliveryDetailedTraceEnabled = 149,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableSignatureForAllUnencryptedMailsExceptForceSignOnly = 150,
        /// <summary>
        /// Members 151 to 154 give one receipt flag per outbound mail kind. All four default to
        /// "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OutboundReceiptSmime = 151,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OutboundReceiptTunnelmail = 152,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OutboundReceiptTls = 153,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OutboundReceiptOme = 154,
        /// <summary>
        /// The attachment file name is plain Text and its encryption password in member 157 is
        /// SecureString. Both default to empty.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        AddInRestMailInfoAttachmentFilename = 155,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        WebAddInId = 156,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        AddInRestMailInfoAttachmentEncryptionPassword = 157,
        /// <summary>
        /// General, while the client certificate thumbprint in member 159 is not. Both are empty by
        /// default.
        /// </summary>
        [DefaultDescription(Description = "", IsGeneral = true, RegExFilter = "\n|\r")]
        IxnebexServiceRestApiUrl = 158,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        IxnebexServiceRestApiClientCertificateThumbPrint = 159,
        /// <summary>
        /// The default is an https address. The path part in member 161 is stored separately and
        /// starts empty.
        /// </summary>
        [DefaultDescription(Description = "https://officeaddin.gateway-vendor.example", RegExFilter = "\n|\r")]
        WebAddInUrl = 160,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        WebAddInRestUrlPart = 161,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        CprMailAddressEncryptionPassword = 162,
        /// <summary>
        /// Both re-encryption flags are general, but this one defaults to "true" and member 164 to
        /// "false".
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        IxnebexAccessAutoReencryptDb = 163,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        RequestCertificateCacheReloadAndReencryptDbIfNeeded = 164,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        WebAddInAllowedIpOrDnsOrigins = 165,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AddInRestMailInfoUseFallback = 166,
        /// <summary>
        /// Member 167 is skipped. This per-customer count is not general.
        /// </summary>
        [DefaultDescription(Description = "1", DescriptionType = DescriptionType.Integer)]
        ParallelServiceCustomerThreads = 168,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AddInOnlyMarkInternalMailAddressesAsInternalDomain = 169,
        /// <summary>
        /// The default is one million, written as "1000000".
        /// </summary>
        [DefaultDescription(Description = "1000000", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        ServiceLogViewMessageLimit = 170,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        CalendarInvitesForceTlsForNonInternalRecipients = 171,
        /// <summary>
        /// Plain text with a fixed default word and no ValidValues, so other words are not rejected
        /// by the attribute.
        /// </summary>
        [DefaultDescription(Description = "HandleByOME", RegExFilter = "\n|\r")]
        OmeTransportRuleValue = 172,
        /// <summary>
        /// The default retention is 35 days. Members 176 to 178 choose which fields the same store
        /// includes.
        /// </summary>
        [DefaultDescription(Description = "35", DescriptionType = DescriptionType.Integer)]
        LocalDiagnosticDatabaseRetentionInDays = 173,
        /// <summary>
        /// The admin password is SecureString and the admin username in member 175 is plain Text.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        AddInRestApiAdminPassword = 174,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        AddInRestApiAdminUsername = 175,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        LocalDiagnosticDatabaseIncludeErrorMessage = 176,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        LocalDiagnosticDatabaseIncludeFromAndOriginalFrom = 177,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        LocalDiagnosticDatabaseIncludeSubject = 178,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksPrivateRestMassDeliverImmediatelyDefault = 179,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        EboksNgdpAndMitdkAnonymizeRecipientsInReceipt = 180,
        /// <summary>
        /// The default of 240 minutes is 4 hours. Members 181 and 182 are skipped.
        /// </summary>
        [DefaultDescription(Description = "240", DescriptionType = DescriptionType.Integer)]
        UnconfiguredMailboxUpdateIntervalInMinutes = 183,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        UnconfiguredMailboxExchangeGroup = 184,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        UnconfiguredMailboxExchangeGroupLogDetails = 185,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        EwsExchangeServiceUrlInsteadOfAutodiscover = 186,
        /// <summary>
        /// Members 187 to 191, 223 and 242 share the ExchangeLdap prefix. Only the password (189)
        /// is SecureString.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeLdapServer = 187,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeLdapUsername = 188,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        ExchangeLdapPassword = 189,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeLdapMailAliasesDistinguishName = 190,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeLdapLocalResourcesDistinguishName = 191,
        /// <summary>
        /// The default is a partial address ending in '@', used as a fragment rather than a full
        /// mail address.
        /// </summary>
        [DefaultDescription(Description = "mailer-daemon@", RegExFilter = "\n|\r")]
        FixInvalidFromContaining = 192,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        IxnebexPortalApiKey = 193,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        IxnebexPortalLoggerUrl = 194,
        /// <summary>
        /// Unlike SMTPRelaySecretHeaderValue (120), this secret header value has a non-empty
        /// default.
        /// </summary>
        [DefaultDescription(Description = "IXNEBEXAuthenticated", RegExFilter = "\n|\r")]
        JunkEmailFolderSecretHeaderValue = 195,
        /// <summary>
        /// General, with a default https address ending in '/'. MitdkRootUrl (227) has the same
        /// shape.
        /// </summary>
        [DefaultDescription(Description = "https://api.digitalpost.dk/apis/v1/", IsGeneral = true, RegExFilter = "\n|\r")]
        NgDpRootUrl = 196,
        /// <summary>
        /// Member 197 is skipped. Members 198 to 216 are mirrored by the Mitdk entries 228 to 235
        /// with the same kinds and defaults.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        NgDpSenderClientCertThumbprint = 198,
        /// <summary>
        /// The receiver thumbprint is general with a non-empty default, while the sender thumbprint
        /// in 198 is not general and starts empty.
        /// </summary>
        [DefaultDescription(Description = "e8d49ba7815c3a6461922af5f338b667106bb4dc", IsGeneral = true, RegExFilter = "\n|\r")]
        NgDpReceiverClientCertVerificationThumbprint = 199,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        NgDpDebugLogFolder = 201,
        /// <summary>
        /// Members 200 and 202 are skipped around this block. This password is plain Text, not
        /// SecureString.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        NgDpLinkIdEncryptionPassword = 203,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        NgDpEnableLegalNotification = 204,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        NgDpEnableLegalNotificationCvr = 205,
        /// <summary>
        /// The check interval defaults to 60 minutes and is general.
        /// </summary>
        [DefaultDescription(Description = "60", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        NgDpLegalNotificationCheckIntervalInMinutes = 206,
        [DefaultDescription(Description = "20", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        AddInRestApiConcurrentRequests = 207,
        /// <summary>
        /// The name is used as spelled. The default is "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AcceptInboundMailsWithWrongSignersButTreadAsUntrustedMail = 208,
        [DefaultDescription(Description = "30", DescriptionType = DescriptionType.Integer)]
        AtpMaxRetries = 209,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        NgDpUseReceivedMessageHeaderAsBody = 210,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        AddInRestApiAdminApiKey = 211,
        /// <summary>
        /// A default of -1 is a negative integer and lies outside any count range.
        /// </summary>
        [DefaultDescription(Description = "-1", DescriptionType = DescriptionType.Integer)]
        ForwardRulesMaxLimit = 213,
        /// <summary>
        /// The NgDp and Mitdk mass-delivery thread defaults are "10", while
        /// EboksMassDeliveryMaxThreads defaults to "0". Member 212 is skipped.
        /// </summary>
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        NgDpMaxMassDeliveryThreads = 214,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        NgDpReceiptCacheEncryptionKey = 215,
        /// <summary>
        /// 48 hours is two days, and member 235 uses the same default.
        /// </summary>
        [DefaultDescription(Description = "48", DescriptionType = DescriptionType.Integer)]
        NgDpReceiptMaxAcceptedDelayInHoursBeforeNotification = 216,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        CvrServicePassword = 217,
        /// <summary>
        /// The username is plain Text and its password in member 217 is SecureString.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        CvrServiceUsername = 218,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        CprDataFordelerCertThumbprint = 219,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        CprDataFordelerUrl = 220,
        /// <summary>
        /// The value is in milliseconds, so 2000 equals 2 seconds.
        /// </summary>
        [DefaultDescription(Description = "2000", DescriptionType = DescriptionType.Integer)]
        CprDataFordelerTimeoutInMilliSec = 221,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableSmimeForOces3EmployeeCertificates = 222,
        /// <summary>
        /// The default protocol version is the Integer 3.
        /// </summary>
        [DefaultDescription(Description = "3", DescriptionType = DescriptionType.Integer)]
        ExchangeLdapProtocolVersion = 223,
        /// <summary>
        /// One of the entries with Hide = true.
        /// </summary>
        [DefaultDescription(Description = "", Hide = true, RegExFilter = "\n|\r")]
        NetworkInterfaceIpAddress = 224,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        MailManUncommonOptions = 225,
        /// <summary>
        /// General Boolean defaulting to "false".
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false", IsGeneral = true)]
        NgDpEnableModtagerSystemTest = 226,
        [DefaultDescription(Description = "https://api.mit.dk/apis/v1/", IsGeneral = true, RegExFilter = "\n|\r")]
        MitdkRootUrl = 227,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        MitdkSenderClientCertThumbprint = 228,
        /// <summary>
        /// Like member 199, this receiver thumbprint is general with a non-empty default.
        /// </summary>
        [DefaultDescription(Description = "6be4e2c8b3b138e280647ce607eb99168429e08d", IsGeneral = true, RegExFilter = "\n|\r")]
        MitdkReceiverClientCertVerificationThumbprint = 229,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        MitdkDebugLogFolder = 230,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        MitdkLinkIdEncryptionPassword = 231,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        MitdkUseReceivedMessageHeaderAsBody = 232,
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        MitdkMaxMassDeliveryThreads = 233,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        MitdkReceiptCacheEncryptionKey = 234,
        [DefaultDescription(Description = "48", DescriptionType = DescriptionType.Integer)]
        MitdkReceiptMaxAcceptedDelayInHoursBeforeNotification = 235,
        /// <summary>
        /// The default of 60 seconds is one minute.
        /// </summary>
        [DefaultDescription(Description = "60", DescriptionType = DescriptionType.Integer)]
        GraphApiWaitTimeoutInSeconds = 236,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        WebAddInAuthorizationTenantId = 237,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        WebAddInAuthorizationAudienceId = 238,
        /// <summary>
        /// 5000 milliseconds equals 5 seconds.
        /// </summary>
        [DefaultDescription(Description = "5000", DescriptionType = DescriptionType.Integer)]
        ForwardRuleMaxExecutionTimeInMilliSec = 239,
        /// <summary>
        /// Same 2000 ms default as CprDataFordelerTimeoutInMilliSec (221), that is 2 seconds.
        /// </summary>
        [DefaultDescription(Description = "2000", DescriptionType = DescriptionType.Integer)]
        CvrServiceTimeoutInMilliSec = 240,
        /// <summary>
        /// General, with a default plain http address.
        /// </summary>
        [DefaultDescription(Description = "http://icanhazip.com", IsGeneral = true, RegExFilter = "\n|\r")]
        ExternalIpAddressLookupUrl = 241,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        ExchangeLdapServerThumbprints = 242,
        /// <summary>
        /// The default uses the api: scheme, not http or https.
        /// </summary>
        [DefaultDescription(Description = "api://officeaddin.gateway-vendor.example", RegExFilter = "\n|\r")]
        WebAddInApiResource = 243,
        /// <summary>
        /// The general interval is 5 minutes.
        /// </summary>
        [DefaultDescription(Description = "5", IsGeneral = true, DescriptionType = DescriptionType.Integer)]
        CrlCacheUpdateIntervalInMinutes = 244,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SaveCopyOfOutboundEmailInSentItemsFolderViaEws = 245,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        SavedCopyOfOutboundEmailInSentItemsFolderViaEwsMustBeWithoutSender = 246,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        DisableSendingMailForPerformanceTesting = 247,
        /// <summary>
        /// General Integer with a default of "0".
        /// </summary>
        [DefaultDescription(Description = "0", IsGeneral = true, DescriptionType = DescriptionType.Integer)]
        TimeInMinutesBetweenOverallPerformanceInfo = 248,
        /// <summary>
        /// General SecureString with a non-empty default.
        /// </summary>
        [DefaultDescription(Description = "<surveillance-mail-address-obfuscation-data>", IsGeneral = true, DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        SurveillanceMailAddressObfuscationData = 249,
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        DebugSaveMimeToDiskInCaseOfUnwrapSecurityInfoContainsTxt = 250,
        /// <summary>
        /// Member 251 is skipped.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        IxnebexPortalServiceUrl = 252,
        /// <summary>
        /// 600 seconds is 10 minutes. Members 255 and 256 are skipped after the next entry.
        /// </summary>
        [DefaultDescription(Description = "600", IsGeneral = true, DescriptionType = DescriptionType.Integer)]
        IxnebexPortalServiceDataUpdateIntervalInSec = 253,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        MitDkSignatureEnabled = 254,
        /// <summary>
        /// The first allowed value is a single space, so ValidValues holds three entries: " ", "da"
        /// and "en".
        /// </summary>
        [DefaultDescription(Description = "da", DescriptionType = DescriptionType.Text, ValidValues = " ;da;en")]
        MailBodyPdfDefaultLanguage = 257,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        MailBodyPdfDetermineAndSpecifyLanguage = 258,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        MailBodyPdfUseMailSubjectAsTitle = 259,
        /// <summary>
        /// The default lifetime is 31 days.
        /// </summary>
        [DefaultDescription(Description = "31", DescriptionType = DescriptionType.Integer)]
        AddInRestMailInfoBccCacheItemLifetimeInDays = 260,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        NgDpWhenAuthorityLookupContactPointsForBothAuthoritiesAndCompanies = 261,
        /// <summary>
        /// Defaults to "true", the opposite of TlsTreatAsSecureDelivery (93).
        /// </summary>
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        TunnelmailTreatAsSecureDelivery = 262,
        /// <summary>
        /// DescriptionType is set to Text explicitly, and the default is empty.
        /// </summary>
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        EmailWithMeMoContentAllowForwardToExternalRecipientOnlyAsSmimeAndTunnelmail = 263,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        AddInExternalRecipientsMailGuardEnabled = 264,
        /// <summary>
        /// "{0}" is a composite format placeholder, so the value is meant for string.Format with
        /// one argument.
        /// </summary>
        [DefaultDescription(Description = "https://login.microsoftonline.com/{0}/v2.0", RegExFilter = "\n|\r")]
        WebAddInAuthorizationIssuer = 265,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.Text, RegExFilter = "\n|\r")]
        NgDpAcceptMessageFromMailboxNotAssignedButSpecifiedHere = 266,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OnbehalfOnlyAllowedForSecureMailboxes = 267,
        /// <summary>
        /// The 60-minute default matches MitDkBusinessReceiptDelayInMinutes (270). Member 271
        /// repeats the 10 MB threshold of 269.
        /// </summary>
        [DefaultDescription(Description = "60", DescriptionType = DescriptionType.Integer)]
        NgDpBusinessReceiptDelayInMinutes = 268,
        /// <summary>
        /// The size is in megabytes, and the default is 10.
        /// </summary>
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        NgDpBusinessReciptDelayedForMailsWithSizeOverMb = 269,
        [DefaultDescription(Description = "60", DescriptionType = DescriptionType.Integer)]
        MitDkBusinessReceiptDelayInMinutes = 270,
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        MitDkBusinessReciptDelayedForMailsWithSizeOverMb = 271,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        IxnebexPortalDataSendIsLoggedInLocalCustomerLogFile = 272,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        LogImmediateErrorsInSurveillanceLog = 273,
        /// <summary>
        /// The activate default of 50 is higher than the deactivate default of 5 below.
        /// </summary>
        [DefaultDescription(Description = "50", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        NgDpMemoReceiveThrottlingActivateLimit = 274,
        [DefaultDescription(Description = "5", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        NgDpMemoReceiveThrottlingDeactivateLimit = 275,
        /// <summary>
        /// The Mitdk throttling limits repeat the NgDp pair: activate at 50 and deactivate at 5,
        /// both general.
        /// </summary>
        [DefaultDescription(Description = "50", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        MitDkMemoReceiveThrottlingActivateLimit = 276,
        [DefaultDescription(Description = "5", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        MitDkMemoReceiveThrottlingDeactivateLimit = 277,
        /// <summary>
        /// The general thread count and the per-customer count in member 279 both default to "1",
        /// but only this one is general.
        /// </summary>
        [DefaultDescription(Description = "1", DescriptionType = DescriptionType.Integer, IsGeneral = true)]
        ParallelMemoReceivedServiceThreads = 278,
        [DefaultDescription(Description = "1", DescriptionType = DescriptionType.Integer)]
        ParallelMemoReceivedServiceCustomerThreads = 279,
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        GraphApiMimeStreamAsIso88591ForAllMimesAndUseAsCharsetIfNotSpecifiedForInboundMimes = 280,
        /// <summary>
        /// Only these minute values are allowed. 1440 is 24 hours, 720 is 12 hours and 0 is the
        /// default.
        /// </summary>
        [DefaultDescription(Description = "0", DescriptionType = DescriptionType.Integer, ValidValues = "0;15;60;120;180;360;720;1440")]
        MaxTimeForDebugSessionInMinutes = 281,
        /// <summary>
        /// The NgDp and Mitdk wait times both default to 10 seconds.
        /// </summary>
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        NgDpMaxLimitationHeaderWaitTimeInSeconds = 282,
        [DefaultDescription(Description = "10", DescriptionType = DescriptionType.Integer)]
        MitDkMaxLimitationHeaderWaitTimeInSeconds = 283,
        [DefaultDescription(Description = "true", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        TlsInboundMailAddSignatureInfoAttachment = 284,
        /// <summary>
        /// The server is plain Text and its password in member 286 is SecureString. Both are empty
        /// by default.
        /// </summary>
        [DefaultDescription(Description = "", RegExFilter = "\n|\r")]
        SmtpServer = 285,
        [DefaultDescription(Description = "", DescriptionType = DescriptionType.SecureString, RegExFilter = "\n|\r")]
        SmtPassword = 286,
        /// <summary>
        /// The last member has value 287.
        /// </summary>
        [DefaultDescription(Description = "false", DescriptionType = DescriptionType.Boolean, ValidValues = "true;false")]
        OverrideRegularSendMail = 287,
    }
}

/*
 * Gathers shared string constants: mail header field names with the values written to or looked
 * for in them, IMAP search and flag words, JSON file names, a date format, DKAL metadata XML
 * templates with ##...## tokens, and fixed identifiers and keys. As const fields, their values are
 * copied into every assembly that uses them at build time. A change therefore needs those
 * assemblies rebuilt.
 */
namespace DorneNia.Types
{
    public class StringNames
    {

        public const string ChilkatLicenceKey = "CHILKAT_LICENCE_KEY_PLACEHOLDER";
        /// <summary>
        /// Header field names compare without regard to case under RFC 5322, so these lower-case
        /// names match headers of any casing only when compared case-insensitively.
        /// </summary>
        public const string Calveveladdinhandled = "x-calveveladdinhandled";
        public const string Calvevelofficeaddinhandled = "x-calvevelofficeaddinhandled";

        public const string Calveveladdinversion = "x-calveveladdinversionnumber";
        public const string Calvevelofficeaddinversion = "x-calvevelofficeaddinversionnumber";

        /// <summary>
        /// A field name and the value expected in it form a pair, as do the other ...Field and
        /// ...Value constants below.
        /// </summary>
        public const string CalvevelVMGEmailHeaderField = "X-VMG-Email";
        public const string CalvevelVMGEmailHeaderValue = "Report";

        public const string XmsExchangeTransportRulesLoopHeaderField = "x-ms-exchange-transport-rules-loop";

        public const string MessageDirectionalityHeader = "X-MS-Exchange-Organization-MessageDirectionality";

        /// <summary>
        /// Header field name that carries a relay secret; the value itself is not defined here.
        /// </summary>
        public const string RelaySecretHeader = "X-IXNEBEX-Secret";

        public const string MessageIdHeaderField = "Message-ID";
        public const string SenderHeaderField = "Sender";

        public const string FromHeaderField = "From";
        public const string ToHeaderField = "To";
        public const string DateHeaderFiled = "Date";
        public const string ContentTypeHeaderField = "Content-Type";
        public const string SubjectHeaderField = "Subject";
        public const string ThreadTopicHeaderField = "Thread-Topic";
        public const string ReplyToHeaderField = "Reply-To";

        public const string ReturnPathHeaderField = "Return-Path";

        public const string ContentDescriptionHeaderField = "Content-Description";

        public const string CalvevelTunnelmailNdrReturnPathHeaderField = "x-calveveltunnelmailndrreturnpath";
        public const string CalvevelTransportRuleField = "x-calveveltransportrule";
        /// <summary>
        /// HandleByIXNEBEX is the value paired with CalvevelTransportRuleField.
        /// </summary>
        public const string CalvevelTransportRuleValue = "HandleByIXNEBEX";

        public const string CalvevelOmeTransportRuleField = "x-calvevelometransportrule";

        public const string CalvevelEboksReplyRuleField = "x-calveveltunnelmailreplyrule";
        public const string CalvevelEboksReplyRuleValue = "NOREPLY";

        /// <summary>
        /// One header with two allowed values, Inbound and Outbound, defined next.
        /// </summary>
        public const string CalvevelDirectionalityHeaderField = "X-IXNEBEX-Directionality";
        public const string CalvevelDirectionalityHeaderValueInbound = "Inbound";
        public const string CalvevelDirectionalityHeaderValueOutbound = "Outbound";

        public const string CalvevelAllowedMailTypesField = "x-calvevelallowedmailtypes";
        public const string CalvevelTunnelmailTagField = "x-calveveltunnelmailtag";
        public const string CalvevelTunnelmailTagValue = "TUNNELMAILTAG";

        public const string MsipLabelsField = "msip_labels";

        /// <summary>
        /// x-auto-response-suppress with the value all is a header Exchange and Outlook honour to
        /// suppress automatic replies such as out-of-office notices.
        /// </summary>
        public const string XAutoResponseSuppressField = "x-auto-response-suppress";
        public const string XAutoResponseSuppressAllValue = "all";
        /// <summary>
        /// In-Reply-To and References are the RFC 5322 threading headers that link a reply to
        /// earlier Message-IDs.
        /// </summary>
        public const string InReplyToHeaderField = "In-Reply-To";
        public const string ReferencesHeaderField = "References";

        public const string ReceivedHeaderField = "Received";

        public const string CalvevelForceTlsRuleField = "x-calveveltls";
        public const string CalvevelForceTlsRuleValue = "FORCE";

        /// <summary>
        /// NOT SEEN and SEEN are IMAP SEARCH keys from RFC 3501, and Deleted is the \Deleted system
        /// flag name without its backslash.
        /// </summary>
        public const string NotSeen = "NOT SEEN";
        public const string Seen = "SEEN";
        public const string DeletedFlag = "Deleted";
        /// <summary>
        /// In a .NET custom format, the slash is the culture's date separator unless escaped, so
        /// the day/month output can differ by culture. HH is 24-hour time.
        /// </summary>
        public const string DateStringFormat = "dd/MM yyyy HH:mm:ss";

        public const string DefaultCustomerAlias = "default";
        public const string IvAesSplitString = "#IV#";

        public const string LicenceKey = "LICENCE_KEY_PLACEHOLDER";


        /// <summary>
        /// Template of DKAL send metadata for a CPR recipient. The ##SYSID##, ##MESSAGEID##,
        /// ##NUMBER## and ##INDHOLDSTYPE## tokens must be replaced before use. Lines end in CRLF,
        /// and the reply type is fixed to standard.
        /// </summary>
        public const string SmimeDkalCpr =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
            "  <EpostAfsendelseMetadata xmlns:adir=\"urn:oio:adir:dagpenge:2009.07.01\" xmlns=\"urn:oio:dkal:1.0.0\">\r\n" +
            "    <SystemIdentifikator>##SYSID##</SystemIdentifikator>\r\n" +
            "    <MeddelelseIdentifikator>##MESSAGEID##</MeddelelseIdentifikator>\r\n" +
            "    <AfsendelseModtager>\r\n" +
            "      <CPRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">##NUMBER##</CPRnummerIdentifikator>\r\n" +
            "    </AfsendelseModtager>\r\n" +
            "    <MeddelelseIndholdstypeIdentifikator>##INDHOLDSTYPE##</MeddelelseIndholdstypeIdentifikator>\r\n" +
            "    <MeddelelseSvarTypeNavn>standard</MeddelelseSvarTypeNavn>\r\n" +
            "  </EpostAfsendelseMetadata>";

        /// <summary>
        /// Identical to the CPR template except that the recipient element is
        /// CVRnummerIdentifikator, so edits to the shared parts must be made in both to keep them
        /// aligned.
        /// </summary>
        public const string SmimeDkalCvr =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
            "  <EpostAfsendelseMetadata xmlns:adir=\"urn:oio:adir:dagpenge:2009.07.01\" xmlns=\"urn:oio:dkal:1.0.0\">\r\n" +
            "    <SystemIdentifikator>##SYSID##</SystemIdentifikator>\r\n" +
            "    <MeddelelseIdentifikator>##MESSAGEID##</MeddelelseIdentifikator>\r\n" +
            "    <AfsendelseModtager>\r\n" +
            "      <CVRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">##NUMBER##</CVRnummerIdentifikator>\r\n" +
            "    </AfsendelseModtager>\r\n" +
            "    <MeddelelseIndholdstypeIdentifikator>##INDHOLDSTYPE##</MeddelelseIndholdstypeIdentifikator>\r\n" +
            "    <MeddelelseSvarTypeNavn>standard</MeddelelseSvarTypeNavn>\r\n" +
            "  </EpostAfsendelseMetadata>";


        public const string Tunnellistuser = "tunnellistuser";
        public const string Tunnellistuserpassword = "TUNNEL_LIST_USER_PASSWORD_PLACEHOLDER";
        public const string Internaltunnellistuser = "internaltunnellistuser";
        public const string Internaltunnellistuserpassword = "INTERNAL_TUNNEL_LIST_USER_PASSWORD_PLACEHOLDER";
        public const string BccLinkIdHeaderField = "x-calvevelbcclinkid";

        /// <summary>
        /// A semicolon-separated list of eight names, starting with NotInUse and GraphAPI;
        /// splitting on ";" gives the choices in this order.
        /// </summary>
        public const string ExchangeRestVersions =
            "NotInUse;GraphAPI;Exchange2007_SP1;Exchange2010;Exchange2010_SP1;Exchange2010_SP2;Exchange2013;Exchange2013_SP1";

        public const string NgDp = "NgDP";

        public const string IXNEBEXLinkId = "DPGLINKID";

        /// <summary>
        /// File names for JSON header payloads. The Mitdk variants below carry a Mitdk prefix, and
        /// eBoksHeaderInfo.json is the e-Boks counterpart.
        /// </summary>
        public const string MeMoheaderJson = "MemoHeader.json";
        public const string MeMoheaderInfoJson = "MemoHeaderInfo.json";

        public const string Mitdk = "Mitdk";
        public const string MitdkMeMoheaderJson = "MitdkMemoHeader.json";
        public const string MitdkMeMoheaderInfoJson = "MitdkMemoHeaderInfo.json";

        public const string EboksHeaderInfoJson = "eBoksHeaderInfo.json";

        /// <summary>
        /// Token in the same #...# style as IXNEBEXLinkId-style markers, to be replaced by a message
        /// UUID.
        /// </summary>
        public const string MessageUuidTag = "#MESSAGEUUID#";

        public const string HtmlToPdfConverterOwner = "HTML_TO_PDF_CONVERTER_OWNER_PLACEHOLDER";
        public const string HtmlToPdfConverterLicenceKey = "HTML_TO_PDF_CONVERTER_LICENCE_KEY_PLACEHOLDER";

        public const string WebAddinMailAppIdProd_v3 = "WEB_ADDIN_MAIL_APP_ID_PROD_V3_PLACEHOLDER";
        public const string WebAddinMailAppIdTest_v3 = "WEB_ADDIN_MAIL_APP_ID_TEST_V3_PLACEHOLDER";

        public const string WebAddinMailAppIdProd_v4 = "WEB_ADDIN_MAIL_APP_ID_PROD_V4_PLACEHOLDER";
        public const string WebAddinMailAppIdTest_v4 = "WEB_ADDIN_MAIL_APP_ID_TEST_V4_PLACEHOLDER";

        public const string WebAddinDefaultProfileName = "IXNEBEX_Default";
    }
}

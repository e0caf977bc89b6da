// Stand-in for the Chilkat library's Cert class (Chilkat is not served), written from the project's
// callers (002 Certificate/CertificateService/RevocationChecker, 006 Mail): an X.509 certificate
// over .NET's X509Certificate2, with the names, e-mail addresses and extensions read from its DER.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;

namespace Chilkat
{
    public class Cert
    {
        private const string OidCommonName = "2.5.4.3", OidCountry = "2.5.4.6", OidOrganization = "2.5.4.10", OidEmail = "1.2.840.113549.1.9.1";

        // Labels of the DN attributes in SubjectDN; other attributes are written with their OID.
        private static readonly Dictionary<string, string> DnLabels = new Dictionary<string, string>
        {
            { OidCommonName, "CN" }, { OidCountry, "C" }, { OidOrganization, "O" }, { "2.5.4.11", "OU" },
            { "2.5.4.7", "L" }, { "2.5.4.8", "S" }, { "2.5.4.5", "SERIALNUMBER" }, { "2.5.4.97", "OrganizationID" },
            { "2.5.4.4", "SN" }, { "2.5.4.42", "G" }, { OidEmail, "E" },
        };

        internal X509Certificate2 X509 { get; private set; }

        public string LastErrorText { get; private set; } = "";

        public bool VerboseLogging { get; set; }

        /// <summary>
        /// Set on the certificates Mime.GetSignerCert returns: whether that signer's signature over
        /// the mail verified. False on any other certificate.
        /// </summary>
        public bool SignatureVerified { get; internal set; }

        public bool LoadFromBinary(byte[] data)
        {
            try
            {
                Load(X509CertificateLoader.LoadCertificate(data));
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "LoadFromBinary: " + ex.Message;
                return false;
            }
        }

        internal Cert Load(X509Certificate2 x509)
        {
            X509 = x509;
            LastErrorText = "";
            return this;
        }

        public byte[] ExportCertDer() => X509.RawData;

        public bool HasPrivateKey() => X509.HasPrivateKey;

        public string SerialNumber => X509.SerialNumber;

        public string Sha1Thumbprint => X509.Thumbprint;

        public DateTime ValidFrom => X509.NotBefore.ToUniversalTime();

        public DateTime ValidTo => X509.NotAfter.ToUniversalTime();

        public bool Expired => DateTime.UtcNow > ValidTo;

        /// <summary>The subject DN, most specific attribute first, joined by ", ".</summary>
        public string SubjectDN => string.Join(", ", ReadName(X509.SubjectName).AsEnumerable().Reverse()
            .Select(a => (DnLabels.TryGetValue(a.oid, out var label) ? label : a.oid) + "=" + a.value));

        public string SubjectCN => NamePart(X509.SubjectName, OidCommonName);
        public string SubjectC => NamePart(X509.SubjectName, OidCountry);
        public string SubjectO => NamePart(X509.SubjectName, OidOrganization);
        public string SubjectE => NamePart(X509.SubjectName, OidEmail);
        public string IssuerCN => NamePart(X509.IssuerName, OidCommonName);
        public string IssuerC => NamePart(X509.IssuerName, OidCountry);
        public string IssuerO => NamePart(X509.IssuerName, OidOrganization);

        /// <summary>The first e-mail address of the subject alternative name; null when there is none.</summary>
        public string Rfc822Name => Rfc822Names().FirstOrDefault();

        /// <summary>The first OCSP responder of the authority information access extension, or "".</summary>
        public string OcspUrl
        {
            get
            {
                var ext = X509.Extensions["1.3.6.1.5.5.7.1.1"];
                return ext == null ? "" : new X509AuthorityInformationAccessExtension(ext.RawData, ext.Critical).EnumerateOcspUris().FirstOrDefault() ?? "";
            }
        }

        /// <summary>
        /// Whether the certificate is revoked, as an online revocation check of its chain (CRL or OCSP
        /// named in the certificate) finds. An unknown status counts as not revoked.
        /// </summary>
        public bool Revoked
        {
            get
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority | X509VerificationFlags.IgnoreNotTimeValid;
                    chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(10);
                    chain.Build(X509);
                    return chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.Revoked);
                }
            }
        }

        /// <summary>The whole certificate (its DER) as XML, one element per ASN.1 value (see AsnToXml).</summary>
        public string ExportCertXml() => AsnToXml(X509.RawData);

        /// <summary>The value of the extension as XML (see AsnToXml); "&lt;none /&gt;" when the certificate lacks it.</summary>
        public string GetExtensionAsXml(string oid)
        {
            var ext = X509.Extensions[oid];
            return ext == null ? "<none />" : AsnToXml(ext.RawData);
        }

        internal IEnumerable<string> Rfc822Names()
        {
            var ext = X509.Extensions["2.5.29.17"];
            if (ext == null)
            {
                yield break;
            }
            var names = new AsnReader(ext.RawData, AsnEncodingRules.DER).ReadSequence();
            var rfc822Tag = new Asn1Tag(TagClass.ContextSpecific, 1);
            while (names.HasData)
            {
                if (names.PeekTag().HasSameClassAndValue(rfc822Tag))
                {
                    yield return names.ReadCharacterString(UniversalTagNumber.IA5String, rfc822Tag);
                }
                else
                {
                    names.ReadEncodedValue();
                }
            }
        }

        private static string NamePart(X500DistinguishedName name, string oid) =>
            ReadName(name).Where(a => a.oid == oid).Select(a => a.value).FirstOrDefault() ?? "";

        /// <summary>The attributes of a DN in their DER order.</summary>
        private static List<(string oid, string value)> ReadName(X500DistinguishedName name)
        {
            var result = new List<(string oid, string value)>();
            var rdns = new AsnReader(name.RawData, AsnEncodingRules.DER).ReadSequence();
            while (rdns.HasData)
            {
                var rdn = rdns.ReadSetOf();
                while (rdn.HasData)
                {
                    var attribute = rdn.ReadSequence();
                    var oid = attribute.ReadObjectIdentifier();
                    var tag = attribute.PeekTag();
                    result.Add((oid, tag.TagClass == TagClass.Universal && IsString(tag.TagValue)
                        ? attribute.ReadCharacterString((UniversalTagNumber)tag.TagValue)
                        : Convert.ToHexString(attribute.ReadEncodedValue().Span)));
                }
            }
            return result;
        }

        private static bool IsString(int tag) => tag == 12 || tag == 18 || tag == 19 || tag == 20 || tag == 22 || tag == 26 || tag == 28 || tag == 30;

        /// <summary>
        /// Writes DER as XML: SEQUENCE and SET as &lt;sequence&gt; / &lt;set&gt; holding their values,
        /// an OID as &lt;oid&gt;dotted&lt;/oid&gt;, text strings as their text (&lt;utf8&gt;, &lt;printable&gt;,
        /// &lt;ia5&gt;, ...), INTEGER and BIT STRING as hex, OCTET STRING as base64, times as written, and a
        /// context-specific value as &lt;contextSpecific tag="n" constructed="0|1"&gt; holding its values
        /// when constructed, else its content base64-encoded.
        /// </summary>
        internal static string AsnToXml(ReadOnlyMemory<byte> der)
        {
            var xml = new System.Text.StringBuilder();
            AppendXml(new AsnReader(der, AsnEncodingRules.BER), xml);
            return xml.ToString();
        }

        private static void AppendXml(AsnReader reader, System.Text.StringBuilder xml)
        {
            while (reader.HasData)
            {
                var tag = reader.PeekTag();
                var encoded = reader.ReadEncodedValue();
                AsnDecoder.ReadEncodedValue(encoded.Span, AsnEncodingRules.BER, out int offset, out int length, out _);
                var content = encoded.Slice(offset, length);
                string name;
                string attributes = "";
                if (tag.TagClass != TagClass.Universal)
                {
                    name = tag.TagClass == TagClass.ContextSpecific ? "contextSpecific" : tag.TagClass == TagClass.Application ? "application" : "private";
                    attributes = $" tag=\"{tag.TagValue}\" constructed=\"{(tag.IsConstructed ? 1 : 0)}\"";
                }
                else
                {
                    name = tag.TagValue switch
                    {
                        1 => "bool", 2 => "int", 3 => "bits", 4 => "octets", 5 => "null", 6 => "oid", 12 => "utf8",
                        16 => "sequence", 17 => "set", 18 => "numeric", 19 => "printable", 20 => "t61", 22 => "ia5",
                        23 => "utctime", 24 => "gentime", 26 => "visible", 28 => "universal", 30 => "bmp",
                        _ => "universal" + tag.TagValue,
                    };
                }

                xml.Append('<').Append(name).Append(attributes).Append('>');
                if (tag.IsConstructed)
                {
                    AppendXml(new AsnReader(content, AsnEncodingRules.BER), xml);
                }
                else if (tag.TagClass != TagClass.Universal || tag.TagValue == 4)
                {
                    xml.Append(Convert.ToBase64String(content.Span));
                }
                else if (tag.TagValue == 6)
                {
                    xml.Append(AsnDecoder.ReadObjectIdentifier(encoded.Span, AsnEncodingRules.BER, out _));
                }
                else if (IsString(tag.TagValue) || tag.TagValue == 23 || tag.TagValue == 24)
                {
                    string text;
                    try
                    {
                        text = IsString(tag.TagValue) ? AsnDecoder.ReadCharacterString(encoded.Span, AsnEncodingRules.BER, (UniversalTagNumber)tag.TagValue, out _) : Encoding.ASCII.GetString(content.Span);
                    }
                    catch (Exception)
                    {
                        text = Encoding.Latin1.GetString(content.Span);
                    }
                    xml.Append(SecurityElement.Escape(text));
                }
                else if (tag.TagValue == 3)
                {
                    xml.Append(Convert.ToHexString(content.Span.Slice(Math.Min(1, content.Length))));
                }
                else
                {
                    xml.Append(Convert.ToHexString(content.Span));
                }
                xml.Append("</").Append(name).Append('>');
            }
        }
    }
}

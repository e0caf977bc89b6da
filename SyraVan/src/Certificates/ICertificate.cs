/*
 * Declares the certificate abstraction used across the code. It exposes a Chilkat Cert and a
 * Bouncy Castle X509Certificate view of the same certificate, along with identity strings,
 * validity dates, revocation checks that go through an IRevocationChecker, and boolean type tests.
 * It extends IDisposable.
 */
using Chilkat;
using SyraVan.Validation;
using Org.BouncyCastle.X509;
using System;

namespace SyraVan.Certificates
{
    public interface ICertificate : IDisposable
    {
        Cert Cert { get; }
        string SerialNumber { get; }
        string Thumbprint { get; }
        string Dn { get; }
        string Cvr { get; }
        bool IsMatch(string certmail);
        bool HasPrivateKey();
        /// <summary>
        /// False for valid certificates. True if expired = valid to date older than now.
        /// </summary>
        bool Expired();

        /// <summary>
        /// The two flags have the same names as the throwOnError and
        /// threadUnableToCheckRevokedAsNotRevoked parameters of IRevocationChecker.IsRevoked, and
        /// the checker to use is supplied on each call.
        /// </summary>
        bool Revoked(bool throwOnError, bool threadUnableToCheckRevokedAsNotRevoked,IRevocationChecker revocationChecker);
        DateTime ValidTo();
        DateTime ValidFrom();
        /// <summary>
        /// TunnelmailCertificateMemCache.Get passes Time.Now() here and returns a cached
        /// certificate only when this is true.
        /// </summary>
        bool ValidDateTime(DateTime time);
        string GetDetailedInformation(IRevocationChecker revocationChecker);
        string GetValidationInformation(IRevocationChecker revocationChecker);
        string Name();
        string ToString();
        string GetSubjectSerialNumber();
        bool IsRidCert();
        bool IsPidCert();
        bool IsOces3EmployeeCertificate();
        bool IsVocesCert();
        string GetEmailAddress();
        bool IsOces2Cert();
        X509Certificate GetBouncyCertificate();
    }
}

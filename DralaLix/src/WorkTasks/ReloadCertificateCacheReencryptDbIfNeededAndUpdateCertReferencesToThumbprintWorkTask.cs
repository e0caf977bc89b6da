/*
 * Converts stored certificate references to thumbprints and, on request, reloads the certificate
 * cache and moves the database root password to a newer certificate. Execute can first rewrite two
 * system parameter types and two mailbox certificate fields through GetThumbprint. It then passes
 * the "default" customer's parameters to ReencryptDbIfNeeded. Both steps edit the loaded entity
 * objects in place and call databaseUpdateRepository.UpdateLatest when they change something.
 * Caught exceptions are not thrown out of Execute but appended to ErrorsDuringProcess, which is
 * recreated on every run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using SyraVan.Certificates;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using LorveTix.Services;
using MailBox = LorveTix.Entities.MailBox;

namespace DralaLix.WorkTasks
{
    [Service(typeof(ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask))]
    public class ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask : IWorkTask
    {
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly IMailBoxRepository mailBoxRepository;
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IRootPassword rootPasswordService;
        private readonly ICryptoService crypto;
        private readonly ICertificateService certificateService;

        public ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask()
        {
        }

        /// <summary>
        /// Holds the exceptions caught during the latest Execute, because Execute replaces the list
        /// at its start.
        /// </summary>
        public List<Exception> ErrorsDuringProcess { get; set; }
        /// <summary>
        /// When true, Execute loads the parameters of every customer and converts certificate
        /// references before the re-encryption check. When false, it loads only the "default"
        /// customer's parameters.
        /// </summary>
        public bool UpdateCertReferencesToThumbprint { get; set; }

        public ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask(ISystemParameterRepository systemParameterRepository, IMailBoxRepository mailBoxRepository, IDatabaseUpdateRepository databaseUpdateRepository, IRootPassword rootPasswordService, ICryptoService crypto, ICertificateService certificateService)
        {
            this.systemParameterRepository = systemParameterRepository;
            this.mailBoxRepository = mailBoxRepository;
            this.rootPasswordService = rootPasswordService;
            this.crypto = crypto;
            this.certificateService = certificateService;
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        public void Execute()
        {
            ErrorsDuringProcess = new List<Exception>();
            List<LorveTix.Entities.SystemParameter> systemParameters;
            if (UpdateCertReferencesToThumbprint)
            {
                // All customers are loaded because references are converted for each of them. The
                // later filter keeps the same objects, so any "default" conversion made here is
                // already visible to ReencryptDbIfNeeded.
                systemParameters = systemParameterRepository.GetAll().ToList();

                var systemParameterChanges = ChangeCertificateReferencesToThumbprintForSystemParemters(systemParameters);
                var mailboxChanges = ChangeMailboxCertificateReferencesToThumbprint();
                // Both conversions run before this test, so short-circuiting skips neither. A flag
                // is also true when a lookup failed, because changed is set before GetThumbprint,
                // so Reset and UpdateLatest run even if every rewrite threw.
                if (systemParameterChanges || mailboxChanges)
                {
                    certificateService.Reset();
                    databaseUpdateRepository.UpdateLatest(Time.Now());
                }
            }
            else // if (UpdateCertReferencesToThumbprint)
            {
                systemParameters = systemParameterRepository.GetAllByCustomer("default");
            }
            // Re-encryption concerns only the "default" customer's parameters. This filter narrows
            // the all-customer list built in the first branch.
            ReencryptDbIfNeeded(systemParameters.Where(s=>s.Customer== "default").ToList());
        }

        /// <summary>
        /// Returns true if any mailbox field needed rewriting, whether or not the rewrite
        /// succeeded. Each field has its own try block, so a failure on one field still lets the
        /// other field and the later mailboxes be processed.
        /// </summary>
        private bool ChangeMailboxCertificateReferencesToThumbprint()
        {
            var changed = false;
            foreach (MailBox mailBox in mailBoxRepository.GetAll().ToList())
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint))
                    {
                        // A value is rewritten when it is not a thumbprint, or when it is one but
                        // differs from its TrimmSpecialCharacters form. A blank value is left
                        // alone.
                        if (!mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint.IsThumbprint() || !mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint.Equals(mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint.TrimmSpecialCharacters(), StringComparison.Ordinal))
                        {
                            changed = true;
                            string existingValue = mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint;
                            string thumbprint = GetThumbprint(existingValue);
                            if (string.IsNullOrWhiteSpace(thumbprint))
                            {
                                // The catch below records this exception and moves on, and the
                                // field keeps its old value.
                                throw new Exception("Failed to identify the certificate Thumbprint for EboksRestAlternativeCertRfc822NameOrThumbprint on mailbox " + mailBox.DisplaySenderName + " for customerAlias " + mailBox.Customer + " with current value " + existingValue + " (trimmed: " + existingValue?.TrimmSpecialCharacters() + ")");
                            }
                            mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint = thumbprint;
                            LocalSerilogLogger.Information(null, "EboksRestAlternativeCertRfc822NameOrThumbprint updated on mailbox " + mailBox.DisplaySenderName + " for customerAlias " + mailBox.Customer + " to " + mailBox.EboksRestAlternativeCertRfc822NameOrThumbprint);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorsDuringProcess.Add(exception);
                }

                try
                {
                    if (!string.IsNullOrWhiteSpace(mailBox.SmtpClientCertificateThumbprint))
                    {
                        if (!mailBox.SmtpClientCertificateThumbprint.IsThumbprint() || !mailBox.SmtpClientCertificateThumbprint.Equals(mailBox.SmtpClientCertificateThumbprint.TrimmSpecialCharacters(), StringComparison.Ordinal))
                        {
                            changed = true;
                            string existingValue = mailBox.SmtpClientCertificateThumbprint;
                            string thumbprint = GetThumbprint(existingValue);
                            if (string.IsNullOrWhiteSpace(thumbprint))
                            {
                                throw new Exception("Failed to identify the certificate Thumbprint for SmtpClientCertificateThumbprint on mailbox " + mailBox.DisplaySenderName + " for customerAlias " + mailBox.Customer + " with current value " + existingValue + " (trimmed: " + existingValue?.TrimmSpecialCharacters() + ")");
                            }
                            mailBox.SmtpClientCertificateThumbprint = thumbprint;
                            LocalSerilogLogger.Information(null, "SmtpClientCertificateThumbprint updated on mailbox " + mailBox.DisplaySenderName + " for customerAlias " + mailBox.Customer + " to " + mailBox.SmtpClientCertificateThumbprint);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorsDuringProcess.Add(exception);
                }
            }
            return changed;
        }

        /// <summary>
        /// Only IxnebexAccessRfc822NameOrThumbprint and
        /// ExchangeRestCertificateRfc822NameOrThumbprint parameters are examined, for whichever
        /// customers the list holds. They use the same rewrite rule and error handling as the
        /// mailbox fields.
        /// </summary>
        private bool ChangeCertificateReferencesToThumbprintForSystemParemters(List<LorveTix.Entities.SystemParameter> systemParameters)
        {
            var changed = false;
            foreach (LorveTix.Entities.SystemParameter systemParameter in systemParameters.Where(s => s.ParameterType == SystemParameterType.IxnebexAccessRfc822NameOrThumbprint || s.ParameterType == SystemParameterType.ExchangeRestCertificateRfc822NameOrThumbprint))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(systemParameter.Value))
                    {
                        if (!systemParameter.Value.IsThumbprint() || !systemParameter.Value.Equals(systemParameter.Value.TrimmSpecialCharacters(), StringComparison.Ordinal))
                        {
                            changed = true;
                            string existingValue = systemParameter.Value;
                            string thumbprint = GetThumbprint(existingValue);
                            if (string.IsNullOrWhiteSpace(thumbprint))
                            {
                                throw new Exception($"Failed to identify the certificate Thumbprint for system parameter {systemParameter.ParameterType} for customerAlias {systemParameter.Customer} with current value {existingValue} (trimmed: {existingValue?.TrimmSpecialCharacters()})");
                            }
                            systemParameter.Value = thumbprint;
                            LocalSerilogLogger.Information(null, $"System parameter {systemParameter.ParameterType} for customerAlias {systemParameter.Customer} was updated from {existingValue} (trimmed: {existingValue?.TrimmSpecialCharacters()}) to thumbprint {systemParameter.Value}");
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorsDuringProcess.Add(exception);
                }
            }
            return changed;
        }

        /// <summary>
        /// Resolves a reference in one of three ways. A value containing "@" is looked up as a mail
        /// address in the Outlook store, and a null result comes back when nothing matches. A value
        /// that already passes IsThumbprint is only trimmed, and any other value is treated as a
        /// serial number. Callers turn a blank result into an exception and pass only non-blank
        /// values, so Contains never sees null.
        /// </summary>
        private string GetThumbprint(string existingValue)
        {
            if (existingValue.Contains("@"))
            {
                return certificateService.SingleCertLookupInOutlookStore(existingValue, false)?.Thumbprint;
            }
            else
            {
                if (existingValue.IsThumbprint())
                {
                    LocalSerilogLogger.Information(null, "The value " + existingValue + " is already a Thumbprint so the value is kept (as simple Ascii)!");
                    return existingValue.TrimmSpecialCharacters();
                }
                return certificateService.FindThumbprintFromSerial(existingValue);
            }
        }

        /// <summary>
        /// Works on the "default" parameters. RootPassword holds the root password encrypted for a
        /// certificate, IxnebexAccessRfc822NameOrThumbprint names that certificate, and
        /// IxnebexAccessAutoReencryptDb switches automatic re-encryption. Any exception is recorded
        /// in ErrorsDuringProcess instead of being thrown.
        /// </summary>
        private void ReencryptDbIfNeeded(List<LorveTix.Entities.SystemParameter> systemParameters)
        {
            try
            {
                LorveTix.Entities.SystemParameter previousDpAccessRfc822NameOrThumbprint = systemParameters.FirstOrDefault(p => p.ParameterType == SystemParameterType.RootPassword);
                LorveTix.Entities.SystemParameter dpAccessRfc822NameOrThumbprint = systemParameters.FirstOrDefault(p => p.ParameterType == SystemParameterType.IxnebexAccessRfc822NameOrThumbprint);
                LorveTix.Entities.SystemParameter dpDontUpdateDpAccessRfc822NameOrThumbprint = systemParameters.FirstOrDefault(p => p.ParameterType == SystemParameterType.IxnebexAccessAutoReencryptDb);

                // Without the encrypted password parameter, the certificate reference and a root
                // password from rootPasswordService, nothing can be re-encrypted, so every
                // parameter is left untouched.
                if (previousDpAccessRfc822NameOrThumbprint == null || dpAccessRfc822NameOrThumbprint == null || !rootPasswordService.HasPassword())
                {
                    return;
                }

                // This is true only when the value contains "@". The value is then a mail address,
                // which is looked up in the Outlook store, and any other value is treated as a
                // thumbprint.
                var dpValueIsThumprintOrEmail = dpAccessRfc822NameOrThumbprint.Value.Contains("@");

                ICertificate dpCert = dpValueIsThumprintOrEmail
                    ? certificateService.SingleCertLookupInOutlookStore(dpAccessRfc822NameOrThumbprint.Value, true)
                    : certificateService.FindCertificateFromThumbprint(dpAccessRfc822NameOrThumbprint.Value, false, false);

                LorveTix.Entities.SystemParameter reloadCertificateCache = systemParameters.FirstOrDefault(p => p.ParameterType == SystemParameterType.RequestCertificateCacheReloadAndReencryptDbIfNeeded);
                // Runs only when RequestCertificateCacheReloadAndReencryptDbIfNeeded is "true" in
                // any letter case. Setting the flag back to "false" makes the request run once.
                if (reloadCertificateCache != null && "true".Equals(reloadCertificateCache.Value, StringComparison.InvariantCultureIgnoreCase))
                {
                    LocalSerilogLogger.Information(null, "Start reloading certificates by clearing cache");
                    reloadCertificateCache.Value = "false";
                    // The cache is cleared before the newer-certificate search below, so that
                    // search does not depend on certificates cached earlier.
                    certificateService.Reset();
                    // Auto re-encryption is on when IxnebexAccessAutoReencryptDb is "true". When
                    // that parameter is absent, it is on when the enum member's
                    // DefaultDescriptionAttribute reads "true", so a stored "false" overrides that
                    // default.
                    if ((dpDontUpdateDpAccessRfc822NameOrThumbprint == null && "true".Equals(GetAttribute(SystemParameterType.IxnebexAccessAutoReencryptDb).Description, StringComparison.InvariantCultureIgnoreCase)) || "true".Equals(dpDontUpdateDpAccessRfc822NameOrThumbprint?.Value ?? "", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string emailAddress = dpCert.GetEmailAddress();
                        if (!string.IsNullOrWhiteSpace(emailAddress))
                        {
                            var certificateWithSameEmail = certificateService.FindCertInOutlookStore(emailAddress, true, true);
                            // A certificate for the same address with a different thumbprint
                            // becomes the replacement. If the search finds the current certificate
                            // or nothing, nothing changes.
                            if (certificateWithSameEmail != null && !dpCert.Thumbprint.Equals(certificateWithSameEmail.Thumbprint, StringComparison.InvariantCultureIgnoreCase))
                            {
                                var message = "A newer certificate referring to the same mail address used for securing the database has been found" +
                                              Environment.NewLine + "Converting from: " + dpCert +
                                              Environment.NewLine + "To: " + certificateWithSameEmail;
                                LocalSerilogLogger.Information(null, message);
                                // The root password is encrypted for the new certificate, and the
                                // reference is switched next, so both parameters then name the
                                // same certificate.
                                previousDpAccessRfc822NameOrThumbprint.Value = crypto.CertEncryptPassword(certificateWithSameEmail, rootPasswordService.GetPassword());
                                dpAccessRfc822NameOrThumbprint.Value = certificateWithSameEmail.Thumbprint;
                            }

                        }
                    }
                    // Runs whenever a reload was requested, even if no newer certificate was
                    // found, because the request flag itself changed.
                    databaseUpdateRepository.UpdateLatest(Time.Now());
                }
                else if (dpValueIsThumprintOrEmail)
                {
                    dpAccessRfc822NameOrThumbprint.Value = dpCert.Thumbprint;
                    LocalSerilogLogger.Information(null, "IxnebexAccessRfc822NameOrThumbprint updated to thumbprint");
                    databaseUpdateRepository.UpdateLatest(Time.Now());
                }
            }
            catch (Exception exception)
            {
                ErrorsDuringProcess.Add(exception);
            }
        }

        /// <summary>
        /// Finds the public static field of SystemParameterType whose value equals type and returns
        /// its DefaultDescriptionAttribute. GetValue ignores its argument for static fields, and
        /// First throws if the field or the attribute is absent.
        /// </summary>
        private DefaultDescriptionAttribute GetAttribute(SystemParameterType type)
        {
            return (DefaultDescriptionAttribute)typeof(SystemParameterType).GetFields(BindingFlags.Static | BindingFlags.Public).First(f => (SystemParameterType)f.GetValue(f) == type).GetCustomAttributes(typeof(DefaultDescriptionAttribute)).First();
        }
    }
}

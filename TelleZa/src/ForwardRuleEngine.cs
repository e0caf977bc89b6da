/*
 * Picks the forward rule that an email matches. The instance entry point gets a customer's rules
 * and a per-rule time limit from the data cache, sorts the rules by order and then by name, and
 * passes them to the static matcher. The matcher runs each enabled rule's checks on a background
 * task and waits up to the limit. It returns the first rule whose every set condition holds, or
 * null if none does. Rules that run too long are marked disabled and queued in the cache, and each
 * private helper tests one kind of condition against the email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Chilkat;
using DorneNia;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Types;
using BraraTor;
using DorneNia.Logging;

namespace TelleZa
{
    /// <summary>
    /// Holds only the three collaborators set in the constructor; the static MatchRules overload
    /// needs no instance and takes its collaborators as arguments.
    /// </summary>
    [Service(typeof(IForwardRuleEngine))]
    public class ForwardRuleEngine : IForwardRuleEngine
    {
        private readonly IDataAccessCache dataAccessCache;
        private readonly IPerformanceLog performanceLog;
        private readonly IDiagnosticImmediateErrorCache diagnosticImmediateErrorCache;

        public ForwardRuleEngine(IDataAccessCache dataAccessCache, IPerformanceLog performanceLog, IDiagnosticImmediateErrorCache diagnosticImmediateErrorCache)
        {
            this.dataAccessCache = dataAccessCache;
            this.performanceLog = performanceLog;
            this.diagnosticImmediateErrorCache = diagnosticImmediateErrorCache;
        }

        /// <summary>
        /// Tries rules in ascending RuleOrder, with ties broken by RuleName, and returns the first
        /// match. For example, rules (2,"b"), (1,"z") and (2,"a") are tried in the order z, a, b.
        /// The start and the outcome are written to the performance log.
        /// </summary>
        public ForwardRule MatchRules(Email email, PerformanceLogType logtype, string customerAlias)
        {
            performanceLog.AddInfo("Start ForwardRule engine", logtype, customerAlias);

            // Time limit in milliseconds that each rule's checks may take before the rule counts
            // as timed out.
            var maxExecuteionTimePerForwardRule = dataAccessCache.GetSystemParameterAsInt(SystemParameterType.ForwardRuleMaxExecutionTimeInMilliSec, customerAlias);
            var result = MatchRules(email, dataAccessCache.GetForwardRules(customerAlias).OrderBy(r => r.RuleOrder).ThenBy(r => r.RuleName).ToList(), maxExecuteionTimePerForwardRule, 
                dataAccessCache, diagnosticImmediateErrorCache, customerAlias);

            performanceLog.AddInfo("ForwardRule engine done: " + (result != null ? $"{result.RuleName} was matched" : "no match found"), logtype, customerAlias);
            return result;
        }

        /// <summary>
        /// Tries rules in list order and returns the first that matches, or null when none does or
        /// the list is empty. When customerAlias is null, any failure or timeout is thrown to the
        /// caller; otherwise it is logged and the next rule is tried. Null caches with a non-null
        /// alias turn a timeout into a logged error instead of disabling the rule.
        /// </summary>
        public static ForwardRule MatchRules(Chilkat.Email email, List<ForwardRule> forwardRules, int maxExecutionTimePerRule, IDataAccessCache dataAccessCache, 
            IDiagnosticImmediateErrorCache diagnosticImmediateErrorCache, string customerAlias)
        {
            foreach (var forwardRule in forwardRules)
            {
                try
                {
                    if (forwardRule.Disabled)
                        continue;

                    // The checks run as a task that returns a (match, exception) pair, so the
                    // caller can stop waiting after the limit and gets exceptions back as values
                    // rather than as a faulted task.
                    var factory = new TaskFactory<(bool matchResult, Exception ex)>();
                    var task = factory.StartNew(() =>
                    {
                        try
                        {
                            // Test each selection, AND logic
                            bool emptyRule = false;
                            // A rule with no condition of any kind is flagged as empty and never
                            // matches. Body and Subject count as set when non-null, and the string
                            // conditions count as set when not blank.
                            if (forwardRule.Body == null && forwardRule.Subject == null && string.IsNullOrWhiteSpace(forwardRule.From) &&
                                string.IsNullOrWhiteSpace(forwardRule.OriginalFrom) && string.IsNullOrWhiteSpace(forwardRule.Recipients) &&
                                ((forwardRule.Headers == null || forwardRule.Headers.Count == 0) && (forwardRule.Files == null || forwardRule.Files.Count == 0)))
                            {
                                emptyRule = true;
                            }


                            if (!emptyRule)
                            {
                                // Each set condition must hold: the first failing one ends the
                                // check with no match, and unset conditions are skipped.
                                if (!string.IsNullOrWhiteSpace(forwardRule.From))
                                {
                                    if (!FromRule(forwardRule, email))
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                if (!string.IsNullOrWhiteSpace(forwardRule.OriginalFrom))
                                {
                                    if (!OriginalFromRule(forwardRule, email))
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                if (!string.IsNullOrWhiteSpace(forwardRule.Recipients))
                                {
                                    if (!RecipientRule(forwardRule, email))
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                if (forwardRule.Body != null)
                                {
                                    if (!BodyRule(forwardRule.Body, email))
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                if (forwardRule.Subject != null)
                                {
                                    if (!SubjectRule(forwardRule.Subject, email))
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                // Every header condition must match: the flag is raised at the
                                // first header condition that fails, which fails the whole rule.
                                // An empty Headers list passes.
                                if (forwardRule.Headers != null)
                                {
                                    bool headerMatch = false;
                                    foreach (var header in forwardRule.Headers)
                                    {
                                        if (!HeaderRule(header, email))
                                        {
                                            headerMatch = true;
                                            break;
                                        }
                                    }
                                    if (headerMatch)
                                        return (matchResult: false, ex: (Exception)null);
                                }
                                // Each file condition needs some attachment that satisfies it, and
                                // the first unmet condition fails the rule. An empty Files list
                                // passes.
                                if (forwardRule.Files != null)
                                {
                                    bool attachmentMatch = false;
                                    foreach (var file in forwardRule.Files)
                                    {
                                        if (!FileRule(file, email))
                                        {
                                            attachmentMatch = true;
                                            break;
                                        }
                                    }
                                    if (attachmentMatch)
                                        return (matchResult: false, ex: (Exception)null);
                                }

                                return (matchResult: true, ex: (Exception)null);
                            }

                            return (matchResult: false, ex: (Exception)null);
                        }
                        catch (Exception e)
                        {
                            return (matchResult: false, ex: e);
                        }
                    });

                    // Wait returns false when the task is still running after the given
                    // milliseconds, and the rule is then treated as timed out.
                    if (!task.Wait(maxExecutionTimePerRule))
                    {
                        // If taking to long to handle that rule, we disable the rule
                        if (customerAlias != null && dataAccessCache != null && diagnosticImmediateErrorCache != null)
                        {
                            // When the alias and both caches are present, the timeout is logged
                            // and reported as an immediate diagnostic error. The rule is then
                            // disabled and queued in the cache, and the next rule is tried.
                            // Otherwise the exception below goes to the outer handler.
                            var msg = $"ForwardRule did not complete within specific max execution time (ForwardRuleMaxExecutionTimeInMilliSec), Rule will be disabled: {forwardRule.RuleName}";
                            LocalSerilogLogger.Error(customerAlias, msg);
                            diagnosticImmediateErrorCache.AddMailDiagnosticError(ImmediateErrorType.ForwardRuleIssue, msg, customerAlias);

                            // Save in cache that we need to disable
                            forwardRule.Disabled = true;
                            forwardRule.Comment = "Disabled by IXNEBEX: exceeded max execution time!";
                            // Disabled is already set, so if this same instance is passed in
                            // again, the check at the top of the loop skips it.
                            dataAccessCache.AddFailedRulesMarkedToBeDisabled(forwardRule, customerAlias);
                            continue;
                        }
                        else
                            throw new Exception($"ForwardRule did not complete within specific max execution time (ForwardRuleMaxExecutionTimeInMilliSec): {forwardRule.RuleName}");
                    }

                    // Reached only after the task has finished, so Result does not block.
                    var (matchResult, ex) = task.Result;
                    // An exception from the checks is wrapped with the rule name and rethrown into
                    // the outer handler.
                    if (ex != null)
                        throw new Exception($"Handling rule {forwardRule.RuleName} failed", ex);

                    if (matchResult)
                        return forwardRule;
                }
                catch (Exception e)
                {
                    // The logger takes the alias, so without one the error propagates and stops
                    // the loop; with one, it is logged and matching continues with the next rule.
                    if (customerAlias == null)
                        throw;

                    LocalSerilogLogger.Error(e, customerAlias, $"Unexpected error for rule {forwardRule.RuleName}");
                }
            }

            return null;
        }
        
        /// <summary>
        /// Gathers the To, Cc and Bcc addresses. In regex mode one matching address is enough.
        /// Otherwise every semicolon-separated address in the rule must equal some recipient,
        /// ignoring case. For example, "a@x;b@x" passes with To a@x and Cc b@x but fails if b@x is
        /// absent. A rule string made only of separators yields no addresses and passes.
        /// </summary>
        private static bool RecipientRule(ForwardRule rule, Email email)
        {
            var recipients = Mail.GetToAdd(email).Concat(Mail.GetCcAdd(email)).Concat(Mail.GetBccAdd(email)).ToList();

            if (rule.RecipientIsRegEx)
            {
                foreach (var recipient in recipients)
                    if (Regex.Match(recipient, rule.Recipients, RegexOptions.IgnoreCase).Success)
                        return true;

                return false;
            }
            else
            {
                foreach (var toAdd in rule.Recipients.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList())
                    if (recipients.All(r => !r.Equals(toAdd, StringComparison.InvariantCultureIgnoreCase)))
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Tests the address from Mail.GetOriginalFromAddress by case-insensitive regex search, or
        /// by whole-string equality ignoring case.
        /// </summary>
        private static bool OriginalFromRule(ForwardRule rule, Email email)
        {
            var original = Mail.GetOriginalFromAddress(email);

            if (rule.OriginalFromIsRegEx)
            {
                if (Regex.Match(original, rule.OriginalFrom, RegexOptions.IgnoreCase).Success)
                    return true;
            }
            else
            {
                if (rule.OriginalFrom.Equals(original, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same as OriginalFromRule but against the From address; a plain value must equal the
        /// whole address, not just part of it.
        /// </summary>
        private static bool FromRule(ForwardRule rule, Email email)
        {
            var from = Mail.GetFromAddress(email);

            if (rule.FromIsRegEx)
            {
                if (Regex.Match(from, rule.From, RegexOptions.IgnoreCase).Success)
                    return true;
            }
            else
            {
                if (rule.From.Equals(from, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The content must be found in the body, by regex search or case-insensitive substring,
        /// and the optional exception must not be. For example, content "invoice" with exception
        /// "reminder" rejects the body "Invoice reminder".
        /// </summary>
        private static bool BodyRule(ForwardRuleBody rule, Email email)
        {
            var body = email.Body;
            if (rule.BodyContentIsRegex)
            {
                if (Regex.Match(body, rule.BodyContent, RegexOptions.IgnoreCase).Success)
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.BodyContentException))
                        if (Regex.Match(body, rule.BodyContentException, RegexOptions.IgnoreCase).Success)
                            return false;

                    return true;
                }
            }
            else
            {
                // Both sides are lowercased so the plain search ignores case like the regex
                // branch.
                if (body.ToLowerInvariant().Contains(rule.BodyContent.ToLowerInvariant()))
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.BodyContentException))
                        if (body.ToLowerInvariant().Contains(rule.BodyContentException.ToLowerInvariant()))
                            return false;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same content-then-exception test as BodyRule, applied to the subject.
        /// </summary>
        private static bool SubjectRule(ForwardRuleSubject rule, Email email)
        {
            var subject = email.Subject;
            if (rule.SubjectContentIsRegex)
            {
                if (Regex.Match(subject, rule.SubjectContent, RegexOptions.IgnoreCase).Success)
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.SubjectContentException))
                        if (Regex.Match(subject, rule.SubjectContentException, RegexOptions.IgnoreCase).Success)
                            return false;

                    return true;
                }
            }
            else
            {
                if (subject.ToLowerInvariant().Contains(rule.SubjectContent.ToLowerInvariant()))
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.SubjectContentException))
                        if (subject.ToLowerInvariant().Contains(rule.SubjectContentException.ToLowerInvariant()))
                            return false;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true at the first attachment whose name and content both pass, each test with
        /// its own optional exception. With no attachments it returns false. Content is read only
        /// for attachments whose name passed.
        /// </summary>
        private static bool FileRule(ForwardRuleFile rule, Email email)
        {
            for (int i = 0; i < email.NumAttachments; i++)
            {
                var fileName = email.GetAttachmentFilename(i);

                // First test files name
                bool filenameMatch = false;
                if (rule.FileNameIsRegex)
                {
                    if (Regex.Match(fileName, rule.FileName, RegexOptions.IgnoreCase).Success)
                        if (string.IsNullOrWhiteSpace(rule.FileNameException) || !Regex.Match(fileName, rule.FileNameException, RegexOptions.IgnoreCase).Success)
                            filenameMatch = true;
                }
                else
                {
                    if (fileName.ToLowerInvariant().Contains(rule.FileName.ToLowerInvariant()))
                        if (string.IsNullOrWhiteSpace(rule.FileNameException) || !fileName.ToLowerInvariant().Contains(rule.FileNameException.ToLowerInvariant()))
                            filenameMatch = true;
                }

                // If matched by name also check content
                if (filenameMatch)
                {
                    // The attachment bytes are decoded as UTF-8 so the content test works on text.
                    var text = Encoding.UTF8.GetString(email.GetAttachmentData(i));

                    if (rule.FileContentIsRegex)
                    {
                        if (Regex.Match(text, rule.FileContent, RegexOptions.IgnoreCase).Success)
                            if (string.IsNullOrWhiteSpace(rule.FileContentException) || !Regex.Match(text, rule.FileContentException, RegexOptions.IgnoreCase).Success)
                                return true;
                    }
                    else
                    {
                        if (text.ToLowerInvariant().Contains(rule.FileContent.ToLowerInvariant()))
                            if (string.IsNullOrWhiteSpace(rule.FileContentException) || !text.ToLowerInvariant().Contains(rule.FileContentException.ToLowerInvariant()))
                                return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A header missing from the email fails the condition; otherwise content and exception are
        /// tested against its value as in BodyRule.
        /// </summary>
        private static bool HeaderRule(ForwardRuleHeader rule, Email email)
        {
            var header = email.GetHeaderField(rule.HeaderName);
            if (header == null)
                return false;
            if (rule.HeaderValueIsRegex)
            {
                if (Regex.Match(header, rule.HeaderValueContent, RegexOptions.IgnoreCase).Success)
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.HeaderValueContentException))
                        if (Regex.Match(header, rule.HeaderValueContentException, RegexOptions.IgnoreCase).Success)
                            return false;

                    return true;
                }
            }
            else
            {
                if (header.ToLowerInvariant().Contains(rule.HeaderValueContent.ToLowerInvariant()))
                {
                    // Exceptions
                    if (!string.IsNullOrWhiteSpace(rule.HeaderValueContentException))
                        if (header.ToLowerInvariant().Contains(rule.HeaderValueContentException.ToLowerInvariant()))
                            return false;

                    return true;
                }
            }

            return false;
        }
    }
}

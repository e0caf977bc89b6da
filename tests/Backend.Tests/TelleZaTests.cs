/*
 * These tests check forward-rule matching on one mail. The Start fixture builds the program's
 * container and databases and puts a new self-signed certificate in the current user's store. It
 * then initializes with DralaLixTests' root password and that certificate's thumbprint, adds
 * customer Alias with internal domain firma.dk, and loads the cache. Its Dispose undoes the
 * customer, rules and certificate. Tests parse a fixed MIME mail into a Chilkat Email and build
 * rules with small helpers. They then match through the static MatchRules without caches, through
 * the container's IForwardRuleEngine, or through the program's match-rule command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BraraTor;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using Chilkat;
using DorneNia.EnumTypes;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using TelleZa;
using Xunit;
using static Backend.Tests.Commands;
using SystemParameter = DralaLix.WorkTasks.SystemParameter;

namespace Backend.Tests;

/// <summary>
/// Forward-rule matching of TelleZa: the job through the start's container and cache, then the
/// rules of ForwardRuleEngine on one mail. Sets the root password and replaces the stored customer
/// list, so it shares the "Root password" collection with DralaLixTests.
/// </summary>
[Collection("Root password")]
public class TelleZaTests : IClassFixture<TelleZaTests.Start>
{
    /// <summary>
    /// xUnit builds one Start for the whole class and hands the same instance to every test, so
    /// customer Alias and its saved rules are shared between tests.
    /// </summary>
    private readonly Start s;

    public TelleZaTests(Start start) => s = start;

    /// <summary>
    /// The start's container and cache with customer Alias (internal domain firma.dk). The shared
    /// test database's root password (DralaLixTests') is put under a certificate of this class's
    /// own, as the parameters the cache loads are decrypted with it.
    /// </summary>
    public sealed class Start : IDisposable
    {
        public readonly WindsorContainer Container;
        /// <summary>
        /// Two letters plus the first 10 hex digits of a new GUID make a 12-character alias, so
        /// each run adds a customer that is not yet in the stored list.
        /// </summary>
        public readonly string Alias = "fr" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Kept so Dispose can remove this exact certificate from the store it was added to.
        /// </summary>
        private readonly X509Certificate2 certificate;

        public Start()
        {
            Program.InitializeLogging();
            Container = Program.CreateContainer();
            // InitializeDatabases works on the container just created, so CreateContainer must
            // come first.
            Program.InitializeDatabases(Container);
            // The subject carries an E= mail address, and the 2048-bit RSA key is signed with
            // SHA-256 and PKCS#1 padding; only the resulting thumbprint is passed on below.
            var request = new CertificateRequest("CN=TelleZa tests, E=tellezatests@firma.dk", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity starts one day back, so the certificate is already valid when
            // InitializeWorkTask runs moments later.
            certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            // Added to the store before InitializeWorkTask refers to it by thumbprint.
            Store(store => store.Add(certificate));
            // xUnit never gets an object to dispose when this constructor throws, so a failing
            // step cleans up here and then rethrows.
            try
            {
                Run(new InitializeWorkTask { Password = DralaLixTests.Start.RootPassword, IxnebexAccessRfc822NameOrThumbprint = certificate.Thumbprint });
                var customers = Run(new GetAllCustomersWorkTask()).Customers;
                // SaveAllCustomersWorkTask writes the whole list, so the list read above is
                // written back with "default" added when it is absent.
                if (!customers.Exists(c => c.Alias == "default")) customers.Add(new Customer { Alias = "default", Id = "default", Name = "Standard" });
                // Id and Alias are both the generated alias, e.g. "fr0123456789".
                customers.Add(new Customer { Alias = Alias, Id = Alias, Name = "Kunde " + Alias });
                Run(new SaveAllCustomersWorkTask { Customers = customers });
                Run(new SaveAllSystemParametersWorkTask { Customer = Alias, SystemParameters = new List<SystemParameter> { new SystemParameter { SystemParameterType = SystemParameterType.InternalDomains, Value = "firma.dk", Changed = true } } });
                // The cache is loaded only after the customer and its parameter are saved, so it
                // holds both.
                Program.LoadCache(Container);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// A new IWorkManager is resolved per call, and the task it returns is read for results
        /// such as Customers.
        /// </summary>
        public T Run<T>(T task) where T : class => Container.Resolve<IWorkManager>().Execute(task);

        /// <summary>
        /// The store is opened read-write for the change and closed when the using block disposes
        /// it.
        /// </summary>
        private static void Store(Action<X509Store> change)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }

        /// <summary>
        /// Rules are emptied before the customer leaves the list; the finally block still removes
        /// the certificate and disposes the container if either work task throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Run(new SaveAllForwardRulesWorkTask { Customer = Alias, ForwardRules = new() });
                Run(new SaveAllCustomersWorkTask { Customers = Run(new GetAllCustomersWorkTask()).Customers.Where(c => c.Alias != Alias).ToList() });
            }
            finally
            {
                Store(store => store.Remove(certificate));
                Container.Dispose();
            }
        }
    }

    /// <summary>
    /// From carries a display name and mixed case, and Cc a display name, so address extraction and
    /// case folding are exercised; To and Bcc are bare.
    /// </summary>
    private const string Addresses = "From: Anne <A@Kunde.dk>\nSender: sek@kunde.dk\nTo: jura@firma.dk\nCc: Post <post@firma.dk>\nBcc: arkiv@firma.dk\n";
    /// <summary>
    /// NoSender lacks a Sender header, and BadSender adds one that is not an address; both test
    /// OriginalFrom's fallback to From.
    /// </summary>
    private const string NoSender = "From: Anne <A@Kunde.dk>\nTo: jura@firma.dk\n", BadSender = "Sender: ikke en adresse\n" + NoSender;

    /// <summary>
    /// A mail with the given address headers, subject "Ny Kontrakt nr. 42", headers X-Afdeling and
    /// X-Ref (25 a's and '!', on which "(a+)+$" backtracks for seconds), a body and two
    /// text attachments.
    /// </summary>
    private static Email Mail(string addresses = Addresses, string subject = "Ny Kontrakt nr. 42")
    {
        var email = new Email();
        // SetFromMimeText must report success, or every later assertion would run on an empty
        // mail; parts are split on boundary "b": a body, then kontrakt.txt and bilag.txt.
        Assert.True(email.SetFromMimeText(addresses + $"Subject: {subject}\nX-Afdeling: Jura Nord\nX-Ref: {new string('a', 25)}!\n" +
            "MIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b\"\n\n--b\nContent-Type: text/plain\n\nKontrakten er vedlagt.\nMvh Jura\n" +
            "--b\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"kontrakt.txt\"\n\nAftale om levering\n" +
            "--b\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"bilag.txt\"\n\nUnderskrevet af begge parter\n--b--\n"));
        return email;
    }

    private static ForwardRule Rule(string name, int order = 0, string subject = null) =>
        new ForwardRule { RuleName = name, RuleOrder = order, Mailaddresses = name.ToLower().Replace(' ', '.') + "@firma.dk", Subject = subject == null ? null : new ForwardRuleSubject { SubjectContent = subject } };

    private static ForwardRuleHeader Header(string name, string content, string exception = null, bool regex = false) =>
        new ForwardRuleHeader { HeaderName = name, HeaderValueContent = content, HeaderValueContentException = exception, HeaderValueIsRegex = regex };

    private static ForwardRuleFile File(string name, string content, string nameException = null, bool nameRegex = false, string contentException = null, bool contentRegex = false) =>
        new ForwardRuleFile { FileName = name, FileNameException = nameException, FileNameIsRegex = nameRegex, FileContent = content, FileContentException = contentException, FileContentIsRegex = contentRegex };

    /// <summary>The static overload as the configuration client calls it: no caches, no alias, so errors reach the caller.</summary>
    private static ForwardRule Match(Email email, params ForwardRule[] rules) => ForwardRuleEngine.MatchRules(email, rules.ToList(), 10000, null, null, null);

    /// <summary>
    /// Success means MatchRules returned this very rule object; with no mail given, the default
    /// Mail() is used.
    /// </summary>
    private static bool Matches(ForwardRule rule, Email email = null) => Match(email ?? Mail(), rule) == rule;

    [Fact]
    public void MatchRuleFindsTheSavedRuleThatMatchesAndSkipsABrokenOne()
    {
        // "([" is not a valid pattern, so this rule fails once it is treated as a regex.
        var bad = Rule("Bad regex", 3, "([");
        bad.Subject.SubjectContentIsRegex = true;
        // Four rules with orders 1 to 4 replace the customer's saved rules; the broken one sits
        // between Kontrakt and Hilsen.
        s.Run(new SaveAllForwardRulesWorkTask { Customer = s.Alias, ForwardRules = new() { Rule("Faktura", 1, "faktura"), Rule("Kontrakt", 2, "kontrakt"), bad, Rule("Hilsen", 4, "hilsen") } });

        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
        try
        {
            // Each call overwrites the same file with a mail that differs only in subject, runs
            // the program, and returns its trimmed standard output.
            string Matched(string subject)
            {
                System.IO.File.WriteAllText(file, Mail(subject: subject).GetMime());
                var (exitCode, output, _) = RunProgram("match-rule", s.Alias, file);
                Assert.Equal(0, exitCode);
                return output.Trim();
            }
            // "Ny kontrakt" hits Kontrakt, "Tilbud" hits no subject rule, and "Hilsen fra Anne"
            // must get past the broken rule to reach Hilsen with exit code 0.
            Assert.Equal(("Rule 1 Kontrakt () forwards to kontrakt@firma.dk", "No rule matched", "Rule 3 Hilsen () forwards to hilsen@firma.dk"), (Matched("Ny kontrakt"), Matched("Tilbud"), Matched("Hilsen fra Anne")));
        }
        finally
        {
            // Runs even when an assertion fails, so no temp file is left behind.
            System.IO.File.Delete(file);
        }
    }

    [Theory]
    [InlineData("Recipients", "JURA@firma.dk;arkiv@firma.dk", false, Addresses, true)] // To and Bcc pooled, case ignored
    [InlineData("Recipients", "jura@firma.dk;ny@firma.dk", false, Addresses, false)]   // every listed address must be there
    [InlineData("Recipients", "ura@firma.dk", false, Addresses, false)]                // whole address, no substring
    [InlineData("Recipients", "^post@", true, Addresses, true)]                         // regex: one recipient (Cc) is enough
    [InlineData("Recipients", "^ny@", true, Addresses, false)]
    [InlineData("From", "a@kunde.dk", false, Addresses, true)]                          // address out of "Name <...>", case ignored
    [InlineData("From", "sek@kunde.dk", false, Addresses, false)]                       // Sender is not From
    [InlineData("From", @"@KUNDE\.dk$", true, Addresses, true)]
    [InlineData("OriginalFrom", "sek@kunde.dk", false, Addresses, true)]                // a valid Sender wins
    [InlineData("OriginalFrom", "a@kunde.dk", false, Addresses, false)]
    [InlineData("OriginalFrom", "a@kunde.dk", false, NoSender, true)]                   // no Sender: From
    [InlineData("OriginalFrom", "a@kunde.dk", false, BadSender, true)]                  // invalid Sender: From
    [InlineData("OriginalFrom", "^sek@", true, Addresses, true)]
    public void AddressRules(string field, string value, bool regex, string addresses, bool expected)
    {
        var rule = Rule("Adresse");
        // The value and its regex flag are set together on whichever of the three address fields
        // the case names.
        if (field == "Recipients") (rule.Recipients, rule.RecipientIsRegEx) = (value, regex);
        else if (field == "From") (rule.From, rule.FromIsRegEx) = (value, regex);
        else (rule.OriginalFrom, rule.OriginalFromIsRegEx) = (value, regex);
        Assert.Equal(expected, Matches(rule, Mail(addresses)));
    }

    [Theory]
    [InlineData("Subject", "KONTRAKT", " ", false, true)]             // plain: substring, case ignored, blank exception ignored
    [InlineData("Subject", "kontrakt", "NR. 42", false, false)]       // plain exception
    [InlineData("Subject", @"kontrakt\s+nr\.\s*\d+", "faktura", true, true)]
    [InlineData("Subject", "^ny", @"\d{2}", true, false)]             // regex exception
    [InlineData("Subject", "faktura", null, false, false)]
    [InlineData("Body", "VEDLAGT", " ", false, true)]
    [InlineData("Body", "vedlagt", "MVH", false, false)]
    [InlineData("Body", @"kontrakten\s+er", "faktura", true, true)]
    [InlineData("Body", @"vedlagt\.", "m.h", true, false)]
    [InlineData("Body", "faktura", null, true, false)]
    [InlineData("X-Afdeling", "JURA", " ", false, true)]
    [InlineData("x-afdeling", "jura", "NORD", false, false)]
    [InlineData("X-Afdeling", @"^jura\s+n", "syd", true, true)]
    [InlineData("X-Afdeling", "jura", "n.rd", true, false)]
    [InlineData("X-Afdeling", "syd", null, false, false)]
    [InlineData("X-Mangler", ".*", null, true, false)]                // a missing header never matches
    public void SubjectBodyAndHeaderRules(string field, string content, string exception, bool regex, bool expected)
    {
        var rule = Rule("Indhold");
        // Any field other than Subject or Body becomes a single header rule with that header name;
        // the "x-afdeling" case shows header names match regardless of case.
        if (field == "Subject") rule.Subject = new ForwardRuleSubject { SubjectContent = content, SubjectContentException = exception, SubjectContentIsRegex = regex };
        else if (field == "Body") rule.Body = new ForwardRuleBody { BodyContent = content, BodyContentException = exception, BodyContentIsRegex = regex };
        else rule.Headers = new List<ForwardRuleHeader> { Header(field, content, exception, regex) };
        Assert.Equal(expected, Matches(rule));
    }

    [Theory]
    [InlineData("KONTRAKT", null, false, "LEVERING", null, false, true)]         // plain, case ignored
    [InlineData("kontrakt", null, false, "underskrevet", null, false, false)]   // name and content in the same attachment
    [InlineData(".txt", "kontrakt", false, "underskrevet", null, false, true)]   // name exception skips kontrakt.txt, bilag.txt matches
    [InlineData(".txt", "kontrakt", false, "aftale", null, false, false)]
    [InlineData(@"\.txt$", "^kon", true, "aftale", null, false, false)]          // regex name exception
    [InlineData(@"^bilag\.", @"\.pdf$", true, @"under\w+", @"kun\s", true, true)]
    [InlineData(@"\.txt$", null, true, "aftale", "LEVERING", false, false)]      // plain content exception
    [InlineData(@"\.txt$", null, true, @"af\s", "begge", true, false)]           // regex content exception
    public void FileRules(string name, string nameException, bool nameRegex, string content, string contentException, bool contentRegex, bool expected)
    {
        var rule = Rule("Fil");
        // One file rule; the cases show name and content must hold in the same attachment, and an
        // excepted name lets the other attachment be tried.
        rule.Files = new List<ForwardRuleFile> { File(name, content, nameException, nameRegex, contentException, contentRegex) };
        Assert.Equal(expected, Matches(rule));
    }

    /// <summary>
    /// Each case holds a factory rather than a rule, so every run builds new objects, and
    /// Assert.Same compares against exactly those instances.
    /// </summary>
    public static TheoryData<string, Func<ForwardRule>, bool> Combined => new()
    {
        { "no criteria match nothing", () => Rule("Tom"), false },
        { "a disabled rule is skipped", () => { var r = Rule("Slaaet fra", 0, "kontrakt"); r.Disabled = true; return r; }, false },
        { "every criterion must hold", () => { var r = Rule("Og", 0, "kontrakt"); r.From = "b@kunde.dk"; return r; }, false },
        { "every header rule must hold", () => { var r = Rule("Headers"); r.Headers = new() { Header("X-Afdeling", "jura"), Header("X-Afdeling", "syd") }; return r; }, false },
        { "every file rule must hold", () => { var r = Rule("Filer"); r.Files = new() { File("kontrakt", "aftale"), File("bilag", "aftale") }; return r; }, false },
        { "all hold", () => new ForwardRule
        {
            RuleName = "Alle", Mailaddresses = "alle@firma.dk", From = "a@kunde.dk", OriginalFrom = "sek@kunde.dk", Recipients = "post@firma.dk",
            Subject = new ForwardRuleSubject { SubjectContent = "kontrakt" }, Body = new ForwardRuleBody { BodyContent = "vedlagt" },
            Headers = new() { Header("X-Afdeling", "jura"), Header("Subject", "nr. 42") }, Files = new() { File("kontrakt", "aftale"), File("bilag", "begge") }
        }, true },
    };

    /// <summary>The rule under test comes first, a rule that matches any mail second; the first match wins.</summary>
    [Theory]
    [MemberData(nameof(Combined))]
    public void RuleCombinationsAndTheFirstMatchWins(string _, Func<ForwardRule> rule, bool firstWins)
    {
        // next matches the default subject "Ny Kontrakt nr. 42" at order 1, so it is returned
        // whenever the rule under test fails.
        ForwardRule first = rule(), next = Rule("Naeste", 1, "kontrakt");
        Assert.Same(firstWins ? first : next, Match(Mail(), first, next));
    }

    [Fact]
    public void RulesRunByOrderThenName()
    {
        var cache = s.Container.Resolve<IDataAccessCache>();
        // D (order 0) does not match, A and B (order 1) both do, and C has order 2, so A is
        // expected: ties in order go to the name.
        cache.Update(new List<ForwardRule> { Rule("C", 2, "kontrakt"), Rule("B", 1, "kontrakt"), Rule("A", 1, "kontrakt"), Rule("D", 0, "faktura") }, s.Alias);
        // The engine is resolved inside a scope, as the container test resolves every service
        // inside one.
        using (s.Container.BeginScope())
        {
            Assert.Equal("A", s.Container.Resolve<IForwardRuleEngine>().MatchRules(Mail(), PerformanceLogType.OutsideNormalMailProcess, s.Alias).RuleName);
        }
    }

    [Fact]
    public void ARuleOverTheTimeLimitIsDisabledReportedAndSkipped()
    {
        var cache = s.Container.Resolve<IDataAccessCache>();
        var errors = s.Container.Resolve<IDiagnosticImmediateErrorCache>();
        var slow = Rule("Langsom");
        // X-Ref holds 25 a's and a '!', so "(a+)+$" backtracks far past the 500 ms limit given
        // below.
        slow.Headers = new() { Header("X-Ref", "(a+)+$", null, true) };
        var next = Rule("Naeste", 1, "kontrakt");

        // With the cache, the error cache and an alias supplied, the timed-out rule is skipped and
        // next is returned instead of an exception being thrown.
        Assert.Same(next, ForwardRuleEngine.MatchRules(Mail(), new List<ForwardRule> { slow, next }, 500, cache, errors, s.Alias));
        Assert.Equal((true, "Disabled by IXNEBEX: exceeded max execution time!"), (slow.Disabled, slow.Comment));
        // The cache records the slow rule as failed and to be disabled.
        Assert.Same(slow, Assert.Single(cache.GetFailedRulesMarkedToBeDisabled(s.Alias)));
        // The immediate error is cleared so later tests that share the customer do not see it.
        errors.ClearImmediateErrors(s.Alias);
    }

    /// <summary>Without a customer alias (the configuration client's test) a failing rule stops the run with its error.</summary>
    [Theory]
    [InlineData("(a+)+$", 500, "ForwardRule did not complete within specific max execution time (ForwardRuleMaxExecutionTimeInMilliSec): Fejl")]
    [InlineData("([", 10000, "Handling rule Fejl failed")]
    public void WithoutACustomerAFailingRuleReachesTheCaller(string pattern, int maxTime, string message)
    {
        var rule = Rule("Fejl");
        // Null caches and alias make the failure reach the caller: a timeout gives its own
        // message, while an invalid pattern gives "Handling rule Fejl failed".
        rule.Headers = new() { Header("X-Ref", pattern, null, true) };
        var e = Assert.ThrowsAny<Exception>(() => ForwardRuleEngine.MatchRules(Mail(), new List<ForwardRule> { rule, Rule("Naeste", 1, "kontrakt") }, maxTime, null, null, null));
        Assert.Equal(message, e.Message);
    }
}

/*
 * Integration tests that drive the backend in two ways: in-process, through the fixture's
 * container and work manager, and as a separate dotnet process running the serve, mail and task
 * commands through RunProgram. One fixture builds the container, initializes the databases and the
 * root password, and loads the cache for every test in the class. Tests that need stored data add
 * a customer to the stored list and remove it again in a finally block. Cache-only tests use a
 * fresh random alias, so no test sees another's customer. The mail model is exercised on
 * hand-written MIME text, and the mail command on temporary .eml files whose printed report is
 * matched line by line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using BraraTor;
using Castle.Windsor;
using DorneNia.EnumTypes;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using IXNEBEXRestCaching;
using MimeKit;
using Newtonsoft.Json;
using MimeKit.Cryptography;
using SyraVan.Crypto;
using Xunit;
using static Backend.Tests.Commands;
using static DorneNia.EnumTypes.MailBoxType;
using static DorneNia.EnumTypes.SystemParameterType;
using MailBox = DorneNia.Types.MailBox;
using SystemParameter = DralaLix.WorkTasks.SystemParameter;

namespace Backend.Tests;

/// <summary>
/// Parts BraraTor (per-customer cache, mail model) and IXNEBEXRestCaching (REST cache): the
/// jobs serve, mail and the customer-portal log through the start, then the cache's and the mail
/// model's rules. Sets the root password and replaces the stored customer list, so it shares the
/// "Root password" collection with DralaLixTests.
/// </summary>
[Collection("Root password")]
public class BraraTorTests : IClassFixture<BraraTorTests.Start>
{
    /// <summary>
    /// The four addresses used in the test mails; the mail command's report and the model's
    /// recipient lists are checked against exactly these values.
    /// </summary>
    private const string From = "jens@nord.braratest", Sender = "sekretariat@nord.braratest", To = "anne@syd.braratest", Cc = "ole@syd.braratest";
    private readonly Start s;

    public BraraTorTests(Start start) => s = start;

    /// <summary>
    /// The start's container with the cache loaded; the shared database's root password (DralaLixTests')
    /// under a certificate of this class's own, as the portal key is a secure parameter.
    /// </summary>
    public sealed class Start : IDisposable
    {
        /// <summary>
        /// Shared by every test in the class; Run and Cache resolve their services from it on each
        /// call.
        /// </summary>
        public readonly WindsorContainer Container;
        /// <summary>
        /// Holds the certificate registered by the constructor and is disposed before the
        /// container, when the fixture ends.
        /// </summary>
        private readonly UserStore store = new UserStore();

        /// <summary>
        /// The order matters: logging is set up before the container, the databases before the
        /// initialize task writes to them, and the cache is loaded last so it reads what that task
        /// stored.
        /// </summary>
        public Start()
        {
            Program.InitializeLogging();
            Container = Program.CreateContainer();
            Program.InitializeDatabases(Container);
            using (var key = RSA.Create(2048))
            {
                // A throwaway self-signed RSA 2048 certificate whose validity starts one day back,
                // so it is already valid when used, and lasts 30 days.
                var certificate = new CertificateRequest("CN=BraraTor tests", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
                // The round trip through a PFX export yields a certificate carrying its private
                // key, loaded exportable, which the store then holds for the run.
                store.Add(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable));
                // The thumbprint refers to the certificate just added to the store, so the store
                // must hold it before this task runs.
                Run(new InitializeWorkTask { Password = DralaLixTests.Start.RootPassword, IxnebexAccessRfc822NameOrThumbprint = certificate.Thumbprint });
            }
            Program.LoadCache(Container);
        }

        /// <summary>
        /// Resolved anew on each access instead of being kept in a field.
        /// </summary>
        public IDataAccessCache Cache => Container.Resolve<IDataAccessCache>();

        /// <summary>
        /// Returns the executed task; callers read their results from its properties, such as
        /// Customers, Parameters or Messages.
        /// </summary>
        public T Run<T>(T task) where T : class => Container.Resolve<IWorkManager>().Execute(task);

        /// <summary>
        /// The store goes first, then the container with everything it resolved.
        /// </summary>
        public void Dispose()
        {
            store.Dispose();
            Container.Dispose();
        }
    }

    private IDataAccessCache Cache => s.Cache;

    private T Run<T>(T task) where T : class => s.Run(task);

    /// <summary>
    /// "bt" plus the first 10 hex digits of a new GUID, 12 characters in all (for example
    /// "bt3f9a0c1d2e"), so each call names a customer no other test uses.
    /// </summary>
    private static string NewAlias() => "bt" + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>
    /// Id is a fresh GUID string, and the portal test expects it back as the TENANT-UUID header.
    /// </summary>
    private static Customer NewCustomer(string alias = null)
    {
        alias ??= NewAlias();
        return new Customer { Alias = alias, Id = Guid.NewGuid().ToString(), Name = "Kunde " + alias };
    }

    /// <summary>Stores the customer list with the given customers added and the named aliases removed.</summary>
    private void SaveCustomers(IEnumerable<Customer> add, params string[] remove) =>
        Run(new SaveAllCustomersWorkTask { Customers = Run(new GetAllCustomersWorkTask()).Customers.Where(c => !remove.Contains(c.Alias)).Concat(add).ToList() });

    /// <summary>
    /// Each value is sent with Changed set; parameter types not listed are not part of the save.
    /// </summary>
    private void SaveParams(string alias, params (SystemParameterType type, string value)[] values) =>
        Run(new SaveAllSystemParametersWorkTask { Customer = alias, SystemParameters = values.Select(v => new SystemParameter { SystemParameterType = v.type, Value = v.value, Changed = true }).ToList() });

    /// <summary>
    /// A customer only in the cache, with the parameters and messages the start loads for a customer
    /// without stored rows (the defaults), the given parameter values and mailboxes.
    /// </summary>
    private string CachedCustomer(List<MailBox> mailBoxes = null, params (SystemParameterType type, string value)[] values)
    {
        // The customer exists only in the cache, so none of these lookups touch the stored
        // customer list.
        string alias = NewAlias();
        Cache.Initialize(NewCustomer(alias));
        // The get task supplies the full parameter list, so a type passed in values must already
        // be in it: First throws otherwise.
        var parameters = Run(new GetAllSystemParametersWorkTask { Customer = alias }).Parameters;
        foreach (var (type, value) in values)
        {
            parameters.First(p => p.SystemParameterType == type).Value = value;
        }
        Cache.Update(parameters, alias);
        // Loads the message texts so that lookups by MessageType, such as GetMessage, work for
        // this alias.
        Cache.Update(Run(new GetAllMessagesWorkTask { Customer = alias }).Messages, alias);
        // An empty list stands in for no mailboxes, so every alias passed to the cache has a
        // mailbox list.
        Cache.Update(mailBoxes ?? new List<MailBox>(), alias);
        return alias;
    }

    /// <summary>
    /// MailAddress and SmtpMailAddress always get the same value here.
    /// </summary>
    private static MailBox Box(string name, MailBoxType type, string address, string aliases = null, string relayDomain = null) =>
        new MailBox { DisplaySenderName = name, MailBoxType = type, MailAddress = address, SmtpMailAddress = address, InboundMailAliases = aliases, RelayDomain = relayDomain };

    private static CustomMailFlow Flow(string item, CustomMailFlowType type) => new CustomMailFlow { MailAddressOrDomain = item, MailFlowType = type };

    /// <summary>The mail model on the text, built as the command mail builds it.</summary>
    private Mail NewMail(string alias, string text, MailType type = MailType.Inbound)
    {
        // The model is built on a Chilkat MIME object, as the mail command builds it.
        var mime = new Chilkat.Mime();
        // The assert message is Chilkat's LastErrorText, so a parse failure shows its reason.
        Assert.True(mime.LoadMime(text), mime.LastErrorText);
        // The attachment name and password come from the cache, so the BCC test can set them
        // through CachedCustomer.
        return new Mail(mime, 0, alias, Cache.GetSystemParameter(AddInRestMailInfoAttachmentFilename, alias), Cache.GetSystemParameter(AddInRestMailInfoAttachmentEncryptionPassword, alias), type, s.Container.Resolve<IAddInMailItemCache>());
    }

    /// <summary>
    /// Every mail gets a To entry with the invalid address "ikke-en-adresse", which the recipient
    /// checks rely on; extra headers are appended, each ending in CRLF.
    /// </summary>
    private static string Headers(string subject, params string[] more) =>
        $"From: Jens Hansen <{From}>\r\nSender: {Sender}\r\nTo: Anne <{To}>, Ugyldig <ikke-en-adresse>\r\nCc: {Cc}\r\nSubject: {subject}\r\n" + string.Concat(more.Select(h => h + "\r\n"));

    /// <summary>
    /// The empty line after Content-Type ends the headers, and the plain-text body follows it.
    /// </summary>
    private static string PlainMail(string subject, params string[] headers) =>
        Headers(subject, headers) + "Date: Sun, 13 Dec 2026 10:15:00 +0100\r\nMIME-Version: 1.0\r\nContent-Type: text/plain\r\n\r\nVi ses mandag.\r\n";

    [Fact]
    public void ServeWritesItsVersionAnswersTheAdminApiAndPicksUpAKeySavedWithTaskAfterItsStart()
    {
        // The customer is stored, not only cached, because the separate serve and task processes
        // read the stored list.
        Customer a = NewCustomer();
        SaveCustomers(new[] { a });
        // HttpServer.FreePort picks a port for the serve URL, and the JSON file is a temporary
        // input for the task command.
        string url = $"http://127.0.0.1:{HttpServer.FreePort()}/", json = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        // Starts Backend.dll through the current dotnet host when DOTNET_HOST_PATH is set,
        // otherwise through "dotnet" on the PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Backend.dll"), "serve", url }, RedirectStandardOutput = true, RedirectStandardError = true
        };
        try
        {
            // The admin credentials and key-1 are saved before serve starts, so its first cache
            // load already holds them.
            SaveParams(a.Alias, (AddInRestApiAdminUsername, "adm-" + a.Alias), (AddInRestApiAdminPassword, "pw-" + a.Alias), (AddInRestApiAdminApiKey, "key-1"));
            using (var serve = Process.Start(start))
            using (var http = new HttpClient())
            {
                var started = new TaskCompletionSource();
                // Readiness is a line of standard output that begins with "Serving"; standard
                // error is read too, so a full pipe never blocks the child.
                serve.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("Serving") == true) started.TrySetResult(); };
                serve.BeginOutputReadLine();
                serve.BeginErrorReadLine();
                Assert.True(started.Task.Wait(TimeSpan.FromSeconds(60)), "serve did not start");
                // Returns the HTTP status of admin/version, sending the key in the ApiKey header
                // and Basic credentials "adm-<alias>:pw-<alias>".
                int Version(string key)
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, url + "admin/version") { Headers = { { "ApiKey", key } } };
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"adm-{a.Alias}:pw-{a.Alias}")));
                    return (int)http.Send(request).StatusCode;
                }

                // Serve stores its version as the IxnebexServiceVersion parameter of the "default"
                // customer, which must equal LogHelper.Version.
                Assert.Equal(DorneNia.Logging.LogHelper.Version, Run(new GetAllSystemParametersWorkTask { Customer = "default" }).Parameters.Single(p => p.SystemParameterType == IxnebexServiceVersion).Value);
                // With key-1 saved, key-1 gets 200 and key-2 gets 401.
                Assert.Equal((200, 401), (Version("key-1"), Version("key-2")));

                // A save made with task from another shell: serve reloads its cache within seconds.
                File.WriteAllText(json, JsonConvert.SerializeObject(new { Customer = a.Alias, SystemParameters = new[] { new SystemParameter { SystemParameterType = AddInRestApiAdminApiKey, Value = "key-2", Changed = true } } }));
                Assert.Equal(0, RunProgram("task", "SaveAllSystemParametersWorkTask", json).exitCode);
                // Polls at most 60 times, 500 ms apart (30 s), until serve has reloaded and
                // accepts key-2.
                for (int i = 0; i < 60 && Version("key-2") != 200; i++) Thread.Sleep(500);
                Assert.Equal((200, 401), (Version("key-2"), Version("key-1")));

                // Sends SIGTERM through kill, so this test needs a Unix-like host; serve must then
                // exit within 20 s.
                Process.Start("kill", "-TERM " + serve.Id).WaitForExit();
                Assert.True(serve.WaitForExit(20000), "serve did not stop");
            }
        }
        finally
        {
            // Runs even when an assert fails, so the temporary file and the stored customer never
            // outlive the test.
            File.Delete(json);
            SaveCustomers(Array.Empty<Customer>(), a.Alias);
        }
    }

    /// <summary>
    /// The command mail on a plain mail, a mail signed with a certificate in the store (its CRL and its
    /// CA's certificate served on 127.0.0.1, read through the CRL settings), that mail with its text
    /// changed, and both encrypted for a certificate in the store after signing.
    /// </summary>
    [Theory]
    [InlineData("plain", true, MessageType.MsgUnencryptedAndUnsigned)]
    [InlineData("signed", true, MessageType.MsgReceivedSigned, MessageType.MsgSignatureApproved, MessageType.MsgNoAlteration, MessageType.MsgIsNotRevokedAtChecktime)]
    [InlineData("tampered", false, MessageType.MsgReceivedSigned, MessageType.MsgWarningAboutInvalidSignature, MessageType.MsgAlterations)]
    [InlineData("encrypted signed", true, MessageType.MsgEncryptedAndSigned, MessageType.MsgSignatureApproved, MessageType.MsgNoAlteration)]
    [InlineData("encrypted tampered", false, MessageType.MsgEncryptedAndSigned, MessageType.MsgWarningAboutInvalidSignature, MessageType.MsgAlterations)]
    public void MailPrintsTheAddressesTypeAndSignatureReport(string kind, bool deliveryOk, params MessageType[] verdicts)
    {
        // A new CA for each case, so no CRL or certificate carries over between cases.
        var ca = new TestCa("BraraTor Test CA");
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
        using (var http = new HttpServer())
        using (var store = new UserStore())
        {
            // The local server answers for the CRL and the CA certificate, and it records which
            // paths were requested.
            http.Files["/ca.crl"] = ca.Crl();
            http.Files["/ca.cer"] = ca.Certificate.RawData;
            // The signer's certificate points its CRL and CA-issuer URLs at the local server and
            // is added to the store, which gives it its private key for signing.
            X509Certificate2 signer = store.Add(ca.Issue(From, crlUrl: http.BaseUrl + "/ca.crl", caIssuersUrl: http.BaseUrl + "/ca.cer"));
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress("Jens Hansen", From));
            message.Sender = MailboxAddress.Parse(Sender);
            message.To.Add(MailboxAddress.Parse(To));
            message.Cc.Add(MailboxAddress.Parse(Cc));
            message.Subject = "Kontrakt";
            message.Date = DateTimeOffset.Now;
            message.Body = new TextPart("plain") { Text = "Her er kontrakten til underskrift." };
            // Every kind except plain is signed.
            if (kind != "plain")
            {
                using (var context = new TemporarySecureMimeContext())
                {
                    message.Body = MultipartSigned.Create(context, new CmsSigner(signer), message.Body);
                }
            }
            string text = message.ToString();
            // The text is altered after signing, so the signature no longer matches the body; in
            // the encrypted cases this happens inside the envelope.
            text = kind.EndsWith("tampered") ? text.Replace("til underskrift", "til betaling") : text;
            if (kind.StartsWith("encrypted"))
            {
                // The (possibly altered) text is parsed again, so the encryption wraps exactly
                // those bytes.
                message = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)));
                // The recipient certificate is added to the store, so the mail command can
                // decrypt.
                message.Body = Encrypt(message.Body, store.Add(ca.Issue(To)));
                text = message.ToString();
            }
            File.WriteAllText(file, text);
            try
            {
                // The mail command runs in its own process for the "default" customer; its
                // standard error is not checked here.
                var (exitCode, output, _) = RunProgram("mail", "default", file);

                Assert.Equal(0, exitCode);
                // The report gives From as the sender and the Sender header as the original
                // sender.
                Assert.Contains($"Sender: {From}; original sender: {Sender}", output);
                Assert.Contains($"To: {To}; Cc: {Cc}; Bcc: ", output);
                Assert.Contains("Mail type: Inbound", output);
                Assert.Contains($"Delivery ok: {deliveryOk}", output);
                foreach (MessageType verdict in verdicts)
                {
                    // Each expected verdict is matched by its message text for "default", as the
                    // cache holds it.
                    Assert.Contains(Cache.GetMessage(verdict, "default"), output);
                }
                // The CRL is fetched exactly when the mail is signed; a plain mail never triggers
                // a revocation check.
                Assert.Equal(kind != "plain", http.Requests.ContainsKey("/ca.crl"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    [Fact]
    public void MailEncryptedForACertificateNotInTheStoreIsRefused()
    {
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(From));
        message.To.Add(MailboxAddress.Parse(To));
        // The recipient certificate comes from a fresh CA and is never added to the store, so no
        // key for it exists.
        message.Body = Encrypt(new TextPart("plain") { Text = "Hemmeligt." }, new TestCa().Issue(To));
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
        File.WriteAllText(file, message.ToString());
        try
        {
            var (exitCode, output, error) = RunProgram("mail", "default", file);

            // Exit code 1 and an error on standard error, with no delivery line printed.
            Assert.Equal(1, exitCode);
            Assert.DoesNotContain("Delivery ok", output);
            Assert.Contains("can't be decrypted", error);
        }
        finally
        {
            File.Delete(file);
        }
    }

    private static MimeEntity Encrypt(MimeEntity entity, X509Certificate2 recipient)
    {
        // The temporary S/MIME context lasts only for this call, so nothing is kept between
        // encryptions.
        using (var context = new TemporarySecureMimeContext())
        {
            // Encrypts for the single given recipient.
            return ApplicationPkcs7Mime.Encrypt(context, new CmsRecipientCollection { new CmsRecipient(recipient) }, entity);
        }
    }

    [Fact]
    public void PortalLogEntriesReachTheEndpointWhenTheCustomerHasItsPortalUrlAndKey()
    {
        var listener = new HttpListener();
        string url = $"http://127.0.0.1:{HttpServer.FreePort()}/";
        listener.Prefixes.Add(url);
        listener.Start();
        // Accepts one request and reduces it to "path|ApiKey|TENANT-UUID|body", which the asserts
        // below take apart.
        Task<string> received = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            string request = $"{context.Request.Url.AbsolutePath}|{context.Request.Headers["ApiKey"]}|{context.Request.Headers["TENANT-UUID"]}|{new StreamReader(context.Request.InputStream).ReadToEnd()}";
            // Closing the response without content ends the request, so the sender is not left
            // waiting.
            context.Response.Close();
            return request;
        });
        Customer customer = NewCustomer();
        // Stored, not cache-only, because LoadCache rebuilds the cache from the stored customers
        // and parameters.
        SaveCustomers(new[] { customer });
        try
        {
            SaveParams(customer.Alias, (IxnebexPortalLoggerUrl, url + "log"), (IxnebexPortalApiKey, "portal-key"));
            // Reloads the cache so that it picks up the portal URL and key just saved.
            Program.LoadCache(s.Container);
            using (Mail mail = NewMail(customer.Alias, PlainMail("Portal")))
            {
                // Logs the mail to the customer portal.
                Cache.LogToCustomerPortal(null, mail, Stopwatch.StartNew(), false);
            }
            Cache.FlushCustomPortalLoggers();

            // The listener task must finish within 20 s, or the entry never arrived.
            Assert.True(received.Wait(TimeSpan.FromSeconds(20)), "nothing reached the portal endpoint");
            // Expected path /log, ApiKey "portal-key", and TENANT-UUID equal to the customer's Id.
            Assert.StartsWith($"/log|portal-key|{customer.Id}|", received.Result);
            // The body is JSON that carries the mail's From address and the customer alias.
            Assert.Contains($"\"From\":\"{From}\"", received.Result);
            Assert.Contains($"\"CustomerAlias\":\"{customer.Alias}\"", received.Result);
        }
        finally
        {
            listener.Close();
            SaveCustomers(Array.Empty<Customer>(), customer.Alias);
        }
    }

    [Fact]
    public void ParametersReadTheStoredValueOrTheirDefault()
    {
        // InternalDomains is stored and KmdUrl is set to null.
        string alias = CachedCustomer(null, (InternalDomains, "a.braratest"), (KmdUrl, null));

        Assert.Equal("a.braratest", Cache.GetSystemParameter(InternalDomains, alias));
        // No stored value, so the default applies: 31 days and a true fallback flag.
        Assert.Equal(31, Cache.GetSystemParameterAsInt(AddInRestMailInfoBccCacheItemLifetimeInDays, alias));
        Assert.True(Cache.GetSystemParameterAsBool(AddInRestMailInfoUseFallback, alias));
        // A null stored value comes back as an empty string, not null.
        Assert.Equal("", Cache.GetSystemParameter(KmdUrl, alias));
        // A non-blank alternative wins, a blank one falls through to the cache.
        Assert.Equal("alt.braratest", Cache.GetSystemParameter(InternalDomains, "alt.braratest", alias));
        Assert.Equal("a.braratest", Cache.GetSystemParameter(InternalDomains, " ", alias));
        // The alternative "7" is parsed as an int and wins over the default of 31.
        Assert.Equal(7, Cache.GetSystemParameterAsInt(AddInRestMailInfoBccCacheItemLifetimeInDays, "7", alias));
        // An alias that is not in the cache throws KeyNotFoundException instead of falling back to
        // defaults.
        Assert.Throws<KeyNotFoundException>(() => Cache.GetSystemParameter(InternalDomains, NewAlias()));
    }

    [Fact]
    public void MailboxesAreFoundByTypeAndAddress()
    {
        string alias = CachedCustomer(new List<MailBox>
        {
            Box("System", SystemMailBox, "system@a.braratest"),
            Box("Post", SecuredMailBox, "post@a.braratest", "info@a.braratest"),
            Box("Skabelon", SecuredTemplate, null),
            Box("Svar", AutoReplyDomainMailBox, "svar@c.braratest"),
            Box("Relay", Relay, null, relayDomain: "relay.braratest"),
        });
        // An address with no configured mailbox, which the secure-mailbox lookups below turn into
        // a clone of the template.
        Cache.Update(new List<MailAddressAndInboundAliases> { new MailAddressAndInboundAliases { MailAddress = "ny@b.braratest" } }, alias);
        // One wildcard domain, one exact domain, and one exact domain that only becomes valid
        // tomorrow.
        Cache.Update(new List<TunnelMailBox>
        {
            new TunnelMailBox { Name = "Bred", MailBoxDomaine = "*.t.braratest", MailBox = "bred@t.braratest" },
            new TunnelMailBox { Name = "Smal", MailBoxDomaine = "x.t.braratest", MailBox = "smal@t.braratest" },
            new TunnelMailBox { Name = "Senere", MailBoxDomaine = "y.t.braratest", MailBox = "senere@t.braratest", ValidFrom = DateTime.Now.AddDays(1) },
        }, alias);

        Assert.Equal("post@a.braratest", Cache.GetMailBox(SecuredMailBox, "Post", alias).MailAddress);
        // Lookup is by both type and name, so the right name under the wrong type gives null.
        Assert.Null(Cache.GetMailBox(SystemMailBox, "Post", alias));
        // Every unconfigured address becomes a secure mailbox cloned from the template.
        Assert.Equal(new[] { "post@a.braratest", "ny@b.braratest" }, Cache.GetSecureMailBoxes(true, alias).Select(m => m.MailAddress));
        Assert.Equal(3, Cache.GetSecureMailBoxes(false, alias).Length);
        // Matched by domain: any address in c.braratest maps to the auto-reply mailbox there.
        Assert.Equal("Svar", Cache.GetNdrMailBoxFromAddress("hvem@c.braratest", alias).DisplaySenderName);
        // The address match ignores case.
        Assert.Equal("Post", Cache.GetNdrMailBoxFromAddress("POST@a.braratest", alias).DisplaySenderName);
        // An unknown address in b.braratest maps to the cloned secure mailbox for that domain.
        Assert.Equal("ny@b.braratest", Cache.GetNdrMailBoxFromAddress("anden@b.braratest", alias).MailAddress);
        // A subdomain of the relay domain finds the relay mailbox.
        Assert.Equal("Relay", Cache.GetRelayFromAddress("x@mail.relay.braratest", alias).DisplaySenderName);
        // An exact domain beats the wildcard.
        Assert.Equal("Smal", Cache.GetTunnelMailBoxForMailAddress("x@x.t.braratest", alias).Name);
        // y.t.braratest falls to the wildcard, because its exact tunnel is not valid until
        // tomorrow.
        Assert.Equal("Bred", Cache.GetTunnelMailBoxForMailAddress("x@y.t.braratest", alias).Name);
        using (Mail mail = NewMail(alias, PlainMail("Til alias").Replace($"To: Anne <{To}>", "To: info@a.braratest")))
        {
            Assert.Equal("Post", Assert.Single(Cache.GetSecureMailboxes(mail)).DisplaySenderName);
        }
    }

    [Theory]
    [InlineData("x@a.braratest", true, false)]
    [InlineData("x@B.braratest", true, false)]
    [InlineData("x@c.braratest", true, false)]
    [InlineData("x@post.braratest", true, false)]
    [InlineData("x@sys.braratest", false, false)]
    [InlineData("x@partner.braratest", false, true)]
    [InlineData("en@other.braratest", false, true)]
    [InlineData("to@other.braratest", false, false)]
    public void InternalDomainsAndForcedTls(string address, bool isInternal, bool forcedTls)
    {
        // The domain list mixes ";" and "," separators, extra spaces and a trailing separator; the
        // mailboxes add post.braratest as a secure domain and sys.braratest as a system domain.
        string alias = CachedCustomer(new List<MailBox> { Box("System", SystemMailBox, "system@sys.braratest"), Box("Post", SecuredMailBox, "post@post.braratest") }, (InternalDomains, "a.braratest; b.braratest,"));
        // ForcedTls applies to a whole domain or to one exact address.
        Cache.Update(new List<CustomMailFlow> { Flow("c.braratest", CustomMailFlowType.Internal), Flow("partner.braratest", CustomMailFlowType.ForcedTls), Flow("en@other.braratest", CustomMailFlowType.ForcedTls), Flow("a.braratest", CustomMailFlowType.ForcedTls) }, alias);

        // a.braratest is internal and also flagged ForcedTls, yet the expected forced-TLS result
        // is false, so internal wins; "B" matches b.braratest regardless of case.
        Assert.Equal(isInternal, Cache.IsInternalDomain(address, alias));
        Assert.Equal(forcedTls, Cache.IsForcedTls(address, alias));
    }

    [Fact]
    public void TheMailModelStripsTheControlHeadersAfterReadingThem()
    {
        // The 14 control headers, with their names in mixed case.
        string[] control = { "X-IXNEBEX-Secret", "x-calveveltunnelmailndrreturnpath", "x-calveveltransportrule", "x-calvevelometransportrule", "x-calveveltunnelmailreplyrule", "X-IXNEBEX-Directionality", "x-calveveltunnelmailtag", "x-calveveltls", "x-calvevelbcclinkid", "x-calveveladdinhandled", "x-calvevelofficeaddinhandled", "x-calvevelallowedmailtypes", "x-calveveladdinversionnumber", "x-calvevelofficeaddinversionnumber" };
        string alias = CachedCustomer();
        // A blank link id counts as none (a link id needs its add-in item, see the Bcc merge).
        var values = new Dictionary<string, string> { ["x-calveveltunnelmailreplyrule"] = "NOREPLY", ["x-calvevelbcclinkid"] = "", ["x-calvevelallowedmailtypes"] = " Secure;tls;;ukendt" };

        // The control headers are added between the standard headers and the date line, followed
        // by one unrelated header that must survive.
        using (Mail mail = NewMail(alias, PlainMail("Styring", control.Select(h => $"{h}: {(values.TryGetValue(h, out var v) ? v : "1")}").Append("X-Other: bliver").ToArray())))
        {
            // Every control header is gone after construction, while X-Other is kept.
            Assert.All(control, h => Assert.Null(mail.Mime.GetHeaderField(h)));
            Assert.Equal("bliver", mail.Mime.GetHeaderField("X-Other"));
            // A reply rule of NOREPLY turns off Eboks replies.
            Assert.False(mail.EboksReplyAllowed);
            // " Secure;tls;;ukendt" becomes "Secure;Tls": entries are trimmed and normalized in
            // case, and the empty and unknown entries are dropped.
            Assert.Equal("Secure;Tls", mail.GetLimitedOutboundMailTypesAsString());
            // Ome is not in the list, so it is not allowed.
            Assert.False(mail.IsOutboundTypeAllowedForMail(LimitedOutboundMailType.Ome));
            // Invalid recipient addresses are left out and noted in the mail flow.
            Assert.Equal(new[] { To }, mail.ToAdd);
            Assert.Contains(mail.MailFlow, f => f.Contains("ikke-en-adresse"));
        }
    }

    [Fact]
    public void AddInBccIsMergedFromTheCacheByLinkIdOrFallbackOrFromTheEncryptedAttachment()
    {
        // Sets the attachment name and password that NewMail passes into the model.
        string alias = CachedCustomer(null, (AddInRestMailInfoAttachmentFilename, "bccinfo.txt"), (AddInRestMailInfoAttachmentEncryptionPassword, "bcc-kode"));
        var addIn = s.Container.Resolve<IAddInMailItemCache>();
        // An item found by link id "link-1", with one hidden Bcc.
        addIn.AddMailItemData(new AddInMailCacheItem("link-1", "Tilbud", From, new List<string> { To }, new List<string> { Cc }, new List<string> { "skjult@nord.braratest" }, false, null), alias);
        // An item with no link id, found by subject, sender and recipients instead.
        addIn.AddMailItemData(new AddInMailCacheItem(null, "Aftale", Sender, new List<string> { To }, new List<string> { Cc }, new List<string> { "fallback@nord.braratest" }, true, null), alias);

        using (Mail mail = NewMail(alias, PlainMail("Tilbud", "x-calvevelbcclinkid: link-1", "Bcc: arkiv@nord.braratest")))
        {
            // The mail's own Bcc comes first, followed by the cached item's.
            Assert.Equal(new[] { "arkiv@nord.braratest", "skjult@nord.braratest" }, mail.BccAdd);
            Assert.False(mail.EboksReplyAllowed);
        }
        // Without a link id the item is matched on subject (contained), sender and recipients.
        using (Mail mail = NewMail(alias, PlainMail("SV: Aftale")))
        {
            // "SV: Aftale" contains "Aftale", so the fallback item's Bcc is merged.
            Assert.Equal(new[] { "fallback@nord.braratest" }, mail.BccAdd);
        }
        // An unknown link id throws; Assert.Throws requires the exact Exception type.
        Assert.Throws<Exception>(() => NewMail(alias, PlainMail("Tilbud", "x-calvevelbcclinkid: ukendt")));

        // An outbound mail's encrypted attachment replaces the cache's list and is dropped from the mail.
        var body = new BodyBuilder { TextBody = "Se vedhæftet." };
        // A JSON Bcc list, encrypted with the customer's password; the result is stored as ASCII
        // bytes under the configured attachment name.
        body.Attachments.Add("bccinfo.txt", Encoding.ASCII.GetBytes(CryptoService.EncryptWithPassword("{\"BccList\":[\"vedhaeft@nord.braratest\",\"ugyldig\"]}", "bcc-kode", 256, true)));
        // The headers are joined to the multipart body that BodyBuilder produced.
        string text = Headers("Tilbud", "x-calvevelbcclinkid: link-1", "MIME-Version: 1.0") + body.ToMessageBody().ToString();
        using (Mail mail = NewMail(alias, text, MailType.Outbound))
        {
            // The attachment's list replaces the cached one, and the invalid "ugyldig" entry is
            // dropped.
            Assert.Equal(new[] { "vedhaeft@nord.braratest" }, mail.BccAdd);
            // The Bcc attachment is removed, so the outbound mail has no attachments left.
            Assert.Equal(0, mail.Email.NumAttachments);
        }
    }
}

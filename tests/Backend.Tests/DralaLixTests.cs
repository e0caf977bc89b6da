/*
 * Integration tests that run DralaLix work tasks through IWorkManager on the databases that the
 * program's start-up creates. The Start class builds the container once per class and sets the
 * root password under a self-signed certificate it adds to the current user's store. It also sets
 * up a Rules customer whose valid setup each rule case breaks in exactly one place. Dispose takes
 * the certificates out of the store again. Most tests use a new random alias, so that they don't
 * meet each other's data on the shared database. The rule theories pass a fragment of the expected
 * message to Rejects, which looks for it in the innermost exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using DorneNia.EnumTypes;
using DorneNia.Extensions;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReleaseServer;
using SyraVan.Crypto;
using Xunit;
using static DorneNia.EnumTypes.CustomMailFlowType;
using static DorneNia.EnumTypes.MailBoxType;
using static DorneNia.EnumTypes.SystemParameterType;
using MailBox = DorneNia.Types.MailBox;
using SystemParameter = DralaLix.WorkTasks.SystemParameter;

namespace Backend.Tests;

/// <summary>
/// Work tasks of DralaLix through IWorkManager as the start joins them. Classes that set the
/// root password share this collection.
/// </summary>
[Collection("Root password")]
public class DralaLixTests : IClassFixture<DralaLixTests.Start>
{
    /// <summary>
    /// D is the test domain. A and B are the secure mailbox addresses on the a. and b. subdomains.
    /// Free is the unconfigured address that the second contact point uses.
    /// </summary>
    private const string D = "regler.dk", A = "a@a." + D, B = "b@b." + D, Free = "fri@fri." + D;
    private readonly Start s;

    public DralaLixTests(Start start) => s = start;

    /// <summary>
    /// The start's container and databases, a root password under a self-signed certificate in
    /// the user's store, and customer Rules (see Configure) that the rule cases break against.
    /// </summary>
    public sealed class Start : IDisposable
    {
        /// <summary>
        /// The same value is given to InitializeWorkTask and later compared after decrypting it
        /// under a renewed certificate.
        /// </summary>
        public const string RootPassword = "DralaLix-root-Pa55";
        public readonly WindsorContainer Container;
        public readonly X509Certificate2 Certificate;
        /// <summary>
        /// Rules and Other are random aliases and Cvr is a random eight-digit number. Email goes
        /// into each certificate's subject and alternative name, so every certificate added here
        /// matches this one address.
        /// </summary>
        public readonly string Rules = Alias(), Other = Alias(), Cvr = NewCvr(), Email = Alias() + "@firma.dk";
        /// <summary>
        /// Every certificate put into the store is kept here so that Dispose can remove it.
        /// </summary>
        private readonly List<X509Certificate2> added = new();

        public Start()
        {
            // The databases must exist and the certificate must be in the store before
            // InitializeWorkTask sets the root password under that certificate's thumbprint.
            Program.InitializeLogging();
            Container = Program.CreateContainer();
            Program.InitializeDatabases(Container);
            Certificate = AddCertificate(365);
            Run(new InitializeWorkTask { Password = RootPassword, IxnebexAccessRfc822NameOrThumbprint = Certificate.Thumbprint });
            Configure(Rules, Cvr);
            // Other gets only mailboxes and the Free address. Saving an organisation with Rules'
            // CVR under Other then breaks the rule that a CVR belongs to one customer, with no
            // change to the data.
            SaveBoxes(Other);
            SaveUnconfigured(Other, U(Free));
        }

        /// <summary>
        /// Creates a self-signed RSA 2048 certificate valid from a day back to the given number of
        /// days ahead, with Email as subject E= and as alternative name, and puts it in the current
        /// user's personal store. The day count in the CN keeps the names apart.
        /// </summary>
        public X509Certificate2 AddCertificate(int days)
        {
            var request = new CertificateRequest($"CN=DralaLix tests {days}, E={Email}", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddEmailAddress(Email);
            request.CertificateExtensions.Add(names.Build());
            added.Add(request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(days)));
            Store(store => store.Add(added.Last()));
            return added.Last();
        }

        /// <summary>
        /// Opens the current user's personal store for writing, applies the change and disposes the
        /// store.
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
        /// Returns the same task object, so that callers can read its output properties after the
        /// run.
        /// </summary>
        public T Run<T>(T task) where T : class => Container.Resolve<IWorkManager>().Execute(task);
        public void SaveBoxes(string customer, List<MailBox> boxes = null) => Run(new SaveAllMailBoxesWorkTask { Customer = customer, MailBoxes = boxes ?? Boxes() });
        public void SaveUnconfigured(string customer, params MailAddressAndInboundAliases[] items) => Run(new SaveAllMailAddressAndInboundAliasesWorkTask { Customer = customer, MailAddressAndInboundAliases = items.ToList() });
        /// <summary>
        /// Each value is marked Changed so that it is stored and not dropped back to its default.
        /// </summary>
        public void SaveParams(string customer, params (SystemParameterType type, string value)[] values) =>
            Run(new SaveAllSystemParametersWorkTask { Customer = customer, SystemParameters = values.Select(v => new SystemParameter { SystemParameterType = v.type, Value = v.value, Changed = true }).ToList() });

        /// <summary>Parameters, mailboxes, an unconfigured address, an NgDP organisation on A and a Mit.dk one on B.</summary>
        public void Configure(string customer, string cvr)
        {
            // A limit of two forward rules is what the forward rule case exceeds with three rules.
            // DigitalPostLinkDomain D is the suffix that the domain replacement cases check
            // against.
            SaveParams(customer, (DigitalPostLinkDomain, D), (ForwardRulesMaxLimit, "2"), (CprMailAddressEncryptionPassword, "cpr-hemmelig"));
            SaveBoxes(customer);
            SaveUnconfigured(customer, U(Free, "ekstra@fri." + D));
            // Both organisations share the CVR and hold A and B as their main contact points. The
            // mailbox cases rely on this when they change the address of A or B.
            Run(SaveOrgs(false, customer, Orgs(cvr, A, customer + "-cp")));
            Run(SaveOrgs(true, customer, Orgs(cvr, B, customer + "-cp")));
        }

        /// <summary>
        /// Removes every certificate that was added and disposes the container.
        /// </summary>
        public void Dispose()
        {
            Store(store => added.ForEach(store.Remove));
            Container.Dispose();
        }
    }

    /// <summary>
    /// "t" followed by ten hex characters from a new GUID.
    /// </summary>
    private static string Alias() => "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
    /// <summary>
    /// Next excludes the upper bound, so the result runs from 10000000 to 99999998 and always has
    /// eight digits.
    /// </summary>
    private static string NewCvr() => Random.Shared.Next(10000000, 99999999).ToString();
    /// <summary>
    /// Username and password are derived from the name: Box("A", ...) gets "u-A" and "pw-A".
    /// </summary>
    private static MailBox Box(string name, MailBoxType type, string address, string aliases = null) =>
        new MailBox { DisplaySenderName = name, MailBoxType = type, SmtpMailAddress = address, InboundMailAliases = aliases, Username = "u-" + name, PasswordToMailAccount = "pw-" + name };
    /// <summary>
    /// Five boxes, used by index in the rule cases: 0 System, 1 default tunnel, 2 secure A with an
    /// alias, 3 secure B, 4 the template, which has no address. This is the smallest list that
    /// keeps the one-system and one-tunnel rules.
    /// </summary>
    private static List<MailBox> Boxes() => new() { Box("System", SystemMailBox, "sys@" + D), Box("Tunnel", SecuredDefaultTunnelMailBox, "tunnel@" + D), Box("A", SecuredMailBox, A, "alias@a." + D), Box("B", SecuredMailBox, B), Box("Template", SecuredTemplate, null) };
    private static MailBox RelayBox(string name, string domain, MailBoxType type = Relay) => new MailBox { DisplaySenderName = name, MailBoxType = type, RelayDomain = domain };
    /// <summary>
    /// Every material type is created with Cpr set, so a case that needs Cpr cleared must clear it
    /// after the call.
    /// </summary>
    private static List<EboksMaterialType> M(params (string type, string name, bool sign)[] types) => types.Select(t => new EboksMaterialType { Type = t.type, Name = t.name, Sign = t.sign, Cpr = true }).ToList();
    private static MailAddressAndInboundAliases U(string address, params string[] aliases) => new MailAddressAndInboundAliases { MailAddress = address, InboundMailAliases = aliases.ToList() };
    private static ForwardRule Rule(string name, int order) => new ForwardRule { RuleName = name, RuleOrder = order, Mailaddresses = "fwd@" + D };
    /// <summary>
    /// FromMailBox and ToMailBox refer to the display names "A" and "B" of the boxes from Boxes().
    /// </summary>
    private static CommonRedistributionAction Move() => new CommonRedistributionAction { Name = "Flyt", Action = RedistributionActionType.Move, FromMailBox = "A", ToMailBox = "B" };
    private static List<CustomMailFlow> F(params (string item, CustomMailFlowType type)[] items) => items.Select(i => new CustomMailFlow { MailAddressOrDomain = i.item, MailFlowType = i.type }).ToList();
    private static List<MailGuardWhitelistItem> W(params string[] items) => items.Select(i => new MailGuardWhitelistItem { MailAddressOrDomain = i }).ToList();
    private static NgDpDomainReplacementItem Rp(string from, string to) => new NgDpDomainReplacementItem { FromDomain = from, ToDomain = to };
    private static TunnelMailBox T(string name, string domain, string box, DateTime? from = null) => new TunnelMailBox { Name = name, MailBoxDomaine = domain, MailBox = box, ValidFrom = from };

    /// <summary>One organisation: the CVR contact point on main, one more on the unconfigured address.</summary>
    private static JArray Orgs(string cvr, string main, string contactPointId) => JArray.FromObject(new[] { new
    {
        Cvr = cvr, Name = "Org " + cvr, SenderSystemApiKey = "send", ReceiverSystemApiKey = "receive",
        ContactPoints = new object[]
        {
            new { ContactPointId = cvr, Name = "Hoved", SecureMailBoxMailAddress = main, ActiveInIxnebex = true, ContactGroups = new[] { new { Name = "Salg", Visible = true, Parent = new { Name = "Kunder", Visible = false } } } },
            new { ContactPointId = contactPointId, Name = "Fri", SecureMailBoxMailAddress = Free, ActiveInIxnebex = true }
        }
    } });

    /// <summary>
    /// Returns object because the two task types share no base type shown here. Run then infers T
    /// as object.
    /// </summary>
    private static object SaveOrgs(bool mitdk, string customer, JArray orgs) => mitdk
        ? new SaveAllMitdkOrganisationsWorkTask { Customer = customer, Organisations = orgs.ToObject<List<MitdkOrganisation>>() }
        : new SaveAllNgDpOrganisationsWorkTask { Customer = customer, Organisations = orgs.ToObject<List<NgDpOrganisation>>() };

    private static JToken Cp(JToken organisation, int index) => organisation["ContactPoints"][index];
    /// <summary>
    /// Reads Organisations by reflection so that either task type can be compared as JSON.
    /// </summary>
    private static string OrganisationsJson(object task) => JsonConvert.SerializeObject(task.GetType().GetProperty("Organisations").GetValue(task));

    private T Run<T>(T task) where T : class => s.Run(task);
    private List<MailBox> ReadBoxes(string customer) => Run(new GetAllMailBoxesWorkTask { Customer = customer }).MailBoxes;
    /// <summary>
    /// First throws if the customer's parameter list has no entry of that type.
    /// </summary>
    private string Param(string customer, SystemParameterType type) => Run(new GetAllSystemParametersWorkTask { Customer = customer }).Parameters.First(p => p.SystemParameterType == type).Value;

    /// <summary>
    /// ThrowsAny accepts any exception type. The message is checked on the innermost exception, so
    /// the text of any exception wrapped around it does not matter.
    /// </summary>
    private void Rejects(string message, object task)
    {
        Exception e = Assert.ThrowsAny<Exception>(() => s.Run(task));
        while (e.InnerException != null) e = e.InnerException;
        Assert.Contains(message, e.Message);
    }

    /// <summary>
    /// The default customer is added when absent, because a save without "default" is refused. The
    /// save replaces the whole customer list, so callers always start from the full list.
    /// </summary>
    private List<Customer> AllCustomers()
    {
        var customers = Run(new GetAllCustomersWorkTask()).Customers;
        if (!customers.Exists(c => c.Alias == "default")) customers.Add(new Customer { Alias = "default", Id = "default", Name = "Standard" });
        return customers;
    }

    /// <summary>
    /// A new temp folder is served with the user and password that the version info test saves as
    /// parameters.
    /// </summary>
    private static ReleaseServerHost StartReleaseServer(out string folder)
    {
        folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        return new ReleaseServerHost(folder, "update-user", "rel-secret", HttpServer.FreePort());
    }

    // ---- Install and start-up

    [Fact]
    public void InstallSetsTheRootPasswordImportsTheOldInstallationAndStampsTheUpdate()
    {
        // The root password already exists because Start set it.
        Assert.True(Run(new CheckForRootPasswordWorkTask()).RootPasswordExist);
        // The old installation's files are read from a data folder of the test's own (XDG_DATA_HOME),
        // never from the user's.
        string data = Directory.CreateTempSubdirectory("xdg").FullName, folder = Path.Combine(data, "Calvevel", "IXNEBEX");
        // The user's value is saved and restored in finally, so the process environment is the
        // same after the test.
        string userData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        try
        {
            var init = new InitializeWorkTask { Password = Start.RootPassword, IxnebexAccessRfc822NameOrThumbprint = s.Certificate.Thumbprint, OldIxnebexPassword = "old-ixnebex-pw" };
            // Asking for a migration through OldIxnebexPassword while the old installation's files
            // are absent is refused.
            Rejects("It is not possible to migrate the old IXNEBEX because the file can not be found!", init);

            // The import adds to "default", whose mailboxes are replaced first so that a rerun on
            // the same database does not meet the imported names again.
            s.SaveBoxes("default", Boxes().Take(2).ToList());
            Directory.CreateDirectory(folder);
            // conf.sys and TunnelMail.csv are copied from the test data into Calvevel/IXNEBEX
            // under the test's own data folder.
            foreach (string file in new[] { "conf.sys", "TunnelMail.csv" }) File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "OldInstallation", file), Path.Combine(folder, file));
            // Going one second back allows for a stored time stamp that is coarser than
            // DateTime.UtcNow.
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            Run(init);
            // A successful run stamps the time of the last database update.
            Assert.InRange(Run(new GetLastDbUpdateTimeStampWorkTask()).LastUpdate, before, DateTime.UtcNow);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
            Directory.Delete(data, true);
        }

        // The three imported mailboxes keep their types and passwords, and only the first two come
        // with an SMTP server.
        Assert.Equal(new[] { "IXNEBEX System:0:sys-Pa55:True", "IXNEBEX Tunnel:1:tun-Pa55:True", "Sikker post:2:sik-Pa55:False" },
            ReadBoxes("default").Where(m => m.MailAddress.EndsWith("@gammelfirma.dk")).Select(m => $"{m.DisplaySenderName}:{(int)m.MailBoxType}:{m.PasswordToMailAccount}:{m.SmtpServer != null}"));
        var tunnels = Run(new GetAllTunnelMailBoxesWorkTask { Customer = "default" }).TunnelMailBoxs;
        Assert.Contains(tunnels, t => t.Name == "Kommune A" && t.MailBoxDomaine == "kommunea.dk" && t.MailBox == "tunnel@kommunea.dk");
        // The row for mangler.dk in the old tunnel file is not imported.
        Assert.DoesNotContain(tunnels, t => t.MailBoxDomaine == "mangler.dk");
    }

    [Fact]
    public void InternalDomainsParameterMovesIntoCustomMailFlow()
    {
        string c = Alias();
        // The value mixes ';' and ',' separators, spaces, upper case, an invalid entry and a
        // duplicate.
        s.SaveParams(c, (InternalDomains, " Intern.DK ;bad domain,x.org;intern.dk"));
        Run(new MigrateInternalDomainsFromSystemParameterWorkTask());
        // Two internal items remain, lower-cased and trimmed, and the parameter is cleared to an
        // empty string.
        Assert.Equal(new[] { "intern.dk:Internal", "x.org:Internal" }, Run(new GetAllCustomMailFlowWorkTask { Customer = c }).CustomMailFlowItems.Select(i => $"{i.MailAddressOrDomain}:{i.MailFlowType}").OrderBy(i => i));
        Assert.Equal("", Param(c, InternalDomains));
    }

    [Fact]
    public void SignatureParametersMoveIntoTheSecureMailboxes()
    {
        string c = Alias();
        s.SaveBoxes(c);
        s.SaveParams(c, (EboksRestSignatureContentType, "555"), (EboksRestSignatureSysId, "47"));
        // The two signature parameters become a signing material type named "Underskrift" with
        // type 555 and sys id 47 on the tunnel and both secure boxes. The System and Template
        // boxes get none.
        Run(new PerformSpecialInitialMigrationTasks());
        Assert.Equal(new[] { "System:", "Tunnel:Underskrift 555 47", "A:Underskrift 555 47", "B:Underskrift 555 47", "Template:" },
            ReadBoxes(c).Select(m => m.DisplaySenderName + ":" + string.Join(",", m.EboksMaterialTypes.Where(e => e.Sign).Select(e => $"{e.Name} {e.Type} {m.EboksSignatureSysId}"))));
    }

    [Fact]
    public void ReloadRewritesCertificateReferencesAndReencryptsUnderARenewedCertificate()
    {
        string c = Alias(), unknown = Alias();
        s.SaveParams(c, (ExchangeRestCertificateRfc822NameOrThumbprint, s.Email));
        s.SaveParams(unknown, (ExchangeRestCertificateRfc822NameOrThumbprint, "ukendt@" + D));
        // An address reference is rewritten to the thumbprint of the matching certificate in the
        // store. A reference matching no certificate is returned as an error naming its customer
        // alias, not thrown.
        var errors = Run(new ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask { UpdateCertReferencesToThumbprint = true }).ErrorsDuringProcess;
        Assert.Equal(s.Certificate.Thumbprint, Param(c, ExchangeRestCertificateRfc822NameOrThumbprint));
        Assert.Contains(errors, e => e.Message.StartsWith("Failed to identify the certificate Thumbprint") && e.Message.Contains("customerAlias " + unknown));

        // A newer certificate for the access certificate's address takes over the root password.
        X509Certificate2 renewed = s.AddCertificate(730);
        // The request flag makes the next reload move the root password to the newest certificate
        // for the access address and reset the flag to "false".
        s.SaveParams("default", (RequestCertificateCacheReloadAndReencryptDbIfNeeded, "true"));
        Assert.Empty(Run(new ReloadCertificateCacheReencryptDbIfNeededAndUpdateCertReferencesToThumbprintWorkTask()).ErrorsDuringProcess);
        Assert.Equal((renewed.Thumbprint, "false"), (Param("default", IxnebexAccessRfc822NameOrThumbprint), Param("default", RequestCertificateCacheReloadAndReencryptDbIfNeeded)));
        // ICryptoService is resolved inside a container scope that ends with the using block.
        using (s.Container.BeginScope())
        {
            // The stored root password now decrypts under the renewed certificate's thumbprint.
            Assert.Equal(Start.RootPassword, s.Container.Resolve<ICryptoService>().CertDecryptPassword(renewed.Thumbprint, Param("default", SystemParameterType.RootPassword)));
        }
    }

    // ---- Customers

    [Fact]
    public void CustomersAreSavedReadAndRemovedWithTheirConfiguration()
    {
        string c = Alias();
        var customers = AllCustomers();
        // A whitespace-only interface address is read back as null.
        customers.Add(new Customer { Alias = c, Id = c, Name = "Kunde " + c, ContactEmail = "it@" + D, NetworkInterfaceIpAddress = " ", UpdateNotification = true });
        Run(new SaveAllCustomersWorkTask { Customers = customers });
        s.SaveBoxes(c);

        var all = Run(new GetAllCustomersWorkTask());
        Customer saved = all.Customers.Single(x => x.Alias == c);
        Assert.Equal(("Kunde " + c, "it@" + D, (string)null, true, false), (saved.Name, saved.ContactEmail, saved.NetworkInterfaceIpAddress, saved.UpdateNotification, all.CustomerDisabledBySystemParameter[c]));
        // Saving the list without the customer removes it, and its mailboxes go with it.
        Run(new SaveAllCustomersWorkTask { Customers = all.Customers.Where(x => x.Alias != c).ToList() });
        Assert.DoesNotContain(Run(new GetAllCustomersWorkTask()).Customers, x => x.Alias == c);
        Assert.Empty(ReadBoxes(c));
    }

    [Fact]
    public void ExportedCustomerImportedAsANewCustomerHasTheSameConfiguration()
    {
        // Customer a gets every kind of configuration that is exported below.
        string a = Alias(), b = Alias();
        s.Configure(a, NewCvr());
        Run(new SaveAllMessagesWorkTask { Customer = a, Messages = new() { new Message { MessageType = MessageType.MsgReceivedSigned, Description = "Underskrevet hos " + a, Changed = true } } });
        Run(new SaveAllForwardRulesWorkTask { Customer = a, ForwardRules = new() { Rule("Regel", 1) } });
        Run(new SaveAllRedistributionActionsWorkTask { Customer = a, RedistributionActions = new() { Move() } });
        Run(new SaveAllDiagnosticConfigurationsWorkTask { Customer = a, DiagnosticConfigurations = new() { new CommonDiagnostic { MailAddress = $"drift@{a}.{D}", IsActive = true, TimesPrDay = 4 } } });
        Run(new SaveAllMailGuardWhitelistItemWorkTask { Customer = a, MailGuardWhitelistItems = W("betroet.dk") });
        Run(new SaveAllNgDpDomainReplacementWorkTask { Customer = a, ReplacementItems = new() { Rp("post." + D, "post.ngdp." + D) } });
        var customers = AllCustomers();
        customers.Add(new Customer { Alias = a, Id = a, Name = "Kunde " + a });
        Run(new SaveAllCustomersWorkTask { Customers = customers });

        CustomerData data = Run(new ExportCustomersWorkTask { Customer = a }).CustomerData;
        // The export holds 5 mailboxes, one organisation of each kind, one message and the 3
        // parameters that Configure set.
        Assert.Equal((5, 1, 1, 1, 3), (data.MailBoxes.Count, data.Organisations.Count, data.MitdkOrganisations.Count, data.Messages.Count, data.Parameters.Count));
        Rejects($"Customer with alias {a} already exist", new ImportCustomersWorkTask { CustomerData = data });

        // A CVR belongs to one customer: the exported one goes before its data comes back.
        Run(new SaveAllCustomersWorkTask { Customers = customers.Where(x => x.Alias != a).ToList() });
        // Every occurrence of alias a is replaced by b, including the addresses built from it. The
        // later export of b must then match this text exactly.
        string exported = JsonConvert.SerializeObject(data).Replace(a, b);
        Run(new ImportCustomersWorkTask { CustomerData = JsonConvert.DeserializeObject<CustomerData>(exported) });
        Assert.Equal(exported, JsonConvert.SerializeObject(Run(new ExportCustomersWorkTask { Customer = b }).CustomerData));
        Rejects("Unable to locate customer with alias " + a, new ExportCustomersWorkTask { Customer = a });
    }

    // ---- Mailboxes, unconfigured addresses, tunnel mailboxes

    [Fact]
    public void MailBoxesAreSavedAndReadBackWithTheirPasswords()
    {
        string c = Alias();
        var boxes = Boxes();
        (boxes[1].SmtpUsername, boxes[1].SmtpPasswordToMailAccount) = ("smtp-tunnel", "smtp-pw");
        boxes[2].EboksMaterialTypes = M(("13", "Signatur", true), ("12", "Brev", false));
        s.SaveBoxes(c, boxes);

        var got = ReadBoxes(c);
        Assert.Equal(new[] { "System:pw-System:u-System", "Tunnel:smtp-pw:smtp-tunnel", "A:pw-A:u-A", "B:pw-B:u-B", "Template:pw-Template:u-Template" }, got.Select(m => $"{m.DisplaySenderName}:{m.SmtpPasswordToMailAccount}:{m.SmtpUsername}"));
        // The material types come back as Brev then Signatur, the opposite of the order they were
        // saved in.
        Assert.Equal(new[] { "Brev", "Signatur" }, got[2].EboksMaterialTypes.Select(e => e.Name));
    }

    [Fact]
    public void UnconfiguredAddressBecomesAMailboxFromTheTemplate()
    {
        string c = Alias(), bare = Alias();
        s.SaveBoxes(c);
        s.SaveUnconfigured(c, U("hr@" + D, "personale@" + D));
        // An address that is not among the unconfigured ones cannot be converted.
        Rejects("The item to convert was not found in the database.", new ConvertToConfiguredMailboxWorkTask { Customer = c, UnconfiguredMailboxToConvert = U("ukendt@" + D) });
        // The address is matched without regard to case.
        Run(new ConvertToConfiguredMailboxWorkTask { Customer = c, UnconfiguredMailboxToConvert = U("HR@" + D) });

        MailBox hr = ReadBoxes(c).Single(m => m.DisplaySenderName == "hr@" + D);
        // The new mailbox is named after the address, is a SecuredMailBox, keeps the aliases,
        // takes its username from the template and has no password.
        Assert.Equal((SecuredMailBox, "hr@" + D, "personale@" + D, "u-Template", (string)null), (hr.MailBoxType, hr.SmtpMailAddress, hr.InboundMailAliases, hr.Username, hr.PasswordToMailAccount));
        // The converted address no longer counts as unconfigured.
        Assert.Empty(Run(new GetAllMailAddressAndInboundAliasesWorkTask { Customer = c }).MailAddressAndInboundAliases);
        s.SaveUnconfigured(bare, U("hr@" + D));
        // Customer bare has no template mailbox, so its conversion is refused.
        Rejects("Unable to locate template mailbox.", new ConvertToConfiguredMailboxWorkTask { Customer = bare, UnconfiguredMailboxToConvert = U("hr@" + D) });
    }

    [Fact]
    public void UnconfiguredAddressesAreFilteredSavedAndReadBack()
    {
        string c = Alias();
        IEnumerable<string> Read() => Run(new GetAllMailAddressAndInboundAliasesWorkTask { Customer = c }).MailAddressAndInboundAliases.Select(m => m.MailAddress + ":" + string.Join(";", m.InboundMailAliases));
        // Addresses are trimmed and lower-cased. Invalid aliases and invalid addresses are
        // dropped, and Read gets the entries ordered by address.
        s.SaveUnconfigured(c, U(" Salg@" + D, "ordre@" + D, "ikke en adresse"), U("ikke gyldig"), U("hr@" + D));
        Assert.Equal(new[] { $"hr@{D}:", $"salg@{D}:ordre@{D}" }, Read());

        // After an input error only new addresses are added, once each, without aliases, and nothing goes.
        Run(new SaveAllMailAddressAndInboundAliasesWorkTask { Customer = c, InputDataProcessedWithErrors = true, MailAddressAndInboundAliases = new() { U("ny@" + D, "x@" + D), U("salg@" + D), U("ny@" + D) } });
        Assert.Equal(new[] { $"hr@{D}:", $"ny@{D}:", $"salg@{D}:ordre@{D}" }, Read());
    }

    [Fact]
    public void TunnelMailBoxesAreSavedAndTheCustomersOwnLeftOut()
    {
        // The domain derived from the alias is unique to this test. The tunnel save takes no
        // customer.
        string c = Alias(), domain = c + ".dk";
        s.SaveBoxes(c);
        var tunnels = new List<TunnelMailBox> { T("Partner", domain, "t@" + domain), T("Partner 2027", domain, "t2@" + domain, new DateTime(2027, 1, 1)), T("Egen", D, "tunnel@" + D) };
        Run(new SaveAllTunnelMailBoxesWorkTask { TunnelMailBoxes = tunnels });
        // The tunnel box on D, the customer's own tunnel domain, is left out of the customer's
        // list. ValidFrom is kept.
        Assert.Equal(new[] { $"Partner:t@{domain}:", $"Partner 2027:t2@{domain}:2027" }, Run(new GetAllTunnelMailBoxesWorkTask { Customer = c }).TunnelMailBoxs.Select(t => $"{t.Name}:{t.MailBox}:{t.ValidFrom?.Year}"));

        // The new name differs, but its domain matches an existing one except for case.
        tunnels.Add(T("Igen", domain.ToUpper(), "x@" + domain));
        // The refusal lists the domain in lower case, after the given text and a newline.
        Rejects("This is not the case for the following domains:" + Environment.NewLine + domain, new SaveAllTunnelMailBoxesWorkTask { TunnelMailBoxes = tunnels });
    }

    // ---- Parameters, messages, forward rules, redistribution, mail flow, whitelist

    [Fact]
    public void SystemParametersAreSavedPerCustomerWithSecureValuesEncrypted()
    {
        string c = Alias();
        // IxnebexVersionInfoUrl is not stored per customer, so reading it back gives a different
        // value.
        s.SaveParams(c, (DigitalPostLinkDomain, "kunde.dk"), (CprMailAddressEncryptionPassword, "cpr-hemmelig"), (IxnebexVersionInfoUrl, "http://ikke.gemt/"));
        Assert.Equal(("kunde.dk", "cpr-hemmelig"), (Param(c, DigitalPostLinkDomain), Param(c, CprMailAddressEncryptionPassword)));
        Assert.NotEqual("http://ikke.gemt/", Param(c, IxnebexVersionInfoUrl));
        var stored = Run(new GetAllSystemParametersWorkTask { Customer = c, DecryptSecureStrings = false }).Parameters;
        // Read without decryption, the secure value is stored in the AES-with-IV form.
        Assert.True(stored.Single(p => p.SystemParameterType == CprMailAddressEncryptionPassword).Value.IsAesEncryptedWithIv());

        // An unchanged entry goes back to the built-in default.
        Run(new SaveAllSystemParametersWorkTask { Customer = c, SystemParameters = new() { new SystemParameter { SystemParameterType = DigitalPostLinkDomain, Value = "kunde.dk" } } });
        // The built-in default for DigitalPostLinkDomain is "DIGITAL-POST.DK".
        Assert.Equal("DIGITAL-POST.DK", Param(c, DigitalPostLinkDomain));
    }

    [Fact]
    public void ChangedMessagesAreSavedAndTheOthersKeepTheirDefault()
    {
        string c = Alias();
        // Only the message marked Changed is stored. The other keeps its default text and comes
        // back with Changed false.
        Run(new SaveAllMessagesWorkTask { Customer = c, Messages = new() { new Message { MessageType = MessageType.MsgEncryptedAndSigned, Description = "Egen tekst", Changed = true }, new Message { MessageType = MessageType.MsgReceivedSigned, Description = "ignoreres" } } });
        var got = Run(new GetAllMessagesWorkTask { Customer = c }).Messages;
        Assert.Equal(("Egen tekst", true, "Denne e-mail er modtaget med digital underskrift.", false), (got[0].Description, got[0].Changed, got[1].Description, got[1].Changed));
    }

    [Fact]
    public void ForwardRulesAreSavedInOrderAndRenumbered()
    {
        string c = Alias();
        var complaints = Rule("Klager", 20);
        complaints.Headers = new() { new ForwardRuleHeader { HeaderName = "X-Kategori", HeaderValueContent = "klage" } };
        var invoices = Rule("Fakturaer", 10);
        invoices.Subject = new ForwardRuleSubject { SubjectContent = "Faktura" };
        invoices.Files = new() { new ForwardRuleFile { FileName = ".*\\.pdf", FileNameIsRegex = true, FileContent = "Faktura" } };
        Run(new SaveAllForwardRulesWorkTask { Customer = c, ForwardRules = new() { complaints, invoices } });
        // Orders 10 and 20 are renumbered from 0 in their saved order, so Fakturaer becomes 0 and
        // Klager 1.
        Assert.Equal(new[] { "0:Fakturaer:Faktura:.*\\.pdf:", "1:Klager:::klage" }, Run(new GetAllForwardRulesWorkTask { Customer = c }).ForwardRules.OrderBy(r => r.RuleOrder)
            .Select(r => $"{r.RuleOrder}:{r.RuleName}:{r.Subject?.SubjectContent}:{r.Files?.FirstOrDefault()?.FileName}:{r.Headers?.FirstOrDefault()?.HeaderValueContent}"));
    }

    [Fact]
    public void RedistributionActionsAreSavedAndReadBack()
    {
        string c = Alias();
        s.SaveBoxes(c);
        var move = Move();
        (move.HeaderField1, move.HeaderField1Filter) = ("X-Kategori", "arkiv");
        Run(new SaveAllRedistributionActionsWorkTask { Customer = c, RedistributionActions = new() { move } });
        var got = Run(new GetAllRedistributionActionsWorkTask { Customer = c }).RedistributionActions.Single();
        Assert.Equal(("A", "B", "X-Kategori", "arkiv"), (got.FromMailBox, got.ToMailBox, got.HeaderField1, got.HeaderField1Filter));
    }

    [Fact]
    public void CustomMailFlowIsSavedNormalised()
    {
        string c = Alias();
        // Items are trimmed and lower-cased. Addresses are allowed for ForcedTls.
        Run(new SaveAllCustomMailFlowWorkTask { Customer = c, CustomMailFlowItems = F((" Intern.REGLER.dk", CustomMailFlowType.Internal), ("bank@bank.dk", ForcedTls), ("tls.dk", AssumeTlsTrue)) });
        Assert.Equal(new[] { "bank@bank.dk:ForcedTls", "intern.regler.dk:Internal", "tls.dk:AssumeTlsTrue" }, Run(new GetAllCustomMailFlowWorkTask { Customer = c }).CustomMailFlowItems.Select(i => $"{i.MailAddressOrDomain}:{i.MailFlowType}").OrderBy(i => i));
    }

    [Fact]
    public void MailGuardWhitelistIsSavedTrimmed()
    {
        string c = Alias();
        // Items are trimmed before being stored.
        Run(new SaveAllMailGuardWhitelistItemWorkTask { Customer = c, MailGuardWhitelistItems = W(" betroet.dk ", "revisor@revision.dk") });
        Assert.Equal(new[] { "betroet.dk", "revisor@revision.dk" }, Run(new GetAllMailGuardWhitelistItemWorkTask { Customer = c }).MailGuardWhitelistItems.Select(i => i.MailAddressOrDomain).OrderBy(i => i));
    }

    // ---- NgDP / Mit.dk

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OrganisationsAreSavedAndLoseContactPointsWhoseAddressGoes(bool mitdk)
    {
        string c = Alias();
        s.SaveBoxes(c);
        s.SaveUnconfigured(c, U(Free));
        // Saving returns the task. Its Organisations must equal, as JSON, what the matching get
        // task reads back.
        object saved = Run(SaveOrgs(mitdk, c, Orgs(NewCvr(), A, c + "-cp")));
        object get = mitdk ? new GetAllMitdkOrganisationsWorkTask { Customer = c } : new GetAllNgDpOrganisationsWorkTask { Customer = c };
        Assert.Equal(OrganisationsJson(saved), OrganisationsJson(Run(get)));

        // Saving an empty unconfigured list removes Free. The contact point that used it then
        // loses its address and is no longer active.
        s.SaveUnconfigured(c);
        JToken contactPoint = Cp(JArray.Parse(OrganisationsJson(Run(get)))[0], 1);
        Assert.Equal(((string)null, false), ((string)contactPoint["SecureMailBoxMailAddress"], (bool)contactPoint["ActiveInIxnebex"]));
    }

    [Fact]
    public void NgDpDomainReplacementsAreSavedForTheCustomerDomain()
    {
        string c = Alias();
        s.SaveParams(c, (DigitalPostLinkDomain, D));
        var items = new List<NgDpDomainReplacementItem> { Rp("post." + D, "post.ngdp." + D), Rp(D.ToUpper(), "NgDP." + D) };
        Run(new SaveAllNgDpDomainReplacementWorkTask { Customer = c, ReplacementItems = items });
        Assert.Equal(items.Select(i => i.FromDomain + ">" + i.ToDomain).OrderBy(i => i), Run(new GetAllNgDpDomainReplacementWorkTask { Customer = c }).ReplacementItems.Select(i => i.FromDomain + ">" + i.ToDomain).OrderBy(i => i));
    }

    // ---- Diagnostics and host information

    [Fact]
    public void DiagnosticsAreSavedAndPickedOncePerSlot()
    {
        string c = Alias();
        // The 24-times-a-day item gets a slot each hour. The monthly item gets one slot a month.
        var hourly = new CommonDiagnostic { MailAddress = $"drift@{c}.{D}", IsActive = true, TimesPrDay = 24, TriggerType = TriggerType.PerDay, DetailedError = true };
        var monthly = new CommonDiagnostic { MailAddress = $"ledelse@{c}.{D}", IsActive = true, TriggerType = TriggerType.PerMonth };
        Run(new SaveAllDiagnosticConfigurationsWorkTask { Customer = c, DiagnosticConfigurations = new() { hourly, monthly } });
        (hourly.IsActive, hourly.TimesPrDay) = (false, 1);
        // The second save names only the hourly item, yet the monthly item is still read back
        // below.
        Run(new SaveAllDiagnosticConfigurationsWorkTask { Customer = c, DiagnosticConfigurations = new() { hourly } });
        List<CommonDiagnostic> Read(string customer) => Run(new GetAllDiagnosticConfigurationsWorkTask { Customer = customer }).DiagnosticConfigurations;
        Assert.Equal(new[] { $"drift@{c}.{D}:False:24:PerDay:True", $"ledelse@{c}.{D}:True:0:PerMonth:False" }, Read(c).Select(d => $"{d.MailAddress}:{d.IsActive}:{d.TimesPrDay}:{d.TriggerType}:{d.DetailedError}"));

        DateTime now = DateTime.Now;
        // The due items have LastRun set to the start of their current slot, taken in local time
        // and stored as UTC. For the hourly item that is the current hour; for the monthly item,
        // the first day of the month.
        var due = Run(new GetAndUpdateDiagnosticConfigurationsToProcessWorkTask { Customer = c }).DiagnosticConfigurations;
        Assert.Equal(new[] { now.Date.AddHours(now.Hour).ToUniversalTime(), new DateTime(now.Year, now.Month, 1).ToUniversalTime() }, due.Select(d => d.LastRun));
        Assert.Equal(due.Select(d => d.LastRun), Read(c).Select(d => d.LastRun));
        // A second call in the same slot finds nothing due.
        Assert.Empty(Run(new GetAndUpdateDiagnosticConfigurationsToProcessWorkTask { Customer = c }).DiagnosticConfigurations);
    }

    [Fact]
    public void IpInfoAsksTheLookupServiceFromEachLocalAddress()
    {
        using (ReleaseServerHost server = StartReleaseServer(out _))
        {
            s.SaveParams("default", (ExternalIpAddressLookupUrl, server.Url + "ip"));
            // The lookup URL on the release server answers with the caller's address, so each
            // local address must get itself back as its external address.
            var addresses = Run(new GetAllIpInfoWorkTask { TimeoutInMs = 5000 }).Addresses;
            Assert.NotEmpty(addresses);
            Assert.All(addresses, a => Assert.Equal(a.LocalIpAddress, a.ExternalIpAddress));
            Assert.Equal(addresses.Any(a => a.LocalIpAddress == "127.0.0.1"), addresses.Count(a => a.IsDefault == true) == 1);
        }
    }

    [Fact]
    public void VersionHtmlComesFromTheReleaseServer()
    {
        using (ReleaseServerHost server = StartReleaseServer(out string folder))
        {
            File.WriteAllText(Path.Combine(folder, "versioninfo.json"), "{\"VersionInfos\":[{\"Version\":\"3.2.1.0\",\"Infos\":[\"Ny kontrol af tunnelpostkasser\"]}]}");
            s.SaveParams("default", (IxnebexVersionInfoUrl, server.Url + "versioninfo.json"), (IxnebexUpdateUrlUser, "update-user"), (IxnebexUpdateUrlPassword, "rel-secret"));
            // The JSON is turned into a paragraph for the version followed by a list of its infos.
            Assert.Contains("<p>3.2.1.0</p>\n<ul>\n<li><span>Ny kontrol af tunnelpostkasser</span></li>", Run(new GetVersionHtmlFromReleaseServerWorkTask()).Html);

            s.SaveParams("default", (IxnebexUpdateUrlPassword, "forkert"));
            // Wrong credentials give failure HTML with the server's 401 text rather than an
            // exception.
            Assert.Contains("<p>Failed to retrieve version info.</p>\r\n<p>The remote server returned an error: (401) Unauthorized.</p>", Run(new GetVersionHtmlFromReleaseServerWorkTask()).Html);
        }
    }

    // ---- The rules the save tasks check: each case breaks one in a valid input

    public static TheoryData<string, Action<List<Customer>>> CustomerRules => new()
    {
        { "Customer Id must be present", l => l[1].Id = " " },
        { "LogSubFolder contains invalid characters", l => l[1].LogSubFolder = "a/b" },
        { "Alias and Name may not be null", l => l[1].Name = "" },
        { "Alias='default' must exist", l => l.RemoveAt(0) },
        { "Customer Alias must be unique", l => l[1].Alias = "Default" },
        { "Customer Id must be unique", l => l[1].Id = " 1" },
        { "Customer Name must be unique", l => l[1].Name = "standard " },
        { "must be either empty or an IpV4 address", l => l[1].NetworkInterfaceIpAddress = "256.1.1.1" },
        { "'203.0.113.7' invalid for customer c", l => l[1].NetworkInterfaceIpAddress = "203.0.113.7" },
    };

    [Theory, MemberData(nameof(CustomerRules))]
    public void SaveAllCustomersRules(string message, Action<List<Customer>> breakRule)
    {
        var customers = new List<Customer> { new Customer { Alias = "default", Id = "1", Name = "Standard" }, new Customer { Alias = "c", Id = "2", Name = "C" } };
        breakRule(customers);
        Rejects(message, new SaveAllCustomersWorkTask { Customers = customers });
    }

    public static TheoryData<string, Action<List<MailBox>>> MailBoxRules => new()
    {
        { "display name must be specified", l => l[2].DisplaySenderName = " " },
        { "display name for a Mailbox must be unique", l => l[3].DisplaySenderName = "A" },
        { "Only a secure mailbox must be marked", l => l[0].SendAsMailBox = true },
        { "Only one secured template", l => l.Add(Box("T2", SecuredTemplate, null)) },
        { "Only one secure mailbox must be marked", l => l[2].SendAsMailBox = l[3].SendAsMailBox = true },
        { "may not be marked as visible in AddIn", l => l[2].SendAsMailBox = l[2].VisibleInAddIn = true },
        { "Only on DefaultRelay", l => l.AddRange(new[] { RelayBox("R1", "r1.dk", DefaultRelay), RelayBox("R2", "r2.dk", DefaultRelay) }) },
        { "RelayDomain may only be", l => l[3].RelayDomain = "r.dk" },
        { "RelayDomain must be specified", l => l.Add(RelayBox("R", null)) },
        { "A valid SmtpMailAddress", l => l[3].SmtpMailAddress = "b@" },
        { "The RelayDomain must be unique", l => l.AddRange(new[] { RelayBox("R1", "r.dk"), RelayBox("R2", "r.dk") }) },
        { "one an only one System MailBox", l => l.RemoveAt(0) },
        { "one an only one Secure Default Tunnel MailBox", l => l.RemoveAt(1) },
        { "Only one AutoReply", l => l.AddRange(new[] { Box("S1", AutoReplyMailBox, "s1@" + D), Box("S2", AutoReplyMailBox, "s2@" + D) }) },
        { "MSIP label must be unique", l => l[2].MsipLabel = l[3].MsipLabel = "Fortroligt" },
        { "same mail domain as the SecuredDefaultTunnelMailBox", l => { l[2].SupportTunnelmail = true; l[2].MailAddress = "a@" + D; } },
        { "Only a SecureMailbox can be market", l => l[0].SupportTunnelmail = true },
        { "must have unique mail domain", l => { l[2].SupportTunnelmail = l[3].SupportTunnelmail = true; l[3].MailAddress = "b@a." + D; } },
        { "contenttype values have been used for both signing and message which is not allowed: 12", l => { l[2].EboksMaterialTypes = M(("12", "Brev", false)); l[3].EboksMaterialTypes = M(("12", "Signatur", true)); } },
        { "contenttype names have been used for both signing and message which is not allowed: Brev", l => { l[2].EboksMaterialTypes = M(("12", "Brev", false)); l[3].EboksMaterialTypes = M(("13", "Brev", true)); } },
        { "mailbox B is not a valid mail address: b@@x", l => l[3].MailAddress = "b@@x" },
        { "must be a number for type: 1x", l => l[3].EboksMaterialTypes = M(("1x", "Brev", false)) },
        { "for mailbox B must have a name", l => l[3].EboksMaterialTypes = M(("12", " ", false)) },
        { "may not be NgDP in mailbox B", l => l[3].EboksMaterialTypes = M(("12", "ngdp", false)) },
        { "must have Cvr, Cpr or both specified", l => { l[3].EboksMaterialTypes = M(("12", "Brev", false)); l[3].EboksMaterialTypes[0].Cpr = false; } },
        { "must have a unique material types", l => l[3].EboksMaterialTypes = M(("12", "Brev", false), ("12", "Post", false)) },
        { "must have a unique names", l => l[3].EboksMaterialTypes = M(("12", "Brev", false), ("13", "Brev", false)) },
        { "mailboxB must contain valid mail addressees", l => l[3].InboundMailAliases = "b-alias" },
        { "PerCycle for mailboxB must be a positive integer", l => l[3].AlternativeExchangeRestMaxNumberOfMailsPerCycle = "mange" },
        { "PerCycle for mailboxB must be a positive integer", l => l[3].AlternativeExchangeRestMaxNumberOfMailsPerCycle = "0" },
        { "RestVersion for mailboxB has an invalid value", l => l[3].AlternativeExchangeRestVersion = "graphapi" },
        { A + " is configured as a main NgDP mailbox", l => l[2].MailAddress = "ny@a." + D },
        { B + " is configured as a main Mit.dk mailbox", l => l[3].MailAddress = "ny@b." + D },
        { "must be unique across all mailboxes. alias@a." + D, l => l[3].InboundMailAliases = "alias@a." + D },
        { "Mailaddress " + A + " was found specified as an InboundMailAliases", l => l[3].InboundMailAliases = A },
        { Free + " was found on both configured mailboxes", l => l[3].InboundMailAliases = Free },
    };

    /// <summary>
    /// Each case breaks one rule in the five boxes from Boxes() and saves them under Rules. The
    /// cases on the main organisation addresses and on Free depend on the organisations and the
    /// unconfigured address that Start configured there.
    /// </summary>
    [Theory, MemberData(nameof(MailBoxRules))]
    public void SaveAllMailBoxesRules(string message, Action<List<MailBox>> breakRule)
    {
        var boxes = Boxes();
        breakRule(boxes);
        Rejects(message, new SaveAllMailBoxesWorkTask { Customer = s.Rules, MailBoxes = boxes });
    }

    public static TheoryData<string, MailAddressAndInboundAliases[]> UnconfiguredRules => new()
    {
        { "InboundMailAliases specified must be unique across all unconfigured", new[] { U("x@" + D, "al@" + D), U("y@" + D, "al@" + D) } },
        { "mail address specified must be unique across all unconfigured", new[] { U("x@" + D), U(" X@" + D) } },
        { "y@" + D + " was found specified as an InboundMailAliases", new[] { U("x@" + D, "y@" + D), U("y@" + D) } },
        { A + " was found on configured mailboxes", new[] { U(A) } },
    };

    /// <summary>
    /// Runs against Rules, where A is a configured mailbox address and the other addresses are new.
    /// </summary>
    [Theory, MemberData(nameof(UnconfiguredRules))]
    public void SaveAllMailAddressAndInboundAliasesRules(string message, MailAddressAndInboundAliases[] items) =>
        Rejects(message, new SaveAllMailAddressAndInboundAliasesWorkTask { Customer = s.Rules, MailAddressAndInboundAliases = items.ToList() });

    public static TheoryData<string, Action<List<ForwardRule>>> ForwardRuleRules => new()
    {
        { "Max number of allowed rules (2) exceeded: 3", l => l.AddRange(new[] { Rule("R2", 2), Rule("R3", 3) }) },
        { "RuleName must be specified", l => l[0].RuleName = " " },
        { "both ItemName and ItemContent must be specified: Regel", l => l[0].Mailaddresses = "" },
        { "Mailaddresses must contain", l => l[0].Mailaddresses = "fwd" },
        { "Recipients must be valid", l => l[0].Recipients = "x" },
        { "From must be a valid email address if specified : Regel", l => l[0].From = "x" },
        { "OriginalFrom must be a valid", l => l[0].OriginalFrom = "x" },
        { "Max 2 files are supported", l => l[0].Files = Enumerable.Repeat(new ForwardRuleFile { FileName = "f", FileContent = "c" }, 3).ToList() },
        { "both FileName and FileContent", l => l[0].Files = new() { new ForwardRuleFile { FileName = "f" } } },
        { "Max 4 headers are supported", l => l[0].Headers = Enumerable.Repeat(new ForwardRuleHeader { HeaderName = "h", HeaderValueContent = "v" }, 5).ToList() },
        { "both HeaderName and HeaderValueContent", l => l[0].Headers = new() { new ForwardRuleHeader { HeaderName = "h" } } },
        { "body rule BodyContent", l => l[0].Body = new ForwardRuleBody() },
        { "subject rule SubjectContent", l => l[0].Subject = new ForwardRuleSubject() },
        { "RuleName must be unique: regel", l => l.Add(Rule("REGEL", 2)) },
        { "RuleOrder must be unique: 1", l => l.Add(Rule("Anden", 1)) },
    };

    /// <summary>
    /// Runs against Rules, whose limit of two forward rules makes three rules too many.
    /// </summary>
    [Theory, MemberData(nameof(ForwardRuleRules))]
    public void SaveAllForwardRulesRules(string message, Action<List<ForwardRule>> breakRule)
    {
        var rules = new List<ForwardRule> { Rule("Regel", 1) };
        breakRule(rules);
        Rejects(message, new SaveAllForwardRulesWorkTask { Customer = s.Rules, ForwardRules = rules });
    }

    /// <summary>
    /// An action value of 1 cast to the enum is refused as an invalid action.
    /// </summary>
    [Theory]
    [InlineData("FromMailBox: X does not exist forFlyt", "X", "B", RedistributionActionType.Move)]
    [InlineData("ToMailBox X does not exist forFlyt", "A", "X", RedistributionActionType.Move)]
    [InlineData("Invalid action for Flyt", "A", "B", (RedistributionActionType)1)]
    public void SaveAllRedistributionActionsRules(string message, string from, string to, RedistributionActionType action)
    {
        var move = Move();
        (move.FromMailBox, move.ToMailBox, move.Action) = (from, to, action);
        Rejects(message, new SaveAllRedistributionActionsWorkTask { Customer = s.Rules, RedistributionActions = new() { move } });
    }

    public static TheoryData<string, List<CustomMailFlow>> CustomMailFlowRules => new()
    {
        { "must be specified", F((" ", CustomMailFlowType.Internal)) },
        { "x@ is not a valid mailaddress", F(("x@", ForcedTls)) },
        { "nodot is not a valid domain", F(("nodot", ForcedTls)) },
        { "Internal may not be a mailaddress: x@y.dk", F(("x@y.dk", CustomMailFlowType.Internal)) },
        { "AssumeTlsTrue may not be a mailaddress: x@y.dk", F(("x@y.dk", AssumeTlsTrue)) },
        { "Duplicates detected: y.dk", F(("y.dk", CustomMailFlowType.Internal), (" Y.dk", ForcedTls)) },
        { "specified in custom mail flow: z.dk", F(("z.dk", CustomMailFlowType.Internal), ("x@z.dk", ForcedTls)) },
        { "InternalDomains system parameter: param.dk", F(("param.dk", ForcedTls)) },
        { "secure mailbox domains: a." + D, F(("a." + D, ForcedTls)) },
        { "unconfigured mailbox domains: fri." + D, F(("fri." + D, ForcedTls)) },
    };

    /// <summary>
    /// Rules gets param.dk as an internal domain first, so that the case naming it meets the
    /// parameter check. a.D and fri.D clash with Rules' secure and unconfigured mailbox domains.
    /// </summary>
    [Theory, MemberData(nameof(CustomMailFlowRules))]
    public void SaveAllCustomMailFlowRules(string message, List<CustomMailFlow> items)
    {
        s.SaveParams(s.Rules, (InternalDomains, "param.dk"));
        Rejects(message, new SaveAllCustomMailFlowWorkTask { Customer = s.Rules, CustomMailFlowItems = items });
    }

    /// <summary>
    /// The text is split on ';'. Items are trimmed and compared without regard to case, so "a.dk"
    /// and " A.dk " are duplicates.
    /// </summary>
    [Theory]
    [InlineData("The mailaddress or domain must be specified", " ")]
    [InlineData("x@ is not a valid mailaddress", "x@")]
    [InlineData("nodot is not a valid domain", "nodot")]
    [InlineData("Duplicates detected: a.dk", "a.dk; A.dk ")]
    public void SaveAllMailGuardWhitelistItemRules(string message, string items) =>
        Rejects(message, new SaveAllMailGuardWhitelistItemWorkTask { Customer = s.Rules, MailGuardWhitelistItems = W(items.Split(';')) });

    [Theory]
    [InlineData("Invalid email FromDomain: x", "x", "ngdp." + D)]
    [InlineData("Invalid email ToDomain: y", "post." + D, "y")]
    [InlineData("Invalid email FromDomain andet.dk, must end with " + D, "andet.dk", "ngdp." + D)]
    [InlineData("Invalid email ToDomain post." + D + ", must end with ngdp." + D, "post." + D, "post." + D)]
    [InlineData("FromDomain must be unique: post." + D, "post." + D + ";POST." + D, "post.ngdp." + D)]
    public void SaveAllNgDpDomainReplacementRules(string message, string fromDomains, string toDomain) =>
        Rejects(message, new SaveAllNgDpDomainReplacementWorkTask { Customer = s.Rules, ReplacementItems = fromDomains.Split(';').Select(f => Rp(f, toDomain)).ToList() });

    public static TheoryData<string, Action<JToken>, bool> OrganisationRules => new()
    {
        { "The CVR number must be specified", o => o["Cvr"] = " ", false },
        { "Name must be specified for an organisation", o => o["Name"] = "", false },
        { "The ReceiverSystemApiKey must be specified", o => o["ReceiverSystemApiKey"] = null, false },
        { "The SenderSystemApiKey must be specified", o => o["SenderSystemApiKey"] = "", false },
        { "must be ActiveInIxnebex", o => Cp(o, 0)["ActiveInIxnebex"] = Cp(o, 1)["ActiveInIxnebex"] = false, false },
        { "SecureMailBoxMailAddress must be specified for all", o => Cp(o, 1)["SecureMailBoxMailAddress"] = null, false },
        { "The ContactPointId must be specified", o => Cp(o, 1)["ContactPointId"] = "", false },
        { "Name must be specified for all contact points", o => Cp(o, 1)["Name"] = " ", false },
        { "must exist as a secure (configured/unconfigured)", o => Cp(o, 1)["SecureMailBoxMailAddress"] = "ukendt@" + D, false },
        { "must exist for the organisation", o => Cp(o, 0)["ContactPointId"] = "hoved", false },
        { "must always have a SecureMailBoxMailAddress", o => { Cp(o, 0)["SecureMailBoxMailAddress"] = null; Cp(o, 0)["ActiveInIxnebex"] = false; }, false },
        { "must have a configured secure mailbox assigned", o => Cp(o, 0)["SecureMailBoxMailAddress"] = Free, false },
        { "CVR numbers are already used by other customers", o => { }, true },
        { "The CVR number must be unique per organisation", o => ((JArray)o.Parent).Add(o.DeepClone()), false },
        { "ContactPointId must be unique across all", o => { var copy = o.DeepClone(); copy["Cvr"] = Cp(copy, 0)["ContactPointId"] = "11111111"; ((JArray)o.Parent).Add(copy); }, false },
    };

    /// <summary>The NgDP and the Mit.dk save check the same rules.</summary>
    [Theory, MemberData(nameof(OrganisationRules))]
    public void SaveAllOrganisationsRules(string message, Action<JToken> breakRule, bool asOtherCustomer)
    {
        // A new array is built on each pass because breakRule changes it in place. The cases that
        // use o.Parent add a second organisation to that array. With asOtherCustomer set, the
        // valid data goes under Other, where Rules' CVR is already taken.
        foreach (bool mitdk in new[] { false, true })
        {
            JArray orgs = Orgs(s.Cvr, A, s.Rules + "-cp");
            breakRule(orgs[0]);
            Rejects(message, SaveOrgs(mitdk, asOtherCustomer ? s.Other : s.Rules, orgs));
        }
    }
}

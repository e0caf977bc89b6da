using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using BraraTor;
using DorneNia.EnumTypes;
using DorneNia.Types;
using DralaLix.WorkTasks;
using Flurl.Http;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RentaRex;
using RentaRex.ViewModel;
using RentaRex.ViewModel.Dto;
using SydaFen.Service;
using Xunit;
using static DorneNia.EnumTypes.SystemParameterType;
using MailBox = DorneNia.Types.MailBox;
using SystemParameter = DralaLix.WorkTasks.SystemParameter;

namespace Backend.Tests;

/// <summary>
/// RentaRex: the configuration client's view models and SydaFen REST clients against the admin
/// REST API as `serve` answers it (started in-process on a free loopback port), for a customer of
/// its own with admin settings, mailboxes and an NgDP organisation that the NgDP stand-in knows.
/// </summary>
[Collection("Root password")]
public class RentaRexTests : IClassFixture<RentaRexTests.Api>
{
    /// <summary>
    /// The shared fixture; its state outlives each test, so the constructor below resets what a
    /// test may change.
    /// </summary>
    private readonly Api a;

    public RentaRexTests(Api api)
    {
        a = api;
        // A test may have signed in with a wrong user, password or key, and App holds them
        // statically, so every test starts from the fixture's correct values.
        a.Login();
        // Notifications left over from an earlier test would otherwise be the first ones Next
        // returns.
        a.Messages.Clear();
    }

    /// <summary>
    /// Built once before the first test and disposed after the last; the constructor's steps depend
    /// on each other's order.
    /// </summary>
    public sealed class Api : IDisposable
    {
        public readonly DralaLixTests.Start S = new();
        /// <summary>
        /// A fresh alias keeps this customer apart from others in the store, and Dispose removes it
        /// by that alias. Next's upper bound is exclusive, so Cvr is an eight-digit number from
        /// 10000000 to 99999998.
        /// </summary>
        public readonly string Alias = "r" + Guid.NewGuid().ToString("N").Substring(0, 10), Cvr = Random.Shared.Next(10000000, 99999999).ToString();
        public readonly string Url, Secure, Free, Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Concurrent, because notifications may be posted from save continuations on other threads
        /// while a test polls in Next.
        /// </summary>
        public readonly ConcurrentQueue<string> Messages = new();
        private readonly AdminRestApi api;
        private readonly Process ngdp;
        /// <summary>
        /// The default customer's NgDP root URL and update folder as they were before the
        /// constructor overwrote them; Dispose saves them back.
        /// </summary>
        private readonly List<SystemParameter> defaults;

        public Api()
        {
            Secure = "Sikker@" + Alias + ".test";
            Free = "fri@" + Alias + ".test";
            // Registered before any view model runs, so no notification is missed; keyed on this
            // so Dispose can unregister it.
            Messenger.Default.Register<NotificationMessage>(this, OnMessage);
            // The save task gets the full list with existing customers included, and Dispose saves
            // the list without this alias to remove it.
            var customers = Customers();
            customers.Add(new Customer { Alias = Alias, Id = Alias, Name = "RentaRex " + Alias });
            S.Run(new SaveAllCustomersWorkTask { Customers = customers });
            // These are the admin credentials that Login uses by default. The thumbprint is taken
            // from the fixture's own certificate.
            S.SaveParams(Alias, (AddInRestApiAdminUsername, "adm-" + Alias), (AddInRestApiAdminPassword, "Pa55-" + Alias), (AddInRestApiAdminApiKey, "key-" + Alias), (NgDpSenderClientCertThumbprint, S.Certificate.Thumbprint));
            // The Sikker address is used by the first contact point below, and the tunnel address
            // appears among the addresses a contact point may take.
            S.SaveBoxes(Alias, new List<MailBox> { Box("System", MailBoxType.SystemMailBox, "sys@" + Alias + ".test"), Box("Tunnel", MailBoxType.SecuredDefaultTunnelMailBox, "tunnel@" + Alias + ".test"), Box("Sikker", MailBoxType.SecuredMailBox, Secure) });
            // The unconfigured address Free is the one used by the second contact point.
            S.SaveUnconfigured(Alias, new MailAddressAndInboundAliases { MailAddress = Free, InboundMailAliases = new List<string>() });
            S.Run(new SaveAllNgDpOrganisationsWorkTask { Customer = Alias, Organisations = new List<NgDpOrganisation> { new()
            {
                // Both contact points are active and carry the sender and receiver keys that the
                // NgDP test later expects to survive a save.
                Cvr = Cvr, Name = "Org " + Cvr, SenderSystemApiKey = "send-" + Cvr, ReceiverSystemApiKey = "receive-" + Cvr,
                ContactPoints = new List<ContactPoint> { new() { ContactPointId = Cvr, Name = "Hoved", SecureMailBoxMailAddress = Secure, ActiveInIxnebex = true }, new() { ContactPointId = "fri-" + Cvr, Name = "Fri", SecureMailBoxMailAddress = Free, ActiveInIxnebex = true } }
            } } });

            // The NgDP stand-in from its build output, seeded with this organisation and its key.
            int ngdpPort = HttpServer.FreePort();
            string seed = Path.Combine(Directory.CreateDirectory(Folder).FullName, "seed.json");
            File.WriteAllText(seed, JsonConvert.SerializeObject(new
            {
                apiKeys = new Dictionary<string, string> { ["send-" + Cvr] = Cvr }, rateLimit = new { burstCapacity = 60, replenishRate = 30, requestedTokens = 1 }, contacts = new object[0], events = new object[0],
                organisations = new[] { new { cvrNumber = Cvr, name = "Org " + Cvr, contactPoints = new[] { new { id = Guid.NewGuid(), name = "Kundeservice", active = true, visible = true, contactGroups = new[] { new { name = "Service", visible = true, parent = new { name = "Kunder", visible = false } } } } } } }
            }));
            // Walks up from the test binary's folder until the one holding Backend.sln is found.
            // TrimEnd removes a trailing slash so that GetDirectoryName moves one folder up.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Backend.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            ngdp = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { Path.Combine(root, "stubs", "NgDpServer", "bin", "Debug", "net10.0", "NgDpServer.dll"), "--port", ngdpPort.ToString(), "--seed", seed, "--store", Path.Combine(Folder, "store") }
            });
            // The installer the server hands out is 100000 bytes; the cast wraps, so the bytes
            // repeat 0 to 255, with byte 256 being 0 again. The download test compares bytes
            // against this file.
            File.WriteAllBytes(Path.Combine(Folder, SydaFenInfo.MsiFile), Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray());
            // Read before the next line overwrites them, so Dispose can restore them.
            defaults = S.Run(new GetAllSystemParametersWorkTask { Customer = "default" }).Parameters.Where(p => p.SystemParameterType is NgDpRootUrl or IxnebexUpdateDestinationFolder).ToList();
            S.SaveParams("default", (NgDpRootUrl, $"http://127.0.0.1:{ngdpPort}/apis/v1/"), (IxnebexUpdateDestinationFolder, Folder));
            // Loaded after all the saves above, so the server's cache holds this customer, its
            // parameters and its organisation.
            Program.LoadCache(S.Container);
            Url = $"http://127.0.0.1:{HttpServer.FreePort()}/";
            api = new AdminRestApi(S.Container, Url);
            for (int i = 0; i < 150 && !Connects(ngdpPort); i++) Thread.Sleep(200);
        }

        /// <summary>
        /// Sets the statics the view models and REST clients read. A null argument keeps the
        /// fixture's correct value, so a test passes only the value it wants wrong.
        /// </summary>
        public void Login(string user = null, string password = null, string key = null)
        {
            App.RestApiUrl = Url;
            App.Username = user ?? "adm-" + Alias;
            App.Password = password ?? "Pa55-" + Alias;
            App.ApiKey = key ?? "key-" + Alias;
        }

        /// <summary>The next notification of the view models, waiting for their save continuations.</summary>
        public string Next()
        {
            // Polls every 100 ms for at most 300 tries, about 30 seconds. It returns notifications
            // in the order they were posted, or null when none arrives.
            for (int i = 0; i < 300; i++)
            {
                if (Messages.TryDequeue(out string message)) return message;
                Thread.Sleep(100);
            }
            return null;
        }

        private void OnMessage(NotificationMessage message) => Messages.Enqueue(message.Notification);

        /// <summary>
        /// Adds "default" when the store does not list it, so the lists saved back by the
        /// constructor and Dispose include it.
        /// </summary>
        public List<Customer> Customers()
        {
            var customers = S.Run(new GetAllCustomersWorkTask()).Customers;
            if (!customers.Exists(c => c.Alias == "default")) customers.Add(new Customer { Alias = "default", Id = "default", Name = "Standard" });
            return customers;
        }

        /// <summary>
        /// The mailbox's username and password are derived from its display name.
        /// </summary>
        private static MailBox Box(string name, MailBoxType type, string address) => new MailBox { DisplaySenderName = name, MailBoxType = type, SmtpMailAddress = address, Username = "u-" + name, PasswordToMailAccount = "pw-" + name };

        private static bool Connects(int port)
        {
            // The TcpClient constructor connects at once; a SocketException means nothing listens
            // on the port yet. A successful connection is closed straight away.
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            api.Dispose();
            ngdp.Kill(true);
            S.Run(new SaveAllSystemParametersWorkTask { Customer = "default", SystemParameters = defaults });
            S.Run(new SaveAllCustomersWorkTask { Customers = Customers().Where(c => c.Alias != Alias).ToList() });
            Messenger.Default.Unregister(this);
            S.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    private string TempFile(string content = null)
    {
        // Without content only a path is returned, for a view model to write its own file to.
        string file = Path.Combine(a.Folder, Guid.NewGuid().ToString("N") + ".csv");
        if (content != null) File.WriteAllText(file, content);
        return file;
    }

    /// <summary>
    /// Each line ends in a newline, so view-model prompts that read the console get the lines in
    /// order; Answer(file) supplies "file\n".
    /// </summary>
    private static void Answer(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

    // ---- Sign-in

    [Fact]
    public void SignInChecksTheVersionAndDownloadsTheInstallerAfterTheBasicChallenge()
    {
        // The view model reads the address saved at the last sign-in; the user's is set after it.
        var main = new CcMainViewModel();
        a.Login();
        main.Execute("ApplyCmd");
        // Signing in succeeded and the version matched, so neither the login form nor the download
        // prompt is shown.
        Assert.False(main.LoginInformationRequired);
        Assert.False(main.DownloadVisible);

        // The installer: WebClient sends its credentials only after a 401 with a Basic challenge.
        using (var response = new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, a.Url + "admin/customerconfigmsi") { Headers = { { "ApiKey", App.ApiKey } } }))
        {
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("Basic", response.Headers.WwwAuthenticate.Single().Scheme);
        }
        string file = TempFile();
        // DownloadCmd reads the destination path from the console.
        Answer(file);
        main.Execute("DownloadCmd");
        Assert.Equal($"Please close the application and install the new version: {file}", a.Next());
        Assert.Equal(File.ReadAllBytes(Path.Combine(a.Folder, SydaFenInfo.MsiFile)), File.ReadAllBytes(file));
    }

    [Theory]
    [InlineData("user")]
    [InlineData("name")]
    [InlineData("password")]
    [InlineData("key")]
    public void AWrongUserPasswordOrKeyIsRefused(string wrong)
    {
        var main = new CcMainViewModel();
        // "name": the customer's name, which the REST cache hands back for an unknown admin user.
        a.Login(wrong == "user" ? "adm-x" : wrong == "name" ? "RentaRex " + a.Alias : null, wrong == "password" ? "Pa55" : null, wrong == "key" ? "key" : null);
        Assert.Equal(401, Assert.Throws<FlurlHttpException>(() => new AccessAddInRestApiClient().CheckVersion()).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<WebException>(() =>
        {
            var client = new MsiPackageWebClient { Credentials = new NetworkCredential(App.Username, App.Password) };
            client.Headers.Add("ApiKey", App.ApiKey);
            client.DownloadData(a.Url + "admin/customerconfigmsi");
        }).Response is HttpWebResponse r ? r.StatusCode : (HttpStatusCode)0);
        main.Execute("ApplyCmd");
        Assert.StartsWith("Call to IxnebexService failed: Call failed with status code 401", a.Next());
    }

    // ---- Screens: load, change, save, read back, and the task's message for a bad entry

    [Fact]
    public void MailGuardWhitelistIsEditedSavedAndReadBack()
    {
        var vm = new MailGuardWhitelistViewModel(new MailGuardWhitelistDataAccessRestApiClient());
        vm.Initialize();
        Assert.Empty(vm.MailGuardItems);
        foreach (string item in new[] { "partner.dk", "ven@andet.dk", "a@b@c" })
        {
            vm.Execute("AddCmd");
            vm.SelectedMailGuardItem.MailAddressOrDomain = item;
        }
        vm.Execute("SaveCmd");
        // "a@b@c" is invalid, so nothing is saved and the selection stays on the invalid item, as
        // the next assert shows.
        Assert.Equal("Could not save because of validation errors!", a.Next());
        Assert.Equal("a@b@c", vm.SelectedMailGuardItem.MailAddressOrDomain);
        vm.Execute("DeleteCmd");
        vm.Execute("SaveCmd");
        Assert.Equal("Mailboxes were updated sucessfully", a.Next());

        // A new view model reads the list back from the server.
        vm = new MailGuardWhitelistViewModel(new MailGuardWhitelistDataAccessRestApiClient());
        vm.Initialize();
        Assert.Equal(new[] { "partner.dk", "ven@andet.dk" }, vm.MailGuardItems.Select(i => i.MailAddressOrDomain));
        vm.Filter = "VEN";
        vm.Execute("DoFilter");
        Assert.Equal("ven@andet.dk", vm.FilteredMailGuardItems.Single().MailAddressOrDomain);
        vm.Execute("AddCmd");
        // The leading space and the casing are dropped when checking for duplicates, as the
        // message names partner.dk.
        vm.SelectedMailGuardItem.MailAddressOrDomain = " Partner.DK";
        vm.Execute("SaveCmd");
        Assert.Equal("Duplicates detected: partner.dk", a.Next());
    }

    [Fact]
    public void CustomMailFlowIsImportedSavedReadBackAndExported()
    {
        var vm = new CustomMailFlowViewModel(new CustomMailFlowDataAccessRestApiClient());
        vm.Initialize();
        // The header "Internal" is accepted in any case. " afdeling.dk" and "Intern.DK" are read
        // back trimmed and lowercased.
        Answer(TempFile(string.Join(Environment.NewLine, "Internal", "Intern.DK", " afdeling.dk")));
        vm.Execute("ImportInternalCmd");
        Assert.Equal("Internal elements imported successfully (remember to save changes).", a.Next());
        // "forced tls" is refused because the header must read forcedtls.
        Answer(TempFile(string.Join(Environment.NewLine, "forced tls", "tls@bank.dk")));
        vm.Execute("ImportForcedTlsCmd");
        Assert.Equal($"Import failed: {Environment.NewLine}first line in the file should contain the header text forcedtls", a.Next());
        Answer(TempFile(string.Join(Environment.NewLine, "forcedtls", "tls@bank.dk")));
        vm.Execute("ImportForcedTlsCmd");
        // The import's success notification is read and discarded.
        a.Next();
        // SaveCmd asks for confirmation on the console.
        Answer("y");
        vm.Execute("SaveCmd");
        Assert.Equal("CustomMailFlow items were updated sucessfully", a.Next());

        vm = new CustomMailFlowViewModel(new CustomMailFlowDataAccessRestApiClient());
        vm.Initialize();
        Assert.Equal(new[] { "Internal afdeling.dk", "Internal intern.dk", "ForcedTls tls@bank.dk" }, vm.CustomMailFlowItems.Select(i => $"{i.MailFlowType} {i.MailAddressOrDomain}"));
        string export = TempFile();
        Answer(export);
        vm.Execute("ExportInternalCmd");
        Assert.Equal("Internal elements was exported successfully", a.Next());
        // The export writes the header and entries in lowercase; the file may start with a UTF-8
        // byte order mark, which is trimmed before comparing.
        Assert.Equal(string.Join(Environment.NewLine, "internal", "afdeling.dk", "intern.dk"), File.ReadAllText(export).TrimStart('\uFEFF'));

        // ForcedTls for the domain of the customer's own secure mailboxes is refused by the task.
        vm.Execute("AddCmd");
        // The domain of the customer's secure mailboxes, as in the Sikker address.
        vm.SelectedCustomMailFlowItem.MailAddressOrDomain = a.Alias + ".test";
        vm.SelectedCustomMailFlowItem.MailFlowTypeAsString = "ForcedTls";
        Answer("y");
        vm.Execute("SaveCmd");
        Assert.Equal($"ForcedTls domains may not be any of the domains specified as secure mailbox domains: {a.Alias}.test", a.Next());
    }

    [Fact]
    public void ForwardRulesAreOrderedSavedReadBackAndTestedOnAMail()
    {
        var vm = new ForwardRulesViewModel(new ForwardRuleDataAccessRestApiClient());
        vm.Initialize();
        Assert.Equal(5000, vm.ForwardRuleMaxExecutionTimeInMilliSec);
        foreach (string name in new[] { "Faktura", "Rykker" })
        {
            vm.Execute("AddCmd");
            vm.SelectedForwardRule.RuleName = name;
            vm.SelectedForwardRule.Mailaddresses = name.ToLower() + "@" + a.Alias + ".test";
            vm.SelectedForwardRule.Subject = new ForwardRuleSubject { SubjectContent = name };
        }
        // Applies order 0 to the selected rule, Rykker, the last one added, so the read-back order
        // is Rykker then Faktura.
        vm.UpdateOrderValue = 0;
        vm.Execute("UpdateOrderCmd");
        vm.Execute("SaveCmd");
        Assert.Equal("ForwardRules were updated sucessfully", a.Next());

        vm = new ForwardRulesViewModel(new ForwardRuleDataAccessRestApiClient());
        vm.Initialize();
        Assert.Equal(new[] { "0 Rykker", "1 Faktura" }, vm.ForwardRules.Select(r => $"{r.RuleOrder} {r.RuleName}"));
        vm.Execute("OpenValidateViewCmd");
        // "Faktura og rykker" matches both rules, and Rykker wins by order. "FAKTURA 42" shows
        // that subject matching ignores case. An invalid From address ends in an error
        // notification.
        foreach (var (subject, from, expected) in new[] { ("Faktura og rykker", null, "First ordered match found for rule: Rykker"), ("FAKTURA 42", null, "First ordered match found for rule: Faktura"), ("Hej", null, "No match found!"), ("Faktura", "ikke gyldig", "Unexpected error validating ForwardRules: From ikke gyldig is not a valid mail address") })
        {
            vm.TestSubject = subject;
            vm.TestFrom = from;
            vm.Execute("ValidateCmd");
            Assert.Equal(expected, a.Next());
        }

        // Renaming Faktura to "rykker" clashes with Rykker, since the uniqueness check ignores
        // case.
        vm.ForwardRules[1].RuleName = "rykker";
        vm.Execute("SaveCmd");
        Assert.Equal("RuleName must be unique: rykker", a.Next());
        vm.Filter = "RYK";
        vm.Execute("DoFilter");
        // "RYK" matches both rules.
        Assert.Equal(2, vm.FilteredForwardRules.Count);
        // DeleteCmd removes Rykker and leaves the renamed rule. The rule added next has no name,
        // so the save is refused and both rules stay in the list.
        vm.Execute("DeleteCmd");
        vm.Execute("AddCmd");
        vm.Execute("SaveCmd");
        Assert.Equal("Could not save to file because of validation errors!", a.Next());
        Assert.Equal(new[] { "rykker", null }, vm.ForwardRules.Select(r => r.RuleName));
    }

    [Fact]
    public void NgDpOrganisationGetsItsContactPointsFromNgDpAndIsSavedWithTheStoredKeys()
    {
        var vm = new NgDpOrganisationViewModel(new NgDpDataAccessAddInRestApiClient());
        vm.Initialize();
        var organisation = vm.Organisations.Single();
        Assert.Equal(new[] { Cp(a.Cvr, "Hoved", a.Secure, true), Cp("fri-" + a.Cvr, "Fri", a.Free, true) }, organisation.ContactPoints.Select(c => Cp(c.ContactPointId, c.Name, c.SecureMailBoxMailAddress, c.ActiveInIxnebex)));
        // The addresses a contact point may take, as the task accepts them, with their stored casing.
        Assert.Equal(new[] { "", "tunnel@" + a.Alias + ".test", a.Secure, a.Free }, organisation.ContactPoints[0].SecureMailboxItems);

        vm.Execute("UpdateCmd");
        for (int i = 0; i < 300 && !vm.IsViewEnabled; i++) Thread.Sleep(100);
        Assert.Equal(new[] { Cp(a.Cvr, "Org " + a.Cvr, a.Secure, true), Cp(null, "Kundeservice", null, false) }, organisation.ContactPoints.Select(c => c.ContactPointId == a.Cvr ? Cp(c.ContactPointId, c.Name, c.SecureMailBoxMailAddress, c.ActiveInIxnebex) : Cp(null, c.Name, c.SecureMailBoxMailAddress, c.ActiveInIxnebex)));
        // Only Service is visible; its parent Kunder is not.
        Assert.Equal(new[] { "Service" }, organisation.ContactPoints[1].GetVisibleGroups());
        vm.Execute("SaveCmd");
        Assert.Equal("Organisations were updated sucessfully", a.Next());

        var stored = a.S.Run(new GetAllNgDpOrganisationsWorkTask { Customer = a.Alias }).Organisations.Single();
        // The stored keys survive the save.
        Assert.Equal(("send-" + a.Cvr, "receive-" + a.Cvr), (stored.SenderSystemApiKey, stored.ReceiverSystemApiKey));
        // The invisible parent group is stored as well.
        Assert.Equal("Kunder", stored.ContactPoints.Single(c => c.Name == "Kundeservice").ContactGroups.Single().Parent.Name);
        // The server's cache was reloaded after the save.
        Assert.Equal(new[] { a.Cvr }, a.S.Container.Resolve<IDataAccessCache>().GetNgDpOrganisation(a.Cvr, a.Alias).ContactPoints.Select(c => c.ContactPointId));

        // Deactivating the only remaining contact point makes the organisation invalid, so the
        // save is refused.
        organisation.ContactPoints[0].ActiveInIxnebex = false;
        vm.Execute("SaveCmd");
        Assert.Equal($"At least one ContactPoint for organisation {a.Cvr} must be ActiveInIxnebex", a.Next());
    }

    /// <summary>
    /// Flattens a contact point to one string, so whole sequences can be compared with
    /// Assert.Equal.
    /// </summary>
    private static string Cp(string id, string name, string address, bool active) => $"{id}:{name}:{address}:{active}";

    // ---- The checks the view models make before saving

    [Theory]
    [InlineData("", CustomMailFlowType.Internal, "Must be specified")]
    [InlineData("kun-navn", CustomMailFlowType.ForcedTls, "Not a valid mailaddress or domain")]
    [InlineData("a@bank.dk", CustomMailFlowType.Internal, "Mail flow type Internal is only intended for domains")]
    [InlineData("a@bank.dk", CustomMailFlowType.AssumeTlsTrue, "Mail flow type AssumeTlsTrue is only intended for domains")]
    [InlineData("a@bank.dk", CustomMailFlowType.ForcedTls, "")]
    [InlineData("bank.dk", CustomMailFlowType.AssumeTlsTrue, "")]
    public void CustomMailFlowEntriesAreCheckedByType(string value, CustomMailFlowType type, string error)
    {
        // Validate returns an empty string when the entry is valid for its type, and an error text
        // otherwise.
        Assert.Equal(error, new CustomMailFlowDto { MailAddressOrDomain = value, MailFlowType = type }.Validate("MailAddressOrDomain"));
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using BraraTor;
using Castle.Windsor;
using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.EnumTypes;
using DorneNia.Exceptions;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using Newtonsoft.Json.Linq;
using RestSharp;
using SyraVan.Crypto;
using TalriRel;
using TalriRel.Models;
using TalriRel.Services;
using TalriRel.Services.Interfaces;
using Newtonsoft.Json;
using Xunit;
using static Backend.Tests.Commands;
using static DorneNia.EnumTypes.MailBoxType;
using static DorneNia.EnumTypes.SystemParameterType;
using ContactPoint = Dk.Digst.Digital.Post.Memolib.Model.ContactPoint;
using File = System.IO.File;
using MailBox = DorneNia.Types.MailBox;
using Message = Dk.Digst.Digital.Post.Memolib.Model.Message;
using SystemParameter = DralaLix.WorkTasks.SystemParameter;

namespace Backend.Tests
{
    /// <summary>
    /// Digital Post (NgDP) and MeMo of TalriRel through the start's container and cache, against
    /// the NgDP stand-in (stubs/NgDpServer) run as a child process. Shares the "Root password"
    /// collection with the classes that replace the stored customer list.
    /// </summary>
    [Collection("Root password")]
    public class TalriRelTests : IClassFixture<TalriRelTests.Start>
    {
        /// <summary>
        /// Pdf begins with the "%PDF" signature that the events test checks on the written file.
        /// Handler is the DPGLINKID value HeaderInfo puts in the reply data, and receipts are
        /// expected to be routed to it.
        /// </summary>
        private const string Pdf = "%PDF-1.4 TalriRel", Handler = "sagsbehandler@talrirel.dk";
        private readonly Start s;

        /// <summary>
        /// xUnit creates one Start per class and passes that same instance to every test.
        /// </summary>
        public TalriRelTests(Start start) => s = start;

        /// <summary>
        /// The NgDP stand-in seeded with organisations S (sender) and R (receiver, contact point Cp1 of
        /// 1 MB and no attachments, Cp2 of 99.5 MB and 10) and contacts; customer Alias holding both
        /// organisations (S at mailbox A, R at B, Cp2 at C), saved through the work tasks, with a
        /// self-signed NgDP client certificate (also the root password's); then Program.LoadCache.
        /// </summary>
        public sealed class Start : IDisposable
        {
            public const string Domain = "NgDP.DIGITAL-POST.DK", Cpr = "0101801234", A = "a@talrirel.dk", B = "b@talrirel.dk", C = "c@talrirel.dk";
            public readonly WindsorContainer Container;
            /// <summary>
            /// The alias is "tr" plus ten hex digits of a new GUID, so each run works on its own
            /// customer. S and R are random eight-digit numbers from Cvr, and the two contact point
            /// ids are fresh GUID strings.
            /// </summary>
            public readonly string Alias = "tr" + Guid.NewGuid().ToString("N").Substring(0, 10), S = Cvr(), R = Cvr(), Cp1 = Guid.NewGuid().ToString(), Cp2 = Guid.NewGuid().ToString();
            public readonly string Folder = Directory.CreateTempSubdirectory("ngdp").FullName;
            private readonly X509Certificate2 certificate;
            private readonly Process server;

            public Start()
            {
                // Logging, then the container, then the databases: every work task below goes
                // through this container, so it must exist first.
                Program.InitializeLogging();
                Container = Program.CreateContainer();
                Program.InitializeDatabases(Container);
                // The port is chosen before the parameters are saved, because NgDpRootUrl must
                // point at the server that is started only at the end.
                int port = HttpServer.FreePort();
                // RSA 2048 with SHA-256, valid from one day back to thirty days ahead, so clock
                // skew doesn't make it not-yet-valid.
                certificate = new CertificateRequest("CN=TalriRel NgDP " + Alias, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
                // My gets the certificate with its private key. Root gets a copy rebuilt from the
                // raw DER bytes, which holds only the public part, so the self-signed chain is
                // trusted for the current user.
                Stores((my, root) => { my.Add(certificate); root.Add(X509CertificateLoader.LoadCertificate(certificate.RawData)); });
                // The collection's root password, under this certificate (the one it was under may be gone).
                Run(new InitializeWorkTask { Password = DralaLixTests.Start.RootPassword, IxnebexAccessRfc822NameOrThumbprint = certificate.Thumbprint });

                // The save work task takes the whole list, so the existing customers are read
                // first and the new one is appended to them.
                var customers = Customers();
                customers.Add(new Customer { Alias = Alias, Id = Alias, Name = "TalriRel " + Alias });
                Run(new SaveAllCustomersWorkTask { Customers = customers });
                // Five mailboxes: a system mailbox, a default tunnel, and secured A, B and C that
                // the contact points below point to.
                Run(new SaveAllMailBoxesWorkTask { Customer = Alias, MailBoxes = new List<MailBox> { Box("System", SystemMailBox, "system@talrirel.dk"), Box("Tunnel", SecuredDefaultTunnelMailBox, "tunnel@talrirel.dk"), Box("A", SecuredMailBox, A), Box("B", SecuredMailBox, B), Box("C", SecuredMailBox, C) } });
                // S has one contact point, its own CVR at A, and is forced to show as "Afsender
                // S". R has contact points R at B, Cp1 at B and Cp2 at C; memo-mail expects B as
                // R's main mailbox.
                Run(new SaveAllNgDpOrganisationsWorkTask { Customer = Alias, Organisations = new List<NgDpOrganisation> { Org(S, "Afsender " + S, (S, A)), Org(R, null, (R, B), (Cp1, B), (Cp2, C)) } });
                // The client certificate for S's requests, and legal notification switched on for
                // S's CVR.
                Params(Alias, (NgDpSenderClientCertThumbprint, certificate.Thumbprint), (NgDpEnableLegalNotification, "true"), (NgDpEnableLegalNotificationCvr, S));
                Params("default", (NgDpRootUrl, $"http://127.0.0.1:{port}/apis/v1/"));
                // The cache is loaded only after every save, so commands see the customer,
                // mailboxes, organisations and parameters. The server starts last because nothing
                // calls it before a test runs.
                Program.LoadCache(Container);
                server = StartServer(port);
            }

            public T Resolve<T>() => Container.Resolve<T>();

            /// <summary>
            /// Runs the task through the container's work manager and returns what Execute hands
            /// back, typed as the task.
            /// </summary>
            public T Run<T>(T task) where T : class => Container.Resolve<IWorkManager>().Execute(task);

            /// <summary>The MeMo the stand-in holds under that messageUUID.</summary>
            public string Memo(Guid uuid) => File.ReadAllText(Path.Combine(Folder, "store", "memos", uuid + ".xml"));

            public static string Key(string role, string cvr) => Convert.ToBase64String(Encoding.ASCII.GetBytes(role + "-" + cvr));

            /// <summary>
            /// Random.Next has an exclusive upper bound, so this yields 10000000 to 99999998:
            /// always eight digits.
            /// </summary>
            private static string Cvr() => Random.Shared.Next(10000000, 99999999).ToString();

            private static MailBox Box(string name, MailBoxType type, string address) => new MailBox { DisplaySenderName = name, MailBoxType = type, SmtpMailAddress = address };

            private static NgDpOrganisation Org(string cvr, string forcedLabel, params (string id, string mailbox)[] contactPoints) => new NgDpOrganisation
            {
                Cvr = cvr, Name = "Org " + cvr, ForcedLabelAsSender = forcedLabel, SenderSystemApiKey = Key("sender", cvr), ReceiverSystemApiKey = Key("receiver", cvr),
                ContactPoints = contactPoints.Select(c => new DorneNia.Types.ContactPoint { ContactPointId = c.id, Name = "Kp " + c.id, SecureMailBoxMailAddress = c.mailbox, ActiveInIxnebex = true }).ToList()
            };

            /// <summary>
            /// Each parameter is marked Changed so the save work task writes it.
            /// </summary>
            private void Params(string customer, params (SystemParameterType type, string value)[] values) =>
                Run(new SaveAllSystemParametersWorkTask { Customer = customer, SystemParameters = values.Select(v => new SystemParameter { SystemParameterType = v.type, Value = v.value, Changed = true }).ToList() });

            /// <summary>
            /// Adds a "default" customer when the stored list has none, since the root URL
            /// parameter is saved under that alias.
            /// </summary>
            private List<Customer> Customers()
            {
                var customers = Run(new GetAllCustomersWorkTask()).Customers;
                if (!customers.Exists(c => c.Alias == "default")) customers.Add(new Customer { Alias = "default", Id = "default", Name = "Standard" });
                return customers;
            }

            /// <summary>
            /// Both current-user stores are opened read-write for the callback and closed when the
            /// using blocks end.
            /// </summary>
            private static void Stores(Action<X509Store, X509Store> change)
            {
                using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    my.Open(OpenFlags.ReadWrite);
                    root.Open(OpenFlags.ReadWrite);
                    change(my, root);
                }
            }

            private static string Contact(string type, string field, string number, string status) =>
                $$"""{"id":"{{Guid.NewGuid()}}","version":1,"type":"{{type}}","transactionId":"tx-{{number}}","{{field}}":"{{number}}"{{(status == null ? "" : $$""","mailboxSubscription":{"id":"{{Guid.NewGuid()}}","version":1,"publicRegistrationStatus":"{{status}}"}""")}}}""";

            /// <summary>
            /// Invariant culture keeps 99.5 from being written as "99,5" when the current culture
            /// is Danish, which would break the JSON.
            /// </summary>
            private static string ContactPointJson(string id, double mb, int attachments) =>
                $$"""{"id":"{{id}}","name":"Kp {{id}}","memoSizeThresholdMB":{{mb.ToString(System.Globalization.CultureInfo.InvariantCulture)}},"allowedNumberOfAttachments":{{attachments}},"active":true,"visible":true}""";

            /// <summary>`dotnet NgDpServer.dll` from the stand-in's build output, with this class's seed and store.</summary>
            private Process StartServer(int port)
            {
                // Seed: API keys for both roles of S and R, mapped to their CVR. It also holds a
                // rate limit, four contacts (Cpr registered, 0202802345 without a subscription,
                // 0303803456 exempted, R registered), R as the only organisation with Cp1 (1 MB, 0
                // attachments) and Cp2 (99.5 MB, 10 attachments), and no events.
                string seed = Path.Combine(Folder, "seed.json");
                File.WriteAllText(seed, $$"""
                    {"apiKeys":{"{{Key("sender", S)}}":"{{S}}","{{Key("receiver", S)}}":"{{S}}","{{Key("sender", R)}}":"{{R}}","{{Key("receiver", R)}}":"{{R}}"},
                     "rateLimit":{"burstCapacity":60,"replenishRate":30,"requestedTokens":1},
                     "contacts":[{{Contact("CITIZEN", "cprNumber", Cpr, "REGISTERED")}},{{Contact("CITIZEN", "cprNumber", "0202802345", null)}},{{Contact("CITIZEN", "cprNumber", "0303803456", "EXEMPTED")}},{{Contact("COMPANY", "cvrNumber", R, "REGISTERED")}}],
                     "organisations":[{"cvrNumber":"{{R}}","name":"Org {{R}}","type":"COMPANY","contactPoints":[{{ContactPointJson(Cp1, 1.0, 0)}},{{ContactPointJson(Cp2, 99.5, 10)}}]}],
                     "events":[]}
                    """);
                // BaseDirectory is the test build output,
                // <root>/tests/Backend.Tests/bin/<configuration>/<framework>/; the trailing
                // separator is trimmed so Parent walks from the framework folder.
                var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                string dll = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "NgDpServer", "bin", output.Parent.Name, output.Name, "NgDpServer.dll");
                // Stdout and stderr are redirected and read asynchronously on the next lines, so
                // the child's pipes are drained and a full pipe can't block it.
                var process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--port", port.ToString(), "--seed", seed, "--store", Path.Combine(Folder, "store") }, RedirectStandardOutput = true, RedirectStandardError = true });
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Up to 300 connect attempts 100 ms apart, about 30 seconds. The first successful
                // TCP connection means the server is listening; that client is closed at once and
                // the process is returned.
                for (int i = 0; i < 300; i++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", port)) return process;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(100);
                    }
                }
                process.Kill();
                throw new InvalidOperationException("The NgDP stand-in did not start: " + dll);
            }

            /// <summary>
            /// The server is killed and awaited first so its store isn't in use when the folder is
            /// deleted. The container is disposed last because the customer removal runs a work
            /// task through it.
            /// </summary>
            public void Dispose()
            {
                server.Kill();
                server.WaitForExit();
                // Saves the current list without this alias, leaving the other customers in place.
                Run(new SaveAllCustomersWorkTask { Customers = Customers().Where(c => c.Alias != Alias).ToList() });
                Stores((my, root) => { my.Remove(certificate); root.Remove(certificate); });
                Directory.Delete(Folder, true);
                // The NgDpReceiptHandling folder for this alias under LocalApplicationData is
                // removed too, so a later run's receipt data starts empty.
                string links = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Calvevel\NgDpReceiptHandling\" + Alias);
                if (Directory.Exists(links)) Directory.Delete(links, true);
                Container.Dispose();
            }
        }

        /// <summary>
        /// Expands the placeholders used in InlineData: {S}, {R}, {P} (the seeded cpr), {CP1} and
        /// {CP2}. For example "{R}.{CP2}" becomes "&lt;R&gt;.&lt;Cp2 guid&gt;".
        /// </summary>
        private string Fill(string text) => text.Replace("{S}", s.S).Replace("{R}", s.R).Replace("{P}", Start.Cpr).Replace("{CP1}", s.Cp1).Replace("{CP2}", s.Cp2);

        /// <summary>NgDP addresses from local parts: "local" is sent through S's contact point, "local@cp" through cp.</summary>
        private string To(params string[] locals) => string.Join(", ", locals.Select(l => l.Contains('@') ? $"{l}.{Start.Domain}" : $"{l}@{s.S}.{Start.Domain}"));

        /// <summary>
        /// A multipart/mixed mail from A, S's contact point mailbox, with boundary b9 and a text
        /// part "Hej.". Each file becomes a base64 attachment part with line breaks inserted, and
        /// the closing "--b9--" ends the message.
        /// </summary>
        private static string Eml(string to, string subject, params (string name, byte[] data)[] files) =>
            $"From: Afsender <{Start.A}>\r\nTo: {to}\r\nSubject: {subject}\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b9\"\r\n\r\n--b9\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nHej.\r\n"
            + string.Concat(files.Select(f => $"--b9\r\nContent-Type: application/octet-stream; name=\"{f.name}\"\r\nContent-Disposition: attachment; filename=\"{f.name}\"\r\nContent-Transfer-Encoding: base64\r\n\r\n{Convert.ToBase64String(f.data, Base64FormattingOptions.InsertLineBreaks)}\r\n"))
            + "--b9--\r\n";

        private static (string, byte[]) F(string name, string text) => (name, Encoding.UTF8.GetBytes(text));

        /// <summary>The mail as memo-send makes it: the outbound model of 006 on the mail read from the customer.</summary>
        private OutboundMail Outbound(string eml)
        {
            // The same text is loaded into both Chilkat objects, since OutboundMail needs the MIME
            // tree and the email.
            var mime = new Chilkat.Mime();
            mime.LoadMime(eml);
            var email = new Chilkat.Email();
            email.SetFromMimeText(eml);
            // Parsed as an outbound mail of the test customer with the add-in item cache. Its
            // From, original From, To and Cc addresses are copied into the OutboundMail before
            // AssignOriginalMail links the two.
            var mail = new Mail(mime, 0, s.Alias, null, null, MailType.Outbound, s.Resolve<IAddInMailItemCache>());
            var outbound = new OutboundMail(mime, email, mail.FromAdd, mail.OriginalFromAdd, s.Alias) { ToAdd = mail.ToAdd, CcAdd = mail.CcAdd };
            outbound.AssignOriginalMail(mail);
            return outbound;
        }

        /// <summary>A MemoHeaderInfo.json as a customer writes it, with a DPGLINKID reply entry naming Handler.</summary>
        private static (string, byte[]) HeaderInfo(string sender, string recipients, string extra = "") => F("MemoHeaderInfo.json", $$"""
            {"MessageHeader":{"messageType":"DIGITALPOST","messageUUID":"#MESSAGEUUID#","legalNotification":true,"Sender":{"senderID":"{{sender}}","idType":"CVR","label":"Eget navn"},
             "ReplyData":[{"messageUUID":"#MESSAGEUUID#","senderID":"{{sender}}","caseID":"sag-7","AdditionalReplyData":[{"label":"DPGLINKID","value":"{{Handler}}"}]}]},
             "Recipients":[{{recipients}}]{{extra}}}
            """);

        /// <summary>
        /// idType is CPR for a ten-character id and CVR otherwise. The contact point is optional,
        /// and Notification is JSON null or a string. The last two braces are appended outside the
        /// raw string because in a $$ string a double brace closes an interpolation.
        /// </summary>
        private static string Rcpt(string uuid, string id, string contactPoint = null, string notification = null) =>
            $$"""{"MessageUuid":"{{uuid}}","Notification":{{(notification == null ? "null" : $"\"{notification}\"")}},"Recipient":{"recipientID":"{{id}}","idType":"{{(id.Length == 10 ? "CPR" : "CVR")}}"{{(contactPoint == null ? "" : $$""","ContactPoint":{"contactPointID":"{{contactPoint}}"}""")}}""" + "}}";

        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>Writes the text as a file of the class's folder and runs the command on it as the customer.</summary>
        private (int exitCode, string output, string error) Command(string command, string text, string extension = ".eml")
        {
            // A fresh GUID name per call, so commands of different tests never read each other's
            // input.
            string file = Path.Combine(s.Folder, Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(file, text);
            return RunProgram(command, s.Alias, file);
        }

        /// <summary>memo-send on the mail; the delivery result it prints.</summary>
        private NgDpDeliveryResult MemoSend(string eml)
        {
            // A non-zero exit fails the test with stderr as the message; otherwise stdout is the
            // JSON delivery result.
            var (exitCode, output, error) = Command("memo-send", eml);
            Assert.True(exitCode == 0, error);
            return JsonConvert.DeserializeObject<NgDpDeliveryResult>(output);
        }

        // ---- Jobs

        [Fact]
        public void MemoSendSendsAMailWithTwoRecipientsAndAnAttachmentAsTwoMeMosAndRefusesAnOverLimitRecipient()
        {
            // One mail to the seeded cpr through S and to R's Cp2: each recipient becomes its own
            // MeMo.
            var result = MemoSend(Eml(To(Start.Cpr, $"{s.R}.{s.Cp2}"), "Faktura 7", F("faktura.pdf", Pdf)));

            Assert.Equal((2, false), (result.MemoCount, result.MemoErrors));
            Assert.Equal(new[] { Start.Cpr, $"{s.R}.{s.Cp2}" }, result.NgDpDeliveryItemResults.Select(r => r.Recipient).OrderBy(r => r));
            foreach (string memo in result.NgDpDeliveryItemResults.Select(r => s.Memo(r.MessageUuid)))
            {
                Assert.Contains($"<memo:messageID>{result.MessageId}</memo:messageID>", memo);
                Assert.Contains($"<memo:filename>faktura.pdf</memo:filename>", memo);
                Assert.Contains(B64(Pdf), memo);
            }

            // Cp1 allows 1 MB and no attachments, so a mail with one attachment to Cp1 and Cp2
            // fails as a whole. The exit code is 1, nothing is printed to stdout, and the error
            // names only the limit that was broken.
            var (exitCode, output, error) = Command("memo-send", Eml(To($"{s.R}.{s.Cp1}", $"{s.R}.{s.Cp2}"), "Rykker 7", F("rykker.pdf", Pdf)));
            Assert.Equal((1, ""), (exitCode, output));
            Assert.StartsWith(s.Resolve<IDataAccessCache>().GetMessage(MessageType.MsgSendMemoFailedBecauseOfLimitations, s.Alias) + Environment.NewLine + $" ({s.Cp1}) for {s.R} er begrænset til 1 MB og 0 bilag", error);
            Assert.DoesNotContain(s.Cp2, error);
        }

        [Fact]
        public void MemoMailTurnsAReceivedMeMoIntoAMailForTheSecureMailboxOfItsContactPoint()
        {
            // A MeMo from a CVR the customer doesn't hold, addressed to R at Cp2, with a text main
            // document and a PDF additional document.
            string xml = $"""
                <memo:Message xmlns:memo="https://DigitalPost.dk/MeMo-1" memoVersion="1.1" memoSchVersion="1.1.0"><memo:MessageHeader>
                <memo:messageType>DIGITALPOST</memo:messageType><memo:messageUUID>{Guid.NewGuid()}</memo:messageUUID><memo:label>Betaling</memo:label>
                <memo:Sender><memo:senderID>33333333</memo:senderID><memo:idType>CVR</memo:idType><memo:label>Tredje A/S</memo:label></memo:Sender>
                <memo:Recipient><memo:recipientID>{s.R}</memo:recipientID><memo:idType>CVR</memo:idType><memo:ContactPoint><memo:contactPointID>{s.Cp2}</memo:contactPointID></memo:ContactPoint></memo:Recipient>
                </memo:MessageHeader><memo:MessageBody><memo:MainDocument><memo:File><memo:encodingFormat>text/plain</memo:encodingFormat><memo:filename>besked.txt</memo:filename>
                <memo:content>{B64("Vi betaler.")}</memo:content></memo:File></memo:MainDocument><memo:AdditionalDocument><memo:File><memo:encodingFormat>application/pdf</memo:encodingFormat>
                <memo:filename>plan.pdf</memo:filename><memo:content>{B64(Pdf)}</memo:content></memo:File></memo:AdditionalDocument></memo:MessageBody></memo:Message>
                """;
            var (exitCode, output, error) = Command("memo-mail", xml, ".xml");

            Assert.True(exitCode == 0, error);
            // Cp2's mailbox is C, and R's own contact point gives B as the organisation's main
            // mailbox.
            Assert.Contains($"To: {Start.C}; user: ; organisation's main mailbox: {Start.B}", output);
            // The first stdout line is "Mail written to <path>"; the mail at that path is loaded
            // with MimeKit.
            var mail = MimeKit.MimeMessage.Load(output.Split(Environment.NewLine)[0].Substring("Mail written to ".Length));
            // The From address is the sender's CVR at the NgDP domain, and the subject is the
            // MeMo's label.
            Assert.Equal(("33333333@NgDP.DIGITAL-POST.DK", Start.C, "Betaling"), (mail.From.Mailboxes.Single().Address, mail.To.Mailboxes.Single().Address, mail.Subject));
            // The documents come in MeMo order, followed by a MemoHeader.json attachment.
            Assert.Equal(new[] { "besked.txt", "plan.pdf", "MemoHeader.json" }, mail.Attachments.Select(a => ((MimeKit.MimePart)a).FileName));
            Assert.Equal(Pdf, new StreamReader(mail.Attachments.OfType<MimeKit.MimePart>().Single(a => a.FileName == "plan.pdf").Content.Open()).ReadToEnd());
        }

        [Fact]
        public void MemoReceiptPostsTheReceiptsAndRoutesTheLastOneToTheMailboxThatSentTheMeMos()
        {
            // To(s.R) has no "@", so it goes through S to R without a contact point; the second
            // address goes to Cp2. That makes two MeMos of one message.
            var result = MemoSend(Eml(To(s.R, $"{s.R}.{s.Cp2}"), "Aftale 9"));
            var uuids = result.NgDpDeliveryItemResults.Select(r => r.MessageUuid.ToString()).OrderBy(u => u).ToList();

            var outputs = uuids.Select(uuid =>
            {
                // Each receipt is posted as R with status COMPLETED, one command per MeMo, in
                // sorted uuid order.
                var (exitCode, output, error) = RunProgram("memo-receipt", s.Alias, uuid, s.R, "COMPLETED");
                Assert.True(exitCode == 0, error);
                // The MeMo's message id, from its event at the sending organisation.
                Assert.Contains($"Receipt Completed for MeMo {uuid} (message id {result.MessageId}) posted by {s.R}: 200", output);
                return output;
            }).ToList();

            // After the first receipt one MeMo is still open, so nothing is routed yet. The second
            // completes the message, and its second output line names A as the target and lists
            // both uuids.
            Assert.Contains("Waiting for the receipts of the message's other MeMos", outputs[0]);
            string route = outputs[1].Split(Environment.NewLine)[1];
            Assert.StartsWith($"Receipts of message {result.MessageId} (Aftale 9) go to {Start.A}: ", route);
            Assert.All(uuids, uuid => Assert.Contains($"{uuid} Completed", route));
        }

        [Theory]
        [InlineData("0101-801234", "Registered for Digital Post 0101801234")]
        [InlineData("0202802345", "No registered Digital Post mailbox 0202802345")]
        [InlineData("0303803456", "No registered Digital Post mailbox 0303803456")]
        [InlineData("0404804567", "Not a Digital Post contact")]
        [InlineData("{R}", "Registered for Digital Post {R}")]
        [InlineData("12345", "NgDP: input is not a cpr or cvr value 12345")]
        public void NgDpContactTellsWhetherTheNumberHasARegisteredDigitalPostMailbox(string id, string expected)
        {
            // Arguments are the number to look up and S as the asking organisation. On success the
            // first line is a status and the second is the contact JSON; on failure the error text
            // is compared.
            var (exitCode, output, error) = RunProgram("ngdp-contact", s.Alias, Fill(id), s.S);
            string[] lines = output.Split(Environment.NewLine, 2);
            JObject contact = lines.Length > 1 && lines[1].Trim() != "" ? JObject.Parse(lines[1]) : null;
            string actual = exitCode == 0 ? $"{lines[0]} {(string)contact?["cprNumber"] ?? (string)contact?["cvrNumber"]}".Trim() : error.Trim();
            Assert.Equal(Fill(expected), actual);
        }

        [Fact]
        public void NgDpOrgPrintsTheContactPointsWithTheirLimitsAndAnUnknownOrganisationWithTheError()
        {
            var (exitCode, output, _) = RunProgram("ngdp-org", s.Alias, s.R, s.S);
            var organisation = JsonConvert.DeserializeObject<Organisation>(output);
            Assert.Equal((0, s.R, "Org " + s.R, (string)null), (exitCode, organisation.Cvr, organisation.Name, organisation.InfoOnError));
            Assert.Equal(new[] { $"{s.Cp1} 1 0", $"{s.Cp2} 99.5 10" }, organisation.OrganisationContactPoints.Select(c => FormattableString.Invariant($"{c.Id} {c.MemoSizeThresholdMB} {c.AllowedNumberOfAttachments}")));

            (exitCode, output, _) = RunProgram("ngdp-org", s.Alias, "44444444", s.S);
            var unknown = JsonConvert.DeserializeObject<Organisation>(output);
            Assert.Equal((1, (string)null, "NgDP: unable to get the contact points of 44444444: StatusCode NotFound"), (exitCode, unknown.Cvr, unknown.InfoOnError.Split(", ")[0]));
        }

        [Fact]
        public void NgDpEventsPrintsTheLegalNotificationsWithTheSenderRecordedAtSendingAndWritesTheirPdf()
        {
            string uuid = Guid.NewGuid().ToString();
            // The To address is not an NgDP address; the recipient comes from the attached
            // MemoHeaderInfo.json, whose explicit uuid names the MeMo and its PDF.
            MemoSend(Eml("borger@talrirel.dk", "Afgoerelse 5", HeaderInfo(s.S, Rcpt(uuid, Start.Cpr))));

            // The PDFs are written to the folder the command is run in; the range is UTC. It runs
            // under Danish culture, whose time separator is a full stop.
            Environment.CurrentDirectory = s.Folder;
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            // The range runs from ten minutes before now to ten minutes after, in sortable "s"
            // format, with the culture switched to Danish for the command and set back afterwards.
            var (exitCode, output, error) = RunProgram("ngdp-events", s.Alias, s.S, DateTime.UtcNow.AddMinutes(-10).ToString("s"), DateTime.UtcNow.AddMinutes(10).ToString("s"));
            CultureInfo.CurrentCulture = culture;

            Assert.True(exitCode == 0, error);
            string pdf = Path.Combine(s.Folder, uuid + ".pdf");
            // The event line names the recipient, the subject, the sending and original mailbox A,
            // and the path of the PDF written in Folder.
            Assert.Contains($" {uuid} to {Start.Cpr}: Afgoerelse 5; sent from {Start.A}, original sender {Start.A}; {pdf}", output);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 4));
        }

        // ---- Rules

        [Theory]
        [InlineData("{P}", "CPR {P}  False {S}")]
        [InlineData("{R}.{CP2}", "CVR {R} {CP2} False {S}")]
        [InlineData("{R}.{CP2}-reply", "CVR {R} {CP2} True {S}")]
        [InlineData("{R}-reply", "CVR {R}  True {S}")]
        [InlineData("{R}.{R}", "CVR {R}  False {S}")]
        [InlineData("{R}, {R}-reply", "If -reply is part of the mailaddress it must be part of all the recipients")]
        [InlineData("{P}.{CP2}", "NgDPRecipeintParsingError: recipient Cpr can not have recipient contact point")]
        [InlineData("123456789", "NgDPRecipeintParsingError: Unable to parse NgDP recipient as a Cpr or Cvr number")]
        [InlineData("{R}, {R}@{R}", "NgDPRecipeintParsingError: All NgDP recipients must have the same domain")]
        [InlineData("{R}@99999999", "NgDPRecipeintParsingError: unable to identify the sender contact point")]
        [InlineData("{R}@{R}", "NgDPRecipeintParsingError: the sender contact point specified is not linked to the from address of the mail")]
        public void RecipientAddressNamesTheCprOrCvrItsContactPointAndReplyAndTheSendersContactPoint(string locals, string expected)
        {
            // The OutboundMail has no MIME and no email here: only the From addresses (A) and the
            // To list built by To from the expanded locals.
            var mail = new OutboundMail(null, null, Start.A, Start.A, s.Alias) { ToAdd = To(Fill(locals).Split(", ")).Split(", ").ToList() };
            string actual;
            try
            {
                // Cast to MemoBuilder because this method is called on the class, not on
                // IMemoBuilder. The cases: "-reply" sets reply and must be on every recipient, a
                // cpr can't have a contact point, "R.R" drops the contact point, and a sender
                // contact point must exist and belong to the From mailbox (R's is at B, not A).
                var info = ((MemoBuilder)s.Resolve<IMemoBuilder>()).CreateMessageHeaderInfoFromRecipients(mail);
                var recipient = info.Recipients.Single().Recipient;
                actual = $"{recipient.idType} {recipient.recipientID} {recipient.ContactPoint?.contactPointID} {info.MessageHeader.reply} {info.MessageHeader.Sender.senderID}";
            }
            catch (Exception e)
            {
                actual = e.Message;
            }
            // StartsWith, so longer exception messages still match.
            Assert.StartsWith(Fill(expected), actual);
        }

        [Fact]
        public void MemoHeaderInfoJsonGivesTheHeadersTheMainDocumentAndTheReceiptAddress()
        {
            string u1 = Guid.NewGuid().ToString(), u2 = Guid.NewGuid().ToString();
            // Three attachments plus the header info. Recipient u1 is the cpr; u2 is R at Cp2 with
            // a notification "Ny post". MainDocumentFile picks brev.pdf.
            var mail = Outbound(Eml("x@talrirel.dk", "Brev 3", F("brev.pdf", Pdf), F("bilag.txt", "bilag"), F("data.json", "{}"),
                HeaderInfo(s.S, Rcpt(u1, Start.Cpr) + "," + Rcpt(u2, s.R, s.Cp2, "Ny post"), ",\"MainDocumentFile\":\"brev.pdf\"")));
            var parts = s.Resolve<IMemoBuilder>().CreateMemoThreadParts(mail);

            var items = parts.SelectMany(p => p.MassDeliveryItems).ToList();
            string messageId = items[0].MessageHeader.messageID;
            Assert.Equal(new[] { u1, u2 }, items.Select(i => i.MessageHeader.messageUUID));
            // Every item shares one messageID and takes the subject as label. The sender label is
            // the forced "Afsender S", not "Eget navn", and the reply entry's "#MESSAGEUUID#" is
            // replaced by the item's own uuid.
            Assert.All(items, i => Assert.Equal((messageId, "Brev 3", true, "Afsender " + s.S, i.MessageHeader.messageUUID),
                (i.MessageHeader.messageID, i.MessageHeader.label, i.MessageHeader.legalNotification, i.MessageHeader.Sender.label, i.MessageHeader.ReplyData.Single().messageUUID)));
            // Only u2 has a notification, and it is built as a NEMSMS message carrying the
            // notification text.
            Assert.Equal(((Message)null, memoMessageType.NEMSMS, "Ny post"), (items[0].Notification, items[1].Notification.MessageHeader.messageType, items[1].Notification.MessageHeader.notification));
            var body = parts[0].MessageBody;
            // The named PDF becomes the main document, the text file an additional document and
            // the JSON file a technical document.
            Assert.Equal(("brev.pdf", "bilag.txt", "data.json"), (body.MainDocument.File.Single().filename, body.AdditionalDocument.Single().File.Single().filename, body.TechnicalDocument.Single().File.Single().filename));

            // Receipts for the MeMos and the NemSMS go to the DPGLINKID address instead of the sending mailbox.
            var links = s.Resolve<IMeMoReceiptLinkService>();
            // Routes are asked for the two MeMos and the NemSMS in turn; only the last answer is
            // checked, once all three have a completed receipt.
            var route = new[] { u1, u2, items[1].Notification.MessageHeader.messageUUID }
                .Select(u => links.GetReceiptReceivingAddress(new Receipt { MessageUuid = Guid.Parse(u), MessageId = messageId, ReceiptStatus = ReceiptStatus.Completed }, s.Alias)).ToList().Last();
            Assert.Equal(Handler, route.info.MailAddress);
        }

        [Theory]
        [InlineData(null, "It was not possible to Parse MemoHeaderInfo.json")]
        [InlineData("99999999", "Invalid Sender in messageHeader")]
        [InlineData("{R}", "Invalid Sender in messageHeader")]
        public void MemoHeaderInfoJsonWithoutHeaderOrWithAnotherCustomersSenderStopsTheMail(string sender, string error)
        {
            // {R}: an organisation of the customer whose own contact point is another mailbox than the sender's
            var header = sender == null ? F("MemoHeaderInfo.json", "null") : HeaderInfo(Fill(sender), Rcpt(Guid.NewGuid().ToString(), Start.Cpr));
            // "null" parses as JSON but gives no header; a sender that is unknown or belongs to R
            // fails the sender check.
            var e = Assert.ThrowsAny<Exception>(() => s.Resolve<IMemoBuilder>().CreateMemoThreadParts(Outbound(Eml("x@talrirel.dk", "Fejl", header))));
            Assert.StartsWith(error, e.Message);
        }

        [Theory]
        [InlineData("{R}.{CP1}", 0, 1, null)]
        [InlineData("{R}.{CP1}", 1, 1, "({CP1}) for {R} er begrænset til 1 MB og 0 bilag")]
        [InlineData("{R}.{CP2}", 10, 1, null)]
        [InlineData("{R}.{CP2}", 11, 1, "To many attachments")]
        [InlineData("{R}.unknown", 10, 1, null)]
        [InlineData("{P}", 1, 8000, "A MeMo attachement may not exceed 10 MB")]
        public void SizeAndAttachmentLimitsOfTheRecipientsContactPointRefuseTheMail(string locals, int attachments, int kb, string error)
        {
            // Attachments of kb KiB of zeros each, so only their number and size vary between
            // cases.
            var mail = Outbound(Eml(To(Fill(locals)), "Grænser", Enumerable.Range(1, attachments).Select(i => ($"bilag{i}.pdf", new byte[kb * 1024])).ToArray()));
            // The limits are checked on the thread parts built by the memo builder, through the
            // concrete sender service. Cp1 (0 attachments) refuses one; Cp2 allows 10 and refuses
            // 11; an unknown contact point has no limits to break; one 8000 KiB attachment to the
            // cpr hits the 10 MB attachment rule.
            var e = Record.Exception(() => ((MeMoPushSenderService)s.Resolve<IMeMoPushService>()).ValidateDataAgainstRecipientLimitations(mail, s.Resolve<IMemoBuilder>().CreateMemoThreadParts(mail)));
            if (error == null)
            {
                Assert.Null(e);
            }
            else
            {
                // The detail may be in the exception's MailMessage instead of its Message, so both
                // are searched.
                Assert.Contains(Fill(error), e.Message + Environment.NewLine + ((IxnebexSystemException)e).MailMessage);
            }
        }

        [Theory]
        [InlineData(7, 3, "0,3,6|1,4|2,5")]
        [InlineData(2, 10, "0|1")]
        [InlineData(3, 1, "0,1,2")]
        public void MassDeliveryIsDealtRoundRobinOverTheThreadsWithTheNotificationBeforeItsMeMo(int items, int threads, string expected)
        {
            // Only item 0 carries a notification, so the first MeMo of part 0 should expand into
            // two messages.
            var body = new MessageBody();
            var data = new MassDeliveryData
            {
                MessageBody = body,
                MassDeliveryItems = Enumerable.Range(0, items).Select(i => new MassDeliveryItem { MessageHeader = new MessageHeader { messageID = i.ToString() }, Notification = i == 0 ? new Message() : null }).ToList()
            };
            // Round robin: item i goes to part i mod threads. With 7 items over 3 threads that
            // gives 0,3,6 | 1,4 | 2,5. With 2 items over 10 threads only two parts are made, none
            // empty.
            var parts = data.SplitToTreads(threads);

            Assert.Equal(expected, string.Join("|", parts.Select(p => string.Join(",", p.MassDeliveryItems.Select(i => i.MessageHeader.messageID)))));
            Assert.All(parts, p => Assert.Same(body, p.MessageBody));
            // The notification comes before its MeMo, and the MeMo gets the shared body.
            var first = parts[0].MessagesFromMassDeliveryItem(parts[0].MassDeliveryItems[0]);
            Assert.Equal(2, first.Count);
            Assert.Same(data.MassDeliveryItems[0].Notification, first[0]);
            Assert.Equal(("0", body), (first[1].MessageHeader.messageID, first[1].MessageBody));
        }

        [Theory]
        [InlineData("2", "1", "60", "TTF")]
        [InlineData("2;50", "1", "60", "TTF")]
        [InlineData("5", "2", "60", "TTF")]
        [InlineData("x", "1", "2", "TTF")]
        [InlineData("0", "1", "60", "F+T")]
        public void RateLimitHeadersDecideWhetherTheNextRequestMayGo(string remaining, string requested, string capacity, string expected)
        {
            // Remaining is only ever lowered by a response; a bad value is ignored; remaining is
            // capped at the capacity; a second later ('+') the replenish rate gives tokens back.
            var limitation = new NgDpSenderLimitation();
            // "2;50" sends two responses: 50 would raise the remaining count, so it is ignored.
            foreach (string value in remaining.Split(';'))
            {
                // Requested tokens is what each send costs. With remaining 5 and cost 2: 5, 3 and
                // 1 give T, T, F. With "x" and capacity 2, the bad value is ignored and the cap of
                // 2 still gives T, T, F.
                limitation.UpdateLimits(new List<HeaderParameter> { new("X-RateLimit-Remaining", value), new("X-RateLimit-Requested-Tokens", requested), new("X-RateLimit-Burst-Capacity", capacity), new("X-RateLimit-Replenish-Rate", "30") }, s.Alias);
            }
            // Each 'T' or 'F' asks ReadyToSend once, and a 'T' uses tokens. '+' sleeps just over a
            // second, so with remaining 0 the rate of 30 refills enough for one send: "F+T".
            string actual = string.Concat(expected.Select(c => c == '+' ? Wait() : limitation.ReadyToSend(s.Alias) ? "T" : "F"));
            Assert.Equal(expected, actual);

            static string Wait()
            {
                Thread.Sleep(1100);
                return "+";
            }
        }

        [Theory]
        [InlineData("Completed,Completed", true, "wait a@talrirel.dk")]
        [InlineData("Error,NotAllowed", true, "wait a@talrirel.dk")]
        [InlineData("Completed,Received", true, "wait wait")]
        [InlineData("Completed,Completed", false, "wait wait")]
        public void ReceiptsGoBackToTheSendingMailboxOnceEveryMeMoOfTheMessageHasAFinalReceipt(string statuses, bool allSent, string expected)
        {
            string messageId = Guid.NewGuid().ToString();
            var uuids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // The same ids are stored under R for two uuids of one message, all with A as the
            // address, as a sending command would.
            var sending = new MeMoReceiptLinkService(s.Resolve<IDataAccessCache>(), s.Resolve<ICryptoService>());
            foreach (var uuid in uuids)
            {
                sending.StoreReceiptReceivingAddress(new MessageLinkInfo { MessageId = messageId, MailAddress = Start.A, Subject = "Kvittering", Cvr = s.S, Created = DateTime.UtcNow }, s.R, uuid.ToString("D"), s.Alias);
            }
            if (allSent)
            {
                // Until the sending side marks the message done, no receipt is routed, even when
                // every MeMo has a final one.
                sending.DoneSendingMessage(messageId, s.Alias);
            }
            // Kept at the end of one command, loaded at the start of the next.
            sending.StoreDataAndDisableFurtherReceival();
            var receiving = new MeMoReceiptLinkService(s.Resolve<IDataAccessCache>(), s.Resolve<ICryptoService>());
            receiving.LoadData(s.Alias);

            // Receipts are given in uuid order. The first always answers "wait" because the other
            // MeMo is still open. The last routes to A only when its status is final: Completed,
            // Error and NotAllowed count, Received doesn't.
            var routes = statuses.Split(',').Select((status, i) => receiving.GetReceiptReceivingAddress(new Receipt { MessageUuid = uuids[i], MessageId = messageId, ReceiptStatus = Enum.Parse<ReceiptStatus>(status) }, s.Alias));
            // "wait" means the link exists but isn't ready; "none" would mean no link was found.
            Assert.Equal(expected, string.Join(" ", routes.Select(r => r.info?.MailAddress ?? (r.exist ? "wait" : "none"))));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReplyGoesFromTheRecipientBackToTheSenderAndLeavesTheReceivedHeaderAlone(bool answersAReply)
        {
            string earlier = Guid.NewGuid().ToString(), received = Guid.NewGuid().ToString();
            // In the second case the received MeMo answered an earlier one, whose entry holds
            // another contact point and a case id.
            var replyData = new List<ReplyData> { new ReplyData { messageUUID = received, replyUUID = answersAReply ? earlier : null } };
            if (answersAReply)
            {
                replyData.Insert(0, new ReplyData { messageUUID = earlier, senderID = s.R, recipientID = s.S, contactPointID = "kp-tidligere", caseID = "sag-1" });
            }
            var original = new MessageHeader
            {
                messageUUID = received, label = "Spørgsmål", legalNotification = true, ContentData = new ContentData(), ReplyData = replyData.ToArray(),
                Sender = new Sender { senderID = s.S, idType = "CVR", label = "Afsender" },
                Recipient = new Recipient { recipientID = s.R, idType = "CVR", label = "Modtager", ContactPoint = new ContactPoint { contactPointID = s.Cp2 } }
            };

            // Converts the received header into a reply from R back to S.
            var reply = NgDpUtility.ConvertToReply(original);

            var header = reply.MessageHeader;
            string contactPoint = answersAReply ? "kp-tidligere" : s.Cp2;
            // The reply is not a legal notification, takes the "#MESSAGEUUID#" placeholder, and
            // drops the received recipient and content data.
            Assert.Equal((true, false, "#MESSAGEUUID#", true, true), (header.reply, header.legalNotification, header.messageUUID, header.Recipient == null, header.ContentData == null));
            // The reply goes to the original sender from the original recipient. The sender's
            // contact point is taken from the earlier exchange when there is one, otherwise from
            // the received MeMo's recipient.
            Assert.Equal((s.S, s.R, contactPoint), (reply.Recipients.Single().Recipient.recipientID, header.Sender.senderID, header.Sender.ContactPoint.contactPointID));
            var added = header.ReplyData.Last();
            // One new reply entry is appended: its messageUUID is the placeholder, replyUUID is
            // the received MeMo, and the case id is carried over from the earlier entry.
            Assert.Equal((replyData.Count + 1, "#MESSAGEUUID#", received, s.R, contactPoint, answersAReply ? "sag-1" : null),
                (header.ReplyData.Length, added.messageUUID, added.replyUUID, added.senderID, added.contactPointID, added.caseID));
            // The received header keeps its recipient, its reply data length and its uuid, so the
            // reply is built on a copy.
            Assert.Equal((s.R, replyData.Count, received), (original.Recipient.recipientID, original.ReplyData.Length, original.messageUUID));
        }

        [Theory]
        [InlineData("CPR", true, "Invalid Recipient type CPR")]
        [InlineData("CVR", false, "Invalid senderReplyData")]
        public void OnlyACvrRecipientCanReplyAndOnlyWithTheReplyDataOfTheReceivedMeMo(string idType, bool ownReplyData, string error)
        {
            // A CPR recipient may not reply. A CVR recipient's reply data must hold an entry for
            // the received MeMo's own uuid, and "m0" doesn't match "m1".
            var original = new MessageHeader
            {
                messageUUID = "m1", Sender = new Sender { senderID = s.S }, Recipient = new Recipient { recipientID = s.R, idType = idType },
                ReplyData = new[] { new ReplyData { messageUUID = ownReplyData ? "m1" : "m0" } }
            };
            Assert.Equal(error, Assert.ThrowsAny<Exception>(() => NgDpUtility.ConvertToReply(original)).Message);
        }
    }
}

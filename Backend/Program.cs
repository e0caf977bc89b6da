using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BraraTor;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using DalraRix;
using DorneNia.AutoUpdate;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Filehandling;
using DorneNia.Logging;
using DorneNia.Types;
using DralaLix;
using DralaLix.WorkTasks;
using IXNEBEXRestCaching;
using JaltaRia.DataContext;
using LordeZa;
using LorveTix.DataContext;
using Newtonsoft.Json;
using SyraVan.Crypto;
using TalriRel.Services.Interfaces;

namespace Backend
{
    /// <summary>
    /// The back end's start: sets up logging and the container, then runs one command.
    /// </summary>
    public static class Program
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Component name of the local per-customer logs; ServiceLogFileParser reads only its files.
        /// </summary>
        public const string ComponentName = "IXNEBEXService";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Backend <command> [args]; commands: logs <from> <to> [max], mail <customer> <file.eml>, match-rule <customer> <file.eml>, memo-mail <customer> <memo.xml>, memo-receipt <customer> <memoUuid> <cvr> <status>, memo-send <customer> <file.eml>, ngdp-contact <customer> <cpr|cvr> <orgCvr>, ngdp-events <customer> <orgCvr> <from> <to>, ngdp-org <customer> <cvr> <orgCvr>, serve [url], task <WorkTaskName> [file.json|-], update <installFolder>");
                return 2;
            }

            // The databases and their empty template live beside the program; files named on the
            // command line are read from the caller's folder.
            CallerDirectory = Environment.CurrentDirectory;
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            InitializeLogging();
            Logger.Info($"Backend started: {string.Join(" ", args)}");
            LocalSerilogLogger.Information(null, "Backend started: {Command}", args[0]);

            using (var container = CreateContainer())
            {
                try
                {
                    InitializeDatabases(container);
                    LoadCache(container);
                    switch (args[0])
                    {
                        case "logs":
                            return Logs(container, args);
                        case "mail":
                            return ReadMail(container, args[1], args[2]);
                        case "match-rule":
                            return MatchRule(container, args[1], args[2]);
                        case "memo-mail":
                            return MemoMail(container, args[1], args[2]);
                        case "memo-receipt":
                            return MemoReceipt(container, args[1], args[2], args[3], args[4]);
                        case "memo-send":
                            return MemoSend(container, args[1], args[2]);
                        case "ngdp-contact":
                            return NgDpContact(container, args[1], args[2], args[3]);
                        case "ngdp-events":
                            return NgDpEvents(container, args[1], args[2], args[3], args[4]);
                        case "ngdp-org":
                            return NgDpOrg(container, args[1], args[2], args[3]);
                        case "serve":
                            return Serve(container, args.Length > 1 ? args[1] : "http://127.0.0.1:5300/");
                        case "task":
                            return RunTask(container, args);
                        case "update":
                            return Update(container, args[1]);
                        default:
                            Console.Error.WriteLine($"Unknown command: {args[0]}");
                            return 2;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Command {args[0]} failed", e);
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
            }
        }

        /// <summary>
        /// The folder the program was started from.
        /// </summary>
        public static string CallerDirectory { get; private set; }

        /// <summary>
        /// log4net from Logging/log4net.config beside the program, and the local per-customer logs.
        /// </summary>
        public static void InitializeLogging()
        {
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Calvevel", "Log");
            LogHelper.Initialize(Path.Combine(logFolder, "Backend.log"));
            LocalSerilogLogger.Initialize(ComponentName);
        }

        /// <summary>
        /// The container with every [Service] of the parts in the build.
        /// </summary>
        public static WindsorContainer CreateContainer()
        {
            var container = new WindsorContainer();
            new ComponentRegistrar()
                .WindsorSelfRegistrar(container)
                .AutoRegisterFromAssemblyOf<FileService>(container)
                .AutoRegisterFromAssemblyOf<CryptoService>(container)
                .AutoRegisterFromAssemblyOf<IxnebexContext>(container)
                .AutoRegisterFromAssemblyOf<LegalNotificationContext>(container)
                .AutoRegisterFromAssemblyOf<AddressLookupService>(container)
                .AutoRegisterFromAssemblyOf<WorkManager>(container)
                .AutoRegisterFromAssemblyOf<DataAccessCache>(container)
                .AutoRegisterFromAssemblyOf<RestCache>(container)
                .AutoRegisterFromAssemblyOf<TalriRel.Services.OrganisationService>(container)
                .AutoRegisterFromAssemblyOf<TelleZa.ForwardRuleEngine>(container)
                .AutoRegisterFromAssemblyOf(container, typeof(RestSharpHelper));
            return container;
        }

        /// <summary>
        /// Creates or migrates the configuration and legal-notification databases.
        /// </summary>
        public static void InitializeDatabases(IWindsorContainer container)
        {
            using (container.BeginScope())
            {
                container.Resolve<IIxnebexContext>().Initialize(true);
                container.Resolve<ILegalNotificationContext>().Initialize(true);
            }
        }

        /// <summary>
        /// Loads every customer and its data from the database into the cache, as the server holds
        /// them, and sets up the logs from the customers' settings.
        /// </summary>
        public static void LoadCache(IWindsorContainer container)
        {
            var workManager = container.Resolve<IWorkManager>();
            var cache = container.Resolve<IDataAccessCache>();
            DateTime lastUpdate = workManager.Execute(new GetLastDbUpdateTimeStampWorkTask()).LastUpdate;
            foreach (Customer customer in KnownCustomers(container).Skip(1))
            {
                string alias = customer.Alias;
                cache.Initialize(customer, true);
                cache.Update(workManager.Execute(new GetAllSystemParametersWorkTask { Customer = alias }).Parameters, alias);
                cache.Update(workManager.Execute(new GetAllMessagesWorkTask { Customer = alias }).Messages, alias);
                cache.Update(workManager.Execute(new GetAllMailBoxesWorkTask { Customer = alias }).MailBoxes, alias);
                cache.Update(workManager.Execute(new GetAllTunnelMailBoxesWorkTask { Customer = alias }).TunnelMailBoxs, alias);
                cache.Update(workManager.Execute(new GetAllNgDpOrganisationsWorkTask { Customer = alias }).Organisations, alias);
                cache.Update(workManager.Execute(new GetAllMitdkOrganisationsWorkTask { Customer = alias }).Organisations, alias);
                cache.Update(workManager.Execute(new GetAllNgDpDomainReplacementWorkTask { Customer = alias }).ReplacementItems, alias);
                cache.Update(workManager.Execute(new GetAllRedistributionActionsWorkTask { Customer = alias }).RedistributionActions, alias);
                cache.Update(workManager.Execute(new GetAllForwardRulesWorkTask { Customer = alias }).ForwardRules, alias);
                cache.Update(workManager.Execute(new GetAllMailGuardWhitelistItemWorkTask { Customer = alias }).MailGuardWhitelistItems, alias);
                cache.Update(workManager.Execute(new GetAllCustomMailFlowWorkTask { Customer = alias }).CustomMailFlowItems, alias);
                cache.Update(workManager.Execute(new GetAllMailAddressAndInboundAliasesWorkTask { Customer = alias }).MailAddressAndInboundAliases, alias);
            }

            cache.CacheDataTimeStamp = lastUpdate;
            container.Resolve<IRestCache>().Initialize();
            LogHelper.InitializeSerilog(cache.GetSystemParameter(DorneNia.EnumTypes.SystemParameterType.ElasticSearchConnection, "default"), ComponentName,
                cache.GetSystemParameter(DorneNia.EnumTypes.SystemParameterType.SinkAzureApplicationInsightsKey, "default"));
        }

        /// <summary>
        /// Runs the customer's forward rules on a mail and prints the rule that matched.
        /// </summary>
        private static int MatchRule(IWindsorContainer container, string customerAlias, string emlFile)
        {
            var email = new Chilkat.Email();
            if (!email.SetFromMimeText(File.ReadAllText(Path.Combine(CallerDirectory, emlFile))))
            {
                throw new Exception(email.LastErrorText);
            }

            ForwardRule rule = container.Resolve<TelleZa.IForwardRuleEngine>().MatchRules(email, PerformanceLogType.OutsideNormalMailProcess, customerAlias);
            Console.WriteLine(rule == null ? "No rule matched" : $"Rule {rule.RuleOrder} {rule.RuleName} ({rule.RuleDescription}) forwards to {rule.Mailaddresses}");
            return 0;
        }

        /// <summary>
        /// The server: holds the cache and reloads it when the database shows a newer change, and
        /// answers the admin REST API on the url, until stopped.
        /// </summary>
        private static int Serve(IWindsorContainer container, string url)
        {
            var cache = container.Resolve<IDataAccessCache>();
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            // The service writes its running version into the system parameter when started.
            container.Resolve<IWorkManager>().Execute(new SaveAllSystemParametersWorkTask { Customer = "default", SystemParameters = new List<SystemParameter> {
                new SystemParameter { SystemParameterType = SystemParameterType.IxnebexServiceVersion, Value = LogHelper.Version, Changed = true } } });
            using (new AdminRestApi(container, url))
            {
                Console.WriteLine($"Serving {cache.GetAllCustomerAliases().Count} customers, admin REST API on {url}; Ctrl+C stops");
                while (!stop.Wait(TimeSpan.FromSeconds(5)))
                {
                    lock (container)
                    {
                        if (container.Resolve<IWorkManager>().Execute(new GetLastDbUpdateTimeStampWorkTask()).LastUpdate > cache.CacheDataTimeStamp)
                        {
                            LoadCache(container);
                            Console.WriteLine($"Reloaded {cache.GetAllCustomerAliases().Count} customers after a change at {cache.CacheDataTimeStamp:u}");
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The customers whose logs are known: the default customer (the general log) and every
        /// customer in the database, each mapped to its own log file.
        /// </summary>
        public static List<Customer> KnownCustomers(IWindsorContainer container)
        {
            var customers = container.Resolve<IWorkManager>().Execute(new DralaLix.WorkTasks.GetAllCustomersWorkTask()).Customers;
            foreach (Customer customer in customers)
            {
                LocalSerilogLogger.SetupMapping(customer.Alias, new NameAndFolder { Name = customer.NameForFilePart, SubFolder = customer.LogSubFolder });
            }

            customers.Insert(0, new Customer { Name = "general" });
            return customers;
        }

        private static int Logs(IWindsorContainer container, string[] args)
        {
            DateTime from = ParseUtc(args[1]);
            DateTime to = ParseUtc(args[2]);
            int max = args.Length > 3 ? int.Parse(args[3]) : 1000;

            var entries = container.Resolve<IServiceLogFileParser>().GetLogEntries(from, to, KnownCustomers(container), max);
            Console.WriteLine(JsonConvert.SerializeObject(entries, Formatting.Indented));
            return 0;
        }

        /// <summary>
        /// Reads the file (its bytes unchanged) as an inbound mail of the customer in the gateway's
        /// mail model, with the customer's add-in attachment settings and the add-in Bcc cache, and
        /// prints what the model reports: addresses, mail type and the signature and encryption report.
        /// </summary>
        private static int ReadMail(IWindsorContainer container, string customerAlias, string file)
        {
            var cache = container.Resolve<IDataAccessCache>();
            var mime = new Chilkat.Mime();
            if (!mime.LoadMime(System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(CallerDirectory, file)))))
            {
                Console.Error.WriteLine(mime.LastErrorText);
                return 1;
            }

            using (var mail = new Mail(mime, 0, customerAlias, cache.GetSystemParameter(SystemParameterType.AddInRestMailInfoAttachmentFilename, customerAlias),
                cache.GetSystemParameter(SystemParameterType.AddInRestMailInfoAttachmentEncryptionPassword, customerAlias), MailType.Inbound, container.Resolve<IAddInMailItemCache>()))
            {
                // What the mail engine sets on unwrapping: signed, encrypted, and every signature verified.
                mail.IsSigned = mail.Mime.NumSignerCerts > 0;
                mail.IsEncrypted = mail.Mime.NumEncryptCerts > 0;
                mail.IsValid = Enumerable.Range(0, mail.Mime.NumSignerCerts).All(i => mail.Mime.GetSignerCert(i).SignatureVerified);
                if (mail.Mime.LastErrorText != "")
                {
                    // The security could not be read, e.g. an encrypted part that no certificate in the store decrypts.
                    Console.Error.WriteLine(mail.Mime.LastErrorText);
                    return 1;
                }
                Console.WriteLine($"Sender: {mail.FromAdd}; original sender: {mail.OriginalFromAdd}");
                Console.WriteLine($"To: {string.Join(", ", mail.ToAdd)}; Cc: {string.Join(", ", mail.CcAdd)}; Bcc: {string.Join(", ", mail.BccAdd)}");
                Console.WriteLine($"Mail type: {mail.MailType}");
                var report = mail.GetUserMessage(cache.GetByCustomer(customerAlias), container.Resolve<SyraVan.Validation.IRevocationChecker>());
                Console.WriteLine($"Delivery ok: {report.deliveryOk}");
                Console.Write(report.message);
            }

            return 0;
        }
    
        /// <summary>
        /// Runs DralaLix.WorkTasks.&lt;name&gt; with the input properties read from the JSON file (or
        /// standard input for "-") and prints the task's public properties as JSON.
        /// </summary>
        private static int RunTask(IWindsorContainer container, string[] args)
        {
            Type taskType = typeof(WorkManager).Assembly.GetType("DralaLix.WorkTasks." + args[1]);
            if (taskType == null || !typeof(IWorkTask).IsAssignableFrom(taskType))
            {
                Console.Error.WriteLine($"Unknown work task: {args[1]}");
                return 2;
            }

            string json = args.Length < 3 ? "{}" : args[2] == "-" ? Console.In.ReadToEnd() : File.ReadAllText(Path.Combine(CallerDirectory, args[2]));
            object task = JsonConvert.DeserializeObject(json, taskType);
            container.Resolve<IWorkManager>().Execute(task);
            Console.WriteLine(JsonConvert.SerializeObject(task, Formatting.Indented));
            return 0;
        }
    
        /// <summary>
        /// Updates the installation from the update list: when it names a newer version than the
        /// running one, the package is downloaded and extracted, and the files of each of its folders
        /// are copied over those of the installation's folder of that name, with that service stopped.
        /// </summary>
        private static int Update(IWindsorContainer container, string installFolder)
        {
            installFolder = Path.Combine(CallerDirectory, installFolder);
            var parameters = container.Resolve<IWorkManager>().Execute(new DralaLix.WorkTasks.GetAllSystemParametersWorkTask()).Parameters
                .ToDictionary(p => p.SystemParameterType, p => p.Value);
            string user = parameters[SystemParameterType.IxnebexUpdateUrlUser];
            string password = parameters[SystemParameterType.IxnebexUpdateUrlPassword];
            var updater = container.Resolve<IUpdaterService>();

            UpdateInfo newest = updater.GetUpdateInfo(parameters[SystemParameterType.IxnebexUpdateUrl], user, password)
                .Where(u => u.Version != null).OrderByDescending(u => u.OrderIndex).FirstOrDefault();
            if (newest == null || !updater.IsUpdateRequired(LogHelper.Version, newest.Version))
            {
                Console.WriteLine($"No update needed: running version {LogHelper.Version}, newest on the update list {newest?.Version ?? "none"}");
                return 0;
            }

            string zip = updater.DownloadZipPackage(newest, Path.Combine(CallerDirectory, parameters[SystemParameterType.IxnebexUpdateDownloadFolder]), user, password);
            string package = updater.ExstractZipFile(zip, parameters[SystemParameterType.IxnebexUpdatePassword]);
            Console.WriteLine($"Downloaded version {newest.Version} to {zip}, extracted to {package}");
            foreach (string folder in Directory.EnumerateDirectories(package).Select(Path.GetFileName).Where(f => updater.FolderExist(installFolder, f)))
            {
                RunServiceControl(() => updater.StopServices(folder), $"Stopped service {folder}");
                updater.ReplaceFolderContent(package, installFolder, folder);
                Console.WriteLine($"Copied the files of {folder} over those in {installFolder}");
                RunServiceControl(() => updater.StartServices(folder), $"Started service {folder}");
            }

            return 0;
        }

        /// <summary>
        /// Sends the mail (its bytes unchanged) from the customer's secure mailbox to NgDP as MeMo
        /// messages, one per NgDP recipient address (or per recipient of its MemoHeaderInfo.json),
        /// and prints the delivery result as JSON; a mail over the limits of NgDP or of a recipient's
        /// contact point is refused with the customer's message text. The receipt links of the sent
        /// MeMos are kept for memo-receipt.
        /// </summary>
        private static int MemoSend(IWindsorContainer container, string customerAlias, string file)
        {
            string eml = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(CallerDirectory, file)));
            var mime = new Chilkat.Mime();
            var email = new Chilkat.Email();
            if (!mime.LoadMime(eml) || !email.SetFromMimeText(eml))
            {
                Console.Error.WriteLine(mime.LastErrorText + email.LastErrorText);
                return 1;
            }

            var links = container.Resolve<IMeMoReceiptLinkService>();
            links.LoadData(customerAlias);
            using (var mail = new Mail(mime, 0, customerAlias, null, null, MailType.Outbound, container.Resolve<IAddInMailItemCache>()))
            {
                var outbound = new OutboundMail(mime, email, mail.FromAdd, mail.OriginalFromAdd, customerAlias) { ToAdd = mail.ToAdd, CcAdd = mail.CcAdd };
                outbound.AssignOriginalMail(mail);
                try
                {
                    container.Resolve<IMeMoPushService>().SendMeMo(outbound);
                    Console.WriteLine(JsonConvert.SerializeObject(outbound.NgDpDeliveryResult, Formatting.Indented));
                    return outbound.NgDpDeliveryResult.MemoErrors ? 1 : 0;
                }
                catch (DorneNia.Exceptions.IxnebexSystemException e) when (e.MailMessage != null)
                {
                    Console.Error.WriteLine(e.MailMessage);
                    return 1;
                }
                finally
                {
                    links.StoreDataAndDisableFurtherReceival();
                }
            }
        }

        /// <summary>
        /// Reads the MeMo XML file as a received MeMo and turns it into a mail for the secure mailbox
        /// of the recipient organisation's contact point, written beside it as &lt;file&gt;.eml; prints
        /// the mail's addresses. The recipient must be an NgDP organisation of the customer.
        /// </summary>
        private static int MemoMail(IWindsorContainer container, string customerAlias, string file)
        {
            string path = Path.Combine(CallerDirectory, file);
            Dk.Digst.Digital.Post.Memolib.Model.Message message;
            using (var stream = File.OpenRead(path))
            {
                message = container.Resolve<IParseMemoService>().ParseMemoHeader(stream);
            }

            string recipientCustomer = message == null ? null : container.Resolve<IRestCache>().GetCustomerAliasFromNgDPRecipientID(message.MessageHeader.Recipient?.recipientID);
            if (recipientCustomer != customerAlias)
            {
                Console.Error.WriteLine(message == null ? $"No MeMo message in {file}" : $"The MeMo's recipient {message.MessageHeader.Recipient.recipientID} is an organisation of customer {recipientCustomer}, not of {customerAlias}");
                return 1;
            }

            var received = container.Resolve<IMailBuilder>().CreateMail(message);
            string eml = Path.ChangeExtension(path, ".eml");
            File.WriteAllBytes(eml, received.Email);
            Console.WriteLine($"Mail written to {eml}");
            Console.WriteLine($"To: {received.ToMailAddress}; user: {received.UserMailAddress}; organisation's main mailbox: {received.OrganizationMainMailAddress}");
            return 0;
        }

        /// <summary>
        /// Posts a business receipt with the status (COMPLETED, RECEIVED, NOT_ALLOWED, INVALID, ERROR,
        /// CONTENT_FILE_TOO_LARGE) for the MeMo received by the organisation cvr, then looks up where
        /// the receipt goes: the mailbox that sent the MeMo, once every MeMo of its message has a final
        /// receipt. The MeMo's message id comes from its events at the sending organisation.
        /// </summary>
        private static int MemoReceipt(IWindsorContainer container, string customerAlias, string memoUuid, string cvr, string status)
        {
            var links = container.Resolve<IMeMoReceiptLinkService>();
            links.LoadData(customerAlias);
            try
            {
                var events = container.Resolve<IEventSenderService>();
                string messageId = container.Resolve<IDataAccessCache>().GetNgDpOrganisations(customerAlias)
                    .Select(o => (string)Newtonsoft.Json.Linq.JObject.Parse(events.GetEvent(memoUuid, o.Cvr, customerAlias)).SelectToken("events[0].metaProperties.messageID"))
                    .FirstOrDefault(id => id != null);
                Receipt receipt = container.Resolve<IBusinessReceiptFactory>().CreateBusinessReceipt(memoUuid, messageId, Enum.Parse<ReceiptStatus>(status.Replace("_", ""), true), null);
                var response = container.Resolve<IBusinessReceiptService>().SendRestBusinessReceiptToNgDP(receipt, memoUuid, cvr, customerAlias);
                Console.WriteLine($"Receipt {receipt.ReceiptStatus} for MeMo {memoUuid} (message id {messageId ?? "unknown"}) posted by {cvr}: {(int)response.StatusCode} {response.Content}");
                var (info, linkInfo, exist) = links.GetReceiptReceivingAddress(receipt, customerAlias);
                Console.WriteLine(info != null ? $"Receipts of message {info.MessageId} ({info.Subject}) go to {info.MailAddress}: {string.Join(", ", linkInfo.Select(l => $"{l.MessageUuid} {l.Receipt?.ReceiptStatus}"))}"
                    : exist ? "Waiting for the receipts of the message's other MeMos" : "No sent MeMo of the customer is linked to this receipt");
                return response.IsSuccessful ? 0 : 1;
            }
            finally
            {
                links.StoreDataAndDisableFurtherReceival();
            }
        }

        /// <summary>
        /// Checks whether the CPR or CVR number is a Digital Post contact with a registered mailbox,
        /// asked as the organisation orgCvr; prints the contact.
        /// </summary>
        private static int NgDpContact(IWindsorContainer container, string customerAlias, string cprOrCvr, string organisationCvr)
        {
            var (registered, contact) = container.Resolve<IContactSenderService>().CheckContacts(cprOrCvr, organisationCvr, customerAlias);
            Console.WriteLine(registered ? "Registered for Digital Post" : contact == null ? "Not a Digital Post contact" : "No registered Digital Post mailbox");
            if (contact != null)
            {
                Console.WriteLine(JsonConvert.SerializeObject(contact, Formatting.Indented));
            }

            return 0;
        }

        /// <summary>
        /// Prints the legal-notification events of the organisation between the two times (UTC), each
        /// with the sender recorded for its MeMo when it was sent, and writes each event as
        /// &lt;messageUuid&gt;.pdf.
        /// </summary>
        private static int NgDpEvents(IWindsorContainer container, string customerAlias, string organisationCvr, string from, string to)
        {
            var events = container.Resolve<IEventSenderService>().GetLegalNotificationEvents(ParseUtc(from), ParseUtc(to), organisationCvr, customerAlias);
            using (container.BeginScope())
            {
                var notifications = container.Resolve<JaltaRia.Repositories.ILegalNotificationRepository>();
                foreach (var e in events)
                {
                    string pdf = Path.Combine(CallerDirectory, e.MessageUuid + ".pdf");
                    File.WriteAllBytes(pdf, e.CreatePdf());
                    var sent = notifications.GetById(e.MessageUuid);
                    Console.WriteLine($"{e.EventTime:u} {e.MessageUuid} to {e.Recipient}: {e.Title}; sent from {sent?.From ?? "(not recorded)"}, original sender {sent?.OriginalFrom ?? "-"}; {pdf}");
                }
            }

            Console.WriteLine($"{events.Count} legal-notification events");
            return 0;
        }

        /// <summary>
        /// Prints, as JSON, the NgDP organisation cvr with its contact points and their limits, asked
        /// as the organisation orgCvr.
        /// </summary>
        private static int NgDpOrg(IWindsorContainer container, string customerAlias, string cvr, string organisationCvr)
        {
            var organisation = container.Resolve<IOrganisationService>().GetContactPoints(cvr, organisationCvr, customerAlias);
            Console.WriteLine(JsonConvert.SerializeObject(organisation, Formatting.Indented));
            return organisation.InfoOnError == null ? 0 : 1;
        }

        /// <summary>
        /// A time given on the command line, read as UTC.
        /// </summary>
        private static DateTime ParseUtc(string time)
        {
            return DateTime.Parse(time, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Services are stopped and started through the Windows Service Control Manager, which only
        /// Windows has.
        /// </summary>
        private static void RunServiceControl(Action serviceControl, string done)
        {
            try
            {
                serviceControl();
                Console.WriteLine(done);
            }
            catch (PlatformNotSupportedException e)
            {
                Console.WriteLine($"Not done ({done}): {e.Message}");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DalraRix;
using DorneNia.Container;
using DorneNia.Filehandling;
using DorneNia.Logging;
using DorneNia.Types;
using DralaLix;
using JaltaRia.DataContext;
using LordeZa;
using LorveTix.DataContext;
using Newtonsoft.Json;
using SyraVan.Crypto;
using SyraVan.Validation;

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
                Console.Error.WriteLine("usage: Backend <command> [args]; commands: logs <from> <to> [max], task <WorkTaskName> [file.json|-]");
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
                    switch (args[0])
                    {
                        case "logs":
                            return Logs(container, args);
                        case "task":
                            return RunTask(container, args);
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
                .AutoRegisterFromAssemblyOf(container, typeof(RestSharpHelper));
            container.Register(Component.For<ICrlSettings>().ImplementedBy<SimpleCrlSettings>());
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
            DateTime from = DateTime.Parse(args[1]).ToUniversalTime();
            DateTime to = DateTime.Parse(args[2]).ToUniversalTime();
            int max = args.Length > 3 ? int.Parse(args[3]) : 1000;

            var entries = container.Resolve<IServiceLogFileParser>().GetLogEntries(from, to, KnownCustomers(container), max);
            Console.WriteLine(JsonConvert.SerializeObject(entries, Formatting.Indented));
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
    }
}

using System;
using System.IO;
using System.Linq;
using Backend;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using Xunit;

// All tests share the start's databases (one SQLite file each), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    internal static class FreshDatabases
    {
        /// <summary>
        /// Each test run starts from new databases, as a first start does.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Delete()
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "DPGdatabase.sdf"));
            File.Delete(Path.Combine(AppContext.BaseDirectory, "LegalNotificationDatabase.sdf"));
        }
    }

    internal static class Commands
    {
        /// <summary>
        /// Runs the program's Main in this process, as "dotnet run --project Backend -- args" does,
        /// and returns its exit code, standard output and standard error.
        /// </summary>
        public static (int exitCode, string output, string error) RunProgram(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            TextWriter originalOut = Console.Out, originalError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                int exitCode = Program.Main(args);
                return (exitCode, output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(originalOut);
                Console.SetError(originalError);
            }
        }
    }

    public class StartTests
    {
        [Fact]
        public void ContainerResolvesEveryRegisteredService()
        {
            using (WindsorContainer container = Program.CreateContainer())
            using (container.BeginScope())
            {
                var services = container.Kernel.GetAssignableHandlers(typeof(object)).SelectMany(h => h.ComponentModel.Services).ToList();
                Assert.NotEmpty(services);
                foreach (Type service in services)
                {
                    container.Resolve(service);
                }
            }
        }

        [Fact]
        public void Log4netWritesThroughLogHelper()
        {
            Program.InitializeLogging();
            string marker = Guid.NewGuid().ToString("N");
            log4net.LogManager.GetLogger(typeof(StartTests)).Info(marker);

            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel", "Log", "Backend.log");
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Contains(marker, new StreamReader(stream).ReadToEnd());
            }
        }
    }
}

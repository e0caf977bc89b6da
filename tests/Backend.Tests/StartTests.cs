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
                    Assert.NotNull(container.Resolve(service));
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

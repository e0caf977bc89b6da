using System;
using System.IO;
using System.Linq;
using Backend;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using Xunit;

namespace Backend.Tests
{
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

using System;
using System.IO;
using System.Linq;
using Backend;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using LorveTix.DataContext;
using LorveTix.Repositories;
using Xunit;

namespace Backend.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void StartCreatesDatabases()
        {
            using (WindsorContainer container = Program.CreateContainer())
            {
                Program.InitializeDatabases(container);
                Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "DPGdatabase.sdf")));
            }
        }
    }
}

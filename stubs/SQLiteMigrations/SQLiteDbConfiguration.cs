// Stand-in for the provider registration of SQL Server Compact (the .sdf database): registers the
// SQLite ADO.NET provider and its Entity Framework 6 provider services in code, because .NET does
// not read <system.data><DbProviderFactories> from the program's config file. Named in App.config
// as <entityFramework codeConfigurationType="SQLiteMigrations.SQLiteDbConfiguration, SQLiteMigrations">,
// so both contexts (LorveTix and JaltaRia, in two assemblies) use this one configuration.
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SQLiteMigrations
{
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}

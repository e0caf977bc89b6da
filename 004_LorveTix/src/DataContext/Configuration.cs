using System.Data.Entity.Migrations;
using SQLiteMigrations;

namespace LorveTix.DataContext
{
    /// <summary>
    /// The schema is made from the entities by automatic migration. MigrationsNamespace keeps its
    /// default, the namespace of this class, which holds no migrations: the code-based migrations
    /// in LorveTix.Migrations (written for SQL Server Compact) stay compiled but are not applied.
    /// </summary>
    public sealed class Configuration : DbMigrationsConfiguration<IxnebexContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator());
        }
    }
}

using System.Data.Entity.Migrations;
using SQLiteMigrations;

namespace JaltaRia.DataContext
{
    /// <summary>
    /// The schema is made from the entities by automatic migration; the part has no code-based
    /// migrations.
    /// </summary>
    public sealed class Configuration : DbMigrationsConfiguration<LegalNotificationContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator());
        }
    }
}

using System;
using System.Data.Entity.Migrations;
using LorveTix.Entities;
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

        /// <summary>
        /// The 'default' customer, which the code-based migrations AddCustomerTable and CustoeId
        /// insert and the settings of every other customer fall back to; CustomerNotifyOnUpdate
        /// switches its update notification on.
        /// </summary>
        protected override void Seed(IxnebexContext context)
        {
            if (context.Customers.Find("default") == null)
            {
                context.Customers.Add(new CustomerConfiguration { Alias = "default", Name = "default", Id = Guid.NewGuid().ToString("D"), UpdateNotification = true });
            }
        }
    }
}

/*
 * Entity Framework context for the program's database. The interface lists the entity sets and
 * operations that callers use, and the class backs them with DbContext. The connection string
 * comes from the configuration entry named by connectionStringName, with the "|DataDirectory|"
 * placeholder expanded to the local application data folder. The same expansion yields the
 * database file path used for seeding and backups. Initialize must run before the database is
 * used: it seeds a missing file from a template, can back up an existing one, then applies
 * migrations. The three transaction methods share one transaction field per instance.
 */
using Castle.Core;
using DorneNia.Container;
using LorveTix.Entities;
using LorveTix.Migrations;
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LorveTix.DataContext
{
    /// <summary>
    /// Contract handed out by the container; it leaves out DatabaseUpdates and
    /// NgDpDomainReplacements, which only the concrete class offers.
    /// </summary>
    public interface IIxnebexContext : IDisposable
    {
        DbSet<MessageTypeDescription> Messages { get; set; }
        DbSet<SystemParameter> Parameters { get; set; }
        DbSet<MailBox> MailBoxes { get; set; }
        DbSet<TunnelMailBox> TunnelMailBoxes { get; set; }
        DbSet<DiagnosticConfiguration> DiagnosticConfigurations { get; set; }
        DbSet<RedistributionAction> RedistributionActions { get; set; }
        DbSet<CustomerConfiguration> Customers { get; set; }
        DbSet<MailAddressAndInboundAliases> MailAddressAndInboundAliases { get; set; }
        DbSet<NgDpOrganisation> NgDpOrganisations { get; set; }
        DbSet<NgDpContactPoint> NgDpContactPoints { get; set; }
        DbSet<MitdkOrganisationEntity> MitdkOrganisations { get; set; }
        DbSet<MitdkContactPointEntity> MitdkContactPoints { get; set; }
        DbSet<ForwardRuleEntity> ForwardRules { get; set; }
        DbSet<ForwardRuleHeaderEntity> ForwardRuleHeaders { get; set; }
        DbSet<ForwardRuleBodyEntity> ForwardRuleBody { get; set; }
        DbSet<ForwardRuleSubjectEntity> ForwardRuleSubject { get; set; }
        DbSet<ForwardRuleFileEntity> ForwardRuleFiles { get; set; }
        DbSet<MailGuardWhitelistItemEntity> MailGuardWhitelistItems { get; set; }
        DbSet<CustomMailFlowEntity> CustomMailFlowItems { get; set; }
        int SaveChanges();
        void Initialize(bool doBackupBeforeMigration = false);
        DbTransaction BeginTransaction();
        void RolleBackTransaction();
        void CommitTrancaction();
    }

    /// <summary>
    /// Scoped lifestyle: every component resolved in the same scope shares this instance, and so
    /// shares its open transaction.
    /// </summary>
    [Service(typeof(IIxnebexContext), Lifestyle = LifestyleType.Scoped)]
    public class IxnebexContext : DbContext, IIxnebexContext
    {
        private const string tag = "|DataDirectory|";
        private const string connectionStringName = "IxnebexDatabase";

        public DbSet<ForwardRuleEntity> ForwardRules { get; set; }
        public DbSet<ForwardRuleHeaderEntity> ForwardRuleHeaders { get; set; }
        public DbSet<ForwardRuleBodyEntity> ForwardRuleBody { get; set; }
        public DbSet<ForwardRuleSubjectEntity> ForwardRuleSubject { get; set; }
        public DbSet<ForwardRuleFileEntity> ForwardRuleFiles { get; set; }
        public DbSet<DatabaseUpdate> DatabaseUpdates { get; set; }
        public DbSet<MessageTypeDescription> Messages { get; set; }
        public DbSet<SystemParameter> Parameters { get; set; }
        public DbSet<MailBox> MailBoxes { get; set; }
        public DbSet<TunnelMailBox> TunnelMailBoxes { get; set; }
        public DbSet<DiagnosticConfiguration> DiagnosticConfigurations { get; set; }
        public DbSet<RedistributionAction> RedistributionActions { get; set; }
        public DbSet<CustomerConfiguration> Customers { get; set; }
        public DbSet<MailAddressAndInboundAliases> MailAddressAndInboundAliases { get; set; }
        public DbSet<NgDpDomainReplacement> NgDpDomainReplacements { get; set; }
        public DbSet<NgDpOrganisation> NgDpOrganisations { get; set; }
        /// <summary>
        /// Not exposed on IIxnebexContext, so callers holding only the interface cannot reach it.
        /// </summary>
        public DbSet<NgDpContactPoint> NgDpContactPoints { get; set; }
        public DbSet<MitdkOrganisationEntity> MitdkOrganisations { get; set; }
        public DbSet<MitdkContactPointEntity> MitdkContactPoints { get; set; }
        public DbSet<MailGuardWhitelistItemEntity> MailGuardWhitelistItems { get; set; }
        public DbSet<CustomMailFlowEntity> CustomMailFlowItems { get; set; }

        /// <summary>
        /// The base class receives either the entry name, which it looks up in the config file
        /// itself, or a full connection string with the placeholder expanded.
        /// </summary>
        public IxnebexContext() : base(GetConnectionString(connectionStringName)) { }

        /// <summary>
        /// Returns the name unchanged when the configured string has no placeholder; otherwise
        /// returns the expanded string, e.g. "Data Source=|DataDirectory|\db.sdf" becomes "Data
        /// Source=" plus the local application data path plus "\db.sdf".
        /// </summary>
        public static string GetConnectionString(string name)
        {
            // Throws NullReferenceException if no "IxnebexDatabase" entry exists in the config file.
            if (!ConfigurationManager.ConnectionStrings[name].ConnectionString.Contains(tag))
            {
                return name;
            }

            var connectionString = ConfigurationManager.ConnectionStrings[name].ConnectionString;

            return connectionString.Replace(tag, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        /// <summary>
        /// Takes the text after the last '=' as the file path, so "Data Source=X\db.sdf" gives
        /// "X\db.sdf"; this yields the path only when the data source is the string's final key.
        /// </summary>
        private static string GetDbFileAndLocation()
        {
            var connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            connectionString = connectionString.Replace(tag, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            return connectionString.Split(new[] { '=' }).Last().Trim();
        }



        public void Initialize(bool doBackupBeforeMigration = false)
        {
            var dbFileAndLoc = GetDbFileAndLocation();
            // The initializer must be set before Database.Initialize below, which runs it and
            // migrates the database to the latest migration in Configuration.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<IxnebexContext, Configuration>());
            // A missing database file is first seeded with a template copied from a path relative
            // to the working directory, so migrations have a file to build on; File.Copy needs the
            // target folder to exist.
            if (!File.Exists(dbFileAndLoc))
            {
                File.Copy("InitialNoTableDPGdatabase.sdf", dbFileAndLoc);
            }
            else if (doBackupBeforeMigration)
            {
                var lorveTixVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                BackupDatabaseIfNotExist("DPGdatabaseBefore-" + lorveTixVersion + ".sdf");
            }
            // force is false: the initializer runs only if it has not yet run for this context
            // type in the current application domain.
            Database.Initialize(false);
        }

        /// <summary>
        /// Copies the database file into a "DatabaseBackup" folder beside it, creating the folder
        /// on first use; a backup with the same name is kept and not overwritten, so repeated calls
        /// with one name copy only once.
        /// </summary>
        public static void BackupDatabaseIfNotExist(string backupFileName)
        {
            var dbFileAndLoc = GetDbFileAndLocation();
            var directory = Path.Combine(Path.GetDirectoryName(dbFileAndLoc), "DatabaseBackup");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var databaseBackupFile = Path.Combine(directory, backupFileName);
            if (!File.Exists(databaseBackupFile))
            {
                File.Copy(dbFileAndLoc, databaseBackupFile);
            }
        }

        /// <summary>
        /// One transaction per context instance, which is scoped; it is cleared after commit or
        /// rollback.
        /// </summary>
        private DbTransaction transaction;

        public DbTransaction BeginTransaction()
        {
            // Opening the connection explicitly keeps it open across queries and SaveChanges calls
            // until the context is disposed, which a transaction spanning several saves needs.
            if (Database.Connection.State == System.Data.ConnectionState.Closed)
            {
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this)
                    .ObjectContext.Connection.Open();
            }

            // Repeated calls return the same transaction until it is committed or rolled back.
            // SaveChanges joins this transaction instead of opening one of its own, whose rollback
            // would also end this one on SQLite.
            if (transaction == null)
            {
                Database.UseTransaction(transaction = Database.Connection.BeginTransaction());
            }

            return transaction ?? (transaction = Database.Connection.BeginTransaction());
        }

        /// <summary>
        /// Does nothing when no transaction is open; clearing the field lets the next
        /// BeginTransaction start a new one.
        /// </summary>
        public void RolleBackTransaction()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Same rule as RolleBackTransaction: a no-op without an open transaction, and the field is
        /// cleared after Commit.
        /// </summary>
        public void CommitTrancaction()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction = null;
            }

        }

    }

}

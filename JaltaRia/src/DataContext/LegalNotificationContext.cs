/*
 * Entity Framework context holding legal notifications and their check records, stored in a
 * database file whose path comes from the configured connection string with |DataDirectory|
 * replaced by the local application data folder. Initialize must be called before use: it copies
 * an empty database file if none exists, or backs up the existing one before migrating, and then
 * runs migrations to the latest version. BeginTransaction, RolleBackTransaction and
 * CommitTrancaction share one transaction field, so saves made between begin and commit or
 * rollback belong to one transaction.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Reflection;
using JaltaRia.Entities;
using DorneNia.Container;
using Castle.Core;

namespace JaltaRia.DataContext
{
    /// <summary>
    /// Contract that repositories receive, so they work against the context only through these
    /// members and the DbSet properties found by reflection.
    /// </summary>
    public interface ILegalNotificationContext : IDisposable
    {
        DbSet<LegalNotification> LegalNotifications { get; set; }

        int SaveChanges();

        void Initialize(bool doBackupBeforeMigration = false);

        DbTransaction BeginTransaction();
        void RolleBackTransaction();

        void CommitTrancaction();
    }

    /// <summary>
    /// Scoped lifestyle gives all repositories resolved in one scope the same context, and with it
    /// the same open transaction.
    /// </summary>
    [Service(typeof(ILegalNotificationContext), Lifestyle = LifestyleType.Scoped)]
    public class LegalNotificationContext : DbContext, ILegalNotificationContext
    {
        /// <summary>
        /// Placeholder in the configured connection string that is replaced by the local
        /// application data folder.
        /// </summary>
        private const string tag = "|DataDirectory|";

        private const string connectionStringName = "LegalNotificationDatabase";

        /// <summary>
        /// Transaction currently in progress, or null when none is open.
        /// </summary>
        private DbTransaction transaction;

        public LegalNotificationContext() : base(GetConnectionString(connectionStringName))
        {
        }

        /// <summary>
        /// With the placeholder present, the expanded connection string is returned; otherwise only
        /// the name is returned, and DbContext then looks that name up in the configuration itself.
        /// </summary>
        public static string GetConnectionString(string name)
        {
            string connectionString = ConfigurationManager.ConnectionStrings[name].ConnectionString;

            return connectionString.Contains(tag)
                    ? connectionString.Replace(tag, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                    : name;
        }

        /// <summary>
        /// Takes the text after the last '=', so "Data Source=|DataDirectory|\x.sdf" yields the
        /// expanded full path of x.sdf; this works only while the file path is the last setting in
        /// the string.
        /// </summary>
        private static string GetDbFileAndLocation()
        {
            var connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString.Replace(tag, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            var dbFileAndLocation = connectionString.Split('=').Last().Trim();
            return dbFileAndLocation;
        }

        public DbSet<LegalNotification> LegalNotifications { get; set; }

        //Datum der letzten Prüfung
        public DbSet<LegalNotificationCheck> LegalNotificationChecks { get; set; }

        /// <summary>
        /// The initializer must be set and the database file must exist before Database.Initialize,
        /// so that migrations run against that file.
        /// </summary>
        public void Initialize(bool doBackupBeforeMigration = false)
        {
            var dbFileAndLocation = GetDbFileAndLocation();

            Database.SetInitializer(new MigrateDatabaseToLatestVersion<LegalNotificationContext, Configuration>());

            if (!File.Exists(dbFileAndLocation))
            {
                //copy empty database
                File.Copy(@"InitialNoTableDPGdatabase.sdf", dbFileAndLocation);
            }
            else if(doBackupBeforeMigration)
            {
                //Backup the current database before migration
                var myVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // The name carries the assembly version, so each version gets one backup, e.g.
                // "LegalNotificationDatabaseBefore-1.2.3.4.sdf"; a new database copied from the
                // empty file is never backed up.
                BackupDatabaseIfNotExist($"LegalNotificationDatabaseBefore-{myVersion}.sdf");
            }
            // Passing false skips initialization if it has already run for this context type in
            // the application domain.
            Database.Initialize(false);
        }

        /// <summary>
        /// Keeps backups in a DatabaseBackup folder beside the database file, creating it when
        /// needed, and never overwrites an existing backup, so the first copy of a given name is
        /// kept.
        /// </summary>
        public static void BackupDatabaseIfNotExist(string backupFileName)
        {
            var dbFileAndLocation = GetDbFileAndLocation();
            var backupFolder = Path.Combine(Path.GetDirectoryName(dbFileAndLocation), "DatabaseBackup");
            if (!Directory.Exists(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
            }
            var backupFileAndLocation = Path.Combine(backupFolder, backupFileName);
            
            if (!File.Exists(backupFileAndLocation))
            {
                File.Copy(dbFileAndLocation, backupFileAndLocation);
            }
        }

        public DbTransaction BeginTransaction()
        {
            // The connection must be open before a transaction can be started on it.
            if (Database.Connection.State == ConnectionState.Closed)
            {
                ((IObjectContextAdapter)this).ObjectContext.Connection.Open();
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
        /// BeginTransaction start a fresh one.
        /// </summary>
        public void RolleBackTransaction()
        {
            transaction?.Rollback();
            transaction = null;
        }

        public void CommitTrancaction()
        {
            // Changes saved since BeginTransaction become permanent only here.
            transaction?.Commit();
            transaction = null;
        }
    }
}

/*
 * Tests the backend's startup, repositories and root password against its SQLite database files.
 * Start builds the container the way Program does, and it migrates both databases in the test
 * output folder, which the tests share. Work and LegalWork wrap each step in one scope and one
 * transaction, then save and commit or roll back. The first-start test copies the program to a
 * temporary folder without its databases. It then runs Backend.dll tasks as child processes
 * through RunTask. OwnCertificate puts a self-signed certificate into the current user's store,
 * because the root password can only be set with a certificate found there. Tests on the shared
 * database roll back, or use fresh customer aliases, so they do not disturb each other.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Backend;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using DorneNia.EnumTypes;
using JaltaRia.DataContext;
using JaltaRia.Entities;
using JaltaRia.Repositories;
using LorveTix.DataContext;
using LorveTix.Entities;
using LorveTix.Repositories;
using LorveTix.Services;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Parts LorveTix (configuration database) and JaltaRia (legal-notification database).
    /// Run alone: the root password and its in-memory cache are shared by the whole test process.
    /// </summary>
    [CollectionDefinition(nameof(DatabaseTests), DisableParallelization = true)]
    [Collection(nameof(DatabaseTests))]
    public class DatabaseTests
    {
        [Fact]
        public void FirstStartCreatesBothDatabasesAndSecondStartKeepsTheData()
        {
            // A new GUID-named temporary folder, so the first task run truly finds no database
            // files.
            string folder = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            // The copy leaves out every .sdf file except those starting with InitialNoTable, and
            // it leaves out DatabaseBackup, so the next process start has to create both
            // databases.
            CopyProgramWithoutDatabases(folder);
            try
            {
                using (var certificate = new OwnCertificate())
                using (var container = Start())
                using (container.BeginScope())
                {
                    // This is the first start in the folder. Besides reporting no root password,
                    // it must create both database files.
                    Assert.Contains("\"RootPasswordExist\": false", RunTask(folder, "CheckForRootPasswordWorkTask", "{}"));
                    // The tables the EF store model maps, plus the migration history table, must
                    // match the tables found in the new file. This shows the migrations created
                    // every mapped table and nothing else.
                    Assert.Equal(ModelTables(container.Resolve<IIxnebexContext>()), DatabaseTables(Path.Combine(folder, "DPGdatabase.sdf")));
                    Assert.Equal(ModelTables(container.Resolve<ILegalNotificationContext>()), DatabaseTables(Path.Combine(folder, "LegalNotificationDatabase.sdf")));
                    // There were no files to back up on the first start, so the backup folder must
                    // not exist yet.
                    Assert.False(Directory.Exists(Path.Combine(folder, "DatabaseBackup")));

                    // The child process runs as the same user, so it can find the certificate this
                    // test added to the current user's store by its thumbprint.
                    RunTask(folder, "InitializeWorkTask", "{\"Password\":\"Hemmelig1!\",\"IxnebexAccessRfc822NameOrThumbprint\":\"" + certificate.Thumbprint + "\"}");
                    Assert.Contains("\"RootPasswordExist\": true", RunTask(folder, "CheckForRootPasswordWorkTask", "{}"));
                    // Every start that finds the files backs them up before migrating.
                    Assert.Equal(2, Directory.GetFiles(Path.Combine(folder, "DatabaseBackup"), "*Before-*.sdf").Length);
                    Assert.Contains("\"UpdateNotification\": true", RunTask(folder, "GetAllCustomersWorkTask", "{}"));

                    // On a host not on UTC a stored time reads back as stored, so a diagnostic is due once a slot.
                    string diagnostics = "{\"Customer\":\"default\",\"DiagnosticConfigurations\":[{\"MailAddress\":\"drift@firma.dk\",\"IsActive\":true,\"TimesPrDay\":24}]}";
                    // The zone is passed to the child through TZ, so saving and reading back
                    // happen under that local time.
                    RunTask(folder, "SaveAllDiagnosticConfigurationsWorkTask", diagnostics, "America/New_York");
                    // The first read returns the new configuration and, judging by the task name,
                    // updates it. An immediate second read must then leave it out.
                    Assert.Contains("drift@firma.dk", RunTask(folder, "GetAndUpdateDiagnosticConfigurationsToProcessWorkTask", "{}", "America/New_York"));
                    Assert.DoesNotContain("drift@firma.dk", RunTask(folder, "GetAndUpdateDiagnosticConfigurationsToProcessWorkTask", "{}", "America/New_York"));
                }
            }
            finally
            {
                // The recursive delete removes the whole copy, its databases and backups, even
                // when an assertion failed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RepositoriesKeepCustomersApartAndCommitOrRollBackLikeTheWorkManager()
        {
            // Fresh aliases keep these rows apart from every other customer in the shared
            // database.
            string a = NewAlias(), b = NewAlias();
            using (var container = Start())
            {
                Work(container, () =>
                {
                    // The key is name and customer: two customers may use the same name.
                    container.Resolve<IMailBoxRepository>().Insert(new MailBox { DisplaySenderName = "Post", Customer = a });
                    container.Resolve<IMailBoxRepository>().Insert(new MailBox { DisplaySenderName = "Post", Customer = b });
                });
                // A failing task and a refused key each undo what the transaction had already saved.
                Assert.Throws<InvalidOperationException>(() => Work(container, () =>
                {
                    container.Resolve<IMailBoxRepository>().Insert(new MailBox { DisplaySenderName = "Andet", Customer = a });
                    // SaveChanges writes the row inside the still-open transaction. Only the
                    // rollback in Work removes it again.
                    container.Resolve<IIxnebexContext>().SaveChanges();
                    throw new InvalidOperationException("task failed");
                }));
                // The second "Post" of customer a is refused by the key: SaveChanges throws DbUpdateException.
                Assert.Throws<DbUpdateException>(() => Work(container, () =>
                {
                    container.Resolve<IMailBoxRepository>().Insert(new MailBox { DisplaySenderName = "Andet", Customer = b });
                    container.Resolve<IIxnebexContext>().SaveChanges();
                    // The repository accepts this duplicate. The key is refused only at the
                    // SaveChanges that Work calls after the action, and that rollback also undoes
                    // customer b's "Andet" saved above.
                    container.Resolve<IMailBoxRepository>().Insert(new MailBox { DisplaySenderName = "Post", Customer = a });
                }));
                Work(container, () =>
                {
                    // Customer a holds only its first "Post" and customer b holds a single row. So
                    // neither rolled-back "Andet" row remains.
                    Assert.Equal(new[] { "Post" }, container.Resolve<IMailBoxRepository>().GetAllByCustomer(a).Select(m => m.DisplaySenderName));
                    Assert.Single(container.Resolve<IMailBoxRepository>().GetAllByCustomer(b));
                });
            }
        }

        [Fact]
        public void DeleteByCustomerRemovesThatCustomersRowsWithTheirChildrenOnly()
        {
            string a = NewAlias(), b = NewAlias();
            using (var container = Start())
            {
                Work(container, () =>
                {
                    foreach (string customer in new[] { a, b })
                    {
                        // Each rule gets a body, a subject, one file and one header. The file name
                        // is the customer alias, so a's file rows can be looked up later.
                        container.Resolve<IForwardRuleRepository>().Insert(new ForwardRuleEntity
                        {
                            RuleName = "Regel", Customer = customer, Body = new ForwardRuleBodyEntity(), Subject = new ForwardRuleSubjectEntity(),
                            Files = new List<ForwardRuleFileEntity> { new ForwardRuleFileEntity { FileName = customer } }, Headers = new List<ForwardRuleHeaderEntity> { new ForwardRuleHeaderEntity() }
                        });
                        // Both organisations share one Cvr. The contact point's Id is the customer
                        // alias, so Find(a) can check later that a's row is gone.
                        container.Resolve<INgDpOrganisationRepository>().Insert(new NgDpOrganisation { Cvr = "12345678", Customer = customer, ContactPoints = new List<NgDpContactPoint> { new NgDpContactPoint { ContactPointId = customer } } });
                    }
                });
                Work(container, () =>
                {
                    container.Resolve<IForwardRuleRepository>().DeleteByCustomer(a);
                    container.Resolve<INgDpOrganisationRepository>().DeleteByCustomer(a);
                    // The save tasks insert the same keys again before one SaveChanges.
                    container.Resolve<IForwardRuleRepository>().Insert(new ForwardRuleEntity { RuleName = "Regel", Customer = a, Comment = "ny" });
                });
                Work(container, () =>
                {
                    var context = (IxnebexContext)container.Resolve<IIxnebexContext>();
                    // Single proves the delete plus re-insert left one rule for a. Its Comment of
                    // "ny" shows it is the new one.
                    var ruleA = container.Resolve<IForwardRuleRepository>().GetAllByCustomer(a).Single();
                    Assert.Equal("ny", ruleA.Comment);
                    // The new rule was given no body, and the old body was deleted with its parent
                    // rather than carried over.
                    Assert.Null(ruleA.Body);
                    Assert.False(context.ForwardRuleFiles.Any(f => f.FileName == a));
                    // The contact point is looked up by its key, the alias, to show the child row
                    // was deleted and not just detached.
                    Assert.Null(context.NgDpContactPoints.Find(a));
                    Assert.Empty(container.Resolve<INgDpOrganisationRepository>().GetAllByCustomer(a));

                    var ruleB = container.Resolve<IForwardRuleRepository>().GetAllByCustomer(b).Single();
                    // Customer b's rule still has all four children, so DeleteByCustomer touched
                    // only customer a.
                    Assert.True(ruleB.Body != null && ruleB.Subject != null && ruleB.Files.Count == 1 && ruleB.Headers.Count == 1);
                    Assert.Single(container.Resolve<INgDpOrganisationRepository>().GetAllByCustomer(b).Single().ContactPoints);
                });
            }
        }

        [Fact]
        public void RootPasswordIsSetWithAStoreCertificateReadBackAndRefusedWithoutOne()
        {
            using (var certificate = new OwnCertificate())
            using (var container = Start())
            using (container.BeginScope())
            {
                var context = container.Resolve<IIxnebexContext>();
                var parameters = container.Resolve<ISystemParameterRepository>();
                var rootPassword = container.Resolve<IRootPassword>();
                // Everything below changes customer "default" of the shared database, so the
                // finally block rolls it all back.
                using (context.BeginTransaction())
                {
                    // The password belongs to customer "default" of the shared database: all is rolled back.
                    try
                    {
                        // Deleting both the password and the certificate parameter makes
                        // HasPassword false for this transaction.
                        parameters.GetAllByCustomer("default").Where(p => p.ParameterType == SystemParameterType.RootPassword || p.ParameterType == SystemParameterType.IxnebexAccessRfc822NameOrThumbprint).ToList().ForEach(parameters.Delete);
                        context.SaveChanges();
                        Assert.False(rootPassword.HasPassword());

                        // A 32-digit GUID plus eight zeros gives 40 hex characters, the length of
                        // a certificate thumbprint. No certificate in the store has this
                        // thumbprint, so loading must fail.
                        var refused = Assert.ThrowsAny<Exception>(() => rootPassword.SetPassword("Hemmelig1!", Guid.NewGuid().ToString("N") + "00000000"));
                        Assert.Contains("Unable to load certificate from thumbprint", refused.Message);
                        // The failed call must not leave a partial password behind.
                        Assert.False(rootPassword.HasPassword());

                        rootPassword.SetPassword("Hemmelig1!", certificate.Thumbprint);
                        context.SaveChanges();
                        Assert.True(rootPassword.HasPassword());
                        // The stored parameter value must differ from the password given, so it is
                        // not kept as plain text.
                        Assert.NotEqual("Hemmelig1!", parameters.GetById(SystemParameterType.RootPassword, "default").Value);
                        // With the static cache cleared, GetPassword has to read the stored value
                        // and recover it through the certificate instead of returning what
                        // SetPassword cached.
                        ForgetCachedRootPassword();
                        Assert.Equal("Hemmelig1!", rootPassword.GetPassword());
                    }
                    finally
                    {
                        context.RolleBackTransaction();
                        // The cache is cleared again after the rollback, so no later test in this
                        // process sees the test password.
                        ForgetCachedRootPassword();
                    }
                }
            }
        }

        [Fact]
        public void UpdateStampKeepsOnlyTheLastTimeGiven()
        {
            using (var container = Start())
            using (container.BeginScope())
            {
                var context = container.Resolve<IIxnebexContext>();
                var stamps = container.Resolve<IDatabaseUpdateRepository>();
                using (context.BeginTransaction())
                {
                    // One stamp for the whole database: all is rolled back.
                    try
                    {
                        // With every stamp removed, GetLatest falls back to DateTime.MinValue.
                        stamps.GetAll().ToList().ForEach(stamps.Delete);
                        context.SaveChanges();
                        Assert.Equal(DateTime.MinValue, stamps.GetLatest());

                        var time = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
                        stamps.UpdateLatest(time);
                        context.SaveChanges();
                        // An earlier time given after a later one still replaces it. The stamp
                        // keeps the last time given, not the greatest.
                        stamps.UpdateLatest(time.AddHours(-1));
                        context.SaveChanges();
                        Assert.Equal(time.AddHours(-1), stamps.GetLatest());
                        // Single shows UpdateLatest overwrites the one row rather than adding a
                        // row each time.
                        Assert.Single(stamps.GetAll());
                    }
                    finally
                    {
                        context.RolleBackTransaction();
                    }
                }
            }
        }

        [Fact]
        public void LegalNotificationsAreInsertedReadAndDeletedWithTheCheckedUntilMark()
        {
            // Created and checkedUntil are built with unspecified Kind.
            var notification = new LegalNotification { MessageUuid = Guid.NewGuid(), Created = new DateTime(2026, 3, 1, 12, 0, 0), From = "anne@firma.dk", OriginalFrom = "bo@firma.dk" };
            var checkedUntil = new DateTime(2026, 3, 1, 12, 30, 0);
            using (var container = Start())
            {
                LegalWork(container, () => container.Resolve<ILegalNotificationRepository>().Insert(notification));
                LegalWork(container, () =>
                {
                    var repository = container.Resolve<ILegalNotificationRepository>();
                    var stored = repository.GetById(notification.MessageUuid);
                    // Comparing a tuple checks all three fields in one assertion.
                    Assert.Equal((notification.Created, notification.From, notification.OriginalFrom), (stored.Created, stored.From, stored.OriginalFrom));
                    repository.DeleteById(notification.MessageUuid);
                    // Deleting an id that does not exist must pass without an exception, or the
                    // commit would not happen.
                    repository.DeleteById(Guid.NewGuid());
                    container.Resolve<ILegalNotificationCheckRepository>().SetCheckedUntil(checkedUntil);
                });
                LegalWork(container, () =>
                {
                    Assert.Null(container.Resolve<ILegalNotificationRepository>().GetById(notification.MessageUuid));
                    var checks = container.Resolve<ILegalNotificationCheckRepository>();
                    Assert.Single(checks.GetAll());
                    // DateTime equality compares ticks and ignores Kind, so this passes even
                    // though the Kind changes on the way back.
                    Assert.Equal(checkedUntil, checks.GetCheckedUntil());
                    // The value is read back marked as UTC although it was given with unspecified
                    // Kind.
                    Assert.Equal(DateTimeKind.Utc, checks.GetCheckedUntil().Value.Kind);
                });
            }
        }

        [Fact]
        public void BackupBeforeMigrationCopiesEachDatabaseOnceAndNeverOverwrites()
        {
            // The container is only started and disposed, so both database files exist and are
            // migrated in the output folder.
            using (Start())
            {
            }
            // A GUID in the name means no backup of that name exists yet, so the first call must
            // copy.
            string name = Guid.NewGuid().ToString("N") + ".sdf";
            string dpgBackup = Path.Combine(AppContext.BaseDirectory, "DatabaseBackup", "DPG" + name);
            string legalBackup = Path.Combine(AppContext.BaseDirectory, "DatabaseBackup", "Legal" + name);
            try
            {
                IxnebexContext.BackupDatabaseIfNotExist("DPG" + name);
                LegalNotificationContext.BackupDatabaseIfNotExist("Legal" + name);
                // The same tables in the copy as in the source show the whole database file was
                // copied.
                Assert.Equal(DatabaseTables(Path.Combine(AppContext.BaseDirectory, "DPGdatabase.sdf")), DatabaseTables(dpgBackup));
                Assert.Equal(DatabaseTables(Path.Combine(AppContext.BaseDirectory, "LegalNotificationDatabase.sdf")), DatabaseTables(legalBackup));

                // The backup is overwritten with text so a second copy would be noticed.
                File.WriteAllText(dpgBackup, "first copy");
                IxnebexContext.BackupDatabaseIfNotExist("DPG" + name);
                // The text survives the second call: an existing backup is left untouched.
                Assert.Equal("first copy", File.ReadAllText(dpgBackup));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup also works when a copy
                // was never made.
                File.Delete(dpgBackup);
                File.Delete(legalBackup);
            }
        }

        /// <summary>
        /// "db" plus the first 8 hex digits of a new GUID, giving a 10-character customer alias
        /// that is unique for each call.
        /// </summary>
        private static string NewAlias() => "db" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The container and both databases, as the start sets them up.
        /// </summary>
        private static WindsorContainer Start()
        {
            Program.InitializeLogging();
            var container = Program.CreateContainer();
            // Databases are migrated after the container is built, because InitializeDatabases
            // takes the container.
            Program.InitializeDatabases(container);
            return container;
        }

        /// <summary>
        /// One scope and one transaction, saved and committed or rolled back as WorkManager.Execute does.
        /// </summary>
        private static void Work(IWindsorContainer container, Action work)
        {
            using (container.BeginScope())
            {
                // The repositories resolved inside work in this scope share their changes with
                // this context, so everything they save goes through this transaction.
                var context = container.Resolve<IIxnebexContext>();
                using (context.BeginTransaction())
                {
                    try
                    {
                        work();
                        // SaveChanges runs inside the try, so errors from pending changes, such as
                        // a refused key, also lead to the rollback.
                        context.SaveChanges();
                        context.CommitTrancaction();
                    }
                    catch
                    {
                        context.RolleBackTransaction();
                        // The original exception is rethrown, so Assert.Throws sees its exact
                        // type.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The same for the legal-notification database, as MeMoPushSenderService records a notification.
        /// </summary>
        private static void LegalWork(IWindsorContainer container, Action work)
        {
            using (container.BeginScope())
            {
                var context = container.Resolve<ILegalNotificationContext>();
                using (context.BeginTransaction())
                {
                    try
                    {
                        work();
                        context.SaveChanges();
                        context.CommitTrancaction();
                    }
                    catch
                    {
                        context.RolleBackTransaction();
                        throw;
                    }
                }
            }
        }

        private static void ForgetCachedRootPassword()
        {
            // The private static field rootPassword is set to null through reflection. This clears
            // the in-memory cache that every RootPassword in the process shares.
            typeof(RootPassword).GetField("rootPassword", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static List<string> ModelTables(object context)
        {
            // Each entity set of the store model gives its table name, or its set name when no
            // table is set. The migration history table is added to this list, and the ordinal
            // sort makes it comparable to DatabaseTables.
            return ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace.GetItems<EntityContainer>(DataSpace.SSpace).Single()
                .BaseEntitySets.OfType<EntitySet>().Select(s => s.Table ?? s.Name).Append("__MigrationHistory").OrderBy(t => t, StringComparer.Ordinal).ToList();
        }

        private static List<string> DatabaseTables(string file)
        {
            var tables = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                // sqlite_sequence is an internal SQLite table and is not part of the model, so it
                // is left out.
                using (var reader = new SQLiteCommand("select name from sqlite_master where type = 'table' and name <> 'sqlite_sequence'", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }
            }
            // The same ordinal sort as ModelTables, so the two lists compare element by element.
            return tables.OrderBy(t => t, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// The program as built into the test's output folder, without its databases and backups.
        /// </summary>
        private static void CopyProgramWithoutDatabases(string folder)
        {
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(AppContext.BaseDirectory, file);
                // The check uses paths relative to the output folder, so the DatabaseBackup folder
                // and its subfolders are skipped as a whole.
                if (relative.StartsWith("DatabaseBackup") || (relative.EndsWith(".sdf") && !relative.StartsWith("InitialNoTable")))
                {
                    continue;
                }
                // Subfolders are created first, because File.Copy does not create missing
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, relative)));
                File.Copy(file, Path.Combine(folder, relative));
            }
        }

        /// <summary>
        /// Runs "Backend task NAME -" in its own process with the JSON on standard input, as a user does,
        /// in the time zone given (TZ) or the machine's.
        /// </summary>
        private static string RunTask(string folder, string task, string json, string timeZone = null)
        {
            // DOTNET_HOST_PATH, when set, names the dotnet host. Otherwise "dotnet" is looked up
            // on the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath()
            };
            if (timeZone != null)
            {
                // On Unix hosts .NET reads TZ to choose the process's local time zone.
                start.Environment["TZ"] = timeZone;
            }
            // The arguments are passed one by one through ArgumentList, so paths with spaces need
            // no quoting. The final "-" is the argument that goes with the JSON on standard input.
            foreach (string argument in new[] { Path.Combine(folder, "Backend.dll"), "task", task, "-" })
            {
                start.ArgumentList.Add(argument);
            }
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(json);
                // Closing standard input lets the child see the end of its JSON.
                process.StandardInput.Close();
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and block the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the test and shows the task name with the child's error
                // output.
                Assert.True(process.ExitCode == 0, task + ": " + error.Result);
                return output;
            }
        }

        /// <summary>
        /// A self-signed certificate with its key in the current user's store, removed again on dispose.
        /// </summary>
        private sealed class OwnCertificate : IDisposable
        {
            private readonly X509Certificate2 certificate;

            public OwnCertificate()
            {
                // The validity runs from one day back to one day ahead, so small clock differences
                // cannot make it not yet valid.
                using (var rsa = RSA.Create(2048))
                using (var created = new CertificateRequest("CN=DatabaseTests " + Guid.NewGuid(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
                {
                    // The key is exported to PFX and loaded again with PersistKeySet, so the
                    // private key is kept with the stored certificate and other processes of the
                    // user can use it.
                    certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                }
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // The root password code looks the certificate up in this current-user
                    // personal store by thumbprint.
                    store.Add(certificate);
                }
            }

            public string Thumbprint => certificate.Thumbprint;

            public void Dispose()
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // The certificate is removed from the store before the object is disposed, so
                    // no test certificate is left behind in the store.
                    store.Remove(certificate);
                }
                certificate.Dispose();
            }
        }
    }
}

/*
 * Unit tests for the DorneNia helpers and the UpdaterService, and integration tests that run the
 * program's "logs" and "update" commands on the shared start. The first class checks pure
 * functions with fixed inputs: mail and domain validation, packing text into Guids, string and
 * DateTime extensions, notification HTML and the parsing of the update list. Its folder test works
 * in a new temp directory for each run. The second class is in the "Root password" collection, so
 * xUnit runs it one at a time with the other classes that change the root password. Its update
 * test saves the update settings through a work task before each call of Program.Main.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend;
using DorneNia.AutoUpdate;
using DorneNia.Conversion;
using DorneNia.Extensions;
using DorneNia.Filehandling;
using DorneNia.Logging;
using DorneNia.Types;
using DorneNia.Validation;
using Castle.Windsor;
using DralaLix;
using DralaLix.WorkTasks;
using ReleaseServer;
using Newtonsoft.Json;
using Xunit;
using static Backend.Tests.Commands;

namespace Backend.Tests
{
    public class DorneNiaTests
    {
        /// <summary>
        /// A leading dot in the local part and a lone space are both refused.
        /// </summary>
        [Theory]
        [InlineData("anne.hansen@firma.dk", true)]
        [InlineData(".anne@firma.dk", false)]
        [InlineData(" ", false)]
        public void EmailValidationRules(string mail, bool valid)
        {
            Assert.Equal(valid, EmailValidation.IsValid(mail));
        }

        /// <summary>
        /// A name needs a dot and may have several labels, so "mail.firma.co.uk" passes. A single
        /// label, a last label holding a digit, and empty text are refused.
        /// </summary>
        [Theory]
        [InlineData("firma.dk", true)]
        [InlineData("mail.firma.co.uk", true)]
        [InlineData("firma", false)]
        [InlineData("firma.dk1", false)]
        [InlineData("", false)]
        public void DomainValidationRules(string domain, bool valid)
        {
            Assert.Equal(valid, DomainValidation.IsValid(domain));
        }

        [Fact]
        public void ConvertGuidRoundTripsAndRefusesTextThatDoesNotFit()
        {
            // The text is packed into the requested number of Guids, and converting the array back
            // must give the same text.
            Guid[] guids = ConvertGuid.Convert("anne.hansen@firma.dk", 2);
            Assert.Equal(2, guids.Length);
            Assert.Equal("anne.hansen@firma.dk", ConvertGuid.Convert(guids));
            // Text that does not fit into the requested count gives null rather than being cut
            // short. A null array also gives null.
            Assert.Null(ConvertGuid.Convert("this text is far too long for one guid", 1));
            Assert.Null(ConvertGuid.Convert((Guid[])null));
        }

        [Fact]
        public void StringExtensionsRecogniseEncryptionFormats()
        {
            // The AES-with-IV form is base64 of a 16-byte IV, the "#iv#" separator, then the
            // base64 ciphertext. The 8-byte IV case also uses "#IV#", so these cases don't show
            // whether the separator is matched without regard to case. Plain base64 with no
            // separator fails.
            Assert.True((Convert.ToBase64String(new byte[16]) + "#iv#" + Convert.ToBase64String(new byte[32])).IsAesEncryptedWithIv());
            Assert.False((Convert.ToBase64String(new byte[8]) + "#IV#" + Convert.ToBase64String(new byte[32])).IsAesEncryptedWithIv());
            Assert.False(Convert.ToBase64String(new byte[32]).IsAesEncryptedWithIv());

            // 32 decoded bytes pass and 20 do not. Text that is not base64 at all is refused
            // rather than throwing.
            Assert.True(Convert.ToBase64String(new byte[32]).IsEncryptedBase64());
            Assert.False(Convert.ToBase64String(new byte[20]).IsEncryptedBase64());
            Assert.False("not base64!".IsEncryptedBase64());

            // 64 hex characters pass IsHexEncrypted and 40 don't. IsThumbprint accepts 40 hex
            // characters even after a leading U+200E mark, and a non-hex letter such as 'g' fails.
            Assert.True(new string('a', 64).IsHexEncrypted());
            Assert.False(new string('a', 40).IsHexEncrypted());
            Assert.True(("\u200E" + new string('F', 40)).IsThumbprint());
            Assert.False(new string('g', 40).IsThumbprint());
        }

        [Fact]
        public void StringExtensionsHelpers()
        {
            // The domain is the text after the @. More than one @ gives null.
            Assert.Equal("firma.dk", "anne@firma.dk".GetMailDomain());
            Assert.Null("a@b@c".GetMailDomain());
            // Each ten-digit number keeps its first six digits and has the last four replaced by
            // "xxxx", with or without a dash after the sixth digit. With "#" passed as the second
            // argument, the number framed by # is still masked.
            Assert.Equal("cpr 010203xxxx og 040506-xxxx", "cpr 0102031234 og 040506-5678".HideLast4ValuesInCpr());
            Assert.Equal("#010203xxxx#", "#0102031234#".HideLast4ValuesInCpr("#"));
            // The extension comes back in lower case and without the dot. A name without a dot
            // gives an empty string.
            Assert.Equal("pdf", "Report.PDF".GetFileExtension());
            Assert.Equal(string.Empty, "README".GetFileExtension());
            // The argument works as a character range, so "a-c" allows a, b and c, and the 'd' in
            // "abd" fails.
            Assert.True("abc".ContainsOnlyCharacters("a-c"));
            Assert.False("abd".ContainsOnlyCharacters("a-c"));
        }

        [Fact]
        public void DateTimeFloorAndCeiling()
        {
            // With a one-hour step, 10:47:12 floors to 10:00 and ceils to 11:00. A zero step
            // leaves the time unchanged.
            var time = new DateTime(2026, 3, 1, 10, 47, 12, DateTimeKind.Utc);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc), time.Floor(TimeSpan.FromHours(1)));
            Assert.Equal(new DateTime(2026, 3, 1, 11, 0, 0, DateTimeKind.Utc), time.Ceiling(TimeSpan.FromHours(1)));
            Assert.Equal(time, time.Floor(TimeSpan.Zero));
            // A time already on the boundary keeps its value under Ceiling. This case uses an
            // Unspecified kind.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), new DateTime(2026, 3, 1, 10, 0, 0).Ceiling(TimeSpan.FromHours(1)));
        }

        [Fact]
        public void UpdateNotificationHtmlHoldsDescriptionAndVersionList()
        {
            var notification = new UpdateNotification
            {
                PreviousVersion = "1.0",
                NewVersion = "2.0",
                ReleaseDateTime = new DateTime(2026, 5, 1, 12, 0, 0),
                VersionInformation = new VersionInformation { VersionInfos = new List<VersionInfoItem> { new VersionInfoItem { Version = "2.0", Infos = new List<string> { "Ny funktion" } } } }
            };

            // The first flag adds the "updated to version" sentence with both versions and the
            // list of infos. The second flag adds the scheduled text, with the release time in
            // "yyyy-MM-dd HH:mm:ssZ" form. With the first flag false, the update sentence is left
            // out.
            string updated = notification.CreateHtml(true, false);
            Assert.Contains("<p>The IXNEBEX has been updated to version 2.0 (previous version was 1.0)</p>", updated);
            Assert.Contains("<li><span>Ny funktion</span></li>", updated);
            Assert.Contains("scheduled to be updated 2026-05-01 12:00:00Z", notification.CreateHtml(true, true));
            Assert.DoesNotContain("updated to version", notification.CreateHtml(false, false));
        }
    
        /// <summary>
        /// Parts are compared as numbers, one at a time from the left, so 1.2 is older than 1.10,
        /// where a text compare would say the opposite. An equal version needs no update.
        /// </summary>
        [Theory]
        [InlineData("1.0.0.0", "1.0.0.1", true)]
        [InlineData("1.9.9.9", "2.0.0.0", true)]
        [InlineData("2.0.0.0", "1.9.9.9", false)]
        [InlineData("1.2.0.0", "1.10.0.0", true)]
        [InlineData("1.0.3.0", "1.0.2.9", false)]
        [InlineData("1.0.0.1", "1.0.0.1", false)]
        public void IsUpdateRequiredComparesEachVersionPart(string running, string offered, bool required)
        {
            Assert.Equal(required, new UpdaterService().IsUpdateRequired(running, offered));
        }

        [Fact]
        public void IsUpdateRequiredRefusesAVersionItCannotRead()
        {
            // Assert.Throws<Exception> needs the exact base Exception type, so a subclass such as
            // FormatException would fail this test.
            Assert.Throws<Exception>(() => new UpdaterService().IsUpdateRequired("1.0.0.0", "latest"));
        }

        [Fact]
        public void UpdateListPackagesAreParsed()
        {
            var updater = new UpdaterService();
            // Each value sits between "<Tag>" and "<Tag/>", and packages are separated by a
            // newline. The second package has no IntendedFor, ReleaseDateTime or
            // NotificationMinutesBefore.
            string list = "<Package><VersionNumber>1.0.0.5<VersionNumber/><Url>http://127.0.0.1:1/p.zip<Url/><IntendedFor>Test<IntendedFor/>" +
                          "<ReleaseDateTime>2026-05-01 12:00:00Z<ReleaseDateTime/><NotificationMinutesBefore>30<NotificationMinutesBefore/><Package/>\n" +
                          "<Package><VersionNumber>1.0.0.4<VersionNumber/><Url>ftp://host/q.zip<Url/><Package/>";
            List<string> packages = updater.ExtractPackages(list);
            Assert.Equal(2, packages.Count);
            Assert.Equal("1.0.0.5", updater.ExtractVersionNumber(packages[0]));
            Assert.Equal("http://127.0.0.1:1/p.zip", updater.ExtractZipUrl(packages[0]));
            Assert.Equal("Test", updater.ExtractIntendedFor(packages[0]));
            // A time ending in Z comes back as a UTC DateTime, and the minutes come back as a
            // uint.
            Assert.Equal(new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc), updater.ExtractReleaseDate(packages[0]));
            Assert.Equal(30u, updater.ExtractNotificationMinutesBeforeRelease(packages[0]));
            // A missing IntendedFor gives an empty string, while a missing date or minute count
            // gives null.
            Assert.Equal("", updater.ExtractIntendedFor(packages[1]));
            Assert.Null(updater.ExtractReleaseDate(packages[1]));
            Assert.Null(updater.ExtractNotificationMinutesBeforeRelease(packages[1]));
            Assert.Equal("0000001.0000000.0000000.0000005", new UpdateInfo { Version = "1.0.0.5" }.OrderIndex);
        }

        [Fact]
        public void ReplaceFolderContentCopiesFilesAndSubfoldersIntoTheNamedFolder()
        {
            // A GUID-named root under the temp path keeps each run's folders apart.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "package", "Service", "bin"));
            // The installed Service folder sits one level lower, under x, and holds an old a.txt
            // and a keep.txt that the package lacks.
            Directory.CreateDirectory(Path.Combine(root, "install", "x", "Service"));
            File.WriteAllText(Path.Combine(root, "package", "Service", "a.txt"), "new");
            File.WriteAllText(Path.Combine(root, "package", "Service", "bin", "b.txt"), "b");
            File.WriteAllText(Path.Combine(root, "install", "x", "Service", "a.txt"), "old");
            File.WriteAllText(Path.Combine(root, "install", "x", "Service", "keep.txt"), "keep");
            var updater = new UpdaterService();

            // The search goes down through subfolders (here under x) and matches the whole folder
            // name, not a tail such as "vice".
            Assert.True(updater.FolderExist(Path.Combine(root, "install"), "Service"));
            Assert.False(updater.FolderExist(Path.Combine(root, "install"), "vice"));
            // The package's Service folder is copied into the Service folder found below install.
            // Files in both are overwritten, subfolders are created, and files only in the install
            // stay.
            updater.ReplaceFolderContent(Path.Combine(root, "package"), Path.Combine(root, "install"), "Service");

            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "install", "x", "Service", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "install", "x", "Service", "bin", "b.txt")));
            Assert.True(File.Exists(Path.Combine(root, "install", "x", "Service", "keep.txt")));
            // LocateFile searches recursively, matches the name without regard to case, and
            // returns the full path.
            Assert.Equal(Path.Combine(root, "install", "x", "Service", "bin", "b.txt"), updater.LocateFile(Path.Combine(root, "install"), "B.TXT"));
            // With no folder of that name below install, a base Exception is thrown.
            Assert.Throws<Exception>(() => updater.ReplaceFolderContent(Path.Combine(root, "package"), Path.Combine(root, "install"), "Missing"));
        }
    }

    /// <summary>
    /// The logs and auto-update jobs through the start, on the shared database; the auto-update
    /// stores secure settings, so they run with the root password set.
    /// </summary>
    [Collection("Root password")]
    public class LogsAndAutoUpdateTests : IClassFixture<DralaLixTests.Start>
    {
        /// <summary>
        /// The start is built once for the class and shared by its tests.
        /// </summary>
        private readonly DralaLixTests.Start start;

        public LogsAndAutoUpdateTests(DralaLixTests.Start start) => this.start = start;

        [Fact]
        public void LogsPrintsTheGeneralLogEntriesWrittenInTheRange()
        {
            // Logging is set up first, so that the two entries below are written to the log that
            // the "logs" command reads.
            Program.InitializeLogging();
            // The marker lets this run's entries be told apart from every other entry in the same
            // log.
            string marker = Guid.NewGuid().ToString("N");
            LocalSerilogLogger.Information(null, "first line {Value}", marker);
            LocalSerilogLogger.Error(new InvalidOperationException("boom"), null, "second line " + marker);
            // The times are UTC, as the README gives them.
            string Time(TimeSpan offset) => (DateTime.UtcNow + offset).ToString("yyyy-MM-ddTHH:mm:ss");
            // Runs the "logs" command with the given arguments, requires exit code 0 and parses
            // its output as a JSON list. RunProgram comes from the static import of Commands, and
            // its third value is not used.
            List<LogEntry> Logs(params string[] args)
            {
                var (exitCode, output, _) = RunProgram(new[] { "logs" }.Concat(args).ToArray());
                Assert.Equal(0, exitCode);
                return JsonConvert.DeserializeObject<List<LogEntry>>(output);
            }

            // The arguments are from, to and a maximum count. The window runs from five minutes
            // back to one minute ahead, so it covers both writes, and 100000 keeps the marker
            // entries from being cut off.
            List<LogEntry> entries = Logs(Time(TimeSpan.FromMinutes(-5)), Time(TimeSpan.FromMinutes(1)), "100000").Where(e => e.Message.Contains(marker)).ToList();
            Assert.Equal(2, entries.Count);
            Assert.All(entries, e => Assert.Equal("general", e.CustomerName));
            // The entries come back in the order they were written. The Error entry's message
            // includes the exception's text.
            Assert.Equal("Information", entries[0].LogLevel);
            Assert.Equal("Error", entries[1].LogLevel);
            Assert.Contains("boom", entries[1].Message);
            // A limit of 1 gives exactly one entry.
            Assert.Single(Logs(Time(TimeSpan.FromMinutes(-5)), Time(TimeSpan.FromMinutes(1)), "1"));
            // A window two to three hours back holds neither marker entry. The count argument is
            // left out here, so the command also runs with two arguments.
            Assert.DoesNotContain(Logs(Time(TimeSpan.FromHours(-3)), Time(TimeSpan.FromHours(-2))), e => e.Message.Contains(marker));

            // A customer's log subfolder that nothing has been written to yet adds no entries.
            var customer = new Customer { Alias = "ny", LogSubFolder = Guid.NewGuid().ToString("N") };
            // A customer whose LogSubFolder has never been written gives an empty list rather than
            // an error.
            Assert.Empty(new ServiceLogFileParser().GetLogEntries(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, new List<Customer> { customer }, 10));
        }

        [Fact]
        public void UpdateReplacesTheInstalledFolderWithTheNewerPackage()
        {
            // The server folder is what the release server serves. The install folder holds
            // IXNEBEXService with the old file.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "server"));
            Directory.CreateDirectory(Path.Combine(root, "install", "IXNEBEXService"));
            File.WriteAllText(Path.Combine(root, "install", "IXNEBEXService", "service.txt"), "old");
            // The package is encrypted with WinZip AES-256 under the password that
            // SaveUpdateSettings stores as IxnebexUpdatePassword. Its top folder names the
            // installed folder to replace.
            using (var zip = new Ionic.Zip.ZipFile { Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256, Password = "zip-pw" })
            {
                zip.AddEntry("IXNEBEXService/service.txt", "new");
                zip.Save(Path.Combine(root, "server", "9.0.0.1.zip"));
            }

            // The server serves the server folder to the user and password given here, on a free
            // port.
            using (var server = new ReleaseServerHost(Path.Combine(root, "server"), "upd", "upd-pw", HttpServer.FreePort()))
            {
                IWindsorContainer container = start.Container;
                File.WriteAllText(Path.Combine(root, "server", "update.txt"), $"<Package><VersionNumber>9.0.0.1<VersionNumber/><Url>{server.Url}9.0.0.1.zip<Url/><Package/>");
                // With the wrong server password, the update exits with 1 and the installed file
                // is left as it was.
                SaveUpdateSettings(container, server.Url + "update.txt", "upd", "wrong", root);
                Assert.Equal(1, Program.Main(new[] { "update", Path.Combine(root, "install") }));
                Assert.Equal("old", File.ReadAllText(Path.Combine(root, "install", "IXNEBEXService", "service.txt")));

                // With the right password, the update exits with 0 and the file holds the
                // package's content.
                SaveUpdateSettings(container, server.Url + "update.txt", "upd", "upd-pw", root);
                Assert.Equal(0, Program.Main(new[] { "update", Path.Combine(root, "install") }));
                Assert.Equal("new", File.ReadAllText(Path.Combine(root, "install", "IXNEBEXService", "service.txt")));
            }
        }

        /// <summary>
        /// Stores the update URL, the server user and password, the download folder under root and
        /// the zip password as system parameters of "default", through the work manager. Each entry
        /// is marked Changed; an unchanged entry is not stored and goes back to the built-in
        /// default.
        /// </summary>
        private static void SaveUpdateSettings(IWindsorContainer container, string url, string user, string password, string root)
        {
            var settings = new Dictionary<DorneNia.EnumTypes.SystemParameterType, string>
            {
                [DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateUrl] = url,
                [DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateUrlUser] = user,
                [DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateUrlPassword] = password,
                [DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateDownloadFolder] = Path.Combine(root, "download"),
                [DorneNia.EnumTypes.SystemParameterType.IxnebexUpdatePassword] = "zip-pw",
            };
            container.Resolve<IWorkManager>().Execute(new SaveAllSystemParametersWorkTask
            {
                Customer = "default",
                SystemParameters = settings.Select(p => new SystemParameter { SystemParameterType = p.Key, Value = p.Value, Changed = true }).ToList()
            });
        }
    }
}

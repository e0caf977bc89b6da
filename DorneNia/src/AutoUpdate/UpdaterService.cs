/*
 * Carries out the updater steps against HTTP, zip archives, Windows services and the file system.
 * GetUpdateInfo downloads the feed text, splits it into blocks with ExtractPackages, and fills one
 * UpdateInfo per block through the Extract helpers. GetVersionInfo reads JSON release notes
 * instead. Every web call passes through ApplyCredentials for optional Basic authentication. The
 * class keeps no state between calls, so the caller sets the order of the steps: download,
 * extract, stop the service, copy the folder, then restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DorneNia.Container;
using DorneNia.Logging;
using Newtonsoft.Json;

namespace DorneNia.AutoUpdate
{
    /// <summary>
    /// ComponentRegistrar registers this class under IUpdaterService with the default transient
    /// lifestyle from ComponentAttribute.
    /// </summary>
    [Service(typeof(IUpdaterService))]
    public class UpdaterService : IUpdaterService
    {
        public virtual List<UpdateInfo> GetUpdateInfo(string url, string username, string password)
        {
            
            using (var wc = new WebClient())
            {
                ApplyCredentials(username, password, wc);

                var info = wc.DownloadString(url);
                // Each block yields one UpdateInfo even when tags are missing, leaving Version and
                // ZipPackageUrl null and IntendedFor empty. A feed with no package blocks gives an
                // empty list.
                return ExtractPackages(info)
                    .Select(info1 => new UpdateInfo()
                                         {
                                             Version = ExtractVersionNumber(info1),
                                             ZipPackageUrl = ExtractZipUrl(info1),
                                             IntendedFor = ExtractIntendedFor(info1),
                                             ReleaseDateTime = ExtractReleaseDate(info1),
                                             NotificationMinutesBeforeRelease = ExtractNotificationMinutesBeforeRelease(info1),
                                         }).ToList();    
            }
            
        }

        private static void ApplyCredentials(string username, string password, WebClient wc)
        {
            // The Authorization header is added only when both values are non-blank; otherwise the
            // request goes out without one. The token is base64 of "username:password" in ASCII.
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
                wc.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", authToken);
            }
        }

        public virtual string DownloadZipPackage(UpdateInfo updateInfo, string localFolderPath, string username, string password)
        {
            if (!Directory.Exists(localFolderPath))
            {
                Directory.CreateDirectory(localFolderPath);
            }

            var pathToDownloadedZip = Path.Combine(localFolderPath, updateInfo.Version + ".zip");
        
            using (var wc = new WebClient())
            {
                ApplyCredentials(username, password, wc);
                wc.DownloadFile(updateInfo.ZipPackageUrl, pathToDownloadedZip);
            }

            return pathToDownloadedZip;
        }

        public virtual string ExstractZipFile(string zipFilePath, string password)
        {
            var extactDirectory = zipFilePath.Replace(".zip", "");
            using (var zf = Ionic.Zip.ZipFile.Read(zipFilePath))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zf.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                    zf.Password = password;
                }
                // Files already in the target folder are overwritten without prompting, so a
                // repeated extraction replaces earlier output.
                zf.ExtractAll(extactDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
            return extactDirectory;
        }

        public virtual void StopServices(string service)
        {
            using (var sc = new ServiceController(service))
            {
                // Only a running service is stopped. WaitForStatus throws a
                // System.ServiceProcess.TimeoutException if Stopped is not reached within one
                // minute. Any other state is left as it is but is still logged as stopped.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));
                }
                LocalSerilogLogger.Information(null, "Stopped service " + service);
            }
            // This ten-second pause happens on every call, even when the service was already
            // stopped.
            Thread.Sleep(10000);
        }

        public virtual void StartServices(string service)
        {
            using (var sc = new ServiceController())
            {
                sc.ServiceName = service;
                // Only a service in the Stopped state is started, with the same one-minute wait.
                // States such as Paused or StartPending are left alone but are logged as started.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
                }
                LocalSerilogLogger.Information(null, "Started service " + service);
            }
        }

        public virtual bool IsUpdateRequired(string serviceVersion, string updateVersion)
        {
            var versionNumberRegex = new Regex(@"(\d+).(\d+).(\d+).(\d+)");

            var match = versionNumberRegex.Match(updateVersion);
            if (!match.Success)
            {
                throw new Exception(string.Format("Unable to mach the version {0} with Ixnebex service version [{1}]", updateVersion, serviceVersion));    
            }

            var upMajorVersion = int.Parse(match.Groups[1].Value);
            var upMinorVersion = int.Parse(match.Groups[2].Value);
            var upBuildNumber = int.Parse(match.Groups[3].Value);
            var upRevision = int.Parse(match.Groups[4].Value);

            var match1 = versionNumberRegex.Match(serviceVersion);
            if (!match1.Success)
            {
                throw new Exception(string.Format("Unable to mach the version {0} with Ixnebex service version [{1}]", updateVersion, serviceVersion));
            }

            var majorVersion = int.Parse(match1.Groups[1].Value);
            var minorVersion = int.Parse(match1.Groups[2].Value);
            var buildNumber = int.Parse(match1.Groups[3].Value);
            var revision = int.Parse(match1.Groups[4].Value);

            if (upMajorVersion != majorVersion)
            {
                return upMajorVersion > majorVersion;
            }
            if (upMinorVersion != minorVersion)
            {
                return upMinorVersion > minorVersion;
            }
            if (upBuildNumber != buildNumber)
            {
                return upBuildNumber > buildNumber;
            }
            return upRevision > revision;
        }

        public virtual bool FolderExist(string rootDestinationFolder, string folderName)
        {
            // Searches the whole tree under rootDestinationFolder, not just its direct children.
            return LocateDirectory(rootDestinationFolder, folderName) != null;
        }

        public virtual VersionInformation GetVersionInfo(string versionInfoUrl, string username, string password)
        {
            using (var wc = new WebClient())
            {
                ApplyCredentials(username, password, wc);

                var info = wc.DownloadString(versionInfoUrl);
                // Json.NET fills VersionInfos with items that each hold a Version and a list of
                // Infos lines, the shape UpdateNotification.CreateHtml renders.
                var versionInformation = JsonConvert.DeserializeObject<VersionInformation>(info);
                return versionInformation;
            }
        }

        public virtual void ReplaceFolderContent(string rootSourceFolder, string rootDestinationFolder, string folderName)
        {
            // Each root is searched depth first for the first folder named folderName. The
            // exception below fires when either search finds nothing.
            var sourceDirectory = LocateDirectory(rootSourceFolder, folderName);
            var destinationDirectory = LocateDirectory(rootDestinationFolder, folderName);
            if (sourceDirectory == null || destinationDirectory == null)
            {
                throw new Exception(string.Format("Unable to locate folder {0} for source path {1} and destination path {2}", folderName, rootSourceFolder, rootDestinationFolder));    
            }

            // Files that exist only in the destination are kept, because PerformCopy only adds and
            // overwrites files.
            PerformCopy(sourceDirectory, destinationDirectory);
        }

        private void PerformCopy(string sourcePath, string destinationPath)
        {
            // Files are copied first, replacing any with the same name. Then each subfolder is
            // created if absent and copied recursively.
            foreach (var filePath in Directory.EnumerateFiles(sourcePath))
            {
                var fileName = Path.GetFileName(filePath);
                File.Copy(filePath, Path.Combine(destinationPath, fileName), true);
            }

            foreach (var directory in Directory.EnumerateDirectories(sourcePath))
            {
                var directoryName = Path.GetFileName(directory);
                var destinationDir = Path.Combine(destinationPath, directoryName);
                if (!Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }
                PerformCopy(directory, destinationDir);
            }
        }

        public virtual List<string> ExtractPackages(string info)
        {
            // Captures the text between each <Package> and the closing tag written as <Package/>.
            // The class mixes \S and \s, so it spans newlines. The lazy quantifier keeps
            // neighbouring blocks separate.
            var packagesRegex = new Regex(@"<Package>([\S+\n\r\s]*?)<Package/>");
            var result = new List<string>();
            foreach (Match m in packagesRegex.Matches(info))
            {
                result.Add(m.Groups[1].Value);
            }

            return result;
        }

        public virtual string ExtractVersionNumber(string info)
        {
            // A missing tag, or a value that is not four numbers, gives null.
            var versionNumberRegex = new Regex(@"<VersionNumber>(\d+.\d+.\d+.\d+)<VersionNumber/>");

            var match = versionNumberRegex.Match(info);
            if (!match.Success)
            {
                return null;
            }
            return match.Groups[1].Value;
        }

        public virtual DateTime? ExtractReleaseDate(string info)
        {
            // Only the exact yyyy-MM-dd HH:mm:ssZ form is accepted, and AdjustToUniversal yields a
            // UTC value. An impossible date such as month 13 fails TryParseExact and gives null.
            var versionNumberRegex = new Regex(@"<ReleaseDateTime>(\d\d\d\d-\d\d-\d\d \d\d:\d\d:\d\dZ)<ReleaseDateTime/>");

            var match = versionNumberRegex.Match(info);
            if (match.Success && !string.IsNullOrWhiteSpace(match.Groups[1].Value)
                && DateTime.TryParseExact(match.Groups[1].Value, "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var result))
            {
                return result;
            }
            return null;
        }

        public virtual uint? ExtractNotificationMinutesBeforeRelease(string info)
        {
            var versionNumberRegex = new Regex(@"<NotificationMinutesBefore>(\d+)<NotificationMinutesBefore/>");

            var match = versionNumberRegex.Match(info);
            if (!match.Success)
            {
                return null;
            }
            // The digit count has no limit, so a value above 4294967295 makes uint.Parse throw
            // OverflowException instead of returning null.
            return uint.Parse(match.Groups[1].Value);
        }

        public virtual string ExtractZipUrl(string info)
        {
            // Only http, https, ftp or ftps followed by "://" and non-space characters matches;
            // anything else gives null.
            var versionNumberRegex = new Regex(@"<Url>((ht|f)tp(s?)\://{1}\S+)<Url/>");

            var match = versionNumberRegex.Match(info);
            if (!match.Success)
            {
                return null;
            }
            return match.Groups[1].Value;
        }

        public virtual string ExtractIntendedFor(string info)
        {
            var versionNumberRegex = new Regex(@"<IntendedFor>(\S+)<IntendedFor/>");

            var match = versionNumberRegex.Match(info);
            if (!match.Success)
            {
                // Unlike the other extractors, a missing tag gives an empty string rather than
                // null.
                return "";
            }
            return match.Groups[1].Value;
        }


        /// <summary>
        /// Checks the files directly in rootPath first, then each subfolder depth first, and
        /// returns the first case-insensitive name match or null. Select is lazy, so FirstOrDefault
        /// stops at the first subfolder that finds the file.
        /// </summary>
        public virtual string LocateFile(string rootPath, string filename)
        {
            foreach (var filePath in Directory.EnumerateFiles(rootPath))
            {
                var name = Path.GetFileName(filePath);
                if (filename.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return Path.Combine(rootPath, name);
                }
            }

            return Directory.EnumerateDirectories(rootPath).Select(dir => LocateFile(dir, filename)).FirstOrDefault(res => res != null);
        }

        /// <summary>
        /// Searches depth first: a child folder matches when its path ends with the separator plus
        /// the name, ignoring case. Otherwise its subtree is searched before the next sibling is
        /// tried.
        /// </summary>
        private string LocateDirectory(string rootPath, string directory)
        {
            foreach (var dir in Directory.EnumerateDirectories(rootPath))
            {
                if (dir.EndsWith(Path.DirectorySeparatorChar + directory, StringComparison.InvariantCultureIgnoreCase))
                {
                    return Path.Combine(rootPath, dir);
                }

                var found = LocateDirectory(dir, directory);
                if (found != null)
                {
                    return found;
                }

            }

            return null;
        }
    }
    /// <summary>
    /// The JSON shape that GetVersionInfo reads and UpdateNotification renders.
    /// </summary>
    public class VersionInformation
    {
        public List<VersionInfoItem> VersionInfos { get; set; }
    }

    public class VersionInfoItem
    {
        public string Version { get; set; }
        public List<string> Infos { get; set; }
    }
}

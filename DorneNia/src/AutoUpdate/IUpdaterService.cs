/*
 * Declares the updater operations: reading a package list and JSON version notes from a URL,
 * downloading and unpacking a zip, stopping and starting a Windows service, comparing two version
 * strings, and finding files or folders and copying one folder over another.
 */
using System.Collections.Generic;

namespace DorneNia.AutoUpdate
{
    public interface IUpdaterService
    {
        List<UpdateInfo> GetUpdateInfo(string url, string username, string password);
        string DownloadZipPackage(UpdateInfo updateInfo, string localFolderPath, string username, string password);
        string ExstractZipFile(string zipFilePath, string password);
        void StopServices(string service);
        void StartServices(string service);

        bool IsUpdateRequired(string serviceVersion, string updateVersion);

        void ReplaceFolderContent(string rootSourceFolder, string rootDestinationFolder, string folderName);

        string LocateFile(string rootPath, string filename);

        bool FolderExist(string rootDestinationFolder, string folderName);

        VersionInformation GetVersionInfo(string versionInfoUrl, string username, string password);
    }
}

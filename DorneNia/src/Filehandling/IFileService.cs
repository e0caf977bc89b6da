/*
 * Declares file-system operations: directory and file existence checks, directory creation, and
 * reading or writing a file's text content.
 */
namespace DorneNia.Filehandling
{
    public interface IFileService
    {
        void CreateDirectoryIfNotExist(string directoryPath);
        bool DirectoryExist(string path);
        bool FileExist(string fileAndPath);
        string ReadFile(string fileAndPath);
        void WriteToFile(string fileAndPath, string content);
    }
}

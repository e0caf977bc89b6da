/*
 * Thin IFileService wrapper over System.IO, registered through the Service attribute so callers
 * depend on the interface. Exceptions from the file system are passed through to the caller.
 */
using DorneNia.Container;
using System.IO;

namespace DorneNia.Filehandling
{
    [Service(typeof(IFileService))]
    public class FileService : IFileService
    {
        public void CreateDirectoryIfNotExist(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(directoryPath);
            }
        }

        public bool FileExist(string fileAndPath)
        {
            return File.Exists(fileAndPath);
        }

        public bool DirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        public string ReadFile(string fileAndPath)
        {
            return File.ReadAllText(fileAndPath);
        }

        public void WriteToFile(string fileAndPath, string content)
        {
            // Creates the file or overwrites it completely.
            File.WriteAllText(fileAndPath, content);
        }
    }
}

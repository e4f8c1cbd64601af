// Stand-in for PCLStorage: IFolder, a folder of the device's file system, and FileSystemFolder over System.IO.
namespace PCLStorage
{
    public interface IFolder
    {
        /// <summary>
        /// The folder's full path.
        /// </summary>
        string Path { get; }
    }

    /// <summary>
    /// A folder at a path of the file system.
    /// </summary>
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }
    }
}

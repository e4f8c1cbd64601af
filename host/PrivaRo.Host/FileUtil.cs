/*
 * Keeps images as files under a root folder, which the constructor creates if it is missing. Saves
 * write the bytes into the given folder or, when none is passed, into the root. Resizing
 * re-encodes the image bytes as JPEG through ImageSharp.
 */
using System.IO;
using System.Threading.Tasks;
using PCLStorage;
using PrivaRo.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace PrivaRo.Host
{
    /// <summary>
    /// Image files in the data folder.
    /// </summary>
    public class FileUtil : IFileUtil
    {
        private readonly string rootPath;

        public FileUtil(string rootPath)
        {
            this.rootPath = rootPath;
            Directory.CreateDirectory(rootPath);
        }

        public IFolder GetRootFolder()
        {
            return new FileSystemFolder(rootPath);
        }

        public Task SaveImage(byte[] image, string fileName, IFolder folder = null)
        {
            return File.WriteAllBytesAsync(Path.Combine((folder ?? GetRootFolder()).Path, fileName), image);
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var image = Image.Load(imageData))
            using (var resized = new MemoryStream())
            {
                // Casting truncates the sizes, so 120.9 by 80.5 becomes 120 by 80.
                image.Mutate(x => x.Resize((int)width, (int)height));
                image.SaveAsJpeg(resized);
                return resized.ToArray();
            }
        }
    }
}

using System.Threading.Tasks;
using PCLStorage;

namespace PrivaRo.Abstractions
{
    /// <summary>
    /// Image files kept in the app's own folder, registered by the platform in DependencyService.
    /// </summary>
    public interface IFileUtil
    {
        /// <summary>
        /// The folder images are saved in; a saved file is at GetRootFolder().Path + "/" + fileName.
        /// </summary>
        IFolder GetRootFolder();

        Task SaveImage(byte[] image, string fileName, IFolder folder = null);

        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}

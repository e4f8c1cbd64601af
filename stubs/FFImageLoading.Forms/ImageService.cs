// Stand-in for FFImageLoading: ImageService, which loads images into the cache ahead of use.
// Nothing is drawn here (no renderer and no image cache), so preloading does nothing.
using FFImageLoading.Work;

namespace FFImageLoading
{
    public class ImageService
    {
        private static readonly ImageService instance = new ImageService();

        public static ImageService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A load of an image compiled into the app under <paramref name="resourceName"/>.
        /// </summary>
        public TaskParameter LoadCompiledResource(string resourceName)
        {
            return new TaskParameter(resourceName);
        }
    }
}

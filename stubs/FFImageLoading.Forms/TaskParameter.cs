// Stand-in for FFImageLoading: TaskParameter, one image load to run.
namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        public TaskParameter(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Loads the image into the cache without showing it: with no renderer there is no cache, so
        /// this does nothing.
        /// </summary>
        public void Preload()
        {
        }
    }
}

// Stand-in for FFImageLoading: ImageInformation, what is known of a loaded image.
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public string FilePath { get; set; }

        public int OriginalWidth { get; set; }

        public int OriginalHeight { get; set; }
    }
}

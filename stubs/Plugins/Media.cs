// Stand-in for Plugin.Media: CrossMedia, the device camera and photo gallery.
// Both answer with the picture file the setting PRIVARO_PHOTO names; with none set the user cancelled (null).
// A photo taken is stored, as the camera does, under the options' Name in the data folder's Pictures folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly MediaImplementation current = new MediaImplementation();

        public static MediaImplementation Current
        {
            get { return current; }
        }
    }

    public class MediaImplementation
    {
        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The user picks the picture PRIVARO_PHOTO names from the gallery; null when none is set.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            string picture = Picture();
            return Task.FromResult(picture == null ? null : new MediaFile(picture));
        }

        /// <summary>
        /// The user takes the picture PRIVARO_PHOTO names; it is stored under options.Name (the
        /// picture's own name if none). Null when none is set.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            string picture = Picture();
            if (picture == null)
                return Task.FromResult<MediaFile>(null);
            string folder = Path.Combine(DataFolder.Get(), "Pictures");
            Directory.CreateDirectory(folder);
            string name = string.IsNullOrEmpty(options.Name) ? Path.GetFileName(picture) : options.Name;
            string stored = Path.Combine(folder, name);
            File.Copy(picture, stored, true);
            return Task.FromResult(new MediaFile(stored));
        }

        private static string Picture()
        {
            string path = Environment.GetEnvironmentVariable("PRIVARO_PHOTO");
            if (string.IsNullOrEmpty(path))
                return null;
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
                throw new FileNotFoundException("PRIVARO_PHOTO names no file", path);
            return path;
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public PhotoSize PhotoSize { get; set; }

        /// <summary>
        /// The size in percent with PhotoSize.Custom.
        /// </summary>
        public int CustomPhotoSize { get; set; }
    }

    /// <summary>
    /// A picture file from the camera or gallery.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// A new stream reading the file.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }
}

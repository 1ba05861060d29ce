/*
 * Measures the on-disk image cache. Free space is read from the drive that holds the cache folder,
 * and the current size is the sum of every file beneath that folder.
 */
namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// Keeps the image cache in a folder under the local application data and measures it there.
    /// </summary>
    public class ImageWindowService : IImageWindowService
    {
        private readonly string _cacheDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ImageCache");

        public event Action<double>? CacheSizeChanged;

        public Task<double> GetAvailableCacheSpaceAsync()
        {
            Directory.CreateDirectory(_cacheDirectory);
            // GetFullPath makes the path absolute, so GetPathRoot gives the drive root, such as
            // C:\ or /. An empty root reports 0 free bytes.
            var root = Path.GetPathRoot(Path.GetFullPath(_cacheDirectory));
            return Task.FromResult(string.IsNullOrEmpty(root) ? 0d : (double)new DriveInfo(root).AvailableFreeSpace);
        }

        public double GetCurrentCacheSize()
        {
            if (!Directory.Exists(_cacheDirectory))
            {
                return 0d;
            }

            // Counts files in every subfolder as well. For example, files of 100 and 250 bytes
            // give 350.
            var size = (double)new DirectoryInfo(_cacheDirectory).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            return size;
        }
    }
}

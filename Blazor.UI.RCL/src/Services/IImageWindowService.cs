namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// The on-disk cache that image windows and thumbnails are kept in.
    /// </summary>
    public interface IImageWindowService
    {
        /// <summary>Raised with the new cache size in bytes when the cache grows or shrinks.</summary>
        event Action<double>? CacheSizeChanged;

        /// <summary>Bytes still free for the cache.</summary>
        Task<double> GetAvailableCacheSpaceAsync();

        /// <summary>Bytes the cache holds now.</summary>
        double GetCurrentCacheSize();
    }
}

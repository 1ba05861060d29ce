using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.Offline;

namespace Blazor.Services.Api
{
    /// <summary>
    /// Contract for the browser-side IndexedDB copy of the deep-sky catalogue, used for offline
    /// search and the seasonal observability cache.
    /// </summary>
    public interface IIndexedDbDsoService
    {
        /// <summary>
        /// Returns a scope; disposing it ends the interactive JavaScript context, so callers should
        /// wrap it in a using block.
        /// </summary>
        IDisposable UseInteractiveJsContext();
        /// <summary>
        /// Initialize IndexedDB database.
        /// </summary>
        Task<bool> InitializeAsync();
        /// <summary>
        /// Has no result, so callers cannot tell from it whether the store is ready;
        /// InitializeAsync reports that.
        /// </summary>
        Task WarmupAsync();

        /// <summary>
        /// Store all DSO objects in IndexedDB.
        /// </summary>
        Task<bool> StoreDsoDataAsync(List<OfflineDeepSkyObject> dsoObjects);

        /// <summary>
        /// Retrieve all DSO objects from IndexedDB.
        /// </summary>
        Task<List<OfflineDeepSkyObject>> GetAllDsoObjectsAsync();

        /// <summary>
        /// Search DSO objects with filtering and pagination.
        /// </summary>
        Task<DeepSkyObjectSearchResponseDto> SearchAsync(DeepSkyObjectSearchFilterDto filterDto);

        /// <summary>
        /// Get a single DSO object by ID.
        /// </summary>
        Task<OfflineDeepSkyObject> GetByIdAsync(Guid id);

        /// <summary>
        /// Clear all DSO data from IndexedDB.
        /// </summary>
        Task<bool> ClearDataAsync();

        /// <summary>
        /// Get the count of stored DSO objects.
        /// </summary>
        Task<int> GetCountAsync();

        /// <summary>
        /// Get metadata: Database version.
        /// </summary>
        Task<string> GetDatabaseVersionAsync();

        /// <summary>
        /// Set metadata: Database version.
        /// </summary>
        Task<bool> SetDatabaseVersionAsync(string version);

        /// <summary>
        /// Returns a bool, so callers learn whether the cache is usable; forceRefresh rebuilds even
        /// when a cache exists.
        /// </summary>
        Task<bool> EnsureSeasonalObservabilityCacheAsync(
            DeepSkyObjectSearchFilterDto filterDto,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Only queues the build; the returned task gives no sign that the cache is ready.
        /// </summary>
        Task QueueSeasonalObservabilityCacheBuildAsync(
            ObservatoryDto observatory,
            int coverageDays,
            SeasonalObservabilityBuildOptions? buildOptions = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The cache is keyed by observatory, so deleting one leaves the caches of other
        /// observatories in place.
        /// </summary>
        Task DeleteSeasonalObservabilityCacheAsync(
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default);

        Task<SeasonalObservabilityCacheInfo> GetSeasonalObservabilityCacheInfoAsync(
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Keys are dates between startDate and endDate; a day without a cached entry has no key.
        /// </summary>
        Task<IReadOnlyDictionary<DateTime, SeasonalCachedImagingDay>> GetCachedImagingDayLookupAsync(
            DeepSkyObjectDto dso,
            ObservatoryDto observatory,
            DateTime startDate,
            DateTime endDate,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Diagnostics are read synchronously from memory and kept until
        /// ClearPerformanceDiagnostics is called.
        /// </summary>
        IReadOnlyList<DsoPerformanceDiagnosticEntry> GetPerformanceDiagnostics();

        void ClearPerformanceDiagnostics();

        /// <summary>
        /// Synchronous, so it can be called from UI handlers that have no token of their own.
        /// </summary>
        void CancelSeasonalObservabilityCacheBuild();
    }
}

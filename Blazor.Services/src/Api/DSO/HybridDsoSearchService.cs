/*
 * Sends each deep-sky call to one of two sources. Both search methods first ask
 * UseOfflineStoreAsync, which checks the configuration switch and keeps a positive readiness
 * answer from the IndexedDB service. They then search the local store or hand the call to the
 * online service, and every other member forwards straight to the online
 * DeepSkyObjectSearchApiService. For the offline path, the nearby search has to rebuild its plain
 * arguments into a full filter DTO, because the local store takes only a filter. The readiness
 * flag is the only mutable state.
 */
using Blazor.Services.Api.DSO.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.Enums;

namespace Blazor.Services.Api.DSO
{
    /// <summary>
    /// Deep-sky search that answers from the offline IndexedDB catalogue when it is enabled
    /// ("OfflineDatabase:EnableOfflineDatabase", on unless configuration turns it off) and ready
    /// (IIndexedDbDsoService.InitializeAsync reports a filled store), and from the backend
    /// otherwise. Only the searches have an offline answer; lookups, saved filters and chart data
    /// always go to the backend.
    /// </summary>
    public class HybridDsoSearchService : IDeepSkyObjectSearchApiService
    {
        /// <summary>
        /// Receives every non-search call, and every search made while the offline store is
        /// switched off or not yet ready.
        /// </summary>
        private readonly DeepSkyObjectSearchApiService _onlineService;
        private readonly IIndexedDbDsoService _indexedDbDsoService;
        private readonly IConfiguration _configuration;
        private readonly ILogger<HybridDsoSearchService> _logger;
        /// <summary>
        /// Stays false until InitializeAsync returns true; once true, it is never assigned again.
        /// </summary>
        private bool _offlineStoreReady;

        public HybridDsoSearchService(
            DeepSkyObjectSearchApiService onlineService,
            IIndexedDbDsoService indexedDbDsoService,
            IConfiguration configuration,
            ILogger<HybridDsoSearchService> logger)
        {
            _onlineService = onlineService;
            _indexedDbDsoService = indexedDbDsoService;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// A store found ready stays ready for this instance; a store not ready yet is asked
        /// again on the next search, since the catalogue may finish loading in between.
        /// </summary>
        private async Task<bool> UseOfflineStoreAsync()
        {
            // The setting is read on every call, before the store is touched. A missing key counts
            // as true, so the offline path is on unless configuration turns it off.
            if (!_configuration.GetValue("OfflineDatabase:EnableOfflineDatabase", defaultValue: true))
            {
                return false;
            }

            if (!_offlineStoreReady)
            {
                // Until it reports ready, InitializeAsync is called again on each search.
                _offlineStoreReady = await _indexedDbDsoService.InitializeAsync();
            }

            return _offlineStoreReady;
        }

        public async Task<DeepSkyObjectSearchResponseDto> SearchDeepSkyObjectsAsync(DeepSkyObjectSearchFilterDto filterDto, CancellationToken cancellationToken = default)
        {
            if (await UseOfflineStoreAsync())
            {
                _logger.LogDebug("Searching deep sky objects in the offline store");
                // The offline answer is returned as it is; nothing here falls back to the backend
                // if it is empty, and exceptions from the local search propagate.
                return await _indexedDbDsoService.SearchAsync(filterDto);
            }

            return await _onlineService.SearchDeepSkyObjectsAsync(filterDto, cancellationToken);
        }

        /// <summary>
        /// Offline, the same nearby filter the backend search gets is run on the local store: RA
        /// goes in as hours, the radius in degrees, page 1 of maxResults.
        /// </summary>
        public async Task<List<DeepSkyObjectSearchResultDto>?> SearchNearbyAsync(
            double ra, double dec, double radiusDegrees = 5.0, int maxResults = 50,
            bool sortByDistance = true, PopularityLevel? popularityFilter = null, CancellationToken cancellationToken = default)
        {
            if (!await UseOfflineStoreAsync())
            {
                return await _onlineService.SearchNearbyAsync(ra, dec, radiusDegrees, maxResults, sortByDistance, popularityFilter, cancellationToken);
            }

            var filter = new DeepSkyObjectSearchFilterDto();
            // Reset runs before the nearby, popularity and paging values are set, so it cannot
            // overwrite them.
            filter.Reset();
            // RA is divided by 15 because 24 hours cover 360 degrees; for example, ra = 150.0
            // gives CenterRA = 10.0 hours. Dec and the radius stay in degrees.
            filter.SearchNearby = new SearchNearbyDto
            {
                IsActive = true,
                CenterRA = ra / 15.0,
                CenterDec = dec,
                SearchRadiusDegrees = radiusDegrees,
                SortByDistanceAscending = sortByDistance
            };

            // Without a popularity filter, the filter keeps whatever value Reset left in it.
            if (popularityFilter.HasValue)
            {
                filter.PopularityFilter = popularityFilter.Value;
            }

            // Page 1 with PageSize set to maxResults limits the offline answer to the first
            // maxResults ranked objects, which is 50 by default.
            filter.Page = 1;
            filter.PageSize = maxResults;

            var response = await _indexedDbDsoService.SearchAsync(filter);
            // A null Results becomes an empty list, so the offline path never returns null,
            // although this method's return type allows null.
            return response.Results ?? new List<DeepSkyObjectSearchResultDto>();
        }

        public Task<DeepSkyObjectDto?> GetDeepSkyObjectByIdAsync(int id, CancellationToken cancellationToken = default)
            => _onlineService.GetDeepSkyObjectByIdAsync(id, cancellationToken);

        public Task<List<string>> GetConstellationsAsync(CancellationToken cancellationToken = default)
            => _onlineService.GetConstellationsAsync(cancellationToken);

        public Task<List<string>> GetObjectTypesAsync(CancellationToken cancellationToken = default)
            => _onlineService.GetObjectTypesAsync(cancellationToken);

        public Task<List<string>> GetCatalogsAsync(CancellationToken cancellationToken = default)
            => _onlineService.GetCatalogsAsync(cancellationToken);

        public Task<List<ConstellationDisplayDto>> GetConstellationsDisplayAsync(CancellationToken cancellationToken = default)
            => _onlineService.GetConstellationsDisplayAsync(cancellationToken);

        public Task<List<ObjectTypeDisplayDto>> GetObjectTypesDisplayAsync(bool baseTypesOnly = false)
            => _onlineService.GetObjectTypesDisplayAsync(baseTypesOnly);

        public Task<List<SavedFilterDto>> GetSavedFiltersAsync(QuickFilterType? filterType = null)
            => _onlineService.GetSavedFiltersAsync(filterType);

        public Task<SavedFilterDto?> GetSavedFilterAsync(Guid id)
            => _onlineService.GetSavedFilterAsync(id);

        /// <summary>
        /// The ! only adapts the online result to this interface's non-nullable return type; the
        /// value passes through unchanged.
        /// </summary>
        public async Task<SavedFilterDto> CreateSavedFilterAsync(CreateSavedFilterDto request)
            => (await _onlineService.CreateSavedFilterAsync(request))!;

        public async Task<SavedFilterDto> UpdateSavedFilterAsync(Guid id, UpdateSavedFilterDto request)
            => (await _onlineService.UpdateSavedFilterAsync(id, request))!;

        public Task<bool> DeleteSavedFilterAsync(Guid id)
            => _onlineService.DeleteSavedFilterAsync(id);

        /// <summary>
        /// The ! only silences the nullability warning; a null chartDataRequest is still passed on
        /// as null.
        /// </summary>
        public async Task<Dictionary<Guid, BatchChartDataResponseDto>?> GetChartDataBatchAsync(List<Guid> dsoIds, BatchChartDataRequestDto? chartDataRequest, CancellationToken cancellationToken = default)
            => await _onlineService.GetChartDataBatchAsync(dsoIds, chartDataRequest!, cancellationToken);
    }
}

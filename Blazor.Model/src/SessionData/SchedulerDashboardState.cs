using Shared.Model.DTO.Settings;
using ObservatoryDto = Shared.Model.DTO.Settings.ObservatoryDto;
using EquipmentDto = Shared.Model.DTO.Settings.EquipmentDto;
using SchedulerConfigurationDto = Shared.Model.DTO.Scheduler.SchedulerConfigurationDto;
using ScheduledTargetDto = Shared.Model.DTO.Scheduler.ScheduledTargetDto;

namespace Blazor.Model.SessionData
{
    /// <summary>
    /// Nothing here ties CurrentPage to PageSize or the target count; callers must reset paging
    /// when filters change.
    /// </summary>
    public class SchedulerDashboardState
    {
        // Selection filters
        public Guid? SelectedClientId { get; set; }
        public Guid? SelectedObservatoryId { get; set; }
        public Guid? SelectedEquipmentId { get; set; }
        public DateTime? SelectedDate { get; set; }

        // UI expansion state
        public string ActiveTab { get; set; } = "schedule";
        public bool WeatherExpanded { get; set; }
        public bool HideImages { get; set; }
        
        // Target filtering and sorting
        public string TargetSearchText { get; set; } = "";
        public string CurrentSortField { get; set; } = "Priority";
        public bool SortAscending { get; set; } = true;
        public string TargetStatusFilter { get; set; } = "All";
        
        // Pagination state
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        
        // View mode
        public string ViewMode { get; set; } = "normal";

        // Cached data with metadata for smart refresh
        public List<ObservatoryDto>? CachedObservatories { get; set; }
        public List<EquipmentDto>? CachedEquipment { get; set; }
        public List<SchedulerConfigurationDto>? CachedConfigurations { get; set; }
        public List<ScheduledTargetDto>? CachedTargets { get; set; }
        
        // Track what combination of filters the cached targets are for
        public Guid? CachedTargetsObservatoryId { get; set; }
        public Guid? CachedTargetsEquipmentId { get; set; }
        
        // Cache timestamp - used to determine if cached data is still valid
        public DateTime? DataCacheTime { get; set; }
        /// <summary>
        /// Not read by the cache checks; only DataCacheTime governs freshness.
        /// </summary>
        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

        // Cache is considered valid for 5 minutes - refresh only if older
        public const int CacheValidMinutes = 5;

        public bool IsCacheValid
        {
            // Strict less-than: an entry exactly five minutes old is already stale. A null
            // DataCacheTime is never valid, so ClearCache alone forces a reload. Uses UtcNow, so
            // DataCacheTime must be set in UTC too.
            get => DataCacheTime.HasValue && 
                   (DateTime.UtcNow - DataCacheTime.Value).TotalMinutes < CacheValidMinutes;
        }

        // Check if cached targets match current observatory/equipment filters
        public bool AreCachedTargetsValid(Guid? observatoryId, Guid? equipmentId)
        {
            // Null filters count as a match only when the cached ids are also null, so targets
            // loaded for "all equipment" never serve a specific equipment, and the reverse.
            return IsCacheValid &&
                   CachedTargets != null &&
                   CachedTargetsObservatoryId == observatoryId &&
                   CachedTargetsEquipmentId == equipmentId;
        }

        public void ClearCache()
        {
            CachedObservatories = null;
            CachedEquipment = null;
            CachedConfigurations = null;
            CachedTargets = null;
            CachedTargetsObservatoryId = null;
            CachedTargetsEquipmentId = null;
            // Clearing the timestamp is enough to fail IsCacheValid; the lists are nulled so stale
            // data cannot be read by callers that skip the check.
            DataCacheTime = null;
        }
    }
}

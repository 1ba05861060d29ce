using System;
using System.Collections.Generic;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget
{
    /// <summary>
    /// Paged search over a user's targets. Skip gives the offset and MaxResults the page size. For
    /// example, Skip 200 with MaxResults 100 returns the third page.
    /// </summary>
    public class TargetSearchRequest
    {
        public string? SearchText { get; set; }
        
        /// <summary>
        /// Selected target list identifiers to include in the search results.
        /// </summary>
        public List<Guid> TargetListIds { get; set; } = new List<Guid>();
        
        /// <summary>
        /// Selected observatory identifiers to include in the search results.
        /// </summary>
        public List<Guid> ObservatoryIds { get; set; } = new List<Guid>();
        
        /// <summary>
        /// Selected equipment identifiers to include in the search results.
        /// </summary>
        public List<Guid> EquipmentIds { get; set; } = new List<Guid>();
        
        /// <summary>
        /// Object type names to include.
        /// </summary>
        public List<string> ObjectTypes { get; set; } = new List<string>();
        
        /// <summary>
        /// The priority and magnitude bounds are optional, with null meaning unbounded. Empty lists
        /// apply no restriction on their field.
        /// </summary>
        public int? MinPriority { get; set; }
        public int? MaxPriority { get; set; }
        public double? MagnitudeMin { get; set; }
        public double? MagnitudeMax { get; set; }
        public List<ECameraFilter> CameraFilters { get; set; } = new List<ECameraFilter>();
        public int MaxResults { get; set; } = 100;
        public int Skip { get; set; } = 0;
    }
}

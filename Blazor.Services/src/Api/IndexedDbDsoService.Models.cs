using System.Linq.Expressions;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api;

/// <summary>
/// The working types of the offline search and of the seasonal observability cache.
/// </summary>
public partial class IndexedDbDsoService
{
    /// <summary>
    /// One object on its way through a search, with what the search computed for it.
    /// </summary>
    internal sealed class OfflineDeepSkyObjectQueryWrapper
    {
        public OfflineDeepSkyObject DeepSkyObject { get; set; } = null!;
        public string? Name { get; set; }
        public int ExactMatchRank { get; set; }
        public double RelevanceScore { get; set; }
        public int? ObservableMinutes { get; set; }
        public DateTime? NextObservableDate { get; set; }
        public double? TimeSinceOppositionMonths { get; set; }
    }

    /// <summary>
    /// An object with its lower-cased search texts, built once for the search index.
    /// </summary>
    internal sealed class OfflineDeepSkyObjectSearchEntry
    {
        private string[]? _compactAdjacentTermKeys;

        public OfflineDeepSkyObject DeepSkyObject { get; set; } = null!;
        public string IdentifierLower { get; set; } = string.Empty;
        public string SearchVectorLower { get; set; } = string.Empty;
        public string SearchableText { get; set; } = string.Empty;
        public string CompactIdentifierKey { get; set; } = string.Empty;
        public string[] Tokens { get; set; } = Array.Empty<string>();
        public string Name => DeepSkyObject.Identifier;

        /// <summary>
        /// The compact keys of up to three adjacent terms of the search vector, computed on first
        /// use and kept.
        /// </summary>
        public IReadOnlyList<string> GetCompactAdjacentTermKeys() =>
            _compactAdjacentTermKeys ??= BuildCompactAdjacentTermKeys(SearchVectorLower).Distinct(StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Posting lists hold positions in Entries, ascending.
    /// </summary>
    internal sealed class NativeDsoSearchIndex
    {
        public List<OfflineDeepSkyObjectSearchEntry> Entries { get; set; } = new();
        public Dictionary<string, int[]> ExactTokenIndex { get; set; } = new(StringComparer.Ordinal);
        public Dictionary<string, int[]> CompactCatalogIndex { get; set; } = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// The whole ranked result of the latest search, so further pages come from memory.
    /// </summary>
    internal sealed class CachedSearchResult
    {
        public string SearchSignature { get; set; } = string.Empty;
        public List<OfflineDeepSkyObjectQueryWrapper> Results { get; set; } = new();
        public Dictionary<Guid, BatchChartDataResponseDto> ChartData { get; set; } = new();
        public int TotalCount { get; set; }
        public DateTime CachedAtUtc { get; set; }
    }

    /// <summary>
    /// Kept beside the gzip data file of the native store.
    /// </summary>
    internal sealed class NativeDsoStoreManifest
    {
        public int Count { get; set; }
        public string? DatabaseVersion { get; set; }
        public DateTime StoredUtc { get; set; }
    }

    /// <summary>
    /// A declination band and the RA span (degrees) observable in it.
    /// </summary>
    internal sealed class DeclinationDependentRADecRange
    {
        public double MinDec { get; set; }
        public double MaxDec { get; set; }
        public double MinRA { get; set; }
        public double MaxRA { get; set; }
    }

    /// <summary>
    /// One night's astronomical darkness, in UTC and in local sidereal hours.
    /// </summary>
    internal sealed class SeasonalNightWindow
    {
        public DateTime StartUtc { get; set; }
        public DateTime EndUtc { get; set; }
        public DateTime MidpointUtc { get; set; }
        public double StartLocalSiderealHours { get; set; }
        public double EndLocalSiderealHours { get; set; }
        public double MoonIlluminationFraction { get; set; }

        /// <summary>
        /// Whole minutes of darkness; 0 for the empty window of a night without darkness.
        /// </summary>
        public int DarkMinutes => Math.Max(0, (int)Math.Round((EndUtc - StartUtc).TotalMinutes));
    }

    /// <summary>
    /// The grids of a cache build: object-major, one cell per object and day.
    /// </summary>
    internal sealed class SeasonalBuildState
    {
        public DateTime CoverageStartDate { get; set; }
        public int TargetDayCount { get; set; }
        public string DatabaseVersion { get; set; } = string.Empty;
        public bool UsesCustomHorizon { get; set; }
        public bool IncludesMoonPhase { get; set; }
        public bool IncludesMoonDistance { get; set; }
        public bool RequiresExactSteppedEvaluation { get; set; }
        public ushort[] ObservableMinutesGrid { get; set; } = Array.Empty<ushort>();
        public ushort[]? MoonDistanceGrid { get; set; }
        public ushort[]? MoonIlluminationByDay { get; set; }
        public int CompletedDays { get; set; }
    }

    /// <summary>
    /// The stored seasonal cache: per kept object a Guid and one little-endian ushort of minutes
    /// per day, moon illumination per day and moon distance per object and day.
    /// </summary>
    internal sealed class SeasonalObservabilityCacheEnvelope
    {
        /// <summary>
        /// Readers accept versions 2 to 4; envelopes are written as 4.
        /// </summary>
        public int SchemaVersion { get; set; } = 4;
        public string ObservatorySignature { get; set; } = string.Empty;
        public string CoverageStartDate { get; set; } = string.Empty;
        public string CoverageEndDate { get; set; } = string.Empty;
        public string? DatabaseVersion { get; set; }
        public DateTime GeneratedAtUtc { get; set; }
        public int DayCount { get; set; }
        public int EntryCount { get; set; }
        public bool UsesCustomHorizon { get; set; }
        public bool UsesPreciseSteppedEvaluation { get; set; }
        public bool IncludesMoonPhase { get; set; }
        public bool IncludesMoonDistance { get; set; }
        public byte[] EntryData { get; set; } = Array.Empty<byte>();
        public byte[] MoonIlluminationData { get; set; } = Array.Empty<byte>();
        public byte[] MoonDistanceEntryData { get; set; } = Array.Empty<byte>();
    }

    /// <summary>
    /// Exact custom-horizon minutes of one object over a requested range.
    /// </summary>
    internal sealed class SeasonalExactObservabilityEntry
    {
        public int TotalMinutes { get; set; }

        /// <summary>
        /// Night offset of the first observable night, -1 when none.
        /// </summary>
        public int NextObservableDayOffset { get; set; } = -1;
    }

    internal sealed class SeasonalExactObservabilityCacheEnvelope
    {
        /// <summary>
        /// Readers accept version 2 only.
        /// </summary>
        public int SchemaVersion { get; set; } = 2;
        public string ObservatorySignature { get; set; } = string.Empty;
        public string AnchorDate { get; set; } = string.Empty;
        public int RequestedDays { get; set; }
        public DateTime GeneratedAtUtc { get; set; }
        public Dictionary<Guid, SeasonalExactObservabilityEntry> Entries { get; set; } = new();
    }

    internal sealed class SeasonalSingleDayCacheMetrics
    {
        public int ObservableMinutes { get; set; }
        public double? MinimumMoonDistanceDegrees { get; set; }
    }

    /// <summary>
    /// Runs its action once, on the first Dispose.
    /// </summary>
    private sealed class InteractiveJsContextScope : IDisposable
    {
        private Action? _onDispose;

        public InteractiveJsContextScope(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }

    /// <summary>
    /// Swaps one lambda parameter for another, so two lambdas can share a body.
    /// </summary>
    private sealed class ParameterReplacer : ExpressionVisitor
    {
        private readonly ParameterExpression _oldParameter;
        private readonly ParameterExpression _newParameter;

        public ParameterReplacer(ParameterExpression oldParameter, ParameterExpression newParameter)
        {
            _oldParameter = oldParameter;
            _newParameter = newParameter;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return node == _oldParameter ? _newParameter : base.VisitParameter(node);
        }
    }
}

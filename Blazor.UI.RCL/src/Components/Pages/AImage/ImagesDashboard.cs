/*
 * Declares an injected string localizer and the small nested types the images dashboard works
 * with. These are a cache snapshot struct with hand-written member-wise equality and an
 * eight-value deconstructor, a record struct for a capture goal profile, and two sealed records
 * that bundle related values. Each nested type is immutable, so once built, instances can be
 * compared and passed around without changing.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.JSInterop;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.ProgressBar;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public partial class ImagesDashboard : ApplicationComponentBase
{
    /// <summary>
    /// Blazor sets injected properties before the component's lifecycle methods run, so the
    /// default! initializer only silences the nullable warning until then.
    /// </summary>
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    private readonly partial struct LibraryBaseCacheSnapshot : IEquatable<LibraryBaseCacheSnapshot>
    {
        /// <summary>
        /// Four list members go through the default comparer, which calls each list's own Equals
        /// instead of comparing elements, and four ints use ==; the &amp;&amp; chain stops at the
        /// first mismatch.
        /// </summary>
        public bool Equals(LibraryBaseCacheSnapshot other)
        {
            return EqualityComparer<IReadOnlyList<string>>.Default.Equals(ahtc, other.ahtc)
                && EqualityComparer<IReadOnlyList<LibraryBasicFilterChoice>>.Default.Equals(ahtd, other.ahtd)
                && EqualityComparer<IReadOnlyList<LibraryBasicFilterChoice>>.Default.Equals(ahte, other.ahte)
                && EqualityComparer<IReadOnlyList<LibraryBasicFilterChoice>>.Default.Equals(ahtf, other.ahtf)
                && ahtg == other.ahtg
                && ahth == other.ahth
                && ahti == other.ahti
                && ahtj == other.ahtj;
        }

        /// <summary>
        /// Allows positional unpacking such as var (filters, clients, observatories, equipment,
        /// total, cloudBacked, cloudOnly, localOnly) = snapshot; the out parameters fill in this
        /// order.
        /// </summary>
        public void Deconstruct(
            out IReadOnlyList<string> AvailableFilters,
            out IReadOnlyList<LibraryBasicFilterChoice> Clients,
            out IReadOnlyList<LibraryBasicFilterChoice> Observatories,
            out IReadOnlyList<LibraryBasicFilterChoice> Equipment,
            out int TotalRows,
            out int CloudBackedRows,
            out int CloudOnlyRows,
            out int LocalOnlyRows)
        {
            AvailableFilters = this.AvailableFilters;
            Clients = this.Clients;
            Observatories = this.Observatories;
            Equipment = this.Equipment;
            TotalRows = this.TotalRows;
            CloudBackedRows = this.CloudBackedRows;
            CloudOnlyRows = this.CloudOnlyRows;
            LocalOnlyRows = this.LocalOnlyRows;
        }
    }

    /// <summary>
    /// Record struct equality covers all six members, so two profiles match only when filter,
    /// label, exposure, gain, offset and binning are all equal.
    /// </summary>
    private readonly record struct LibraryAssignmentGoalProfile(string NormalizedFilter, string FilterLabel, int ExposureSeconds, int Gain, int Offset, int Binning) : IEquatable<LibraryAssignmentGoalProfile>
    {
        public string NormalizedFilter { get; init; } = NormalizedFilter;
        public string FilterLabel { get; init; } = FilterLabel;
        public int ExposureSeconds { get; init; } = ExposureSeconds;
        public int Gain { get; init; } = Gain;
        public int Offset { get; init; } = Offset;
        public int Binning { get; init; } = Binning;
    }

    /// <summary>
    /// Keeps a file path, a deletion flag and the cloud download result together; as a record it
    /// compares by value.
    /// </summary>
    private sealed record CaptureMetricAnalysisSource(
        string FilePath,
        bool DeleteWhenDone,
        CapturedImageOriginalDownloadResult CloudDownloadResult);

    /// <summary>
    /// Protected, so derived types can use it too; it pairs one label with its read-only list of
    /// calibration entries.
    /// </summary>
    protected sealed record LocalCalibrationGroup(
        string Label,
        IReadOnlyList<LocalCalibrationLibraryEntry> Entries);
}

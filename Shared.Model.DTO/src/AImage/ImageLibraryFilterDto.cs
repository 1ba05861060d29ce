/*
 * Holds the saved state of the image library quick filters, and the fixed QuickFilterType value
 * under which that state is stored. Every selection is kept as a string with a default, so a new
 * instance stands for "no filtering". The contract class converts one integer into the enum in a
 * single place, which lets producers and readers of saved filters agree on that type.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.AImage;

public sealed class ImageLibraryQuickFilterDto
{
    /// <summary>
    /// Stored with the other settings; the class itself never reads or changes it.
    /// </summary>
    public int Version { get; set; }

    public string SearchText { get; set; } = string.Empty;
    public string SelectedTargetId { get; set; } = string.Empty;
    public string SelectedFilterName { get; set; } = string.Empty;
    public string SelectedClientId { get; set; } = string.Empty;
    public string SelectedObservatoryId { get; set; } = string.Empty;
    public string SelectedEquipmentId { get; set; } = string.Empty;
    public string SourceFilter { get; set; } = "All";
    public string ReviewMode { get; set; } = "Classic";
    public string SortMode { get; set; } = "Newest";
    public string GroupMode { get; set; } = "None";
    public string ViewPresetKey { get; set; } = string.Empty;
    public string ColumnSearchText { get; set; } = string.Empty;
    public string ColumnGroupBy { get; set; } = "none";
    public string ColumnSortBy { get; set; } = "datetime";
    public bool ColumnSortDescending { get; set; } = true;
    /// <summary>
    /// "__all" is the default for the column choice filters, while the numeric range filters below
    /// default to empty text.
    /// </summary>
    public string ColumnStatusFilter { get; set; } = "__all";
    public string ColumnCalibrationFilter { get; set; } = "__all";
    public string ColumnGradeBandFilter { get; set; } = "__all";
    public string ColumnFilterFilter { get; set; } = "__all";
    public string ColumnImagingGoalFilter { get; set; } = "__all";
    public string ColumnClientFilter { get; set; } = "__all";
    public string ColumnTargetFilter { get; set; } = "__all";
    public string ColumnLocalAvailabilityFilter { get; set; } = "__all";
    public string ColumnCloudAvailabilityFilter { get; set; } = "__all";
    /// <summary>
    /// The min and max bounds are kept as raw text, so any parsing or range check happens where
    /// they are read.
    /// </summary>
    public string ColumnMinHfrFilter { get; set; } = string.Empty;
    public string ColumnMaxHfrFilter { get; set; } = string.Empty;
    public string ColumnMinStarsFilter { get; set; } = string.Empty;
    public string ColumnMaxStarsFilter { get; set; } = string.Empty;
    public string ColumnMinEccFilter { get; set; } = string.Empty;
    public string ColumnMaxEccFilter { get; set; } = string.Empty;
    public string ColumnMinMedianFilter { get; set; } = string.Empty;
    public string ColumnMaxMedianFilter { get; set; } = string.Empty;
    public bool LinkedOnly { get; set; }
    public bool AcceptedOnly { get; set; }
    public bool HideCalibrationFrames { get; set; }
}

public static class ImageLibrarySavedFilterContract
{
    /// <summary>
    /// Casting an integer to an enum works even when the enum declares no member with that value,
    /// so this number and its uses must stay in step.
    /// </summary>
    public const int QuickFilterTypeValue = 100;

    public static QuickFilterType FilterType => (QuickFilterType)QuickFilterTypeValue;

    /// <summary>
    /// Compares against the same cast as FilterType, so the two always agree on the value 100.
    /// </summary>
    public static bool IsImageLibraryFilterType(QuickFilterType filterType)
        => filterType == (QuickFilterType)QuickFilterTypeValue;
}

/*
 * Holds aggregate numbers about an image library, and per-filter totals in string-keyed
 * dictionaries. The dictionaries use the default comparer, which is case-sensitive, so filter
 * names that differ only in case are separate keys.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.AImage;

public class ImageStatisticsDto
{
    public int TotalImages { get; set; }
    public int DistinctTargets { get; set; }
    public int DistinctFilters { get; set; }
    public int DistinctInstruments { get; set; }
    public int DistinctCameras { get; set; }
    public int DistinctTelescopes { get; set; }
    public int DistinctObservers { get; set; }
    /// <summary>
    /// The oldest and newest dates are nullable, unlike the counts and totals, which default to
    /// zero.
    /// </summary>
    public DateTime? OldestImageDate { get; set; }
    public DateTime? NewestImageDate { get; set; }
    public double AverageExposureTime { get; set; }
    public double TotalExposureHours { get; set; }
    public long TotalStorageBytes { get; set; }
}

public class FilterExposureSummaryDto
{
    public Dictionary<string, double> FilterExposures { get; set; } = new();
}

public class FilterValueSummaryDto
{
    public Dictionary<string, double> FilterValues { get; set; } = new();
}

/*
 * Collects optional search criteria for AstroBin image queries, plus paging values.
 */
using System;

namespace Shared.Model.DTO.AstroBin;

public class AstroBinSearchFilterDto
{
    public string? Subject { get; set; }
    public string? User { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public double? RightAscension { get; set; }
    public double? Declination { get; set; }
    /// <summary>
    /// Defaults to 1.0 even when no coordinates are given; Limit defaults to 25 and Offset to 0.
    /// </summary>
    public double? SearchRadius { get; set; } = 1.0;
    public DateTime? UploadedFrom { get; set; }
    public DateTime? UploadedTo { get; set; }
    public int Limit { get; set; } = 25;
    public int Offset { get; set; }
    /// <summary>
    /// Nullable, so it can be left unset as well as set to true or false.
    /// </summary>
    public bool? OnlySolved { get; set; }
}

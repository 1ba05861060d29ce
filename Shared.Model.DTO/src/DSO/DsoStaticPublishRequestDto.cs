namespace Shared.Model.DTO.DSO;

/// <summary>
/// Request to publish the static DSO file; the version is optional.
/// </summary>
public class DsoStaticPublishRequestDto
{
    /// <summary>
    /// Optional database version string baked into the file (e.g. "1.3.2").
    /// </summary>
    public string? DatabaseVersion { get; set; }
}

public class DsoStaticPublishResultDto
{
    /// <summary>Human-readable result message.</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>Number of DSO objects written to the output file.</summary>
    public int ObjectCount { get; set; }

    /// <summary>Final file size in bytes.</summary>
    public long FileSizeBytes { get; set; }

    /// <summary>UTC timestamp of the export.</summary>
    public DateTime GeneratedAt { get; set; }

    /// <summary>Path the file was written to (for operator reference).</summary>
    public string FilePath { get; set; } = "/data/dso-data.json";

    /// <summary>
    /// Empty, not null, when no version was given.
    /// </summary>
    public string DatabaseVersion { get; set; } = string.Empty;
}

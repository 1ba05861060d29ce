using Shared.Model.DTO.CloudStorage;

namespace Blazor.Model.AImage;

/// <summary>
/// One reusable local master calibration entry in the app-managed library.
/// </summary>
/// <remarks>
/// <para>
/// The library stores curated master frame file paths plus the match metadata used to decide
/// approximate applicability for new first-batch FITS/XISF captures.
/// </para>
/// </remarks>
public sealed class LocalCalibrationLibraryEntry
{
    /// <summary>
    /// Every new instance gets a fresh Guid, so building an entry without copying an existing Id
    /// yields a distinct entry. IsEnabled defaults to true, so new entries are eligible for
    /// matching at once.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Curated master frame kind such as bias, dark, flat, or dark-flat.
    /// </summary>
    public CloudCaptureFrameTypeDto FrameType { get; set; }

    /// <summary>
    /// Absolute local path to the curated master frame.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// File name shown in UI summaries.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// Display label shown in the workflow and library management UI.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Optional calibrator/equipment bucket, for example QSI-683.
    /// </summary>
    public string? EquipmentName { get; set; }

    /// <summary>
    /// Optional filter-wheel station, for example L/R/G/B or L-PRO station 1.
    /// </summary>
    public string? FilterName { get; set; }

    /// <summary>
    /// Optional source camera name.
    /// </summary>
    public string? CameraName { get; set; }

    /// <summary>
    /// Optional source telescope name.
    /// </summary>
    public string? TelescopeName { get; set; }

    /// <summary>
    /// Optional calibration exposure time in seconds.
    /// </summary>
    public double? ExposureTimeSeconds { get; set; }

    /// <summary>
    /// Optional calibration gain value.
    /// </summary>
    public int? Gain { get; set; }

    /// <summary>
    /// Optional calibration offset value.
    /// </summary>
    public int? Offset { get; set; }

    /// <summary>
    /// Optional calibration binning value.
    /// </summary>
    public int? Binning { get; set; }

    /// <summary>
    /// Optional calibration sensor temperature.
    /// </summary>
    public double? SensorTemperature { get; set; }

    /// <summary>
    /// Optional calibration width.
    /// </summary>
    public int? ImageWidth { get; set; }

    /// <summary>
    /// Optional calibration height.
    /// </summary>
    public int? ImageHeight { get; set; }

    /// <summary>
    /// Optional calibration bit depth.
    /// </summary>
    public int? BitDepth { get; set; }

    /// <summary>
    /// Optional effective-from timestamp.
    /// </summary>
    public DateTime? EffectiveFromUtc { get; set; }

    /// <summary>
    /// Optional effective-through timestamp.
    /// </summary>
    public DateTime? EffectiveToUtc { get; set; }

    /// <summary>
    /// Optional human notes for the curated master.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Whether the curated master is currently eligible for matching.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// UTC timestamp when the library entry was created.
    /// </summary>
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Optional UTC timestamp when the library entry was last updated.
    /// </summary>
    public DateTime? UpdatedUtc { get; set; }
}

/// <summary>
/// Result payload for curated local master-library registration attempts.
/// </summary>
public sealed class LocalCalibrationRegistrationResult
{
    /// <summary>
    /// Successfully registered curated masters.
    /// </summary>
    public List<LocalCalibrationLibraryEntry> RegisteredEntries { get; set; } = [];

    /// <summary>
    /// Human-readable skips such as ignored image captures or missing metadata.
    /// </summary>
    public List<string> SkippedMessages { get; set; } = [];
}

/// <summary>
/// Match request describing a just-downloaded light capture and any explicit master overrides.
/// </summary>
/// <remarks>
/// <para>
/// The client supplies the selected primary file path plus any remote-cache overrides.
/// The Blazor-side library service then compares the request against the curated master library.
/// </para>
/// </remarks>
public sealed class LocalCalibrationMatchRequest
{
    /// <summary>
    /// Absolute path to the downloaded primary light capture.
    /// </summary>
    public string? SourceFilePath { get; set; }

    /// <summary>
    /// Optional explicit filter-station override, typically from remote cache data.
    /// </summary>
    public string? FilterName { get; set; }

    /// <summary>
    /// Optional explicit camera override.
    /// </summary>
    public string? CameraName { get; set; }

    /// <summary>
    /// Optional explicit telescope override.
    /// </summary>
    public string? TelescopeName { get; set; }

    /// <summary>
    /// Optional explicit exposure override in seconds.
    /// </summary>
    public double? ExposureTimeSeconds { get; set; }

    /// <summary>
    /// Optional explicit gain override.
    /// </summary>
    public int? Gain { get; set; }

    /// <summary>
    /// Optional explicit offset override.
    /// </summary>
    public int? Offset { get; set; }

    /// <summary>
    /// Optional explicit binning override.
    /// </summary>
    public int? Binning { get; set; }

    /// <summary>
    /// Optional explicit sensor temperature override.
    /// </summary>
    public double? SensorTemperature { get; set; }

    /// <summary>
    /// Optional explicit width override.
    /// </summary>
    public int? ImageWidth { get; set; }

    /// <summary>
    /// Optional explicit height override.
    /// </summary>
    public int? ImageHeight { get; set; }

    /// <summary>
    /// Optional capture timestamp.
    /// </summary>
    public DateTime? CapturedAtUtc { get; set; }
}

/// <summary>
/// One selected compatible master frame per calibration frame type.
/// </summary>
/// <remarks>
/// <para>
/// This is intentionally a thin client-side shape that mirrors the local worker request contract,
/// but without serialization attributes so the same type can flow through Blazor services cleanly.
/// </para>
/// </remarks>
public sealed class LocalCalibrationSet
{
    /// <summary>
    /// There is at most one master per frame type, and a null slot means none for that type.
    /// HasAnyMatch is true when any single slot is set, and Summary keeps its default text unless a
    /// caller overwrites it, even when matches exist.
    /// </summary>
    public LocalCalibrationLibraryEntry? BiasEntry { get; set; }
    public LocalCalibrationLibraryEntry? DarkEntry { get; set; }
    public LocalCalibrationLibraryEntry? FlatEntry { get; set; }
    public LocalCalibrationLibraryEntry? DarkFlatEntry { get; set; }

    /// <summary>
    /// Human-readable explanation when no compatible local master was found.
    /// </summary>
    public string Summary { get; set; } = "No local masters matched.";

    /// <summary>
    /// Whether any local master matched.
    /// </summary>
    public bool HasAnyMatch =>
        BiasEntry is not null || DarkEntry is not null || FlatEntry is not null || DarkFlatEntry is not null;
}

/// <summary>
/// Lightweight parsed local FITS frame used by the Blazor-side preview renderer.
/// </summary>
/// <remarks>
/// <para>
/// Holds the 16-bit pixel payload with the original width and height preserved for preview display.
/// </para>
/// </remarks>
public sealed class LocalCalibrationFrame
{
    /// <summary>
    /// required with init means all three must be set in the initializer and cannot be reassigned,
    /// though the array contents remain writable. Nothing checks that the length equals Width ×
    /// Height: 4000 × 3000 needs 12,000,000 values, or 24,000,000 bytes.
    /// </summary>
    public required ushort[] PixelData { get; init; }
    public required int Width { get; init; }
    public required int Height { get; init; }
}

/// <summary>
/// PreviewDataUrl starts null, so check Success before using it.
/// </summary>
public sealed class LocalCalibrationRenderResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? PreviewDataUrl { get; set; }
}

/// <summary>
/// Structured result for the native local calibration writer/request path.
/// </summary>
public sealed class LocalCalibrationWriteResult
{
    /// <summary>
    /// OutputPath starts null and OutputBytes starts at 0. A long holds sizes beyond the int limit
    /// of 2,147,483,647 bytes.
    /// </summary>
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? OutputPath { get; set; }
    public long OutputBytes { get; set; }
}

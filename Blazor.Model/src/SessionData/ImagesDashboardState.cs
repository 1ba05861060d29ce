/*
 * Holds the Images page's browse and import settings as plain properties with defaults, so one
 * session-scoped instance can restore the last setup when the user comes back; nothing here checks
 * or links the values.
 */
using System;

namespace Blazor.Model.SessionData;

/// <summary>
/// Session-scoped UI state for the Images page.
/// Captures the last browsing/import client configuration so returning to the
/// page does not require the same setup work every time.
/// </summary>
public class ImagesDashboardState
{
    public bool ShowUnassignedOnly { get; set; }
    public string? SelectedTargetId { get; set; }
    public string? ImportSelectedWorkingDirectory { get; set; }
    public string? ImportDirectoryPath { get; set; }
    public bool ImportDirectoryPathIsManual { get; set; }
    public Guid? ImportSelectedScheduledTargetId { get; set; }
    public bool ImportCopyToStorage { get; set; } = true;
    public bool ImportEnableReviewAutoGrading { get; set; }
    /// <summary>
    /// Mode settings like this one are free strings rather than enums, so values are not checked
    /// here; this one starts as "fallback".
    /// </summary>
    public string ImportReviewGradingScope { get; set; } = "fallback";
    public Guid? ImportFallbackCriteriaSetId { get; set; }
    public bool ImportEnableAutoIntegration { get; set; }
    /// <summary>
    /// This is an int with no initializer, so it starts at 0.
    /// </summary>
    public int ImportAutoIntegrationMode { get; set; }
    public bool ImportAutoIntegrationIncludeExistingTargetFrames { get; set; } = true;
    public bool ImportAutoIntegrationAcceptedOnly { get; set; } = true;
    public string ImportAutoIntegrationMinimumGrade { get; set; } = "any";
    public bool ImportAutoCalibrationEnabled { get; set; } = true;
    public string ImportAutoCalibrationSaveMode { get; set; } = "copy";
    public string ImportAutoCalibrationDisplayMode { get; set; } = "calibrated";
    public bool ImportAutoCalibrationExpanded { get; set; }
    public bool ImportSaveCalibratedCopiesOnly { get; set; }
    public bool ImportUseCalibratedBlinkFrames { get; set; }
    public bool ImportConfigureExpanded { get; set; }
    public bool ImportWorkspaceExpanded { get; set; } = true;
    public bool ImportReviewExpanded { get; set; } = true;
    public bool ImportCompactReviewFiltersExpanded { get; set; }
    public string ImportReviewDisplayMode { get; set; } = "grouped";
    public string ImportCompactReviewFocusMode { get; set; } = "lights";
    public string ImportFitsMetadataLayoutMode { get; set; } = "multi";
    /// <summary>
    /// This keeps review state as one JSON string rather than typed fields, and starts null.
    /// </summary>
    public string? ImportPendingReviewStateJson { get; set; }
    /// <summary>
    /// Paging is 1-based, starting on page 1 with 20 items; nothing here keeps either value
    /// positive.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string SortBy { get; set; } = "CaptureDate";
    /// <summary>
    /// With SortBy set to "CaptureDate", this default lists the latest capture dates first.
    /// </summary>
    public bool SortDescending { get; set; } = true;
}

/*
 * Holds the state of a Blazor component built around a Syncfusion grid of captured image records.
 * It keeps fixed thumbnail sizes and a per-load backfill limit, busy flags and status text for
 * regrading, manual grading, deletion, metric recalculation and calibration, and date and panel
 * filter values.
 */
using System.Text.Json;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class CapturedImagesGridView : ApplicationComponentBase
{
    private const int LocalCaptureMicroThumbnailSize = 96;
    private const int LocalCaptureThumbnailSize = 1600;
    private const int MaxLocalThumbnailBackfillPerLoad = 60;

    /// <summary>
    /// Nullable because the field starts unset and the declaration gives it no value.
    /// </summary>
    private SfGrid<CapturedImageDto>? _grid;
    private bool _isMobilePlatform;
    private bool _showMobileFilters;
    private bool _showMobileRegradeOptions;
    private bool _loading;
    private Guid _lastLoadedTargetId = Guid.Empty;
    private bool _hasAttemptedLoadForTarget;
    private int _lastInitialImageSignature;
    private Guid? _regradeCriteriaSetId;
    private Guid? _clientLicenseIdForTarget;
    private bool _includeManualOverrides;
    private bool _regrading;
    private string? _regradeStatus;
    /// <summary>
    /// Starts at the last entry of GradeBands, read with the index-from-end operator; a field
    /// initializer can use GradeBands only because that member is static.
    /// </summary>
    private string _manualGradeBand = GradeBands[^1];
    private bool _savingManual;
    private bool _deletingCapture;
    private bool _recalculatingMetrics;
    private bool _calibratingCaptures;
    private bool _showDeleteConfirm;
    private bool _showCalibrationOptions;
    private string? _manualActionStatus;
    private string? _calibrationStatus;
    private string? _metricRecalculationStatus;
    private DateTime? _dateFrom;
    private DateTime? _dateTo;
    private int? _selectedPanelNumber;
    private Guid? _lastOpenedPreviewImageId;
}

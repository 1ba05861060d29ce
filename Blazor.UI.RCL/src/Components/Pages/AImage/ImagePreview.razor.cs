/*
 * Holds the parameters and private state of a Blazor image preview component that implements
 * IAsyncDisposable. Callers can pass a primary image as a raw 16-bit pixel buffer with width,
 * height and identity string, an override image source with its own identity, an optional second
 * buffer set for comparison, labels, detected stars and a callback for inspect requests. Private
 * fields hold pixel data and sizes, cached stretch ranges each paired with a key string, zoom and
 * pan coordinates, element references, a .NET object reference for JavaScript interop, and request
 * version counters.
 */
using Cropper.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    public partial class ImagePreview : Blazor.UI.RCL.Services.ApplicationComponentBase, IAsyncDisposable
    {
        [Parameter] public string? FilePath { get; set; }
        [Parameter] public Guid? TargetId { get; set; }
        [Parameter] public bool CompactLayout { get; set; }
        [Parameter] public bool HideHeading { get; set; }
        [Parameter] public bool FlatShell { get; set; }
        [Parameter] public bool PreferFullQuality { get; set; }
        [Parameter] public bool EnableQuickInspect { get; set; }
        [Parameter] public ushort[]? SourceRawPixelData { get; set; }
        [Parameter] public int SourceRawPixelWidth { get; set; }
        [Parameter] public int SourceRawPixelHeight { get; set; }
        [Parameter] public string? SourceIdentity { get; set; }
        [Parameter] public string? ImageSourceOverride { get; set; }
        [Parameter] public string? ImageSourceOverrideIdentity { get; set; }
        [Parameter] public bool PreserveViewportOnImageSourceOverrideChange { get; set; }
        [Parameter] public RenderFragment? TopbarActionsPrefix { get; set; }
        [Parameter] public ushort[]? CompareSourceRawPixelData { get; set; }
        [Parameter] public int CompareSourceRawPixelWidth { get; set; }
        [Parameter] public int CompareSourceRawPixelHeight { get; set; }
        [Parameter] public string? CompareSourceIdentity { get; set; }
        [Parameter] public string? PrimaryLabel { get; set; }
        [Parameter] public string? CompareLabel { get; set; }
        [Parameter] public string? PrimarySubLabel { get; set; }
        [Parameter] public string? CompareSubLabel { get; set; }
        [Parameter] public IReadOnlyList<Blazor.Model.AImage.StarInfo>? DetectedStars { get; set; }
        /// <summary>
        /// Nullable, so the stars' reference size can stay unset independently of the raw pixel
        /// width and height.
        /// </summary>
        [Parameter] public int? DetectedStarsSourceWidth { get; set; }
        [Parameter] public int? DetectedStarsSourceHeight { get; set; }
        [Parameter] public EventCallback<Blazor.UI.RCL.Components.Common.ImagePreviewInspectRequest> OnInspectRequested { get; set; }

        private bool isLoading;
        private bool isGeneratingStretchedPreview;
        private bool hasError;

        private double meanValue;
        private double medianValue;

        private ushort[] originalPixelData;
        private int originalWidth;
        private int originalHeight;

        private ushort[] compareOriginalPixelData;
        private int compareOriginalWidth;
        private int compareOriginalHeight;

        /// <summary>
        /// Stays null until a range is stored; the key string beside it records which input the
        /// cached min, max and mean belong to.
        /// </summary>
        private (ushort Min, ushort Max, ushort Mean)? _primaryStretchRange;
        private string _primaryStretchRangeKey;

        /// <summary>
        /// Float display range with its own key, cached separately from the ushort range above.
        /// </summary>
        private (float Min, float Max)? _primaryStretchDisplayRange;
        private string _primaryStretchDisplayRangeKey;

        /// <summary>
        /// Compare-side counterpart of the primary stretch range, so the two images keep separate
        /// cached values.
        /// </summary>
        private (ushort Min, ushort Max, ushort Mean)? _compareStretchRange;
        private string _compareStretchRangeKey;
        private string _loadedSourceIdentity;
        private bool _preserveViewportOnNextImageLoad;

        /// <summary>
        /// Nullable; stays null until a load token source is created.
        /// </summary>
        private CancellationTokenSource? _loadCts;
        /// <summary>
        /// Zoom starts in FIT mode before any user zoom or pan.
        /// </summary>
        private ZoomMode _zoomMode = ZoomMode.FIT;
        private bool _isPanning;
        private bool _isLiveInspecting;
        private bool _showInspectGrid;
        private bool _showPreviewOptions;
        private bool _showStretchControls;
        private bool _isInspectPreviewLoading;
        private bool _isInspectGridLoading;
        private bool _useFullQualityPreview;
        private bool _previewQualityInitialized;
        private bool _showDetectedStars;
        private bool _rotateCompare180;
        private double _posX;
        private double _posY;
        private double _startX;
        private double _startY;

        private int _actualImageWidth;
        private int _actualImageHeight;

        private double _imageAreaWidth;
        private double _imageAreaHeight;
        private double _imageAreaLeft;
        private double _imageAreaTop;

        private ElementReference _imageAreaRef;
        private ElementReference _previewCanvasRef;
        private ElementReference _imageRef;
        private ElementReference _compareImageRef;
        private ElementReference _progressiveDetailOverlayImageRef;
        private ElementReference _inspectPanelRef;

        /// <summary>
        /// Object reference handed to JavaScript interop; the flag below tracks whether the
        /// viewport observer is attached.
        /// </summary>
        private DotNetObjectReference<ImagePreview> _dotNetRef;
        private bool _viewportObserverAttached;

        /// <summary>
        /// Three separate long counters, so inspect, inspect-grid and detail-overlay requests are
        /// numbered independently.
        /// </summary>
        private long _inspectRequestVersion;
        private long _inspectGridRequestVersion;
        private long _progressiveDetailOverlayRequestVersion;
        private string? _progressiveDetailOverlayCacheKey;
        private ProgressiveDetailOverlayRegion? _progressiveDetailOverlayRegion;
        private int _inspectCropWidth;
        private int _inspectCropHeight;
        private int _inspectCenterX;
        private int _inspectCenterY;
        private ushort? _inspectRawValue;
        private bool _inspectUsingCompareSource;
        private double _lastInspectNormalizedX;
        private double _lastInspectNormalizedY;
        private double _lastInspectClientX;
        private double _lastInspectClientY;
        private bool _hasLastInspectAnchor;
        /// <summary>
        /// Valid only while this flag is set; the three fields below hold the saved standard zoom
        /// mode and position.
        /// </summary>
        private bool _hasSavedStandardZoomState;
        private ZoomMode _savedStandardZoomMode;
        private double _savedStandardPosX;
        private double _savedStandardPosY;

        /// <summary>
        /// At 55 ms per dispatch, live inspect is spaced to at most about 18 dispatches per second.
        /// </summary>
        private const int LiveInspectDispatchIntervalMs = 55;
        private const int InspectCropSize = 112;
        private const int InspectPreviewSize = 640;
        private const int InspectGridPreviewSize = 420;
        private const double InspectPanelDefaultWidthPx = 136;
        private const double InspectPanelMinWidthPx = 112;
        private const double InspectPanelMaxWidthPx = 260;
        private const double InspectPanelResizeStepPx = 12;
        /// <summary>
        /// From a factor of 1.0, one step gives 1.18 and two give about 1.39, bounded to the 0.5 to
        /// 6.0 range.
        /// </summary>
        private const double InspectZoomMinFactor = 0.5;
        private const double InspectZoomMaxFactor = 6.0;
        private const double InspectZoomStepMultiplier = 1.18;
        /// <summary>
        /// Zoom factor above which the progressive detail settings below apply; 0.22 means 22
        /// percent padding around the crop.
        /// </summary>
        private const double ProgressiveDetailZoomThreshold = 1.6;
        private const double ProgressiveDetailCropPaddingPercent = 0.22;
        private const int ProgressiveDetailMaxOutputDimension = 3600;
        private const int ProgressiveDetailDebounceMs = 180;
        /// <summary>
        /// Percentile-based presets: standard aims the median at 0.24 between the 4.5 and 99.996
        /// percentiles, while aggressive raises the black point to 18, lowers the white point to
        /// 99.82 and aims for 0.38.
        /// </summary>
        private const double StandardTargetMedian = 0.24;
        private const double StandardBlackPointPercentile = 4.5;
        private const double StandardWhitePointPercentile = 99.996;
        private const double AggressiveTargetMedian = 0.38;
        private const double AggressiveBlackPointPercentile = 18.0;
        private const double AggressiveWhitePointPercentile = 99.82;

        /// <summary>
        /// Standard is the preset in effect until another is chosen.
        /// </summary>
        private StretchPreset _stretchPreset = StretchPreset.STANDARD;
        private long _stretchPreviewRequestVersion;

    }
}

using Blazor.Services.Core.FITS.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    /// <summary>
    /// Loads the frame (raw pixels, else the file), stretches it from its own statistics, and
    /// handles zoom, panning and the quick inspect crop.
    /// </summary>
    public partial class ImagePreview
    {
        [Inject] private IFitsImageService FitsImageService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        private string? _previewSource;
        private string? _comparePreviewSource;
        private string? _inspectSource;

        private bool HasCompare => compareOriginalPixelData is { Length: > 0 };

        private string? PrimarySource => string.IsNullOrEmpty(ImageSourceOverride) ? _previewSource : ImageSourceOverride;

        private (double TargetMedian, double BlackPercentile, double WhitePercentile) StretchSettings
            => _stretchPreset == StretchPreset.AGGRESSIVE
                ? (AggressiveTargetMedian, AggressiveBlackPointPercentile, AggressiveWhitePointPercentile)
                : (StandardTargetMedian, StandardBlackPointPercentile, StandardWhitePointPercentile);

        protected override async Task OnParametersSetAsync()
        {
            if (!_previewQualityInitialized)
            {
                _useFullQualityPreview = PreferFullQuality;
                _previewQualityInitialized = true;
            }

            var identity = $"{SourceIdentity ?? FilePath}|{ImageSourceOverrideIdentity}";
            if (identity != _loadedSourceIdentity)
            {
                await LoadAsync(identity);
            }
            else if (CompareSourceRawPixelData != compareOriginalPixelData && string.IsNullOrEmpty(ImageSourceOverride))
            {
                await RenderPreviewAsync();
            }
        }

        private async Task LoadAsync(string identity)
        {
            _preserveViewportOnNextImageLoad = _loadedSourceIdentity != null && PreserveViewportOnImageSourceOverrideChange;
            _loadedSourceIdentity = identity;
            _loadCts?.Cancel();
            _loadCts = new CancellationTokenSource();
            var token = _loadCts.Token;
            isLoading = string.IsNullOrEmpty(ImageSourceOverride);
            hasError = false;

            var (pixels, width, height) = SourceRawPixelData is { Length: > 0 }
                ? (SourceRawPixelData, SourceRawPixelWidth, SourceRawPixelHeight)
                : await FitsImageService.ReadRawPixelDataAsync(FilePath ?? string.Empty);
            if (token.IsCancellationRequested)
            {
                return;
            }

            (originalPixelData, originalWidth, originalHeight) = (pixels, width, height);
            _primaryStretchRangeKey = null!;
            _inspectCropWidth = 0;
            if (!_preserveViewportOnNextImageLoad)
            {
                _zoomMode = ZoomMode.FIT;
                _posX = _posY = 0;
            }

            if (pixels.Length > 0 && string.IsNullOrEmpty(ImageSourceOverride))
            {
                await RenderPreviewAsync();
            }

            if (!token.IsCancellationRequested)
            {
                isLoading = false;
                hasError = PrimarySource == null;
            }
        }

        /// <summary>
        /// Stretches the primary frame and the comparison frame; each stretch range is computed once
        /// per source and preset.
        /// </summary>
        private async Task RenderPreviewAsync()
        {
            var version = ++_stretchPreviewRequestVersion;
            isGeneratingStretchedPreview = true;
            (compareOriginalPixelData, compareOriginalWidth, compareOriginalHeight) = (CompareSourceRawPixelData!, CompareSourceRawPixelWidth, CompareSourceRawPixelHeight);

            var key = $"{_loadedSourceIdentity}|{_stretchPreset}";
            if (_primaryStretchRangeKey != key)
            {
                _primaryStretchRange = await GetStretchRangeAsync(originalPixelData);
                _primaryStretchRangeKey = key;
            }

            var (source, mean, median) = await RenderStretchedAsync(originalPixelData, originalWidth, originalHeight, _primaryStretchRange!.Value);
            string? compareSource = null;
            if (HasCompare)
            {
                var compareKey = $"{CompareSourceIdentity}|{_stretchPreset}";
                if (_compareStretchRangeKey != compareKey)
                {
                    _compareStretchRange = await GetStretchRangeAsync(compareOriginalPixelData);
                    _compareStretchRangeKey = compareKey;
                }

                (compareSource, _, _) = await RenderStretchedAsync(compareOriginalPixelData, compareOriginalWidth, compareOriginalHeight, _compareStretchRange!.Value);
            }

            if (version == _stretchPreviewRequestVersion)
            {
                (_previewSource, _comparePreviewSource, meanValue, medianValue) = (source, compareSource, mean, median);
                isGeneratingStretchedPreview = false;
            }
        }

        private async Task<(ushort Min, ushort Max, ushort Mean)> GetStretchRangeAsync(ushort[] pixels)
        {
            var range = await FitsImageService.GetStretchRangeFromRawAsync(pixels, StretchSettings.BlackPercentile, StretchSettings.WhitePercentile);
            return (range.BlackPoint, range.WhitePoint, range.Median);
        }

        private async Task<(string? Source, double Mean, double Median)> RenderStretchedAsync(ushort[] pixels, int width, int height, (ushort Min, ushort Max, ushort Mean) range)
        {
            var full = _useFullQualityPreview;
            var settings = StretchSettings;
            var (bytes, mean, median) = await FitsImageService.GenerateStretchedPreviewFromRawAsync(
                pixels, width, height, full ? width : 0, full ? height : 0,
                settings.TargetMedian, settings.BlackPercentile, settings.WhitePercentile, full, range.Min, range.Mean, range.Max);
            return (bytes.Length == 0 ? null : $"data:image/{(full ? "png" : "jpeg")};base64,{Convert.ToBase64String(bytes)}", mean, median);
        }

        private async Task SetStretchPresetAsync(StretchPreset preset)
        {
            _stretchPreset = preset;
            await RenderPreviewAsync();
        }

        private async Task ToggleFullQualityAsync()
        {
            _useFullQualityPreview = !_useFullQualityPreview;
            await RenderPreviewAsync();
        }

        private void SetZoom(ZoomMode mode)
        {
            _zoomMode = mode;
            _posX = _posY = 0;
        }

        private void StartPan(MouseEventArgs e)
        {
            _isPanning = true;
            (_startX, _startY) = (e.ClientX - _posX, e.ClientY - _posY);
            (_lastInspectClientX, _lastInspectClientY) = (e.ClientX, e.ClientY);
        }

        private void Pan(MouseEventArgs e)
        {
            if (_isPanning)
            {
                (_posX, _posY) = (e.ClientX - _startX, e.ClientY - _startY);
            }
        }

        /// <summary>
        /// A click (not the end of a drag) on a frame raises OnInspectRequested for the primary one
        /// and crops the clicked region around its raw value.
        /// </summary>
        private async Task InspectAsync(MouseEventArgs e, bool compare)
        {
            if (!EnableQuickInspect || Math.Abs(e.ClientX - _lastInspectClientX) + Math.Abs(e.ClientY - _lastInspectClientY) > 4)
            {
                return;
            }

            var rect = await JSRuntime.InvokeAsync<JsonElement>("getElementRect", compare ? _compareImageRef : _imageRef);
            if (rect.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            _lastInspectNormalizedX = Math.Clamp((e.ClientX - rect.GetProperty("left").GetDouble()) / rect.GetProperty("width").GetDouble(), 0, 1);
            _lastInspectNormalizedY = Math.Clamp((e.ClientY - rect.GetProperty("top").GetDouble()) / rect.GetProperty("height").GetDouble(), 0, 1);
            if (compare && _rotateCompare180)
            {
                (_lastInspectNormalizedX, _lastInspectNormalizedY) = (1 - _lastInspectNormalizedX, 1 - _lastInspectNormalizedY);
            }
            else if (!compare)
            {
                await OnInspectRequested.InvokeAsync(new ImagePreviewInspectRequest(_lastInspectNormalizedX, _lastInspectNormalizedY));
            }

            var (pixels, width, height, range) = compare
                ? (compareOriginalPixelData, compareOriginalWidth, compareOriginalHeight, _compareStretchRange)
                : (originalPixelData, originalWidth, originalHeight, _primaryStretchRange);
            if (pixels is not { Length: > 0 })
            {
                return;
            }

            var version = ++_inspectRequestVersion;
            _isInspectPreviewLoading = true;
            _inspectUsingCompareSource = compare;
            _inspectCenterX = (int)Math.Round(_lastInspectNormalizedX * (width - 1));
            _inspectCenterY = (int)Math.Round(_lastInspectNormalizedY * (height - 1));
            _inspectRawValue = pixels[_inspectCenterY * width + _inspectCenterX];
            (_inspectCropWidth, _inspectCropHeight) = (Math.Min(InspectCropSize, width), Math.Min(InspectCropSize, height));
            var settings = StretchSettings;
            var crop = await FitsImageService.GeneratePreviewCropFromRawAsync(
                pixels, width, height, _inspectCenterX, _inspectCenterY, _inspectCropWidth, _inspectCropHeight, InspectPreviewSize, InspectPreviewSize,
                true, settings.TargetMedian, settings.BlackPercentile, settings.WhitePercentile, range?.Min, range?.Mean, range?.Max);
            if (version == _inspectRequestVersion)
            {
                _inspectSource = "data:image/png;base64," + Convert.ToBase64String(crop);
                _isInspectPreviewLoading = false;
            }
        }

        private string GetImageStyle(int width, bool rotate)
            => string.Create(CultureInfo.InvariantCulture, $"{(_zoomMode == ZoomMode.ONE_TO_ONE && width > 0 ? $"width: {width}px; max-width: none;" : $"max-width: 100%; max-height: {(CompactLayout ? "26rem" : "70vh")};")}{(rotate ? " transform: rotate(180deg);" : "")}");

        private string PanStyle => string.Create(CultureInfo.InvariantCulture, $"transform: translate({_posX:F0}px, {_posY:F0}px);");

        private static string Invariant(double value) => value.ToString("F1", CultureInfo.InvariantCulture);

        public new ValueTask DisposeAsync()
        {
            _loadCts?.Cancel();
            return ValueTask.CompletedTask;
        }
    }
}

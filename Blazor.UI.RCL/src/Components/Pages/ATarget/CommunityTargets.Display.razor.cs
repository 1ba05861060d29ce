/*
 * Formats community target data for the cards and manages each card's image-preview state. The
 * static helpers turn nullable FOV, resolution, coordinate, sky-quality, magnitude and filter
 * values into short labels, falling back to "-" or "n/a". The instance methods share the
 * component's preview collections, keyed by target Id: flipped cards, loading targets, cached
 * previews, selected preview index and errors. A card can be flipped, cycled through its previews
 * and opened fullscreen. Opening fullscreen fills the fullscreen fields and then adds the page
 * chrome through JS interop. Closing clears those fields and removes the chrome, and resetting
 * clears every collection.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargets : ApplicationComponentBase, IDisposable
{
    [Inject]
    private IClipboardService ClipboardService { get; set; } = default!;

    [Inject]
    private INotificationEventService NotificationService { get; set; } = default!;

    [Inject]
    private IAstroManagerLinkService AstroManagerLinkService { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IFilterApiService FilterService { get; set; } = default!;

    [Inject]
    private ICommunityTargetApiService CommunityTargetService { get; set; } = default!;

    [Inject]
    private SessionData SessionData { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Shows a single value when both bounds are present and within 0.001 of each other, otherwise
    /// "min-max"; with one bound it shows that bound, and with none it returns "-". Example: 30 and
    /// 90 give "30'-1° 30'".
    /// </summary>
    private static string FormatArcminuteRange(double? min, double? max)
    {
        if (min.HasValue && max.HasValue)
        {
            return Math.Abs(min.Value - max.Value) < 0.001
                ? FormatArcminuteValue(max.Value)
                : $"{FormatArcminuteValue(min.Value)}-{FormatArcminuteValue(max.Value)}";
        }

        if (max.HasValue)
        {
            return FormatArcminuteValue(max.Value);
        }

        if (min.HasValue)
        {
            return FormatArcminuteValue(min.Value);
        }

        return "-";
    }

    /// <summary>
    /// Scales each bound by the mosaic span before converting to degrees. The "n/a" checks depend
    /// on FormatFovDegreesRange returning exactly that string, so a missing width or height drops
    /// out instead of rendering "n/a x 1.5°".
    /// </summary>
    private static string FormatFovDimensions(CommunityTargetDto target)
    {
        var widthMinDisplayed = GetDisplayedFovArcminutes(target.MinFovWidthArcmin, target.MosaicPanelsX, target.MosaicOverlapPercent, target.IsMosaic);
        var widthMaxDisplayed = GetDisplayedFovArcminutes(target.MaxFovWidthArcmin, target.MosaicPanelsX, target.MosaicOverlapPercent, target.IsMosaic);
        var heightMinDisplayed = GetDisplayedFovArcminutes(target.MinFovHeightArcmin, target.MosaicPanelsY, target.MosaicOverlapPercent, target.IsMosaic);
        var heightMaxDisplayed = GetDisplayedFovArcminutes(target.MaxFovHeightArcmin, target.MosaicPanelsY, target.MosaicOverlapPercent, target.IsMosaic);

        var width = FormatFovDegreesRange(widthMinDisplayed, widthMaxDisplayed);
        var height = FormatFovDegreesRange(heightMinDisplayed, heightMaxDisplayed);
        if (width == "n/a" && height == "n/a")
        {
            return "n/a";
        }

        if (width == "n/a")
        {
            return height;
        }

        if (height == "n/a")
        {
            return width;
        }

        return $"{width} x {height}";
    }

    /// <summary>
    /// Returns the full mosaic extent along one axis: the first panel counts fully and each further
    /// panel adds only its non-overlapping part. Example: a 60' panel, 3 panels and 20% overlap
    /// give a factor of 1 + 2 × 0.8 = 2.6, so 156'.
    /// </summary>
    private static double? GetDisplayedFovArcminutes(
        double? panelArcminutes,
        int panelCount,
        double overlapPercent,
        bool isMosaic)
    {
        if (!panelArcminutes.HasValue)
        {
            return null;
        }

        if (!isMosaic || panelCount <= 1)
        {
            return panelArcminutes.Value;
        }

        var safePanelCount = Math.Max(1, panelCount);
        // Converts the percentage to a fraction and clamps it to 0–0.95, so every extra panel adds
        // at least 5% of a panel and a bad overlap cannot shrink the span.
        var safeOverlap = Math.Clamp(overlapPercent / 100d, 0d, 0.95d);
        var panelSpanFactor = 1d + ((safePanelCount - 1) * (1d - safeOverlap));
        return panelArcminutes.Value * panelSpanFactor;
    }

    /// <summary>
    /// Converts arcminutes to degrees (divide by 60) with up to two decimals, so 90' becomes
    /// "1.5°". Nearly equal bounds collapse to one value, and "n/a" marks a missing axis for the
    /// caller.
    /// </summary>
    private static string FormatFovDegreesRange(double? minArcminutes, double? maxArcminutes)
    {
        if (minArcminutes.HasValue && maxArcminutes.HasValue)
        {
            var minDegrees = minArcminutes.Value / 60d;
            var maxDegrees = maxArcminutes.Value / 60d;
            return Math.Abs(minDegrees - maxDegrees) < 0.001
                ? $"{maxDegrees:0.##}°"
                : $"{minDegrees:0.##}-{maxDegrees:0.##}°";
        }

        if (maxArcminutes.HasValue)
        {
            return $"{(maxArcminutes.Value / 60d):0.##}°";
        }

        if (minArcminutes.HasValue)
        {
            return $"{(minArcminutes.Value / 60d):0.##}°";
        }

        return "n/a";
    }

    /// <summary>
    /// Values under 60 stay in arcminutes. Larger values split into whole degrees plus the
    /// remainder, and a remainder under 0.01 is dropped. Example: 90 gives "1° 30'" and 120 gives
    /// "2°".
    /// </summary>
    private static string FormatArcminuteValue(double arcminutes)
    {
        if (arcminutes < 60d)
        {
            return $"{arcminutes:0.##}'";
        }

        var degrees = Math.Floor(arcminutes / 60d);
        var remainingArcminutes = arcminutes - (degrees * 60d);
        if (remainingArcminutes < 0.01d)
        {
            return $"{degrees:0}°";
        }

        return $"{degrees:0}° {remainingArcminutes:0.#}'";
    }

    /// <summary>
    /// A range is shown only when all four pixel bounds are present; one missing bound gives "n/a".
    /// Equal min and max in both axes collapse to a single "WxH px".
    /// </summary>
    private static string FormatResolution(CommunityTargetDto target)
    {
        return target is
        {
            MinCameraPixelWidth: not null,
            MaxCameraPixelWidth: not null,
            MinCameraPixelHeight: not null,
            MaxCameraPixelHeight: not null
        }
            ? target.MinCameraPixelWidth == target.MaxCameraPixelWidth && target.MinCameraPixelHeight == target.MaxCameraPixelHeight
                ? $"{target.MaxCameraPixelWidth:0}x{target.MaxCameraPixelHeight:0} px"
                : $"{target.MinCameraPixelWidth:0}x{target.MinCameraPixelHeight:0}-{target.MaxCameraPixelWidth:0}x{target.MaxCameraPixelHeight:0} px"
            : "n/a";
    }

    /// <summary>
    /// Rounds each coordinate to one decimal, so the output stays approximate; a missing latitude
    /// or longitude gives "-".
    /// </summary>
    private static string FormatApproxCoordinatePair(double? latitude, double? longitude)
    {
        return !latitude.HasValue || !longitude.HasValue
            ? "-"
            : $"{latitude.Value:0.#}, {longitude.Value:0.#}";
    }

    /// <summary>
    /// An explicit Bortle class is shown as "B5". Otherwise the class derived from the sky quality
    /// reading is prefixed with "~" to mark it as an estimate.
    /// </summary>
    private static string FormatObservatoryBortle(CommunityTargetDto target)
    {
        if (target.OwnerObservatoryBortleClass.HasValue)
        {
            return $"B{target.OwnerObservatoryBortleClass.Value}";
        }

        return target.OwnerObservatorySkyQualityMpsas.HasValue
            ? $"~B{ObservatorySkyQualityHelper.DeriveBortleClassFromSkyQuality(target.OwnerObservatorySkyQualityMpsas.Value)}"
            : "-";
    }

    private static string FormatMagnitude(double? magnitude)
    {
        return !magnitude.HasValue
            ? "-"
            : $"{magnitude.Value:0.0} mag";
    }

    /// <summary>
    /// Explicit display names win: they are trimmed, blanks are dropped and duplicates are removed
    /// case-insensitively. Enum names are used only when no display name is left. Known filters
    /// sort in LRGB then narrowband order, and unknown names follow alphabetically. Example: Oiii,
    /// L, Custom, Ha gives "L, Ha, Oiii, Custom".
    /// </summary>
    private static string FormatRelevantFilterSummary(IReadOnlyCollection<ECameraFilter> relevantFilters, IReadOnlyCollection<string>? relevantFilterDisplayNames = null)
    {
        var standardOrder = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["L"] = 0,
            ["R"] = 1,
            ["G"] = 2,
            ["B"] = 3,
            ["Ha"] = 4,
            ["Sii"] = 5,
            ["Oiii"] = 6
        };

        // The rank lookup below is case-insensitive, so "HA" or "ha" still sorts as Ha.
        var displayNames = (relevantFilterDisplayNames ?? [])
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(name => name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (displayNames.Count == 0)
        {
            displayNames = relevantFilters
                .Distinct()
                .Select(filter => filter.ToString())
                .ToList();
        }

        if (displayNames.Count == 0)
        {
            return "n/a";
        }

        return string.Join(
            ", ",
            displayNames
                .OrderBy(name => standardOrder.TryGetValue(name, out var order) ? order : int.MaxValue)
                .ThenBy(name => name, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Falls back from display name to user name to "Unknown", treating whitespace-only values as
    /// absent.
    /// </summary>
    private static string GetOwnerDisplayLabel(CommunityTargetDto target)
    {
        return !string.IsNullOrWhiteSpace(target.OwnerDisplayName)
            ? target.OwnerDisplayName
            : !string.IsNullOrWhiteSpace(target.OwnerUserName)
                ? target.OwnerUserName
                : "Unknown";
    }

    /// <summary>
    /// Any state not listed, including values added to the enum later, is shown as "Public".
    /// </summary>
    private static string GetVisibilityText(CommunityTargetVisibilityState visibilityState)
    {
        return visibilityState switch
        {
            CommunityTargetVisibilityState.Private => "Private",
            CommunityTargetVisibilityState.PublicLocked => "Public locked",
            CommunityTargetVisibilityState.Archived => "Archived",
            _ => "Public"
        };
    }

    /// <summary>
    /// Maps each page entry to its displayed target and keeps only the first entry per Id. Page
    /// rows that map to the same target therefore yield one card, and the bulk flip actions do not
    /// act on it twice.
    /// </summary>
    private IEnumerable<CommunityTargetDto> GetCurrentPageDisplayedTargets()
    {
        return CurrentPageTargets
            .Select(GetDisplayedGroupedTarget)
            .GroupBy(target => target.Id)
            .Select(group => group.First());
    }

    private bool CanFlipCurrentPageCards()
    {
        return GetCurrentPageDisplayedTargets().Any(target => target.HasPreviewableImageLink);
    }

    /// <summary>
    /// Returns false when the page has no previewable cards, so the bulk toggle never shows as "all
    /// flipped" with nothing to flip.
    /// </summary>
    private bool AreAllCurrentPagePreviewableCardsFlipped()
    {
        var previewableTargets = GetCurrentPageDisplayedTargets()
            .Where(target => target.HasPreviewableImageLink)
            .ToList();

        return previewableTargets.Count > 0 && previewableTargets.All(target => _flippedCardTargetIds.Contains(target.Id));
    }

    /// <summary>
    /// When every previewable card is already flipped, this only removes them from the flipped set.
    /// Cached previews stay, so flipping again needs no reload. Otherwise only unflipped cards go
    /// through ToggleCardPreviewAsync, so cards already showing a preview are not flipped back.
    /// </summary>
    private async Task ToggleCurrentPageCardPreviewsAsync()
    {
        var previewableTargets = GetCurrentPageDisplayedTargets()
            .Where(target => target.HasPreviewableImageLink)
            .ToList();

        if (previewableTargets.Count == 0)
        {
            return;
        }

        if (previewableTargets.All(target => _flippedCardTargetIds.Contains(target.Id)))
        {
            foreach (var target in previewableTargets)
            {
                _flippedCardTargetIds.Remove(target.Id);
            }

            return;
        }

        // The per-card toggles are awaited one after another, so preview loads start sequentially
        // rather than all at once.
        foreach (var target in previewableTargets)
        {
            if (!_flippedCardTargetIds.Contains(target.Id))
            {
                await ToggleCardPreviewAsync(target);
            }
        }
    }

    private static string GetPreviewAltText(CommunityTargetDto target, CommunityTargetCardPreviewDto preview)
    {
        return !string.IsNullOrWhiteSpace(preview.Title)
            ? preview.Title
            : $"Image preview for {target.Name}";
    }

    /// <summary>
    /// Needs an absolute URL whose host contains "astrobin.com", so subdomains match. Relative,
    /// malformed or missing URLs return false.
    /// </summary>
    private static bool IsAstroBinPreview(CommunityTargetCardPreviewDto preview)
    {
        return Uri.TryCreate(preview.AstroBinUrl, UriKind.Absolute, out var uri) && uri.Host.Contains("astrobin.com", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsIntegrationPreviewCardPreview(CommunityTargetCardPreviewDto preview)
    {
        return preview.SourceIntegrationPreviewId.HasValue;
    }

    /// <summary>
    /// Previews that come from an integration preview get no open action; all other previews do.
    /// </summary>
    private static bool ShouldShowPreviewOpenAction(CommunityTargetCardPreviewDto preview)
    {
        return !IsIntegrationPreviewCardPreview(preview);
    }

    private static string GetPreviewOpenLabel(CommunityTargetCardPreviewDto preview)
    {
        return IsAstroBinPreview(preview) ? "AstroBin" : "Open";
    }

    /// <summary>
    /// Prefers the user name, the reverse of GetOwnerDisplayLabel, and only then falls back to that
    /// label.
    /// </summary>
    private static string GetPreviewOwnerLabel(CommunityTargetDto target)
    {
        return !string.IsNullOrWhiteSpace(target.OwnerUserName)
            ? target.OwnerUserName
            : GetOwnerDisplayLabel(target);
    }

    private bool IsCardPreviewVisible(Guid communityTargetId)
    {
        return _flippedCardTargetIds.Contains(communityTargetId);
    }

    private bool IsCardPreviewLoading(Guid communityTargetId)
    {
        return _loadingCardPreviewTargetIds.Contains(communityTargetId);
    }

    /// <summary>
    /// Returns null when no previews are cached. A stored index that no longer fits the list is
    /// reset to 0 and written back, so this getter can change state. Example: index 3 with a 2-item
    /// list becomes 0.
    /// </summary>
    private CommunityTargetCardPreviewDto? GetCardPreview(Guid communityTargetId)
    {
        if (!_cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) || previews.Count == 0)
        {
            return null;
        }

        var selectedIndex = _cardPreviewIndexByTargetId.GetValueOrDefault(communityTargetId);
        if (selectedIndex < 0 || selectedIndex >= previews.Count)
        {
            selectedIndex = 0;
            _cardPreviewIndexByTargetId[communityTargetId] = selectedIndex;
        }

        return previews[selectedIndex];
    }

    private bool HasMultipleCardPreviews(Guid communityTargetId)
    {
        return _cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) && previews.Count > 1;
    }

    /// <summary>
    /// Advances the index with wrap-around: with 3 previews, index 2 goes to 0. With one preview or
    /// none, nothing changes.
    /// </summary>
    private void ShowNextCardPreview(Guid communityTargetId)
    {
        if (!_cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) || previews.Count <= 1)
        {
            return;
        }

        var currentIndex = _cardPreviewIndexByTargetId.GetValueOrDefault(communityTargetId);
        _cardPreviewIndexByTargetId[communityTargetId] = (currentIndex + 1) % previews.Count;
    }

    private string? GetCardPreviewError(Guid communityTargetId)
    {
        return _cardPreviewErrors.GetValueOrDefault(communityTargetId);
    }

    /// <summary>
    /// The fullscreen flag must be read before CloseCardPreviewFullscreenState clears it, or the
    /// page chrome would stay applied. The chrome removal is started without being awaited, so this
    /// method can stay synchronous.
    /// </summary>
    private void ResetCardPreviewState()
    {
        if (_showCardPreviewFullscreen)
        {
            _ = SetCardPreviewFullscreenChromeAsync(false);
        }

        _cardPreviewsByTargetId.Clear();
        _cardPreviewIndexByTargetId.Clear();
        _cardPreviewErrors.Clear();
        _loadingCardPreviewTargetIds.Clear();
        _flippedCardTargetIds.Clear();
        CloseCardPreviewFullscreenState();
    }

    /// <summary>
    /// Uses the fullscreen image URL, or the thumbnail when that is null, and does nothing if
    /// neither is usable. The title falls back to the target name.
    /// </summary>
    private async Task OpenCardPreviewFullscreenAsync(CommunityTargetDto target, CommunityTargetCardPreviewDto preview)
    {
        var imageUrl = preview.FullscreenImageUrl ?? preview.ThumbnailUrl;
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            return;
        }

        _cardPreviewFullscreenImageUrl = imageUrl;
        _cardPreviewFullscreenTitle = string.IsNullOrWhiteSpace(preview.Title)
            ? target.Name
            : preview.Title;
        _cardPreviewFullscreenAltText = GetPreviewAltText(target, preview);
        _showCardPreviewFullscreen = true;

        await SetCardPreviewFullscreenChromeAsync(true);
    }

    /// <summary>
    /// Returns early when fullscreen is not showing, so repeated close requests make no extra JS
    /// calls.
    /// </summary>
    private async Task CloseCardPreviewFullscreenAsync()
    {
        if (!_showCardPreviewFullscreen)
        {
            return;
        }

        CloseCardPreviewFullscreenState();
        await SetCardPreviewFullscreenChromeAsync(false);
    }

    /// <summary>
    /// Unlike CloseCardPreviewFullscreenAsync, this clears the state and removes the chrome
    /// unconditionally, so the page is restored even if the flag was already false.
    /// </summary>
    private async Task OnCardPreviewFullscreenClosedAsync()
    {
        CloseCardPreviewFullscreenState();
        await SetCardPreviewFullscreenChromeAsync(false);
    }

    private void CloseCardPreviewFullscreenState()
    {
        _showCardPreviewFullscreen = false;
        _cardPreviewFullscreenImageUrl = null;
        _cardPreviewFullscreenTitle = null;
        _cardPreviewFullscreenAltText = null;
    }

    /// <summary>
    /// Skipped after disposal, because JS interop may no longer be available. The script toggles a
    /// marker class and hides overflow on both html and body to lock background scrolling, and
    /// clearing the overflow restores the stylesheet value.
    /// </summary>
    private Task SetCardPreviewFullscreenChromeAsync(bool active)
    {
        if (_isDisposed)
        {
            return Task.CompletedTask;
        }

        var script = active
            ? "document.documentElement.classList.add('am-card-fullscreen-active');" +
              "document.body.classList.add('am-card-fullscreen-active');" +
              "document.documentElement.style.overflow='hidden';" +
              "document.body.style.overflow='hidden';"
            : "document.documentElement.classList.remove('am-card-fullscreen-active');" +
              "document.body.classList.remove('am-card-fullscreen-active');" +
              "document.documentElement.style.overflow='';" +
              "document.body.style.overflow='';";

        // Runs the script through the browser's global eval function.
        return JSRuntime.InvokeVoidAsync("eval", script).AsTask();
    }

    private bool IsMobileCardSectionsExpanded(Guid targetId)
    {
        return _expandedMobileCardSectionIds.Contains(targetId);
    }

    /// <summary>
    /// HashSet.Add returns false when the Id is already present, so a single call decides between
    /// expanding and collapsing.
    /// </summary>
    private void ToggleMobileCardSections(Guid targetId)
    {
        if (!_expandedMobileCardSectionIds.Add(targetId))
        {
            _expandedMobileCardSectionIds.Remove(targetId);
        }
    }

    /// <summary>
    /// Fields by which the community target list can be sorted.
    /// </summary>
    private enum CommunityTargetSortField
    {
        Activity,
        Upvotes,
        Comments,
        Name,
        ObjectType,
        Magnitude,
        RightAscension,
        Declination,
        FocalLength,
        PixelSize,
        PixelScale,
        FovWidth,
        Aperture,
        SkyPA,
        Owner,
        Popularity,
        SkyCoverageProgress,
        AstroBinRelevance
    }
}

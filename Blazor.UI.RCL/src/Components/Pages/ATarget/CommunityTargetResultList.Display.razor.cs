/*
 * Turns community target data into what the result list shows: it filters targets by text, picks a
 * window of page numbers, builds labels and formatted strings for coordinates, exposure, field of
 * view, resolution, filters and sort options, and keeps per-card preview state. Most helpers are
 * static and turn a CommunityTargetDto into text, giving "n/a" or "-" when data is absent. The
 * instance helpers read and change collections keyed by target Id: flipped cards, loading and
 * error state, preview lists with the index of the preview shown, and expanded mobile sections.
 * Opening the fullscreen preview sets its fields and then adds page classes through JS interop.
 * Closing it clears the fields and then removes those classes.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;
using Ixveto.Blazor.Masonry;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetResultList : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// These services come from Blazor dependency injection. The default! initializer only silences
    /// nullable warnings; the framework sets each property before the component renders.
    /// </summary>
    [Inject] private IClipboardService ClipboardService { get; set; } = default!;
    [Inject] private INotificationEventService NotificationService { get; set; } = default!;
    [Inject] private IAstroManagerLinkService AstroManagerLinkService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private ICommunityTargetApiService CommunityTargetService { get; set; } = default!;
    /// <summary>
    /// SessionData holds the current coordinate format, which the RA and Dec formatters read and
    /// ToggleCoordinateFormat changes.
    /// </summary>
    [Inject] private SessionData SessionData { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// A blank search matches every target. Otherwise a target matches when the text occurs,
    /// ignoring case, in its name, description, identifier, object type, constellation or owner
    /// names, or in the user name or display name of any collaboration member. Blank optional
    /// fields are skipped instead of compared.
    /// </summary>
    private static bool MatchesSearch(CommunityTargetDto target, string searchText)
    {
        if (string.IsNullOrWhiteSpace(searchText))
            return true;

        return target.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)
               || (!string.IsNullOrWhiteSpace(target.Description) && target.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(target.DeepSkyObjectIdentifier) && target.DeepSkyObjectIdentifier.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(target.ObjectType) && target.ObjectType.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(target.Constellation) && target.Constellation.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(target.OwnerUserName) && target.OwnerUserName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(target.OwnerDisplayName) && target.OwnerDisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
               || target.CollaborationMembers.Any(member =>
                   (!string.IsNullOrWhiteSpace(member.UserName) && member.UserName.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                   || (!string.IsNullOrWhiteSpace(member.UserDisplayName) && member.UserDisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Yields a window of at most five page numbers around _currentPage. With TotalPages 10 and
    /// page 1 this gives 1..5. With page 10, start becomes 8 and end 10, and start is then pulled
    /// back to 6, so 6..10 are still five pages. When TotalPages is 0, end is 0 and the loop yields
    /// nothing.
    /// </summary>
    private IEnumerable<int> GetVisiblePageNumbers()
    {
        var startPage = Math.Max(1, _currentPage - 2);
        var endPage = Math.Min(TotalPages, startPage + 4);
        startPage = Math.Max(1, endPage - 4);

        for (var page = startPage; page <= endPage; page++)
        {
            yield return page;
        }
    }

    /// <summary>
    /// Swaps in the updated target at the position of the one with the same Id. If no target has
    /// that Id, nothing changes and the update is not added.
    /// </summary>
    private void ReplaceTarget(CommunityTargetDto updated)
    {
        var index = _targets.FindIndex(t => t.Id == updated.Id);
        if (index >= 0)
        {
            _targets[index] = updated;
        }
    }

    /// <summary>
    /// Direct collaboration targets and targets the current user already collaborates on never show
    /// the looking-for-partners badge, whatever HasOpenCollaborationProject says.
    /// </summary>
    private static bool ShouldShowLookingForPartners(CommunityTargetDto target)
    {
        if (target.VisibilityState == CommunityTargetVisibilityState.DirectCollaboration)
            return false;

        if (target.IsCollaborationMemberForCurrentUser)
            return false;

        return target.HasOpenCollaborationProject;
    }

    private static bool ShouldShowMyCollaborationBadge(CommunityTargetDto target)
    {
        return target.HasMyActiveCollaborationProject;
    }

    /// <summary>
    /// Project admins come first, because true sorts before false when descending. Members are then
    /// ordered by display name, or by user name when the display name is blank, ignoring case.
    /// </summary>
    private static IEnumerable<CommunityTargetCollaborationUserDto> GetSortedCollaborationMembers(CommunityTargetDto target)
    {
        return target.CollaborationMembers
            .OrderByDescending(member => member.IsProjectAdmin)
            .ThenBy(member => string.IsNullOrWhiteSpace(member.UserDisplayName) ? member.UserName : member.UserDisplayName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Prefers the display name, then the user name, and otherwise returns a fixed placeholder.
    /// </summary>
    private static string GetCollaborationMemberLabel(CommunityTargetCollaborationUserDto member)
    {
        if (!string.IsNullOrWhiteSpace(member.UserDisplayName))
            return member.UserDisplayName;

        if (!string.IsNullOrWhiteSpace(member.UserName))
            return member.UserName;

        return "Unknown user";
    }

    /// <summary>
    /// Panel counts below 1 show as 1, and the overlap is shown with no decimals. For example, 3
    /// panels by 0 panels at 20 percent gives "3 x 1 @ 20%".
    /// </summary>
    private static string FormatMosaicSummary(CommunityTargetDto target)
    {
        var panelsX = Math.Max(1, target.MosaicPanelsX);
        var panelsY = Math.Max(1, target.MosaicPanelsY);
        return $"{panelsX} x {panelsY} @ {target.MosaicOverlapPercent:0}%";
    }

    /// <summary>
    /// Changes the shared format, so every later RA and Dec string uses the new format.
    /// </summary>
    private void ToggleCoordinateFormat()
        => SessionData.ToggleFormat();

    /// <summary>
    /// Errors from the clipboard are caught and shown as a danger toast with the exception message
    /// instead of being rethrown. Both toasts carry a duration value of 5000.
    /// </summary>
    private async Task CopyCoordinateAsync(string value, string label)
    {
        try
        {
            await ClipboardService.SetTextAsync(value);
            NotificationService.ShowToast(
                EToastType.Success,
                $"{label} copied to clipboard.",
                $"Copy {label}",
                5000);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(
                EToastType.Danger,
                ex.Message,
                $"Copy {label}",
                5000);
        }
    }

    /// <summary>
    /// RA arrives in hours and is multiplied by 15 into degrees, since 24 h is 360°, before
    /// formatting. For example, 5.5 h becomes 82.5°.
    /// </summary>
    private string FormatCommunityTargetRa(double rightAscensionHours)
        => global::Shared.Services.Helper.CoordinateHelper.FormatRa(rightAscensionHours * 15.0, SessionData.CurrentCoordinateFormat);

    private string FormatCommunityTargetDec(double declinationDegrees)
        => global::Shared.Services.Helper.CoordinateHelper.FormatDec(declinationDegrees, SessionData.CurrentCoordinateFormat);

    /// <summary>
    /// Bounds within 0.001 of each other show as one value. With only one bound, that bound is
    /// shown, and with none the result is "-". For example, 400 and 600 with unit mm give "400-600
    /// mm".
    /// </summary>
    private static string FormatRange(double? min, double? max, string unit)
    {
        if (min.HasValue && max.HasValue)
        {
            return Math.Abs(min.Value - max.Value) < 0.001
                ? $"{min.Value:0.##} {unit}"
                : $"{min.Value:0.##}-{max.Value:0.##} {unit}";
        }

        if (max.HasValue)
            return $"{max.Value:0.##} {unit}";

        if (min.HasValue)
            return $"{min.Value:0.##} {unit}";

        return "-";
    }

    /// <summary>
    /// Zero or negative input gives "0h" or "n/a", depending on the flag. Whole hours are truncated
    /// and the minutes come from the minutes component. For example, 5400 s gives "1h 30m", 90 s
    /// gives "1m" and 45.6 s gives "46s".
    /// </summary>
    private static string FormatExposureTotal(double totalSeconds, bool zeroAsHours = false)
    {
        if (totalSeconds <= 0)
            return zeroAsHours ? "0h" : "n/a";

        var span = TimeSpan.FromSeconds(totalSeconds);
        if (span.TotalHours >= 1)
            return $"{(int)span.TotalHours}h {span.Minutes}m";

        if (span.TotalMinutes >= 1)
            return $"{(int)span.TotalMinutes}m";

        return $"{Math.Round(totalSeconds):0}s";
    }

    /// <summary>
    /// The current amount uses zeroAsHours, so nothing captured shows as "0h", while a zero planned
    /// amount shows "n/a". For example, 0 against 7200 gives "0h / 2h 0m", 3600 against 0 gives "1h
    /// 0m / n/a", and both zero give "n/a".
    /// </summary>
    private static string FormatExposureProgress(double currentSeconds, double plannedSeconds)
    {
        if (plannedSeconds <= 0)
            return currentSeconds > 0 ? $"{FormatExposureTotal(currentSeconds, zeroAsHours: true)} / n/a" : "n/a";

        return $"{FormatExposureTotal(currentSeconds, zeroAsHours: true)} / {FormatExposureTotal(plannedSeconds)}";
    }

    /// <summary>
    /// Follows the same rules as FormatRange: near-equal bounds collapse to one value, and a single
    /// bound is shown alone. The text comes from FormatArcminuteValue, and "n/a" is returned when
    /// both bounds are absent.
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
            return FormatArcminuteValue(max.Value);

        if (min.HasValue)
            return FormatArcminuteValue(min.Value);

        return "n/a";
    }

    /// <summary>
    /// Each bound is first widened for mosaics and then converted to degrees. When only one
    /// dimension is known, that dimension is shown alone without "x".
    /// </summary>
    private static string FormatFovDimensions(CommunityTargetDto target)
    {
        var minWidth = GetDisplayedFovArcminutes(target.MinFovWidthArcmin, target.MosaicPanelsX, target.MosaicOverlapPercent, target.IsMosaic);
        var maxWidth = GetDisplayedFovArcminutes(target.MaxFovWidthArcmin, target.MosaicPanelsX, target.MosaicOverlapPercent, target.IsMosaic);
        var minHeight = GetDisplayedFovArcminutes(target.MinFovHeightArcmin, target.MosaicPanelsY, target.MosaicOverlapPercent, target.IsMosaic);
        var maxHeight = GetDisplayedFovArcminutes(target.MaxFovHeightArcmin, target.MosaicPanelsY, target.MosaicOverlapPercent, target.IsMosaic);
        var widthText = FormatFovDegreesRange(minWidth, maxWidth);
        var heightText = FormatFovDegreesRange(minHeight, maxHeight);

        if (widthText == "n/a" && heightText == "n/a")
            return "n/a";

        if (widthText == "n/a")
            return heightText;

        if (heightText == "n/a")
            return widthText;

        return $"{widthText} x {heightText}";
    }

    /// <summary>
    /// For a mosaic, each extra panel adds the panel size less the overlap. For example, a 60'
    /// panel with 3 panels and 20 percent overlap gives a factor of 1 + 2 × 0.8 = 2.6, so 156'. The
    /// overlap is clamped to 0..95 percent, so the factor is never below 1.
    /// </summary>
    private static double? GetDisplayedFovArcminutes(double? panelArcminutes, int panelCount, double overlapPercent, bool isMosaic)
    {
        if (!panelArcminutes.HasValue)
            return null;

        if (!isMosaic || panelCount <= 1)
            return panelArcminutes.Value;

        var count = Math.Max(1, panelCount);
        var overlap = Math.Clamp(overlapPercent / 100d, 0d, 0.95d);
        var coverageFactor = 1d + ((count - 1) * (1d - overlap));
        return panelArcminutes.Value * coverageFactor;
    }

    /// <summary>
    /// Arcminutes are divided by 60 to get degrees, and the 0.001 tolerance is checked in degrees.
    /// For example, 90' shows as "1.5°".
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
            return $"{maxArcminutes.Value / 60d:0.##}°";

        if (minArcminutes.HasValue)
            return $"{minArcminutes.Value / 60d:0.##}°";

        return "n/a";
    }

    /// <summary>
    /// Values under 60 stay in arcminutes. Larger values split into whole degrees plus the
    /// remaining arcminutes, which are dropped when below 0.01. For example, 90 gives "1° 30'" and
    /// 120 gives "2°".
    /// </summary>
    private static string FormatArcminuteValue(double arcminutes)
    {
        if (arcminutes < 60)
            return $"{arcminutes:0.##}'";

        var degrees = Math.Floor(arcminutes / 60.0);
        var remainder = arcminutes - (degrees * 60.0);
        return remainder < 0.01 ? $"{degrees:0}°" : $"{degrees:0}° {remainder:0.#}'";
    }

    /// <summary>
    /// All four pixel bounds must be present, otherwise the result is "n/a". When the minimum and
    /// maximum sizes are equal, one size is shown; otherwise the text shows the minimum to the
    /// maximum.
    /// </summary>
    private static string FormatResolution(CommunityTargetDto target)
    {
        if (!target.MinCameraPixelWidth.HasValue || !target.MaxCameraPixelWidth.HasValue
            || !target.MinCameraPixelHeight.HasValue || !target.MaxCameraPixelHeight.HasValue)
            return "n/a";

        var isSingleResolution =
            target.MinCameraPixelWidth == target.MaxCameraPixelWidth
            && target.MinCameraPixelHeight == target.MaxCameraPixelHeight;

        return isSingleResolution
            ? $"{target.MaxCameraPixelWidth!.Value:0}x{target.MaxCameraPixelHeight!.Value:0} px"
            : $"{target.MinCameraPixelWidth!.Value:0}x{target.MinCameraPixelHeight!.Value:0}-{target.MaxCameraPixelWidth!.Value:0}x{target.MaxCameraPixelHeight!.Value:0} px";
    }

    /// <summary>
    /// Shows "-" unless both values exist, and rounds each value to one decimal.
    /// </summary>
    private static string FormatApproxCoordinatePair(double? latitude, double? longitude)
    {
        if (!latitude.HasValue || !longitude.HasValue)
            return "-";

        return $"{latitude.Value:0.#}, {longitude.Value:0.#}";
    }

    /// <summary>
    /// An explicit Bortle class wins. If there is none, a class is derived from the sky quality
    /// reading and marked with "~".
    /// </summary>
    private static string FormatObservatoryBortle(CommunityTargetDto target)
    {
        if (target.OwnerObservatoryBortleClass.HasValue)
            return $"B{target.OwnerObservatoryBortleClass.Value}";

        if (target.OwnerObservatorySkyQualityMpsas.HasValue)
            return $"~B{ObservatorySkyQualityHelper.DeriveBortleClassFromSkyQuality(target.OwnerObservatorySkyQualityMpsas.Value)}";

        return "-";
    }

    private static string FormatMagnitude(double? magnitude)
        => magnitude.HasValue ? $"{magnitude.Value:0.0} mag" : "n/a";

    /// <summary>
    /// Display names take precedence over the enum values whenever any display name is non-blank.
    /// Names are trimmed and deduplicated ignoring case, and the first spelling is kept. The
    /// standard filters come first in L, R, G, B, Ha, Sii, Oiii order, followed by any other names
    /// alphabetically. For example, "Oiii", " ha", "Custom", "HA" gives "ha, Oiii, Custom".
    /// </summary>
    private static string FormatRelevantFilterSummary(
        IReadOnlyCollection<ECameraFilter> relevantFilters,
        IReadOnlyCollection<string>? relevantFilterDisplayNames = null)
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

        var normalizedNames = (relevantFilterDisplayNames ?? [])
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(name => name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var names = normalizedNames.Count > 0
            ? normalizedNames
            : relevantFilters.Distinct().Select(filter => filter.ToString()).ToList();

        if (names.Count == 0)
        {
            return "n/a";
        }

        var ordered = names
            .OrderBy(name => standardOrder.TryGetValue(name, out var rank) ? rank : int.MaxValue)
            .ThenBy(name => name, StringComparer.OrdinalIgnoreCase);

        return string.Join(", ", ordered);
    }

    /// <summary>
    /// Prefers the display name, then the user name, and otherwise returns "Unknown".
    /// </summary>
    private static string GetOwnerDisplayLabel(CommunityTargetDto target)
    {
        if (!string.IsNullOrWhiteSpace(target.OwnerDisplayName))
            return target.OwnerDisplayName;

        if (!string.IsNullOrWhiteSpace(target.OwnerUserName))
            return target.OwnerUserName;

        return "Unknown";
    }

    /// <summary>
    /// Uses the preview title when present; otherwise the alt text is built from the target name.
    /// </summary>
    private static string GetPreviewAltText(CommunityTargetDto target, CommunityTargetCardPreviewDto preview)
    {
        if (!string.IsNullOrWhiteSpace(preview.Title))
            return preview.Title;

        return $"Image preview for {target.Name}";
    }

    /// <summary>
    /// True only for an absolute URL whose host contains astrobin.com. A relative, null or
    /// unparsable URL gives false.
    /// </summary>
    private static bool IsAstroBinPreview(CommunityTargetCardPreviewDto preview)
        => Uri.TryCreate(preview.AstroBinUrl, UriKind.Absolute, out var uri)
           && uri.Host.Contains("astrobin.com", StringComparison.OrdinalIgnoreCase);

    private static bool IsIntegrationPreviewCardPreview(CommunityTargetCardPreviewDto preview)
        => preview.SourceIntegrationPreviewId.HasValue;

    /// <summary>
    /// Integration previews get no open action.
    /// </summary>
    private static bool ShouldShowPreviewOpenAction(CommunityTargetCardPreviewDto preview)
        => !IsIntegrationPreviewCardPreview(preview);

    private static string GetPreviewOpenLabel(CommunityTargetCardPreviewDto preview)
        => IsAstroBinPreview(preview) ? "AstroBin" : "Open";

    /// <summary>
    /// Only targets with a previewable image link take part in the page-wide flip controls.
    /// </summary>
    private IEnumerable<CommunityTargetDto> GetCurrentPageDisplayedTargets()
        => CurrentPageTargets
            .Where(target => target.HasPreviewableImageLink);

    private bool CanFlipCurrentPageCards()
        => GetCurrentPageDisplayedTargets().Any();

    /// <summary>
    /// Returns false on a page with no previewable cards, so an empty page never counts as all
    /// flipped.
    /// </summary>
    private bool AreAllCurrentPagePreviewableCardsFlipped()
    {
        var displayedTargets = GetCurrentPageDisplayedTargets().ToList();
        return displayedTargets.Count > 0 && displayedTargets.All(target => _flippedCardTargetIds.Contains(target.Id));
    }

    /// <summary>
    /// If every previewable card is already flipped, all of them are unflipped by removing their
    /// Ids. Otherwise ToggleCardPreviewAsync is awaited one card at a time, and only for cards not
    /// yet flipped, so cards that are already flipped stay flipped.
    /// </summary>
    private async Task ToggleCurrentPageCardPreviewsAsync()
    {
        var displayedTargets = GetCurrentPageDisplayedTargets().ToList();
        if (displayedTargets.Count == 0)
            return;

        if (displayedTargets.All(target => _flippedCardTargetIds.Contains(target.Id)))
        {
            foreach (var target in displayedTargets)
                _flippedCardTargetIds.Remove(target.Id);

            return;
        }

        foreach (var target in displayedTargets)
        {
            if (!_flippedCardTargetIds.Contains(target.Id))
                await ToggleCardPreviewAsync(target);
        }
    }

    /// <summary>
    /// Prefers the user name, the reverse of GetOwnerDisplayLabel, and falls back to that method.
    /// </summary>
    private static string GetPreviewOwnerLabel(CommunityTargetDto target)
    {
        if (!string.IsNullOrWhiteSpace(target.OwnerUserName))
            return target.OwnerUserName;

        return GetOwnerDisplayLabel(target);
    }

    private bool IsCardPreviewVisible(Guid communityTargetId)
        => _flippedCardTargetIds.Contains(communityTargetId);

    private bool IsCardPreviewLoading(Guid communityTargetId)
        => _loadingCardPreviewTargetIds.Contains(communityTargetId);

    /// <summary>
    /// Returns null when a target has no previews. A missing index defaults to 0. An index outside
    /// the list, for example after the list shrinks, is reset to 0 and stored, so this getter can
    /// change state.
    /// </summary>
    private CommunityTargetCardPreviewDto? GetCardPreview(Guid communityTargetId)
    {
        if (!_cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) || previews.Count == 0)
            return null;

        var currentIndex = _cardPreviewIndexByTargetId.GetValueOrDefault(communityTargetId);
        if (currentIndex < 0 || currentIndex >= previews.Count)
        {
            currentIndex = 0;
            _cardPreviewIndexByTargetId[communityTargetId] = currentIndex;
        }

        return previews[currentIndex];
    }

    private bool HasMultipleCardPreviews(Guid communityTargetId)
        => _cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) && previews.Count > 1;

    /// <summary>
    /// Moves the index forward and wraps around: with 3 previews, index 2 goes to 0. A target with
    /// fewer than two previews is left unchanged.
    /// </summary>
    private void ShowNextCardPreview(Guid communityTargetId)
    {
        if (!_cardPreviewsByTargetId.TryGetValue(communityTargetId, out var previews) || previews.Count <= 1)
            return;

        var currentIndex = _cardPreviewIndexByTargetId.GetValueOrDefault(communityTargetId);
        _cardPreviewIndexByTargetId[communityTargetId] = (currentIndex + 1) % previews.Count;
    }

    private string? GetCardPreviewError(Guid communityTargetId)
        => _cardPreviewErrors.GetValueOrDefault(communityTargetId);

    /// <summary>
    /// The fullscreen image falls back to the thumbnail. If both are blank, the method returns
    /// before any state changes. The title falls back to the target name. The state is set before
    /// the JS call, so the overlay renders even if the page classes are applied later.
    /// </summary>
    private async Task OpenCardPreviewFullscreenAsync(CommunityTargetDto target, CommunityTargetCardPreviewDto preview)
    {
        var imageUrl = preview.FullscreenImageUrl ?? preview.ThumbnailUrl;
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            return;
        }

        _cardPreviewFullscreenImageUrl = imageUrl;
        _cardPreviewFullscreenTitle = string.IsNullOrWhiteSpace(preview.Title) ? target.Name : preview.Title;
        _cardPreviewFullscreenAltText = GetPreviewAltText(target, preview);
        _showCardPreviewFullscreen = true;

        await SetCardPreviewFullscreenChromeAsync(true);
    }

    /// <summary>
    /// The overlay state is cleared before the page classes and scroll lock are removed.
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
    /// Does nothing once the component is disposed. When active, the method adds the
    /// am-card-fullscreen-active class to the html and body elements and hides their overflow to
    /// stop page scrolling. When inactive, it removes the class and resets the inline overflow to
    /// empty, so the stylesheet value applies again. The script runs through eval over JS interop.
    /// </summary>
    private Task SetCardPreviewFullscreenChromeAsync(bool active)
    {
        if (_isDisposed)
            return Task.CompletedTask;

        var script = active
            ? "document.documentElement.classList.add('am-card-fullscreen-active');"
                + "document.body.classList.add('am-card-fullscreen-active');"
                + "document.documentElement.style.overflow='hidden';"
                + "document.body.style.overflow='hidden';"
            : "document.documentElement.classList.remove('am-card-fullscreen-active');"
                + "document.body.classList.remove('am-card-fullscreen-active');"
                + "document.documentElement.style.overflow='';"
                + "document.body.style.overflow='';";

        return JSRuntime.InvokeVoidAsync("eval", script).AsTask();
    }

    private bool IsMobileCardSectionsExpanded(Guid targetId)
        => _expandedMobileCardSectionIds.Contains(targetId);

    /// <summary>
    /// HashSet.Add returns false when the Id is already present, and the Id is then removed, so
    /// each call flips the expanded state.
    /// </summary>
    private void ToggleMobileCardSections(Guid targetId)
    {
        if (!_expandedMobileCardSectionIds.Add(targetId))
        {
            _expandedMobileCardSectionIds.Remove(targetId);
        }
    }

    /// <summary>
    /// Fourteen fields have fixed labels. AddedDate, Total, Imaging, Autofocus, Plate, Observations
    /// and Changed fall through to their enum names, for example "AddedDate".
    /// </summary>
    private static string GetSortFieldLabel(CommunityTargetResultSortField field)
    {
        switch (field)
        {
            case CommunityTargetResultSortField.Activity:
                return "Recent activity";
            case CommunityTargetResultSortField.Upvotes:
                return "Upvotes";
            case CommunityTargetResultSortField.Comments:
                return "Comments";
            case CommunityTargetResultSortField.Name:
                return "Name";
            case CommunityTargetResultSortField.ObjectType:
                return "Object type";
            case CommunityTargetResultSortField.Magnitude:
                return "Magnitude";
            case CommunityTargetResultSortField.RightAscension:
                return "Right ascension";
            case CommunityTargetResultSortField.Declination:
                return "Declination";
            case CommunityTargetResultSortField.FocalLength:
                return "Focal length";
            case CommunityTargetResultSortField.PixelSize:
                return "Pixel size";
            case CommunityTargetResultSortField.PixelScale:
                return "Pixel scale";
            case CommunityTargetResultSortField.FovWidth:
                return "FOV";
            case CommunityTargetResultSortField.Aperture:
                return "Aperture";
            case CommunityTargetResultSortField.SkyPA:
                return "Sky PA";
            default:
                return field.ToString();
        }
    }

    /// <summary>
    /// The ascending state uses the outline style and the descending state the primary style. The
    /// direction text and icon class follow the same flag.
    /// </summary>
    private string GetSortDirectionButtonCssClass()
        => _sortAscending ? "e-outline" : "e-primary";

    private string GetSortDirectionText()
        => _sortAscending ? "Ascending" : "Descending";

    private string GetSortDirectionIconClass()
        => _sortAscending ? "e-icons e-sorting-2" : "e-icons e-sorting-3";

    /// <summary>
    /// Sort fields with explicit values 0 to 20. Only the first fourteen have labels in
    /// GetSortFieldLabel.
    /// </summary>
    private enum CommunityTargetResultSortField
    {
        Activity = 0,
        Upvotes = 1,
        Comments = 2,
        Name = 3,
        ObjectType = 4,
        Magnitude = 5,
        RightAscension = 6,
        Declination = 7,
        FocalLength = 8,
        PixelSize = 9,
        PixelScale = 10,
        FovWidth = 11,
        Aperture = 12,
        SkyPA = 13,
        AddedDate = 14,
        Total = 15,
        Imaging = 16,
        Autofocus = 17,
        Plate = 18,
        Observations = 19,
        Changed = 20
    }
}

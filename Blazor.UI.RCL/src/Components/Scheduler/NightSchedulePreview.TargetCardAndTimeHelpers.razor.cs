/*
 * Drives the target-card dialog of the night schedule preview, plus the time, coordinate and retry
 * helpers it uses. Opening a card resets the card fields, fetches the target, its captured images
 * and their micro-thumbnails, merges the thumbnails into the images and builds the image history.
 * The edit, update, delete, imaging-goal and AstroBin handlers refresh that shared card state and
 * then call GeneratePreview(forceReload: true) so the schedule reflects the change. Session and
 * altitude lookups take observatory local times and convert them to UTC first, because sessions
 * and altitude points are kept in UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Inputs;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Weather.Interfaces;
using Shared.Services.Scheduler;
using Shared.Services.Astronomy;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Night schedule preview showing generated sessions and skipped targets
/// </summary>
public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// The Blazor container sets these injected services after construction; the default!
    /// initializers only satisfy nullable analysis until then.
    /// </summary>
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
    [Inject] private ILogger<NightSchedulePreview> Logger { get; set; } = default!;
    [Inject] private Shared.Services.Astronomy.IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = default!;
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; } = default!;
    [Inject] private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = default!;
    [Inject] private IClientConfigurationApiService ClientConfigService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = default!;
    [Inject] private ISchedulerConfigurationStateService ConfigStateService { get; set; } = default!;

    [Inject] private IWeatherApiService WeatherService { get; set; } = default!;
    [Inject] private UserPreferenceService UserPreferenceService { get; set; } = default!;
    [Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceService { get; set; } = default!;
    [Inject] private IEquipmentApiService EquipmentService { get; set; } = default!;
    [Inject] private IObservatoryApiService ObservatoryService { get; set; } = default!;
    [Inject] private ISchedulerConfigurationApiService ConfigurationService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService TargetService { get; set; } = default!;
    [Inject] private ISchedulingAlgorithmService SchedulingAlgorithm { get; set; } = default!;

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    private async Task OpenTargetCardAsync(Guid targetId, string? targetName)
    {
        // An empty id leaves the dialog closed and the current card state untouched.
        if (targetId == Guid.Empty)
        {
            return;
        }

        // The dialog opens in a loading state before any await, and the previous target and
        // history are cleared so stale data from another target never shows while the new data
        // loads.
        _targetCardDisplayName = targetName;
        _targetCardDialogVisible = true;
        _isLoadingTargetCard = true;
        _targetCardTarget = null;
        _targetCardImageHistory = null;

        try
        {
            // The three requests are started together and run concurrently; none is awaited until
            // all have been started.
            var targetTask = TargetService.GetScheduledTargetByIdAsync(targetId);
            var imagesTask = CapturedImageService.GetByTargetAsync(targetId, includeThumbnails: false);
            var microThumbnailsTask = CapturedImageService.GetMicroThumbnailsForTargetAsync(targetId);

            // If any request throws, WhenAll rethrows into the catch below, leaving the card open
            // with a null target and history.
            await Task.WhenAll(targetTask, imagesTask, microThumbnailsTask);

            _targetCardTarget = await targetTask;
            var capturedImages = await imagesTask;
            var microThumbnails = await microThumbnailsTask;

            // Thumbnails are only filled in where an image has none yet. For example, an image
            // with an empty MicroThumbnailBase64 whose Id is in the dictionary gets that entry,
            // while an image that already has one keeps it.
            if (capturedImages != null && microThumbnails != null)
            {
                foreach (var image in capturedImages)
                {
                    if (string.IsNullOrEmpty(image.MicroThumbnailBase64) && microThumbnails.TryGetValue(image.Id, out var thumbnail))
                    {
                        image.MicroThumbnailBase64 = thumbnail;
                    }
                }
            }

            // A null image list gives a null history rather than an empty one.
            _targetCardImageHistory = capturedImages?.ToImageHistoryItems();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load target card for target {TargetId}", targetId);
        }
        finally
        {
            // Runs on success and on failure, so the spinner never stays on.
            _isLoadingTargetCard = false;
        }
    }

    private Shared.Model.DTO.DSO.DeepSkyObjectDto? GetTargetCardDeepSkyObject()
    {
        // A new DTO is built on each call from the current card target.
        return _targetCardTarget != null ? BuildDeepSkyObjectFromTarget(_targetCardTarget) : null;
    }

    private List<DailyImagingPossibility>? GetTargetCardImagingPossibilities()
    {
        // Null both when no target is shown and when nothing has been loaded yet for this target's
        // id.
        return _targetCardTarget != null
            ? _targetCardImagingPossibilities.GetValueOrDefault(_targetCardTarget.Id)
            : null;
    }

    private bool IsTargetCardImagingPossibilitiesLoading()
    {
        return _targetCardTarget != null && _loadingTargetCardImagingPossibilities.Contains(_targetCardTarget.Id);
    }

    private bool ShouldShowTargetCardLoadFullYearButton()
    {
        return _targetCardTarget != null && _targetCardShowLoadFullYearButtons.Contains(_targetCardTarget.Id);
    }

    private async Task HandleTargetCardLoadInitialImagingPossibilities(Guid targetId)
    {
        await LoadTargetCardImagingPossibilities(targetId, loadFullYear: false);
    }

    private async Task HandleTargetCardLoadFullYear(Guid targetId)
    {
        await LoadTargetCardImagingPossibilities(targetId, loadFullYear: true);
    }

    private Task HandleTargetCardImagingDateSelected((ScheduledTargetDto Target, DateTime Date) args)
    {
        return Task.CompletedTask;
    }

    private Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetFilterAssignmentsForTarget(List<ECameraFilter>? relevantFilters)
    {
        // Falls back to an empty dictionary when the session holds no profiles.
        var allAssignments = SessionData.FilterMoonAvoidanceProfiles ?? new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>();
        // Standard filters allowed by the current equipment, narrowed by relevantFilters through
        // the helper.
        var allowedStandardFilters = EquipmentFilterContextHelper.GetRelevantAssignments(_equipment, relevantFilters)
            .Where(a => a.StandardFilter.HasValue)
            .Select(a => a.StandardFilter!.Value)
            .ToHashSet();

        // If this equipment config has no standard-filter assignments, just return all (legacy behavior).
        if (allowedStandardFilters.Count == 0)
        {
            // With relevantFilters empty or null, the session's own dictionary is returned as is,
            // not a copy, so changes to it by a caller affect SessionData too.
            return relevantFilters != null && relevantFilters.Any()
                ? allAssignments.Where(kvp => relevantFilters.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                : allAssignments;
        }

        // Keeps only profiles whose filter is allowed. For example, allowed {Ha, OIII} and session
        // profiles for Ha, OIII and L give two entries.
        return allAssignments
            .Where(kvp => allowedStandardFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    private Dictionary<string, MoonAvoidanceProfileDto> GetNamedFilterAssignmentsForTarget(List<ECameraFilter>? relevantFilters)
    {
        return EquipmentFilterContextHelper.GetMappedProfilesByName(_equipment, _moonAvoidanceAssignmentsV2, SessionData.FilterMoonAvoidanceProfiles, relevantFilters);
    }

    private async Task EnsureMoonAvoidanceAssignmentsLoadedAsync()
    {
        // Loads at most once per component; an empty result or a failed load leaves the list
        // empty, so the next call requests it again.
        if (_moonAvoidanceAssignmentsV2.Count > 0)
        {
            return;
        }

        try
        {
            _moonAvoidanceAssignmentsV2 = await MoonAvoidanceService.GetUserFilterAssignmentsV2Async();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Unable to load v2 moon avoidance assignments for night preview");
            // The failure is swallowed and logged at debug level, so callers carry on with no v2
            // assignments.
            _moonAvoidanceAssignmentsV2 = new List<UserFilterMoonAvoidanceAssignmentDto>();
        }
    }

    private async Task HandleTargetCardEditAsync(ScheduledTargetDto target)
    {
        _editTargetDialogTarget = target;
        _editTargetDialogVisible = true;
        // Only opens the edit dialog; the await just lets the method stay async.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Unlike opening the card, the two image requests here run one after the other, and any
    /// exception propagates to the caller without being caught here.
    /// </summary>
    private async Task HandleEditTargetDialogUpdatedAsync(ScheduledTargetDto updatedTarget)
    {
        _targetCardTarget = updatedTarget;
        _editTargetDialogTarget = updatedTarget;

        // Reload images and thumbnails after target update
        var capturedImages = await CapturedImageService.GetByTargetAsync(updatedTarget.Id, includeThumbnails: false);
        var microThumbnails = await CapturedImageService.GetMicroThumbnailsForTargetAsync(updatedTarget.Id);
        if (capturedImages != null && microThumbnails != null)
        {
            foreach (var image in capturedImages)
            {
                if (string.IsNullOrEmpty(image.MicroThumbnailBase64) && microThumbnails.TryGetValue(image.Id, out var thumbnail))
                {
                    image.MicroThumbnailBase64 = thumbnail;
                }
            }
        }

        _targetCardImageHistory = capturedImages?.ToImageHistoryItems();

        // Regenerates from fresh data so the preview shows the edited target.
        await GeneratePreview(forceReload: true);
    }

    private Task HandleEditTargetDialogCanceledAsync()
    {
        _editTargetDialogTarget = null;
        return Task.CompletedTask;
    }

    private async Task HandleTargetCardUpdatedAsync(ScheduledTargetDto target)
    {
        _targetCardTarget = target;

        // Guards against the dialog passing back a null target; the preview is regenerated either
        // way.
        if (_targetCardTarget is not null)
        {
            var capturedImages = await CapturedImageService.GetByTargetAsync(_targetCardTarget.Id, includeThumbnails: false);
            var microThumbnails = await CapturedImageService.GetMicroThumbnailsForTargetAsync(_targetCardTarget.Id);

            if (capturedImages != null && microThumbnails != null)
            {
                foreach (var image in capturedImages)
                {
                    if (string.IsNullOrEmpty(image.MicroThumbnailBase64) && microThumbnails.TryGetValue(image.Id, out var thumbnail))
                    {
                        image.MicroThumbnailBase64 = thumbnail;
                    }
                }
            }

            _targetCardImageHistory = capturedImages?.ToImageHistoryItems();
        }

        await GeneratePreview(forceReload: true);
    }

    private async Task HandleTargetCardDeleteAsync(Guid targetId)
    {
        try
        {
            // A false result leaves the dialog open and the card unchanged; only a confirmed
            // deletion closes the card and rebuilds the preview.
            var success = await TargetService.DeleteScheduledTargetAsync(targetId);
            if (success)
            {
                _targetCardDialogVisible = false;
                _targetCardTarget = null;
                _targetCardImageHistory = null;
                await GeneratePreview(forceReload: true);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so the dialog stays open.
            Logger.LogWarning(ex, "Failed to delete target {TargetId} from target card dialog", targetId);
        }
    }

    private Task HandleTargetCardViewSessionsAsync(Guid targetId)
    {
        return Task.CompletedTask;
    }

    private Task HandleTargetCardViewCapturesAsync(ScheduledTargetDto target)
    {
        _targetToViewCapturedImages = target;
        _capturedImagesDialogVisible = true;
        return Task.CompletedTask;
    }

    private void HandleEditImagingGoals(ScheduledTargetDto target)
    {
        // ShowAsync is not awaited, and nothing happens if the dialog reference has not been set
        // yet.
        _editImagingGoalsDialog?.ShowAsync(target);
    }

    private async Task HandleImagingGoalsUpdated(ScheduledTargetDto updatedTarget)
    {
        // Refetches the target only when the card is showing the same one, so the card picks up
        // the saved goals.
        if (_targetCardTarget?.Id == updatedTarget.Id)
        {
            _targetCardTarget = await TargetService.GetScheduledTargetByIdAsync(updatedTarget.Id);
        }
        await GeneratePreview(forceReload: true);
    }

    private void HandleAssignAstroBinImage(ScheduledTargetDto target)
    {
        _targetForAstroBinAssignment = target;
        _astroBinDialog?.Show();
    }

    private async Task HandleAstroBinImageAssigned(string? astroBinImageId)
    {
        if (_targetForAstroBinAssignment != null)
        {
            // Nothing is done when no target was stored by HandleAssignAstroBinImage.
            bool success;
            // An empty or whitespace id means the AstroBin image is removed instead of assigned.
            if (string.IsNullOrWhiteSpace(astroBinImageId))
            {
                success = await TargetService.RemoveAstroBinImageAsync(_targetForAstroBinAssignment.Id);
            }
            else
            {
                success = (await TargetService.AssignAstroBinImageAsync(_targetForAstroBinAssignment.Id, astroBinImageId)).Success;
            }

            if (success)
            {
                // Regenerate preview to reflect the target with updated AstroBinImageId
                await GeneratePreview(forceReload: true);
            }
        }
    }

    private Task OnCapturedImagesDialogVisibleChanged(bool isVisible)
    {
        _capturedImagesDialogVisible = isVisible;
        // Hiding the dialog also drops the target it was showing.
        if (!isVisible)
        {
            _targetToViewCapturedImages = null;
        }
        return Task.CompletedTask;
    }

    private void HandleViewInSkyAtlas(ScheduledTargetDto target)
    {
        // Invariant formatting keeps a decimal point in the coordinates whatever the culture. RA
        // is passed in hours as stored, and the name is URL-escaped.
        NavigationManager.NavigateTo(FormattableString.Invariant($"/sky-atlas?ra={target.RightAscension}&dec={target.Declination}&name={Uri.EscapeDataString(target.Name)}"));
    }

    private static Shared.Model.DTO.DSO.DeepSkyObjectDto BuildDeepSkyObjectFromTarget(ScheduledTargetDto target)
    {
        return new Shared.Model.DTO.DSO.DeepSkyObjectDto
        {
            Id = target.Id,
            Identifier = target.Name,
            RightAscension = target.RightAscension * 15.0, // Convert decimal hours to degrees
            Declination = target.Declination,
            SimbadObjectType = new Shared.Model.DTO.Master.SimbadObjectTypeDto
            {
                BaseType = target.ObjectType ?? "Target"
            }
        };
    }

    /// <summary>
    /// Gets the scheduled session that includes the specified time
    /// </summary>
    private SchedulerPreviewSessionDto? GetSessionAtTime(DateTime time)
    {
        // Returns null when no preview has been generated yet.
        if (_preview?.Sessions == null) return null;

        // Convert UI time (observatory local time) to UTC for proper session matching
        // Sessions are stored in UTC, so we need to convert the observatory time to UTC for comparison
        var utcTime = FromObservatoryTime(time);

        // Find session that contains this time
        return _preview.Sessions.FirstOrDefault(s =>
            utcTime >= s.StartTimeUtc && utcTime <= s.EndTimeUtc);
    }

    /// <summary>
    /// Gets the altitude data point of a session closest to the specified observatory local time
    /// </summary>
    private AltitudeDataPoint? GetAltitudeDataAtTime(SchedulerPreviewSessionDto session, DateTime time)
    {
        // Returns null when the session has no altitude data.
        var chartData = GetPreferredChartAltitudeData(session).ToList();
        if (!chartData.Any())
            return null;

        // Convert observatory local time to UTC before matching
        var utcTime = FromObservatoryTime(time);

        // Picks the point nearest in absolute minutes. For example, with points at 22:00 and 22:30
        // UTC, a time of 22:20 UTC picks the 22:30 point, which is 10 minutes away rather than 20.
        // OrderBy is stable, so on a tie the earlier point in the list wins.
        return chartData
            .OrderBy(d => Math.Abs((d.TimeUtc - utcTime).TotalMinutes))
            .FirstOrDefault();
    }

    /// <summary>
    /// Converts observatory local time to UTC
    /// </summary>
    private DateTime FromObservatoryTime(DateTime observatoryTime)
    {
        // Without an observatory the time is returned unchanged and treated as already UTC.
        if (_observatory == null)
            return observatoryTime;

        try
        {
            // ConvertTimeToUtc throws when a Local or Utc kind does not match the given zone, so
            // the kind is relabelled to Unspecified without shifting the clock value.
            var unspecifiedTime = observatoryTime.Kind == DateTimeKind.Unspecified
                ? observatoryTime
                : DateTime.SpecifyKind(observatoryTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(unspecifiedTime, _observatory.ObservatoryTimeZoneInfo);
        }
        catch
        {
            // This also covers local times that do not exist in the zone, such as those skipped
            // when clocks go forward.
            return observatoryTime; // Fallback to original time if conversion fails
        }
    }

    private string FormatRA(double raHours)
    {
        // Splits decimal hours by truncation. For example, 5.5 gives 5 h, 30 m and 0.0 s, shown as
        // "05h 30m 00.0s".
        var hours = (int)raHours;
        var minutes = (int)((raHours - hours) * 60);
        var seconds = ((raHours - hours) * 60 - minutes) * 60;
        return $"{hours:00}h {minutes:00}m {seconds:00.0}s";
    }

    private string FormatDec(double decDegrees)
    {
        // The sign is taken before the value is made absolute, so -0.5 is shown as "-00° 30'
        // 00.0"" and the minus sign is not lost when the degrees truncate to zero.
        var sign = decDegrees >= 0 ? "+" : "-";
        var absDec = Math.Abs(decDegrees);
        var degrees = (int)absDec;
        var minutes = (int)((absDec - degrees) * 60);
        var seconds = ((absDec - degrees) * 60 - minutes) * 60;
        return $"{sign}{degrees:00}° {minutes:00}' {seconds:00.0}\"";
    }

    /// <summary>
    /// Converts UTC timestamp to observatory local time zone for display
    /// </summary>
    private DateTime ToObservatoryTime(DateTime utcTime)
    {
        if (_observatory == null)
            return utcTime;

        try
        {
            // Ensure DateTime is UTC, then convert to observatory timezone
            var utcDateTime = utcTime.Kind == DateTimeKind.Utc ? utcTime : DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, _observatory.ObservatoryTimeZoneInfo);
        }
        catch
        {
            return utcTime; // Fallback to original time if conversion fails
        }
    }

    /// <summary>
    /// Gets the timezone abbreviation for display
    /// </summary>
    private string GetTimezoneAbbreviation()
    {
        // An empty string means no observatory is known or its zone could not be read.
        if (_observatory == null)
            return "";

        try
        {
            // BaseUtcOffset is the standard offset, so daylight saving time is not shown. For
            // example, +5:30 gives "UTC+5:30", -3:30 gives "UTC-3:30" (the sign comes from Hours),
            // and zero gives "UTC+0".
            var offset = _observatory.ObservatoryTimeZoneInfo.BaseUtcOffset;
            var sign = offset >= TimeSpan.Zero ? "+" : "";
            if (offset.Minutes == 0)
                return $"UTC{sign}{offset.Hours}";
            else
                return $"UTC{sign}{offset.Hours}:{Math.Abs(offset.Minutes):D2}";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Retry an async operation with exponential backoff for transient failures
    /// </summary>
    private async Task<T?> RetryAsync<T>(Func<Task<T>> operation, int maxRetries = 3, int delayMs = 500) where T : class
    {
        // Each attempt runs the operation once. The first two catch filters only match while
        // attempts remain, so the final failure falls through to the last catch, which logs and
        // rethrows.
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            try
            {
                return await operation();
            }
            catch (HttpRequestException ex) when (attempt < maxRetries - 1)
            {
                // Errors that look like authentication failures are rethrown at once, because
                // retrying them would only repeat the rejection.
                if (IsAuthError(ex))
                {
                    throw;
                }
                // Doubles the wait on each attempt; with the defaults a failed first try waits 500
                // ms and a failed second try waits 1000 ms.
                var delay = delayMs * (int)Math.Pow(2, attempt);
                Logger.LogWarning(ex, "Transient error on attempt {Attempt}/{MaxRetries}, retrying in {Delay}ms",
                    attempt + 1, maxRetries, delay);
                await Task.Delay(delay);
            }
            catch (Exception ex) when (attempt < maxRetries - 1)
            {
                if (IsAuthError(ex))
                {
                    throw;
                }
                // Any other exception type is retried with the same backoff as HTTP failures.
                var delay = delayMs * (int)Math.Pow(2, attempt);
                Logger.LogWarning(ex, "Transient error on attempt {Attempt}/{MaxRetries}, retrying in {Delay}ms",
                    attempt + 1, maxRetries, delay);
                await Task.Delay(delay);
            }
            catch (Exception ex)
            {
                if (IsAuthError(ex))
                {
                    throw;
                }
                // The attempt count is reported as one-based.
                Logger.LogError(ex, "Failed after {Attempts} attempts", attempt + 1);
                throw;
            }
        }

        // Reached only when maxRetries is zero or negative, since the loop then never runs.
        return null;
    }

    private static bool IsAuthError(Exception ex)
    {
        // Matches on the message text rather than on a status code, so any message containing one
        // of these substrings counts as an authentication error.
        var msg = ex.Message ?? "";
        return msg.Contains("401") || msg.Contains("403") ||
               msg.Contains("Forbidden") || msg.Contains("Unauthorized");
    }
}

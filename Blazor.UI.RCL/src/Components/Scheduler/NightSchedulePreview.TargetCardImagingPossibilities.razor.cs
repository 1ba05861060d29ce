using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class NightSchedulePreview
{
    /// <summary>
    /// Assigns a selected AstroBin image to the target chosen for assignment, clears that
    /// selection, and regenerates the preview when the assignment succeeds.
    /// </summary>
    private async Task OnAstroBinImageAssignedAsync(string astroBinImageId)
    {
        if (_targetForAstroBinAssignment == null)
            return;

        try
        {
            var targetId = _targetForAstroBinAssignment.Id;
            var (success, errorMessage, _) = await TargetService.AssignAstroBinImageAsync(
                targetId,
                astroBinImageId);

            if (success)
            {
                // Update local DTO reference so the target card sees the newly bound image.
                if (_targetCardTarget?.Id == targetId)
                    _targetCardTarget = await TargetService.GetScheduledTargetByIdAsync(targetId);

                await GeneratePreview(forceReload: true);
            }
        }
        catch (Exception ex)
        {
            // The field is still set here because the finally block runs afterwards.
            Logger.LogError(ex, "Error assigning AstroBin image to target {TargetId}", _targetForAstroBinAssignment.Id);
        }
        finally
        {
            // The selection is cleared even when the assignment fails or throws.
            _targetForAstroBinAssignment = null;
        }
    }

    /// <summary>
    /// Loads or reloads 3-month or full-year imaging possibility data for the target-card preview.
    /// </summary>
    /// <returns>A task that completes once the imaging possibility data has been loaded.</returns>
    private async Task LoadTargetCardImagingPossibilities(Guid targetId, bool loadFullYear)
    {
        // The card's own DTO is preferred because it is re-fetched after an AstroBin assignment.
        var current = _targetCardTarget?.Id == targetId
            ? _targetCardTarget
            : _targets.FirstOrDefault(t => t.Id == targetId);

        if (current == null || _observatory == null)
            return;

        try
        {
            _loadingTargetCardImagingPossibilities.Add(targetId);

            // After a full-year load the full-year button is hidden; a 3-month load offers it
            // again.
            if (loadFullYear)
                _targetCardShowLoadFullYearButtons.Remove(targetId);
            else
                _targetCardShowLoadFullYearButtons.Add(targetId);

            // Renders the loading state before the calculation starts.
            await InvokeAsync(StateHasChanged);

            var dso = BuildDeepSkyObjectFromTarget(current);
            // Local first day of the current month. Called on 17 March, a 3-month load covers 1
            // March to 1 June, a full year 1 March to 1 March next year.
            var baseDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var range = loadFullYear
                ? baseDate.AddYears(1)
                : baseDate.AddMonths(3);
            var filterAssignments = GetFilterAssignmentsForTarget(current.RelevantFilters);

            var possibilities = await ImagingPossibilitiesExecutionService.CalculateAsync(
                new ImagingPossibilitiesCalculationRequest(
                    dso,
                    _observatory,
                    baseDate,
                    range,
                    filterAssignments,
                    SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>(),
                    GetNamedFilterAssignmentsForTarget(current.RelevantFilters)));

            _targetCardImagingPossibilities[targetId] = possibilities;
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Error calculating target-card imaging possibilities for target {TargetId}", targetId);
            // Replaces any earlier result so the card shows no chances instead of stale data.
            _targetCardImagingPossibilities[targetId] = new List<DailyImagingPossibility>();
        }
        finally
        {
            _loadingTargetCardImagingPossibilities.Remove(targetId);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Retries an asynchronous operation a fixed number of times when it returns a
    /// <see langword="null"/> result or fails.
    /// </summary>
    /// <typeparam name="T">Reference type returned by the operation.</typeparam>
    /// <param name="operation">Factory invoked once per attempt.</param>
    /// <param name="maxRetries">Maximum number of attempts (including the first).</param>
    /// <param name="delayMs">Delay between consecutive attempts, in milliseconds.</param>
    private async Task<T?> WithRetryAsync<T>(Func<Task<T?>> operation, int maxRetries = 8, int delayMs = 750) where T : class
    {
        for (int i = 0; i < maxRetries; i++)
        {
            try
            {
                T? result = await operation();
                // A null result counts as a failed attempt and is retried after the delay.
                if (result != null) return result;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Retry attempt {Attempt} failed", i + 1);
                // On the last attempt the caller gets the operation's own exception, not the
                // generic one below.
                if (i == maxRetries - 1) throw;
            }
            await Task.Delay(delayMs);
        }
        // Reached only when every attempt returned null, or at once when maxRetries is zero or
        // less.
        throw new Exception("Failed after multiple retries.");
    }
}

using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using BatchChartDataResponseDto = Shared.Model.DTO.Astro.BatchChartDataResponseDto;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// A beautiful card component that displays comprehensive information about a scheduled target
/// with expandable chart visualization and detailed observation planning.
/// </summary>
public partial class ScheduledTargetCard : ApplicationComponentBase
{
    /// <summary>
    /// Handles the update of the panel-enabled state based on selected panels
    /// </summary>
    private async Task HandlePanelEnabledChanged(ScheduledTargetPanelDto panel)
    {
        // Refresh the target to get updated panel states
        try
        {
            // Status is sent unchanged here. The request appears to trigger a server-side refresh
            // of the target; the panel argument is not used.
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = Target.Id,
                Name = Target.Name,
                Description = Target.Description,
                Priority = Target.Priority,
                ObjectType = Target.ObjectType,
                PA = Target.PA,
                Status = Target.Status
            };

            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            
            // Notify parent component that target has been updated
            if (OnTargetUpdated.HasDelegate && updatedTarget != null)
            {
                await OnTargetUpdated.InvokeAsync(updatedTarget);
            }
            
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating panel enabled state: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles status changes from the split button
    /// </summary>
    private async Task HandleStatusChanged(ScheduledTargetStatus newStatus)
    {
        // Picking the current status returns early, without sending a request or notifying the
        // parent.
        if (Target.Status == newStatus)
        {
            return; // No change needed
        }

        try
        {
            // Store the previous status for potential rollback
            var previousStatus = Target.Status;
            
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = Target.Id,
                Name = Target.Name,
                Description = Target.Description,
                Priority = Target.Priority,
                ObjectType = Target.ObjectType,
                PA = Target.PA,
                Status = newStatus
            };

            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            if (updatedTarget != null)
            {
                // Successfully updated - update the local DTO from the server response
                Console.WriteLine($"Successfully updated status to {newStatus} for target {Target.Name}");
                // The server response replaces the whole Target, so any fields the server changed
                // are shown too.
                Target = updatedTarget;
                
                // Notify parent component that target has been updated
                if (OnTargetUpdated.HasDelegate)
                {
                    await OnTargetUpdated.InvokeAsync(Target);
                }
            }
            else
            {
                // Update failed - revert the status and show error
                Console.WriteLine($"Failed to update status for target {Target.Name}");
                Target.Status = previousStatus;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating status: {ex.Message}");
            // Revert the UI
            StateHasChanged();
        }
    }

    /// <summary>
    /// Gets the observatory name by ID
    /// </summary>
    private string GetObservatoryName()
    {
        var observatory = SessionData.Observatories.FirstOrDefault(o => o.Id == Target.ObservatoryId);
        return observatory?.Name ?? "Unknown Observatory";
    }

    /// <summary>
    /// Gets the equipment name by ID
    /// </summary>
    private string GetEquipmentName()
    {
        var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == Target.EquipmentId);
        return equipment?.NameOfEquipment ?? "Unknown Equipment";
    }

    /// <summary>
    /// Gets the color associated with a priority level
    /// </summary>
    private string GetPriorityColor(int priority)
    {
        // Ranges are checked in order with inclusive bounds. A value of 0, a negative value or one
        // above 100 falls to the default gray, the same as 91–100.
        return priority switch
        {
            >= 1 and <= 10 => "#dc2626",   // Critical - Red
            >= 11 and <= 25 => "#ea580c",  // High - Orange
            >= 26 and <= 75 => "#2563eb",  // Medium - Blue
            >= 76 and <= 90 => "#16a34a",  // Low - Green
            >= 91 and <= 99 => "#6b7280",  // Optional - Gray
            100 => "#6b7280",              // Minimum - Gray
            _ => "#6b7280"                  // Default - Gray
        };
    }

    /// <summary>
    /// Gets the formatted size display (degrees, arcminutes, or arcseconds)
    /// </summary>
    private string GetSizeDisplay()
    {
        if (Target.SizeMinArcmin == null && Target.SizeMaxArcmin == null)
        {
            return "N/A";
        }

        double maxArcmin = Target.SizeMaxArcmin ?? 0;
        double minArcmin = Target.SizeMinArcmin ?? 0;
        // Both missing values become 0, so when only one axis is known the unit is chosen from
        // that axis alone. The early return above ensures at least one value is present.
        double maxValue = Math.Max(maxArcmin, minArcmin);

        // Convert to degrees or arcminutes or arcseconds depending on magnitude
        if (maxValue >= 60)
        {
            // Show in degrees
            double maxDeg = maxArcmin / 60.0;
            // The unit is picked from the larger axis and then applied to both axes. For example,
            // 90′ × 30′ displays as 1.50° × 0.50°.
            double minDeg = minArcmin / 60.0;
            if (Target.SizeMaxArcmin != null && Target.SizeMinArcmin != null)
            {
                return $"{maxDeg:F2}° × {minDeg:F2}°";
            }
            // When only one axis is known, only that axis is printed, so a missing axis never
            // appears as 0.
            return Target.SizeMaxArcmin != null ? $"{maxDeg:F2}°" : $"{minDeg:F2}°";
        }
        else if (maxValue < 1)
        {
            // Show in arcseconds
            double maxArcsec = maxArcmin * 60.0;
            // Sizes below 1′ are shown in arcseconds. For example, 0.5′ becomes 30.0″.
            double minArcsec = minArcmin * 60.0;
            if (Target.SizeMaxArcmin != null && Target.SizeMinArcmin != null)
            {
                return $"{maxArcsec:F1}″ × {minArcsec:F1}″";
            }
            return Target.SizeMaxArcmin != null ? $"{maxArcsec:F1}″" : $"{minArcsec:F1}″";
        }
        else
        {
            // Show in arcminutes
            if (Target.SizeMaxArcmin != null && Target.SizeMinArcmin != null)
            {
                return $"{maxArcmin:F1}′ × {minArcmin:F1}′";
            }
            return Target.SizeMaxArcmin != null ? $"{maxArcmin:F1}′" : $"{minArcmin:F1}′";
        }
    }

    private string GetAstroBinImageSrc()
    {
        if (string.IsNullOrEmpty(Target.AstroBinCachedImageDataBase64))
            return string.Empty;

        // Check if it's an external URL (starts with http/https)
        if (Target.AstroBinCachedImageDataBase64.StartsWith("http"))
        {
            return Target.AstroBinCachedImageDataBase64;
        }

        // It's base64 data
        var contentType = Target.AstroBinCachedImageContentType ?? "image/jpeg";
        return $"data:{contentType};base64,{Target.AstroBinCachedImageDataBase64}";
    }
    /// <summary>
    /// Gets the AstroBin cached image data URL if available
    /// </summary>
    private string GetAstroBinCachedImageDataUrl()
    {
        return GetAstroBinImageSrc();
    }

    /// <summary>
    /// Gets the HiPS image data URL for fallback
    /// </summary>
    private string GetHipsImageDataUrl()
    {
        if (string.IsNullOrEmpty(Target.HipsImageDataBase64))
        {
            return string.Empty;
        }

        // HiPS data is always labelled as PNG, regardless of what was stored.
        return $"data:image/png;base64,{Target.HipsImageDataBase64}";
    }

    /// <summary>
    /// Navigates to SkyAtlas with the target coordinates
    /// </summary>
    private async Task NavigateToSkyAtlas()
    {
        await OnViewInSkyAtlas.InvokeAsync(Target);
    }

    /// <summary>
    /// Navigates to DSO Details page for the target
    /// </summary>
    private void NavigateToDsoDetails()
    {
        // Build a minimal DSO DTO so DsoDetails can identify by Id and fetch complete info
        var dso = new DeepSkyObjectDto
        {
            Id = Target.Id,                 // Use scheduled target Id as the persistent identity
            Identifier = Target.Name,       // Primary display identifier
            RightAscension = Target.RightAscension * 15.0, // Convert hours to degrees for DTO consistency
            Declination = Target.Declination,
            SimbadObjectType = new Shared.Model.DTO.Master.SimbadObjectTypeDto
            {
                BaseType = Target.ObjectType ?? "Target"
            }
        };

        // Store navigation context and current target on session storage
        SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
        {
            SourcePage = "Scheduler",
            SourceTitle = "Scheduler",
            SourceUrl = "/remote-control",
            TargetName = Target.Name
        };
        // The DSO must be stored in session data before navigating, so that the details page can
        // read it when it loads.
        SessionData.CurrentTargetDso = dso;
        // Include coordinates in the route as a fallback channel
        NavigationManager.NavigateTo($"/object/coordinates/{dso.RightAscension:F6}/{dso.Declination:F6}", false);
    }

    /// <summary>
    /// Handles quick edit menu item selections
    /// </summary>
    private async Task HandleQuickEditSelected(string itemId)
    {
        switch (itemId)
        {
            case "toggle-chart":
                await ToggleChartExpanded();
                break;
            case "toggle-imaging":
                await ToggleImagingExpanded();
                break;
            case "toggle-image":
                await HandleToggleImageVisibility();
                break;
            case "astrobin":
                HandleAssignAstroBinImage();
                break;
            case "remove-astrobin":
                await HandleRemoveAstroBinImage();
                break;
            case "export-astrobin-summary":
                await HandleExportAstroBinSummaryAsync();
                break;
        }
    }

    private async Task HandleExportAstroBinSummaryAsync()
    {
        try
        {
            // Any failure while fetching, building or downloading shows a single error toast and
            // is logged with the target id.
            var capturedImages = await CapturedImageService.GetByTargetAsync(Target.Id, false);
            var csv = AstroBinExportHelper.BuildCsv(Target, capturedImages);
            var fileName = AstroBinExportHelper.BuildFileName(Target);
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(csv));
            // The CSV is sent to the downloadFile JavaScript function as base64, with an explicit
            // UTF-8 charset.
            await JSRuntime.InvokeVoidAsync("downloadFile", fileName, base64, "text/csv;charset=utf-8");

            NotificationService.ShowToast(EToastType.Success, "AstroBin CSV exported.", "Export", 5000);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to export AstroBin CSV for target {TargetId}", Target.Id);
            NotificationService.ShowToast(EToastType.Error, "Failed to export AstroBin CSV.", "Export", 5000);
        }
    }

    /// <summary>
    /// Handles the toggle of image visibility
    /// </summary>
    private async Task HandleToggleImageVisibility()
    {
        // Update the ShowImage property on the target
        try
        {
            // The value is flipped locally first, so the UI updates before the server replies. The
            // reply then sets the final value.
            Target.ShowImage = !Target.ShowImage;
            
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = Target.Id,
                ShowImage = Target.ShowImage
            };
            
            // Only Id and ShowImage are set on this DTO. If the call fails or returns null, the
            // catch block flips the value back.
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            Target.ShowImage = updatedTarget.ShowImage;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error toggling image visibility: {ex.Message}");
            // Revert the change
            Target.ShowImage = !Target.ShowImage;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Handles when user wants to assign an AstroBin image (delegates to parent)
    /// </summary>
    private async Task HandleAssignAstroBinImage()
    {
        if (OnAssignAstroBinImage.HasDelegate)
        {
            await OnAssignAstroBinImage.InvokeAsync(Target);
        }
    }

    /// <summary>
    /// Handles the assignment of an AstroBin image
    /// </summary>
    private async Task HandleAstroBinImageAssigned(string astroBinImageId)
    {
        try
        {
            var (success, newImageId, imageUrl) = await ScheduledTargetService.AssignAstroBinImageAsync(Target.Id, astroBinImageId);
            
            if (success)
            {
                Console.WriteLine($"Successfully assigned AstroBin image {astroBinImageId} to target {Target.Name}");
                // Update local target with the new image
                Target.AstroBinImageId = newImageId;
                Target.AstroBinImageUrl = imageUrl;
                await InvokeAsync(StateHasChanged);
                
                // Notify parent component that target has been updated
                if (OnTargetUpdated.HasDelegate)
                {
                    await OnTargetUpdated.InvokeAsync(Target);
                }
            }
            else
            {
                Console.WriteLine($"Failed to assign AstroBin image to target {Target.Name}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error assigning AstroBin image: {ex.Message}");
            // The exception is logged and then rethrown, so the caller sees the failure.
            throw;
        }
    }

    /// <summary>
    /// Handles removal of AstroBin image
    /// </summary>
    private async Task HandleRemoveAstroBinImage()
    {
        try
        {
            var success = await ScheduledTargetService.RemoveAstroBinImageAsync(Target.Id);
            
            if (success)
            {
                Console.WriteLine($"Successfully removed AstroBin image from target {Target.Name}");
                // Clear the image from local target
                Target.AstroBinImageId = null;
                Target.AstroBinImageUrl = null;
                // InvokeAsync is used so the re-render runs on the renderer's context after the
                // awaited service call.
                await InvokeAsync(StateHasChanged);
                
                // Notify parent component that target has been updated
                if (OnTargetUpdated.HasDelegate)
                {
                    await OnTargetUpdated.InvokeAsync(Target);
                }
            }
            else
            {
                Console.WriteLine($"Failed to remove AstroBin image from target {Target.Name}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error removing AstroBin image: {ex.Message}");
        }
    }

    /// <summary>
    /// Loads chart data for the effective observatory (based on target's observatory ID).
    /// </summary>
    private async Task LoadChartForEffectiveObservatory()
    {
        var observatory = EffectiveObservatory;
        if (observatory == null || DeepSkyObject == null)
        {
            return;
        }

        // The loading flag is set and a render is forced before the request, so the spinner
        // appears. The finally block always clears the flag, even after an error.
        _isLoadingChart = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Calculate chart time range (same as parent would use)
            var chartStart = ChartStartTime ?? DateTime.Now.Date.AddHours(12);
            var chartEnd = ChartEndTime ?? chartStart.AddHours(24);

            var chartRequest = new BatchChartDataRequestDto
            {
                Id = DeepSkyObject.Id,
                RightAscension = DeepSkyObject.RightAscension,
                Declination = DeepSkyObject.Declination,
                Observatory = observatory,
                StartTime = chartStart,
                EndTime = chartEnd,
                TimeStep = TimeSpan.FromMinutes(5)
            };

            var response = await AstronomyApiService.GetBatchChartDataAsync(chartRequest);
            // An empty or null response leaves any earlier chart data in place instead of clearing
            // it.
            if (response?.DataPoints != null && response.DataPoints.Any())
            {
                _localChartData = response;
                Console.WriteLine($"Loaded chart data for observatory {observatory.Name}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading chart data for observatory: {ex.Message}");
        }
        finally
        {
            _isLoadingChart = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Toggles the expansion state of the altitude chart.
    /// </summary>
    private async Task ToggleChartExpanded()
    {
        isChartExpanded = !isChartExpanded;
        
        // If expanding and we don't have chart data, request it for this target's observatory
        if (isChartExpanded && _localChartData == null && ChartData == null && EffectiveObservatory != null && DeepSkyObject != null && !_isLoadingChart)
        {
            await LoadChartForEffectiveObservatory();
        }
    }

    /// <summary>
    /// Toggles the expansion state of the imaging panel.
    /// </summary>
    private async Task ToggleImagingExpanded()
    {
        isImagingExpanded = !isImagingExpanded;
        
        // If expanding and we don't have imaging possibilities loaded, request them
        if (isImagingExpanded && ImagingPossibilities == null && !IsLoadingImagingPossibilities)
        {
            if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
            {
                await LoadImagingPossibilities();
            }
        }
    }

    /// <summary>
    /// Toggles the expansion state of the compact panel imaging goals section.
    /// </summary>
    private void ToggleCompactImagingExpanded()
    {
        isCompactImagingExpanded = !isCompactImagingExpanded;
    }

    /// <summary>
    /// Toggles the expansion state of the normal panel imaging goals section.
    /// </summary>
    private void ToggleNormalImagingExpanded()
    {
        isNormalImagingExpanded = !isNormalImagingExpanded;
    }

    /// <summary>
    /// Toggles the expansion state of the compact panel meta information section.
    /// </summary>
    private void ToggleCompactMetaExpanded()
    {
        isCompactMetaExpanded = !isCompactMetaExpanded;
    }

    /// <summary>
    /// Gets the DSO for the selected panel for SignalR filtering.
    /// </summary>
    private DeepSkyObjectDto? GetPanelDso()
    {
        if (_selectedPanel == null)
            return null;

        // Panel RA is in hours, so it is converted to degrees here to match the target conversion
        // in NavigateToDsoDetails.
        return DeepSkyObjectDtoExtensions.CreateFromCoordinates(
            _selectedPanel.RaHours * 15.0,
            _selectedPanel.DecDegrees,
            default,
            $"Panel {_selectedPanel.PanelNumber}");
    }

    /// <summary>
    /// Selects a panel for detailed view.
    /// </summary>
    private void SelectPanel(ScheduledTargetPanelDto panel)
    {
        // Clicking the panel that is already selected clears the selection. Clicking any other
        // panel selects it instead.
        _selectedPanel = _selectedPanel?.Id == panel.Id ? null : panel;
        StateHasChanged();
    }

    /// <summary>
    /// Calculates the completion percentage for a panel imaging goal.
    /// </summary>
    private double GetGoalCompletionPercentage(Shared.Model.DTO.Scheduler.PanelImagingGoalDto goal)
    {
        if (goal.GoalExposureCount <= 0)
        {
            return 0;
        }

        // This method ignores RepeatCount, unlike GetPanelGoalCompletionPercentageWithRepeat. A
        // count of 0 or less gives 0 instead of a division by zero.
        return Math.Round((goal.CompletedExposures / (double)goal.GoalExposureCount) * 100, 1);
    }

    /// <summary>
    /// Calculates the overall completion percentage across all enabled imaging goals or panels.
    /// Applies repeat count multiplier to goal counts.
    /// </summary>
    private double CalculateOverallPercentage()
    {
        // The mosaic path runs only when all four conditions hold. Otherwise a mosaic with no
        // panels falls back to the target-level goals below.
        if (Target.IsMosaic && Target.HasPanels && Target.Panels != null && Target.Panels.Any())
        {
            // Calculate completion percentage across all enabled panels
            var enabledPanels = Target.Panels.Where(p => p.IsEnabled).ToList();
            if (!enabledPanels.Any())
            {
                return 0;
            }

            // Sum up completed and total exposures across all panels and their goals
            int panelTotalExposures;
            int panelCompletedExposures;
            
            // With custom panel goals, the total is built from two sources: custom goals per
            // panel, plus global goals for panels without an override. Completed counts come from
            // both the custom and non-custom goals stored on the panels.
            if (Target.UseCustomPanelGoals)
            {
                // Sum custom panel goals, plus global goals for panels without custom goals
                panelCompletedExposures = enabledPanels
                    .SelectMany(p => p.ImagingGoals.Where(g => g.IsCustomGoal))
                    .Where(g => g.IsEnabled)
                    .Sum(g => g.CompletedExposures);
                
                // The custom goal target is multiplied by RepeatCount the same way as the global
                // goals below, so both parts of the total use the same scale.
                panelTotalExposures = enabledPanels
                    .SelectMany(p => p.ImagingGoals.Where(g => g.IsCustomGoal))
                    .Where(g => g.IsEnabled)
                    .Sum(g => g.GoalExposureCount * Target.RepeatCount);
                
                // Add global goals for each panel that doesn't have custom goals
                foreach (var globalGoal in Target.ImagingGoals.Where(g => g.IsEnabled))
                {
                    // The panel count is taken from enabledPanels only, so disabled panels never
                    // add global goal exposures to the total.
                    var panelCount = enabledPanels.Count;
                    // Count panels that have custom goals with the same ExposureTemplateId
                    var panelsWithCustomGoalForThisTemplate = enabledPanels
                        .Count(p => p.ImagingGoals.Any(cg => cg.IsCustomGoal && cg.ExposureTemplateId == globalGoal.ExposureTemplateId));
                    var panelsUsingGlobal = panelCount - panelsWithCustomGoalForThisTemplate;
                    
                    // Each enabled global goal counts once for every enabled panel that has no
                    // custom goal with the same ExposureTemplateId. For example, 4 enabled panels
                    // with 1 overriding, a goal of 10 and RepeatCount 2 add 10 × 3 × 2 = 60.
                    panelTotalExposures += globalGoal.GoalExposureCount * panelsUsingGlobal * Target.RepeatCount;
                }
                
                // Add completed exposures from the panels' non-custom goals
                panelCompletedExposures += enabledPanels
                    .SelectMany(p => p.ImagingGoals.Where(g => !g.IsCustomGoal))
                    .Where(g => g.IsEnabled)
                    .Sum(g => g.CompletedExposures);
            }
            else
            {
                // All panels use global goals - sum the enabled goals of all panels
                var allPanelIndependentGoals = enabledPanels
                    .SelectMany(p => p.ImagingGoals)
                    .Where(g => g.IsEnabled)
                    .ToList();
                
                if (!allPanelIndependentGoals.Any())
                {
                    return 0;
                }
                
                // Here the total comes only from the goals stored on each panel, multiplied by
                // RepeatCount. For example, 3 panels with one enabled goal of 20 each and
                // RepeatCount 1 give 60.
                panelTotalExposures = allPanelIndependentGoals.Sum(g => g.GoalExposureCount * Target.RepeatCount);
                panelCompletedExposures = allPanelIndependentGoals.Sum(g => g.CompletedExposures);
            }
            
            // This guard avoids dividing by zero when every enabled goal has a count of 0. The
            // percentage is not capped, so a panel can show more than 100 when extra frames were
            // taken.
            if (panelTotalExposures <= 0)
            {
                return 0;
            }

            return Math.Round((panelCompletedExposures / (double)panelTotalExposures) * 100, 1);
        }
        else
        {
            // Non-Mosaic: Calculate based on imaging goals
            var enabledGoals = Target.ImagingGoals.Where(g => g.IsEnabled).ToList();
            if (!enabledGoals.Any())
            {
                return 0;
            }

            var totalGoalExposures = enabledGoals.Sum(g => g.GoalExposureCount * Target.RepeatCount);
            if (totalGoalExposures <= 0)
            {
                return 0;
            }

            var totalCompleted = enabledGoals.Sum(g => g.CompletedExposures);
            // For example, goals of 10 and 20 with RepeatCount 2 need 60 frames, and 45 completed
            // gives 75.0. Results are rounded to one decimal place.
            return Math.Round((totalCompleted / (double)totalGoalExposures) * 100, 1);
        }
    }

    /// <summary>
    /// Calculates the completion percentage for an imaging goal including repeat count.
    /// </summary>
    private double GetGoalCompletionPercentageWithRepeat(ImagingGoalDto goal)
    {
        // RepeatCount scales the required frames. A goal of 30 repeated 3 times needs 90, so 45
        // completed shows 50.0.
        var requiredExposures = goal.GoalExposureCount * Target.RepeatCount;
        if (requiredExposures <= 0)
        {
            return 0;
        }

        return Math.Round((goal.CompletedExposures / (double)requiredExposures) * 100, 1);
    }

    /// <summary>
    /// Calculates the completion percentage for a panel imaging goal including repeat count.
    /// </summary>
    private double GetPanelGoalCompletionPercentageWithRepeat(PanelImagingGoalDto goal)
    {
        var requiredExposures = goal.GoalExposureCount * Target.RepeatCount;
        if (requiredExposures <= 0)
        {
            return 0;
        }

        return Math.Round((goal.CompletedExposures / (double)requiredExposures) * 100, 1);
    }
}

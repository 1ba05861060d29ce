using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components; 
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging; 
using Microsoft.JSInterop;
using Shared.Model.DTO;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Blazor.Charts;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    #region Nearby Object Loading
    /// <summary>
    /// Asynchronously loads nearby deep sky objects based on current object coordinates
    /// </summary>
    private async Task LoadNearbyObjectsAsync()
    {
        if (deepSkyObject == null) return;

        isLoadingNearby = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Yielding first lets the loading state set above render before the list is cleared
            // and the search begins.
            await Task.Yield();
            // The list, the id set and the expanded state are reset before searching so results
            // from a previous object never mix with the new one.
            var loadTarget = new List<NearbyObjectInfo>();
            nearbyObjects = loadTarget;
            _nearbyObjectIds.Clear();
            showAllNearbyObjects = false;

            // Create nearby search parameters
            var nearbySearchParams = new DeepSkyObjectSearchFilterDto
            {
                SearchTerm = "", // Empty search term to get all objects
                PageSize = 50,
                Page = 1,
                RequireTotalCount = false,
                SearchNearby = new SearchNearbyDto
                {
                    IsActive = true,
                    CenterRA = deepSkyObject.RightAscension / 15.0, // Convert to hours
                    CenterDec = deepSkyObject.Declination,
                    SearchRadiusDegrees = 5.0,
                    SortByDistanceAscending = true
                },
                IncludeChartData = false,
                IncludeImageData = false
            };

            // When the worker completes the load, the direct search below is skipped; otherwise
            // the list is filled from the service.
            bool completedByWorker = await TryLoadNearbyObjectsWithWorkerAsync(nearbySearchParams);
            if (!completedByWorker)
            {
                // Execute search with nearby parameters
                var nearbyResults = await DSOSearchService.SearchDeepSkyObjectsAsync(nearbySearchParams);

                if (nearbyResults?.Results?.Any() == true)
                {
                    double currentRA = deepSkyObject.RightAscension;
                    double currentDec = deepSkyObject.Declination;
                    int processedCount = 0;

                    // The search centre is the object itself, so it comes back in its own results
                    // and is filtered out here by Id.
                    foreach (DeepSkyObjectSearchResultDto result in nearbyResults.Results.Where(r => r.Object.Id != deepSkyObject.Id))
                    {
                        // A newer load has replaced the list, so this one stops adding.
                        if (!ReferenceEquals(nearbyObjects, loadTarget)) break;
                        // Distance is recomputed from the object's own degree coordinates, not
                        // read from the search result.
                        double distance = CalculateAngularDistanceDegrees(
                            currentRA, currentDec,
                            result.Object.RightAscension, result.Object.Declination);

                        nearbyObjects.Add(new NearbyObjectInfo
                        {
                            Object = result.Object,
                            ImageData = result.ImageData,
                            DistanceDegrees = distance
                        });

                        // Yield periodically so switching tabs/pages stays responsive while the list grows.
                        processedCount++;
                        // Only every eighth item triggers a re-render and yield, so a 50-item page
                        // causes about six intermediate renders instead of fifty.
                        if (processedCount % 8 != 0) continue;
                        await InvokeAsync(StateHasChanged);
                        await Task.Yield();
                    }

                    await InvokeAsync(StateHasChanged);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading nearby objects for DSO {DsoId}", deepSkyObject.Id);
            // On failure the list is left empty rather than partly filled.
            nearbyObjects = new List<NearbyObjectInfo>();
        }
        finally
        {
            // Runs on success, failure and worker completion alike, so the loading indicator is
            // always cleared.
            isLoadingNearby = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    #endregion

    #region Panorama Capture Handlers

    /// <summary>
    /// Handles the change event for the date picker input.
    /// </summary>
    /// <param name="args">The changed event arguments containing the new date value.</param>
    private async Task HandleDateChange(ChangedEventArgs<DateTime> args)
    {
        await HandleCaptureDateChanged(args.Value);
    }

    /// <summary>
    /// Handles the capture date change and updates the view if necessary.
    /// </summary>
    /// <param name="selectedDate">The newly selected date.</param>
    private async Task HandleCaptureDateChanged(DateTime selectedDate)
    {
        // The parent is notified first so that the reloads below run against the new capture date.
        await CaptureDateChanged.InvokeAsync(selectedDate);
       
        // Reload moon angle if in Preview mode
        if (isPreviewMode)
        {
            await LoadMoonAngleAsync();
            await LoadMoonPhaseAsync();
            await LoadSymbolImageAsync();
        }

        // Skipped while a panorama load is still running, so the new date does not start a second
        // load on top of it.
        if ((showObjectPanorama || isPreviewMode) && !isLoadingPanorama)
        {
            await LoadPanorama();
            await RefreshAltitudeChartAsync();
        }

        if (altitudeChart?.Chart != null)
        {
            await altitudeChart.Chart.RefreshAsync();
        }
    }

    #endregion

    #region ObservationSessionSelect

    /// <summary>
    /// Handles selection change for observatory dropdown
    /// </summary>
    private async Task OnObservatoryDropdownSelectionChanged(SelectEventArgs<ObservatoryDto> args)
    {
        if (args.ItemData != null)
        {
            // The session switch keeps the planner's current date rather than resetting it.
            await ChangeObservatorySession(args.ItemData, timelinePlanner.SelectedDate);
        }
    }

    #endregion
}

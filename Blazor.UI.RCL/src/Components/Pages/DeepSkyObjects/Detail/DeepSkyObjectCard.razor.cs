/*
 * Renders a card for one deep-sky object and its actions: opening a detail page, external links,
 * copying coordinates, centering in a viewer, and adding the object to a target list or the
 * scheduler. The object comes either directly through DeepSkyObject or from SearchResult.Object,
 * and OnParametersSetAsync works out which one to use. On each parameter set it also rebuilds the
 * altitude-chart time window when the session observatory or date changes, and clears the cached
 * opposition date. If the search result carries no opposition date, it then asks the astronomy
 * service for one. The private fields keep this state between renders, so work is redone only when
 * its inputs change.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail;

public partial class DeepSkyObjectCard : ApplicationComponentBase
{
    [Inject]
    private IClipboardService ClipboardService { get; set; }
    [Inject]
    private IScheduledTargetApiService ScheduledTargetService { get; set; }
    [Inject]
    private IEquipmentApiService EquipmentService { get; set; }
    [Inject]
    private IObservatoryApiService ObservatoryService { get; set; }
    [Inject]
    ITargetListItemApiService TargetListItemService { get; set; }
    [Inject]
    ITargetApiService TargetService { get; set; }
    [Inject] 
    private IUrlLauncherService UrlLauncherService { get; set; }
    [Inject]
    private IAstronomyApiService AstronomyService { get; set; }
    [Inject]
    private SessionData SessionData { get; set; } = null!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    NavigationManager NavigationManager { get; set; }
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// When set, its Object can fill DeepSkyObject, and a non-null NextOppositionDate on it stops
    /// the card from calculating its own opposition date.
    /// </summary>
    [Parameter]
    public DeepSkyObjectSearchResultDto? SearchResult { get; set; }
    [Parameter]
    public DeepSkyObjectDto? DeepSkyObject { get; set; }
    [Parameter]
    public EventCallback<DeepSkyObjectDto> OnCenterInViewerRequested { get; set; }
    [Parameter]
    public EventCallback<DeepSkyObjectDto> OnCardClickRequested { get; set; }
    [Parameter]
    public DsoCardViewMode ViewMode { get; set; }
    [Parameter]
    public bool ShowAltitudeChart { get; set; } = true;
    [Parameter]
    public bool ShowExternalLinks { get; set; } = true;
    [Parameter]
    public bool ShowTargetIntegration { get; set; } = true;
    /// <summary>
    /// Gates the add menu toggle, both add actions and the tooltip text; when false those actions
    /// return without doing anything.
    /// </summary>
    [Parameter]
    public bool IsTargetIntegrationEnabled { get; set; } = true;
    [Parameter]
    public bool SkyAtlasIntegration { get; set; }
    [Parameter]
    public EventCallback<DeepSkyObjectDto> OnCenterDSO { get; set; }
    [Parameter]
    public EventCallback<DeepSkyObjectDto> OnDetailsDSO { get; set; }
    [Parameter]
    public Dictionary<string, Shared.Model.DTO.Settings.MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }
    [Parameter]
    public bool ExcludeUnmappedFiltersFromObservability { get; set; }

    /// <summary>
    /// Returns the paid-plan message whenever integration is disabled, whatever the other flags
    /// are.
    /// </summary>
    private string GetTargetIntegrationTooltip()
    {
        if (!IsTargetIntegrationEnabled)
        {
            return "This action is part of the paid plan.";
        }

        return "Add to bookmarks or targets";
    }

    /// <summary>
    /// A parent delegate is used only when an object is present; otherwise the card navigates, and
    /// a null object gives the URL "/object/" with an empty id.
    /// </summary>
    private async Task OnCardClick()
    {
        // Dacă avem un delegate custom, îl folosim (pentru Skyatlas)
        if (OnCardClickRequested.HasDelegate && DeepSkyObject != null)
        {
            await OnCardClickRequested.InvokeAsync(DeepSkyObject);
        }
        else
        {
            // Comportamentul default: navigare la detail page
            NavigationManager.NavigateTo($"/object/{DeepSkyObject?.Id}", false);
        }
    }
    protected override async Task OnParametersSetAsync()
    {
        // Fallback for different model sources in the same card component.
        if (DeepSkyObject == null || ReferenceEquals(DeepSkyObject, _objectFromSearch))
        {
            // Comparing references keeps this block from resetting the opposition cache on every
            // parameter set once the same search object has already been adopted.
            if (SearchResult?.Object != null && !ReferenceEquals(DeepSkyObject, SearchResult.Object))
            {
                // Only filled while null or still taken from a search result, so a value passed in
                // directly always takes precedence over the search result.
                DeepSkyObject = SearchResult.Object;
                // Remembering the adopted instance lets later calls tell a search-derived object
                // apart from one passed in directly, since only the former may be replaced.
                _objectFromSearch = DeepSkyObject;
                // The object changed, so any opposition date cached for the previous object is
                // dropped and recalculated below.
                _calculatedOppositionDate = null;
                _oppositionDateCalculated = false;
            }
        }

        // Comparing ids rather than instances means a new observatory object with the same id does
        // not reset the chart; a real change clears the chart start so the window below is
        // rebuilt.
        var currentObservatoryId = SessionData.SelectedObservatory?.Id;
        if (_selectedObservatory?.Id != currentObservatoryId)
        {
            _selectedObservatory = SessionData.SelectedObservatory;
            _chartStartTime = null;
            _oppositionDateCalculated = false;
        }

        if (SessionData.CurrentAstronomicalData != null)
        {
            // For a session date at any time of day, the window runs from 16:00 of that day to
            // 10:00 of the next (16 and 34 hours after midnight), an 18-hour span covering the
            // night.
            var targetDate = SessionData.CurrentAstronomicalData.Date;
            var chartDate = targetDate.Date;
            var chartStart = chartDate.AddHours(16);
            var chartEnd = chartDate.AddHours(34);

            // The window is rebuilt only when none exists yet or the session date moved to another
            // day; rebuilding also forces the opposition date to be recalculated. Without
            // astronomical data the chart start stays null.
            if (_chartStartTime == null || _chartStartTime.Value.Date != chartDate || _chartStartTime == null)
            {
                _chartStartTime = chartStart;
                _chartEndTime = chartEnd;
                _oppositionDateCalculated = false;
            }
        }

        // Calculate next opposition date when component parameters change (only if not from search result)
        if (!_oppositionDateCalculated && DeepSkyObject != null && !HasOppositionDateFromSearch())
        {
            await CalculateOppositionDate();
        }
    }

    private async Task OpenInTelescopius()
    {
        if (DeepSkyObject != null)
        {
            var url = DeepSkyObject.GetTelescopiusUrl();
            await UrlLauncherService.OpenUrlAsync(url);
        }
    }

    private async Task OnCenterInViewer()
    {
        if (OnCenterInViewerRequested.HasDelegate)
        {
            await OnCenterInViewerRequested.InvokeAsync(DeepSkyObject);
        }
    }

    /// <summary>
    /// Falls back from the object's primary name to the search match name, then to "Unknown".
    /// </summary>
    private string GetPrimaryName()
    {
        return !string.IsNullOrEmpty(DeepSkyObject?.PrimaryName)
            ? DeepSkyObject.PrimaryName
            : SearchResult?.MatchingName ?? "Unknown";
    }

    private async Task OnOpenInTelescopius(MouseEventArgs e)
    {
        await OpenInTelescopius();
    }

    private async Task OnOpenInAstroBin(MouseEventArgs e)
    {
        if (DeepSkyObject != null)
        {
            var url = DeepSkyObject.GetUrlAstrobin();
            await UrlLauncherService.OpenUrlAsync(url);
        }
    }



    private async Task OnCopyCoordinates(MouseEventArgs e)
    {
        if (DeepSkyObject != null)
        {
            // Right ascension is held in degrees and divided by 15 to get hours; for example
            // 83.82° gives 5.588 h, shown as "5h 35.3m".
            var ra = FormatRa(DeepSkyObject.RightAscension / 15.0);
            var dec = FormatDec(DeepSkyObject.Declination);
            var coords = $"RA: {ra}, Dec: {dec}";
            await ClipboardService.SetTextAsync(coords);
        }
    }

    /// <summary>
    /// Closes the add menu first. It then uses the parent's handler if there is one, or else
    /// records a navigation context pointing back to the object list before navigating to the
    /// detail page.
    /// </summary>
    private async Task OnViewDetails(MouseEventArgs e)
    {
        _showAddMenu = false;
        if (DeepSkyObject != null)
        {
            if (OnDetailsDSO.HasDelegate)
            {
                await OnDetailsDSO.InvokeAsync(DeepSkyObject);
            }
            else
            {
                SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
                {
                    SourcePage = "DSOSearch",
                    SourceTitle = "Search",
                    SourceUrl = "/objects-list",
                    TargetName = DeepSkyObject.Identifier ?? DeepSkyObject.PrimaryName ?? "Object"
                };
                NavigationManager.NavigateTo("/object/" + DeepSkyObject.Id.ToString());
            }
        }
    }

    private async Task OnCenterDSOClicked(MouseEventArgs e)
    {
        _showAddMenu = false;
        if (DeepSkyObject != null)
        {
            if (OnCenterDSO.HasDelegate)
            {
                await OnCenterDSO.InvokeAsync(DeepSkyObject);
            }
        }
    }

    private void ToggleAddMenu()
    {
        if (!IsTargetIntegrationEnabled)
        {
            return;
        }

        _showAddMenu = !_showAddMenu;
    }

    private void CloseAddMenu()
    {
        _showAddMenu = false;
    }



    // Embedded chart properties
    private Shared.Model.DTO.Settings.ObservatoryDto? _selectedObservatory;
    /// <summary>
    /// The instance last copied from SearchResult.Object, kept so a later parameter set can tell
    /// whether DeepSkyObject still comes from the search.
    /// </summary>
    private DeepSkyObjectDto? _objectFromSearch;
    private DateTime? _chartStartTime;
    private DateTime? _chartEndTime;

    // Next opposition date properties
    private DateTime? _calculatedOppositionDate;
    /// <summary>
    /// Means an attempt has finished, successfully or not, not that a date exists.
    /// </summary>
    private bool _oppositionDateCalculated;



    /// <summary>
    /// True when the search result already supplies an opposition date, in which case the card
    /// never calls the astronomy service.
    /// </summary>
    private bool HasOppositionDateFromSearch()
    {
        return SearchResult?.NextOppositionDate != null;
    }

    /// <summary>
    /// A search-supplied date wins over a calculated one. "Calculating..." shows only while no
    /// attempt has finished, and "N/A" shows after an attempt returned null or failed.
    /// </summary>
    private string GetOppositionDateDisplay()
    {
        // First priority: opposition date from SearchResult
        if (SearchResult?.NextOppositionDate != null)
        {
            return SearchResult.NextOppositionDate.Value.ToString("MMM dd, yyyy");
        }

        // Second priority: calculated opposition date
        if (_calculatedOppositionDate != null)
        {
            return _calculatedOppositionDate.Value.ToString("MMM dd, yyyy");
        }

        if (!_oppositionDateCalculated && !HasOppositionDateFromSearch())
        {
            return "Calculating...";
        }

        return "N/A";
    }

    /// <summary>
    /// Uses the session's astronomical date, or the local current time when none is set. The done
    /// flag is set on success and on failure alike, so a failing call is not retried until a
    /// parameter change clears the flag.
    /// </summary>
    private async Task CalculateOppositionDate()
    {
        if (DeepSkyObject == null || HasOppositionDateFromSearch())
            return;

        try
        {
            var currentDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Now;
            _calculatedOppositionDate = await AstronomyService.CalculateNextOppositionDateAsync(
                DeepSkyObject.RightAscension,
                DeepSkyObject.Declination,
                currentDate);
            _oppositionDateCalculated = true;
            // Force UI update
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error calculating next opposition date: {ex.Message}");
            _calculatedOppositionDate = null;
            _oppositionDateCalculated = true;
        }
    }

    /// <summary>
    /// Truncates to whole hours and shows the remainder as minutes with one decimal; the input is
    /// expected in hours, not degrees.
    /// </summary>
    private string FormatRa(double ra)
    {
        var hours = (int)ra;
        var minutes = (ra - hours) * 60;
        return $"{hours}h {minutes:00.0}m";
    }

    private string FormatDec(double dec)
    {
        // The sign is taken before Math.Abs so negative declinations keep it; for example -5.391
        // gives "-5° 23.5'".
        var sign = dec >= 0 ? "+" : "-";
        dec = Math.Abs(dec);
        var degrees = (int)dec;
        var minutes = (dec - degrees) * 60;
        return $"{sign}{degrees}° {minutes:00.0}'";
    }

    private string GetCardCssClass()
    {
        // Large and any unlisted mode share the same responsive height classes.
        return ViewMode switch
        {
            DsoCardViewMode.Small => "max-h-90",
            DsoCardViewMode.Medium => "max-h-74",
            DsoCardViewMode.Large => "max-h-74 md:max-h-90",
            _ => "max-h-74 md:max-h-90"
        };
    }
    private string GetGridCssClass()
    {
        // Without the chart the card uses a single column; with it, small and medium cards stack
        // on narrow screens and other modes always use three columns.
        if (!ShowAltitudeChart)
        {
            return "grid grid-cols-1";
        }

        return ViewMode switch
        {
            DsoCardViewMode.Small => "grid sm:grid-cols-3 grid-cols-1",
            DsoCardViewMode.Medium => "grid sm:grid-cols-3 grid-cols-1",
            _ => "grid grid-cols-3"
        };
    }


    private string GetChartHeight()
    {
        // Every view mode currently yields the same height.
        return ViewMode switch
        {
            DsoCardViewMode.Small => "250px",
            DsoCardViewMode.Medium => "250px", 
            _ => "250px"
        };
    }

    private async Task AddToTargetListAsync()
    {
        if (!IsTargetIntegrationEnabled)
        {
            return;
        }

        // Reads SearchResult.Object rather than DeepSkyObject, so a card given only a direct
        // object does nothing here.
        if (SearchResult?.Object != null)
        {
            _showAddMenu = false;
            await ShowAddDsoDialog(SearchResult.Object);
        }
    }

    private async Task AddToSchedulerAsync()
    {
        if (!IsTargetIntegrationEnabled)
        {
            return;
        }

        if (SearchResult?.Object != null)
        {
            _showAddMenu = false;
            await ShowAddToSchedulerDialog(SearchResult.Object);
        }
    }

    private async Task ShowAddDsoDialog(DeepSkyObjectDto dso)
    {
        // The selection is stored before the dialog is shown, and the visibility flag is set even
        // when the dialog reference is still null.
        selectedDsoForDialog = dso;

        // Show the dialog directly
        if (editTargetDialog != null)
        {
            await editTargetDialog.ShowForNewTargetAsync(dso);
        }

        isEditTargetDialogVisible = true;
    }

    private async Task ShowAddToSchedulerDialog(DeepSkyObjectDto dso)
    {
        // Create a TargetSearchResult from the DSO
        var targetSearchResult = new TargetSearchResult
        {
            Id = Guid.Empty, // Empty ID indicates it's from DSO, not existing target
            Name = dso.Identifier ?? "Unknown",
            ObjectType = dso.SimbadObjectType?.BaseType ?? "Unknown",
            RightAscension = dso.RightAscension / 15.0, // Convert from degrees to hours
            Declination = dso.Declination,
            PA = 0.0, // DSO doesn't have PA, use default
            Priority = 50 // Default priority
        };

        // The dialog reference may be null before the component has rendered, in which case
        // nothing is shown.
        if (_createScheduledTargetDialog != null)
        {
            await _createScheduledTargetDialog.ShowAsync(
                targetSearchResult, 
                null, 
                null, 
                null, 
                true, 
                false
            );
        }
    }

    private void HandleDialogCancel()
    {
        // Clearing the selection lets a later add start from a clean state.
        selectedDsoForDialog = null;
    }

    // Add DSO Dialog variables
    private DeepSkyObjectDto? selectedDsoForDialog;
    private bool isEditTargetDialogVisible;
    private EditTargetListItemDialog editTargetDialog;
    private CreateScheduledTargetDialog _createScheduledTargetDialog;
    /// <summary>
    /// Shared by the toggle, close, view-details, center and add handlers, each of which closes the
    /// menu before acting.
    /// </summary>
    private bool _showAddMenu;

}

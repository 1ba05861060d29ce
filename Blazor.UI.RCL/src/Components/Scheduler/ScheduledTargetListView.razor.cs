using Blazor.Model.Enums;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Shared scheduled target list view supporting flat and grouped (accordion) rendering.
    /// </summary>
    public partial class ScheduledTargetListView : ApplicationComponentBase
    {
    #region parameters
        /// <summary>
        /// List of scheduled targets to display
        /// </summary>
        [Parameter]
        public List<ScheduledTargetDto> Targets { get; set; } = new();

        /// <summary>
        /// Set of selected target IDs (for multi-select mode)
        /// </summary>
        [Parameter]
        public HashSet<Guid> SelectedTargets { get; set; } = new();

        /// <summary>
        /// Event callback for editing a target
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnEdit { get; set; }

        /// <summary>
        /// Event callback for deleting a target
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnDelete { get; set; }

        /// <summary>
        /// Event callback for viewing sessions
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnViewSessions { get; set; }

        /// <summary>
        /// Event callback for viewing captured images for a target
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnViewCaptures { get; set; }

        /// <summary>
        /// Event callback for when a target has been updated
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnTargetUpdated { get; set; }

        /// <summary>
        /// Group by option (None renders a flat list)
        /// </summary>
        [Parameter]
        public TargetGroupByOption GroupBy { get; set; } = TargetGroupByOption.None;

        /// <summary>
        /// Whether multi-select mode is enabled
        /// </summary>
        [Parameter]
        public bool IsMultiSelectMode { get; set; }

        /// <summary>
        /// Callback for selection changes
        /// </summary>
        [Parameter]
        public EventCallback<(Guid targetId, bool isSelected)> OnTargetSelected { get; set; }

        /// <summary>
        /// Whether to use single column view
        /// </summary>
        [Parameter]
        public bool SingleColumnView { get; set; } = false;

        /// <summary>
        /// When true, uses a collapsed layout with defaults-only cards and expandable details section.
        /// </summary>
        [Parameter]
        public bool CompactMode { get; set; } = false;

        /// <summary>
        /// When true, suppresses all image rendering (hero image and generic fallback) on target cards.
        /// </summary>
        [Parameter]
        public bool HideImages { get; set; } = false;

        /// <summary>
        /// Whether charts should expand automatically when first loaded.
        /// </summary>
        [Parameter]
        public bool AutoExpandCharts { get; set; } = false;

        /// <summary>
        /// Whether imaging possibilities should expand automatically when first loaded.
        /// </summary>
        [Parameter]
        public bool AutoExpandImagingPossibilities { get; set; } = false;

        /// <summary>
        /// When this is false, the flag is passed to every card so that it hides its chart section.
        /// </summary>
        [Parameter]
        public bool ShowCharts { get; set; } = true;

        /// <summary>
        /// When this is false, the flag is passed to every card so that it hides its imaging
        /// possibilities section.
        /// </summary>
        [Parameter]
        public bool ShowImagingPossibilities { get; set; } = true;

        /// <summary>
        /// This default English text is used only when the parent does not pass a localized title.
        /// </summary>
        [Parameter]
        public string SkyAtlasButtonTitle { get; set; } = "Open in Sky Atlas";

        /// <summary>
        /// Observatory for calculating imaging possibilities timeline
        /// </summary>
        [Parameter]
        public ObservatoryDto? Observatory { get; set; }

        /// <summary>
        /// Chart start time for target chart window
        /// </summary>
        [Parameter]
        public DateTime? ChartStartTime { get; set; }

        /// <summary>
        /// Chart end time for target chart window
        /// </summary>
        [Parameter]
        public DateTime? ChartEndTime { get; set; }

        /// <summary>
        /// Function to get DSO data for a target (for rise times)
        /// </summary>
        [Parameter]
        public Func<ScheduledTargetDto, DeepSkyObjectDto?>? GetDSOForTarget { get; set; }

        /// <summary>
        /// Function to get shared chart data for a target
        /// </summary>
        [Parameter]
        public Func<ScheduledTargetDto, BatchChartDataResponseDto?>? GetChartDataForTarget { get; set; }

        /// <summary>
        /// Function to get filter-specific moon-profile lookup for a target
        /// </summary>
        [Parameter]
        public Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>?>? GetFilterProfilesByNameForTarget { get; set; }

        /// <summary>
        /// Function to get imaging possibilities for a target
        /// </summary>
        [Parameter]
        public Func<ScheduledTargetDto, List<DailyImagingPossibility>?>? GetImagingPossibilitiesForTarget { get; set; }

        /// <summary>
        /// Function to check if imaging possibilities are being loaded for a target
        /// </summary>
        [Parameter]
        public Func<Guid, bool>? IsLoadingImagingPossibilities { get; set; }

        /// <summary>
        /// Function to check if "Load Full Year" button should be shown for a target
        /// </summary>
        [Parameter]
        public Func<Guid, bool>? ShouldShowLoadFullYearButton { get; set; }

        /// <summary>
        /// Event callback when "Load Full Year" is requested for a target
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnLoadFullYear { get; set; }

        /// <summary>
        /// Event callback when imaging possibilities are needed but not available (for list view caching)
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnLoadImagingPossibilitiesNeeded { get; set; }

        /// <summary>
        /// Event callback when a date is selected in the calendar
        /// </summary>
        [Parameter]
        public EventCallback<(ScheduledTargetDto target, DateTime date)> OnImagingDateSelected { get; set; }

        /// <summary>
        /// Event callback for editing imaging goals
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnEditImagingGoals { get; set; }

        /// <summary>
        /// Event callback for assigning an AstroBin image to this target.
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnAssignAstroBinImage { get; set; }

        /// <summary>
        /// Event callback to navigate to Sky Atlas with this target's object name
        /// </summary>
        [Parameter]
        public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }

        /// <summary>
        /// Available scheduler target templates (for showing template info in cards)
        /// </summary>
        [Parameter]
        public List<SchedulerTargetTemplateDto>? SchedulerTargetTemplates { get; set; }

        /// <summary>
        /// Function to get captured images summary for a target
        /// </summary>
        [Parameter]
        public Func<Guid, CapturedImageSummaryDto?>? GetCapturedImagesSummary { get; set; }

        /// <summary>
        /// Function to get image history for a target
        /// </summary>
        [Parameter]
        public Func<Guid, List<Shared.Model.DTO.Client.ImageHistoryItemDto>?>? GetImageHistoryForTarget { get; set; }
    #endregion

    
    private SfAccordion? _accordion; // Track the accordion component
    /// <summary>
    /// Expanded groups are tracked by key, not by index, so a group stays open after re-grouping or
    /// when other groups appear or disappear. Keys from a grouping option that is no longer active
    /// stay in the set but match no header.
    /// </summary>
    private HashSet<string> _expandedGroups = new();
    /// <summary>
    /// The default is true, so the first render, before platform detection completes, uses the
    /// non-compact layout. If detection reports a desktop, the next render can switch to the
    /// compact grid.
    /// </summary>
    private bool _isMobilePlatform = true;

    [Inject]
    private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;

    [Inject]
    private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Awaiting this lets Blazor render once before the result arrives, which is why the
        // starting value above matters.
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
    }

    /// <summary>
    /// Handles edit action
    /// </summary>
    private async Task HandleEdit(ScheduledTargetDto target)
    {
        // A null target stops here, so the parent callback never receives null. The callback runs
        // only when a parent has bound a delegate.
        if (target == null) return;
        if (OnEdit.HasDelegate)
            await OnEdit.InvokeAsync(target);
    }

    /// <summary>
    /// Handles delete action
    /// </summary>
    private async Task HandleDelete(Guid targetId)
    {
        if (OnDelete.HasDelegate)
            await OnDelete.InvokeAsync(targetId);
    }

    /// <summary>
    /// Handles view sessions action
    /// </summary>
    private async Task HandleViewSessions(Guid targetId)
    {
        if (OnViewSessions.HasDelegate)
            await OnViewSessions.InvokeAsync(targetId);
    }

    /// <summary>
    /// Handles view captures action - forwards to parent if callback is set
    /// </summary>
    private async Task HandleViewCaptures(ScheduledTargetDto target)
    {
        if (target == null) return;
        if (OnViewCaptures.HasDelegate)
            await OnViewCaptures.InvokeAsync(target);
    }

    /// <summary>
    /// Handles target update from card - forwards to parent if callback is set
    /// </summary>
    private async Task HandleTargetUpdated(ScheduledTargetDto target)
    {
        if (target == null) return;
        if (OnTargetUpdated.HasDelegate)
            await OnTargetUpdated.InvokeAsync(target);
    }

    /// <summary>
    /// Handles view in Sky Atlas action - forwards to parent if callback is set
    /// </summary>
    private async Task HandleViewInSkyAtlas(ScheduledTargetDto target)
    {
        if (target == null) return;
        if (OnViewInSkyAtlas.HasDelegate)
            await OnViewInSkyAtlas.InvokeAsync(target);
    }

    /// <summary>
    /// Checks if a target is currently selected
    /// </summary>
    private bool IsTargetSelected(Guid targetId)
    {
        // This uses HashSet lookup on the target id. A parent that passes a null SelectedTargets
        // makes this throw during render.
        return SelectedTargets.Contains(targetId);
    }

    /// <summary>
    /// Handles "Load Full Year" request from target card
    /// </summary>
    private async Task HandleLoadFullYear(Guid targetId)
    {
        if (OnLoadFullYear.HasDelegate)
            await OnLoadFullYear.InvokeAsync(targetId);
    }

    /// <summary>
    /// Handles "No imaging possibilities data" event from target card
    /// </summary>
    private async Task HandleLoadImagingPossibilitiesNeeded(Guid targetId)
    {
        if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
            await OnLoadImagingPossibilitiesNeeded.InvokeAsync(targetId);
    }

    /// <summary>
    /// Handles "Date Selected" event from target card
    /// </summary>
    private async Task HandleImagingDateSelected((ScheduledTargetDto target, DateTime date) args)
    {
        if (OnImagingDateSelected.HasDelegate)
            await OnImagingDateSelected.InvokeAsync(args);
    }

    /// <summary>
    /// Handles selection change from target card
    /// </summary>
    private async Task HandleSelectionChanged((Guid targetId, bool isSelected) args)
    {
        if (OnTargetSelected.HasDelegate)
            await OnTargetSelected.InvokeAsync(args);
    }

    /// <summary>
    /// Handles edit imaging goals action
    /// </summary>
    private async Task HandleEditImagingGoals(ScheduledTargetDto target)
    {
        if (target == null) return;
        if (OnEditImagingGoals.HasDelegate)
            await OnEditImagingGoals.InvokeAsync(target);
    }

    /// <summary>
    /// Handles assign AstroBin image action.
    /// </summary>
    private async Task HandleAssignAstroBinImage(ScheduledTargetDto target)
    {
        if (target == null) return;
        if (OnAssignAstroBinImage.HasDelegate)
            await OnAssignAstroBinImage.InvokeAsync(target);
    }

    /// <summary>
    /// Gets CSS class for list container
    /// </summary>
    private string GetListContainerClass()
    {
        return "scheduled-target-list am-settings-surface";
    }

    /// <summary>
    /// Gets CSS class for flat list view
    /// In balanced mode, uses 1-2 column responsive grid
    /// Single column mode overrides both flat and grouped views
    /// </summary>
    private string GetFlatListClass()
    {
        // The compact grid is used only on a non-mobile platform with single-column view off;
        // single-column view always wins. A minimum of min(420px, 100%) means one card never
        // overflows a container narrower than 420px.
        if (CompactMode && !_isMobilePlatform && !SingleColumnView)
        {
            return "scheduled-target-compact-grid";
        }

        if (!SingleColumnView)
        {
            return "grid grid-cols-1 2xl:grid-cols-2 gap-3";
        }
        return "grid grid-cols-1 gap-3";
    }

    /// <summary>
    /// Gets CSS class for group content
    /// In balanced mode, uses 1-2 column responsive grid
    /// Single column mode overrides both flat and grouped views
    /// </summary>
    private string GetGroupContentClass()
    {
        // This follows the same precedence as GetFlatListClass, with padding added for the
        // accordion content.
        if (CompactMode && !_isMobilePlatform && !SingleColumnView)
        {
            return "scheduled-target-compact-group-grid";
        }

        if (!SingleColumnView)
        {
            return "grid grid-cols-1 2xl:grid-cols-2 gap-3 p-1.5";
        }
        return "grid grid-cols-1 gap-3 p-1.5";
    }

    /// <summary>
    /// Gets grouped targets dictionary
    /// </summary>
    private Dictionary<string, List<ScheduledTargetDto>> GetGroupedTargets()
    {
        // Every group's list is sorted by ascending priority. Because these are LINQ stable sorts,
        // targets with equal priority keep their order from Targets. Group keys are unique after
        // GroupBy, so ToDictionary cannot throw on a duplicate key.
        Dictionary<string, List<ScheduledTargetDto>> grouped;
        switch (GroupBy)
        {
            case TargetGroupByOption.Type:
                // A null ObjectType is grouped under "Unknown". Keys are sorted by the default
                // string comparison of the current culture.
                grouped = Targets
                    .GroupBy(t => t.ObjectType ?? "Unknown")
                    .OrderBy(g => g.Key)
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Priority).ToList());
                break;

            case TargetGroupByOption.Status:
                // Statuses are grouped and sorted by their enum names, not by their numeric
                // values.
                grouped = Targets
                    .GroupBy(t => t.Status.ToString())
                    .OrderBy(g => g.Key)
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Priority).ToList());
                break;

            // Groups are sorted by band rank, not by label text, because alphabetical order would
            // put "Critical" before "High" but "Low" before "Medium".
            case TargetGroupByOption.PriorityRange:
                grouped = Targets
                    .GroupBy(t => GetPriorityRange(t.Priority))
                    .OrderBy(g => GetPriorityRangeOrder(g.Key))
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Priority).ToList());
                break;

            case TargetGroupByOption.Template:
                // Targets with no template are grouped under "No Template", which then sorts
                // alphabetically among the template names.
                grouped = Targets
                    .GroupBy(t => t.SchedulerTargetTemplate?.Name ?? "No Template")
                    .OrderBy(g => g.Key)
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Priority).ToList());
                break;

            // The markup never calls this method when GroupBy is None, so this single group is
            // reached only through an unlisted enum value.
            case TargetGroupByOption.None:
            default:
                grouped = new Dictionary<string, List<ScheduledTargetDto>>
                {
                    { "All Targets", Targets.OrderBy(t => t.Priority).ToList() }
                };
                break;
        }

        return grouped;
    }

    /// <summary>
    /// Gets priority range label
    /// </summary>
    private string GetPriorityRange(int priority)
    {
        // The bands are inclusive upper bounds checked in ascending order: priority 10 is
        // "Critical", 11 is "High", and 26 is "Medium". Zero and negative values also fall into
        // "Critical", and anything above 90, including values over 99, becomes "Very Low".
        if (priority <= 10) return "Critical (1-10)";
        if (priority <= 25) return "High (11-25)";
        if (priority <= 75) return "Medium (26-75)";
        if (priority <= 90) return "Low (76-90)";
        return "Very Low (91-99)";
    }

    /// <summary>
    /// Gets priority range order for sorting
    /// </summary>
    private int GetPriorityRangeOrder(string range)
    {
        // The labels must match GetPriorityRange character for character. Any label that does not
        // match, including "Very Low (91-99)", sorts last as 5.
        return range switch
        {
            "Critical (1-10)" => 1,
            "High (11-25)" => 2,
            "Medium (26-75)" => 3,
            "Low (76-90)" => 4,
            _ => 5
        };
    }

    /// <summary>
    /// Checks if a group should be expanded initially
    /// </summary>
    private bool IsGroupExpanded(string groupKey)
    {
        // Groups start collapsed, because the set is filled only by accordion expand events.
        return _expandedGroups.Contains(groupKey);
    }

    private void OnAccordionExpanded(ExpandedEventArgs args)
    {
        // The accordion reports only an item index, so the group keys are rebuilt here to map that
        // index back to a key. This works only while GetGroupedTargets returns groups in the same
        // order as the last render; a change to the targets between the render and this event can
        // map the index to a different group.
        var groups = GetGroupedTargets().Keys.ToList();
        // The index is range-checked because the group list can be shorter than the accordion's
        // items; an index outside the list is ignored, not thrown.
        if (args.Index >= 0 && args.Index < groups.Count)
        {
            _expandedGroups.Add(groups[args.Index]);
        }
    }

    private void OnAccordionCollapsed(CollapsedEventArgs args)
    {
        // The mapping from index to key is the same as in OnAccordionExpanded and has the same
        // ordering dependency.
        var groups = GetGroupedTargets().Keys.ToList();
        if (args.Index >= 0 && args.Index < groups.Count)
        {
            _expandedGroups.Remove(groups[args.Index]);
        }
    }

    /// <summary>
    /// Generates a unique render key for a target.
    /// Uses ObservatoryId to force complete re-render when observatory changes.
    /// </summary>
    private string GetTargetCardKey(ScheduledTargetDto target)
    {
        // The key combines the target id with the observatory id, so changing the observatory
        // gives every card a new key and Blazor rebuilds the card instead of reusing it. Without
        // an observatory the suffix is "no-observatory", for example "{id}:no-observatory".
        return $"{target.Id}:{Observatory?.Id.ToString() ?? "no-observatory"}";
    }
    }
}

/*
 * Backs a dialog that lists one target's scheduled sessions in three tabs (current, planned,
 * done), with an optional filter-name choice that narrows them. When the component is visible, has
 * a non-empty target id and holds no sessions yet, it fetches that target's sessions and images in
 * parallel and counts the images per session. The loaded sessions are then sorted into the three
 * tab lists, and OnFilterChanged rebuilds those lists. Closing notifies the parent, then resets
 * the lists, the tab and the filter, so the next opening loads again. The remaining helpers map
 * tab, status and filter strings to icon and CSS class names for the markup.
 */
using System;
using System.Threading.Tasks;
using Blazor.Services.Api.AImage.Interfaces;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Scheduler;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.Api.Scheduler.Interfaces;
using Syncfusion.Blazor.Popups;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ViewSessionsDialog : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject] private IAstroImageApiService AstroImageService { get; set; } = default!;
    [Inject] private IScheduledSessionApiService ScheduledSessionService { get; set; } = default!;

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public Guid TargetId { get; set; }
    [Parameter] public string TargetName { get; set; } = "";
    [Parameter] public string DialogTarget { get; set; } = "#x-main-page";
    [Parameter] public EventCallback OnClose { get; set; }

    private SfDialog dialog = null!;

    private List<ScheduledSessionDto> _sessions = new();
    /// <summary>
    /// Maps a scheduled session id to the number of images linked to it; images without a session
    /// id are skipped, so a session with no images has no entry.
    /// </summary>
    private Dictionary<Guid, int> _capturedCounts = new();
    private bool _loading = false;

    // Categorized sessions
    private List<ScheduledSessionDto> _currentSessions = new();
    private List<ScheduledSessionDto> _plannedSessions = new();
    private List<ScheduledSessionDto> _doneSessions = new();

    // UI State
    private string _activeTab = "current"; // current, planned, done
    private string _filterFilter = "All";

    /// <summary>
    /// "All" turns filtering off in CategorizeAndFilterSessions; every other value must equal a
    /// session's EffectiveFilterName exactly.
    /// </summary>
    private readonly List<string> _filterOptions = new() { "All", "L", "R", "G", "B", "Ha", "Oiii", "Sii" };

    protected override async Task OnParametersSetAsync()
    {
        // The empty-list check stops later parameter updates from refetching while the dialog
        // stays open; a target whose query returned no sessions is queried again on the next
        // parameter set.
        if (IsVisible && TargetId != Guid.Empty && !_sessions.Any())
        {
            await LoadSessions();
        }
    }

    private async Task LoadSessions()
    {
        if (TargetId == Guid.Empty) return;

        // The loading flag is rendered before the awaits, so the loading state shows while both
        // requests run.
        _loading = true;
        StateHasChanged();

        try
        {
            // Load sessions and images for this target
            var sessionsTask = ScheduledSessionService.GetSessionsByTargetAsync(TargetId);
            var imagesTask = AstroImageService.GetImagesByTargetAsync(TargetId);

            // If either request throws, WhenAll rethrows into the catch before _sessions is
            // assigned, so a half-loaded result is never categorized.
            await Task.WhenAll(sessionsTask, imagesTask);

            _sessions = await sessionsTask;
            var images = await imagesTask;

            // Example: images tagged with session ids A, A and B, plus one untagged image, give
            // {A: 2, B: 1}.
            _capturedCounts = images
                .Where(i => i.ScheduledSessionId.HasValue)
                .GroupBy(i => i.ScheduledSessionId!.Value)
                .ToDictionary(g => g.Key, g => g.Count());

            // Categorize and filter sessions
            CategorizeAndFilterSessions();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading sessions: {ex.Message}");
            // Every list is reset so the tabs show nothing rather than data kept from an earlier
            // load.
            _sessions = new List<ScheduledSessionDto>();
            _capturedCounts.Clear();
            ClearCategorizedSessions();
        }
        finally
        {
            // Runs on success and on failure, so the loading flag is always cleared and
            // re-rendered.
            _loading = false;
            StateHasChanged();
        }
    }

    private void OnFilterChanged()
    {
        CategorizeAndFilterSessions();
        StateHasChanged();
    }

    private void CategorizeAndFilterSessions()
    {
        // One captured instant is used for every comparison, so a session cannot fall on different
        // sides of "now" in different lists.
        var now = DateTime.UtcNow;

        // Apply filters
        var filteredSessions = _sessions.Where(s =>
            (_filterFilter == "All" || s.EffectiveFilterName == _filterFilter)
        ).ToList();

        // Categorize sessions
        _currentSessions = filteredSessions
            .Where(s => s.Status == "In Progress" || s.Status == "Running" ||
                       (s.Status == "Planned" && s.StartTimeUtc <= now && s.EndTimeUtc >= now))
            .OrderBy(s => s.StartTimeUtc)
            .ToList();

        // Example with a Planned session from 20:00 to 23:00 UTC: at 21:00 it is current, at 19:00
        // it is planned, and at 23:30 it is in no list, because done only takes Completed,
        // Cancelled or Failed.
        _plannedSessions = filteredSessions
            .Where(s => s.Status == "Planned" && s.StartTimeUtc > now)
            .OrderBy(s => s.StartTimeUtc)
            .ToList();

        // Newest session date comes first, with later start times first on equal dates; statuses
        // outside the ones tested here appear in no tab.
        _doneSessions = filteredSessions
            .Where(s => s.Status == "Completed" || s.Status == "Cancelled" || s.Status == "Failed")
            .OrderByDescending(s => s.SessionDate)
            .ThenByDescending(s => s.StartTimeUtc)
            .ToList();
    }

    private void ClearCategorizedSessions()
    {
        _currentSessions.Clear();
        _plannedSessions.Clear();
        _doneSessions.Clear();
    }

    private void SetActiveTab(string tab)
    {
        _activeTab = tab;
        StateHasChanged();
    }

    /// <summary>
    /// An unknown tab yields a new empty list, so nothing added to it reaches the stored lists.
    /// </summary>
    private List<ScheduledSessionDto> GetCurrentTabSessions()
    {
        return _activeTab switch
        {
            "current" => _currentSessions,
            "planned" => _plannedSessions,
            "done" => _doneSessions,
            _ => new List<ScheduledSessionDto>()
        };
    }

    /// <summary>
    /// Example: with "done" active, GetTabClass("done") returns "am-action-btn
    /// am-action-btn--active".
    /// </summary>
    private string GetTabClass(string tab)
    {
        var baseClass = "am-action-btn";
        if (tab == _activeTab)
        {
            return $"{baseClass} am-action-btn--active";
        }
        return baseClass;
    }

    private string GetTabIcon(string tab)
    {
        return tab switch
        {
            "current" => "e-play",
            "planned" => "e-schedule",
            "done" => "e-check",
            _ => "e-schedule"
        };
    }

    private async Task HandleClose()
    {
        // The parent is told to hide before the local state is reset; this method does not call
        // StateHasChanged itself.
        await IsVisibleChanged.InvokeAsync(false);
        await OnClose.InvokeAsync();
        // An emptied _sessions is what lets OnParametersSetAsync load again when the dialog is
        // next shown.
        _sessions.Clear();
        _capturedCounts.Clear();
        ClearCategorizedSessions();
        _activeTab = "current";
        _filterFilter = "All";
    }

    /// <summary>
    /// Any status not listed is returned unchanged.
    /// </summary>
    private string GetStatusAbbrev(string status)
    {
        return status switch
        {
            "Completed" => "Done",
            "In Progress" => "Active",
            "Running" => "Active",
            "Planned" => "Plan",
            "Cancelled" => "Cancel",
            "Failed" => "Fail",
            _ => status
        };
    }

    private string GetStatusBadgeClass(string status)
    {
        return status switch
        {
            "Completed" => "bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200",
            "In Progress" => "bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200",
            "Running" => "bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200",
            "Planned" => "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200",
            "Cancelled" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900 dark:text-yellow-200",
            "Failed" => "bg-red-100 text-red-800 dark:bg-red-900 dark:text-red-200",
            _ => "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200"
        };
    }

    private string GetFilterBadgeClass(string? filter)
    {
        // A null filter is treated as "L", so sessions without a filter name get the same badge as
        // "L".
        return (filter ?? "L") switch
        {
            "L" => "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200",
            "R" => "bg-red-100 text-red-800 dark:bg-red-900 dark:text-red-200",
            "G" => "bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200",
            "B" => "bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200",
            "Ha" => "bg-purple-100 text-purple-800 dark:bg-purple-900 dark:text-purple-200",
            "Oiii" => "bg-indigo-100 text-indigo-800 dark:bg-indigo-900 dark:text-indigo-200",
            "Sii" => "bg-pink-100 text-pink-800 dark:bg-pink-900 dark:text-pink-200",
            _ => "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200"
        };
    }
}

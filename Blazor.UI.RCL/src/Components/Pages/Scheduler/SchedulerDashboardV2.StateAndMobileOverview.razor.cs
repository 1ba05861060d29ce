/*
 * Declares the shared state of the scheduler dashboard component (remote client and configuration
 * lists, card content, target grid filtering and paging, night-plan caches, saved views, mobile
 * panels and live-refresh throttles) and renders two pieces of markup by hand through
 * RenderTreeBuilder. RenderMobileSequenceOverview builds a status card of chips, a waiting or
 * current-operation line, and a sequence tree card, taking each value from helper methods of the
 * same class and from the selected client. RenderControlTonightPlanSection shows the tonight-plan
 * disclosure only once an observatory, equipment and scheduler configuration are all chosen, and a
 * prompt otherwise. Each refresh guard pairs a one-slot semaphore with a last-refresh timestamp
 * that starts at DateTime.MinValue, so the first interval check always finds the interval elapsed.
 */
using Blazor.Model;
using Blazor.Model.Enums;
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Model;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System.Linq;
using System.Text.RegularExpressions;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
{
    public partial class SchedulerDashboardV2 : ApplicationComponentBase, IAsyncDisposable
    {
        #region State

        // Remote state
        private bool _loading = true;
        private List<ClientStatusDto> _clientStatuses = new();
        private List<SchedulerConfigurationDto> _schedulerConfigurations = new();

        // Card state
        private List<CardDefinition> _cardDefinitions = new();
        /// <summary>
        /// Rendered content for the dashboard cards, keyed by a string per card.
        /// </summary>
        private Dictionary<string, RenderFragment> _cardContents = new();

        // Target grid state
        private List<ScheduledTargetDto> _filteredScheduledTargets = new();
        private List<ScheduledTargetDto> _displayedTargets = new();
        private List<ScheduledTargetDto> _pagedTargets = new();
        private HashSet<Guid> _selectedTargets = new();
        private string _targetViewMode = "compact";
        private string _targetSearchText = string.Empty;
        /// <summary>
        /// Starts at "All", the first entry of _statusFilterOptions.
        /// </summary>
        private string _targetStatusFilter = "All";
        private bool _sortAscending = true;
        /// <summary>
        /// Paging starts on page 1 of 1 with 20 rows per page before any targets are loaded.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 20;
        private int _totalPages = 1;
        private bool _showCharts = true;
        private bool _showImagingPossibilities = true;
        private readonly List<ScheduledTargetSortField> _sortFieldOptions = new()
        {
            ScheduledTargetSortField.Priority,
            ScheduledTargetSortField.Name,
            ScheduledTargetSortField.Status,
            ScheduledTargetSortField.CreatedDate
        };
        private readonly List<string> _statusFilterOptions = new()
        {
            "All",
            "Active",
            "Paused",
            "Completed",
            "Archived"
        };
        private readonly List<TargetGroupByOption> _cardGroupByOptions = new()
        {
            TargetGroupByOption.None,
            TargetGroupByOption.AutofocusTimer,
            TargetGroupByOption.TemperatureThreshold,
            TargetGroupByOption.MinimumAltitudeThreshold,
            TargetGroupByOption.TimeInterval
        };
        /// <summary>
        /// The selected client's rich status is refreshed at most every 20 seconds, while its
        /// sequence snapshot and temporary skips use 30 seconds.
        /// </summary>
        private static readonly TimeSpan SelectedClientRichStatusRefreshInterval = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan SelectedClientSequenceSnapshotRefreshInterval = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan SelectedClientTemporarySkipRefreshInterval = TimeSpan.FromSeconds(30);

        // Night plan state
        private Dictionary<Guid, Shared.Model.DTO.DSO.DeepSkyObjectDto> _dsoData = new();
        private Dictionary<Guid, List<Shared.Services.Astronomy.DailyImagingPossibility>> _imagingPossibilitiesData = new();
        private HashSet<Guid> _loadingImagingPossibilities = new();
        private HashSet<Guid> _showLoadFullYearButtons = new();
        private Dictionary<Guid, bool> _imagingLoadingStates = new();
        private readonly Dictionary<Guid, List<SchedulerTargetTemplateDto>> _schedulerTargetTemplatesCache = new();
        private Dictionary<Guid, CapturedImageSummaryDto> _capturedImagesSummaries = new();
        private Dictionary<Guid, List<CapturedImageDto>> _capturedImagesByTargetCache = new();
        private Dictionary<Guid, List<ImageHistoryItemDto>> _imageHistoryCache = new();
        private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();

        // Layout state
        private bool _isLayoutLocked = true;
        private string _activeSchedulerSection = "remote";

        // Time state
        private DateTime _currentTime = DateTime.Now;
        private bool _useLocalTime = true;

        // Saved Views state
        private List<CustomView> _customViews = new();
        private string _newViewName = string.Empty;
        private string _saveViewError = string.Empty;
        private string _mobileRemoteViewMode = "cards";
        private string _desktopRemoteViewMode = "cards";
        private string _mobileControlTab = "overview";
        /// <summary>
        /// SemaphoreSlim(1, 1) admits one holder at a time, so only one guiding-history fetch can
        /// run at once.
        /// </summary>
        private readonly SemaphoreSlim _mobileGuidingHistoryLock = new(1, 1);
        private List<GuidingHistoryPointDto> _mobileGuidingHistory = new();
        private DateTime _mobileGuidingHistoryLastFetchUtc = DateTime.MinValue;
        private static readonly TimeSpan MobileGuidingHistoryRefreshInterval = TimeSpan.FromSeconds(20);
        /// <summary>
        /// History points are kept for 15 minutes while fetches happen every 20 seconds, so the
        /// retained window spans several fetches.
        /// </summary>
        private static readonly TimeSpan MobileGuidingHistoryRetention = TimeSpan.FromMinutes(15);
        private List<SequencerLogEntryDto> _mobileAlertLogEntries = new();
        /// <summary>
        /// Read markers are matched case-insensitively, so keys differing only in letter case share
        /// one marker.
        /// </summary>
        private readonly Dictionary<string, DateTime> _mobileAlertReadMarkers = new(StringComparer.OrdinalIgnoreCase);
        private readonly SemaphoreSlim _mobileAlertRefreshLock = new(1, 1);
        private DateTime _lastMobileAlertRefreshUtc = DateTime.MinValue;
        private static readonly TimeSpan MobileAlertRefreshInterval = TimeSpan.FromSeconds(20);
        private readonly SemaphoreSlim _controlNightPreviewRefreshLock = new(1, 1);
        private DateTime _lastControlNightPreviewRefreshUtc = DateTime.MinValue;
        private static readonly TimeSpan ControlNightPreviewRefreshInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Keyed by the client and target pair. The value type is nullable, so a null result can be
        /// stored, and a stored null is distinct from a pair that is missing from the dictionary.
        /// </summary>
        private readonly Dictionary<(Guid ClientId, Guid TargetId), MeridianFlipSettingsDto?> _controlMeridianFlipSettingsCache = new();
        /// <summary>
        /// Browser render updates are spaced at least 200 ms apart, measured against
        /// _lastBrowserModernRenderUtc.
        /// </summary>
        private static readonly TimeSpan BrowserModernRenderThrottleInterval = TimeSpan.FromMilliseconds(200);
        private DateTime _lastBrowserModernRenderUtc = DateTime.MinValue;
        /// <summary>
        /// Holds the ids of failed commands whose toast has already been shown.
        /// </summary>
        private readonly HashSet<Guid> _shownFailedCommandToasts = new();
        /// <summary>
        /// Captures everything after "Waiting until " as the until group; for example "Waiting
        /// until 22:15" yields until = "22:15".
        /// </summary>
        private static readonly Regex MobileWaitUntilRegex = new(
            @"^Waiting until (?<until>.+)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Needs a number of minutes, so "Waiting until ..." never matches here. The colon and the
        /// reason are optional: "Waiting 5 mins: cooling" gives minutes 5 and reason "cooling", and
        /// "Waiting 1 minute" gives minutes 1 with no reason.
        /// </summary>
        private static readonly Regex MobileWaitReasonRegex = new(
            @"^Waiting (?:(?<minutes>\d+)\s*min(?:ute)?s?)\:?\s*(?<reason>.+)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Same shape as MobileWaitReasonRegex, but the reason group is required, so "Safety pause
        /// 10 min" with no reason text does not match.
        /// </summary>
        private static readonly Regex MobileSafetyPauseRegex = new(
            @"^Safety pause (?:(?<minutes>\d+)\s*min(?:ute)?s?)\:?\s*(?<reason>.+)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Guid.Empty means no delete is pending confirmation.
        /// </summary>
        private Guid _targetToDeleteId = Guid.Empty;
        private string _deleteConfirmMessage = string.Empty;

        // Selected client live refresh guards
        private readonly SemaphoreSlim _selectedClientRichStatusRefreshLock = new(1, 1);
        private readonly SemaphoreSlim _selectedClientSequenceSnapshotRefreshLock = new(1, 1);
        private readonly SemaphoreSlim _selectedClientTemporarySkipRefreshLock = new(1, 1);
        private DateTime _lastSelectedClientRichStatusRefreshUtc = DateTime.MinValue;
        private DateTime _lastSelectedClientSequenceSnapshotRefreshUtc = DateTime.MinValue;
        private DateTime _lastSelectedClientTemporarySkipRefreshUtc = DateTime.MinValue;
        private readonly List<ScheduledTargetTemporarySkipDto> _selectedClientTemporarilySkippedTargets = new();

        /// <summary>
        /// Filter names offered in the gap search; _gapSearchFilters starts empty.
        /// </summary>
        private readonly List<string> _gapSearchFilterOptions = new() { "Ha", "OIII", "SII", "L", "R", "G", "B" };
        private readonly Dictionary<string, string> _gapSearchFilters = new();

        #endregion

        #region Rendering

        /// <summary>
        /// Builds the mobile sequence panel by hand. The numbers passed to the builder are fixed
        /// sequence ids that Blazor's diffing uses to match frames between renders, so each call
        /// site needs its own constant number that stays the same across renders.
        /// </summary>
        private void RenderMobileSequenceOverview(RenderTreeBuilder builder)
        {
            // The outer wrapper stacks the status card and the tree card.
            builder.OpenElement(417, "div");
            builder.AddAttribute(418, "class", "space-y-3");

            builder.OpenElement(419, "div");
            builder.AddAttribute(420, "class", "rounded-xl border border-slate-700 bg-slate-950/70 p-3 text-slate-100");

            // The chip row holds up to three chips, and each chip is added only when its value is
            // present.
            builder.OpenElement(421, "div");
            builder.AddAttribute(422, "class", "flex flex-wrap gap-2");

            var statusSummary = GetMobileSequenceStatusSummary();
            // A null summary leaves out the status chip entirely rather than showing an empty one.
            if (statusSummary is not null)
            {
                builder.OpenElement(423, "span");
                builder.AddAttribute(424, "class", GetMobileSequenceChipClass(statusSummary.CssClass));
                builder.AddContent(425, statusSummary.Label);
                builder.CloseElement();
            }

            var progressLabel = GetMobileSequenceProgressLabel();
            if (!string.IsNullOrWhiteSpace(progressLabel))
            {
                builder.OpenElement(426, "span");
                builder.AddAttribute(427, "class", GetMobileSequenceChipClass("border-slate-600 bg-slate-900/80 text-slate-200"));
                builder.AddContent(428, progressLabel);
                builder.CloseElement();
            }

            // A zero count adds no chip, so the issues chip appears only when something has
            // failed.
            var failedCount = GetMobileSequenceFailedCount();
            if (failedCount > 0)
            {
                builder.OpenElement(429, "span");
                builder.AddAttribute(430, "class", GetMobileSequenceChipClass("border-rose-400/40 bg-rose-500/12 text-rose-100"));
                // One failure reads "1 issue" and three read "3 issues".
                builder.AddContent(431, failedCount == 1 ? "1 issue" : $"{failedCount} issues");
                builder.CloseElement();
            }

            // Closes the chip row. The wait or current-operation line follows inside the status
            // card.
            builder.CloseElement();

            // Parsed wait details take precedence, and the current-operation line is shown only
            // when there are none.
            var waitDetails = GetMobileParsedWaitDetails();
            if (waitDetails is not null)
            {
                builder.OpenElement(432, "div");
                builder.AddAttribute(433, "class", "mt-2 text-xs text-amber-200");
                // AddMarkupContent inserts its text as raw HTML, so only fixed literals go through
                // it. Values from the client go through AddContent, which HTML-encodes them.
                builder.AddMarkupContent(434, "<span class=\"font-semibold\">Waiting</span>");

                if (!string.IsNullOrWhiteSpace(waitDetails.UntilLabel))
                {
                    builder.OpenElement(435, "span");
                    builder.AddContent(436, " until ");
                    builder.AddContent(437, waitDetails.UntilLabel);
                    builder.CloseElement();
                }

                // The reason is prefixed with a bullet separator, and an until label and a reason
                // can both appear on the same line.
                if (!string.IsNullOrWhiteSpace(waitDetails.Reason))
                {
                    builder.OpenElement(438, "span");
                    builder.AddMarkupContent(439, " • ");
                    builder.AddContent(440, waitDetails.Reason);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(_selectedClient?.CurrentOperation))
            {
                builder.OpenElement(441, "div");
                builder.AddAttribute(442, "class", "mt-2 text-xs text-slate-300");
                builder.AddMarkupContent(443, "<span class=\"font-semibold\">Current:</span> ");
                builder.AddContent(444, _selectedClient.CurrentOperation);
                builder.CloseElement();
            }

            // Closes the status card opened before the chip row.
            builder.CloseElement();

            builder.OpenElement(446, "div");
            builder.AddAttribute(447, "class", "rounded-xl border border-slate-700 bg-slate-950/50 p-3 shadow-sm");

            // Comparing with true turns a null anywhere in the chain into false, so a missing
            // client, tree or root list shows the placeholder, and so does an empty root list.
            if (_selectedClient?.SequenceTree?.RootNodes?.Any() == true)
            {
                builder.OpenComponent<SequenceTreeView>(448);
                builder.AddComponentParameter(449, "Tree", _selectedClient.SequenceTree);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(450, "<div class=\"py-8 text-center text-sm text-slate-400\">No current session tree is available.</div>");
            }

            // Closes the tree card, and the next call closes the outer wrapper.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Chooses between the tonight-plan disclosure and a selection prompt.
        /// </summary>
        private void RenderControlTonightPlanSection(RenderTreeBuilder builder)
        {
            // All three selections are required. If any one is missing, the prompt is rendered.
            if (_selectedObservatory is not null && _selectedEquipment is not null && _selectedSchedulerConfigId.HasValue)
            {
                // Returns right after adding the disclosure fragment, so the prompt is never
                // rendered alongside it.
                builder.AddContent(930, RenderControlTonightPlanDisclosure(false, null));
                return;
            }

            builder.AddMarkupContent(931, "<div class=\"text-center text-gray-500 py-4\">Select a client with observatory, equipment, and scheduler configuration</div>");
        }

        #endregion
    }
}

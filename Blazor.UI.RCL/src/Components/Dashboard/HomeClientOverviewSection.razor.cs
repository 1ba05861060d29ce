/*
 * Renders two dashboard cards by hand in a render tree: one lists online clients that are doing
 * work, the other lists recent captures assigned to imaging goals. On init the client list is
 * seeded from the session cache so the first render can show data, then RefreshAsync fetches
 * client statuses and recent captures in parallel. It fills the two private lists and writes the
 * client list back to the session cache. ActiveClients and RecentCaptureItems are recomputed from
 * those lists on every access, so each render rebuilds them. Clicking a client or a capture
 * navigates to the remote-control page with that client's license id.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Dashboard;

public class HomeClientOverviewSection : ApplicationComponentBase
{
    /// <summary>
    /// Caps the captures requested from the API, the captures kept after sorting in RefreshAsync,
    /// and again the summaries built in BuildRecentCaptureItems, so no more than 12 capture cards
    /// ever render.
    /// </summary>
    private const int MaxRecentCaptureItems = 12;

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private SessionData SessionData { get; set; } = null!;
    [Inject] private ICapturedImageApiService CapturedImageApiService { get; set; } = null!;
    [Inject] private IRemoteCommandApiService CommandService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Every client status from the last successful fetch, or from the session cache at init,
    /// sorted by display name. Both the active-sessions card and ResolveClientName read from it.
    /// </summary>
    private readonly List<ClientStatusDto> _clients = [];
    /// <summary>
    /// Captures from the last refresh, newest first and at most MaxRecentCaptureItems. It is
    /// emptied on every successful fetch, even when the API returns nothing.
    /// </summary>
    private readonly List<CapturedImageDto> _recentGoalAssignedCaptures = [];

    /// <summary>
    /// Starts true and is cleared at init when cached statuses exist, or in RefreshAsync's finally
    /// block. Loading placeholders render only while it is true and _clients is still empty.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Set for the whole duration of RefreshAsync. It makes a second call return at once and
    /// renders the refresh button disabled.
    /// </summary>
    private bool _isRefreshing;
    /// <summary>
    /// Shown at the bottom of the active-sessions card. It is cleared at the start of each refresh
    /// and set either to an exception message or to a fixed text when no statuses exist at all.
    /// </summary>
    private string? _loadError;
    /// <summary>
    /// Both properties call their builder on every read, so one render of BuildRenderTree filters
    /// and sorts the lists several times (count badge, emptiness check, loop). Hoist into a local
    /// if the builders become expensive.
    /// </summary>
    private IReadOnlyList<HomeCaptureSummary> RecentCaptureItems => BuildRecentCaptureItems();
    private IReadOnlyList<ClientStatusDto> ActiveClients => BuildActiveClients();

    /// <summary>
    /// Sequence numbers are fixed per source position, not per loop iteration, so every client or
    /// capture in a loop reuses the same numbers. Blazor's diff then matches repeated elements by
    /// position, since no key is set. Any new element needs its own unused number, and existing
    /// numbers should not be reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "am-card h-full overflow-hidden");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "am-card__header border-b border-slate-200/70 px-4 py-4 dark:border-slate-700/70");
        builder.AddMarkupContent(4, "<div><h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Active Sessions</h2></div>\n        ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "am-card__actions");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "am-pill");
        builder.AddContent(9, ActiveClients.Count);
        builder.AddContent(10, " active");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n    ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "space-y-3 p-4");
        // With cached statuses at init _isLoading is already false, so this placeholder only
        // appears on a cold start before the first refresh finishes.
        if (_isLoading && !_clients.Any())
        {
            builder.AddMarkupContent(14, "<div class=\"rounded-2xl border border-dashed border-slate-300 px-4 py-8 text-center text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">\n                Loading active client sessions...\n            </div>");
        }
        else if (!ActiveClients.Any())
        {
            builder.AddMarkupContent(15, "<div class=\"rounded-2xl border border-dashed border-slate-300 px-4 py-8 text-center text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">\n                All connected clients are currently idle.\n            </div>");
        }
        else
        {
            foreach (var client in ActiveClients)
            {
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "w-full rounded-[1.15rem] border border-slate-200/80 bg-white/90 p-3 text-left shadow-sm transition hover:-translate-y-0.5 hover:border-slate-300 hover:shadow-md dark:border-slate-700/70 dark:bg-slate-900/85 dark:hover:border-slate-600");
                // C# foreach gives each iteration its own variable, so each button's lambda opens
                // the client it was rendered for.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRemoteControl(client.ClientLicenseId)));

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "flex items-start justify-between gap-3");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "min-w-0");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "flex flex-wrap items-center gap-2");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "truncate text-sm font-semibold text-slate-950 dark:text-white");
                builder.AddContent(28, GetClientName(client));
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n                                ");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", GetStateBadgeClass(client));
                builder.AddContent(32, client.State);
                builder.CloseElement();
                builder.CloseElement();

                // The second line prefers the current target and falls back to the sequence name.
                // Neither renders when both are blank.
                if (!string.IsNullOrWhiteSpace(client.CurrentTarget))
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "mt-1 truncate text-sm text-slate-600 dark:text-slate-300");
                    builder.AddContent(35, client.CurrentTarget);
                    builder.CloseElement();
                }
                else if (!string.IsNullOrWhiteSpace(client.SequenceName))
                {
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "mt-1 truncate text-sm text-slate-600 dark:text-slate-300");
                    builder.AddContent(38, client.SequenceName);
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(client.CurrentOperation))
                {
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mt-1 text-xs text-slate-500 dark:text-slate-400");
                    builder.AddContent(41, client.CurrentOperation);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddMarkupContent(42, "\n\n                        ");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "text-right text-xs text-slate-500 dark:text-slate-400");
                // Omitted when the client has never reported a frame. Otherwise it shows relative
                // text such as "Last frame 5m ago".
                if (client.LastImageTime.HasValue)
                {
                    builder.OpenElement(45, "div");
                    builder.AddContent(46, "Last frame ");
                    builder.AddContent(47, FormatRelativeTime(client.LastImageTime.Value));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n\n                    ");

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "mt-3 grid gap-2 sm:grid-cols-2");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "rounded-2xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 dark:border-slate-700/70 dark:bg-slate-800/60");
                builder.AddMarkupContent(53, "<div class=\"text-[10px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Progress</div>\n                            ");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "mt-1 text-sm font-semibold text-slate-900 dark:text-white");
                builder.AddContent(56, GetProgressLabel(client));
                builder.CloseElement();
                builder.AddMarkupContent(57, "\n                            ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "mt-2 h-2 rounded-full bg-slate-200/80 dark:bg-slate-700/80");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "h-2 rounded-full bg-gradient-to-r from-sky-500 via-cyan-400 to-emerald-400 transition-all duration-300");
                // GetProgressPercent already clamps to 0–100 and F0 drops decimals. For example, 7
                // of 20 frames gives 35 and the style "width: 35%".
                builder.AddAttribute(62, "style", "width: " + GetProgressPercent(client).ToString("F0") + "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(63, "\n\n                        ");

                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "rounded-2xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 dark:border-slate-700/70 dark:bg-slate-800/60");
                builder.AddMarkupContent(66, "<div class=\"text-[10px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Capture Metrics</div>\n                            ");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "mt-1 flex flex-wrap gap-1.5 text-[11px]");
                if (!string.IsNullOrWhiteSpace(client.CurrentFilter))
                {
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, "class", "rounded-full border border-amber-200 bg-amber-50 px-2 py-1 font-medium text-amber-700 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200");
                    builder.AddContent(71, client.CurrentFilter);
                    builder.CloseElement();
                }

                if (client.GuidingRmsArcsec.HasValue)
                {
                    builder.OpenElement(72, "span");
                    builder.AddAttribute(73, "class", "rounded-full border border-sky-200 bg-sky-50 px-2 py-1 font-medium text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200");
                    builder.AddContent(74, "RMS ");
                    // Two decimals followed by a double-quote sign, so 0.734 renders as RMS 0.73".
                    builder.AddContent(75, client.GuidingRmsArcsec.Value.ToString("F2"));
                    builder.AddContent(76, "\"");
                    builder.CloseElement();
                }

                if (client.CameraTemperature.HasValue)
                {
                    builder.OpenElement(77, "span");
                    builder.AddAttribute(78, "class", "rounded-full border border-cyan-200 bg-cyan-50 px-2 py-1 font-medium text-cyan-700 dark:border-cyan-500/20 dark:bg-cyan-500/10 dark:text-cyan-200");
                    builder.AddContent(79, client.CameraTemperature.Value.ToString("F0"));
                    // Markup content is used for the degree sign, so a camera at -9.6 renders as
                    // "-10°C".
                    builder.AddMarkupContent(80, "°C");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Rendered inside the active-sessions card after the list. A failed refresh therefore
        // shows its message alongside whatever client data is still held.
        if (!string.IsNullOrWhiteSpace(_loadError))
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "rounded-2xl border border-rose-200/80 bg-rose-50/85 px-3 py-2 text-sm text-rose-700 dark:border-rose-500/20 dark:bg-rose-500/10 dark:text-rose-200");
            builder.AddContent(83, _loadError);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(84, "\n\n");

        builder.OpenElement(85, "section");
        builder.AddAttribute(86, "class", "am-card h-full overflow-hidden");
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "am-card__header border-b border-slate-200/70 px-4 py-4 dark:border-slate-700/70");
        builder.AddMarkupContent(89, "<div><h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Recent Captures</h2></div>\n            ");
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "am-card__actions");
        builder.OpenElement(92, "span");
        builder.AddAttribute(93, "class", "am-pill");
        builder.AddContent(94, RecentCaptureItems.Count);
        builder.AddContent(95, " items");
        builder.CloseElement();
        builder.AddMarkupContent(96, "\n                ");
        builder.OpenElement(97, "button");
        builder.AddAttribute(98, "type", "button");
        builder.AddAttribute(99, "class", "am-action-btn am-action-btn--icon");
        builder.AddAttribute(100, "title", "Refresh dashboard captures");
        // The button is disabled while _isRefreshing is set, and RefreshAsync checks the same
        // flag, so rapid clicks start at most one fetch.
        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
        builder.AddAttribute(102, "disabled", _isRefreshing);
        builder.AddMarkupContent(103, "<span class=\"e-icons e-refresh\" aria-hidden=\"true\"></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(104, "\n\n        ");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "p-4");
        // This placeholder also keys off _clients, not the captures list. When cached statuses
        // exist, the empty-captures message shows until the first refresh returns captures.
        if (_isLoading && !_clients.Any())
        {
            builder.AddMarkupContent(107, "<div class=\"rounded-2xl border border-dashed border-slate-300 px-4 py-8 text-center text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">\n                    Loading imaging-goal captures...\n                </div>");
        }
        else if (!RecentCaptureItems.Any())
        {
            builder.AddMarkupContent(108, "<div class=\"rounded-2xl border border-dashed border-slate-300 px-4 py-8 text-center text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">\n                    No captures are assigned to your imaging goals yet.\n                </div>");
        }
        else
        {
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "flex gap-3 overflow-x-auto pb-1");
            foreach (var capture in RecentCaptureItems)
            {
                // Uses the same condition as OpenRemoteControl's guard, so captures without a
                // client id render as disabled buttons instead of clickable ones that do nothing.
                var canOpenClient = capture.ClientLicenseId.HasValue && capture.ClientLicenseId.Value != Guid.Empty;

                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "group min-w-[15.5rem] max-w-[15.5rem] rounded-[1.25rem] border border-slate-200/80 bg-white/90 p-3 text-left shadow-sm transition hover:-translate-y-0.5 hover:border-slate-300 hover:shadow-md disabled:cursor-default disabled:opacity-80 dark:border-slate-700/70 dark:bg-slate-900/85 dark:hover:border-slate-600");
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRemoteControl(capture.ClientLicenseId)));
                builder.AddAttribute(115, "disabled", !canOpenClient);

                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "flex items-start gap-3");
                if (!string.IsNullOrWhiteSpace(capture.ThumbnailBase64))
                {
                    builder.OpenElement(118, "img");
                    // The thumbnail string is placed in a data URI with a JPEG type. A blank
                    // string takes the icon placeholder branch instead.
                    builder.AddAttribute(119, "src", "data:image/jpeg;base64," + capture.ThumbnailBase64);
                    builder.AddAttribute(120, "alt", capture.FileName);
                    builder.AddAttribute(121, "class", "h-16 w-16 rounded-2xl border border-slate-200/80 object-cover dark:border-slate-700/70");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(122, "<div class=\"flex h-16 w-16 items-center justify-center rounded-2xl border border-slate-200/80 bg-slate-100 text-slate-400 dark:border-slate-700/70 dark:bg-slate-800 dark:text-slate-500\"><i class=\"e-icons e-image\"></i></div>");
                }

                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "min-w-0 flex-1");
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "flex flex-wrap items-center gap-1.5");
                builder.OpenElement(127, "span");
                builder.AddAttribute(128, "class", "am-pill !px-2.5 !py-1 !text-[0.65rem]");
                builder.AddContent(129, capture.ClientName);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(capture.Filter))
                {
                    builder.OpenElement(130, "span");
                    builder.AddAttribute(131, "class", "rounded-full border border-amber-200 bg-amber-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-amber-700 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200");
                    builder.AddContent(132, capture.Filter);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(133, "\n                                    ");
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "mt-2 truncate text-sm font-semibold text-slate-950 dark:text-white");
                builder.AddAttribute(136, "title", capture.TargetName);
                // The title keeps the full target name for hover when the text is truncated. A
                // blank target shows "Recent frame".
                builder.AddContent(137, string.IsNullOrWhiteSpace(capture.TargetName) ? "Recent frame" : capture.TargetName);
                builder.CloseElement();
                builder.AddMarkupContent(138, "\n                                    ");
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "mt-1 text-xs text-slate-500 dark:text-slate-400");
                builder.AddContent(141, FormatRelativeTime(capture.CapturedAt));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(142, "\n\n                            ");

                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "mt-3 flex flex-wrap gap-1.5 text-[11px]");
                if (capture.ExposureTime.HasValue)
                {
                    builder.OpenElement(145, "span");
                    builder.AddAttribute(146, "class", "rounded-full border border-slate-200 bg-slate-50 px-2 py-1 font-medium text-slate-600 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-300");
                    // Exposure seconds are rounded to whole numbers, so 299.6 renders as "300s".
                    builder.AddContent(147, capture.ExposureTime.Value.ToString("F0"));
                    builder.AddContent(148, "s");
                    builder.CloseElement();
                }

                if (capture.Hfr.HasValue)
                {
                    builder.OpenElement(149, "span");
                    builder.AddAttribute(150, "class", "rounded-full border border-emerald-200 bg-emerald-50 px-2 py-1 font-medium text-emerald-700 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-200");
                    builder.AddContent(151, "HFR ");
                    // Fed from the capture's HfdPixels value and shown with two decimals, such as
                    // "HFR 2.35 px".
                    builder.AddContent(152, capture.Hfr.Value.ToString("F2"));
                    builder.AddContent(153, " px");
                    builder.CloseElement();
                }

                if (capture.GuidingRmsArcsec.HasValue)
                {
                    builder.OpenElement(154, "span");
                    builder.AddAttribute(155, "class", "rounded-full border border-sky-200 bg-sky-50 px-2 py-1 font-medium text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200");
                    builder.AddContent(156, "RMS ");
                    builder.AddContent(157, capture.GuidingRmsArcsec.Value.ToString("F2"));
                    builder.AddContent(158, "\"");
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(capture.GradeLabel))
                {
                    builder.OpenElement(159, "span");
                    builder.AddAttribute(160, "class", "rounded-full border border-violet-200 bg-violet-50 px-2 py-1 font-medium text-violet-700 dark:border-violet-500/20 dark:bg-violet-500/10 dark:text-violet-200");
                    // Built in BuildRecentCaptureItems from band and score. The pill is hidden
                    // when both are missing.
                    builder.AddContent(161, capture.GradeLabel);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Cached statuses are used only when non-empty. The refresh always runs afterwards, so cached
    /// data is replaced once the API answers.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (SessionData.CachedClientStatuses?.Any() == true)
        {
            _clients.Clear();
            _clients.AddRange(SessionData.CachedClientStatuses);
            _isLoading = false;
        }

        await RefreshAsync();
    }

    /// <summary>
    /// Both API calls start before any await so they run concurrently. Task.WhenAll throws if
    /// either fails, and in that case neither list is touched: a failed captures call also discards
    /// a successful client result, and the catch only sets _loadError.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (_isRefreshing)
        {
            return;
        }

        _isRefreshing = true;
        _loadError = null;
        // Renders before the first await so the disabled button and the cleared error are visible
        // while the calls run.
        StateHasChanged();

        try
        {
            var clientsTask = CommandService.GetClientsStatusAsync();
            var capturesTask = CapturedImageApiService.GetRecentGoalAssignedImagesAsync(MaxRecentCaptureItems, true);

            await Task.WhenAll(clientsTask, capturesTask);

            var clientStatuses = await clientsTask;
            // A null or empty response keeps the previous client list. The error text is shown
            // only when there is nothing to show at all.
            if (clientStatuses?.Any() == true)
            {
                _clients.Clear();
                _clients.AddRange(clientStatuses
                    .OrderBy(client => GetClientName(client)));

                // Writes the sorted list and a UTC timestamp to the session cache for the next
                // OnInitializedAsync.
                SessionData.CachedClientStatuses = _clients;
                SessionData.ClientStatusCacheTime = DateTime.UtcNow;
            }
            else if (!_clients.Any())
            {
                _loadError = "No client status data is available right now.";
            }

            var recentCaptures = await capturesTask;
            // Unlike the client list, captures are cleared before checking the response, so an
            // empty response empties the captures card.
            _recentGoalAssignedCaptures.Clear();

            if (recentCaptures?.Any() == true)
            {
                // Sorted newest first and capped here, so _recentGoalAssignedCaptures already
                // holds the final order.
                _recentGoalAssignedCaptures.AddRange(recentCaptures
                    .OrderByDescending(c => c.CapturedAt)
                    .Take(MaxRecentCaptureItems));
            }
        }
        catch (Exception ex)
        {
            // The raw exception message goes straight into the error box.
            _loadError = ex.Message;
        }
        finally
        {
            // Runs on success and failure alike. It ends the loading state, re-enables the refresh
            // button and re-renders with whatever data is now held.
            _isLoading = false;
            _isRefreshing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Maps each capture into a display summary. The client name is resolved against the current
    /// _clients, so a capture from a client not in that list shows "Goal Capture". GradeLabel joins
    /// band and rounded score: band "A" with score 87.4 gives "A 87", a score with no band gives "-
    /// 87", and with no score the band alone (or null) is used. The list is re-sorted and
    /// re-capped, which keeps the order even if the source list changes.
    /// </summary>
    private List<HomeCaptureSummary> BuildRecentCaptureItems()
    {
        return _recentGoalAssignedCaptures
            .Select(image => new HomeCaptureSummary
            {
                ClientLicenseId = image.ClientLicenseId,
                ClientName = ResolveClientName(image.ClientLicenseId),
                TargetName = image.TargetName,
                Filter = !string.IsNullOrWhiteSpace(image.FilterName) ? image.FilterName : image.Filter.ToString(),
                ExposureTime = image.ExposureTimeSeconds,
                Hfr = image.HfdPixels,
                GuidingRmsArcsec = image.GuidingRmsArcsec,
                CapturedAt = image.CapturedAt,
                GradeLabel = image.GradeScore.HasValue
                    ? $"{image.GradeBand ?? "-"} {image.GradeScore.Value:F0}"
                    : image.GradeBand,
                ThumbnailBase64 = ImageDisplayHelpers.GetPreferredThumbnail(
                    image.ThumbnailBase64,
                    image.MicroThumbnailBase64,
                    true),
                FileName = image.FileName ?? "Capture"
            })
            .OrderByDescending(capture => capture.CapturedAt)
            .Take(MaxRecentCaptureItems)
            .ToList();
    }

    /// <summary>
    /// Active clients with a running sequence come first, then the most recent LastImageTime. A
    /// missing time sorts lowest, so it lands last in descending order. Display name breaks ties.
    /// </summary>
    private List<ClientStatusDto> BuildActiveClients()
    {
        return _clients
            .Where(IsActiveClient)
            .OrderByDescending(c => c.IsSequenceRunning == true)
            .ThenByDescending(c => c.LastImageTime)
            .ThenBy(c => GetClientName(c))
            .ToList();
    }

    /// <summary>
    /// A client must be online and also have a running sequence, a non-blank target, or a state
    /// whose name is in the list. The state is compared by its string form against the enum member
    /// names. Other states, such as parked or error, count as active only through the first two
    /// conditions.
    /// </summary>
    private static bool IsActiveClient(ClientStatusDto client)
    {
        return client.IsOnline
            && (client.IsSequenceRunning == true
                || !string.IsNullOrWhiteSpace(client.CurrentTarget)
                || client.State.ToString() is
                    nameof(ClientState.Exposing) or
                    nameof(ClientState.Slewing) or
                    nameof(ClientState.Cooling) or
                    nameof(ClientState.Waiting) or
                    nameof(ClientState.Imaging) or
                    nameof(ClientState.Centering) or
                    nameof(ClientState.Dithering) or
                    nameof(ClientState.Autofocusing) or
                    nameof(ClientState.Initializing) or
                    nameof(ClientState.Downloading) or
                    nameof(ClientState.Processing));
    }

    /// <summary>
    /// The fallback chain is ClientName, then MachineName, then "Client". The same text is used for
    /// display and for the sort in RefreshAsync, so the list order matches what is shown.
    /// </summary>
    private string GetClientName(ClientStatusDto client)
    {
        return string.IsNullOrWhiteSpace(client.ClientName)
            ? string.IsNullOrWhiteSpace(client.MachineName) ? "Client" : client.MachineName
            : client.ClientName;
    }

    /// <summary>
    /// Returns "Goal Capture" for a missing or empty id and for an id with no matching client in
    /// _clients.
    /// </summary>
    private string ResolveClientName(Guid? clientLicenseId)
    {
        if (clientLicenseId is null || clientLicenseId.Value == Guid.Empty)
        {
            return "Goal Capture";
        }

        var match = _clients.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId.Value);
        return match is null ? "Goal Capture" : GetClientName(match);
    }

    /// <summary>
    /// Elapsed time is measured against UTC. Under one minute, including timestamps in the future,
    /// gives "just now". Minutes, hours and days are rounded, so 89 seconds gives "1m ago" and 59.6
    /// minutes gives "60m ago". At 7 days or more it returns the original value as a short date in
    /// the current culture, without converting its kind.
    /// </summary>
    private static string FormatRelativeTime(DateTime capturedAt)
    {
        var normalizedCapturedAt = NormalizeToUtc(capturedAt);
        var elapsed = DateTime.UtcNow - normalizedCapturedAt;
        if (elapsed.TotalMinutes < 1)
        {
            return "just now";
        }

        if (elapsed.TotalHours < 1)
        {
            return $"{Math.Max(1, (int)Math.Round(elapsed.TotalMinutes))}m ago";
        }

        if (elapsed.TotalDays < 1)
        {
            return $"{Math.Max(1, (int)Math.Round(elapsed.TotalHours))}h ago";
        }

        if (elapsed.TotalDays < 7)
        {
            return $"{Math.Max(1, (int)Math.Round(elapsed.TotalDays))}d ago";
        }

        return capturedAt.ToString("MMM d HH:mm");
    }

    /// <summary>
    /// An Unspecified value is treated as already UTC rather than local. Local values are
    /// converted, and Utc values are returned unchanged.
    /// </summary>
    private static DateTime NormalizeToUtc(DateTime value)
    {
        return value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
            : value.ToUniversalTime();
    }

    /// <summary>
    /// Exposure progress wins when present and is clamped to 0–100. Next comes completed over
    /// planned frames: 7 of 20 gives 35, and 25 of 20 gives 125, clamped to 100. With neither, a
    /// running sequence gets a fixed 18 and anything else gets 0.
    /// </summary>
    private static double GetProgressPercent(ClientStatusDto client)
    {
        if (client.ExposureProgress.HasValue)
        {
            return Math.Clamp(client.ExposureProgress.Value, 0, 100);
        }

        if ((client.ExposuresPlanned ?? 0) > 0)
        {
            return Math.Clamp((client.ExposuresCompleted ?? 0) * 100d / client.ExposuresPlanned!.Value, 0, 100);
        }

        return client.IsSequenceRunning == true ? 18 : 0;
    }

    /// <summary>
    /// The order is the reverse of GetProgressPercent. Frame counts such as "7 / 20 frames" win
    /// over exposure progress such as "42% exposure", so the label and the bar can describe
    /// different measures.
    /// </summary>
    private static string GetProgressLabel(ClientStatusDto client)
    {
        if ((client.ExposuresPlanned ?? 0) > 0)
        {
            return $"{client.ExposuresCompleted ?? 0} / {client.ExposuresPlanned!.Value} frames";
        }

        if (client.ExposureProgress.HasValue)
        {
            return client.ExposureProgress.Value.ToString("F0") + "% exposure";
        }

        return client.IsSequenceRunning == true ? "Sequence running" : "Monitoring";
    }

    /// <summary>
    /// Matches on the lowercased state name. Any state not listed, including ones IsActiveClient
    /// accepts such as cooling or waiting, gets the neutral slate style.
    /// </summary>
    private static string GetStateBadgeClass(ClientStatusDto client)
    {
        return client.State.ToString().ToLowerInvariant() switch
        {
            "imaging" or "exposing" => "rounded-full border border-emerald-200 bg-emerald-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-emerald-700 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-200",
            "slewing" or "centering" => "rounded-full border border-amber-200 bg-amber-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-amber-700 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200",
            "dithering" or "autofocusing" or "downloading" or "processing" => "rounded-full border border-sky-200 bg-sky-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200",
            "parking" or "parked" => "rounded-full border border-yellow-200 bg-yellow-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-yellow-700 dark:border-yellow-500/20 dark:bg-yellow-500/10 dark:text-yellow-200",
            "error" => "rounded-full border border-rose-200 bg-rose-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-rose-700 dark:border-rose-500/20 dark:bg-rose-500/10 dark:text-rose-200",
            _ => "rounded-full border border-slate-200 bg-slate-50 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-[0.12em] text-slate-700 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-200"
        };
    }

    /// <summary>
    /// Empty or missing ids are ignored, so disabled-looking cards never navigate. A Guid formats
    /// in the default hyphenated form in the query string.
    /// </summary>
    private void OpenRemoteControl(Guid? clientLicenseId)
    {
        if (!clientLicenseId.HasValue || clientLicenseId.Value == Guid.Empty)
        {
            return;
        }

        Navigation.NavigateTo($"/remote-control?clientId={clientLicenseId}");
    }

    /// <summary>
    /// A display-only snapshot built per render by BuildRecentCaptureItems. Its defaults cover a
    /// summary created without a client name or file name.
    /// </summary>
    private sealed class HomeCaptureSummary
    {
        public Guid? ClientLicenseId { get; init; }
        public string ClientName { get; init; } = "Client";
        public string? TargetName { get; init; }
        public string? Filter { get; init; }
        public double? ExposureTime { get; init; }
        public double? Hfr { get; init; }
        public double? GuidingRmsArcsec { get; init; }
        public DateTime CapturedAt { get; init; }
        public string? GradeLabel { get; init; }
        public string? ThumbnailBase64 { get; init; }
        public string FileName { get; init; } = "Capture";
    }
}

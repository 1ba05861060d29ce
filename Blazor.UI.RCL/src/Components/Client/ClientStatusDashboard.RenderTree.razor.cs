/*
 * Renders the dashboard for one telescope client as a hand-built render tree. It shows a spinner
 * while loading, a notice when there are no clients, and otherwise a card for the selected client,
 * falling back to the first client in the list. The card's header shows status, name, state badge,
 * last heartbeat, a scheduler-configuration dropdown and a clock. Below it, a two-column grid
 * passes the client's fields to child cards, followed by a sky atlas, an error note and a
 * pending-command count. An image viewer, an optional command-history overlay, the filter-mapping
 * dialog and a style block follow the card. Every value read here comes from state the rest of the
 * partial class keeps, and every callback sends user actions back to handlers there.
 */
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Notifications;

namespace Blazor.UI.RCL.Components.Client;

public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Runs on every render and rebuilds the whole tree from current field values. The sequence
    /// numbers are fixed literals that rise in source order, so Blazor's diff can match frames
    /// between renders. Gaps between them do no harm, but numbers computed at runtime or reused for
    /// different source positions would mismatch frames. Parameter names are plain strings that
    /// must match the child components' parameter properties, so renaming a child parameter breaks
    /// the page only when it renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer surface that wraps the state branches, the image viewer and the history overlay.
        // It closes just before the filter-mapping dialog, so that dialog and the style block sit
        // outside it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-settings-surface am-rc-classic-dashboard rounded-[1.45rem] border border-slate-200/85 bg-white/88 p-4 shadow-sm dark:border-slate-700/80 dark:bg-slate-950/78");

        // Loading takes priority: while _isLoading is true only the spinner renders, even if a
        // client list is already present.
        if (_isLoading)
        {
            builder.AddMarkupContent(2, "<div class=\"flex justify-center py-8\"><div class=\"spinner spinner-lg\"></div></div>");
        }
        else if (_clients == null || !_clients.Any())
        {
            // Covers both a null list and an empty one.
            builder.AddMarkupContent(3, "<div class=\"text-center py-8 text-gray-500 dark:text-gray-400\"><p>No telescope clients configured</p><p class=\"text-sm mt-2\">Connect a NINA plugin with your license key to see clients here</p></div>");
        }
        else
        {
            // An explicit selection wins; with no selection and clients A and B, A is shown. The
            // list is known to be non-empty here, so the null check below only matters if the list
            // itself holds a null entry.
            var client = _selectedClient ?? _clients.FirstOrDefault();
            if (client != null)
            {
                builder.OpenElement(4, "div");
                // The helper's result is appended to the fixed classes; the trailing space in the
                // literal keeps the two from running together.
                builder.AddAttribute(5, "class", "am-rc-classic-dashboard__client-card rounded-[1.35rem] border border-slate-200/85 bg-white/80 p-4 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/68 " + GetClientCardBackground(client));

                // Header: status, name, scheduler configuration and clock
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "am-rc-classic-dashboard__client-header flex items-center gap-3 mb-3");

                builder.OpenElement(8, "span");
                // The dot's colour classes come from GetOnlineIndicator for this client.
                builder.AddAttribute(9, "class", "w-3 h-3 rounded-full " + GetOnlineIndicator(client));
                builder.CloseElement();

                builder.OpenElement(11, "h4");
                builder.AddAttribute(12, "class", "font-semibold text-gray-900 dark:text-white");
                builder.AddContent(13, client.ClientName);
                builder.CloseElement();

                // Machine name is shown in parentheses only when it is non-empty, for example
                // "(PC1)". It is written as three content frames, not one formatted string.
                if (!string.IsNullOrEmpty(client.MachineName))
                {
                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "text-xs text-gray-500");
                    builder.AddContent(16, "(");
                    builder.AddContent(17, client.MachineName);
                    builder.AddContent(18, ")");
                    builder.CloseElement();
                }

                builder.OpenElement(19, "span");
                // Badge styling and badge text both come from client.State through separate
                // helpers, so the two can be changed independently.
                builder.AddAttribute(20, "class", "px-2 py-1 rounded text-xs font-medium " + GetStateClass(client.State));
                builder.AddContent(21, GetStateText(client.State));
                builder.CloseElement();

                // Omitted when no heartbeat has been recorded; GetTimeAgo turns the timestamp into
                // the displayed relative text.
                if (client.LastHeartbeat.HasValue)
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "text-xs text-gray-500");
                    builder.AddContent(24, "Last seen: ");
                    builder.AddContent(25, GetTimeAgo(client.LastHeartbeat.Value));
                    builder.CloseElement();
                }

                // Group for the default scheduler configuration, set off from the status items by
                // a left border.
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "flex items-center gap-2 border-l border-gray-200 dark:border-gray-600 pl-3 ml-2");
                builder.OpenElement(28, "label");
                builder.AddAttribute(29, "class", "text-xs text-gray-500 dark:text-gray-400 whitespace-nowrap");
                // The localizer returns a LocalizedString, and the cast takes its text value for
                // display.
                builder.AddContent(30, (string)localizer["DefaultSchedulerConfig"]);
                builder.AddContent(31, ":");
                builder.CloseElement();

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "min-w-[160px]");
                // While the client's configuration is loading, a small spinner with a localized
                // label replaces the dropdown. The fixed 30px height keeps the header from jumping
                // when the dropdown comes back.
                if (_loadingClientConfig)
                {
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "flex items-center gap-2 text-xs text-gray-500 dark:text-gray-400 h-[30px]");
                    builder.AddMarkupContent(37, "<span class=\"spinner spinner-sm\"></span>");
                    builder.OpenElement(38, "span");
                    builder.AddContent(39, (string)localizer["Loading"]);
                    builder.AddContent(40, "...");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // The Syncfusion dropdown is keyed by nullable Guid and lists
                    // SchedulerConfigurationDto items. Value is fed one way from
                    // _selectedSchedulerConfigId; the user's choice returns only through the
                    // ValueChange event wired below. A null value leaves the placeholder showing.
                    builder.OpenComponent<SfDropDownList<Guid?, SchedulerConfigurationDto>>(41);
                    builder.AddComponentParameter(42, "Value", _selectedSchedulerConfigId);
                    builder.AddComponentParameter(43, "DataSource", _schedulerConfigurations);
                    builder.AddComponentParameter(44, "Placeholder", (string)localizer["Select"]);
                    builder.AddComponentParameter(45, "AllowFiltering", false);
                    builder.AddComponentParameter(46, "CssClass", "e-outline e-small");
                    // Field settings and event bindings must be supplied as the dropdown's child
                    // content, so they are built in a nested fragment with their own sequence
                    // numbers.
                    builder.AddAttribute(47, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        childBuilder.OpenComponent<DropDownListFieldSettings>(48);
                        // "Id" and "Name" are DTO property names given as strings. Renaming those
                        // properties would silently leave the list without values or labels.
                        childBuilder.AddComponentParameter(49, "Value", "Id");
                        childBuilder.AddComponentParameter(50, "Text", "Name");
                        childBuilder.CloseComponent();

                        // The selection change is routed to OnSchedulerConfigChanged; creating the
                        // callback with this as receiver makes the dashboard re-render after the
                        // handler completes.
                        childBuilder.OpenComponent<DropDownListEvents<Guid?, SchedulerConfigurationDto>>(52);
                        childBuilder.AddComponentParameter(53, "ValueChange",
                            EventCallback.Factory.Create<ChangeEventArgs<Guid?, SchedulerConfigurationDto>>(this, OnSchedulerConfigChanged));
                        childBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                // First close ends the fixed-width wrapper; the second ends the configuration
                // group.
                builder.CloseElement();
                builder.CloseElement();

                // The clock and twilight values are computed once per render. Observatory time can
                // be null when no usable timezone is available. DateTime.Now is the clock of the
                // process running the render, not necessarily the observatory's.
                var observatoryTimezone = GetClientObservatoryTimezone(client);
                var observatoryTime = GetObservatoryLocalTime(observatoryTimezone);
                var localTime = DateTime.Now;
                var astronomicalData = GetClientAstronomicalData(client);
                // Astronomical begin and end are converted into the observatory's timezone. A
                // missing astronomical record gives null for both through the null-conditional
                // access.
                var twilightStart = GetTwilightTime(astronomicalData?.AstronomicalBegin, observatoryTimezone);
                var twilightEnd = GetTwilightTime(astronomicalData?.AstronomicalEnd, observatoryTimezone);

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "flex items-center gap-2 ml-auto");
                // The window is shown only when both ends are known, in 24-hour form, for example
                // "22:41 - 04:12".
                if (twilightStart.HasValue && twilightEnd.HasValue)
                {
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "text-[10px] text-gray-500 dark:text-gray-400");
                    builder.AddAttribute(58, "title", "Astronomical twilight (imaging window)");
                    builder.AddMarkupContent(59, "<i class=\"e-icons e-clock mr-1\" aria-hidden=\"true\"></i>");
                    builder.AddContent(60, twilightStart.Value.ToString("HH:mm"));
                    builder.AddContent(61, " - ");
                    builder.AddContent(62, twilightEnd.Value.ToString("HH:mm"));
                    builder.CloseElement();
                }

                // The toggle button appears only when observatory time could be computed.
                // Otherwise a plain local clock is shown with no way to switch.
                if (observatoryTime.HasValue)
                {
                    builder.OpenElement(63, "button");
                    // A click runs ToggleTimeDisplay. The button's colour, icon, time and label
                    // all follow _showObservatoryTime on the next render.
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTimeDisplay));
                    // Blue marks observatory time and grey marks local time, so the current mode
                    // is visible without reading the label.
                    builder.AddAttribute(65, "class", "flex items-center gap-1 px-2 py-1 rounded text-xs font-medium transition-colors " +
                        (_showObservatoryTime
                            ? "bg-blue-100 dark:bg-blue-900/50 text-blue-700 dark:text-blue-300"
                            : "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-400"));
                    builder.AddAttribute(66, "title", "Click to toggle between observatory and local time");
                    // Observatory mode shows a location icon, the observatory time with seconds
                    // and an OBS tag.
                    if (_showObservatoryTime)
                    {
                        builder.AddMarkupContent(67, "<i class=\"e-icons e-location\" aria-hidden=\"true\"></i>");
                        builder.OpenElement(68, "span");
                        builder.AddAttribute(69, "class", "font-mono");
                        builder.AddContent(70, observatoryTime.Value.ToString("HH:mm:ss"));
                        builder.CloseElement();
                        builder.AddMarkupContent(72, "<span class=\"text-[10px] opacity-75\">OBS</span>");
                    }
                    else
                    {
                        // Local mode shows a home icon, the local time and a LOCAL tag.
                        builder.AddMarkupContent(73, "<i class=\"e-icons e-home\" aria-hidden=\"true\"></i>");
                        builder.OpenElement(74, "span");
                        builder.AddAttribute(75, "class", "font-mono");
                        builder.AddContent(76, localTime.ToString("HH:mm:ss"));
                        builder.CloseElement();
                        builder.AddMarkupContent(78, "<span class=\"text-[10px] opacity-75\">LOCAL</span>");
                    }
                    builder.CloseElement();
                }
                else
                {
                    // Fallback when observatory time is unknown: local time only, with the same
                    // home icon.
                    builder.OpenElement(79, "span");
                    builder.AddAttribute(80, "class", "text-xs text-gray-500 font-mono");
                    builder.AddMarkupContent(81, "<i class=\"e-icons e-home mr-1\" aria-hidden=\"true\"></i>");
                    builder.AddContent(82, localTime.ToString("HH:mm:ss"));
                    builder.CloseElement();
                }
                // Closes the clock group and then the header row.
                builder.CloseElement();
                builder.CloseElement();

                // Main grid: session and control cards on the left, logs and captures on the right
                builder.OpenElement(84, "div");
                // One column on narrow screens; from the large breakpoint on, the right column is
                // fixed at 300px and the left takes the rest.
                builder.AddAttribute(85, "class", "grid grid-cols-1 lg:grid-cols-[1fr_300px] gap-4");

                // Left column: session status, sequence control, client control and equipment.
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "space-y-3");

                // The stored result for this license is copied into SessionStatusCard's own nested
                // result type, field by field. A missing result stays null, which the card
                // receives as such.
                var lastResult = GetLastOperationResult(client.ClientLicenseId);
                SessionStatusCard.OperationResult sessionResult = lastResult == null
                    ? null
                    : new SessionStatusCard.OperationResult
                    {
                        Success = lastResult.Success,
                        Type = lastResult.Type,
                        Message = lastResult.Message,
                        Time = lastResult.Time
                    };

                // The session card is mostly a pass-through of client fields. Some parameter names
                // differ from the field names: MountRa, MountDec and TrackingRate take
                // MountRightAscension, MountDeclination and MountTrackingRate.
                builder.OpenComponent<SessionStatusCard>(88);
                builder.AddComponentParameter(89, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(90, "CurrentTarget", client.CurrentTarget);
                builder.AddComponentParameter(91, "CurrentTargetId", client.CurrentTargetId);
                builder.AddComponentParameter(92, "ExposuresCompleted", client.ExposuresCompleted);
                builder.AddComponentParameter(93, "ExposuresPlanned", client.ExposuresPlanned);
                builder.AddComponentParameter(94, "CurrentFilter", client.CurrentFilter);
                builder.AddComponentParameter(95, "CameraTemperature", client.CameraTemperature);
                builder.AddComponentParameter(96, "CoolerPower", client.CoolerPower);
                builder.AddComponentParameter(97, "GuidingRmsArcsec", client.GuidingRmsArcsec);
                builder.AddComponentParameter(98, "IsTracking", client.IsTracking);
                builder.AddComponentParameter(99, "CurrentOperation", client.CurrentOperation);
                builder.AddComponentParameter(100, "ClientVersion", client.ClientVersion);
                builder.AddComponentParameter(101, "DefaultSchedulerConfigurationName", client.DefaultSchedulerConfigurationName);
                builder.AddComponentParameter(102, "SchedulerCompatibilitySummary", client.SchedulerCompatibilitySummary);
                builder.AddComponentParameter(103, "SchedulerCompatibilityDetails", client.SchedulerCompatibilityDetails);
                builder.AddComponentParameter(104, "SchedulerCompatibilityMinimumPluginVersion", client.SchedulerCompatibilityMinimumPluginVersion);
                builder.AddComponentParameter(105, "IsSchedulerCompatibilityVersionUnknown", client.IsSchedulerCompatibilityVersionUnknown);
                builder.AddComponentParameter(106, "LastOperationResult", sessionResult);
                builder.AddComponentParameter(107, "LastAutofocusReport", client.LastAutofocusReport);
                builder.AddComponentParameter(108, "LastPlateSolveReport", client.LastPlateSolveReport);
                builder.AddComponentParameter(109, "IsCameraConnected", client.IsCameraConnected);
                builder.AddComponentParameter(110, "IsFilterWheelConnected", client.IsFilterWheelConnected);
                builder.AddComponentParameter(111, "IsFocuserConnected", client.IsFocuserConnected);
                builder.AddComponentParameter(112, "IsTelescopeConnected", client.IsTelescopeConnected);
                builder.AddComponentParameter(113, "IsGuiderConnected", client.IsGuiderConnected);
                builder.AddComponentParameter(114, "IsRotatorConnected", client.IsRotatorConnected);
                builder.AddComponentParameter(115, "IsFlatPanelConnected", client.IsFlatPanelConnected);
                builder.AddComponentParameter(116, "FocuserPosition", client.FocuserPosition);
                builder.AddComponentParameter(117, "RotatorAngle", client.RotatorAngle);
                builder.AddComponentParameter(118, "IsExposing", client.IsExposing);
                builder.AddComponentParameter(119, "ExposureDurationSeconds", client.ExposureDurationSeconds);
                builder.AddComponentParameter(120, "ExposureElapsedSeconds", client.ExposureElapsedSeconds);
                builder.AddComponentParameter(121, "IsSlewing", client.IsSlewing);
                builder.AddComponentParameter(122, "IsFocuserMoving", client.IsFocuserMoving);
                builder.AddComponentParameter(123, "MountAltitude", client.MountAltitude);
                builder.AddComponentParameter(124, "MountAzimuth", client.MountAzimuth);
                builder.AddComponentParameter(125, "MountRa", client.MountRightAscension);
                builder.AddComponentParameter(126, "MountDec", client.MountDeclination);
                builder.AddComponentParameter(127, "IsParked", client.IsParked);
                builder.AddComponentParameter(128, "TrackingRate", client.MountTrackingRate);
                builder.AddComponentParameter(129, "SelectedFilter", client.SelectedFilter);
                builder.AddComponentParameter(130, "IsGuiding", client.IsGuiding);
                builder.AddComponentParameter(131, "IsMeridianFlipping", client.IsMeridianFlipping);
                builder.AddComponentParameter(132, "FlatPanelLightOn", client.FlatPanelLightOn);
                builder.AddComponentParameter(133, "FlatPanelBrightness", client.FlatPanelBrightness);
                builder.AddComponentParameter(134, "FlatPanelCoverState", client.FlatPanelCoverState);
                builder.AddComponentParameter(135, "IsSafetyMonitorConnected", client.IsSafetyMonitorConnected);
                builder.AddComponentParameter(136, "IsSafe", client.IsSafe);
                builder.AddComponentParameter(137, "IsWeatherConnected", client.IsWeatherConnected);
                builder.AddComponentParameter(138, "WeatherTemperature", client.WeatherTemperature);
                builder.AddComponentParameter(139, "WeatherHumidity", client.WeatherHumidity);
                builder.AddComponentParameter(140, "WeatherDewPoint", client.WeatherDewPoint);
                builder.AddComponentParameter(141, "WeatherCloudCover", client.WeatherCloudCover);
                builder.AddComponentParameter(142, "WeatherSkyQuality", client.WeatherSkyQuality);
                builder.AddComponentParameter(143, "IsSequenceRunning", client.IsSequenceRunning);
                builder.AddComponentParameter(144, "SequenceName", client.SequenceName);
                builder.AddComponentParameter(145, "SequenceTree", client.SequenceTree);
                // State is handed over as a nullable ClientState.
                builder.AddComponentParameter(146, "ClientState", (ClientState?)client.State);
                // Child cards get the timezone from GetDisplayTimezone, while the header clock
                // above uses GetClientObservatoryTimezone.
                builder.AddComponentParameter(147, "ObservatoryTimezone", GetDisplayTimezone(client));
                builder.AddComponentParameter(148, "ObservatoryId", client.ObservatoryId);
                builder.AddComponentParameter(149, "EquipmentId", client.EquipmentId);
                // The list of missing filter mappings is worked out from the license, the filter
                // wheel's filters, the selected filter and the current filter.
                builder.AddComponentParameter(150, "MissingFilterMappings",
                    GetMissingFilterMappings(client.ClientLicenseId, client.FilterWheelFilters, client.SelectedFilter, client.CurrentFilter));
                // The lambda captures the client object from this render, so the dialog opens for
                // the client that was on screen when the card was drawn.
                builder.AddComponentParameter(151, "OnConfigureFilterMapping",
                    EventCallback.Factory.Create(this, () => OpenFilterMappingDialog(client)));
                // The card supplies a Guid, which goes straight to
                // RefreshSessionSequenceStatusAsync.
                builder.AddComponentParameter(152, "OnRefreshSequenceStatus",
                    EventCallback.Factory.Create<Guid>(this, RefreshSessionSequenceStatusAsync));
                // Both layout flags are fixed to true in this dashboard.
                builder.AddComponentParameter(153, "UseMobileFriendlyTargetHeader", true);
                builder.AddComponentParameter(154, "UseCompactLayout", true);
                builder.CloseComponent();

                // Sequence control gets the running state, file folder, available files and tree.
                // It is told to load its own data on init and to draw the sequence tree inline.
                builder.OpenComponent<SequenceControlCard>(156);
                builder.AddComponentParameter(157, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(158, "IsSequenceRunning", client.IsSequenceRunning);
                builder.AddComponentParameter(159, "SequenceName", client.SequenceName);
                builder.AddComponentParameter(160, "SequenceFilesFolder", client.SequenceFilesFolder);
                builder.AddComponentParameter(161, "AvailableSequenceFiles", client.AvailableSequenceFiles);
                builder.AddComponentParameter(162, "SequenceTree", client.SequenceTree);
                builder.AddComponentParameter(163, "UseMobileActionButtons", true);
                builder.AddComponentParameter(164, "AutoHydrateOnInit", true);
                builder.AddComponentParameter(165, "RenderInlineSequenceTree", true);
                builder.AddComponentParameter(166, "UseCompactLayout", true);
                builder.CloseComponent();

                // The scheduler mode is looked up per license. Both callbacks add the license id,
                // so the handlers know which client the mode change or queue start belongs to.
                builder.OpenComponent<ClientControlCard>(168);
                builder.AddComponentParameter(169, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(170, "ClientName", client.ClientName);
                builder.AddComponentParameter(171, "SchedulerMode", GetClientSchedulerMode(client.ClientLicenseId));
                builder.AddComponentParameter(172, "ObservatoryId", client.ObservatoryId);
                builder.AddComponentParameter(173, "EquipmentId", client.EquipmentId);
                builder.AddComponentParameter(174, "OnSchedulerModeChanged",
                    EventCallback.Factory.Create<SchedulerMode>(this, mode => OnSchedulerModeChanged(client.ClientLicenseId, mode)));
                builder.AddComponentParameter(175, "OnStartImaging",
                    EventCallback.Factory.Create<ClientTargetQueueDto>(this, queueItem => OnStartImagingFromQueue(client.ClientLicenseId, queueItem)));
                builder.CloseComponent();

                // Equipment controls get the whole client plus the equipment resolved for it.
                // After a command is sent, the dashboard awaits RefreshAfterCommandSettled for
                // this license.
                builder.OpenComponent<EquipmentControlSection>(177);
                builder.AddComponentParameter(178, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(179, "Client", client);
                builder.AddComponentParameter(180, "Equipment", GetEquipmentForClient(client));
                builder.AddComponentParameter(181, "OnCommandSent",
                    EventCallback.Factory.Create(this, async () => await RefreshAfterCommandSettled(client.ClientLicenseId)));
                builder.CloseComponent();

                // Closes the left column.
                builder.CloseElement();

                // Right column: sequencer log, recent captures, command history and night report.
                builder.OpenElement(183, "div");
                builder.AddAttribute(184, "class", "space-y-3");

                // The log viewer shows at most 50 entries and refreshes itself every 15 seconds,
                // separately from this dashboard's own data.
                builder.OpenComponent<SequencerLogViewer>(185);
                builder.AddComponentParameter(186, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(187, "MaxEntries", 50);
                builder.AddComponentParameter(188, "AutoRefresh", true);
                builder.AddComponentParameter(189, "AutoRefreshIntervalSeconds", 15);
                builder.AddComponentParameter(190, "ObservatoryTimezone", GetDisplayTimezone(client));
                builder.CloseComponent();

                // The captures card appears if there is any history or any last thumbnail. With an
                // empty history but a thumbnail it still renders, with HasLastImage true.
                var hasImageHistory = client.ImageHistory != null && client.ImageHistory.Any();
                if (hasImageHistory || !string.IsNullOrEmpty(client.LastImageThumbnail))
                {
                    builder.OpenComponent<RecentCapturesCard>(191);
                    builder.AddComponentParameter(192, "ImageHistory", client.ImageHistory);
                    builder.AddComponentParameter(193, "LastImageTime", client.LastImageTime);
                    builder.AddComponentParameter(194, "LastImageThumbnail", client.LastImageThumbnail);
                    builder.AddComponentParameter(195, "HasLastImage", !string.IsNullOrEmpty(client.LastImageThumbnail));
                    // The highlight index is dashboard state, set through the hover and
                    // chart-click handlers below, so the gallery and its chart stay in step.
                    builder.AddComponentParameter(196, "HighlightedImageIndex", _highlightedImageIndex);
                    builder.AddComponentParameter(197, "ObservatoryTimezone", GetDisplayTimezone(client));
                    builder.AddComponentParameter(198, "ShowTargetName", true);
                    // A history click previews that item; a click on the last image previews the
                    // client's latest thumbnail instead. Both end up in the image viewer rendered
                    // further down.
                    builder.AddComponentParameter(199, "OnImageClick",
                        EventCallback.Factory.Create<ImageHistoryItemDto>(this, img => ShowImageHistoryPreview(img)));
                    builder.AddComponentParameter(200, "OnImageHover",
                        EventCallback.Factory.Create<int>(this, idx => OnImageHover(idx)));
                    builder.AddComponentParameter(201, "OnImageLeave",
                        EventCallback.Factory.Create(this, OnImageLeave));
                    builder.AddComponentParameter(202, "OnLastImageClick",
                        EventCallback.Factory.Create(this, () => ShowImagePreview(client)));
                    builder.AddComponentParameter(203, "OnChartPointClick",
                        EventCallback.Factory.Create<int>(this, idx => OnChartPointClickHandler(idx)));
                    builder.CloseComponent();
                }

                // Command history belongs only to the explicitly selected client. If the card is
                // showing the first client as a fallback with no id selected, the comparison is
                // false and the card is left out.
                if (_selectedClientId == client.ClientLicenseId)
                {
                    builder.OpenComponent<CommandHistoryCard>(204);
                    builder.AddComponentParameter(205, "Commands", _commandHistory);
                    builder.AddComponentParameter(206, "ShowAllCommands", _showAllCommands);
                    builder.AddComponentParameter(207, "ExpandedCommandId", _expandedCommandId);
                    // The cancel and delete callbacks add the license id to the command id the
                    // card supplies.
                    builder.AddComponentParameter(208, "OnCancelCommand",
                        EventCallback.Factory.Create<Guid>(this, id => CancelCommand(client.ClientLicenseId, id)));
                    builder.AddComponentParameter(209, "OnDeleteCommand",
                        EventCallback.Factory.Create<Guid>(this, id => DeleteCommand(client.ClientLicenseId, id)));
                    builder.AddComponentParameter(210, "OnDeleteCommandAndBelow",
                        EventCallback.Factory.Create<Guid>(this, id => DeleteCommandAndBelow(client.ClientLicenseId, id)));
                    builder.AddComponentParameter(211, "OnToggleCommandExpand",
                        EventCallback.Factory.Create<Guid>(this, id => ToggleCommandExpand(id)));
                    // Setting the field inside the callback is enough, because the EventCallback
                    // re-renders the dashboard afterwards.
                    builder.AddComponentParameter(212, "OnShowAllChanged",
                        EventCallback.Factory.Create<bool>(this, show => { _showAllCommands = show; }));
                    builder.AddComponentParameter(213, "ObservatoryTimezone", GetDisplayTimezone(client));
                    builder.CloseComponent();
                }

                // The night report is always shown for the rendered client, with the display
                // timezone.
                builder.OpenComponent<NightReportViewer>(214);
                builder.AddComponentParameter(215, "ClientLicenseId", client.ClientLicenseId);
                builder.AddComponentParameter(216, "ClientName", client.ClientName);
                builder.AddComponentParameter(217, "ObservatoryTimezone", GetDisplayTimezone(client));
                builder.CloseComponent();

                // Closes the right column and then the grid.
                builder.CloseElement();
                builder.CloseElement();

                // The atlas needs a pointing position, so it is drawn only when both right
                // ascension and declination are known.
                if (client.MountRightAscension.HasValue && client.MountDeclination.HasValue)
                {
                    builder.OpenElement(218, "div");
                    builder.AddAttribute(219, "class", "am-rc-classic-dashboard__atlas-card mt-3 rounded-[1.15rem] border border-slate-200/80 bg-white/78 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/62");
                    builder.OpenComponent<SkyAtlasComponent>(220);
                    builder.AddComponentParameter(221, "SessionMode", true);
                    // The right ascension value is passed unchanged to the atlas parameter named
                    // MountRaHours.
                    builder.AddComponentParameter(222, "MountRaHours", client.MountRightAscension);
                    builder.AddComponentParameter(223, "MountDec", client.MountDeclination);
                    builder.AddComponentParameter(224, "SessionEquipmentId", client.EquipmentId);
                    builder.AddComponentParameter(225, "SessionObservatoryId", client.ObservatoryId);
                    builder.AddComponentParameter(226, "RotatorAngle", client.RotatorAngle);
                    builder.AddComponentParameter(227, "Height", "500px");
                    // Written as 5d so that a double is boxed. Blazor casts the boxed value to the
                    // parameter's type, and a boxed int would fail that cast at render time.
                    builder.AddComponentParameter(228, "FieldOfViewDegrees", 5d);
                    // The atlas reports a slew request as a tuple of two doubles and a bool. Its
                    // items are unpacked in order, together with the license id, into
                    // HandleSlewRequest.
                    builder.AddComponentParameter(229, "OnSlewRequested",
                        EventCallback.Factory.Create<(double, double, bool)>(this,
                            args => HandleSlewRequest(client.ClientLicenseId, args.Item1, args.Item2, args.Item3)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Error text appears in a red box only when the client reports a non-empty
                // message; it is added as plain content, not markup.
                if (!string.IsNullOrEmpty(client.ErrorMessage))
                {
                    builder.OpenElement(230, "div");
                    builder.AddAttribute(231, "class", "mt-3 p-2 bg-red-100 dark:bg-red-900/30 rounded text-red-700 dark:text-red-300 text-sm");
                    builder.AddMarkupContent(232, "<i class=\"e-icons e-warning mr-1\" aria-hidden=\"true\"></i>");
                    builder.AddContent(233, client.ErrorMessage);
                    builder.CloseElement();
                }

                // Shown only for a positive count, for example 3 gives "3 pending command(s)".
                if (client.PendingCommands > 0)
                {
                    builder.OpenElement(234, "div");
                    builder.AddAttribute(235, "class", "mt-2 text-xs text-orange-600 dark:text-orange-400");
                    builder.AddContent(236, client.PendingCommands);
                    builder.AddMarkupContent(237, " pending command(s)");
                    builder.CloseElement();
                }

                // Closes the client card.
                builder.CloseElement();
            }
        }

        // The viewer is rendered on every pass, whatever the loading state, and shows or hides
        // through IsVisible. All metadata comes from _previewImageHistoryItem through
        // null-conditional access, so when no history item is set every metadata parameter is
        // null.
        builder.OpenComponent<ImageViewer>(238);
        builder.AddComponentParameter(239, "OnClose", EventCallback.Factory.Create(this, CloseImagePreview));
        // The image data comes from GetPreviewImageBase64, while any stretched version is kept
        // separately in _autoStretchedImage.
        builder.AddComponentParameter(240, "ImageBase64", GetPreviewImageBase64());
        builder.AddComponentParameter(241, "StretchedImageBase64", _autoStretchedImage);
        // Auto-stretch is passed as a plain delegate that returns the stretched image, so the
        // viewer can await the string. Unlike the EventCallbacks here, a plain delegate does not
        // re-render the dashboard by itself.
        builder.AddComponentParameter(242, "OnAutoStretchRequested", new Func<Task<string>>(GetAutoStretchedImageAsync));
        builder.AddComponentParameter(243, "FileName", _previewImageHistoryItem?.FileName);
        builder.AddComponentParameter(244, "CapturedAt", _previewImageHistoryItem?.CapturedAt);
        builder.AddComponentParameter(245, "Filter", _previewImageHistoryItem?.Filter);
        builder.AddComponentParameter(246, "ExposureTime", _previewImageHistoryItem?.ExposureTime);
        builder.AddComponentParameter(247, "HFR", _previewImageHistoryItem?.HFR);
        builder.AddComponentParameter(248, "DetectedStars", _previewImageHistoryItem?.DetectedStars);
        builder.AddComponentParameter(249, "GradeScore", _previewImageHistoryItem?.GradeScore);
        builder.AddComponentParameter(250, "GradeBand", _previewImageHistoryItem?.GradeBand);
        builder.AddComponentParameter(251, "Gain", _previewImageHistoryItem?.Gain);
        builder.AddComponentParameter(252, "Offset", _previewImageHistoryItem?.Offset);
        builder.AddComponentParameter(253, "CameraTemp", _previewImageHistoryItem?.CameraTemp);
        builder.AddComponentParameter(254, "Binning", _previewImageHistoryItem?.Binning);
        builder.AddComponentParameter(255, "Mean", _previewImageHistoryItem?.Mean);
        builder.AddComponentParameter(256, "Median", _previewImageHistoryItem?.Median);
        builder.AddComponentParameter(257, "StdDev", _previewImageHistoryItem?.StdDev);
        builder.AddComponentParameter(258, "Min", _previewImageHistoryItem?.Min);
        builder.AddComponentParameter(259, "Max", _previewImageHistoryItem?.Max);
        builder.AddComponentParameter(260, "TargetName", _previewImageHistoryItem?.TargetName);
        builder.AddComponentParameter(261, "RightAscension", _previewImageHistoryItem?.RightAscension);
        builder.AddComponentParameter(262, "Declination", _previewImageHistoryItem?.Declination);
        builder.AddComponentParameter(263, "Altitude", _previewImageHistoryItem?.Altitude);
        builder.AddComponentParameter(264, "Azimuth", _previewImageHistoryItem?.Azimuth);
        builder.AddComponentParameter(265, "CameraName", _previewImageHistoryItem?.CameraName);
        builder.AddComponentParameter(266, "TelescopeName", _previewImageHistoryItem?.TelescopeName);
        builder.AddComponentParameter(267, "FocalLength", _previewImageHistoryItem?.FocalLength);
        builder.AddComponentParameter(268, "PixelScale", _previewImageHistoryItem?.PixelScale);
        builder.AddComponentParameter(269, "FocuserPosition", _previewImageHistoryItem?.FocuserPosition);
        builder.AddComponentParameter(270, "ImageWidth", _previewImageHistoryItem?.ImageWidth);
        builder.AddComponentParameter(271, "ImageHeight", _previewImageHistoryItem?.ImageHeight);
        builder.AddComponentParameter(272, "BitDepth", _previewImageHistoryItem?.BitDepth);
        builder.AddComponentParameter(273, "WeatherTemperature", _previewImageHistoryItem?.WeatherTemperature);
        builder.AddComponentParameter(274, "WeatherHumidity", _previewImageHistoryItem?.WeatherHumidity);
        builder.AddComponentParameter(275, "WeatherDewPoint", _previewImageHistoryItem?.WeatherDewPoint);
        builder.AddComponentParameter(276, "WeatherPressure", _previewImageHistoryItem?.WeatherPressure);
        builder.AddComponentParameter(277, "WeatherCloudCover", _previewImageHistoryItem?.WeatherCloudCover);
        builder.AddComponentParameter(278, "WeatherWindSpeed", _previewImageHistoryItem?.WeatherWindSpeed);
        builder.AddComponentParameter(279, "WeatherSkyQuality", _previewImageHistoryItem?.WeatherSkyQuality);
        builder.AddComponentParameter(280, "GuidingRmsRA", _previewImageHistoryItem?.GuidingRmsRA);
        builder.AddComponentParameter(281, "GuidingRmsDec", _previewImageHistoryItem?.GuidingRmsDec);
        builder.AddComponentParameter(282, "GuidingRmsTotal", _previewImageHistoryItem?.GuidingRmsTotal);
        // The viewer's timezone comes from its own helper, not from the rendered client.
        builder.AddComponentParameter(283, "ObservatoryTimezone", GetImageViewerTimezone());
        builder.AddComponentParameter(284, "IsVisible", _showImagePreview);
        // Visibility runs two ways: the viewer reports closing through IsVisibleChanged, and the
        // dashboard stores it in _showImagePreview.
        builder.AddComponentParameter(285, "IsVisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { _showImagePreview = value; }));
        builder.CloseComponent();

        // The overlay needs both the history flag and a selected client id; with either missing
        // nothing is drawn.
        if (_showHistory && _selectedClientId.HasValue)
        {
            builder.OpenElement(286, "div");
            builder.AddAttribute(287, "class", "fixed inset-0 bg-black/50 flex items-center justify-center z-50");
            // A click on the dimmed backdrop closes the overlay.
            builder.AddAttribute(288, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showHistory = false; }));

            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "bg-white dark:bg-gray-800 rounded-lg p-4 max-w-2xl w-full mx-4 max-h-[80vh] overflow-y-auto");
            // The panel stops click propagation, so clicks inside it never reach the backdrop's
            // close handler.
            builder.AddEventStopPropagationAttribute(291, "onclick", true);

            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "class", "flex justify-between items-center mb-4");
            builder.AddMarkupContent(294, "<h4 class=\"font-semibold text-gray-900 dark:text-white\">Command History</h4>");
            builder.OpenElement(295, "button");
            // The close button has an aria-label because its only content is an icon.
            builder.AddAttribute(296, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showHistory = false; }));
            builder.AddAttribute(297, "class", "text-gray-500 hover:text-gray-700");
            builder.AddAttribute(298, "aria-label", "Close command history");
            builder.AddMarkupContent(299, "<i class=\"e-icons e-close\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            // The list is skipped while the history is null; an empty history shows only the
            // header.
            if (_commandHistory != null)
            {
                builder.OpenElement(300, "div");
                builder.AddAttribute(301, "class", "space-y-2");
                // Each entry reuses the same sequence numbers on every pass. With no key, the diff
                // matches entries by position.
                foreach (var command in _commandHistory)
                {
                    builder.OpenElement(302, "div");
                    builder.AddAttribute(303, "class", "border border-gray-200 dark:border-gray-700 rounded p-2 text-sm");

                    builder.OpenElement(304, "div");
                    builder.AddAttribute(305, "class", "flex justify-between");
                    builder.OpenElement(306, "span");
                    builder.AddAttribute(307, "class", "font-medium");
                    builder.AddContent(308, command.CommandType);
                    builder.CloseElement();
                    builder.OpenElement(310, "span");
                    // The status badge takes its classes from the command status and shows the
                    // status value as text.
                    builder.AddAttribute(311, "class", "px-2 py-0.5 rounded text-xs " + GetCommandStatusClass(command.Status));
                    builder.AddContent(312, command.Status);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(314, "div");
                    builder.AddAttribute(315, "class", "text-xs text-gray-500 mt-1");
                    // Creation time is converted to the selected client's observatory timezone,
                    // then formatted as short date and short time in the current culture.
                    var createdAt = ConvertToDisplayTime(command.CreatedAt, GetSelectedClientObservatoryTimezone());
                    builder.AddContent(316, createdAt.ToShortDateString());
                    builder.AddContent(317, " ");
                    builder.AddContent(318, createdAt.ToShortTimeString());
                    // The result message is added after a dash, on the same line as the timestamp.
                    if (!string.IsNullOrEmpty(command.ResultMessage))
                    {
                        builder.OpenElement(319, "span");
                        builder.AddAttribute(320, "class", "ml-2");
                        builder.AddContent(321, "- ");
                        builder.AddContent(322, command.ResultMessage);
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

        // Closes the outer surface opened at the start of the render.
        builder.CloseElement();

        // The dialog sits outside the surface and is rendered every time, so it is available to
        // open whatever branch is showing.
        builder.OpenComponent<FilterMappingDialog>(324);
        // After a save, the dialog reports a Guid to OnFilterMappingsSavedAsync.
        builder.AddComponentParameter(325, "OnSaved", EventCallback.Factory.Create<Guid>(this, OnFilterMappingsSavedAsync));
        // The reference is assigned only after a render completes, so _filterMappingDialog is null
        // until the first render has finished.
        builder.AddComponentReferenceCapture(326, value => _filterMappingDialog = (FilterMappingDialog)value);
        builder.CloseComponent();

        // The styles are emitted as markup on every render. Dark overrides apply under a .dark or
        // .e-dark ancestor and also under the system dark preference. They target this dashboard's
        // own class names and those of the child cards, and !important lets them beat the utility
        // classes on the same elements.
        builder.AddMarkupContent(328, """
<style>
    .am-rc-classic-dashboard__client-header {
        padding: 0.8rem 0.95rem;
        border: 1px solid rgba(226, 232, 240, 0.82);
        border-radius: 1.1rem;
        background: linear-gradient(180deg, rgba(255, 255, 255, 0.96), rgba(248, 250, 252, 0.92));
        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.7);
    }

    .dark .am-rc-classic-dashboard,
    .e-dark .am-rc-classic-dashboard {
        background: color-mix(in srgb, var(--am-card-bg-soft) 94%, rgb(2 6 23)) !important;
        border-color: rgba(51, 65, 85, 0.88) !important;
    }

    .dark .am-rc-classic-dashboard__client-card,
    .e-dark .am-rc-classic-dashboard__client-card,
    .dark .am-rc-classic-dashboard__atlas-card,
    .e-dark .am-rc-classic-dashboard__atlas-card {
        background: linear-gradient(180deg, rgba(15, 23, 42, 0.94), rgba(2, 6, 23, 0.9)) !important;
        border-color: rgba(51, 65, 85, 0.9) !important;
        box-shadow: 0 18px 36px rgba(2, 6, 23, 0.22);
    }

    .dark .am-rc-classic-dashboard__client-header,
    .e-dark .am-rc-classic-dashboard__client-header {
        border-color: rgba(51, 65, 85, 0.88);
        background: linear-gradient(180deg, rgba(30, 41, 59, 0.92), rgba(15, 23, 42, 0.9));
        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.05);
    }

    .dark .am-rc-classic-dashboard .am-rc-dashboard-card,
    .e-dark .am-rc-classic-dashboard .am-rc-dashboard-card {
        background:
            radial-gradient(circle at top right, rgba(34, 211, 238, 0.12), transparent 34%),
            linear-gradient(180deg, rgba(15, 23, 42, 0.96), rgba(2, 6, 23, 0.94)) !important;
        border-color: rgba(51, 65, 85, 0.95) !important;
        box-shadow: 0 22px 46px rgba(2, 6, 23, 0.3) !important;
    }

    .dark .am-rc-classic-dashboard .am-rc-dashboard-card__header,
    .e-dark .am-rc-classic-dashboard .am-rc-dashboard-card__header {
        border-bottom-color: rgba(51, 65, 85, 0.85) !important;
        background: linear-gradient(180deg, rgba(55, 65, 81, 0.96), rgba(30, 41, 59, 0.94)) !important;
        backdrop-filter: blur(18px);
    }

    .dark .am-rc-classic-dashboard .am-rc-dashboard-card__title,
    .e-dark .am-rc-classic-dashboard .am-rc-dashboard-card__title {
        color: rgb(241 245 249) !important;
    }

    .dark .am-rc-classic-dashboard .client-control-card__mode-toggle,
    .e-dark .am-rc-classic-dashboard .client-control-card__mode-toggle,
    .dark .am-rc-classic-dashboard .client-control-card__expand-btn,
    .e-dark .am-rc-classic-dashboard .client-control-card__expand-btn,
    .dark .am-rc-classic-dashboard .command-history-card__item,
    .e-dark .am-rc-classic-dashboard .command-history-card__item,
    .dark .am-rc-classic-dashboard .equipment-control-section__hero,
    .e-dark .am-rc-classic-dashboard .equipment-control-section__hero {
        background: linear-gradient(180deg, rgba(15, 23, 42, 0.94), rgba(2, 6, 23, 0.9)) !important;
        border-color: rgba(51, 65, 85, 0.88) !important;
    }

    @media (prefers-color-scheme: dark) {
        .am-rc-classic-dashboard .am-rc-dashboard-card {
            background:
                radial-gradient(circle at top right, rgba(34, 211, 238, 0.12), transparent 34%),
                linear-gradient(180deg, rgba(15, 23, 42, 0.96), rgba(2, 6, 23, 0.94)) !important;
            border-color: rgba(51, 65, 85, 0.95) !important;
            box-shadow: 0 22px 46px rgba(2, 6, 23, 0.3) !important;
        }

        .am-rc-classic-dashboard .am-rc-dashboard-card__header {
            border-bottom-color: rgba(51, 65, 85, 0.85) !important;
            background: linear-gradient(180deg, rgba(55, 65, 81, 0.96), rgba(30, 41, 59, 0.94)) !important;
            backdrop-filter: blur(18px);
        }

        .am-rc-classic-dashboard .am-rc-dashboard-card__title {
            color: rgb(241 245 249) !important;
        }
    }
</style>
""");
    }
}

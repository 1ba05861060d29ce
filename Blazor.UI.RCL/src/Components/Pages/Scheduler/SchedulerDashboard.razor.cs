/*
 * Builds the older remote-control and scheduler page by hand on a RenderTreeBuilder, split into
 * helper methods that each write their own fixed range of frame sequence numbers. The page shell
 * shows a header, then a spinner while _loading is set, or else a toolbar and the content of the
 * selected tab. The dialogs and the image viewer are rendered after the shell either way. The
 * toolbar switches between tab 0 (remote control) and the targets tab, saves the choice through
 * SaveState, and lists client pills that call SelectClientAsync. Tab 0 reads the _rc-prefixed
 * observatory and equipment fields, while the targets tab reads _selectedObservatory and
 * _selectedEquipmentId, so each tab keeps its own selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Components.Weather;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
{
    [Route("/remote-control-old")]
    public partial class SchedulerDashboard : ApplicationComponentBase
    {
        /// <summary>
        /// Calls the helpers in document order, and the sequence numbers keep rising across them
        /// (header 7–24, spinner 25–30, toolbar 31–78, and so on). The diff matches frames by these
        /// numbers, so a new frame added in any helper needs a number not used elsewhere in this
        /// builder. The dialogs are written after the page container closes, so they exist even
        /// while loading.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title text is built in its own RenderFragment, so its sequence number 2 belongs
            // to that fragment's builder and does not clash with the outer numbers.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, localizer["ImagingScheduler"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            // The header is written inside this container before the loading check, so the title
            // bar and the "Open Dynamic Layout" button stay visible while data loads.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", "sched-dialog-container");
            builder.AddAttribute(6, "class", "am-page-shell am-settings-shell am-settings-surface mx-auto max-w-[1800px] px-2 py-4 md:px-6 md:py-6");
            RenderPageHeader(builder);

            // While _loading is true, only the spinner replaces the toolbar and tab content. Tab
            // buttons and client pills cannot be clicked until loading ends.
            if (_loading)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "flex items-center justify-center py-12");
                builder.OpenComponent<AstroSpinner>(27);
                builder.AddComponentParameter(28, "ShowTitle", false);
                builder.AddComponentParameter(29, "Message", localizer["Loading"].Value);
                builder.AddComponentParameter(30, "Size", AstroSpinner.SpinnerSize.Medium);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                RenderToolbar(builder);
                RenderTabContent(builder);
            }

            builder.CloseElement();

            // The dialogs render outside the page div on every pass, including while loading.
            // Their component reference captures therefore run after the first render, whatever
            // the loading state.
            RenderTargetDialogs(builder);
            RenderImageViewer(builder);
            RenderGoalAndAstroBinDialogs(builder);
        }

        /// <summary>
        /// Writes the header card: the localized page heading, a fixed subtitle, and a button on
        /// the right. It uses sequence numbers 7–24, which sit between the title (0–3) and the
        /// spinner (25–30) written by BuildRenderTree.
        /// </summary>
        private void RenderPageHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "section");
            builder.AddAttribute(8, "class", "mb-4 rounded-[1.65rem] border border-slate-200 bg-white/90 p-4 shadow-sm dark:border-slate-800 dark:bg-slate-950/85");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex flex-wrap items-center justify-between gap-3");

            builder.OpenElement(11, "div");
            builder.OpenElement(12, "h1");
            builder.AddAttribute(13, "class", "text-2xl font-bold text-slate-950 dark:text-white");
            builder.AddContent(14, localizer["RemoteControlAndScheduler"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n                ");
            builder.AddMarkupContent(16, "<p class=\"mt-1 text-sm text-slate-500 dark:text-slate-400\">Classic RC layout with the updated AstroManager card system.</p>");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n            ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "flex items-center gap-3");
            builder.OpenComponent<SfButton>(20);
            builder.AddComponentParameter(21, "CssClass", "am-action-btn");
            // Clicking navigates to "/remote-control", the route of the other layout, leaving this
            // "/remote-control-old" page.
            builder.AddComponentParameter(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/remote-control")));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(24, "<span class=\"text-xs\">Open Dynamic Layout</span>")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes the toolbar row: two tab buttons, then the client pills, the label of the current
        /// selection and the settings button. The last three appear only when at least one client
        /// status exists. Each tab button stores its index and calls SaveState. Because the
        /// callback is created with this component as receiver, the component renders again after
        /// the click and shows the chosen tab.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "rounded-[1.35rem] border border-slate-200/85 bg-white/82 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/68");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "flex flex-wrap items-center gap-3");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "flex gap-2");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            // GetTabButtonClass gets the button's own index, so the button for the current
            // _selectedTabIndex can be styled differently from the other one.
            builder.AddAttribute(39, "class", GetTabButtonClass(0));
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _selectedTabIndex = 0;
                SaveState();
            }));
            builder.AddMarkupContent(41, "<i class=\"e-icons e-play mr-2\"></i>\r\n                    ");
            builder.AddContent(42, localizer["RemoteControl"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                ");

            // The second tab sets index 1. RenderTabContent treats any index other than 0 as the
            // targets tab.
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", GetTabButtonClass(1));
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _selectedTabIndex = 1;
                SaveState();
            }));
            builder.AddMarkupContent(48, "<i class=\"e-icons e-list-unordered mr-2\"></i>\r\n                    ");
            builder.AddContent(49, localizer["SchedulerTargets"].Value);
            builder.CloseElement();

            builder.CloseElement();

            // With an empty _clientStatuses list, the divider, the pills, the selection label and
            // the settings button are all left out. The scheduler config dialog then cannot be
            // opened from this toolbar.
            if (_clientStatuses.Any())
            {
                builder.AddMarkupContent(50, "<div class=\"h-6 w-px bg-gray-300 dark:bg-gray-600 hidden sm:block\"></div>");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "flex flex-wrap gap-1.5");
                // Every pill in the loop reuses sequence numbers 53–62. Repeating numbers inside a
                // loop is the usual pattern, and the diff tells the pills apart by their position.
                foreach (var client in _clientStatuses)
                {
                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "type", "button");
                    builder.AddAttribute(55, "class", GetClientPillClass(client.ClientLicenseId));
                    // The foreach variable is new on each pass in C#, so each pill's lambda passes
                    // its own client's ClientLicenseId to SelectClientAsync.
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectClientAsync(client.ClientLicenseId)));
                    builder.OpenElement(57, "span");
                    // The status dot gets its color class from GetClientIndicatorClass for that
                    // client, added after the fixed size and shape classes.
                    builder.AddAttribute(58, "class", "w-2 h-2 rounded-full " + GetClientIndicatorClass(client));
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\r\n                            ");
                    builder.OpenElement(60, "span");
                    builder.AddAttribute(61, "class", "truncate max-w-[100px]");
                    builder.AddContent(62, client.ClientName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "ml-auto flex items-center gap-2");
                // The label on the right needs a selected client and also a selected observatory
                // for the active tab. Otherwise only the settings button is shown.
                if (_selectedClient is not null)
                {
                    // Tab 0 shows the remote-control observatory name, plus "• equipment name"
                    // when _rcSelectedEquipment is set, for example "Backyard • Refractor".
                    if (_selectedTabIndex == 0 && _rcSelectedObservatory is not null)
                    {
                        builder.OpenElement(65, "span");
                        builder.AddAttribute(66, "class", "text-xs text-gray-500 dark:text-gray-400 hidden md:inline");
                        builder.AddContent(67, _rcSelectedObservatory.Name);
                        if (_rcSelectedEquipment is not null)
                        {
                            builder.AddMarkupContent(68, "<span class=\"mx-1\">•</span>");
                            builder.AddContent(69, _rcSelectedEquipment.NameOfEquipment);
                        }
                        builder.CloseElement();
                    }
                    else if (_selectedTabIndex == 1 && _selectedObservatory is not null)
                    {
                        // On the targets tab the equipment is looked up by id in _allEquipment. If
                        // no item matches _selectedEquipmentId, only the observatory name appears,
                        // without the bullet.
                        builder.OpenElement(70, "span");
                        builder.AddAttribute(71, "class", "text-xs text-gray-500 dark:text-gray-400 hidden md:inline");
                        builder.AddContent(72, _selectedObservatory.Name);
                        if (_selectedEquipmentId.HasValue)
                        {
                            var equipment = _allEquipment.FirstOrDefault(e => e.Id == _selectedEquipmentId);
                            if (equipment is not null)
                            {
                                builder.AddMarkupContent(73, "<span class=\"mx-1\">•</span>");
                                builder.AddContent(74, equipment.NameOfEquipment);
                            }
                        }
                        builder.CloseElement();
                    }
                }
                // The settings button opens the scheduler config dialog through
                // ShowSchedulerConfigDialog. The dialog itself is rendered by RenderTargetDialogs.
                builder.OpenComponent<SfButton>(75);
                builder.AddComponentParameter(76, "IconCss", "e-icons e-settings");
                builder.AddComponentParameter(77, "CssClass", "e-outline e-small");
                builder.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowSchedulerConfigDialog));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Chooses the body of the page from _selectedTabIndex. Index 0 gets the remote-control
        /// stack; every other value gets the scheduler targets section.
        /// </summary>
        private void RenderTabContent(RenderTreeBuilder builder)
        {
            if (_selectedTabIndex == 0)
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "mt-4 space-y-4");

                // The weather accordion and the night schedule preview both need
                // _rcSelectedObservatory. Without one, tab 0 can show only the client dashboard,
                // or nothing at all.
                if (_rcSelectedObservatory is not null)
                {
                    builder.OpenComponent<SfAccordion>(81);
                    builder.AddAttribute(82, "ChildContent", (RenderFragment)(accordion =>
                    {
                        accordion.OpenComponent<AccordionItems>(83);
                        accordion.AddAttribute(84, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<AccordionItem>(85);
                            // The forecast item starts collapsed. The card inside it asks for 7
                            // days in the full display mode.
                            items.AddComponentParameter(86, "Expanded", false);
                            items.AddAttribute(87, "HeaderTemplate", (RenderFragment)(header =>
                            {
                                header.OpenElement(88, "div");
                                header.AddAttribute(89, "class", "flex items-center gap-2");
                                header.AddMarkupContent(90, "<i class=\"bi bi-cloud-sun text-blue-500\"></i>\r\n                                                    ");
                                header.OpenElement(91, "span");
                                header.AddContent(92, localizer["WeatherForecast"].Value);
                                header.CloseElement();
                                header.CloseElement();
                            }));
                            items.AddAttribute(93, "ContentTemplate", (RenderFragment)(content =>
                            {
                                content.OpenElement(94, "div");
                                content.AddAttribute(95, "class", "p-3");
                                content.OpenComponent<WeatherForecastCard>(96);
                                content.AddComponentParameter(97, "Observatory", _rcSelectedObservatory);
                                content.AddComponentParameter(98, "Days", 7);
                                content.AddComponentParameter(99, "DisplayMode", WeatherForecastCard.WeatherDisplayMode.Full);
                                content.CloseComponent();
                                content.CloseElement();
                            }));
                            items.CloseComponent();
                        }));
                        accordion.CloseComponent();
                    }));
                    builder.CloseComponent();
                }

                if (_rcSelectedObservatory is not null)
                {
                    builder.OpenComponent<NightSchedulePreview>(100);
                    // The observatory id is cast to Guid? to fit the preview's parameter type. The
                    // equipment id is null when no remote-control equipment is selected.
                    builder.AddComponentParameter(101, "ObservatoryId", (Guid?)_rcSelectedObservatory.Id);
                    builder.AddComponentParameter(102, "EquipmentId", _rcSelectedEquipment?.Id);
                    builder.AddComponentParameter(103, "CollapsedByDefault", true);
                    // The captured reference is stored in _rcNightPreview on each render of the
                    // preview. Component references are only assigned after the child has
                    // rendered.
                    builder.AddComponentReferenceCapture(104, value => _rcNightPreview = (NightSchedulePreview)value);
                    builder.CloseComponent();
                }

                // The client status dashboard appears only once a client id is selected, and gets
                // that id as its initial client.
                if (_selectedClientId.HasValue)
                {
                    builder.OpenComponent<ClientStatusDashboard>(105);
                    builder.AddComponentParameter(106, "InitialClientId", _selectedClientId);
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
            else
            {
                // The targets section gets the targets-tab selection, not the _rc fields. Its
                // SelectedEquipment is the _allEquipment item whose Id equals
                // _selectedEquipmentId, or null when none matches.
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "mt-4");
                builder.OpenComponent<SchedulerTargetsSection>(109);
                builder.AddComponentParameter(110, "SelectedClientId", _selectedClientId);
                builder.AddComponentParameter(111, "SelectedObservatory", _selectedObservatory);
                builder.AddComponentParameter(112, "SelectedEquipment", _allEquipment.FirstOrDefault(e => e.Id == _selectedEquipmentId));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Writes all target-related dialogs in a fixed order. Dialogs that get a component
        /// reference (create, run, config, delete-confirm) are driven through those fields. Dialogs
        /// with IsVisible and IsVisibleChanged are driven by a bool field that each callback writes
        /// back.
        /// </summary>
        private void RenderTargetDialogs(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(113, "\r\n\r\n");
            builder.OpenComponent<CreateScheduledTargetDialog>(114);
            // Both callbacks are bound to this component, so closing the dialog or creating a
            // target runs the matching handler and then renders this page again.
            builder.AddComponentParameter(115, "OnClose", EventCallback.Factory.Create(this, CloseCreateTargetDialog));
            builder.AddComponentParameter(116, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetCreated));
            builder.AddComponentReferenceCapture(117, value => _createTargetDialog = (CreateScheduledTargetDialog)value);
            builder.CloseComponent();

            builder.AddMarkupContent(118, "\r\n\r\n");
            builder.OpenComponent<SchedulerRunDialog>(119);
            builder.AddComponentParameter(120, "OnClose", EventCallback.Factory.Create(this, CloseRunSchedulerDialog));
            // The run dialog passes the saved sessions list to HandleSessionsSaved.
            builder.AddComponentParameter(121, "OnSessionsSaved", EventCallback.Factory.Create<List<ScheduledSessionDto>>(this, HandleSessionsSaved));
            builder.AddComponentReferenceCapture(122, value => _runSchedulerDialog = (SchedulerRunDialog)value);
            builder.CloseComponent();

            builder.AddMarkupContent(123, "\r\n\r\n");
            // The config dialog takes no data parameters here, only a close callback and its
            // captured reference.
            builder.OpenComponent<SchedulerConfigDialog>(124);
            builder.AddComponentParameter(125, "OnClose", EventCallback.Factory.Create(this, CloseSchedulerConfigDialog));
            builder.AddComponentReferenceCapture(126, value => _schedulerConfigDialog = (SchedulerConfigDialog)value);
            builder.CloseComponent();

            builder.AddMarkupContent(127, "\r\n\r\n");
            // The templates dialog is scoped by the targets-tab equipment and observatory ids.
            // Either can be null.
            builder.OpenComponent<ManageTemplatesDialog>(128);
            builder.AddComponentParameter(129, "EquipmentId", _selectedEquipmentId);
            builder.AddComponentParameter(130, "ObservatoryId", _selectedObservatoryId);
            builder.AddComponentParameter(131, "OnTemplatesChanged", EventCallback.Factory.Create(this, HandleTemplatesChanged));
            builder.AddComponentParameter(132, "IsVisible", _showManageTemplatesDialog);
            // The dialog reports visibility changes back through this lambda. That keeps
            // _showManageTemplatesDialog in step when the dialog closes itself, so the next render
            // does not show it again.
            builder.AddComponentParameter(133, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showManageTemplatesDialog = value));
            builder.CloseComponent();

            builder.AddMarkupContent(134, "\r\n\r\n");
            // The yes/no dialog targets the document body. It shows whatever text is in
            // _deleteConfirmMessage at render time and passes the chosen bool to
            // HandleDeleteConfirm.
            builder.OpenComponent<DialogYesNo>(135);
            builder.AddComponentParameter(136, "Target", "body");
            builder.AddComponentParameter(137, "Content", _deleteConfirmMessage);
            builder.AddComponentParameter(138, "OnClose", EventCallback.Factory.Create<bool>(this, HandleDeleteConfirm));
            builder.AddComponentReferenceCapture(139, value => _deleteConfirmDialog = (DialogYesNo)value);
            builder.CloseComponent();

            builder.AddMarkupContent(140, "\r\n\r\n");
            builder.OpenComponent<EditScheduledTargetDialog>(141);
            // The edit dialog gets _targetToEdit as it is at render time. The field should be set
            // before _showEditTargetDialog becomes true.
            builder.AddComponentParameter(142, "Target", _targetToEdit);
            builder.AddComponentParameter(143, "OnTargetUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetUpdated));
            builder.AddComponentParameter(144, "OnCancel", EventCallback.Factory.Create(this, CloseEditTargetDialog));
            builder.AddComponentParameter(145, "IsVisible", _showEditTargetDialog);
            builder.AddComponentParameter(146, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showEditTargetDialog = value));
            builder.CloseComponent();

            builder.AddMarkupContent(147, "\r\n\r\n");
            builder.OpenComponent<ViewSessionsDialog>(148);
            // With no target chosen, the sessions dialog still renders, with Guid.Empty and an
            // empty name.
            builder.AddComponentParameter(149, "TargetId", _targetToViewSessions?.Id ?? Guid.Empty);
            builder.AddComponentParameter(150, "TargetName", _targetToViewSessions?.Name ?? "");
            builder.AddComponentParameter(151, "OnClose", EventCallback.Factory.Create(this, CloseViewSessionsDialog));
            builder.AddComponentParameter(152, "IsVisible", _showViewSessionsDialog);
            builder.AddComponentParameter(153, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showViewSessionsDialog = value));
            builder.CloseComponent();

            builder.AddMarkupContent(154, "\r\n\r\n");
            // The field is copied into a local once, so every parameter below reads the same
            // target during this render.
            var target = _targetToViewCapturedImages;
            builder.OpenComponent<CapturedImagesDialog>(155);
            builder.AddComponentParameter(156, "TargetId", target?.Id ?? Guid.Empty);
            builder.AddComponentParameter(157, "TargetName", target?.Name ?? "");
            builder.AddComponentParameter(158, "ImagingGoals", target?.ImagingGoals);
            builder.AddComponentParameter(159, "Panels", target?.Panels);
            builder.AddComponentParameter(160, "IsMosaic", target?.IsMosaic ?? false);
            // Cached images are passed only when the cache has an entry for this target's Id.
            // Otherwise the dialog gets null as its initial list.
            builder.AddComponentParameter(161, "InitialCapturedImages",
                target is not null && _capturedImagesByTargetCache.TryGetValue(target.Id, out List<CapturedImageDto> cachedImages) ? cachedImages : null);
            // The summary comes from _capturedImagesSummaries with GetValueOrDefault. A target
            // with no entry gets the type's default value, and no target at all gets null.
            builder.AddComponentParameter(162, "InitialSummary",
                target is not null ? _capturedImagesSummaries.GetValueOrDefault(target.Id) : null);
            builder.AddComponentParameter(163, "InitialPanelNumber", _initialPanelNumberForCapturedImages);
            builder.AddComponentParameter(164, "ObservatoryTimezone", _selectedObservatory?.Timezone);
            // Two click callbacks: one gets the captured image data, the other gets an image
            // history item. Both are handled on this component and can lead to the image viewer
            // below.
            builder.AddComponentParameter(165, "OnCapturedImageClick", EventCallback.Factory.Create<CapturedImageDto>(this, HandleCapturedImageDataClick));
            builder.AddComponentParameter(166, "OnImageClick", EventCallback.Factory.Create<ImageHistoryItemDto>(this, HandleCapturedImageClick));
            builder.AddComponentParameter(167, "IsVisible", _showCapturedImagesDialog);
            builder.AddComponentParameter(168, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showCapturedImagesDialog = value));
            builder.CloseComponent();
            builder.AddMarkupContent(169, "\n\r\n\r\n");
        }

        /// <summary>
        /// Renders the single shared image viewer. It gets _selectedImageBase64 and the metadata of
        /// _selectedImageHistoryItem, and its visibility is kept in _showImageViewer.
        /// </summary>
        private void RenderImageViewer(RenderTreeBuilder builder)
        {
            // A local copy keeps every metadata parameter below on the same history item. When it
            // is null, each of them is passed as null.
            var image = _selectedImageHistoryItem;

            builder.OpenComponent<Common.ImageViewer>(170);
            builder.AddComponentParameter(171, "ImageBase64", _selectedImageBase64);
            builder.AddComponentParameter(172, "FileName", image?.FileName);
            builder.AddComponentParameter(173, "CapturedAt", image?.CapturedAt);
            builder.AddComponentParameter(174, "Filter", image?.Filter);
            builder.AddComponentParameter(175, "ExposureTime", image?.ExposureTime);
            builder.AddComponentParameter(176, "HFR", image?.HFR);
            builder.AddComponentParameter(177, "DetectedStars", image?.DetectedStars);
            // Eccentricity prefers the selected captured image. If there is none, or its value is
            // null, the value comes from ImageHistoryItemCompat.GetOptionalEccentricity for the
            // history item.
            builder.AddComponentParameter(178, "Eccentricity",
                _selectedCapturedImage?.Eccentricity ?? ImageHistoryItemCompat.GetOptionalEccentricity(image));
            builder.AddComponentParameter(179, "GradeScore", image?.GradeScore);
            builder.AddComponentParameter(180, "GradeBand", image?.GradeBand);
            builder.AddComponentParameter(181, "Gain", image?.Gain);
            builder.AddComponentParameter(182, "Offset", image?.Offset);
            builder.AddComponentParameter(183, "CameraTemp", image?.CameraTemp);
            builder.AddComponentParameter(184, "Binning", image?.Binning);
            builder.AddComponentParameter(185, "Mean", image?.Mean);
            builder.AddComponentParameter(186, "Median", image?.Median);
            builder.AddComponentParameter(187, "StdDev", image?.StdDev);
            builder.AddComponentParameter(188, "Min", image?.Min);
            builder.AddComponentParameter(189, "Max", image?.Max);
            builder.AddComponentParameter(190, "TargetName", image?.TargetName);
            builder.AddComponentParameter(191, "PanelNumber", image?.PanelNumber);
            builder.AddComponentParameter(192, "RightAscension", image?.RightAscension);
            builder.AddComponentParameter(193, "Declination", image?.Declination);
            builder.AddComponentParameter(194, "Altitude", image?.Altitude);
            builder.AddComponentParameter(195, "Azimuth", image?.Azimuth);
            builder.AddComponentParameter(196, "CameraName", image?.CameraName);
            builder.AddComponentParameter(197, "TelescopeName", image?.TelescopeName);
            builder.AddComponentParameter(198, "FocalLength", image?.FocalLength);
            builder.AddComponentParameter(199, "PixelScale", image?.PixelScale);
            builder.AddComponentParameter(200, "FocuserPosition", image?.FocuserPosition);
            builder.AddComponentParameter(201, "ImageWidth", image?.ImageWidth);
            builder.AddComponentParameter(202, "ImageHeight", image?.ImageHeight);
            builder.AddComponentParameter(203, "BitDepth", image?.BitDepth);
            builder.AddComponentParameter(204, "WeatherTemperature", image?.WeatherTemperature);
            builder.AddComponentParameter(205, "WeatherHumidity", image?.WeatherHumidity);
            builder.AddComponentParameter(206, "WeatherDewPoint", image?.WeatherDewPoint);
            builder.AddComponentParameter(207, "WeatherPressure", image?.WeatherPressure);
            builder.AddComponentParameter(208, "WeatherCloudCover", image?.WeatherCloudCover);
            builder.AddComponentParameter(209, "WeatherWindSpeed", image?.WeatherWindSpeed);
            builder.AddComponentParameter(210, "WeatherSkyQuality", image?.WeatherSkyQuality);
            builder.AddComponentParameter(211, "GuidingRmsRA", image?.GuidingRmsRA);
            builder.AddComponentParameter(212, "GuidingRmsDec", image?.GuidingRmsDec);
            builder.AddComponentParameter(213, "GuidingRmsTotal", image?.GuidingRmsTotal);
            // The capture time is given with the targets-tab observatory's timezone, which is null
            // when no observatory is selected.
            builder.AddComponentParameter(214, "ObservatoryTimezone", _selectedObservatory?.Timezone);
            // The stretch toggle is hidden and the info panel is shown for every image opened from
            // this page.
            builder.AddComponentParameter(215, "ShowStretchToggle", false);
            builder.AddComponentParameter(216, "ShowInfoPanel", true);
            builder.AddComponentParameter(217, "IsVisible", _showImageViewer);
            // Closing the viewer writes false back to _showImageViewer, so it stays closed on the
            // next render.
            builder.AddComponentParameter(218, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showImageViewer = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes the last two dialogs, which are used only through the references captured into
        /// _editImagingGoalsDialog and _astroBinDialog. Their sequence numbers 219–226 continue
        /// after the image viewer's 170–218.
        /// </summary>
        private void RenderGoalAndAstroBinDialogs(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(219, "\r\n\r\n");
            builder.OpenComponent<EditImagingGoalsDialog>(220);
            // When goals are saved, HandleImagingGoalsUpdated receives the updated target.
            builder.AddComponentParameter(221, "OnGoalsUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleImagingGoalsUpdated));
            builder.AddComponentReferenceCapture(222, value => _editImagingGoalsDialog = (EditImagingGoalsDialog)value);
            builder.CloseComponent();

            builder.AddMarkupContent(223, "\r\n\r\n");
            builder.OpenComponent<AssignAstroBinImageDialog>(224);
            // The AstroBin dialog reports the chosen value as a string to
            // HandleAstroBinImageAssigned.
            builder.AddComponentParameter(225, "OnAssign", EventCallback.Factory.Create<string>(this, HandleAstroBinImageAssigned));
            builder.AddComponentReferenceCapture(226, value => _astroBinDialog = (AssignAstroBinImageDialog)value);
            builder.CloseComponent();
        }
    }
}

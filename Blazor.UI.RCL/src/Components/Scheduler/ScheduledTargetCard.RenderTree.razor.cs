/*
 * Builds the markup of one scheduled target card through RenderTreeBuilder, choosing a compact or
 * a normal layout from CompactMode while filling both from the same Target object and the same
 * handler methods. Each inline editor passes its saved value to a matching Handle…Save or
 * Handle…Changed method. Capture viewing, full-year loading and date selection are raised to the
 * owner through EventCallback parameters, and navigation goes through NavigateToSkyAtlas and
 * NavigateToDsoDetails. Expansion flags, _selectedPanel and _showMosaicPanelsDialog are component
 * state read on every render, so what is visible depends only on their values when the tree is
 * rebuilt. Progress is shown as summed enabled imaging goals for ordinary targets, as
 * MosaicTargetCalculator totals and a clickable panel grid for mosaics with panels, and as capture
 * statistics taken from CapturedImagesSummary or, failing that, ImageHistory.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Client;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Helpers;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetCard : ApplicationComponentBase
{
    /// <summary>
    /// Renders the whole card on every render pass: a style element, the card root, and for mosaic
    /// targets a dialog after it. Blazor's diff matches frames between renders by the sequence
    /// number passed to each builder call, so each number stays tied to its call site. A new call
    /// needs a number not already used in this method, and a call moved into another branch should
    /// take its number with it.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The style element is the first frame, so every card instance emits its own copy of these
        // rules into the page. They are ordinary global CSS rather than scoped styles, so any
        // element elsewhere that carries these class names is styled by them too.
        builder.OpenElement(0, "style");
        // The chip base is a rounded inline-flex pill. The --plain variant removes the border,
        // background and horizontal padding so that a wrapped editor sits flush, and the --accent,
        // --info and --success variants tint it. The --muted variant only lightens the background.
        // sched-target-actions is the wrapping flex row that holds the action buttons, and
        // sched-target-select-checkbox sizes the multi-select checkbox in both layouts.
        builder.AddContent(1, "\r\n    .sched-target-chip {\r\n        display: inline-flex;\r\n        min-height: 1.8rem;\r\n        align-items: center;\r\n        border-radius: 999px;\r\n        border: 1px solid rgba(148, 163, 184, 0.16);\r\n        background: rgba(15, 23, 42, 0.14);\r\n        padding: 0.1rem 0.45rem;\r\n        line-height: 1;\r\n    }\r\n\r\n    .sched-target-chip--plain {\r\n        border-color: transparent;\r\n        background: transparent;\r\n        padding-inline: 0;\r\n    }\r\n\r\n    .sched-target-chip--accent {\r\n        background: rgba(59, 130, 246, 0.18);\r\n        border-color: rgba(96, 165, 250, 0.18);\r\n    }\r\n\r\n    .sched-target-chip--info {\r\n        background: rgba(14, 165, 233, 0.18);\r\n        border-color: rgba(56, 189, 248, 0.22);\r\n    }\r\n\r\n    .sched-target-chip--success {\r\n        background: rgba(16, 185, 129, 0.18);\r\n        border-color: rgba(52, 211, 153, 0.24);\r\n    }\r\n\r\n    .sched-target-chip--muted {\r\n        background: rgba(255, 255, 255, 0.08);\r\n    }\r\n\r\n    .sched-target-actions {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        align-items: center;\r\n        gap: 0.45rem;\r\n    }\r\n\r\n    .sched-target-select-checkbox {\r\n        width: 1.1rem;\r\n        height: 1.1rem;\r\n    }\r\n");
        builder.CloseElement();
        builder.AddMarkupContent(2, "\r\n");
        // This is the card root. All card content, including the observatory-dependent chart and
        // imaging section, lives inside this div. Only the mosaic dialog is rendered after it
        // closes.
        builder.OpenElement(3, "div");
        // The two class strings differ only in the dark-mode background: compact cards use an
        // opaque dark:bg-gray-800, and normal cards use dark:bg-gray-800/95. overflow-hidden clips
        // the absolutely positioned background image to the rounded corners.
        builder.AddAttribute(4, "class", (CompactMode ? "rounded-2xl border border-gray-200/80 bg-white/95 shadow-sm dark:border-gray-700 dark:bg-gray-800 overflow-hidden" : "rounded-2xl border border-gray-200/80 bg-white/95 shadow-sm dark:border-gray-700 dark:bg-gray-800/95 overflow-hidden"));
        builder.OpenElement(5, "div");
        // relative makes this div the containing block for the absolute background image layer
        // below. Compact mode swaps p-3 for the slightly tighter px-2.5 py-2.5.
        builder.AddAttribute(6, "class", ("relative " + (CompactMode ? "px-2.5 py-2.5" : "p-3")));
        builder.AddMarkupContent(7, "\r\n            ");
        // The background image needs both conditions: the card-level HideImages switch must be off
        // and the target's own ShowImage flag must be on. Either one alone suppresses the image.
        if (!HideImages && Target.ShowImage)
        {
            // The absolute wrapper is emitted only when at least one of the three image sources is
            // non-empty, so a target without any image never gets an empty overlay layer.
            if (!string.IsNullOrEmpty(Target.AstroBinCachedImageDataBase64) || !string.IsNullOrEmpty(Target.AstroBinImageUrl) || !string.IsNullOrEmpty(Target.HipsImageDataBase64))
            {
                builder.AddMarkupContent(8, "\r\n            ");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "absolute inset-0 z-0 overflow-hidden");
                builder.AddMarkupContent(11, "\r\n                ");
                // Sources are tried in a fixed order: cached AstroBin data first, then the
                // AstroBin URL, then HiPS data. Only the first non-empty source is rendered. For
                // example, with empty cached data, a URL set and HiPS data set, the img src is the
                // URL and the HiPS data is ignored.
                if (!string.IsNullOrEmpty(Target.AstroBinCachedImageDataBase64))
                {
                    builder.AddMarkupContent(12, "\r\n                    ");
                    builder.OpenElement(13, "img");
                    // The cached data goes through GetAstroBinImageSrc before it becomes the src.
                    // The URL branch below puts Target.AstroBinImageUrl into src as it stands.
                    builder.AddAttribute(14, "src", GetAstroBinImageSrc());
                    builder.AddAttribute(15, "alt", Target.Name);
                    builder.AddAttribute(16, "class", "w-full h-full object-cover");
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\r\n                ");
                }
                else if (!string.IsNullOrEmpty(Target.AstroBinImageUrl))
                {
                    builder.AddMarkupContent(18, "\r\n                    ");
                    builder.OpenElement(19, "img");
                    builder.AddAttribute(20, "src", Target.AstroBinImageUrl);
                    builder.AddAttribute(21, "alt", Target.Name);
                    builder.AddAttribute(22, "class", "w-full h-full object-cover");
                    builder.CloseElement();
                    builder.AddMarkupContent(23, "\r\n                ");
                }
                else if (!string.IsNullOrEmpty(Target.HipsImageDataBase64))
                {
                    builder.AddMarkupContent(24, "\r\n                    ");
                    builder.OpenElement(25, "img");
                    // HiPS data likewise goes through GetHipsImageDataUrl rather than being
                    // written into src directly. The alt text in all three branches is the target
                    // name.
                    builder.AddAttribute(26, "src", GetHipsImageDataUrl());
                    builder.AddAttribute(27, "alt", Target.Name);
                    builder.AddAttribute(28, "class", "w-full h-full object-cover");
                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\r\n                ");
                }

                builder.AddMarkupContent(30, "\r\n            ");
                builder.CloseElement();
                builder.AddMarkupContent(31, "\r\n\r\n            ");
            }
        }

        builder.AddMarkupContent(32, "\r\n            ");
        // relative z-10 lifts all card content above the z-0 image layer. Without it, the
        // positioned image would paint over the non-positioned text and buttons.
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "relative z-10");
        builder.AddMarkupContent(35, "\r\n                ");
        // The compact layout is built as a header with an optional checkbox, the name, the badge
        // and a row of editable chips. An action row with section toggles follows, then an
        // optional details panel. The else branch further down builds the normal layout from the
        // same data and handlers.
        if (CompactMode)
        {
            builder.AddMarkupContent(36, "\r\n                    ");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mb-2");
            builder.AddMarkupContent(39, "\r\n                        ");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "flex items-start gap-2");
            builder.AddMarkupContent(42, "\r\n                            ");
            // The checkbox exists only in multi-select mode. checked mirrors isSelectedLocal one
            // way, and a change reaches the component only through OnCheckboxChangedNative.
            // Whatever that handler leaves in isSelectedLocal is what the next render shows.
            if (IsMultiSelectMode)
            {
                builder.OpenElement(43, "input");
                builder.AddAttribute(44, "type", "checkbox");
                builder.AddAttribute(45, "checked", isSelectedLocal);
                builder.AddAttribute(46, "class", "am-checkbox sched-target-select-checkbox mt-1 shrink-0");
                builder.AddAttribute(47, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnCheckboxChangedNative));
                // Stops the click from bubbling past the checkbox, so toggling the selection does
                // not also fire a click handler on any enclosing element.
                builder.AddEventStopPropagationAttribute(48, "onclick", true);
                builder.CloseElement();
            }

            builder.AddMarkupContent(49, "\n\r\n                            ");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "min-w-0 flex-1");
            builder.AddMarkupContent(52, "\r\n                                ");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "flex flex-wrap items-center gap-2");
            builder.AddMarkupContent(55, "\n                                    ");
            // The name editor is 320px wide here, against 300px in the normal header.
            builder.OpenComponent<InlineEditableText>(56);
            builder.AddComponentParameter(57, "Value", Target.Name);
            builder.AddComponentParameter(58, "Placeholder", "Name");
            builder.AddComponentParameter(59, "Width", "320px");
            builder.AddComponentParameter(60, "TextClass", "text-base font-semibold leading-tight text-white");
            // CreateInferredEventCallback uses its last argument only to infer the callback's
            // value type, here string from Target.Name. HandleNameSave receives the edited text,
            // not the current name.
            builder.AddComponentParameter(61, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleNameSave, Target.Name));
            builder.CloseComponent();
            builder.AddMarkupContent(62, "\r\n                                    ");
            // The badge appears only when ShowCollaborationBadge is true. Its visible text comes
            // from CollaborationBadgeText and its tooltip from CollaborationBadgeTitle, at 10px
            // here and 11px in the normal layout.
            if (ShowCollaborationBadge)
            {
                builder.AddMarkupContent(63, "\r\n                                        ");
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "inline-flex items-center rounded-full bg-cyan-500/20 px-2 py-0.5 text-[10px] font-semibold uppercase tracking-wide text-cyan-100");
                builder.AddAttribute(66, "title", CollaborationBadgeTitle);
                builder.AddContent(67, CollaborationBadgeText);
                builder.CloseElement();
                builder.AddMarkupContent(68, "\n                                    ");
            }

            builder.AddMarkupContent(69, "\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n\r\n                                ");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "mt-2 flex flex-wrap items-center gap-1.5 text-[10px] text-gray-100");
            builder.AddMarkupContent(73, "\n                                    ");
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "sched-target-chip text-white");
            // The chip is coloured inline from GetPriorityColor, and its border is set to
            // transparent to override the sched-target-chip border, so the colour alone marks the
            // priority. The colour is recomputed on each render, so it follows a saved priority as
            // soon as Target.Priority changes.
            builder.AddAttribute(76, "style", ("background-color: " + GetPriorityColor(Target.Priority) + "; border-color: transparent;"));
            builder.AddMarkupContent(77, "\n                                        ");
            // Compact is passed as true only in this layout. Both layouts save through
            // HandlePrioritySave with the same 5.5rem editor width and spin button.
            builder.OpenComponent<InlineEditablePriority>(78);
            builder.AddComponentParameter(79, "Priority", Target.Priority);
            builder.AddComponentParameter(80, "Compact", true);
            builder.AddComponentParameter(81, "EditorWidthClass", "!w-[5.5rem]");
            builder.AddComponentParameter(82, "ShowSpinButton", true);
            builder.AddComponentParameter(83, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandlePrioritySave, Target.Priority));
            builder.CloseComponent();
            builder.AddMarkupContent(84, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(85, "\n                                    ");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "sched-target-chip sched-target-chip--plain");
            builder.AddMarkupContent(88, "\n                                        ");
            // The editor is given GetCompactStatusBadgeClass as a function, so it can look up a
            // badge class for any status value itself. default(ScheduledTargetStatus) only fixes
            // the callback's type. The plain chip variant lets the badge's own styling show
            // without a second pill around it.
            builder.OpenComponent<InlineEditableEnum<ScheduledTargetStatus>>(89);
            builder.AddComponentParameter(90, "Value", Target.Status);
            builder.AddComponentParameter(91, "Width", "128px");
            builder.AddComponentParameter(92, "GetBadgeClassFunc", (Func<ScheduledTargetStatus, string>)GetCompactStatusBadgeClass);
            builder.AddComponentParameter(93, "ContainerClass", "inline-flex min-h-[1.75rem] items-center gap-1 cursor-pointer rounded-full px-0.5 py-0 leading-none transition-colors hover:bg-transparent dark:hover:bg-transparent");
            builder.AddComponentParameter(94, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleStatusChanged, default(ScheduledTargetStatus)));
            builder.CloseComponent();
            builder.AddMarkupContent(95, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(96, "\n                                    ");
            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "sched-target-chip sched-target-chip--accent");
            builder.AddMarkupContent(99, "\n                                        ");
            // GetObjectTypeOptions is called on every render, so the option list is rebuilt each
            // time. The chosen string goes to HandleObjectTypeSave, and default(string) serves
            // only to type the callback.
            builder.OpenComponent<InlineEditableDropdown>(100);
            builder.AddComponentParameter(101, "Value", Target.ObjectType);
            builder.AddComponentParameter(102, "AvailableOptions", GetObjectTypeOptions());
            builder.AddComponentParameter(103, "Placeholder", "N/A");
            builder.AddComponentParameter(104, "Width", "180px");
            builder.AddComponentParameter(105, "TextClass", "font-medium text-blue-100");
            builder.AddComponentParameter(106, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleObjectTypeSave, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(107, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n                                    ");
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "class", "sched-target-chip sched-target-chip--muted");
            builder.AddMarkupContent(111, "\n                                        ");
            // Compact mode splits the coordinates into two chips. Both editors receive RA and Dec,
            // and Mode picks which one is displayed. Both save through HandleCoordinatesSave with
            // a pair of doubles, so either chip reports both values together. RaFormat F2 shows
            // 5.5881 as 5.59.
            builder.OpenComponent<InlineEditableCoordinates>(112);
            builder.AddComponentParameter(113, "RA", Target.RightAscension);
            builder.AddComponentParameter(114, "Dec", Target.Declination);
            builder.AddComponentParameter(115, "Mode", "ra");
            builder.AddComponentParameter(116, "Prefix", "RA ");
            builder.AddComponentParameter(117, "RaFormat", "F2");
            builder.AddComponentParameter(118, "TextClass", "font-medium text-gray-100");
            builder.AddComponentParameter(119, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleCoordinatesSave, default((double, double))));
            builder.CloseComponent();
            builder.AddMarkupContent(120, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(121, "\n                                    ");
            builder.OpenElement(122, "span");
            builder.AddAttribute(123, "class", "sched-target-chip sched-target-chip--muted");
            builder.AddMarkupContent(124, "\n                                        ");
            builder.OpenComponent<InlineEditableCoordinates>(125);
            builder.AddComponentParameter(126, "RA", Target.RightAscension);
            builder.AddComponentParameter(127, "Dec", Target.Declination);
            builder.AddComponentParameter(128, "Mode", "dec");
            builder.AddComponentParameter(129, "Prefix", "Dec ");
            // The Dec chip formats with F1, so 22.0145 shows as 22.0. The edited pair goes to the
            // same handler as the RA chip.
            builder.AddComponentParameter(130, "DecFormat", "F1");
            builder.AddComponentParameter(131, "TextClass", "font-medium text-gray-100");
            builder.AddComponentParameter(132, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleCoordinatesSave, default((double, double))));
            builder.CloseComponent();
            builder.AddMarkupContent(133, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n                                    ");
            builder.OpenElement(135, "span");
            builder.AddAttribute(136, "class", "sched-target-chip sched-target-chip--muted");
            builder.AddMarkupContent(137, "\n                                        ");
            builder.OpenComponent<InlineEditableNumber>(138);
            // A null PA is displayed and edited as 0, and this editor saves through a double
            // callback, so it never hands back a null. The range is 0 to 360 in 0.01 steps, but
            // Format F0 rounds the display: 123.46 shows as 123 here and as 123.46 in the normal
            // layout.
            builder.AddComponentParameter(139, "Value", Target.PA ?? 0.0);
            builder.AddComponentParameter(140, "Min", 0.0);
            builder.AddComponentParameter(141, "Max", 360.0);
            builder.AddComponentParameter(142, "Step", 0.01);
            builder.AddComponentParameter(143, "Format", "F0");
            builder.AddComponentParameter(144, "Prefix", "PA ");
            builder.AddComponentParameter(145, "Suffix", "°");
            builder.AddComponentParameter(146, "EditorWidthClass", "!w-[6.5rem]");
            builder.AddComponentParameter(147, "ShowSpinButton", true);
            builder.AddComponentParameter(148, "TextClass", "font-medium text-gray-100");
            // The lambda adapts the double from the editor to HandlePASave, which returns a Task.
            // The normal layout wires it the same way.
            builder.AddComponentParameter(149, "OnSave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, ((Func<double, Task>)(value => HandlePASave(value)))));
            builder.CloseComponent();
            builder.AddMarkupContent(150, "\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(151, "\n                                    ");
            builder.OpenElement(152, "span");
            // GetCompactOverallProgressChipClass picks the chip styling.
            // CalculateOverallPercentage is formatted with F0, so 66.7 is shown as "Progress 67%".
            builder.AddAttribute(153, "class", ("sched-target-chip " + GetCompactOverallProgressChipClass() + " px-2.5 text-[10px] font-semibold"));
            builder.AddMarkupContent(154, "\n                                        Progress ");
            builder.AddContent(155, CalculateOverallPercentage().ToString("F0"));
            builder.AddMarkupContent(156, "%\r\n                                    ");
            builder.CloseElement();
            builder.AddMarkupContent(157, "\n                                    ");
            builder.OpenElement(158, "span");
            builder.AddAttribute(159, "class", "sched-target-chip sched-target-chip--muted px-2.5 text-[10px] font-medium text-gray-100");
            // The mosaic tag text from GetCompactMosaicTagDisplay is shown for every target,
            // whether or not it is a mosaic.
            builder.AddContent(160, GetCompactMosaicTagDisplay());
            builder.CloseElement();
            builder.AddMarkupContent(161, "\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(162, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(163, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(164, "\n\r\n                    ");
            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "mt-3 space-y-2");
            builder.AddMarkupContent(167, "\r\n                        ");
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "flex flex-wrap items-center justify-between gap-2");
            builder.AddMarkupContent(170, "\n                            ");
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "sched-target-actions");
            builder.AddMarkupContent(173, "\n                                ");
            // For the Edit menu, the string of the chosen item goes to
            // HandleSessionsGoalsMenuSelected, and GetSessionsGoalsMenuItems rebuilds the items on
            // each render. The settings menu after it follows the same pattern with
            // GetQuickEditMenuItems and HandleQuickEditSelected.
            builder.OpenComponent<AmDropdownMenu>(174);
            builder.AddComponentParameter(175, "IconCss", "e-icons e-edit !ml-0");
            builder.AddComponentParameter(176, "ButtonCssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(177, "ShowCaret", false);
            builder.AddComponentParameter(178, "Title", "Edit");
            builder.AddComponentParameter(179, "Items", GetSessionsGoalsMenuItems());
            builder.AddComponentParameter(180, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleSessionsGoalsMenuSelected, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(181, "\r\n                                ");
            builder.OpenComponent<AmDropdownMenu>(182);
            builder.AddComponentParameter(183, "IconCss", "e-icons e-settings !ml-0");
            builder.AddComponentParameter(184, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
            builder.AddComponentParameter(185, "ShowCaret", false);
            builder.AddComponentParameter(186, "Items", GetQuickEditMenuItems());
            builder.AddComponentParameter(187, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleQuickEditSelected, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(188, "\r\n                                ");
            builder.OpenComponent<SfButton>(189);
            builder.AddComponentParameter(190, "IconCss", "e-icons e-location");
            builder.AddComponentParameter(191, "CssClass", "am-action-btn am-action-btn--icon");
            // Sky atlas navigation is awaited as a Func<Task>, while the details button below
            // wraps NavigateToDsoDetails as a synchronous Action. EventCallback accepts both and
            // re-renders the card once either finishes. The tooltip comes from
            // SkyAtlasButtonTitle.
            builder.AddComponentParameter(192, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => NavigateToSkyAtlas()))));
            builder.AddComponentParameter(193, "Title", SkyAtlasButtonTitle);
            builder.CloseComponent();
            builder.AddMarkupContent(194, "\r\n                                ");
            builder.OpenComponent<SfButton>(195);
            builder.AddComponentParameter(196, "IconCss", "e-icons e-eye");
            builder.AddComponentParameter(197, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(198, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Action)(() => NavigateToDsoDetails()))));
            builder.AddComponentParameter(199, "Title", localizer["Details"]);
            builder.CloseComponent();
            builder.AddMarkupContent(200, "\r\n                                ");
            builder.OpenComponent<SfButton>(201);
            builder.AddComponentParameter(202, "IconCss", "e-icons e-image");
            builder.AddComponentParameter(203, "CssClass", "am-action-btn am-action-btn--icon");
            // This button passes the whole Target to the owner through OnViewCaptures and loads
            // nothing itself. The normal layout's image button and the View Captures link in the
            // captures summary raise the same callback.
            builder.AddComponentParameter(204, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => OnViewCaptures.InvokeAsync(Target)))));
            builder.AddComponentParameter(205, "Title", localizer["ViewCaptures"]);
            builder.CloseComponent();
            builder.AddMarkupContent(206, "\r\n                                ");
            builder.OpenComponent<SfButton>(207);
            builder.AddComponentParameter(208, "IconCss", "e-icons e-trash");
            builder.AddComponentParameter(209, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
            // Deleting is handed entirely to HandleDeleteClick. Nothing on the card changes before
            // that method runs.
            builder.AddComponentParameter(210, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleDeleteClick));
            builder.AddComponentParameter(211, "Title", localizer["Delete"]);
            builder.CloseComponent();
            builder.AddMarkupContent(212, "\r\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(213, "\r\n\r\n                            ");
            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "flex flex-wrap items-center justify-end gap-1.5 shrink-0");
            builder.AddMarkupContent(216, "\r\n                                ");
            // On mobile platforms (_isMobilePlatform) the chart and imaging toggles are left out,
            // and on other platforms each one still needs its feature flag. The goals and details
            // toggles after this block are always present in compact mode.
            if (!_isMobilePlatform)
            {
                if (ShowCharts)
                {
                    builder.AddMarkupContent(217, "\n                                    ");
                    builder.OpenComponent<SfButton>(218);
                    // GetSectionToggleButtonCss receives the section's current expanded flag, so
                    // each button's styling reflects whether its section is open. The same helper
                    // styles all four toggles, and the tooltip comes from GetChartToggleTitle.
                    builder.AddComponentParameter(219, "CssClass", GetSectionToggleButtonCss(isChartExpanded));
                    builder.AddComponentParameter(220, "IconCss", "e-icons e-chart-2d-line");
                    builder.AddComponentParameter(221, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleChartExpanded()))));
                    builder.AddComponentParameter(222, "Title", GetChartToggleTitle());
                    builder.CloseComponent();
                    builder.AddMarkupContent(223, "\n                                ");
                }

                if (ShowImagingPossibilities)
                {
                    builder.AddMarkupContent(224, "\n                                    ");
                    builder.OpenComponent<SfButton>(225);
                    // Same pattern for imaging: the style follows isImagingExpanded and the
                    // tooltip comes from GetImagingToggleTitle.
                    builder.AddComponentParameter(226, "CssClass", GetSectionToggleButtonCss(isImagingExpanded));
                    builder.AddComponentParameter(227, "IconCss", "e-icons e-month-agenda");
                    builder.AddComponentParameter(228, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleImagingExpanded()))));
                    builder.AddComponentParameter(229, "Title", GetImagingToggleTitle());
                    builder.CloseComponent();
                    builder.AddMarkupContent(230, "\n                                ");
                }
            }

            builder.AddMarkupContent(231, "\n                                ");
            builder.OpenComponent<SfButton>(232);
            builder.AddComponentParameter(233, "CssClass", GetSectionToggleButtonCss(isCompactImagingExpanded));
            builder.AddComponentParameter(234, "IconCss", "e-icons e-list-unordered");
            // This toggle controls the compact goals block further down, which is drawn only while
            // isCompactImagingExpanded is set. The method is wrapped as an Action, so the card
            // re-renders right after it returns.
            builder.AddComponentParameter(235, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(ToggleCompactImagingExpanded)));
            builder.AddComponentParameter(236, "Title", "Toggle goals");
            builder.CloseComponent();
            builder.AddMarkupContent(237, "\n                                ");
            builder.OpenComponent<SfButton>(238);
            builder.AddComponentParameter(239, "CssClass", GetSectionToggleButtonCss(isCompactMetaExpanded));
            builder.AddComponentParameter(240, "IconCss", "e-icons e-menu");
            // This toggle controls the details panel below, which exists only while
            // isCompactMetaExpanded is set.
            builder.AddComponentParameter(241, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(ToggleCompactMetaExpanded)));
            builder.AddComponentParameter(242, "Title", "Toggle more details");
            builder.CloseComponent();
            builder.AddMarkupContent(243, "\r\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(244, "\r\n\r\n                        ");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(245, "\r\n\r\n                        ");
            // The details panel holds repeat count, mosaic panels, template, description,
            // opposition, magnitude and size. While the flag is off none of these components
            // exist, so every editor inside is created fresh each time the panel opens.
            if (isCompactMetaExpanded)
            {
                builder.AddMarkupContent(246, "\n                        ");
                builder.OpenElement(247, "div");
                builder.AddAttribute(248, "class", "mt-3 space-y-3 border-t border-white/10 pt-3 text-sm");
                builder.AddMarkupContent(249, "\r\n                            ");
                builder.OpenElement(250, "div");
                // Mosaic targets get a second column for the Panels cell next to Repeat. Other
                // targets keep a single full-width column.
                builder.AddAttribute(251, "class", ("grid " + (Target.IsMosaic ? "grid-cols-2" : "grid-cols-1") + " gap-2"));
                builder.AddMarkupContent(252, "\r\n                                ");
                builder.OpenElement(253, "div");
                builder.AddAttribute(254, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(255, "\r\n                                    ");
                builder.OpenElement(256, "div");
                builder.AddAttribute(257, "class", "text-[10px] uppercase tracking-wide text-gray-300");
                builder.AddContent(258, localizer["Repeat"]);
                builder.CloseElement();
                builder.AddMarkupContent(259, "\r\n                                    ");
                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "class", "mt-1 font-medium text-white");
                builder.AddMarkupContent(262, "\r\n                                        ");
                // The repeat count is edited as an integer from 1 to 100, with the same limits as
                // the normal layout. RepeatCount multiplies every goal target shown on the card,
                // so a goal of 20 frames with a repeat count of 3 is displayed as 60.
                builder.OpenComponent<InlineEditableInteger>(263);
                builder.AddComponentParameter(264, "Value", Target.RepeatCount);
                builder.AddComponentParameter(265, "Min", 1);
                builder.AddComponentParameter(266, "Max", 100);
                builder.AddComponentParameter(267, "Step", 1);
                builder.AddComponentParameter(268, "ShowSpinButton", true);
                builder.AddComponentParameter(269, "TextClass", "text-sm font-semibold text-white");
                builder.AddComponentParameter(270, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleRepeatCountSave, default(int)));
                builder.CloseComponent();
                builder.AddMarkupContent(271, "\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(272, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(273, "\r\n                                ");
                if (Target.IsMosaic)
                {
                    builder.AddMarkupContent(274, "\n                                ");
                    builder.OpenElement(275, "div");
                    builder.AddAttribute(276, "class", "rounded-xl border border-white/10 px-3 py-2");
                    builder.AddMarkupContent(277, "\r\n                                    ");
                    builder.OpenElement(278, "div");
                    builder.AddAttribute(279, "class", "text-[10px] uppercase tracking-wide text-gray-300");
                    builder.AddContent(280, localizer["Panels"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(281, "\r\n                                        ");
                    builder.OpenElement(282, "div");
                    builder.AddAttribute(283, "class", "mt-1 flex items-center justify-between gap-2");
                    builder.AddMarkupContent(284, "\r\n                                            ");
                    builder.OpenElement(285, "span");
                    builder.AddAttribute(286, "class", "text-sm font-medium text-white");
                    // GetMosaicPanelsCompactDisplay supplies the panel summary text. The grid
                    // button next to it calls OpenMosaicPanelsDialog. The dialog itself is the
                    // MosaicPanelsDialog at the end of this method, and its visibility follows
                    // _showMosaicPanelsDialog.
                    builder.AddContent(287, GetMosaicPanelsCompactDisplay());
                    builder.CloseElement();
                    builder.AddMarkupContent(288, "\n                                            ");
                    builder.OpenComponent<SfButton>(289);
                    builder.AddComponentParameter(290, "CssClass", "am-action-btn am-action-btn--icon");
                    builder.AddComponentParameter(291, "IconCss", "e-icons e-grid-view");
                    builder.AddComponentParameter(292, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => OpenMosaicPanelsDialog())));
                    builder.AddComponentParameter(293, "Title", localizer["ViewPanels"]);
                    builder.CloseComponent();
                    builder.AddMarkupContent(294, "\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(295, "\r\n                                ");
                    builder.CloseElement();
                    builder.AddMarkupContent(296, "\r\n                                ");
                }

                builder.AddMarkupContent(297, "\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(298, "\r\n\r\n                            ");
                builder.OpenElement(299, "div");
                builder.AddAttribute(300, "class", "grid grid-cols-1 gap-2");
                builder.AddMarkupContent(301, "\r\n                                ");
                builder.OpenElement(302, "div");
                builder.AddAttribute(303, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(304, "\r\n                                    ");
                builder.OpenElement(305, "div");
                builder.AddAttribute(306, "class", "mb-1 text-[10px] uppercase tracking-wide text-gray-300");
                builder.AddContent(307, localizer["Template"]);
                builder.CloseElement();
                builder.AddMarkupContent(308, "\r\n                                    ");
                // The selector shows _selectedTemplateId, and a new choice goes to
                // HandleTemplateChanged. The selector does not write the field itself, so whatever
                // the handler stores decides what the next render shows. The callback type is
                // Guid?, so it can carry the absence of a template.
                builder.OpenComponent<SchedulerTargetTemplateSelector>(309);
                builder.AddComponentParameter(310, "Value", _selectedTemplateId);
                builder.AddComponentParameter(311, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleTemplateChanged, default(System.Guid?)));
                // EquipmentId is widened to Guid? to match the selector's parameter. The selector
                // also receives the SchedulerTargetTemplates list.
                builder.AddComponentParameter(312, "EquipmentId", (System.Guid?)Target.EquipmentId);
                builder.AddComponentParameter(313, "Templates", SchedulerTargetTemplates);
                builder.AddComponentParameter(314, "ShowDetailsButton", true);
                builder.AddComponentParameter(315, "ShowClearButton", true);
                builder.CloseComponent();
                builder.AddMarkupContent(316, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(317, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(318, "\r\n\r\n                            ");
                builder.OpenElement(319, "div");
                builder.AddAttribute(320, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(321, "\n                                ");
                builder.OpenElement(322, "div");
                builder.AddAttribute(323, "class", "mb-1 text-xs uppercase tracking-wide text-gray-300");
                builder.AddContent(324, localizer["Description"]);
                builder.CloseElement();
                builder.AddMarkupContent(325, "\r\n                                ");
                // The description uses the same inline text editor as the name. Its current value
                // only types the save callback, and the edited text goes to HandleDescriptionSave.
                builder.OpenComponent<InlineEditableText>(326);
                builder.AddComponentParameter(327, "Value", Target.Description);
                builder.AddComponentParameter(328, "Placeholder", "N/A");
                builder.AddComponentParameter(329, "Width", "320px");
                builder.AddComponentParameter(330, "TextClass", "text-sm text-white");
                builder.AddComponentParameter(331, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleDescriptionSave, Target.Description));
                builder.CloseComponent();
                builder.AddMarkupContent(332, "\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(333, "\r\n\r\n                            ");
                builder.OpenElement(334, "div");
                builder.AddAttribute(335, "class", "grid grid-cols-2 gap-2");
                builder.AddMarkupContent(336, "\r\n                                ");
                builder.OpenElement(337, "div");
                builder.AddAttribute(338, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(339, "\r\n                                    ");
                builder.OpenElement(340, "div");
                builder.AddAttribute(341, "class", "text-[10px] uppercase tracking-wide text-gray-300");
                builder.AddContent(342, localizer["Opposition"]);
                builder.CloseElement();
                builder.AddMarkupContent(343, "\r\n                                    ");
                builder.OpenElement(344, "div");
                builder.AddAttribute(345, "class", "mt-1 font-medium text-white");
                // The opposition date is display-only text from GetOppositionDateDisplay, with no
                // editor.
                builder.AddContent(346, GetOppositionDateDisplay());
                builder.CloseElement();
                builder.AddMarkupContent(347, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(348, "\r\n                                ");
                builder.OpenElement(349, "div");
                builder.AddAttribute(350, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(351, "\r\n                                    ");
                builder.OpenElement(352, "div");
                builder.AddAttribute(353, "class", "text-[10px] uppercase tracking-wide text-gray-300");
                builder.AddContent(354, localizer["Magnitude"]);
                builder.CloseElement();
                builder.AddMarkupContent(355, "\n                                    ");
                builder.OpenElement(356, "div");
                builder.AddAttribute(357, "class", "mt-1 font-medium text-white");
                builder.AddMarkupContent(358, "\n                                        ");
                // Magnitude keeps its nullable type end to end: the editor takes Target.MagnitudeV
                // as a double?, and HandleMagnitudeSave receives a double?. A cleared value can
                // therefore reach the handler, unlike PA, which is coalesced to 0.
                builder.OpenComponent<InlineEditableNullableNumber>(359);
                builder.AddComponentParameter(360, "Value", Target.MagnitudeV);
                builder.AddComponentParameter(361, "Format", "F1");
                builder.AddComponentParameter(362, "ShowSpinButton", true);
                builder.AddComponentParameter(363, "TextClass", "font-medium text-white");
                builder.AddComponentParameter(364, "OnSave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double?>(this, new Func<double?, Task>(HandleMagnitudeSave)));
                builder.CloseComponent();
                builder.AddMarkupContent(365, "\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(366, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(367, "\r\n                                ");
                builder.OpenElement(368, "div");
                builder.AddAttribute(369, "class", "rounded-xl border border-white/10 px-3 py-2");
                builder.AddMarkupContent(370, "\r\n                                    ");
                builder.OpenElement(371, "div");
                builder.AddAttribute(372, "class", "text-[10px] uppercase tracking-wide text-gray-300");
                builder.AddContent(373, localizer["Size"]);
                builder.CloseElement();
                builder.AddMarkupContent(374, "\r\n                                    ");
                builder.OpenElement(375, "div");
                builder.AddAttribute(376, "class", "mt-1 flex flex-wrap items-center gap-2 text-white");
                builder.AddMarkupContent(377, "\n                                        ");
                // Size uses two nullable editors. W shows SizeMaxArcmin and H shows SizeMinArcmin,
                // each with a prime suffix and F1 format, so 12.34 shows as "W 12.3′". Each one
                // saves through its own handler.
                builder.OpenComponent<InlineEditableNullableNumber>(378);
                builder.AddComponentParameter(379, "Value", Target.SizeMaxArcmin);
                builder.AddComponentParameter(380, "Format", "F1");
                builder.AddComponentParameter(381, "Prefix", "W ");
                builder.AddComponentParameter(382, "Suffix", "′");
                builder.AddComponentParameter(383, "ShowSpinButton", true);
                builder.AddComponentParameter(384, "TextClass", "font-medium text-white");
                builder.AddComponentParameter(385, "OnSave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double?>(this, new Func<double?, Task>(HandleSizeMaxSave)));
                builder.CloseComponent();
                builder.AddMarkupContent(386, "\r\n                                            ");
                builder.OpenComponent<InlineEditableNullableNumber>(387);
                builder.AddComponentParameter(388, "Value", Target.SizeMinArcmin);
                builder.AddComponentParameter(389, "Format", "F1");
                builder.AddComponentParameter(390, "Prefix", "H ");
                builder.AddComponentParameter(391, "Suffix", "′");
                builder.AddComponentParameter(392, "ShowSpinButton", true);
                builder.AddComponentParameter(393, "TextClass", "font-medium text-white");
                builder.AddComponentParameter(394, "OnSave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double?>(this, new Func<double?, Task>(HandleSizeMinSave)));
                builder.CloseComponent();
                builder.AddMarkupContent(395, "\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(396, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(397, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(398, "\n                        ");
                builder.CloseElement();
                builder.AddMarkupContent(399, "\n                        ");
            }

            builder.AddMarkupContent(400, "\r\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(401, "\n                ");
        }
        else
        {
            // The normal header holds an optional checkbox, the priority editor and the name with
            // its optional badge, with the action buttons on the right. There are no section
            // toggles here: in this layout they are the text buttons in the observatory section
            // further down.
            builder.AddMarkupContent(402, "\n                    ");
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "flex flex-wrap items-center justify-between mb-4");
            builder.AddMarkupContent(405, "\r\n                        ");
            builder.OpenElement(406, "div");
            builder.AddAttribute(407, "class", "flex items-center gap-3");
            builder.AddMarkupContent(408, "\r\n                            ");
            // The checkbox is wired as in compact mode: a one-way checked value, a change handler
            // and stopped click propagation.
            if (IsMultiSelectMode)
            {
                builder.AddMarkupContent(409, "\n                                ");
                builder.OpenElement(410, "input");
                builder.AddAttribute(411, "type", "checkbox");
                builder.AddAttribute(412, "checked", isSelectedLocal);
                builder.AddAttribute(413, "class", "am-checkbox sched-target-select-checkbox shrink-0");
                builder.AddAttribute(414, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnCheckboxChangedNative));
                builder.AddEventStopPropagationAttribute(415, "onclick", true);
                builder.CloseElement();
                builder.AddMarkupContent(416, "\n                            ");
            }

            builder.AddMarkupContent(417, "\n                            ");
            // Priority comes before the name here as a standalone editor, without the coloured
            // chip and without Compact. It saves through the same HandlePrioritySave.
            builder.OpenComponent<InlineEditablePriority>(418);
            builder.AddComponentParameter(419, "Priority", Target.Priority);
            builder.AddComponentParameter(420, "EditorWidthClass", "!w-[5.5rem]");
            builder.AddComponentParameter(421, "ShowSpinButton", true);
            builder.AddComponentParameter(422, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandlePrioritySave, Target.Priority));
            builder.CloseComponent();
            builder.AddMarkupContent(423, "\n\r\n                            ");
            builder.OpenElement(424, "div");
            builder.AddAttribute(425, "class", "min-w-0");
            builder.AddMarkupContent(426, "\n                                ");
            builder.OpenElement(427, "div");
            builder.AddAttribute(428, "class", "flex flex-wrap items-center gap-2");
            builder.AddMarkupContent(429, "\n                                    ");
            // This name editor is slightly narrower, at 300px, with larger text than the compact
            // one. It saves through the same HandleNameSave.
            builder.OpenComponent<InlineEditableText>(430);
            builder.AddComponentParameter(431, "Value", Target.Name);
            builder.AddComponentParameter(432, "Placeholder", "Name");
            builder.AddComponentParameter(433, "Width", "300px");
            builder.AddComponentParameter(434, "TextClass", "text-lg font-semibold text-white");
            builder.AddComponentParameter(435, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleNameSave, Target.Name));
            builder.CloseComponent();
            builder.AddMarkupContent(436, "\n                                    ");
            if (ShowCollaborationBadge)
            {
                builder.AddMarkupContent(437, "\n                                        ");
                builder.OpenElement(438, "span");
                builder.AddAttribute(439, "class", "inline-flex items-center rounded-full bg-cyan-500/20 px-2 py-0.5 text-[11px] font-semibold uppercase tracking-wide text-cyan-100");
                builder.AddAttribute(440, "title", CollaborationBadgeTitle);
                builder.AddContent(441, CollaborationBadgeText);
                builder.CloseElement();
                builder.AddMarkupContent(442, "\n                                    ");
            }

            builder.AddMarkupContent(443, "\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(444, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(445, "\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(446, "\r\n                    ");
            builder.OpenElement(447, "div");
            builder.AddAttribute(448, "class", "sched-target-actions");
            builder.AddMarkupContent(449, "\r\n                        ");
            // The action buttons are the same as in compact mode: the edit and settings menus, sky
            // atlas, details, captures and delete, wired to the same methods and callbacks.
            builder.OpenComponent<AmDropdownMenu>(450);
            builder.AddComponentParameter(451, "IconCss", "e-icons e-edit !ml-0");
            builder.AddComponentParameter(452, "ButtonCssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(453, "ShowCaret", false);
            builder.AddComponentParameter(454, "Title", "Edit");
            builder.AddComponentParameter(455, "Items", GetSessionsGoalsMenuItems());
            builder.AddComponentParameter(456, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleSessionsGoalsMenuSelected, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(457, "\n\n                        \r\n                        ");
            builder.OpenComponent<AmDropdownMenu>(458);
            builder.AddComponentParameter(459, "IconCss", "e-icons e-settings !ml-0");
            builder.AddComponentParameter(460, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
            builder.AddComponentParameter(461, "ShowCaret", false);
            builder.AddComponentParameter(462, "Items", GetQuickEditMenuItems());
            builder.AddComponentParameter(463, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleQuickEditSelected, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(464, "\n\r\n                        ");
            builder.OpenComponent<SfButton>(465);
            builder.AddComponentParameter(466, "IconCss", "e-icons e-location");
            builder.AddComponentParameter(467, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(468, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => NavigateToSkyAtlas()))));
            builder.AddComponentParameter(469, "Title", SkyAtlasButtonTitle);
            builder.CloseComponent();
            builder.AddMarkupContent(470, "\n\r\n                        ");
            builder.OpenComponent<SfButton>(471);
            builder.AddComponentParameter(472, "IconCss", "e-icons e-eye");
            builder.AddComponentParameter(473, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(474, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Action)(() => NavigateToDsoDetails()))));
            builder.AddComponentParameter(475, "Title", "View Details");
            builder.CloseComponent();
            builder.AddMarkupContent(476, "\n\r\n                        ");
            builder.OpenComponent<SfButton>(477);
            builder.AddComponentParameter(478, "IconCss", "e-icons e-image");
            builder.AddComponentParameter(479, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(480, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => OnViewCaptures.InvokeAsync(Target)))));
            builder.AddComponentParameter(481, "Title", localizer["ViewCaptures"]);
            builder.CloseComponent();
            builder.AddMarkupContent(482, "\n\r\n                        ");
            builder.OpenComponent<SfButton>(483);
            builder.AddComponentParameter(484, "IconCss", "e-icons e-trash");
            builder.AddComponentParameter(485, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
            builder.AddComponentParameter(486, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleDeleteClick));
            builder.AddComponentParameter(487, "Title", "Delete");
            builder.CloseComponent();
            builder.AddMarkupContent(488, "\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(489, "\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(490, "\r\n\r\n                    ");
            // The property row holds type and status, RA/Dec, PA and mosaic state. Each label is
            // read from the localizer with a colon appended.
            builder.OpenElement(491, "div");
            builder.AddAttribute(492, "class", "flex flex-wrap items-center gap-4 mb-3 text-sm");
            builder.AddMarkupContent(493, "\r\n                        ");
            builder.OpenElement(494, "div");
            builder.AddAttribute(495, "class", "flex items-center justify-between gap-3 relative overflow-visible");
            builder.AddMarkupContent(496, "\r\n                            ");
            builder.OpenElement(497, "div");
            builder.AddAttribute(498, "class", "flex min-w-0 items-center gap-2");
            builder.AddMarkupContent(499, "\n                                ");
            builder.OpenElement(500, "span");
            builder.AddAttribute(501, "class", "text-gray-200 shrink-0");
            builder.AddContent(502, localizer["Type"]);
            builder.AddContent(503, ":");
            builder.CloseElement();
            builder.AddMarkupContent(504, "\n                                ");
            builder.OpenElement(505, "div");
            builder.AddAttribute(506, "class", "min-w-0 font-medium text-white");
            builder.AddMarkupContent(507, "\n                                    ");
            // This type dropdown is 150px wide, and its options again come from
            // GetObjectTypeOptions on each render.
            builder.OpenComponent<InlineEditableDropdown>(508);
            builder.AddComponentParameter(509, "Value", Target.ObjectType);
            builder.AddComponentParameter(510, "AvailableOptions", GetObjectTypeOptions());
            builder.AddComponentParameter(511, "Placeholder", "N/A");
            builder.AddComponentParameter(512, "Width", "150px");
            builder.AddComponentParameter(513, "TextClass", "font-medium text-white");
            builder.AddComponentParameter(514, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleObjectTypeSave, default(string)));
            builder.CloseComponent();
            builder.AddMarkupContent(515, "\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(516, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(517, "\r\n                            ");
            builder.OpenElement(518, "div");
            builder.AddAttribute(519, "class", "shrink-0");
            builder.AddMarkupContent(520, "\n                                ");
            // The normal status badge uses GetStatusBadgeClass at 150px, instead of the compact
            // class function.
            builder.OpenComponent<InlineEditableEnum<ScheduledTargetStatus>>(521);
            builder.AddComponentParameter(522, "Value", Target.Status);
            builder.AddComponentParameter(523, "Width", "150px");
            builder.AddComponentParameter(524, "GetBadgeClassFunc", (Func<ScheduledTargetStatus, string>)GetStatusBadgeClass);
            builder.AddComponentParameter(525, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleStatusChanged, default(ScheduledTargetStatus)));
            builder.CloseComponent();
            builder.AddMarkupContent(526, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(527, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(528, "\r\n                        ");
            builder.OpenElement(529, "div");
            builder.AddAttribute(530, "class", "flex items-center gap-2 relative overflow-visible");
            builder.AddMarkupContent(531, "\n                            ");
            builder.OpenElement(532, "span");
            builder.AddAttribute(533, "class", "text-gray-200");
            builder.AddContent(534, localizer["RADec"]);
            builder.AddContent(535, ":");
            builder.CloseElement();
            builder.AddMarkupContent(536, "\r\n                            ");
            // A single editor with no Mode set receives both coordinates, and its pair is saved
            // through HandleCoordinatesSave, as in compact mode.
            builder.OpenComponent<InlineEditableCoordinates>(537);
            builder.AddComponentParameter(538, "RA", Target.RightAscension);
            builder.AddComponentParameter(539, "Dec", Target.Declination);
            builder.AddComponentParameter(540, "TextClass", "font-medium text-white");
            builder.AddComponentParameter(541, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleCoordinatesSave, default((double, double))));
            builder.CloseComponent();
            builder.AddMarkupContent(542, "\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(543, "\r\n                        ");
            builder.OpenElement(544, "div");
            builder.AddAttribute(545, "class", "flex items-center gap-2 relative overflow-visible");
            builder.AddMarkupContent(546, "\n                            ");
            builder.OpenElement(547, "span");
            builder.AddAttribute(548, "class", "text-gray-200");
            builder.AddContent(549, localizer["PA"]);
            builder.AddContent(550, ":");
            builder.CloseElement();
            builder.AddMarkupContent(551, "\r\n                            ");
            builder.OpenElement(552, "div");
            builder.AddAttribute(553, "class", "font-medium text-white");
            builder.AddMarkupContent(554, "\r\n                                ");
            builder.OpenComponent<InlineEditableNumber>(555);
            // PA is shown with F2 here, so 123.456 appears as 123.46. A null PA is still treated
            // as 0.
            builder.AddComponentParameter(556, "Value", Target.PA ?? 0.0);
            builder.AddComponentParameter(557, "Min", 0.0);
            builder.AddComponentParameter(558, "Max", 360.0);
            builder.AddComponentParameter(559, "Step", 0.01);
            builder.AddComponentParameter(560, "Format", "F2");
            builder.AddComponentParameter(561, "EditorWidthClass", "!w-[6.5rem]");
            builder.AddComponentParameter(562, "ShowSpinButton", true);
            builder.AddComponentParameter(563, "TextClass", "font-medium text-white");
            builder.AddComponentParameter(564, "OnSave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, ((Func<double, Task>)(value => HandlePASave(value)))));
            builder.CloseComponent();
            builder.AddMarkupContent(565, "\r\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(566, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(567, "\n                        ");
            builder.OpenElement(568, "div");
            builder.AddAttribute(569, "class", "flex items-center gap-2");
            builder.AddMarkupContent(570, "\r\n                            ");
            builder.OpenElement(571, "span");
            builder.AddAttribute(572, "class", "text-gray-200");
            builder.AddContent(573, localizer["Mosaic"]);
            builder.AddContent(574, ":");
            builder.CloseElement();
            builder.AddMarkupContent(575, "\n                            ");
            builder.OpenElement(576, "div");
            builder.AddAttribute(577, "class", "font-medium text-white flex items-center gap-2");
            builder.AddMarkupContent(578, "\n                                ");
            builder.OpenElement(579, "span");
            // GetMosaicDisplay provides text for every target. The panels button is added only for
            // mosaics.
            builder.AddContent(580, GetMosaicDisplay());
            builder.CloseElement();
            builder.AddMarkupContent(581, "\n                                ");
            if (Target.IsMosaic)
            {
                builder.AddMarkupContent(582, "\n                                    ");
                builder.OpenComponent<SfButton>(583);
                builder.AddComponentParameter(584, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(585, "IconCss", "e-icons e-grid-view e-icon-center");
                builder.AddComponentParameter(586, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => OpenMosaicPanelsDialog())));
                builder.AddComponentParameter(587, "Title", localizer["ViewPanels"]);
                builder.CloseComponent();
                builder.AddMarkupContent(588, "\n                                ");
            }

            builder.AddMarkupContent(589, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(590, "\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(591, "\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(592, "\n                ");
        }

        builder.AddMarkupContent(593, "\n\r\n                ");
        // isNormalMode is simply the negation of CompactMode, captured once so the goals and
        // captures blocks below can read as normal-versus-compact checks.
        var isNormalMode = !CompactMode;
        builder.AddMarkupContent(594, "\n                ");
        builder.OpenElement(595, "div");
        builder.AddAttribute(596, "class", "mt-3");
        builder.AddMarkupContent(597, "\r\n                    ");
        // The second normal-only row holds the repeat count with a × prefix and the template
        // selector, which is bounded between 200 and 350 pixels wide.
        if (!CompactMode)
        {
            builder.AddMarkupContent(598, "\n                        ");
            builder.OpenElement(599, "div");
            builder.AddAttribute(600, "class", "flex flex-wrap items-center gap-4 mb-3");
            builder.AddMarkupContent(601, "\r\n                            ");
            builder.OpenElement(602, "div");
            builder.AddAttribute(603, "class", "flex items-center gap-2");
            builder.AddMarkupContent(604, "\n                                ");
            builder.OpenElement(605, "span");
            builder.AddAttribute(606, "class", "text-sm font-medium text-gray-700 dark:text-gray-300");
            builder.AddContent(607, localizer["Repeat"]);
            builder.AddContent(608, ":");
            builder.CloseElement();
            builder.AddMarkupContent(609, "\n                                ");
            builder.OpenElement(610, "div");
            builder.AddAttribute(611, "class", "flex items-center");
            builder.AddMarkupContent(612, "<span class=\"text-xs text-gray-600 dark:text-gray-400\">×</span>\n                                    ");
            builder.OpenComponent<InlineEditableInteger>(613);
            builder.AddComponentParameter(614, "Value", Target.RepeatCount);
            builder.AddComponentParameter(615, "Min", 1);
            builder.AddComponentParameter(616, "Max", 100);
            builder.AddComponentParameter(617, "Step", 1);
            builder.AddComponentParameter(618, "TextClass", "text-xs font-semibold text-gray-900 dark:text-white");
            builder.AddComponentParameter(619, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleRepeatCountSave, default(int)));
            builder.CloseComponent();
            builder.AddMarkupContent(620, "\n                                ");
            builder.CloseElement();
            builder.AddMarkupContent(621, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(622, "\r\n                            ");
            builder.OpenElement(623, "div");
            builder.AddAttribute(624, "class", "flex items-center gap-2 flex-1 min-w-[200px] max-w-[350px]");
            builder.AddMarkupContent(625, "\r\n                                ");
            builder.OpenElement(626, "span");
            builder.AddAttribute(627, "class", "text-sm font-medium text-gray-700 dark:text-gray-300 whitespace-nowrap");
            builder.AddContent(628, localizer["Template"]);
            builder.AddContent(629, ":");
            builder.CloseElement();
            builder.AddMarkupContent(630, "\n                                ");
            builder.OpenComponent<SchedulerTargetTemplateSelector>(631);
            builder.AddComponentParameter(632, "Value", _selectedTemplateId);
            builder.AddComponentParameter(633, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, HandleTemplateChanged, default(System.Guid?)));
            builder.AddComponentParameter(634, "EquipmentId", (System.Guid?)Target.EquipmentId);
            builder.AddComponentParameter(635, "Templates", SchedulerTargetTemplates);
            builder.AddComponentParameter(636, "ShowDetailsButton", true);
            builder.AddComponentParameter(637, "ShowClearButton", true);
            builder.CloseComponent();
            builder.AddMarkupContent(638, "\n                            ");
            builder.CloseElement();
            builder.AddMarkupContent(639, "\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(640, "\r\n                    ");
        }

        builder.AddMarkupContent(641, "\n\r\n                    ");
        // In normal mode, a full-width button summarises progress and toggles the detailed goals
        // list through ToggleNormalImagingExpanded. Compact mode has no such button; it draws its
        // own header inside the detail block instead.
        if (isNormalMode)
        {
            builder.AddMarkupContent(642, "\n                        ");
            // The goal-based summary is used unless the target is a mosaic that actually has
            // panels. HasPanels is checked before Panels is enumerated, and a mosaic whose Panels
            // list is empty also falls back to this view.
            if (!Target.IsMosaic || !Target.HasPanels || !Enumerable.Any(Target.Panels))
            {
                builder.AddMarkupContent(643, "\n                            ");
                builder.OpenElement(644, "button");
                builder.AddAttribute(645, "type", "button");
                builder.AddAttribute(646, "class", "mb-3 flex w-full items-center justify-between gap-3 rounded-xl border border-gray-200/70 bg-gray-50/80 px-3 py-2 text-left dark:border-gray-700 dark:bg-gray-900/30");
                builder.AddAttribute(647, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Action)(() => ToggleNormalImagingExpanded()))));
                builder.AddMarkupContent(648, "\r\n                                ");
                builder.OpenElement(649, "div");
                builder.AddAttribute(650, "class", "min-w-0");
                builder.AddMarkupContent(651, "\r\n                                    ");
                builder.OpenElement(652, "div");
                builder.AddAttribute(653, "class", "text-sm font-semibold text-gray-900 dark:text-white");
                builder.AddContent(654, localizer["ImagingGoals"]);
                builder.CloseElement();
                builder.AddMarkupContent(655, "\r\n                                    ");
                builder.OpenElement(656, "div");
                builder.AddAttribute(657, "class", "text-xs text-gray-600 dark:text-gray-400");
                // These are four sums over enabled goals only: completed frames, goal frames ×
                // RepeatCount, completed hours, and goal hours × RepeatCount. For example, take
                // enabled goals at 10/20 and 5/10 frames with RepeatCount 2, CompletedTimeHours
                // 1.0 and 0.5, and GoalTimeHours 2.0 and 1.0. The result is "15 / 60 shots (1.5h /
                // 6.0h)". Disabled goals add nothing.
                builder.AddContent(658, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, int>)((ImagingGoalDto g) => g.CompletedExposures)));
                builder.AddContent(659, " / ");
                builder.AddContent(660, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, int>)((ImagingGoalDto g) => g.GoalExposureCount * Target.RepeatCount)));
                builder.AddContent(661, " shots (");
                builder.AddContent(662, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, double>)((ImagingGoalDto g) => g.CompletedTimeHours)).ToString("F1"));
                builder.AddContent(663, "h / ");
                builder.AddContent(664, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, double>)((ImagingGoalDto g) => g.GoalTimeHours * Target.RepeatCount)).ToString("F1"));
                builder.AddContent(665, "h)\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(666, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(667, "\r\n                                ");
                builder.OpenElement(668, "div");
                builder.AddAttribute(669, "class", "flex items-center gap-2 shrink-0");
                builder.AddMarkupContent(670, "\n                                    ");
                builder.OpenComponent<ProgressBar>(671);
                // CalculateOverallPercentage is evaluated three times here, for the bar, the
                // colour and the text. At 100 or more the text turns green.
                builder.AddComponentParameter(672, "Percentage", CalculateOverallPercentage());
                builder.AddComponentParameter(673, "Width", "w-14");
                builder.AddComponentParameter(674, "Height", "h-3");
                builder.CloseComponent();
                builder.AddMarkupContent(675, "\n                                    ");
                builder.OpenElement(676, "span");
                builder.AddAttribute(677, "class", "text-xs font-medium " + (CalculateOverallPercentage() >= 100 ? "text-green-600 dark:text-green-400" : "text-gray-900 dark:text-white"));
                builder.AddContent(678, CalculateOverallPercentage().ToString("F0"));
                builder.AddMarkupContent(679, "%\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(680, "\n                                    ");
                builder.OpenElement(681, "span");
                builder.AddAttribute(682, "class", "text-gray-400 text-xs");
                // The arrow points up while isNormalImagingExpanded is set and down otherwise. It
                // mirrors the detail block's visibility below.
                builder.AddContent(683, isNormalImagingExpanded ? "▲" : "▼");
                builder.CloseElement();
                builder.AddMarkupContent(684, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(685, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(686, "\r\n                        ");
            }
            else
            {
                builder.AddMarkupContent(687, "\n                            ");
                // CalculateTotals runs once per render into totals. That result feeds the shots,
                // the hours and OverallPercentage, so this branch never calls
                // CalculateOverallPercentage.
                var totals = MosaicTargetCalculator.CalculateTotals(Target);
                builder.AddMarkupContent(688, "\r\n                            ");
                builder.OpenElement(689, "button");
                builder.AddAttribute(690, "type", "button");
                builder.AddAttribute(691, "class", "mb-3 flex w-full items-center justify-between gap-3 rounded-xl border border-gray-200/70 bg-gray-50/80 px-3 py-2 text-left dark:border-gray-700 dark:bg-gray-900/30");
                builder.AddAttribute(692, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Action)(() => ToggleNormalImagingExpanded()))));
                builder.AddMarkupContent(693, "\r\n                                ");
                builder.OpenElement(694, "div");
                builder.AddAttribute(695, "class", "min-w-0");
                builder.AddMarkupContent(696, "\r\n                                    ");
                builder.OpenElement(697, "div");
                builder.AddAttribute(698, "class", "text-sm font-semibold text-gray-900 dark:text-white");
                builder.AddContent(699, localizer["PanelProgress"]);
                builder.CloseElement();
                builder.AddMarkupContent(700, "\r\n                                    ");
                builder.OpenElement(701, "div");
                builder.AddAttribute(702, "class", "text-xs text-gray-600 dark:text-gray-400");
                builder.AddContent(703, totals.TotalCompletedExposures);
                builder.AddContent(704, " / ");
                builder.AddContent(705, totals.TotalGoalExposures);
                builder.AddContent(706, " shots (");
                builder.AddContent(707, totals.TotalCompletedHours.ToString("F1"));
                builder.AddContent(708, "h / ");
                builder.AddContent(709, totals.TotalGoalHours.ToString("F1"));
                builder.AddContent(710, "h)\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(711, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(712, "\r\n                                ");
                builder.OpenElement(713, "div");
                builder.AddAttribute(714, "class", "flex items-center gap-2 shrink-0");
                builder.AddMarkupContent(715, "\n                                    ");
                builder.OpenComponent<ProgressBar>(716);
                builder.AddComponentParameter(717, "Percentage", totals.OverallPercentage);
                builder.AddComponentParameter(718, "Width", "w-14");
                builder.AddComponentParameter(719, "Height", "h-3");
                builder.CloseComponent();
                builder.AddMarkupContent(720, "\n                                    ");
                builder.OpenElement(721, "span");
                // As in the goal view, 100% or more turns the percentage green, here judged by the
                // mosaic totals.
                builder.AddAttribute(722, "class", "text-xs font-medium " + (totals.OverallPercentage >= 100 ? "text-green-600 dark:text-green-400" : "text-gray-900 dark:text-white"));
                builder.AddContent(723, totals.OverallPercentage.ToString("F0"));
                builder.AddMarkupContent(724, "%\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(725, "\n                                    ");
                builder.OpenElement(726, "span");
                builder.AddAttribute(727, "class", "text-gray-400 text-xs");
                builder.AddContent(728, isNormalImagingExpanded ? "▲" : "▼");
                builder.CloseElement();
                builder.AddMarkupContent(729, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(730, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(731, "\r\n                        ");
            }

            builder.AddMarkupContent(732, "\r\n                        ");
            builder.AddMarkupContent(733, "\r\n                    ");
        }

        builder.AddMarkupContent(734, "\n\r\n                    ");
        // The detailed goals block follows isCompactImagingExpanded in compact mode. In normal
        // mode it follows isNormalImagingExpanded, the flag flipped by the summary button above.
        if (CompactMode && isCompactImagingExpanded || !CompactMode && (isNormalMode == false || isNormalImagingExpanded))
        {
            builder.AddMarkupContent(735, "\n                        ");
            if (CompactMode)
            {
                builder.AddMarkupContent(736, "\r\n                            ");
                // These badges need a summary with at least one image. With a null
                // CapturedImagesSummary, the lifted comparison with 0 is false, so nothing is
                // drawn.
                if (CapturedImagesSummary?.TotalImages > 0)
                {
                    builder.AddMarkupContent(737, "\n                                ");
                    builder.OpenElement(738, "div");
                    builder.AddAttribute(739, "class", "mb-3 flex flex-wrap items-center gap-2 text-xs");
                    builder.AddMarkupContent(740, "\n                                    ");
                    builder.OpenElement(741, "span");
                    builder.AddAttribute(742, "class", "px-2 py-1 rounded-full bg-green-100 dark:bg-green-900/40 text-green-700 dark:text-green-300");
                    builder.AddMarkupContent(743, "\r\n                                        Accepted: ");
                    builder.AddContent(744, CapturedImagesSummary.AcceptedImages);
                    builder.CloseElement();
                    builder.AddMarkupContent(745, "\r\n                                    ");
                    builder.OpenElement(746, "span");
                    builder.AddAttribute(747, "class", "px-2 py-1 rounded-full bg-red-100 dark:bg-red-900/40 text-red-700 dark:text-red-300");
                    builder.AddMarkupContent(748, "\r\n                                        Not accepted: ");
                    builder.AddContent(749, CapturedImagesSummary.RejectedImages);
                    builder.CloseElement();
                    builder.AddMarkupContent(750, "\r\n                                ");
                    builder.CloseElement();
                    builder.AddMarkupContent(751, "\r\n                            ");
                }

                builder.AddMarkupContent(752, "\n                        ");
            }

            builder.AddMarkupContent(753, "\n\r\n                        ");
            // The same goal-versus-panel choice as the summary button applies here. Ordinary
            // targets, and mosaics without panels, list their goals, while mosaics with panels
            // show the panel grid.
            if (!Target.IsMosaic || !Target.HasPanels || !Enumerable.Any(Target.Panels))
            {
                builder.AddMarkupContent(754, "\n                            ");
                // Only compact mode needs this header, because normal mode has already shown the
                // same sums and progress on its summary button. The sums follow the same
                // enabled-goal rules, and the bar here is w-16 wide.
                if (!isNormalMode)
                {
                    builder.AddMarkupContent(755, "\n                                ");
                    builder.OpenElement(756, "div");
                    builder.AddAttribute(757, "class", "flex justify-between items-center mb-2");
                    builder.AddMarkupContent(758, "\n                                    ");
                    builder.OpenElement(759, "span");
                    builder.AddAttribute(760, "class", "text-sm font-semibold text-gray-900 dark:text-white");
                    builder.AddContent(761, localizer["ImagingGoals"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(762, "\r\n                                    ");
                    builder.OpenElement(763, "div");
                    builder.AddAttribute(764, "class", "flex items-center gap-2");
                    builder.AddMarkupContent(765, "\n                                        ");
                    builder.OpenElement(766, "span");
                    builder.AddAttribute(767, "class", "text-xs text-gray-600 dark:text-gray-400");
                    builder.AddContent(768, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, int>)((ImagingGoalDto g) => g.CompletedExposures)));
                    builder.AddContent(769, " / ");
                    builder.AddContent(770, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, int>)((ImagingGoalDto g) => g.GoalExposureCount * Target.RepeatCount)));
                    builder.AddContent(771, " shots (");
                    builder.AddContent(772, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, double>)((ImagingGoalDto g) => g.CompletedTimeHours)).ToString("F1"));
                    builder.AddContent(773, "h / ");
                    builder.AddContent(774, Enumerable.Sum((IEnumerable<ImagingGoalDto>)Enumerable.Where((IEnumerable<ImagingGoalDto>)Target.ImagingGoals, (Func<ImagingGoalDto, bool>)((ImagingGoalDto g) => g.IsEnabled)), (Func<ImagingGoalDto, double>)((ImagingGoalDto g) => g.GoalTimeHours * Target.RepeatCount)).ToString("F1"));
                    builder.AddMarkupContent(775, "h)\r\n                                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(776, "\r\n                                    ");
                    builder.OpenComponent<ProgressBar>(777);
                    builder.AddComponentParameter(778, "Percentage", CalculateOverallPercentage());
                    builder.AddComponentParameter(779, "Width", "w-16");
                    builder.AddComponentParameter(780, "Height", "h-3");
                    builder.CloseComponent();
                    builder.AddMarkupContent(781, "\r\n                                    ");
                    builder.OpenElement(782, "span");
                    builder.AddAttribute(783, "class", "text-xs font-medium " + (CalculateOverallPercentage() >= 100 ? "text-green-600 dark:text-green-400" : "text-gray-900 dark:text-white"));
                    builder.AddContent(784, CalculateOverallPercentage().ToString("F0"));
                    builder.AddMarkupContent(785, "%\r\n                                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(786, "\n                                ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(787, "\n                            ");
                }

                builder.AddMarkupContent(788, "\n\r\n                            ");
                builder.OpenElement(789, "div");
                builder.AddAttribute(790, "class", "flex flex-wrap items-center gap-3");
                builder.AddMarkupContent(791, "\r\n                                ");
                // Every goal is listed in FilterPriority order, enabled or not. Disabled goals
                // stay visible but are dimmed, struck through and titled Disabled, even though the
                // summary sums skip them.
                foreach (var goal in Target.ImagingGoals.OrderBy(g => g.FilterPriority))
                {
                    builder.AddMarkupContent(792, "\r\n                                    ");
                    builder.OpenElement(793, "div");
                    builder.AddAttribute(794, "class", "flex items-center gap-1.5 text-xs " + (!goal.IsEnabled ? "opacity-60" : ""));
                    builder.AddAttribute(795, "title", !goal.IsEnabled ? "Disabled" : "");
                    builder.AddMarkupContent(796, "\n                                        ");
                    builder.OpenElement(797, "span");
                    builder.AddAttribute(798, "class", "font-medium text-white text-[11px] " + (!goal.IsEnabled ? "line-through" : ""));
                    builder.AddContent(799, goal.FilterName);
                    builder.AddContent(800, " (");
                    // A row reads, for example, "Ha (300s): 30 / 60 shots" for 30 completed
                    // frames, GoalExposureCount 20 and RepeatCount 3.
                    builder.AddContent(801, goal.ExposureTimeSeconds);
                    builder.AddContent(802, "s): ");
                    builder.AddContent(803, goal.CompletedExposures);
                    builder.AddContent(804, " / ");
                    builder.AddContent(805, goal.GoalExposureCount * Target.RepeatCount);
                    builder.AddContent(806, " shots");
                    builder.CloseElement();
                    builder.AddMarkupContent(807, "\r\n                                        ");
                    builder.OpenComponent<ProgressBar>(808);
                    // The percentage comes from GetGoalCompletionPercentageWithRepeat and is
                    // called twice per goal, once for the bar and once for the text.
                    builder.AddComponentParameter(809, "Percentage", GetGoalCompletionPercentageWithRepeat(goal));
                    builder.AddComponentParameter(810, "Width", "w-12");
                    builder.CloseComponent();
                    builder.AddMarkupContent(811, "\r\n                                        ");
                    builder.OpenElement(812, "span");
                    // The text turns green once completed frames reach the repeated target: 60 of
                    // 60 is green and 59 of 60 is not.
                    builder.AddAttribute(813, "class", (goal.CompletedExposures >= goal.GoalExposureCount * Target.RepeatCount ? "text-green-400" : "text-gray-300") + " text-[11px]");
                    builder.AddContent(814, GetGoalCompletionPercentageWithRepeat(goal).ToString("F0"));
                    builder.AddMarkupContent(815, "%\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(816, "\r\n                                        ");
                    builder.OpenElement(817, "span");
                    builder.AddAttribute(818, "class", "text-gray-400 text-[10px]");
                    builder.AddMarkupContent(819, "\r\n                                            (");
                    // Hours are derived from frame counts and exposure length, not from the goal's
                    // hour fields. For example, 30 × 300 s / 3600.0 gives 2.5h done, and 20 × 3 ×
                    // 300 / 3600.0 gives 5.0h goal. Dividing by 3600.0 keeps the fraction even
                    // when the operands are integers.
                    builder.AddContent(820, (goal.CompletedExposures * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                    builder.AddContent(821, "h / ");
                    builder.AddContent(822, (goal.GoalExposureCount * Target.RepeatCount * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                    builder.AddMarkupContent(823, "h)\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(824, "\r\n                                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(825, "\r\n                                ");
                }

                builder.AddMarkupContent(826, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(827, "\n                        ");
            }
            else
            {
                builder.AddMarkupContent(828, "\n                            ");
                builder.OpenElement(829, "div");
                builder.AddAttribute(830, "class", "mt-4 pt-3 border-t border-gray-200 dark:border-gray-700");
                builder.AddMarkupContent(831, "\r\n                                ");
                MosaicTargetCalculator.CalculateTotals(Target);
                builder.AddMarkupContent(832, "\r\n\r\n                                \r\n                                ");
                builder.OpenElement(833, "div");
                builder.AddAttribute(834, "class", "flex items-center gap-4 text-xs text-gray-600 dark:text-gray-400 mb-2");
                builder.AddMarkupContent(835, "\r\n                                    ");
                builder.OpenElement(836, "span");
                // The mosaic detail header shows the shooting strategy as its enum text and the
                // goal ordering through FormatGoalOrderingMethod. The panel order line appears
                // only for SequentialPanels, formatted by FormatPanelOrderingMethod.
                builder.AddMarkupContent(837, "<strong>Strategy:</strong> ");
                builder.AddContent(838, Target.MosaicShootingStrategy);
                builder.CloseElement();
                builder.AddMarkupContent(839, "\r\n                                    ");
                if (Target.MosaicShootingStrategy == global::Shared.Model.Enums.MosaicShootingStrategy.SequentialPanels)
                {
                    builder.OpenElement(840, "span");
                    builder.AddMarkupContent(841, "<strong>Panel Order:</strong> ");
                    builder.AddContent(842, FormatPanelOrderingMethod(Target.MosaicPanelOrderingMethod));
                    builder.CloseElement();
                }

                builder.AddMarkupContent(843, "\r\n                                    ");
                builder.OpenElement(844, "span");
                builder.AddMarkupContent(845, "<strong>Goal Order:</strong> ");
                builder.AddContent(846, FormatGoalOrderingMethod(Target.GoalOrderingMethod));
                builder.CloseElement();
                builder.AddMarkupContent(847, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(848, "\r\n\r\n                                ");
                builder.OpenElement(849, "div");
                builder.AddAttribute(850, "class", "grid grid-cols-3 md:grid-cols-6 gap-2");
                builder.AddMarkupContent(851, "\r\n                                    ");
                // Panels are laid out in PanelNumber order, three per row and six from the md
                // breakpoint up. Disabled panels get a red border and reduced opacity but stay
                // clickable, so their goals can still be inspected.
                foreach (var panel in Target.Panels.OrderBy(p => p.PanelNumber))
                {
                    builder.AddMarkupContent(852, "\r\n                                        ");
                    var disabledClass = panel.IsEnabled ? "" : "opacity-80";
                    builder.AddMarkupContent(853, "\r\n                                        ");
                    // panelPercent is computed once per tile and reused by both the bar and the
                    // label.
                    var panelPercent = GetPanelCompletionPercentageWithRepeat(panel);
                    builder.AddMarkupContent(854, "\r\n                                        ");
                    builder.OpenElement(855, "div");
                    builder.AddAttribute(856, "class", "text-center rounded-lg transition-all border " + (panel.IsEnabled ? "border-gray-300 dark:border-gray-600 cursor-pointer hover:ring-2 hover:ring-blue-400" : "border-red-300 dark:border-red-700 cursor-pointer") + " p-2 " + disabledClass);
                    // SelectPanel gets this iteration's panel. A foreach variable is fresh for
                    // each iteration in C#, so each tile's closure refers to its own panel.
                    builder.AddAttribute(857, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => SelectPanel(panel))));
                    // The tooltip gives the panel number and its enabled state, for example "Panel
                    // 4 - Disabled".
                    builder.AddAttribute(858, "title", $"Panel {panel.PanelNumber} - {(panel.IsEnabled ? "Enabled" : "Disabled")}");
                    builder.AddMarkupContent(859, "\r\n                                            ");
                    builder.OpenElement(860, "div");
                    builder.AddAttribute(861, "class", "flex justify-between items-center mb-1");
                    builder.AddMarkupContent(862, "\r\n                                                ");
                    builder.OpenElement(863, "div");
                    builder.AddAttribute(864, "class", "text-xs text-gray-600 dark:text-gray-400");
                    builder.AddMarkupContent(865, "\r\n                                            P");
                    builder.AddContent(866, panel.PanelNumber);
                    // The selection dot compares Ids, not references, so it stays on the right
                    // tile even if the panel objects are replaced by new ones with the same Ids.
                    if (_selectedPanel?.Id == panel.Id)
                    {
                        builder.AddMarkupContent(867, "<span class=\"text-blue-500\">●</span>");
                    }

                    builder.AddMarkupContent(868, "\r\n                                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(869, "\r\n                                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(870, "                                  \r\n                                        ");
                    builder.OpenComponent<ProgressBar>(871);
                    builder.AddComponentParameter(872, "Percentage", panelPercent);
                    builder.CloseComponent();
                    builder.AddMarkupContent(873, "\r\n                                        ");
                    builder.OpenElement(874, "div");
                    builder.AddAttribute(875, "class", "text-xs text-gray-500 dark:text-gray-500 mt-1");
                    builder.AddContent(876, panelPercent.ToString("F0"));
                    builder.AddMarkupContent(877, "%\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(878, "\r\n                                        ");
                    // Disabled tiles also get a localized Disabled line under the percentage, on
                    // top of the red border and reduced opacity.
                    if (!panel.IsEnabled)
                    {
                        builder.AddMarkupContent(879, "\r\n                                            ");
                        builder.OpenElement(880, "div");
                        builder.AddAttribute(881, "class", "text-[10px] text-red-600 dark:text-red-400 mb-1");
                        builder.AddContent(882, localizer["Disabled"]);
                        builder.CloseElement();
                        builder.AddMarkupContent(883, "\r\n                                        ");
                    }

                    builder.AddMarkupContent(884, "\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(885, "\r\n                                    ");
                }

                builder.AddMarkupContent(886, "\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(887, "\r\n                                ");
                // The goals of the selected panel are shown here. Nothing appears until a tile has
                // been clicked.
                if (_selectedPanel != null)
                {
                    builder.AddMarkupContent(888, "\n                                    ");
                    builder.OpenElement(889, "div");
                    builder.AddAttribute(890, "class", "mt-4 p-3 bg-gray-50 dark:bg-gray-900 rounded-lg border border-gray-300 dark:border-gray-600");
                    builder.AddMarkupContent(891, "\r\n                                        ");
                    builder.OpenElement(892, "div");
                    builder.AddAttribute(893, "class", "flex justify-between items-center mb-3");
                    builder.AddMarkupContent(894, "\r\n                                            ");
                    builder.OpenElement(895, "h5");
                    builder.AddAttribute(896, "class", "text-sm font-semibold text-gray-900 dark:text-white");
                    builder.AddMarkupContent(897, "\r\n                                        Panel ");
                    builder.AddContent(898, _selectedPanel.PanelNumber);
                    builder.AddContent(899, " - ");
                    builder.AddContent(900, localizer["ImagingGoals"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(901, "\r\n                                        ");
                    builder.AddMarkupContent(902, "\r\n                                        ");
                    builder.OpenComponent<SfButton>(903);
                    builder.AddComponentParameter(904, "IconCss", "e-icons e-close");
                    builder.AddComponentParameter(905, "CssClass", "am-action-btn am-action-btn--icon");
                    // The close button clears _selectedPanel inline. EventCallback then re-renders
                    // the card, which removes this block and the tile's dot.
                    builder.AddComponentParameter(906, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Action)(() => _selectedPanel = null)));
                    builder.AddComponentParameter(907, "Title", localizer["Close"]);
                    builder.CloseComponent();
                    builder.AddMarkupContent(908, "\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(909, "\r\n\r\n                                        ");
                    // Goals are split once into custom and base lists with ToList, so the Any
                    // checks and loops below work on materialised lists. Custom goals are shown
                    // first.
                    var customGoals = _selectedPanel.ImagingGoals.Where(g => g.IsCustomGoal).ToList();
                    builder.AddMarkupContent(910, "\r\n                                        ");
                    var baseGoals = _selectedPanel.ImagingGoals.Where(g => !g.IsCustomGoal).ToList();
                    builder.AddMarkupContent(911, "\r\n\r\n                                        ");
                    if (Enumerable.Any(customGoals))
                    {
                        builder.AddMarkupContent(912, "\r\n                                            ");
                        builder.OpenElement(913, "div");
                        builder.AddAttribute(914, "class", "mb-3");
                        builder.AddMarkupContent(915, "\r\n                                                ");
                        builder.OpenElement(916, "h6");
                        builder.AddAttribute(917, "class", "text-xs font-semibold text-gray-700 dark:text-gray-300 mb-2");
                        builder.AddContent(918, localizer["CustomGoals"]);
                        builder.AddContent(919, " for Panel ");
                        builder.AddContent(920, _selectedPanel.PanelNumber);
                        builder.CloseElement();
                        builder.AddMarkupContent(921, "\r\n                                            ");
                        builder.OpenElement(922, "div");
                        builder.AddAttribute(923, "class", "flex flex-wrap items-center gap-3");
                        builder.AddMarkupContent(924, "\r\n                                                ");
                        foreach (var goal in customGoals.OrderBy(g => g.FilterPriority))
                        {
                            builder.AddMarkupContent(925, "\r\n                                                    ");
                            builder.OpenElement(926, "div");
                            builder.AddAttribute(927, "class", "flex items-center gap-1.5 text-xs " + (!goal.IsEnabled ? "opacity-60" : ""));
                            // Panel goal rows mirror the target-level rows, with the tooltip
                            // noting that disabled goals are not counted in totals. Their
                            // percentage comes from GetPanelGoalCompletionPercentageWithRepeat,
                            // and their frame targets still multiply by the target's RepeatCount.
                            builder.AddAttribute(928, "title", !goal.IsEnabled ? "Disabled - not included in totals" : "");
                            builder.AddMarkupContent(929, "\n                                                        ");
                            builder.OpenElement(930, "span");
                            builder.AddAttribute(931, "class", "font-medium text-gray-700 dark:text-gray-300 text-[11px] " + (!goal.IsEnabled ? "line-through" : ""));
                            builder.AddContent(932, goal.FilterName);
                            builder.AddContent(933, " (");
                            builder.AddContent(934, goal.ExposureTimeSeconds);
                            builder.AddContent(935, "s): ");
                            builder.AddContent(936, goal.CompletedExposures);
                            builder.AddContent(937, " / ");
                            builder.AddContent(938, goal.GoalExposureCount * Target.RepeatCount);
                            builder.AddContent(939, " shots");
                            builder.CloseElement();
                            builder.AddMarkupContent(940, "\r\n                                                    ");
                            builder.OpenComponent<ProgressBar>(941);
                            builder.AddComponentParameter(942, "Percentage", GetPanelGoalCompletionPercentageWithRepeat(goal));
                            builder.AddComponentParameter(943, "Width", "w-12");
                            builder.CloseComponent();
                            builder.AddMarkupContent(944, "\r\n                                                    ");
                            builder.OpenElement(945, "span");
                            builder.AddAttribute(946, "class", (goal.CompletedExposures >= goal.GoalExposureCount * Target.RepeatCount ? "text-green-600 dark:text-green-400" : "text-gray-600 dark:text-gray-400") + " text-[11px]");
                            builder.AddContent(947, GetPanelGoalCompletionPercentageWithRepeat(goal).ToString("F0"));
                            builder.AddMarkupContent(948, "%\r\n                                                    ");
                            builder.CloseElement();
                            builder.AddMarkupContent(949, "\r\n                                                    ");
                            builder.OpenElement(950, "span");
                            builder.AddAttribute(951, "class", "text-gray-500 dark:text-gray-500 text-[10px]");
                            builder.AddMarkupContent(952, "\r\n                                                        (");
                            builder.AddContent(953, (goal.CompletedExposures * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                            builder.AddContent(954, "h / ");
                            builder.AddContent(955, (goal.GoalExposureCount * Target.RepeatCount * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                            builder.AddMarkupContent(956, "h)\r\n                                                    ");
                            builder.CloseElement();
                            builder.AddMarkupContent(957, "\r\n                                                ");
                            builder.CloseElement();
                            builder.AddMarkupContent(958, "\r\n                                                ");
                        }

                        builder.AddMarkupContent(959, "\r\n                                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(960, "\r\n                                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(961, "\r\n                                        ");
                    }

                    builder.AddMarkupContent(962, "\r\n\r\n                                        ");
                    if (Enumerable.Any(baseGoals))
                    {
                        builder.AddMarkupContent(963, "\n                                            ");
                        builder.OpenElement(964, "div");
                        builder.AddMarkupContent(965, "\r\n                                                ");
                        builder.OpenElement(966, "h6");
                        builder.AddAttribute(967, "class", "text-xs font-semibold text-gray-700 dark:text-gray-300 mb-2");
                        builder.AddContent(968, localizer["BaseGoals"]);
                        builder.CloseElement();
                        builder.AddMarkupContent(969, "\r\n                                            ");
                        builder.OpenElement(970, "div");
                        builder.AddAttribute(971, "class", "flex flex-wrap items-center gap-3");
                        builder.AddMarkupContent(972, "\r\n                                                ");
                        // Base goals follow the same row format and ordering as the custom goals
                        // above, under a BaseGoals heading.
                        foreach (var goal in baseGoals.OrderBy(g => g.FilterPriority))
                        {
                            builder.AddMarkupContent(973, "\r\n                                                    ");
                            builder.OpenElement(974, "div");
                            builder.AddAttribute(975, "class", "flex items-center gap-1.5 text-xs " + (!goal.IsEnabled ? "opacity-60" : ""));
                            builder.AddAttribute(976, "title", !goal.IsEnabled ? "Disabled - not included in totals" : "");
                            builder.AddMarkupContent(977, "\n                                                        ");
                            builder.OpenElement(978, "span");
                            builder.AddAttribute(979, "class", "font-medium text-gray-700 dark:text-gray-300 text-[11px] " + (!goal.IsEnabled ? "line-through" : ""));
                            builder.AddContent(980, goal.FilterName);
                            builder.AddContent(981, " (");
                            builder.AddContent(982, goal.ExposureTimeSeconds);
                            builder.AddContent(983, "s): ");
                            builder.AddContent(984, goal.CompletedExposures);
                            builder.AddContent(985, " / ");
                            builder.AddContent(986, goal.GoalExposureCount * Target.RepeatCount);
                            builder.AddContent(987, " shots");
                            builder.CloseElement();
                            builder.AddMarkupContent(988, "\r\n                                                    ");
                            builder.OpenComponent<ProgressBar>(989);
                            builder.AddComponentParameter(990, "Percentage", GetPanelGoalCompletionPercentageWithRepeat(goal));
                            builder.AddComponentParameter(991, "Width", "w-12");
                            builder.CloseComponent();
                            builder.AddMarkupContent(992, "\r\n                                                    ");
                            builder.OpenElement(993, "span");
                            builder.AddAttribute(994, "class", (goal.CompletedExposures >= goal.GoalExposureCount * Target.RepeatCount ? "text-green-600 dark:text-green-400" : "text-gray-600 dark:text-gray-400") + " text-[11px]");
                            builder.AddContent(995, GetPanelGoalCompletionPercentageWithRepeat(goal).ToString("F0"));
                            builder.AddMarkupContent(996, "%\r\n                                                    ");
                            builder.CloseElement();
                            builder.AddMarkupContent(997, "\r\n                                                    ");
                            builder.OpenElement(998, "span");
                            builder.AddAttribute(999, "class", "text-gray-500 dark:text-gray-500 text-[10px]");
                            builder.AddMarkupContent(1000, "\r\n                                                        (");
                            builder.AddContent(1001, (goal.CompletedExposures * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                            builder.AddContent(1002, "h / ");
                            builder.AddContent(1003, (goal.GoalExposureCount * Target.RepeatCount * goal.ExposureTimeSeconds / 3600.0).ToString("F1"));
                            builder.AddMarkupContent(1004, "h)\r\n                                                    ");
                            builder.CloseElement();
                            builder.AddMarkupContent(1005, "\r\n                                                ");
                            builder.CloseElement();
                            builder.AddMarkupContent(1006, "\r\n                                                ");
                        }

                        builder.AddMarkupContent(1007, "\r\n                                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(1008, "\r\n                                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(1009, "\r\n                                        ");
                    }

                    builder.AddMarkupContent(1010, "\r\n\r\n                                        ");
                    // When the selected panel has no goals of either kind, a NoImagingGoals
                    // message replaces both lists.
                    if (!Enumerable.Any(customGoals) && !Enumerable.Any(baseGoals))
                    {
                        builder.AddMarkupContent(1011, "\n                                            ");
                        builder.OpenElement(1012, "div");
                        builder.AddAttribute(1013, "class", "text-center py-3 text-gray-500 dark:text-gray-400 text-xs");
                        builder.AddContent(1014, localizer["NoImagingGoals"]);
                        builder.CloseElement();
                        builder.AddMarkupContent(1015, "\r\n                                        ");
                    }

                    builder.AddMarkupContent(1016, "\r\n                                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1017, "\r\n                                ");
                }

                builder.AddMarkupContent(1018, "\r\n                            ");
                builder.CloseElement();
                builder.AddMarkupContent(1019, "\r\n                        ");
            }

            builder.AddMarkupContent(1020, "\r\n\r\n\r\n                    ");
        }

        builder.AddMarkupContent(1021, "\n\r\n                    ");
        // The captures summary appears only in the normal layout. In compact mode the only capture
        // figures are the accepted and rejected badges in the goals block.
        if (!CompactMode)
        {
            builder.AddMarkupContent(1022, "\n                        ");
            builder.OpenElement(1023, "div");
            builder.AddAttribute(1024, "class", "mt-3 pt-3 border-t border-gray-200 dark:border-gray-700");
            builder.AddMarkupContent(1025, "\r\n                            ");
            // With neither a summary nor any history item, a spinner shows while
            // _isLoadingImageHistory is set, and a "No captured images" line shows otherwise.
            // ImageHistory?.Any() != true covers both a null and an empty history.
            if (CapturedImagesSummary == null && ImageHistory?.Any() != true)
            {
                builder.AddMarkupContent(1026, "\n                                ");
                if (_isLoadingImageHistory)
                {
                    builder.AddMarkupContent(1071, "<div class=\"flex items-center justify-center py-4\"><div class=\"animate-spin rounded-full h-5 w-5 border-b-2 border-blue-500\"></div>\r\n                                <span class=\"ml-2 text-xs text-gray-500\">Loading captures...</span></div>");
                }
                else
                {
                    builder.AddMarkupContent(1072, "<div class=\"text-xs text-gray-500 text-center py-2\">No captured images</div>");
                }
            }
            else
            {
                builder.AddMarkupContent(1027, "\n                                ");
                // Figures come from CapturedImagesSummary when one is present, falling back to
                // ImageHistory value by value. Every fallback is guarded by hasImageHistory, so a
                // null history is never enumerated.
                var hasImageHistory = ImageHistory?.Any() == true;
                builder.AddMarkupContent(1028, "\n                                ");
                // Integration is in seconds: the summary's minutes × 60 (90 minutes gives 5400),
                // otherwise the sum of ExposureTime over history items that have one, otherwise 0.
                var totalExposureSeconds = CapturedImagesSummary != null
                    ? CapturedImagesSummary.TotalIntegrationMinutes * 60
                    : (hasImageHistory ? ImageHistory!.Where(i => i.ExposureTime.HasValue).Sum(i => i.ExposureTime!.Value) : 0);
                builder.AddMarkupContent(1029, "\n                                ");
                // The image count is the summary's TotalImages, or else the number of history
                // items. Rejections come only from the summary, so history alone always reports 0
                // rejected.
                var totalImages = CapturedImagesSummary?.TotalImages ?? (hasImageHistory ? ImageHistory!.Count : 0);
                builder.AddMarkupContent(1030, "\n                                ");
                var rejectedCount = CapturedImagesSummary?.RejectedImages ?? 0;
                builder.AddMarkupContent(1031, "\n                                ");
                // Average HFR is the summary's AverageHfd, or else the mean of the history HFR
                // values. DefaultIfEmpty supplies a single 0 when no item has an HFR, so such a
                // history yields 0 and shows 0.00; only a missing history gives null.
                var avgHfr = CapturedImagesSummary?.AverageHfd ?? (hasImageHistory ? ImageHistory!.Where(i => i.HFR.HasValue).Select(i => i.HFR!.Value).DefaultIfEmpty().Average() : (double?)null);
                builder.AddMarkupContent(1032, "\n                                ");
                // Eccentricity is read per item through
                // ImageHistoryItemCompat.GetOptionalEccentricity. The code checks that at least
                // one value exists before averaging, because Average over an empty sequence
                // throws. With no values the result stays null and shows N/A.
                var avgEccentricity = CapturedImagesSummary?.AverageEccentricity
                    ?? (hasImageHistory && ImageHistory!.Select(i => ImageHistoryItemCompat.GetOptionalEccentricity(i)).Any(value => value.HasValue)
                        ? ImageHistory!.Select(i => ImageHistoryItemCompat.GetOptionalEccentricity(i)).Where(value => value.HasValue).Average(value => value!.Value)
                        : (double?)null);
                builder.AddMarkupContent(1033, "\n\r\n                                ");
                var avgGuiding = CapturedImagesSummary?.AverageGuidingRmsArcsec ?? (hasImageHistory && ImageHistory!.Any(i => i.GuidingRmsTotal.HasValue) ? ImageHistory!.Where(i => i.GuidingRmsTotal.HasValue).Average(i => i.GuidingRmsTotal!.Value) : (double?)null);
                builder.AddMarkupContent(1034, "\n\r\n                                ");
                var imagesWithHfr = hasImageHistory ? ImageHistory!.Where(i => i.HFR.HasValue || i.DetectedStars.HasValue).OrderBy(i => i.CapturedAt).ToList() : new List<ImageHistoryItemDto>();
                builder.AddMarkupContent(1035, "\n\r\n                                ");
                if (isNormalMode)
                {
                    builder.AddMarkupContent(1036, "\n                                    ");
                    builder.OpenElement(1037, "div");
                    builder.AddAttribute(1038, "class", "mb-3 w-full rounded-xl border border-gray-200/70 bg-gray-50/80 px-3 py-2 text-left dark:border-gray-700 dark:bg-gray-900/30");
                    builder.AddMarkupContent(1039, "\r\n                                        ");
                    builder.OpenElement(1040, "div");
                    builder.AddAttribute(1041, "class", "min-w-0");
                    builder.AddMarkupContent(1042, "<div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Captures</div>\n                                        ");
                    builder.OpenElement(1043, "div");
                    builder.AddAttribute(1044, "class", "text-xs text-gray-600 dark:text-gray-400");
                    // The line reads like "12 captures • … • HFR 2.14 • Ecc N/A", where the middle
                    // part is FormatIntegrationTime applied to the seconds above. Both averages
                    // use F2, and a missing average prints N/A.
                    builder.AddContent(1045, totalImages);
                    builder.AddMarkupContent(1046, " captures • ");
                    builder.AddContent(1047, FormatIntegrationTime(totalExposureSeconds));
                    builder.AddMarkupContent(1048, " • HFR ");
                    builder.AddContent(1049, avgHfr.HasValue ? avgHfr.Value.ToString("F2") : "N/A");
                    builder.AddMarkupContent(1050, " • Ecc ");
                    builder.AddContent(1051, avgEccentricity.HasValue ? avgEccentricity.Value.ToString("F2") : "N/A");
                    builder.CloseElement();
                    builder.AddMarkupContent(1052, "\r\n                                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1053, "\n                                    ");
                    builder.OpenElement(1054, "div");
                    builder.AddAttribute(1055, "class", "mt-1 flex items-center justify-between gap-3");
                    builder.AddMarkupContent(1056, "\r\n                                        ");
                    // With no rejections, an empty span keeps the slot filled, so justify-between
                    // still pushes the View Captures button to the right edge.
                    if (rejectedCount > 0)
                    {
                        builder.AddMarkupContent(1057, "\n                                            ");
                        builder.OpenElement(1058, "span");
                        builder.AddAttribute(1059, "class", "text-[10px] text-red-600 dark:text-red-300");
                        builder.AddContent(1060, rejectedCount);
                        builder.AddContent(1061, " rejected");
                        builder.CloseElement();
                        builder.AddMarkupContent(1062, "\n                                        ");
                    }
                    else
                    {
                        builder.AddMarkupContent(1063, "<span></span>");
                    }

                    builder.AddMarkupContent(1064, "\r\n                                        ");
                    builder.OpenElement(1065, "button");
                    builder.AddAttribute(1066, "class", "flex items-center justify-center gap-1 text-[10px] text-blue-600 dark:text-blue-400 hover:text-blue-800 dark:hover:text-blue-300 transition-colors");
                    // This link raises the same OnViewCaptures callback, with the same Target, as
                    // the image icon in the header.
                    builder.AddAttribute(1067, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => OnViewCaptures.InvokeAsync(Target)))));
                    builder.AddMarkupContent(1068, "<svg class=\"w-3.5 h-3.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M3 9a2 2 0 012-2h.93a2 2 0 001.664-.89l.812-1.22A2 2 0 0110.07 4h3.86a2 2 0 011.664.89l.812 1.22A2 2 0 0018.07 7H19a2 2 0 012 2v9a2 2 0 01-2 2H5a2 2 0 01-2-2V9z\"></path>\r\n                                                <path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 13a3 3 0 11-6 0 3 3 0 016 0z\"></path></svg>\r\n                                            View Captures\r\n                                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1069, "\r\n                                    ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(1070, "\n                                ");
                }

                builder.AddMarkupContent(1073, "\n                            ");
            }

            builder.AddMarkupContent(1074, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(1075, "\n                    ");
        }

        builder.AddMarkupContent(1076, "\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(1077, "\r\n            ");
        builder.CloseElement();
        builder.AddMarkupContent(1078, "\r\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(1079, "\r\n        ");
        // The observatory section has three cases. With an observatory and
        // HasCompactDetailToggles, chart and imaging are collapsible. With an observatory, no
        // toggles, normal mode and at least one feature on, they are always open. Without an
        // observatory, a notice appears in either layout. Any other combination renders nothing
        // here.
        if (EffectiveObservatory != null && HasCompactDetailToggles)
        {
            builder.AddMarkupContent(1080, "\r\n            ");
            builder.OpenElement(1081, "div");
            builder.AddAttribute(1082, "class", "px-4 pb-4");
            builder.AddMarkupContent(1083, "\r\n                ");
            // Normal mode gets full-width text buttons for the two sections. Compact mode relies
            // on the icon toggles in its action row instead.
            if (!CompactMode)
            {
                builder.AddMarkupContent(1084, "\n                    ");
                builder.OpenElement(1085, "div");
                builder.AddAttribute(1086, "class", "flex gap-2");
                builder.AddMarkupContent(1087, "\r\n                        ");
                if (ShowCharts)
                {
                    builder.AddMarkupContent(1088, "\n                            ");
                    builder.OpenComponent<SfButton>(1089);
                    builder.AddComponentParameter(1090, "CssClass", "am-action-btn flex-1");
                    // The chevron icon shows only while the chart is expanded. When collapsed, the
                    // button has no icon and reads Show Chart.
                    builder.AddComponentParameter(1091, "IconCss", (string)(isChartExpanded ? "e-icons e-chevron-up" : ""));
                    builder.AddComponentParameter(1092, "Content", (string)(isChartExpanded ? "Hide Chart" : "Show Chart"));
                    builder.AddComponentParameter(1093, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleChartExpanded()))));
                    builder.CloseComponent();
                    builder.AddMarkupContent(1094, "\n                        ");
                }

                builder.AddMarkupContent(1095, "\r\n                        ");
                if (ShowImagingPossibilities)
                {
                    builder.AddMarkupContent(1096, "\n                            ");
                    builder.OpenComponent<SfButton>(1097);
                    builder.AddComponentParameter(1098, "CssClass", "am-action-btn flex-1");
                    builder.AddComponentParameter(1099, "IconCss", (string)(isImagingExpanded ? "e-icons e-chevron-up" : ""));
                    // The imaging text button follows the same rule, keyed on isImagingExpanded.
                    builder.AddComponentParameter(1100, "Content", (string)(isImagingExpanded ? "Hide Imaging" : "Show Imaging"));
                    builder.AddComponentParameter(1101, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleImagingExpanded()))));
                    builder.CloseComponent();
                    builder.AddMarkupContent(1102, "\n                        ");
                }

                builder.AddMarkupContent(1103, "\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(1104, "\r\n                ");
            }

            builder.AddMarkupContent(1105, "\r\n\r\n                ");
            // A section is drawn only when both its feature flag and its expanded flag are on, so
            // turning a feature off hides it even if it was left expanded.
            var showCharts = ShowCharts && isChartExpanded;
            builder.AddMarkupContent(1106, "\r\n                ");
            var showImaging = ShowImagingPossibilities && isImagingExpanded;
            builder.AddMarkupContent(1107, "\r\n                ");
            // Side by side needs normal mode with both sections open. In that case a grid holds
            // them in two columns from xl up, and each panel drops its mt-2 because the grid gap
            // spaces them. Otherwise the wrapper has an empty class and the panels stack with
            // mt-2.
            var compactSideBySide = !CompactMode && showCharts && showImaging;
            builder.AddMarkupContent(1108, "\r\n                ");
            var compactGridClass = compactSideBySide ? "mt-2 grid grid-cols-1 gap-3 xl:grid-cols-2 xl:items-start" : string.Empty;
            builder.AddMarkupContent(1109, "\r\n                ");
            var compactPanelClass = compactSideBySide
                ? "rounded-lg p-2 animate-in slide-in-from-top-2 duration-200"
                : "rounded-lg p-2 mt-2 animate-in slide-in-from-top-2 duration-200";
            builder.AddMarkupContent(1110, "\r\n\r\n                ");
            // The wrapper exists only when at least one section is open, so a card with both
            // closed adds nothing beyond the optional buttons.
            if (showCharts || showImaging)
            {
                builder.AddMarkupContent(1111, "\r\n                    ");
                builder.OpenElement(1112, "div");
                builder.AddAttribute(1113, "class", compactGridClass);
                builder.AddMarkupContent(1114, "\r\n                        ");
                if (showCharts)
                {
                    builder.AddMarkupContent(1115, "\r\n                            ");
                    builder.OpenElement(1116, "div");
                    builder.AddAttribute(1117, "class", compactPanelClass);
                    builder.AddMarkupContent(1118, "\r\n                                ");
                    builder.OpenElement(1119, "div");
                    builder.AddAttribute(1120, "class", "mb-2 flex items-center justify-between gap-2");
                    builder.AddMarkupContent(1121, "<h4 class=\"text-sm font-medium text-gray-900 dark:text-gray-100\">Visibility</h4>\n                            ");
                    builder.OpenComponent<SfButton>(1122);
                    builder.AddComponentParameter(1123, "IconCss", "e-icons e-close");
                    builder.AddComponentParameter(1124, "CssClass", "am-action-btn am-action-btn--icon");
                    // The close icon calls the same ToggleChartExpanded as the other chart
                    // toggles, so it collapses the chart through the shared flag.
                    builder.AddComponentParameter(1125, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleChartExpanded()))));
                    builder.AddComponentParameter(1126, "Title", localizer["HideChart"]);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(1127, "\n                                ");
                    // While _isLoadingChart is set, a spinner stands in for the chart, so no
                    // LazyAltitudeChart instance exists yet.
                    if (_isLoadingChart)
                    {
                        builder.AddMarkupContent(1128, "<div class=\"flex items-center justify-center py-6\"><div class=\"animate-spin rounded-full h-5 w-5 border-b-2 border-blue-500\"></div>\n                                <span class=\"ml-2 text-xs text-gray-500\">Loading chart...</span></div>");
                    }
                    else
                    {
                        builder.AddMarkupContent(1129, "\n                                ");
                        builder.OpenComponent<LazyAltitudeChart>(1130);
                        builder.AddComponentParameter(1131, "DeepSkyObject", DeepSkyObject);
                        builder.AddComponentParameter(1132, "Observatory", EffectiveObservatory);
                        builder.AddComponentParameter(1133, "StartTime", ChartStartTime);
                        builder.AddComponentParameter(1134, "EndTime", ChartEndTime);
                        builder.AddComponentParameter(1135, "Height", ChartHeight);
                        builder.AddComponentParameter(1136, "ShowMoonData", ShowMoonData);
                        builder.AddComponentParameter(1137, "ShowMoonDistance", ShowMoonDistance);
                        // ChartData prefers _localChartData and falls back to the ChartData
                        // parameter when the local copy is null.
                        builder.AddComponentParameter(1138, "ChartData", _localChartData ?? ChartData);
                        builder.AddComponentParameter(1139, "FilterProfilesByName", FilterProfilesByName);
                        builder.AddComponentParameter(1140, "ChartTitle", "Visibility");
                        // This collapsible chart passes LoadThreshold 0.2 and LoadDelayMs 200. The
                        // always-open chart below passes 0.1 and 100. Both set
                        // KeepLoadedOnceVisible and ExcludeUnmappedFiltersFromObservability.
                        builder.AddComponentParameter(1141, "LoadThreshold", 0.2);
                        builder.AddComponentParameter(1142, "LoadDelayMs", 200);
                        builder.AddComponentParameter(1143, "KeepLoadedOnceVisible", true);
                        builder.AddComponentParameter(1144, "ExcludeUnmappedFiltersFromObservability", true);
                        // The key ties the chart instance to ChartInstanceKey. While the key stays
                        // the same, Blazor updates the existing chart's parameters. When it
                        // changes, the old chart is disposed and a new one is created.
                        builder.SetKey(ChartInstanceKey);
                        builder.CloseComponent();
                        builder.AddMarkupContent(1145, "\n                                ");
                    }

                    builder.AddMarkupContent(1146, "\r\n                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1147, "\r\n                        ");
                }

                builder.AddMarkupContent(1148, "\r\n\r\n                        ");
                if (showImaging)
                {
                    builder.AddMarkupContent(1149, "\r\n                            ");
                    builder.OpenElement(1150, "div");
                    builder.AddAttribute(1151, "class", compactPanelClass);
                    builder.AddMarkupContent(1152, "\r\n                                ");
                    builder.OpenElement(1153, "div");
                    builder.AddAttribute(1154, "class", "mb-2 flex items-center justify-between gap-2");
                    builder.AddMarkupContent(1155, "\r\n                                    ");
                    builder.OpenElement(1156, "h4");
                    builder.AddAttribute(1157, "class", "text-sm font-medium text-gray-900 dark:text-gray-100");
                    builder.AddContent(1158, localizer["ImagingPossibilities"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(1159, "\n                                ");
                    builder.OpenComponent<SfButton>(1160);
                    builder.AddComponentParameter(1161, "IconCss", "e-icons e-close");
                    builder.AddComponentParameter(1162, "CssClass", "am-action-btn am-action-btn--icon");
                    // This close button shares ToggleImagingExpanded with the other imaging
                    // toggles.
                    builder.AddComponentParameter(1163, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => ToggleImagingExpanded()))));
                    builder.AddComponentParameter(1164, "Title", localizer["HideImaging"]);
                    builder.CloseComponent();
                    builder.AddMarkupContent(1165, "\n                                ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1166, "\n                                ");
                    // The Load Imaging button appears only under manual loading, when nothing is
                    // loading and no data exists yet. In every other case ImagingPossibilitiesCard
                    // is rendered with IsLoading and whatever data there is, which can still be
                    // null when manual loading is off.
                    if (UseManualImagingLoad && !IsLoadingImagingPossibilities && ImagingPossibilities == null)
                    {
                        builder.AddMarkupContent(1167, "\n                                    ");
                        builder.OpenElement(1168, "div");
                        builder.AddAttribute(1169, "class", "flex justify-center py-4");
                        builder.AddMarkupContent(1170, "\n                                        ");
                        builder.OpenComponent<SfButton>(1171);
                        builder.AddComponentParameter(1172, "CssClass", "am-action-btn am-action-btn--primary");
                        builder.AddComponentParameter(1173, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => LoadImagingPossibilities()))));
                        // ChildContent is a RenderFragment with its own builder, so its sequence
                        // numbers belong to that fragment.
                        builder.AddComponentParameter(1174, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                            __builder2.AddMarkupContent(1175, "\n                                    Load Imaging\n                                ");
                        }));
                        builder.CloseComponent();
                        builder.AddMarkupContent(1176, "\n                                    ");
                        builder.CloseElement();
                        builder.AddMarkupContent(1177, "\n                                ");
                    }
                    else
                    {
                        builder.AddMarkupContent(1178, "\n                                    ");
                        builder.OpenComponent<ImagingPossibilitiesCard>(1179);
                        builder.AddComponentParameter(1180, "ImagingPossibilities", ImagingPossibilities);
                        builder.AddComponentParameter(1181, "ChartObjectType", Target.ObjectType);
                        builder.AddComponentParameter(1182, "IsLoading", IsLoadingImagingPossibilities);
                        // The card always renders the imaging card in its compact form, in both
                        // layouts and both observatory branches.
                        builder.AddComponentParameter(1183, "CompactMode", true);
                        builder.AddComponentParameter(1184, "ShowLoadFullYearButton", ShowLoadFullYearButton);
                        // Full-year loading reports only the target's Id. A picked date is raised
                        // as a (Target, date) tuple through OnImagingDateSelected, and the card
                        // loads neither itself.
                        builder.AddComponentParameter(1185, "OnLoadFullYear", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ((Func<Task>)(() => OnLoadFullYear.InvokeAsync(Target.Id)))));
                        builder.AddComponentParameter(1186, "OnDateSelected", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DateTime>(this, ((Func<DateTime, Task>)((date) => OnImagingDateSelected.InvokeAsync((Target, date))))));
                        builder.CloseComponent();
                        builder.AddMarkupContent(1187, "\n                                ");
                    }

                    builder.AddMarkupContent(1188, "\r\n                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1189, "\r\n                        ");
                }

                builder.AddMarkupContent(1190, "\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(1191, "\r\n                ");
            }

            builder.AddMarkupContent(1192, "\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(1193, "\r\n        ");
        }
        else if (EffectiveObservatory != null && !CompactMode && (ShowCharts || ShowImagingPossibilities))
        {
            builder.AddMarkupContent(1194, "\r\n            ");
            builder.OpenElement(1195, "div");
            builder.AddAttribute(1196, "class", "px-4 pb-4");
            builder.AddMarkupContent(1197, "\r\n                ");
            if (ShowCharts)
            {
                builder.AddMarkupContent(1198, "\r\n                    ");
                builder.OpenElement(1199, "div");
                builder.AddAttribute(1200, "class", "rounded-lg p-2");
                builder.AddMarkupContent(1201, "\n                        ");
                builder.OpenComponent<LazyAltitudeChart>(1202);
                builder.AddComponentParameter(1203, "DeepSkyObject", DeepSkyObject);
                builder.AddComponentParameter(1204, "Observatory", EffectiveObservatory);
                builder.AddComponentParameter(1205, "StartTime", ChartStartTime);
                builder.AddComponentParameter(1206, "EndTime", ChartEndTime);
                builder.AddComponentParameter(1207, "Height", ChartHeight);
                builder.AddComponentParameter(1208, "ShowMoonData", ShowMoonData);
                builder.AddComponentParameter(1209, "ShowMoonDistance", ShowMoonDistance);
                builder.AddComponentParameter(1210, "ChartData", _localChartData ?? ChartData);
                builder.AddComponentParameter(1211, "FilterProfilesByName", FilterProfilesByName);
                builder.AddComponentParameter(1212, "ChartTitle", "Visibility");
                builder.AddComponentParameter(1213, "LoadThreshold", 0.1);
                builder.AddComponentParameter(1214, "LoadDelayMs", 100);
                builder.AddComponentParameter(1215, "KeepLoadedOnceVisible", true);
                builder.AddComponentParameter(1216, "ExcludeUnmappedFiltersFromObservability", true);
                // The same ChartInstanceKey governs reuse of this chart instance.
                builder.SetKey(ChartInstanceKey);
                builder.CloseComponent();
                builder.AddMarkupContent(1217, "\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(1218, "\r\n                ");
            }

            builder.AddMarkupContent(1219, "\r\n\r\n                ");
            if (ShowImagingPossibilities)
            {
                builder.AddMarkupContent(1220, "\r\n                    ");
                builder.OpenElement(1221, "div");
                // The imaging panel takes mt-2 only when a chart sits above it.
                builder.AddAttribute(1222, "class", "border border-gray-200 dark:border-gray-600 rounded-lg p-2 " + (ShowCharts ? "mt-2" : ""));
                builder.AddMarkupContent(1223, "\n                        ");
                builder.OpenElement(1224, "h4");
                builder.AddAttribute(1225, "class", "text-sm font-medium text-gray-900 dark:text-gray-100 mb-2");
                builder.AddContent(1226, localizer["ImagingPossibilities"]);
                builder.CloseElement();
                builder.AddMarkupContent(1227, "\r\n                        ");
                // The manual-load rule and the imaging card wiring match the collapsible branch
                // exactly.
                if (UseManualImagingLoad && !IsLoadingImagingPossibilities && ImagingPossibilities == null)
                {
                    builder.AddMarkupContent(1228, "\n                            ");
                    builder.OpenElement(1229, "div");
                    builder.AddAttribute(1230, "class", "flex justify-center py-4");
                    builder.AddMarkupContent(1231, "\n                                ");
                    builder.OpenComponent<SfButton>(1232);
                    builder.AddComponentParameter(1233, "CssClass", "am-action-btn am-action-btn--primary");
                    builder.AddComponentParameter(1234, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ((Func<Task>)(() => LoadImagingPossibilities()))));
                    builder.AddComponentParameter(1235, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                        __builder2.AddMarkupContent(1236, "\n                                Load Imaging\n                            ");
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(1237, "\n                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(1238, "\n                        ");
                }
                else
                {
                    builder.AddMarkupContent(1239, "\n                            ");
                    builder.OpenComponent<ImagingPossibilitiesCard>(1240);
                    builder.AddComponentParameter(1241, "ImagingPossibilities", ImagingPossibilities);
                    builder.AddComponentParameter(1242, "ChartObjectType", Target.ObjectType);
                    builder.AddComponentParameter(1243, "IsLoading", IsLoadingImagingPossibilities);
                    builder.AddComponentParameter(1244, "CompactMode", true);
                    builder.AddComponentParameter(1245, "ShowLoadFullYearButton", ShowLoadFullYearButton);
                    builder.AddComponentParameter(1246, "OnLoadFullYear", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ((Func<Task>)(() => OnLoadFullYear.InvokeAsync(Target.Id)))));
                    builder.AddComponentParameter(1247, "OnDateSelected", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DateTime>(this, ((Func<DateTime, Task>)((date) => OnImagingDateSelected.InvokeAsync((Target, date))))));
                    builder.CloseComponent();
                    builder.AddMarkupContent(1248, "\n                        ");
                }

                builder.AddMarkupContent(1249, "\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(1250, "\r\n                ");
            }

            builder.AddMarkupContent(1251, "\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(1252, "\r\n        ");
        }
        else if (EffectiveObservatory == null)
        {
            builder.AddMarkupContent(1253, "\r\n            ");
            builder.OpenElement(1254, "div");
            builder.AddAttribute(1255, "class", "px-4 pb-4");
            builder.AddMarkupContent(1256, "\n                ");
            builder.OpenElement(1257, "div");
            builder.AddAttribute(1258, "class", "border border-gray-200 dark:border-gray-600 rounded-lg p-4 text-center text-gray-500 dark:text-gray-400");
            builder.AddMarkupContent(1259, "<i class=\"e-icons e-info text-2xl mb-2\"></i>\r\n                ");
            builder.OpenElement(1260, "p");
            builder.AddAttribute(1261, "class", "text-sm");
            builder.AddContent(1262, localizer["NoObservatorySelected"]);
            builder.CloseElement();
            builder.AddMarkupContent(1263, "\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(1264, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(1265, "\r\n        ");
        }

        builder.AddMarkupContent(1266, "\r\n    ");
        builder.CloseElement();
        builder.AddMarkupContent(1267, "\r\n");
        // The dialog is rendered for every mosaic target, after the card root rather than inside
        // it, and stays in the tree while hidden. IsVisible and IsVisibleChanged bind it to
        // _showMosaicPanelsDialog.
        if (Target.IsMosaic)
        {
            builder.AddMarkupContent(1268, "\r\n");
            builder.OpenComponent<MosaicPanelsDialog>(1269);
            builder.AddComponentParameter(1270, "TargetName", Target.Name);
            builder.AddComponentParameter(1271, "TargetRA", Target.RightAscension);
            builder.AddComponentParameter(1272, "TargetDec", Target.Declination);
            // As on the card, a null PA is passed to the dialog as 0.
            builder.AddComponentParameter(1273, "TargetPA", Target.PA ?? 0.0);
            builder.AddComponentParameter(1274, "MosaicPanelsX", Target.MosaicPanelsX);
            builder.AddComponentParameter(1275, "MosaicPanelsY", Target.MosaicPanelsY);
            // The dialog takes the overlap as an int, so the value is converted with an explicit
            // cast.
            builder.AddComponentParameter(1276, "MosaicOverlapPercent", (int)Target.MosaicOverlapPercent);
            builder.AddComponentParameter(1277, "MosaicUseRotator", Target.MosaicUseRotator);
            // The dialog receives a one-item list holding the target's EquipmentId, and with the
            // equipment selector hidden it stays on that equipment. The list is new on every
            // render, and Blazor treats a reference-type parameter like this as changed, so the
            // dialog re-renders whenever the card does.
            builder.AddComponentParameter(1278, "AssignedEquipmentIds", new List<Guid> { Target.EquipmentId });
            builder.AddComponentParameter(1279, "ObservatoryId", (Guid?)Target.ObservatoryId);
            builder.AddComponentParameter(1280, "HideEquipmentSelector", true);
            builder.AddComponentParameter(1281, "IsVisible", _showMosaicPanelsDialog);
            // The lambda stores the visibility the dialog reports, and EventCallback then
            // re-renders the card so that IsVisible carries the new value back.
            builder.AddComponentParameter(1282, "IsVisibleChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _showMosaicPanelsDialog = __value, _showMosaicPanelsDialog));
            builder.CloseComponent();
            builder.AddMarkupContent(1283, "\r\n");
        }
    }
}

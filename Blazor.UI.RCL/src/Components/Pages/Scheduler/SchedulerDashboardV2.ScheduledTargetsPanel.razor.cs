/*
 * Builds the scheduled-targets panel of the scheduler dashboard as a hand-written RenderFragment,
 * without Razor markup. At render time it picks one of three states: a prompt to pick a client, a
 * warning when the client lacks an observatory or equipment, or the full panel. The full panel has
 * a header with selection and action buttons, a toolbar for view mode and display toggles,
 * search/filter/sort/group controls, and a content area showing a loading message, a tree view, or
 * a paged list view. All state is read from fields shared with the other parts of the partial
 * class. Every callback is created with this component as receiver, so Blazor re-renders the
 * dashboard after each handler runs.
 */
namespace Blazor.UI.RCL.Components.Pages.Scheduler;

using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.DTO;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Scheduler;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.Charts; 
using Syncfusion.Blazor.Popups;
using Blazor.Model.Enums;
using MouseArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using CheckBoxChangeArgs = Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>;
using TextInputArgs = Syncfusion.Blazor.Inputs.InputEventArgs;

public partial class SchedulerDashboardV2 : ApplicationComponentBase, IAsyncDisposable
{
    #region Target Management

    /// <summary>
    /// Returns a fragment rather than rendering directly, so the dashboard can drop the panel
    /// anywhere in its layout. The sequence numbers below are fixed literals, unique within each
    /// builder, and rise in source order; the render-tree diff matches frames by them, so reusing
    /// or reordering them would make the diff patch the wrong elements.
    /// </summary>
    private RenderFragment RenderScheduledTargets()
    {
        // The lambda captures this and reads the fields only when Blazor invokes it, so each
        // render shows the values current at that moment, not those at the time
        // RenderScheduledTargets was called.
        return builder =>
        {
            // Outer padding wrapper shared by all three states; closed by the final CloseElement
            // at the end of the lambda.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-2");

            // With no client selected there is nothing to load, so only the "select a client"
            // placeholder is rendered and the rest of the panel is skipped.
            if (!_selectedClientId.HasValue)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "bg-gray-50 dark:bg-gray-800 border border-gray-200 dark:border-gray-700 rounded-lg p-8 text-center");
                builder.AddMarkupContent(4, "<i class=\"bi bi-pc-display text-4xl text-gray-400 mb-4\"></i>");
                builder.OpenElement(5, "h5");
                builder.AddAttribute(6, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-2");
                builder.AddContent(7, localizer["SelectClient"].Value);
                builder.CloseElement();
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "text-gray-600 dark:text-gray-400");
                builder.AddContent(10, localizer["PleaseSelectClient"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_selectedObservatory == null || _selectedEquipment == null)
            {
                // The client is selected but lacks an observatory or equipment; both are needed
                // because the views below take the observatory for charts, so a warning card is
                // rendered instead of the panel.
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "bg-yellow-50 dark:bg-yellow-900/20 border border-yellow-200 dark:border-yellow-700 rounded-lg p-8 text-center");
                builder.AddMarkupContent(13, "<i class=\"bi bi-exclamation-triangle text-4xl text-yellow-500 mb-4\"></i>");
                builder.OpenElement(14, "h5");
                builder.AddAttribute(15, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-2");
                builder.AddContent(16, localizer["ClientNotConfigured"].Value);
                builder.CloseElement();
                builder.OpenElement(17, "p");
                builder.AddAttribute(18, "class", "text-gray-600 dark:text-gray-400");
                builder.AddContent(19, localizer["ClientMissingObservatoryOrEquipment"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Header
                builder.OpenElement(20, "div");
                // Header row stacks vertically on small screens and becomes a single row from the
                // sm breakpoint up.
                builder.AddAttribute(21, "class", "flex flex-col sm:flex-row justify-between items-start sm:items-center gap-4 mb-4");
                builder.OpenElement(22, "h6");
                builder.AddAttribute(23, "class", "text-lg font-semibold text-gray-900 dark:text-white");
                builder.AddContent(24, localizer["ScheduledTargets"].Value);
                builder.AddContent(25, " (");
                // The count comes from _displayedTargets, the full list that is also passed as
                // TotalCount to the pagination below, not _pagedTargets, so the header shows the
                // total across all pages, for example "(42)" while the page holds 20.
                builder.AddContent(26, _displayedTargets.Count);
                builder.AddContent(27, ")");
                builder.CloseElement();

                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "flex flex-wrap items-center gap-2");

                builder.OpenComponent<SfCheckBox<bool>>(30);
                // Checked and Indeterminate are recomputed on every render from the current
                // selection, which gives the select-all box three visual states: none, some, or
                // all targets selected.
                builder.AddComponentParameter(31, "Checked", IsAllSelected());
                builder.AddComponentParameter(32, "Indeterminate", IsPartiallySelected());
                builder.AddComponentParameter(33, "CssClass", "e-bigger");
                builder.AddComponentParameter(34, "Label", localizer["SelectAll"].Value);
                // HandleSelectAllChanged receives the Syncfusion change args, which carry the new
                // checked value chosen by the user.
                builder.AddComponentParameter(35, "ValueChange", EventCallback.Factory.Create<CheckBoxChangeArgs>(this, HandleSelectAllChanged));
                builder.CloseComponent();

                // Bulk actions appear only while at least one target is selected, so an empty
                // selection never offers a delete.
                if (_selectedTargets.Any())
                {
                    builder.OpenComponent<SfButton>(36);
                    builder.AddComponentParameter(37, "IconCss", "e-icons e-trash");
                    builder.AddComponentParameter(38, "CssClass", "e-danger e-outline");
                    // Wrapping the method group in Func<Task> picks the overload that ignores the
                    // mouse args and awaits the asynchronous handler, so the re-render comes after
                    // the deletion finishes.
                    builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Func<Task>(HandleBulkDelete)));
                    // The label interpolates the localized word with the selection size, for
                    // example three selected targets give "Delete (3)".
                    builder.AddComponentParameter(40, "Content", $"{localizer["Delete"]} ({_selectedTargets.Count})");
                    builder.CloseComponent();

                    builder.OpenComponent<SfButton>(41);
                    builder.AddComponentParameter(42, "IconCss", "e-icons e-close");
                    builder.AddComponentParameter(43, "CssClass", "e-outline");
                    // ClearSelection is synchronous, so it is wrapped as an Action; the bulk
                    // buttons disappear on the next render once the selection is empty.
                    builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(ClearSelection)));
                    builder.AddComponentParameter(45, "Content", localizer["Clear"].Value);
                    builder.CloseComponent();
                }

                builder.OpenComponent<SfButton>(46);
                builder.AddComponentParameter(47, "IconCss", "e-icons e-plus");
                builder.AddComponentParameter(48, "CssClass", "e-primary");
                // Opening the create dialog is asynchronous and is awaited through the Func<Task>
                // overload.
                builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Func<Task>(ShowCreateTargetDialog)));
                builder.AddComponentParameter(50, "Content", localizer["AddTarget"].Value);
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(51);
                builder.AddComponentParameter(52, "IconCss", "e-icons e-settings");
                builder.AddComponentParameter(53, "CssClass", "e-outline");
                // Template management is synchronous and takes no event data.
                builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(ShowManageTemplatesDialog)));
                builder.AddComponentParameter(55, "Content", localizer["ManageTemplates"].Value);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();

                // Toolbar
                builder.OpenElement(56, "div");
                // Toolbar for view mode and display options; it is always shown, unlike the
                // search/filter row below, which is hidden in tree view.
                builder.AddAttribute(57, "class", "flex flex-wrap gap-3 items-center mb-4");

                // View Mode Toggle
                builder.OpenComponent<SfButton>(58);
                // The three mode buttons write the strings "normal", "compact" and "tree" into
                // _targetViewMode, and the comparisons further down test for exactly these
                // literals, so any new or renamed mode must match in both places.
                builder.AddComponentParameter(59, "CssClass", GetViewModeButtonClass("normal"));
                builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(() => SetViewMode("normal"))));
                builder.AddComponentParameter(61, "Content", localizer["Cards"].Value);
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(62);
                builder.AddComponentParameter(63, "CssClass", GetViewModeButtonClass("compact"));
                builder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(() => SetViewMode("compact"))));
                builder.AddComponentParameter(65, "Content", localizer["Compact"].Value);
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(66);
                builder.AddComponentParameter(67, "CssClass", GetViewModeButtonClass("tree"));
                builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(() => SetViewMode("tree"))));
                builder.AddComponentParameter(69, "Content", localizer["Tree"].Value);
                builder.CloseComponent();

                // The image toggle is left out in tree view because HideImages is passed only to
                // the list view.
                if (_targetViewMode != "tree")
                {
                    builder.OpenComponent<SfButton>(70);
                    builder.AddComponentParameter(71, "CssClass", GetImageToggleButtonClass());
                    builder.AddComponentParameter(72, "IconCss", "e-icons e-image");
                    builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(ToggleImagesVisibility)));
                    // The label names the action, not the state: when images are hidden the button
                    // offers "show".
                    builder.AddComponentParameter(74, "Content", _hideImages ? localizer["ShowImage"].Value : localizer["HideImage"].Value);
                    builder.CloseComponent();
                }

                // The chart and imaging checkboxes appear only in card mode; compact mode forces
                // both options on when passing them to the list view, so toggling them there would
                // have no effect.
                if (_targetViewMode == "normal")
                {
                    // Show Charts Toggle
                    builder.OpenComponent<SfCheckBox<bool>>(75);
                    builder.AddComponentParameter(76, "Label", localizer["AltitudeChart"].Value);
                    // ValueChange forwards the new value to OnShowChartsChanged for its follow-up
                    // work, while CheckedChanged and CheckedExpression give the same two-way
                    // binding on _showCharts that @bind-Checked would generate in Razor.
                    builder.AddComponentParameter(77, "ValueChange", EventCallback.Factory.Create<CheckBoxChangeArgs>(this, new Func<CheckBoxChangeArgs, Task>(async e => await OnShowChartsChanged(e.Checked))));
                    builder.AddComponentParameter(78, "Checked", _showCharts);
                    builder.AddComponentParameter(79, "CheckedChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(value => _showCharts = value)));
                    builder.AddComponentParameter(80, "CheckedExpression", (Expression<Func<bool>>)(() => _showCharts));
                    builder.CloseComponent();

                    builder.OpenComponent<SfCheckBox<bool>>(81);
                    builder.AddComponentParameter(82, "Label", localizer["ImagingPossibilities"].Value);
                    // Same binding pattern as the chart toggle, this time for
                    // _showImagingPossibilities and its change handler.
                    builder.AddComponentParameter(83, "ValueChange", EventCallback.Factory.Create<CheckBoxChangeArgs>(this, new Func<CheckBoxChangeArgs, Task>(async e => await OnShowImagingPossibilitiesChanged(e.Checked))));
                    builder.AddComponentParameter(84, "Checked", _showImagingPossibilities);
                    builder.AddComponentParameter(85, "CheckedChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(value => _showImagingPossibilities = value)));
                    builder.AddComponentParameter(86, "CheckedExpression", (Expression<Func<bool>>)(() => _showImagingPossibilities));
                    builder.CloseComponent();
                }

                builder.CloseElement();

                // Search, Filter, Sort (not in tree view)
                if (_targetViewMode != "tree")
                {
                    builder.OpenElement(87, "div");
                    // items-end aligns the bottom edges of the labelled controls, so unlabelled
                    // buttons get an empty label to match their height.
                    builder.AddAttribute(88, "class", "flex flex-wrap gap-3 items-end mb-4");

                    // Refresh
                    builder.OpenElement(89, "div");
                    // The non-breaking space keeps this label at full line height, so the refresh
                    // button lines up with the search box and dropdowns.
                    builder.AddMarkupContent(90, "<label class=\"text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block\">&nbsp;</label>");
                    builder.OpenComponent<SfButton>(91);
                    builder.AddComponentParameter(92, "CssClass", "e-outline");
                    builder.AddComponentParameter(93, "IconCss", "e-icons e-refresh");
                    builder.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Func<Task>(RefreshData)));
                    builder.AddComponentParameter(95, "Title", localizer["RefreshData"]);
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Search
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "flex-1 min-w-[200px]");
                    builder.OpenElement(98, "label");
                    builder.AddAttribute(99, "class", "text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block");
                    builder.AddContent(100, localizer["Search"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<SfTextBox>(101);
                    builder.AddComponentParameter(102, "Placeholder", localizer["SearchTargets"].Value);
                    // Input fires on each keystroke, not only when the box loses focus, so
                    // OnSearchInput sees every partial search term.
                    builder.AddComponentParameter(103, "Input", EventCallback.Factory.Create<TextInputArgs>(this, new Action<TextInputArgs>(OnSearchInput)));
                    builder.AddComponentParameter(104, "CssClass", "e-outline w-full");
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Status Filter
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "min-w-[140px]");
                    builder.OpenElement(107, "label");
                    builder.AddAttribute(108, "class", "text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block");
                    builder.AddContent(109, localizer["Status"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<SfDropDownList<string, string>>(110);
                    // The options list is cast to the element type of the dropdown, here
                    // IEnumerable<string>, to match its DataSource parameter.
                    builder.AddComponentParameter(111, "DataSource", (IEnumerable<string>)_statusFilterOptions);
                    builder.AddComponentParameter(112, "Placeholder", localizer["AllStatuses"].Value);
                    builder.AddComponentParameter(113, "CssClass", "e-outline w-full");
                    // Value, ValueChanged and ValueExpression reproduce @bind-Value, keeping
                    // _targetStatusFilter in sync with the selection.
                    builder.AddComponentParameter(114, "Value", _targetStatusFilter);
                    builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => _targetStatusFilter = value)));
                    builder.AddComponentParameter(116, "ValueExpression", (Expression<Func<string>>)(() => _targetStatusFilter));
                    // Syncfusion dropdowns take their event handlers from a DropDownListEvents
                    // child component, so that child is supplied through the ChildContent fragment
                    // rather than as a direct parameter.
                    builder.AddAttribute(117, "ChildContent", (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<DropDownListEvents<string, string>>(118);
                        // OnStatusFilterChanged receives the full Syncfusion change args,
                        // including the new value.
                        inner.AddComponentParameter(119, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>(this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>(OnStatusFilterChanged)));
                        inner.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Sort Field
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "min-w-[140px]");
                    builder.OpenElement(122, "label");
                    builder.AddAttribute(123, "class", "text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block");
                    builder.AddContent(124, localizer["SortBy"].Value);
                    builder.CloseElement();
                    // The dropdown is typed by the ScheduledTargetSortField enum for both value
                    // and item, so the bound value is the enum member itself.
                    builder.OpenComponent<SfDropDownList<ScheduledTargetSortField, ScheduledTargetSortField>>(125);
                    builder.AddComponentParameter(126, "DataSource", (IEnumerable<ScheduledTargetSortField>)_sortFieldOptions);
                    builder.AddComponentParameter(127, "CssClass", "e-outline w-full");
                    builder.AddComponentParameter(128, "Value", _currentSortField);
                    // ValueChanged stores the chosen enum member directly in _currentSortField,
                    // and OnSortFieldChanged, attached through the events child below, also
                    // receives the change.
                    builder.AddComponentParameter(129, "ValueChanged", EventCallback.Factory.Create<ScheduledTargetSortField>(this, new Action<ScheduledTargetSortField>(value => _currentSortField = value)));
                    builder.AddComponentParameter(130, "ValueExpression", (Expression<Func<ScheduledTargetSortField>>)(() => _currentSortField));
                    builder.AddAttribute(131, "ChildContent", (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<DropDownListEvents<ScheduledTargetSortField, ScheduledTargetSortField>>(132);
                        inner.AddComponentParameter(133, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>(this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>(OnSortFieldChanged)));
                        inner.CloseComponent();
                        inner.OpenComponent<DropDownListTemplates<ScheduledTargetSortField>>(134);
                        // RenderFragment<T> is a function from the item to a fragment: context is
                        // the enum value and item is the builder that renders it.
                        // GetSortFieldDisplayName provides the text shown in the list instead of
                        // the raw enum member name.
                        inner.AddAttribute(135, "ItemTemplate", (RenderFragment<ScheduledTargetSortField>)(context => item =>
                        {
                            item.AddContent(136, GetSortFieldDisplayName(context));
                        }));
                        inner.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Sort Direction
                    builder.OpenElement(137, "div");
                    builder.AddMarkupContent(138, "<label class=\"text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block\">&nbsp;</label>");
                    builder.OpenComponent<SfButton>(139);
                    // Class and icon are both derived from the current direction, so the button
                    // changes look each time it is clicked.
                    builder.AddComponentParameter(140, "CssClass", GetSortDirectionButtonClass());
                    builder.AddComponentParameter(141, "IconCss", GetSortDirectionIcon());
                    builder.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseArgs>(this, new Action(ToggleSortDirection)));
                    // The tooltip names the current direction: ascending while _sortAscending is
                    // true.
                    builder.AddComponentParameter(143, "Title", _sortAscending ? localizer["Ascending"] : localizer["Descending"]);
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Card GroupBy
                    builder.OpenElement(144, "div");
                    builder.AddAttribute(145, "class", "min-w-[140px]");
                    builder.OpenElement(146, "label");
                    builder.AddAttribute(147, "class", "text-xs font-medium text-gray-700 dark:text-gray-300 mb-1 block");
                    builder.AddContent(148, localizer["GroupBy"].Value);
                    builder.CloseElement();
                    // Grouping uses the TargetGroupByOption enum; the chosen value is passed as
                    // GroupBy to the list view, which groups its cards by it.
                    builder.OpenComponent<SfDropDownList<Blazor.Model.Enums.TargetGroupByOption, Blazor.Model.Enums.TargetGroupByOption>>(149);
                    builder.AddComponentParameter(150, "DataSource", (IEnumerable<Blazor.Model.Enums.TargetGroupByOption>)_cardGroupByOptions);
                    builder.AddComponentParameter(151, "CssClass", "e-outline w-full");
                    builder.AddComponentParameter(152, "Value", _targetGroupBy);
                    builder.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<Blazor.Model.Enums.TargetGroupByOption>(this, new Action<Blazor.Model.Enums.TargetGroupByOption>(value => _targetGroupBy = value)));
                    builder.AddComponentParameter(154, "ValueExpression", (Expression<Func<Blazor.Model.Enums.TargetGroupByOption>>)(() => _targetGroupBy));
                    builder.AddAttribute(155, "ChildContent", (RenderFragment)(inner =>
                    {
                        inner.OpenComponent<DropDownListEvents<Blazor.Model.Enums.TargetGroupByOption, Blazor.Model.Enums.TargetGroupByOption>>(156);
                        // OnCardGroupByChanged is attached through the events child, in the same
                        // way as the status and sort dropdowns.
                        inner.AddComponentParameter(157, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Blazor.Model.Enums.TargetGroupByOption, Blazor.Model.Enums.TargetGroupByOption>>(this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Blazor.Model.Enums.TargetGroupByOption, Blazor.Model.Enums.TargetGroupByOption>>(OnCardGroupByChanged)));
                        inner.CloseComponent();
                        inner.OpenComponent<DropDownListTemplates<Blazor.Model.Enums.TargetGroupByOption>>(158);
                        inner.AddAttribute(159, "ItemTemplate", (RenderFragment<Blazor.Model.Enums.TargetGroupByOption>)(context => item =>
                        {
                            // GetCardGroupByDisplayName supplies each option's display text.
                            item.AddContent(160, GetCardGroupByDisplayName(context));
                        }));
                        inner.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // Content
                builder.OpenElement(161, "div");
                builder.AddAttribute(162, "id", "sched-targets-container");

                // Loading takes precedence over both views, so neither the tree nor the list is
                // rendered with half-loaded data.
                if (_isLoadingTargets)
                {
                    builder.OpenElement(163, "div");
                    builder.AddAttribute(164, "class", "flex items-center justify-center py-8 text-gray-500 dark:text-gray-400");
                    builder.AddMarkupContent(165, "<i class=\"bi bi-arrow-repeat animate-spin mr-2\"></i>");
                    builder.OpenElement(166, "span");
                    builder.AddContent(167, localizer["LoadingTargets"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (_targetViewMode == "tree")
                {
                    // The tree view gets the whole of _displayedTargets and no pagination is
                    // rendered in this branch, so all displayed targets appear at once in tree
                    // mode.
                    builder.OpenComponent<ScheduledTargetTreeView>(168);
                    builder.AddComponentParameter(169, "Targets", _displayedTargets);
                    // _focusedTargetId tells the tree which node to highlight.
                    builder.AddComponentParameter(170, "HighlightedTargetId", _focusedTargetId);
                    builder.AddComponentParameter(171, "OnTargetEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleEditTarget)));
                    builder.AddComponentParameter(172, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleViewInSkyAtlas)));
                    // The captured-images callback carries a tuple of the target and an optional
                    // number, and is awaited through the Func overload.
                    builder.AddComponentParameter(173, "OnViewCapturedImages", EventCallback.Factory.Create<(ScheduledTargetDto, int?)>(this, new Func<(ScheduledTargetDto, int?), Task>(HandleViewCapturedImagesWithPanel)));
                    builder.AddComponentParameter(174, "OnEditImagingGoals", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleEditImagingGoals)));
                    builder.AddComponentParameter(175, "OnDelete", EventCallback.Factory.Create<Guid>(this, new Action<Guid>(HandleDeleteTargetById)));
                    builder.AddComponentParameter(176, "Observatory", _selectedObservatory);
                    // The profile lookup is a plain Func, not an EventCallback, so the tree can
                    // call it during its own render to fetch data without triggering a re-render
                    // of this component.
                    builder.AddComponentParameter(177, "GetFilterProfilesByNameForTarget", new Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>>(GetChartFilterProfilesForTarget));
                    // The untyped EventCallback overload is used because the refresh request
                    // carries no argument.
                    builder.AddComponentParameter(178, "OnRefresh", EventCallback.Factory.Create(this, new Func<Task>(RefreshTargets)));
                    builder.CloseComponent();
                }
                else
                {
                    // Card and compact modes share one list view: it receives only the current
                    // page, _pagedTargets, while the pagination component below works on the
                    // totals of _displayedTargets.
                    builder.OpenComponent<ScheduledTargetListView>(179);
                    builder.AddComponentParameter(180, "Targets", _pagedTargets);
                    builder.AddComponentParameter(181, "GroupBy", _targetGroupBy);
                    builder.AddComponentParameter(182, "OnEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleEditTarget)));
                    builder.AddComponentParameter(183, "OnDelete", EventCallback.Factory.Create<Guid>(this, new Action<Guid>(HandleDeleteTargetById)));
                    builder.AddComponentParameter(184, "OnViewSessions", EventCallback.Factory.Create<Guid>(this, new Action<Guid>(HandleViewSessions)));
                    builder.AddComponentParameter(185, "OnViewCaptures", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleViewCaptures)));
                    builder.AddComponentParameter(186, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleViewInSkyAtlas)));
                    builder.AddComponentParameter(187, "OnTargetUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleTargetUpdated)));
                    // Multi-select is always on here; each checkbox toggle comes back through
                    // HandleTargetSelected as a (target id, selected) pair, which feeds the
                    // selection used by the header's select-all and bulk buttons.
                    builder.AddComponentParameter(188, "IsMultiSelectMode", true);
                    builder.AddComponentParameter(189, "SelectedTargets", _selectedTargets);
                    builder.AddComponentParameter(190, "OnTargetSelected", EventCallback.Factory.Create<(Guid, bool)>(this, new Action<(Guid, bool)>(HandleTargetSelected)));
                    // In compact mode charts and imaging possibilities are always shown; in card
                    // mode they follow the checkboxes. For example, compact with _showCharts false
                    // still passes true.
                    builder.AddComponentParameter(191, "ShowCharts", _targetViewMode == "compact" || _showCharts);
                    builder.AddComponentParameter(192, "ShowImagingPossibilities", _targetViewMode == "compact" || _showImagingPossibilities);
                    builder.AddComponentParameter(193, "Observatory", _selectedObservatory);
                    // The chart window bounds are computed again on every render and handed to the
                    // list as nullable times.
                    builder.AddComponentParameter(194, "ChartStartTime", (DateTime?)GetChartStartTime());
                    builder.AddComponentParameter(195, "ChartEndTime", (DateTime?)GetChartEndTime());
                    // These lookups are passed as delegates, so the list view asks for data per
                    // target only when it needs it instead of this component computing it for
                    // every target up front.
                    builder.AddComponentParameter(196, "GetDSOForTarget", GetDSOForTargetFunc);
                    builder.AddComponentParameter(197, "GetChartDataForTarget", GetChartDataForTargetFunc);
                    builder.AddComponentParameter(198, "GetFilterProfilesByNameForTarget", new Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>>(GetChartFilterProfilesForTarget));
                    builder.AddComponentParameter(199, "GetImagingPossibilitiesForTarget", GetImagingPossibilitiesForTargetFunc);
                    builder.AddComponentParameter(200, "IsLoadingImagingPossibilities", IsLoadingImagingPossibilitiesFunc);
                    builder.AddComponentParameter(201, "ShouldShowLoadFullYearButton", ShouldShowLoadFullYearButtonFunc);
                    // Loading imaging possibilities is triggered by the child per target id, first
                    // for an initial range and then, through OnLoadFullYear, for a full year.
                    builder.AddComponentParameter(202, "OnLoadImagingPossibilitiesNeeded", EventCallback.Factory.Create<Guid>(this, new Func<Guid, Task>(HandleLoadInitialImagingPossibilities)));
                    builder.AddComponentParameter(203, "OnLoadFullYear", EventCallback.Factory.Create<Guid>(this, new Func<Guid, Task>(HandleLoadFullYear)));
                    // Picking a date in the imaging-possibilities view returns the target together
                    // with the chosen date to an asynchronous handler.
                    builder.AddComponentParameter(204, "OnImagingDateSelected", EventCallback.Factory.Create<(ScheduledTargetDto, DateTime)>(this, new Func<(ScheduledTargetDto, DateTime), Task>(HandleImagingDateSelected)));
                    builder.AddComponentParameter(205, "OnEditImagingGoals", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleEditImagingGoals)));
                    builder.AddComponentParameter(206, "OnAssignAstroBinImage", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleAssignAstroBinImage)));
                    // CompactMode is true only for "compact"; "normal" renders full cards.
                    builder.AddComponentParameter(207, "CompactMode", _targetViewMode == "compact");
                    builder.AddComponentParameter(208, "HideImages", _hideImages);
                    builder.AddComponentParameter(209, "SchedulerTargetTemplates", _schedulerTargetTemplates);
                    builder.AddComponentParameter(210, "GetCapturedImagesSummary", GetCapturedImagesSummaryFunc);
                    builder.AddComponentParameter(211, "GetImageHistoryForTarget", GetImageHistoryForTargetFunc);
                    builder.CloseComponent();

                    // Pagination is rendered only in the list branch, after the list view, so tree
                    // mode has no page controls.
                    builder.OpenComponent<PaginationComponent>(212);
                    builder.AddComponentParameter(213, "CurrentPage", _currentPage);
                    builder.AddComponentParameter(214, "CurrentPageSize", _pageSize);
                    // TotalCount and TotalPages describe the full displayed list, so page controls
                    // stay right even though the list view shows just one page.
                    builder.AddComponentParameter(215, "TotalCount", _displayedTargets.Count);
                    builder.AddComponentParameter(216, "TotalPages", _totalPages);
                    // OnPageChanged receives a pair of integers from the pagination component and
                    // is awaited.
                    builder.AddComponentParameter(217, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, new Func<(int, int), Task>(OnPageChanged)));
                    // Pagination is hidden when no targets are displayed, so an empty result shows
                    // no page controls.
                    builder.AddComponentParameter(218, "ShowPagination", _displayedTargets.Any());
                    builder.AddComponentParameter(219, "ItemTypeName", MobileControlTabTargets);
                    builder.AddComponentParameter(220, "CompactMode", false);
                    builder.CloseComponent();
                }

                // Closes the content container opened before the loading/tree/list branches.
                builder.CloseElement();
            }

            // Closes the outer padding wrapper; each OpenElement and OpenComponent above has a
            // matching close, which the builder needs to produce a valid render tree.
            builder.CloseElement();
        };
    }

    #endregion
}

/*
 * Builds the scheduled-target tree screen: a control bar, a panel that shows a loading spinner, an
 * empty state or the Syncfusion tree, and two dialogs, one for confirming a goal deletion and one
 * for adding a goal. When UseExternalControls is false the control bar has refresh, search,
 * status, completion, sort and grouping controls; when it is true only the chart-mode and
 * expand/collapse buttons render. Each filter dropdown writes its choice into a field
 * (_selectedStatus, _selectedCompletionFilter, _sortBy, _groupBy) and then awaits BuildTreeData,
 * so the tree is rebuilt from those fields and read back through _treeData. The dialogs share
 * state with the rest of the class through _showAddGoalDialog, _addGoalPanelId,
 * _selectedExposureTemplateId, _newGoalExposureCount and _goalDeleteConfirmMessage. References to
 * the tree and the delete dialog are captured into _treeView and _goalDeleteConfirmDialog for the
 * class's other methods to use.
 */
namespace Blazor.UI.RCL.Components.Scheduler;

using System;
using System.Linq;
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Navigations;
using SfDialog = Syncfusion.Blazor.Popups.SfDialog;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

/// <summary>
/// Tree view component for displaying scheduled targets with hierarchical goals and filters
/// </summary>
public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Runs on every render of the component and describes the whole UI from the current field
    /// values. Each literal sequence number marks one fixed position in the markup, so the renderer
    /// can compare old and new frames and update only what changed. The numbers must stay constant
    /// and unique per position: the two branches of the UseExternalControls test use separate
    /// ranges, and reusing or renumbering them would make the renderer mismatch elements between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-y-4 am-settings-surface");
        // Every element carries this same scope attribute, so the component's isolated stylesheet
        // can match the elements this component renders.
        __builder.AddAttribute(2, "b-5sklz19230");
        // The full toolbar only renders when the component owns its controls. In the other branch
        // search, status, completion, sort and grouping are not available from this markup,
        // although the fields they set are still read when the tree is rebuilt.
        if (!UseExternalControls) {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "flex flex-wrap gap-3 items-end");
            __builder.AddAttribute(5, "b-5sklz19230");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "b-5sklz19230");
            // The blank label takes up the height of a real label, so the icon button lines up
            // with the labeled inputs in a row that aligns items to the bottom.
            __builder.AddMarkupContent(8, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>&nbsp;</label>\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(9);
            __builder.AddComponentParameter(10, "CssClass", "am-action-btn am-action-btn--icon");
            __builder.AddComponentParameter(11, "IconCss", "e-icons e-refresh");
            // The refresh icon button has no visible text; its localized "RefreshData" string is
            // used only as the hover title.
            __builder.AddComponentParameter(12, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshData));
            __builder.AddComponentParameter(13, "Title", localizer["RefreshData"]);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "flex-1 min-w-[200px]");
            __builder.AddAttribute(17, "b-5sklz19230");
            __builder.AddMarkupContent(18, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Search</label>\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(19);
            __builder.AddComponentParameter(20, "Placeholder", "Search...");
            // The text box has no bound value. Each input event passes the current text to
            // OnSearchInput, so the component only learns the search text through this callback,
            // and a re-render does not push any text back into the box.
            __builder.AddComponentParameter(21, "Input", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, OnSearchInput));
            __builder.AddComponentParameter(22, "CssClass", "e-outline w-full");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "min-w-[150px]");
            __builder.AddAttribute(26, "b-5sklz19230");
            __builder.AddMarkupContent(27, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Status</label>\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<ScheduledTargetStatus?, ScheduledTargetStatus?>>(28);
            // The status list is typed as a nullable status. A null entry in _statusOptions stands
            // for no status filter, and both templates below show it as "All Statuses". The clear
            // button resets the choice to null.
            __builder.AddComponentParameter(29, "DataSource", _statusOptions);
            __builder.AddComponentParameter(30, "Placeholder", "All Statuses");
            __builder.AddComponentParameter(31, "ShowClearButton", true);
            __builder.AddComponentParameter(32, "Value", _selectedStatus);
            // The bind setter assigns _selectedStatus first and then awaits BuildTreeData. The
            // order matters because BuildTreeData reads the field, and rebuilding before the
            // assignment would filter by the previous status. The completion, sort and grouping
            // dropdowns below follow the same assign-then-rebuild pattern.
            __builder.AddComponentParameter(33, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ScheduledTargetStatus?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<ScheduledTargetStatus?>(__value => {
                _selectedStatus = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _selectedStatus), _selectedStatus)));
            // ValueExpression tells the dropdown which field is bound. Blazor input components use
            // it to identify the value, so it must point at the same field the setter writes.
            __builder.AddComponentParameter(34, "ValueExpression", (System.Linq.Expressions.Expression<Func<ScheduledTargetStatus?>>)(() => _selectedStatus));
            __builder.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<ScheduledTargetStatus?>>(36);
                __builder2.AddAttribute(37, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ScheduledTargetStatus?>)((context) => (__builder3) => {
                    // A null item shows the plain "All Statuses" text. A real status shows as a
                    // badge whose colour classes come from GetStatusBadgeClass, and the badge text
                    // is the status value's own text form.
                    if (!context.HasValue) {
                        __builder3.AddMarkupContent(38, "<span b-5sklz19230>All Statuses</span>");
                    }
                    else {
                        __builder3.OpenElement(39, "span");
                        __builder3.AddAttribute(40, "class", "px-2 py-1 text-xs font-medium rounded " + (GetStatusBadgeClass(context.Value)));
                        __builder3.AddAttribute(41, "b-5sklz19230");
                        __builder3.AddContent(42, context);
                        __builder3.CloseElement();
                    }
                }
                ));
                // The value template repeats the item template, so the closed dropdown shows the
                // chosen status with the same badge it has in the open list.
                __builder2.AddAttribute(43, "ValueTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ScheduledTargetStatus?>)((context) => (__builder3) => {
                    if (!context.HasValue) {
                        __builder3.AddMarkupContent(44, "<span b-5sklz19230>All Statuses</span>");
                    }
                    else {
                        __builder3.OpenElement(45, "span");
                        __builder3.AddAttribute(46, "class", "px-2 py-1 text-xs font-medium rounded " + (GetStatusBadgeClass(context.Value)));
                        __builder3.AddAttribute(47, "b-5sklz19230");
                        __builder3.AddContent(48, context);
                        __builder3.CloseElement();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(50, "div");
            __builder.AddAttribute(51, "class", "min-w-[120px]");
            __builder.AddAttribute(52, "b-5sklz19230");
            __builder.AddMarkupContent(53, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Completion</label>\r\n            ");
            // Completion options are plain strings with no template. While
            // _selectedCompletionFilter is null the "All" placeholder shows, and any string picked
            // is stored as-is for BuildTreeData to interpret.
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(54);
            __builder.AddComponentParameter(55, "DataSource", _completionFilterOptions);
            __builder.AddComponentParameter(56, "Placeholder", "All");
            __builder.AddComponentParameter(57, "Value", _selectedCompletionFilter);
            __builder.AddComponentParameter(58, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<string>(__value => {
                _selectedCompletionFilter = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _selectedCompletionFilter), _selectedCompletionFilter)));
            __builder.AddComponentParameter(59, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _selectedCompletionFilter));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(60, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "min-w-[150px]");
            __builder.AddAttribute(63, "b-5sklz19230");
            __builder.OpenElement(64, "label");
            __builder.AddAttribute(65, "class", "text-sm font-medium text-gray-700 dark:text-gray-300");
            __builder.AddAttribute(66, "b-5sklz19230");
            // The sort and grouping labels come from the localizer, while the Search, Status and
            // Completion labels are fixed English text.
            __builder.AddContent(67, localizer["SortBy"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<TargetSortByOption, TargetSortByOption>>(69);
            __builder.AddComponentParameter(70, "DataSource", _sortByOptions);
            // The localizer indexer returns a LocalizedString, so it is cast to string to fit the
            // dropdown's string Placeholder parameter.
            __builder.AddComponentParameter(71, "Placeholder", (string)localizer["Priority"]);
            __builder.AddComponentParameter(72, "Value", _sortBy);
            __builder.AddComponentParameter(73, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TargetSortByOption>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<TargetSortByOption>(__value => {
                _sortBy = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _sortBy), _sortBy)));
            __builder.AddComponentParameter(74, "ValueExpression", (System.Linq.Expressions.Expression<Func<TargetSortByOption>>)(() => _sortBy));
            __builder.AddAttribute(75, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<TargetSortByOption>>(76);
                // Sort options render through GetSortByOptionText in both the list and the closed
                // box, so every option value needs readable text there.
                __builder2.AddAttribute(77, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<TargetSortByOption>)((context) => (__builder3) => {
                    __builder3.AddContent(78, GetSortByOptionText(context));
                }
                ));
                __builder2.AddAttribute(79, "ValueTemplate", (Microsoft.AspNetCore.Components.RenderFragment<TargetSortByOption>)((context) => (__builder3) => {
                    __builder3.AddContent(80, GetSortByOptionText(context));
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n            \r\n        \r\n        ");
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "min-w-[150px]");
            __builder.AddAttribute(84, "b-5sklz19230");
            __builder.OpenElement(85, "label");
            __builder.AddAttribute(86, "class", "text-sm font-medium text-gray-700 dark:text-gray-300");
            __builder.AddAttribute(87, "b-5sklz19230");
            __builder.AddContent(88, localizer["GroupBy"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(89, "\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<TargetGroupByOption, TargetGroupByOption>>(90);
            // Grouping works like sorting. The chosen option goes into _groupBy, the tree is
            // rebuilt, and GetGroupByOptionText supplies the text for each option.
            __builder.AddComponentParameter(91, "DataSource", _groupByOptions);
            __builder.AddComponentParameter(92, "Placeholder", (string)localizer["NoGrouping"]);
            __builder.AddComponentParameter(93, "Value", _groupBy);
            __builder.AddComponentParameter(94, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TargetGroupByOption>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<TargetGroupByOption>(__value => {
                _groupBy = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _groupBy), _groupBy)));
            __builder.AddComponentParameter(95, "ValueExpression", (System.Linq.Expressions.Expression<Func<TargetGroupByOption>>)(() => _groupBy));
            __builder.AddAttribute(96, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<TargetGroupByOption>>(97);
                __builder2.AddAttribute(98, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<TargetGroupByOption>)((context) => (__builder3) => {
                    __builder3.AddContent(99, GetGroupByOptionText(context));
                }
                ));
                __builder2.AddAttribute(100, "ValueTemplate", (Microsoft.AspNetCore.Components.RenderFragment<TargetGroupByOption>)((context) => (__builder3) => {
                    __builder3.AddContent(101, GetGroupByOptionText(context));
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\r\n            \r\n        \r\n        \r\n        ");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "min-w-[150px]");
            __builder.AddAttribute(105, "b-5sklz19230");
            __builder.AddMarkupContent(106, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>&nbsp;</label>\r\n            ");
            __builder.OpenElement(107, "div");
            __builder.AddAttribute(108, "class", "flex gap-2");
            __builder.AddAttribute(109, "b-5sklz19230");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(110);
            __builder.AddComponentParameter(111, "CssClass", "am-action-btn");
            // ExpandAll and CollapseAll receive the click through this component, not through the
            // tree, and are wired the same way in both control-bar branches.
            __builder.AddComponentParameter(112, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExpandAll));
            __builder.AddAttribute(113, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(114, localizer["ExpandAll"]);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(115, "\r\n                ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(116);
            __builder.AddComponentParameter(117, "CssClass", "am-action-btn");
            __builder.AddComponentParameter(118, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CollapseAll));
            __builder.AddAttribute(119, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(120, localizer["CollapseAll"]);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(121, "\r\n\r\n        ");
            __builder.OpenElement(122, "div");
            __builder.AddAttribute(123, "class", "min-w-[220px]");
            __builder.AddAttribute(124, "b-5sklz19230");
            __builder.AddMarkupContent(125, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Target Detail Chart</label>\r\n            ");
            __builder.OpenElement(126, "div");
            __builder.AddAttribute(127, "class", "flex gap-2");
            __builder.AddAttribute(128, "b-5sklz19230");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(129);
            // Each mode button passes the same literal mode string to GetTreeChartModeButtonClass
            // for its styling and to SetTreeChartMode on click. The two strings must match each
            // other and whatever those methods compare against, or the button will not show as
            // active after being pressed.
            __builder.AddComponentParameter(130, "CssClass", GetTreeChartModeButtonClass("altitude"));
            __builder.AddComponentParameter(131, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetTreeChartMode("altitude")));
            __builder.AddComponentParameter(132, "Content", "Altitude");
            __builder.CloseComponent();
            __builder.AddMarkupContent(133, "\r\n                ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(134);
            __builder.AddComponentParameter(135, "CssClass", GetTreeChartModeButtonClass("imaging"));
            __builder.AddComponentParameter(136, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetTreeChartMode("imaging")));
            __builder.AddComponentParameter(137, "Content", "Imaging");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else {
            // When controls are supplied from outside, this reduced bar still renders the
            // chart-mode and expand/collapse buttons. They have their own sequence numbers because
            // they sit at different positions in the markup from the matching buttons above.
            __builder.OpenElement(138, "div");
            __builder.AddAttribute(139, "class", "flex flex-wrap items-end gap-3");
            __builder.AddAttribute(140, "b-5sklz19230");
            __builder.OpenElement(141, "div");
            __builder.AddAttribute(142, "class", "min-w-[180px]");
            __builder.AddAttribute(143, "b-5sklz19230");
            __builder.AddMarkupContent(144, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Target Detail Chart</label>\r\n                ");
            __builder.OpenElement(145, "div");
            __builder.AddAttribute(146, "class", "flex gap-2");
            __builder.AddAttribute(147, "b-5sklz19230");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(148);
            __builder.AddComponentParameter(149, "CssClass", GetTreeChartModeButtonClass("altitude"));
            __builder.AddComponentParameter(150, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetTreeChartMode("altitude")));
            __builder.AddComponentParameter(151, "Content", "Altitude");
            __builder.CloseComponent();
            __builder.AddMarkupContent(152, "\r\n                    ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(153);
            __builder.AddComponentParameter(154, "CssClass", GetTreeChartModeButtonClass("imaging"));
            __builder.AddComponentParameter(155, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetTreeChartMode("imaging")));
            __builder.AddComponentParameter(156, "Content", "Imaging");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(157, "\r\n\r\n            ");
            __builder.OpenElement(158, "div");
            // ml-auto pushes the tree buttons to the right edge of the wrapping row and leaves the
            // chart-mode group on the left.
            __builder.AddAttribute(159, "class", "ml-auto min-w-[150px]");
            __builder.AddAttribute(160, "b-5sklz19230");
            __builder.AddMarkupContent(161, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>Tree</label>\r\n                ");
            __builder.OpenElement(162, "div");
            __builder.AddAttribute(163, "class", "flex gap-2");
            __builder.AddAttribute(164, "b-5sklz19230");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(165);
            __builder.AddComponentParameter(166, "CssClass", "am-action-btn");
            __builder.AddComponentParameter(167, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExpandAll));
            __builder.AddAttribute(168, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(169, localizer["ExpandAll"]);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(170, "\r\n                    ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(171);
            __builder.AddComponentParameter(172, "CssClass", "am-action-btn");
            __builder.AddComponentParameter(173, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CollapseAll));
            __builder.AddAttribute(174, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(175, localizer["CollapseAll"]);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The panel keeps a minimum height of 600px, so the layout does not jump when it switches
        // between spinner, empty message and tree.
        __builder.OpenElement(176, "div");
        __builder.AddAttribute(177, "class", "min-h-[600px] rounded-[1.75rem] border border-slate-200/80 bg-white/90 shadow-sm backdrop-blur dark:border-slate-700/70 dark:bg-slate-900/55");
        __builder.AddAttribute(178, "b-5sklz19230");
        // Loading is checked first, so the spinner replaces the tree while _isLoading is true,
        // even if _treeData still holds earlier nodes. _treeData must never be null, because Any()
        // is called on it whenever loading is false and would throw on null.
        if (_isLoading) {
            __builder.OpenElement(179, "div");
            __builder.AddAttribute(180, "class", "flex items-center justify-center h-64");
            __builder.AddAttribute(181, "b-5sklz19230");
            __builder.OpenElement(182, "div");
            __builder.AddAttribute(183, "class", "text-center");
            __builder.AddAttribute(184, "b-5sklz19230");
            __builder.AddMarkupContent(185, "<div class=\"spinner spinner-lg mx-auto mb-2\" b-5sklz19230></div>\r\n                    ");
            __builder.OpenElement(186, "p");
            __builder.AddAttribute(187, "class", "text-gray-500 dark:text-gray-400");
            __builder.AddAttribute(188, "b-5sklz19230");
            __builder.AddContent(189, localizer["LoadingTargets"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (!_treeData.Any()) {
            // The empty state appears whenever _treeData has no items after loading, whatever the
            // cause. The tree component is then left out of the render entirely.
            __builder.AddMarkupContent(190, "<div class=\"am-empty-state flex items-center justify-center h-64 m-4\" b-5sklz19230><div class=\"text-center text-gray-500 dark:text-gray-400\" b-5sklz19230><i class=\"e-icons e-info text-3xl mb-2\" b-5sklz19230></i>\r\n                    <p b-5sklz19230>No scheduled targets found</p></div></div>");
        }
        else {
            // The tree is bound to a flat list of TreeNodeData in which ParentId links each node
            // to its parent. The field settings below map the tree's fields to property names
            // given as strings, so renaming Id, Text, ParentId, HasChildren or Expanded on
            // TreeNodeData breaks the mapping without a compile error.
            __builder.OpenComponent<Syncfusion.Blazor.Navigations.SfTreeView<ScheduledTargetTreeView.TreeNodeData>>(191);
            __builder.AddComponentParameter(192, "ID", "scheduledTargetsTreeView");
            __builder.AddComponentParameter(193, "CssClass", "custom-tree-view");
            // Several nodes can be selected at once, but checkboxes and automatic checking of
            // related nodes are turned off. Drag-and-drop is also off, so the tree cannot change
            // parents by itself.
            __builder.AddComponentParameter(194, "AllowMultiSelection", true);
            __builder.AddComponentParameter(195, "ShowCheckBox", false);
            __builder.AddComponentParameter(196, "AutoCheck", false);
            // With persistence on, the Syncfusion tree keeps its state across page reloads under
            // its ID. The ID therefore has to stay fixed and unique on the page, or saved state
            // will be lost or shared with another tree.
            __builder.AddComponentParameter(197, "EnablePersistence", true);
            // A single click on a node toggles it open or closed, instead of needing a double
            // click.
            __builder.AddComponentParameter(198, "ExpandOn", ExpandAction.Click);
            __builder.AddComponentParameter(199, "AllowDragAndDrop", false);
            __builder.AddAttribute(200, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewEvents<ScheduledTargetTreeView.TreeNodeData>>(201);
                __builder2.AddComponentParameter(202, "NodeChecked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeCheckEventArgs>(this, HandleNodeChecked));
                // Expand and collapse events go to HandleNodeExpanded and HandleNodeCollapsed, so
                // the component hears about changes the user makes in the tree itself and not only
                // about ExpandAll and CollapseAll.
                __builder2.AddComponentParameter(203, "NodeExpanded", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeExpandEventArgs>(this, HandleNodeExpanded));
                __builder2.AddComponentParameter(204, "NodeCollapsed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeExpandEventArgs>(this, HandleNodeCollapsed));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(205, "\r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewFieldsSettings<ScheduledTargetTreeView.TreeNodeData>>(206);
                __builder2.AddComponentParameter(207, "Id", "Id");
                __builder2.AddComponentParameter(208, "Text", "Text");
                __builder2.AddComponentParameter(209, "ParentID", "ParentId");
                __builder2.AddComponentParameter(210, "HasChildren", "HasChildren");
                // Each node's Expanded property sets whether it opens expanded when the data
                // source is applied.
                __builder2.AddComponentParameter(211, "Expanded", "Expanded");
                // The data source is the same _treeData list tested above, so after BuildTreeData
                // replaces or refills it, the next render hands the new nodes to the tree.
                __builder2.AddComponentParameter(212, "DataSource", _treeData);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(213, "\r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewTemplates<ScheduledTargetTreeView.TreeNodeData>>(214);
                // The node template passes its builder and the node to RenderNode, so all per-node
                // markup is written directly into the template's output.
                __builder2.AddAttribute(215, "NodeTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ScheduledTargetTreeView.TreeNodeData>)((context) => (__builder3) => {
                    RenderNode(__builder3, context);
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // The tree reference is assigned only when this branch renders. While loading, or when
            // the list is empty, the tree is absent, so code using _treeView cannot expect a live
            // tree in those states or before data first arrives.
            __builder.AddComponentReferenceCapture(632, __value => _treeView = (Syncfusion.Blazor.Navigations.SfTreeView<ScheduledTargetTreeView.TreeNodeData>)__value);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(633, "\r\n\r\n");
        // The delete-confirmation dialog renders outside the panel and is present in every state,
        // so it can be opened through the captured _goalDeleteConfirmDialog reference whether or
        // not the tree is showing. Its text comes from _goalDeleteConfirmMessage, and the yes/no
        // result goes to HandleGoalDeleteConfirm as a bool.
        __builder.OpenComponent<DialogYesNo>(634);
        __builder.AddComponentParameter(635, "Target", "body");
        __builder.AddComponentParameter(636, "Content", _goalDeleteConfirmMessage);
        __builder.AddComponentParameter(637, "Title", "Delete Imaging Goal");
        __builder.AddComponentParameter(638, "ConfirmText", "Delete");
        __builder.AddComponentParameter(639, "CancelText", "Cancel");
        __builder.AddComponentParameter(640, "OnClose", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, HandleGoalDeleteConfirm));
        __builder.AddComponentReferenceCapture(641, __value => _goalDeleteConfirmDialog = (DialogYesNo)__value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(642, "\r\n\r\n\r\n");
        // The add-goal dialog is modal and fixed at 400px wide. Its visibility is two-way bound to
        // _showAddGoalDialog, and that setter only assigns the flag, so opening or closing the
        // dialog never rebuilds the tree.
        __builder.OpenComponent<SfDialog>(643);
        __builder.AddComponentParameter(644, "IsModal", true);
        __builder.AddComponentParameter(645, "Width", "400px");
        __builder.AddComponentParameter(646, "ShowCloseIcon", false);
        __builder.AddComponentParameter(647, "CssClass", "x-form-dialog am-dialog am-settings-dialog add-goal-dialog");
        __builder.AddComponentParameter(648, "Visible", _showAddGoalDialog);
        __builder.AddComponentParameter(649, "VisibleChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _showAddGoalDialog = __value, _showAddGoalDialog)));
        __builder.AddAttribute(650, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(651);
            __builder2.AddAttribute(652, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(653, "div");
                __builder3.AddAttribute(654, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                __builder3.AddAttribute(655, "b-5sklz19230");
                __builder3.OpenElement(656, "h2");
                __builder3.AddAttribute(657, "class", "am-dialog-title am-settings-dialog__title mb-0");
                __builder3.AddAttribute(658, "b-5sklz19230");
                // The title depends on _addGoalPanelId. A set panel id makes this a panel goal;
                // otherwise it is an imaging goal for the target.
                __builder3.AddContent(659, _addGoalPanelId.HasValue ? "Add Panel Goal" : "Add Imaging Goal");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(660, "\r\n                ");
                __builder3.OpenElement(661, "button");
                __builder3.AddAttribute(662, "type", "button");
                __builder3.AddAttribute(663, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                // The header Close button and the footer Cancel button both call
                // CloseAddGoalDialog, so any reset done when the dialog closes happens the same
                // way on either path.
                __builder3.AddAttribute(664, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseAddGoalDialog));
                __builder3.AddAttribute(665, "b-5sklz19230");
                __builder3.AddMarkupContent(666, "\r\n                    Close\r\n                ");
                __builder3.CloseElement();
                __builder3.CloseElement();
            }
            ));
            __builder2.AddAttribute(667, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(668, "div");
                __builder3.AddAttribute(669, "class", "space-y-4 p-1 x-dialog-form am-dialog-form am-settings-surface");
                __builder3.AddAttribute(670, "b-5sklz19230");
                __builder3.OpenElement(671, "div");
                __builder3.AddAttribute(672, "b-5sklz19230");
                __builder3.AddMarkupContent(673, "<label class=\"block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1\" b-5sklz19230>Exposure Template</label>\r\n                    ");
                // The selector takes a non-nullable Guid, so an unset selection is passed through
                // the null-coalescing operator. Its ValueChanged callback stores the chosen id
                // back into the nullable field, and that field drives the Add Goal button below.
                __builder3.OpenComponent<Blazor.UI.RCL.Components.Scheduler.ExposureTemplateSelector>(674);
                __builder3.AddComponentParameter(675, "Templates", _exposureTemplates);
                __builder3.AddComponentParameter(676, "Value", _selectedExposureTemplateId ?? Guid.Empty);
                __builder3.AddComponentParameter(677, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Guid>(this, id => _selectedExposureTemplateId = id));
                __builder3.AddComponentParameter(678, "ShowDetailsButton", true);
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(679, "\r\n                \r\n                ");
                __builder3.OpenElement(680, "div");
                __builder3.AddAttribute(681, "b-5sklz19230");
                __builder3.AddMarkupContent(682, "<label class=\"block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1\" b-5sklz19230>Goal Exposure Count</label>\r\n                    ");
                // The goal count is limited to whole numbers from 1 to 9999 by the numeric control
                // itself. The value is two-way bound to _newGoalExposureCount, and ConfirmAddGoal
                // is the place that reads it.
                __builder3.OpenComponent<Syncfusion.Blazor.Inputs.SfNumericTextBox<int>>(683);
                __builder3.AddComponentParameter(684, "Min", 1);
                __builder3.AddComponentParameter(685, "Max", 9999);
                __builder3.AddComponentParameter(686, "Step", 1);
                __builder3.AddComponentParameter(687, "CssClass", "w-full");
                __builder3.AddComponentParameter(688, "Value", _newGoalExposureCount);
                __builder3.AddComponentParameter(689, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _newGoalExposureCount = __value, _newGoalExposureCount)));
                __builder3.AddComponentParameter(690, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => _newGoalExposureCount));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.CloseElement();
            }
            ));
            __builder2.AddAttribute(691, "FooterTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenElement(692, "div");
                __builder3.AddAttribute(693, "class", "am-settings-dialog__footer flex items-center justify-end gap-2");
                __builder3.AddAttribute(694, "b-5sklz19230");
                __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(695);
                __builder3.AddComponentParameter(696, "CssClass", "am-action-btn");
                __builder3.AddComponentParameter(697, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseAddGoalDialog));
                __builder3.AddAttribute(698, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(699, "Cancel");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(700, "\r\n                ");
                __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(701);
                __builder3.AddComponentParameter(702, "CssClass", "am-action-btn am-action-btn--primary");
                __builder3.AddComponentParameter(703, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ConfirmAddGoal));
                // Add Goal stays disabled until a template id has been stored, so ConfirmAddGoal
                // is only reachable from this button once _selectedExposureTemplateId has a value.
                // No similar gate exists here for the exposure count.
                __builder3.AddComponentParameter(704, "Disabled", !_selectedExposureTemplateId.HasValue);
                __builder3.AddAttribute(705, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(706, "\r\n                    Add Goal\r\n                ");
                }
                ));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(707, "\r\n\r\n\r\n");
        // This style block is not scoped by its selectors, so its rules reach any element on the
        // page with these classes. It styles the small node action buttons and the danger variant,
        // hover and dark-mode looks for target, collab, panel, goal and highlighted nodes, and
        // dark mode under either a .dark or .e-dark ancestor. It also enlarges the expand and
        // collapse icons to 32px and removes the tree's full-row background and border. The
        // !important flags are needed to override the tree theme's own rules; dropping them lets
        // that theme's row highlight cover the node markup.
        __builder.AddMarkupContent(708, "<style b-5sklz19230>\r\n    .am-tree-node-action {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        width: 1.9rem;\r\n        height: 1.9rem;\r\n        border: 1px solid rgba(148, 163, 184, 0.22);\r\n        border-radius: 0.7rem;\r\n        background: rgba(248, 250, 252, 0.9);\r\n        color: rgb(51 65 85);\r\n        transition: background-color 150ms ease, border-color 150ms ease, color 150ms ease, transform 150ms ease, box-shadow 150ms ease;\r\n        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.4);\r\n    }\r\n\r\n    .am-tree-node-action:hover {\r\n        background: rgba(238, 242, 255, 0.92);\r\n        border-color: rgba(99, 102, 241, 0.36);\r\n        color: rgb(67 56 202);\r\n        transform: translateY(-1px);\r\n    }\r\n\r\n    .am-tree-node-action--danger {\r\n        color: rgb(220 38 38);\r\n    }\r\n\r\n    .am-tree-node-action--danger:hover {\r\n        background: rgba(254, 226, 226, 0.92);\r\n        border-color: rgba(248, 113, 113, 0.34);\r\n        color: rgb(185 28 28);\r\n    }\r\n\r\n    .dark .am-tree-node-action,\r\n    .e-dark .am-tree-node-action {\r\n        border-color: rgba(71, 85, 105, 0.74);\r\n        background: rgba(15, 23, 42, 0.76);\r\n        color: rgb(203 213 225);\r\n        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.08);\r\n    }\r\n\r\n    .dark .am-tree-node-action:hover,\r\n    .e-dark .am-tree-node-action:hover {\r\n        background: rgba(30, 41, 59, 0.92);\r\n        border-color: rgba(129, 140, 248, 0.44);\r\n        color: rgb(224 231 255);\r\n    }\r\n\r\n    .dark .am-tree-node-action--danger,\r\n    .e-dark .am-tree-node-action--danger {\r\n        color: rgb(252 165 165);\r\n    }\r\n\r\n    .dark .am-tree-node-action--danger:hover,\r\n    .e-dark .am-tree-node-action--danger:hover {\r\n        background: rgba(127, 29, 29, 0.36);\r\n        border-color: rgba(248, 113, 113, 0.4);\r\n        color: rgb(254 202 202);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node {\r\n        transition: background-color 150ms ease, border-color 150ms ease, box-shadow 150ms ease, transform 150ms ease;\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--target:hover {\r\n        background: rgba(241, 245, 249, 0.98);\r\n        border-color: rgba(148, 163, 184, 0.4);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--collab:hover {\r\n        background: rgba(207, 250, 254, 0.9);\r\n        border-color: rgba(34, 211, 238, 0.42);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--panel {\r\n        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.45);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--panel:hover {\r\n        background: rgba(248, 250, 252, 0.95);\r\n        border-color: rgba(148, 163, 184, 0.42);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--goal:hover {\r\n        background: rgba(248, 250, 252, 0.95);\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--target:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--target:hover {\r\n        background: rgba(15, 23, 42, 0.72) !important;\r\n        border-color: rgba(71, 85, 105, 0.82) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--collab,\r\n    .e-dark .custom-tree-view .am-tree-node--collab {\r\n        background: rgba(8, 47, 73, 0.42) !important;\r\n        border-color: rgba(14, 116, 144, 0.62) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--collab:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--collab:hover {\r\n        background: rgba(8, 47, 73, 0.58) !important;\r\n        border-color: rgba(34, 211, 238, 0.45) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--panel,\r\n    .e-dark .custom-tree-view .am-tree-node--panel {\r\n        background: rgba(15, 23, 42, 0.58) !important;\r\n        border-color: rgba(71, 85, 105, 0.78) !important;\r\n        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.08);\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--panel:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--panel:hover {\r\n        background: rgba(30, 41, 59, 0.86) !important;\r\n        border-color: rgba(99, 102, 241, 0.42) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--goal:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--goal:hover {\r\n        background: rgba(30, 41, 59, 0.72) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--highlighted,\r\n    .e-dark .custom-tree-view .am-tree-node--highlighted {\r\n        background: rgba(30, 41, 59, 0.9) !important;\r\n    }\r\n\r\n    /* Make expand/collapse icons bigger */\r\n    .custom-tree-view .e-icon-expandable::before,\r\n    .custom-tree-view .e-icon-collapsible::before {\r\n        font-size: 30px !important;\r\n    }\r\n    \r\n    .custom-tree-view .e-icon-expandable,\r\n    .custom-tree-view .e-icon-collapsible {\r\n        width: 32px !important;\r\n        height: 32px !important;\r\n        line-height: 32px !important;\r\n    }\r\n    \r\n    /* Disable e-fullrow background and border styling */\r\n    .custom-tree-view .e-fullrow {\r\n        background: transparent !important;\r\n        background-color: transparent !important;\r\n        border: none !important;\r\n        border-color: transparent !important;\r\n    }\r\n    \r\n    .custom-tree-view .e-list-item:hover .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-hover .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-active .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-node-focus .e-fullrow {\r\n        background: transparent !important;\r\n        background-color: transparent !important;\r\n        border: none !important;\r\n        border-color: transparent !important;\r\n    }\r\n</style>");
    }
}

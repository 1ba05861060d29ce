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
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-y-4 am-settings-surface");
        __builder.AddAttribute(2, "b-5sklz19230");
        // With external controls, the search, status, completion, sort and group inputs are not
        // rendered. Only the chart-mode and expand/collapse buttons remain.
        if (!UseExternalControls) {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "flex flex-wrap gap-3 items-end");
            __builder.AddAttribute(5, "b-5sklz19230");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "b-5sklz19230");
            __builder.AddMarkupContent(8, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\" b-5sklz19230>&nbsp;</label>\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(9);
            __builder.AddComponentParameter(10, "CssClass", "am-action-btn am-action-btn--icon");
            __builder.AddComponentParameter(11, "IconCss", "e-icons e-refresh");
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
            __builder.AddComponentParameter(29, "DataSource", _statusOptions);
            __builder.AddComponentParameter(30, "Placeholder", "All Statuses");
            __builder.AddComponentParameter(31, "ShowClearButton", true);
            __builder.AddComponentParameter(32, "Value", _selectedStatus);
            // Every filter, sort or group change rebuilds the whole tree from the current field
            // values.
            __builder.AddComponentParameter(33, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ScheduledTargetStatus?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<ScheduledTargetStatus?>(__value => {
                _selectedStatus = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _selectedStatus), _selectedStatus)));
            __builder.AddComponentParameter(34, "ValueExpression", (System.Linq.Expressions.Expression<Func<ScheduledTargetStatus?>>)(() => _selectedStatus));
            __builder.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<ScheduledTargetStatus?>>(36);
                __builder2.AddAttribute(37, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ScheduledTargetStatus?>)((context) => (__builder3) => {
                    // A null item stands for "All Statuses", the unfiltered choice.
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
            __builder.AddContent(67, localizer["SortBy"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<TargetSortByOption, TargetSortByOption>>(69);
            __builder.AddComponentParameter(70, "DataSource", _sortByOptions);
            __builder.AddComponentParameter(71, "Placeholder", (string)localizer["Priority"]);
            __builder.AddComponentParameter(72, "Value", _sortBy);
            __builder.AddComponentParameter(73, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TargetSortByOption>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<TargetSortByOption>(__value => {
                _sortBy = __value;
                return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(BuildTreeData);
            }, _sortBy), _sortBy)));
            __builder.AddComponentParameter(74, "ValueExpression", (System.Linq.Expressions.Expression<Func<TargetSortByOption>>)(() => _sortBy));
            __builder.AddAttribute(75, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<TargetSortByOption>>(76);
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
        __builder.OpenElement(176, "div");
        __builder.AddAttribute(177, "class", "min-h-[600px] rounded-[1.75rem] border border-slate-200/80 bg-white/90 shadow-sm backdrop-blur dark:border-slate-700/70 dark:bg-slate-900/55");
        __builder.AddAttribute(178, "b-5sklz19230");
        // Loading is checked before emptiness, so the empty-state message never flashes while data
        // is still being fetched.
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
            __builder.AddMarkupContent(190, "<div class=\"am-empty-state flex items-center justify-center h-64 m-4\" b-5sklz19230><div class=\"text-center text-gray-500 dark:text-gray-400\" b-5sklz19230><i class=\"e-icons e-info text-3xl mb-2\" b-5sklz19230></i>\r\n                    <p b-5sklz19230>No scheduled targets found</p></div></div>");
        }
        else {
            __builder.OpenComponent<Syncfusion.Blazor.Navigations.SfTreeView<ScheduledTargetTreeView.TreeNodeData>>(191);
            __builder.AddComponentParameter(192, "ID", "scheduledTargetsTreeView");
            __builder.AddComponentParameter(193, "CssClass", "custom-tree-view");
            __builder.AddComponentParameter(194, "AllowMultiSelection", true);
            __builder.AddComponentParameter(195, "ShowCheckBox", false);
            __builder.AddComponentParameter(196, "AutoCheck", false);
            // Persistence stores expansion and selection state under the component ID, so that ID
            // must stay stable and unique on the page.
            __builder.AddComponentParameter(197, "EnablePersistence", true);
            __builder.AddComponentParameter(198, "ExpandOn", ExpandAction.Click);
            __builder.AddComponentParameter(199, "AllowDragAndDrop", false);
            __builder.AddAttribute(200, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewEvents<ScheduledTargetTreeView.TreeNodeData>>(201);
                __builder2.AddComponentParameter(202, "NodeChecked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeCheckEventArgs>(this, HandleNodeChecked));
                __builder2.AddComponentParameter(203, "NodeExpanded", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeExpandEventArgs>(this, HandleNodeExpanded));
                __builder2.AddComponentParameter(204, "NodeCollapsed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.NodeExpandEventArgs>(this, HandleNodeCollapsed));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(205, "\r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewFieldsSettings<ScheduledTargetTreeView.TreeNodeData>>(206);
                __builder2.AddComponentParameter(207, "Id", "Id");
                __builder2.AddComponentParameter(208, "Text", "Text");
                __builder2.AddComponentParameter(209, "ParentID", "ParentId");
                __builder2.AddComponentParameter(210, "HasChildren", "HasChildren");
                __builder2.AddComponentParameter(211, "Expanded", "Expanded");
                __builder2.AddComponentParameter(212, "DataSource", _treeData);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(213, "\r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.Navigations.TreeViewTemplates<ScheduledTargetTreeView.TreeNodeData>>(214);
                __builder2.AddAttribute(215, "NodeTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ScheduledTargetTreeView.TreeNodeData>)((context) => (__builder3) => {
                    Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4 = __builder3;

                // Each node type renders its own template and returns. A type that matches none of
                // the branches renders nothing inside the node.
                if (context.Type == TreeNodeType.PlannedActivitiesSummary)
                    {
                        __builder4.OpenElement(217, "div");
                        __builder4.AddAttribute(218, "style", "background-color: transparent;");
                        __builder4.AddMarkupContent(219, "\r\n                            ");
                        __builder4.OpenElement(220, "i");
                        __builder4.AddAttribute(221, "class", "e-icons e-calendar");
                        __builder4.AddAttribute(222, "style", "color: #EA580C;");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        return;
                    }

                if (context.Type == TreeNodeType.GroupByTypeHeader)
                    {
                        var (emblemUrl, groupLabel) = GetGroupTemplateDisplay(context);
                        // Group counts are read by reflection from whatever object EntityData
                        // holds. A missing property or a null EntityData yields null, which is
                        // shown as "0". A property that is not an int makes the cast throw.
                        var groupTargetCount = (int?)context.EntityData?.GetType().GetProperty("TargetCount")?.GetValue(context.EntityData);
                        var groupCollabTargetCount = (int?)context.EntityData?.GetType().GetProperty("CollaborationTargetCount")?.GetValue(context.EntityData);
                        var groupCollaborativeSessionCount = (int?)context.EntityData?.GetType().GetProperty("CollaborativeSessionCount")?.GetValue(context.EntityData);
                        // Only an explicit true shows "Filtered". Null and false both show "Not
                        // filtered".
                        var groupFiltered = (bool?)context.EntityData?.GetType().GetProperty("Filtered")?.GetValue(context.EntityData);
                        __builder4.OpenElement(224, "div");
                        __builder4.AddAttribute(225, "class", "mt-2 grid grid-cols-[auto_minmax(0,1fr)_auto_auto] items-center gap-3 rounded-xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/55 dark:shadow-none");
                        // The tooltip keeps only the text before the first '(', so "M31 (3)"
                        // becomes "M31". A null Text leaves the name empty.
                        __builder4.AddAttribute(226, "title", $"Open grouped targets for {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(227, "\r\n                            ");
                        __builder4.OpenElement(228, "span");
                        __builder4.AddAttribute(229, "class", "inline-flex items-center justify-center h-10 w-10 shrink-0 overflow-hidden rounded-xl border border-slate-200 bg-white p-0.5 shadow-sm dark:border-slate-700 dark:bg-slate-800");
                        __builder4.AddMarkupContent(230, "\r\n                                ");
                        __builder4.OpenElement(231, "img");
                        // Groups without an emblem fall back to the standard logo image.
                        __builder4.AddAttribute(232, "src", emblemUrl ?? "/images/standardimages/astromanager_logo.png");
                        __builder4.AddAttribute(233, "alt", groupLabel);
                        __builder4.AddAttribute(234, "class", "max-h-full max-w-full object-contain object-center");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(235, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(236, "\r\n                            ");
                        __builder4.OpenElement(237, "div");
                        __builder4.AddAttribute(238, "class", "min-w-0");
                        __builder4.AddMarkupContent(239, "\r\n                                ");
                        __builder4.OpenElement(240, "div");
                        __builder4.AddAttribute(241, "class", "truncate text-[11px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400");
                        __builder4.AddContent(242, groupLabel);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(243, "\r\n                                ");
                        __builder4.OpenElement(244, "div");
                        __builder4.AddAttribute(245, "class", "mt-1 flex items-center gap-1 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(246, "\r\n                                    ");
                        __builder4.OpenElement(247, "i");
                        __builder4.AddAttribute(248, "class", "e-icons e-target shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(249, "\r\n                                    ");
                        __builder4.OpenElement(250, "span");
                        __builder4.AddAttribute(251, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(252, "title", "Total targets in this category");
                        __builder4.AddContent(253, groupTargetCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(254, "\r\n                                    ");
                        __builder4.OpenElement(255, "i");
                        __builder4.AddAttribute(256, "class", "e-icons e-cloudupload shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(257, "\r\n                                    ");
                        __builder4.OpenElement(258, "span");
                        __builder4.AddAttribute(259, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(260, "title", "Collaboration targets in this category");
                        __builder4.AddContent(261, groupCollabTargetCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(262, "\r\n                                    ");
                        __builder4.OpenElement(263, "i");
                        __builder4.AddAttribute(264, "class", "e-icons e-copy shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(265, "\r\n                                    ");
                        __builder4.OpenElement(266, "span");
                        __builder4.AddAttribute(267, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(268, "title", "Collaborative sessions in this category");
                        __builder4.AddContent(269, groupCollaborativeSessionCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(270, "\r\n                                    ");
                        __builder4.OpenElement(271, "i");
                        __builder4.AddAttribute(272, "class", "e-icons e-nightmode prefix-style shrink-0");
                        __builder4.AddAttribute(273, "title", groupFiltered == true ? "Filtered" : "Not filtered");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(274, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(275, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(276, "\r\n                            ");
                        __builder4.OpenElement(277, "span");
                        __builder4.AddAttribute(278, "class", "inline-flex h-8 w-8 items-center justify-center rounded-xl border border-slate-200/80 bg-white/85 text-slate-400 dark:border-slate-700 dark:bg-slate-800/80 dark:text-slate-300");
                        __builder4.AddMarkupContent(279, "\r\n                                ");
                        __builder4.OpenElement(280, "i");
                        __builder4.AddAttribute(281, "class", "e-icons e-info");
                        __builder4.AddAttribute(282, "style", "font-size: 18px;");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(283, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(284, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                if (context.Type == TreeNodeType.CollaborationTarget)
                    {
                        var (_, completionPercent, sessionCount, collabTargetCount) = GetTargetTemplateDisplay(context);
                        __builder4.OpenElement(285, "div");
                        __builder4.AddAttribute(286, "class", "am-tree-node am-tree-node--target am-tree-node--collab mt-2 flex items-center justify-between gap-3 rounded-xl border border-cyan-200/80 bg-cyan-50/80 px-3 py-2 transition dark:border-cyan-800/70 dark:bg-cyan-900/30");
                        __builder4.AddAttribute(287, "title", $"Open shared target {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(288, "\r\n                            ");
                        __builder4.OpenElement(289, "div");
                        __builder4.AddAttribute(290, "class", "flex min-w-0 items-center gap-4");
                        __builder4.AddMarkupContent(291, "\r\n                                ");
                        __builder4.OpenElement(292, "span");
                        __builder4.AddAttribute(293, "class", "inline-flex h-12 w-12 shrink-0 items-center justify-center overflow-hidden rounded-xl border border-cyan-200 bg-white p-0.5 shadow-sm dark:border-cyan-800 dark:bg-slate-900");
                        __builder4.OpenElement(294, "img");
                        __builder4.AddAttribute(295, "src", "/images/standardimages/trophy.png");
                        __builder4.AddAttribute(296, "alt", "Collaboration Target");
                        __builder4.AddAttribute(297, "class", "h-10 w-10 object-contain object-center opacity-90 dark:opacity-100");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(300, "\r\n                                ");
                        __builder4.OpenElement(301, "div");
                        __builder4.AddAttribute(302, "class", "min-w-0");
                        __builder4.AddMarkupContent(303, "\r\n                                    ");
                        __builder4.OpenElement(304, "div");
                        __builder4.AddAttribute(305, "class", "am-tree-node__title truncate text-sm font-semibold text-slate-800 dark:text-slate-100");
                        __builder4.AddContent(306, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(307, "\r\n                                    ");
                        __builder4.OpenElement(308, "div");
                        __builder4.AddAttribute(309, "class", "am-tree-node__subtitle mt-1 flex items-center gap-0.5 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(310, "\r\n                                        ");
                        __builder4.OpenElement(311, "span");
                        __builder4.AddAttribute(312, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(313, "\r\n                                            ");
                        __builder4.OpenElement(314, "i");
                        __builder4.AddAttribute(315, "class", "e-icons e-completionhalf");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(316, "\r\n                                            ");
                        __builder4.OpenElement(317, "span");
                        __builder4.AddAttribute(318, "class", "font-semibold text-amber-600 dark:text-amber-300");
                        __builder4.AddContent(319, completionPercent);
                        __builder4.AddContent(320, "%");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(321, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(322, "\r\n                                        ");
                        __builder4.OpenElement(323, "span");
                        __builder4.AddAttribute(324, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(325, "\r\n                                            ");
                        __builder4.OpenElement(326, "i");
                        __builder4.AddAttribute(327, "class", "e-icons e-cloudupload");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(328, "\r\n                                            ");
                        __builder4.OpenElement(329, "span");
                        __builder4.AddAttribute(330, "title", "Collaboration targets");
                        __builder4.AddContent(331, collabTargetCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(332, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(333, "\r\n                                        ");
                        __builder4.OpenElement(334, "span");
                        __builder4.AddAttribute(335, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(336, "\r\n                                            ");
                        __builder4.OpenElement(337, "i");
                        __builder4.AddAttribute(338, "class", "e-icons e-copy prefix-style");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(339, "\r\n                                            ");
                        __builder4.OpenElement(340, "span");
                        __builder4.AddAttribute(341, "title", "Collaborative sessions");
                        __builder4.AddContent(342, sessionCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(343, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(344, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(345, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(346, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(347, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                if (context.Type == TreeNodeType.Target)
                    {
                        var (emblemUrl, completionPercent, sessionCount, collabTargetCount) = GetTargetTemplateDisplay(context);
                        __builder4.OpenElement(348, "div");
                        __builder4.AddAttribute(349, "class", "am-tree-node am-tree-node--target mt-2 flex items-center justify-between gap-3 rounded-xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 transition dark:border-slate-600/80 dark:bg-slate-900/55");
                        __builder4.AddAttribute(350, "title", $"Open target {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(351, "\r\n                            ");
                        __builder4.OpenElement(352, "div");
                        __builder4.AddAttribute(353, "class", "flex min-w-0 items-center gap-4");
                        __builder4.AddMarkupContent(354, "\r\n                                ");
                        __builder4.OpenElement(355, "span");
                        __builder4.AddAttribute(356, "class", "inline-flex h-12 w-12 shrink-0 items-center justify-center overflow-hidden rounded-xl border border-slate-200 bg-white p-0.5 shadow-sm dark:border-slate-600 dark:bg-slate-900");
                        __builder4.OpenElement(357, "img");
                        // Targets without an emblem fall back to the generic target icon.
                        __builder4.AddAttribute(358, "src", emblemUrl ?? "/images/standardimages/target-icon.png");
                        __builder4.AddAttribute(359, "alt", "Target Emblem");
                        __builder4.AddAttribute(360, "class", "h-10 w-10 object-contain object-center opacity-90 dark:opacity-100");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(363, "\r\n                                ");
                        __builder4.OpenElement(364, "div");
                        __builder4.AddAttribute(365, "class", "min-w-0");
                        __builder4.AddMarkupContent(366, "\r\n                                    ");
                        __builder4.OpenElement(367, "div");
                        __builder4.AddAttribute(368, "class", "am-tree-node__title truncate text-sm font-semibold text-slate-800 dark:text-slate-100");
                        __builder4.AddContent(369, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(370, "\r\n                                    ");
                        __builder4.OpenElement(371, "div");
                        __builder4.AddAttribute(372, "class", "am-tree-node__subtitle mt-1 flex items-center gap-0.5 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(373, "\r\n                                        ");
                        __builder4.OpenElement(374, "span");
                        __builder4.AddAttribute(375, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(376, "\r\n                                            ");
                        __builder4.OpenElement(377, "i");
                        __builder4.AddAttribute(378, "class", "e-icons e-completionhalf");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(379, "\r\n                                            ");
                        __builder4.OpenElement(380, "span");
                        __builder4.AddAttribute(381, "class", "font-semibold text-amber-600 dark:text-amber-300");
                        __builder4.AddContent(382, completionPercent);
                        __builder4.AddContent(383, "%");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(384, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(385, "\r\n                                        ");
                        __builder4.OpenElement(386, "span");
                        __builder4.AddAttribute(387, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(388, "\r\n                                            ");
                        __builder4.OpenElement(389, "i");
                        __builder4.AddAttribute(390, "class", "e-icons e-cloudupload");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(391, "\r\n                                            ");
                        __builder4.OpenElement(392, "span");
                        __builder4.AddAttribute(393, "title", "Collaboration targets");
                        __builder4.AddContent(394, collabTargetCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(395, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(396, "\r\n                                        ");
                        __builder4.OpenElement(397, "span");
                        __builder4.AddAttribute(398, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(399, "\r\n                                            ");
                        __builder4.OpenElement(400, "i");
                        __builder4.AddAttribute(401, "class", "e-icons e-copy prefix-style");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(402, "\r\n                                            ");
                        __builder4.OpenElement(403, "span");
                        __builder4.AddAttribute(404, "title", "Collaborative sessions");
                        __builder4.AddContent(405, sessionCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(406, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(407, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(408, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(409, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(410, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                if (context.Type == TreeNodeType.PanelGoalItem)
                    {
                        var goalPanelId = GetPanelGoalIds(context).PanelId;
                        __builder4.OpenElement(410, "div");
                        __builder4.AddAttribute(411, "class", "am-tree-node am-tree-node--goal mt-1 flex items-start gap-3 py-1 pr-1 transition dark:[&_.am-tree-node__title]:!text-gray-100 dark:[&_.am-tree-node__subtitle]:!text-gray-300");
                        __builder4.AddMarkupContent(412, "\r\n                            ");
                        __builder4.OpenElement(413, "i");
                        __builder4.AddAttribute(414, "class", "e-icons e-star mt-0.5 shrink-0 text-[14px] text-slate-400 dark:text-slate-300");
                        __builder4.AddAttribute(415, "style", "color: #06b6d4 !important; filter: none !important; text-shadow: none !important;");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(416, "\r\n                            ");
                        __builder4.OpenElement(417, "div");
                        __builder4.AddAttribute(418, "class", "min-w-0 flex-1");
                        __builder4.AddMarkupContent(419, "\r\n                                ");
                        __builder4.OpenElement(420, "div");
                        __builder4.AddAttribute(421, "class", "am-tree-node__text am-tree-node__title text-sm text-slate-700 dark:!text-gray-100");
                        __builder4.AddAttribute(422, "title", $"{context.Text?.Split('(')[0].Trim()} (click to edit)");
                        __builder4.AddMarkupContent(423, "\r\n                                    ");
                        __builder4.AddContent(424, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(425, "\r\n                                ");
                        __builder4.OpenElement(426, "div");
                        __builder4.AddAttribute(427, "class", "am-tree-node__subtitle mt-1 flex items-center gap-2 text-xs text-slate-600 dark:!text-gray-300");
                        __builder4.AddMarkupContent(428, "\r\n                                    ");
                        __builder4.OpenElement(429, "span");
                        __builder4.AddAttribute(430, "class", "inline-flex items-center gap-1 rounded-full border border-slate-300 px-2 py-0.5 font-medium text-slate-500 dark:border-gray-600 dark:text-gray-300");
                        __builder4.AddAttribute(431, "title", "Repeat count");
                        __builder4.AddAttribute(432, "style", "border-color: #06b6d4 !important; color: #06b6d4 !important;");
                        __builder4.AddMarkupContent(433, "\r\n                                        ");
                        __builder4.OpenElement(434, "i");
                        __builder4.AddAttribute(435, "class", "e-icons e-playbackrate");
                        __builder4.AddAttribute(436, "style", "color: #06b6d4 !important;");
                        __builder4.CloseElement();
                        __builder4.AddContent(437, " ");
                        // A missing property or null EntityData shows "0" for the repeat count.
                        __builder4.AddContent(438, context.EntityData?.GetType().GetProperty("TargetRepeatCount")?.GetValue(context.EntityData) ?? "0");
                        __builder4.AddMarkupContent(439, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(440, "\r\n                                    ");
                        __builder4.OpenElement(441, "span");
                        __builder4.AddAttribute(442, "class", "inline-flex items-center gap-1 rounded-full border border-slate-300 px-2 py-0.5 font-medium text-slate-500 dark:border-gray-600 dark:text-gray-300");
                        __builder4.AddAttribute(443, "title", "Deep sky objects");
                        __builder4.AddAttribute(444, "style", "border-color: #06b6d4 !important; color: #06b6d4 !important;");
                        __builder4.AddMarkupContent(445, "\r\n                                        ");
                        __builder4.OpenElement(446, "i");
                        __builder4.AddAttribute(447, "class", "e-icons e-globe");
                        __builder4.AddAttribute(448, "style", "color: #06b6d4 !important;");
                        __builder4.CloseElement();
                        __builder4.AddContent(449, " ");
                        // As with the repeat count, a missing object count shows "0".
                        __builder4.AddContent(450, context.EntityData?.GetType().GetProperty("NumberofObjects")?.GetValue(context.EntityData) ?? "0");
                        __builder4.AddMarkupContent(451, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(452, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(453, " \r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(454, "\r\n                            ");
                        __builder4.OpenElement(455, "div");
                        __builder4.AddAttribute(456, "class", "am-tree-node__actions ml-2 flex shrink-0 items-center gap-1");
                        __builder4.AddMarkupContent(457, "\r\n                                ");
                        __builder4.OpenElement(458, "span");
                        __builder4.AddAttribute(459, "class", "am-tree-node-action");
                        __builder4.AddAttribute(460, "role", "button");
                        __builder4.AddAttribute(461, "tabindex", "0");
                        __builder4.AddAttribute(462, "title", "Edit Panel");
                        // The panel id is parsed only when the user clicks. A panel item node
                        // without a parseable Guid panel id throws at that point rather than
                        // during rendering.
                        __builder4.AddAttribute(463, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPanelDialog(Guid.Parse(goalPanelId!))));
                        // Stopping propagation keeps an action click from also reaching the tree
                        // row, where it would expand or select the node.
                        __builder4.AddEventStopPropagationAttribute(464, "onclick", true);
                        __builder4.AddContent(465, "\r\n                                    ");
                        __builder4.OpenElement(466, "i");
                        __builder4.AddAttribute(467, "class", "e-icons e-edit");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(468, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(469, "\r\n                                ");
                        __builder4.OpenElement(470, "span");
                        __builder4.AddAttribute(471, "class", "am-tree-node-action");
                        __builder4.AddAttribute(472, "role", "button");
                        __builder4.AddAttribute(473, "tabindex", "0");
                        __builder4.AddAttribute(474, "title", "Duplicate Panel");
                        __builder4.AddAttribute(475, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DuplicatePanelGoals(Guid.Parse(goalPanelId!))));
                        __builder4.AddEventStopPropagationAttribute(476, "onclick", true);
                        __builder4.AddContent(477, "\r\n                                    ");
                        __builder4.OpenElement(478, "i");
                        __builder4.AddAttribute(479, "class", "e-icons e-copy");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(480, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(481, "\r\n                                ");
                        __builder4.OpenElement(482, "span");
                        __builder4.AddAttribute(483, "class", "am-tree-node-action am-tree-node-action--danger");
                        __builder4.AddAttribute(484, "role", "button");
                        __builder4.AddAttribute(485, "tabindex", "0");
                        __builder4.AddAttribute(486, "title", "Delete Panel Goals");
                        // Panel deletion passes the panel id as a string and no goal id. The
                        // delete dialog then decides what to remove from these values.
                        __builder4.AddAttribute(487, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetGoalDeleteTarget("panel", goalPanelId)));
                        __builder4.AddEventStopPropagationAttribute(488, "onclick", true);
                        __builder4.OpenElement(489, "i");
                        __builder4.AddAttribute(490, "class", "e-icons e-trash");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(491, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(492, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(493, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                if (context.Type == TreeNodeType.PanelGoalResult)
                    {
                        var goalIds = GetPanelGoalIds(context);
                        var goalPanelId = goalIds.PanelId;
                        // Only a TargetInstructionDto gets the full goal row with progress and
                        // actions. Any other EntityData falls back to a plain star and text.
                        var instruction = context.EntityData as TargetInstructionDto;
                        if (instruction != null)
                        {
                            var goalCompletionPercent = GetGoalCompletionPercent(instruction);
                            var goalExposureSummary = GetGoalExposureSummary(instruction);
                            const double progressBarTrackWidth = 130d;
                            // The fill is clamped to the 0–130 px track. At 45 % complete it is
                            // 130 × 45 / 100 = 58.5 px. Values above 100 % stay at 130 px, and
                            // negative values stay at 0 px.
                            var goalProgressWidth = Math.Max(0, Math.Min(progressBarTrackWidth, progressBarTrackWidth * goalCompletionPercent / 100d));
                            // The accent colour cycles through four classes by panel order. For
                            // example, index 5 gives 5 % 4 = 1, which is emerald. A negative index
                            // gives a negative remainder and falls through to cyan.
                            var goalAccentClass = (instruction.PanelOrderIndex % 4) switch
                        {
                            1 => "bg-emerald-500",
                            2 => "bg-amber-500",
                            3 => "bg-slate-500",
                            _ => "bg-cyan-500"
                        };
                            __builder4.OpenElement(494, "div");
                            __builder4.AddAttribute(495, "class", "am-tree-node am-tree-node--goal mt-1 flex cursor-pointer items-start gap-3 rounded-r-xl border-l-4 py-2 pr-3"  + " " + (goalAccentClass) + " bg-gray-50 shadow-sm dark:!bg-gray-800 dark:[&_.am-tree-node__title]:!text-gray-100 dark:[&_.am-tree-node__subtitle]:!text-gray-300 dark:[&_.am-tree-node__text]:!text-gray-200");
                            __builder4.AddAttribute(496, "title", $"{context.Text?.Split('(')[0].Trim()} (click to edit)");
                            __builder4.AddMarkupContent(497, "\r\n                            ");
                            __builder4.OpenElement(498, "i");
                            __builder4.AddAttribute(499, "class", "e-icons e-star mt-0.5 shrink-0 text-[14px] text-slate-400 dark:text-slate-300");
                            __builder4.AddAttribute(500, "style", "color: #06b6d4 !important; filter: none !important; text-shadow: none !important;");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(501, "\r\n                            ");
                            __builder4.OpenElement(502, "div");
                            __builder4.AddAttribute(503, "class", "min-w-0 flex-1");
                            __builder4.AddMarkupContent(504, "\r\n                                ");
                            __builder4.OpenElement(505, "div");
                            __builder4.AddAttribute(506, "class", "am-tree-node__text am-tree-node__title text-sm text-slate-700 dark:!text-gray-100");
                            __builder4.AddMarkupContent(507, "\r\n                                    ");
                            __builder4.AddContent(508, context.Text);
                            __builder4.AddMarkupContent(509, "\r\n                                    ");
                            __builder4.OpenElement(510, "div");
                            __builder4.AddAttribute(511, "class", "mt-2 flex flex-wrap items-center gap-2 text-[11px] font-medium text-slate-500 dark:text-slate-300");
                            __builder4.AddMarkupContent(512, "\r\n                                        ");
                            __builder4.OpenElement(513, "span");
                            __builder4.AddAttribute(514, "class", "text-amber-600 dark:text-amber-300");
                            __builder4.AddContent(515, goalCompletionPercent);
                            __builder4.AddContent(516, "% Complete");
                            __builder4.CloseElement();
                            __builder4.AddContent(517, " ");
                            __builder4.OpenElement(518, "i");
                            __builder4.AddAttribute(519, "class", "e-icons e-dash");
                            __builder4.CloseElement();
                            __builder4.AddContent(520, " ");
                            __builder4.OpenElement(521, "span");
                            __builder4.AddAttribute(522, "class", "inline-flex items-center gap-1");
                            __builder4.AddAttribute(523, "title", "Capture exposures expected for this panel");
                            __builder4.AddMarkupContent(524, "\r\n                                            ");
                            __builder4.OpenElement(525, "i");
                            __builder4.AddAttribute(526, "class", "e-icons e-schedule");
                            __builder4.CloseElement();
                            __builder4.AddContent(527, " ");
                            __builder4.AddContent(528, goalExposureSummary);
                            __builder4.AddMarkupContent(529, "\r\n                                        ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(530, "\r\n                                    ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(531, "\r\n                                    ");
                            __builder4.OpenElement(532, "div");
                            __builder4.AddAttribute(533, "class", "mt-2 flex items-center gap-2");
                            __builder4.AddMarkupContent(534, "\r\n                                        ");
                            __builder4.OpenElement(535, "div");
                            __builder4.AddAttribute(536, "class", "h-1.5 overflow-hidden rounded-full bg-slate-200 dark:bg-slate-700");
                            __builder4.AddAttribute(537, "style", $"width: {progressBarTrackWidth}px;");
                            __builder4.OpenElement(538, "div");
                            // The bar reuses the row's accent class so the fill matches the left
                            // border colour.
                            __builder4.AddAttribute(539, "class", "h-full rounded-full " + goalAccentClass);
                            // The width is formatted with the invariant culture so the CSS always
                            // gets a dot decimal, as in "58.5px". A culture with a comma separator
                            // would produce "58,5px", which the browser rejects.
                            __builder4.AddAttribute(540, "style", $"width: {goalProgressWidth.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}px;");
                            __builder4.CloseElement();
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(543, "\r\n                                    ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(545, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(546, "\r\n                            ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(547, " \r\n                            ");
                            __builder4.OpenElement(548, "div");
                            __builder4.AddAttribute(549, "class", "am-tree-node__actions ml-2 flex shrink-0 items-center gap-1 self-start pt-0.5");
                            __builder4.AddMarkupContent(550, "\r\n                                ");
                            __builder4.OpenElement(551, "span");
                            __builder4.AddAttribute(552, "class", "am-tree-node-action");
                            __builder4.AddAttribute(553, "role", "button");
                            __builder4.AddAttribute(554, "tabindex", "0");
                            __builder4.AddAttribute(555, "title", "Panel Details");
                            __builder4.AddAttribute(556, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPanelMosaicDetails(goalPanelId)));
                            __builder4.AddEventStopPropagationAttribute(557, "onclick", true);
                            __builder4.AddContent(558, "\r\n                                    ");
                            __builder4.OpenElement(559, "i");
                            __builder4.AddAttribute(560, "class", "e-icons e-info");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(561, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(562, "\r\n                                ");
                            __builder4.OpenElement(563, "span");
                            __builder4.AddAttribute(564, "class", "am-tree-node-action");
                            __builder4.AddAttribute(565, "role", "button");
                            __builder4.AddAttribute(566, "tabindex", "0");
                            __builder4.AddAttribute(567, "title", "Edit Goal");
                            __builder4.AddAttribute(568, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEditGoalRequested(instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(569, "onclick", true);
                            __builder4.AddContent(570, "\r\n                                    ");
                            __builder4.OpenElement(571, "i");
                            __builder4.AddAttribute(572, "class", "e-icons e-edit");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(573, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(574, "\r\n                                ");
                            __builder4.OpenElement(575, "span");
                            __builder4.AddAttribute(576, "class", "am-tree-node-action");
                            __builder4.AddAttribute(577, "role", "button");
                            __builder4.AddAttribute(578, "tabindex", "0");
                            __builder4.AddAttribute(579, "title", "Duplicate Goal");
                            __builder4.AddAttribute(580, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DuplicateGoal(instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(581, "onclick", true);
                            __builder4.AddContent(582, "\r\n                                    ");
                            __builder4.OpenElement(583, "i");
                            __builder4.AddAttribute(584, "class", "e-icons e-copy");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(585, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(586, "\r\n                                ");
                            __builder4.OpenElement(587, "span");
                            __builder4.AddAttribute(588, "class", "am-tree-node-action am-tree-node-action--danger");
                            __builder4.AddAttribute(589, "role", "button");
                            __builder4.AddAttribute(590, "tabindex", "0");
                            __builder4.AddAttribute(591, "title", "Delete Goal");
                            // Goal deletion passes a null panel id and the instruction id, the
                            // reverse of the panel delete call.
                            __builder4.AddAttribute(592, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetGoalDeleteTarget("goal", null, instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(593, "onclick", true);
                            __builder4.OpenElement(594, "i");
                            __builder4.AddAttribute(595, "class", "e-icons e-trash");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(596, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(597, "\r\n                            ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(598, "\r\n                        ");
                            __builder4.CloseElement();
                            return;
                        }
                        else
                        {
                            __builder4.OpenElement(600, "div");
                            __builder4.AddAttribute(601, "class", "flex items-center gap-2");
                            __builder4.AddMarkupContent(602, "\r\n                            ");
                            __builder4.OpenElement(603, "i");
                            __builder4.AddAttribute(604, "class", "e-icons e-star text-xs shrink-0");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(605, "\r\n                            ");
                            __builder4.OpenElement(606, "span");
                            __builder4.AddContent(607, context.Text);
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(608, "\r\n                        ");
                            __builder4.CloseElement();
                        }
                        return;
                    }

                if (context.Type == TreeNodeType.TargetsGroupedByType)
                    {
                        __builder4.OpenElement(609, "span");
                        __builder4.AddAttribute(610, "class", "flex items-center gap-2");
                        __builder4.AddMarkupContent(611, "\r\n                            ");
                        __builder4.OpenElement(612, "span");
                        __builder4.AddAttribute(613, "class", "font-semibold text-slate-800 dark:text-slate-100");
                        __builder4.AddContent(614, context.Text?.Split('(')[0].Trim());
                        __builder4.CloseElement();
                        __builder4.OpenElement(615, "span");
                        __builder4.AddAttribute(616, "class", "inline-flex items-center gap-1 text-sm font-medium text-gray-900 dark:text-gray-100");
                        // A node without a parent shows no parent text here.
                        __builder4.AddContent(617, context.Parent?.Text);
                        __builder4.OpenElement(618, "i");
                        __builder4.AddAttribute(619, "class", "e-icons e-comment-add text-amber-600");
                        __builder4.AddAttribute(620, "style", "font-size: 16px !important;");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(621, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // The reference is captured only when the tree branch renders. While loading or empty,
            // _treeView is not reassigned.
            __builder.AddComponentReferenceCapture(632, __value => _treeView = (Syncfusion.Blazor.Navigations.SfTreeView<ScheduledTargetTreeView.TreeNodeData>)__value);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(633, "\r\n\r\n");
        __builder.OpenComponent<DialogYesNo>(634);
        __builder.AddComponentParameter(635, "Target", "body");
        __builder.AddComponentParameter(636, "Content", _goalDeleteConfirmMessage);
        __builder.AddComponentParameter(637, "Title", "Delete Imaging Goal");
        __builder.AddComponentParameter(638, "ConfirmText", "Delete");
        __builder.AddComponentParameter(639, "CancelText", "Cancel");
        // The dialog reports true for confirm and false for cancel. Both outcomes go to
        // HandleGoalDeleteConfirm.
        __builder.AddComponentParameter(640, "OnClose", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, HandleGoalDeleteConfirm));
        __builder.AddComponentReferenceCapture(641, __value => _goalDeleteConfirmDialog = (DialogYesNo)__value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(642, "\r\n\r\n\r\n");
        __builder.OpenComponent<SfDialog>(643);
        __builder.AddComponentParameter(644, "IsModal", true);
        __builder.AddComponentParameter(645, "Width", "400px");
        __builder.AddComponentParameter(646, "ShowCloseIcon", false);
        __builder.AddComponentParameter(647, "CssClass", "x-form-dialog am-dialog am-settings-dialog add-goal-dialog");
        __builder.AddComponentParameter(648, "Visible", _showAddGoalDialog);
        // This two-way binding lets the dialog itself close and update _showAddGoalDialog.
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
                // A set panel id switches the dialog into adding a goal to that panel.
                __builder3.AddContent(659, _addGoalPanelId.HasValue ? "Add Panel Goal" : "Add Imaging Goal");
                __builder3.CloseElement();
                __builder3.AddMarkupContent(660, "\r\n                ");
                __builder3.OpenElement(661, "button");
                __builder3.AddAttribute(662, "type", "button");
                __builder3.AddAttribute(663, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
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
                __builder3.OpenComponent<Blazor.UI.RCL.Components.Scheduler.ExposureTemplateSelector>(674);
                __builder3.AddComponentParameter(675, "Templates", _exposureTemplates);
                // A missing selection is passed as Guid.Empty so the selector always gets a value.
                __builder3.AddComponentParameter(676, "Value", _selectedExposureTemplateId ?? Guid.Empty);
                __builder3.AddComponentParameter(677, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Guid>(this, id => _selectedExposureTemplateId = id));
                __builder3.AddComponentParameter(678, "ShowDetailsButton", true);
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(679, "\r\n                \r\n                ");
                __builder3.OpenElement(680, "div");
                __builder3.AddAttribute(681, "b-5sklz19230");
                __builder3.AddMarkupContent(682, "<label class=\"block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1\" b-5sklz19230>Goal Exposure Count</label>\r\n                    ");
                __builder3.OpenComponent<Syncfusion.Blazor.Inputs.SfNumericTextBox<int>>(683);
                // The goal count is limited to whole numbers from 1 to 9999.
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
                // Adding stays disabled until an exposure template has been chosen.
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
        __builder.AddMarkupContent(708, "<style b-5sklz19230>\r\n    .am-tree-node-action {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        width: 1.9rem;\r\n        height: 1.9rem;\r\n        border: 1px solid rgba(148, 163, 184, 0.22);\r\n        border-radius: 0.7rem;\r\n        background: rgba(248, 250, 252, 0.9);\r\n        color: rgb(51 65 85);\r\n        transition: background-color 150ms ease, border-color 150ms ease, color 150ms ease, transform 150ms ease, box-shadow 150ms ease;\r\n        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.4);\r\n    }\r\n\r\n    .am-tree-node-action:hover {\r\n        background: rgba(238, 242, 255, 0.92);\r\n        border-color: rgba(99, 102, 241, 0.36);\r\n        color: rgb(67 56 202);\r\n        transform: translateY(-1px);\r\n    }\r\n\r\n    .am-tree-node-action--danger {\r\n        color: rgb(220 38 38);\r\n    }\r\n\r\n    .am-tree-node-action--danger:hover {\r\n        background: rgba(254, 226, 226, 0.92);\r\n        border-color: rgba(248, 113, 113, 0.34);\r\n        color: rgb(185 28 28);\r\n    }\r\n\r\n    .dark .am-tree-node-action,\r\n    .e-dark .am-tree-node-action {\r\n        border-color: rgba(71, 85, 105, 0.74);\r\n        background: rgba(15, 23, 42, 0.76);\r\n        color: rgb(203 213 225);\r\n        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.08);\r\n    }\r\n\r\n    .dark .am-tree-node-action:hover,\r\n    .e-dark .am-tree-node-action:hover {\r\n        background: rgba(30, 41, 59, 0.92);\r\n        border-color: rgba(129, 140, 248, 0.44);\r\n        color: rgb(224 231 255);\r\n    }\r\n\r\n    .dark .am-tree-node-action--danger,\r\n    .e-dark .am-tree-node-action--danger {\r\n        color: rgb(252 165 165);\r\n    }\r\n\r\n    .dark .am-tree-node-action--danger:hover,\r\n    .e-dark .am-tree-node-action--danger:hover {\r\n        background: rgba(127, 29, 29, 0.36);\r\n        border-color: rgba(248, 113, 113, 0.4);\r\n        color: rgb(254 202 202);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node {\r\n        transition: background-color 150ms ease, border-color 150ms ease, box-shadow 150ms ease, transform 150ms ease;\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--target:hover {\r\n        background: rgba(241, 245, 249, 0.98);\r\n        border-color: rgba(148, 163, 184, 0.4);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--collab:hover {\r\n        background: rgba(207, 250, 254, 0.9);\r\n        border-color: rgba(34, 211, 238, 0.42);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--panel {\r\n        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.45);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--panel:hover {\r\n        background: rgba(248, 250, 252, 0.95);\r\n        border-color: rgba(148, 163, 184, 0.42);\r\n    }\r\n\r\n    .custom-tree-view .am-tree-node--goal:hover {\r\n        background: rgba(248, 250, 252, 0.95);\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--target:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--target:hover {\r\n        background: rgba(15, 23, 42, 0.72) !important;\r\n        border-color: rgba(71, 85, 105, 0.82) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--collab,\r\n    .e-dark .custom-tree-view .am-tree-node--collab {\r\n        background: rgba(8, 47, 73, 0.42) !important;\r\n        border-color: rgba(14, 116, 144, 0.62) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--collab:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--collab:hover {\r\n        background: rgba(8, 47, 73, 0.58) !important;\r\n        border-color: rgba(34, 211, 238, 0.45) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--panel,\r\n    .e-dark .custom-tree-view .am-tree-node--panel {\r\n        background: rgba(15, 23, 42, 0.58) !important;\r\n        border-color: rgba(71, 85, 105, 0.78) !important;\r\n        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.08);\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--panel:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--panel:hover {\r\n        background: rgba(30, 41, 59, 0.86) !important;\r\n        border-color: rgba(99, 102, 241, 0.42) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--goal:hover,\r\n    .e-dark .custom-tree-view .am-tree-node--goal:hover {\r\n        background: rgba(30, 41, 59, 0.72) !important;\r\n    }\r\n\r\n    .dark .custom-tree-view .am-tree-node--highlighted,\r\n    .e-dark .custom-tree-view .am-tree-node--highlighted {\r\n        background: rgba(30, 41, 59, 0.9) !important;\r\n    }\r\n\r\n    /* Make expand/collapse icons bigger */\r\n    .custom-tree-view .e-icon-expandable::before,\r\n    .custom-tree-view .e-icon-collapsible::before {\r\n        font-size: 30px !important;\r\n    }\r\n    \r\n    .custom-tree-view .e-icon-expandable,\r\n    .custom-tree-view .e-icon-collapsible {\r\n        width: 32px !important;\r\n        height: 32px !important;\r\n        line-height: 32px !important;\r\n    }\r\n    \r\n    /* Disable e-fullrow background and border styling */\r\n    .custom-tree-view .e-fullrow {\r\n        background: transparent !important;\r\n        background-color: transparent !important;\r\n        border: none !important;\r\n        border-color: transparent !important;\r\n    }\r\n    \r\n    .custom-tree-view .e-list-item:hover .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-hover .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-active .e-fullrow,\r\n    .custom-tree-view .e-list-item.e-node-focus .e-fullrow {\r\n        background: transparent !important;\r\n        background-color: transparent !important;\r\n        border: none !important;\r\n        border-color: transparent !important;\r\n    }\r\n</style>");
    }
}

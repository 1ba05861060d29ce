/*
 * Builds the markup for the scheduled-targets section of the scheduler: a filter and action
 * toolbar, the target list or tree, and the dialogs that work on single targets. Output branches
 * on component state in a fixed order: no client selected, then a client missing its observatory
 * or equipment, then the full view. In the full view a desktop toolbar and a mobile toolbar are
 * both emitted, and CSS breakpoints choose which one is visible. Every control reads fields and
 * helper methods declared elsewhere in the partial class and sends user actions back to handlers
 * there, so this method keeps no state of its own. Dialogs are placed after the main block in
 * every state and are opened either through IsVisible flags bound both ways or through captured
 * component references.
 */
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model;
using Shared.Model.DTO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Services;
using Ixveto.Blazor.Masonry.Abstract;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System.Web;
using System.Text.Json;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection : IDisposable
{
    /// <summary>
    /// Blazor calls this on every render and diffs the resulting frames against the previous render
    /// by their sequence numbers. Each number must stay tied to one fixed position in this method,
    /// which is why the desktop and mobile copies of the same control use different numbers.
    /// Reusing a number in another branch, or renumbering on an edit, makes the diff match
    /// unrelated frames and can recreate child components, losing their internal state. The method
    /// only reads state, so it runs again after any handler below changes a field.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The style block is emitted at the start of every render, before any state check. Its
        // selectors are scoped by the toolbar, icon-button, dropdown and pagination classes used
        // further down. The !important flags let these sizes win over the dropdown and input
        // widgets' own e- prefixed rules. The sched-targets-toolbar rules only take effect in the
        // grid filter layout, because that is the only place that class is applied. The
        // sched-mobile-icon-btn rules style the filter toggle in both toolbars.
        __builder.AddMarkupContent(0, "<style>\n    .sched-targets-toolbar .am-select-control,\n    .sched-targets-toolbar .am-select-control.e-control-wrapper,\n    .sched-targets-toolbar .am-select-control.e-input-group,\n    .sched-targets-toolbar .am-select-control.e-ddl.e-input-group {\n        min-height: 2.15rem !important;\n    }\n\n    .sched-targets-toolbar .am-select-control .e-input,\n    .sched-targets-toolbar .am-select-control input.e-input,\n    .sched-targets-toolbar .am-select-control .e-delim-values {\n        font-size: 0.8rem !important;\n    }\n\n    .sched-targets-toolbar .sched-toolbar-order-btn {\n        width: 2.35rem;\n        min-width: 2.35rem;\n    }\n\n    .sched-targets-toolbar .sched-toolbar-menu-btn {\n        min-height: 2.15rem;\n        padding-top: 0.35rem !important;\n        padding-bottom: 0.35rem !important;\n    }\n\n    .sched-mobile-icon-btn {\n        display: inline-flex;\n        height: 2.25rem;\n        width: 2.25rem;\r\n        min-width: 2.25rem;\r\n        align-items: center;\r\n        justify-content: center;\r\n        border-radius: 9999px;\r\n        border: 1px solid rgba(251, 146, 146, 0.75);\r\n        background: transparent;\r\n        color: rgb(243 244 246);\r\n        transition: background-color 0.15s ease, border-color 0.15s ease, color 0.15s ease;\r\n    }\r\n\r\n    .sched-mobile-icon-btn:hover {\r\n        background: rgba(255, 255, 255, 0.05);\r\n    }\r\n\r\n    .sched-mobile-dropdown-btn.e-dropdown-btn {\r\n        height: 2.25rem !important;\r\n        min-width: 2.6rem !important;\r\n        border-radius: 9999px !important;\r\n        padding: 0 0.55rem !important;\r\n    }\r\n\r\n    .sched-mobile-dropdown-btn .e-btn-icon.e-icons {\r\n        margin-right: 0 !important;\r\n    }\r\n\r\n    .sched-mobile-dropdown-btn .e-caret {\r\n        margin-left: 0.2rem !important;\r\n    }\r\n\r\n    .sched-pagination-flat {\r\n        background: transparent !important;\r\n        border-top: none !important;\r\n        padding: 0.5rem 0 0 !important;\r\n    }\r\n</style>\r\n\r\n");
        // This outer wrapper holds all three states and is closed after the container and before
        // the dialogs, so the dialogs always sit outside it.
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "px-1.5 py-2 am-settings-surface");
        // The check order matters: a missing client is reported before a missing observatory or
        // equipment, so only one empty-state panel ever shows.
        if (!SelectedClientId.HasValue)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "am-empty-state text-center");
            __builder.AddMarkupContent(5, "<i class=\"bi bi-pc-display text-4xl text-gray-400 mb-4\"></i>\n            ");
            __builder.OpenElement(6, "h5");
            __builder.AddAttribute(7, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-2");
            // Each visible string is looked up by key through the injected localizer, and the
            // LocalizedString result is cast to string for AddContent. A new key therefore needs a
            // resource entry, or the looked-up text depends on the localizer's missing-resource
            // behaviour.
            __builder.AddContent(8, (string)((IStringLocalizer)localizer)["SelectClient"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n            ");
            __builder.OpenElement(10, "p");
            __builder.AddAttribute(11, "class", "text-gray-600 dark:text-gray-400");
            __builder.AddContent(12, (string)((IStringLocalizer)localizer)["PleaseSelectClient"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if ((object)SelectedObservatory == null || (object)SelectedEquipment == null)
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "am-empty-state text-center");
            __builder.AddMarkupContent(15, "<i class=\"bi bi-exclamation-triangle text-4xl text-yellow-500 mb-4\"></i>\n            ");
            __builder.OpenElement(16, "h5");
            __builder.AddAttribute(17, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-2");
            __builder.AddContent(18, (string)((IStringLocalizer)localizer)["ClientNotConfigured"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\n            ");
            __builder.OpenElement(20, "p");
            __builder.AddAttribute(21, "class", "text-gray-600 dark:text-gray-400");
            __builder.AddContent(22, (string)((IStringLocalizer)localizer)["ClientMissingObservatoryOrEquipment"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // This branch holds the toolbars, the optional filter panel, the regrade status line
            // and the target container. _isMobilePlatform only changes spacing here. Which toolbar
            // is visible is decided by the screen breakpoint classes below, not by the platform
            // flag.
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", _isMobilePlatform ? "mb-3 px-1.5 py-2" : "mb-4 px-1.5 py-2");
            __builder.OpenElement(25, "div");
            // The desktop toolbar is hidden below the md breakpoint and the mobile toolbar further
            // down is hidden above it. Both are always in the render tree, so their checkboxes,
            // menus and bulk buttons call the same handlers and read the same selection set. A
            // change to one copy usually needs the same change in the other.
            __builder.AddAttribute(26, "class", "hidden md:flex flex-col gap-3 rounded-[1.35rem] border border-slate-200 bg-white/90 p-3 shadow-sm dark:border-slate-800 dark:bg-slate-950/85");
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "flex flex-wrap items-center gap-2");
            // Select-all only exists outside tree view, because selection is only passed to the
            // list view and the tree view gets no selection set.
            if (_targetViewMode != "tree")
            {
                __builder.OpenComponent<SfCheckBox<bool>>(29);
                // Checked and Indeterminate are recomputed from IsAllSelected and
                // IsPartiallySelected on every render and are not bound back. A click reaches the
                // component only through HandleSelectAllChanged, and the checkbox then shows
                // whatever those two methods return on the next render.
                __builder.AddComponentParameter(30, "Checked", (object)TypeCheck<bool>(IsAllSelected()));
                __builder.AddComponentParameter(31, "Indeterminate", (object)TypeCheck<bool>(IsPartiallySelected()));
                __builder.AddComponentParameter(32, "CssClass", (object)"e-bigger");
                __builder.AddComponentParameter(33, "Label", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["SelectAll"]));
                // The ChangeEventArgs type is fully qualified with the buttons namespace because
                // the imported ASP.NET Components namespace and the dropdown namespace each have
                // their own ChangeEventArgs, and the short name would be ambiguous or resolve to
                // the wrong type.
                __builder.AddComponentParameter(34, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>>(EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>((object)this, new Action<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(HandleSelectAllChanged))));
                __builder.CloseComponent();
            }
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "ml-auto flex flex-wrap items-center gap-2");
            __builder.OpenElement(37, "button");
            __builder.AddAttribute(38, "type", "button");
            __builder.AddAttribute(39, "class", "sched-mobile-icon-btn");
            // The tooltip and the accessible label both come from GetDesktopFilterButtonLabel, so
            // they always match. The method is called twice per render.
            __builder.AddAttribute(40, "title", GetDesktopFilterButtonLabel());
            __builder.AddAttribute(41, "aria-label", GetDesktopFilterButtonLabel());
            // The plain Action is wrapped in an EventCallback with this component as receiver, so
            // after ToggleDesktopFilterPanel returns Blazor re-renders this component. That is how
            // the filter panel below appears or disappears without an explicit StateHasChanged
            // call.
            __builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ToggleDesktopFilterPanel)));
            __builder.AddMarkupContent(43, "<i class=\"e-icons e-filter\"></i>");
            __builder.CloseElement();
            __builder.AddMarkupContent(44, "\r\n\r\n                        ");
            // Unlike the mobile toolbar, the desktop grouping menu is rendered in every view mode,
            // tree included. The button text and item list are rebuilt from
            // GetDesktopGroupButtonText and GetDesktopGroupMenuItems on each render, and the
            // chosen item's string is passed to OnDesktopGroupBySelected.
            __builder.OpenComponent<AmDropdownMenu>(45);
            __builder.AddComponentParameter(46, "Content", (object)TypeCheck<string>(GetDesktopGroupButtonText()));
            __builder.AddComponentParameter(47, "ButtonCssClass", (object)"am-dropdown-btn sched-toolbar-menu-btn");
            __builder.AddComponentParameter(48, "Title", (object)"Grouping");
            __builder.AddComponentParameter(49, "Items", (object)TypeCheck<IEnumerable<AmDropdownItem>>(GetDesktopGroupMenuItems()));
            __builder.AddComponentParameter(50, "OnItemSelected", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, new Func<string, System.Threading.Tasks.Task>(OnDesktopGroupBySelected))));
            __builder.CloseComponent();
            __builder.AddMarkupContent(51, "\n\n                        ");
            // The action menu shows only an icon, with no caret. The desktop and mobile copies
            // share GetTargetActionMenuItems and OnMobileActionsSelected, so they always offer the
            // same actions and dispatch them the same way.
            __builder.OpenComponent<AmDropdownMenu>(52);
            __builder.AddComponentParameter(53, "IconCss", (object)"e-icons e-menu");
            __builder.AddComponentParameter(54, "ButtonCssClass", (object)"am-dropdown-btn sched-mobile-dropdown-btn");
            __builder.AddComponentParameter(55, "Title", (object)"Target actions");
            __builder.AddComponentParameter(56, "ShowCaret", (object)TypeCheck<bool>(false));
            __builder.AddComponentParameter(57, "Items", (object)TypeCheck<IEnumerable<AmDropdownItem>>(GetTargetActionMenuItems()));
            __builder.AddComponentParameter(58, "OnItemSelected", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, new Func<string, System.Threading.Tasks.Task>(OnMobileActionsSelected))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            // The bulk bar appears only outside tree view and only while _selectedTargets holds at
            // least one id. It disappears as soon as a handler empties the set and the component
            // re-renders.
            if (_targetViewMode != "tree" && _selectedTargets.Any())
            {
                __builder.OpenElement(59, "div");
                __builder.AddAttribute(60, "class", "flex flex-wrap items-center gap-2");
                __builder.OpenComponent<SfButton>(61);
                __builder.AddComponentParameter(62, "IconCss", (object)"e-icons e-trash");
                __builder.AddComponentParameter(63, "CssClass", (object)"am-action-btn am-action-btn--danger");
                // HandleBulkDelete returns a Task, so the EventCallback awaits it before the
                // follow-up re-render. The label interpolates the current selection count, for
                // example "Delete (3)" when three ids are selected.
                __builder.AddComponentParameter(64, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(HandleBulkDelete))));
                __builder.AddComponentParameter(65, "Content", (object)TypeCheck<string>((string)$"{((IStringLocalizer)localizer)["Delete"]} ({_selectedTargets.Count})"));
                __builder.CloseComponent();
                __builder.AddMarkupContent(66, "\n                        ");
                __builder.OpenComponent<SfButton>(67);
                __builder.AddComponentParameter(68, "IconCss", (object)"e-icons e-close");
                __builder.AddComponentParameter(69, "CssClass", (object)"am-action-btn");
                // ClearSelection is a synchronous Action. Once it empties _selectedTargets, the
                // next render removes this bar and resets the select-all checkbox through
                // IsAllSelected and IsPartiallySelected.
                __builder.AddComponentParameter(70, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ClearSelection))));
                __builder.AddComponentParameter(71, "Content", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["Clear"]));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\n\n            ");
            __builder.OpenElement(73, "div");
            // The mobile toolbar is the breakpoint counterpart of the desktop one. On a native
            // mobile platform it is drawn flat, without the card border and shadow used in a
            // browser.
            __builder.AddAttribute(74, "class", "md:hidden flex flex-col gap-3");
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", _isMobilePlatform ? "flex items-center gap-2 px-0 py-1" : "flex items-center gap-2 rounded-[1.2rem] border border-slate-200 bg-white/90 px-2.5 py-2.5 shadow-sm dark:border-slate-800 dark:bg-slate-950/85");
            if (_targetViewMode != "tree")
            {
                __builder.OpenComponent<SfCheckBox<bool>>(77);
                __builder.AddComponentParameter(78, "Checked", (object)TypeCheck<bool>(IsAllSelected()));
                __builder.AddComponentParameter(79, "Indeterminate", (object)TypeCheck<bool>(IsPartiallySelected()));
                __builder.AddComponentParameter(80, "CssClass", (object)"e-bigger");
                __builder.AddComponentParameter(81, "Label", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["SelectAll"]));
                __builder.AddComponentParameter(82, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>>(EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>((object)this, new Action<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(HandleSelectAllChanged))));
                __builder.CloseComponent();
            }
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "ml-auto flex items-center gap-2 shrink-0");
            __builder.OpenElement(85, "button");
            __builder.AddAttribute(86, "type", "button");
            __builder.AddAttribute(87, "class", "sched-mobile-icon-btn");
            // The mobile filter button has its own label and toggle method, separate from the
            // desktop ones. ShouldShowFilterPanel below is the single place that decides whether a
            // panel is open, whichever button was used.
            __builder.AddAttribute(88, "title", GetMobileFilterButtonLabel());
            __builder.AddAttribute(89, "aria-label", GetMobileFilterButtonLabel());
            __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ToggleMobileFilterPanel)));
            __builder.AddMarkupContent(91, "<i class=\"e-icons e-filter\"></i>");
            __builder.CloseElement();
            // On narrow screens the grouping menu is left out in tree view, while the desktop
            // toolbar keeps it. It uses its own text, items and handler, so mobile grouping
            // choices go through OnMobileGroupBySelected.
            if (_targetViewMode != "tree")
            {
                __builder.OpenComponent<AmDropdownMenu>(92);
                __builder.AddComponentParameter(93, "Content", (object)TypeCheck<string>(GetMobileGroupButtonText()));
                __builder.AddComponentParameter(94, "ButtonCssClass", (object)"am-dropdown-btn sched-toolbar-menu-btn");
                __builder.AddComponentParameter(95, "Title", (object)"Grouping");
                __builder.AddComponentParameter(96, "Items", (object)TypeCheck<IEnumerable<AmDropdownItem>>(GetMobileGroupMenuItems()));
                __builder.AddComponentParameter(97, "OnItemSelected", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, new Func<string, System.Threading.Tasks.Task>(OnMobileGroupBySelected))));
                __builder.CloseComponent();
            }
            __builder.OpenComponent<AmDropdownMenu>(98);
            __builder.AddComponentParameter(99, "IconCss", (object)"e-icons e-menu");
            __builder.AddComponentParameter(100, "ButtonCssClass", (object)"am-dropdown-btn sched-mobile-dropdown-btn");
            __builder.AddComponentParameter(101, "Title", (object)"Target actions");
            __builder.AddComponentParameter(102, "ShowCaret", (object)TypeCheck<bool>(false));
            __builder.AddComponentParameter(103, "Items", (object)TypeCheck<IEnumerable<AmDropdownItem>>(GetTargetActionMenuItems()));
            __builder.AddComponentParameter(104, "OnItemSelected", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, new Func<string, System.Threading.Tasks.Task>(OnMobileActionsSelected))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            // This mirrors the desktop bulk bar with the same conditions and handlers, so both
            // show the same count and act on the same _selectedTargets set.
            if (_targetViewMode != "tree" && _selectedTargets.Any())
            {
                __builder.OpenElement(105, "div");
                __builder.AddAttribute(106, "class", "flex flex-wrap items-center gap-2");
                __builder.OpenComponent<SfButton>(107);
                __builder.AddComponentParameter(108, "IconCss", (object)"e-icons e-trash");
                __builder.AddComponentParameter(109, "CssClass", (object)"am-action-btn am-action-btn--danger");
                __builder.AddComponentParameter(110, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(HandleBulkDelete))));
                __builder.AddComponentParameter(111, "Content", (object)TypeCheck<string>((string)$"{((IStringLocalizer)localizer)["Delete"]} ({_selectedTargets.Count})"));
                __builder.CloseComponent();
                __builder.AddMarkupContent(113, "\n                        ");
                __builder.OpenComponent<SfButton>(114);
                __builder.AddComponentParameter(115, "IconCss", (object)"e-icons e-close");
                __builder.AddComponentParameter(116, "CssClass", (object)"am-action-btn");
                __builder.AddComponentParameter(117, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ClearSelection))));
                __builder.AddComponentParameter(118, "Content", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["Clear"]));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // There is one filter panel for both toolbars, placed after them. Its layout is chosen
            // by _isMobilePlatform and the view mode, not by screen width, so a narrow browser
            // window still gets the grid layout below.
            if (ShouldShowFilterPanel())
            {
                __builder.OpenElement(119, "div");
                __builder.AddAttribute(120, "class", _isMobilePlatform ? "mt-2 px-0 py-1.5" : "mt-3 rounded-[1.2rem] border border-slate-200 bg-white/90 px-2.5 py-3 shadow-sm dark:border-slate-800 dark:bg-slate-950/80");
                // The compact stacked layout is used only on a native mobile platform outside tree
                // view. A mobile platform in tree view falls through to the grid layout, which is
                // the only one with the tree's completion filter and tree sort options.
                if (_isMobilePlatform && _targetViewMode != "tree")
                {
                    __builder.OpenElement(121, "div");
                    __builder.AddAttribute(122, "class", "flex flex-col gap-3");
                    __builder.OpenElement(123, "div");
                    __builder.OpenElement(124, "label");
                    __builder.AddAttribute(125, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(126, (string)((IStringLocalizer)localizer)["Search"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(127, "\n                                ");
                    __builder.OpenComponent<SfTextBox>(128);
                    __builder.AddComponentParameter(129, "Placeholder", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["SearchTargets"]));
                    // The search box receives no Value parameter, so its text is not driven from
                    // component state. Each Input event goes to OnSearchInput, which fires per
                    // change rather than on commit. The compact and grid layouts each create their
                    // own text box, so text typed into one is not shown in the other.
                    __builder.AddComponentParameter(130, "Input", (object)TypeCheck<EventCallback<InputEventArgs>>(EventCallback.Factory.Create<InputEventArgs>((object)this, new Action<InputEventArgs>(OnSearchInput))));
                    __builder.AddComponentParameter(131, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(132, "\n                            ");
                    __builder.OpenElement(133, "div");
                    __builder.AddAttribute(134, "class", "grid grid-cols-[minmax(0,1fr)_minmax(0,1fr)_auto] gap-2 items-end");
                    __builder.OpenElement(135, "div");
                    __builder.AddAttribute(136, "class", "min-w-0");
                    __builder.OpenElement(137, "label");
                    __builder.AddAttribute(138, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(139, (string)((IStringLocalizer)localizer)["Status"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(140, "\r\n                                    ");
                    // The status dropdown is bound both ways to _targetStatusFilter through Value,
                    // ValueChanged and ValueExpression. The nested events component also routes
                    // ValueChange to OnStatusFilterChanged, so a selection both writes the field
                    // and notifies that handler. When _targetStatusFilter is null the placeholder
                    // text is shown.
                    __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(141);
                    __builder.AddComponentParameter(142, "DataSource", (object)TypeCheck<IEnumerable<string>>(_statusFilterOptions));
                    __builder.AddComponentParameter(143, "Placeholder", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["AllStatuses"]));
                    __builder.AddComponentParameter(144, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                    __builder.AddComponentParameter(145, "Value", (object)TypeCheck<string>(_targetStatusFilter));
                    // CreateInferredEventCallback wraps the setter lambda so that choosing a value
                    // assigns the field and then re-renders this component, which is how the
                    // dropdown's selection comes back as the next Value.
                    __builder.AddComponentParameter(146, "ValueChanged", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback<string>((object)this, new Action<string>((string __value) => _targetStatusFilter = __value), _targetStatusFilter))));
                    // ValueExpression hands the dropdown an expression naming the bound field,
                    // which Blazor form components use to identify that field, for example for
                    // validation messages.
                    __builder.AddComponentParameter(147, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((System.Linq.Expressions.Expression<Func<string>>)(() => _targetStatusFilter)));
                    __builder.AddAttribute(148, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<string, string>>(149);
                        __builder2.AddComponentParameter(150, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>((object)this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>(OnStatusFilterChanged))));
                        __builder2.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(151, "\r\n                                ");
                    __builder.OpenElement(152, "div");
                    __builder.AddAttribute(153, "class", "min-w-0");
                    __builder.OpenElement(154, "label");
                    __builder.AddAttribute(155, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(156, (string)((IStringLocalizer)localizer)["SortBy"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(157, "\r\n                                    ");
                    // The list-mode sort dropdown is typed on the ScheduledTargetSortField enum
                    // and bound both ways to _currentSortField. OnSortFieldChanged is attached
                    // through the nested events component in the same way as the status filter.
                    __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<ScheduledTargetSortField, ScheduledTargetSortField>>(158);
                    __builder.AddComponentParameter(159, "DataSource", (object)TypeCheck<IEnumerable<ScheduledTargetSortField>>(_sortFieldOptions));
                    __builder.AddComponentParameter(160, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                    __builder.AddComponentParameter(161, "Value", (object)TypeCheck<ScheduledTargetSortField>(_currentSortField));
                    __builder.AddComponentParameter(162, "ValueChanged", (object)TypeCheck<EventCallback<ScheduledTargetSortField>>(EventCallback.Factory.Create<ScheduledTargetSortField>((object)this, RuntimeHelpers.CreateInferredEventCallback<ScheduledTargetSortField>((object)this, new Action<ScheduledTargetSortField>((ScheduledTargetSortField __value) => _currentSortField = __value), _currentSortField))));
                    __builder.AddComponentParameter(163, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<ScheduledTargetSortField>>>((System.Linq.Expressions.Expression<Func<ScheduledTargetSortField>>)(() => _currentSortField)));
                    __builder.AddAttribute(164, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<ScheduledTargetSortField, ScheduledTargetSortField>>(165);
                        __builder2.AddComponentParameter(166, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>((object)this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>(OnSortFieldChanged))));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(167, "\r\n                                        ");
                        __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<ScheduledTargetSortField>>(168);
                        // ItemTemplate is called once per option with that enum value as context,
                        // so the list shows GetSortFieldDisplayName text instead of the raw enum
                        // names.
                        __builder2.AddAttribute(169, "ItemTemplate", (RenderFragment<ScheduledTargetSortField>)(context => __builder3 =>
                        {
                            __builder3.AddContent(170, GetSortFieldDisplayName(context));
                        }));
                        __builder2.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(171, "\r\n                                ");
                    __builder.OpenElement(172, "div");
                    __builder.AddAttribute(173, "class", "min-w-[2.35rem]");
                    __builder.OpenElement(174, "label");
                    __builder.AddAttribute(175, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(176, (string)((IStringLocalizer)localizer)["Order"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(177, "\n                                    ");
                    __builder.OpenComponent<SfButton>(178);
                    // The button's class and icon both come from helper methods that read the
                    // current direction. Its tooltip is chosen from _sortAscending directly, so
                    // after ToggleSortDirection runs and the component re-renders, the icon, style
                    // and tooltip all change together.
                    __builder.AddComponentParameter(179, "CssClass", (object)TypeCheck<string>(GetSortDirectionButtonClass() + " am-action-btn--icon sched-toolbar-order-btn"));
                    __builder.AddComponentParameter(180, "IconCss", (object)TypeCheck<string>(GetSortDirectionIcon()));
                    __builder.AddComponentParameter(181, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ToggleSortDirection))));
                    // ToString on the LocalizedString returns its text, which gives the same
                    // result as the string cast used elsewhere.
                    __builder.AddComponentParameter(182, "Title", (object)(_sortAscending ? ((IStringLocalizer)localizer)["Ascending"].ToString() : ((IStringLocalizer)localizer)["Descending"].ToString()));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // The grid layout stacks controls on small screens and uses 12 columns from
                    // the xl breakpoint. In tree view the spans are search 5, status 2, completion
                    // 2 and sort 3, filling all 12. In list view they are search 5, status 2, sort
                    // 3 and order 1, which leaves one column empty. Any new control added here has
                    // to fit within those 12 columns.
                    __builder.OpenElement(183, "div");
                    __builder.AddAttribute(184, "class", "sched-targets-toolbar grid grid-cols-1 gap-3 md:grid-cols-2 xl:grid-cols-12 xl:items-end");
                    __builder.OpenElement(185, "div");
                    __builder.AddAttribute(186, "class", "xl:col-span-5");
                    __builder.OpenElement(187, "label");
                    __builder.AddAttribute(188, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(189, (string)((IStringLocalizer)localizer)["Search"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(190, "\n                                ");
                    __builder.OpenComponent<SfTextBox>(191);
                    __builder.AddComponentParameter(192, "Placeholder", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["SearchTargets"]));
                    __builder.AddComponentParameter(193, "Input", (object)TypeCheck<EventCallback<InputEventArgs>>(EventCallback.Factory.Create<InputEventArgs>((object)this, new Action<InputEventArgs>(OnSearchInput))));
                    __builder.AddComponentParameter(194, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(195, "\n\r\n                            ");
                    __builder.OpenElement(196, "div");
                    __builder.AddAttribute(197, "class", "xl:col-span-2");
                    __builder.OpenElement(198, "label");
                    __builder.AddAttribute(199, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    __builder.AddContent(200, (string)((IStringLocalizer)localizer)["Status"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(201, "\r\n                                ");
                    __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(202);
                    __builder.AddComponentParameter(203, "DataSource", (object)TypeCheck<IEnumerable<string>>(_statusFilterOptions));
                    __builder.AddComponentParameter(204, "Placeholder", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["AllStatuses"]));
                    __builder.AddComponentParameter(205, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                    __builder.AddComponentParameter(206, "Value", (object)TypeCheck<string>(_targetStatusFilter));
                    __builder.AddComponentParameter(207, "ValueChanged", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback<string>((object)this, new Action<string>((string __value) => _targetStatusFilter = __value), _targetStatusFilter))));
                    __builder.AddComponentParameter(208, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((System.Linq.Expressions.Expression<Func<string>>)(() => _targetStatusFilter)));
                    __builder.AddAttribute(209, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<string, string>>(210);
                        __builder2.AddComponentParameter(211, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>((object)this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>(OnStatusFilterChanged))));
                        __builder2.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    // Completion filtering exists only in tree view, and its options come from
                    // _treeCompletionFilterOptions. Its label is written as fixed markup rather
                    // than looked up through the localizer like the other labels.
                    if (_targetViewMode == "tree")
                    {
                        __builder.OpenElement(212, "div");
                        __builder.AddAttribute(213, "class", "xl:col-span-2");
                        __builder.AddMarkupContent(214, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400\">Completion</label>\r\n                                    ");
                        __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(215);
                        __builder.AddComponentParameter(216, "DataSource", (object)TypeCheck<IEnumerable<string>>(_treeCompletionFilterOptions));
                        __builder.AddComponentParameter(217, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                        __builder.AddComponentParameter(218, "Value", (object)TypeCheck<string>(_treeCompletionFilter));
                        // _treeCompletionFilter is bound both ways and also passed to the tree
                        // view as CompletionFilter, so a selection here changes the tree's
                        // parameters on the next render.
                        __builder.AddComponentParameter(219, "ValueChanged", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback<string>((object)this, new Action<string>((string __value) => _treeCompletionFilter = __value), _treeCompletionFilter))));
                        __builder.AddComponentParameter(220, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((System.Linq.Expressions.Expression<Func<string>>)(() => _treeCompletionFilter)));
                        __builder.AddAttribute(221, "ChildContent", (RenderFragment)(__builder2 =>
                        {
                            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<string, string>>(222);
                            // The change arguments are discarded and OnTreeFiltersChanged is
                            // called. Its Task is returned, so the EventCallback awaits it before
                            // re-rendering.
                            __builder2.AddComponentParameter(223, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>((object)this, new Func<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>, System.Threading.Tasks.Task>((Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string> _) => OnTreeFiltersChanged()))));
                            __builder2.CloseComponent();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.OpenElement(224, "div");
                        __builder.AddAttribute(225, "class", "xl:col-span-3");
                        __builder.OpenElement(226, "label");
                        __builder.AddAttribute(227, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                        __builder.AddContent(228, (string)((IStringLocalizer)localizer)["SortBy"]);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(229, "\r\n                                    ");
                        // Tree view sorts by a different enum, TargetSortByOption, kept in
                        // _treeSortBy, while list view uses _currentSortField. Because the two
                        // choices live in separate fields, switching view mode does not carry the
                        // sort over, and each mode shows its own last choice.
                        __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<TargetSortByOption, TargetSortByOption>>(230);
                        __builder.AddComponentParameter(231, "DataSource", (object)TypeCheck<IEnumerable<TargetSortByOption>>(_treeSortByOptions));
                        __builder.AddComponentParameter(232, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                        __builder.AddComponentParameter(233, "Value", (object)TypeCheck<TargetSortByOption>(_treeSortBy));
                        __builder.AddComponentParameter(234, "ValueChanged", (object)TypeCheck<EventCallback<TargetSortByOption>>(EventCallback.Factory.Create<TargetSortByOption>((object)this, RuntimeHelpers.CreateInferredEventCallback<TargetSortByOption>((object)this, new Action<TargetSortByOption>((TargetSortByOption __value) => _treeSortBy = __value), _treeSortBy))));
                        __builder.AddComponentParameter(235, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<TargetSortByOption>>>((System.Linq.Expressions.Expression<Func<TargetSortByOption>>)(() => _treeSortBy)));
                        __builder.AddAttribute(236, "ChildContent", (RenderFragment)(__builder2 =>
                        {
                            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<TargetSortByOption, TargetSortByOption>>(237);
                            // Tree sort changes go to the same OnTreeFiltersChanged as completion
                            // changes. Tree view has no direction button, so any direction has to
                            // be part of the TargetSortByOption value.
                            __builder2.AddComponentParameter(238, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetSortByOption, TargetSortByOption>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetSortByOption, TargetSortByOption>>((object)this, new Func<Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetSortByOption, TargetSortByOption>, System.Threading.Tasks.Task>((Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetSortByOption, TargetSortByOption> _) => OnTreeFiltersChanged()))));
                            __builder2.CloseComponent();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Outside tree view the grid layout shows the same list-mode sort control
                        // as the compact layout, bound to the same field and handler, so both
                        // layouts stay in step.
                        __builder.OpenElement(239, "div");
                        __builder.AddAttribute(240, "class", "xl:col-span-3");
                        __builder.OpenElement(241, "label");
                        __builder.AddAttribute(242, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                        __builder.AddContent(243, (string)((IStringLocalizer)localizer)["SortBy"]);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(244, "\r\n                                    ");
                        __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<ScheduledTargetSortField, ScheduledTargetSortField>>(245);
                        __builder.AddComponentParameter(246, "DataSource", (object)TypeCheck<IEnumerable<ScheduledTargetSortField>>(_sortFieldOptions));
                        __builder.AddComponentParameter(247, "CssClass", (object)"am-select-control am-select-control--compact w-full");
                        __builder.AddComponentParameter(248, "Value", (object)TypeCheck<ScheduledTargetSortField>(_currentSortField));
                        __builder.AddComponentParameter(249, "ValueChanged", (object)TypeCheck<EventCallback<ScheduledTargetSortField>>(EventCallback.Factory.Create<ScheduledTargetSortField>((object)this, RuntimeHelpers.CreateInferredEventCallback<ScheduledTargetSortField>((object)this, new Action<ScheduledTargetSortField>((ScheduledTargetSortField __value) => _currentSortField = __value), _currentSortField))));
                        __builder.AddComponentParameter(250, "ValueExpression", (object)TypeCheck<System.Linq.Expressions.Expression<Func<ScheduledTargetSortField>>>((System.Linq.Expressions.Expression<Func<ScheduledTargetSortField>>)(() => _currentSortField)));
                        __builder.AddAttribute(251, "ChildContent", (RenderFragment)(__builder2 =>
                        {
                            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<ScheduledTargetSortField, ScheduledTargetSortField>>(252);
                            __builder2.AddComponentParameter(253, "ValueChange", (object)TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>>(EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>((object)this, new Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField>>(OnSortFieldChanged))));
                            __builder2.CloseComponent();
                            __builder2.AddMarkupContent(254, "\r\n                                        ");
                            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<ScheduledTargetSortField>>(255);
                            __builder2.AddAttribute(256, "ItemTemplate", (RenderFragment<ScheduledTargetSortField>)(context => __builder3 =>
                            {
                                __builder3.AddContent(257, GetSortFieldDisplayName(context));
                            }));
                            __builder2.CloseComponent();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    // The order button is only shown outside tree view, together with the list
                    // sort field.
                    if (_targetViewMode != "tree")
                    {
                        __builder.OpenElement(258, "div");
                        __builder.AddAttribute(259, "class", "xl:col-span-1");
                        __builder.OpenElement(260, "label");
                        __builder.AddAttribute(261, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                        __builder.AddContent(262, (string)((IStringLocalizer)localizer)["Order"]);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(263, "\n                                    ");
                        __builder.OpenComponent<SfButton>(264);
                        __builder.AddComponentParameter(265, "CssClass", (object)TypeCheck<string>(GetSortDirectionButtonClass() + " am-action-btn--icon sched-toolbar-order-btn"));
                        __builder.AddComponentParameter(266, "IconCss", (object)TypeCheck<string>(GetSortDirectionIcon()));
                        __builder.AddComponentParameter(267, "OnClick", (object)TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ToggleSortDirection))));
                        __builder.AddComponentParameter(268, "Title", (object)(_sortAscending ? ((IStringLocalizer)localizer)["Ascending"].ToString() : ((IStringLocalizer)localizer)["Descending"].ToString()));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The regrade status text is shown only when it has non-whitespace content. Setting
            // _regradeActiveTargetsStatus to null, empty or blank removes the line.
            if (!string.IsNullOrWhiteSpace(_regradeActiveTargetsStatus))
            {
                __builder.OpenElement(269, "div");
                __builder.AddAttribute(270, "class", "mt-2 text-xs text-gray-600 dark:text-gray-300");
                __builder.AddContent(271, _regradeActiveTargetsStatus);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // --------------------------------------------------
            // container
            // --------------------------------------------------
            __builder.OpenElement(272, "div");
            __builder.AddAttribute(273, "id", "sched-targets-container");
            // The loading spinner takes priority over both views. While _isLoadingTargets is true
            // neither the tree nor the list is rendered, so they lose any internal state and start
            // fresh once loading ends.
            if (_isLoadingTargets)
            {
                __builder.OpenElement(274, "div");
                __builder.AddAttribute(275, "class", "flex items-center justify-center py-8");
                __builder.OpenComponent<AstroSpinner>(276);
                __builder.AddComponentParameter(277, "ShowTitle", (object)TypeCheck<bool>(false));
                __builder.AddComponentParameter(278, "Message", (object)TypeCheck<string>((string)((IStringLocalizer)localizer)["LoadingTargets"]));
                __builder.AddComponentParameter(279, "Size", (object)TypeCheck<AstroSpinner.SpinnerSize>(AstroSpinner.SpinnerSize.Medium));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (_targetViewMode == "tree")
            {
                // Tree view mode
                __builder.OpenComponent<ScheduledTargetTreeView>(280);
                __builder.AddComponentParameter(281, "Targets", (object)TypeCheck<List<ScheduledTargetDto>>(_displayedTargets));
                // _focusedTargetId is a nullable Guid, so null means no target is highlighted.
                __builder.AddComponentParameter(282, "HighlightedTargetId", (object)TypeCheck<Guid?>(_focusedTargetId));
                __builder.AddComponentParameter(283, "UseExternalControls", (object)TypeCheck<bool>(true));
                __builder.AddComponentParameter(284, "SearchText", (object)TypeCheck<string>(_targetSearchText));
                // The string status filter is turned into a nullable ScheduledTargetStatus by
                // GetTreeSelectedStatus, because the tree takes the enum while the dropdown holds
                // strings.
                __builder.AddComponentParameter(285, "SelectedStatus", (object)TypeCheck<ScheduledTargetStatus?>(GetTreeSelectedStatus()));
                __builder.AddComponentParameter(286, "CompletionFilter", (object)TypeCheck<string>(_treeCompletionFilter));
                // Tree grouping reads _treeGroupBy, while the list below reads _targetGroupBy, so
                // each view keeps its own grouping.
                __builder.AddComponentParameter(287, "GroupBy", (object)TypeCheck<TargetGroupByOption>(_treeGroupBy));
                __builder.AddComponentParameter(288, "SortBy", (object)TypeCheck<TargetSortByOption>(_treeSortBy));
                __builder.AddComponentParameter(289, "OnTargetEdit", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleEditTarget))));
                __builder.AddComponentParameter(290, "OnViewInSkyAtlas", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleViewInSkyAtlas))));
                __builder.AddComponentParameter(291, "OnViewCapturedImages", (object)TypeCheck<EventCallback<(ScheduledTargetDto, int?)>>(EventCallback.Factory.Create<(ScheduledTargetDto, int?)>((object)this, new Func<(ScheduledTargetDto, int?), System.Threading.Tasks.Task>(HandleViewCapturedImagesWithPanel))));
                __builder.AddComponentParameter(292, "OnEditImagingGoals", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleEditImagingGoals))));
                __builder.AddComponentParameter(293, "OnDelete", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Action<Guid>(HandleDeleteTargetById))));
                // This and the other Func-valued parameters are passed as they are, without
                // TypeCheck, since their delegate types are fixed by the child's parameter
                // declarations.
                __builder.AddComponentParameter(294, "GetImagingPossibilitiesForTarget", (object)GetImagingPossibilitiesForTargetFunc);
                __builder.AddComponentParameter(295, "Observatory", (object)TypeCheck<ObservatoryDto>(SelectedObservatory));
                // A new delegate over GetChartFilterProfilesForTarget is created on every render.
                // Blazor cannot prove a delegate parameter unchanged, so this child has its
                // parameters set again each time this component renders.
                __builder.AddComponentParameter(296, "GetFilterProfilesByNameForTarget", (object)new Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>>(GetChartFilterProfilesForTarget));
                __builder.AddComponentParameter(297, "IsLoadingImagingPossibilities", (object)IsLoadingImagingPossibilitiesFunc);
                __builder.AddComponentParameter(298, "ShouldShowLoadFullYearButton", (object)ShouldShowLoadFullYearButtonFunc);
                // Imaging-possibility loading, full-year loading and date selection use the same
                // handlers in tree and list view, so both views share the same loading paths and
                // caches behind them.
                __builder.AddComponentParameter(299, "OnLoadImagingPossibilitiesNeeded", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Func<Guid, System.Threading.Tasks.Task>(HandleLoadInitialImagingPossibilities))));
                __builder.AddComponentParameter(300, "OnLoadFullYear", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Func<Guid, System.Threading.Tasks.Task>(HandleLoadFullYear))));
                __builder.AddComponentParameter(301, "OnImagingDateSelected", (object)TypeCheck<EventCallback<(ScheduledTargetDto, DateTime)>>(EventCallback.Factory.Create<(ScheduledTargetDto, DateTime)>((object)this, new Func<(ScheduledTargetDto, DateTime), System.Threading.Tasks.Task>(HandleImagingDateSelected))));
                // OnRefresh is a non-generic EventCallback, so the tree can trigger
                // RefreshTargetsFromUi without passing any data.
                __builder.AddComponentParameter(302, "OnRefresh", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(RefreshTargetsFromUi))));
                __builder.CloseComponent();
            }
            else
            {
                // List view mode
                __builder.OpenComponent<ScheduledTargetListView>(303);
                __builder.AddComponentParameter(304, "Targets", (object)TypeCheck<List<ScheduledTargetDto>>(_pagedTargets));
                __builder.AddComponentParameter(305, "GroupBy", (object)TypeCheck<TargetGroupByOption>(_targetGroupBy));
                __builder.AddComponentParameter(306, "OnEdit", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleEditTarget))));
                __builder.AddComponentParameter(307, "OnDelete", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Action<Guid>(HandleDeleteTargetById))));
                __builder.AddComponentParameter(308, "OnViewSessions", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Action<Guid>(HandleViewSessions))));
                __builder.AddComponentParameter(309, "OnViewCaptures", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleViewCaptures))));
                __builder.AddComponentParameter(310, "OnViewInSkyAtlas", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleViewInSkyAtlas))));
                __builder.AddComponentParameter(311, "OnTargetUpdated", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleTargetUpdated))));
                // Multi-select is always on. _selectedTargets is passed as the set itself, and
                // changes come back as (Id, Selected) pairs through HandleTargetSelected, which
                // keeps this component in charge of the set that the select-all checkbox and the
                // bulk bar read.
                __builder.AddComponentParameter(312, "IsMultiSelectMode", (object)TypeCheck<bool>(true));
                __builder.AddComponentParameter(313, "SelectedTargets", (object)TypeCheck<HashSet<Guid>>(_selectedTargets));
                __builder.AddComponentParameter(314, "OnTargetSelected", (object)TypeCheck<EventCallback<(Guid Id, bool Selected)>>(EventCallback.Factory.Create<(Guid Id, bool Selected)>((object)this, new Action<(Guid Id, bool Selected)>(HandleTargetSelected))));
                // Chart and imaging-possibility visibility and auto-expansion each come from a
                // GetEffective method instead of a raw field, so any rule combining settings is
                // applied in one place for every render.
                __builder.AddComponentParameter(315, "ShowCharts", (object)TypeCheck<bool>(GetEffectiveShowCharts()));
                __builder.AddComponentParameter(316, "ShowImagingPossibilities", (object)TypeCheck<bool>(GetEffectiveShowImagingPossibilities()));
                __builder.AddComponentParameter(317, "AutoExpandCharts", (object)TypeCheck<bool>(GetEffectiveAutoExpandCharts()));
                __builder.AddComponentParameter(318, "AutoExpandImagingPossibilities", (object)TypeCheck<bool>(GetEffectiveAutoExpandImagingPossibilities()));
                __builder.AddComponentParameter(319, "Observatory", (object)TypeCheck<ObservatoryDto>(SelectedObservatory));
                // The chart window bounds are cast to DateTime? to match the child's nullable
                // parameters.
                __builder.AddComponentParameter(320, "ChartStartTime", (object)TypeCheck<DateTime?>((DateTime?)GetChartStartTime()));
                __builder.AddComponentParameter(321, "ChartEndTime", (object)TypeCheck<DateTime?>((DateTime?)GetChartEndTime()));
                __builder.AddComponentParameter(322, "GetDSOForTarget", (object)GetDSOForTargetFunc);
                __builder.AddComponentParameter(323, "GetChartDataForTarget", (object)GetChartDataForTargetFunc);
                __builder.AddComponentParameter(324, "GetFilterProfilesByNameForTarget", (object)new Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>>(GetChartFilterProfilesForTarget));
                __builder.AddComponentParameter(325, "GetImagingPossibilitiesForTarget", (object)GetImagingPossibilitiesForTargetFunc);
                __builder.AddComponentParameter(326, "IsLoadingImagingPossibilities", (object)IsLoadingImagingPossibilitiesFunc);
                __builder.AddComponentParameter(327, "ShouldShowLoadFullYearButton", (object)ShouldShowLoadFullYearButtonFunc);
                __builder.AddComponentParameter(328, "OnLoadImagingPossibilitiesNeeded", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Func<Guid, System.Threading.Tasks.Task>(HandleLoadInitialImagingPossibilities))));
                __builder.AddComponentParameter(329, "OnLoadFullYear", (object)TypeCheck<EventCallback<Guid>>(EventCallback.Factory.Create<Guid>((object)this, new Func<Guid, System.Threading.Tasks.Task>(HandleLoadFullYear))));
                __builder.AddComponentParameter(330, "OnImagingDateSelected", (object)TypeCheck<EventCallback<(ScheduledTargetDto, DateTime)>>(EventCallback.Factory.Create<(ScheduledTargetDto, DateTime)>((object)this, new Func<(ScheduledTargetDto, DateTime), System.Threading.Tasks.Task>(HandleImagingDateSelected))));
                __builder.AddComponentParameter(331, "OnEditImagingGoals", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleEditImagingGoals))));
                __builder.AddComponentParameter(332, "OnAssignAstroBinImage", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Action<ScheduledTargetDto>(HandleAssignAstroBinImage))));
                // Compact and full list share one component. CompactMode is true only for the
                // exact mode string "compact", so any other mode that is not "tree" gets the full
                // list layout.
                __builder.AddComponentParameter(333, "CompactMode", (object)TypeCheck<bool>(_targetViewMode == "compact"));
                __builder.AddComponentParameter(334, "HideImages", (object)TypeCheck<bool>(_hideImages));
                __builder.AddComponentParameter(335, "SchedulerTargetTemplates", (object)TypeCheck<List<SchedulerTargetTemplateDto>>(_schedulerTargetTemplates));
                __builder.AddComponentParameter(336, "GetCapturedImagesSummary", (object)GetCapturedImagesSummaryFunc);
                __builder.AddComponentParameter(337, "GetImageHistoryForTarget", (object)GetImageHistoryForTargetFunc);
                __builder.CloseComponent();

                // Pagination component
                __builder.OpenComponent<PaginationComponent>(338);
                __builder.AddComponentParameter(339, "CurrentPage", (object)TypeCheck<int>(_currentPage));
                __builder.AddComponentParameter(340, "CurrentPageSize", (object)TypeCheck<int>(_pageSize));
                __builder.AddComponentParameter(341, "TotalCount", (object)TypeCheck<int>(_displayedTargets.Count));
                __builder.AddComponentParameter(342, "TotalPages", (object)TypeCheck<int>(_totalPages));
                // OnPageChanged receives a (page, page size) tuple, so a single callback covers
                // both page moves and page-size changes.
                __builder.AddComponentParameter(343, "OnPageChanged", (object)TypeCheck<EventCallback<(int, int)>>(EventCallback.Factory.Create<(int, int)>((object)this, new Func<(int, int), System.Threading.Tasks.Task>(OnPageChanged))));
                // The pager is hidden when no targets remain after filtering, but it is still
                // rendered as a component.
                __builder.AddComponentParameter(344, "ShowPagination", (object)TypeCheck<bool>(_displayedTargets.Any()));
                __builder.AddComponentParameter(345, "ItemTypeName", (object)"targets");
                __builder.AddComponentParameter(346, "CompactMode", (object)TypeCheck<bool>(false));
                // On a native mobile platform the pager gets the flat style from the style block.
                // Otherwise an empty class string is passed.
                __builder.AddComponentParameter(347, "CssClass", (object)TypeCheck<string>(_isMobilePlatform ? "sched-pagination-flat" : ""));
                __builder.CloseComponent();
            }
            __builder.CloseElement(); // container
        }
        // The dialogs below come after the outer wrapper closes, so they exist in every state,
        // including the no-client and missing-configuration states. That is why their parameters
        // use null-conditional access on SelectedEquipment, SelectedObservatory and the per-dialog
        // target fields.
        __builder.CloseElement();

        // Create Target Dialog
        __builder.AddMarkupContent(348, "\r\n\r\n");
        // The create dialog has no visibility parameter. It is driven through _createTargetDialog,
        // which Blazor fills only after the dialog has rendered, so code that uses the reference
        // must run after the first render, for example from an event handler.
        __builder.OpenComponent<CreateScheduledTargetDialog>(349);
        __builder.AddComponentParameter(350, "OnClose", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(CloseCreateTargetDialog))));
        __builder.AddComponentParameter(351, "OnTargetCreated", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleTargetCreated))));
        __builder.AddComponentReferenceCapture(352, __value => { _createTargetDialog = (CreateScheduledTargetDialog)__value; });
        __builder.CloseComponent();

        // Manage Templates Dialog
        __builder.AddMarkupContent(353, "\r\n\r\n");
        __builder.OpenComponent<ManageTemplatesDialog>(354);
        // EquipmentId and ObservatoryId are null while the section has no configured client, since
        // the dialog is rendered regardless.
        __builder.AddComponentParameter(355, "EquipmentId", (object)TypeCheck<Guid?>(SelectedEquipment?.Id));
        __builder.AddComponentParameter(356, "ObservatoryId", (object)TypeCheck<Guid?>(SelectedObservatory?.Id));
        __builder.AddComponentParameter(357, "OnTemplatesChanged", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(HandleTemplatesChanged))));
        // _showManageTemplatesDialog is bound both ways. When the dialog closes itself it writes
        // false back through IsVisibleChanged, and the flag stays in step without a separate close
        // handler.
        __builder.AddComponentParameter(358, "IsVisible", (object)TypeCheck<bool>(_showManageTemplatesDialog));
        __builder.AddComponentParameter(359, "IsVisibleChanged", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, new Action<bool>((bool __value) => _showManageTemplatesDialog = __value), _showManageTemplatesDialog))));
        __builder.CloseComponent();

        // Delete Confirmation Dialog
        __builder.AddMarkupContent(360, "\r\n\r\n");
        // The confirmation dialog is given the CSS selector "#x-main-page" as its Target and shows
        // _deleteConfirmMessage. Its answer comes back as a bool to HandleDeleteConfirm. The
        // captured reference is how other code opens it, so _deleteConfirmMessage should be set
        // before that.
        __builder.OpenComponent<DialogYesNo>(361);
        __builder.AddComponentParameter(362, "Target", (object)"#x-main-page");
        __builder.AddComponentParameter(363, "Content", (object)TypeCheck<string>(_deleteConfirmMessage));
        __builder.AddComponentParameter(364, "OnClose", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, new Func<bool, System.Threading.Tasks.Task>(HandleDeleteConfirm))));
        __builder.AddComponentReferenceCapture(365, __value => { _deleteConfirmDialog = (DialogYesNo)__value; });
        __builder.CloseComponent();
        __builder.AddMarkupContent(366, "\n\r\n");
        // With no target chosen the sessions dialog still renders with Guid.Empty and an empty
        // name, so it must only be made visible after _targetToViewSessions is set. Its visibility
        // is bound both ways to _showViewSessionsDialog, and CloseViewSessionsDialog handles
        // explicit closing.
        __builder.OpenComponent<ViewSessionsDialog>(367);
        __builder.AddComponentParameter(368, "TargetId", (object)TypeCheck<Guid>(_targetToViewSessions?.Id ?? Guid.Empty));
        __builder.AddComponentParameter(369, "TargetName", (object)TypeCheck<string>(_targetToViewSessions?.Name ?? ""));
        __builder.AddComponentParameter(370, "OnClose", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Action(CloseViewSessionsDialog))));
        __builder.AddComponentParameter(371, "IsVisible", (object)TypeCheck<bool>(_showViewSessionsDialog));
        __builder.AddComponentParameter(372, "IsVisibleChanged", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, new Action<bool>((bool __value) => _showViewSessionsDialog = __value), _showViewSessionsDialog))));
        __builder.CloseComponent();

        // Captured Images Dialog
        __builder.AddMarkupContent(373, "\r\n\r\n");
        // Every parameter falls back to an empty value when _targetToViewCapturedImages is null.
        // ImagingGoals and Panels are then passed as null, and IsMosaic falls back to false.
        __builder.OpenComponent<CapturedImagesDialog>(374);
        __builder.AddComponentParameter(375, "TargetId", (object)TypeCheck<Guid>(_targetToViewCapturedImages?.Id ?? Guid.Empty));
        __builder.AddComponentParameter(376, "TargetName", (object)TypeCheck<string>(_targetToViewCapturedImages?.Name ?? ""));
        __builder.AddComponentParameter(377, "ImagingGoals", (object)TypeCheck<List<ImagingGoalDto>>(_targetToViewCapturedImages?.ImagingGoals));
        __builder.AddComponentParameter(378, "Panels", (object)TypeCheck<List<ScheduledTargetPanelDto>>(_targetToViewCapturedImages?.Panels));
        __builder.AddComponentParameter(379, "IsMosaic", (object)TypeCheck<bool>(_targetToViewCapturedImages?.IsMosaic ?? false));
        // Cached images are looked up by target id in _capturedImagesByTargetCache.
        // InitialCapturedImages is null both when no target is chosen and when the cache has no
        // entry for it.
        __builder.AddComponentParameter(380, "InitialCapturedImages", (object)TypeCheck<List<CapturedImageDto>?>(_targetToViewCapturedImages != null && _capturedImagesByTargetCache.TryGetValue(_targetToViewCapturedImages.Id, out var cachedImages) ? cachedImages : null));
        // The summary is read from _capturedImagesSummaries by the same target id.
        // GetValueOrDefault gives the type's default, null for a reference type, on a cache miss
        // instead of throwing.
        __builder.AddComponentParameter(381, "InitialSummary", (object)TypeCheck<CapturedImageSummaryDto>(_targetToViewCapturedImages != null ? _capturedImagesSummaries.GetValueOrDefault(_targetToViewCapturedImages.Id) : null));
        // _initialPanelNumberForCapturedImages is nullable, matching the (target, int?) pair that
        // the tree view sends through HandleViewCapturedImagesWithPanel.
        __builder.AddComponentParameter(382, "InitialPanelNumber", (object)TypeCheck<int?>(_initialPanelNumberForCapturedImages));
        __builder.AddComponentParameter(383, "ObservatoryTimezone", (object)TypeCheck<string>(SelectedObservatory?.Timezone));
        // Two click paths exist: a CapturedImageDto goes to HandleCapturedImageDataClick and an
        // ImageHistoryItemDto goes to HandleCapturedImageClick, so each handler gets the data
        // shape its source provides.
        __builder.AddComponentParameter(384, "OnCapturedImageClick", (object)TypeCheck<EventCallback<CapturedImageDto>>(EventCallback.Factory.Create<CapturedImageDto>((object)this, new Func<CapturedImageDto, System.Threading.Tasks.Task>(HandleCapturedImageDataClick))));
        __builder.AddComponentParameter(385, "OnImageClick", (object)TypeCheck<EventCallback<ImageHistoryItemDto>>(EventCallback.Factory.Create<ImageHistoryItemDto>((object)this, new Func<ImageHistoryItemDto, System.Threading.Tasks.Task>(HandleCapturedImageClick))));
        __builder.AddComponentParameter(386, "IsVisible", (object)TypeCheck<bool>(_showCapturedImagesDialog));
        __builder.AddComponentParameter(387, "IsVisibleChanged", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, new Action<bool>((bool __value) => _showCapturedImagesDialog = __value), _showCapturedImagesDialog))));
        __builder.CloseComponent();
        __builder.AddMarkupContent(388, "\n\r\n");

        // Edit ImagingGoals Dialog
        __builder.OpenComponent<EditImagingGoalsDialog>(389);
        __builder.AddComponentParameter(390, "OnGoalsUpdated", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleImagingGoalsUpdated))));
        __builder.AddComponentReferenceCapture(391, __value => { _editImagingGoalsDialog = (EditImagingGoalsDialog)__value; });
        __builder.CloseComponent();
        __builder.AddMarkupContent(392, "\r\n\r\n");
        // The image assignment dialog is also driven through its captured reference. On assignment
        // it returns a single string to HandleAstroBinImageAssigned.
        __builder.OpenComponent<AssignAstroBinImageDialog>(393);
        __builder.AddComponentParameter(394, "OnAssign", (object)TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, new Func<string, System.Threading.Tasks.Task>(HandleAstroBinImageAssigned))));
        __builder.AddComponentReferenceCapture(395, __value => { _astroBinDialog = (AssignAstroBinImageDialog)__value; });
        __builder.CloseComponent();
        __builder.AddMarkupContent(396, "\r\n\r\n");

        // Edit ScheduledTarget Dialog
        __builder.OpenComponent<EditScheduledTargetDialog>(397);
        __builder.AddComponentParameter(398, "Target", (object)TypeCheck<ScheduledTargetDto>(_targetToEdit));
        __builder.AddComponentParameter(399, "OnTargetUpdated", (object)TypeCheck<EventCallback<ScheduledTargetDto>>(EventCallback.Factory.Create<ScheduledTargetDto>((object)this, new Func<ScheduledTargetDto, System.Threading.Tasks.Task>(HandleTargetUpdatedDialog))));
        __builder.AddComponentParameter(400, "OnCancel", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Action(CloseEditTargetDialog))));
        __builder.AddComponentParameter(401, "IsVisible", (object)TypeCheck<bool>(_showEditTargetDialog));
        __builder.AddComponentParameter(402, "IsVisibleChanged", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, new Action<bool>((bool __value) => _showEditTargetDialog = __value), _showEditTargetDialog))));
        __builder.CloseComponent();
        __builder.AddMarkupContent(403, "\r\n\r\n");
        // The viewer takes its image as both a URL and a base64 string. Every metadata value is
        // read null-conditionally from _previewImageHistoryItem, so with no item set all of them
        // are passed as null.
        __builder.OpenComponent<ImageViewer>(404);
        __builder.AddComponentParameter(405, "OnClose", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(CloseImagePreview))));
        __builder.AddComponentParameter(406, "ImageUrl", (object)TypeCheck<string>(_previewImageDataUrl));
        __builder.AddComponentParameter(407, "ImageBase64", (object)TypeCheck<string>(GetPreviewImageBase64()));
        __builder.AddComponentParameter(408, "HintText", (object)TypeCheck<string>(_previewImageStatus));
        __builder.AddComponentParameter(409, "FileName", (object)TypeCheck<string>(_previewImageHistoryItem?.FileName));
        __builder.AddComponentParameter(410, "CapturedAt", (object)TypeCheck<DateTime?>(_previewImageHistoryItem?.CapturedAt));
        __builder.AddComponentParameter(411, "Filter", (object)TypeCheck<string>(_previewImageHistoryItem?.Filter));
        __builder.AddComponentParameter(412, "ExposureTime", (object)TypeCheck<double?>(_previewImageHistoryItem?.ExposureTime));
        __builder.AddComponentParameter(413, "HFR", (object)TypeCheck<double?>(_previewImageHistoryItem?.HFR));
        __builder.AddComponentParameter(414, "DetectedStars", (object)TypeCheck<int?>(_previewImageHistoryItem?.DetectedStars));
        // Eccentricity prefers the captured-image value and falls back to ImageHistoryItemCompat
        // only when _previewCapturedImage is null or its Eccentricity is null. For example, a
        // captured image with 0.42 shows 0.42 even if the history item has a different value.
        __builder.AddComponentParameter(415, "Eccentricity", (object)TypeCheck<double?>(_previewCapturedImage?.Eccentricity ?? Blazor.UI.RCL.Services.ImageHistoryItemCompat.GetOptionalEccentricity(_previewImageHistoryItem)));
        __builder.AddComponentParameter(416, "GradeScore", (object)TypeCheck<int?>(_previewImageHistoryItem?.GradeScore));
        __builder.AddComponentParameter(417, "GradeBand", (object)TypeCheck<string>(_previewImageHistoryItem?.GradeBand));
        __builder.AddComponentParameter(418, "Gain", (object)TypeCheck<int?>(_previewImageHistoryItem?.Gain));
        __builder.AddComponentParameter(419, "Offset", (object)TypeCheck<int?>(_previewImageHistoryItem?.Offset));
        __builder.AddComponentParameter(420, "CameraTemp", (object)TypeCheck<double?>(_previewImageHistoryItem?.CameraTemp));
        __builder.AddComponentParameter(421, "Binning", (object)TypeCheck<int?>(_previewImageHistoryItem?.Binning));
        __builder.AddComponentParameter(422, "Mean", (object)TypeCheck<double?>(_previewImageHistoryItem?.Mean));
        __builder.AddComponentParameter(423, "Median", (object)TypeCheck<double?>(_previewImageHistoryItem?.Median));
        __builder.AddComponentParameter(424, "StdDev", (object)TypeCheck<double?>(_previewImageHistoryItem?.StdDev));
        __builder.AddComponentParameter(425, "Min", (object)TypeCheck<double?>(_previewImageHistoryItem?.Min));
        __builder.AddComponentParameter(426, "Max", (object)TypeCheck<double?>(_previewImageHistoryItem?.Max));
        __builder.AddComponentParameter(427, "TargetName", (object)TypeCheck<string>(_previewImageHistoryItem?.TargetName));
        __builder.AddComponentParameter(428, "PanelNumber", (object)TypeCheck<int?>(_previewImageHistoryItem?.PanelNumber));
        __builder.AddComponentParameter(429, "RightAscension", (object)TypeCheck<double?>(_previewImageHistoryItem?.RightAscension));
        __builder.AddComponentParameter(430, "Declination", (object)TypeCheck<double?>(_previewImageHistoryItem?.Declination));
        __builder.AddComponentParameter(431, "Altitude", (object)TypeCheck<double?>(_previewImageHistoryItem?.Altitude));
        __builder.AddComponentParameter(432, "Azimuth", (object)TypeCheck<double?>(_previewImageHistoryItem?.Azimuth));
        __builder.AddComponentParameter(433, "CameraName", (object)TypeCheck<string>(_previewImageHistoryItem?.CameraName));
        __builder.AddComponentParameter(434, "TelescopeName", (object)TypeCheck<string>(_previewImageHistoryItem?.TelescopeName));
        __builder.AddComponentParameter(435, "FocalLength", (object)TypeCheck<double?>(_previewImageHistoryItem?.FocalLength));
        __builder.AddComponentParameter(436, "PixelScale", (object)TypeCheck<double?>(_previewImageHistoryItem?.PixelScale));
        __builder.AddComponentParameter(437, "FocuserPosition", (object)TypeCheck<int?>(_previewImageHistoryItem?.FocuserPosition));
        __builder.AddComponentParameter(438, "ImageWidth", (object)TypeCheck<int?>(_previewImageHistoryItem?.ImageWidth));
        __builder.AddComponentParameter(439, "ImageHeight", (object)TypeCheck<int?>(_previewImageHistoryItem?.ImageHeight));
        __builder.AddComponentParameter(440, "BitDepth", (object)TypeCheck<int?>(_previewImageHistoryItem?.BitDepth));
        __builder.AddComponentParameter(441, "WeatherTemperature", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherTemperature));
        __builder.AddComponentParameter(442, "WeatherHumidity", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherHumidity));
        __builder.AddComponentParameter(443, "WeatherDewPoint", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherDewPoint));
        __builder.AddComponentParameter(444, "WeatherPressure", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherPressure));
        __builder.AddComponentParameter(445, "WeatherCloudCover", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherCloudCover));
        __builder.AddComponentParameter(446, "WeatherWindSpeed", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherWindSpeed));
        __builder.AddComponentParameter(447, "WeatherSkyQuality", (object)TypeCheck<double?>(_previewImageHistoryItem?.WeatherSkyQuality));
        __builder.AddComponentParameter(448, "GuidingRmsRA", (object)TypeCheck<double?>(_previewImageHistoryItem?.GuidingRmsRA));
        __builder.AddComponentParameter(449, "GuidingRmsDec", (object)TypeCheck<double?>(_previewImageHistoryItem?.GuidingRmsDec));
        __builder.AddComponentParameter(450, "GuidingRmsTotal", (object)TypeCheck<double?>(_previewImageHistoryItem?.GuidingRmsTotal));
        // The full-resolution toggle is always shown, but it is enabled only when
        // CanToggleFullResolutionPreview allows it. Active, loading, path, URL and status come
        // from separate fields, and GetFullResolutionUnavailableReason supplies the text shown
        // when the toggle is disabled.
        __builder.AddComponentParameter(451, "ShowFullResolutionToggle", (object)TypeCheck<bool>(true));
        __builder.AddComponentParameter(452, "FullResolutionEnabled", (object)TypeCheck<bool>(CanToggleFullResolutionPreview()));
        __builder.AddComponentParameter(453, "IsFullResolutionActive", (object)TypeCheck<bool>(_showFullResolutionPreview));
        __builder.AddComponentParameter(454, "IsFullResolutionLoading", (object)TypeCheck<bool>(_isLoadingFullResolutionPreview));
        __builder.AddComponentParameter(455, "FullResolutionFilePath", (object)TypeCheck<string>(_fullResolutionPreviewFilePath));
        __builder.AddComponentParameter(456, "FullResolutionImageUrl", (object)TypeCheck<string>(_fullResolutionPreviewImageDataUrl));
        __builder.AddComponentParameter(457, "FullResolutionStatusText", (object)TypeCheck<string>(_fullResolutionPreviewStatus));
        __builder.AddComponentParameter(458, "FullResolutionUnavailableReason", (object)TypeCheck<string>(GetFullResolutionUnavailableReason()));
        // Requests to switch modes arrive as a bool for the wanted state, and cancelling an
        // in-progress download goes to CancelFullResolutionDownloadAsync, so this component keeps
        // the download state itself.
        __builder.AddComponentParameter(459, "FullResolutionModeChangeRequested", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, new Func<bool, System.Threading.Tasks.Task>(HandleFullResolutionModeChangeRequested))));
        __builder.AddComponentParameter(460, "CancelFullResolutionLoadRequested", (object)TypeCheck<EventCallback>(EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(CancelFullResolutionDownloadAsync))));
        // The == true comparison treats a null _previewCalibrationVariantInfo, and a null
        // HasOriginalVariant, as false, so the original/calibrated toggle is hidden unless an
        // original variant is known to exist.
        __builder.AddComponentParameter(461, "ShowAlternatePreviewToggle", (object)TypeCheck<bool>(_previewCalibrationVariantInfo?.HasOriginalVariant == true));
        __builder.AddComponentParameter(462, "AlternatePreviewEnabled", (object)TypeCheck<bool>(CanToggleOriginalVariantPreview()));
        __builder.AddComponentParameter(463, "IsAlternatePreviewActive", (object)TypeCheck<bool>(_showOriginalVariantPreview));
        __builder.AddComponentParameter(464, "IsAlternatePreviewLoading", (object)TypeCheck<bool>(_isLoadingOriginalVariantPreview));
        // The labels are fixed text: the primary preview is named "Calibrated" and the alternate
        // one "Original", matching the original-variant fields passed alongside them.
        __builder.AddComponentParameter(465, "AlternatePreviewLabel", (object)"Original");
        __builder.AddComponentParameter(466, "PrimaryPreviewLabel", (object)"Calibrated");
        __builder.AddComponentParameter(467, "AlternatePreviewImageUrl", (object)TypeCheck<string>(_originalVariantPreviewImageDataUrl));
        __builder.AddComponentParameter(468, "AlternatePreviewStatusText", (object)TypeCheck<string>(_originalVariantPreviewStatus));
        __builder.AddComponentParameter(469, "AlternatePreviewUnavailableReason", (object)TypeCheck<string>(GetOriginalVariantPreviewUnavailableReason()));
        __builder.AddComponentParameter(470, "AlternatePreviewModeChangeRequested", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, new Func<bool, System.Threading.Tasks.Task>(HandlePreviewVariantModeChangeRequested))));
        __builder.AddComponentParameter(471, "ObservatoryTimezone", (object)TypeCheck<string>(SelectedObservatory?.Timezone));
        // _showImagePreview is bound both ways, and OnClose also calls CloseImagePreview. Closing
        // therefore both clears the flag through the binding and runs that handler.
        __builder.AddComponentParameter(472, "IsVisible", (object)TypeCheck<bool>(_showImagePreview));
        __builder.AddComponentParameter(473, "IsVisibleChanged", (object)TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, new Action<bool>((bool __value) => _showImagePreview = __value), _showImagePreview))));
        __builder.CloseComponent();
    }
}

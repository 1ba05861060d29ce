/*
 * Builds the sky atlas's targets side panel directly with a RenderTreeBuilder, and
 * `_showScheduledTargets` picks between two modes. In scheduled mode the panel shows observatory,
 * equipment and client filters, a search box, sort controls and a paged list of scheduled targets.
 * In the other mode it hosts a `TargetSearch` component wired back to this component's centering,
 * details and coordinate methods. Dropdowns write their filter fields through two-way binding, and
 * their `ValueChange` events call this class's handlers, which update the list fields that the
 * next render reads. The loading flag and the filtered and paged target collections are shared
 * state that those handlers fill and this fragment only reads.
 */
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

public partial class SkyAtlasComponent : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Returns a delegate, so the tree is rebuilt from current field values on every render of the
    /// component. The sequence numbers are literal constants that rise in source order and are
    /// unique within this fragment. Blazor diffs trees by these numbers, so a new element needs its
    /// own unused number, and numbers must never be computed at run time.
    /// </summary>
    private RenderFragment RenderTargetsPanel() => __builder =>
    {
        // Local shorthand for the injected localizer. With the standard `IStringLocalizer`, a
        // missing resource key comes back as the key text itself rather than failing.
        string L(string key) => localizer[key];

        // Outermost column container. `min-h-0` lets the flex child below shrink and scroll
        // instead of forcing the panel to grow to fit the whole list.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex h-full min-h-0 flex-col");

        // Header: target mode switch and scheduled target filters
        __builder.OpenElement(2, "div");
        // `flex-shrink-0` keeps the header at its natural height, so only the list area gives up
        // space when the panel is short.
        __builder.AddAttribute(3, "class", "flex flex-wrap items-center gap-2 p-2 border-b border-gray-200 dark:border-gray-700 flex-shrink-0");

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "flex items-center gap-2");
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", "text-xs font-medium text-gray-700 dark:text-gray-300");
        __builder.AddContent(8, L("SavedTargets"));
        __builder.CloseElement();
        // The "SavedTargets" label sits on the left and "ActiveTargets" on the right, so checked
        // means the scheduled-target mode. The switch both writes the field through
        // `CheckedChanged` and raises `ValueChange` to `OnTargetModeChanged`.
        __builder.OpenComponent<SfSwitch<bool>>(9);
        __builder.AddComponentParameter(10, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, OnTargetModeChanged));
        __builder.AddComponentParameter(11, "Checked", _showScheduledTargets);
        __builder.AddComponentParameter(12, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _showScheduledTargets = value));
        // `Checked`, `CheckedChanged` and `CheckedExpression` together are what `@bind-Checked`
        // expands to. The expression identifies the bound field to the component.
        __builder.AddComponentParameter(13, "CheckedExpression", (Expression<Func<bool>>)(() => _showScheduledTargets));
        __builder.CloseComponent();
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "text-xs font-medium text-gray-700 dark:text-gray-300");
        __builder.AddContent(16, L("ActiveTargets"));
        __builder.CloseElement();
        __builder.CloseElement();

        // The filter controls exist only in scheduled mode. The same flag is tested again below,
        // after the header `div` has closed, to choose the body content.
        if (_showScheduledTargets)
        {
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "flex flex-wrap items-center gap-2");

            // Observatory filter
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "min-w-[120px]");
            // A `Guid?` value where null means no observatory is chosen, in which case the
            // "AllObservatories" placeholder shows. The same binding pattern is repeated for the
            // equipment and client filters.
            __builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(21);
            // The cast makes the argument match the component's `IEnumerable` parameter type,
            // because `AddComponentParameter` accepts any object.
            __builder.AddComponentParameter(22, "DataSource", (IEnumerable<ObservatoryDto>)_skyAtlasObservatories);
            __builder.AddComponentParameter(23, "Placeholder", L("AllObservatories"));
            __builder.AddComponentParameter(24, "AllowFiltering", false);
            __builder.AddComponentParameter(25, "CssClass", "e-outline e-small w-full");
            __builder.AddComponentParameter(26, "Value", _schedTargetObservatoryFilter);
            __builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _schedTargetObservatoryFilter = value));
            __builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<Guid?>>)(() => _schedTargetObservatoryFilter));
            __builder.AddAttribute(29, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // The field settings map the dropdown's value to the `Id` property and its display
                // text to `Name`. These are strings matched by name against the DTO, so renaming
                // those properties is not caught at compile time.
                __builder2.OpenComponent<DropDownListFieldSettings>(30);
                __builder2.AddComponentParameter(31, "Value", "Id");
                __builder2.AddComponentParameter(32, "Text", "Name");
                __builder2.CloseComponent();
                __builder2.OpenComponent<DropDownListEvents<Guid?, ObservatoryDto>>(33);
                // Runs after a selection. By then `ValueChanged` has already stored the new id in
                // `_schedTargetObservatoryFilter`, so the handler can read the field.
                __builder2.AddComponentParameter(34, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto>>(this, OnSchedTargetObservatoryFilterChanged));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            // Equipment filter
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "min-w-[120px]");
            __builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(37);
            // Equipment items come from `_skyAtlasFilteredEquipment`, which is a separate field
            // from the observatory list above.
            __builder.AddComponentParameter(38, "DataSource", (IEnumerable<EquipmentDto>)_skyAtlasFilteredEquipment);
            __builder.AddComponentParameter(39, "Placeholder", L("AllEquipment"));
            __builder.AddComponentParameter(40, "AllowFiltering", false);
            __builder.AddComponentParameter(41, "CssClass", "e-outline e-small w-full");
            __builder.AddComponentParameter(42, "Value", _schedTargetEquipmentFilter);
            __builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _schedTargetEquipmentFilter = value));
            __builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<Guid?>>)(() => _schedTargetEquipmentFilter));
            __builder.AddAttribute(45, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DropDownListFieldSettings>(46);
                __builder2.AddComponentParameter(47, "Value", "Id");
                // Equipment display text comes from the `NameOfEquipment` property rather than
                // `Name`.
                __builder2.AddComponentParameter(48, "Text", "NameOfEquipment");
                __builder2.CloseComponent();
                __builder2.OpenComponent<DropDownListEvents<Guid?, EquipmentDto>>(49);
                __builder2.AddComponentParameter(50, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto>>(this, OnSchedTargetEquipmentFilterChanged));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            // Client filter
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "min-w-[140px]");
            __builder.OpenComponent<SfDropDownList<Guid?, ClientLicenseDto>>(53);
            // Client choices come from `_skyAtlasClientLicenses`. The dropdown shows `ClientName`
            // and stores `Id` in `_schedTargetClientFilter`.
            __builder.AddComponentParameter(54, "DataSource", (IEnumerable<ClientLicenseDto>)_skyAtlasClientLicenses);
            __builder.AddComponentParameter(55, "Placeholder", "All Clients");
            __builder.AddComponentParameter(56, "AllowFiltering", false);
            __builder.AddComponentParameter(57, "CssClass", "e-outline e-small w-full");
            __builder.AddComponentParameter(58, "Value", _schedTargetClientFilter);
            __builder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _schedTargetClientFilter = value));
            __builder.AddComponentParameter(60, "ValueExpression", (Expression<Func<Guid?>>)(() => _schedTargetClientFilter));
            __builder.AddAttribute(61, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DropDownListFieldSettings>(62);
                __builder2.AddComponentParameter(63, "Value", "Id");
                __builder2.AddComponentParameter(64, "Text", "ClientName");
                __builder2.CloseComponent();
                __builder2.OpenComponent<DropDownListEvents<Guid?, ClientLicenseDto>>(65);
                __builder2.AddComponentParameter(66, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ClientLicenseDto>>(this, OnSchedTargetClientFilterChanged));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            // An icon-only button that reloads scheduled targets through
            // `RefreshScheduledTargetsAsync`.
            __builder.OpenComponent<SfButton>(67);
            __builder.AddComponentParameter(68, "CssClass", "e-outline e-small");
            __builder.AddComponentParameter(69, "IconCss", "e-icons e-refresh");
            __builder.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshScheduledTargetsAsync));
            __builder.CloseComponent();

            __builder.CloseElement();
        }

        __builder.CloseElement();

        // Body for scheduled mode: a search and sort bar, then the list area. The `else` branch
        // renders the target search instead.
        if (_showScheduledTargets)
        {
            // Search and sort bar
            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "flex flex-wrap gap-2 items-center p-2 border-b border-gray-200 dark:border-gray-700 flex-shrink-0");

            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "flex-1 min-w-[100px]");
            // `Value` is passed one way only. Typed text reaches this component only through the
            // `Input` event, which fires on each keystroke, so `OnSchedTargetSearchInput` is where
            // the search text is picked up.
            __builder.OpenComponent<SfTextBox>(75);
            __builder.AddComponentParameter(76, "Placeholder", L("SearchTargets"));
            __builder.AddComponentParameter(77, "Value", _schedTargetSearchText);
            __builder.AddComponentParameter(78, "Input", EventCallback.Factory.Create<InputEventArgs>(this, OnSchedTargetSearchInput));
            __builder.AddComponentParameter(79, "CssClass", "e-outline e-small w-full");
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "min-w-[80px]");
            // The sort dropdown uses the `SchedTargetSortField` values themselves as both value
            // and item. It has no field settings, and each item's text comes from
            // `GetSchedTargetSortDisplayName` in the item template.
            __builder.OpenComponent<SfDropDownList<SchedTargetSortField, SchedTargetSortField>>(82);
            __builder.AddComponentParameter(83, "DataSource", (IEnumerable<SchedTargetSortField>)_schedTargetSortOptions);
            __builder.AddComponentParameter(84, "CssClass", "e-outline e-small w-full");
            __builder.AddComponentParameter(85, "Value", _schedTargetSortField);
            __builder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<SchedTargetSortField>(this, value => _schedTargetSortField = value));
            __builder.AddComponentParameter(87, "ValueExpression", (Expression<Func<SchedTargetSortField>>)(() => _schedTargetSortField));
            __builder.AddAttribute(88, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // Besides the two-way binding of `_schedTargetSortField`, a change calls
                // `OnSchedTargetSortChanged`.
                __builder2.OpenComponent<DropDownListEvents<SchedTargetSortField, SchedTargetSortField>>(89);
                __builder2.AddComponentParameter(90, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<SchedTargetSortField, SchedTargetSortField>>(this, OnSchedTargetSortChanged));
                __builder2.CloseComponent();
                __builder2.OpenComponent<DropDownListTemplates<SchedTargetSortField>>(91);
                __builder2.AddAttribute(92, "ItemTemplate", (RenderFragment<SchedTargetSortField>)(context => __builder3 =>
                {
                    __builder3.AddContent(93, GetSchedTargetSortDisplayName(context));
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            // The CSS class and icon are recomputed on every render from the current sort
            // direction. Clicking calls `ToggleSchedTargetSortDirection`, and the next render
            // shows the new state.
            __builder.OpenComponent<SfButton>(94);
            __builder.AddComponentParameter(95, "CssClass", GetSchedTargetSortDirectionClass());
            __builder.AddComponentParameter(96, "IconCss", GetSchedTargetSortDirectionIcon());
            __builder.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSchedTargetSortDirection));
            __builder.CloseComponent();

            __builder.CloseElement();

            // Scheduled target list
            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "class", "flex-1 min-h-0 overflow-y-auto");
            // Three outcomes: spinner, list or empty message. Loading is checked first, so while
            // it is set the spinner replaces any list still held from an earlier load.
            if (_loadingScheduledTargets)
            {
                __builder.AddMarkupContent(100, "<div class=\"flex items-center justify-center py-8\"><div class=\"spinner spinner-lg\"></div></div>");
            }
            else if (_filteredScheduledTargetsForSkyAtlas.Any())
            {
                __builder.OpenElement(101, "div");
                __builder.AddAttribute(102, "class", "p-2");
                // Per-target data such as the DSO, chart filter profiles and imaging possibilities
                // is supplied through lookup delegates. The list asks for it when it needs it
                // instead of receiving it all up front.
                __builder.OpenComponent<ScheduledTargetListView>(103);
                __builder.AddComponentParameter(104, "Targets", _pagedScheduledTargetsForSkyAtlas);
                __builder.AddComponentParameter(105, "SingleColumnView", true);
                __builder.AddComponentParameter(106, "CompactMode", true);
                __builder.AddComponentParameter(107, "HideImages", false);
                __builder.AddComponentParameter(108, "ShowCharts", true);
                __builder.AddComponentParameter(109, "ShowImagingPossibilities", true);
                // The observatory passed in is the session's selected observatory, not the value
                // chosen in the observatory filter above.
                __builder.AddComponentParameter(110, "Observatory", SessionData.SelectedObservatory);
                __builder.AddComponentParameter(111, "GetDSOForTarget", GetSkyAtlasDsoForTargetFunc);
                // A method group has no type when passed as `object`, so it is wrapped in an
                // explicit `Func` delegate type here.
                __builder.AddComponentParameter(112, "GetFilterProfilesByNameForTarget", new Func<ScheduledTargetDto, Dictionary<string, MoonAvoidanceProfileDto>>(GetSkyAtlasChartFilterProfilesForTargetFunc));
                __builder.AddComponentParameter(113, "GetImagingPossibilitiesForTarget", GetSkyAtlasImagingPossibilitiesForTargetFunc);
                __builder.AddComponentParameter(114, "IsLoadingImagingPossibilities", IsSkyAtlasImagingPossibilitiesLoadingFunc);
                __builder.AddComponentParameter(115, "ShouldShowLoadFullYearButton", ShouldShowSkyAtlasLoadFullYearButtonFunc);
                __builder.AddComponentParameter(116, "OnLoadImagingPossibilitiesNeeded", EventCallback.Factory.Create<Guid>(this, HandleSkyAtlasLoadInitialImaging));
                __builder.AddComponentParameter(117, "OnLoadFullYear", EventCallback.Factory.Create<Guid>(this, HandleSkyAtlasLoadFullYear));
                // The callback carries a tuple of the target and the chosen date.
                __builder.AddComponentParameter(118, "OnImagingDateSelected", EventCallback.Factory.Create<(ScheduledTargetDto, DateTime)>(this, HandleSkyAtlasImagingDateSelected));
                __builder.AddComponentParameter(119, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleSchedTargetViewInSkyAtlas));
                __builder.AddComponentParameter(120, "SkyAtlasButtonTitle", L("CenterInSkyAtlas"));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                // Shown when loading is finished and the filtered collection has no items.
                __builder.OpenElement(121, "div");
                __builder.AddAttribute(122, "class", "text-center py-8 text-gray-500 dark:text-gray-400");
                __builder.OpenElement(123, "p");
                __builder.AddContent(124, L("NoScheduledTargetsFound"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            // Search mode: `TargetSearch` fills the scrollable area. Its own filter sidebar is
            // hidden and its page size is fixed at 100.
            __builder.OpenElement(125, "div");
            __builder.AddAttribute(126, "class", "flex-1 min-h-0 overflow-y-auto");
            __builder.OpenElement(127, "div");
            __builder.AddAttribute(128, "class", "h-full min-h-0");
            __builder.OpenComponent<TargetSearch>(129);
            __builder.AddComponentParameter(130, "SkyAtlasIntegration", true);
            __builder.AddComponentParameter(131, "HideFilterSidebar", true);
            __builder.AddComponentParameter(132, "ForcedPageSize", (int?)100);
            // Centering, details and applying a target are routed back into this component. The
            // sky atlas view therefore reacts to actions taken in the embedded search.
            __builder.AddComponentParameter(133, "OnCenterDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, CenterInViewer));
            __builder.AddComponentParameter(134, "OnViewDSODetails", EventCallback.Factory.Create<DeepSkyObjectDto>(this, ViewObjectDetails));
            __builder.AddComponentParameter(135, "OnApplyTargetToSkyAtlas", EventCallback.Factory.Create<TargetSearchResult>(this, ApplyTargetSettings));
            // The pagination callback uses the non-generic `EventCallback`, so it carries no data.
            // The visible-results callback on the next line carries the current result list.
            __builder.AddComponentParameter(136, "OnPaginationChanged", EventCallback.Factory.Create(this, HandleBookmarkPaginationChanged));
            __builder.AddComponentParameter(137, "OnVisibleResultsChanged", EventCallback.Factory.Create<IReadOnlyList<TargetSearchResult>>(this, HandleBookmarkVisibleResultsChanged));
            // Coordinate providers are passed as explicitly typed delegates for the same reason as
            // the chart profile lookup. The equipment lookup returns null when it has no
            // coordinates.
            __builder.AddComponentParameter(138, "GetCurrentCoordinates", new Func<Task<(double, double)>>(GetCurrentCenterCoordinatesAsync));
            __builder.AddComponentParameter(139, "GetEquipmentCoordinates", new Func<Guid, Task<(double, double)?>>(GetEquipmentOverlayCoordinatesAsync));
            // The field is assigned only once `TargetSearch` has been rendered in this mode. Code
            // that uses it must allow for it not being set yet.
            __builder.AddComponentReferenceCapture(140, value => _skyAtlasTargetSearchComponent = (TargetSearch)value);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Closes the outer container. Each `OpenElement` or `OpenComponent` above must be matched
        // by a `Close` in the same nesting order, in every branch, or the render tree is invalid.
        __builder.CloseElement();
    };
}

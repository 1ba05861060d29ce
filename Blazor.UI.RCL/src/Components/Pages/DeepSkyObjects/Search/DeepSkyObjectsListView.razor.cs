/*
 * Renders a paged list of deep sky object search results as cards, with a pagination bar below it.
 * Each time parameters are set, the user's moon avoidance filter assignments are loaded if not
 * already held. They are then combined with the observatory context equipment and the session's
 * profiles into a name-keyed profile map that every card receives. A card click goes to the
 * parent's OnClickDSO callback when one is bound; otherwise the scroll position is stored as a
 * user preference and the app navigates to the object's detail route. Page changes are passed
 * straight to the parent through OnLoadData, and the parent supplies the new results and counts.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search
{
    public class DeepSkyObjectsListView : ApplicationComponentBase
    {
        [Inject] private ILogger<DeepSkyObjectsListView> Logger { get; set; } = null!;
        [Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceProfileApiService { get; set; } = null!;
        [Inject] private SessionData SessionData { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private UserPreferenceService _userPreferenceService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        [Parameter] public List<DeepSkyObjectSearchResultDto> SearchResults { get; set; } = new();
        [Parameter] public int TotalCount { get; set; }
        [Parameter] public int CurrentPage { get; set; } = 1;
        [Parameter] public int PageSize { get; set; } = 20;
        [Parameter] public int TotalPages { get; set; } = 1;
        [Parameter] public EventCallback<(int Page, int PageSize)> OnLoadData { get; set; }
        [Parameter] public EventCallback<DeepSkyObjectDto> OnCenterInViewerRequested { get; set; }
        [Parameter] public EventCallback<DeepSkyObjectDto> OnClickDSO { get; set; }
        [Parameter] public bool SingleColumnView { get; set; } = false;
        [Parameter] public bool SkyAtlasIntegration { get; set; } = false;
        [Parameter] public EventCallback<DeepSkyObjectDto> OnCenterDSO { get; set; }
        [Parameter] public EventCallback<DeepSkyObjectDto> OnDetailsDSO { get; set; }
        /// <summary>
        /// An empty list is what marks the assignments as not loaded, so a user with no
        /// assignments, or a failed load, triggers a fetch again on every parameter set.
        /// </summary>
        private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();
        /// <summary>
        /// Compared case-insensitively by profile name, replaced as a whole in
        /// OnParametersSetAsync, and the same instance is passed to every card.
        /// </summary>
        private Dictionary<string, MoonAvoidanceProfileDto> _observatoryContextFilterProfiles = new(StringComparer.OrdinalIgnoreCase);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // SearchResults may arrive as null from a parent despite its default, so the null
            // check comes before Any; the result also decides whether pagination is shown.
            var hasResults = SearchResults != null && SearchResults.Any();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "x-deep-sky-object-list");
            builder.AddAttribute(2, "class", GetListContainerClass());
            // With no results the container div is still emitted with its id and class, just
            // empty.
            if (hasResults)
            {
                builder.OpenComponent<SfListView<DeepSkyObjectSearchResultDto>>(3);
                builder.AddComponentParameter(4, "CssClass", "!border-0 e-list-template am-dso-results-list");
                builder.AddComponentParameter(5, "DataSource", (IEnumerable<DeepSkyObjectSearchResultDto>)SearchResults!);
                builder.AddComponentParameter(6, "aria-label", "list of deep sky objects");
                builder.AddComponentParameter(7, "role", "list");
                builder.AddComponentParameter(8, "EnableVirtualization", true);
                builder.AddComponentParameter(9, "EnablePersistence", true);
                builder.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildListContent);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The pagination component sits outside the list container and is always rendered;
            // ShowPagination decides whether it displays.
            builder.OpenComponent<PaginationComponent>(11);
            builder.AddComponentParameter(12, "CurrentPage", CurrentPage);
            builder.AddComponentParameter(13, "CurrentPageSize", PageSize);
            builder.AddComponentParameter(14, "TotalCount", TotalCount);
            builder.AddComponentParameter(15, "TotalPages", TotalPages);
            // OnLoadData is handed over unchanged, so a page or page size change reaches the
            // parent as a (Page, PageSize) pair and this component only re-renders when new
            // parameters come back.
            builder.AddComponentParameter(16, "OnPageChanged", OnLoadData);
            builder.AddComponentParameter(17, "ShowPagination", hasResults);
            builder.AddComponentParameter(18, "ItemTypeName", localizer["Objects"].Value);
            builder.AddComponentParameter(19, "CompactMode", SingleColumnView);
            builder.AddComponentParameter(20, "CssClass", "am-dso-search-pagination");
            builder.CloseComponent();
        }

        private void BuildListContent(RenderTreeBuilder builder)
        {
            // Maps the result's Id and Name properties as the list item's identity and text.
            builder.OpenComponent<ListViewFieldSettings<DeepSkyObjectSearchResultDto>>(0);
            builder.AddComponentParameter(1, "Id", "Id");
            builder.AddComponentParameter(2, "Text", "Name");
            builder.CloseComponent();

            builder.OpenComponent<ListViewTemplates<DeepSkyObjectSearchResultDto>>(3);
            // Each list item is rendered by BuildCard with its own result instance.
            builder.AddComponentParameter(4, "Template",
                (RenderFragment<DeepSkyObjectSearchResultDto>)(result => cardBuilder => BuildCard(cardBuilder, result)));
            builder.CloseComponent();
        }

        private void BuildCard(RenderTreeBuilder builder, DeepSkyObjectSearchResultDto result)
        {
            builder.OpenComponent<DeepSkyObjectCard>(0);
            builder.AddComponentParameter(1, "SearchResult", result);
            builder.AddComponentParameter(2, "ViewMode", DsoCardViewMode.Full);
            // The callback is created with this component as receiver, so this component
            // re-renders after HandleDSOClick finishes.
            builder.AddComponentParameter(3, "OnCardClickRequested", EventCallback.Factory.Create<DeepSkyObjectDto>(this, HandleDSOClick));
            builder.AddComponentParameter(4, "SkyAtlasIntegration", SkyAtlasIntegration);
            builder.AddComponentParameter(5, "OnCenterDSO", OnCenterDSO);
            builder.AddComponentParameter(6, "OnDetailsDSO", OnDetailsDSO);
            // Target integration is turned on only when the current session subscription has paid
            // access.
            builder.AddComponentParameter(7, "IsTargetIntegrationEnabled", SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription));
            builder.AddComponentParameter(8, "FilterProfilesByName", _observatoryContextFilterProfiles);
            builder.AddComponentParameter(9, "ExcludeUnmappedFiltersFromObservability", true);
            builder.CloseComponent();
        }

        private async Task HandleDSOClick(DeepSkyObjectDto dso)
        {
            // A bound OnClickDSO takes over entirely; no scroll position is saved and no
            // navigation happens here.
            if (OnClickDSO.HasDelegate)
            {
                await OnClickDSO.InvokeAsync(dso);
            }
            else
            {
                // Awaited first so the preference is written before navigation leaves the page,
                // letting the search view restore its scroll later.
                await SaveScrollPosition();
                NavigationManager.NavigateTo($"/object/{dso.Id}");
            }
        }

        /// <summary>Save scroll position before navigating away</summary>
        private async Task SaveScrollPosition()
        {
            try
            {
                // Relies on a page-level getScrollPosition JavaScript function and the
                // mainContentArea element; any interop or storage failure falls into the catch
                // below.
                var scrollY = await JSRuntime.InvokeAsync<int>("getScrollPosition", "mainContentArea");
                await _userPreferenceService.SetPreferenceAsync("DSOSearchScrollPosition", scrollY);
            }
            catch (Exception ex)
            {
                // The failure is only written to the console, and the caller goes on to navigate
                // regardless.
                Console.WriteLine($"Failed to save scroll position: {ex.Message}");
            }
        }
        protected override async Task OnParametersSetAsync()
        {
            // Must finish before the profile map is built, because the map is built from these
            // assignments.
            await EnsureMoonAvoidanceAssignmentsLoadedAsync();

            // Rebuilt on every parameter set, so changes to session equipment or session profiles
            // reach the cards on the next render.
            _observatoryContextFilterProfiles = EquipmentFilterContextHelper.GetMappedProfilesByNameIncludingUnmapped(
                EquipmentFilterContextHelper.ResolveObservatoryContextEquipment(SessionData),
                _moonAvoidanceAssignmentsV2,
                SessionData.FilterMoonAvoidanceProfiles);
        }
        private string GetListContainerClass()
        {
            // Only the multi-column layout adds the responsive list class; single column keeps
            // just the top margin.
            if(SingleColumnView == false)
            {
                return "mt-3 x-responsive-list1-2xl";
            }                
            else            
                return "mt-3";
        }

        private string GetPaginationContainerClass()
        {
            if(SingleColumnView==false)
                return "mt-4 flex flex-col sm:flex-row justify-between items-center gap-4";
            else
                return "mt-4 flex flex-col gap-4";
        }

        private async Task EnsureMoonAvoidanceAssignmentsLoadedAsync()
        {
            // Returns early once any assignment is cached, so the API is called at most once while
            // the list is non-empty.
            if (_moonAvoidanceAssignmentsV2.Count > 0)
            {
                return;
            }

            try
            {
                _moonAvoidanceAssignmentsV2 = await MoonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "[DeepSkyObjectsListView] Unable to load v2 moon avoidance assignments");
                // Reset to empty so the profile map can still be built and the next parameter set
                // tries the load again.
                _moonAvoidanceAssignmentsV2 = new List<UserFilterMoonAvoidanceAssignmentDto>();
            }
        }
    }
}

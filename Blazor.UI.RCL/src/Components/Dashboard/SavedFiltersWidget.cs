/*
 * Shows the user's saved DSO search filters as clickable chips, each of which opens the object
 * search page with that filter. OnInitializedAsync calls LoadFiltersAsync, which fetches filters
 * of the SearchFilter type into _savedFilters while _isLoading drives a spinner. BuildRenderTree
 * then renders one of three states: the spinner, an empty-state message with a link to the search
 * page, or one button per filter. Clicking a button passes its filter to
 * NavigateToSearchWithFilter, which puts the filter's Id into the search page's query string.
 */
using Blazor.Services.Api.Common.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;

namespace Blazor.UI.RCL.Components.Dashboard
{
    /// <summary>
    /// Widget displaying saved DSO search filters for quick access
    /// </summary>
    public class SavedFiltersWidget : ApplicationComponentBase
    {
        private bool _isLoading = true;
        /// <summary>
        /// Null before loading, and stays null if the service returns null. The render treats null
        /// and an empty list alike as the empty state.
        /// </summary>
        private List<SavedFilterDto>? _savedFilters;

        [Inject]
        private IFilterApiService FilterService { get; set; } = null!;

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700 p-4 h-full flex flex-col");

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "text-sm font-semibold text-gray-700 dark:text-gray-300 uppercase tracking-wider flex items-center gap-2 mb-3");
            builder.AddMarkupContent(4, "<span class=\"e-icons e-filter text-indigo-500\"></span>\r\n        ");
            builder.AddContent(5, localizer["SavedDSOSearches"].Value);
            builder.CloseElement();

            if (_isLoading)
            {
                builder.AddMarkupContent(6, "<div class=\"flex justify-center py-4 flex-1\"><div class=\"spinner spinner-md\"></div></div>");
            }
            else if (_savedFilters == null || !_savedFilters.Any())
            {
                // Shown for a null or empty list. This includes a failed load, because the catch
                // sets an empty list.
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "text-center py-6 text-gray-500 dark:text-gray-400 flex-1 flex flex-col justify-center");
                builder.AddMarkupContent(9, "<span class=\"e-icons e-filter text-3xl text-gray-300 dark:text-gray-600 block mb-2\"></span>\r\n            ");
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "text-sm");
                builder.AddContent(12, localizer["NoSavedFilters"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n            ");
                builder.OpenElement(14, "a");
                builder.AddAttribute(15, "href", "/objects-list");
                builder.AddAttribute(16, "class", "text-sm text-indigo-500 hover:text-indigo-600 hover:underline mt-2 inline-block");
                builder.AddContent(17, localizer["GoToSearch"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flex flex-wrap gap-2 overflow-y-auto max-h-40 flex-1");
                // Every button reuses sequence numbers 20 to 24 on each pass and has no key, so
                // Blazor matches buttons by position when the list changes.
                foreach (var filter in _savedFilters)
                {
                    builder.OpenElement(20, "button");
                    // The lambda captures this iteration's filter variable, so each button
                    // navigates with its own filter's Id.
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToSearchWithFilter(filter)));
                    builder.AddAttribute(22, "class", "px-3 py-1.5 rounded-full text-sm font-medium bg-indigo-50 dark:bg-indigo-900/40 text-indigo-700 dark:text-indigo-300 hover:bg-indigo-100 dark:hover:bg-indigo-800/50 transition-colors border border-indigo-200 dark:border-indigo-700/50 truncate max-w-[180px] h-fit");
                    // The class truncates long names at 180px, so the title attribute exposes the
                    // full name on hover.
                    builder.AddAttribute(23, "title", filter.Name);
                    builder.AddContent(24, filter.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadFiltersAsync();
        }

        private async Task LoadFiltersAsync()
        {
            _isLoading = true;
            StateHasChanged();

            try
            {
                // Only filters of the SearchFilter kind are requested.
                _savedFilters = await FilterService.GetSavedFiltersAsync(Shared.Model.Enums.QuickFilterType.SearchFilter);
            }
            catch
            {
                // Any exception leaves an empty list, so the user sees the no-saved-filters
                // message instead of an error.
                _savedFilters = new List<SavedFilterDto>();
            }
            finally
            {
                // Runs after success or failure, so the spinner is always replaced by either the
                // chips or the empty state.
                _isLoading = false;
                StateHasChanged();
            }
        }

        private void NavigateToSearchWithFilter(SavedFilterDto filter)
        {
            // Navigate to the search page with the filter ID so it loads with this filter selected
            Navigation.NavigateTo($"/objects-list?filterId={filter.Id}");
        }
    }
}

/*
 * Lets the user choose a moon avoidance profile for each filter assignment, with the markup built
 * by hand through a RenderTreeBuilder. The parent supplies the assignment list, the profiles to
 * choose from and a loading flag; while loading, only a spinner is shown. Otherwise a warning
 * lists the filters whose profile id is Guid.Empty, followed by one card per filter holding a
 * dropdown bound to that filter's profile id. A pick in a dropdown is written into the parent's
 * own assignment object, and then OnAssignmentsChanged tells the parent that the list has been
 * edited.
 */
using Shared.Model.DTO.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DropDowns;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles
{
    public class FilterAssignmentForm : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        [Parameter]
        public List<UserFilterMoonAvoidanceAssignmentDto> FilterAssignments { get; set; } = new();

        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public List<MoonAvoidanceProfileDto> AvailableProfiles { get; set; } = new();

        [Parameter]
        public EventCallback<IEnumerable<UserFilterMoonAvoidanceAssignmentDto>> OnSave { get; set; }

        [Parameter]
        public EventCallback OnAssignmentsChanged { get; set; }

        /// <summary>
        /// Recomputed on every read, so a render that shows the warning evaluates it twice, once
        /// for Any and once for the name list. A Guid.Empty profile id is what marks a filter as
        /// unassigned.
        /// </summary>
        private IReadOnlyList<UserFilterMoonAvoidanceAssignmentDto> UnmappedFilters =>
            FilterAssignments
                .Where(f => f.MoonAvoidanceProfileId == Guid.Empty)
                .OrderBy(f => f.FilterName)
                .ToList();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-y-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "border-b border-gray-200 dark:border-gray-700 pb-4");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "am-section-title text-lg");
            // Header and loading texts go through the localizer, while the subtitle and the
            // warning title below are fixed English markup.
            builder.AddContent(6, (string)localizer["AssignProfilesToFilters"]);
            builder.CloseElement();
            builder.AddMarkupContent(7, "<p class=\"am-section-subtitle\">Define the default moon avoidance profile used when a filter-specific override is not set elsewhere.</p>");
            builder.CloseElement();

            if (IsLoading)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "flex justify-center items-center py-8");
                builder.AddMarkupContent(10, "<div class=\"spinner spinner-lg\"></div>");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "ml-3 text-gray-600 dark:text-gray-400");
                builder.AddContent(13, (string)localizer["Loading"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The warning block is left out of the tree entirely when every filter has a
                // profile, so only the grid follows the header.
                if (UnmappedFilters.Any())
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "mb-4 rounded-lg border border-amber-200 bg-amber-50 px-4 py-3 text-sm text-amber-900 dark:border-amber-800 dark:bg-amber-950/30 dark:text-amber-100");
                    builder.AddMarkupContent(16, "<div class=\"font-semibold mb-1\">Filters without Moon Avoidance Profile</div>");
                    builder.OpenElement(17, "div");
                    builder.AddContent(18, string.Join(", ", UnmappedFilters.Select(f => f.FilterName)));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "grid gap-2 xl:grid-cols-2 grid-cols-1");

                // Standard filters, those with a StandardFilter value, come first in order of that
                // value, and the others follow by name. Example: a custom filter named "Aaa" still
                // comes after every standard filter, because its first sort key is 1 against 0.
                var orderedFilters = FilterAssignments
                    .OrderBy(f => f.StandardFilter.HasValue ? 0 : 1)
                    .ThenBy(f => f.StandardFilter)
                    .ThenBy(f => f.FilterName);

                // Each pass reuses sequence numbers 21 to 49 and sets no key, so Blazor matches
                // the cards to the filters by their position in this order.
                foreach (var filter in orderedFilters)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "flex items-center justify-between gap-4 rounded-2xl border border-slate-200 bg-white p-4 dark:border-slate-700 dark:bg-slate-900/70");

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "flex items-center space-x-3");
                    builder.OpenElement(25, "span");
                    // The pill style tells standard filters (primary) apart from custom ones
                    // (warning).
                    builder.AddAttribute(26, "class", "am-settings-pill " + (filter.StandardFilter.HasValue ? "am-settings-pill--primary" : "am-settings-pill--warning"));
                    builder.AddContent(27, filter.FilterName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "flex items-center space-x-3 min-w-0 flex-1 max-w-md");

                    builder.OpenComponent<SfDropDownList<Guid, MoonAvoidanceProfileDto>>(30);
                    // The cast gives the DataSource parameter the IEnumerable type the dropdown
                    // declares.
                    builder.AddComponentParameter(31, "DataSource", (IEnumerable<MoonAvoidanceProfileDto>)AvailableProfiles);
                    builder.AddComponentParameter(32, "Value", filter.MoonAvoidanceProfileId);
                    // The foreach variable is a new variable on each pass, so every dropdown's
                    // callback updates its own assignment rather than the last one in the loop.
                    builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<Guid>(this, (Guid value) => OnProfileChanged(filter, value)));
                    builder.AddComponentParameter(34, "Placeholder", (string)localizer["SelectAWithParam", localizer["Profile"]]);
                    builder.AddComponentParameter(35, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                    builder.AddAttribute(36, "ChildContent", (RenderFragment)(dropDown =>
                    {
                        // Maps the dropdown's Guid value to each profile's Id and its display text
                        // to Name; these strings must match the DTO's property names.
                        dropDown.OpenComponent<DropDownListFieldSettings>(37);
                        dropDown.AddComponentParameter(38, "Value", "Id");
                        dropDown.AddComponentParameter(39, "Text", "Name");
                        dropDown.CloseComponent();

                        dropDown.OpenComponent<DropDownListTemplates<MoonAvoidanceProfileDto>>(40);
                        dropDown.AddAttribute(41, "ItemTemplate", (RenderFragment<MoonAvoidanceProfileDto>)(profile => item =>
                        {
                            item.OpenElement(42, "div");
                            item.AddAttribute(43, "class", "flex flex-col");
                            item.OpenElement(44, "span");
                            item.AddAttribute(45, "class", "font-medium");
                            item.AddContent(46, profile.Name);
                            item.CloseElement();
                            // System default profiles get an extra localized tag under their name
                            // in the dropdown list.
                            if (profile.IsSystemDefault)
                            {
                                item.OpenElement(47, "span");
                                item.AddAttribute(48, "class", "text-xs text-blue-600 dark:text-blue-400");
                                item.AddContent(49, (string)localizer["SystemDefault"]);
                                item.CloseElement();
                            }
                            item.CloseElement();
                        }));
                        dropDown.CloseComponent();
                    }));
                    builder.CloseComponent();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The DTO is changed in place, and it is the same instance that sits in the parent's
        /// FilterAssignments list, so the parent sees the new id without getting a copy. The
        /// navigation property is looked up in AvailableProfiles; Guid.Empty, or an id that is not
        /// in that list, leaves it null. The parent is notified first, and then StateHasChanged
        /// refreshes the unmapped warning and the bound value.
        /// </summary>
        private async Task OnProfileChanged(UserFilterMoonAvoidanceAssignmentDto filter, Guid profileId)
        {
            filter.MoonAvoidanceProfileId = profileId;
            filter.MoonAvoidanceProfile = profileId != Guid.Empty
                ? AvailableProfiles.FirstOrDefault(p => p.Id == profileId)
                : null;
            await OnAssignmentsChanged.InvokeAsync();
            StateHasChanged();
        }

        private async Task SaveAssignments()
        {
            var mappedAssignments = FilterAssignments
                .Where(fa => fa.MoonAvoidanceProfileId != Guid.Empty || fa.FilterDefinitionId.HasValue)
                .ToList();

            await OnSave.InvokeAsync(mappedAssignments);
        }
    }
}

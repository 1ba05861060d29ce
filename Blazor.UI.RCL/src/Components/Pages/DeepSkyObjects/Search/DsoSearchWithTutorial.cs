/*
 * Renders a deep sky object search screen at /dso/search-tutorial whose sections are wrapped in
 * tutorial hints and a callout. A text box and three filter inputs write straight into private
 * fields through two-way bindings. The search button calls SearchObjects, which sets hasSearched,
 * fills searchResults with three fixed entries and requests a re-render. Each render picks one of
 * three states from those two fields: a results grid when the list has entries, an empty-state
 * panel with a tutorial button once a search has run without entries, or nothing below the form
 * before any search. Clicking a result card passes its Id to ViewObjectDetails, and the
 * empty-state button starts the tutorial dso_search_basics through ITutorialService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

using Blazor.Services.View.Helper;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search
{
    [Route("/dso/search-tutorial")]
    public class DsoSearchWithTutorial : ApplicationComponentBase
    {
        /// <summary>
        /// Used only by StartTutorial; the null-forgiving default is replaced by injection before
        /// the component renders.
        /// </summary>
        [Inject] private ITutorialService TutorialService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        /// <summary>
        /// Bound to the search text box; it starts as an empty string so the box opens blank rather
        /// than bound to null.
        /// </summary>
        private string searchTerm = "";
        /// <summary>
        /// Bound to the constellation drop-down; while it is null no name is selected and the
        /// placeholder shows.
        /// </summary>
        private string? selectedConstellation;
        private string? selectedObjectType;
        /// <summary>
        /// Bound to the magnitude box as a nullable double, so having no value is distinct from a
        /// magnitude of zero.
        /// </summary>
        private double? maxMagnitude;
        /// <summary>
        /// Null until the first search; the render checks for both null and empty before showing
        /// the results grid.
        /// </summary>
        private List<SearchResult>? searchResults;
        /// <summary>
        /// Separates the never-searched state from a search that left no entries: when there are no
        /// results, the empty-state panel renders only once this is true.
        /// </summary>
        private bool hasSearched = false;

        /// <summary>
        /// Fixed option list for the constellation filter; the same list instance is passed to the
        /// drop-down on each render.
        /// </summary>
        private List<string> constellations = new List<string>
        {
            "Andromeda", "Orion", "Ursa Major", "Cassiopeia", "Cygnus"
        };

        /// <summary>
        /// Fixed option list for the object type filter, passed to the second drop-down in the same
        /// way.
        /// </summary>
        private List<string> objectTypes = new List<string>
        {
            "Galaxy", "Nebula", "Star Cluster", "Planetary Nebula"
        };

        /// <summary>
        /// Builds the markup in document order. Each frame gets a constant sequence number that
        /// Blazor's diffing uses to match frames between renders, so the numbers must stay fixed
        /// for each source position and must not be computed. Inside the results loop the same
        /// numbers repeat for every card, so cards are matched by their position in the list.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dso-search-container");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "search-header");
            __builder.AddMarkupContent(4, "<h1>Deep Sky Object Search</h1>\r\n        \r\n        \r\n        ");
            // The callout sits inside the flex header, so its position relative to the h1 follows
            // the .search-header rule in the style block below.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.Tutorial.TutorialCallout>(5);
            __builder.AddComponentParameter(6, "CalloutId", "sky_atlas_intro");
            __builder.AddComponentParameter(7, "Title", "New Sky Atlas Available!");
            __builder.AddComponentParameter(8, "Content", "Explore our interactive sky atlas to visualize objects in real-time.");
            __builder.AddComponentParameter(9, "BadgeText", "NEW");
            __builder.AddComponentParameter(10, "AutoShow", (bool)(true));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n\r\n    ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "search-form");

            // Of the three TutorialHint wrappers on this page, only this one sets AutoShow; all
            // three set ShowOnce and wrap their section as child content.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.Tutorial.TutorialHint>(14);
            __builder.AddComponentParameter(15, "HintId", "first_dso_search");
            __builder.AddComponentParameter(16, "Title", "Search Deep Sky Objects");
            __builder.AddComponentParameter(17, "Content", "Enter object names like M31, NGC 7000, or Orion Nebula to find detailed information.");
            __builder.AddComponentParameter(18, "Placement", "bottom");
            __builder.AddComponentParameter(19, "ShowOnce", (bool)(true));
            __builder.AddComponentParameter(20, "AutoShow", (bool)(true));
            __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(22, "div");
                __builder2.AddAttribute(23, "class", "search-input-group");
                __builder2.AddAttribute(24, "id", "search-input");
                __builder2.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(25);
                __builder2.AddComponentParameter(26, "Placeholder", "Search for deep sky objects...");
                __builder2.AddComponentParameter(27, "CssClass", "search-input");
                // Value, ValueChanged and ValueExpression together form a two-way binding: the box
                // shows searchTerm, each change the box reports is written back to the field, and
                // the expression names the bound field.
                __builder2.AddComponentParameter(28, "Value", (string)(searchTerm));
                // The trailing searchTerm argument only lets the callback type be inferred; the
                // lambda stores whatever value the box reports, including an empty string.
                __builder2.AddComponentParameter(29, "ValueChanged", (Microsoft.AspNetCore.Components.EventCallback<string>)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, (__value) => {
                    searchTerm = __value;
                    return;
                }, searchTerm)));
                __builder2.AddComponentParameter(30, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => searchTerm));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(31, "\r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(32);
                __builder2.AddComponentParameter(33, "CssClass", "search-button");
                // The callback is created with this component as receiver, so once SearchObjects
                // completes, the component re-renders as part of event handling.
                __builder2.AddComponentParameter(34, "OnClick", (Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SearchObjects));
                __builder2.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfIcon>(36);
                    __builder3.AddComponentParameter(37, "Name", (Syncfusion.Blazor.Buttons.IconName)(Syncfusion.Blazor.Buttons.IconName.Search));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(38, "\r\n\r\n        \r\n        ");
            // Wraps the filter row; unlike the search hint above it, this hint does not set
            // AutoShow.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.Tutorial.TutorialHint>(39);
            __builder.AddComponentParameter(40, "HintId", "advanced_filters_hint");
            __builder.AddComponentParameter(41, "Title", "Advanced Filters");
            __builder.AddComponentParameter(42, "Content", "Use these filters to narrow down results by constellation, object type, or magnitude range.");
            __builder.AddComponentParameter(43, "Placement", "top");
            __builder.AddComponentParameter(44, "ShowOnce", (bool)(true));
            __builder.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(46, "div");
                __builder2.AddAttribute(47, "class", "search-filters");
                __builder2.AddAttribute(48, "id", "search-filters");
                // Both type arguments are string: the items are the plain names in constellations,
                // and the selected value is that same name string.
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(49);
                __builder2.AddComponentParameter(50, "DataSource", constellations);
                __builder2.AddComponentParameter(51, "Placeholder", "All Constellations");
                __builder2.AddComponentParameter(52, "CssClass", "filter-dropdown");
                __builder2.AddComponentParameter(53, "Value", selectedConstellation);
                // Writes the chosen name back to selectedConstellation; the type drop-down and the
                // magnitude box below use the same pattern for their own fields.
                __builder2.AddComponentParameter(54, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, (__value) => {
                    selectedConstellation = __value;
                    return;
                }, selectedConstellation)));
                __builder2.AddComponentParameter(55, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => selectedConstellation));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(56, "\r\n                \r\n                ");
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, string>>(57);
                __builder2.AddComponentParameter(58, "DataSource", objectTypes);
                __builder2.AddComponentParameter(59, "Placeholder", "All Types");
                __builder2.AddComponentParameter(60, "CssClass", "filter-dropdown");
                __builder2.AddComponentParameter(61, "Value", selectedObjectType);
                __builder2.AddComponentParameter(62, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, (__value) => {
                    selectedObjectType = __value;
                    return;
                }, selectedObjectType)));
                __builder2.AddComponentParameter(63, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => selectedObjectType));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(64, "\r\n                \r\n                ");
                // The generic argument must be double? to match maxMagnitude, which the Value and
                // ValueChanged bindings read and write.
                __builder2.OpenComponent<Syncfusion.Blazor.Inputs.SfNumericTextBox<double?>>(65);
                __builder2.AddComponentParameter(66, "Placeholder", "Max Magnitude");
                __builder2.AddComponentParameter(67, "CssClass", "filter-input");
                __builder2.AddComponentParameter(68, "Value", maxMagnitude);
                __builder2.AddComponentParameter(69, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<double?>(this, (__value) => {
                    maxMagnitude = __value;
                    return;
                }, maxMagnitude)));
                __builder2.AddComponentParameter(70, "ValueExpression", (System.Linq.Expressions.Expression<Func<double?>>)(() => maxMagnitude));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();

            // Chooses among three states: with entries the results grid renders; otherwise, if a
            // search has run, the empty-state panel renders; before the first search neither
            // renders, because hasSearched is false and searchResults is null.
            if (searchResults != null && searchResults.Any())
            {
                // Rendered only while there are results, so this hint is absent from the page
                // until a search returns entries.
                __builder.OpenComponent<Blazor.UI.RCL.Components.Common.Tutorial.TutorialHint>(71);
                __builder.AddComponentParameter(72, "HintId", "search_results_hint");
                __builder.AddComponentParameter(73, "Title", "Search Results");
                __builder.AddComponentParameter(74, "Content", "Click on any object to view detailed information, images, and observability data for your location.");
                __builder.AddComponentParameter(75, "Placement", "top");
                __builder.AddComponentParameter(76, "ShowOnce", (bool)(true));
                __builder.AddAttribute(77, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(78, "div");
                    __builder2.AddAttribute(79, "class", "search-results");
                    __builder2.AddAttribute(80, "id", "search-results");
                    __builder2.OpenElement(81, "h3");
                    __builder2.AddContent(82, "Search Results (");
                    // Shows the count of the list; with three entries the heading reads "Search
                    // Results (3 objects found)".
                    __builder2.AddContent(83, searchResults.Count);
                    __builder2.AddContent(84, " objects found)");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(85, "\r\n                \r\n                ");
                    __builder2.OpenElement(86, "div");
                    __builder2.AddAttribute(87, "class", "results-grid");

                    // One result-card div is built per SearchResult, so three entries give three
                    // cards in the grid.
                    foreach (var result in searchResults)
                    {
                        __builder2.OpenElement(88, "div");
                        __builder2.AddAttribute(89, "class", "result-card");
                        // The foreach variable is new on each iteration, so each card's lambda
                        // captures its own result and passes that card's Id rather than the last
                        // card's.
                        __builder2.AddAttribute(90, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ViewObjectDetails(result.Id)));

                        __builder2.OpenElement(91, "div");
                        __builder2.AddAttribute(92, "class", "result-header");
                        __builder2.OpenElement(93, "h4");
                        // AddContent adds the name as a text node, so it is HTML-encoded and any
                        // angle brackets show as text.
                        __builder2.AddContent(94, result.Name);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(95, "\r\n                                ");
                        __builder2.OpenElement(96, "span");
                        __builder2.AddAttribute(97, "class", "object-type");
                        __builder2.AddContent(98, result.Type);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(99, "\r\n                            ");
                        __builder2.OpenElement(100, "div");
                        __builder2.AddAttribute(101, "class", "result-details");
                        __builder2.OpenElement(102, "p");
                        // AddMarkupContent inserts the label as raw HTML, which is why the strong
                        // tags render as bold while the value beside them goes through AddContent.
                        __builder2.AddMarkupContent(103, "<strong>Constellation:</strong> ");
                        __builder2.AddContent(104, result.Constellation);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(105, "\r\n                                ");
                        __builder2.OpenElement(106, "p");
                        __builder2.AddMarkupContent(107, "<strong>Magnitude:</strong> ");
                        // F1 gives one decimal place in the current culture, so 4.0 shows as "4.0"
                        // and 3.4 as "3.4", or as "3,4" under a culture that uses a comma
                        // separator; a null magnitude makes the argument null and leaves only the
                        // label.
                        __builder2.AddContent(108, result.Magnitude?.ToString("F1"));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(109, "\r\n                                ");
                        __builder2.OpenElement(110, "p");
                        __builder2.AddMarkupContent(111, "<strong>RA/Dec:</strong> ");
                        // Right ascension and declination appear as their stored strings joined by
                        // a comma, for example "05h 35m 17s, -05° 23' 14"".
                        __builder2.AddContent(112, result.RightAscension);
                        __builder2.AddContent(113, ", ");
                        __builder2.AddContent(114, result.Declination);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
            }
            else if (hasSearched)
            {
                if (searchResults == null || !searchResults.Any())
                {
                    __builder.OpenElement(115, "div");
                    __builder.AddAttribute(116, "class", "no-results");
                    __builder.AddMarkupContent(117, "<p>No objects found matching your search criteria.</p>\r\n            ");
                    // Offers the tutorial from the empty state; clicking it calls StartTutorial,
                    // which awaits the tutorial service.
                    __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(118);
                    __builder.AddComponentParameter(119, "CssClass", "e-outline");
                    __builder.AddComponentParameter(120, "OnClick", (Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, StartTutorial));
                    __builder.AddAttribute(121, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(122, "\r\n                Need help? Start the search tutorial\r\n            ");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
            }

            // Closes the dso-search-container div opened at the top, so the style element below
            // renders as its sibling, outside the container.
            __builder.CloseElement();

            __builder.AddMarkupContent(123, "\r\n\r\n");
            // The style element is emitted as ordinary markup on each render, so its rules are not
            // scoped to this component and apply to any element on the page that uses these class
            // names.
            __builder.AddMarkupContent(124, "<style>\r\n    .dso-search-container {\r\n        max-width: 1200px;\r\n        margin: 0 auto;\r\n        padding: 24px;\r\n    }\r\n\r\n    .search-header {\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        margin-bottom: 32px;\r\n    }\r\n\r\n    .search-header h1 {\r\n        margin: 0;\r\n        color: #1f2937;\r\n        font-size: 32px;\r\n        font-weight: 700;\r\n    }\r\n\r\n    .search-form {\r\n        background: white;\r\n        border-radius: 12px;\r\n        padding: 24px;\r\n        box-shadow: 0 1px 3px rgba(0, 0, 0, 0.1);\r\n        margin-bottom: 32px;\r\n    }\r\n\r\n    .search-input-group {\r\n        display: flex;\r\n        gap: 12px;\r\n        margin-bottom: 20px;\r\n    }\r\n\r\n    .search-input {\r\n        flex: 1;\r\n    }\r\n\r\n    .search-filters {\r\n        display: grid;\r\n        grid-template-columns: repeat(auto-fit, minmax(200px, 1fr));\r\n        gap: 16px;\r\n    }\r\n\r\n    .search-results {\r\n        background: white;\r\n        border-radius: 12px;\r\n        padding: 24px;\r\n        box-shadow: 0 1px 3px rgba(0, 0, 0, 0.1);\r\n    }\r\n\r\n    .results-grid {\r\n        display: grid;\r\n        grid-template-columns: repeat(auto-fill, minmax(300px, 1fr));\r\n        gap: 16px;\r\n        margin-top: 16px;\r\n    }\r\n\r\n    .result-card {\r\n        border: 1px solid #e5e7eb;\r\n        border-radius: 8px;\r\n        padding: 16px;\r\n        cursor: pointer;\r\n        transition: all 0.2s;\r\n    }\r\n\r\n    .result-card:hover {\r\n        border-color: #3b82f6;\r\n        box-shadow: 0 2px 4px rgba(0, 0, 0, 0.1);\r\n    }\r\n\r\n    .result-header {\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        margin-bottom: 12px;\r\n    }\r\n\r\n    .result-header h4 {\r\n        margin: 0;\r\n        color: #1f2937;\r\n        font-size: 16px;\r\n        font-weight: 600;\r\n    }\r\n\r\n    .object-type {\r\n        background: #f3f4f6;\r\n        color: #374151;\r\n        padding: 4px 8px;\r\n        border-radius: 4px;\r\n        font-size: 12px;\r\n        font-weight: 500;\r\n    }\r\n\r\n    .result-details p {\r\n        margin: 4px 0;\r\n        color: #6b7280;\r\n        font-size: 14px;\r\n    }\r\n\r\n    .no-results {\r\n        text-align: center;\r\n        padding: 40px;\r\n        background: white;\r\n        border-radius: 12px;\r\n        box-shadow: 0 1px 3px rgba(0, 0, 0, 0.1);\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Sets hasSearched before filling the list, so both fields are updated before the render
        /// runs. Each call replaces the whole list with new entries that carry fresh Guids, so an
        /// Id taken from an earlier search matches no card after another search.
        /// </summary>
        private async Task SearchObjects()
        {
            hasSearched = true;

            // Simulate search results
            searchResults = new List<SearchResult>
            {
                new SearchResult
                {
                    // Guid.NewGuid gives each entry a new random id on every call; nothing else
                    // ties this id to the object it labels.
                    Id = Guid.NewGuid(),
                    Name = "M31 - Andromeda Galaxy",
                    Type = "Galaxy",
                    Constellation = "Andromeda",
                    Magnitude = 3.4,
                    RightAscension = "00h 42m 44s",
                    Declination = "+41° 16' 09\""
                },
                new SearchResult
                {
                    Id = Guid.NewGuid(),
                    Name = "M42 - Orion Nebula",
                    Type = "Nebula",
                    Constellation = "Orion",
                    Magnitude = 4.0,
                    RightAscension = "05h 35m 17s",
                    Declination = "-05° 23' 14\""
                },
                new SearchResult
                {
                    Id = Guid.NewGuid(),
                    Name = "M45 - Pleiades",
                    Type = "Star Cluster",
                    Constellation = "Taurus",
                    Magnitude = 1.6,
                    RightAscension = "03h 47m 29s",
                    Declination = "+24° 07' 00\""
                }
            };

            // Requests a re-render so that the results branch of BuildRenderTree runs with the new
            // list.
            StateHasChanged();
        }

        /// <summary>
        /// Receives the Id of the clicked card through the lambda in the results loop and writes it
        /// to the console output.
        /// </summary>
        private async Task ViewObjectDetails(Guid objectId)
        {
            Console.WriteLine($"Viewing details for object: {objectId}");
        }

        /// <summary>
        /// Starts the tutorial identified by dso_search_basics; the returned task is awaited, so an
        /// exception from the service surfaces from the button's click handler.
        /// </summary>
        private async Task StartTutorial()
        {
            await TutorialService.StartTutorialAsync("dso_search_basics");
        }

        /// <summary>
        /// Holds the data for one result card. Its string properties start as empty strings, while
        /// Magnitude is nullable, and a null magnitude leaves the magnitude line with only its
        /// label.
        /// </summary>
        public class SearchResult
        {
            public Guid Id { get; set; }
            public string Name { get; set; } = "";
            public string Type { get; set; } = "";
            public string Constellation { get; set; } = "";
            public double? Magnitude { get; set; }
            public string RightAscension { get; set; } = "";
            public string Declination { get; set; } = "";
        }
    }
}

/*
 * Builds three card bodies for a deep-sky object detail view by writing to the RenderTreeBuilder
 * directly. The cards show nearby catalog objects, nearby user references, and the object's own
 * details and external links. Each fragment is a property that returns a lambda, so every render
 * reads the component's current state fields (loading flags, result lists, "show all" toggles, the
 * manual-load flag) at that moment. The event handlers wired here (load on demand, show more,
 * navigate, open reference, open external site) change that state or navigate, and the next render
 * shows the result. Each fragment uses its own fixed sequence numbers, and Blazor's diff relies on
 * them.
 */
using System.Linq;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.DeepSkyObjects
{
    public partial class DeepSkyObjectDetailCore
    {
        #region Card Content Fragments

        /// <summary>
        /// The sequence numbers are hard-coded literals so Blazor can match frames between renders.
        /// Inside the foreach loop the same numbers repeat on every pass, which is how compiled
        /// Razor loops behave. When adding frames, keep the numbers unique and increasing within
        /// this fragment.
        /// </summary>
        private RenderFragment NearbyObjectsCardContent => __builder =>
        {
            // The full spinner replaces the card only while loading with nothing yet to show. If
            // some objects already exist during a load, control falls through, the list stays
            // visible, and the small inline loading message below is added. This check comes
            // before the manual-load check, so an active load with no results shows the spinner
            // even in manual mode.
            if (isLoadingNearby && (nearbyObjects == null || !nearbyObjects.Any()))
            {
                __builder.OpenComponent<LoadingSpinner>(0);
                __builder.CloseComponent();
                return; // Exit early, don't render the rest
            }

            // Manual load button
            if (UseManualNearbyLoad && !_nearbyLoadRequested)
            {
                // In manual mode this renders a prompt and a button instead of results until
                // _nearbyLoadRequested becomes true. Clicking the button invokes
                // LoadNearbyObjectsOnDemand. The early return keeps the list and the empty-state
                // message from appearing under the button.
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "flex min-h-[220px] flex-col items-center justify-center gap-3 text-center");
                __builder.OpenElement(3, "p");
                __builder.AddAttribute(4, "class", "text-sm text-gray-500 dark:text-gray-400");
                __builder.AddContent(5, localizer["NearbyObjects"].Value);
                __builder.CloseElement();
                __builder.OpenComponent<SfButton>(6);
                __builder.AddComponentParameter(7, "CssClass", "am-action-btn am-action-btn--primary");
                __builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadNearbyObjectsOnDemand));
                // The button label is a nested RenderFragment with its own builder, so its
                // sequence number 10 belongs to that child fragment and does not clash with the
                // outer numbering.
                __builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Load Nearby")));
                __builder.CloseComponent();
                __builder.CloseElement();
                return;
            }

            // Show existing nearby objects
            if (nearbyObjects != null && nearbyObjects.Any())
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "space-y-4");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "grid grid-cols-2 gap-3 overflow-hidden lg:grid-cols-3 lg:gap-4");
                // Only the first six objects are shown unless showAllNearbyObjects is set. Take(6)
                // on a shorter list simply yields all of it.
                foreach (var nearbyObject in showAllNearbyObjects ? nearbyObjects : nearbyObjects.Take(6))
                {
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "class", "cursor-pointer transition-all hover:brightness-110 hover:shadow-lg text-center");
                    // foreach gives each iteration a fresh variable, so each card's click lambda
                    // captures its own nearbyObject and navigates to that object's Id rather than
                    // the last one in the loop.
                    __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToObject(nearbyObject.Object.Id)));

                    // Compact Image Card
                    __builder.OpenComponent<DsoImageDisplay>(18);
                    __builder.AddComponentParameter(19, "DeepSkyObject", nearbyObject.Object);
                    __builder.AddComponentParameter(20, "ImageData", nearbyObject.ImageData);
                    __builder.AddComponentParameter(21, "ShowCaption", true);
                    __builder.AddComponentParameter(22, "ViewMode", DsoCardViewMode.Masonry);
                    __builder.AddComponentParameter(23, "CssClass", "w-full");
                    __builder.CloseComponent();

                    // Distance badge (below image)
                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "mt-2 text-center");
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "text-xs text-gray-500");
                    // F2 gives exactly two decimals in the current culture, so 0.5 renders as 0.50
                    // and 1.237 as 1.24. The degree sign and the localized "away" word follow as
                    // separate frames.
                    __builder.AddContent(28, nearbyObject.DistanceDegrees.ToString("F2"));
                    __builder.AddMarkupContent(29, "° ");
                    __builder.AddContent(30, localizer["away"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
                // This closes the grid. The optional loading line that follows sits inside the
                // outer space-y-4 wrapper, below the cards.
                __builder.CloseElement();

                if (isLoadingNearby)
                {
                    // This line appears only when a load is running while earlier results are
                    // already displayed, which is the fall-through case from the first check.
                    __builder.AddMarkupContent(31, "<div class=\"flex items-center justify-center gap-2 text-xs text-gray-500 dark:text-gray-400\"><i class=\"fas fa-spinner fa-spin\"></i>\r\n                        <span>Loading more nearby objects...</span></div>");
                }
                // This closes the outer wrapper. The show-more button is rendered after it,
                // outside the wrapper.
                __builder.CloseElement();

                // The button appears only when there are more than six objects and the list is
                // still collapsed. With 10 objects, six cards show and the localized Show0More
                // text receives 10 - 6 = 4. Once showAllNearbyObjects is true, every object
                // renders and the button disappears. Count() enumerates the sequence each time it
                // is called.
                if (nearbyObjects.Count() > 6 && !showAllNearbyObjects)
                {
                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "mt-4 text-center");
                    __builder.OpenElement(34, "button");
                    __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMoreNearbyObjects));
                    __builder.AddAttribute(36, "class", "am-action-btn am-action-btn--primary");
                    __builder.AddContent(37, localizer["Show0More", nearbyObjects.Count() - 6].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                // The empty state is reached when the list is null or empty and the early returns
                // above did not fire. The number 5 is passed as the format argument to the
                // localized "within {0}°" message.
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "text-center py-8 text-gray-500");
                __builder.AddMarkupContent(40, "<i class=\"fas fa-search text-3xl mb-2\"></i>\r\n                ");
                __builder.OpenElement(41, "p");
                __builder.AddContent(42, localizer["NoNearbyObjectsFoundWithin0Deg", 5].Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        };

        /// <summary>
        /// Displays nearby user bookmarks and targets
        /// </summary>
        private RenderFragment NearbyUserReferencesCardContent => __builder =>
        {
            // This uses the same rule as the nearby-objects card: the spinner replaces the card
            // only when loading and nothing is cached. Unlike that card, there is no manual-load
            // branch and no inline loading line.
            if (isLoadingNearbyUserReferences && (nearbyUserReferences == null || !nearbyUserReferences.Any()))
            {
                __builder.OpenComponent<LoadingSpinner>(0);
                __builder.CloseComponent();
                return;
            }

            if (nearbyUserReferences != null && nearbyUserReferences.Any())
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "space-y-2");
                // Like the other card, the list is capped at six items until
                // showAllNearbyUserReferences is set.
                foreach (var item in showAllNearbyUserReferences ? nearbyUserReferences : nearbyUserReferences.Take(6))
                {
                    // Each reference is a real button with type="button", so clicking it cannot
                    // submit an enclosing form. The whole row is the click target.
                    __builder.OpenElement(3, "button");
                    __builder.AddAttribute(4, "type", "button");
                    __builder.AddAttribute(5, "class", "am-nearby-reference-item");
                    // The async lambda captures this iteration's item and awaits
                    // OpenNearbyUserReference, so the EventCallback completes only after that call
                    // finishes.
                    __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenNearbyUserReference(item)));

                    __builder.OpenElement(7, "div");
                    __builder.AddAttribute(8, "class", "min-w-0 flex-1");
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "flex flex-wrap items-center gap-2");
                    __builder.OpenElement(11, "span");
                    __builder.AddAttribute(12, "class", "truncate font-semibold text-slate-900 dark:text-slate-50");
                    __builder.AddContent(13, item.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(14, "span");
                    // The badge's CSS class and text both come from the item, so each reference
                    // kind controls its own styling. The bullet before the text is fixed markup.
                    __builder.AddAttribute(15, "class", item.BadgeCssClass);
                    __builder.AddMarkupContent(16, "<span class=\"mr-1 text-[0.55rem] leading-none text-slate-400 dark:text-slate-500\">•</span>");
                    __builder.AddContent(17, item.BadgeText);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "mt-0.5 text-[11px] text-slate-500 dark:text-slate-400");
                    __builder.AddContent(20, item.SecondaryText);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // The right-hand column is shrink-0, so the distance stays fully visible while
                    // the name column on the left truncates.
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "shrink-0 text-right");
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "text-sm font-semibold text-sky-700 dark:text-sky-300");
                    // The interpolated F2 format rounds to two decimals, so 2.005 renders as
                    // roughly 2.01° or 2.00° depending on floating-point representation.
                    __builder.AddContent(25, $"{item.DistanceDegrees:F2}°");
                    __builder.CloseElement();
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "text-[11px] text-slate-500 dark:text-slate-400");
                    __builder.AddContent(28, localizer["away"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // This card reads Count as a property instead of calling Count(). With 9
                // references, the button asks for 9 - 6 = 3 more.
                if (nearbyUserReferences.Count > 6 && !showAllNearbyUserReferences)
                {
                    __builder.OpenElement(29, "div");
                    __builder.AddAttribute(30, "class", "mt-4 text-center");
                    __builder.OpenElement(31, "button");
                    __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMoreNearbyUserReferences));
                    __builder.AddAttribute(33, "class", "am-action-btn am-action-btn--primary");
                    __builder.AddContent(34, localizer["Show0More", nearbyUserReferences.Count - 6].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                // The empty state is emitted as one static markup block. It is inserted as raw
                // HTML and its inner elements are not diffed individually.
                __builder.AddMarkupContent(35, "<div class=\"text-center py-8 text-gray-500\"><i class=\"fas fa-bookmark text-3xl mb-2\"></i>\r\n                <p>No nearby bookmarks or targets found within 5°.</p></div>");
            }
        };

        /// <summary>
        /// Renders a two-column grid of eight labelled tiles, followed by a row of
        /// external-resource buttons. The three constants keep the tile, label and value styling
        /// the same across all tiles.
        /// </summary>
        private RenderFragment ObjectDetailsCardContent => __builder =>
        {
            const string tileCss = "min-w-0 space-y-0.5";
            const string labelCss = "text-[9px] font-semibold uppercase tracking-[0.16em] leading-4 text-gray-500 dark:text-gray-400";
            const string valueCss = "text-[0.82rem] font-semibold leading-[1.1] text-slate-900 dark:text-slate-100";

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "space-y-2.5");

            // Coordinates
            __builder.OpenElement(2, "div");
            // Tiles fill this grid in order: RA, Dec, magnitude V, magnitude P, size, distance,
            // constellation and opposition. That gives four rows of two.
            __builder.AddAttribute(3, "class", "grid grid-cols-2 gap-x-3 gap-y-3");

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", tileCss);
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", labelCss);
            __builder.AddContent(8, localizer["RightAscension"].Value);
            __builder.CloseElement();
            // One CoordinateDisplay component serves both coordinate tiles. IsRa set to true
            // selects right ascension here, and false in the next tile selects declination, from
            // the same deepSkyObject.
            __builder.OpenComponent<CoordinateDisplay>(9);
            __builder.AddComponentParameter(10, "Dso", deepSkyObject);
            __builder.AddComponentParameter(11, "IsRa", true);
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", tileCss);
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", labelCss);
            __builder.AddContent(16, localizer["Declination"].Value);
            __builder.CloseElement();
            __builder.OpenComponent<CoordinateDisplay>(17);
            __builder.AddComponentParameter(18, "Dso", deepSkyObject);
            __builder.AddComponentParameter(19, "IsRa", false);
            __builder.CloseComponent();
            __builder.CloseElement();

            // Basic physical information
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", tileCss);
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", labelCss);
            __builder.AddContent(24, localizer["Magnitude"].Value);
            // The band suffix is added as a separate text frame after the localized label, so
            // translations never need to include it.
            __builder.AddContent(25, " (V)");
            __builder.CloseElement();
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", valueCss);
            // A null magnitude falls back to N/A. Otherwise the "0.0" format rounds to one
            // decimal, so 8.46 becomes 8.5 and 12 becomes 12.0.
            __builder.AddContent(28, deepSkyObject.MagnitudeV?.ToString("0.0") ?? "N/A");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", tileCss);
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", labelCss);
            __builder.AddContent(33, localizer["Magnitude"].Value);
            __builder.AddContent(34, " (P)");
            __builder.CloseElement();
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", valueCss);
            // This tile uses the same formatting and N/A fallback as the V tile, applied to
            // MagnitudeP.
            __builder.AddContent(37, deepSkyObject.MagnitudeP?.ToString("0.0") ?? "N/A");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", tileCss);
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", labelCss);
            __builder.AddContent(42, localizer["Size"].Value);
            __builder.CloseElement();
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", valueCss);
            // The size text comes from GetSmartSizeDisplay. AddContent with a string HTML-encodes
            // it, so markup in the returned value shows as literal text.
            __builder.AddContent(45, GetSmartSizeDisplay());
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", tileCss);
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "class", labelCss);
            __builder.AddContent(50, localizer["Distance"].Value);
            __builder.CloseElement();
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", valueCss);
            // The distance text comes from GetSmartDistanceDisplay and, like the other
            // helper-based values, is encoded as plain text.
            __builder.AddContent(53, GetSmartDistanceDisplay());
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", tileCss);
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", labelCss);
            __builder.AddContent(58, localizer["Constellation"].Value);
            __builder.CloseElement();
            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, "class", valueCss);
            // The constellation tile calls GetFullConstellationName rather than reading a property
            // of deepSkyObject directly.
            __builder.AddContent(61, GetFullConstellationName());
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", tileCss);
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", labelCss);
            __builder.AddContent(66, localizer["Opposition"].Value);
            __builder.CloseElement();
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", valueCss);
            // The opposition tile shows whatever string GetOppositionDateDisplay returns for the
            // current object.
            __builder.AddContent(69, GetOppositionDateDisplay());
            __builder.CloseElement();
            __builder.CloseElement();

            // This closes the tile grid. The links section below is a sibling inside the outer
            // space-y-2.5 wrapper.
            __builder.CloseElement();

            // External Links
            __builder.OpenElement(70, "div");
            __builder.AddAttribute(71, "class", "border-t border-gray-200 pt-2 dark:border-gray-700");
            __builder.OpenElement(72, "div");
            __builder.AddAttribute(73, "class", "mb-1.5 text-[10px] font-semibold uppercase tracking-[0.14em] leading-4 text-gray-500 dark:text-gray-400");
            __builder.AddContent(74, localizer["ExternalResources"].Value);
            __builder.CloseElement();
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "flex flex-wrap gap-2");

            __builder.OpenComponent<SfButton>(77);
            __builder.AddComponentParameter(78, "CssClass", "am-action-btn");
            // The Telescopius button passes its click handler under the parameter name "onclick"
            // and invokes OpenTelescopius. Its label is a nested child fragment numbered 81.
            __builder.AddComponentParameter(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTelescopius));
            __builder.AddComponentParameter(80, "ChildContent", (RenderFragment)(content => content.AddContent(81, "Telescopius")));
            __builder.CloseComponent();

            __builder.OpenComponent<SfButton>(82);
            __builder.AddComponentParameter(83, "CssClass", "am-action-btn");
            // The Astrobin button follows the same pattern and invokes OpenAstrobin. Its label
            // fragment uses sequence 86.
            __builder.AddComponentParameter(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAstrobin));
            __builder.AddComponentParameter(85, "ChildContent", (RenderFragment)(content => content.AddContent(86, "Astrobin")));
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();

            // This closes the outermost div opened at the start of the fragment. Every Open call
            // in this fragment has a matching Close before this point.
            __builder.CloseElement();
        };

        #endregion
    }
}

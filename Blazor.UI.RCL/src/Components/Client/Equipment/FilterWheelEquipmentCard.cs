/*
 * Renders a status card for a filter wheel as a hand-built Blazor render tree, taking all state
 * from parent parameters and reporting clicks back through event callbacks. The header always
 * shows an optional mode badge, a Connected/Offline pill, the shown filter name, and a single
 * connect or disconnect button. The body appears only while connected. It holds an optional hint
 * and a filter-mapping link whose wording depends on FilterMismatch and HasMappings. Below that is
 * either a row of filter buttons or a read-only list of known filters. The card keeps no state of
 * its own, so the parent must update the parameters after each callback for the card to change.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Client.Equipment
{
    /// <summary>
    /// Stateless card: every value it shows comes from parameters, and every action is delegated to
    /// the parent through EventCallbacks rather than handled here.
    /// </summary>
    public class FilterWheelEquipmentCard : ApplicationComponentBase
    {
        /// <summary>Whether a filter wheel is currently connected.</summary>
        [Parameter]
        public bool IsConnected { get; set; }

        /// <summary>Currently selected filter name.</summary>
        [Parameter]
        public string? SelectedFilter { get; set; }

        /// <summary>Current active filter from device.</summary>
        [Parameter]
        public string? CurrentFilter { get; set; }

        /// <summary>Available filters from configuration.</summary>
        [Parameter]
        public List<string>? AvailableFilters { get; set; }

        /// <summary>Whether the current N.I.N.A. filter differs from configured filters.</summary>
        [Parameter]
        public bool FilterMismatch { get; set; }

        /// <summary>Whether filter mapping is configured.</summary>
        [Parameter]
        public bool HasMappings { get; set; }

        /// <summary>Optional context-specific hint shown in the card.</summary>
        [Parameter]
        public string? ModeHint { get; set; }

        /// <summary>Optional context-specific badge shown in the card header.</summary>
        [Parameter]
        public string? ModeTag { get; set; }

        /// <summary>Whether selecting a new filter is allowed.</summary>
        [Parameter]
        public bool AllowFilterChange { get; set; } = true;

        /// <summary>Whether the mapping helper should be shown.</summary>
        [Parameter]
        public bool ShowFilterMapping { get; set; } = true;

        /// <summary>Callback to connect.</summary>
        [Parameter]
        public EventCallback OnConnect { get; set; }

        /// <summary>Callback to disconnect.</summary>
        [Parameter]
        public EventCallback OnDisconnect { get; set; }

        /// <summary>Callback when the selected filter changes.</summary>
        [Parameter]
        public EventCallback<string> OnChangeFilter { get; set; }

        /// <summary>Callback to open filter mapping configuration.</summary>
        [Parameter]
        public EventCallback OnConfigureFilterMapping { get; set; }

        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Builds the markup in document order with fixed sequence numbers per source position,
        /// which Blazor's diff uses to match frames between renders. Each OpenElement is paired
        /// with a CloseElement in the same order, so adding or moving a branch means keeping both
        /// the pairing and unique sequence numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only the border colour reflects connection state; the rest of the outer card styling
            // is constant.
            var cardBorder = IsConnected
                ? "border-green-300 dark:border-green-700"
                : "border-gray-200 dark:border-gray-700";

            // Outer card container; it stays open until the final CloseElement at the end of the
            // method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded p-2 border " + cardBorder);

            // Header row
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

            // Left-hand group of the header: title, optional badge, status pill and filter name,
            // closed again before the button group.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-wrap items-center gap-2");
            builder.AddMarkupContent(6, "<span class=\"inline-flex items-center gap-1 text-sm\"><i class=\"e-icons e-filter text-xs\" aria-hidden=\"true\"></i> Filter Wheel</span>");

            // Whitespace-only tags are treated as absent, so a ModeTag of "  " renders no badge.
            if (!string.IsNullOrWhiteSpace(ModeTag))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "inline-flex items-center px-1.5 py-0.5 rounded-full text-[10px] font-semibold uppercase tracking-[0.16em] bg-amber-100 text-amber-800 dark:bg-amber-900/30 dark:text-amber-300");
                builder.AddContent(9, ModeTag);
                builder.CloseElement();
            }

            // The pill colour and its text ("Connected" or "Offline") both follow IsConnected.
            var statusClass = IsConnected
                ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400"
                : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500";
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs " + statusClass);
            builder.AddContent(12, IsConnected ? "Connected" : "Offline");
            builder.CloseElement();

            // SelectedFilter takes precedence over CurrentFilter; e.g. SelectedFilter "" with
            // CurrentFilter "Ha" shows "Ha", and both empty shows no name at all.
            if (!string.IsNullOrEmpty(SelectedFilter))
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "text-xs font-semibold text-blue-600 dark:text-blue-400");
                builder.AddContent(15, SelectedFilter);
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(CurrentFilter))
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "text-xs font-semibold text-blue-600 dark:text-blue-400");
                builder.AddContent(18, CurrentFilter);
                builder.CloseElement();
            }

            builder.CloseElement();
            // Literal whitespace between the left group and the button group, emitted as markup so
            // it is kept in the output.
            builder.AddMarkupContent(19, "\r\n        ");

            // Connect / disconnect button
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "flex flex-wrap gap-1");

            // Exactly one of the two buttons is rendered, each with its own sequence numbers, so
            // switching state replaces the button instead of patching its parameters.
            if (IsConnected)
            {
                builder.OpenComponent<SfButton>(22);
                builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
                builder.AddComponentParameter(24, "Title", "Disconnect filter wheel");
                builder.AddComponentParameter(25, "aria-label", "Disconnect filter wheel");
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the parent handler finishes.
                builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDisconnect.InvokeAsync()));
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(28, "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v5\"></path><path d=\"M14 3v5\"></path><path d=\"M6 8h10v1a5 5 0 0 1-5 5h0a5 5 0 0 1-5-5Z\"></path><path d=\"M11 14v4\"></path><path d=\"M8.5 18h5\"></path><path d=\"M4 4l16 16\"></path></svg>")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SfButton>(29);
                builder.AddComponentParameter(30, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
                builder.AddComponentParameter(31, "Title", "Connect filter wheel");
                builder.AddComponentParameter(32, "aria-label", "Connect filter wheel");
                builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConnect.InvokeAsync()));
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(35, "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path><path d=\"M15 3v6\"></path><path d=\"M12 12v9\"></path><path d=\"M8 9h8\"></path><path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>")));
                builder.CloseComponent();
            }

            // The first close ends the button group and the second ends the header row.
            builder.CloseElement();
            builder.CloseElement();

            // Everything below, including hint, mapping link and filter controls, is hidden while
            // offline.
            if (IsConnected)
            {
                // Falls back to CurrentFilter only when SelectedFilter is null, and is used below
                // to highlight the matching filter button.
                var activeFilter = SelectedFilter ?? CurrentFilter;

                // Like ModeTag, the hint is skipped when null, empty or whitespace.
                if (!string.IsNullOrWhiteSpace(ModeHint))
                {
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "mb-1 rounded border border-sky-200 bg-sky-50 px-2 py-1 text-[10px] text-sky-800 dark:border-sky-800 dark:bg-sky-900/20 dark:text-sky-200");
                    builder.AddContent(38, ModeHint);
                    builder.CloseElement();
                }

                // Filter mapping helper
                if (ShowFilterMapping && FilterMismatch)
                {
                    // The mapping helper picks one of three links when ShowFilterMapping is true.
                    // A mismatch wins over existing mappings, so FilterMismatch and HasMappings
                    // both true still shows the orange warning. All three links invoke
                    // OnConfigureFilterMapping.
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "text-[10px] text-orange-600 dark:text-orange-400 mb-1 flex items-center gap-1 cursor-pointer hover:underline");
                    builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfigureFilterMapping.InvokeAsync()));
                    builder.AddAttribute(42, "title", "Click to configure filter name mappings");
                    builder.AddMarkupContent(43, "<i class=\"e-icons e-warning\" aria-hidden=\"true\"></i>\n                ");
                    builder.OpenElement(44, "span");
                    // HasMappings only changes the warning wording here: partial mappings versus
                    // none at all.
                    builder.AddContent(45, HasMappings ? "Some N.I.N.A. filters still need mapping" : "N.I.N.A. filters differ from AstroManager filter names");
                    builder.AddContent(46, " - ");
                    builder.AddMarkupContent(47, "<strong>Click to configure mapping</strong>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (ShowFilterMapping && HasMappings)
                {
                    // Reached only when mappings exist and no mismatch is reported; it offers
                    // editing instead of a warning.
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "text-[10px] text-blue-600 dark:text-blue-400 mb-1 flex items-center gap-1 cursor-pointer hover:underline");
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfigureFilterMapping.InvokeAsync()));
                    builder.AddAttribute(51, "title", "Click to edit filter name mappings");
                    builder.AddMarkupContent(52, "<i class=\"e-icons e-info\" aria-hidden=\"true\"></i>\n                ");
                    builder.AddMarkupContent(53, "<span>Filter mappings configured - <strong>Click to edit</strong></span>");
                    builder.CloseElement();
                }
                else if (ShowFilterMapping)
                {
                    // Neither mismatch nor mappings: a neutral link for setting mappings up for
                    // the first time.
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "text-[10px] text-gray-500 dark:text-gray-400 mb-1 flex items-center gap-1 cursor-pointer hover:underline hover:text-blue-500");
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfigureFilterMapping.InvokeAsync()));
                    builder.AddAttribute(57, "title", "Click to configure filter name mappings");
                    builder.AddMarkupContent(58, "<i class=\"e-icons e-settings\" aria-hidden=\"true\"></i>\n                ");
                    builder.AddMarkupContent(59, "<span>configure Filter Mapping</span>");
                    builder.CloseElement();
                }

                // A null list and an empty list both count as having no filters.
                var hasFilters = AvailableFilters?.Any() ?? false;

                // When changes are allowed, clickable buttons are shown; otherwise only a passive
                // text list appears, and only if filters are known.
                if (AllowFilterChange)
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "flex flex-wrap gap-1");

                    if (hasFilters)
                    {
                        // hasFilters being true implies AvailableFilters is non-null at this
                        // point.
                        foreach (var filter in AvailableFilters!)
                        {
                            // Every button reuses the same sequence numbers and no key is set, so
                            // Blazor matches buttons by position when the list changes.
                            builder.OpenComponent<SfButton>(62);
                            // Highlighting uses exact, case-sensitive string equality. With
                            // activeFilter "Ha", only the "Ha" button gets e-primary, and "HA" or
                            // "H-alpha" would match nothing.
                            builder.AddComponentParameter(63, "CssClass", "e-small e-outline " + (activeFilter == filter ? "e-primary" : ""));
                            // The foreach variable is a fresh capture per iteration, so each
                            // button reports its own filter name to OnChangeFilter.
                            builder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeFilter.InvokeAsync(filter)));
                            builder.AddComponentParameter(65, "Title", filter);
                            builder.AddAttribute(66, "ChildContent", (RenderFragment)(content => content.AddContent(67, filter)));
                            builder.CloseComponent();
                        }
                    }
                    else
                    {
                        // Fall back to a standard filter set
                        var defaultFilters = new[] { "L", "R", "G", "B", "Ha", "OIII", "SII" };
                        // With no configured filters, these seven names are offered instead, and
                        // they are highlighted and sent to OnChangeFilter the same way as
                        // configured ones.
                        foreach (var filter in defaultFilters)
                        {
                            builder.OpenComponent<SfButton>(68);
                            builder.AddComponentParameter(69, "CssClass", "e-small e-outline " + (activeFilter == filter ? "e-primary" : ""));
                            builder.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeFilter.InvokeAsync(filter)));
                            builder.AddComponentParameter(71, "Title", filter);
                            builder.AddAttribute(72, "ChildContent", (RenderFragment)(content => content.AddContent(73, filter)));
                            builder.CloseComponent();
                        }
                    }

                    // Closes the button row opened for the filter-change case, after whichever set
                    // of buttons was rendered.
                    builder.CloseElement();
                }
                else if (hasFilters)
                {
                    // Read-only fallback: with changes disallowed and no filters, nothing is shown
                    // here at all.
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "text-[10px] text-gray-500 dark:text-gray-400");
                    builder.AddMarkupContent(76, "\r\n                Known N.I.N.A. filters: ");
                    // Names are joined in list order, e.g. ["L", "R", "Ha"] becomes "L, R, Ha".
                    builder.AddContent(77, string.Join(", ", AvailableFilters!));
                    builder.CloseElement();
                }
            }

            // Closes the outer card container opened at the start.
            builder.CloseElement();
        }
    }
}

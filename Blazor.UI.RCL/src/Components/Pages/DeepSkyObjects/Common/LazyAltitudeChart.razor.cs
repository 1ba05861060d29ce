/*
 * Defers rendering the altitude chart until a JavaScript intersection observer reports that its
 * container is visible. After the first render it creates a .NET object reference and passes the
 * captured container, that reference and LoadThreshold to setupIntersectionObserver, which then
 * calls OnIntersectionChanged with the visibility. That handler sets shouldLoad, and
 * BuildRenderTree swaps the placeholder for LightweightAltitudeChart, forwarding the chart
 * parameters to it. If observer setup or the handler throws, the chart is loaded anyway.
 * DisposeAsync asks the script to clean up the observer and then releases the reference.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Model.SessionData;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common
{
    /// <summary>
    /// Implements IAsyncDisposable because observer cleanup awaits a script call when the component
    /// is removed.
    /// </summary>
    public class LazyAltitudeChart : ApplicationComponentBase, IAsyncDisposable
    {
        [Parameter] public DeepSkyObjectDto? DeepSkyObject { get; set; }
        [Parameter] public ObservatoryDto? Observatory { get; set; }
        [Parameter] public string Height { get; set; } = "400px";
        [Parameter] public bool FitToContainer { get; set; } = false;
        [Parameter] public DateTime? StartTime { get; set; }
        [Parameter] public DateTime? EndTime { get; set; }
        [Parameter] public bool ShowMoonData { get; set; } = true;
        [Parameter] public bool ShowMoonDistance { get; set; } = false;
        [Parameter] public string? ChartTitle { get; set; }
        [Parameter] public EventCallback OnDataLoaded { get; set; }

        /// <summary>
        /// Passed straight through to the inner chart; this component does not read it.
        /// </summary>
        [Parameter] public BatchChartDataResponseDto? ChartData { get; set; }

        // Configurable load threshold (percentage of chart visible)
        [Parameter] public double LoadThreshold { get; set; } = 0.1;

        // Optional: Configurable delay before loading
        [Parameter] public int LoadDelayMs { get; set; } = 100;

        // Filter profiles keyed by filter name for advanced observability (optional)
        [Parameter] public Dictionary<string, MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }

        // Option: exclude filters without explicit mapping from observability metric (default false)
        [Parameter] public bool ExcludeUnmappedFiltersFromObservability { get; set; } = false;

        // One-way trigger - once visible, stay loaded
        [Parameter] public bool KeepLoadedOnceVisible { get; set; } = true;

        [Inject] private SessionData SessionData { get; set; } = default!;

        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        private ElementReference containerRef;
        /// <summary>
        /// Last visibility reported by script; comparing against it makes only true/false
        /// transitions act, so repeated reports of the same value do nothing.
        /// </summary>
        private bool isVisible = false;
        /// <summary>
        /// Chooses between chart and placeholder in BuildRenderTree; once true it stays true unless
        /// KeepLoadedOnceVisible is false and the element leaves view.
        /// </summary>
        private bool shouldLoad = false;
        /// <summary>
        /// Cleared only by a visible report, so if the first report is hidden, the next visible
        /// report still loads without waiting LoadDelayMs.
        /// </summary>
        private bool isInitialCheck = true;
        /// <summary>
        /// Set on first render before the setup call, so it is non-null even when setup failed;
        /// DisposeAsync checks it before cleanup.
        /// </summary>
        private DotNetObjectReference<LazyAltitudeChart>? dotNetRef;

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is rendered in both states so the observed element stays the same when
            // the placeholder is replaced.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class",
                FitToContainer ? "lazy-chart-container h-full min-h-0 w-full" : "lazy-chart-container w-full");
            // The captured element is only valid after rendering, which is why the observer is set
            // up in OnAfterRenderAsync.
            builder.AddElementReferenceCapture(2, value => containerRef = value);

            // The chart and placeholder branches use separate sequence numbers (3–15 and 16–19) so
            // the renderer treats them as different content.
            if (shouldLoad)
            {
                builder.OpenComponent<LightweightAltitudeChart>(3);
                builder.AddComponentParameter(4, "DeepSkyObject", DeepSkyObject);
                builder.AddComponentParameter(5, "Height", Height);
                builder.AddComponentParameter(6, "FitToContainer", FitToContainer);
                builder.AddComponentParameter(7, "StartTime", StartTime);
                builder.AddComponentParameter(8, "EndTime", EndTime);
                builder.AddComponentParameter(9, "ShowMoonData", ShowMoonData);
                builder.AddComponentParameter(10, "ShowMoonDistance", ShowMoonDistance);
                builder.AddComponentParameter(11, "ChartTitle", ChartTitle);
                builder.AddComponentParameter(12, "Observatory", Observatory);
                builder.AddComponentParameter(13, "ChartData", ChartData);
                builder.AddComponentParameter(14, "FilterProfilesByName", FilterProfilesByName);
                builder.AddComponentParameter(15, "ExcludeUnmappedFiltersFromObservability", ExcludeUnmappedFiltersFromObservability);
                builder.CloseComponent();
            }
            else
            {
                // Placeholder shown until the chart scrolls into view
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class",
                    "flex items-center justify-center bg-gray-50 dark:bg-gray-800 rounded border border-gray-200 dark:border-gray-700 "
                    + (FitToContainer ? "h-full min-h-0 w-full" : string.Empty));
                // Without FitToContainer the Height string is used as given, e.g. "400px" yields
                // "height: 400px;"; with it the placeholder fills the parent.
                builder.AddAttribute(18, "style",
                    FitToContainer ? "height: 100%; width: 100%;" : "height: " + Height + ";");
                builder.AddMarkupContent(19,
                    "<div class=\"flex flex-col items-center space-y-2 text-gray-400 dark:text-gray-500\">"
                    + "<svg class=\"w-12 h-12\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">"
                    + "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 19v-6a2 2 0 00-2-2H5a2 2 0 00-2 2v6a2 2 0 002 2h2a2 2 0 002-2zm0 0V9a2 2 0 012-2h2a2 2 0 012 2v10m-6 0a2 2 0 002 2h2a2 2 0 002-2m0 0V5a2 2 0 012-2h2a2 2 0 012 2v14a2 2 0 01-2 2h-2a2 2 0 01-2-2z\"></path></svg>\r\n"
                    + "                <span class=\"text-sm\">Chart will load when visible</span></div>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The reference must exist before the script call, since script uses it to
                    // call OnIntersectionChanged.
                    dotNetRef = DotNetObjectReference.Create(this);

                    // Simple, reliable setup
                    await JSRuntime.InvokeVoidAsync("setupIntersectionObserver",
                        containerRef, dotNetRef, LoadThreshold);
                }
                catch (Exception ex)
                {
                    // If the script call fails, lazy loading is dropped and the chart renders
                    // immediately.
                    Console.WriteLine($"Intersection observer setup failed: {ex.Message}");
                    // Fallback: just load the chart
                    shouldLoad = true;
                    // Needed because the flag changes after this render has already completed.
                    StateHasChanged();
                }
            }
        }

        [JSInvokable]
        public async Task OnIntersectionChanged(bool visible)
        {
            try
            {
                // A visible report while already visible is ignored.
                if (visible && !isVisible)
                {
                    isVisible = true;
                    bool needsRerender = false;

                    // The first visible report loads at once; later ones, after the element has
                    // left view and returned, wait LoadDelayMs first.
                    if (isInitialCheck)
                    {
                        // Initial check: If already visible, load immediately
                        if (!shouldLoad)
                        {
                            shouldLoad = true;
                            needsRerender = true;
                        }
                        isInitialCheck = false;
                    }
                    else
                    {
                        // Scroll-triggered: Use delay if configured
                        await Task.Delay(LoadDelayMs);
                        // Rechecked after the delay: a hidden report arriving meanwhile sets
                        // isVisible false, so an element scrolled past quickly is not loaded. With
                        // LoadDelayMs 100 and a hidden report after 50 ms, nothing loads.
                        if (isVisible && !shouldLoad)
                        {
                            shouldLoad = true;
                            needsRerender = true;
                        }
                    }

                    // Call StateHasChanged ON the actual Blazor thread
                    if (needsRerender)
                    {
                        // InvokeAsync runs the render on the component's dispatcher, since this
                        // code can resume after Task.Delay outside that context.
                        await InvokeAsync(StateHasChanged);
                    }
                }
                else if (!visible && isVisible)
                {
                    // Recording the hidden state lets a later visible report count as a new
                    // transition.
                    isVisible = false;

                    // Only reset if we don't want to keep it loaded once visible
                    if (!KeepLoadedOnceVisible && shouldLoad)
                    {
                        // With KeepLoadedOnceVisible false, leaving view returns to the
                        // placeholder, and the next visible report goes through the delayed path.
                        shouldLoad = false;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error in the handler still ends with the chart loaded.
                Console.WriteLine($"OnIntersectionChanged error: {ex.Message}");
                // Fallback: ensure chart loads
                if (!shouldLoad)
                {
                    shouldLoad = true;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Null only if the first render never ran, so cleanup is not attempted for an observer
            // that was never set up.
            if (dotNetRef != null)
            {
                try
                {
                    // Simple cleanup
                    await JSRuntime.InvokeVoidAsync("cleanupIntersectionObserver", containerRef);
                    // The reference is released only after script cleanup succeeds; if that call
                    // throws, the catch skips Dispose.
                    dotNetRef.Dispose();
                }
                catch
                {
                    // Ignore cleanup errors
                }
            }
        }
    }
}

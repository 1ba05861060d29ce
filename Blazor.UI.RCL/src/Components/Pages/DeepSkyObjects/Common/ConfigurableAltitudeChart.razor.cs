using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

/// <summary>
///     Configurable wrapper for altitude chart loading strategies.
///     Allows selecting between: Direct, Lazy, and Sequential loading.
/// </summary>
public class ConfigurableAltitudeChart : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>Gets or sets the deep-sky object.</summary>
    [Parameter]
    public DeepSkyObjectDto? DeepSkyObject { get; set; }

    /// <summary>Gets or sets the observatory.</summary>
    [Parameter]
    public ObservatoryDto? Observatory { get; set; }

    /// <summary>Gets or sets the chart height.</summary>
    [Parameter]
    public string Height { get; set; } = "100%";

    /// <summary>Gets or sets the chart start time.</summary>
    [Parameter]
    public DateTime? StartTime { get; set; }

    /// <summary>Gets or sets the chart end time.</summary>
    [Parameter]
    public DateTime? EndTime { get; set; }

    /// <summary>Gets or sets whether moon data is shown.</summary>
    [Parameter]
    public bool ShowMoonData { get; set; } = true;

    /// <summary>Gets or sets whether moon distance overlay is shown.</summary>
    [Parameter]
    public bool ShowMoonDistance { get; set; }

    /// <summary>Gets or sets the chart title.</summary>
    [Parameter]
    public string? ChartTitle { get; set; }

    /// <summary>Gets or sets the load threshold for lazy loading (0.0 to 1.0).</summary>
    [Parameter]
    public double LoadThreshold { get; set; } = 0.2;

    /// <summary>Gets or sets the load delay in milliseconds for lazy loading.</summary>
    [Parameter]
    public int LoadDelayMs { get; set; } = 500;

    /// <summary>Gets or sets the data loaded callback.</summary>
    [Parameter]
    public EventCallback OnDataLoaded { get; set; }

    /// <summary>Gets or sets the optional profile-name filter forwarded to the loaded altitude chart.</summary>
    [Parameter]
    public Dictionary<string, MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }

    /// <summary>
    /// When this is set, its value is forwarded unchanged to the loaded altitude chart.
    /// </summary>
    [Parameter]
    public bool ExcludeUnmappedFiltersFromObservability { get; set; }

    /// <summary>Gets or sets whether to show the configuration toggle. Default true.</summary>
    [Parameter]
    public bool ShowConfigToggle { get; set; } = true;

    /// <summary>Gets or sets the default loading mode. Default "lazy".</summary>
    [Parameter]
    public string DefaultLoadingMode { get; set; } = "lazy";

    /// <summary>
    /// This is held apart from DefaultLoadingMode so that the selector can change it without
    /// writing to a parameter.
    /// </summary>
    private string loadingMode = "lazy";

    protected override void OnInitialized()
    {
        // The parameter is copied once. Later changes to DefaultLoadingMode do not override a mode
        // the user has picked.
        loadingMode = DefaultLoadingMode;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowConfigToggle)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-2 p-2 bg-gray-100 dark:bg-gray-700 rounded text-xs");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "flex items-center gap-2");

            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "class", "text-xs p-1 rounded");
            builder.AddAttribute(6, "value", BindConverter.FormatValue(loadingMode));
            // The binder writes the selected value into loadingMode. The event then triggers a
            // re-render that picks the matching branch below.
            builder.AddAttribute(7, "onchange",
                EventCallback.Factory.CreateBinder(this, (string value) => loadingMode = value, loadingMode));
            // This marks "value" as the attribute the browser updates itself, so the diff keeps
            // the rendered value in step with the user's choice.
            builder.SetUpdatesAttributeName("value");
            AddLoadingModeOption(builder, 8, "direct", "Direct Loading");
            AddLoadingModeOption(builder, 12, "lazy", "Lazy Loading");
            AddLoadingModeOption(builder, 16, "sequential", "Sequential Loading");
            builder.CloseElement();

            // The label text sits after the select inside the same label, so it shows to the right
            // of the dropdown.
            builder.AddMarkupContent(20, "<span class=\"text-gray-600 dark:text-gray-300\">Chart Loading Mode</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Any value other than "lazy" or "sequential", including one passed through
        // DefaultLoadingMode, falls into the last branch. Lazy mode renders the LazyAltitudeChart,
        // which takes LoadThreshold, LoadDelayMs and OnDataLoaded; there is no sequential chart,
        // so "sequential" renders the direct chart like the last branch.
        if (loadingMode == "lazy")
        {
            AddAltitudeChart<LazyAltitudeChart>(builder, 21);
        }
        else if (loadingMode == "sequential")
        {
            AddAltitudeChart<LightweightAltitudeChart>(builder, 32);
        }
        else
        {
            AddAltitudeChart<LightweightAltitudeChart>(builder, 43);
        }
    }

    /// <summary>
    /// Each option takes three sequence numbers, from sequence to sequence + 2, so callers space
    /// them four apart: 8, 12 and 16 leave the last block ending at 18, below the span at 20.
    /// </summary>
    private static void AddLoadingModeOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers come from the caller so each branch uses its own range (21, 32, 43), each
    /// 11 wide for sequence through sequence + 10; the lazy chart's own parameters take 55 to 57.
    /// Distinct ranges make a mode change replace the chart instance instead of diffing it as the
    /// same component.
    /// </summary>
    private void AddAltitudeChart<TChart>(RenderTreeBuilder builder, int sequence) where TChart : IComponent
    {
        builder.OpenComponent<TChart>(sequence);
        builder.AddComponentParameter(sequence + 1, "DeepSkyObject", DeepSkyObject);
        builder.AddComponentParameter(sequence + 2, "Observatory", Observatory);
        builder.AddComponentParameter(sequence + 3, "Height", Height);
        builder.AddComponentParameter(sequence + 4, "StartTime", StartTime);
        builder.AddComponentParameter(sequence + 5, "EndTime", EndTime);
        builder.AddComponentParameter(sequence + 6, "ShowMoonData", ShowMoonData);
        builder.AddComponentParameter(sequence + 7, "ShowMoonDistance", ShowMoonDistance);
        builder.AddComponentParameter(sequence + 8, "ChartTitle", ChartTitle);
        builder.AddComponentParameter(sequence + 9, "FilterProfilesByName", FilterProfilesByName);
        builder.AddComponentParameter(sequence + 10, "ExcludeUnmappedFiltersFromObservability", ExcludeUnmappedFiltersFromObservability);
        // LoadThreshold, LoadDelayMs and OnDataLoaded belong to lazy loading and go only to the
        // LazyAltitudeChart.
        if (typeof(TChart) == typeof(LazyAltitudeChart))
        {
            builder.AddComponentParameter(55, "LoadThreshold", LoadThreshold);
            builder.AddComponentParameter(56, "LoadDelayMs", LoadDelayMs);
            builder.AddComponentParameter(57, "OnDataLoaded", OnDataLoaded);
        }
        builder.CloseComponent();
    }
}

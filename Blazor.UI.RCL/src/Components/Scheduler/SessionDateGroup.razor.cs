/*
 * Renders one day of scheduled sessions as a single Syncfusion accordion item, with the date and a
 * session count in its header and a timeline summary plus a grid of per-session items in its body.
 * Each session is matched to its deep-sky object, scheduled target and chart data by its
 * ScheduledTargetId, using lookup dictionaries the parent supplies. The parent's edit, sky-atlas
 * and view-sessions callbacks are passed through to every session item unchanged.
 */
namespace Blazor.UI.RCL.Components.Scheduler
{
    using Blazor.UI.RCL.Services;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;

    using Shared.Model.DTO.Astro;
    using Shared.Model.DTO.DSO;
    using Shared.Model.DTO.Scheduler;

    using Syncfusion.Blazor.Navigations;

    public class SessionDateGroup : ApplicationComponentBase
    {
        #region Properties

        [Parameter]
        [EditorRequired]
        public DateTime Date { get; set; }

        [Parameter]
        [EditorRequired]
        public List<ScheduledSessionDto> Sessions { get; set; } = [];

        /// <summary>
        /// The lookup dictionaries default to empty, so a missing parameter yields null lookups
        /// rather than an exception.
        /// </summary>
        [Parameter]
        public Dictionary<Guid, DeepSkyObjectDto> DSOData { get; set; } = [];

        [Parameter]
        public Dictionary<Guid, ScheduledTargetDto> ScheduledTargetsData { get; set; } = [];

        [Parameter]
        public Dictionary<Guid, BatchChartDataResponseDto> ChartDataByTarget { get; set; } = [];

        /// <summary>
        /// Keys are matched against Date.Date, so only keys at midnight can ever be found.
        /// </summary>
        [Parameter]
        public Dictionary<DateTime, double?> WeatherQualityByDate { get; set; } = [];

        [Parameter]
        public bool ShowCharts { get; set; } = true;

        [Parameter]
        public string ChartHeight { get; set; } = "300px";

        [Parameter]
        public double ImagingEfficiency { get; set; } = 75;

        [Parameter]
        public EventCallback<ScheduledTargetDto> OnTargetEdit { get; set; }

        [Parameter]
        public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }

        [Parameter]
        public EventCallback<Guid> OnViewSessions { get; set; }

        [Inject]
        private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = null!;

        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff reliably; the
        /// loop reuses 21 to 32 for each session, which is how the renderer expects repeated
        /// content to be numbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AccordionItem>(0);
            builder.AddAttribute(1, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenElement(2, "div");
                header.AddAttribute(3, "class", "flex justify-between items-center w-full");

                header.OpenElement(4, "span");
                header.AddAttribute(5, "class", "font-semibold");
                header.AddContent(6, Date.ToLongDateString());
                header.CloseElement();

                header.OpenElement(8, "span");
                header.AddAttribute(9, "class", "text-sm text-gray-600 dark:text-gray-400");
                // With three sessions the header shows 3, a space, then the localized word for the
                // "Sessions" key.
                header.AddContent(10, Sessions.Count);
                header.AddContent(11, " ");
                header.AddContent(12, localizer["Sessions"].Value);
                header.CloseElement();

                header.CloseElement();
            }));
            builder.AddAttribute(13, "ContentTemplate", (RenderFragment)(content =>
            {
                content.OpenComponent<SessionTimelineSummary>(14);
                content.AddComponentParameter(15, "Date", Date);
                content.AddComponentParameter(16, "Sessions", Sessions);
                // The day's weather quality goes only to the summary; each session item below is
                // passed null instead.
                content.AddComponentParameter(17, "WeatherQuality", GetWeatherQuality(Date));
                content.CloseComponent();

                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "grid grid-cols-1 lg:grid-cols-2 2xl:grid-cols-3 gap-4");

                // Sorting by start time orders the cards chronologically without changing the
                // Sessions list itself, and sessions with equal start times keep their original
                // relative order.
                foreach (var session in Sessions.OrderBy(s => s.StartTimeUtc))
                {
                    // All three lookups use the same ScheduledTargetId, and any of them may come
                    // back null when the parent has no entry for that id.
                    var targetDso = GetTargetDSO(session.ScheduledTargetId);
                    var scheduledTarget = GetScheduledTarget(session.ScheduledTargetId);
                    var chartData = GetChartData(session.ScheduledTargetId);

                    content.OpenComponent<SessionItem>(21);
                    content.AddComponentParameter(22, "Session", session);
                    content.AddComponentParameter(23, "TargetDSO", targetDso);
                    content.AddComponentParameter(24, "ScheduledTarget", scheduledTarget);
                    content.AddComponentParameter(25, "ChartData", chartData);
                    content.AddComponentParameter(26, "WeatherQuality", (double?)null);
                    content.AddComponentParameter(27, "ShowChart", ShowCharts);
                    content.AddComponentParameter(28, "ChartHeight", ChartHeight);
                    content.AddComponentParameter(29, "ImagingEfficiency", ImagingEfficiency);
                    content.AddComponentParameter(30, "OnTargetEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnTargetEdit));
                    content.AddComponentParameter(31, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnViewInSkyAtlas));
                    content.AddComponentParameter(32, "OnViewSessions", EventCallback.Factory.Create<Guid>(this, OnViewSessions));
                    content.CloseComponent();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null instead of throwing when the id is absent, so the session item must cope
        /// with a missing object.
        /// </summary>
        private DeepSkyObjectDto? GetTargetDSO(Guid targetId)
        {
            return DSOData.GetValueOrDefault(targetId);
        }

        private ScheduledTargetDto? GetScheduledTarget(Guid targetId)
        {
            return ScheduledTargetsData.GetValueOrDefault(targetId);
        }

        private BatchChartDataResponseDto? GetChartData(Guid targetId)
        {
            return ChartDataByTarget.GetValueOrDefault(targetId);
        }

        /// <summary>
        /// The time of day is dropped before the lookup: a Date at 21:30 looks up the key at 00:00
        /// of the same day. DateTime equality compares ticks only, so the Kind of the key does not
        /// affect the match. A missing key and a stored null both give null.
        /// </summary>
        private double? GetWeatherQuality(DateTime date)
        {
            return WeatherQualityByDate.TryGetValue(date.Date, out var quality) ? quality : null;
        }

        #endregion
    }
}

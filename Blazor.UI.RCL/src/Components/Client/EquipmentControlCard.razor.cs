/*
 * Renders a compact equipment-status card from values the parent passes in as parameters, building
 * the render tree by hand instead of from Razor markup. A grid of coloured dots shows which
 * devices are connected. Detail sections for the camera, mount, guider and focuser follow, and
 * each one appears only when its device is connected and its own conditions hold. The guider's
 * connected and active states come from GuiderStatusHelper rather than straight from the
 * parameters. Two static helpers each emit one repeated fragment inside its own render region, and
 * a colour mapper picks the text class for the camera temperature.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Client
{
    /// <summary>
    /// Compact card showing connected equipment status (camera, mount, etc.).
    /// </summary>
    public class EquipmentControlCard : ApplicationComponentBase
    {
        /// <summary>
        /// Shared background and padding for every detail section, so the camera, mount, guider and
        /// focuser blocks look the same.
        /// </summary>
        private const string SectionClass = "bg-gray-50 dark:bg-gray-900/50 rounded-lg p-3";

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Gets or sets the client license ID.
        /// </summary>
        [Parameter]
        public Guid ClientLicenseId { get; set; }

        /// <summary>
        /// Whether camera is connected.
        /// </summary>
        [Parameter]
        public bool IsCameraConnected { get; set; }

        /// <summary>
        /// Whether filter wheel is connected.
        /// </summary>
        [Parameter]
        public bool IsFilterWheelConnected { get; set; }

        /// <summary>
        /// Whether focuser is connected.
        /// </summary>
        [Parameter]
        public bool IsFocuserConnected { get; set; }

        /// <summary>
        /// Whether telescope is connected.
        /// </summary>
        [Parameter]
        public bool IsTelescopeConnected { get; set; }

        /// <summary>
        /// Whether guider is connected.
        /// </summary>
        [Parameter]
        public bool IsGuiderConnected { get; set; }

        /// <summary>
        /// Whether rotator is connected.
        /// </summary>
        [Parameter]
        public bool IsRotatorConnected { get; set; }

        /// <summary>
        /// Current camera temperature.
        /// </summary>
        [Parameter]
        public double? CameraTemperature { get; set; }

        /// <summary>
        /// Current cooler power percentage.
        /// </summary>
        [Parameter]
        public double? CoolerPower { get; set; }

        /// <summary>
        /// Mount altitude in degrees.
        /// </summary>
        [Parameter]
        public double? MountAltitude { get; set; }

        /// <summary>
        /// Mount azimuth in degrees.
        /// </summary>
        [Parameter]
        public double? MountAzimuth { get; set; }

        /// <summary>
        /// Whether mount is tracking.
        /// </summary>
        [Parameter]
        public bool IsTracking { get; set; }

        /// <summary>
        /// Whether mount is parked.
        /// </summary>
        [Parameter]
        public bool IsParked { get; set; }

        /// <summary>
        /// Whether guiding is active.
        /// </summary>
        [Parameter]
        public bool IsGuiding { get; set; }

        /// <summary>
        /// Guiding RMS in arcseconds.
        /// </summary>
        [Parameter]
        public double? GuidingRmsArcsec { get; set; }

        /// <summary>
        /// Focuser position.
        /// </summary>
        [Parameter]
        public int? FocuserPosition { get; set; }

        /// <summary>
        /// Rotator angle.
        /// </summary>
        [Parameter]
        public double? RotatorAngle { get; set; }

        /// <summary>
        /// Whether guider has live telemetry indicating connectivity.
        /// </summary>
        private bool IsGuiderEffectivelyConnected => GuiderStatusHelper.IsEffectivelyConnected(
            isConnected: IsGuiderConnected,
            isGuiding: IsGuiding,
            totalRms: GuidingRmsArcsec);

        /// <summary>
        /// Whether guider has active guiding telemetry.
        /// </summary>
        private bool IsGuidingEffectivelyActive => GuiderStatusHelper.HasTelemetry(
            isGuiding: IsGuiding,
            totalRms: GuidingRmsArcsec);

        /// <summary>
        /// Sequence numbers are fixed per source position rather than counted at run time, because
        /// Blazor's diffing matches frames between renders by these numbers. Each conditional block
        /// therefore keeps its own range (10–26 camera, 27–44 mount, 45–56 guider, 57–63 focuser),
        /// and every OpenElement must be paired with a CloseElement in order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-y-3");

            // Connection indicators
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid grid-cols-2 sm:grid-cols-3 gap-2 text-xs");
            // Each call passes a distinct sequence (4–9); the helper opens a region at that
            // number, so the numbers it uses inside cannot collide with the ones here.
            AddConnectionIndicator(builder, 4, IsCameraConnected, "Camera");
            AddConnectionIndicator(builder, 5, IsFilterWheelConnected, "Filter Wheel");
            AddConnectionIndicator(builder, 6, IsFocuserConnected, "Focuser");
            AddConnectionIndicator(builder, 7, IsTelescopeConnected, "Mount");
            // Guider uses the helper-derived state rather than IsGuiderConnected, so live guiding
            // telemetry can light this dot even when the raw connected flag is false.
            AddConnectionIndicator(builder, 8, IsGuiderEffectivelyConnected, "Guider");
            AddConnectionIndicator(builder, 9, IsRotatorConnected, "Rotator");
            builder.CloseElement();

            // Camera details
            if (IsCameraConnected)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", SectionClass);
                AddSectionTitle(builder, 12, "Camera");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "grid grid-cols-2 gap-2 text-sm");

                // Temperature and cooler cells are each shown only when they have a value; if both
                // are null the section still renders its title with an empty grid.
                if (CameraTemperature.HasValue)
                {
                    builder.OpenElement(15, "div");
                    builder.AddMarkupContent(16, "<span class=\"text-xs text-gray-500\">Temp</span>");
                    builder.OpenElement(17, "div");
                    // The colour class is appended after a space so that "font-medium" and the
                    // temperature colour are both applied.
                    builder.AddAttribute(18, "class", "font-medium " + GetTemperatureColorClass(CameraTemperature.Value));
                    // "F1" uses the current culture, so -9.96 renders as "-10.0" and the decimal
                    // separator may be a comma in some cultures.
                    builder.AddContent(19, CameraTemperature.Value.ToString("F1"));
                    builder.AddContent(20, "°C");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (CoolerPower.HasValue)
                {
                    builder.OpenElement(21, "div");
                    builder.AddMarkupContent(22, "<span class=\"text-xs text-gray-500\">Cooler</span>");
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "font-medium text-gray-900 dark:text-white");
                    // "F0" rounds to a whole number, for example 63.7 renders as "64" before the
                    // percent sign.
                    builder.AddContent(25, CoolerPower.Value.ToString("F0"));
                    builder.AddContent(26, "%");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Mount details
            if (IsTelescopeConnected)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", SectionClass);
                AddSectionTitle(builder, 29, "Mount");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "grid grid-cols-2 gap-2 text-sm");

                // Both coordinates are needed; if either is null the Alt/Az cell is left out, but
                // the status cell below still renders.
                if (MountAltitude.HasValue && MountAzimuth.HasValue)
                {
                    builder.OpenElement(32, "div");
                    builder.AddMarkupContent(33, "<span class=\"text-xs text-gray-500\">Alt/Az</span>");
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "font-medium text-gray-900 dark:text-white");
                    builder.AddContent(36, MountAltitude.Value.ToString("F1"));
                    builder.AddContent(37, "° / ");
                    builder.AddContent(38, MountAzimuth.Value.ToString("F1"));
                    builder.AddContent(39, "°");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(40, "div");
                builder.AddMarkupContent(41, "<span class=\"text-xs text-gray-500\">Status</span>");
                builder.OpenElement(42, "div");
                // Parked is checked first, so IsParked true with IsTracking true shows yellow
                // "Parked"; tracking alone shows green "Tracking"; neither shows grey "Idle". The
                // class and the text test the same conditions so they stay in step.
                builder.AddAttribute(43, "class", "font-medium " + (IsParked ? "text-yellow-600" : IsTracking ? "text-green-600" : "text-gray-500"));
                builder.AddContent(44, IsParked ? "Parked" : IsTracking ? "Tracking" : "Idle");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Guider details
            if (IsGuiderEffectivelyConnected && IsGuidingEffectivelyActive)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", SectionClass);
                AddSectionTitle(builder, 47, "Guider");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "flex items-center gap-2");
                // Pulsing green dot placed before the "Guiding" label.
                builder.AddMarkupContent(50, "<span class=\"w-2 h-2 bg-green-500 rounded-full animate-pulse\"></span>");
                builder.AddMarkupContent(51, "<span class=\"text-sm text-green-600 dark:text-green-400\">Guiding</span>");

                if (GuidingRmsArcsec.HasValue)
                {
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "class", "ml-auto text-sm font-medium text-gray-900 dark:text-white");
                    builder.AddContent(54, "RMS: ");
                    // RMS is shown to two decimals followed by a double-quote for arcseconds, for
                    // example 0.856 renders as RMS: 0.86".
                    builder.AddContent(55, GuidingRmsArcsec.Value.ToString("F2"));
                    builder.AddContent(56, "\"");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Focuser details
            if (IsFocuserConnected && FocuserPosition.HasValue)
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", SectionClass);
                AddSectionTitle(builder, 59, "Focuser");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "text-sm font-medium text-gray-900 dark:text-white");
                builder.AddContent(62, "Position: ");
                // Passed as an int, so the position renders as a plain integer with no formatting.
                builder.AddContent(63, FocuserPosition.Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the outer wrapper opened at sequence 0.
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one dot and label pair: green when connected, grey otherwise. OpenRegion gives the
        /// body its own sequence space starting at 0, so the same numbers 0–6 can be reused for
        /// every device without confusing the diff.
        /// </summary>
        private static void AddConnectionIndicator(RenderTreeBuilder builder, int sequence, bool connected, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex items-center gap-1.5");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "w-2 h-2 rounded-full " + (connected ? "bg-green-500" : "bg-gray-400"));
            builder.CloseElement();
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "text-gray-600 dark:text-gray-400");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits a small heading for a detail section inside its own region, so its internal
        /// sequences 0–2 do not clash with the caller's numbering.
        /// </summary>
        private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-xs font-semibold text-gray-500 dark:text-gray-400 mb-2");
            builder.AddContent(2, title);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each bound is inclusive and the checks run from coldest to warmest. -15 gives blue,
        /// -14.9 and -5 give cyan, 0 and 5 give green, 10 and 15 give yellow, and anything above 15
        /// (for example 20) gives red.
        /// </summary>
        private string GetTemperatureColorClass(double temp)
        {
            if (temp <= -15)
                return "text-blue-600 dark:text-blue-400";
            if (temp <= -5)
                return "text-cyan-600 dark:text-cyan-400";
            if (temp <= 5)
                return "text-green-600 dark:text-green-400";
            if (temp <= 15)
                return "text-yellow-600 dark:text-yellow-400";
            return "text-red-600 dark:text-red-400";
        }
    }
}

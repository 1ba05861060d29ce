/*
 * Renders a community target's rig and site details as an HTML description list, one label and
 * value pair per metric. BuildRenderTree writes each pair through AddMetric, and the camera and
 * telescope rows are added only when their conditions hold. Static formatters turn nullable
 * minimum and maximum fields into text, collapsing equal bounds to one value and showing "-" when
 * nothing is known. Field-of-view values arrive in arcminutes and are converted to degrees before
 * the shared range formatter runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public class CommunityTargetRigMetrics : ApplicationComponentBase
    {
        /// <summary>
        /// CSS class shared by the wrapper div of every metric row.
        /// </summary>
        private const string MetricClass = "community-target-detail-metric";

        /// <summary>
        /// Read on every render without a null check, so the parent must always supply it.
        /// </summary>
        [Parameter, EditorRequired]
        public CommunityTargetDto Target { get; set; } = null!;

        [Inject]
        private IStringLocalizer<AppRes>? localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "dl");
            builder.AddAttribute(1, "class", "community-target-detail-metric-grid");

            AddMetric(builder, 2, "FOV", FormatFovDimensions(Target));
            AddMetric(builder, 3, "Scale", FormatRange(Target.MinPixelScaleArcsecPerPixel, Target.MaxPixelScaleArcsecPerPixel, "arcsec/px"));
            AddMetric(builder, 4, "Res", FormatResolution(Target));
            AddMetric(builder, 5, "Pixel Size", FormatRange(Target.MinPixelSizeMicrons, Target.MaxPixelSizeMicrons, "um"));
            AddMetric(builder, 6, "Focal", FormatRange(Target.MinFocalLengthMm, Target.MaxFocalLengthMm, "mm"));

            // A camera that is not a catalog entry, or has a blank name, drops the row entirely
            // rather than showing "-".
            if (Target.OwnerCameraIsCatalogEntry && !string.IsNullOrWhiteSpace(Target.OwnerCameraName))
            {
                AddMetric(builder, 7, "Camera", Target.OwnerCameraName);
            }

            if (!string.IsNullOrWhiteSpace(Target.OwnerTelescopeName))
            {
                AddMetric(builder, 8, "Telescope", Target.OwnerTelescopeName);
            }

            AddMetric(builder, 9, "Aperture", FormatRange(Target.MinApertureMm, Target.MaxApertureMm, "mm"));
            AddMetric(builder, 10, "Filters", FormatRelevantFilterSummary(Target.RelevantFilters, Target.RelevantFilterDisplayNames));
            AddMetric(builder, 11, "Site", FormatApproxCoordinatePair(Target.ApproxLatitude, Target.ApproxLongitude));
            AddMetric(builder, 12, "Sky", FormatObservatoryBortle(Target));

            builder.CloseElement();
        }

        private static void AddMetric(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            // The region gives each row its own sequence space, so the fixed inner numbers 0 to 5
            // can repeat per call. Each call site keeps a constant outer number, so skipping rows
            // 7 or 8 leaves the other rows' numbers unchanged for diffing.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", MetricClass);
            builder.OpenElement(2, "dt");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "dd");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static string FormatFovDimensions(CommunityTargetDto target)
        {
            var widthMin = target.MinFovWidthArcmin;
            var widthMax = target.MaxFovWidthArcmin;
            var heightMin = target.MinFovHeightArcmin;
            var heightMax = target.MaxFovHeightArcmin;

            if (widthMin == null && widthMax == null && heightMin == null && heightMax == null)
            {
                return "-";
            }

            var width = FormatDegreeRange(widthMin, widthMax);
            var height = FormatDegreeRange(heightMin, heightMax);

            // Only a fully blank result collapses to "-". If width is known and height is missing,
            // the result reads "1.5 deg x -".
            return width == "-" && height == "-"
                ? "-"
                : $"{width} x {height}";
        }

        private static string FormatResolution(CommunityTargetDto target)
        {
            if (target.MinCameraPixelWidth is null ||
                target.MaxCameraPixelWidth is null ||
                target.MinCameraPixelHeight is null ||
                target.MaxCameraPixelHeight is null)
            {
                return "-";
            }

            // Equal bounds on both axes give a single size such as "6000x4000 px". Any difference
            // gives "min-max" for the whole pair.
            if (target.MinCameraPixelWidth == target.MaxCameraPixelWidth &&
                target.MinCameraPixelHeight == target.MaxCameraPixelHeight)
            {
                return $"{target.MaxCameraPixelWidth.Value:0}x{target.MaxCameraPixelHeight.Value:0} px";
            }

            return $"{target.MinCameraPixelWidth.Value:0}x{target.MinCameraPixelHeight.Value:0}-{target.MaxCameraPixelWidth.Value:0}x{target.MaxCameraPixelHeight.Value:0} px";
        }

        private static string FormatRelevantFilterSummary(List<ECameraFilter>? filters, List<string>? displayNames)
        {
            // Display names win over enum names whenever the list is non-empty. Blank names are
            // filtered out, so a list holding only blanks yields an empty string, not "-".
            if (displayNames?.Count > 0)
            {
                return string.Join(", ", displayNames.Where(name => !string.IsNullOrWhiteSpace(name)));
            }

            if (filters?.Count > 0)
            {
                return string.Join(", ", filters.Select(filter => filter.ToString()));
            }

            return "-";
        }

        private static string FormatApproxCoordinatePair(double? latitude, double? longitude)
        {
            if (latitude == null || longitude == null)
            {
                return "-";
            }

            // Coordinates are shown to three decimals, for example "51.478, -0.001".
            return $"{latitude.Value:0.000}, {longitude.Value:0.000}";
        }

        private static string FormatObservatoryBortle(CommunityTargetDto target)
        {
            // A stored Bortle class is shown as is. Otherwise the class is estimated from sky
            // brightness, and the "~" marks it as an estimate.
            if (target.OwnerObservatoryBortleClass is int bortle)
            {
                return $"B{bortle}";
            }

            if (target.OwnerObservatorySkyQualityMpsas is double skyQuality)
            {
                return $"~B{ObservatorySkyQualityHelper.DeriveBortleClassFromSkyQuality(skyQuality)}";
            }

            return "-";
        }

        private static string FormatRange(double? min, double? max, string unit)
        {
            if (min == null && max == null)
            {
                return "-";
            }

            if (min != null && max != null)
            {
                // Bounds within 0.001 of each other count as one value, so 2.0 and 2.0004 give "2
                // mm". The "0.##" format drops trailing zeros, so 1.234 and 5 give "1.23-5 mm".
                return Math.Abs(min.Value - max.Value) < 0.001
                    ? $"{min.Value:0.##} {unit}"
                    : $"{min.Value:0.##}-{max.Value:0.##} {unit}";
            }

            // When only one bound is known, it is shown alone with its unit.
            var value = min ?? max;
            return value == null ? "-" : $"{value.Value:0.##} {unit}";
        }

        private static string FormatDegreeRange(double? minArcmin, double? maxArcmin)
            => FormatRange(minArcmin / 60.0, maxArcmin / 60.0, "deg");
    }
}

/*
 * Shows one contribution's display rig as a compact panel of eight metrics: FOV, scale,
 * resolution, pixel size, focal length, aperture, rotation and mosaic layout. BuildRenderTree
 * reads Contribution.DisplayRig and renders nothing when it is null. Otherwise each metric cell
 * gets its text from a static formatter that shows "-" for a missing value. The component also
 * reads the CompareTo rig. A second set of static helpers grades one rig against another, field by
 * field, as Neutral, Same, Similar or Different, using relative, aspect-ratio or angular
 * differences against fixed thresholds.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using System;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public class CommunityTargetContributorRigMetrics : ApplicationComponentBase
{
    /// <summary>
    /// Result of comparing one rig field with the comparison rig. Neutral means either side lacks
    /// data or the base value cannot be divided by. Otherwise the grade runs Same, Similar,
    /// Different as the difference grows past two thresholds.
    /// </summary>
    private enum MetricMatchState
    {
        Neutral,
        Same,
        Similar,
        Different
    }

    /// <summary>
    /// Marked required, but BuildRenderTree still reads it through ?., so a null value renders no
    /// markup instead of throwing.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public CommunityTargetCollaborationContributionDto Contribution { get; set; } = null!;

    /// <summary>
    /// Optional comparison contribution. Its DisplayRig is read into comparisonRig. The comparison
    /// helpers return Neutral when the right-hand rig is null.
    /// </summary>
    [Parameter]
    public CommunityTargetCollaborationContributionDto? CompareTo { get; set; }

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// The integer sequence numbers are fixed positions that Blazor uses to diff renders. Each must
    /// stay constant and unique within this method, including those inside the conditional branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        CommunityTargetCollaborationContributorRigDto? rig = Contribution?.DisplayRig;
        CommunityTargetCollaborationContributorRigDto? comparisonRig = CompareTo?.DisplayRig;

        // Returning here emits no markup at all. It also means every later Contribution
        // dereference runs only when Contribution is non-null.
        if (rig == null)
        {
            return;
        }

        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "community-target-detail-panel rounded-xl border border-slate-200 bg-slate-50 p-4 dark:border-slate-800 dark:bg-slate-900/70");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "flex items-start justify-between gap-3");

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "min-w-0");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "truncate text-sm font-semibold text-slate-950 dark:text-white");
        __builder.AddContent(8, GetContributorLabel(Contribution));
        __builder.CloseElement();
        __builder.CloseElement();

        // The badge is added after the label div, inside the flex header row, so it sits to the
        // right of the name.
        if (Contribution.IsProjectAdmin)
        {
            __builder.AddMarkupContent(9, "<span class=\"rounded-full bg-cyan-100 px-2 py-0.5 text-[11px] font-semibold text-cyan-700 dark:bg-cyan-950/40 dark:text-cyan-300\">Admin</span>");
        }

        __builder.CloseElement();

        __builder.AddMarkupContent(10, "\r\n\r\n        ");
        // Each metric is a div holding a dt/dd pair. All cells take their container class from
        // GetMetricContainerClass.
        __builder.OpenElement(11, "dl");
        __builder.AddAttribute(12, "class", "community-target-detail-metric-grid community-target-detail-metric-grid--compact mt-3");

        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(15, "<dt>FOV</dt>\r\n                ");
        __builder.OpenElement(16, "dd");
        __builder.AddContent(17, FormatRigFov(rig));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(18, "\r\n            ");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(21, "<dt>Scale</dt>\r\n                ");
        __builder.OpenElement(22, "dd");
        __builder.AddContent(23, FormatMetric(rig.PixelScaleArcsecPerPixel, "arcsec/px"));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(24, "\r\n            ");
        __builder.OpenElement(25, "div");
        __builder.AddAttribute(26, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(27, "<dt>Res</dt>\r\n                ");
        __builder.OpenElement(28, "dd");
        __builder.AddContent(29, FormatResolution(rig));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(30, "\r\n            ");
        __builder.OpenElement(31, "div");
        __builder.AddAttribute(32, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(33, "<dt>Pixel Size</dt>\r\n                ");
        __builder.OpenElement(34, "dd");
        __builder.AddContent(35, FormatMetric(rig.PixelSizeMicrons, "um"));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(36, "\r\n            ");
        __builder.OpenElement(37, "div");
        __builder.AddAttribute(38, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(39, "<dt>Focal</dt>\r\n                ");
        __builder.OpenElement(40, "dd");
        __builder.AddContent(41, FormatMetric(rig.FocalLengthMm, "mm"));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(42, "\r\n            ");
        __builder.OpenElement(43, "div");
        __builder.AddAttribute(44, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(45, "<dt>Aperture</dt>\r\n                ");
        __builder.OpenElement(46, "dd");
        __builder.AddContent(47, FormatMetric(rig.ApertureMm, "mm"));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(48, "\r\n            ");
        __builder.OpenElement(49, "div");
        __builder.AddAttribute(50, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(51, "<dt>Rotation</dt>\r\n                ");
        __builder.OpenElement(52, "dd");
        __builder.AddContent(53, FormatDegrees(rig.RotationDegrees));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(54, "\r\n            ");
        __builder.OpenElement(55, "div");
        __builder.AddAttribute(56, "class", GetMetricContainerClass());
        __builder.AddMarkupContent(57, "<dt>Mosaic</dt>\r\n                ");
        __builder.OpenElement(58, "dd");
        __builder.AddContent(59, FormatMosaic(rig));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.CloseElement();
    }

    #region Methods

    /// <summary>
    /// Tries the display name, then the user name, then the literal "Contributor". Names that are
    /// empty or whitespace-only count as missing.
    /// </summary>
    private static string GetContributorLabel(CommunityTargetCollaborationContributionDto contributor)
    {
        if (!string.IsNullOrWhiteSpace(contributor.DisplayName))
        {
            return contributor.DisplayName;
        }

        if (!string.IsNullOrWhiteSpace(contributor.UserName))
        {
            return contributor.UserName;
        }

        return "Contributor";
    }

    /// <summary>
    /// The FOV is stored in arcminutes and shown in degrees: it is divided by 60 and shown with up
    /// to two decimals. For example, 90 x 60 arcmin gives "1.5 deg x 1 deg". Both dimensions are
    /// needed, otherwise "-".
    /// </summary>
    private static string FormatRigFov(CommunityTargetCollaborationContributorRigDto rig)
    {
        if (rig.FovWidthArcmin == null || rig.FovHeightArcmin == null)
        {
            return "-";
        }

        return $"{(rig.FovWidthArcmin.Value / 60d):0.##} deg x {(rig.FovHeightArcmin.Value / 60d):0.##} deg";
    }

    /// <summary>
    /// Format "0" shows whole numbers, e.g. 6000 and 4000 give "6000x4000 px". Either dimension
    /// missing gives "-".
    /// </summary>
    private static string FormatResolution(CommunityTargetCollaborationContributorRigDto rig)
    {
        if (rig.CameraPixelWidth == null || rig.CameraPixelHeight == null)
        {
            return "-";
        }

        return $"{rig.CameraPixelWidth.Value:0}x{rig.CameraPixelHeight.Value:0} px";
    }

    /// <summary>
    /// "0.##" keeps up to two decimals and drops trailing zeros. For example, 1.234 gives "1.23
    /// arcsec/px" and 2.0 gives "2 mm".
    /// </summary>
    private static string FormatMetric(double? value, string unit)
    {
        return value == null ? "-" : $"{value.Value:0.##} {unit}";
    }

    /// <summary>
    /// One decimal at most, e.g. 12.34 gives "12.3 deg".
    /// </summary>
    private static string FormatDegrees(double? value)
    {
        return value == null ? "-" : $"{value.Value:0.#} deg";
    }

    /// <summary>
    /// Panel counts below 1 are shown as 1. For example, 0 x 3 panels with 10 percent overlap gives
    /// "1 x 3 @ 10%". Non-mosaic rigs ignore the panel fields.
    /// </summary>
    private static string FormatMosaic(CommunityTargetCollaborationContributorRigDto rig)
    {
        if (!rig.IsMosaic)
        {
            return "Single frame";
        }

        return $"{Math.Max(1, rig.MosaicPanelsX)} x {Math.Max(1, rig.MosaicPanelsY)} @ {rig.MosaicOverlapPercent:0.#}%";
    }

    /// <summary>
    /// Returns the same class string for any state. Each metric cell calls it without an argument,
    /// so it gets the Neutral default.
    /// </summary>
    private static string GetMetricContainerClass(MetricMatchState state = MetricMatchState.Neutral)
    {
        return "community-target-detail-metric relative";
    }

    /// <summary>
    /// Both differences are measured relative to the right rig, and the worse of width and height
    /// decides. For example, left 100x60 against right 90x60 gives 10/90 ≈ 0.111, which is Similar
    /// (0.05 ≤ d &lt; 0.15). A non-positive right dimension returns Neutral before the divisions.
    /// </summary>
    private static MetricMatchState GetFovMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        if (right?.FovWidthArcmin is not double rightWidth
            || right.FovHeightArcmin is not double rightHeight
            || left.FovWidthArcmin is not double leftWidth
            || left.FovHeightArcmin is not double leftHeight
            || rightWidth <= 0
            || rightHeight <= 0)
        {
            return MetricMatchState.Neutral;
        }

        var widthDelta = Math.Abs(leftWidth - rightWidth) / rightWidth;
        var heightDelta = Math.Abs(leftHeight - rightHeight) / rightHeight;
        var delta = Math.Max(widthDelta, heightDelta);
        return GetRatioMatchState(delta, sameThreshold: 0.05, similarThreshold: 0.15);
    }

    private static MetricMatchState GetScaleMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        // Scale and pixel size use the default 4 percent and 12 percent thresholds of
        // GetPercentMatchState.
        return GetPercentMatchState(GetPercentDelta(left.PixelScaleArcsecPerPixel, right?.PixelScaleArcsecPerPixel));
    }

    private static MetricMatchState GetPixelSizeMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        return GetPercentMatchState(GetPercentDelta(left.PixelSizeMicrons, right?.PixelSizeMicrons));
    }

    private static MetricMatchState GetFocalLengthMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        // Focal length and aperture use the wider 5 percent and 15 percent bands.
        return GetPercentMatchState(GetPercentDelta(left.FocalLengthMm, right?.FocalLengthMm), sameThreshold: 5, similarThreshold: 15);
    }

    private static MetricMatchState GetApertureMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        return GetPercentMatchState(GetPercentDelta(left.ApertureMm, right?.ApertureMm), sameThreshold: 5, similarThreshold: 15);
    }

    /// <summary>
    /// Identical dimensions are Same. Otherwise only aspect ratios are compared, so 3000x2000
    /// against 6000x4000 (both 1.5) is also Same. For example, 4000x3000 (1.333) against 6000x4000
    /// (1.5) gives 0.167/1.5 ≈ 0.111, which is Different (≥ 0.08).
    /// </summary>
    private static MetricMatchState GetResolutionMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        if (left.CameraPixelWidth == null
            || left.CameraPixelHeight == null
            || right?.CameraPixelWidth == null
            || right.CameraPixelHeight == null)
        {
            return MetricMatchState.Neutral;
        }

        if (left.CameraPixelWidth == right.CameraPixelWidth && left.CameraPixelHeight == right.CameraPixelHeight)
        {
            return MetricMatchState.Same;
        }

        // A zero height yields aspect 0, which the next check turns into Neutral instead of
        // dividing by zero.
        var leftAspect = left.CameraPixelHeight.Value == 0 ? 0 : (double)left.CameraPixelWidth.Value / left.CameraPixelHeight.Value;
        var rightAspect = right.CameraPixelHeight.Value == 0 ? 0 : (double)right.CameraPixelWidth.Value / right.CameraPixelHeight.Value;
        if (leftAspect <= 0 || rightAspect <= 0)
        {
            return MetricMatchState.Neutral;
        }

        return GetRatioMatchState(Math.Abs(leftAspect - rightAspect) / rightAspect, sameThreshold: 0.02, similarThreshold: 0.08);
    }

    private static MetricMatchState GetRotationMatchState(
        CommunityTargetCollaborationContributorRigDto left,
        CommunityTargetCollaborationContributorRigDto? right)
    {
        if (left.RotationDegrees == null || right?.RotationDegrees == null)
        {
            return MetricMatchState.Neutral;
        }

        // Folds the difference to the shortest angular distance. For example, 350 and 5 differ by
        // 345, folded to 15, which is Different. 358 and 2 fold to 4, which is not under 4, so
        // they are Similar.
        var delta = Math.Abs(left.RotationDegrees.Value - right.RotationDegrees.Value) % 360d;
        if (delta > 180d)
        {
            delta = 360d - delta;
        }

        if (delta < 4)
        {
            return MetricMatchState.Same;
        }

        return delta < 10 ? MetricMatchState.Similar : MetricMatchState.Different;
    }

    /// <summary>
    /// The percent is relative to the right value, e.g. left 5.5 and right 5 give 10 percent. A
    /// null side or a non-positive right value gives null, which GetPercentMatchState maps to
    /// Neutral.
    /// </summary>
    private static double? GetPercentDelta(double? left, double? right)
    {
        if (left == null || right == null || right.Value <= 0)
        {
            return null;
        }

        return Math.Abs(left.Value - right.Value) / right.Value * 100d;
    }

    private static MetricMatchState GetPercentMatchState(
        double? deltaPercent,
        double sameThreshold = 4,
        double similarThreshold = 12)
    {
        if (deltaPercent == null)
        {
            return MetricMatchState.Neutral;
        }

        // The comparisons are strict, so a delta exactly at a threshold falls into the next band.
        // For example, exactly 4 percent with the defaults is Similar.
        if (deltaPercent.Value < sameThreshold)
        {
            return MetricMatchState.Same;
        }

        return deltaPercent.Value < similarThreshold ? MetricMatchState.Similar : MetricMatchState.Different;
    }

    /// <summary>
    /// Same banding as the percent version, but it takes a fraction, so its thresholds are written
    /// as 0.05 rather than 5.
    /// </summary>
    private static MetricMatchState GetRatioMatchState(
        double deltaRatio,
        double sameThreshold,
        double similarThreshold)
    {
        if (deltaRatio < sameThreshold)
        {
            return MetricMatchState.Same;
        }

        return deltaRatio < similarThreshold ? MetricMatchState.Similar : MetricMatchState.Different;
    }

    #endregion
}

/*
 * Renders one clickable row for a captured image: a thumbnail or placeholder box on the left, and
 * on the right a column of metadata lines. The lines show capture time and exposure settings, then
 * quality metrics, and, unless Compact is set, image statistics and sky position. The render tree
 * is built by hand. Click and hover events are forwarded to the parent's callbacks with no
 * payload. Colour classes come from the local helper methods, most of which delegate to
 * ImageDisplayHelpers. Eccentricity is read by reflection on the runtime type of Image instead of
 * through an interface member.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Helpers;
using Shared.Model.DTO.Common;
using Shared.Services.Helper;
using System.Reflection;
using System;

namespace Blazor.UI.RCL.Components.SharedComponents;

/// <summary>
/// Holds no state of its own beyond its parameters, so each render reads Image again; a parent
/// passing new parameters is enough to redraw the row.
/// </summary>
public class CapturedImageListItem : ApplicationComponentBase
{
    #region Private Members

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    #endregion

    #region Public Parameters

    /// <summary>
    /// Gets or sets the captured image to display.
    /// </summary>
    [Parameter, EditorRequired]
    public IImageDisplayData Image { get; set; } = default!;

    /// <summary>
    /// Gets or sets whether this image is currently highlighted (e.g., hover sync).
    /// </summary>
    [Parameter]
    public bool IsHighlighted { get; set; }
    
    /// <summary>
    /// Gets or sets whether this is shown in a compact/narrow layout.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// Event triggered when the item is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Event triggered on mouse enter.
    /// </summary>
    [Parameter]
    public EventCallback OnMouseEnter { get; set; }

    /// <summary>
    /// Event triggered on mouse leave.
    /// </summary>
    [Parameter]
    public EventCallback OnMouseLeave { get; set; }

    /// <summary>
    /// Gets or sets the observatory timezone used to format the capture time.
    /// </summary>
    [Parameter]
    public string? ObservatoryTimezone { get; set; }

    /// <summary>
    /// Gets or sets the thumbnail/image size class.
    /// </summary>
    [Parameter]
    public string ThumbnailClass { get; set; } = "w-20 h-14";

    #endregion

    #region Rendering

    /// <summary>
    /// The sequence numbers are literal constants, and Blazor's diffing uses them to match the same
    /// call site between renders. When adding elements, give each call site its own number,
    /// increasing in source order. Branches that are skipped keep their numbers. Image must be set,
    /// because the first thumbnail check and every later line dereference it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The two class sets exclude each other: a highlighted row gets the blue ring and
        // background and loses the hover background, while a normal row only changes colour on
        // hover.
        builder.AddAttribute(1, "class", "flex items-center gap-3 p-2 rounded cursor-pointer group/img transition-colors duration-150 "
            + (IsHighlighted ? "bg-blue-100 dark:bg-blue-900/50 ring-2 ring-blue-500" : "hover:bg-gray-200 dark:hover:bg-gray-700"));
        // Each lambda ignores the MouseEventArgs and invokes the parent's callback with no
        // argument. Passing this as the receiver makes this component re-render after the handler
        // runs.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
        builder.AddAttribute(3, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMouseEnter.InvokeAsync()));
        builder.AddAttribute(4, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMouseLeave.InvokeAsync()));

        // Thumbnail
        if (ImageDisplayHelpers.HasDisplayableThumbnail(Image.ThumbnailBase64, Image.MicroThumbnailBase64))
        {
            builder.OpenElement(5, "img");
            // The data URI always declares JPEG, so whichever base64 string the helper prefers is
            // expected to hold JPEG bytes.
            builder.AddAttribute(6, "src", "data:image/jpeg;base64," + ImageDisplayHelpers.GetPreferredThumbnail(Image.ThumbnailBase64, Image.MicroThumbnailBase64, true));
            builder.AddAttribute(7, "alt", Image.FileName);
            builder.AddAttribute(8, "class", ThumbnailClass + " object-cover rounded border border-gray-300 dark:border-gray-600 group-hover/img:border-blue-500 flex-shrink-0");
            builder.CloseElement();
        }
        else
        {
            // The placeholder uses the same ThumbnailClass size as the image, so rows with and
            // without thumbnails line up.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", ThumbnailClass + " bg-gray-200 dark:bg-gray-700 rounded flex items-center justify-center flex-shrink-0");
            builder.AddMarkupContent(11, "<i class=\"e-icons e-image text-xs text-gray-400\"></i>");
            builder.CloseElement();
        }

        // min-w-0 lets this flex child shrink below its content width, so long metadata wraps
        // instead of pushing the row wider than its container.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "flex-1 min-w-0");

        // Capture time, grade, filter and exposure settings
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex items-center gap-1.5 text-[11px] flex-wrap");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "text-gray-500");
        builder.AddContent(18, TimezoneHelper.FormatForDisplay(Image.CapturedAt, ObservatoryTimezone, true, false));
        builder.CloseElement();

        // The badge appears only when a score exists. A missing band prints "-" and gets the gray
        // class, so band null with score 7 shows "- 7".
        if (Image.GradeScore.HasValue)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "px-1.5 py-0.5 text-[10px] font-semibold rounded " + GetGradeBadgeClass(Image.GradeBand));
            builder.AddContent(21, $"{Image.GradeBand ?? "-"} {Image.GradeScore.Value}");
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Image.Filter))
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "px-1.5 py-0.5 text-[10px] font-bold rounded " + GetFilterBadgeClass(Image.Filter));
            builder.AddContent(24, Image.Filter);
            builder.CloseElement();
        }

        // A zero or negative exposure is hidden, and a value of 30 renders as "30s".
        if (Image.ExposureTimeSeconds > 0)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "text-gray-400");
            builder.AddContent(27, Image.ExposureTimeSeconds);
            builder.AddContent(28, "s");
            builder.CloseElement();
        }

        if (Image.Gain > 0)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "text-gray-400");
            builder.AddContent(31, "G");
            builder.AddContent(32, Image.Gain);
            builder.CloseElement();
        }

        // A binning of 1 is left out. A value of 2 renders as "2x2", because the same number is
        // written on both sides of the "x".
        if (Image.Binning > 1)
        {
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "text-gray-400");
            builder.AddContent(35, Image.Binning);
            builder.AddContent(36, "x");
            builder.AddContent(37, Image.Binning);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(38, "\r\n        \r\n        \n        ");

        // Quality metrics
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "flex items-center gap-2 text-[11px] mt-0.5");

        // Values are formatted with the current culture, so the decimal separator can be a comma.
        // For example, 2.3 renders as "HFR 2.30".
        if (Image.HFR.HasValue)
        {
            builder.OpenElement(41, "span");
            // The wrapper turns a null class from the helper into an empty string, so the
            // attribute is never null; the worst case is just " font-medium".
            builder.AddAttribute(42, "class", GetHfrClass(Image.HFR.Value) + " font-medium");
            builder.AddContent(43, "HFR ");
            builder.AddContent(44, Image.HFR.Value.ToString("F2"));
            builder.CloseElement();
        }

        // Eccentricity has no typed member here and comes from the reflection lookup below. The
        // later GetValueOrDefault call only runs once HasValue has been checked, so it never hides
        // a missing value.
        var eccentricity = GetOptionalEccentricity(Image);
        if (eccentricity.HasValue)
        {
            var eccentricityValue = eccentricity.GetValueOrDefault();
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", GetEccentricityClass(eccentricityValue) + " font-medium");
            builder.AddContent(47, "Ecc ");
            builder.AddContent(48, eccentricityValue.ToString("F2"));
            builder.CloseElement();
        }

        if (Image.StarCount.HasValue)
        {
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "text-blue-600 dark:text-blue-400");
            // The star glyph is markup content placed directly before the count, so 120 stars
            // renders as "★120".
            builder.AddMarkupContent(51, "★");
            builder.AddContent(52, Image.StarCount);
            builder.CloseElement();
        }

        if (Image.GuidingRmsTotal.HasValue)
        {
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", GetRmsClass(Image.GuidingRmsTotal.Value));
            builder.AddContent(55, "RMS ");
            builder.AddContent(56, Image.GuidingRmsTotal.Value.ToString("F2"));
            // The trailing double-quote is a separate text node, giving output like RMS 0.80" for
            // a value of 0.8.
            builder.AddContent(57, "\"");
            builder.CloseElement();
        }

        if (Image.CameraTemperature.HasValue)
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", GetCameraTempClass(Image.CameraTemperature.Value));
            // F0 rounds to whole degrees for display, so -9.6 shows as "-10". The colour class,
            // however, is chosen from the unrounded value, -9.6.
            builder.AddContent(60, Image.CameraTemperature.Value.ToString("F0"));
            builder.AddMarkupContent(61, "°C");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Compact mode drops both the statistics line and the sky-position line; the time/settings
        // and metrics lines always render.
        if (!Compact)
        {
            // Image statistics
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "flex items-center gap-2 text-[11px] mt-0.5");

            if (Image.MedianADU.HasValue)
            {
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "text-purple-600 dark:text-purple-400");
                builder.AddContent(66, "Med ");
                builder.AddContent(67, Image.MedianADU.Value.ToString("F0"));
                builder.CloseElement();
            }

            if (Image.MeanADU.HasValue)
            {
                builder.OpenElement(68, "span");
                builder.AddAttribute(69, "class", "text-gray-500");
                builder.AddContent(70, "Mean ");
                builder.AddContent(71, Image.MeanADU.Value.ToString("F0"));
                builder.CloseElement();
            }

            if (Image.SNR.HasValue)
            {
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", GetSnrClass(Image.SNR.Value));
                builder.AddContent(74, "SNR ");
                builder.AddContent(75, Image.SNR.Value.ToString("F1"));
                builder.CloseElement();
            }

            if (Image.FocuserPosition.HasValue)
            {
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "class", "text-gray-500");
                builder.AddContent(78, "Focus ");
                builder.AddContent(79, Image.FocuserPosition);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Sky position
            if (Image.RightAscension.HasValue && Image.Declination.HasValue)
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "flex items-center gap-2 text-[10px] mt-0.5 text-gray-500 dark:text-gray-400");

                builder.OpenElement(82, "span");
                builder.AddAttribute(83, "class", "font-mono");
                builder.AddContent(84, "RA ");
                // RA is shown with four decimals and an "h" suffix, and Dec with two decimals and
                // a degree sign, as in "RA 5.5881h Dec -5.39°".
                builder.AddContent(85, Image.RightAscension.Value.ToString("F4"));
                builder.AddContent(86, "h Dec ");
                builder.AddContent(87, Image.Declination.Value.ToString("F2"));
                builder.AddMarkupContent(88, "°");
                builder.CloseElement();

                if (Image.Altitude.HasValue)
                {
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "text-amber-600 dark:text-amber-400");
                    builder.AddContent(91, "Alt ");
                    builder.AddContent(92, Image.Altitude.Value.ToString("F1"));
                    builder.AddMarkupContent(93, "°");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        // These two closes end the text column opened with sequence 12 and then the outer row
        // opened with sequence 0. Their order must mirror the opens.
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Gets the CSS class for filter badge based on filter type.
    /// </summary>
    private string GetFilterBadgeClass(string filter) => ImageDisplayHelpers.GetFilterBadgeClass(filter);

    /// <summary>
    /// Gets the CSS class for grade badge based on star grader band.
    /// </summary>
    private string GetGradeBadgeClass(string? gradeBand)
    {
        // The band is trimmed and upper-cased before matching, so " b " maps to the emerald class.
        // Null, empty or any band outside A to E falls to gray.
        return (gradeBand ?? string.Empty).Trim().ToUpperInvariant() switch
        {
            "A" => "bg-green-100 text-green-800 dark:bg-green-900/40 dark:text-green-300",
            "B" => "bg-emerald-100 text-emerald-800 dark:bg-emerald-900/40 dark:text-emerald-300",
            "C" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/40 dark:text-yellow-300",
            "D" => "bg-orange-100 text-orange-800 dark:bg-orange-900/40 dark:text-orange-300",
            "E" => "bg-red-100 text-red-800 dark:bg-red-900/40 dark:text-red-300",
            _ => "bg-gray-100 text-gray-700 dark:bg-gray-800 dark:text-gray-300"
        };
    }

    /// <summary>
    /// Gets the CSS class for HFR value based on quality thresholds.
    /// </summary>
    private string GetHfrClass(double hfr) => ImageDisplayHelpers.GetHfrClass(hfr) ?? "";

    /// <summary>
    /// Gets the CSS class for star eccentricity.
    /// </summary>
    private string GetEccentricityClass(double eccentricity) => ImageDisplayHelpers.GetEccentricityClass(eccentricity) ?? "";

    /// <summary>
    /// Gets the CSS class for RMS value based on guiding quality.
    /// </summary>
    private string GetRmsClass(double rms) => ImageDisplayHelpers.GetRmsClass(rms) ?? "";

    /// <summary>
    /// Gets the CSS class for SNR value based on quality thresholds.
    /// </summary>
    private string GetSnrClass(double snr) => ImageDisplayHelpers.GetSnrClass(snr) ?? "";

    /// <summary>
    /// Resolves optional eccentricity from an Eccentricity property,
    /// falling back to an AverageEccentricity property.
    /// </summary>
    private static double? GetOptionalEccentricity(IImageDisplayData image)
    {
        // A null argument yields null, so the eccentricity span is simply skipped.
        if (image == null)
            return null;

        // GetType returns the concrete runtime type, so public properties of the implementing
        // class are found even when callers only hold the interface.
        var type = image.GetType();
        // Eccentricity has priority. AverageEccentricity is consulted only when no Eccentricity
        // property exists at all. An Eccentricity property that holds null returns null without
        // trying the fallback.
        var propertyInfo = type.GetProperty("Eccentricity")
            ?? type.GetProperty("AverageEccentricity");

        if (propertyInfo == null)
            return null;

        // A property declared as a nullable number boxes to either null or its underlying value,
        // so the null check and the type patterns below cover that case too.
        var rawValue = propertyInfo.GetValue(image);
        if (rawValue == null)
            return null;

        // The common numeric types are widened directly. For example, a boxed float 0.45f becomes
        // its double equivalent, and decimal is cast explicitly. Any other type goes through
        // Convert.
        return rawValue switch
        {
            double value => value,
            float value => value,
            decimal value => (double)value,
            int value => value,
            long value => value,
            _ => TryConvertToDouble(rawValue)
        };
    }

    /// <summary>
    /// Used as the last resort for values that match none of the listed numeric types.
    /// </summary>
    private static double? TryConvertToDouble(object rawValue)
    {
        try
        {
            return Convert.ToDouble(rawValue);
        }
        catch
        {
            // Every exception is swallowed and reported as null, so a value that cannot be read
            // hides the eccentricity span instead of breaking the render.
            return null;
        }
    }

    /// <summary>
    /// Gets the CSS class for camera temperature based on cooling state.
    /// </summary>
    private string GetCameraTempClass(double temp)
    {
        // The checks run from warmest to coldest, and each bound is strict. For example, 12 gives
        // red, 7 gives orange, exactly 5 gives yellow, and 0 or any negative value gives cyan.
        if (temp > 10)
            return "text-red-600 dark:text-red-400 font-medium";
        if (temp > 5)
            return "text-orange-600 dark:text-orange-400 font-medium";
        if (temp > 0)
            return "text-yellow-600 dark:text-yellow-400";
        return "text-cyan-600 dark:text-cyan-400";
    }
    #endregion
}

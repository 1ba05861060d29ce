using System;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using System.Globalization;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// This component is responsible for rendering the ProgressCircle component.This component displays a circular progress indicator that visualizes a completion percentage.
    /// </summary>
    public partial class ProgressCircle : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Gets or sets the percentage.
        /// </summary>
        [Parameter] public double Percentage { get; set; }

        /// <summary>
        /// Gets or sets the outer diameter in pixels.
        /// </summary>
        [Parameter] public int SizePx { get; set; } = 64;

        /// <summary>
        /// Gets or sets the stroke width.
        /// </summary>
        [Parameter] public int StrokeWidth { get; set; } = 6;

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        [Parameter] public string Label { get; set; }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        [Parameter] public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the additional class.
        /// </summary>
        [Parameter] public string AdditionalClass { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the label class.
        /// </summary>
        [Parameter] public string LabelClass { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the caption class.
        /// </summary>
        [Parameter] public string CaptionClass { get; set; } = string.Empty;

        /// <summary>
        /// Clamping keeps the offset between 0 and the circumference.
        /// </summary>
        private double ClampedPercentage => Math.Clamp(Percentage, 0, 100);
        private double Center => SizePx / 2d;
        /// <summary>
        /// The stroke is centred on the radius, so half of StrokeWidth is subtracted to keep it
        /// inside the viewBox, and 1 more pixel is kept as margin. A size of 64 with a stroke of 6
        /// gives 28. The result never goes below 0.
        /// </summary>
        private double Radius => Math.Max(0, (SizePx - StrokeWidth) / 2d - 1);
        private double Circumference => 2 * Math.PI * Radius;
        /// <summary>
        /// The dash array equals the circumference, so the offset hides the unfilled part. At 25%
        /// with a radius of 28, the offset is 131.95 of 175.93.
        /// </summary>
        private double DashOffset => Circumference * (1 - ClampedPercentage / 100d);
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in the SVG attribute values.
        /// </summary>
        private string CircumferenceString => Circumference.ToString("F2", CultureInfo.InvariantCulture);
        private string DashOffsetString => DashOffset.ToString("F2", CultureInfo.InvariantCulture);
    }
}

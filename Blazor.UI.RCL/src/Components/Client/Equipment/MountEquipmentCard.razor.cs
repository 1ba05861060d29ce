/*
 * Renders a mount control card by building its render tree directly, with a header, a status grid,
 * motion and tracking buttons, and slew target inputs. The card keeps no state of its own. Every
 * displayed value arrives as a parameter, and every button, select and coordinate input forwards
 * to an EventCallback parameter, so the parent carries out the action and passes the new state
 * back. The single BuildRenderTree pass picks its branches from IsConnected, IsParked, IsTracking
 * and the nullable motion flags. It uses three private formatters for right ascension, declination
 * and tracking rate.
 */
using System;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Blazor component written as a plain class rather than Razor markup, so all markup comes from
/// BuildRenderTree below.
/// </summary>
public class MountEquipmentCard : Blazor.UI.RCL.Services.ApplicationComponentBase
{
    private const string SlewInputStyles = "<style>\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact {\n        gap: 0.45rem 0.55rem;\n        align-items: flex-start;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact > .min-w-\\[15rem\\].flex-1 {\n        flex: 1 1 8.25rem;\n        min-width: min(8.25rem, 100%);\n        max-width: 100%;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact .text-xs {\n        margin-bottom: 0.18rem;\n        line-height: 1.1;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact .text-sm.font-mono {\n        width: 100%;\n        font-size: 0.74rem;\n        line-height: 1;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact :is(.e-control-wrapper, .e-input-group, .e-maskedtextbox) {\n        min-height: 1.95rem !important;\n        height: 1.95rem !important;\n        border-radius: 0.8rem !important;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact :is(input, .e-input, input.e-input, .e-input-value) {\n        min-height: calc(1.95rem - 2px) !important;\n        height: calc(1.95rem - 2px) !important;\n        line-height: calc(1.95rem - 2px) !important;\n        padding-top: 0 !important;\n        padding-bottom: 0 !important;\n        font-size: 0.74rem !important;\n    }\n\n    .mount-equipment-card__slew-inputs .masked-editable-coordinates__format-wrap {\n        padding-bottom: 0;\n    }\n\n    @media (max-width: 520px) {\n        .mount-equipment-card__slew-inputs .masked-editable-coordinates--compact > .min-w-\\[15rem\\].flex-1 {\n            flex-basis: 100%;\n            min-width: 100%;\n        }\n\n        .mount-equipment-card__slew-inputs .masked-editable-coordinates__format-wrap {\n            width: 100%;\n            justify-content: flex-end;\n        }\n    }\n</style>\n\n";

    /// <summary>
    /// Shared by every status-grid row: label on the left, value pushed right. min-w-0 lets a long
    /// value wrap instead of widening the grid cell.
    /// </summary>
    private const string InfoRowClass = "flex min-w-0 items-start justify-between gap-2";

    [Parameter] public bool IsConnected { get; set; }
    [Parameter] public bool IsTracking { get; set; }
    [Parameter] public bool IsParked { get; set; }
    /// <summary>
    /// Nullable so the parent can report an unknown state. Only an explicit true shows the activity
    /// indicator; null and false are treated the same.
    /// </summary>
    [Parameter] public bool? IsSlewing { get; set; }
    [Parameter] public bool? IsMeridianFlipping { get; set; }
    /// <summary>
    /// A null or empty value hides the Pier row entirely.
    /// </summary>
    [Parameter] public string? SideOfPier { get; set; }
    /// <summary>
    /// Read as hours by FormatRA. Declination below is read as degrees by FormatDec. A null value
    /// hides that row.
    /// </summary>
    [Parameter] public double? RightAscension { get; set; }
    [Parameter] public double? Declination { get; set; }
    [Parameter] public double? Altitude { get; set; }
    [Parameter] public double? Azimuth { get; set; }
    [Parameter] public string? TrackingRate { get; set; }
    /// <summary>
    /// Current slew target passed down to the coordinate editor. The card keeps no copy, so edits
    /// reach the parent only through OnSlewCoordsChanged and come back through these two
    /// parameters.
    /// </summary>
    [Parameter] public double SlewRaHours { get; set; }
    [Parameter] public double SlewDec { get; set; }
    [Parameter] public EventCallback OnConnect { get; set; }
    [Parameter] public EventCallback OnDisconnect { get; set; }
    [Parameter] public EventCallback OnStopSlew { get; set; }
    [Parameter] public EventCallback OnHome { get; set; }
    [Parameter] public EventCallback OnPark { get; set; }
    [Parameter] public EventCallback OnUnpark { get; set; }
    [Parameter] public EventCallback<bool> OnSetTracking { get; set; }
    [Parameter] public EventCallback<string?> OnSetTrackingRate { get; set; }
    [Parameter] public EventCallback<(double RA, double Dec)> OnSlewCoordsChanged { get; set; }
    /// <summary>
    /// Receives false from the Slew button and true from the Slew+Center button.
    /// </summary>
    [Parameter] public EventCallback<bool> OnSlew { get; set; }

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match nodes across
    /// renders. Mutually exclusive branches use distinct ranges (16–22 for disconnect, 23–29 for
    /// connect), so flipping IsConnected replaces the button instead of patching one into the
    /// other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, SlewInputStyles);

        builder.OpenElement(1, "div");
        // The card's border turns green while connected and stays grey otherwise.
        builder.AddAttribute(2, "class", "bg-white dark:bg-gray-800 rounded p-2 border " + (IsConnected ? "border-green-300 dark:border-green-700" : "border-gray-200 dark:border-gray-700"));

        // Header: title, connection badge, activity indicator and connect button
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex flex-wrap items-center gap-2");
        builder.AddMarkupContent(7, "<span class=\"inline-flex items-center gap-1 text-sm font-medium\"><i class=\"e-icons e-location text-xs\" aria-hidden=\"true\"></i> Mount</span>\n            ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs " + (IsConnected ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400" : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500"));
        builder.AddContent(10, IsConnected ? "Connected" : "Offline");
        builder.CloseElement();
        // Meridian flip takes precedence over slewing, and both need IsConnected, so leftover
        // flags from a disconnected mount show nothing. Example: connected with IsMeridianFlipping
        // true and IsSlewing true shows only "Meridian Flip".
        if (IsConnected && IsMeridianFlipping == true)
        {
            builder.AddMarkupContent(11, "<span class=\"text-xs text-purple-600 dark:text-purple-400 animate-pulse font-medium\"><i class=\"e-icons e-refresh mr-1\" aria-hidden=\"true\"></i>Meridian Flip</span>");
        }
        else if (IsConnected && IsSlewing == true)
        {
            builder.AddMarkupContent(12, "<span class=\"text-xs text-orange-600 dark:text-orange-400 animate-pulse font-medium\"><i class=\"e-icons e-target mr-1\" aria-hidden=\"true\"></i>Slewing</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n        ");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex flex-wrap gap-1");
        // Only one of the two buttons is rendered: disconnect (danger style) when connected,
        // connect otherwise.
        if (IsConnected)
        {
            builder.OpenComponent<SfButton>(16);
            builder.AddComponentParameter(17, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
            builder.AddComponentParameter(18, "Title", "Disconnect mount");
            builder.AddComponentParameter(19, "aria-label", "Disconnect mount");
            // The mouse event arguments are discarded. The callback is created with this card as
            // receiver and simply invokes the parent's OnDisconnect.
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDisconnect.InvokeAsync()));
            // ChildContent is supplied as a RenderFragment that writes an inline SVG icon. The
            // button's Title and aria-label carry its meaning.
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(22, "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v5\"></path>\n                        <path d=\"M14 3v5\"></path>\n                        <path d=\"M6 8h10v1a5 5 0 0 1-5 5h0a5 5 0 0 1-5-5Z\"></path>\n                        <path d=\"M11 14v4\"></path>\n                        <path d=\"M8.5 18h5\"></path>\n                        <path d=\"M4 4l16 16\"></path></svg>")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfButton>(23);
            builder.AddComponentParameter(24, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
            builder.AddComponentParameter(25, "Title", "Connect mount");
            builder.AddComponentParameter(26, "aria-label", "Connect mount");
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConnect.InvokeAsync()));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(29, "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path>\n                        <path d=\"M15 3v6\"></path>\n                        <path d=\"M12 12v9\"></path>\n                        <path d=\"M8 9h8\"></path>\n                        <path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>")));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n    \r\n    \r\n    ");

        // Status grid
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "mb-2 grid grid-cols-1 gap-x-3 gap-y-1 bg-gray-50 p-1.5 text-xs dark:bg-gray-900/50 sm:grid-cols-2");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", InfoRowClass);
        builder.AddMarkupContent(35, "<span class=\"text-gray-500\">Status:</span>\n            ");
        builder.OpenElement(36, "span");
        // Colour and text follow the same precedence: parked beats tracking, which beats idle.
        // Example: IsParked and IsTracking both true gives orange "Parked", and the tracking rate
        // is not shown.
        builder.AddAttribute(37, "class", "min-w-0 break-words text-right font-medium " + (IsParked ? "text-orange-600" : IsTracking ? "text-green-600" : "text-gray-600"));
        if (IsParked)
        {
            builder.AddContent(38, "Parked");
        }
        else if (IsTracking)
        {
            builder.AddContent(39, "Tracking (");
            // A null TrackingRate is shown as Sidereal, matching what the rate select displays.
            builder.AddContent(40, FormatTrackingRate(TrackingRate));
            builder.AddContent(41, ")");
        }
        else
        {
            builder.AddContent(42, "Idle");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Each following row is rendered only when its value is present, so the grid holds one to
        // six rows. It uses one column, or two from the sm breakpoint up.
        if (!string.IsNullOrEmpty(SideOfPier))
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", InfoRowClass);
            builder.AddMarkupContent(45, "<span class=\"text-gray-500\">Pier:</span>\n                ");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "min-w-0 break-words text-right font-medium");
            builder.AddContent(48, SideOfPier);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (RightAscension.HasValue)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", InfoRowClass);
            builder.AddMarkupContent(51, "<span class=\"text-gray-500\">RA:</span>\n                ");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "min-w-0 break-all text-right font-mono text-[11px] leading-tight");
            // RA uses break-all and a small monospace font so the long h/m/s string can wrap
            // inside a narrow cell.
            builder.AddContent(54, FormatRA(RightAscension.Value));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Declination.HasValue)
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", InfoRowClass);
            builder.AddMarkupContent(57, "<span class=\"text-gray-500\">Dec:</span>\n                ");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "min-w-0 break-all text-right font-mono text-[11px] leading-tight");
            builder.AddContent(60, FormatDec(Declination.Value));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Altitude.HasValue)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", InfoRowClass);
            builder.AddMarkupContent(63, "<span class=\"text-gray-500\">Alt:</span>\n                ");
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "min-w-0 text-right font-mono");
            // F1 formatting uses the current culture, so the decimal separator follows the user's
            // locale. The degree sign is appended as separate markup.
            builder.AddContent(66, Altitude.Value.ToString("F1"));
            builder.AddMarkupContent(67, "°");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Azimuth.HasValue)
        {
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", InfoRowClass);
            builder.AddMarkupContent(70, "<span class=\"text-gray-500\">Az:</span>\n                ");
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "min-w-0 text-right font-mono");
            builder.AddContent(73, Azimuth.Value.ToString("F1"));
            builder.AddMarkupContent(74, "°");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(75, "\r\n    \r\n    \r\n    ");

        // Motion and tracking controls
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "flex flex-wrap items-center gap-1 mb-2");
        // Stop Slew and Home are rendered whatever the connection, parked or tracking state.
        // Whether they do anything is left to the parent's handlers.
        builder.OpenComponent<SfButton>(78);
        builder.AddComponentParameter(79, "CssClass", "e-small e-outline e-warning");
        builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStopSlew.InvokeAsync()));
        builder.AddAttribute(81, "ChildContent", (RenderFragment)(content => content.AddContent(82, "Stop Slew")));
        builder.CloseComponent();
        builder.AddMarkupContent(83, "\r\n        ");
        builder.OpenComponent<SfButton>(84);
        builder.AddComponentParameter(85, "CssClass", "e-small e-outline");
        builder.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHome.InvokeAsync()));
        builder.AddAttribute(87, "ChildContent", (RenderFragment)(content => content.AddContent(88, "Home")));
        builder.CloseComponent();
        // Park and Unpark swap on IsParked, so only the action that changes the current state is
        // offered.
        if (IsParked)
        {
            builder.OpenComponent<SfButton>(89);
            builder.AddComponentParameter(90, "CssClass", "e-small e-outline e-success");
            builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUnpark.InvokeAsync()));
            builder.AddAttribute(92, "ChildContent", (RenderFragment)(content => content.AddContent(93, "Unpark")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfButton>(94);
            builder.AddComponentParameter(95, "CssClass", "e-small e-outline");
            builder.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPark.InvokeAsync()));
            builder.AddAttribute(97, "ChildContent", (RenderFragment)(content => content.AddContent(98, "Park")));
            builder.CloseComponent();
        }
        // Track appears before the rate select and Stop Tracking after it. The two are exclusive
        // on IsTracking, so the select keeps its position in the row.
        if (!IsTracking)
        {
            builder.OpenComponent<SfButton>(99);
            builder.AddComponentParameter(100, "CssClass", "e-small e-outline e-success");
            builder.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetTracking.InvokeAsync(true)));
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(content => content.AddContent(103, "Track")));
            builder.CloseComponent();
        }

        builder.OpenElement(104, "select");
        builder.AddAttribute(105, "class", "text-[10px] px-1 py-0.5 rounded border border-gray-300 dark:border-gray-600 bg-white dark:bg-gray-700 text-gray-900 dark:text-white");
        // The value is set one way from the parameter, with null shown as Sidereal. The select
        // does not update TrackingRate itself; the parent must write back the value it receives.
        builder.AddAttribute(106, "value", FormatTrackingRate(TrackingRate));
        // Forwards the selected option's value string: one of Sidereal, Lunar, Solar or King, or
        // null if the event carries no value.
        builder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnSetTrackingRate.InvokeAsync(e.Value?.ToString())));
        builder.OpenElement(108, "option");
        builder.AddAttribute(109, "value", "Sidereal");
        builder.AddContent(110, "Sidereal");
        builder.CloseElement();
        builder.AddMarkupContent(111, "\r\n            ");
        builder.OpenElement(112, "option");
        builder.AddAttribute(113, "value", "Lunar");
        builder.AddContent(114, "Lunar");
        builder.CloseElement();
        builder.AddMarkupContent(115, "\r\n            ");
        builder.OpenElement(116, "option");
        builder.AddAttribute(117, "value", "Solar");
        builder.AddContent(118, "Solar");
        builder.CloseElement();
        builder.AddMarkupContent(119, "\r\n            ");
        builder.OpenElement(120, "option");
        builder.AddAttribute(121, "value", "King");
        builder.AddContent(122, "King");
        builder.CloseElement();
        builder.CloseElement();

        if (IsTracking)
        {
            builder.OpenComponent<SfButton>(123);
            builder.AddComponentParameter(124, "CssClass", "e-small e-outline e-warning");
            builder.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetTracking.InvokeAsync(false)));
            builder.AddAttribute(126, "ChildContent", (RenderFragment)(content => content.AddContent(127, "Stop Tracking")));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(128, "\r\n    \r\n    \n    ");

        // Slew target inputs and slew buttons
        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "space-y-2");
        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "class", "mount-equipment-card__slew-inputs w-full overflow-x-hidden");
        // Coordinate editor for the slew target, in compact mode with a format toggle. It gets its
        // numbers from SlewRaHours and SlewDec, and its styling from SlewInputStyles through the
        // wrapper class above.
        builder.OpenComponent<MaskedEditableCoordinates>(133);
        builder.AddComponentParameter(134, "RA", SlewRaHours);
        builder.AddComponentParameter(135, "Dec", SlewDec);
        builder.AddComponentParameter(136, "Compact", true);
        // The editor reports an unnamed (double, double) pair. It is repacked into the named (RA,
        // Dec) tuple that OnSlewCoordsChanged declares, with the first item taken as RA.
        builder.AddComponentParameter(137, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, coords => OnSlewCoordsChanged.InvokeAsync((coords.Item1, coords.Item2))));
        builder.AddComponentParameter(138, "ShowFormatToggle", true);
        builder.AddComponentParameter(139, "AlwaysUpdateOnCoordChange", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(140, "\r\n        ");
        builder.OpenElement(141, "div");
        // Two equal-width columns on small screens. From the sm breakpoint the buttons shrink to
        // their content and wrap in one row.
        builder.AddAttribute(142, "class", "grid grid-cols-2 gap-2 sm:flex sm:flex-wrap sm:items-center sm:gap-1");
        builder.OpenComponent<SfButton>(143);
        builder.AddComponentParameter(144, "CssClass", "e-small e-outline w-full sm:w-auto");
        // Plain slew passes false. Neither slew button sends coordinates, so the parent must use
        // the target it already received through OnSlewCoordsChanged.
        builder.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSlew.InvokeAsync(false)));
        builder.AddAttribute(146, "ChildContent", (RenderFragment)(content => content.AddContent(147, "Slew")));
        builder.CloseComponent();
        builder.AddMarkupContent(148, "\r\n            ");
        builder.OpenComponent<SfButton>(149);
        builder.AddComponentParameter(150, "CssClass", "e-small e-outline e-info w-full sm:w-auto");
        // Slew+Center passes true through the same OnSlew callback.
        builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSlew.InvokeAsync(true)));
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(content => content.AddContent(153, "Slew+Center")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Closes the outer card div opened at the start, so every element opened above must be
        // closed before this point.
        builder.CloseElement();
    }

    /// <summary>
    /// Expects a non-negative value in hours. Whole hours and minutes are truncated, and the
    /// remainder becomes seconds with one decimal. Example: 5.5916667 gives h=5; 0.5916667×60≈35.5
    /// gives m=35; 0.5×60=30.0 gives s, producing "05h35m30.0s".
    /// </summary>
    private string FormatRA(double hours)
    {
        int h = (int)hours;
        int m = (int)((hours - h) * 60);
        double s = (((hours - h) * 60) - m) * 60;
        return $"{h:00}h{m:00}m{s:00.0}s";
    }

    /// <summary>
    /// The sign is captured before taking the absolute value, so degrees, minutes and seconds are
    /// all formatted as positive numbers. Zero counts as positive.
    /// </summary>
    private string FormatDec(double degrees)
    {
        string sign = degrees >= 0 ? "+" : "-";
        // Example: -23.4392 gives sign "-" and d=23; 0.4392×60=26.352 gives m=26; 0.352×60≈21.1
        // gives s, producing -23°26'21.1".
        degrees = Math.Abs(degrees);
        int d = (int)degrees;
        int m = (int)((degrees - d) * 60);
        double s = (((degrees - d) * 60) - m) * 60;
        return $"{sign}{d:00}°{m:00}'{s:00.0}\"";
    }

    /// <summary>
    /// Only null is replaced with Sidereal. An empty or unrecognised string passes through
    /// unchanged to both the status text and the select's value.
    /// </summary>
    private string FormatTrackingRate(string? rate) => rate ?? "Sidereal";
}

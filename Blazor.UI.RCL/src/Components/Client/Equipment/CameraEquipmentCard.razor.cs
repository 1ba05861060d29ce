/*
 * Renders a compact camera status and control card by writing its Blazor render tree by hand. The
 * parent passes device state in as parameters and receives every user action through event
 * callbacks, so the card never drives the camera itself. The only state the card keeps is the text
 * typed into its inputs and a flag that expands the history list, and that text is parsed only
 * when a button is clicked. The temperature row and cooler controls render in every state, while
 * the exposure, plate-solve and history sections render only while connected. Formatting helpers
 * turn raw angles and arcsecond offsets into sexagesimal text for the history rows.
 */
using System.Globalization;
using Shared.Model.DTO.Client;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// A card component whose whole output comes from BuildRenderTree, which runs again on each
/// parameter change or handled event. Its private properties carry user input from one render to
/// the next.
/// </summary>
public class CameraEquipmentCard : ApplicationComponentBase
{
    /// <summary>
    /// Inline SVG markup that MarkupContent inserts unescaped as the child content of the
    /// disconnect button.
    /// </summary>
    private const string DisconnectIconSvg = "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v5\"></path><path d=\"M14 3v5\"></path><path d=\"M6 8h10v1a5 5 0 0 1-5 5h0a5 5 0 0 1-5-5Z\"></path><path d=\"M11 14v4\"></path><path d=\"M8.5 18h5\"></path><path d=\"M4 4l16 16\"></path></svg>";
    /// <summary>
    /// Inline SVG markup that MarkupContent inserts unescaped as the child content of the connect
    /// button.
    /// </summary>
    private const string ConnectIconSvg = "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path><path d=\"M15 3v6\"></path><path d=\"M12 12v9\"></path><path d=\"M8 9h8\"></path><path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>";
    /// <summary>
    /// Utility classes shared by the four exposure-row inputs; each input puts its own width class
    /// in front of them.
    /// </summary>
    private const string InputCss = "px-1 py-0.5 text-xs border rounded dark:bg-gray-700 dark:border-gray-600";

    /// <summary>
    /// Supplied by dependency injection when the component is created.
    /// </summary>
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Sets the border colour, the status badge, which connection button appears, and whether the
    /// exposure, plate-solve and history sections render.
    /// </summary>
    [Parameter] public bool IsConnected { get; set; }
    /// <summary>
    /// When null, RenderTemperature returns early, so the target, cooler-power and binning readouts
    /// are hidden too.
    /// </summary>
    [Parameter] public double? Temperature { get; set; }
    [Parameter] public double? TargetTemperature { get; set; }
    [Parameter] public double? CoolerPower { get; set; }
    /// <summary>
    /// The camera's current binning, shown as "Bin N×N". It is separate from ExposureBin, which
    /// holds the value the user picks for the next exposure.
    /// </summary>
    [Parameter] public int? Binning { get; set; }
    /// <summary>
    /// Nullable flags like this one are compared with == true, so null behaves the same as false.
    /// </summary>
    [Parameter] public bool? IsCoolerOn { get; set; }
    [Parameter] public bool? IsExposing { get; set; }
    /// <summary>
    /// The header shows an elapsed/total timer only when both this value and ExposureElapsedSeconds
    /// are set. Otherwise it shows the word "Exposing".
    /// </summary>
    [Parameter] public double? ExposureDurationSeconds { get; set; }
    [Parameter] public double? ExposureElapsedSeconds { get; set; }
    [Parameter] public bool? IsMountConnected { get; set; }
    /// <summary>
    /// Drawn in detail by RenderLastPlateSolve. A null value hides that block.
    /// </summary>
    [Parameter] public PlateSolveReportDto LastPlateSolveReport { get; set; }
    /// <summary>
    /// The history list skips the first entry and shows at most the next ten. Its label shows Count
    /// minus one.
    /// </summary>
    [Parameter] public List<PlateSolveReportDto> PlateSolveHistory { get; set; }

    [Parameter] public EventCallback OnConnect { get; set; }
    [Parameter] public EventCallback OnDisconnect { get; set; }
    /// <summary>
    /// Receives the parsed target temperature in °C from CoolCameraAsync.
    /// </summary>
    [Parameter] public EventCallback<double> OnCoolCamera { get; set; }
    [Parameter] public EventCallback OnTurnOffCooler { get; set; }
    /// <summary>
    /// Receives an ExposureParams built by TakeExposure. Gain or Offset is -1 when its box was
    /// blank or held no integer.
    /// </summary>
    [Parameter] public EventCallback<ExposureParams> OnTakeExposure { get; set; }
    [Parameter] public EventCallback OnStopExposure { get; set; }
    /// <summary>
    /// Invoked with false by the Solve button and with true by the Solve+Sync button.
    /// </summary>
    [Parameter] public EventCallback<bool> OnPlateSolve { get; set; }
    /// <summary>
    /// Passed unchanged to TimezoneHelper for every timestamp the card shows.
    /// </summary>
    [Parameter] public string ObservatoryTimezone { get; set; }

    /// <summary>
    /// CoolTargetTemp holds the last value that parsed. CoolTargetTempText holds the raw box text,
    /// which changes on every keystroke. Both start at -20.
    /// </summary>
    private double CoolTargetTemp { get; set; } = -20;
    private string CoolTargetTempText { get; set; } = "-20";
    /// <summary>
    /// Defaults to a 10-second exposure. The onchange binder writes it using the invariant culture.
    /// </summary>
    private double ExposureTime { get; set; } = 10;
    private int ExposureBin { get; set; } = 1;
    /// <summary>
    /// Gain and offset stay as text so that an empty box can mean "use the default". TakeExposure
    /// turns them into integers.
    /// </summary>
    private string ExposureGainText { get; set; } = "";
    private string ExposureOffsetText { get; set; } = "";
    /// <summary>
    /// Flipped by the history toggle button. Nothing resets it, so the list stays open or closed
    /// across re-renders.
    /// </summary>
    private bool _isPsHistoryExpanded = false;

    protected override void OnInitialized()
    {
        // Sets the box text from the numeric default using the invariant culture, which is the
        // culture TryParseTemperature tries first.
        CoolTargetTempText = CoolTargetTemp.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Each builder call uses a literal sequence number. These numbers must stay constant for a
    /// given call site so the renderer's diff can match frames between renders, and any new call
    /// needs a number no other call in these methods uses.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A green border marks a connected camera and a gray border an offline one. The same
        // ternary pattern styles the status badge.
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded p-2 border " + (IsConnected ? "border-green-300 dark:border-green-700" : "border-gray-200 dark:border-gray-700"));

        RenderHeader(builder);
        RenderTemperature(builder);
        RenderCoolerControls(builder);

        // Exposure, plate solving and history need a live camera, so these sections are left out
        // of the tree while offline.
        if (IsConnected)
        {
            RenderExposureControls(builder);
            RenderPlateSolveControls(builder);
            RenderLastPlateSolve(builder);
            RenderPlateSolveHistory(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a handler as an EventCallback with this component as its receiver, which Blazor uses
    /// to re-render the card after the handler's task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Func<Task> handler)
    {
        return EventCallback.Factory.Create<MouseEventArgs>(this, handler);
    }

    /// <summary>
    /// AddContent HTML-encodes the text, so this is for plain button labels.
    /// </summary>
    private static RenderFragment TextContent(string text)
    {
        return content => content.AddContent(0, text);
    }

    /// <summary>
    /// Inserts raw markup with no encoding. It is used only with the constant SVG strings above.
    /// </summary>
    private static RenderFragment MarkupContent(string markup)
    {
        return content => content.AddMarkupContent(0, markup);
    }

    /// <summary>
    /// Builds a row with two groups. The left group holds the label, status badge, exposure timer
    /// and cooling tag. The right group holds a single connect or disconnect button.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-wrap items-center gap-2");
        builder.AddMarkupContent(6, "<span class=\"inline-flex items-center gap-1 text-sm\"><i class=\"e-icons e-image text-xs\" aria-hidden=\"true\"></i> Camera</span>");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs " + (IsConnected ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400" : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500"));
        builder.AddContent(9, IsConnected ? "Connected" : "Offline");
        builder.CloseElement();

        // The exposure timer needs both a connected camera and IsExposing exactly true.
        if (IsConnected && IsExposing == true)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "text-xs text-purple-600 dark:text-purple-400 animate-pulse font-medium");
            builder.AddMarkupContent(12, "<i class=\"e-icons e-image mr-1\" aria-hidden=\"true\"></i>");
            builder.AddContent(13, FormatExposureProgress());
            builder.CloseElement();
        }

        // The "Cooling" tag follows the same rule, using IsCoolerOn.
        if (IsConnected && IsCoolerOn == true)
        {
            builder.AddMarkupContent(14, "<span class=\"text-xs text-cyan-600 dark:text-cyan-400\"><i class=\"e-icons e-chevron-down mr-1\" aria-hidden=\"true\"></i>Cooling</span>");
        }

        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "flex flex-wrap gap-1");
        if (IsConnected)
        {
            // The two branches use different sequence numbers (18 and 25), so toggling IsConnected
            // replaces the button component instead of updating its parameters.
            builder.OpenComponent<SfButton>(18);
            builder.AddComponentParameter(19, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
            builder.AddComponentParameter(20, "Title", "Disconnect camera");
            builder.AddComponentParameter(21, "aria-label", "Disconnect camera");
            // The card only forwards the click. The parent must change IsConnected before the
            // button swaps.
            builder.AddComponentParameter(22, "OnClick", Click(() => OnDisconnect.InvokeAsync()));
            builder.AddAttribute(23, "ChildContent", MarkupContent(DisconnectIconSvg));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfButton>(25);
            builder.AddComponentParameter(26, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
            builder.AddComponentParameter(27, "Title", "Connect camera");
            builder.AddComponentParameter(28, "aria-label", "Connect camera");
            builder.AddComponentParameter(29, "OnClick", Click(() => OnConnect.InvokeAsync()));
            builder.AddAttribute(30, "ChildContent", MarkupContent(ConnectIconSvg));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders nothing when no temperature is known, so the cooler-power and binning readouts
    /// depend on Temperature as well.
    /// </summary>
    private void RenderTemperature(RenderTreeBuilder builder)
    {
        if (!Temperature.HasValue)
        {
            return;
        }

        var temperature = Temperature.Value;
        // Colour bands: -10 °C or colder is green, above -10 up to 0 is yellow, and above 0 is
        // red. For example, -5.3 gives yellow and exactly -10 gives green.
        var temperatureCss = temperature <= -10 ? "text-green-600" : temperature <= 0 ? "text-yellow-600" : "text-red-600";

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "flex items-center gap-2 text-sm mb-1");

        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", temperatureCss + " font-semibold");
        // "F1" rounds to one decimal in the current culture, so -15.26 shows as -15.3 and the
        // decimal mark can vary by locale.
        builder.AddContent(36, temperature.ToString("F1"));
        builder.AddMarkupContent(37, "°C");
        builder.CloseElement();

        // The target setpoint appears only while the cooler is reported on, so a stale target is
        // hidden once cooling stops.
        if (TargetTemperature.HasValue && IsCoolerOn == true)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "text-xs text-gray-500");
            builder.AddMarkupContent(40, "→ ");
            builder.AddContent(41, TargetTemperature.Value.ToString("F0"));
            builder.AddMarkupContent(42, "°C");
            builder.CloseElement();
        }

        // Cooler power is rounded to a whole percent, so 42.6 shows as "(43%)".
        if (CoolerPower.HasValue && IsCoolerOn == true)
        {
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "text-xs text-gray-500");
            builder.AddContent(45, "(");
            builder.AddContent(46, CoolerPower.Value.ToString("F0"));
            builder.AddContent(47, "%)");
            builder.CloseElement();
        }

        // Binning does not depend on the cooler state.
        if (Binning.HasValue)
        {
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "text-xs text-gray-500");
            builder.AddContent(50, "Bin ");
            builder.AddContent(51, Binning.Value);
            builder.AddMarkupContent(52, "×");
            builder.AddContent(53, Binning.Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders in every state, including offline, as a target-temperature box plus the Cool and
    /// Cooler Off buttons.
    /// </summary>
    private void RenderCoolerControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "flex items-center gap-1 mt-1");

        builder.OpenElement(56, "input");
        // A text box instead of a number box lets the user type a comma decimal or leave it empty.
        // TryParseTemperature deals with both.
        builder.AddAttribute(57, "type", "text");
        builder.AddAttribute(58, "inputmode", "text");
        builder.AddAttribute(59, "autocomplete", "off");
        builder.AddAttribute(60, "enterkeyhint", "done");
        builder.AddAttribute(61, "class", "equipment-compact-input w-16");
        builder.AddAttribute(62, "placeholder", "-20");
        builder.AddAttribute(63, "value", BindConverter.FormatValue(CoolTargetTempText));
        // Binding on oninput stores every keystroke, so Cool always uses the latest text even if
        // no change event has fired. SetUpdatesAttributeName marks value as the attribute this
        // event updates, which keeps the renderer from overwriting what the user is typing.
        builder.AddAttribute(64, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => CoolTargetTempText = value, CoolTargetTempText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenComponent<SfButton>(66);
        builder.AddComponentParameter(67, "CssClass", "e-small e-outline");
        // Cool reads the box text only when clicked, through CoolCameraAsync.
        builder.AddComponentParameter(68, "OnClick", Click(CoolCameraAsync));
        builder.AddAttribute(69, "ChildContent", TextContent("Cool"));
        builder.CloseComponent();

        // Cooler Off is offered only when the cooler is known to be on.
        if (IsCoolerOn == true)
        {
            builder.OpenComponent<SfButton>(71);
            builder.AddComponentParameter(72, "CssClass", "e-small e-outline");
            builder.AddComponentParameter(73, "OnClick", Click(() => OnTurnOffCooler.InvokeAsync()));
            builder.AddAttribute(74, "ChildContent", TextContent("Cooler Off"));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds two rows: the exposure inputs (time, bin, gain, offset) and then the Expose and Stop
    /// buttons.
    /// </summary>
    private void RenderExposureControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "flex flex-wrap items-center gap-1 mt-2 pt-2 border-t border-gray-200 dark:border-gray-700");

        builder.OpenElement(78, "input");
        // min and step are browser hints only. TakeExposure does not check the range.
        builder.AddAttribute(79, "type", "number");
        builder.AddAttribute(80, "step", "0.1");
        builder.AddAttribute(81, "min", "0.001");
        builder.AddAttribute(82, "class", "w-14 " + InputCss);
        builder.AddAttribute(83, "placeholder", "10");
        builder.AddAttribute(84, "title", "Exposure time (sec)");
        builder.AddAttribute(85, "value", BindConverter.FormatValue(ExposureTime, CultureInfo.InvariantCulture));
        // The binder converts the text with the invariant culture, so "2.5" is read as 2.5 seconds
        // whatever the locale.
        builder.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => ExposureTime = value, ExposureTime, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(88, "<span class=\"text-xs text-gray-500\">sec</span>");
        builder.AddMarkupContent(89, "<span class=\"text-xs text-gray-500\">Bin</span>");

        builder.OpenElement(90, "input");
        builder.AddAttribute(91, "type", "number");
        // Limits of 1 to 4 are enforced only by the browser's number input.
        builder.AddAttribute(92, "min", "1");
        builder.AddAttribute(93, "max", "4");
        builder.AddAttribute(94, "class", "w-10 " + InputCss);
        builder.AddAttribute(95, "placeholder", "1");
        builder.AddAttribute(96, "title", "Binning");
        builder.AddAttribute(97, "value", BindConverter.FormatValue(ExposureBin, CultureInfo.InvariantCulture));
        // Written on change with the invariant culture and passed as ExposureParams.Bin.
        builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => ExposureBin = value, ExposureBin, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(100, "<span class=\"text-xs text-gray-500\">Gain</span>");

        // Gain and offset are free text. TakeExposure parses them, and a blank box means the
        // camera default.
        builder.OpenElement(101, "input");
        builder.AddAttribute(102, "type", "text");
        builder.AddAttribute(103, "class", "w-12 " + InputCss);
        builder.AddAttribute(104, "placeholder", "");
        builder.AddAttribute(105, "title", "Gain (empty=default)");
        builder.AddAttribute(106, "value", BindConverter.FormatValue(ExposureGainText));
        builder.AddAttribute(107, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ExposureGainText = value, ExposureGainText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(109, "<span class=\"text-xs text-gray-500\">Offset</span>");

        builder.OpenElement(110, "input");
        builder.AddAttribute(111, "type", "text");
        builder.AddAttribute(112, "class", "w-12 " + InputCss);
        builder.AddAttribute(113, "placeholder", "");
        builder.AddAttribute(114, "title", "Offset (empty=default)");
        builder.AddAttribute(115, "value", BindConverter.FormatValue(ExposureOffsetText));
        builder.AddAttribute(116, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ExposureOffsetText = value, ExposureOffsetText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "flex flex-wrap items-center gap-1 mt-1");

        builder.OpenComponent<SfButton>(120);
        builder.AddComponentParameter(121, "CssClass", "e-small e-outline e-primary");
        builder.AddComponentParameter(122, "IconCss", "e-icons e-image");
        // Expose builds the parameters from the current field values, through TakeExposure.
        builder.AddComponentParameter(123, "OnClick", Click(TakeExposure));
        builder.AddAttribute(124, "ChildContent", TextContent("Expose"));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(127);
        builder.AddComponentParameter(128, "CssClass", "e-small e-outline e-warning");
        // Stop forwards straight to the parent. It is shown whatever IsExposing reports.
        builder.AddComponentParameter(129, "OnClick", Click(() => OnStopExposure.InvokeAsync()));
        builder.AddAttribute(130, "ChildContent", TextContent("Stop"));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Solve always renders. Solve+Sync appears only when IsMountConnected is exactly true, since
    /// syncing needs a mount.
    /// </summary>
    private void RenderPlateSolveControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "flex flex-wrap items-center gap-1 mt-2 pt-2 border-t border-gray-200 dark:border-gray-700");
        builder.AddMarkupContent(134, "<span class=\"text-xs text-gray-500 mr-1\">Plate Solve:</span>");

        builder.OpenComponent<SfButton>(135);
        builder.AddComponentParameter(136, "CssClass", "e-small e-outline");
        builder.AddComponentParameter(137, "IconCss", "e-icons e-target");
        builder.AddComponentParameter(138, "OnClick", Click(() => OnPlateSolve.InvokeAsync(false)));
        builder.AddComponentParameter(139, "Title", "Plate solve current position");
        builder.AddAttribute(140, "ChildContent", TextContent("Solve"));
        builder.CloseComponent();

        if (IsMountConnected == true)
        {
            builder.OpenComponent<SfButton>(142);
            builder.AddComponentParameter(143, "CssClass", "e-small e-outline e-info");
            builder.AddComponentParameter(144, "IconCss", "e-icons e-target");
            builder.AddComponentParameter(145, "OnClick", Click(() => OnPlateSolve.InvokeAsync(true)));
            builder.AddComponentParameter(146, "Title", "Plate solve and sync mount");
            builder.AddAttribute(147, "ChildContent", TextContent("Solve+Sync"));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the latest solve result. The box is green or red by Success, coordinates show only for
    /// a success with a non-empty RaFormatted, and the failure reason shows only for a failure.
    /// </summary>
    private void RenderLastPlateSolve(RenderTreeBuilder builder)
    {
        var report = LastPlateSolveReport;
        if (report == null)
        {
            return;
        }

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "mt-2 p-2 rounded text-xs " + (report.Success ? "bg-green-50 dark:bg-green-900/20 border border-green-200 dark:border-green-800" : "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800"));

        builder.OpenElement(151, "div");
        builder.AddAttribute(152, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

        builder.OpenElement(153, "span");
        builder.AddAttribute(154, "class", "font-semibold " + (report.Success ? "text-green-700 dark:text-green-400" : "text-red-700 dark:text-red-400"));
        builder.AddMarkupContent(155, "<i class=\"e-icons e-target mr-1\" aria-hidden=\"true\"></i>Plate Solve: ");
        builder.OpenComponent<UiIcon>(156);
        builder.AddComponentParameter(157, "Name", report.Success ? "check" : "x");
        builder.AddComponentParameter(158, "CssClass", "ml-1 inline h-3 w-3 align-[-0.125em]");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(160, "span");
        builder.AddAttribute(161, "class", "text-gray-400 text-[10px]");
        // The two boolean flags differ from those in the history row's call, so the two timestamps
        // can be formatted differently.
        builder.AddContent(162, TimezoneHelper.FormatForDisplay(report.CompletedAt, ObservatoryTimezone, true, false));
        builder.CloseElement();

        builder.CloseElement();

        // Only RaFormatted is checked here. DecFormatted is rendered as given.
        if (report.Success && !string.IsNullOrEmpty(report.RaFormatted))
        {
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "grid grid-cols-2 gap-1 text-[11px]");

            builder.OpenElement(165, "div");
            builder.AddMarkupContent(166, "<span class=\"text-gray-500\">RA:</span> ");
            builder.OpenElement(167, "span");
            builder.AddAttribute(168, "class", "font-mono");
            builder.AddContent(169, report.RaFormatted);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(171, "div");
            builder.AddMarkupContent(172, "<span class=\"text-gray-500\">Dec:</span> ");
            builder.OpenElement(173, "span");
            builder.AddAttribute(174, "class", "font-mono");
            builder.AddContent(175, report.DecFormatted);
            builder.CloseElement();
            builder.CloseElement();

            // Rotation is optional and shown to one decimal, so 12.34 appears as "12.3°".
            if (report.Rotation.HasValue)
            {
                builder.OpenElement(176, "div");
                builder.AddMarkupContent(177, "<span class=\"text-gray-500\">Rot:</span> ");
                builder.OpenElement(178, "span");
                builder.AddAttribute(179, "class", "font-mono");
                builder.AddContent(180, report.Rotation.Value.ToString("F1"));
                builder.AddMarkupContent(181, "°");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "text-[10px] text-gray-500 mt-1");
            // The footer div is written even when neither the duration nor the sync note applies.
            if (report.SolveDurationSeconds.HasValue)
            {
                builder.OpenElement(185, "span");
                builder.AddContent(186, "Solved in ");
                builder.AddContent(187, report.SolveDurationSeconds.Value.ToString("F1"));
                builder.AddContent(188, "s");
                builder.CloseElement();
            }
            if (report.WasSynced)
            {
                builder.AddMarkupContent(189, "<span class=\"text-green-600 ml-1\">• Synced</span>");
            }
            builder.CloseElement();
        }

        // A failure with an empty FailureReason shows only the red header.
        if (!report.Success && !string.IsNullOrEmpty(report.FailureReason))
        {
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "text-[10px] text-red-600 dark:text-red-400 mt-1 font-medium");
            builder.AddMarkupContent(192, "<i class=\"e-icons e-warning mr-1\" aria-hidden=\"true\"></i>");
            builder.AddContent(193, report.FailureReason);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws a collapsible list of earlier solves. It returns early when the list is null or has
    /// one entry or fewer, because the first entry is never listed.
    /// </summary>
    private void RenderPlateSolveHistory(RenderTreeBuilder builder)
    {
        if (!(PlateSolveHistory?.Count > 1))
        {
            return;
        }

        builder.OpenElement(194, "div");
        builder.AddAttribute(195, "class", "mt-2");

        builder.OpenElement(196, "button");
        builder.AddAttribute(197, "class", "text-[10px] text-gray-500 hover:text-gray-700 dark:hover:text-gray-300 hover:bg-gray-100 dark:hover:bg-gray-800 rounded px-1.5 py-0.5 flex items-center gap-1 transition-colors");
        // The toggle uses a plain Action. The EventCallback still re-renders the card after it
        // runs.
        builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePsHistoryExpanded));
        builder.OpenComponent<UiIcon>(199);
        builder.AddComponentParameter(200, "Name", _isPsHistoryExpanded ? "chevron-down" : "chevron-right");
        builder.AddComponentParameter(201, "CssClass", "h-3 w-3");
        builder.CloseComponent();
        builder.OpenElement(203, "span");
        builder.AddContent(204, "PS History (");
        // With 5 entries the label reads "PS History (4)". With 15 entries it reads 14 while only
        // ten rows render.
        builder.AddContent(205, PlateSolveHistory.Count - 1);
        builder.AddContent(206, ")");
        builder.CloseElement();
        builder.CloseElement();

        if (_isPsHistoryExpanded)
        {
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "mt-1 space-y-1 max-h-48 overflow-y-auto");
            // Skips the first entry and lists the next ten at most. For example, 15 entries show
            // entries 2 through 11.
            foreach (var entry in PlateSolveHistory.Skip(1).Take(10))
            {
                RenderHistoryEntry(builder, entry);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Writes one history row with the status icon and time, coordinates, position angle and a sync
    /// tag. A second line with the offset appears when separation data exists.
    /// </summary>
    private void RenderHistoryEntry(RenderTreeBuilder builder, PlateSolveReportDto entry)
    {
        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "text-[10px] px-1.5 py-1 rounded " + (entry.Success ? "bg-green-50 dark:bg-green-900/10" : "bg-red-50 dark:bg-red-900/10"));

        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "flex items-center gap-2");

        builder.OpenElement(213, "span");
        builder.AddAttribute(214, "class", entry.Success ? "text-green-600" : "text-red-600");
        builder.OpenComponent<UiIcon>(215);
        builder.AddComponentParameter(216, "Name", entry.Success ? "check" : "x");
        builder.AddComponentParameter(217, "CssClass", "mr-1 inline h-3 w-3 align-[-0.125em]");
        builder.CloseComponent();
        builder.AddContent(218, TimezoneHelper.FormatForDisplay(entry.CompletedAt, ObservatoryTimezone, false, true));
        builder.CloseElement();

        // Preformatted strings are used first. Raw SolvedRa (hours) and SolvedDec (degrees) are
        // the fallback when only numbers exist.
        if (entry.Success && !string.IsNullOrEmpty(entry.RaFormatted))
        {
            builder.OpenElement(219, "span");
            builder.AddAttribute(220, "class", "font-mono text-gray-600 dark:text-gray-400");
            builder.AddContent(221, entry.RaFormatted);
            builder.AddContent(222, " / ");
            builder.AddContent(223, entry.DecFormatted);
            builder.CloseElement();
        }
        else if (entry.Success && entry.SolvedRa.HasValue && entry.SolvedDec.HasValue)
        {
            builder.OpenElement(224, "span");
            builder.AddAttribute(225, "class", "font-mono text-gray-600 dark:text-gray-400");
            builder.AddContent(226, FormatRA(entry.SolvedRa.Value));
            builder.AddContent(227, " / ");
            builder.AddContent(228, FormatDec(entry.SolvedDec.Value));
            builder.CloseElement();
        }

        if (entry.Rotation.HasValue)
        {
            builder.OpenElement(229, "span");
            builder.AddAttribute(230, "class", "text-purple-600 dark:text-purple-400 ml-1");
            builder.AddContent(231, "PA ");
            builder.AddContent(232, entry.Rotation.Value.ToString("F1"));
            builder.AddMarkupContent(233, "°");
            builder.CloseElement();
        }

        if (entry.WasSynced)
        {
            builder.AddMarkupContent(234, "<span class=\"text-blue-500 text-[9px]\">sync</span>");
        }

        builder.CloseElement();

        // The outer div appears when either RaSeparationArcsec or SeparationArcsec is set. The
        // per-axis form needs both RA and Dec separations and otherwise falls back to the total
        // separation.
        if (entry.Success && (entry.RaSeparationArcsec.HasValue || entry.SeparationArcsec.HasValue))
        {
            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "text-[9px] text-orange-600 dark:text-orange-400 mt-0.5");
            if (entry.RaSeparationArcsec.HasValue && entry.DecSeparationArcsec.HasValue)
            {
                builder.OpenElement(237, "span");
                builder.AddMarkupContent(238, "Δ ");
                builder.AddContent(239, FormatSeparation(entry.RaSeparationArcsec.Value, entry.DecSeparationArcsec.Value));
                builder.CloseElement();
            }
            else if (entry.SeparationArcsec.HasValue)
            {
                builder.OpenElement(240, "span");
                builder.AddMarkupContent(241, "Δ ");
                builder.AddContent(242, FormatArcsecConsistent(entry.SeparationArcsec.Value));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Only flips the flag. The render happens because the click goes through an EventCallback.
    /// </summary>
    private void TogglePsHistoryExpanded()
    {
        _isPsHistoryExpanded = !_isPsHistoryExpanded;
    }
    /// <summary>
    /// On a parse failure it returns without calling the parent, and the box keeps what the user
    /// typed. On success it rewrites the box in invariant form, so "-15,5" becomes "-15.5", before
    /// invoking OnCoolCamera.
    /// </summary>
    private async Task CoolCameraAsync()
    {
        if (!TryParseTemperature(CoolTargetTempText, out double parsedTemp))
        {
            return;
        }

        CoolTargetTemp = parsedTemp;
        CoolTargetTempText = parsedTemp.ToString(CultureInfo.InvariantCulture);
        await OnCoolCamera.InvokeAsync(parsedTemp);
    }

    /// <summary>
    /// Null or blank input counts as success with the -20 default. Commas become dots, then the
    /// invariant culture is tried before the current culture. For example, " -7,5 " becomes "-7.5"
    /// and parses to -7.5, while "abc" fails both tries and returns false.
    /// </summary>
    private static bool TryParseTemperature(string value, out double parsedTemp)
    {
        var trimmed = (value ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            parsedTemp = -20;
            return true;
        }

        trimmed = trimmed.Replace(',', '.');

        return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedTemp)
            || double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out parsedTemp);
    }

    /// <summary>
    /// Gain and offset start at -1. They are replaced only when their box holds an integer, parsed
    /// with the current culture. For example, Gain "120" sends 120, while "abc" or a blank box
    /// sends -1.
    /// </summary>
    private async Task TakeExposure()
    {
        var gain = -1;
        var offset = -1;
        
        if (!string.IsNullOrWhiteSpace(ExposureGainText) && int.TryParse(ExposureGainText, out var g))
            gain = g;
        if (!string.IsNullOrWhiteSpace(ExposureOffsetText) && int.TryParse(ExposureOffsetText, out var o))
            offset = o;
        
        await OnTakeExposure.InvokeAsync(new ExposureParams
        {
            Duration = ExposureTime,
            Bin = ExposureBin,
            Gain = gain,
            Offset = offset
        });
    }

    /// <summary>
    /// The exposure request passed to OnTakeExposure. A Gain or Offset of -1 means no explicit
    /// value, and Bin defaults to 1.
    /// </summary>
    public class ExposureParams
    {
        public double Duration { get; set; }
        public int Bin { get; set; } = 1;
        public int Gain { get; set; } = -1;
        public int Offset { get; set; } = -1;
    }

    /// <summary>
    /// The progress text comes from TimeSpan with minutes and seconds, so 75.4 s elapsed of 300 s
    /// reads "01:15 / 05:00".
    /// </summary>
    private string FormatExposureProgress()
    {
        if (ExposureDurationSeconds.HasValue && ExposureElapsedSeconds.HasValue)
        {
            var elapsed = TimeSpan.FromSeconds(ExposureElapsedSeconds.Value);
            var total = TimeSpan.FromSeconds(ExposureDurationSeconds.Value);
            return $"{elapsed:mm\\:ss} / {total:mm\\:ss}";
        }
        return "Exposing";
    }

    /// <summary>
    /// Splits an absolute arcsecond value into degrees, minutes and seconds, and drops leading
    /// units that are zero. For example, 4811.8 gives +1° 20' 11.8", 71.8 gives +1' 11.8", and 11.5
    /// gives +11.5". Zero counts as positive.
    /// </summary>
    private string FormatArcsecToDMS(double arcsec)
    {
        var sign = arcsec >= 0 ? "+" : "-";
        arcsec = Math.Abs(arcsec);

        var degrees = (int)(arcsec / 3600);
        var minutes = (int)((arcsec % 3600) / 60);
        var seconds = arcsec % 60;

        return degrees > 0
            ? $"{sign}{degrees}° {minutes:00}' {seconds:00.0}\""
            : minutes > 0
                ? $"{sign}{minutes}' {seconds:00.0}\""
                : $"{sign}{seconds:0.0}\"";
    }

    /// <summary>
    /// Uses the same split but always prints two-digit degrees and puts a space after the sign. For
    /// example, -1201.8 gives "- 00° 20' 01.8"".
    /// </summary>
    private string FormatArcsecConsistent(double arcsec)
    {
        var sign = arcsec >= 0 ? "+ " : "- ";
        arcsec = Math.Abs(arcsec);

        var degrees = (int)(arcsec / 3600);
        var minutes = (int)((arcsec % 3600) / 60);
        var seconds = arcsec % 60;

        // Always show degrees for consistent formatting: +00° 20' 01.8" or +00° 00' 11.5"
        return $"{sign}{degrees:00}° {minutes:00}' {seconds:00.0}\"";
    }

    /// <summary>
    /// The whole hours come from truncation, and minutes and seconds come from the fractional part.
    /// For example, 12.3456 h gives 12 h, 0.3456 × 60 = 20.736 gives 20 min, and 0.736 × 60 = 44.16
    /// gives "12:20:44.2".
    /// </summary>
    private string FormatRA(double raHours)
    {
        var hours = (int)raHours;
        var minutes = (int)((raHours - hours) * 60);
        var seconds = ((raHours - hours) * 60 - minutes) * 60;
        return $"{hours:D2}:{minutes:D2}:{seconds:00.0}";
    }

    /// <summary>
    /// The sign comes first, then the absolute value is split like FormatRA. For example, -23.5
    /// gives "-23°30'00.0"" with no spaces, unlike the separation formats.
    /// </summary>
    private string FormatDec(double decDegrees)
    {
        var sign = decDegrees >= 0 ? "+" : "-";
        var abs = Math.Abs(decDegrees);
        var degrees = (int)abs;
        var minutes = (int)((abs - degrees) * 60);
        var seconds = ((abs - degrees) * 60 - minutes) * 60;
        return $"{sign}{degrees:D2}°{minutes:D2}'{seconds:00.0}\"";
    }

    /// <summary>
    /// Formats RA and Dec offsets on their own, each with its own sign and padded fields. For
    /// example, 121.8 and -45 give "RA + 00° 02' 01.8" / DEC - 00° 00' 45.0"".
    /// </summary>
    private string FormatSeparation(double raArcsec, double decArcsec)
    {
        var raSign = raArcsec >= 0 ? "+ " : "- ";
        var decSign = decArcsec >= 0 ? "+ " : "- ";

        raArcsec = Math.Abs(raArcsec);
        decArcsec = Math.Abs(decArcsec);

        var raDegrees = (int)(raArcsec / 3600);
        var raMinutes = (int)((raArcsec % 3600) / 60);
        var raSeconds = raArcsec % 60;

        var decDegrees = (int)(decArcsec / 3600);
        var decMinutes = (int)((decArcsec % 3600) / 60);
        var decSeconds = decArcsec % 60;

        // Format: RA +00° 02' 01.8" (with padding)
        return $"RA {raSign}{raDegrees:00}° {raMinutes:00}' {raSeconds:00.0}\" / DEC {decSign}{decDegrees:00}° {decMinutes:00}' {decSeconds:00.0}\"";
    }

    /// <summary>
    /// Converts DateTime to the observatory timezone for display
    /// </summary>
    private DateTime ToObservatoryTime(DateTime inputTime)
    {
        // Passes ObservatoryTimezone through unchanged, so any handling of a null or unknown zone
        // is left to TimezoneHelper.
        return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }
}

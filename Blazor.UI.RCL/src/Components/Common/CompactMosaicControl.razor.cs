/*
 * Renders a compact mosaic settings panel as a hand-built Blazor render tree: an enable switch,
 * panel-count and overlap inputs, a rotator switch, a total panel count, an optional coordinates
 * list, and Export CSV and Finish buttons. Each input handler writes the new value to its own
 * parameter, raises the matching two-way binding callback, and then raises OnMosaicSettingsChanged
 * so the parent can react to any change through one hook. Panel coordinates are copied into
 * SimpleMosaicPanelList's own model on every render. A reference to that list is captured so
 * export can call it directly, with a parent callback as the fallback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// Compact mosaic control with colored panel coordinates display
    /// </summary>
    public class CompactMosaicControl : ApplicationComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Most of the render tree depends on this flag. When it is false, only the switch, an
        /// empty spacer and the Finish button render, and the coordinates list is not built.
        /// </summary>
        [Parameter] public bool EnableMosaic { get; set; } = false;
        [Parameter] public EventCallback<bool> EnableMosaicChanged { get; set; }

        [Parameter] public int PanelsX { get; set; } = 1;
        [Parameter] public EventCallback<int> PanelsXChanged { get; set; }

        [Parameter] public int PanelsY { get; set; } = 1;
        [Parameter] public EventCallback<int> PanelsYChanged { get; set; }

        /// <summary>
        /// The overlap input is limited to 0 to 80 by the Syncfusion box's Min and Max, not by this
        /// property.
        /// </summary>
        [Parameter] public int OverlapPercent { get; set; } = 10;
        [Parameter] public EventCallback<int> OverlapPercentChanged { get; set; }

        [Parameter] public bool UseRotator { get; set; } = false;
        [Parameter] public EventCallback<bool> UseRotatorChanged { get; set; }

        // Callback to notify the parent to resend settings when anything changes
        [Parameter] public EventCallback OnMosaicSettingsChanged { get; set; }

        // Callback to export mosaic as CSV
        [Parameter] public EventCallback OnExportMosaicCSV { get; set; }

        // Callback to finish mosaic settings
        [Parameter] public EventCallback OnMosaicSettingsFinished { get; set; }

        // Read-only panel coordinates for display
        [Parameter] public List<MosaicPanelInfo>? PanelCoordinates { get; set; }

        // Target coordinates for CSV export
        [Parameter] public double TargetRA { get; set; }
        [Parameter] public double TargetDec { get; set; }
        [Parameter] public double TargetPA { get; set; }
        
        // Additional context for CSV export
        [Parameter] public string? EquipmentName { get; set; }
        [Parameter] public string? TargetName { get; set; }
        /// <summary>
        /// EquipmentName, TargetName and this value are not used for display here. They are only
        /// passed on to SimpleMosaicPanelList, so they reach it only while the coordinates list is
        /// rendered.
        /// </summary>
        [Parameter] public Shared.Model.DTO.Scheduler.ScheduledTargetDto? ScheduledTarget { get; set; }

        /// <summary>
        /// The value is appended after a space to the root div's fixed classes, so the default
        /// empty string adds only a trailing space.
        /// </summary>
        [Parameter] public string CssClass { get; set; } = "";

        /// <summary>
        /// These are shared by all three numeric boxes and their labels, so changing them restyles
        /// the inputs together.
        /// </summary>
        private const string NumericCssClass = "w-full text-sm";
        private const string FieldLabelCssClass = "block text-xs text-gray-600 dark:text-gray-400 mb-1";

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position, not computed. Blazor's
        /// diff uses them to match frames between renders, so a new element needs an unused number.
        /// Reusing a number inside a conditional block would confuse that matching when
        /// EnableMosaic toggles.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "compact-mosaic-control bg-white/90 dark:bg-gray-800/90 rounded-lg border border-gray-200 dark:border-gray-600 p-3 " + CssClass);

            // Enable mosaic switch
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex items-center justify-center gap-2 mb-2");
            builder.OpenComponent<SfSwitch<bool>>(6);
            // Checked reads the parameter, and CheckedChanged goes through OnEnableMosaicChanged
            // instead of setting the value directly. That way one toggle updates local state, the
            // bound parent value and the general settings callback.
            builder.AddComponentParameter(7, "Checked", EnableMosaic);
            builder.AddComponentParameter(8, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnEnableMosaicChanged));
            builder.AddComponentParameter(9, "CssClass", "scale-90");
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n            ");
            builder.AddMarkupContent(11, "<label class=\"text-sm font-medium text-gray-700 dark:text-gray-300\">Enable Mosaic</label>");
            builder.CloseElement();
            builder.CloseElement();

            if (EnableMosaic)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "mb-3 space-y-3");

                // Panel counts
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "grid grid-cols-2 gap-3");

                builder.OpenElement(16, "div");
                builder.AddMarkupContent(17, $"<label class=\"{FieldLabelCssClass}\">Panels X</label>\n                    ");
                builder.OpenComponent<SfNumericTextBox<int>>(18);
                builder.AddComponentParameter(19, "Value", PanelsX);
                builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPanelsXChanged));
                builder.AddComponentParameter(21, "Min", 1);
                builder.AddComponentParameter(22, "Max", 30);
                builder.AddComponentParameter(23, "Step", 1);
                builder.AddComponentParameter(24, "Format", "n0");
                builder.AddComponentParameter(25, "CssClass", NumericCssClass);
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(26, "\n                ");

                builder.OpenElement(27, "div");
                builder.AddMarkupContent(28, $"<label class=\"{FieldLabelCssClass}\">Panels Y</label>\n                    ");
                builder.OpenComponent<SfNumericTextBox<int>>(29);
                builder.AddComponentParameter(30, "Value", PanelsY);
                builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPanelsYChanged));
                builder.AddComponentParameter(32, "Min", 1);
                builder.AddComponentParameter(33, "Max", 30);
                builder.AddComponentParameter(34, "Step", 1);
                builder.AddComponentParameter(35, "Format", "n0");
                builder.AddComponentParameter(36, "CssClass", NumericCssClass);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                builder.AddMarkupContent(37, "\n\n            ");

                // Overlap and rotator
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "grid grid-cols-2 gap-3");

                builder.OpenElement(40, "div");
                builder.AddMarkupContent(41, $"<label class=\"{FieldLabelCssClass}\">Overlap %</label>\n                    ");
                builder.OpenComponent<SfNumericTextBox<int>>(42);
                builder.AddComponentParameter(43, "Value", OverlapPercent);
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<int>(this, OnOverlapPercentChanged));
                builder.AddComponentParameter(45, "Min", 0);
                builder.AddComponentParameter(46, "Max", 80);
                builder.AddComponentParameter(47, "Step", 1);
                builder.AddComponentParameter(48, "Format", "n0");
                builder.AddComponentParameter(49, "CssClass", NumericCssClass);
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(50, "\n                ");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "flex items-center justify-center mt-4");
                builder.OpenComponent<SfSwitch<bool>>(53);
                builder.AddComponentParameter(54, "Checked", UseRotator);
                builder.AddComponentParameter(55, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnUseRotatorChanged));
                builder.AddComponentParameter(56, "CssClass", "scale-75");
                builder.CloseComponent();
                builder.AddMarkupContent(57, "\n                    ");
                builder.AddMarkupContent(58, "<label class=\"text-xs text-gray-600 dark:text-gray-400 ml-1\">Use Rotator</label>");
                builder.CloseElement();

                builder.CloseElement();

                builder.AddMarkupContent(59, "\n\n            ");

                // Total panel count
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "bg-gray-50 dark:bg-gray-700 rounded-lg px-3 py-2");
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "text-xs text-gray-600 dark:text-gray-400 text-center");
                builder.AddMarkupContent(64, "\n                    Total Panels: ");
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "font-medium text-gray-900 dark:text-white");
                // The total is computed on each render from the current counts. For example, 3 × 2
                // gives 6; at the input maximum of 30 × 30 it is 900.
                builder.AddContent(67, PanelsX * PanelsY);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // The list needs all three conditions. A null or empty PanelCoordinates skips the
            // whole block, heading included, even when mosaic is enabled.
            if (EnableMosaic && PanelCoordinates != null && PanelCoordinates.Any())
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "mb-3");
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "bg-gray-50 dark:bg-gray-700 rounded-lg p-2");
                builder.AddMarkupContent(72, "<h4 class=\"text-xs font-medium text-gray-900 dark:text-white mb-2\">Panel Coordinates</h4>\n                ");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "max-h-40 overflow-y-auto");
                builder.OpenComponent<SimpleMosaicPanelList>(75);
                // A new converted list is built on every render, so the child always receives a
                // fresh collection rather than the parent's objects.
                builder.AddComponentParameter(76, "PanelCoordinates", ConvertToSimpleMosaicPanelInfoList());
                builder.AddComponentParameter(77, "MosaicPanelsX", PanelsX);
                builder.AddComponentParameter(78, "EquipmentName", EquipmentName);
                builder.AddComponentParameter(79, "TargetName", TargetName);
                builder.AddComponentParameter(80, "ScheduledTarget", ScheduledTarget);
                // The field is assigned when the list component renders. If export is clicked
                // before any list has rendered, the field is still null and ExportMosaicCSV uses
                // the parent callback.
                builder.AddComponentReferenceCapture(81, component => _simpleMosaicPanelList = (SimpleMosaicPanelList)component);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Action buttons
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "flex items-center justify-between gap-3");
            // When mosaic is off, a flex-1 spacer div takes the export button's place. Together
            // with justify-between, this keeps the Finish button on the right in both states.
            if (EnableMosaic)
            {
                builder.OpenComponent<SfButton>(84);
                builder.AddComponentParameter(85, "CssClass", "e-outline e-small flex-1");
                builder.AddComponentParameter(86, "IconCss", "e-icons e-download");
                // The callback is typed for MouseEventArgs, but ExportMosaicCSV takes no
                // arguments, so the click details are discarded.
                builder.AddComponentParameter(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportMosaicCSV));
                builder.AddComponentParameter(88, "Title", "Export mosaic coordinates to CSV");
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(90, "\n                Export CSV\n            ")));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(91, "<div class=\"flex-1\"></div>");
            }
            // Finish renders whether or not mosaic is enabled, so the settings can be closed even
            // with mosaic off.
            builder.OpenComponent<SfButton>(92);
            builder.AddComponentParameter(93, "CssClass", "e-success e-round !p-2 !min-w-0 w-16 h-10");
            builder.AddComponentParameter(94, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishMosaicSettings));
            builder.AddComponentParameter(96, "Title", "Finish mosaic settings");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(97, "\n\n");
            // The style block is emitted inline with each instance. Its selectors are all prefixed
            // with .compact-mosaic-control, so they only reach Syncfusion inputs and buttons
            // inside this control. The media query raises touch targets to 36px on screens up to
            // 640px wide.
            builder.AddMarkupContent(98,
                "<style>\n" +
                "    .compact-mosaic-control .e-numerictextbox {\n" +
                "        font-size: 0.875rem !important;\n" +
                "    }\n" +
                "    \n" +
                "    .compact-mosaic-control .e-input-group {\n" +
                "        border-radius: 6px !important;\n" +
                "    }\n" +
                "    \n" +
                "    /* Make controls more touch-friendly on small screens */\n" +
                "    @media (max-width: 640px) {\n" +
                "        .compact-mosaic-control .e-btn {\n" +
                "            min-height: 36px !important;\n" +
                "        }\n" +
                "        \n" +
                "        .compact-mosaic-control .e-numerictextbox {\n" +
                "            min-height: 36px !important;\n" +
                "        }\n" +
                "    }\n" +
                "</style>");
        }

        // Convert CompactMosaicControl.MosaicPanelInfo to SimpleMosaicPanelList.MosaicPanelInfo
        private List<SimpleMosaicPanelList.MosaicPanelInfo>? ConvertToSimpleMosaicPanelInfoList()
        {
            // A null source yields null, while an empty list yields an empty list. Render only
            // calls this after checking the list is non-null and non-empty.
            if (PanelCoordinates == null)
                return null;
                
            // Each panel becomes a new SimpleMosaicPanelList.MosaicPanelInfo with four fields
            // copied one by one. A field added to either model will not reach the list unless it
            // is also copied here.
            return PanelCoordinates.Select(p => new SimpleMosaicPanelList.MosaicPanelInfo
            {
                PanelNumber = p.PanelNumber,
                RA = p.RA,
                Dec = p.Dec,
                PA = p.PA
            }).ToList();
        }

        /// <summary>
        /// The local value is set first so this component's next render shows the change even when
        /// the parent does not bind EnableMosaicChanged. The binding callback is awaited before the
        /// general settings callback, so a bound parent has already stored the new value when it is
        /// told to resend settings.
        /// </summary>
        private async Task OnEnableMosaicChanged(bool value)
        {
            EnableMosaic = value;
            if (EnableMosaicChanged.HasDelegate)
            {
                await EnableMosaicChanged.InvokeAsync(value);
            }
            await OnMosaicSettingsChangedInternal();
        }

        /// <summary>
        /// This follows the same order as OnEnableMosaicChanged: local value, then PanelsXChanged,
        /// then the shared settings callback. The value arrives from a box limited to 1 to 30.
        /// </summary>
        private async Task OnPanelsXChanged(int value)
        {
            PanelsX = value;
            if (PanelsXChanged.HasDelegate)
            {
                await PanelsXChanged.InvokeAsync(value);
            }
            await OnMosaicSettingsChangedInternal();
        }

        /// <summary>
        /// This mirrors OnPanelsXChanged for the vertical count, with the same 1 to 30 input bounds
        /// and the same callback order.
        /// </summary>
        private async Task OnPanelsYChanged(int value)
        {
            PanelsY = value;
            if (PanelsYChanged.HasDelegate)
            {
                await PanelsYChanged.InvokeAsync(value);
            }
            await OnMosaicSettingsChangedInternal();
        }

        /// <summary>
        /// This takes the overlap percentage from the 0 to 80 box and then raises
        /// OverlapPercentChanged followed by the shared settings notification.
        /// </summary>
        private async Task OnOverlapPercentChanged(int value)
        {
            OverlapPercent = value;
            if (OverlapPercentChanged.HasDelegate)
            {
                await OverlapPercentChanged.InvokeAsync(value);
            }
            await OnMosaicSettingsChangedInternal();
        }

        /// <summary>
        /// This follows the same pattern for the rotator switch. The switch only renders while
        /// mosaic is enabled, so this handler runs only in that state.
        /// </summary>
        private async Task OnUseRotatorChanged(bool value)
        {
            UseRotator = value;
            if (UseRotatorChanged.HasDelegate)
            {
                await UseRotatorChanged.InvokeAsync(value);
            }
            await OnMosaicSettingsChangedInternal();
        }

        /// <summary>
        /// All five input handlers funnel through here, so the parent gets a single
        /// OnMosaicSettingsChanged for any setting change. Without a listener it does nothing.
        /// </summary>
        private async Task OnMosaicSettingsChangedInternal()
        {
            if (OnMosaicSettingsChanged.HasDelegate)
            {
                await OnMosaicSettingsChanged.InvokeAsync();
            }
        }

        // Reference to SimpleMosaicPanelList for CSV export
        private SimpleMosaicPanelList? _simpleMosaicPanelList;

        /// <summary>
        /// The captured list component takes priority for export. The parent's OnExportMosaicCSV is
        /// used only when no list reference has been set, and if neither exists the click does
        /// nothing.
        /// </summary>
        private async Task ExportMosaicCSV()
        {
            if (_simpleMosaicPanelList != null)
            {
                await _simpleMosaicPanelList.ExportToCSV();
            }
            else
            {
                // Fallback to parent callback if list component not available
                if (OnExportMosaicCSV.HasDelegate)
                {
                    await OnExportMosaicCSV.InvokeAsync();
                }
            }
        }

        /// <summary>
        /// Finishing only notifies the parent and changes no state here. Whatever closing or saving
        /// happens is up to the OnMosaicSettingsFinished handler.
        /// </summary>
        private async Task FinishMosaicSettings()
        {
            if (OnMosaicSettingsFinished.HasDelegate)
            {
                await OnMosaicSettingsFinished.InvokeAsync();
            }
        }

        // Mosaic panel information model (simple class for display)
        public class MosaicPanelInfo
        {
            /// <summary>
            /// These four properties are the ones ConvertToSimpleMosaicPanelInfoList copies into
            /// the list's own model. The shown code gives them no units, and PanelNumber is passed
            /// through unchanged without being checked or renumbered.
            /// </summary>
            public int PanelNumber { get; set; }
        public double RA { get; set; }
        public double Dec { get; set; }
        public double PA { get; set; }
        }
    }
}

/*
 * Renders a modal dialog through hand-written render-tree code. The dialog shows the telescope
 * status monitor's state, exports a session to a sync directory for offline use, and lets the user
 * start, stop or run one pass of the status-file monitor. The parent controls visibility through
 * the Visible and VisibleChanged pair. OnParametersSet copies Visible into _isVisible and, while
 * the dialog is open, pulls a fresh MonitoringStatus, which can also overwrite _syncDirectory. The
 * button handlers pass the current _syncDirectory and _selectedExportMode to the export and
 * monitor services, then either refresh the status or store an ExportResult for the next render to
 * show. The _exporting and _processing flags disable their buttons while a call is running.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.TelescopeSync;
using Shared.Services.TelescopeSync.Interfaces;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazor.UI.RCL.Components.Client
{
    /// <summary>
    /// Builds all markup in BuildRenderTree instead of a Razor template, so every element and
    /// component is opened and closed by hand, and each Open must be matched by its Close in the
    /// same branch.
    /// </summary>
    public class TelescopeSyncManagerDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Resolved by dependency injection. Only the Close button text is localized here; the
        /// other labels are literal strings.
        /// </summary>
        [Inject] private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = default!;
        /// <summary>
        /// Supplies both the status snapshot read by RefreshStatus and the start, stop and process
        /// operations.
        /// </summary>
        [Inject] private ITelescopeStatusMonitorService MonitorService { get; set; } = default!;
        [Inject] private ITelescopeSessionExportService ExportService { get; set; } = default!;

        [Parameter] public bool Visible { get; set; }
        /// <summary>
        /// Raised whenever the dialog closes itself, so the parent's bound value matches
        /// _isVisible.
        /// </summary>
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

        /// <summary>
        /// Local copy of Visible that the SfDialog binds to. It lets the dialog close itself before
        /// the parent re-renders.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// True only while ExportSession awaits the export service. It disables the Export button
        /// and shows the spinner text.
        /// </summary>
        private bool _exporting;
        /// <summary>
        /// True only while ProcessPendingFiles awaits the monitor service. It disables the Process
        /// Pending Files button.
        /// </summary>
        private bool _processing;
        private TelescopeExportMode _selectedExportMode = TelescopeExportMode.ScheduledTargets;
        /// <summary>
        /// Starting value. RefreshStatus replaces it with the monitored directory whenever the
        /// monitor reports one.
        /// </summary>
        private string _syncDirectory = @"C:\ProgramData\AstroManager\Sync";

        /// <summary>
        /// Feeds the export-mode dropdown in this order. Mode is the value the list binds to, and
        /// Name and Description are shown by the item template.
        /// </summary>
        private List<ExportModeOption> _exportModeOptions = new()
        {
            new() { Mode = TelescopeExportMode.ScheduledTargets, Name = "Scheduled Targets (Recommended)", Description = "Client calculates next target - flexible, adapts to delays" },
            new() { Mode = TelescopeExportMode.PreCalculatedSchedule, Name = "Pre-Calculated Schedule", Description = "Simple follow-the-plan operation" }
        };

        /// <summary>
        /// Null hides the result box. ExportSession clears it at the start of every export, so an
        /// earlier result never shows during a new run.
        /// </summary>
        private ExportResult? _exportResult;
        /// <summary>
        /// Null until the first RefreshStatus. The render code reads it with null-conditional
        /// access, so null displays as Inactive with an empty file count.
        /// </summary>
        private MonitoringStatus? _monitoringStatus;

        /// <summary>
        /// Hosts the dialog's header, content and buttons inside an SfDialog. Its VisibleChanged
        /// callback updates _isVisible first and then notifies the parent, so closing through the
        /// close icon reaches a bound parent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "900px");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", true);
            builder.AddComponentParameter(4, "Visible", _isVisible);
            builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { _isVisible = value; await VisibleChanged.InvokeAsync(value); }));
            // A nested RenderFragment gets its own builder, so its sequence numbers start again at
            // 0 without clashing with the outer ones.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(0);
                // Method groups are cast to RenderFragment so the templates component calls them
                // when it renders its slots.
                dialog.AddComponentParameter(1, "Header", (RenderFragment)RenderHeader);
                dialog.AddComponentParameter(2, "Content", (RenderFragment)RenderContent);
                dialog.CloseComponent();
                dialog.OpenComponent<DialogButtons>(3);
                dialog.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderButtons);
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"flex items-center gap-2\"><span class=\"e-icons e-sync text-xl\"></span>\n<span class=\"font-semibold\">Telescope Offline Sync Manager</span></div>");
        }

        /// <summary>
        /// Each section is wrapped in its own region, giving it a separate sequence-number space.
        /// That is why every section method can start numbering at 0.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-4");

            builder.OpenRegion(2);
            RenderMonitoringSection(builder);
            builder.CloseRegion();

            builder.OpenRegion(3);
            RenderExportSection(builder);
            builder.CloseRegion();

            builder.OpenRegion(4);
            RenderManualSyncSection(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows whether monitoring is active, the total files processed and, when known, the
        /// monitored directory.
        /// </summary>
        private void RenderMonitoringSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-6");
            builder.AddMarkupContent(2, "<h3 class=\"text-lg font-semibold mb-3\">Monitoring Status</h3>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid grid-cols-2 gap-4");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "bg-gray-50 dark:bg-gray-800 rounded-lg p-3");
            builder.AddMarkupContent(7, "<div class=\"text-sm text-gray-600 dark:text-gray-400\">Status</div>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "text-lg font-semibold");
            // A missing status is treated the same as not monitoring.
            if (_monitoringStatus?.IsMonitoring ?? false)
            {
                // The two branches use different region numbers, so the diff sees Active and
                // Inactive as separate content rather than patching one into the other.
                builder.OpenRegion(10);
                RenderIconLabel(builder, "span", "inline-flex items-center gap-1 text-green-600 dark:text-green-400", "dot", "h-2.5 w-2.5", "Active");
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(11);
                RenderIconLabel(builder, "span", "inline-flex items-center gap-1 text-gray-600 dark:text-gray-400", "circle", "h-2.5 w-2.5", "Inactive");
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "bg-gray-50 dark:bg-gray-800 rounded-lg p-3");
            builder.AddMarkupContent(14, "<div class=\"text-sm text-gray-600 dark:text-gray-400\">Files Processed</div>");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-lg font-semibold");
            // When there is no status this adds null, which renders no text.
            builder.AddContent(17, _monitoringStatus?.FilesProcessedTotal);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The directory row appears only when the status reports a directory, so a null
            // directory leaves no empty row.
            if (_monitoringStatus?.MonitoredDirectory != null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "mt-2 text-sm text-gray-600 dark:text-gray-400");
                builder.AddMarkupContent(20, "Directory: ");
                builder.OpenElement(21, "code");
                builder.AddAttribute(22, "class", "bg-gray-200 dark:bg-gray-700 px-2 py-1 rounded");
                builder.AddContent(23, _monitoringStatus.MonitoredDirectory);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Holds the export controls: mode, sync directory, the Export button, and the outcome of
        /// the last export.
        /// </summary>
        private void RenderExportSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-6");
            builder.AddMarkupContent(2, "<h3 class=\"text-lg font-semibold mb-3\">Export Session for Offline Use</h3>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "space-y-4");

            builder.OpenElement(5, "div");
            builder.AddMarkupContent(6, "<label class=\"e-form-label\">Export Mode</label>");
            // The first type argument is the bound value type and the second is the item type, so
            // Value and ValueChanged carry a TelescopeExportMode rather than an option object.
            builder.OpenComponent<SfDropDownList<TelescopeExportMode, ExportModeOption>>(7);
            builder.AddComponentParameter(8, "DataSource", (IEnumerable<ExportModeOption>)_exportModeOptions);
            builder.AddComponentParameter(9, "CssClass", "w-full");
            builder.AddComponentParameter(10, "Value", _selectedExportMode);
            // Together with ValueExpression this is the manual form of two-way binding. The
            // selection is stored in _selectedExportMode and read when the export runs.
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<TelescopeExportMode>(this, value => { _selectedExportMode = value; }));
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<TelescopeExportMode>>)(() => _selectedExportMode));
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(dropDown =>
            {
                // The strings "Mode" and "Name" must match ExportModeOption property names;
                // renaming those properties would break the mapping without a compile error.
                dropDown.OpenComponent<DropDownListFieldSettings>(0);
                dropDown.AddComponentParameter(1, "Value", "Mode");
                dropDown.AddComponentParameter(2, "Text", "Name");
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListTemplates<ExportModeOption>>(3);
                // Each list item shows the option's Name in bold with its Description underneath.
                dropDown.AddComponentParameter(4, "ItemTemplate", (RenderFragment<ExportModeOption>)(option => item =>
                {
                    item.OpenElement(0, "div");
                    item.OpenElement(1, "div");
                    item.AddAttribute(2, "class", "font-semibold");
                    item.AddContent(3, option.Name);
                    item.CloseElement();
                    item.OpenElement(4, "div");
                    item.AddAttribute(5, "class", "text-xs text-gray-600");
                    item.AddContent(6, option.Description);
                    item.CloseElement();
                    item.CloseElement();
                }));
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddMarkupContent(15, "<label class=\"e-form-label\">Sync Directory</label>");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "flex gap-2");
            builder.OpenComponent<SfTextBox>(18);
            builder.AddComponentParameter(19, "Placeholder", @"C:\ProgramData\AstroManager\Sync");
            builder.AddComponentParameter(20, "CssClass", "flex-1");
            builder.AddComponentParameter(21, "Value", _syncDirectory);
            // Typed text updates _syncDirectory, which is the folder used by export, manual
            // processing and Start Monitoring.
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _syncDirectory = value; }));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => _syncDirectory));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(24);
            builder.AddComponentParameter(25, "IconCss", "e-icons e-folder-open");
            builder.AddComponentParameter(26, "CssClass", "e-outline");
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BrowseDirectory));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "flex gap-2");
            builder.OpenComponent<SfButton>(30);
            builder.AddComponentParameter(31, "Content", "Export Session");
            builder.AddComponentParameter(32, "IconCss", "e-icons e-export");
            builder.AddComponentParameter(33, "IsPrimary", true);
            // Disabling the button while an export runs stops a second click from starting a
            // parallel export.
            builder.AddComponentParameter(34, "Disabled", _exporting);
            builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportSession));
            builder.CloseComponent();
            if (_exporting)
            {
                builder.AddMarkupContent(36, "<span class=\"flex items-center text-sm text-gray-600\"><span class=\"e-icons e-spinner e-spin mr-2\"></span>\nExporting...\n</span>");
            }
            builder.CloseElement();

            // Shows the outcome of the latest export. The styling and content come from Success.
            if (_exportResult != null)
            {
                var resultCss = _exportResult.Success
                    ? "bg-green-50 border-green-200 text-green-800 dark:bg-green-900/20 dark:border-green-800 dark:text-green-200"
                    : "bg-red-50 border-red-200 text-red-800 dark:bg-red-900/20 dark:border-red-800 dark:text-red-200";

                builder.OpenElement(37, "div");
                // The success or failure colour classes are joined with shared border and padding
                // classes.
                builder.AddAttribute(38, "class", resultCss + " border rounded-lg p-3");
                if (_exportResult.Success)
                {
                    builder.OpenRegion(39);
                    RenderIconLabel(builder, "div", "mb-1 inline-flex items-center gap-1 font-semibold", "check", "h-4 w-4", "Export Successful");
                    builder.CloseRegion();
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "text-sm");
                    builder.AddMarkupContent(42, "Exported ");
                    // For example, a result with TargetCount 12 renders "Exported 12 targets to:"
                    // followed by ExportDirectory in a code block.
                    builder.AddContent(43, _exportResult.TargetCount);
                    builder.AddMarkupContent(44, " targets to:<br>\n");
                    builder.OpenElement(45, "code");
                    builder.AddAttribute(46, "class", "bg-white dark:bg-gray-800 px-2 py-1 rounded mt-1 inline-block");
                    builder.AddContent(47, _exportResult.ExportDirectory);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenRegion(48);
                    RenderIconLabel(builder, "div", "mb-1 inline-flex items-center gap-1 font-semibold", "x", "h-4 w-4", "Export Failed");
                    builder.CloseRegion();
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "text-sm");
                    // Shows the service's error text. An exception thrown by the service never
                    // reaches here, because _exportResult stays null in that case.
                    builder.AddContent(51, _exportResult.ErrorMessage);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Offers a one-off processing pass plus a Start or Stop button that depends on the current
        /// monitoring state.
        /// </summary>
        private void RenderManualSyncSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-4");
            builder.AddMarkupContent(2, "<h3 class=\"text-lg font-semibold mb-3\">Manual Sync</h3>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex gap-2");
            builder.OpenComponent<SfButton>(5);
            builder.AddComponentParameter(6, "Content", "Process Pending Files");
            builder.AddComponentParameter(7, "IconCss", "e-icons e-refresh");
            builder.AddComponentParameter(8, "Disabled", _processing);
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ProcessPendingFiles));
            builder.CloseComponent();
            // The button flips only after RefreshStatus re-reads the status, which StartMonitoring
            // and StopMonitoring do once their service call finishes.
            if (_monitoringStatus?.IsMonitoring ?? false)
            {
                builder.OpenComponent<SfButton>(10);
                builder.AddComponentParameter(11, "Content", "Stop Monitoring");
                builder.AddComponentParameter(12, "IconCss", "e-icons e-stop");
                builder.AddComponentParameter(13, "CssClass", "e-warning");
                builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopMonitoring));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SfButton>(15);
                builder.AddComponentParameter(16, "Content", "Start Monitoring");
                builder.AddComponentParameter(17, "IconCss", "e-icons e-play");
                builder.AddComponentParameter(18, "CssClass", "e-success");
                builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartMonitoring));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders a single localized Close button in the dialog footer.
        /// </summary>
        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DialogButton>(0);
            builder.AddComponentParameter(1, "Content", (string)localizer["Close"]);
            // This hides the dialog and tells the parent through VisibleChanged.
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { _isVisible = false; await VisibleChanged.InvokeAsync(false); }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits sequence numbers 0 to 5. Every caller wraps it in its own region so these numbers
        /// do not collide with the caller's.
        /// </summary>
        private static void RenderIconLabel(RenderTreeBuilder builder, string elementName, string cssClass, string iconName, string iconCss, string text)
        {
            builder.OpenElement(0, elementName);
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenComponent<UiIcon>(2);
            builder.AddComponentParameter(3, "Name", iconName);
            builder.AddComponentParameter(4, "CssClass", iconCss);
            builder.CloseComponent();
            builder.AddContent(5, text);
            builder.CloseElement();
        }

        /// <summary>
        /// The parent's Visible value is copied on every parameter set. Closing from inside
        /// changes _isVisible and raises VisibleChanged, so a parent that binds Visible stays in
        /// step.
        /// </summary>
        protected override void OnParametersSet()
        {
            _isVisible = Visible;
            if (_isVisible)
            {
                // This runs on every parameter set while the dialog is open. Any parent re-render
                // therefore re-reads the status and can replace a directory the user typed with
                // the monitored one.
                RefreshStatus();
            }
        }

        /// <summary>
        /// Reads the status synchronously. A reported monitored directory becomes the sync
        /// directory, so export and processing default to the folder being watched.
        /// </summary>
        private void RefreshStatus()
        {
            _monitoringStatus = MonitorService.GetMonitoringStatus();
            if (_monitoringStatus.MonitoredDirectory != null)
            {
                _syncDirectory = _monitoringStatus.MonitoredDirectory;
            }
        }

        /// <summary>
        /// Sets the busy flag and clears the old result, then calls StateHasChanged before the
        /// await so the spinner and disabled button appear while the export runs.
        /// </summary>
        private async Task ExportSession()
        {
            _exporting = true;
            _exportResult = null;
            StateHasChanged();

            try
            {
                // A new Guid is generated per click, so every export is sent as a distinct session
                // id.
                var sessionId = Guid.NewGuid();
                _exportResult = await ExportService.ExportSessionToDirectoryAsync(
                    sessionId,
                    _syncDirectory,
                    _selectedExportMode
                );
            }
            finally
            {
                // The finally block re-enables the button even if the service throws. The
                // exception still propagates, and _exportResult stays null.
                _exporting = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Runs one processing pass over the sync directory, showing the busy state while it awaits
        /// the service.
        /// </summary>
        private async Task ProcessPendingFiles()
        {
            _processing = true;
            StateHasChanged();

            try
            {
                await MonitorService.ProcessPendingStatusFilesAsync(_syncDirectory);
            }
            finally
            {
                _processing = false;
                // Refreshing in the finally block updates Files Processed and the monitoring state
                // even when processing fails.
                RefreshStatus();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Has no busy flag. After the awaited call, RefreshStatus updates the state, and the event
        /// callback's completion triggers the re-render that swaps the button.
        /// </summary>
        private async Task StartMonitoring()
        {
            await MonitorService.StartMonitoringAsync(_syncDirectory);
            RefreshStatus();
        }

        /// <summary>
        /// Mirrors StartMonitoring: stop, re-read the status, then let the callback completion
        /// re-render.
        /// </summary>
        private async Task StopMonitoring()
        {
            await MonitorService.StopMonitoringAsync();
            RefreshStatus();
        }

        private void BrowseDirectory()
        {
        }

        /// <summary>
        /// Binds the dropdown's item values. The property names are referenced by string in
        /// DropDownListFieldSettings.
        /// </summary>
        private class ExportModeOption
        {
            public TelescopeExportMode Mode { get; set; }
            public string Name { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
        }
    }
}

/*
 * Renders a cloud service workspace with a header, a strip of four section tabs, a calibration
 * manager and a modal settings dialog. Clicking a tab stores the chosen section in one field. That
 * field sets each tab's styling and its aria-selected state, and its name is passed to the manager
 * as the requested tab. A second flag opens and closes the settings dialog. The header button sets
 * this flag, and the dialog's close button and its VisibleChanged callback clear it.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.AImage;

/// <summary>
/// Holds all state in two private fields and rebuilds the whole tree from them on each render.
/// </summary>
public class CloudServiceWorkspace : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Starts on Storage, so the first render highlights the Storage tab and asks the manager for
    /// the "Storage" tab.
    /// </summary>
    private CloudServiceWorkspaceSection _activeSection = CloudServiceWorkspaceSection.Storage;
    /// <summary>
    /// False until the header button is clicked, so the dialog starts hidden.
    /// </summary>
    private bool _showSettingsDialog;

    /// <summary>
    /// Blazor's diff matches frames across renders by the fixed sequence numbers given to each
    /// builder call. Reordering or reusing them can make it rebuild or mismatch elements instead of
    /// updating attributes in place.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "space-y-5");
        __builder.OpenElement(2, "section");
        __builder.AddAttribute(3, "class", "am-card am-card--hero overflow-hidden");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class",
            "am-card__header am-card__header--compact !items-start !justify-between gap-4");
        __builder.AddMarkupContent(6,
            "<div class=\"min-w-0 flex-1\"><h2 class=\"am-card__title am-card__title--workspace\">Cloud Service</h2></div>\n            ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "flex shrink-0 flex-wrap justify-end gap-2 self-end sm:self-start");
        __builder.OpenElement(9, "button");
        __builder.AddAttribute(10, "type", "button");
        __builder.AddAttribute(11, "class", "am-action-btn");
        // OpenSettingsDialog only sets the flag. The callback is created with this component as
        // receiver, so Blazor re-renders after the handler runs, and the new Visible value then
        // reaches the dialog.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(12, "onclick",
            (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenSettingsDialog)));
        __builder.AddMarkupContent(13,
            "<span class=\"inline-flex items-center gap-2\"><span class=\"e-icons e-settings text-sm\" aria-hidden=\"true\"></span>\n                        <span>Cloud Settings</span></span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\n        ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "px-3 pb-3 sm:px-4");
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "am-images-workspace-tabs");
        __builder.AddAttribute(19, "role", "tablist");
        __builder.AddAttribute(20, "aria-label", "Cloud Service workspace");
        __builder.OpenElement(21, "button");
        // Class and aria-selected both come from _activeSection, so exactly one tab shows as
        // active. A new section needs both an enum member and a matching button block like this
        // one.
        __builder.AddAttribute(22, "class", GetSectionButtonClass(CloudServiceWorkspaceSection.Storage));
        __builder.AddAttribute(23, "role", "tab");
        __builder.AddAttribute(24, "aria-selected", _activeSection == CloudServiceWorkspaceSection.Storage);
        // Assigning the field is enough. The re-render that follows the click restyles the tabs
        // and passes the new tab name to CloudCalibrationManager.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(25, "onclick",
            (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => { _activeSection = CloudServiceWorkspaceSection.Storage; })));
        __builder.AddMarkupContent(26,
            "<span class=\"e-icons e-folder am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n                    ");
        __builder.AddMarkupContent(27, "<span class=\"am-images-workspace-tab-label\">Storage</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\n                ");
        __builder.OpenElement(29, "button");
        __builder.AddAttribute(30, "class", GetSectionButtonClass(CloudServiceWorkspaceSection.Exports));
        __builder.AddAttribute(31, "role", "tab");
        __builder.AddAttribute(32, "aria-selected", _activeSection == CloudServiceWorkspaceSection.Exports);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(33, "onclick",
            (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => { _activeSection = CloudServiceWorkspaceSection.Exports; })));
        __builder.AddMarkupContent(34,
            "<span class=\"e-icons e-download am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n                    ");
        __builder.AddMarkupContent(35, "<span class=\"am-images-workspace-tab-label\">Exports</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(36, "\n                ");
        __builder.OpenElement(37, "button");
        __builder.AddAttribute(38, "class", GetSectionButtonClass(CloudServiceWorkspaceSection.Masters));
        __builder.AddAttribute(39, "role", "tab");
        __builder.AddAttribute(40, "aria-selected", _activeSection == CloudServiceWorkspaceSection.Masters);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(41, "onclick",
            (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => { _activeSection = CloudServiceWorkspaceSection.Masters; })));
        __builder.AddMarkupContent(42,
            "<span class=\"e-icons e-image am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n                    ");
        __builder.AddMarkupContent(43, "<span class=\"am-images-workspace-tab-label\">Masters</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n                ");
        __builder.OpenElement(45, "button");
        __builder.AddAttribute(46, "class",
            GetSectionButtonClass(CloudServiceWorkspaceSection.Calibration));
        __builder.AddAttribute(47, "role", "tab");
        __builder.AddAttribute(48, "aria-selected", _activeSection == CloudServiceWorkspaceSection.Calibration);
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(49, "onclick",
            (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    () => { _activeSection = CloudServiceWorkspaceSection.Calibration; })));
        __builder.AddMarkupContent(50,
            "<span class=\"e-icons e-circle-check am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n                    ");
        __builder.AddMarkupContent(51, "<span class=\"am-images-workspace-tab-label\">Calibration</span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(52, "\n\n    ");
        // The manager's own tab strip and service summary are turned off. The buttons above are
        // then the only way to switch sections here, and the summary appears only inside the
        // settings dialog.
        __builder.OpenComponent<Settings.Storage.CloudCalibrationManager>(53);
        // Passes the enum member's name as text. For example, Masters becomes "Masters", so
        // renaming a member changes the value the manager receives.
        __builder.AddComponentParameter(54, "RequestedAdminTab",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(GetRequestedAdminTab()));
        __builder.AddComponentParameter(55, "ShowAdminTabStrip",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(56, "ShowServiceSummarySection",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(57, "\n\n");
        // The dialog is modal and attached to body, with its built-in close icon off. Closing is
        // handled by the custom button in the header template.
        __builder.OpenComponent<SfDialog>(58);
        __builder.AddComponentParameter(59, "Target", "body");
        __builder.AddComponentParameter(60, "IsModal",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        // The CSS min() keeps the dialog at 96% of the viewport width on narrow screens and caps
        // it at 1100px on wide ones.
        __builder.AddComponentParameter(61, "Width", "min(96vw, 1100px)");
        __builder.AddComponentParameter(62, "ShowCloseIcon",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(63, "CssClass",
            "x-form-dialog am-dialog am-settings-dialog cloud-service-workspace-settings-dialog");
        // Visible and VisibleChanged form a two-way binding. When the dialog changes its own
        // visibility, the callback writes the new value back to _showSettingsDialog so later
        // renders do not push a stale value.
        __builder.AddComponentParameter(64, "Visible",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_showSettingsDialog));
        __builder.AddComponentParameter(65, "VisibleChanged",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                .TypeCheck<
                    Microsoft.AspNetCore.Components.EventCallback<bool>>(
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this,
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                            .CreateInferredEventCallback<
                                bool>(this,
                                (bool __value) => _showSettingsDialog = __value,
                                _showSettingsDialog))));
        // DialogTemplates splits the dialog body into a Header fragment and a Content fragment.
        // Each is built with a nested builder that has its own sequence numbers.
        __builder.AddAttribute(66, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DialogTemplates>(67);
            __builder2.AddAttribute(68, "Header", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(69, "div");
                __builder3.AddAttribute(70, "class",
                    "am-settings-dialog__header flex items-center justify-between gap-4");
                __builder3.AddMarkupContent(71,
                    "<div class=\"min-w-0\"><h2 class=\"am-dialog-title am-settings-dialog__title mb-0\">Cloud Service</h2>\n                    <p class=\"mt-1 text-sm text-slate-500 dark:text-slate-400\">Tier, quota, and billing access without leaving the workspace.</p></div>\n                ");
                __builder3.OpenElement(72, "button");
                __builder3.AddAttribute(73, "type", "button");
                __builder3.AddAttribute(74, "class", "am-popup-shell__close");
                // Clears the flag through CloseSettingsDialog. The dialog then hides on the
                // re-render that follows the click.
                __builder3.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(75, "onclick",
                    (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<
                        Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSettingsDialog)));
                __builder3.AddAttribute(76, "aria-label", "Close");
                __builder3.AddMarkupContent(77, "<span class=\"e-icons e-close\" aria-hidden=\"true\"></span>");
                __builder3.CloseElement();
                __builder3.CloseElement();
            }));
            __builder2.AddAttribute(78, "Content", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                // The workspace shortcut is off, since the summary is already shown from within
                // the workspace.
                __builder3.OpenComponent<Settings.Storage.CloudServiceSettingsSummary>(79);
                __builder3.AddComponentParameter(80, "ShowWorkspaceShortcut",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Compares the given section with the active one and adds am-tab-button--active only on a
    /// match. For example, when Exports is active, GetSectionButtonClass(Exports) includes the
    /// active class and GetSectionButtonClass(Storage) does not. The other three classes are the
    /// same in both branches.
    /// </summary>
    private string GetSectionButtonClass(CloudServiceWorkspaceSection section)
    {
        return _activeSection != section
            ? "am-tab-button am-images-workspace-tab am-tab-button--workspace"
            : "am-tab-button am-tab-button--active am-images-workspace-tab am-tab-button--workspace";
    }

    /// <summary>
    /// Uses Enum.ToString, which gives the member name. For example, Calibration gives
    /// "Calibration". The result is read on every render, so it always follows the current tab.
    /// </summary>
    private string GetRequestedAdminTab()
    {
        return _activeSection.ToString();
    }

    /// <summary>
    /// Sets only the flag. The dialog appears on the re-render that follows the click callback.
    /// </summary>
    private void OpenSettingsDialog()
    {
        _showSettingsDialog = true;
    }

    /// <summary>
    /// Sets the same flag that the dialog's VisibleChanged callback writes, so both ways of closing
    /// leave the same state.
    /// </summary>
    private void CloseSettingsDialog()
    {
        _showSettingsDialog = false;
    }

    /// <summary>
    /// The member names serve both as tab keys here and as the string sent to
    /// CloudCalibrationManager. Renaming a member changes that string, as does adding a section
    /// without adding its tab button.
    /// </summary>
    private enum CloudServiceWorkspaceSection
    {
        Storage,
        Exports,
        Masters,
        Calibration
    }
}

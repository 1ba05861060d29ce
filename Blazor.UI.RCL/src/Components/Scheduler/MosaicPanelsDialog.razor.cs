/*
 * Shows a full-screen modal dialog that lists the panel coordinates of a mosaic for one target,
 * with the markup built directly through RenderTreeBuilder. The parent's parameters go into a
 * header that shows the panel grid size, and into a MosaicPanelCoordinatesList child, which is
 * only rendered while IsVisible is true. Visibility is bound both ways: the header's close button
 * and the dialog's Closed event both set IsVisible to false and raise IsVisibleChanged so the
 * parent's binding follows. The dialog's own VisibleChanged only updates the local field.
 */
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Scheduler;

public class MosaicPanelsDialog : ApplicationComponentBase
{
    /// <summary>
    /// Gets or sets whether the dialog is visible
    /// </summary>
    [Parameter]
    public bool IsVisible { get; set; }

    /// <summary>
    /// Event callback for visibility changes
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    /// <summary>
    /// Gets or sets the target name for display
    /// </summary>
    [Parameter]
    public string TargetName { get; set; } = "";

    /// <summary>
    /// Gets or sets the target Right Ascension
    /// </summary>
    [Parameter]
    public double TargetRA { get; set; }

    /// <summary>
    /// Gets or sets the target Declination
    /// </summary>
    [Parameter]
    public double TargetDec { get; set; }

    /// <summary>
    /// Gets or sets the target Position Angle
    /// </summary>
    [Parameter]
    public double TargetPA { get; set; }

    /// <summary>
    /// Gets or sets the number of panels in X direction
    /// </summary>
    [Parameter]
    public int MosaicPanelsX { get; set; } = 1;

    /// <summary>
    /// Gets or sets the number of panels in Y direction
    /// </summary>
    [Parameter]
    public int MosaicPanelsY { get; set; } = 1;

    /// <summary>
    /// Gets or sets the overlap percentage between panels
    /// </summary>
    [Parameter]
    public int MosaicOverlapPercent { get; set; } = 10;

    /// <summary>
    /// Gets or sets whether to use camera rotator nudges per panel
    /// </summary>
    [Parameter]
    public bool MosaicUseRotator { get; set; }

    /// <summary>
    /// Gets or sets the list of assigned equipment IDs
    /// </summary>
    [Parameter]
    public System.Collections.Generic.List<System.Guid> AssignedEquipmentIds { get; set; } = new();

    /// <summary>
    /// Gets or sets whether to hide the equipment selector dropdown (use rig from parent context)
    /// </summary>
    [Parameter]
    public bool HideEquipmentSelector { get; set; }

    /// <summary>
    /// Gets or sets the observatory ID for persisting last selected rig
    /// </summary>
    [Parameter]
    public System.Guid? ObservatoryId { get; set; }

    /// <summary>
    /// Supplies the localized header texts through the keys MosaicPanels, Panels and Close, each
    /// read through Value.
    /// </summary>
    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    // Reference to the dialog component
    private Syncfusion.Blazor.Popups.SfDialog? _dialog;

    /// <summary>
    /// The sequence numbers 0 to 58 are tied to their source positions and let Blazor's diffing
    /// match frames across renders, so each new frame needs its own number that is not already in
    /// use.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog is mounted on the document body and is modal. Its own close icon is hidden,
        // so closing by hand goes through the header button.
        builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(0);
        builder.AddComponentParameter(1, "Target", "body");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "Width", "95vw");
        builder.AddComponentParameter(4, "Height", "90vh");
        builder.AddComponentParameter(5, "ShowCloseIcon", false);
        builder.AddComponentParameter(6, "CssClass", "x-form-dialog am-dialog am-settings-dialog mosaic-panels-dialog");
        builder.AddComponentParameter(7, "Visible", IsVisible);
        // This path only changes the local IsVisible and does not raise IsVisibleChanged. The
        // parent is notified from CloseDialogAsync or OnDialogClosed.
        builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => IsVisible = value));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(10);
            dialogBuilder.AddAttribute(11, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(12, "div");
                header.AddAttribute(13, "class", "am-settings-dialog__header flex items-center justify-between gap-4");

                header.OpenElement(14, "div");
                header.AddAttribute(15, "class", "flex items-center gap-3 min-w-0");
                // Markup content is inserted as raw HTML, not as escaped text, so the icon element
                // renders as a real tag.
                header.AddMarkupContent(16, "<i class=\"e-icons e-grid-view e-icon-center text-xl\"></i>\n");

                header.OpenElement(17, "div");

                header.OpenElement(18, "h2");
                header.AddAttribute(19, "class", "am-dialog-title am-settings-dialog__title mb-0");
                header.AddContent(20, localizer["MosaicPanels"].Value);
                header.AddContent(21, " - ");
                header.AddContent(22, TargetName);
                header.CloseElement();
                header.AddMarkupContent(23, "\n");

                header.OpenElement(24, "p");
                header.AddAttribute(25, "class", "text-sm text-gray-600 dark:text-gray-400 mb-0");
                // With 3 panels across and 2 down, the header reads "3 × 2 (6 Panels)", and the
                // word comes from the localizer.
                header.AddContent(26, MosaicPanelsX);
                header.AddMarkupContent(27, " × ");
                header.AddContent(28, MosaicPanelsY);
                header.AddContent(29, " (");
                header.AddContent(30, MosaicPanelsX * MosaicPanelsY);
                header.AddContent(31, " ");
                header.AddContent(32, localizer["Panels"].Value);
                header.AddMarkupContent(33, ")\n");
                header.CloseElement();

                header.CloseElement();
                header.CloseElement();
                header.AddMarkupContent(34, "\n");

                header.OpenElement(35, "button");
                header.AddAttribute(36, "type", "button");
                header.AddAttribute(37, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                // Bound with this component as receiver, so after CloseDialogAsync finishes this
                // component re-renders with the new IsVisible.
                header.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogAsync));
                header.AddContent(39, localizer["Close"].Value);
                header.CloseElement();

                header.CloseElement();
            }));
            dialogBuilder.AddAttribute(40, "Content", (RenderFragment)(content =>
            {
                // While the dialog is hidden, the coordinates list is left out of the render tree.
                // It is therefore disposed on close and built again with fresh state on each
                // reopen.
                if (IsVisible)
                {
                    content.OpenElement(41, "div");
                    content.AddAttribute(42, "class", "h-full overflow-auto p-1 x-dialog-form am-dialog-form am-settings-surface");
                    content.OpenComponent<MosaicPanelCoordinatesList>(43);
                    content.AddComponentParameter(44, "TargetRA", TargetRA);
                    content.AddComponentParameter(45, "TargetDec", TargetDec);
                    content.AddComponentParameter(46, "TargetPA", TargetPA);
                    content.AddComponentParameter(47, "MosaicPanelsX", MosaicPanelsX);
                    content.AddComponentParameter(48, "MosaicPanelsY", MosaicPanelsY);
                    // The overlap is passed on as a double, not an int, so 10 percent arrives as
                    // 10.0.
                    content.AddComponentParameter(49, "MosaicOverlapPercent", (double)MosaicOverlapPercent);
                    content.AddComponentParameter(50, "MosaicUseRotator", MosaicUseRotator);
                    // The same list instance is handed to the child, so changes either side makes
                    // to it are seen by the other.
                    content.AddComponentParameter(51, "AssignedEquipmentIds", AssignedEquipmentIds);
                    content.AddComponentParameter(52, "TargetName", TargetName);
                    content.AddComponentParameter(53, "HideEquipmentSelector", HideEquipmentSelector);
                    content.AddComponentParameter(54, "ObservatoryId", ObservatoryId);
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            dialogBuilder.CloseComponent();
            dialogBuilder.AddMarkupContent(55, "\n");

            // Registers OnDialogClosed for the Syncfusion dialog's Closed event, so closes that
            // start inside the dialog also reach the parent.
            dialogBuilder.OpenComponent<Syncfusion.Blazor.Popups.DialogEvents>(56);
            dialogBuilder.AddComponentParameter(57, "Closed", EventCallback.Factory.Create<Syncfusion.Blazor.Popups.CloseEventArgs>(this, OnDialogClosed));
            dialogBuilder.CloseComponent();
        }));
        // Stores the rendered SfDialog instance in _dialog once the component has been rendered.
        builder.AddComponentReferenceCapture(58, component => _dialog = (Syncfusion.Blazor.Popups.SfDialog)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets the local flag first, so the dialog hides even when no parent handler is bound. In that
    /// case the default IsVisibleChanged has no delegate and invoking it completes without effect.
    /// </summary>
    private async Task CloseDialogAsync()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Handles the dialog's Closed event by taking the same two steps as the close button: the
    /// local flag goes to false, then the parent is told through IsVisibleChanged.
    /// </summary>
    private async Task OnDialogClosed(Syncfusion.Blazor.Popups.CloseEventArgs args)
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }
}

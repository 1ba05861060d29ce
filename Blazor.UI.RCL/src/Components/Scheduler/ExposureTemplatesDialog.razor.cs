/*
 * Wraps the template list in a modal whose visibility is a two-way bound IsVisible and
 * IsVisibleChanged pair. Both close paths clear the local flag and report false to the parent.
 * Only the dialog's closed event also raises OnTemplatesChanged.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Modal dialog hosting <see cref="ExposureTemplatesContent"/>,
/// so exposure templates can be managed in place.
/// </summary>
public partial class ExposureTemplatesDialog : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    private SfDialog? _dialog;

    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    [Parameter]
    public Guid? EquipmentId { get; set; }

    [Parameter]
    public Guid? ObservatoryId { get; set; }

    /// <summary>Optional — invoked after the dialog closes so callers can refresh.</summary>
    [Parameter]
    public EventCallback OnTemplatesChanged { get; set; }

    private async Task CloseDialogAsync()
    {
        // The local value is cleared first so this component is already hidden before the parent
        // re-binds it.
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }

    private async Task OnDialogClosed(CloseEventArgs args)
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);

        // Skips the call when no handler is attached.
        if (OnTemplatesChanged.HasDelegate)
        {
            await OnTemplatesChanged.InvokeAsync();
        }
    }
}

/*
 * Backs a Syncfusion dialog whose visibility is a two-way bound parameter. Closing clears
 * IsVisible and reports false through IsVisibleChanged, and the dialog's closed event also raises
 * OnTemplatesChanged for the parent.
 */
namespace Blazor.UI.RCL.Components.Scheduler;

using System.Net.Http.Json;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Popups;

public partial class ManageTemplatesDialog : ApplicationComponentBase
{
    private SfDialog? _dialog;
    private int _selectedTabIndex;

    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    [Parameter]
    public Guid? EquipmentId { get; set; }

    [Parameter]
    public Guid? ObservatoryId { get; set; }

    [Parameter]
    public EventCallback OnTemplatesChanged { get; set; }

    [Inject]
    private SessionData SessionData { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    private async Task CloseDialogAsync()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
    }

    private async Task OnDialogClosed(CloseEventArgs args)
    {
        // Raising IsVisibleChanged keeps the parent's bound value in step; otherwise the parent
        // would still hold true.
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
        
        // Skips the notification when no parent handler is attached.
        if (OnTemplatesChanged.HasDelegate)
        {
            await OnTemplatesChanged.InvokeAsync();
        }
    }

    private string GetTabButtonClass(int tabIndex)
    {
        string baseClass = "am-action-btn";
        // With _selectedTabIndex 1, tab 1 gets "am-action-btn am-action-btn--active" and the other
        // tabs get "am-action-btn".
        if (_selectedTabIndex == tabIndex)
        {
            baseClass += " am-action-btn--active";
        }
        return baseClass;
    }
}

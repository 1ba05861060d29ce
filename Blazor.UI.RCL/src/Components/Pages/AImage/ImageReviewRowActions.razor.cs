/*
 * Row of action controls for one image review entry. The parent supplies the texts, the disabled
 * flag, the menu items and the expanded state, and this component only forwards the details-toggle
 * and fullscreen clicks to the parent's callbacks, so the parent owns all state.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public partial class ImageReviewRowActions : ApplicationComponentBase
{
    [Parameter] public bool IsExpanded { get; set; }
    [Parameter] public string DetailsText { get; set; } = "Details";
    [Parameter] public string FullscreenTitle { get; set; } = "Open fullscreen preview";
    [Parameter] public bool FullscreenDisabled { get; set; }
    [Parameter] public string MenuTitle { get; set; } = "Image actions";
    [Parameter] public IEnumerable<AmDropdownItem>? MenuItems { get; set; }
    [Parameter] public EventCallback OnToggleDetails { get; set; }
    [Parameter] public EventCallback OnOpenFullscreen { get; set; }
    [Parameter] public EventCallback<string> OnMenuItemSelected { get; set; }

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Invoking an EventCallback that has no delegate bound completes without effect, so a parent
    /// may leave these callbacks unset.
    /// </summary>
    private Task HandleToggleDetailsAsync()
        => OnToggleDetails.InvokeAsync();

    private Task HandleOpenFullscreenAsync()
        => OnOpenFullscreen.InvokeAsync();
}

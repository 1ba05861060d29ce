/*
 * Holds the settings page's tab selection and button styling, and controls whether the Telescopius
 * import dialog is shown. Access to that dialog depends on the current user's subscription.
 */
using Blazor.Model.SessionData;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.Settings;

/// <summary>
/// Defines the <see cref="Settings"/>
/// </summary>
public partial class Settings : ApplicationComponentBase {
    [Inject] 
    private SessionData SessionData { get; set; } = null!;
    
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    public int SelectedTabIndex;
    private bool _showTelescopiusImport;

    /// <summary>
    /// Import and export access reuses the bookmark feature check for the session's current
    /// subscription.
    /// </summary>
    private bool CanUseImportExport => SubscriptionFeatureAccess.CanUseBookmarks(SessionData.CurrentUserSubscription);

    /// <summary>
    /// With SelectedTabIndex 2, tab 2 gets the active class and every other tab gets the plain
    /// class.
    /// </summary>
    private string GetSettingsTabClass(int tabIndex) =>
        SelectedTabIndex == tabIndex
            ? "am-tab-button am-tab-button--active"
            : "am-tab-button";

    private string GetImportExportTooltip() =>
        CanUseImportExport
            ? "Import and export settings"
            : "Bookmarks are part of the paid plan.";

    private void ShowTelescopiusImportDialog() {
        // Without access the flag stays false, so the import dialog never opens.
        if (!CanUseImportExport) {
            return;
        }

        _showTelescopiusImport = true;
    }

    /// <summary>
    /// Clearing the flag hides the import dialog once the import finishes.
    /// </summary>
    private void OnImportComplete() {
        _showTelescopiusImport = false;
    }
}

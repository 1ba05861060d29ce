/*
 * Code-behind for the authorized exposure templates settings page. It opens the template dialog it
 * holds a reference to, and after a save it asks the held templates list component to reload.
 */
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.Settings
{
    [Authorize]
    [Route("/settings/exposure-templates")]
    public partial class ExposureTemplatesPage : ApplicationComponentBase
    {
        /// <summary>
        /// May be null. The save callback then skips the refresh rather than failing.
        /// </summary>
        private ExposureTemplates _templatesComponent;
        private ExposureTemplateDialog _dialog;
        private DialogYesNo dialogYesNo;
        private string yesNoContent = "";

        #region Properties

        /// <summary>
        /// Injected services
        /// </summary>
        [Inject] private SessionData _sessionData { get; set; }
        [Inject] private IErrorHandlerService _errorHandler { get; set; }
        [Inject] private IExposureTemplateApiService ExposureTemplateService { get; set; }
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

        #endregion

        private void OpenCreateDialog()
        {
            _dialog?.Open();
        }

        /// <summary>
        /// Save callback. It reloads the templates list so a created template shows without a page
        /// reload.
        /// </summary>
        private async Task OnTemplateSaved()
        {
            // Refresh the templates list after save
            if (_templatesComponent != null)
            {
                await _templatesComponent.RefreshTemplates();
            }
        }

        /// <summary>
        /// Receives the yes/no dialog's answer, where true means the user confirmed.
        /// </summary>
        private async Task OnYesNoDialogClose(bool result)
        {
        }
    }
}

/*
 * Code-behind for a Blazor component that shows a parent-supplied list of storage working
 * directories and hands the selected one back through edit, delete and resync callbacks; on
 * initialization it asks an injected service whether it runs on a mobile platform and keeps that
 * flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.Settings.Storage
{
    public partial class StoragesListView
    {

        /// <summary>
        /// Defaults to an empty list, so the component has a list even when the parent passes none.
        /// </summary>
        [Parameter]
        public List<WorkingDirectoryDto> Storages { get; set; } = new();
        [Parameter]
        public EventCallback<WorkingDirectoryDto> OnEdit { get; set; }
        [Parameter]
        public EventCallback<WorkingDirectoryDto> OnDelete { get; set; }


        /// <summary>
        /// Called when user clicks the resync images button for a specific storage.
        /// </summary>
        [Parameter]
        public EventCallback<WorkingDirectoryDto> OnResyncImages { get; set; }

        [Inject]
        public IPlatformDetectionService PlatformDetectionService { get; set; }

        /// <summary>
        /// Stays false for any render that happens before the detection call completes.
        /// </summary>
        private bool IsMobilePlatform { get; set; } = false;

        protected override async Task OnInitializedAsync()
        {
            // Blazor renders the component again once this awaited task finishes, so the detected
            // value then takes effect.
            IsMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }


        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }






    }
}

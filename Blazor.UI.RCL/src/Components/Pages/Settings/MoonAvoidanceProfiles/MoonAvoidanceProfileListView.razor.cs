/*
 * Code-behind for a profile list that takes its profiles, a read-only flag and edit and delete
 * callbacks from its parent, and asks the injected platform service once, at initialization,
 * whether it runs on a mobile platform.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;

namespace Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles
{
    public partial class MoonAvoidanceProfileListView : ApplicationComponentBase
    {
        [Parameter]
        public EventCallback<MoonAvoidanceProfileDto> OnEdit { get; set; }

        [Parameter]
        public EventCallback<MoonAvoidanceProfileDto> OnDelete { get; set; }

        /// <summary>
        /// Defaults to an empty list, so the component still has a non-null list when the parent
        /// omits this parameter.
        /// </summary>
        [Parameter]
        public List<MoonAvoidanceProfileDto> Profiles { get; set; } = new();

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Inject]
        public IPlatformDetectionService PlatformDetectionService { get; set; } = default!;

        private bool IsMobilePlatform { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Blazor can render before this await finishes, so IsMobilePlatform is still false
            // during that first render.
            IsMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    }
}

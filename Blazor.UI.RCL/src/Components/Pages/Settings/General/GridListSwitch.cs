/*
 * Renders a Syncfusion toggle switch labelled with the localized "Grid" and "List" strings and
 * exposes its state as a bindable Checked/CheckedChanged pair. The parent supplies Checked, and
 * each user toggle is forwarded to the parent through CheckedChanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    public class GridListSwitch : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        [Parameter]
        public bool Checked { get; set; }

        [Parameter]
        public EventCallback<bool> CheckedChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match these frames on every
            // re-render.
            builder.OpenComponent<SfSwitch<bool>>(0);
            builder.AddComponentParameter(1, "CssClass", "am-settings-mode-switch");
            builder.AddComponentParameter(2, "Checked", Checked);
            // OnLabel appears when Checked is true, so true means Grid and false means List.
            builder.AddComponentParameter(3, "OnLabel", localizer["Grid"].ToString());
            builder.AddComponentParameter(4, "OffLabel", localizer["List"].ToString());
            // Passing this as receiver makes this component re-render after the handler finishes.
            builder.AddComponentParameter(5, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, OnValueChange));
            builder.CloseComponent();
        }

        private async Task OnValueChange(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            // An unbound CheckedChanged has no delegate, so this call completes without doing
            // anything.
            await CheckedChanged.InvokeAsync(args.Checked);
        }
    }
}

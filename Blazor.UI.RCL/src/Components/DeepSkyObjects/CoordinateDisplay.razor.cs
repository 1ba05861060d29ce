/*
 * Shows a deep-sky object's right ascension or declination as text in the session's current
 * coordinate format. The text is rebuilt on initialization, on every parameter change, and
 * whenever the session raises its format-changed event. That handler is attached in OnInitialized
 * and detached in Dispose. Its handlers can also toggle the shared format or copy the shown text.
 */
using System;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Services.Helper;

namespace Blazor.UI.RCL.Components.DeepSkyObjects
{
    public partial class CoordinateDisplay : ApplicationComponentBase, IDisposable
    {
        #region Props

        [Parameter]
        public DeepSkyObjectDto Dso { get; set; } = null!;

        [Parameter]
        public bool IsRa { get; set; } = true;

        [Inject]
        public SessionData _sessionData { get; set; } = null!;

        [Inject]
        private IClipboardService ClipboardService { get; set; } = null!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        private string _formattedValue = string.Empty;
        private string _key = Guid.NewGuid().ToString();
        #endregion

        #region Init 
        protected override void OnInitialized()
        {
            _sessionData.OnCoordinateFormatChanged += UpdateFormattedValue;
            UpdateFormattedValue();
        }

        protected override void OnParametersSet()
        {
            UpdateFormattedValue();
        }
        #endregion

        #region Private Methods

        private void ToggleFormat()
        {
            _sessionData.ToggleFormat();
        }

        private void UpdateFormattedValue()
        {
            // With no object, the text is "--" and the method returns before regenerating the key
            // or requesting a render.
            if (Dso == null) 
            {
                _formattedValue = "--";
                return;
            }

            // Either axis is formatted with the same session-wide format.
            _formattedValue = IsRa 
                ? CoordinateHelper.FormatRa(Dso.RightAscension, _sessionData.CurrentCoordinateFormat)
                : CoordinateHelper.FormatDec(Dso.Declination, _sessionData.CurrentCoordinateFormat);
            _key = Guid.NewGuid().ToString();
            // A render is requested explicitly because the session event can arrive without any
            // new input to this component.
            StateHasChanged();
        }

        private async Task CopyToClipboard()
        {
            // The clipboard gets exactly the displayed text, including "--" when there is no
            // object.
            await ClipboardService.SetTextAsync(_formattedValue);
        }

        public void Dispose()
        {
            // Detaching keeps the injected session from holding a reference to this disposed
            // component.
            _sessionData.OnCoordinateFormatChanged -= UpdateFormattedValue;
        }
        #endregion

    }
}

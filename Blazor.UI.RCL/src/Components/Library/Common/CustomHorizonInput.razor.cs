/*
 * Edits a horizon profile as a list of azimuth/altitude points, either row by row in a grid or as
 * "AZ ALT" lines in a text box. Value is the shared state: grid actions change it in place or
 * replace it, and text parsing replaces it wholesale. Each of these paths ends in
 * OnHorizonPointChanged, which re-validates and pushes the list to the parent through
 * ValueChanged. ConvertGridToText and ParseTextInput keep the two views in step when the mode is
 * toggled or the text box loses focus. _validationMessage holds the latest error for display.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Shared.Model.DTO.Common;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Buttons;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Library.Common
{
    /// <summary>
    /// Component for editing custom horizon as azimuth/altitude points.
    /// Supports two modes: grid-based input (interactive) and text-based input (copy/paste friendly).
    /// </summary>
    public partial class CustomHorizonInput : ApplicationComponentBase
    {
        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;
        
        /// <summary>
        /// The current list of horizon points.
        /// </summary>
        [Parameter]
        public List<AltAzCoordDto>? Value { get; set; }

        /// <summary>
        /// Callback when the horizon points change.
        /// </summary>
        [Parameter]
        public EventCallback<List<AltAzCoordDto>> ValueChanged { get; set; }

        /// <summary>
        /// Label to display for the component.
        /// </summary>
        [Parameter]
        public string Label { get; set; } = "Custom Horizon";

        private SfGrid<AltAzCoordDto>? gridHorizon;
        /// <summary>
        /// Text mode is the default, so the first render shows the text box.
        /// </summary>
        private bool _useTextInput = true;
        /// <summary>
        /// Raw text of the text box; it may hold unparsed edits that differ from Value until
        /// ParseTextInput runs.
        /// </summary>
        private string _textInputValue = string.Empty;
        /// <summary>
        /// Empty means no error; each validation or parse pass clears it first.
        /// </summary>
        private string _validationMessage = string.Empty;

        protected override void OnParametersSet()
        {
            if (Value == null)
                Value = new List<AltAzCoordDto>();
            
            // Initialize text input value when Value changes externally
            if (_useTextInput && Value.Count > 0 && string.IsNullOrEmpty(_textInputValue))
            {
                ConvertGridToText();
            }
            
            base.OnParametersSet();
        }

        private async Task OnHorizonPointChanged()
        {
            // Validation only sets the message; the list is still sent to the parent even when it
            // is invalid.
            ValidateHorizonPoints();
            await ValueChanged.InvokeAsync(Value);
        }

        private void ValidateHorizonPoints()
        {
            _validationMessage = string.Empty;

            if (Value == null || Value.Count == 0)
                return;

            // Check for duplicate azimuth values (rounded to whole degrees)
            var duplicateAzimuths = Value
                .GroupBy(p => System.Math.Round(p.Azimuth, 0))
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            if (duplicateAzimuths.Any())
            {
                _validationMessage = $"Duplicate azimuth values found: {string.Join(", ", duplicateAzimuths)}°";
            }

            // Check ranges
            foreach (var point in Value)
            {
                if (point.Azimuth < 0 || point.Azimuth > 360)
                {
                    _validationMessage = "Azimuth must be between 0° and 360°";
                    break;
                }
                if (point.Altitude < 0 || point.Altitude > 90)
                {
                    // Before the altitude text is appended, any trailing comma or space is trimmed
                    // from an earlier duplicate message.
                    if (_validationMessage.Length > 0)
                        _validationMessage = _validationMessage.TrimEnd(',', ' ');
                    _validationMessage += ", Altitude must be between 0° and 90°";
                    break;
                }
            }
        }

        private async Task AddHorizonPoint()
        {
            if (Value == null)
                Value = new List<AltAzCoordDto>();

            // Find the next available azimuth based on existing values
            double nextAz = 0;
            // Existing azimuths are rounded to whole degrees, so a point at 29.7 occupies the 30
            // slot.
            var existingAzimuths = Value.Select(p => System.Math.Round(p.Azimuth, 0)).ToHashSet();
            
            // Try to find a gap in 30-degree steps
            for (int az = 0; az <= 360; az += 30)
            {
                if (!existingAzimuths.Contains(az))
                {
                    nextAz = az;
                    break;
                }
            }

            Value.Add(new AltAzCoordDto 
            { 
                Azimuth = nextAz, 
                Altitude = 20.0 // Default altitude
            });
            
            // Sort points by azimuth for better usability
            Value = Value.OrderBy(p => p.Azimuth).ToList();
            
            await OnHorizonPointChanged();
        }

        private async Task RemoveHorizonPoint(AltAzCoordDto point)
        {
            Value?.Remove(point);
            // The grid is refreshed because removing an item from the list in place does not
            // redraw its rows.
            gridHorizon?.Refresh();
            await OnHorizonPointChanged();
        }

        private void ToggleInputMode()
        {
            _useTextInput = !_useTextInput;
            
            if (_useTextInput)
            {
                // Convert grid to text
                ConvertGridToText();
            }
            else
            {
                // Convert text to grid
                ParseTextInput();
            }
        }

        private void ConvertGridToText()
        {
            if (Value == null || Value.Count == 0)
            {
                _textInputValue = string.Empty;
                return;
            }

            // Azimuth and altitude are written in round-trip form, so a trip through text
            // keeps their exact values.
            var lines = Value.OrderBy(p => p.Azimuth)
                             .Select(p => $"{p.Azimuth:R} {p.Altitude:R}")
                             .ToList();
            _textInputValue = string.Join("\n", lines);
        }

        private async Task ParseTextInput()
        {
            _validationMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(_textInputValue))
            {
                Value = new List<AltAzCoordDto>();
                await OnHorizonPointChanged();
                return;
            }

            // Splitting only on '\n' still works for CRLF input, because Trim below removes the
            // trailing '\r'. Error line numbers count lines after empty entries are dropped, so
            // zero-length blank lines are not counted but whitespace-only lines are.
            var lines = _textInputValue.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            var parsedPoints = new List<AltAzCoordDto>();

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (string.IsNullOrEmpty(line))
                    continue;

                // Space or tab separates the values, and any run of them counts as one separator.
                var parts = line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                {
                    _validationMessage = $"Line {i + 1}: Expected format 'AZ ALT' (e.g., '180 25.5')";
                    // On any parse error the method returns before Value is assigned, so the
                    // previous points stay in place and the parent is not notified.
                    return;
                }

                // double.TryParse uses the current culture, so whether "25.5" or "25,5" is
                // accepted depends on that culture.
                if (!double.TryParse(parts[0], out double azimuth))
                {
                    _validationMessage = $"Line {i + 1}: Invalid azimuth value '{parts[0]}'";
                    return;
                }

                if (!double.TryParse(parts[1], out double altitude))
                {
                    _validationMessage = $"Line {i + 1}: Invalid altitude value '{parts[1]}'";
                    return;
                }

                if (azimuth < 0 || azimuth > 360)
                {
                    _validationMessage = $"Line {i + 1}: Azimuth must be between 0 and 360 degrees";
                    return;
                }

                if (altitude < 0 || altitude > 90)
                {
                    _validationMessage = $"Line {i + 1}: Altitude must be between 0 and 90 degrees";
                    return;
                }

                parsedPoints.Add(new AltAzCoordDto 
                { 
                    Azimuth = azimuth, 
                    Altitude = altitude 
                });
            }

            // Check for duplicate azimuths
            var duplicateAzimuths = parsedPoints
                .GroupBy(p => System.Math.Round(p.Azimuth, 0))
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            if (duplicateAzimuths.Any())
            {
                _validationMessage = $"Duplicate azimuth values found: {string.Join(", ", duplicateAzimuths)}°";
                return;
            }

            // Sort by azimuth and update
            Value = parsedPoints.OrderBy(p => p.Azimuth).ToList();
            await OnHorizonPointChanged();
        }

        private void ClearTextInput()
        {
            _textInputValue = string.Empty;
        }

        private async Task OnTextInputBlur()
        {
            // Blur commits the text, so typed edits reach Value and the parent only at this point.
            await ParseTextInput();
        }

        private string GetTextInputPlaceholder()
        {
            return "AZ ALT:\r\n                0 20.5\r\n                90 15.0\r\n                180 25.5\r\n                270 18.0";
        }
    }
}

/*
 * Shows a pair of sky coordinates as formatted text and, once that text is clicked, swaps it for
 * an inline editor: a MaskedEditableCoordinates child plus save and cancel buttons. Clicking
 * copies the RA and Dec parameters into private working fields. The child reports every change
 * through OnCoordinatesChanged, which overwrites only those fields. Save leaves edit mode and
 * hands the working pair to OnSave, while cancel leaves edit mode and reloads the fields from the
 * parameters. Nothing here writes RA or Dec, so the displayed text changes only when the parent
 * passes new values back.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// Inline-editable celestial coordinates component.
    /// Displays coordinates as text with an edit button that opens a compact inline editor.
    /// On save, fires OnSave callback with new (RA, Dec) values.
    /// </summary>
    public class InlineEditableCoordinates : ApplicationComponentBase
    {
        /// <summary>
        /// Compared case-insensitively in GetDisplayText; "ra" or "dec" shows one part, and any
        /// other value, including null, shows both.
        /// </summary>
        [Parameter] public string Mode { get; set; } = "both";
        [Parameter] public string TextClass { get; set; } = "";
        [Parameter] public string Prefix { get; set; } = "";
        /// <summary>
        /// Standard numeric format strings for double.ToString, which uses the current culture;
        /// with "F2" an RA of 5.5 shows as "5.50h".
        /// </summary>
        [Parameter] public string RaFormat { get; set; } = "F2";
        [Parameter] public string DecFormat { get; set; } = "F1";
        
        [Parameter] public double RA { get; set; }
        [Parameter] public double Dec { get; set; }
        [Parameter] public bool ShowFormatToggle { get; set; }
        /// <summary>
        /// Invoked only from SaveEdit, never on cancel or on each change inside the child editor.
        /// </summary>
        [Parameter] public EventCallback<(double ra, double dec)> OnSave { get; set; }
        
        private bool IsEditing { get; set; }
        private bool isHovered { get; set; }
        
        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }
        
        /// <summary>
        /// Working copy kept apart from RA and Dec so that cancelling leaves the parent's values
        /// untouched; StartEdit seeds it, the child updates it, and SaveEdit reads it.
        /// </summary>
        private double editRa;
        private double editDec;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inline-editable-coordinates relative");
            // The callback's receiver is this component, so each mouse-over or mouse-out rerenders
            // it and shows or hides the edit icon.
            builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = true));
            builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = false));

            if (IsEditing)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "relative z-50 flex w-[min(42rem,calc(100vw-2rem))] max-w-full flex-col gap-2 rounded-2xl border border-slate-200 bg-white/95 p-3 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
                // Stops clicks inside the editor from bubbling to handlers on elements that
                // enclose this component.
                builder.AddEventStopPropagationAttribute(6, "onclick", true);

                builder.OpenComponent<MaskedEditableCoordinates>(7);
                // The child is given the working copy rather than the parameters, so the user's
                // in-progress values survive rerenders.
                builder.AddComponentParameter(8, "RA", editRa);
                builder.AddComponentParameter(9, "Dec", editDec);
                builder.AddComponentParameter(10, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, OnCoordinatesChanged));
                builder.AddComponentParameter(11, "ShowFormatToggle", ShowFormatToggle);
                builder.CloseComponent();

                builder.AddMarkupContent(12, "\n            ");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "flex items-center justify-end gap-1");

                builder.OpenComponent<SfButton>(15);
                builder.AddComponentParameter(16, "IconCss", "e-icons e-check");
                builder.AddComponentParameter(17, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
                builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
                builder.CloseComponent();

                builder.AddMarkupContent(19, "\n                ");

                builder.OpenComponent<SfButton>(20);
                builder.AddComponentParameter(21, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(22, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "inline-flex min-h-[1.7rem] cursor-pointer items-center gap-1 rounded-lg px-1.5 py-0.5 transition-colors hover:bg-transparent dark:hover:bg-transparent");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", TextClass);
                builder.AddContent(29, GetDisplayText());
                builder.CloseElement();

                if (isHovered)
                {
                    builder.AddMarkupContent(30, "<span class=\"e-icons e-edit text-[10px] text-slate-300\"></span>");
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Example: Mode "Dec", Prefix "", Dec -12.345 and DecFormat "F1" give "-12.3°". With the
        /// default mode, RA 5.5 and "F2" give "5.50h, -12.3°".
        /// </summary>
        private string GetDisplayText()
        {
            var modeLower = Mode?.ToLowerInvariant() ?? "both";
            return modeLower switch
            {
                "ra" => $"{Prefix}{RA.ToString(RaFormat)}h",
                "dec" => $"{Prefix}{Dec.ToString(DecFormat)}°",
                _ => $"{Prefix}{RA.ToString(RaFormat)}h, {Dec.ToString(DecFormat)}°"
            };
        }
        
        /// <summary>
        /// Takes a fresh snapshot each time editing starts, so the editor opens on the parent's
        /// current values.
        /// </summary>
        private void StartEdit()
        {
            editRa = RA;
            editDec = Dec;
            IsEditing = true;
        }

        /// <summary>
        /// Only stores the values; the result reaches the parent only when Save is pressed.
        /// </summary>
        private Task OnCoordinatesChanged((double ra, double dec) coordinates)
        {
            editRa = coordinates.ra;
            editDec = coordinates.dec;
            return Task.CompletedTask;
        }
        
        private async Task SaveEdit()
        {
            // Edit mode is cleared before the await, so the editor closes even while the parent's
            // handler is still running. Without a handler the edit is dropped and the old RA and
            // Dec stay on screen.
            IsEditing = false;
            if (OnSave.HasDelegate)
            {
                await OnSave.InvokeAsync((editRa, editDec));
            }
        }
        
        private void CancelEdit()
        {
            // Resets the working copy, so stale values cannot leak into a later save.
            IsEditing = false;
            editRa = RA;
            editDec = Dec;
        }
    }
}

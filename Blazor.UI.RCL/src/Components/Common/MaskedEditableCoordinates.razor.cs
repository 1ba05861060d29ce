/*
 * Edits a sky position as two masked text boxes, right ascension and declination, formatted in the
 * session's current coordinate format. The parent passes RA in hours and Dec in degrees. The
 * component keeps both values in degrees in _raInternal and _decInternal and renders them through
 * CoordinateHelper into _raText and _decText. It parses typed, blurred or pasted text back and
 * reports (RA hours, Dec degrees) through OnCoordinatesChanged. Format changes arrive through
 * SessionData's event, which OnInitialized subscribes and DisposeAsync removes. Paste goes through
 * two paths: a Blazor onpaste handler that reads the clipboard service, and a JavaScript capture
 * listener, registered after first render, that calls HandlePastedText through a
 * DotNetObjectReference.
 */
using System;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.Common;
using Microsoft.JSInterop;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// Masked editable RA and Dec text boxes. Displays and edits RA/Dec in the app's current coordinate format (Decimal, DMS, Sexagesimal, Space-separated, or Compact).
    /// Shows a format toggle button when ShowFormatToggle is set; clicking switches the app-wide format.
    /// No floating action panel.
    /// </summary>
    public class MaskedEditableCoordinates : ApplicationComponentBase, IAsyncDisposable
    {
        #region Properties and Fields

        /// <summary>
        /// Clipboard access for the copy buttons and for PasteFromClipboard; any exception from it
        /// is caught and written to the console rather than surfaced.
        /// </summary>
        [Inject] private IClipboardService ClipboardService { get; set; } = null!;
        /// <summary>
        /// Used for the two eval calls that install the paste interceptor and blur inputs, and for
        /// invoking the installed interceptor function on this instance's container.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

        // Cached RA value in degrees and Dec value in degrees (internal state)
        private double _raInternal;
        /// <summary>
        /// _raInternal above holds RA in degrees, not hours, so every exchange with the RA
        /// parameter or the callback multiplies or divides by 15; this field holds Dec in degrees
        /// with no conversion.
        /// </summary>
        private double _decInternal;
        /// <summary>
        /// Set in OnInitialized; OnParametersSet takes over new parameter values only while this is
        /// false or AlwaysUpdateOnCoordChange is true.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Texts shown in the masked boxes. Formatting, the boxes' ValueChanged bindings and paste
        /// handling all write them, and the copy buttons copy them as they stand.
        /// </summary>
        private string _raText = "";
        private string _decText = "";

        /// <summary>
        /// Fed to preventDefault on each field wrapper's onpaste. No shown code sets them to false,
        /// so the browser's own paste into the masked box is suppressed and the value is applied
        /// through HandlePastedText instead.
        /// </summary>
        private bool _blockRaPaste = true;
        private bool _blockDecPaste = true;

        // Focus state tracking
        private bool _raHasFocus = false;
        /// <summary>
        /// _raHasFocus above and this flag are set by the Focus callbacks and cleared by Blur or
        /// ClearInputFocus. While either is true, UpdateCoordinateInputFields leaves the texts
        /// untouched, so a parent update cannot overwrite what the user is typing.
        /// </summary>
        private bool _decHasFocus = false;
        /// <summary>
        /// True only around the formatting call in UpdateCoordinateInputFields; the input and blur
        /// handlers skip CheckAndUpdateCoordinates while it is set.
        /// </summary>
        private bool _isUpdatingFromParent = false;

        // MaskedTextBox references
        private SfMaskedTextBox raMaskedTextBoxRef = null!;
        /// <summary>
        /// raMaskedTextBoxRef above and this reference are reassigned on each render by the
        /// component-reference capture of whichever format branch is active.
        /// </summary>
        private SfMaskedTextBox decMaskedTextBoxRef = null!;

        // Element reference for paste handling
        private ElementReference _containerRef;

        // .NET reference for JS paste interop
        private DotNetObjectReference<MaskedEditableCoordinates>? _dotNetRef;

        /// <summary>
        /// Holds the app-wide CurrentCoordinateFormat, ToggleFormat and the
        /// OnCoordinateFormatChanged event. Rendering, formatting and labels all read the format
        /// from here on each use rather than caching it.
        /// </summary>
        [Inject] private SessionData SessionData { get; set; } = null!;
        [Inject] private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = null!;

        /// <summary>Show the format toggle button (clicking switches the app-wide coordinate format).</summary>
        [Parameter] public bool ShowFormatToggle { get; set; } = true;

        /// <summary>Right Ascension in hours (0..24).</summary>
        [Parameter] public double RA { get; set; } = 0;

        /// <summary>Declination in decimal degrees (-90..90).</summary>
        [Parameter] public double Dec { get; set; } = 0;

        /// <summary>Invoked when the user changes RA/Dec (input, blur or paste). Parameter: (RA in hours, Dec in degrees).</summary>
        [Parameter] public EventCallback<(double ra, double dec)> OnCoordinatesChanged { get; set; }

        /// <summary>When true, UI input updates RA/Dec and notifies parent (and thus mount SlewTo). Use in dialogs where typed coords should move the mount.</summary>
        [Parameter] public bool AlwaysUpdateOnCoordChange { get; set; } = false;

        /// <summary>When true, the component uses a smaller layout that stays inline with iconic controls.</summary>
        [Parameter] public bool Compact { get; set; }

        #endregion Properties and Fields

        #region Mask Patterns

        // RA mask patterns
        private readonly string _raMaskDecimal = "000.000000°";
        /// <summary>
        /// In these masks 0 is a required digit and the other characters are literals. The decimal
        /// RA mask above carries three integer digits and a degree sign, matching the (°) unit
        /// label that Decimal RA gets.
        /// </summary>
        private readonly string _raMaskDMS = "00h 00m 00s";
        private readonly string _raMaskSexagesimal = "00:00:00";
        private readonly string _raMaskSpaceSeparated = "00 00 00";
        private readonly string _raMaskCompact = "000000";

        // Dec mask patterns - using minimal # only for sign when needed
        private readonly string _decMaskDecimal = "#00.000000°";
        /// <summary>
        /// Dec masks start with # where RA masks start with 0; a # position accepts a digit, a
        /// space or a sign, so a leading + or - can be typed for negative declinations.
        /// </summary>
        private readonly string _decMaskDMS = "#00° 00' 00\"";
        private readonly string _decMaskSexagesimal = "#00:00:00";
        private readonly string _decMaskSpaceSeparated = "#00 00 00";
        /// <summary>
        /// Compact masks have no separators at all; EnableLiterals is false for this form and the
        /// space-separated one.
        /// </summary>
        private readonly string _decMaskCompact = "#000000";

        #endregion Mask Patterns

        #region Render

        /// <summary>Build the component UI: RA row (label + copy + masked text box) and Dec row, each with format unit label and copy button; optional format toggle. Mask follows global format.</summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Root wrapper. Its class comes from GetRootClass, and its element reference is
            // captured so the JavaScript paste interceptor searches only this instance's inputs.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", GetRootClass());
            // _containerRef is only valid after rendering, which is why SetupPasteInterceptor runs
            // from OnAfterRenderAsync and not from OnInitialized.
            __builder.AddElementReferenceCapture(2, (Microsoft.AspNetCore.Components.ElementReference __value) => { this._containerRef = __value; });
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "min-w-[15rem] flex-1");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "flex items-center gap-1 text-xs text-gray-900 dark:text-white mb-1");
            __builder.OpenElement(7, "span");
            __builder.AddContent(8, "RA ");
            // Unit suffix for the current format, e.g. (h m s) for DMS. The JavaScript interceptor
            // later looks for RA in this span's text to decide which field a paste belongs to.
            __builder.AddContent(9, GetCoordinateFormatUnit(true));
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n            ");
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "am-action-btn am-action-btn--icon am-action-btn--icon-sm masked-editable-coordinates__copy-btn");
            // Copies whatever _raText holds at click time, which is either the formatted value or
            // the user's unfinished edit, not _raInternal.
            __builder.AddAttribute(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => this.CopyToClipboard(this._raText)));
            __builder.AddAttribute(15, "title", "Copy RA");
            __builder.AddMarkupContent(16, "<span class=\"e-icons e-copy\" aria-hidden=\"true\"></span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\n        ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "text-sm font-mono text-gray-900 dark:text-white");
            // Blazor-side paste path: reads the clipboard through the service and routes the text
            // as RA; the Dec wrapper below passes false.
            __builder.AddAttribute(20, "onpaste", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ClipboardEventArgs>(this, (e) => this.OnPaste(e, true)));
            // Prevents the browser from inserting pasted text into the masked input, so the mask
            // never receives characters it would reject or rearrange.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 21, "onpaste", this._blockRaPaste);
            // One branch per format, each with its own sequence numbers. Switching format
            // therefore makes the diff replace the masked text box with a new instance carrying
            // the new mask instead of changing the mask on the existing one. A format value
            // outside these five matches no branch and renders no RA box.
            if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Decimal)
            {
                // Decimal RA box: literals enabled, so the bound value keeps the degree sign and
                // decimal point along with the digits.
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(22);
                __builder.AddComponentParameter(23, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(24, "Mask", (object)(string)(this._raMaskDecimal));
                // OnRaMaskedValueChange passes the event's own value as the RA text, so parsing
                // uses what was just typed rather than waiting for the binding to update _raText.
                __builder.AddComponentParameter(25, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnRaMaskedValueChange));
                // Focus and Blur drive _raHasFocus; Blur also commits the current _raText through
                // CheckAndUpdateCoordinates.
                __builder.AddComponentParameter(26, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnRaFocus));
                __builder.AddComponentParameter(27, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnRaBlur));
                __builder.AddComponentParameter(28, "CssClass", (object)"w-full text-sm");
                // Shows _raText, so after formatting or a paste the box picks up the new string on
                // the next render.
                __builder.AddComponentParameter(29, "Value", (object)(string)(this._raText));
                // Two-way binding: the box writes each new value back into _raText.
                __builder.AddComponentParameter(30, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _raText = __value, _raText)));
                __builder.AddComponentParameter(31, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._raText));
                // Keeps raMaskedTextBoxRef pointed at the instance from whichever branch rendered
                // last.
                __builder.AddComponentReferenceCapture(32, (__component) => { this.raMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.DMS)
            {
                // Same wiring as the decimal branch; only the mask and the sequence numbers
                // differ.
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(33);
                __builder.AddComponentParameter(34, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(35, "Mask", (object)(string)(this._raMaskDMS));
                __builder.AddComponentParameter(36, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnRaMaskedValueChange));
                __builder.AddComponentParameter(37, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnRaFocus));
                __builder.AddComponentParameter(38, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnRaBlur));
                __builder.AddComponentParameter(39, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(40, "Value", (object)(string)(this._raText));
                __builder.AddComponentParameter(41, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _raText = __value, _raText)));
                __builder.AddComponentParameter(42, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._raText));
                __builder.AddComponentReferenceCapture(43, (__component) => { this.raMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Sexagesimal)
            {
                // Colon-separated RA, literals kept in the value like the two branches above.
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(44);
                __builder.AddComponentParameter(45, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(46, "Mask", (object)(string)(this._raMaskSexagesimal));
                __builder.AddComponentParameter(47, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnRaMaskedValueChange));
                __builder.AddComponentParameter(48, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnRaFocus));
                __builder.AddComponentParameter(49, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnRaBlur));
                __builder.AddComponentParameter(50, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(51, "Value", (object)(string)(this._raText));
                __builder.AddComponentParameter(52, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _raText = __value, _raText)));
                __builder.AddComponentParameter(53, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._raText));
                __builder.AddComponentReferenceCapture(54, (__component) => { this.raMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.SpaceSeparated)
            {
                // Space-separated and compact branches turn literals off, so the bound value holds
                // only the typed characters without the mask's separators.
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(55);
                __builder.AddComponentParameter(56, "EnableLiterals", (object)(bool)(false));
                __builder.AddComponentParameter(57, "Mask", (object)(string)(this._raMaskSpaceSeparated));
                __builder.AddComponentParameter(58, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnRaMaskedValueChange));
                __builder.AddComponentParameter(59, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnRaFocus));
                __builder.AddComponentParameter(60, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnRaBlur));
                __builder.AddComponentParameter(61, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(62, "Value", (object)(string)(this._raText));
                __builder.AddComponentParameter(63, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _raText = __value, _raText)));
                __builder.AddComponentParameter(64, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._raText));
                __builder.AddComponentReferenceCapture(65, (__component) => { this.raMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Compact)
            {
                // Compact RA: six digits with no separators.
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(66);
                __builder.AddComponentParameter(67, "EnableLiterals", (object)(bool)(false));
                __builder.AddComponentParameter(68, "Mask", (object)(string)(this._raMaskCompact));
                __builder.AddComponentParameter(69, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnRaMaskedValueChange));
                __builder.AddComponentParameter(70, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnRaFocus));
                __builder.AddComponentParameter(71, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnRaBlur));
                __builder.AddComponentParameter(72, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(73, "Value", (object)(string)(this._raText));
                __builder.AddComponentParameter(74, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _raText = __value, _raText)));
                __builder.AddComponentParameter(75, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._raText));
                __builder.AddComponentReferenceCapture(76, (__component) => { this.raMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            // Closes the RA input wrapper and then the RA column.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\n\n    ");
            __builder.OpenElement(78, "div");
            __builder.AddAttribute(79, "class", "min-w-[15rem] flex-1");
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "flex items-center gap-1 text-xs text-gray-900 dark:text-white mb-1");
            __builder.OpenElement(82, "span");
            __builder.AddContent(83, "Dec ");
            // Dec unit label. Its text never contains RA, which is how the interceptor tells Dec
            // inputs apart from RA inputs.
            __builder.AddContent(84, GetCoordinateFormatUnit(false));
            __builder.CloseElement();
            __builder.AddMarkupContent(85, "\n            ");
            __builder.OpenElement(86, "button");
            __builder.AddAttribute(87, "type", "button");
            __builder.AddAttribute(88, "class", "am-action-btn am-action-btn--icon am-action-btn--icon-sm masked-editable-coordinates__copy-btn");
            // Copies _decText as currently displayed or edited.
            __builder.AddAttribute(89, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => this.CopyToClipboard(this._decText)));
            __builder.AddAttribute(90, "title", "Copy Dec");
            __builder.AddMarkupContent(91, "<span class=\"e-icons e-copy\" aria-hidden=\"true\"></span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(92, "\n        ");
            __builder.OpenElement(93, "div");
            __builder.AddAttribute(94, "class", "text-sm font-mono text-gray-900 dark:text-white");
            // Dec paste path, identical to RA except that it routes with isRaField false.
            __builder.AddAttribute(95, "onpaste", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ClipboardEventArgs>(this, (e) => this.OnPaste(e, false)));
            // The browser's default paste into the Dec box is blocked the same way.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 96, "onpaste", this._blockDecPaste);
            // Dec branches mirror the RA ones with the Dec masks and handlers. Their sequence
            // numbers continue on from the RA block, so the two columns never share frames.
            if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Decimal)
            {
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(97);
                __builder.AddComponentParameter(98, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(99, "Mask", (object)(string)(this._decMaskDecimal));
                __builder.AddComponentParameter(100, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnDecMaskedValueChange));
                __builder.AddComponentParameter(101, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnDecFocus));
                __builder.AddComponentParameter(102, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnDecBlur));
                __builder.AddComponentParameter(103, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(104, "Value", (object)(string)(this._decText));
                __builder.AddComponentParameter(105, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _decText = __value, _decText)));
                __builder.AddComponentParameter(106, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._decText));
                __builder.AddComponentReferenceCapture(107, (__component) => { this.decMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.DMS)
            {
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(108);
                __builder.AddComponentParameter(109, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(110, "Mask", (object)(string)(this._decMaskDMS));
                __builder.AddComponentParameter(111, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnDecMaskedValueChange));
                __builder.AddComponentParameter(112, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnDecFocus));
                __builder.AddComponentParameter(113, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnDecBlur));
                __builder.AddComponentParameter(114, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(115, "Value", (object)(string)(this._decText));
                __builder.AddComponentParameter(116, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _decText = __value, _decText)));
                __builder.AddComponentParameter(117, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._decText));
                __builder.AddComponentReferenceCapture(118, (__component) => { this.decMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Sexagesimal)
            {
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(119);
                __builder.AddComponentParameter(120, "EnableLiterals", (object)(bool)(true));
                __builder.AddComponentParameter(121, "Mask", (object)(string)(this._decMaskSexagesimal));
                __builder.AddComponentParameter(122, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnDecMaskedValueChange));
                __builder.AddComponentParameter(123, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnDecFocus));
                __builder.AddComponentParameter(124, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnDecBlur));
                __builder.AddComponentParameter(125, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(126, "Value", (object)(string)(this._decText));
                __builder.AddComponentParameter(127, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _decText = __value, _decText)));
                __builder.AddComponentParameter(128, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._decText));
                __builder.AddComponentReferenceCapture(129, (__component) => { this.decMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.SpaceSeparated)
            {
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(130);
                // As for RA, literals are off in the space-separated and compact Dec boxes.
                __builder.AddComponentParameter(131, "EnableLiterals", (object)(bool)(false));
                __builder.AddComponentParameter(132, "Mask", (object)(string)(this._decMaskSpaceSeparated));
                __builder.AddComponentParameter(133, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnDecMaskedValueChange));
                __builder.AddComponentParameter(134, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnDecFocus));
                __builder.AddComponentParameter(135, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnDecBlur));
                __builder.AddComponentParameter(136, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(137, "Value", (object)(string)(this._decText));
                __builder.AddComponentParameter(138, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _decText = __value, _decText)));
                __builder.AddComponentParameter(139, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._decText));
                __builder.AddComponentReferenceCapture(140, (__component) => { this.decMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            else if ((Shared.Model.Common.CoordinateFormat)SessionData.CurrentCoordinateFormat == global::Shared.Model.Common.CoordinateFormat.Compact)
            {
                __builder.OpenComponent<Syncfusion.Blazor.Inputs.SfMaskedTextBox>(141);
                __builder.AddComponentParameter(142, "EnableLiterals", (object)(bool)(false));
                __builder.AddComponentParameter(143, "Mask", (object)(string)(this._decMaskCompact));
                __builder.AddComponentParameter(144, "oninput", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnDecMaskedValueChange));
                __builder.AddComponentParameter(145, "Focus", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskFocusEventArgs>(this, this.OnDecFocus));
                __builder.AddComponentParameter(146, "Blur", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.MaskBlurEventArgs>(this, this.OnDecBlur));
                __builder.AddComponentParameter(147, "CssClass", (object)"w-full text-sm");
                __builder.AddComponentParameter(148, "Value", (object)(string)(this._decText));
                __builder.AddComponentParameter(149, "ValueChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _decText = __value, _decText)));
                __builder.AddComponentParameter(150, "ValueExpression", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => this._decText));
                __builder.AddComponentReferenceCapture(151, (__component) => { this.decMaskedTextBoxRef = (Syncfusion.Blazor.Inputs.SfMaskedTextBox)__component; });
                __builder.CloseComponent();
            }

            __builder.CloseElement();
            __builder.CloseElement();
            // Rendered only when ShowFormatToggle is true; ToggleCoordinateFormat checks the same
            // flag again before changing anything.
            if (ShowFormatToggle)
            {
                __builder.OpenElement(152, "div");
                __builder.AddAttribute(153, "class", "masked-editable-coordinates__format-wrap");
                __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(154);
                // Clicking changes the session-wide format held by SessionData rather than
                // anything local to this component.
                __builder.AddComponentParameter(155, "onclick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleCoordinateFormat));
                __builder.AddComponentParameter(156, "CssClass", (object)"am-action-btn am-action-btn--icon masked-editable-coordinates__format-btn");
                __builder.AddComponentParameter(157, "IconCss", (object)"e-icons e-refresh");
                __builder.AddComponentParameter(158, "Type", (object)"Button");
                __builder.AddComponentParameter(159, "title", (object)"Toggle coordinate format");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // Closes the root element.
            __builder.CloseElement();
            __builder.AddMarkupContent(160, "\n\n");
            // Styles keyed on the root classes. The compact modifier shrinks column widths, fonts
            // and the icon buttons, and at 1280px and wider the columns stop wrapping and are
            // clamped to a width range.
            __builder.AddMarkupContent(161, "<style>\n    .masked-editable-coordinates {\n        min-width: 0;\n    }\n\n    .masked-editable-coordinates > .min-w-\\[15rem\\].flex-1 {\n        min-width: min(15rem, 100%);\n    }\n\n    .masked-editable-coordinates__format-wrap {\n        display: flex;\n        flex: 0 0 auto;\n        align-items: flex-end;\n        align-self: flex-end;\n        padding-bottom: 0.05rem;\n    }\n\n    .masked-editable-coordinates--compact {\n        gap: 0.55rem;\n    }\n\n    .masked-editable-coordinates--compact > .min-w-\\[15rem\\].flex-1 {\n        min-width: min(10.75rem, 100%);\n    }\n\n    .masked-editable-coordinates--compact .text-sm.font-mono {\n        font-size: 0.78rem;\n    }\n\n    .masked-editable-coordinates--compact .text-xs {\n        font-size: 0.66rem;\n    }\n\n    .masked-editable-coordinates--compact .masked-editable-coordinates__copy-btn,\n    .masked-editable-coordinates--compact .masked-editable-coordinates__format-btn {\n        min-width: 1.8rem !important;\n        width: 1.8rem;\n        min-height: 1.8rem !important;\n        height: 1.8rem;\n        padding: 0 !important;\n    }\n\n    @media (min-width: 1280px) {\n        .masked-editable-coordinates {\n            flex-wrap: nowrap;\n            align-items: flex-end;\n        }\n\n        .masked-editable-coordinates > .min-w-\\[15rem\\].flex-1 {\n            flex: 0 1 clamp(15.5rem, 20vw, 19rem);\n            max-width: clamp(15.5rem, 20vw, 19rem);\n        }\n\n        .masked-editable-coordinates--compact > .min-w-\\[15rem\\].flex-1 {\n            flex: 0 1 clamp(10.75rem, 15vw, 13rem);\n            max-width: clamp(10.75rem, 15vw, 13rem);\n        }\n    }\n</style>");
        }

        /// <summary>Root class for the coordinate editor. Desktop and mobile use the same flex-wrap layout.</summary>
        private string GetRootClass()
        {
            // Compact adds the --compact modifier that the inline style block uses for its smaller
            // sizes; the flex-wrap layout is otherwise the same.
            return Compact
                ? "masked-editable-coordinates masked-editable-coordinates--compact flex flex-wrap items-end gap-3"
                : "masked-editable-coordinates flex flex-wrap items-end gap-3";
        }

        #endregion Render

        #region Lifecycle

        /// <summary>Subscribe to format changes and initialize RA/Dec internal state and display text.</summary>
        protected override void OnInitialized()
        {
            // Subscribe to coordinate format changes
            SessionData.OnCoordinateFormatChanged += OnCoordinateFormatChanged;
            // RA arrives in hours and is stored in degrees, so RA 2.5 becomes 37.5. The
            // subscription above must be matched by the removal in DisposeAsync, or SessionData
            // would keep referencing and calling this instance.
            _raInternal = RA * 15.0;
            _decInternal = Dec;
            // Blazor runs OnInitialized before the first OnParametersSet, so that first pass
            // already sees this flag true and internal values equal to the parameters.
            _isInitialized = true;
            // Fills _raText and _decText before the first render, so the boxes start with
            // formatted values.
            FormatCoordinatesForDisplay();

            base.OnInitialized();
        }

        /// <summary>On first render, create DotNetObjectReference and register paste interceptor for masked text boxes.</summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The interceptor is installed once per instance; later renders, including those that
            // recreate the masked boxes after a format change, do not call it again.
            if (firstRender)
            {
                // Create DotNetObjectReference for JS interop
                _dotNetRef = DotNetObjectReference.Create(this);
                // Set up event listeners for paste in masked textboxes
                // We'll use JavaScript to intercept the paste event and prevent masking
                await SetupPasteInterceptor();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>Set up JavaScript to intercept paste events on masked textboxes</summary>
        private async Task SetupPasteInterceptor()
        {
            // Any JavaScript failure is logged and otherwise ignored; the Blazor onpaste handlers
            // work without the interceptor.
            try
            {
                // The function is defined on window only once, through the || guard, and is shared
                // by every instance. It searches only the container element passed in, so each
                // instance's inputs call back into that instance.
                await JSRuntime.InvokeVoidAsync("eval", @"
                window.setupCoordPasteInterceptor = window.setupCoordPasteInterceptor || function(dotNetRef, container) {
                    // Find the masked textbox inputs inside this component's container
                    const inputs = container.querySelectorAll('.e-maskedtextbox input');
                    
                    inputs.forEach((input, index) => {
                        if (input._coordPasteHandler) return;
                        input._coordPasteHandler = true;
                        
                        input.addEventListener('paste', async (e) => {
                            const pastedText = (e.clipboardData || window.clipboardData).getData('text');
                            
                            // Check if this looks like a coordinate
                            if (pastedText && (pastedText.includes('h') || pastedText.includes(':') || pastedText.includes('°') || pastedText.includes('d') || pastedText.includes('m') || pastedText.includes('s'))) {
                                e.preventDefault();
                                e.stopPropagation();
                                
                                // Determine if this is RA or Dec based on input placeholder or parent label
                                const parent = input.closest('.flex-1');
                                const label = parent ? parent.querySelector('span') : null;
                                const isRa = label ? label.textContent.includes('RA') : (index % 2 === 0);
                                
                                try {
                                    await dotNetRef.invokeMethodAsync('HandlePastedText', pastedText, isRa);
                                } catch (err) {
                                    console.error('Error calling Blazor paste handler:', err);
                                }
                            }
                        }, true);
                    });
                };
            ");

                // Runs the installed function on this instance's container. Each input gets an
                // _coordPasteHandler marker, so a repeated call adds no duplicate listener. The
                // listener runs in the capture phase and takes over only text containing h, :, °,
                // d, m or s; plain numeric text is left to the Blazor path. To choose the field it
                // checks the column's first span for RA and falls back to even index meaning RA.
                await JSRuntime.InvokeVoidAsync("setupCoordPasteInterceptor", _dotNetRef, _containerRef);
            }
            catch (Exception ex)
            {
                // Setup errors are written to the console only; the component keeps working.
                Console.WriteLine($"Error setting up paste interceptor: {ex.Message}");
            }
        }

        /// <summary>Handle paste event - intercept and handle coordinate paste</summary>
        private async Task OnPaste(ClipboardEventArgs e, bool isRaField)
        {
            // Read from clipboard using the service
            await PasteFromClipboard(isRaField);
        }

        /// <summary>JS-invokable method to handle pasted text from JavaScript</summary>
        [JSInvokable]
        public async Task HandlePastedText(string pastedText, bool isRaField)
        {
            // Called from the JavaScript listener with raw pasted text and from PasteFromClipboard
            // with trimmed text. Only one field is updated per call.
            if (isRaField)
            {
                // Text the universal parser rejects is dropped with no change to state, display or
                // parent.
                if (!CoordinateHelper.TryParseRAUniversal(pastedText, out var raHours))
                    return;

                // The parser yields hours. Example: a paste parsed as 6 hours stores 90 degrees,
                // shows 90 degrees formatted in the current format, and reports 6 to the parent.
                var raDegrees = raHours * 15.0;
                _raInternal = raDegrees;

                // Format according to current format for display
                _raText = CoordinateHelper.FormatRa(raDegrees, SessionData.CurrentCoordinateFormat);

                // Notify parent component if RA changed
                if (OnCoordinatesChanged.HasDelegate)
                {
                    // Reports the new RA together with the Dec already held internally, so one
                    // field can be pasted without the other's text having to parse.
                    // CheckAndUpdateCoordinates, by contrast, needs both.
                    await OnCoordinatesChanged.InvokeAsync((raHours, _decInternal));
                }

                // Needed because a call arriving from JavaScript is not a Blazor UI event and does
                // not re-render the component on its own.
                StateHasChanged();
            }
            else
            {
                // Dec path: the parsed value is already in degrees, so it is stored as is.
                if (!CoordinateHelper.TryParseDecUniversal(pastedText, out var decDegrees))
                    return;

                _decInternal = decDegrees;

                // Format according to current format for display
                _decText = CoordinateHelper.FormatDec(decDegrees, SessionData.CurrentCoordinateFormat);

                // Notify parent component if Dec changed
                if (OnCoordinatesChanged.HasDelegate)
                {
                    // Pairs the new Dec with the stored RA converted back to hours, e.g. 90
                    // degrees internally is reported as 6.
                    await OnCoordinatesChanged.InvokeAsync((_raInternal / 15.0, decDegrees));
                }

                // Re-render so the box shows the reformatted _decText.
                StateHasChanged();
            }
        }

        /// <summary>Sync from parameters when RA/Dec changed; skip during active edit unless AlwaysUpdateOnCoordChange.</summary>
        protected override void OnParametersSet()
        {
            // React only when the parameters differ from the internal values
            if (_raInternal != (RA * 15.0) || _decInternal != Dec)
            {
                // Take over the new values only before initialization or when AlwaysUpdateOnCoordChange is set
                if (!_isInitialized || AlwaysUpdateOnCoordChange)
                {
                    // Parameters are compared after the same hours-to-degrees step, so RA 2.5
                    // against an internal 37.5 counts as unchanged; the comparison is exact, so
                    // any floating difference counts as a change. Once initialized and with
                    // AlwaysUpdateOnCoordChange false, the internal values stay as they are and
                    // the refresh below redisplays them, not the new parameters.
                    _raInternal = RA * 15.0;
                    _decInternal = Dec;
                }

                // Refresh display from the internal values (skipped while a field has focus)
                UpdateCoordinateInputFields();
            }

            base.OnParametersSet();
        }

        #endregion Lifecycle

        #region Coordinate Format Methods

        /// <summary>Called when app-wide coordinate format changes; refresh display text and re-render.</summary>
        private void OnCoordinateFormatChanged()
        {
            // Unlike UpdateCoordinateInputFields this ignores focus, so an unfinished edit is
            // replaced by the stored value in the new format.
            FormatCoordinatesForDisplay();
            // InvokeAsync puts the re-render on this component's dispatcher, since the event is
            // raised by SessionData rather than by this component's own event handling.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>Refresh display strings from internal RA/Dec unless user is editing (avoids overwriting user input).</summary>
        private void UpdateCoordinateInputFields()
        {
            // Don't update if user is actively editing a field
            if (_raHasFocus || _decHasFocus)
            {
                // With either box focused the texts stay as typed; nothing here queues the skipped
                // refresh, so the texts catch up only on a later parameter change, format change
                // or paste.
                return;
            }

            // Mark as updating from parent to prevent triggering change events
            _isUpdatingFromParent = true;
            // Synchronous, so the flag is set only for the duration of this call.
            FormatCoordinatesForDisplay();

            // Reset flag
            _isUpdatingFromParent = false;
        }

        /// <summary>Format internal RA/Dec (degrees) into _raText/_decText using current coordinate format.</summary>
        private void FormatCoordinatesForDisplay()
        {
            // RA and Dec are internal in DEGREES (0..360 RA, -90..90 Dec).
            // Convert RA to hours only for display according to current format.
            var format = SessionData.CurrentCoordinateFormat;

            // Display Dec as degrees in the selected format (e.g., d:m:s for DMS, decimal for Decimal)
            _decText = CoordinateHelper.FormatDec(_decInternal, format);
            // RA internal is degrees → show hh:mm:ss in chosen format
            _raText = CoordinateHelper.FormatRa(_raInternal, format);
        }

        /// <summary>Handle real-time changes in RA masked text box</summary>
        private async Task OnRaMaskedValueChange(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            // Skipped while a parent-driven refresh is running; otherwise the event's value stands
            // in for _raText, and the stored _decText supplies the other half.
            if (!_isUpdatingFromParent)
            {
                // Check if we have both values now
                await CheckAndUpdateCoordinates(raTextOverride: args.Value?.ToString());
            }
        }

        /// <summary>Handle real-time changes in Dec masked text box</summary>
        private async Task OnDecMaskedValueChange(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            // Mirror of the RA handler: the event value replaces _decText and the stored _raText
            // is used.
            if (!_isUpdatingFromParent)
            {
                // Check if we have both values now
                await CheckAndUpdateCoordinates(decTextOverride: args.Value?.ToString());
            }
        }

        /// <summary>Track focus on RA field to avoid overwriting user input during edit.</summary>
        private void OnRaFocus(Syncfusion.Blazor.Inputs.MaskFocusEventArgs args)
        {
            // Blocks parent-driven refreshes of both texts until this field blurs.
            _raHasFocus = true;
        }

        /// <summary>On RA field blur, commit value when both RA and Dec are valid and OnCoordinatesChanged is set.</summary>
        private async Task OnRaBlur(Syncfusion.Blazor.Inputs.MaskBlurEventArgs args)
        {
            // Cleared before committing, so a parameter update arriving after this can refresh the
            // texts again.
            _raHasFocus = false;
            if (!_isUpdatingFromParent)
            {
                // Commits the bound text; if both fields parse, the parent is notified even when
                // the value did not change.
                await CheckAndUpdateCoordinates(raTextOverride: _raText);
            }
        }

        /// <summary>Track focus on Dec field to avoid overwriting user input during edit.</summary>
        private void OnDecFocus(Syncfusion.Blazor.Inputs.MaskFocusEventArgs args)
        {
            // Mirror of OnRaFocus for the Dec field.
            _decHasFocus = true;
        }

        /// <summary>On Dec field blur, commit value when both RA and Dec are valid and OnCoordinatesChanged is set.</summary>
        private async Task OnDecBlur(Syncfusion.Blazor.Inputs.MaskBlurEventArgs args)
        {
            // Mirror of OnRaBlur for the Dec field.
            _decHasFocus = false;
            if (!_isUpdatingFromParent)
            {
                await CheckAndUpdateCoordinates(decTextOverride: _decText);
            }
        }

        /// <summary>Parse current RA/Dec text, update internal degrees and notify parent via OnCoordinatesChanged (when both present).</summary>
        private async Task CheckAndUpdateCoordinates(string? raTextOverride = null, string? decTextOverride = null)
        {
            // Only notify parent when BOTH fields are filled. The parent then receives (RA, Dec) together and can update its state and e.g. slew a mount.
            if (OnCoordinatesChanged.HasDelegate)
            {
                // Without a subscriber nothing is parsed and the internal values are not updated
                // either, so typing changes only _raText and _decText.
                try
                {
                    // An override supplies the field that just changed; null falls back to the
                    // bound text of that field.
                    var raTxt = raTextOverride ?? _raText;
                    var decTxt = decTextOverride ?? _decText;

                    // Both texts must be non-blank and parse. If either fails, the internal values
                    // and the parent are left as they were, so an incomplete entry has no effect.
                    if (TryParseCoordinates(raTxt, decTxt, out double ra, out double dec))
                    {
                        // The parser returns RA in hours; e.g. 2.5 is stored as 37.5 degrees and
                        // reported to the parent as 2.5.
                        _raInternal = ra * 15.0;
                        _decInternal = dec;

                        // Notify parent component - RA in hours, Dec in degrees
                        await OnCoordinatesChanged.InvokeAsync((ra, dec));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from parsing or from the parent's callback end here and are
                    // logged, not rethrown.
                    Console.WriteLine($"Error parsing coordinates: {ex.Message}");
                }
            }
        }

        /// <summary>Switch the app-wide coordinate format.</summary>
        private void ToggleCoordinateFormat()
        {
            // Repeats the render-time check, so the format changes only when the toggle is
            // enabled.
            if (ShowFormatToggle)
            {
                // SessionData decides which format comes next.
                SessionData.ToggleFormat();
            }
        }

        /// <summary>Get label for coordinate format unit (RA or Dec depending on isRa)</summary>
        private string GetCoordinateFormatUnit(bool isRa)
        {
            // Returns the label suffix for the current format; a value outside the five listed
            // falls back to the colon-separated labels.
            return SessionData.CurrentCoordinateFormat switch
            {
                CoordinateFormat.Decimal => isRa ? "(°)" : "(°)",
                CoordinateFormat.DMS => isRa ? "(h m s)" : "(° ' \")",
                CoordinateFormat.Sexagesimal => isRa ? "(h:m:s)" : "(°:':\")",
                CoordinateFormat.SpaceSeparated => isRa ? "(h m s)" : "(° ' \")",
                CoordinateFormat.Compact => isRa ? "(hms)" : "(°'\")",
                _ => isRa ? "(h:m:s)" : "(°:':\")"
            };
        }

        #endregion Coordinate Format Methods

        #region Coordinate Parsing

        /// <summary>Parse RA (universal: 2h 30m, 45.5°, etc.) and Dec; return false if either is invalid.</summary>
        private bool TryParseCoordinates(string raText, string decText, out double ra, out double dec)
        {
            // Outs are assigned first so that the early return leaves both at zero.
            ra = 0.0;
            dec = 0.0;

            // Blank or whitespace text in either field fails the whole pair.
            if (string.IsNullOrWhiteSpace(raText) || string.IsNullOrWhiteSpace(decText))
                return false;

            // Both parsers run even when the first fails; ra comes back in hours and dec in
            // degrees.
            var raSuccess = CoordinateHelper.TryParseRAUniversal(raText, out ra);
            var decSuccess = CoordinateHelper.TryParseDecUniversal(decText, out dec);

            return raSuccess && decSuccess;
        }

        #endregion Coordinate Parsing

        #region Clipboard Methods

        /// <summary>Copy text to system clipboard.</summary>
        private async Task CopyToClipboard(string text)
        {
            try
            {
                // Copies the text exactly as displayed; any failure is logged only.
                await ClipboardService.SetTextAsync(text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error copying to clipboard: {ex.Message}");
            }
        }

        /// <summary>Read clipboard and apply value to RA or Dec field.</summary>
        private async Task PasteFromClipboard(bool isRaField)
        {
            try
            {
                // Read through the clipboard service, since Blazor's ClipboardEventArgs carries no
                // pasted text.
                string clipboardContent = await ClipboardService.GetTextAsync();
                // Empty or whitespace clipboard content is ignored.
                if (!string.IsNullOrWhiteSpace(clipboardContent))
                {
                    // Trimmed before parsing; the JavaScript path passes its text untrimmed.
                    await HandlePastedText(clipboardContent.Trim(), isRaField);
                }
            }
            catch (Exception ex)
            {
                // Errors from the service or from HandlePastedText, including the parent's
                // callback, are logged here.
                Console.WriteLine($"Error reading from clipboard: {ex.Message}");
            }
        }

        #endregion Clipboard Methods

        #region Input Focus Management

        /// <summary>Clear UI focus from coordinate inputs to avoid stuck focus state after paste or slew. Resets internal focus flags and blurs mask/textbox DOM elements.</summary>
        public async Task ClearInputFocus()
        {
            // Reset focus tracking flags to ensure focus state is cleared
            _raHasFocus = false;
            // The flags are cleared before the JavaScript call, so parent refreshes resume even if
            // the blur fails.
            _decHasFocus = false;

            // Clear focus from any focused input elements
            try
            {
                // Searches the whole document, not just _containerRef, and also blurs the active
                // element when it is an input, so focus leaves any input on the page, not only
                // this component's.
                await JSRuntime.InvokeVoidAsync("eval", @"
                const blurInputs = () => {
                    const maskedInputs = document.querySelectorAll('.e-maskedtextbox input, .e-input-group input, .e-textbox input');
                    const focusedInput = document.activeElement;

                    maskedInputs.forEach(input => {
                        if (input && input.blur && input === document.activeElement) {
                            input.blur();
                        }
                    });

                    if (focusedInput && focusedInput.tagName === 'INPUT' && focusedInput.blur) {
                        focusedInput.blur();
                    }
                };
                blurInputs();
            ");
            }
            catch (Exception ex)
            {
                // Failures are logged only; the focus flags stay cleared either way.
                Console.WriteLine($"Error clearing input focus: {ex.Message}");
            }
        }

        #endregion Input Focus Management

        #region Cleanup

        /// <summary>Unsubscribe from format changes and dispose DotNetObjectReference.</summary>
        public async ValueTask DisposeAsync()
        {
            // Unsubscribing stops SessionData from calling into a disposed component, and
            // disposing the .NET reference makes any later call from the JavaScript listener fail
            // into that listener's own catch.
            try
            {
                // Unsubscribe from events
                SessionData.OnCoordinateFormatChanged -= OnCoordinateFormatChanged;

                // Dispose of DotNetObjectReference
                _dotNetRef?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error disposing MaskedEditableCoordinates: {ex.Message}");
            }

            // No asynchronous work remains; this returns a completed task to satisfy
            // IAsyncDisposable.
            await ValueTask.CompletedTask;
        }

        #endregion Cleanup
    }
}

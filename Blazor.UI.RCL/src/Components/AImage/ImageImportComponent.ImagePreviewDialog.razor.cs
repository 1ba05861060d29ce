/*
 * Renders the header and body templates of a popup that previews one imported frame. Everything it
 * draws comes from fields of the surrounding partial class: _selectedPreviewImage, the preview
 * sequence list and index, the dialog mode flags, and the compare, blink and inspect state.
 * Neither template draws anything while no image is selected. The body takes one of two paths. The
 * first is an image-only stage holding a single ImagePreview, which returns early. The second is a
 * review layout with a toolbar, metric chips, a field-curvature card, a frame-comparison card,
 * blink and warning panels, details and metadata, the preview stage and an inspect panel. Every
 * button and input calls a handler method of the same class; the handler changes those shared
 * fields, and the following render redraws this tree from them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Components.AImage;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.AImage;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model;
using Shared.Model.DTO.CloudStorage;
using Shared.Services;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.AImage
{
    public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Writes one DialogTemplates component into the caller's builder and passes its Header and
        /// Content as render fragments. The fragments are lambdas, so they read the fields when
        /// Blazor renders them, not when this method runs. That is why they reflect the preview
        /// state as it stands at each render. The integer first argument of every builder call is a
        /// sequence number that Blazor's diff uses to match nodes between renders. These numbers
        /// must stay unique and increase through the source, so new markup needs fresh numbers
        /// rather than reused or shifted ones.
        /// </summary>
        private void RenderImagePreviewDialogTemplates(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            // This component is opened here and closed on the last line of the method. Every
            // OpenElement or OpenComponent between them must be matched by a CloseElement or
            // CloseComponent on the same branch of each if and else. Otherwise the siblings that
            // follow end up nested inside the wrong parent. Keep that in mind when adding a
            // conditional block: open and close it inside the same condition.
            __builder2.OpenComponent<global::Syncfusion.Blazor.Popups.DialogTemplates>(4430);
            // The header fragment is built as a lambda and handed over as the Header template.
            // Blazor runs it whenever the dialog renders, so the chips inside always show the
            // currently selected frame rather than the one selected when the dialog first opened.
            __builder2.AddAttribute(4431, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                // The whole header is skipped while no frame is selected. This lets the dialog
                // exist, or be mid-close, with _selectedPreviewImage null without any member
                // access on a null reference below.
                if (_selectedPreviewImage != null)
                {
                    __builder3.OpenElement(4432, "div");
                    __builder3.AddAttribute(4433, "class", "am-settings-dialog__header flex items-start justify-between gap-4");
                    __builder3.OpenElement(4434, "div");
                    __builder3.AddAttribute(4435, "class", "min-w-0");
                    __builder3.OpenElement(4436, "h2");
                    __builder3.AddAttribute(4437, "class", "am-dialog-title am-settings-dialog__title mb-0");
                    // The title switches to the blink wording as soon as the sequence holds two or
                    // more frames. With zero or one frame it reads as a plain preview. The same
                    // Count greater than one test also controls the frame counter further down, so
                    // the title and the counter always agree.
                    __builder3.AddContent(4438, _previewSequenceImages.Count > 1 ? "Blink images" : "Image preview");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(4439, "\r\n                        ");
                    __builder3.OpenElement(4440, "div");
                    __builder3.AddAttribute(4441, "class", "mt-2 flex min-w-0 flex-wrap items-center gap-2 text-xs text-slate-500 dark:text-slate-400");
                    __builder3.OpenElement(4442, "span");
                    __builder3.AddAttribute(4443, "class", "truncate font-medium text-slate-700 dark:text-slate-200");
                    // The file name sits in a truncating span inside a min-w-0 flex column, so a
                    // very long name is cut with an ellipsis instead of pushing the close button
                    // out of the header row.
                    __builder3.AddContent(4444, _selectedPreviewImage.FileName);
                    __builder3.CloseElement();
                    // A name chip is drawn when either the target name or the object name has
                    // visible text. The chip prefers TargetName and falls back to ObjectName only
                    // when TargetName is null, because the ?? operator tests for null and not for
                    // blank text.
                    if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.TargetName) || !string.IsNullOrWhiteSpace(_selectedPreviewImage.ObjectName))
                    {
                        __builder3.OpenElement(4445, "span");
                        __builder3.AddContent(4446, _selectedPreviewImage.TargetName ?? _selectedPreviewImage.ObjectName);
                        __builder3.CloseElement();
                    }
                    __builder3.OpenElement(4447, "span");
                    // The "g" pattern is the current culture's short date plus short time. The
                    // same capture therefore reads differently depending on the user's locale
                    // settings, and no seconds are shown.
                    __builder3.AddContent(4448, _selectedPreviewImage.CaptureDate.ToString("g"));
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(4449, "\r\n                            ");
                    __builder3.OpenElement(4450, "span");
                    // ExposureTime is written as it is, followed by a literal s, so an exposure of
                    // 300 shows as 300s. No rounding, unit change or culture-specific formatting
                    // beyond the default ToString of its type happens here.
                    __builder3.AddContent(4451, _selectedPreviewImage.ExposureTime);
                    __builder3.AddContent(4452, "s");
                    __builder3.CloseElement();
                    // The filter chip is added only when the filter text is non-blank, so frames
                    // without filter metadata simply show one chip fewer instead of an empty pill.
                    if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.Filter))
                    {
                        __builder3.OpenElement(4453, "span");
                        __builder3.AddContent(4454, _selectedPreviewImage.Filter);
                        __builder3.CloseElement();
                    }
                    // _previewSequenceIndex is zero-based, so one is added for display. With index
                    // 2 in a five-frame sequence, the chip reads frame 3 / 5. The chip is left out
                    // for single-frame sequences, where a counter of 1 / 1 would carry no
                    // information.
                    if (_previewSequenceImages.Count > 1)
                    {
                        __builder3.OpenElement(4455, "span");
                        __builder3.AddContent(4456, "frame ");
                        __builder3.AddContent(4457, _previewSequenceIndex + 1);
                        __builder3.AddContent(4458, " / ");
                        __builder3.AddContent(4459, _previewSequenceImages.Count);
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(4460, "\r\n                    ");
                    __builder3.OpenElement(4461, "button");
                    __builder3.AddAttribute(4462, "type", "button");
                    __builder3.AddAttribute(4463, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    // EventCallback.Factory.Create with this as receiver runs
                    // CloseImagePreviewDialog. It then lets the owning component rerender once the
                    // handler completes, so whatever state the close handler clears is reflected
                    // without an explicit StateHasChanged here.
                    __builder3.AddAttribute(4464, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseImagePreviewDialog));
                    __builder3.AddMarkupContent(4465, "\r\n                        Close\r\n                    ");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
            }));
            // The content fragment also draws nothing without a selected frame. Inside it, the
            // image-only branch closes its own elements and then returns from the lambda. The
            // review layout below is therefore never appended to the image-only stage, and vice
            // versa.
            __builder2.AddAttribute(4466, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                if (_selectedPreviewImage != null)
                {
                    // In image-only mode, the dialog body is reduced to one full-size stage with a
                    // floating close button and a single ImagePreview. It has no toolbar, chips,
                    // cards, blink controls or inspect panel.
                    if (_imagePreviewDialogImageOnlyMode)
                    {
                        __builder3.OpenElement(4467, "div");
                        __builder3.AddAttribute(4468, "class", "image-import-preview-image-only-stage");
                        // The stage element is captured into _previewInspectHostRef. The review
                        // layout captures its own stage into the same field. Only one of the two
                        // branches renders in a given pass, so the field always refers to
                        // whichever stage is currently on screen.
                        __builder3.AddElementReferenceCapture(4469, (__value) =>
                        {
                            _previewInspectHostRef = __value;
                        });
                        __builder3.OpenElement(4470, "button");
                        __builder3.AddAttribute(4471, "type", "button");
                        __builder3.AddAttribute(4472, "class", "image-import-preview-image-only-close");
                        __builder3.AddAttribute(4473, "title", "Close");
                        __builder3.AddAttribute(4474, "aria-label", "Close fullscreen preview");
                        // This close button mirrors the header's button. In image-only mode it
                        // gives a close target that sits on the image itself, and it calls the
                        // same CloseImagePreviewDialog handler, so both paths close the dialog
                        // identically.
                        __builder3.AddAttribute(4475, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseImagePreviewDialog));
                        __builder3.AddMarkupContent(4476, "<i class=\"e-icons e-close text-[13px]\" aria-hidden=\"true\"></i>");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(4477, "\n                        ");
                        __builder3.OpenComponent<global::Blazor.UI.RCL.Components.Pages.AImage.ImagePreview>(4478);
                        __builder3.AddComponentParameter(4479, "FilePath", _selectedPreviewImage.FilePath);
                        __builder3.AddComponentParameter(4480, "TargetId", _selectedPreviewImage.TargetId);
                        // The image-only preview passes CompactLayout false and FlatShell true.
                        // The review-layout previews further down instead derive both values from
                        // _imagePreviewDialogShowReviewPanels, so the two modes can look different
                        // while using the same component.
                        __builder3.AddComponentParameter(4481, "CompactLayout", false);
                        __builder3.AddComponentParameter(4482, "HideHeading", true);
                        __builder3.AddComponentParameter(4483, "FlatShell", true);
                        __builder3.AddComponentParameter(4484, "EnableQuickInspect", true);
                        // The four compare parameters each test the same
                        // IsReferenceSwipeCompareActive condition. Either all four carry the swipe
                        // reference buffer, its width, height and identity, or all four are empty
                        // (null, 0, 0, null). The same pattern is repeated on the calibrated and
                        // original previews; keep the four in step when changing one of them.
                        __builder3.AddComponentParameter(4485, "CompareSourceRawPixelData", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourcePixels : null);
                        __builder3.AddComponentParameter(4486, "CompareSourceRawPixelWidth", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceWidth : 0);
                        __builder3.AddComponentParameter(4487, "CompareSourceRawPixelHeight", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceHeight : 0);
                        __builder3.AddComponentParameter(4488, "CompareSourceIdentity", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceIdentity : null);
                        __builder3.AddComponentParameter(4489, "PrimaryLabel", "Current");
                        __builder3.AddComponentParameter(4490, "CompareLabel", "Reference");
                        // Detected stars are passed together with the width and height of the
                        // analysis image they were measured on. This lets ImagePreview relate star
                        // positions to that resolution rather than to the displayed bitmap.
                        __builder3.AddComponentParameter(4491, "DetectedStars", _selectedPreviewImage.ReviewDetectedStars);
                        __builder3.AddComponentParameter(4492, "DetectedStarsSourceWidth", _selectedPreviewImage.ReviewAnalysisWidth);
                        __builder3.AddComponentParameter(4493, "DetectedStarsSourceHeight", _selectedPreviewImage.ReviewAnalysisHeight);
                        // Inspect requests raised inside ImagePreview go to
                        // HandleImagePreviewInspectRequestedAsync. That handler is shared by all
                        // four ImagePreview placements in this method, and the inspect panel at
                        // the end of the review layout displays its result.
                        __builder3.AddComponentParameter(4494, "OnInspectRequested", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Blazor.UI.RCL.Components.Common.ImagePreviewInspectRequest>(this, HandleImagePreviewInspectRequestedAsync));
                        // SetKey gives this ImagePreview an identity distinct from the blink,
                        // calibrated and original instances below, each of which has its own key
                        // constant. When the mode changes, Blazor therefore disposes one instance
                        // and creates a fresh one instead of reusing a component that still holds
                        // another mode's internal state.
                        __builder3.SetKey(SelectedImageOnlyPreviewKey);
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        // Leaving the fragment here keeps the image-only and review layouts
                        // mutually exclusive. Every element opened in this branch has already been
                        // closed, so the render tree stays balanced.
                        return;
                    }

                    // The goal context is resolved once per render and reused by the goal chip in
                    // the metric row and by the Imaging goal card in the details panel, so both
                    // show the same values. A null result hides both.
                    var resolvedGoalContext = GetResolvedPreviewImagingGoalContext();
                    __builder3.OpenElement(4495, "div");
                    __builder3.AddAttribute(4496, "class", "image-import-preview-content pb-1");
                    __builder3.OpenElement(4497, "div");
                    // The same toolbar container is either a bordered card, in review mode, or a
                    // flat strip, when the review panels are hidden. The choice follows
                    // _imagePreviewDialogShowReviewPanels. This flag also decides whether the
                    // metric chips, cards and details below are drawn at all.
                    __builder3.AddAttribute(4498, "class", _imagePreviewDialogShowReviewPanels ? "rounded-[24px] border border-slate-200/80 bg-slate-50/80 p-2.5 dark:border-slate-700/70 dark:bg-slate-900/70" : "image-import-preview-toolbar--flat");
                    __builder3.OpenElement(4499, "div");
                    __builder3.AddAttribute(4500, "class", "flex flex-wrap items-center justify-between gap-2");
                    __builder3.OpenElement(4501, "div");
                    __builder3.AddAttribute(4502, "class", "flex min-w-0 items-center gap-2");
                    __builder3.OpenElement(4503, "div");
                    // In review mode, the heading is the fixed text Review and stretch. In flat
                    // mode it is the file name, capped at roughly half the viewport width and
                    // truncated. The title attribute always carries the full file name, so the
                    // name stays readable on hover when it is cut.
                    __builder3.AddAttribute(4504, "class", _imagePreviewDialogShowReviewPanels ? "text-sm font-semibold text-slate-900 dark:text-white" : "min-w-0 max-w-[52vw] truncate text-sm font-semibold text-slate-100");
                    __builder3.AddAttribute(4505, "title", _selectedPreviewImage.FileName);
                    __builder3.AddContent(4506, _imagePreviewDialogShowReviewPanels ? "Review and stretch" : _selectedPreviewImage.FileName);
                    __builder3.CloseElement();
                    if (_previewSequenceImages.Count > 1)
                    {
                        __builder3.OpenElement(4507, "span");
                        __builder3.AddAttribute(4508, "class", "image-import-preview-summary-chip");
                        __builder3.AddMarkupContent(4509, "\n                                        frame ");
                        __builder3.AddContent(4510, _previewSequenceIndex + 1);
                        __builder3.AddContent(4511, " / ");
                        __builder3.AddContent(4512, _previewSequenceImages.Count);
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(4513, "\r\n                            ");
                    __builder3.OpenElement(4514, "div");
                    __builder3.AddAttribute(4515, "class", "flex flex-wrap items-center gap-2");
                    __builder3.OpenElement(4516, "button");
                    __builder3.AddAttribute(4517, "type", "button");
                    __builder3.AddAttribute(4518, "class", "am-action-btn");
                    // Both step buttons are disabled when the sequence holds zero or one frame,
                    // because there is nothing to move to. Navigation itself, including any
                    // wrap-around at the ends, happens in NavigateToPreviousPreviewImageAsync and
                    // NavigateToNextPreviewImageAsync.
                    __builder3.AddAttribute(4519, "disabled", _previewSequenceImages.Count <= 1);
                    __builder3.AddAttribute(4520, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NavigateToPreviousPreviewImageAsync));
                    __builder3.AddMarkupContent(4521, "<i class=\"e-icons e-chevron-left text-[10px]\"></i>");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(4522, "\r\n                                ");
                    __builder3.OpenElement(4523, "button");
                    __builder3.AddAttribute(4524, "type", "button");
                    __builder3.AddAttribute(4525, "class", "am-action-btn");
                    __builder3.AddAttribute(4526, "disabled", _previewSequenceImages.Count <= 1);
                    __builder3.AddAttribute(4527, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NavigateToNextPreviewImageAsync));
                    __builder3.AddMarkupContent(4528, "<i class=\"e-icons e-chevron-right text-[10px]\"></i>");
                    __builder3.CloseElement();
                    // Blink and its related controls appear only when
                    // ShouldShowReviewAdvancedTools approves the selected frame. If it returns
                    // false, the toolbar shows only the step buttons, the menu and, in flat mode,
                    // the close button.
                    if (ShouldShowReviewAdvancedTools(_selectedPreviewImage))
                    {
                        __builder3.OpenElement(4529, "button");
                        __builder3.AddAttribute(4530, "type", "button");
                        // The active modifier class is appended only while blink is running. The
                        // same _isBlinkModeActive flag also switches the icon between stop and
                        // play and the label between Stop blink and Blink, so all three stay
                        // consistent.
                        __builder3.AddAttribute(4531, "class", "am-action-btn " + (_isBlinkModeActive ? "am-action-btn--active" : string.Empty));
                        // Enabling depends on CanToggleBlinkMode rather than on the sequence
                        // count. The button can therefore stay visible but unusable whenever that
                        // property reports that blink cannot start or stop at the moment.
                        __builder3.AddAttribute(4532, "disabled", !CanToggleBlinkMode);
                        __builder3.AddAttribute(4533, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleBlinkModeAsync));
                        __builder3.OpenElement(4534, "i");
                        __builder3.AddAttribute(4535, "class", "e-icons " + (_isBlinkModeActive ? "e-stop" : "e-play") + " text-[10px]");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(4536, "\n                                        ");
                        __builder3.OpenElement(4537, "span");
                        __builder3.AddContent(4538, _isBlinkModeActive ? "Stop blink" : "Blink");
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        // The speed field and the stretch-mode switch need at least two frames.
                        // With a single frame only the Blink button remains, and its enabled state
                        // is left to CanToggleBlinkMode.
                        if (_previewSequenceImages.Count > 1)
                        {
                            __builder3.OpenElement(4539, "label");
                            __builder3.AddAttribute(4540, "class", "image-import-blink-speed-field");
                            __builder3.AddAttribute(4541, "title", "Blink speed in milliseconds");
                            __builder3.AddMarkupContent(4542, "<span class=\"image-import-blink-speed-field__label\">Speed</span>\n                                            ");
                            __builder3.OpenElement(4543, "input");
                            __builder3.AddAttribute(4544, "class", "image-import-blink-speed-field__input");
                            __builder3.AddAttribute(4545, "type", "number");
                            // The min, max and step values of 100, 5000 and 50 only guide the
                            // browser's spinner and form validation. A typed value such as 20
                            // still reaches HandlePreviewBlinkIntervalChanged unchanged. The
                            // change event fires when the edit is committed, not on every
                            // keystroke.
                            __builder3.AddAttribute(4546, "min", "100");
                            __builder3.AddAttribute(4547, "max", "5000");
                            __builder3.AddAttribute(4548, "step", "50");
                            // The value is a one-way binding from _previewBlinkIntervalMs. The
                            // field only changes the stored interval through the onchange handler,
                            // never through a two-way bind.
                            __builder3.AddAttribute(4549, "value", _previewBlinkIntervalMs);
                            __builder3.AddAttribute(4550, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandlePreviewBlinkIntervalChanged));
                            // Keydown is stopped from bubbling out of the speed input. Arrow keys
                            // and other keys typed here therefore do not reach listeners on
                            // ancestor elements, such as the dialog's own keyboard handling, while
                            // the user edits the number.
                            __builder3.AddEventStopPropagationAttribute(4551, "onkeydown", true);
                            __builder3.AddAttribute(4552, "aria-label", "Blink speed in milliseconds");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(4553, "\n                                            ");
                            __builder3.AddMarkupContent(4554, "<span class=\"image-import-blink-speed-field__unit\">ms</span>");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(4555, "\n                                        ");
                            __builder3.OpenElement(4556, "button");
                            __builder3.AddAttribute(4557, "type", "button");
                            __builder3.AddAttribute(4558, "class", "am-action-btn");
                            __builder3.AddAttribute(4559, "title", "Switch blink stretch mode");
                            // This button calls ToggleBlinkStretchModeAsync. The text inside it
                            // comes from GetBlinkStretchModeLabel on each render, so the label
                            // always names the mode currently held by the component.
                            __builder3.AddAttribute(4560, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleBlinkStretchModeAsync));
                            __builder3.AddMarkupContent(4561, "<i class=\"bi bi-circle-half text-[10px]\" aria-hidden=\"true\"></i>\n                                            ");
                            __builder3.OpenElement(4562, "span");
                            __builder3.AddContent(4563, GetBlinkStretchModeLabel());
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                    }
                    // The menu's items are rebuilt by GetPreviewDialogMenuItems on every render,
                    // so enabled or visible entries can depend on the current frame. The chosen
                    // entry reaches HandlePreviewDialogActionSelected as a string, and that method
                    // dispatches on it.
                    __builder3.OpenComponent<global::Blazor.UI.RCL.Components.Common.AmDropdownMenu>(4564);
                    __builder3.AddComponentParameter(4565, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
                    __builder3.AddComponentParameter(4566, "IconCss", "e-icons e-menu");
                    __builder3.AddComponentParameter(4567, "Items", GetPreviewDialogMenuItems());
                    __builder3.AddComponentParameter(4568, "OnItemSelected", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandlePreviewDialogActionSelected));
                    __builder3.CloseComponent();
                    // Only the flat layout gets this extra close button inside the toolbar. The
                    // review layout relies on the header's Close button instead.
                    if (!_imagePreviewDialogShowReviewPanels)
                    {
                        __builder3.OpenElement(4569, "button");
                        __builder3.AddAttribute(4570, "type", "button");
                        __builder3.AddAttribute(4571, "class", "am-action-btn");
                        __builder3.AddAttribute(4572, "title", "Close");
                        __builder3.AddAttribute(4573, "aria-label", "Close fullscreen preview");
                        __builder3.AddAttribute(4574, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseImagePreviewDialog));
                        __builder3.AddMarkupContent(4575, "<i class=\"e-icons e-close text-[12px]\" aria-hidden=\"true\"></i>");
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                    __builder3.CloseElement();

                    // The metric chip row belongs to the review layout only. Each chip is
                    // conditional on its own value, so a frame without analysis data shows just
                    // the date and exposure chips that are always present.
                    if (_imagePreviewDialogShowReviewPanels)
                    {
                        __builder3.OpenElement(4576, "div");
                        __builder3.AddAttribute(4577, "class", "mt-2 flex flex-wrap items-center gap-2");
                        __builder3.OpenElement(4578, "span");
                        __builder3.AddAttribute(4579, "class", "image-import-preview-summary-chip");
                        __builder3.AddMarkupContent(4580, "<i class=\"bi bi-calendar3\"></i>\r\n                                ");
                        // The date is formatted with the same "g" short date and time pattern as
                        // the header. Both places therefore show the same capture time in the same
                        // culture-dependent form.
                        __builder3.AddContent(4581, _selectedPreviewImage.CaptureDate.ToString("g"));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(4582, "\r\n                            ");
                        __builder3.OpenElement(4583, "span");
                        __builder3.AddAttribute(4584, "class", "image-import-preview-summary-chip");
                        __builder3.AddMarkupContent(4585, "<i class=\"bi bi-stopwatch\"></i>\r\n                                ");
                        __builder3.AddContent(4586, _selectedPreviewImage.ExposureTime);
                        __builder3.AddMarkupContent(4587, "s\r\n                            ");
                        __builder3.CloseElement();
                        if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.Filter))
                        {
                            __builder3.OpenElement(4588, "span");
                            __builder3.AddAttribute(4589, "class", "image-import-preview-summary-chip border-sky-200 bg-sky-50 text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200");
                            __builder3.AddMarkupContent(4590, "<i class=\"bi bi-funnel\"></i>\r\n                                    ");
                            __builder3.AddContent(4591, _selectedPreviewImage.Filter);
                            __builder3.CloseElement();
                        }
                        // The nullable HfdPixels value is displayed under the label HFR with two
                        // decimals, so 3.14159 reads HFR 3.14. F2 uses the current culture, so
                        // some locales show a comma as the decimal separator.
                        if (_selectedPreviewImage.HfdPixels.HasValue)
                        {
                            __builder3.OpenElement(4592, "span");
                            __builder3.AddAttribute(4593, "class", "image-import-preview-summary-chip");
                            __builder3.AddMarkupContent(4594, "\r\n                                    HFR ");
                            __builder3.AddContent(4595, _selectedPreviewImage.HfdPixels.Value.ToString("F2"));
                            __builder3.CloseElement();
                        }
                        // The star count is an integer shown without formatting. A count of zero
                        // still shows a chip, because only a missing value (HasValue false) hides
                        // it.
                        if (_selectedPreviewImage.StarCount.HasValue)
                        {
                            __builder3.OpenElement(4596, "span");
                            __builder3.AddAttribute(4597, "class", "image-import-preview-summary-chip");
                            __builder3.AddMarkupContent(4598, "\r\n                                    Stars ");
                            __builder3.AddContent(4599, _selectedPreviewImage.StarCount.Value);
                            __builder3.CloseElement();
                        }
                        if (_selectedPreviewImage.SignalToNoiseRatio.HasValue)
                        {
                            __builder3.OpenElement(4600, "span");
                            __builder3.AddAttribute(4601, "class", "image-import-preview-summary-chip");
                            __builder3.AddMarkupContent(4602, "\r\n                                    SNR ");
                            // SNR is rounded to one decimal, so 42.37 shows as SNR 42.4. Like the
                            // other metric chips, it uses the current culture's decimal separator.
                            __builder3.AddContent(4603, _selectedPreviewImage.SignalToNoiseRatio.Value.ToString("F1"));
                            __builder3.CloseElement();
                        }
                        if (_selectedPreviewImage.AverageEccentricity.HasValue)
                        {
                            __builder3.OpenElement(4604, "span");
                            __builder3.AddAttribute(4605, "class", "image-import-preview-summary-chip border-slate-200 bg-slate-50 text-slate-700 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-200");
                            __builder3.AddMarkupContent(4606, "\r\n                                    Ecc ");
                            // Eccentricity uses two decimals (0.4567 shows as Ecc 0.46) and has
                            // its own neutral slate styling, unlike the plain summary chips around
                            // it.
                            __builder3.AddContent(4607, _selectedPreviewImage.AverageEccentricity.Value.ToString("F2"));
                            __builder3.CloseElement();
                        }
                        if (_selectedPreviewImage.MedianAdu.HasValue)
                        {
                            __builder3.OpenElement(4608, "span");
                            __builder3.AddAttribute(4609, "class", "image-import-preview-summary-chip");
                            __builder3.AddMarkupContent(4610, "\r\n                                    Median ");
                            // F0 rounds the median to a whole number, so 1523.6 becomes Median
                            // 1524. Only a missing value hides the chip; a median of zero is still
                            // shown.
                            __builder3.AddContent(4611, _selectedPreviewImage.MedianAdu.Value.ToString("F0"));
                            __builder3.CloseElement();
                        }
                        // When local calibration applies to this frame, the calibration set is
                        // resolved once. The same result then feeds the CSS, title and label
                        // lookups for both badges, the Dark badge and the Flat badge, so the two
                        // always describe the same resolved set.
                        if (ShouldOfferLocalCalibration(_selectedPreviewImage))
                        {
                            var resolvedCalibration = GetResolvedLocalCalibrationSet(_selectedPreviewImage);
                            __builder3.OpenElement(4612, "span");
                            __builder3.AddAttribute(4613, "class", GetLocalCalibrationFrameMatchBadgeCss(resolvedCalibration, CloudCaptureFrameTypeDto.Dark));
                            __builder3.AddAttribute(4614, "title", GetLocalCalibrationFrameMatchTitle(resolvedCalibration, CloudCaptureFrameTypeDto.Dark));
                            __builder3.AddMarkupContent(4615, "<i class=\"bi bi-magic\"></i>\n                                    ");
                            __builder3.AddContent(4616, GetLocalCalibrationFrameMatchLabel(resolvedCalibration, CloudCaptureFrameTypeDto.Dark));
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(4617, "\n                                ");
                            __builder3.OpenElement(4618, "span");
                            __builder3.AddAttribute(4619, "class", GetLocalCalibrationFrameMatchBadgeCss(resolvedCalibration, CloudCaptureFrameTypeDto.Flat));
                            __builder3.AddAttribute(4620, "title", GetLocalCalibrationFrameMatchTitle(resolvedCalibration, CloudCaptureFrameTypeDto.Flat));
                            __builder3.AddMarkupContent(4621, "<i class=\"bi bi-magic\"></i>\n                                    ");
                            __builder3.AddContent(4622, GetLocalCalibrationFrameMatchLabel(resolvedCalibration, CloudCaptureFrameTypeDto.Flat));
                            __builder3.CloseElement();
                        }
                        // The comparison badge shows the comparison's ShortLabel, with styling
                        // from GetReferenceComparisonBadgeCss. The same ReferenceComparison object
                        // also controls whether the larger Frame comparison card renders further
                        // down.
                        if (_selectedPreviewImage.ReferenceComparison != null)
                        {
                            __builder3.OpenElement(4623, "span");
                            __builder3.AddAttribute(4624, "class", GetReferenceComparisonBadgeCss(_selectedPreviewImage.ReferenceComparison));
                            __builder3.AddContent(4625, _selectedPreviewImage.ReferenceComparison.ShortLabel);
                            __builder3.CloseElement();
                        }
                        if (_selectedPreviewImage.TargetSuggestion != null)
                        {
                            __builder3.OpenElement(4626, "span");
                            // The suggestion badge combines the class from GetSuggestionBadgeCss
                            // with fixed pill layout classes. The helper only has to decide
                            // colour, while shape and spacing stay the same for every confidence
                            // level.
                            __builder3.AddAttribute(4627, "class", GetSuggestionBadgeCss(_selectedPreviewImage.TargetSuggestion) + " inline-flex items-center gap-1.5 rounded-full border px-3 py-1 text-xs font-medium");
                            __builder3.AddMarkupContent(4628, "<i class=\"bi bi-stars\"></i>\r\n                                    ");
                            // ConfidencePercent is written as it is, followed by the literal %
                            // target. A value of 87 shows as 87% target, and no rounding is
                            // applied here.
                            __builder3.AddContent(4629, _selectedPreviewImage.TargetSuggestion.ConfidencePercent);
                            __builder3.AddMarkupContent(4630, "% target\r\n                                ");
                            __builder3.CloseElement();
                        }
                        if (resolvedGoalContext != null)
                        {
                            __builder3.OpenElement(4631, "span");
                            __builder3.AddAttribute(4632, "class", "inline-flex items-center gap-1.5 rounded-full border border-violet-200 bg-violet-50 px-3 py-1 text-xs font-medium text-violet-700 dark:border-violet-500/20 dark:bg-violet-500/10 dark:text-violet-200");
                            __builder3.AddMarkupContent(4633, "<i class=\"bi bi-bullseye\"></i>\r\n                                    ");
                            // The goal chip shows the goal's filter label and, in a nested span,
                            // min followed by MinimumGradeBand. These are the same two values the
                            // Imaging goal card lists in the details panel.
                            __builder3.AddContent(4634, resolvedGoalContext.FilterLabel);
                            __builder3.AddMarkupContent(4635, "\r\n                                    ");
                            __builder3.OpenElement(4636, "span");
                            __builder3.AddContent(4637, "min ");
                            __builder3.AddContent(4638, resolvedGoalContext.MinimumGradeBand);
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        // The grade chip appears only for a non-blank band. The optional score is
                        // appended in its own span, rounded to a whole number, so a band with
                        // score 78.4 shows the band text followed by 78.
                        if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.AutoGradeBand))
                        {
                            __builder3.OpenElement(4639, "span");
                            __builder3.AddAttribute(4640, "class", GetGradeBadgeClass(_selectedPreviewImage.AutoGradeBand) + " inline-flex items-center gap-1.5 rounded-full px-3 py-1 text-xs font-semibold");
                            __builder3.AddMarkupContent(4641, "<i class=\"bi bi-speedometer2\"></i>\r\n                                    ");
                            __builder3.AddContent(4642, _selectedPreviewImage.AutoGradeBand);
                            if (_selectedPreviewImage.AutoGradeScore.HasValue)
                            {
                                __builder3.OpenElement(4643, "span");
                                __builder3.AddContent(4644, _selectedPreviewImage.AutoGradeScore.Value.ToString("F0"));
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();

                        // The field-curvature card has three possible states. With a heatmap it
                        // shows the controls, stats, 3D plots and grid. Without a heatmap, if the
                        // analysis is not collapsed, it shows a status footnote instead. Otherwise
                        // it shows just the title.
                        if (ShouldShowReviewFieldAnalysisCard(_selectedPreviewImage))
                        {
                            // The heatmap is rebuilt on every render for the current
                            // _reviewFieldSurfaceValueMode. The surface plots are derived from
                            // that same heatmap, so the plots and the grid always describe the
                            // same metric and the same data.
                            var heatmap = BuildReviewFieldHeatmap(_selectedPreviewImage, _reviewFieldSurfaceValueMode);
                            var surfacePlots = GetReviewFieldSurfacePlots(_selectedPreviewImage, heatmap);
                            __builder3.OpenElement(4645, "div");
                            __builder3.AddAttribute(4646, "class", "image-import-field-heatmap");
                            __builder3.OpenElement(4647, "div");
                            __builder3.AddAttribute(4648, "class", "image-import-field-heatmap__header");
                            __builder3.OpenElement(4649, "div");
                            __builder3.AddAttribute(4650, "class", "image-import-field-heatmap__top-row");
                            __builder3.AddMarkupContent(4651, "<div><div class=\"image-import-field-heatmap__title\">Field curvature</div></div>");
                            if (heatmap != null)
                            {
                                __builder3.OpenElement(4652, "div");
                                __builder3.AddAttribute(4653, "class", "image-import-field-heatmap__surface-controls");
                                // The single-metric toggle is hidden while Both is checked. The
                                // Both option's own tooltip describes showing the HFR and
                                // eccentricity plots together, which leaves no single metric to
                                // switch between.
                                if (!_reviewFieldSurfaceShowBothPlots)
                                {
                                    __builder3.OpenElement(4654, "button");
                                    __builder3.AddAttribute(4655, "type", "button");
                                    __builder3.AddAttribute(4656, "class", "image-import-field-heatmap__surface-button image-import-field-heatmap__surface-button--ghost");
                                    __builder3.AddAttribute(4657, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleReviewFieldSurfaceValueMode));
                                    __builder3.AddContent(4658, "Metric: ");
                                    __builder3.AddContent(4659, GetReviewFieldSurfaceValueModeLabel());
                                    __builder3.CloseElement();
                                }
                                __builder3.OpenElement(4660, "button");
                                __builder3.AddAttribute(4661, "type", "button");
                                __builder3.AddAttribute(4662, "class", "image-import-field-heatmap__surface-button image-import-field-heatmap__surface-button--icon");
                                __builder3.AddAttribute(4663, "title", "Surface settings");
                                __builder3.AddAttribute(4664, "aria-label", "Surface settings");
                                __builder3.AddAttribute(4665, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleReviewFieldSurfaceSettings));
                                __builder3.AddContent(4666, SettingsSlidersIconSvg);
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                            // The settings panel needs both a heatmap and the open flag. If the
                            // heatmap disappears, for example when moving to a frame without
                            // analysis, the panel vanishes even though
                            // _reviewFieldSurfaceSettingsOpen is still true.
                            if (heatmap != null && _reviewFieldSurfaceSettingsOpen)
                            {
                                __builder3.OpenElement(4667, "div");
                                __builder3.AddAttribute(4668, "class", "image-import-field-heatmap__surface-settings-panel");
                                __builder3.OpenElement(4669, "label");
                                __builder3.AddAttribute(4670, "class", "image-import-field-heatmap__surface-toggle");
                                __builder3.AddAttribute(4671, "title", "Show or hide the main field mesh.");
                                __builder3.OpenElement(4672, "input");
                                __builder3.AddAttribute(4673, "type", "checkbox");
                                // Each checkbox is two-way bound. FormatValue turns the bool into
                                // the checked attribute, CreateBinder writes the box's new state
                                // straight into the field, and SetUpdatesAttributeName tells the
                                // diff that the browser changes checked itself. No other handler
                                // runs, so any view that depends on these flags is recomputed on
                                // the render that follows the change.
                                __builder3.AddAttribute(4674, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_reviewFieldSurfaceShowMesh));
                                __builder3.AddAttribute(4675, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _reviewFieldSurfaceShowMesh = __value, _reviewFieldSurfaceShowMesh));
                                __builder3.SetUpdatesAttributeName("checked");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4676, "\n                                                ");
                                __builder3.AddMarkupContent(4677, "<span>Mesh</span>");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4678, "\n                                            ");
                                __builder3.OpenElement(4679, "label");
                                __builder3.AddAttribute(4680, "class", "image-import-field-heatmap__surface-toggle");
                                __builder3.AddAttribute(4681, "title", "Show or hide the curvature guide plate.");
                                __builder3.OpenElement(4682, "input");
                                __builder3.AddAttribute(4683, "type", "checkbox");
                                __builder3.AddAttribute(4684, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_reviewFieldSurfaceShowCurvatureGuide));
                                __builder3.AddAttribute(4685, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _reviewFieldSurfaceShowCurvatureGuide = __value, _reviewFieldSurfaceShowCurvatureGuide));
                                __builder3.SetUpdatesAttributeName("checked");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4686, "\n                                                ");
                                __builder3.AddMarkupContent(4687, "<span>Guide</span>");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4688, "\n                                            ");
                                __builder3.OpenElement(4689, "label");
                                __builder3.AddAttribute(4690, "class", "image-import-field-heatmap__surface-toggle");
                                __builder3.AddAttribute(4691, "title", "Show or hide the value label of each sampled data point.");
                                __builder3.OpenElement(4692, "input");
                                __builder3.AddAttribute(4693, "type", "checkbox");
                                __builder3.AddAttribute(4694, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_reviewFieldSurfaceShowPointValues));
                                __builder3.AddAttribute(4695, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _reviewFieldSurfaceShowPointValues = __value, _reviewFieldSurfaceShowPointValues));
                                __builder3.SetUpdatesAttributeName("checked");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4696, "\n                                                ");
                                __builder3.AddMarkupContent(4697, "<span>Values</span>");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4698, "\n                                            ");
                                __builder3.OpenElement(4699, "label");
                                __builder3.AddAttribute(4700, "class", "image-import-field-heatmap__surface-toggle");
                                __builder3.AddAttribute(4701, "title", "Show separate HFR and eccentricity 3D plots together.");
                                __builder3.OpenElement(4702, "input");
                                __builder3.AddAttribute(4703, "type", "checkbox");
                                // Checking Both changes more than the plots. It also hides the
                                // Metric toggle above on the next render, because that toggle is
                                // only drawn while _reviewFieldSurfaceShowBothPlots is false.
                                __builder3.AddAttribute(4704, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_reviewFieldSurfaceShowBothPlots));
                                __builder3.AddAttribute(4705, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _reviewFieldSurfaceShowBothPlots = __value, _reviewFieldSurfaceShowBothPlots));
                                __builder3.SetUpdatesAttributeName("checked");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4706, "\n                                                ");
                                __builder3.AddMarkupContent(4707, "<span>Both</span>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            // The stats row shows four short labels from the heatmap: center,
                            // spread, bias and curvature. Each label's longer summary goes into
                            // its title attribute, so the full explanation appears on hover
                            // without taking space in the row.
                            if (heatmap != null)
                            {
                                __builder3.OpenElement(4708, "div");
                                __builder3.AddAttribute(4709, "class", "image-import-field-heatmap__stats");
                                __builder3.OpenElement(4710, "span");
                                __builder3.AddAttribute(4711, "class", "image-import-field-heatmap__stat");
                                __builder3.AddAttribute(4712, "title", heatmap.CenterSummary);
                                __builder3.AddContent(4713, "Center ");
                                __builder3.AddContent(4714, heatmap.CenterValueLabel);
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4715, "\r\n                                            ");
                                __builder3.OpenElement(4716, "span");
                                __builder3.AddAttribute(4717, "class", "image-import-field-heatmap__stat");
                                __builder3.AddAttribute(4718, "title", heatmap.SpreadSummary);
                                __builder3.AddContent(4719, "Spread ");
                                __builder3.AddContent(4720, heatmap.SpreadLabel);
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4721, "\r\n                                            ");
                                __builder3.OpenElement(4722, "span");
                                __builder3.AddAttribute(4723, "class", "image-import-field-heatmap__stat");
                                __builder3.AddAttribute(4724, "title", heatmap.BiasSummary);
                                __builder3.AddContent(4725, "Bias ");
                                __builder3.AddContent(4726, heatmap.BiasLabel);
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4727, "\r\n                                            ");
                                __builder3.OpenElement(4728, "span");
                                __builder3.AddAttribute(4729, "class", "image-import-field-heatmap__stat");
                                __builder3.AddAttribute(4730, "title", heatmap.CurvatureSummary);
                                __builder3.AddContent(4731, "Curvature ");
                                __builder3.AddContent(4732, heatmap.CurvatureLabel);
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                            if (heatmap != null)
                            {
                                // A heatmap can exist with no surface plots. In that case the
                                // surface section is skipped and only the grid renders. The
                                // wrapper's CSS class depends on the plot count, and each plot is
                                // told whether it shares the row with others.
                                if (surfacePlots.Count > 0)
                                {
                                    __builder3.OpenElement(4733, "div");
                                    __builder3.AddAttribute(4734, "class", "image-import-field-heatmap__surface");
                                    __builder3.OpenElement(4735, "div");
                                    __builder3.AddAttribute(4736, "class", GetReviewFieldSurfacePlotsCssClass(surfacePlots.Count));
                                    foreach (var plot in surfacePlots)
                                    {
                                        __builder3.AddContent(4737, RenderReviewFieldSurfacePlot(plot, surfacePlots.Count > 1));
                                    }
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                __builder3.OpenElement(4738, "div");
                                __builder3.AddAttribute(4739, "class", "image-import-field-heatmap__grid");
                                __builder3.AddAttribute(4740, "role", "img");
                                __builder3.AddAttribute(4741, "aria-label", "Estimated field flatness and curvature heatmap");
                                // Cells render in the order of heatmap.Cells, and the CSS grid
                                // lays them out. Each cell's inline style, main value and
                                // secondary text are all computed for the current value mode, so
                                // switching the metric restyles the whole grid on the next render.
                                foreach (var cell in heatmap.Cells)
                                {
                                    __builder3.OpenElement(4742, "div");
                                    __builder3.AddAttribute(4743, "class", "image-import-field-heatmap__cell");
                                    __builder3.AddAttribute(4744, "style", GetReviewFieldHeatmapCellStyle(cell, _reviewFieldSurfaceValueMode));
                                    __builder3.AddAttribute(4745, "title", cell.Tooltip);
                                    __builder3.OpenElement(4746, "div");
                                    __builder3.AddAttribute(4747, "class", "image-import-field-heatmap__cell-header");
                                    __builder3.OpenElement(4748, "span");
                                    __builder3.AddAttribute(4749, "class", "image-import-field-heatmap__cell-label");
                                    __builder3.AddContent(4750, cell.Label);
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4751, "\r\n                                                    <span class=\"image-import-field-heatmap__cell-signal\" aria-hidden=\"true\"></span>");
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4752, "\r\n                                                ");
                                    __builder3.OpenElement(4753, "span");
                                    __builder3.AddAttribute(4754, "class", "image-import-field-heatmap__cell-value");
                                    __builder3.AddContent(4755, GetReviewFieldHeatmapCellPrimaryLabel(cell, _reviewFieldSurfaceValueMode));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4756, "\r\n                                                ");
                                    __builder3.OpenElement(4757, "span");
                                    __builder3.AddAttribute(4758, "class", "image-import-field-heatmap__cell-meta");
                                    __builder3.AddContent(4759, GetReviewFieldHeatmapCellSecondaryLabel(cell, _reviewFieldSurfaceValueMode));
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                __builder3.CloseElement();
                            }
                            else if (!IsReviewFieldAnalysisCollapsed(_selectedPreviewImage))
                            {
                                __builder3.OpenElement(4760, "div");
                                __builder3.AddAttribute(4761, "class", "image-import-field-heatmap__footnote");
                                __builder3.AddContent(4762, GetReviewFieldAnalysisStatusText(_selectedPreviewImage));
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }

                        // The comparison card shows for any frame that has a result, and for the
                        // frame marked as the compare reference while a compare is running; a
                        // running compare without a result falls through to the spinner further
                        // down.
                        if (_selectedPreviewImage.ReferenceComparison != null || (_isReviewReferenceCompareRunning && IsReferenceCompareReference(_selectedPreviewImage)))
                        {
                            // comparison can be null here. That happens when the card was entered
                            // only because a compare is running on the reference frame.
                            // previewReferenceSummary is filled only when the selected frame is
                            // the compare reference; for any other frame it stays null, and the
                            // results panel is skipped.
                            var comparison = _selectedPreviewImage.ReferenceComparison;
                            var previewReferenceSummary = IsReferenceCompareReference(_selectedPreviewImage) ? _reviewReferenceCompareSummary : null;
                            // The progress percentage is computed for every comparison card but is
                            // used only by the reference frame's progress bar.
                            var progressPercent = GetReferenceCompareProgressPercent();
                            __builder3.OpenElement(4763, "div");
                            __builder3.AddAttribute(4764, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-4 dark:border-slate-700/70 dark:bg-slate-900/70");
                            __builder3.AddMarkupContent(4765, "<div class=\"flex items-center justify-between gap-3\"><div class=\"text-sm font-semibold text-slate-900 dark:text-white\">Frame comparison</div></div>");
                            if (comparison != null)
                            {
                                if (comparison.IsReferenceFrame)
                                {
                                    // The progress bar appears whenever a compare has a positive
                                    // total, whether it is running or finished. The completed
                                    // figure comes from GetReferenceCompareCompletedCount, fed
                                    // with both the processed and the skipped counters, so skipped
                                    // frames are passed to the progress count as well as analysed
                                    // ones.
                                    if (_reviewReferenceCompareTotalCount > 0)
                                    {
                                        __builder3.OpenElement(4766, "div");
                                        __builder3.AddAttribute(4767, "class", "mt-3");
                                        __builder3.OpenElement(4768, "div");
                                        __builder3.AddAttribute(4769, "class", "flex items-center justify-between gap-3 text-[11px] font-medium text-slate-600 dark:text-slate-300");
                                        __builder3.OpenElement(4770, "span");
                                        __builder3.AddContent(4771, GetReferenceCompareCompletedCount(_reviewReferenceCompareProcessedCount, _reviewReferenceCompareSkippedCount));
                                        __builder3.AddContent(4772, " / ");
                                        __builder3.AddContent(4773, _reviewReferenceCompareTotalCount);
                                        __builder3.AddContent(4774, " analyzed");
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4775, "\n                                                ");
                                        __builder3.OpenElement(4776, "div");
                                        __builder3.AddAttribute(4777, "class", "mt-2 h-2 overflow-hidden rounded-full bg-slate-100/80 dark:bg-slate-800/80");
                                        __builder3.OpenElement(4778, "div");
                                        __builder3.AddAttribute(4779, "class", "h-full rounded-full bg-slate-500 transition-all duration-200");
                                        // The width is formatted with InvariantCulture so that CSS
                                        // always gets plain digits. F0 rounds, so 37.6 produces
                                        // width: 38%. Without the invariant culture, a locale with
                                        // a comma separator could emit a value the browser does
                                        // not parse as intended.
                                        __builder3.AddAttribute(4780, "style", "width: " + progressPercent.ToString("F0", CultureInfo.InvariantCulture) + "%");
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                    }
                                    // The results panel sorts the compared peers into four
                                    // buckets: accepted, slight or review, different, and very
                                    // different. Each bucket is a button that opens a list of its
                                    // frames and is disabled when the bucket is empty, so
                                    // zero-count buckets cannot open an empty dialog.
                                    if (previewReferenceSummary != null)
                                    {
                                        __builder3.OpenElement(4781, "div");
                                        __builder3.AddAttribute(4782, "class", "mt-4 grid gap-3 xl:grid-cols-[minmax(0,1.2fr)_minmax(0,0.8fr)]");
                                        __builder3.OpenElement(4783, "div");
                                        __builder3.AddAttribute(4784, "class", "rounded-[20px] border border-slate-200/80 bg-white/80 p-3 dark:border-slate-700/70 dark:bg-slate-900/60");
                                        __builder3.AddMarkupContent(4785, "<div class=\"text-xs font-semibold uppercase tracking-[0.08em] text-slate-500 dark:text-slate-400\">Results</div>\n                                                    ");
                                        __builder3.OpenElement(4786, "div");
                                        __builder3.AddAttribute(4787, "class", "mt-2 text-sm font-semibold text-slate-900 dark:text-white");
                                        __builder3.AddContent(4788, previewReferenceSummary.SummaryText);
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4789, "\r\n                                                    ");
                                        __builder3.OpenElement(4790, "div");
                                        __builder3.AddAttribute(4791, "class", "mt-1 text-xs leading-6 text-slate-600 dark:text-slate-300");
                                        __builder3.AddContent(4792, previewReferenceSummary.RecommendedActionText);
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4793, "\r\n                                                    ");
                                        __builder3.OpenElement(4794, "div");
                                        __builder3.AddAttribute(4795, "class", "mt-3 flex flex-wrap gap-2 text-[11px]");
                                        __builder3.OpenElement(4796, "span");
                                        __builder3.AddAttribute(4797, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                        __builder3.AddContent(4798, previewReferenceSummary.ComparedPeerCount);
                                        __builder3.AddContent(4799, " / ");
                                        __builder3.AddContent(4800, previewReferenceSummary.TotalPeerCount);
                                        __builder3.AddContent(4801, " compared");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4802, "\n                                                        ");
                                        __builder3.OpenElement(4803, "button");
                                        __builder3.AddAttribute(4804, "type", "button");
                                        __builder3.AddAttribute(4805, "class", "rounded-full border border-emerald-200/80 bg-emerald-50 px-2 py-1 font-semibold text-emerald-700 transition hover:border-emerald-300 hover:bg-emerald-100 disabled:cursor-not-allowed disabled:opacity-50 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-200 dark:hover:bg-emerald-500/20");
                                        __builder3.AddAttribute(4806, "disabled", previewReferenceSummary.RecommendedAcceptKeys.Count == 0);
                                        // The click lambda closes over the previewReferenceSummary
                                        // local from this render. A click therefore opens the key
                                        // list as it stood when the button was drawn, together
                                        // with the title, explanation and Import decision passed
                                        // to OpenReferenceCompareBucketDialog.
                                        __builder3.AddAttribute(4807, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            OpenReferenceCompareBucketDialog("Accepted frames", previewReferenceSummary.RecommendedAcceptKeys, "Frames close enough to the selected frame that comparison recommends keeping them ready.", PendingImportReviewDecision.Import);
                                        }));
                                        __builder3.AddContent(4808, previewReferenceSummary.RecommendedAcceptKeys.Count);
                                        __builder3.AddMarkupContent(4809, " accepted\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4810, "\n                                                        ");
                                        __builder3.OpenElement(4811, "button");
                                        __builder3.AddAttribute(4812, "type", "button");
                                        __builder3.AddAttribute(4813, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 font-semibold text-slate-700 transition hover:border-slate-300 hover:bg-slate-100 disabled:cursor-not-allowed disabled:opacity-50 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200 dark:hover:bg-slate-800");
                                        __builder3.AddAttribute(4814, "disabled", previewReferenceSummary.RecommendedReviewKeys.Count == 0);
                                        __builder3.AddAttribute(4815, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            // The review bucket passes null as its decision.
                                            // Unlike the other three buckets, it has no decision
                                            // to offer: those frames are meant for manual review,
                                            // not for being marked in bulk.
                                            OpenReferenceCompareBucketDialog("Slightly different frames", previewReferenceSummary.RecommendedReviewKeys, "Frames with weaker or mixed signals. They stay for manual review instead of being auto-marked.", null);
                                        }));
                                        __builder3.AddContent(4816, previewReferenceSummary.RecommendedReviewKeys.Count);
                                        __builder3.AddMarkupContent(4817, " slight/review\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4818, "\n                                                        ");
                                        __builder3.OpenElement(4819, "button");
                                        __builder3.AddAttribute(4820, "type", "button");
                                        __builder3.AddAttribute(4821, "class", "rounded-full border border-amber-200/80 bg-amber-50 px-2 py-1 font-semibold text-amber-700 transition hover:border-amber-300 hover:bg-amber-100 disabled:cursor-not-allowed disabled:opacity-50 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200 dark:hover:bg-amber-500/20");
                                        __builder3.AddAttribute(4822, "disabled", previewReferenceSummary.RecommendedIgnoreKeys.Count == 0);
                                        __builder3.AddAttribute(4823, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            // The different bucket opens with the Ignore decision
                                            // and the very different bucket with Delete. The
                                            // bucket-to-decision mapping is the same one the
                                            // Suggested actions buttons below apply directly.
                                            OpenReferenceCompareBucketDialog("Different frames", previewReferenceSummary.RecommendedIgnoreKeys, "Frames that look meaningfully worse or shifted compared with the selected frame. Comparison recommends ignoring them.", PendingImportReviewDecision.Ignore);
                                        }));
                                        __builder3.AddContent(4824, previewReferenceSummary.RecommendedIgnoreKeys.Count);
                                        __builder3.AddMarkupContent(4825, " different\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4826, "\n                                                        ");
                                        __builder3.OpenElement(4827, "button");
                                        __builder3.AddAttribute(4828, "type", "button");
                                        __builder3.AddAttribute(4829, "class", "rounded-full border border-rose-200/80 bg-rose-50 px-2 py-1 font-semibold text-rose-700 transition hover:border-rose-300 hover:bg-rose-100 disabled:cursor-not-allowed disabled:opacity-50 dark:border-rose-500/20 dark:bg-rose-500/10 dark:text-rose-200 dark:hover:bg-rose-500/20");
                                        __builder3.AddAttribute(4830, "disabled", previewReferenceSummary.RecommendedDeleteKeys.Count == 0);
                                        __builder3.AddAttribute(4831, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            OpenReferenceCompareBucketDialog("Very different frames", previewReferenceSummary.RecommendedDeleteKeys, "Strong reject candidates with severe compare signals. Compare recommends deleting them during processing.", PendingImportReviewDecision.Delete);
                                        }));
                                        __builder3.AddContent(4832, previewReferenceSummary.RecommendedDeleteKeys.Count);
                                        __builder3.AddMarkupContent(4833, " very different\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4834, "\n\r\n                                                ");
                                        __builder3.OpenElement(4835, "div");
                                        __builder3.AddAttribute(4836, "class", "rounded-[20px] border border-slate-200/80 bg-white/80 p-3 dark:border-slate-700/70 dark:bg-slate-900/60");
                                        __builder3.AddMarkupContent(4837, "<div class=\"text-xs font-semibold uppercase tracking-[0.08em] text-slate-500 dark:text-slate-400\">Suggested actions</div>\r\n                                                    ");
                                        __builder3.OpenElement(4838, "div");
                                        __builder3.AddAttribute(4839, "class", "mt-3 flex flex-wrap gap-2");
                                        // The Suggested actions buttons apply a recommended
                                        // decision to a whole bucket at once through
                                        // ApplyReferenceCompareRecommendedDecision, without
                                        // opening the bucket dialog. Each one is disabled when its
                                        // matching bucket is empty, using the same count checks as
                                        // the bucket buttons above.
                                        __builder3.OpenElement(4840, "button");
                                        __builder3.AddAttribute(4841, "type", "button");
                                        __builder3.AddAttribute(4842, "class", "am-action-btn am-action-btn--primary");
                                        __builder3.AddAttribute(4843, "disabled", previewReferenceSummary.RecommendedAcceptKeys.Count == 0);
                                        __builder3.AddAttribute(4844, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            ApplyReferenceCompareRecommendedDecision(PendingImportReviewDecision.Import);
                                        }));
                                        __builder3.AddMarkupContent(4845, "\r\n                                                            Accept suggested\r\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4846, "\r\n                                                        ");
                                        __builder3.OpenElement(4847, "button");
                                        __builder3.AddAttribute(4848, "type", "button");
                                        __builder3.AddAttribute(4849, "class", "am-action-btn");
                                        __builder3.AddAttribute(4850, "disabled", previewReferenceSummary.RecommendedIgnoreKeys.Count == 0);
                                        __builder3.AddAttribute(4851, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            ApplyReferenceCompareRecommendedDecision(PendingImportReviewDecision.Ignore);
                                        }));
                                        __builder3.AddMarkupContent(4852, "\r\n                                                            Ignore suggested\r\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4853, "\r\n                                                        ");
                                        __builder3.OpenElement(4854, "button");
                                        __builder3.AddAttribute(4855, "type", "button");
                                        __builder3.AddAttribute(4856, "class", "am-action-btn");
                                        __builder3.AddAttribute(4857, "disabled", previewReferenceSummary.RecommendedDeleteKeys.Count == 0);
                                        __builder3.AddAttribute(4858, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            ApplyReferenceCompareRecommendedDecision(PendingImportReviewDecision.Delete);
                                        }));
                                        __builder3.AddMarkupContent(4859, "\r\n                                                            Mark suggested for deletion\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4860, "\r\n                                                        ");
                                        __builder3.OpenElement(4861, "button");
                                        __builder3.AddAttribute(4862, "type", "button");
                                        __builder3.AddAttribute(4863, "class", "am-action-btn");
                                        __builder3.AddAttribute(4864, "disabled", previewReferenceSummary.RecommendedReviewKeys.Count == 0);
                                        // The review-needed bucket has no bulk decision. Instead,
                                        // SelectReferenceCompareRecommendedReviewItems selects
                                        // those frames so the user can decide on them
                                        // individually.
                                        __builder3.AddAttribute(4865, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SelectReferenceCompareRecommendedReviewItems));
                                        __builder3.AddMarkupContent(4866, "\r\n                                                            Select review-needed frames\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.AddMarkupContent(4867, "\r\n                                                        ");
                                        __builder3.OpenElement(4868, "button");
                                        __builder3.AddAttribute(4869, "type", "button");
                                        __builder3.AddAttribute(4870, "class", "am-action-btn");
                                        // Clear compare is always enabled while results are shown.
                                        // It resets the compare state through
                                        // ClearReferenceCompareState with false as its argument,
                                        // which removes this results panel on the next render.
                                        __builder3.AddAttribute(4871, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                                        {
                                            ClearReferenceCompareState(false);
                                        }));
                                        __builder3.AddMarkupContent(4872, "\r\n                                                            Clear compare\r\n                                                        ");
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                        __builder3.CloseElement();
                                    }
                                }
                                else
                                {
                                    // A non-reference frame gets a row of chips describing how it
                                    // compares with the reference: the reference file name, a
                                    // confidence label, star, SNR and noise ratios, gradient and
                                    // background deltas in sigma, and an optional airmass chip.
                                    // Each chip's text is formatted by its own helper.
                                    __builder3.OpenElement(4873, "div");
                                    __builder3.AddAttribute(4874, "class", "mt-3 flex flex-wrap gap-2 text-[11px]");
                                    __builder3.OpenElement(4875, "span");
                                    __builder3.AddAttribute(4876, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4877, "Ref ");
                                    __builder3.AddContent(4878, comparison.ReferenceFileName);
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4879, "\r\n                                            ");
                                    __builder3.OpenElement(4880, "span");
                                    __builder3.AddAttribute(4881, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4882, GetReferenceComparisonConfidenceChipLabel(comparison));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4883, "\r\n                                            ");
                                    __builder3.OpenElement(4884, "span");
                                    __builder3.AddAttribute(4885, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4886, GetReferenceComparisonMetricLabel("Stars", comparison.StarRatio));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4887, "\r\n                                            ");
                                    __builder3.OpenElement(4888, "span");
                                    __builder3.AddAttribute(4889, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4890, GetReferenceComparisonMetricLabel("SNR", comparison.SnrRatio));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4891, "\r\n                                            ");
                                    __builder3.OpenElement(4892, "span");
                                    __builder3.AddAttribute(4893, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4894, GetReferenceComparisonMetricLabel("Noise", comparison.NoiseRatio));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4895, "\r\n                                            ");
                                    __builder3.OpenElement(4896, "span");
                                    __builder3.AddAttribute(4897, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4898, GetReferenceComparisonSigmaLabel("Gradient", comparison.GradientDeltaSigma));
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4899, "\r\n                                            ");
                                    __builder3.OpenElement(4900, "span");
                                    __builder3.AddAttribute(4901, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                    __builder3.AddContent(4902, GetReferenceComparisonSigmaLabel("Background", comparison.BackgroundDeltaSigma));
                                    __builder3.CloseElement();
                                    // The airmass chip is added only when the helper returns a
                                    // label. A null result leaves the row with the other six
                                    // chips.
                                    var airmassLabel = GetReferenceComparisonAirmassChipLabel(comparison);
                                    if (airmassLabel != null)
                                    {
                                        __builder3.OpenElement(4903, "span");
                                        __builder3.AddAttribute(4904, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                        __builder3.AddContent(4905, airmassLabel);
                                        __builder3.CloseElement();
                                    }
                                    __builder3.CloseElement();
                                    __builder3.OpenElement(4906, "div");
                                    __builder3.AddAttribute(4907, "class", "mt-3 flex flex-wrap gap-2");
                                    __builder3.OpenElement(4908, "button");
                                    __builder3.AddAttribute(4909, "type", "button");
                                    __builder3.AddAttribute(4910, "class", "am-action-btn");
                                    // Unlike the bucket buttons, this lambda reads the
                                    // _selectedPreviewImage field when it is clicked, not a copy
                                    // made during render. If navigation has moved to another frame
                                    // before the click is handled, the toggle applies to the frame
                                    // that is selected at that moment.
                                    __builder3.AddAttribute(4911, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleReferenceSwipeCompareAsync(_selectedPreviewImage)));
                                    // The button label tracks IsReferenceSwipeCompareActive for
                                    // the selected frame. That is the same condition that fills
                                    // the compare parameters of the ImagePreview in the stage
                                    // below, so the text and the displayed swipe overlay stay in
                                    // step.
                                    __builder3.AddContent(4912, IsReferenceSwipeCompareActive(_selectedPreviewImage) ? "Hide swipe compare" : "Swipe compare");
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                // While a compare is running, the reference frame also gets a live
                                // counter and a Cancel button calling CancelReferenceCompare.
                                // These appear in addition to any results already drawn, because
                                // this check is separate from the IsReferenceFrame branch above.
                                if (_isReviewReferenceCompareRunning && IsReferenceCompareReference(_selectedPreviewImage))
                                {
                                    __builder3.OpenElement(4913, "div");
                                    __builder3.AddAttribute(4914, "class", "mt-3 flex flex-wrap items-center justify-between gap-3 text-[11px] text-slate-600 dark:text-slate-300");
                                    __builder3.OpenElement(4915, "span");
                                    __builder3.AddContent(4916, GetReferenceCompareCompletedCount(_reviewReferenceCompareProcessedCount, _reviewReferenceCompareSkippedCount));
                                    __builder3.AddContent(4917, " / ");
                                    __builder3.AddContent(4918, _reviewReferenceCompareTotalCount);
                                    __builder3.AddContent(4919, " analyzed");
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(4920, "\n                                            ");
                                    __builder3.OpenElement(4921, "button");
                                    __builder3.AddAttribute(4922, "type", "button");
                                    __builder3.AddAttribute(4923, "class", "am-action-btn");
                                    __builder3.AddAttribute(4924, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelReferenceCompare));
                                    __builder3.AddContent(4925, "Cancel");
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                            }
                            else
                            {
                                // This spinner branch is reached only for a running compare whose
                                // reference frame has no ReferenceComparison yet. It shows
                                // _reviewReferenceCompareStatus, or a fixed preparing message when
                                // that status is null.
                                __builder3.OpenElement(4926, "div");
                                __builder3.AddAttribute(4927, "class", "mt-3 flex items-center gap-3 text-sm font-semibold text-slate-900 dark:text-white");
                                __builder3.OpenComponent<AstroSpinner>(4928);
                                __builder3.AddComponentParameter(4929, "Size", AstroSpinner.SpinnerSize.Small);
                                __builder3.AddComponentParameter(4930, "ShowTitle", false);
                                __builder3.AddComponentParameter(4931, "Message", "");
                                __builder3.CloseComponent();
                                __builder3.AddMarkupContent(4932, "\r\n                                        ");
                                __builder3.OpenElement(4933, "span");
                                __builder3.AddContent(4934, _reviewReferenceCompareStatus ?? "Preparing frame comparison...");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }
                    }

                    // The blink status box is shown whenever _previewBlinkStatus has text, in
                    // review and flat mode alike. Its Cancel button and progress bar appear only
                    // while frames are being preloaded.
                    if (!string.IsNullOrWhiteSpace(_previewBlinkStatus))
                    {
                        __builder3.OpenElement(4935, "div");
                        __builder3.AddAttribute(4936, "class", "mt-3 rounded-2xl border border-slate-200 bg-slate-50 px-3 py-2 text-xs text-slate-600 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-300");
                        __builder3.OpenElement(4937, "div");
                        __builder3.AddAttribute(4938, "class", "flex flex-wrap items-center justify-between gap-3");
                        __builder3.OpenElement(4939, "span");
                        __builder3.AddContent(4940, _previewBlinkStatus);
                        __builder3.CloseElement();
                        if (_isPreloadingBlinkFrames)
                        {
                            __builder3.OpenElement(4941, "button");
                            __builder3.AddAttribute(4942, "type", "button");
                            __builder3.AddAttribute(4943, "class", "am-action-btn");
                            __builder3.AddAttribute(4944, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelBlinkPreloadAsync));
                            __builder3.AddMarkupContent(4945, "<i class=\"e-icons e-stop text-[10px]\" aria-hidden=\"true\"></i>\r\n                                            ");
                            __builder3.AddMarkupContent(4946, "<span>Cancel</span>");
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();
                        if (_isPreloadingBlinkFrames)
                        {
                            // The preload percentage is read once and used for both the bar width
                            // and the visible number, so the two always agree. Invariant
                            // formatting keeps the CSS width parseable, and F0 rounds, so 62.5
                            // displays as 63 and sets width: 63%.
                            var blinkProgressPercent = GetBlinkPreloadProgressPercent();
                            __builder3.OpenElement(4947, "div");
                            __builder3.AddAttribute(4948, "class", "mt-2 flex items-center gap-3");
                            __builder3.OpenElement(4949, "div");
                            __builder3.AddAttribute(4950, "class", "h-2 flex-1 overflow-hidden rounded-full bg-slate-200/80 dark:bg-slate-700/70");
                            __builder3.OpenElement(4951, "div");
                            __builder3.AddAttribute(4952, "class", "h-full rounded-full bg-sky-500 transition-all duration-200");
                            __builder3.AddAttribute(4953, "style", "width: " + blinkProgressPercent.ToString("F0", CultureInfo.InvariantCulture) + "%");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(4954, "\r\n                                        ");
                            __builder3.OpenElement(4955, "span");
                            __builder3.AddAttribute(4956, "class", "text-[11px] font-semibold text-slate-600 dark:text-slate-300");
                            __builder3.AddContent(4957, blinkProgressPercent.ToString("F0", CultureInfo.InvariantCulture));
                            __builder3.AddMarkupContent(4958, "%\r\n                                        ");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();
                    }

                    // Warnings are joined into a single line with " | " between them, so two
                    // warnings read as the first, a bar, then the second. An empty Warnings
                    // sequence hides the box through the Any check.
                    if (_imagePreviewDialogShowReviewPanels && _selectedPreviewImage.Warnings.Any())
                    {
                        __builder3.OpenElement(4959, "div");
                        __builder3.AddAttribute(4960, "class", "mt-3 rounded-2xl border border-amber-200 bg-amber-50 px-3 py-2 text-xs text-amber-800 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200");
                        __builder3.AddContent(4961, string.Join(" | ", _selectedPreviewImage.Warnings));
                        __builder3.CloseElement();
                    }

                    if (_imagePreviewDialogShowReviewPanels)
                    {
                        // The details and metadata cards share a grid that shows two columns on
                        // very wide screens. The grid wrapper is drawn only when at least one of
                        // the two cards is enabled, so hiding both leaves no empty container
                        // behind.
                        if (_showPreviewDetails || _showPreviewMetadataDetails)
                        {
                            __builder3.OpenElement(4962, "div");
                            __builder3.AddAttribute(4963, "class", "mt-3 grid gap-3 2xl:grid-cols-2");
                            if (_showPreviewDetails)
                            {
                                __builder3.OpenElement(4964, "div");
                                __builder3.AddAttribute(4965, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-3 dark:border-slate-700/70 dark:bg-slate-950/40");
                                __builder3.OpenElement(4966, "div");
                                __builder3.AddAttribute(4967, "class", "mb-3 flex items-center justify-between gap-3");
                                __builder3.AddMarkupContent(4968, "<div class=\"text-sm font-semibold text-slate-900 dark:text-white\">Details</div>");
                                // The Details heading carries a Preview grade pill that mirrors
                                // the grade chip. It adds a bracketed score and, when
                                // AutoGradeAccepted has a value, whether the frame meets or falls
                                // below the goal minimum. A null AutoGradeAccepted omits that
                                // part.
                                if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.AutoGradeBand))
                                {
                                    __builder3.OpenElement(4969, "div");
                                    __builder3.AddAttribute(4970, "class", "rounded-full border border-slate-200 bg-white/80 px-3 py-1 text-xs text-slate-700 dark:border-slate-700 dark:bg-slate-900/60 dark:text-slate-200");
                                    __builder3.AddMarkupContent(4971, "<span class=\"font-semibold\">Preview grade:</span> ");
                                    __builder3.AddContent(4972, _selectedPreviewImage.AutoGradeBand);
                                    if (_selectedPreviewImage.AutoGradeScore.HasValue)
                                    {
                                        __builder3.OpenElement(4973, "span");
                                        __builder3.AddContent(4974, " (");
                                        __builder3.AddContent(4975, _selectedPreviewImage.AutoGradeScore.Value.ToString("F0"));
                                        __builder3.AddContent(4976, ")");
                                        __builder3.CloseElement();
                                    }
                                    if (_selectedPreviewImage.AutoGradeAccepted.HasValue)
                                    {
                                        __builder3.OpenElement(4977, "span");
                                        __builder3.AddMarkupContent(4978, " • ");
                                        __builder3.AddContent(4979, _selectedPreviewImage.AutoGradeAccepted.Value ? "meets goal minimum" : "below goal minimum");
                                        __builder3.CloseElement();
                                    }
                                    __builder3.CloseElement();
                                }
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(4980, "\r\n                                        ");
                                __builder3.OpenElement(4981, "div");
                                __builder3.AddAttribute(4982, "class", "image-import-preview-panel-scroll");
                                __builder3.OpenElement(4983, "div");
                                __builder3.AddAttribute(4984, "class", "grid gap-2 sm:grid-cols-2");
                                if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.TargetName))
                                {
                                    __builder3.OpenElement(4985, "div");
                                    __builder3.AddAttribute(4986, "class", "rounded-2xl border border-slate-200 bg-white/80 px-3 py-2 text-sm dark:border-slate-700 dark:bg-slate-900/75");
                                    __builder3.AddMarkupContent(4987, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">Target</div>\r\n                                                        ");
                                    __builder3.OpenElement(4988, "div");
                                    __builder3.AddAttribute(4989, "class", "mt-1 font-medium text-slate-900 dark:text-white");
                                    __builder3.AddContent(4990, _selectedPreviewImage.TargetName);
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                if (!string.IsNullOrWhiteSpace(_selectedPreviewImage.ObjectName))
                                {
                                    __builder3.OpenElement(4991, "div");
                                    __builder3.AddAttribute(4992, "class", "rounded-2xl border border-slate-200 bg-white/80 px-3 py-2 text-sm dark:border-slate-700 dark:bg-slate-900/75");
                                    __builder3.AddMarkupContent(4993, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">Object</div>\r\n                                                        ");
                                    __builder3.OpenElement(4994, "div");
                                    __builder3.AddAttribute(4995, "class", "mt-1 font-medium text-slate-900 dark:text-white");
                                    __builder3.AddContent(4996, _selectedPreviewImage.ObjectName);
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                // GetCompactSetupSummary is called twice, once to test for text
                                // and once to display it. Both calls should therefore return the
                                // same string within one render for the Setup card to match its
                                // own check.
                                if (!string.IsNullOrWhiteSpace(GetCompactSetupSummary(_selectedPreviewImage)))
                                {
                                    __builder3.OpenElement(4997, "div");
                                    __builder3.AddAttribute(4998, "class", "rounded-2xl border border-slate-200 bg-white/80 px-3 py-2 text-sm dark:border-slate-700 dark:bg-slate-900/75 sm:col-span-2");
                                    __builder3.AddMarkupContent(4999, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">Setup</div>\r\n                                                        ");
                                    __builder3.OpenElement(5000, "div");
                                    __builder3.AddAttribute(5001, "class", "mt-1 font-medium text-slate-900 dark:text-white");
                                    __builder3.AddContent(5002, GetCompactSetupSummary(_selectedPreviewImage));
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                if (resolvedGoalContext != null)
                                {
                                    __builder3.OpenElement(5003, "div");
                                    __builder3.AddAttribute(5004, "class", "rounded-2xl border border-violet-200 bg-violet-50 px-3 py-2 text-sm text-violet-900 dark:border-violet-500/20 dark:bg-violet-500/10 dark:text-violet-100 sm:col-span-2");
                                    __builder3.AddMarkupContent(5005, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.14em] text-violet-700/80 dark:text-violet-200/80\">Imaging goal</div>\r\n                                                        ");
                                    __builder3.OpenElement(5006, "div");
                                    __builder3.AddAttribute(5007, "class", "mt-1 font-medium");
                                    __builder3.AddContent(5008, resolvedGoalContext.DisplayName);
                                    __builder3.CloseElement();
                                    __builder3.AddMarkupContent(5009, "\r\n                                                        ");
                                    __builder3.OpenElement(5010, "div");
                                    __builder3.AddAttribute(5011, "class", "mt-1 text-xs");
                                    // The goal line is assembled from optional spans. Exposure,
                                    // gain, offset and binning each appear only when they have a
                                    // value. Binning is shown as a square factor, so 2 reads Bin 2
                                    // x 2, and the minimum grade band is always appended at the
                                    // end.
                                    if (resolvedGoalContext.ExposureTimeSeconds.HasValue)
                                    {
                                        __builder3.OpenElement(5012, "span");
                                        __builder3.AddContent(5013, resolvedGoalContext.ExposureTimeSeconds.Value);
                                        __builder3.AddContent(5014, " s");
                                        __builder3.CloseElement();
                                    }
                                    if (resolvedGoalContext.ExpectedGain.HasValue)
                                    {
                                        __builder3.OpenElement(5015, "span");
                                        __builder3.AddContent(5016, " | Gain ");
                                        __builder3.AddContent(5017, resolvedGoalContext.ExpectedGain.Value);
                                        __builder3.CloseElement();
                                    }
                                    if (resolvedGoalContext.ExpectedOffset.HasValue)
                                    {
                                        __builder3.OpenElement(5018, "span");
                                        __builder3.AddContent(5019, " | Offset ");
                                        __builder3.AddContent(5020, resolvedGoalContext.ExpectedOffset.Value);
                                        __builder3.CloseElement();
                                    }
                                    if (resolvedGoalContext.ExpectedBinning.HasValue)
                                    {
                                        __builder3.OpenElement(5021, "span");
                                        __builder3.AddContent(5022, " | Bin ");
                                        __builder3.AddContent(5023, resolvedGoalContext.ExpectedBinning.Value);
                                        __builder3.AddContent(5024, " x ");
                                        __builder3.AddContent(5025, resolvedGoalContext.ExpectedBinning.Value);
                                        __builder3.CloseElement();
                                    }
                                    __builder3.OpenElement(5026, "span");
                                    __builder3.AddContent(5027, " | Min grade ");
                                    __builder3.AddContent(5028, resolvedGoalContext.MinimumGradeBand);
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            if (_showPreviewMetadataDetails)
                            {
                                // The position angle is copied into a nullable double local and
                                // passed on as FitsMetadataDisplay's PositionAngle parameter.
                                double? positionAngle = _selectedPreviewImage.PositionAngle;
                                __builder3.OpenElement(5029, "div");
                                __builder3.AddAttribute(5030, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-3 dark:border-slate-700/70 dark:bg-slate-950/40");
                                __builder3.AddMarkupContent(5031, "<div class=\"mb-3 text-sm font-semibold text-slate-900 dark:text-white\">Metadata</div>\r\n                                        ");
                                __builder3.OpenElement(5032, "div");
                                __builder3.AddAttribute(5033, "class", "image-import-preview-panel-scroll");
                                // FitsMetadataDisplay receives the frame's header values one
                                // parameter at a time and is allowed to edit them. Any edit comes
                                // back through OnMetadataChanged. The layout choice is held in
                                // _useMultiColumnFitsMetadataLayout, and
                                // HandleFitsMetadataLayoutModeChanged updates it.
                                __builder3.OpenComponent<FitsMetadataDisplay>(5034);
                                __builder3.AddComponentParameter(5035, "FileName", _selectedPreviewImage.FileName);
                                __builder3.AddComponentParameter(5036, "ObjectName", _selectedPreviewImage.ObjectName);
                                __builder3.AddComponentParameter(5037, "CaptureDate", _selectedPreviewImage.CaptureDate);
                                __builder3.AddComponentParameter(5038, "Filter", _selectedPreviewImage.Filter);
                                __builder3.AddComponentParameter(5039, "ExposureTime", _selectedPreviewImage.ExposureTime);
                                __builder3.AddComponentParameter(5040, "Gain", _selectedPreviewImage.Gain);
                                __builder3.AddComponentParameter(5041, "SensorTemperature", _selectedPreviewImage.SensorTemperature);
                                __builder3.AddComponentParameter(5042, "Camera", _selectedPreviewImage.Camera);
                                __builder3.AddComponentParameter(5043, "Telescope", _selectedPreviewImage.Telescope);
                                __builder3.AddComponentParameter(5044, "FocalLength", _selectedPreviewImage.FocalLength);
                                __builder3.AddComponentParameter(5045, "Aperture", _selectedPreviewImage.Aperture);
                                __builder3.AddComponentParameter(5046, "Mount", _selectedPreviewImage.Mount);
                                __builder3.AddComponentParameter(5047, "PositionAngle", positionAngle);
                                __builder3.AddComponentParameter(5048, "RightAscension", _selectedPreviewImage.RightAscension);
                                __builder3.AddComponentParameter(5049, "Declination", _selectedPreviewImage.Declination);
                                __builder3.AddComponentParameter(5050, "PixelScaleX", _selectedPreviewImage.PixelScaleX);
                                __builder3.AddComponentParameter(5051, "PixelScaleY", _selectedPreviewImage.PixelScaleY);
                                __builder3.AddComponentParameter(5052, "RotationAngle", _selectedPreviewImage.RotationAngle);
                                __builder3.AddComponentParameter(5053, "Equinox", _selectedPreviewImage.Equinox);
                                __builder3.AddComponentParameter(5054, "SiteLatitude", _selectedPreviewImage.SiteLatitude);
                                __builder3.AddComponentParameter(5055, "SiteLongitude", _selectedPreviewImage.SiteLongitude);
                                __builder3.AddComponentParameter(5056, "SetTemperature", _selectedPreviewImage.SetTemperature);
                                __builder3.AddComponentParameter(5057, "FocusPosition", _selectedPreviewImage.FocusPosition);
                                __builder3.AddComponentParameter(5058, "SoftwareCreator", _selectedPreviewImage.SoftwareCreator);
                                __builder3.AddComponentParameter(5059, "UseMultiColumnLayout", _useMultiColumnFitsMetadataLayout);
                                __builder3.AddComponentParameter(5060, "AllowEdit", true);
                                __builder3.AddComponentParameter(5061, "OnLayoutModeChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, HandleFitsMetadataLayoutModeChanged));
                                // The metadata handler reads _selectedPreviewImage when the event
                                // fires and passes it to HandleMetadataChanged together with the
                                // change arguments. The edit is therefore applied to whichever
                                // frame is selected at that moment.
                                __builder3.AddComponentParameter(5062, "OnMetadataChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MetadataChangedEventArgs>(this,
                                    async (MetadataChangedEventArgs args) =>
                                    {
                                        HandleMetadataChanged(_selectedPreviewImage, args);
                                    }));
                                __builder3.CloseComponent();
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }
                    }

                    // This badge appears in review mode when the frame carries additional FITS
                    // header text but FitsMetadataService reports that this file path does not
                    // support embedded header writeback.
                    if (_imagePreviewDialogShowReviewPanels && !string.IsNullOrWhiteSpace(_selectedPreviewImage.AdditionalFitsHeaders) && !FitsMetadataService.SupportsEmbeddedHeaderWriteback(_selectedPreviewImage.FilePath))
                    {
                        __builder3.AddMarkupContent(5063, "<div class=\"mt-3 inline-flex items-center gap-2 rounded-full border border-slate-200 bg-slate-50 px-3 py-1 text-xs font-medium text-slate-600 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-300\"><i class=\"bi bi-file-earmark-code\"></i>\r\n                                Embedded metadata only\r\n                            </div>");
                    }
                    // This closes the toolbar container opened right after the content wrapper.
                    // The preview stage that follows is its sibling, not its child, so the
                    // toolbar's layout classes do not affect the stage.
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(5064, "\r\n\r\n                    ");
                    __builder3.OpenElement(5065, "div");
                    // tabindex 0 makes the stage focusable, which lets it receive keydown events
                    // for HandlePreviewStageKeyDownAsync. The input fields in the toolbar are not
                    // inside this element, so their keystrokes never reach this handler.
                    __builder3.AddAttribute(5066, "class", _imagePreviewDialogShowReviewPanels ? "image-import-preview-stage rounded-[24px] border border-slate-200/80 bg-white p-3 dark:border-slate-700/70 dark:bg-slate-900" : "image-import-preview-stage image-import-preview-stage--flat");
                    __builder3.AddAttribute(5067, "tabindex", "0");
                    __builder3.AddAttribute(5068, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, HandlePreviewStageKeyDownAsync));
                    // The stage element is captured into the same _previewInspectHostRef used by
                    // the image-only stage. Only one of the two stages is on screen at a time.
                    __builder3.AddElementReferenceCapture(5069, (__value) =>
                    {
                        _previewInspectHostRef = __value;
                    });
                    // The variable is declared before the condition so that
                    // TryGetCurrentBlinkPreviewSource can write into it through its out parameter.
                    // Its value is read only when both checks pass.
                    var blinkPreviewSource = string.Empty;
                    // The stage picks one of four sources in a fixed order. It uses the blink
                    // frame when the blink surface is in use and has a source; otherwise the
                    // calibrated frame when enabled and ready; otherwise a loading placeholder
                    // while calibration renders; otherwise the original file.
                    if (ShouldUseBlinkPreviewSurface() && TryGetCurrentBlinkPreviewSource(out blinkPreviewSource))
                    {
                        __builder3.OpenComponent<global::Blazor.UI.RCL.Components.Pages.AImage.ImagePreview>(5070);
                        __builder3.AddComponentParameter(5071, "FilePath", _selectedPreviewImage.FilePath);
                        __builder3.AddComponentParameter(5072, "TargetId", _selectedPreviewImage.TargetId);
                        __builder3.AddComponentParameter(5073, "CompactLayout", _imagePreviewDialogShowReviewPanels);
                        __builder3.AddComponentParameter(5074, "HideHeading", true);
                        __builder3.AddComponentParameter(5075, "FlatShell", !_imagePreviewDialogShowReviewPanels);
                        __builder3.AddComponentParameter(5076, "EnableQuickInspect", true);
                        // In blink mode the image comes from an override source with a sequence
                        // identity. PreserveViewportOnImageSourceOverrideChange is set so that
                        // stepping through blink frames asks ImagePreview to keep its current zoom
                        // and pan rather than resetting it for each frame.
                        __builder3.AddComponentParameter(5077, "ImageSourceOverride", blinkPreviewSource);
                        __builder3.AddComponentParameter(5078, "ImageSourceOverrideIdentity", GetBlinkPreviewSequenceIdentity());
                        __builder3.AddComponentParameter(5079, "PreserveViewportOnImageSourceOverrideChange", true);
                        __builder3.AddComponentParameter(5080, "PrimaryLabel", "Current");
                        __builder3.AddComponentParameter(5081, "CompareLabel", "Reference");
                        __builder3.AddComponentParameter(5082, "DetectedStars", _selectedPreviewImage.ReviewDetectedStars);
                        __builder3.AddComponentParameter(5083, "DetectedStarsSourceWidth", _selectedPreviewImage.ReviewAnalysisWidth);
                        __builder3.AddComponentParameter(5084, "DetectedStarsSourceHeight", _selectedPreviewImage.ReviewAnalysisHeight);
                        __builder3.AddComponentParameter(5085, "OnInspectRequested", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Blazor.UI.RCL.Components.Common.ImagePreviewInspectRequest>(this, HandleImagePreviewInspectRequestedAsync));
                        __builder3.SetKey(SelectedBlinkPreviewKey);
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        // The calibrated preview is used only when _useCalibratedPreview is on and
                        // a calibrated frame is already available. Its raw pixel buffer, width and
                        // height are passed directly, with the identity from
                        // GetLocalCalibrationPreviewIdentity and the primary label Calibrated.
                        if (_useCalibratedPreview && TryGetSelectedPreviewCalibratedFrame(out var calibratedPreviewFrame))
                        {
                            __builder3.OpenComponent<global::Blazor.UI.RCL.Components.Pages.AImage.ImagePreview>(5086);
                            __builder3.AddComponentParameter(5087, "FilePath", _selectedPreviewImage.FilePath);
                            __builder3.AddComponentParameter(5088, "TargetId", _selectedPreviewImage.TargetId);
                            __builder3.AddComponentParameter(5089, "CompactLayout", _imagePreviewDialogShowReviewPanels);
                            __builder3.AddComponentParameter(5090, "HideHeading", true);
                            __builder3.AddComponentParameter(5091, "FlatShell", !_imagePreviewDialogShowReviewPanels);
                            __builder3.AddComponentParameter(5092, "EnableQuickInspect", true);
                            __builder3.AddComponentParameter(5093, "SourceRawPixelData", calibratedPreviewFrame.PixelData);
                            __builder3.AddComponentParameter(5094, "SourceRawPixelWidth", calibratedPreviewFrame.Width);
                            __builder3.AddComponentParameter(5095, "SourceRawPixelHeight", calibratedPreviewFrame.Height);
                            __builder3.AddComponentParameter(5096, "SourceIdentity", GetLocalCalibrationPreviewIdentity(_selectedPreviewImage));
                            __builder3.AddComponentParameter(5097, "PreserveViewportOnImageSourceOverrideChange", true);
                            __builder3.AddComponentParameter(5098, "CompareSourceRawPixelData", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourcePixels : null);
                            __builder3.AddComponentParameter(5099, "CompareSourceRawPixelWidth", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceWidth : 0);
                            __builder3.AddComponentParameter(5100, "CompareSourceRawPixelHeight", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceHeight : 0);
                            __builder3.AddComponentParameter(5101, "CompareSourceIdentity", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceIdentity : null);
                            __builder3.AddComponentParameter(5102, "PrimaryLabel", "Calibrated");
                            __builder3.AddComponentParameter(5103, "CompareLabel", "Reference");
                            __builder3.AddComponentParameter(5104, "DetectedStars", _selectedPreviewImage.ReviewDetectedStars);
                            __builder3.AddComponentParameter(5105, "DetectedStarsSourceWidth", _selectedPreviewImage.ReviewAnalysisWidth);
                            __builder3.AddComponentParameter(5106, "DetectedStarsSourceHeight", _selectedPreviewImage.ReviewAnalysisHeight);
                            __builder3.AddComponentParameter(5107, "OnInspectRequested", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Blazor.UI.RCL.Components.Common.ImagePreviewInspectRequest>(this, HandleImagePreviewInspectRequestedAsync));
                            __builder3.SetKey(SelectedCalibratedPreviewKey);
                            __builder3.CloseComponent();
                        }
                        else if (_useCalibratedPreview && IsLocalCalibrationPreviewLoading(_selectedPreviewImage))
                        {
                            __builder3.AddMarkupContent(5108, "<div class=\"flex min-h-0 flex-1 items-center justify-center rounded-[22px] border border-slate-200/80 bg-white/90 p-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/40 dark:text-slate-300\">\r\n                                Rendering calibrated preview...\r\n                            </div>");
                        }
                        else
                        {
                            __builder3.OpenComponent<global::Blazor.UI.RCL.Components.Pages.AImage.ImagePreview>(5109);
                            __builder3.AddComponentParameter(5110, "FilePath", _selectedPreviewImage.FilePath);
                            __builder3.AddComponentParameter(5111, "TargetId", _selectedPreviewImage.TargetId);
                            __builder3.AddComponentParameter(5112, "CompactLayout", _imagePreviewDialogShowReviewPanels);
                            __builder3.AddComponentParameter(5113, "HideHeading", true);
                            __builder3.AddComponentParameter(5114, "FlatShell", !_imagePreviewDialogShowReviewPanels);
                            __builder3.AddComponentParameter(5115, "EnableQuickInspect", true);
                            __builder3.AddComponentParameter(5116, "CompareSourceRawPixelData", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourcePixels : null);
                            __builder3.AddComponentParameter(5117, "CompareSourceRawPixelWidth", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceWidth : 0);
                            __builder3.AddComponentParameter(5118, "CompareSourceRawPixelHeight", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceHeight : 0);
                            __builder3.AddComponentParameter(5119, "CompareSourceIdentity", IsReferenceSwipeCompareActive(_selectedPreviewImage) ? _reviewSwipeCompareSourceIdentity : null);
                            __builder3.AddComponentParameter(5120, "PrimaryLabel", "Current");
                            __builder3.AddComponentParameter(5121, "CompareLabel", "Reference");
                            __builder3.AddComponentParameter(5122, "DetectedStars", _selectedPreviewImage.ReviewDetectedStars);
                            __builder3.AddComponentParameter(5123, "DetectedStarsSourceWidth", _selectedPreviewImage.ReviewAnalysisWidth);
                            __builder3.AddComponentParameter(5124, "DetectedStarsSourceHeight", _selectedPreviewImage.ReviewAnalysisHeight);
                            __builder3.AddComponentParameter(5125, "OnInspectRequested", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Blazor.UI.RCL.Components.Common.ImagePreviewInspectRequest>(this, HandleImagePreviewInspectRequestedAsync));
                            __builder3.SetKey(SelectedOriginalPreviewKey);
                            __builder3.CloseComponent();
                        }
                    }

                    // The inspect panel is drawn whenever HasPreviewInspectContent reports
                    // something to show. It is placed with an inline style from
                    // GetPreviewInspectPanelStyle, and its element is captured in
                    // _previewInspectPanelRef.
                    if (HasPreviewInspectContent())
                    {
                        __builder3.OpenElement(5126, "div");
                        __builder3.AddAttribute(5127, "class", "image-import-inspect-panel");
                        __builder3.AddAttribute(5128, "style", GetPreviewInspectPanelStyle());
                        __builder3.AddElementReferenceCapture(5129, (__value) =>
                        {
                            _previewInspectPanelRef = __value;
                        });
                        __builder3.OpenElement(5130, "div");
                        __builder3.AddAttribute(5131, "class", "image-import-inspect-panel__shell");
                        __builder3.OpenElement(5132, "div");
                        __builder3.AddAttribute(5133, "class", "image-import-inspect-panel__preview overflow-hidden");
                        // The panel shows the zoomed crop when _previewInspectImageSource has
                        // text. Otherwise it shows a placeholder reading Inspect, so the panel
                        // keeps its size before the first crop arrives.
                        if (!string.IsNullOrWhiteSpace(_previewInspectImageSource))
                        {
                            __builder3.OpenElement(5134, "img");
                            __builder3.AddAttribute(5135, "src", _previewInspectImageSource);
                            __builder3.AddAttribute(5136, "alt", "Zoomed inspection preview");
                            __builder3.AddAttribute(5137, "class", "h-full w-full object-contain");
                            __builder3.CloseElement();
                        }
                        else
                        {
                            __builder3.AddMarkupContent(5138, "<div class=\"flex h-full min-h-[12rem] items-center justify-center text-xs font-medium uppercase tracking-[0.18em] text-slate-300\">\r\n                                                Inspect\r\n                                            </div>");
                        }
                        // The spinner appears only while loading and with no image yet. Once a
                        // crop exists, a new request keeps the previous image visible without a
                        // spinner overlay until the replacement arrives.
                        if (_isPreviewInspectLoading && string.IsNullOrWhiteSpace(_previewInspectImageSource))
                        {
                            __builder3.OpenElement(5139, "div");
                            __builder3.AddAttribute(5140, "class", "image-import-inspect-panel__loading");
                            __builder3.OpenComponent<AstroSpinner>(5141);
                            __builder3.AddComponentParameter(5142, "Size", AstroSpinner.SpinnerSize.Small);
                            __builder3.AddComponentParameter(5143, "ShowTitle", false);
                            __builder3.AddComponentParameter(5144, "Message", "");
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();
                        // Crop details are shown only when both dimensions are positive. They say
                        // whether the crop is stretched or linear and give its size, so a 256 by
                        // 256 crop reads Stretched • 256 x 256.
                        if (_previewInspectCropWidth > 0 && _previewInspectCropHeight > 0)
                        {
                            __builder3.OpenElement(5145, "div");
                            __builder3.AddAttribute(5146, "class", "px-3 py-2");
                            __builder3.OpenElement(5147, "span");
                            __builder3.AddAttribute(5148, "class", "image-import-inspect-panel__meta");
                            __builder3.AddContent(5149, _previewInspectUsesStretch ? "Stretched" : "Linear");
                            __builder3.AddMarkupContent(5150, "\r\n                                                ");
                            __builder3.AddMarkupContent(5151, "<span aria-hidden=\"true\">•</span>\r\n                                                ");
                            __builder3.AddContent(5152, _previewInspectCropWidth);
                            __builder3.AddContent(5153, " x ");
                            __builder3.AddContent(5154, _previewInspectCropHeight);
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        // The status text is hidden while loading, so a message from an earlier
                        // request does not stay visible next to a pending one. It shows again once
                        // loading ends, if it is non-blank.
                        if (!string.IsNullOrWhiteSpace(_previewInspectStatus) && !_isPreviewInspectLoading)
                        {
                            __builder3.OpenElement(5155, "div");
                            __builder3.AddAttribute(5156, "class", "px-3 pb-3 text-[11px] leading-5 text-slate-600 dark:text-slate-300");
                            __builder3.AddContent(5157, _previewInspectStatus);
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    // These two closes end the preview stage and then the outer content wrapper.
                    // Together they match the two divs opened for the review layout, which keeps
                    // the content fragment balanced.
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
            }));
            // This closes the DialogTemplates component opened at the start of the method. Any
            // element added after this point would become a sibling of the templates in the
            // caller's tree rather than part of the dialog.
            __builder2.CloseComponent();
        }
    }
}

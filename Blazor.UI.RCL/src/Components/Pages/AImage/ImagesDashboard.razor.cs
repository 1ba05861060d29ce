/*
 * Builds the ImagesDashboard page with explicit RenderTreeBuilder calls: a page title, an
 * AuthorizeView that switches between the workspace and a sign-in notice, a yes/no delete
 * confirmation dialog and an inline style block. Inside the authorized view, a tab strip picks one
 * of three workspaces. The Library workspace adds a browser shell, a preview dialog, two bulk
 * assignment dialogs, a FITS header editor dialog and an optional delete panel. Each builder reads
 * component fields such as _activeWorkspaceTab, _libraryPreviewDialogRow and the preview mode
 * flags at render time, and wires buttons to handler methods through EventCallbacks bound to this
 * component, so a handler's changes appear on the next render. Sequence numbers are fixed per call
 * site and shared by all the helper methods; Blazor's diff matches frames by them, so any new
 * element needs a number used nowhere else.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Components.AImage;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    public partial class ImagesDashboard : ApplicationComponentBase
    {
        /// <summary>
        /// Shared by three close buttons: the image-only overlay header, the normal preview header
        /// and the FITS header editor header. The stylesheet below restyles the
        /// am-settings-dialog__close part in image-only mode, so renaming that class would drop the
        /// dark overlay look.
        /// </summary>
        private const string SettingsDialogCloseButtonClass = "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";

        /// <summary>
        /// Renders four top-level parts in order: the page title, the page wrapper holding the
        /// AuthorizeView, the delete confirmation dialog, and the raw style block. Only the
        /// wrapper's content depends on authentication; the dialog and styles are emitted on every
        /// render, signed in or not.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title is built as a fragment so PageTitle can place it into the document head.
            // It joins the localized "ImagesDashboard" text with a fixed suffix.
            RenderFragment titleContent = titleBuilder =>
            {
                titleBuilder.AddContent(2, localizer["ImagesDashboard"].Value);
                titleBuilder.AddContent(3, " - AstroManager");
            };
            // PageTitle gets its text through its ChildContent attribute instead of inline
            // content, because the title is a fragment built just above.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", titleContent);
            builder.CloseComponent();
            // Plain whitespace text between the title and the page wrapper. It has no effect on
            // layout beyond ordinary HTML whitespace.
            builder.AddMarkupContent(4, "\n\n");

            // Both fragments ignore the AuthenticationState context and pass a method group that
            // Blazor converts to a RenderFragment. The authorized workspace therefore reads only
            // component fields, not claims from the context.
            RenderFragment<AuthenticationState> authorizedContent = context => BuildAuthorizedContent;
            RenderFragment<AuthenticationState> notAuthorizedContent = context => BuildNotAuthorizedContent;
            builder.OpenElement(5, "div");
            // This id is the selector the DialogYesNo below uses as its Target, so the
            // confirmation dialog is placed inside the page wrapper. Changing the id here without
            // changing the Target string would detach the dialog from the page.
            builder.AddAttribute(6, "id", "images-dashboard-page");
            builder.AddAttribute(7, "class", "am-page-shell");
            builder.OpenComponent<AuthorizeView>(8);
            // The Authorized fragment's content takes sequence numbers 10 up to 3015 inside its
            // own helpers. NotAuthorized therefore uses 3016, so the numbers stay unique across
            // the whole page.
            builder.AddAttribute(9, "Authorized", authorizedContent);
            builder.AddAttribute(3016, "NotAuthorized", notAuthorizedContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(3026, "\n\n");

            // The confirmation dialog sits outside the AuthorizeView, so it is in the tree
            // whatever the sign-in state. Its title, message and confirm text come from fields
            // that are also shown by the delete panel, so both steps of a delete show the same
            // wording.
            builder.OpenComponent<DialogYesNo>(3027);
            builder.AddComponentParameter(3028, "Target", "#images-dashboard-page");
            builder.AddComponentParameter(3029, "Content", _deleteConfirmMessage);
            builder.AddComponentParameter(3030, "Title", _deleteConfirmTitle);
            builder.AddComponentParameter(3031, "ConfirmText", _deleteConfirmButtonText);
            builder.AddComponentParameter(3032, "CancelText", "Cancel");
            // The dialog reports the user's choice as a bool to HandleDeleteConfirm. Creating the
            // callback with this component as receiver makes the page re-render after the handler
            // finishes.
            builder.AddComponentParameter(3033, "OnClose", EventCallback.Factory.Create<bool>(this, HandleDeleteConfirm));
            // The reference is captured again on every render, so _deleteConfirmDialog always
            // points at the live dialog instance that the delete handlers open.
            builder.AddComponentReferenceCapture(3034, value => _deleteConfirmDialog = (DialogYesNo)value);
            builder.CloseComponent();
            builder.AddMarkupContent(3035, "\n\n");
            // The whole stylesheet is injected as raw markup on every render, after the dialog.
            // Markup content is not parsed into frames, so the style block costs one frame for the
            // diff.
            builder.AddMarkupContent(3036, ImagesDashboardStyles);
        }

        /// <summary>
        /// Lays out the hero card with the page heading and the workspace tab strip, then renders
        /// only the content of the active tab below it. A tab's component is removed from the tree
        /// when another tab is active, so Blazor disposes it and a later switch back builds a fresh
        /// instance without its earlier in-memory state.
        /// </summary>
        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "space-y-5");
            builder.OpenElement(12, "section");
            builder.AddAttribute(13, "class", "am-card am-card--hero overflow-hidden");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "am-card__header am-card__header--compact");
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "h1");
            builder.AddAttribute(18, "class", "am-card__title am-card__title--workspace");
            builder.AddContent(19, localizer["ImagesDashboard"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "px-3 pb-3 sm:px-4");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "am-images-workspace-tabs");
            // The container carries the ARIA tablist role and each button the tab role, so
            // assistive tools read the strip as a tab set. aria-selected is passed as a bool
            // computed from _activeWorkspaceTab.
            builder.AddAttribute(25, "role", "tablist");
            builder.AddAttribute(26, "aria-label", "Images workspace");

            // The Library tab is rendered first and with no permission check, so it is always
            // offered.
            builder.OpenElement(27, "button");
            // GetWorkspaceTabClass supplies the active or inactive styling for the tab; the
            // workspace suffix is added to every tab button.
            builder.AddAttribute(28, "class", GetWorkspaceTabClass(ImagesDashboardWorkspaceTab.Library) + " am-tab-button--workspace");
            builder.AddAttribute(29, "role", "tab");
            builder.AddAttribute(30, "aria-selected", _activeWorkspaceTab == ImagesDashboardWorkspaceTab.Library);
            // Each tab click calls SetWorkspaceTabAsync with a fixed tab value. The lambda
            // captures no loop variable, so each button always sends its own tab.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetWorkspaceTabAsync(ImagesDashboardWorkspaceTab.Library)));
            builder.AddMarkupContent(32, "<span class=\"e-icons e-image am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n");
            builder.AddMarkupContent(33, "<span class=\"am-images-workspace-tab-label\">Library</span>");
            builder.CloseElement();

            // The Import tab button is only offered when CanUseImageImport is true.
            if (CanUseImageImport)
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "class", GetWorkspaceTabClass(ImagesDashboardWorkspaceTab.Import) + " am-tab-button--workspace");
                builder.AddAttribute(36, "role", "tab");
                builder.AddAttribute(37, "aria-selected", _activeWorkspaceTab == ImagesDashboardWorkspaceTab.Import);
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetWorkspaceTabAsync(ImagesDashboardWorkspaceTab.Import)));
                builder.AddMarkupContent(39, "<span class=\"e-icons e-folder-open am-images-workspace-tab-icon\" aria-hidden=\"true\"></span>\n");
                builder.AddMarkupContent(40, "<span class=\"am-images-workspace-tab-label\">Import</span>");
                builder.CloseElement();
            }

            // The Cloud Service tab is always shown. Its icon is an inline SVG rather than an icon
            // font class, unlike the other two tabs.
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", GetWorkspaceTabClass(ImagesDashboardWorkspaceTab.CloudService) + " am-tab-button--workspace");
            builder.AddAttribute(43, "role", "tab");
            builder.AddAttribute(44, "aria-selected", _activeWorkspaceTab == ImagesDashboardWorkspaceTab.CloudService);
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetWorkspaceTabAsync(ImagesDashboardWorkspaceTab.CloudService)));
            builder.AddMarkupContent(46, "<svg class=\"am-images-workspace-tab-icon am-images-workspace-tab-icon--svg\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" aria-hidden=\"true\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M7 18a4 4 0 01-.6-7.95A6 6 0 0118.7 8.7 3.5 3.5 0 0118.5 18H7z\"></path></svg>\n");
            builder.AddMarkupContent(47, "<span class=\"am-images-workspace-tab-label\">Cloud Service</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Import content needs both the active tab and CanUseImageImport. If
            // _activeWorkspaceTab is Import while import is not allowed, none of the three
            // branches below matches and the area under the tabs stays empty.
            if (_activeWorkspaceTab == ImagesDashboardWorkspaceTab.Import && CanUseImageImport)
            {
                builder.OpenComponent<ImageImportComponent>(48);
                // HandleImportCompleted runs when the import component raises its completion
                // event. The callback is bound to this component, so the dashboard re-renders
                // afterwards.
                builder.AddComponentParameter(49, "OnImportCompleted", EventCallback.Factory.Create(this, HandleImportCompleted));
                builder.CloseComponent();
            }

            if (_activeWorkspaceTab == ImagesDashboardWorkspaceTab.Library)
            {
                BuildLibraryWorkspace(builder);
            }

            if (_activeWorkspaceTab == ImagesDashboardWorkspaceTab.CloudService)
            {
                // The cloud workspace takes no parameters from the dashboard; sequence number 3015
                // is the last one in the authorized range.
                builder.OpenComponent<CloudServiceWorkspace>(3015);
                builder.CloseComponent();
            }

            // Closes the outer space-y-5 wrapper opened at the start, which holds both the hero
            // card and the tab content.
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the library browser shell, then the preview dialog, the bulk target and storage
        /// dialogs and the FITS header editor dialog on every render, each hidden or shown by its
        /// own Visible flag. The delete panel is the only part that is added to the tree only when
        /// it is needed.
        /// </summary>
        private void BuildLibraryWorkspace(RenderTreeBuilder builder)
        {
            // The method group becomes a RenderFragment, so BuildLibraryDesktopContent runs when
            // the shell renders that fragment, not here.
            RenderFragment desktopContent = BuildLibraryDesktopContent;
            builder.OpenComponent<ImageLibraryBrowserShell>(50);
            builder.AddComponentParameter(51, "EyebrowText", "");
            builder.AddComponentParameter(52, "EyebrowIcon", "");
            builder.AddComponentParameter(53, "Title", "Image Library");
            builder.AddComponentParameter(54, "Description", "");
            builder.AddComponentParameter(55, "IsLoading", _isLoading);
            // The shell counts as empty only when both the local image list and the cloud capture
            // list have no items. With only cloud captures the library still renders its content.
            builder.AddComponentParameter(56, "IsEmpty", !_images.Any() && !_cloudLibraryCaptures.Any());
            builder.AddComponentParameter(57, "LoadingText", "Loading image library...");
            builder.AddComponentParameter(58, "EmptyText", "Import or sync some images to start building the library.");
            builder.AddAttribute(59, "DesktopContent", desktopContent);
            builder.CloseComponent();

            // Either fullscreen mode makes the dialog fill the whole viewport; otherwise it takes
            // 96 percent each way.
            var fullscreenPreview = _libraryPreviewDialogImageOnlyMode || _libraryPreviewDialogControlsOnlyMode;
            // Header and content are passed as method groups, so each time the dialog renders its
            // templates they read the current preview row and mode flags.
            RenderFragment previewDialogContent = dialogBuilder =>
            {
                RenderFragment header = BuildLibraryPreviewDialogHeader;
                RenderFragment content = BuildLibraryPreviewDialogContent;
                dialogBuilder.OpenComponent<DialogTemplates>(2527);
                dialogBuilder.AddAttribute(2528, "Header", header);
                dialogBuilder.AddAttribute(2570, "Content", content);
                dialogBuilder.CloseComponent();
            };
            builder.OpenComponent<SfDialog>(2518);
            builder.AddComponentParameter(2519, "Width", fullscreenPreview ? "100%" : "96%");
            builder.AddComponentParameter(2520, "Height", fullscreenPreview ? "100%" : "96%");
            builder.AddComponentParameter(2521, "IsModal", true);
            builder.AddComponentParameter(2522, "ShowCloseIcon", false);
            // The mode class is chosen with image-only first. If both flags are set, only the
            // image-only class is added, and the stylesheet's image-only rules apply. These
            // classes drive the fullscreen CSS that hides the header in controls-only mode and
            // hides the summary in image-only mode.
            builder.AddComponentParameter(2523, "CssClass", "am-dialog am-dialog--fullscreen image-import-preview-dialog image-library-preview-dialog" + (_libraryPreviewDialogImageOnlyMode ? " image-library-preview-dialog--image-only" : _libraryPreviewDialogControlsOnlyMode ? " image-library-preview-dialog--controls-only" : string.Empty));
            // Visibility is one-way from _showLibraryPreviewDialog; the dialog's own changes come
            // back through VisibleChanged below.
            builder.AddComponentParameter(2524, "Visible", _showLibraryPreviewDialog);
            // When the dialog changes its own visibility, only the flag is written. The preview
            // row and mode fields are left as they are by this callback.
            builder.AddComponentParameter(2525, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showLibraryPreviewDialog = value; }));
            builder.AddAttribute(2526, "ChildContent", previewDialogContent);
            builder.CloseComponent();

            // These three dialogs are always in the tree and stay hidden through their Visible
            // flags, so their components keep their instances between openings.
            BuildBulkLibraryTargetAssignmentDialog(builder);
            BuildBulkLibraryStorageAssignmentDialog(builder);
            BuildLibraryHeaderEditorDialog(builder);

            // The delete panel is added to the tree only while _showDeleteStage is set, so its
            // inputs lose their DOM state once it is removed.
            if (_showDeleteStage)
            {
                BuildDeleteStage(builder);
            }
        }

        /// <summary>
        /// Renders the preview dialog header. Without a preview row it renders nothing. In
        /// image-only mode it renders just an overlay close button and stops; otherwise it shows a
        /// title, a line of row facts and a close button.
        /// </summary>
        private void BuildLibraryPreviewDialogHeader(RenderTreeBuilder builder)
        {
            var row = _libraryPreviewDialogRow;
            if (row == null)
            {
                return;
            }

            // The stylesheet places this header absolutely at the top right above the image, with
            // a dark translucent close button, so only the close button shows over the fullscreen
            // image.
            if (_libraryPreviewDialogImageOnlyMode)
            {
                builder.OpenElement(2529, "div");
                builder.AddAttribute(2530, "class", "am-settings-dialog__header am-settings-dialog__header--overlay flex items-center justify-end");
                builder.OpenElement(2531, "button");
                builder.AddAttribute(2532, "type", "button");
                builder.AddAttribute(2533, "class", SettingsDialogCloseButtonClass);
                builder.AddAttribute(2534, "aria-label", "Close image fullscreen");
                // The close button calls CloseLibraryPreviewDialog rather than only clearing the
                // Visible flag, so the close runs through the component's own handler.
                builder.AddAttribute(2535, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLibraryPreviewDialog));
                builder.AddMarkupContent(2536, "\nClose\n");
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Computed once here for the title choice; more than one frame means the dialog is
            // stepping through a sequence and is titled for blinking.
            var sequenceCount = GetLibraryPreviewSequenceCount();
            var exposure = GetRowExposureSeconds(row);

            builder.OpenElement(2537, "div");
            builder.AddAttribute(2538, "class", "am-settings-dialog__header flex items-start justify-between gap-4");
            builder.OpenElement(2539, "div");
            builder.AddAttribute(2540, "class", "min-w-0");
            builder.OpenElement(2541, "h2");
            builder.AddAttribute(2542, "class", "am-dialog-title am-settings-dialog__title mb-0");
            // A single image is titled "Image preview"; two or more frames give "Blink images".
            builder.AddContent(2543, sequenceCount > 1 ? "Blink images" : "Image preview");
            builder.CloseElement();
            builder.AddMarkupContent(2544, "\n");
            builder.OpenElement(2545, "div");
            builder.AddAttribute(2546, "class", "mt-2 flex min-w-0 flex-wrap items-center gap-2 text-xs text-slate-500 dark:text-slate-400");
            builder.OpenElement(2547, "span");
            builder.AddAttribute(2548, "class", "truncate font-medium text-slate-700 dark:text-slate-200");
            // The file name span is truncated by CSS, so a long name does not push the other facts
            // out of the header.
            builder.AddContent(2549, GetRowFileName(row));
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(row.TargetName))
            {
                builder.OpenElement(2550, "span");
                builder.AddContent(2551, row.TargetName);
                builder.CloseElement();
            }
            builder.OpenElement(2552, "span");
            // The capture time is converted with ToLocalTime and formatted with the "g" pattern,
            // which gives short date and short time in the current culture.
            builder.AddContent(2553, GetRowCaptureTime(row).ToLocalTime().ToString("g"));
            builder.CloseElement();
            builder.AddMarkupContent(2554, "\n");
            builder.OpenElement(2555, "span");
            // Exposure is rounded to whole seconds; for example 120.4 becomes "120s". A missing
            // exposure shows "-" so the row keeps its slot.
            builder.AddContent(2556, exposure.HasValue ? $"{exposure.Value:F0}s" : "-");
            builder.CloseElement();
            // The filter chip is shown only when the row has a non-blank filter name.
            if (!string.IsNullOrWhiteSpace(GetRowFilter(row)))
            {
                builder.OpenElement(2557, "span");
                builder.AddContent(2558, GetRowFilter(row));
                builder.CloseElement();
            }
            // The frame counter appears only for sequences with more than one frame, in the form
            // "frame 3 / 12" using the position and count helpers.
            if (GetLibraryPreviewSequenceCount() > 1)
            {
                builder.OpenElement(2559, "span");
                builder.AddContent(2560, "frame ");
                builder.AddContent(2561, GetLibraryPreviewSequencePosition());
                builder.AddContent(2562, " / ");
                builder.AddContent(2563, GetLibraryPreviewSequenceCount());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(2564, "\n");
            // This close button appears only in the normal header; the image-only branch returned
            // earlier with its own overlay button.
            builder.OpenElement(2565, "button");
            builder.AddAttribute(2566, "type", "button");
            builder.AddAttribute(2567, "class", SettingsDialogCloseButtonClass);
            builder.AddAttribute(2568, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLibraryPreviewDialog));
            builder.AddMarkupContent(2569, "\nClose\n");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the dialog body in one of three layouts chosen by the mode flags: normal
        /// (toolbar, summary chips and a bordered stage), controls-only (toolbar without summary
        /// chips, flat stage) and image-only (no toolbar or blink status, only the stage). The
        /// stage then shows the first matching source in a fixed order of preference, and the
        /// inspect panel is added on top when there is inspect content.
        /// </summary>
        private void BuildLibraryPreviewDialogContent(RenderTreeBuilder builder)
        {
            var row = _libraryPreviewDialogRow;
            if (row == null)
            {
                return;
            }

            // All inputs are read once at the start so every branch below works from the same
            // snapshot of row, preview path, base64 preview and sequence state.
            var imageOnly = _libraryPreviewDialogImageOnlyMode;
            var controlsOnly = _libraryPreviewDialogControlsOnlyMode;
            string previewPath = GetLibraryDialogPreviewPath(row);
            string previewBase64 = GetFocusedLibraryPreviewBase64(row);
            bool isThumbnailGenerating = IsFocusedLibraryThumbnailGenerating(row);
            int sequenceCount = GetLibraryPreviewSequenceCount();
            int sequencePosition = GetLibraryPreviewSequencePosition();
            // blinkSource needs an initial value because the out assignment below only happens
            // when the first test passes, and the compiler cannot link later use to
            // useBlinkSurface.
            string blinkSource = null;
            // The && short-circuits: TryGetCurrentLibraryBlinkPreviewSource is only called when
            // the blink surface should be used. When it is not called, blinkSource stays null, but
            // useBlinkSurface is then false, so the null never reaches the blink branch.
            bool useBlinkSurface = ShouldUseLibraryBlinkPreviewSurface() && TryGetCurrentLibraryBlinkPreviewSource(out blinkSource);
            bool hasVariantChoice = HasPreviewVariantChoice(row);
            string sourceTag = GetLibraryPreviewSourceTag(row);

            builder.OpenElement(2571, "div");
            // The image-only layout drops the bottom padding so the image can fill the viewport
            // height.
            builder.AddAttribute(2572, "class", "image-library-preview-dialog__content " + (imageOnly ? "pb-0" : "pb-1"));
            builder.OpenElement(2573, "div");
            // The surface class has three forms: image-only and controls-only are flat with no
            // border or background per the stylesheet, while the normal dialog gets a rounded
            // bordered panel.
            builder.AddAttribute(2574, "class", "image-library-preview-dialog__surface " + (imageOnly ? "image-library-preview-dialog__surface--image-only" : controlsOnly ? "image-library-preview-dialog__surface--controls-only" : "rounded-[24px] border border-slate-200/80 bg-slate-50/80 p-2.5 dark:border-slate-700/70 dark:bg-slate-900/70"));

            // The toolbar is skipped in image-only mode, so there the only controls are the
            // overlay close button and whatever the image preview shows.
            if (!imageOnly)
            {
                builder.OpenElement(2575, "div");
                builder.AddAttribute(2576, "class", "flex flex-wrap items-center justify-between gap-2");
                builder.OpenElement(2577, "div");
                builder.AddAttribute(2578, "class", "flex min-w-0 items-center gap-2");
                builder.OpenElement(2579, "div");
                // Controls-only mode sits on the dark fullscreen background set in the stylesheet,
                // so its label uses light text and is truncated to about half the viewport width.
                builder.AddAttribute(2580, "class", controlsOnly ? "min-w-0 max-w-[52vw] truncate text-sm font-semibold text-slate-100" : "text-sm font-semibold text-slate-900 dark:text-white");
                builder.AddAttribute(2581, "title", GetRowFileName(row));
                // In controls-only mode the header is hidden by CSS, so the file name moves into
                // the toolbar; the normal dialog shows a fixed heading here instead.
                builder.AddContent(2582, controlsOnly ? GetRowFileName(row) : "Review and stretch");
                builder.CloseElement();
                // The frame chip repeats the header's counter in the toolbar, which matters in
                // controls-only mode where the header is hidden.
                if (sequenceCount > 1)
                {
                    builder.OpenElement(2583, "span");
                    builder.AddAttribute(2584, "class", "image-import-preview-summary-chip");
                    builder.AddMarkupContent(2585, "\nframe ");
                    builder.AddContent(2586, sequencePosition);
                    builder.AddContent(2587, " / ");
                    builder.AddContent(2588, sequenceCount);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(2589, "\n");
                builder.OpenElement(2590, "div");
                builder.AddAttribute(2591, "class", "flex flex-wrap items-center gap-2");
                builder.OpenElement(2592, "button");
                builder.AddAttribute(2593, "type", "button");
                builder.AddAttribute(2594, "class", "am-action-btn");
                // Previous and next are disabled for a single image, because there is nothing to
                // step to. Both buttons stay rendered so the toolbar layout does not shift.
                builder.AddAttribute(2595, "disabled", sequenceCount <= 1);
                builder.AddAttribute(2596, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToPreviousLibraryPreviewImageAsync));
                builder.AddMarkupContent(2597, "<i class=\"e-icons e-chevron-left text-[10px]\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(2598, "\n");
                builder.OpenElement(2599, "button");
                builder.AddAttribute(2600, "type", "button");
                builder.AddAttribute(2601, "class", "am-action-btn");
                builder.AddAttribute(2602, "disabled", sequenceCount <= 1);
                builder.AddAttribute(2603, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToNextLibraryPreviewImageAsync));
                builder.AddMarkupContent(2604, "<i class=\"e-icons e-chevron-right text-[10px]\"></i>");
                builder.CloseElement();

                // Blink, speed and stretch controls exist only when there is more than one frame
                // to cycle through.
                if (sequenceCount > 1)
                {
                    builder.OpenElement(2605, "button");
                    builder.AddAttribute(2606, "type", "button");
                    // The active class and the icon and label below all follow
                    // _isLibraryBlinkModeActive, so the same button reads "Blink" with a play icon
                    // or "Stop blink" with a stop icon.
                    builder.AddAttribute(2607, "class", "am-action-btn " + (_isLibraryBlinkModeActive ? "am-action-btn--active" : string.Empty));
                    // The button can be rendered yet disabled while CanToggleLibraryBlinkMode is
                    // false.
                    builder.AddAttribute(2608, "disabled", !CanToggleLibraryBlinkMode);
                    builder.AddAttribute(2609, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLibraryBlinkModeAsync));
                    builder.OpenElement(2610, "i");
                    builder.AddAttribute(2611, "class", "e-icons " + (_isLibraryBlinkModeActive ? "e-stop" : "e-play") + " text-[10px]");
                    builder.CloseElement();
                    builder.AddMarkupContent(2612, "\n");
                    builder.OpenElement(2613, "span");
                    builder.AddContent(2614, _isLibraryBlinkModeActive ? "Stop blink" : "Blink");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(2615, "\n");
                    builder.OpenElement(2616, "label");
                    builder.AddAttribute(2617, "class", "image-import-blink-speed-field");
                    builder.AddAttribute(2618, "title", "Blink speed in milliseconds");
                    builder.AddMarkupContent(2619, "<span class=\"image-import-blink-speed-field__label\">Speed</span>\n");
                    // The min, max and step attributes only guide the browser's number input
                    // between 100 and 5000 ms in steps of 50. Whatever is typed still arrives at
                    // HandleLibraryPreviewBlinkIntervalChanged as a raw change event value.
                    builder.OpenElement(2620, "input");
                    builder.AddAttribute(2621, "class", "image-import-blink-speed-field__input");
                    builder.AddAttribute(2622, "type", "number");
                    builder.AddAttribute(2623, "min", "100");
                    builder.AddAttribute(2624, "max", "5000");
                    builder.AddAttribute(2625, "step", "50");
                    // The field shows the current interval but is not two-way bound; it changes
                    // only through the onchange handler below.
                    builder.AddAttribute(2626, "value", _libraryPreviewBlinkIntervalMs);
                    // onchange fires when the user commits the value, not on every keystroke, so
                    // the interval handler runs once per edit.
                    builder.AddAttribute(2627, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleLibraryPreviewBlinkIntervalChanged));
                    // Key presses in the speed field stop propagating, so typing digits or arrow
                    // keys here does not reach keyboard handlers on enclosing elements.
                    builder.AddEventStopPropagationAttribute(2628, "onkeydown", true);
                    builder.AddAttribute(2629, "aria-label", "Blink speed in milliseconds");
                    builder.CloseElement();
                    builder.AddMarkupContent(2630, "\n");
                    builder.AddMarkupContent(2631, "<span class=\"image-import-blink-speed-field__unit\">ms</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(2632, "\n");
                    builder.OpenElement(2633, "button");
                    builder.AddAttribute(2634, "type", "button");
                    builder.AddAttribute(2635, "class", "am-action-btn");
                    builder.AddAttribute(2636, "title", "Switch blink stretch mode");
                    // Switches the blink stretch mode; the label beside the icon comes from
                    // GetLibraryBlinkStretchModeLabel and so shows the current mode.
                    builder.AddAttribute(2637, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLibraryBlinkStretchModeAsync));
                    builder.AddMarkupContent(2638, "<i class=\"bi bi-circle-half text-[10px]\" aria-hidden=\"true\"></i>\n");
                    builder.OpenElement(2639, "span");
                    builder.AddContent(2640, GetLibraryBlinkStretchModeLabel());
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The original-versus-preferred toggle appears only when HasPreviewVariantChoice
                // reports both variants for the row.
                if (hasVariantChoice)
                {
                    // The comparison ignores case, so a mode string differing only in case still
                    // counts as showing the original.
                    var showingOriginal = string.Equals(_focusedLibraryPreviewMode, LibraryPreviewModeOriginal, StringComparison.OrdinalIgnoreCase);
                    builder.OpenElement(2641, "button");
                    builder.AddAttribute(2642, "type", "button");
                    builder.AddAttribute(2643, "class", "am-action-btn " + (showingOriginal ? "am-action-btn--active" : string.Empty));
                    // The lambda re-reads _focusedLibraryPreviewMode at click time instead of
                    // using the showingOriginal value from this render, so the toggle flips from
                    // the mode actually in force. Original goes to preferred; any other value goes
                    // to original.
                    builder.AddAttribute(2644, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        SetFocusedLibraryPreviewMode(string.Equals(_focusedLibraryPreviewMode, LibraryPreviewModeOriginal, StringComparison.OrdinalIgnoreCase) ? LibraryPreviewModePreferred : LibraryPreviewModeOriginal)));
                    builder.OpenElement(2645, "i");
                    builder.AddAttribute(2646, "class", "bi " + (showingOriginal ? "bi-circle-half" : "bi-magic") + " text-[10px]");
                    builder.CloseElement();
                    builder.AddMarkupContent(2647, "\n");
                    builder.OpenElement(2648, "span");
                    // The label names the view a click will switch to: while the original is shown
                    // it offers the calibrated image, and the other way round.
                    builder.AddContent(2649, showingOriginal ? "Show calibrated" : "Show original");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // In controls-only mode the dialog header is hidden by CSS, so this icon button is
                // the close control there.
                if (controlsOnly)
                {
                    builder.OpenElement(2650, "button");
                    builder.AddAttribute(2651, "type", "button");
                    builder.AddAttribute(2652, "class", "am-action-btn");
                    builder.AddAttribute(2653, "title", "Close");
                    builder.AddAttribute(2654, "aria-label", "Close fullscreen preview");
                    builder.AddAttribute(2655, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLibraryPreviewDialog));
                    builder.AddMarkupContent(2656, "<i class=\"e-icons e-close text-[12px]\" aria-hidden=\"true\"></i>");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // The summary chips are skipped in controls-only mode. In image-only mode they are
            // rendered but the stylesheet hides the summary class, so they take no space.
            if (!controlsOnly)
            {
                // Each metric is optional; a chip is added below only when its value is present,
                // so missing analysis values leave no empty chips.
                var exposure = GetRowExposureSeconds(row);
                var hfr = GetRowHfr(row);
                var starCount = GetRowStarCount(row);
                var eccentricity = GetRowEccentricity(row);

                builder.OpenElement(2657, "div");
                builder.AddAttribute(2658, "class", "image-library-preview-dialog__summary " + (imageOnly ? "mt-0" : "mt-2") + " flex flex-wrap items-center gap-2");
                builder.OpenElement(2659, "span");
                builder.AddAttribute(2660, "class", "image-import-preview-summary-chip");
                builder.AddMarkupContent(2661, "<i class=\"bi bi-calendar3\"></i>\n");
                // Same local-time and "g" formatting as the header, so both show the capture time
                // alike.
                builder.AddContent(2662, GetRowCaptureTime(row).ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.AddMarkupContent(2663, "\n");
                builder.OpenElement(2664, "span");
                builder.AddAttribute(2665, "class", "image-import-preview-summary-chip");
                builder.AddMarkupContent(2666, "<i class=\"bi bi-stopwatch\"></i>\n");
                builder.AddContent(2667, exposure.HasValue ? $"{exposure.Value:F0}s" : "-");
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(GetRowFilter(row)))
                {
                    builder.OpenElement(2668, "span");
                    builder.AddAttribute(2669, "class", "image-import-preview-summary-chip border-slate-200 bg-white/85 text-slate-600 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300");
                    builder.AddMarkupContent(2670, "<i class=\"bi bi-funnel\"></i>\n");
                    builder.AddContent(2671, GetRowFilter(row));
                    builder.CloseElement();
                }
                if (hfr.HasValue)
                {
                    builder.OpenElement(2672, "span");
                    builder.AddAttribute(2673, "class", "image-import-preview-summary-chip");
                    builder.AddContent(2674, "HFR ");
                    // HFR and eccentricity use two decimals in the current culture; for example
                    // 2.3456 becomes "2.35", or "2,35" where the culture uses a decimal comma.
                    builder.AddContent(2675, hfr.Value.ToString("F2"));
                    builder.CloseElement();
                }
                if (starCount.HasValue)
                {
                    builder.OpenElement(2676, "span");
                    builder.AddAttribute(2677, "class", "image-import-preview-summary-chip");
                    builder.AddContent(2678, "Stars ");
                    // The star count is added as an int, with no formatting.
                    builder.AddContent(2679, starCount.Value);
                    builder.CloseElement();
                }
                if (eccentricity.HasValue)
                {
                    builder.OpenElement(2680, "span");
                    builder.AddAttribute(2681, "class", "image-import-preview-summary-chip border-slate-200 bg-slate-50 text-slate-700 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-200");
                    builder.AddMarkupContent(2682, "\nEcc ");
                    builder.AddContent(2683, eccentricity.Value.ToString("F2"));
                    builder.CloseElement();
                }
                builder.OpenElement(2684, "span");
                // The calibration and disk badges are always shown; their classes and labels come
                // from per-row helpers, so their color follows the row's state.
                builder.AddAttribute(2685, "class", GetRowCalibrationBadgeClass(row));
                builder.AddContent(2686, GetRowCalibrationStateLabel(row));
                builder.CloseElement();
                builder.AddMarkupContent(2687, "\n");
                builder.OpenElement(2688, "span");
                builder.AddAttribute(2689, "class", GetRowDiskBadgeClass(row));
                builder.AddContent(2690, GetRowDiskStateLabel(row));
                builder.CloseElement();
                // The source tag chip is added only when GetLibraryPreviewSourceTag returns
                // non-blank text.
                if (!string.IsNullOrWhiteSpace(sourceTag))
                {
                    builder.OpenElement(2691, "span");
                    builder.AddAttribute(2692, "class", "image-import-preview-summary-chip");
                    builder.AddContent(2693, sourceTag);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The blink status box is shown only when there is a status message and the dialog is
            // not image-only.
            if (!imageOnly && !string.IsNullOrWhiteSpace(_libraryPreviewBlinkStatus))
            {
                builder.OpenElement(2694, "div");
                builder.AddAttribute(2695, "class", "mt-3 rounded-2xl border border-slate-200 bg-slate-50 px-3 py-2 text-xs text-slate-600 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-300");
                builder.OpenElement(2696, "div");
                builder.AddAttribute(2697, "class", "flex flex-wrap items-center justify-between gap-3");
                builder.OpenElement(2698, "span");
                builder.AddContent(2699, _libraryPreviewBlinkStatus);
                builder.CloseElement();
                // Cancel is offered only while blink frames are being preloaded, so it disappears
                // once preloading ends.
                if (_isLibraryPreloadingBlinkFrames)
                {
                    builder.OpenElement(2700, "button");
                    builder.AddAttribute(2701, "type", "button");
                    builder.AddAttribute(2702, "class", "am-action-btn");
                    builder.AddAttribute(2703, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelLibraryBlinkPreloadAsync));
                    builder.AddMarkupContent(2704, "<i class=\"e-icons e-stop text-[10px]\" aria-hidden=\"true\"></i>\n");
                    builder.AddMarkupContent(2705, "<span>Cancel</span>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The progress bar and percentage appear only during preloading and use the same
                // text for both.
                if (_isLibraryPreloadingBlinkFrames)
                {
                    // The percentage is formatted with no decimals and the invariant culture, so
                    // the CSS width value below is culture-independent. For example 37.4 gives
                    // "37", which becomes "width: 37%" and the label "37%".
                    var progressText = GetLibraryBlinkPreloadProgressPercent().ToString("F0", CultureInfo.InvariantCulture);
                    builder.OpenElement(2706, "div");
                    builder.AddAttribute(2707, "class", "mt-2 flex items-center gap-3");
                    builder.OpenElement(2708, "div");
                    builder.AddAttribute(2709, "class", "h-2 flex-1 overflow-hidden rounded-full bg-slate-200/80 dark:bg-slate-700/70");
                    builder.OpenElement(2710, "div");
                    builder.AddAttribute(2711, "class", "h-full rounded-full bg-sky-500 transition-all duration-200");
                    builder.AddAttribute(2712, "style", "width: " + progressText + "%");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(2713, "\n");
                    builder.OpenElement(2714, "span");
                    builder.AddAttribute(2715, "class", "text-[11px] font-semibold text-slate-600 dark:text-slate-300");
                    builder.AddContent(2716, progressText);
                    builder.AddMarkupContent(2717, "%\n");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The stage is the host for both the image and the inspect panel. The stylesheet makes
            // it position: relative, so the absolutely placed inspect panel is offset from the
            // stage's top-left corner.
            builder.OpenElement(2718, "div");
            // The image-only stage fills the viewport; the controls-only stage is flat; the normal
            // stage gets a rounded bordered card with top margin.
            builder.AddAttribute(2719, "class", "image-library-preview-dialog__stage " + (imageOnly ? "image-library-preview-dialog__stage--image-only" : controlsOnly ? "image-import-preview-stage image-import-preview-stage--flat" : "image-import-preview-stage mt-3 rounded-[24px] border border-slate-200/80 bg-white p-3 dark:border-slate-700/70 dark:bg-slate-900"));
            // tabindex 0 makes the stage focusable, so it can receive the keydown events handled
            // below.
            builder.AddAttribute(2720, "tabindex", "0");
            // Key presses on the focused stage go to HandleLibraryPreviewStageKeyDownAsync, bound
            // to this component so the dialog re-renders after each handled key.
            builder.AddAttribute(2721, "onkeydown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, HandleLibraryPreviewStageKeyDownAsync));
            // RefreshLibraryPreviewInspectPanelPlacementAsync passes this reference to
            // getElementRect when it has no host rect, so the inspect panel is placed relative to
            // this stage element. Moving the capture to another element would change the
            // coordinate frame of the panel's left and top.
            builder.AddElementReferenceCapture(2722, value => _libraryPreviewInspectHostRef = value);

            // Image-only mode tries its sources in order: loading status, full preview from a file
            // path, base64 fallback image, then a generating or empty placeholder. The blink
            // surface is never used in this mode.
            if (imageOnly)
            {
                // While the dialog source is loading, only the status text is shown, even if a
                // preview path or base64 preview already exists.
                if (_isLibraryPreviewDialogSourceLoading)
                {
                    builder.OpenElement(2723, "div");
                    builder.AddAttribute(2724, "class", "flex min-h-[70vh] items-center justify-center rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/60 dark:text-slate-300");
                    builder.AddContent(2725, _libraryPreviewDialogSourceStatus);
                    builder.CloseElement();
                }
                else if (!string.IsNullOrWhiteSpace(previewPath))
                {
                    // The image-only preview receives raw pixel data, compare data and detected
                    // stars, and prefers full quality. It uses its own sequence number, separate
                    // from the normal dialog's preview, so switching layouts replaces the
                    // component rather than reusing it.
                    builder.OpenComponent<ImagePreview>(2726);
                    builder.AddComponentParameter(2727, "FilePath", previewPath);
                    builder.AddComponentParameter(2728, "TargetId", GetScheduledTargetId(row));
                    builder.AddComponentParameter(2729, "SourceRawPixelData", GetFocusedLibraryPreviewRawPixels(row));
                    builder.AddComponentParameter(2730, "SourceRawPixelWidth", GetFocusedLibraryPreviewRawWidth(row));
                    builder.AddComponentParameter(2731, "SourceRawPixelHeight", GetFocusedLibraryPreviewRawHeight(row));
                    builder.AddComponentParameter(2732, "SourceIdentity", GetFocusedLibraryPreviewRawIdentity(row));
                    builder.AddComponentParameter(2733, "CompactLayout", false);
                    builder.AddComponentParameter(2734, "HideHeading", true);
                    builder.AddComponentParameter(2735, "FlatShell", true);
                    // Image-only mode always asks for full quality; in the normal branch below
                    // this follows controlsOnly.
                    builder.AddComponentParameter(2736, "PreferFullQuality", true);
                    builder.AddComponentParameter(2737, "EnableQuickInspect", true);
                    builder.AddComponentParameter(2738, "CompareSourceRawPixelData", GetFocusedLibraryComparePixelData(row));
                    builder.AddComponentParameter(2739, "CompareSourceRawPixelWidth", GetFocusedLibraryCompareWidth(row));
                    builder.AddComponentParameter(2740, "CompareSourceRawPixelHeight", GetFocusedLibraryCompareHeight(row));
                    builder.AddComponentParameter(2741, "CompareSourceIdentity", GetFocusedLibraryCompareIdentity(row));
                    builder.AddComponentParameter(2742, "PrimaryLabel", "Current");
                    builder.AddComponentParameter(2743, "CompareLabel", GetFocusedLibraryCompareLabel(row));
                    // Detected stars are passed with the source width and height they were
                    // measured on, so the preview can scale star positions to the size it
                    // displays.
                    builder.AddComponentParameter(2744, "DetectedStars", GetFocusedLibraryDetectedStars(row));
                    builder.AddComponentParameter(2745, "DetectedStarsSourceWidth", GetFocusedLibraryDetectedStarsSourceWidth(row));
                    builder.AddComponentParameter(2746, "DetectedStarsSourceHeight", GetFocusedLibraryDetectedStarsSourceHeight(row));
                    builder.AddComponentParameter(2747, "OnInspectRequested", EventCallback.Factory.Create<ImagePreviewInspectRequest>(this, HandleLibraryImagePreviewInspectRequestedAsync));
                    // SetKey applies to the component just opened and must come before
                    // CloseComponent. The key joins the selection id, the preview mode and
                    // "fullscreen", so a different row or a toggle between original and preferred
                    // yields a new ImagePreview instance instead of new parameters on the old one.
                    builder.SetKey($"{ResolveLibrarySelectionId(row)}-{_focusedLibraryPreviewMode}-fullscreen");
                    builder.CloseComponent();
                }
                else if (!string.IsNullOrWhiteSpace(previewBase64))
                {
                    // Without a file path but with a base64 preview, a plain image is shown with a
                    // note from GetLibraryPreviewOnlyReason. The data URI is always labelled as
                    // JPEG.
                    builder.OpenElement(2748, "div");
                    builder.AddAttribute(2749, "class", "flex min-h-[70vh] flex-col items-center justify-center gap-3 rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-4 dark:border-slate-700/70 dark:bg-slate-950/60");
                    builder.OpenElement(2750, "img");
                    builder.AddAttribute(2751, "src", "data:image/jpeg;base64," + previewBase64);
                    builder.AddAttribute(2752, "alt", GetRowFileName(row));
                    builder.AddAttribute(2753, "class", "max-h-[78vh] max-w-full rounded-[18px] object-contain");
                    builder.CloseElement();
                    builder.AddMarkupContent(2754, "\n");
                    builder.OpenElement(2755, "div");
                    builder.AddAttribute(2756, "class", "text-center text-sm text-slate-500 dark:text-slate-300");
                    builder.AddContent(2757, GetLibraryPreviewOnlyReason(row));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // With no path and no base64 preview, a spinner is shown while the thumbnail
                    // is generating; otherwise a fixed no-preview message.
                    builder.OpenElement(2758, "div");
                    builder.AddAttribute(2759, "class", "flex min-h-[70vh] items-center justify-center rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/60 dark:text-slate-300");
                    if (isThumbnailGenerating)
                    {
                        builder.AddMarkupContent(2760, "<div class=\"flex items-center gap-3\"><span class=\"h-5 w-5 animate-spin rounded-full border-2 border-slate-400 border-t-transparent\"></span>\n<span>Generating preview...</span></div>");
                    }
                    else
                    {
                        builder.AddMarkupContent(2761, "<span>No preview is available for this image yet.</span>");
                    }
                    builder.CloseElement();
                }
            }
            else if (useBlinkSurface)
            {
                // Outside image-only mode the blink surface takes priority over every other
                // source, including a loading dialog source. It shows the blink frame through
                // ImageSourceOverride and passes no compare data.
                builder.OpenComponent<ImagePreview>(2762);
                builder.AddComponentParameter(2763, "FilePath", previewPath);
                builder.AddComponentParameter(2764, "TargetId", GetScheduledTargetId(row));
                builder.AddComponentParameter(2765, "SourceRawPixelData", GetFocusedLibraryPreviewRawPixels(row));
                builder.AddComponentParameter(2766, "SourceRawPixelWidth", GetFocusedLibraryPreviewRawWidth(row));
                builder.AddComponentParameter(2767, "SourceRawPixelHeight", GetFocusedLibraryPreviewRawHeight(row));
                builder.AddComponentParameter(2768, "SourceIdentity", GetFocusedLibraryPreviewRawIdentity(row));
                builder.AddComponentParameter(2769, "CompactLayout", !controlsOnly);
                builder.AddComponentParameter(2770, "HideHeading", true);
                builder.AddComponentParameter(2771, "FlatShell", controlsOnly);
                builder.AddComponentParameter(2772, "EnableQuickInspect", true);
                // blinkSource is non-null here because this branch runs only when
                // TryGetCurrentLibraryBlinkPreviewSource returned true and set it.
                builder.AddComponentParameter(2773, "ImageSourceOverride", blinkSource);
                // The override identity comes from the blink sequence, separate from the file-path
                // identity passed as SourceIdentity.
                builder.AddComponentParameter(2774, "ImageSourceOverrideIdentity", GetLibraryBlinkPreviewSequenceIdentity());
                builder.AddComponentParameter(2775, "PreserveViewportOnImageSourceOverrideChange", true);
                builder.AddComponentParameter(2776, "PrimaryLabel", "Current");
                builder.AddComponentParameter(2777, "CompareLabel", GetFocusedLibraryCompareLabel(row));
                builder.AddComponentParameter(2778, "DetectedStars", GetFocusedLibraryDetectedStars(row));
                builder.AddComponentParameter(2779, "DetectedStarsSourceWidth", GetFocusedLibraryDetectedStarsSourceWidth(row));
                builder.AddComponentParameter(2780, "DetectedStarsSourceHeight", GetFocusedLibraryDetectedStarsSourceHeight(row));
                builder.AddComponentParameter(2781, "OnInspectRequested", EventCallback.Factory.Create<ImagePreviewInspectRequest>(this, HandleLibraryImagePreviewInspectRequestedAsync));
                // The key includes the blink cache count and stretch mode. A change in either
                // yields a new key, so Blazor replaces the ImagePreview instance instead of
                // passing new parameters; for example, a cache growing from 4 to 5 frames changes
                // the key.
                builder.SetKey($"library-blink-{ResolveLibrarySelectionId(row)}-{_libraryPreviewBlinkCache.Count}-{_libraryBlinkStretchMode}");
                builder.CloseComponent();
            }
            else if (_isLibraryPreviewDialogSourceLoading)
            {
                // Outside image-only mode a loading source shows its status in a shorter box than
                // the fullscreen one, sized to the dialog.
                builder.OpenElement(2782, "div");
                builder.AddAttribute(2783, "class", "flex min-h-[26rem] items-center justify-center rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/60 dark:text-slate-300");
                builder.AddContent(2784, _libraryPreviewDialogSourceStatus);
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(previewPath))
            {
                // The normal preview passes no raw source pixels, only the file path, compare data
                // and detected stars. It is compact in the ordinary dialog and uses the flat shell
                // and full quality in controls-only mode.
                builder.OpenComponent<ImagePreview>(2785);
                builder.AddComponentParameter(2786, "FilePath", previewPath);
                builder.AddComponentParameter(2787, "TargetId", GetScheduledTargetId(row));
                builder.AddComponentParameter(2788, "CompactLayout", !controlsOnly);
                builder.AddComponentParameter(2789, "HideHeading", true);
                builder.AddComponentParameter(2790, "FlatShell", controlsOnly);
                builder.AddComponentParameter(2791, "PreferFullQuality", controlsOnly);
                builder.AddComponentParameter(2792, "EnableQuickInspect", true);
                builder.AddComponentParameter(2793, "CompareSourceRawPixelData", GetFocusedLibraryComparePixelData(row));
                builder.AddComponentParameter(2794, "CompareSourceRawPixelWidth", GetFocusedLibraryCompareWidth(row));
                builder.AddComponentParameter(2795, "CompareSourceRawPixelHeight", GetFocusedLibraryCompareHeight(row));
                builder.AddComponentParameter(2796, "CompareSourceIdentity", GetFocusedLibraryCompareIdentity(row));
                builder.AddComponentParameter(2797, "PrimaryLabel", "Current");
                builder.AddComponentParameter(2798, "CompareLabel", GetFocusedLibraryCompareLabel(row));
                builder.AddComponentParameter(2799, "DetectedStars", GetFocusedLibraryDetectedStars(row));
                builder.AddComponentParameter(2800, "DetectedStarsSourceWidth", GetFocusedLibraryDetectedStarsSourceWidth(row));
                builder.AddComponentParameter(2801, "DetectedStarsSourceHeight", GetFocusedLibraryDetectedStarsSourceHeight(row));
                builder.AddComponentParameter(2802, "OnInspectRequested", EventCallback.Factory.Create<ImagePreviewInspectRequest>(this, HandleLibraryImagePreviewInspectRequestedAsync));
                // The key ends in "fullscreen" or "dialog", so moving between controls-only and
                // the ordinary dialog for the same row and mode rebuilds the preview.
                builder.SetKey($"{ResolveLibrarySelectionId(row)}-{_focusedLibraryPreviewMode}-{(controlsOnly ? "fullscreen" : "dialog")}");
                builder.CloseComponent();
            }
            else if (!string.IsNullOrWhiteSpace(previewBase64))
            {
                // The same base64 fallback as image-only mode, with a lower maximum height to fit
                // inside the dialog.
                builder.OpenElement(2803, "div");
                builder.AddAttribute(2804, "class", "flex min-h-[26rem] flex-col items-center justify-center gap-3 rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-4 dark:border-slate-700/70 dark:bg-slate-950/60");
                builder.OpenElement(2805, "img");
                builder.AddAttribute(2806, "src", "data:image/jpeg;base64," + previewBase64);
                builder.AddAttribute(2807, "alt", GetRowFileName(row));
                builder.AddAttribute(2808, "class", "max-h-[68vh] max-w-full rounded-[18px] object-contain");
                builder.CloseElement();
                builder.AddMarkupContent(2809, "\n");
                builder.OpenElement(2810, "div");
                builder.AddAttribute(2811, "class", "text-center text-sm text-slate-500 dark:text-slate-300");
                builder.AddContent(2812, GetLibraryPreviewOnlyReason(row));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The same generating or empty placeholder as image-only mode, with a smaller
                // minimum height.
                builder.OpenElement(2813, "div");
                builder.AddAttribute(2814, "class", "flex min-h-[26rem] items-center justify-center rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/60 dark:text-slate-300");
                if (isThumbnailGenerating)
                {
                    builder.AddMarkupContent(2815, "<div class=\"flex items-center gap-3\"><span class=\"h-5 w-5 animate-spin rounded-full border-2 border-slate-400 border-t-transparent\"></span>\n<span>Generating preview...</span></div>");
                }
                else
                {
                    builder.AddMarkupContent(2816, "<span>No preview is available for this image yet.</span>");
                }
                builder.CloseElement();
            }

            // The inspect panel is rendered inside the stage after the preview, so it lies over
            // the image in the stage's coordinates.
            if (HasLibraryPreviewInspectContent())
            {
                BuildLibraryPreviewInspectPanel(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the floating inspect panel: a square preview area holding the zoomed image or a
        /// placeholder, an optional loading spinner, the crop size and a status line. The
        /// stylesheet sets pointer-events: none on the panel, so it never takes pointer events from
        /// the image beneath it, and animates left and top so moves are smoothed.
        /// </summary>
        private void BuildLibraryPreviewInspectPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(2817, "div");
            builder.AddAttribute(2818, "class", "image-import-inspect-panel");
            // The inline style comes from GetLibraryPreviewInspectPanelStyle on each render, so
            // the panel's position follows whatever that helper returns at render time.
            builder.AddAttribute(2819, "style", GetLibraryPreviewInspectPanelStyle());
            // The panel element reference is recaptured on every render so code working with the
            // panel always has the current element.
            builder.AddElementReferenceCapture(2820, value => _libraryPreviewInspectPanelRef = value);
            builder.OpenElement(2821, "div");
            builder.AddAttribute(2822, "class", "image-import-inspect-panel__shell");
            builder.OpenElement(2823, "div");
            builder.AddAttribute(2824, "class", "image-import-inspect-panel__preview overflow-hidden");
            // When a zoomed image source exists it fills the square preview area; otherwise a
            // static "Inspect" placeholder is shown.
            if (!string.IsNullOrWhiteSpace(_libraryPreviewInspectImageSource))
            {
                builder.OpenElement(2825, "img");
                builder.AddAttribute(2826, "src", _libraryPreviewInspectImageSource);
                builder.AddAttribute(2827, "alt", "Zoomed inspection preview");
                builder.AddAttribute(2828, "class", "h-full w-full object-contain");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(2829, "<div class=\"flex h-full min-h-[12rem] items-center justify-center text-xs font-medium uppercase tracking-[0.18em] text-slate-300\">\nInspect\n</div>");
            }
            // The spinner overlay appears only while loading and no image is yet present, so an
            // earlier zoom stays visible during a refresh without a spinner over it.
            if (_isLibraryPreviewInspectLoading && string.IsNullOrWhiteSpace(_libraryPreviewInspectImageSource))
            {
                builder.OpenElement(2830, "div");
                builder.AddAttribute(2831, "class", "image-import-inspect-panel__loading");
                builder.OpenComponent<AstroSpinner>(2832);
                builder.AddComponentParameter(2833, "Size", AstroSpinner.SpinnerSize.Small);
                builder.AddComponentParameter(2834, "ShowTitle", false);
                builder.AddComponentParameter(2835, "Message", "");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            // The crop size is shown only when both dimensions are positive, as "Stretched • W x
            // H".
            if (_libraryPreviewInspectCropWidth > 0 && _libraryPreviewInspectCropHeight > 0)
            {
                builder.OpenElement(2836, "div");
                builder.AddAttribute(2837, "class", "px-3 py-2");
                builder.OpenElement(2838, "span");
                builder.AddAttribute(2839, "class", "image-import-inspect-panel__meta");
                builder.AddMarkupContent(2840, "\nStretched\n");
                builder.AddMarkupContent(2841, "<span aria-hidden=\"true\">•</span>\n");
                builder.AddContent(2842, _libraryPreviewInspectCropWidth);
                builder.AddContent(2843, " x ");
                builder.AddContent(2844, _libraryPreviewInspectCropHeight);
                builder.CloseElement();
                builder.CloseElement();
            }
            // The status line is hidden while loading, so a stale message does not sit under the
            // spinner.
            if (!string.IsNullOrWhiteSpace(_libraryPreviewInspectStatus) && !_isLibraryPreviewInspectLoading)
            {
                builder.OpenElement(2845, "div");
                builder.AddAttribute(2846, "class", "px-3 pb-3 text-[11px] leading-5 text-slate-600 dark:text-slate-300");
                builder.AddContent(2847, _libraryPreviewInspectStatus);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the modal for assigning one scheduled target to all selected library rows. The
        /// header counts the assignable rows, the body holds the target picker, and the footer
        /// buttons stay disabled while a save is running.
        /// </summary>
        private void BuildBulkLibraryTargetAssignmentDialog(RenderTreeBuilder builder)
        {
            RenderFragment header = headerBuilder =>
            {
                headerBuilder.OpenElement(2858, "div");
                headerBuilder.AddAttribute(2859, "class", "flex min-w-0 flex-col");
                headerBuilder.AddMarkupContent(2860, "<span class=\"text-base font-semibold text-slate-900 dark:text-white\">Assign target</span>\n");
                headerBuilder.OpenElement(2861, "span");
                headerBuilder.AddAttribute(2862, "class", "text-xs text-slate-500 dark:text-slate-400");
                // SelectedRowsAssignableCount is read each time the header renders, so the count
                // tracks selection changes while the dialog is open.
                headerBuilder.AddContent(2863, SelectedRowsAssignableCount);
                headerBuilder.AddContent(2864, " selected item");
                // The plural suffix is dropped only for exactly one; 0 gives "0 selected items"
                // and 1 gives "1 selected item".
                headerBuilder.AddContent(2865, SelectedRowsAssignableCount == 1 ? string.Empty : "s");
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            };
            RenderFragment content = contentBuilder =>
            {
                contentBuilder.OpenElement(2867, "div");
                contentBuilder.AddAttribute(2868, "class", "space-y-4 p-4");
                contentBuilder.OpenComponent<ScheduledTargetPicker>(2869);
                // The picker's targets and current value come from helpers on every render, and
                // its changes come back through HandleBulkLibraryAssignmentTargetChanged rather
                // than a direct binding.
                contentBuilder.AddComponentParameter(2870, "Targets", GetFocusedLibraryAssignmentTargets());
                contentBuilder.AddComponentParameter(2871, "Value", GetBulkLibraryAssignmentTargetValue());
                contentBuilder.AddComponentParameter(2872, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, HandleBulkLibraryAssignmentTargetChanged));
                contentBuilder.AddComponentParameter(2873, "Placeholder", localizer["SelectScheduledTarget"].Value);
                // The picker is not restricted to the preferred setup, but its client filter
                // starts from that setup, so other targets stay reachable by changing the filter.
                contentBuilder.AddComponentParameter(2874, "RestrictToPreferredSetup", false);
                contentBuilder.AddComponentParameter(2875, "InitializeClientFilterFromPreferredSetup", true);
                contentBuilder.AddComponentParameter(2876, "ShowActiveFilterSummary", false);
                contentBuilder.AddComponentParameter(2877, "DropdownCssClass", "am-select-control w-full");
                contentBuilder.CloseComponent();
                contentBuilder.AddMarkupContent(2878, "\n");
                contentBuilder.AddMarkupContent(2879, "<div class=\"rounded-2xl border border-slate-200/80 bg-slate-50/80 px-3 py-2 text-xs text-slate-600 dark:border-slate-700/70 dark:bg-slate-950/40 dark:text-slate-300\">\nImaging goals are matched or created automatically per selected capture, using the same logic as the image review assignment flow.\n</div>\n");
                contentBuilder.OpenElement(2880, "div");
                contentBuilder.AddAttribute(2881, "class", "flex flex-wrap justify-end gap-2");
                contentBuilder.OpenElement(2882, "button");
                contentBuilder.AddAttribute(2883, "type", "button");
                contentBuilder.AddAttribute(2884, "class", "am-action-btn");
                contentBuilder.AddAttribute(2885, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBulkLibraryTargetAssignmentDialog));
                // Cancel is disabled while the assignment is being saved, so the dialog cannot be
                // dismissed through this button mid-save.
                contentBuilder.AddAttribute(2886, "disabled", _isSavingBulkLibraryAssignment);
                contentBuilder.AddContent(2887, "Cancel");
                contentBuilder.CloseElement();
                contentBuilder.AddMarkupContent(2888, "\n");
                contentBuilder.OpenElement(2889, "button");
                contentBuilder.AddAttribute(2890, "type", "button");
                contentBuilder.AddAttribute(2891, "class", "am-action-btn am-action-btn--primary");
                contentBuilder.AddAttribute(2892, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AssignSelectedTargetAsync));
                // Assign is enabled only when no save is running, at least one selected row is
                // assignable and a target is chosen. For example, 3 assignable rows with a target
                // picked and no save running enables it; clearing the target disables it again.
                contentBuilder.AddAttribute(2893, "disabled", _isSavingBulkLibraryAssignment || SelectedRowsAssignableCount == 0 || !GetBulkLibraryAssignmentTargetValue().HasValue);
                contentBuilder.AddContent(2894, "Assign Target");
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            };
            RenderFragment templates = templateBuilder =>
            {
                templateBuilder.OpenComponent<DialogTemplates>(2856);
                templateBuilder.AddAttribute(2857, "Header", header);
                templateBuilder.AddAttribute(2866, "Content", content);
                templateBuilder.CloseComponent();
            };

            builder.OpenComponent<SfDialog>(2848);
            // The width is the smaller of 44rem and the viewport minus 2rem. With a 16 px root
            // font size, a 600 px viewport gives 568 px, while a 1200 px viewport gives 704 px.
            builder.AddComponentParameter(2849, "Width", "min(44rem, calc(100vw - 2rem))");
            builder.AddComponentParameter(2850, "IsModal", true);
            builder.AddComponentParameter(2851, "ShowCloseIcon", true);
            builder.AddComponentParameter(2852, "CssClass", "am-dialog");
            builder.AddComponentParameter(2853, "Visible", _showBulkLibraryTargetAssignmentDialog);
            // The dialog's own close icon writes back only this visibility flag.
            builder.AddComponentParameter(2854, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showBulkLibraryTargetAssignmentDialog = value; }));
            builder.AddAttribute(2855, "ChildContent", templates);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the modal for assigning one storage base path to all selected library rows. The
        /// same header count and footer rules as the target dialog apply, with the storage path
        /// standing in for the target.
        /// </summary>
        private void BuildBulkLibraryStorageAssignmentDialog(RenderTreeBuilder builder)
        {
            RenderFragment header = headerBuilder =>
            {
                headerBuilder.OpenElement(2905, "div");
                headerBuilder.AddAttribute(2906, "class", "flex min-w-0 flex-col");
                headerBuilder.AddMarkupContent(2907, "<span class=\"text-base font-semibold text-slate-900 dark:text-white\">Assign storage</span>\n");
                headerBuilder.OpenElement(2908, "span");
                headerBuilder.AddAttribute(2909, "class", "text-xs text-slate-500 dark:text-slate-400");
                headerBuilder.AddContent(2910, SelectedRowsStorageAssignableCount);
                headerBuilder.AddContent(2911, " selected item");
                headerBuilder.AddContent(2912, SelectedRowsStorageAssignableCount == 1 ? string.Empty : "s");
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            };
            // The dropdown's field settings and event handler are passed as child content, which
            // is how the dropdown receives them.
            RenderFragment dropDownContent = dropDownBuilder =>
            {
                dropDownBuilder.OpenComponent<DropDownListFieldSettings>(2921);
                // The item's Value property is used as the selected value and its Label property
                // as the displayed text.
                dropDownBuilder.AddComponentParameter(2922, "Value", "Value");
                dropDownBuilder.AddComponentParameter(2923, "Text", "Label");
                dropDownBuilder.CloseComponent();
                dropDownBuilder.AddMarkupContent(2924, "\n");
                dropDownBuilder.OpenComponent<DropDownListEvents<string, CompactLibraryReviewChoice>>(2925);
                // Selection changes go to HandleBulkLibraryStorageSelectionChanged with the new
                // value; the dropdown's Value is not two-way bound, so this handler is the only
                // path back to _bulkLibraryStorageBasePath.
                dropDownBuilder.AddComponentParameter(2926, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, CompactLibraryReviewChoice>>(this, args => HandleBulkLibraryStorageSelectionChanged(args.Value)));
                dropDownBuilder.CloseComponent();
            };
            RenderFragment content = contentBuilder =>
            {
                contentBuilder.OpenElement(2914, "div");
                contentBuilder.AddAttribute(2915, "class", "space-y-4 p-4");
                contentBuilder.OpenComponent<SfDropDownList<string, CompactLibraryReviewChoice>>(2916);
                // The dropdown shows _bulkLibraryStorageBasePath as its current value; a blank
                // path leaves nothing selected and keeps Assign disabled.
                contentBuilder.AddComponentParameter(2917, "Value", _bulkLibraryStorageBasePath);
                // The choices are fetched from GetFocusedLibraryStorageChoices on every render of
                // the dialog content.
                contentBuilder.AddComponentParameter(2918, "DataSource", GetFocusedLibraryStorageChoices());
                contentBuilder.AddComponentParameter(2919, "CssClass", "am-select-control w-full");
                contentBuilder.AddAttribute(2920, "ChildContent", dropDownContent);
                contentBuilder.CloseComponent();
                // With no configured storages, a warning box shows StorageSettingsHint; otherwise
                // a note explains how cloud-only captures are handled.
                if (!HasConfiguredStorages)
                {
                    contentBuilder.OpenElement(2927, "div");
                    contentBuilder.AddAttribute(2928, "class", "rounded-2xl border border-amber-200 bg-amber-50/80 px-3 py-2 text-xs text-amber-900 dark:border-amber-800/50 dark:bg-amber-950/30 dark:text-amber-100");
                    contentBuilder.AddContent(2929, StorageSettingsHint);
                    contentBuilder.CloseElement();
                }
                else
                {
                    contentBuilder.AddMarkupContent(2930, "<div class=\"rounded-2xl border border-slate-200/80 bg-slate-50/80 px-3 py-2 text-xs text-slate-600 dark:border-slate-700/70 dark:bg-slate-950/40 dark:text-slate-300\">\nCloud-only captures get a planned local path in this storage. Use the row action to download the cloud image afterward.\n</div>");
                }
                contentBuilder.OpenElement(2931, "div");
                contentBuilder.AddAttribute(2932, "class", "flex flex-wrap justify-end gap-2");
                contentBuilder.OpenElement(2933, "button");
                contentBuilder.AddAttribute(2934, "type", "button");
                contentBuilder.AddAttribute(2935, "class", "am-action-btn");
                contentBuilder.AddAttribute(2936, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBulkLibraryStorageAssignmentDialog));
                contentBuilder.AddAttribute(2937, "disabled", _isSavingBulkLibraryAssignment);
                contentBuilder.AddContent(2938, "Cancel");
                contentBuilder.CloseElement();
                contentBuilder.AddMarkupContent(2939, "\n");
                contentBuilder.OpenElement(2940, "button");
                contentBuilder.AddAttribute(2941, "type", "button");
                contentBuilder.AddAttribute(2942, "class", "am-action-btn am-action-btn--primary");
                contentBuilder.AddAttribute(2943, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AssignSelectedStorageAsync));
                // Assign is enabled only when no save is running, at least one selected row can
                // take a storage and a non-blank storage path is chosen.
                contentBuilder.AddAttribute(2944, "disabled", _isSavingBulkLibraryAssignment || SelectedRowsStorageAssignableCount == 0 || string.IsNullOrWhiteSpace(_bulkLibraryStorageBasePath));
                contentBuilder.AddContent(2945, "Assign Storage");
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            };
            RenderFragment templates = templateBuilder =>
            {
                templateBuilder.OpenComponent<DialogTemplates>(2903);
                templateBuilder.AddAttribute(2904, "Header", header);
                templateBuilder.AddAttribute(2913, "Content", content);
                templateBuilder.CloseComponent();
            };

            builder.OpenComponent<SfDialog>(2895);
            builder.AddComponentParameter(2896, "Width", "min(44rem, calc(100vw - 2rem))");
            builder.AddComponentParameter(2897, "IsModal", true);
            builder.AddComponentParameter(2898, "ShowCloseIcon", true);
            builder.AddComponentParameter(2899, "CssClass", "am-dialog");
            builder.AddComponentParameter(2900, "Visible", _showBulkLibraryStorageAssignmentDialog);
            builder.AddComponentParameter(2901, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showBulkLibraryStorageAssignmentDialog = value; }));
            builder.AddAttribute(2902, "ChildContent", templates);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the large modal that hosts FitsHeaderEditor for one library file, described by
        /// _libraryHeaderEditContext. The dialog's own close icon is off, so the header's Close
        /// button is the visible way out.
        /// </summary>
        private void BuildLibraryHeaderEditorDialog(RenderTreeBuilder builder)
        {
            RenderFragment header = headerBuilder =>
            {
                headerBuilder.OpenElement(2957, "div");
                headerBuilder.AddAttribute(2958, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                headerBuilder.OpenElement(2959, "div");
                headerBuilder.AddAttribute(2960, "class", "min-w-0");
                headerBuilder.AddMarkupContent(2961, "<h2 class=\"am-dialog-title am-settings-dialog__title mb-0\">Edit FITS headers</h2>");
                // The file name line is shown only when an edit context exists, and its title
                // attribute holds the full name for when the text is truncated.
                if (_libraryHeaderEditContext != null)
                {
                    headerBuilder.OpenElement(2962, "div");
                    headerBuilder.AddAttribute(2963, "class", "mt-1 truncate text-xs text-slate-500 dark:text-slate-400");
                    headerBuilder.AddAttribute(2964, "title", _libraryHeaderEditContext.FileName);
                    headerBuilder.AddContent(2965, _libraryHeaderEditContext.FileName);
                    headerBuilder.CloseElement();
                }
                headerBuilder.CloseElement();
                headerBuilder.AddMarkupContent(2966, "\n");
                headerBuilder.OpenElement(2967, "button");
                headerBuilder.AddAttribute(2968, "type", "button");
                headerBuilder.AddAttribute(2969, "class", SettingsDialogCloseButtonClass);
                // Closing goes through CloseLibraryFitsHeaderEditorAsync rather than only clearing
                // the Visible flag.
                headerBuilder.AddAttribute(2970, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLibraryFitsHeaderEditorAsync));
                headerBuilder.AddMarkupContent(2971, "\nClose\n");
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            };
            RenderFragment content = contentBuilder =>
            {
                contentBuilder.OpenElement(2973, "div");
                contentBuilder.AddAttribute(2974, "class", "h-full overflow-hidden x-dialog-form am-dialog-form fits-header-editor-dialog__content");
                // Without an edit context the content area renders empty, so the dialog can stay
                // in the tree while no file is chosen.
                if (_libraryHeaderEditContext != null)
                {
                    contentBuilder.OpenComponent<FitsHeaderEditor>(2975);
                    contentBuilder.AddComponentParameter(2976, "FilePath", _libraryHeaderEditContext.FilePath);
                    contentBuilder.AddComponentParameter(2977, "FileName", _libraryHeaderEditContext.FileName);
                    // The file size is looked up from the path on each render of the editor
                    // content.
                    contentBuilder.AddComponentParameter(2978, "FileSize", GetLibraryHeaderEditorFileSize(_libraryHeaderEditContext.FilePath));
                    // Saved headers arrive as a dictionary of header names to values at
                    // HandleLibraryHeadersSavedAsync, bound to this component so the page
                    // re-renders after it runs.
                    contentBuilder.AddComponentParameter(2979, "OnHeadersSaved", EventCallback.Factory.Create<System.Collections.Generic.Dictionary<string, string>>(this, HandleLibraryHeadersSavedAsync));
                    contentBuilder.CloseComponent();
                }
                contentBuilder.CloseElement();
            };
            RenderFragment templates = templateBuilder =>
            {
                templateBuilder.OpenComponent<DialogTemplates>(2955);
                templateBuilder.AddAttribute(2956, "Header", header);
                templateBuilder.AddAttribute(2972, "Content", content);
                templateBuilder.CloseComponent();
            };

            builder.OpenComponent<SfDialog>(2946);
            // The editor dialog takes 96 percent of the width and 88 percent of the viewport
            // height.
            builder.AddComponentParameter(2947, "Width", "96%");
            builder.AddComponentParameter(2948, "Height", "88vh");
            builder.AddComponentParameter(2949, "IsModal", true);
            builder.AddComponentParameter(2950, "ShowCloseIcon", false);
            builder.AddComponentParameter(2951, "CssClass", "x-form-dialog am-dialog am-settings-dialog fits-header-editor-dialog");
            builder.AddComponentParameter(2952, "Visible", _showLibraryHeaderEditor);
            builder.AddComponentParameter(2953, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showLibraryHeaderEditor = value; }));
            builder.AddAttribute(2954, "ChildContent", templates);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the inline delete panel: the delete message, a checkbox choosing whether linked
        /// CapturedImage records are removed too, a confirmation text box, and Cancel and confirm
        /// buttons. Deleting takes two steps: this panel opens the DialogYesNo declared in
        /// BuildRenderTree, which reports the final choice to HandleDeleteConfirm.
        /// </summary>
        private void BuildDeleteStage(RenderTreeBuilder builder)
        {
            builder.OpenElement(2980, "div");
            builder.AddAttribute(2981, "class", "rounded-2xl border border-red-200 bg-red-50 p-4 dark:border-red-900/70 dark:bg-red-950/40");
            builder.OpenElement(2982, "p");
            builder.AddAttribute(2983, "class", "text-sm font-medium text-red-900 dark:text-red-100");
            builder.AddContent(2984, _deleteConfirmMessage);
            builder.CloseElement();
            builder.AddMarkupContent(2985, "\n");
            builder.OpenElement(2986, "div");
            builder.AddAttribute(2987, "class", "mt-3 grid gap-3 lg:grid-cols-[1fr_auto_auto] lg:items-center");
            builder.OpenElement(2988, "label");
            builder.AddAttribute(2989, "class", "flex items-center gap-2 text-sm text-red-900 dark:text-red-100");
            builder.OpenElement(2990, "input");
            builder.AddAttribute(2991, "type", "checkbox");
            // BindConverter formats the bool for the checked attribute, and CreateBinder writes
            // the checkbox state back to _deleteAlsoRemoveCapturedRecords on change.
            builder.AddAttribute(2992, "checked", BindConverter.FormatValue(_deleteAlsoRemoveCapturedRecords));
            builder.AddAttribute(2993, "onchange", EventCallback.Factory.CreateBinder(this, value => _deleteAlsoRemoveCapturedRecords = value, _deleteAlsoRemoveCapturedRecords));
            // Marks checked as the attribute this onchange binding updates, so Blazor keeps the
            // DOM checkbox in step with the field.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(2994, "\n");
            builder.AddMarkupContent(2995, "<span>Also remove linked CapturedImage records</span>");
            builder.CloseElement();
            builder.AddMarkupContent(2996, "\n");
            builder.OpenElement(2997, "input");
            builder.AddAttribute(2998, "class", "rounded-xl border border-red-300 bg-white px-3 py-2 text-sm text-slate-900 outline-none focus:border-red-500 focus:ring-2 focus:ring-red-200 dark:border-red-800 dark:bg-slate-950 dark:text-white dark:focus:border-red-500 dark:focus:ring-red-900");
            builder.AddAttribute(2999, "placeholder", "Type DELETE to confirm");
            // The confirmation text is bound on change, so _deleteConfirmText updates when the
            // user commits the input, not on every keystroke; CanOpenDeleteConfirm sees the new
            // text after that.
            builder.AddAttribute(3000, "value", BindConverter.FormatValue(_deleteConfirmText));
            builder.AddAttribute(3001, "onchange", EventCallback.Factory.CreateBinder(this, value => _deleteConfirmText = value, _deleteConfirmText));
            // Marks value as the attribute the binding updates, so the rendered input and the
            // field stay in sync across renders.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(3002, "\n");
            builder.OpenElement(3003, "div");
            builder.AddAttribute(3004, "class", "flex gap-2");
            builder.OpenElement(3005, "button");
            builder.AddAttribute(3006, "class", "rounded-xl border border-red-300 px-3 py-2 text-sm font-medium text-red-800 hover:bg-red-100 dark:border-red-800 dark:text-red-200 dark:hover:bg-red-900/40");
            // Cancel calls CancelDeleteStage.
            builder.AddAttribute(3007, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteStage));
            builder.AddMarkupContent(3008, "\nCancel\n");
            builder.CloseElement();
            builder.AddMarkupContent(3009, "\n");
            builder.OpenElement(3010, "button");
            builder.AddAttribute(3011, "class", "rounded-xl bg-red-700 px-3 py-2 text-sm font-semibold text-white hover:bg-red-600 disabled:cursor-not-allowed disabled:opacity-60");
            // This button only opens the confirmation dialog through OpenDeleteConfirmDialogAsync;
            // the DialogYesNo result is what reaches HandleDeleteConfirm.
            builder.AddAttribute(3012, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDeleteConfirmDialogAsync));
            // The button stays disabled until CanOpenDeleteConfirm returns true.
            builder.AddAttribute(3013, "disabled", !CanOpenDeleteConfirm);
            // The button text is the same field passed to the dialog as ConfirmText, so both steps
            // name the action the same way.
            builder.AddContent(3014, _deleteConfirmButtonText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a static sign-in notice with an icon, the localized page heading and two fixed
        /// paragraphs. It reads no component state other than the localizer.
        /// </summary>
        private void BuildNotAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3017, "div");
            builder.AddAttribute(3018, "class", "am-card am-card--soft mx-auto max-w-4xl border-dashed p-10 text-center");
            builder.AddMarkupContent(3019, "<div class=\"mx-auto mb-4 flex h-14 w-14 items-center justify-center rounded-2xl bg-slate-100 text-slate-700 dark:bg-slate-800 dark:text-slate-200\"><svg class=\"h-7 w-7\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"1.8\" d=\"M4 16l4.586-4.586a2 2 0 012.828 0L16 16m-2-2l1.586-1.586a2 2 0 012.828 0L20 14m-6-6h.01M6 20h12a2 2 0 002-2V6a2 2 0 00-2-2H6a2 2 0 00-2 2v12a2 2 0 002 2z\"></path></svg></div>\n");
            builder.OpenElement(3020, "h1");
            builder.AddAttribute(3021, "class", "text-3xl font-bold text-slate-900 dark:text-white");
            builder.AddContent(3022, localizer["ImagesDashboard"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(3023, "\n");
            builder.AddMarkupContent(3024, "<p class=\"mt-3 text-base text-slate-600 dark:text-slate-300\">Sign in to access the image library.</p>\n");
            builder.AddMarkupContent(3025, "<p class=\"mx-auto mt-2 max-w-2xl text-sm text-slate-500 dark:text-slate-400\">\nThe image workspace is available in this release, but it requires an authenticated AstroManager session.\n</p>");
            builder.CloseElement();
        }

        /// <summary>
        /// Holds the dashboard stylesheet as a raw string literal emitted by BuildRenderTree.
        /// Several of its rules are part of how the layouts behave: image-only and controls-only
        /// dialogs fill 100vw by 100dvh, the controls-only header is hidden, the image-only summary
        /// is hidden, the preview stage is position: relative, and the inspect panel is absolute
        /// with pointer-events: none and 72 ms left/top transitions. Each dark theme rule is
        /// written for both .dark and .e-dark, so a change to one theme selector needs the matching
        /// change to the other.
        /// </summary>
        private const string ImagesDashboardStyles = """
<style>
    .am-images-workspace-tabs {
        display: grid;
        gap: 0.55rem;
        grid-template-columns: repeat(auto-fit, minmax(13rem, 1fr));
    }

    .am-images-workspace-tab {
        display: flex;
        align-items: center;
        justify-content: flex-start;
        gap: 0.55rem;
        width: 100%;
        text-align: left;
        min-width: 0;
        height: 100%;
    }

    .am-images-workspace-tab-icon {
        font-size: 0.9rem;
        color: currentColor;
        flex: 0 0 auto;
    }

    .am-images-workspace-tab-icon--svg {
        width: 0.95rem;
        height: 0.95rem;
        display: block;
    }

    .am-images-workspace-tab-label {
        font-size: 0.84rem;
        font-weight: 700;
        letter-spacing: 0.01em;
        line-height: 1;
    }

    .image-import-filter-field,
    .image-library-filter-field {
        display: flex;
        flex-direction: column;
        gap: 0.45rem;
    }

    .image-import-filter-field__label,
    .image-library-filter-field__label {
        font-size: 0.68rem;
        font-weight: 700;
        letter-spacing: 0.2em;
        text-transform: uppercase;
        color: #64748b;
    }

    .image-import-filter-field__shell,
    .image-library-filter-field__shell {
        display: flex;
        align-items: center;
        gap: 0.55rem;
        min-height: 4.5rem;
        border-radius: 1.65rem;
        border: 1px solid rgba(148, 163, 184, 0.22);
        background: rgba(15, 23, 42, 0.02);
        padding: 0 1rem;
        transition: border-color 160ms ease, box-shadow 160ms ease, background-color 160ms ease;
    }

    .image-import-filter-field__shell:focus-within,
    .image-library-filter-field__shell:focus-within {
        border-color: rgba(14, 165, 233, 0.55);
        box-shadow: 0 0 0 3px rgba(14, 165, 233, 0.16);
    }

    .image-import-filter-field__icon,
    .image-library-filter-field__icon {
        color: #64748b;
        font-size: 0.95rem;
        flex: 0 0 auto;
    }

    .image-import-filter-field__dropdown,
    .image-import-filter-field__input,
    .image-library-filter-field__dropdown,
    .image-library-filter-field__input {
        width: 100%;
        border: 0;
        background: transparent;
        color: #0f172a;
        font-size: 0.95rem;
        font-weight: 600;
        outline: none;
        box-shadow: none;
    }

    .image-import-filter-field__dropdown.e-ddl,
    .image-import-filter-field__dropdown.e-ddl .e-input-group,
    .image-import-filter-field__dropdown.e-ddl.e-input-group,
    .image-import-filter-field__dropdown.e-ddl .e-control-wrapper,
    .image-import-filter-field__dropdown.e-ddl.e-control-wrapper,
    .image-library-filter-field__dropdown.e-ddl,
    .image-library-filter-field__dropdown.e-ddl .e-input-group,
    .image-library-filter-field__dropdown.e-ddl.e-input-group,
    .image-library-filter-field__dropdown.e-ddl .e-control-wrapper,
    .image-library-filter-field__dropdown.e-ddl.e-control-wrapper {
        width: 100%;
        background: transparent !important;
        border: 0 !important;
        box-shadow: none !important;
    }

    .image-import-filter-field__dropdown.e-ddl .e-input-value,
    .image-import-filter-field__dropdown.e-ddl .e-input,
    .image-library-filter-field__dropdown.e-ddl .e-input-value,
    .image-library-filter-field__dropdown.e-ddl .e-input {
        min-height: 100% !important;
        color: inherit !important;
        font-size: 0.95rem !important;
        font-weight: 600 !important;
        background: transparent !important;
    }

    .image-import-filter-field__dropdown.e-ddl .e-input-group-icon,
    .image-import-filter-field__dropdown.e-ddl .e-ddl-icon,
    .image-library-filter-field__dropdown.e-ddl .e-input-group-icon,
    .image-library-filter-field__dropdown.e-ddl .e-ddl-icon {
        color: #64748b !important;
    }

    .image-import-filter-field__input::placeholder,
    .image-library-filter-field__input::placeholder {
        color: #64748b;
        font-weight: 600;
    }

    .image-library-table-filter {
        width: 100%;
        min-height: 2rem;
        border-radius: 0.85rem;
        border: 1px solid rgba(148, 163, 184, 0.28);
        background: rgba(255, 255, 255, 0.9);
        padding: 0.3rem 0.7rem;
        font-size: 0.7rem;
        font-weight: 600;
        color: #0f172a;
        outline: none;
        transition: border-color 160ms ease, box-shadow 160ms ease, background-color 160ms ease;
    }

    .image-library-table-filter:focus {
        border-color: rgba(14, 165, 233, 0.55);
        box-shadow: 0 0 0 3px rgba(14, 165, 233, 0.14);
    }

    .image-library-table-filter::placeholder {
        color: #64748b;
        font-weight: 600;
    }

    .dark .image-library-table-filter {
        border-color: rgba(51, 65, 85, 0.9);
        background: rgba(15, 23, 42, 0.82);
        color: #e2e8f0;
    }

    .dark .image-library-table-filter::placeholder {
        color: #94a3b8;
    }

    .image-library-header-dropdown.e-ddl,
    .image-library-header-dropdown.e-ddl .e-input-group,
    .image-library-header-dropdown.e-ddl.e-input-group,
    .image-library-header-dropdown.e-ddl .e-control-wrapper,
    .image-library-header-dropdown.e-ddl.e-control-wrapper {
        width: 100%;
        min-height: 2rem;
        border: 0 !important;
        background: transparent !important;
        box-shadow: none !important;
    }

    .image-library-header-filter__panel .image-library-header-dropdown.e-ddl,
    .image-library-header-filter__panel .image-library-header-dropdown.e-ddl .e-input-group,
    .image-library-header-filter__panel .image-library-header-dropdown.e-ddl.e-input-group,
    .image-library-header-filter__panel .image-library-header-dropdown.e-ddl .e-control-wrapper,
    .image-library-header-filter__panel .image-library-header-dropdown.e-ddl.e-control-wrapper {
        width: 100%;
    }

    .image-library-header-dropdown.e-ddl .e-input-value,
    .image-library-header-dropdown.e-ddl .e-input,
    .image-library-header-dropdown.e-ddl .e-dropdownbase {
        min-height: 2rem !important;
        padding-inline: 0 !important;
        font-weight: 600 !important;
        background: transparent !important;
    }

    .image-library-header-dropdown.e-ddl .e-input-group,
    .image-library-header-dropdown.e-ddl.e-control-wrapper,
    .image-library-header-dropdown.e-ddl.e-input-group {
        border-radius: 0.8rem !important;
        border: 0 !important;
        background: transparent !important;
    }

    .image-library-header-dropdown.e-ddl .e-input,
    .image-library-header-dropdown.e-ddl input.e-input,
    .image-library-header-dropdown.e-ddl .e-input-value {
        text-align: left !important;
    }

    .image-library-header-dropdown.e-popup {
        border-radius: 1rem !important;
        border: 1px solid rgba(148, 163, 184, 0.24) !important;
        background: rgba(255, 255, 255, 0.98) !important;
        box-shadow: 0 18px 36px rgba(15, 23, 42, 0.16) !important;
        overflow: hidden !important;
    }

    .image-library-filter-field__dropdown.e-popup {
        border-radius: 1rem !important;
        border: 1px solid rgba(148, 163, 184, 0.24) !important;
        background: rgba(255, 255, 255, 0.98) !important;
        box-shadow: 0 18px 36px rgba(15, 23, 42, 0.16) !important;
        overflow: hidden !important;
    }

    .image-library-header-dropdown.e-popup .e-content,
    .image-library-header-dropdown.e-popup .e-list-parent {
        background: transparent !important;
    }

    .image-library-filter-field__dropdown.e-popup .e-content,
    .image-library-filter-field__dropdown.e-popup .e-list-parent {
        background: transparent !important;
    }

    .image-library-header-dropdown.e-popup .e-list-item {
        min-height: 2.2rem !important;
        padding: 0.45rem 0.85rem !important;
        color: #0f172a !important;
        font-size: 0.78rem !important;
        font-weight: 600 !important;
        line-height: 1.2 !important;
        background: transparent !important;
        border: 0 !important;
    }

    .image-library-filter-field__dropdown.e-popup .e-list-item {
        min-height: 2.2rem !important;
        padding: 0.45rem 0.85rem !important;
        color: #0f172a !important;
        font-size: 0.78rem !important;
        font-weight: 600 !important;
        line-height: 1.2 !important;
        background: transparent !important;
        border: 0 !important;
    }

    .image-library-header-dropdown.e-popup .e-list-item:hover,
    .image-library-header-dropdown.e-popup .e-list-item.e-hover {
        background: rgba(226, 232, 240, 0.82) !important;
        color: #0f172a !important;
    }

    .image-library-filter-field__dropdown.e-popup .e-list-item:hover,
    .image-library-filter-field__dropdown.e-popup .e-list-item.e-hover {
        background: rgba(226, 232, 240, 0.82) !important;
        color: #0f172a !important;
    }

    .image-library-header-dropdown.e-popup .e-list-item.e-active,
    .image-library-header-dropdown.e-popup .e-list-item.e-item-focus {
        background: color-mix(in srgb, var(--color-sf-primary, #2563eb) 12%, white) !important;
        color: var(--color-sf-primary, #2563eb) !important;
    }

    .image-library-filter-field__dropdown.e-popup .e-list-item.e-active,
    .image-library-filter-field__dropdown.e-popup .e-list-item.e-item-focus {
        background: color-mix(in srgb, var(--color-sf-primary, #2563eb) 12%, white) !important;
        color: var(--color-sf-primary, #2563eb) !important;
    }

    .image-library-header-dropdown-native {
        width: 100%;
        min-height: 2rem;
        border: 0;
        background: transparent;
        color: #0f172a;
        font-size: 0.78rem;
        font-weight: 600;
        line-height: 1.2;
        padding: 0 1.5rem 0 0;
        outline: none;
        box-shadow: none;
        appearance: none;
        -webkit-appearance: none;
        -moz-appearance: none;
        background-image:
            linear-gradient(45deg, transparent 50%, #64748b 50%),
            linear-gradient(135deg, #64748b 50%, transparent 50%);
        background-position:
            calc(100% - 0.9rem) calc(50% - 0.12rem),
            calc(100% - 0.55rem) calc(50% - 0.12rem);
        background-size: 0.38rem 0.38rem, 0.38rem 0.38rem;
        background-repeat: no-repeat;
    }

    .image-library-header-dropdown-native:focus {
        outline: none;
        box-shadow: none;
    }

    .image-library-header-cell {
        position: relative;
        min-height: 1.35rem;
    }

    .image-library-header-filter {
        position: relative;
        display: block;
        width: 100%;
    }

    .image-library-header-filter summary {
        list-style: none;
        width: 100%;
    }

    .image-library-header-filter summary::-webkit-details-marker {
        display: none;
    }

    .image-library-header-filter__trigger {
        display: inline-flex;
        width: 100%;
        min-height: 1.9rem;
        align-items: center;
        justify-content: flex-start;
        border-radius: 0.7rem;
        border: 1px solid transparent;
        background: transparent;
        padding: 0.15rem 0.4rem;
        color: #64748b;
        cursor: pointer;
        transition: border-color 160ms ease, color 160ms ease, background-color 160ms ease, box-shadow 160ms ease;
    }

    .image-library-header-filter__trigger:hover {
        border-color: rgba(148, 163, 184, 0.2);
        background: rgba(255, 255, 255, 0.55);
        color: #0f172a;
    }

    .image-library-header-filter__trigger--active {
        border-color: color-mix(in srgb, var(--color-sf-primary, #2563eb) 24%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #2563eb) 10%, white);
        color: var(--color-sf-primary, #2563eb);
    }

    .image-library-header-filter[open] .image-library-header-filter__trigger {
        border-color: color-mix(in srgb, var(--color-sf-primary, #2563eb) 24%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #2563eb) 8%, white);
        color: var(--color-sf-primary, #2563eb);
        box-shadow: 0 0 0 2px color-mix(in srgb, var(--color-sf-primary, #2563eb) 10%, transparent);
    }

    .image-library-header-summary {
        display: inline-flex;
        width: 100%;
        min-width: 0;
        align-items: center;
        justify-content: space-between;
        gap: 0.4rem;
        font-weight: 600;
        color: inherit;
    }

    .image-library-header-summary > span:first-child {
        min-width: 0;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .image-library-header-summary__state {
        display: inline-flex;
        min-width: 1.7rem;
        flex-shrink: 0;
        align-items: center;
        justify-content: flex-end;
        gap: 0.18rem;
    }

    .image-library-header-summary__sort-indicator {
        position: relative;
        display: inline-flex;
        width: 0.8rem;
        min-width: 0.8rem;
        height: 0.8rem;
        flex-shrink: 0;
        align-items: center;
        justify-content: center;
    }

    .image-library-header-summary__sort-indicator::before {
        content: "";
        width: 0;
        height: 0;
        border-left: 0.24rem solid transparent;
        border-right: 0.24rem solid transparent;
        opacity: 0;
        transition: opacity 160ms ease;
    }

    .image-library-header-summary__sort-indicator--ascending::before {
        border-bottom: 0.36rem solid currentColor;
        opacity: 1;
    }

    .image-library-header-summary__sort-indicator--descending::before {
        border-top: 0.36rem solid currentColor;
        opacity: 1;
    }

    .image-library-header-summary__filter-indicator {
        position: relative;
        display: inline-flex;
        width: 0.74rem;
        min-width: 0.74rem;
        height: 0.74rem;
        flex-shrink: 0;
        align-items: center;
        justify-content: center;
        opacity: 0;
        transform: translateY(0.01rem) scale(0.85);
        transition: opacity 160ms ease, transform 160ms ease;
    }

    .image-library-header-summary__filter-indicator i {
        display: none;
    }

    .image-library-header-summary__filter-indicator::before {
        content: "";
        width: 0.62rem;
        height: 0.62rem;
        background: currentColor;
        clip-path: polygon(8% 14%, 92% 14%, 60% 50%, 60% 82%, 40% 92%, 40% 50%);
    }

    .image-library-header-summary__filter-indicator--active {
        opacity: 1 !important;
        transform: translateY(0.01rem) scale(1);
    }

    .image-library-header-filter__panel {
        position: absolute;
        right: 0;
        top: calc(100% + 0.55rem);
        z-index: 30;
        width: 13rem;
        border-radius: 1rem;
        border: 1px solid rgba(148, 163, 184, 0.22);
        background: rgba(255, 255, 255, 0.98);
        padding: 0.7rem;
        box-shadow: 0 18px 38px rgba(15, 23, 42, 0.18);
        backdrop-filter: blur(8px);
    }

    .image-library-header-filter__panel--align-left {
        right: auto;
        left: 0;
    }

    .image-library-header-filter__sort-row {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 0.35rem;
        margin-bottom: 0.5rem;
    }

    .image-library-header-filter__sort-button {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-height: 1.8rem;
        border-radius: 0.7rem;
        border: 1px solid rgba(148, 163, 184, 0.24);
        background: rgba(248, 250, 252, 0.92);
        color: #475569;
        font-size: 0.68rem;
        font-weight: 700;
        line-height: 1;
        transition: border-color 160ms ease, background-color 160ms ease, color 160ms ease, box-shadow 160ms ease;
    }

    .image-library-header-filter__sort-button:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary, #2563eb) 22%, transparent);
        color: var(--color-sf-primary, #2563eb);
    }

    .image-library-header-filter__sort-button--active {
        border-color: color-mix(in srgb, var(--color-sf-primary, #2563eb) 28%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #2563eb) 10%, white);
        color: var(--color-sf-primary, #2563eb);
        box-shadow: 0 0 0 1px color-mix(in srgb, var(--color-sf-primary, #2563eb) 10%, transparent);
    }

    .image-library-header-filter__shell {
        min-height: 2.6rem;
        border-radius: 0.95rem;
        padding: 0 0.8rem;
        background:
            linear-gradient(180deg, rgba(248, 250, 252, 0.96), rgba(241, 245, 249, 0.92));
        border-color: rgba(148, 163, 184, 0.24);
        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.5);
    }

    .image-library-header-filter__shell:focus-within {
        border-color: color-mix(in srgb, var(--color-sf-primary, #2563eb) 42%, transparent);
        box-shadow:
            inset 0 1px 0 rgba(255, 255, 255, 0.5),
            0 0 0 3px color-mix(in srgb, var(--color-sf-primary, #2563eb) 14%, transparent);
    }

    .image-library-header-filter__panel--stacked {
        display: grid;
        gap: 0.45rem;
        width: 15rem;
    }

    .dark .image-library-header-filter__trigger,
    .e-dark .image-library-header-filter__trigger {
        color: #94a3b8;
    }

    .dark .image-library-header-filter__trigger:hover,
    .e-dark .image-library-header-filter__trigger:hover {
        border-color: rgba(71, 85, 105, 0.55);
        background: rgba(30, 41, 59, 0.72);
        color: #f8fafc;
    }

    .dark .image-library-header-filter__trigger--active,
    .e-dark .image-library-header-filter__trigger--active {
        border-color: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 30%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 12%, rgba(15, 23, 42, 0.92));
        color: var(--color-sf-primary, #93c5fd);
    }

    .dark .image-library-header-filter[open] .image-library-header-filter__trigger,
    .e-dark .image-library-header-filter[open] .image-library-header-filter__trigger {
        border-color: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 30%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 12%, rgba(15, 23, 42, 0.92));
        color: var(--color-sf-primary, #93c5fd);
        box-shadow: 0 0 0 2px color-mix(in srgb, var(--color-sf-primary, #60a5fa) 10%, transparent);
    }

    .dark .image-library-header-filter__panel,
    .e-dark .image-library-header-filter__panel {
        border-color: rgba(51, 65, 85, 0.95);
        background: rgba(2, 6, 23, 0.98);
        box-shadow: 0 18px 38px rgba(2, 6, 23, 0.52);
    }

    .dark .image-library-header-filter__shell,
    .e-dark .image-library-header-filter__shell {
        background:
            linear-gradient(180deg, rgba(15, 23, 42, 0.96), rgba(15, 23, 42, 0.86));
        border-color: rgba(51, 65, 85, 0.82);
        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.04);
    }

    .dark .image-import-filter-field__label,
    .e-dark .image-import-filter-field__label,
    .dark .image-library-filter-field__label,
    .e-dark .image-library-filter-field__label {
        color: #94a3b8;
    }

    .dark .image-import-filter-field__shell,
    .e-dark .image-import-filter-field__shell,
    .dark .image-library-filter-field__shell,
    .e-dark .image-library-filter-field__shell {
        background: rgba(15, 23, 42, 0.78);
        border-color: rgba(71, 85, 105, 0.72);
    }

    .dark .image-import-filter-field__icon,
    .e-dark .image-import-filter-field__icon,
    .dark .image-library-filter-field__icon,
    .e-dark .image-library-filter-field__icon {
        color: #94a3b8;
    }

    .dark .image-import-filter-field__dropdown,
    .dark .image-import-filter-field__input,
    .e-dark .image-import-filter-field__dropdown,
    .e-dark .image-import-filter-field__input,
    .dark .image-import-filter-field__dropdown.e-ddl .e-input-value,
    .dark .image-import-filter-field__dropdown.e-ddl .e-input,
    .e-dark .image-import-filter-field__dropdown.e-ddl .e-input-value,
    .e-dark .image-import-filter-field__dropdown.e-ddl .e-input,
    .dark .image-library-filter-field__dropdown,
    .dark .image-library-filter-field__input,
    .e-dark .image-library-filter-field__dropdown,
    .e-dark .image-library-filter-field__input,
    .dark .image-library-filter-field__dropdown.e-ddl .e-input-value,
    .dark .image-library-filter-field__dropdown.e-ddl .e-input,
    .e-dark .image-library-filter-field__dropdown.e-ddl .e-input-value,
    .e-dark .image-library-filter-field__dropdown.e-ddl .e-input {
        color: #f8fafc !important;
    }

    .dark .image-import-filter-field__dropdown.e-ddl .e-input-group-icon,
    .dark .image-import-filter-field__dropdown.e-ddl .e-ddl-icon,
    .e-dark .image-import-filter-field__dropdown.e-ddl .e-input-group-icon,
    .e-dark .image-import-filter-field__dropdown.e-ddl .e-ddl-icon,
    .dark .image-import-filter-field__input::placeholder,
    .e-dark .image-import-filter-field__input::placeholder,
    .dark .image-library-filter-field__dropdown.e-ddl .e-input-group-icon,
    .dark .image-library-filter-field__dropdown.e-ddl .e-ddl-icon,
    .e-dark .image-library-filter-field__dropdown.e-ddl .e-input-group-icon,
    .e-dark .image-library-filter-field__dropdown.e-ddl .e-ddl-icon,
    .dark .image-library-header-dropdown.e-ddl .e-input-group-icon,
    .dark .image-library-header-dropdown.e-ddl .e-ddl-icon,
    .e-dark .image-library-header-dropdown.e-ddl .e-input-group-icon,
    .e-dark .image-library-header-dropdown.e-ddl .e-ddl-icon,
    .dark .image-library-filter-field__input::placeholder,
    .e-dark .image-library-filter-field__input::placeholder {
        color: #94a3b8 !important;
    }

    .dark .image-library-header-dropdown.e-ddl .e-input-value,
    .dark .image-library-header-dropdown.e-ddl .e-input,
    .e-dark .image-library-header-dropdown.e-ddl .e-input-value,
    .e-dark .image-library-header-dropdown.e-ddl .e-input {
        color: #e2e8f0 !important;
    }

    .dark .image-library-header-dropdown.e-popup,
    .e-dark .image-library-header-dropdown.e-popup {
        border-color: rgba(51, 65, 85, 0.92) !important;
        background: rgba(2, 6, 23, 0.98) !important;
        box-shadow: 0 18px 38px rgba(2, 6, 23, 0.56) !important;
    }

    .dark .image-library-filter-field__dropdown.e-popup,
    .e-dark .image-library-filter-field__dropdown.e-popup {
        border-color: rgba(51, 65, 85, 0.92) !important;
        background: rgba(2, 6, 23, 0.98) !important;
        box-shadow: 0 18px 38px rgba(2, 6, 23, 0.56) !important;
    }

    .dark .image-library-header-dropdown.e-popup .e-list-item,
    .e-dark .image-library-header-dropdown.e-popup .e-list-item {
        color: #e2e8f0 !important;
    }

    .dark .image-library-filter-field__dropdown.e-popup .e-list-item,
    .e-dark .image-library-filter-field__dropdown.e-popup .e-list-item {
        color: #e2e8f0 !important;
    }

    .dark .image-library-header-dropdown.e-popup .e-list-item:hover,
    .dark .image-library-header-dropdown.e-popup .e-list-item.e-hover,
    .e-dark .image-library-header-dropdown.e-popup .e-list-item:hover,
    .e-dark .image-library-header-dropdown.e-popup .e-list-item.e-hover {
        background: rgba(30, 41, 59, 0.9) !important;
        color: #f8fafc !important;
    }

    .dark .image-library-filter-field__dropdown.e-popup .e-list-item:hover,
    .dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-hover,
    .e-dark .image-library-filter-field__dropdown.e-popup .e-list-item:hover,
    .e-dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-hover {
        background: rgba(30, 41, 59, 0.9) !important;
        color: #f8fafc !important;
    }

    .dark .image-library-header-dropdown.e-popup .e-list-item.e-active,
    .dark .image-library-header-dropdown.e-popup .e-list-item.e-item-focus,
    .e-dark .image-library-header-dropdown.e-popup .e-list-item.e-active,
    .e-dark .image-library-header-dropdown.e-popup .e-list-item.e-item-focus {
        background: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 18%, rgba(15, 23, 42, 0.96)) !important;
        color: var(--color-sf-primary, #93c5fd) !important;
    }

    .dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-active,
    .dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-item-focus,
    .e-dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-active,
    .e-dark .image-library-filter-field__dropdown.e-popup .e-list-item.e-item-focus {
        background: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 18%, rgba(15, 23, 42, 0.96)) !important;
        color: var(--color-sf-primary, #93c5fd) !important;
    }

    .dark .image-library-header-dropdown-native,
    .e-dark .image-library-header-dropdown-native {
        color: #e2e8f0;
        background-image:
            linear-gradient(45deg, transparent 50%, #94a3b8 50%),
            linear-gradient(135deg, #94a3b8 50%, transparent 50%);
    }

    .dark .image-library-header-filter__sort-button,
    .e-dark .image-library-header-filter__sort-button {
        border-color: rgba(51, 65, 85, 0.9);
        background: rgba(15, 23, 42, 0.84);
        color: #cbd5e1;
    }

    .dark .image-library-header-filter__sort-button:hover,
    .e-dark .image-library-header-filter__sort-button:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 26%, transparent);
        color: #dbeafe;
    }

    .dark .image-library-header-filter__sort-button--active,
    .e-dark .image-library-header-filter__sort-button--active {
        border-color: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 32%, transparent);
        background: color-mix(in srgb, var(--color-sf-primary, #60a5fa) 14%, rgba(15, 23, 42, 0.96));
        color: var(--color-sf-primary, #93c5fd);
        box-shadow: 0 0 0 1px color-mix(in srgb, var(--color-sf-primary, #60a5fa) 12%, transparent);
    }

    .image-library-filter-shell {
        display: flex;
        flex-direction: column;
        max-height: calc(100vh - 1rem);
    }

    .image-library-filter-field--compact .image-library-filter-field__shell,
    .image-library-filter-field--compact .image-import-filter-field__shell,
    .image-library-filter-field--compact .image-library-filter-field__shell .e-ddl,
    .image-library-filter-field--compact .image-library-filter-field__shell select {
        min-height: 3rem;
        border-radius: 1rem;
        padding-inline: 0.85rem;
    }

    .image-library-filter-field--compact .image-library-filter-field__shell {
        padding: 0;
        overflow: hidden;
    }

    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control.e-ddl.e-input-group,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control.e-input-group,
    .image-library-filter-field--compact .image-library-filter-field__shell .e-ddl {
        width: 100%;
        border: 0 !important;
        background: transparent !important;
        box-shadow: none !important;
    }

    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control input.e-input,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-value,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-ddl-icon,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-group-icon {
        min-height: 3rem;
        height: 3rem;
        line-height: 3rem;
        display: inline-flex;
        align-items: center;
    }

    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control input.e-input,
    .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-value {
        padding-block: 0 !important;
    }

    .image-library-table-filter--toolbar {
        min-height: 3rem;
        border-radius: 1rem;
        padding-inline: 0.85rem;
        font-size: 0.86rem;
    }

    .image-library-table-filter--compact-search {
        width: min(15rem, 42vw);
        min-height: 2.45rem;
        border-radius: 999px;
        padding-inline: 0.9rem;
        font-size: 0.8rem;
    }

    .image-library-native-select {
        width: 100%;
        min-height: 3rem;
        border: 0;
        background: transparent;
        color: inherit;
        padding-inline: 0.85rem;
        font-size: 0.86rem;
        font-weight: 650;
        line-height: 3rem;
        outline: none;
    }

    .image-library-groups-controls--dense {
        padding: 0.65rem !important;
    }

    .image-library-groups-controls--dense > .grid {
        gap: 0.55rem !important;
    }

    .image-library-groups-controls--dense .image-library-filter-field__label {
        font-size: 0.56rem;
        letter-spacing: 0.12em;
    }

    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .e-ddl,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell select {
        min-height: 2.25rem;
        border-radius: 0.75rem;
        padding-inline: 0.55rem;
    }

    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control input.e-input,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-value,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-ddl-icon,
    .image-library-groups-controls--dense .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-group-icon {
        min-height: 2.25rem;
        height: 2.25rem;
        line-height: 2.25rem;
        align-items: center;
        font-size: 0.78rem !important;
    }

    .image-library-groups-controls--dense .image-library-table-filter--toolbar {
        min-height: 2.25rem;
        border-radius: 0.75rem;
        padding-inline: 0.55rem;
        font-size: 0.78rem;
    }

    .image-library-group-stat {
        display: inline-flex;
        align-items: center;
        min-height: 1.45rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.36);
        background: rgba(248, 250, 252, 0.9);
        padding: 0.18rem 0.55rem;
        color: #475569;
        font-size: 0.68rem;
        font-weight: 700;
        line-height: 1;
    }

    .dark .image-library-group-stat,
    .e-dark .image-library-group-stat {
        border-color: rgba(71, 85, 105, 0.72);
        background: rgba(15, 23, 42, 0.82);
        color: #cbd5e1;
    }

    .image-library-preview-summary-chip--metric,
    .image-import-preview-summary-chip--metric {
        gap: 0.25rem;
        padding: 0.22rem 0.5rem;
        font-size: 0.68rem;
        line-height: 1;
    }

    .image-library-filter-field--plain-select .image-library-filter-field__shell {
        border: 0;
        background: transparent;
        padding-inline: 0;
        box-shadow: none;
    }

    .image-library-filter-field--plain-select .image-library-filter-field__shell:focus-within {
        border-color: transparent;
        box-shadow: none;
    }

    .image-library-filter-field--compact .image-library-filter-field__label {
        font-size: 0.62rem;
        letter-spacing: 0.16em;
    }

    .image-library-toolbar-card,
    .image-library-inline-detail {
        overflow-x: hidden;
        border-color: rgba(148, 163, 184, 0.24);
        background:
            linear-gradient(180deg, rgba(248, 250, 252, 0.92), rgba(241, 245, 249, 0.86));
    }

    .image-import-detail-tabs {
        display: inline-flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 0.35rem;
        width: 100%;
        max-width: 100%;
        border: 1px solid var(--am-card-border);
        border-radius: var(--am-card-radius-sm);
        background: color-mix(in srgb, var(--am-card-bg-soft) 88%, transparent);
        padding: 0.35rem;
    }

    .image-import-detail-tab {
        display: inline-flex;
        align-items: center;
        gap: 0.42rem;
        border: 1px solid var(--am-card-border);
        border-radius: 999px;
        background: var(--am-card-bg);
        padding: 0.46rem 0.72rem;
        color: var(--am-text-muted);
        font-size: 0.75rem;
        font-weight: 700;
        line-height: 1;
        box-shadow: none;
        transition: border-color 120ms ease, background 120ms ease, color 120ms ease, box-shadow 120ms ease;
    }

    .image-import-detail-tab i {
        width: 0.95rem;
        min-width: 0.95rem;
        text-align: center;
        font-size: 0.82rem;
    }

    .image-import-tab-svg-icon {
        width: 1em;
        height: 1em;
        flex: 0 0 auto;
        display: inline-block;
    }

    .image-import-detail-tab:hover,
    .image-import-detail-tab:focus-visible {
        border-color: color-mix(in srgb, var(--color-sf-primary) 34%, var(--am-card-border));
        background: color-mix(in srgb, var(--color-sf-primary) 7%, var(--am-card-bg-soft));
        color: var(--color-sf-primary);
        outline: none;
    }

    .image-import-detail-tab--active {
        border-color: color-mix(in srgb, var(--color-sf-primary) 42%, var(--am-card-border));
        background: color-mix(in srgb, var(--color-sf-primary) 11%, var(--am-card-bg-soft));
        color: var(--color-sf-primary);
        box-shadow: inset 0 0 0 1px color-mix(in srgb, var(--color-sf-primary) 10%, transparent);
    }

    .dark .image-import-detail-tabs,
    .e-dark .image-import-detail-tabs {
        border-color: var(--am-card-border);
        background: color-mix(in srgb, var(--am-card-bg-soft) 86%, transparent);
    }

    .dark .image-import-detail-tab,
    .e-dark .image-import-detail-tab {
        border-color: var(--am-card-border);
        background: var(--am-card-bg);
        color: var(--am-text-muted);
    }

    .dark .image-import-detail-tab:hover,
    .dark .image-import-detail-tab:focus-visible,
    .e-dark .image-import-detail-tab:hover,
    .e-dark .image-import-detail-tab:focus-visible {
        border-color: color-mix(in srgb, var(--color-sf-primary) 32%, var(--am-card-border));
        background: color-mix(in srgb, var(--color-sf-primary) 9%, var(--am-card-bg-soft));
        color: color-mix(in srgb, var(--color-sf-primary) 74%, white);
    }

    .dark .image-import-detail-tab--active,
    .e-dark .image-import-detail-tab--active {
        border-color: color-mix(in srgb, var(--color-sf-primary) 44%, var(--am-card-border));
        background: color-mix(in srgb, var(--color-sf-primary) 14%, var(--am-card-bg-soft));
        color: color-mix(in srgb, var(--color-sf-primary) 72%, white);
    }

    .image-import-metric-comparison-grid {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(min(100%, 12.5rem), 1fr));
        gap: 0.3rem 0.85rem;
        align-items: start;
        width: 100%;
        min-width: 0;
    }

    .image-import-metric-comparison-item {
        display: grid;
        grid-template-columns: minmax(3.8rem, auto) minmax(0, 1fr);
        align-items: baseline;
        gap: 0.35rem 0.55rem;
        min-width: 0;
        padding: 0.05rem 0.1rem;
        line-height: 1.35rem;
    }

    .image-import-metric-comparison-label {
        min-width: 0;
        color: rgb(15, 23, 42);
        font-weight: 700;
        white-space: nowrap;
    }

    .image-import-metric-comparison-values {
        display: inline-flex;
        min-width: 0;
        align-items: baseline;
        gap: 0.42rem;
        color: rgb(71, 85, 105);
        white-space: nowrap;
    }

    .image-import-metric-comparison-unchanged-value {
        min-width: 0;
        overflow: hidden;
        color: rgb(100, 116, 139);
        font-weight: 600;
        text-overflow: ellipsis;
    }

    .image-import-metric-comparison-item--unchanged {
        opacity: 0.46;
    }

    .image-import-platesolve-coordinate-card {
        border: 1px solid rgba(148, 163, 184, 0.28);
        border-radius: 0.75rem;
        background: rgba(255, 255, 255, 0.68);
        color: rgb(15, 23, 42);
        padding: 0.5rem 0.75rem;
    }

    .dark .image-import-platesolve-coordinate-card,
    .e-dark .image-import-platesolve-coordinate-card {
        border-color: rgba(148, 163, 184, 0.22);
        background: rgba(15, 23, 42, 0.58);
        color: rgb(248, 250, 252);
    }

    .dark .image-import-metric-comparison-label,
    .e-dark .image-import-metric-comparison-label {
        color: rgb(248, 250, 252);
    }

    .dark .image-import-metric-comparison-values,
    .e-dark .image-import-metric-comparison-values {
        color: rgb(203, 213, 225);
    }

    .dark .image-import-metric-comparison-item--unchanged .image-import-metric-comparison-label,
    .dark .image-import-metric-comparison-item--unchanged .image-import-metric-comparison-unchanged-value,
    .e-dark .image-import-metric-comparison-item--unchanged .image-import-metric-comparison-label,
    .e-dark .image-import-metric-comparison-item--unchanged .image-import-metric-comparison-unchanged-value {
        color: rgb(148, 163, 184);
    }

    .image-import-section-toggle {
        display: inline-flex;
        align-items: center;
        gap: 0.45rem;
        border: 1px solid rgba(148, 163, 184, 0.32);
        border-radius: 999px;
        background: rgba(255, 255, 255, 0.7);
        color: rgb(71, 85, 105);
        padding: 0.38rem 0.72rem;
        font-size: 0.72rem;
        font-weight: 700;
        line-height: 1;
        transition: background-color 140ms ease, border-color 140ms ease, color 140ms ease;
    }

    .image-import-section-toggle:hover {
        border-color: rgba(59, 130, 246, 0.28);
        background: rgba(255, 255, 255, 0.9);
        color: rgb(30, 41, 59);
    }

    .image-import-section-toggle:disabled {
        cursor: not-allowed;
        opacity: 0.55;
    }

    .dark .image-import-section-toggle,
    .e-dark .image-import-section-toggle {
        border-color: rgba(71, 85, 105, 0.6);
        background: rgba(15, 23, 42, 0.72);
        color: rgb(203, 213, 225);
    }

    .dark .image-import-section-toggle:hover,
    .e-dark .image-import-section-toggle:hover {
        border-color: rgba(96, 165, 250, 0.35);
        background: rgba(15, 23, 42, 0.9);
        color: rgb(248, 250, 252);
    }

    .image-import-field-heatmap {
        margin-top: 0.9rem;
        border: 1px solid rgba(148, 163, 184, 0.2);
        border-radius: 1rem;
        background: linear-gradient(180deg, rgba(255, 255, 255, 0.92), rgba(248, 250, 252, 0.82));
        padding: 0.85rem;
        display: grid;
        gap: 0.7rem;
    }

    .dark .image-import-field-heatmap,
    .e-dark .image-import-field-heatmap {
        border-color: rgba(71, 85, 105, 0.68);
        background: linear-gradient(180deg, rgba(15, 23, 42, 0.82), rgba(15, 23, 42, 0.72));
    }

    .image-import-field-heatmap__header,
    .image-import-field-heatmap__top-row {
        display: flex;
        flex-wrap: wrap;
        align-items: flex-start;
        justify-content: space-between;
        gap: 0.7rem;
        width: 100%;
    }

    .image-import-field-heatmap__title {
        font-size: 0.82rem;
        font-weight: 700;
        color: rgb(15, 23, 42);
    }

    .dark .image-import-field-heatmap__title,
    .e-dark .image-import-field-heatmap__title {
        color: rgb(241, 245, 249);
    }

    .image-import-field-heatmap__footnote {
        font-size: 0.7rem;
        color: rgb(100, 116, 139);
    }

    .dark .image-import-field-heatmap__footnote,
    .e-dark .image-import-field-heatmap__footnote {
        color: rgb(148, 163, 184);
    }

    .image-import-field-heatmap__stats,
    .image-import-field-heatmap__surface-controls {
        display: flex;
        flex-wrap: wrap;
        gap: 0.4rem;
    }

    .image-import-field-heatmap__surface-controls {
        justify-content: flex-end;
    }

    .image-import-field-heatmap__stat {
        display: inline-flex;
        align-items: center;
        border-radius: 9999px;
        padding: 0.22rem 0.55rem;
        background: rgba(15, 23, 42, 0.06);
        font-size: 0.68rem;
        font-weight: 600;
        color: rgb(51, 65, 85);
    }

    .dark .image-import-field-heatmap__stat,
    .e-dark .image-import-field-heatmap__stat {
        background: rgba(148, 163, 184, 0.12);
        color: rgb(226, 232, 240);
    }

    .image-import-field-heatmap__surface-button {
        border: 1px solid rgba(148, 163, 184, 0.35);
        background: rgba(255, 255, 255, 0.75);
        color: rgb(30, 41, 59);
        border-radius: 999px;
        padding: 0.2rem 0.56rem;
        font-size: 0.64rem;
        font-weight: 700;
        line-height: 1.15;
        transition: background-color 120ms ease, border-color 120ms ease, transform 120ms ease;
    }

    .image-import-field-heatmap__surface-button:hover {
        background: rgba(226, 232, 240, 0.92);
        border-color: rgba(71, 85, 105, 0.38);
        transform: translateY(-1px);
    }

    .image-import-field-heatmap__surface-button--ghost {
        background: transparent;
    }

    .dark .image-import-field-heatmap__surface-button,
    .e-dark .image-import-field-heatmap__surface-button {
        background: rgba(30, 41, 59, 0.82);
        color: rgb(226, 232, 240);
        border-color: rgba(100, 116, 139, 0.62);
    }

    .dark .image-import-field-heatmap__surface-button--ghost,
    .e-dark .image-import-field-heatmap__surface-button--ghost {
        background: transparent;
    }

    .image-import-field-heatmap__surface {
        display: grid;
        gap: 0.4rem;
        justify-items: center;
        width: 100%;
        max-width: 100%;
        min-width: 0;
    }

    .image-import-field-heatmap__surface-plots {
        display: grid;
        gap: 0.75rem;
        justify-content: center;
        width: 100%;
        max-width: 100%;
        min-width: 0;
    }

    .image-import-field-heatmap__surface-plots--single {
        grid-template-columns: minmax(0, 1fr);
        max-width: 44rem;
    }

    .image-import-field-heatmap__surface-plots--dual {
        grid-template-columns: repeat(auto-fit, minmax(min(100%, 18rem), 1fr));
        gap: 0.55rem;
        align-items: start;
        justify-content: stretch;
        max-width: 53rem;
    }

    .image-import-field-heatmap__surface-plot {
        display: grid;
        gap: 0.4rem;
        width: 100%;
        max-width: 100%;
        min-width: 0;
    }

    .image-import-field-heatmap__surface-plot-title {
        padding-inline: 0.1rem;
        color: rgb(51, 65, 85);
        font-size: 0.66rem;
        font-weight: 800;
    }

    .dark .image-import-field-heatmap__surface-plot-title,
    .e-dark .image-import-field-heatmap__surface-plot-title {
        color: rgb(226, 232, 240);
    }

    .image-import-field-heatmap__surface-settings-panel {
        display: flex;
        align-items: center;
        justify-content: flex-end;
        gap: 0.35rem;
        flex-wrap: wrap;
        width: 100%;
        padding-top: 0.15rem;
    }

    .image-import-field-heatmap__surface-toggle {
        display: inline-flex;
        align-items: center;
        gap: 0.35rem;
        border: 1px solid rgba(148, 163, 184, 0.35);
        border-radius: 999px;
        background: rgba(255, 255, 255, 0.72);
        color: rgb(30, 41, 59);
        padding: 0.18rem 0.55rem;
        font-size: 0.64rem;
        font-weight: 700;
    }

    .image-import-field-heatmap__surface-toggle input {
        margin: 0;
    }

    .dark .image-import-field-heatmap__surface-toggle,
    .e-dark .image-import-field-heatmap__surface-toggle {
        border-color: rgba(100, 116, 139, 0.62);
        background: rgba(30, 41, 59, 0.82);
        color: rgb(226, 232, 240);
    }

    .image-import-field-heatmap__surface-svg {
        width: 100%;
        height: auto;
        min-height: clamp(9.5rem, 16vw, 11.75rem);
        max-height: 12.5rem;
        border: 1px solid rgba(148, 163, 184, 0.16);
        border-radius: 0.95rem;
        background:
            radial-gradient(circle at top, rgba(248, 250, 252, 0.96), rgba(226, 232, 240, 0.78));
        cursor: grab;
        overflow: visible;
        user-select: none;
    }

    .image-import-field-heatmap__surface-plots--dual .image-import-field-heatmap__surface-svg {
        min-height: clamp(10.75rem, 15vw, 13.5rem);
        max-height: 13.75rem;
    }

    .image-import-field-heatmap__surface-svg--dragging {
        cursor: grabbing;
    }

    .dark .image-import-field-heatmap__surface-svg,
    .e-dark .image-import-field-heatmap__surface-svg {
        border-color: rgba(71, 85, 105, 0.6);
        background:
            radial-gradient(circle at top, rgba(30, 41, 59, 0.9), rgba(15, 23, 42, 0.84));
    }

    .image-import-field-heatmap__surface-point-dot {
        fill: rgba(15, 23, 42, 0.96);
        stroke: rgba(255, 255, 255, 0.9);
        stroke-width: 1.2px;
    }

    .image-import-field-heatmap__surface-point-link {
        stroke: rgba(191, 219, 254, 0.78);
        stroke-width: 1.15px;
        stroke-linecap: round;
        pointer-events: none;
    }

    .image-import-field-heatmap__surface-point-value-host {
        overflow: visible;
        pointer-events: none;
    }

    .image-import-field-heatmap__surface-point-value {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-width: 22px;
        padding: 0.05rem 0.18rem;
        border: 1px solid rgba(148, 163, 184, 0.44);
        border-radius: 999px;
        background: rgba(255, 255, 255, 0.82);
        color: rgb(15, 23, 42);
        font-size: 7px;
        font-weight: 700;
        line-height: 1;
        pointer-events: none;
    }

    .image-import-field-heatmap__surface-corner-dot {
        fill: rgb(59, 130, 246);
        stroke: rgba(255, 255, 255, 0.9);
        stroke-width: 1.4px;
    }

    .image-import-field-heatmap__surface-corner-label {
        display: flex;
        align-items: center;
        justify-content: center;
        width: 100%;
        height: 100%;
        border: 1px solid rgba(148, 163, 184, 0.42);
        border-radius: 999px;
        box-sizing: border-box;
        background: rgba(255, 255, 255, 0.9);
        color: rgb(30, 41, 59);
        font-size: 7px;
        font-weight: 800;
        line-height: 1;
    }

    .dark .image-import-field-heatmap__surface-point-dot,
    .e-dark .image-import-field-heatmap__surface-point-dot {
        fill: rgba(241, 245, 249, 0.94);
        stroke: rgba(15, 23, 42, 0.88);
    }

    .dark .image-import-field-heatmap__surface-point-link,
    .e-dark .image-import-field-heatmap__surface-point-link {
        stroke: rgba(191, 219, 254, 0.72);
    }

    .dark .image-import-field-heatmap__surface-point-value,
    .e-dark .image-import-field-heatmap__surface-point-value {
        border-color: rgba(148, 163, 184, 0.48);
        background: rgba(15, 23, 42, 0.84);
        color: rgb(248, 250, 252);
    }

    .dark .image-import-field-heatmap__surface-corner-dot,
    .e-dark .image-import-field-heatmap__surface-corner-dot {
        fill: rgb(96, 165, 250);
        stroke: rgba(15, 23, 42, 0.96);
    }

    .dark .image-import-field-heatmap__surface-corner-label,
    .e-dark .image-import-field-heatmap__surface-corner-label {
        border-color: rgba(96, 165, 250, 0.55);
        background: rgba(15, 23, 42, 0.88);
        color: rgb(191, 219, 254);
    }

    .image-import-field-heatmap__grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 0.45rem;
    }

    .image-import-field-heatmap__cell {
        --field-heatmap-accent: rgba(94, 234, 212, 0.92);
        --field-heatmap-label: rgba(226, 232, 240, 0.92);
        --field-heatmap-value: rgb(240, 253, 250);
        --field-heatmap-meta: rgba(226, 232, 240, 0.88);
        min-height: 4.2rem;
        border-radius: 0.9rem;
        padding: 0.55rem 0.6rem;
        background:
            radial-gradient(circle at top right, color-mix(in srgb, var(--field-heatmap-accent) 26%, transparent), transparent 58%),
            linear-gradient(135deg, color-mix(in srgb, var(--field-heatmap-accent) 18%, rgba(15, 23, 42, 0.92)), rgba(15, 23, 42, 0.82));
        border: 1px solid color-mix(in srgb, var(--field-heatmap-accent) 38%, rgba(255, 255, 255, 0.24));
        box-shadow:
            inset 0 1px 0 rgba(255, 255, 255, 0.18),
            inset 0 0 0 1px color-mix(in srgb, var(--field-heatmap-accent) 12%, transparent);
        display: flex;
        flex-direction: column;
        justify-content: space-between;
        gap: 0.2rem;
    }

    .image-import-field-heatmap__cell-header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 0.5rem;
    }

    .image-import-field-heatmap__cell-signal {
        flex: 0 0 auto;
        width: 0.6rem;
        height: 0.6rem;
        border-radius: 999px;
        background: var(--field-heatmap-accent);
        box-shadow:
            0 0 0 0.14rem color-mix(in srgb, var(--field-heatmap-accent) 18%, transparent),
            0 0.18rem 0.45rem color-mix(in srgb, var(--field-heatmap-accent) 24%, transparent);
    }

    .image-import-field-heatmap__cell-label {
        font-size: 0.63rem;
        font-weight: 700;
        letter-spacing: 0.04em;
        text-transform: uppercase;
        color: var(--field-heatmap-label);
    }

    .image-import-field-heatmap__cell-value {
        font-size: 0.96rem;
        font-weight: 700;
        line-height: 1.1;
        color: var(--field-heatmap-value);
    }

    .image-import-field-heatmap__cell-meta {
        font-size: 0.66rem;
        line-height: 1.15;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
        color: var(--field-heatmap-meta);
    }

    .image-library-view-toggle,
    .image-library-menu-trigger {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-height: 2.5rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.34);
        background: rgba(241, 245, 249, 0.92);
        padding: 0 1rem;
        color: #0f172a;
        font-size: 0.92rem;
        font-weight: 700;
        transition: border-color 160ms ease, background-color 160ms ease, color 160ms ease, box-shadow 160ms ease;
    }

    .image-library-toggle-count {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-width: 1.9rem;
        padding: 0.1rem 0.45rem;
        border-radius: 999px;
        background: color-mix(in srgb, var(--am-card-bg-soft, #f8fafc) 82%, transparent);
        color: inherit;
        font-size: 0.72rem;
        font-weight: 800;
        line-height: 1;
        opacity: 0.88;
    }

    .image-library-view-toggle:hover,
    .image-library-menu-trigger:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary) 28%, rgba(71, 85, 105, 0.46));
        background: color-mix(in srgb, var(--color-sf-primary) 6%, rgba(226, 232, 240, 0.96));
        color: var(--color-sf-primary);
    }

    .image-library-view-toggle:hover .image-library-toggle-count,
    .image-library-menu-trigger:hover .image-library-toggle-count {
        background: color-mix(in srgb, var(--color-sf-primary) 10%, white);
        color: var(--color-sf-primary);
        opacity: 1;
    }

    .image-library-view-toggle--active {
        border-color: color-mix(in srgb, var(--color-sf-primary) 42%, rgba(148, 163, 184, 0.3));
        background: color-mix(in srgb, var(--color-sf-primary) 12%, white);
        color: var(--color-sf-primary);
        box-shadow: 0 12px 24px color-mix(in srgb, var(--color-sf-primary) 16%, transparent);
    }

    .image-library-view-toggle--active .image-library-toggle-count {
        background: color-mix(in srgb, var(--color-sf-primary) 14%, white);
        color: var(--color-sf-primary);
        opacity: 1;
    }

    .image-library-filter-toggle {
        position: relative;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 2.75rem;
        height: 2.75rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.34);
        background: rgba(241, 245, 249, 0.92);
        color: #334155;
        transition: border-color 160ms ease, background-color 160ms ease, color 160ms ease, box-shadow 160ms ease;
    }

    .image-library-filter-toggle:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary) 30%, rgba(71, 85, 105, 0.46));
        background: color-mix(in srgb, var(--color-sf-primary) 8%, rgba(241, 245, 249, 0.96));
        color: var(--color-sf-primary);
    }

    .image-library-filter-toggle__dot {
        position: absolute;
        top: 0.45rem;
        right: 0.45rem;
        width: 0.5rem;
        height: 0.5rem;
        border-radius: 999px;
        background: var(--color-sf-primary);
        box-shadow: 0 0 0 2px rgba(255, 255, 255, 0.9);
    }

    .image-library-menu-panel {
        display: grid;
        gap: 0.2rem;
        border-radius: 1.25rem;
        border: 1px solid rgba(148, 163, 184, 0.24);
        background: rgba(248, 250, 252, 0.98);
        padding: 0.45rem;
        box-shadow: 0 20px 40px rgba(15, 23, 42, 0.18);
    }

    .image-library-menu-entry {
        width: 100%;
        border: 0;
        border-radius: 0.9rem;
        background: transparent;
        padding: 0.78rem 0.9rem;
        text-align: left;
        color: #0f172a;
        font-size: 0.92rem;
        font-weight: 600;
        transition: background-color 160ms ease, color 160ms ease;
    }

    .image-library-menu-entry:hover {
        background: rgba(226, 232, 240, 0.88);
    }

    .image-library-inline-detail__fallback-preview,
    .image-library-inline-detail__empty-preview {
        display: flex;
        min-height: 34rem;
        width: 100%;
        align-items: center;
        justify-content: center;
        border-radius: 1rem;
    }

    .image-library-inline-review-shell {
        border-radius: 1.4rem;
        border: 1px solid rgba(148, 163, 184, 0.2);
        background: rgba(15, 23, 42, 0.18);
        padding: 0.75rem;
    }

    .image-library-inline-review-shell__header {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        justify-content: space-between;
        gap: 0.75rem;
        margin-bottom: 0.75rem;
    }

    .image-library-inline-review-shell__chips {
        display: flex;
        flex-wrap: wrap;
        gap: 0.5rem;
        margin-bottom: 0.9rem;
    }

    .image-library-preview-summary-chip {
        display: inline-flex;
        align-items: center;
        gap: 0.42rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.26);
        background: rgba(255, 255, 255, 0.82);
        padding: 0.42rem 0.8rem;
        color: #334155;
        font-size: 0.8rem;
        font-weight: 700;
    }

    .image-library-preview-summary-chip--sky {
        border-color: rgba(14, 165, 233, 0.28);
        background: rgba(224, 242, 254, 0.9);
        color: #0369a1;
    }

    .image-library-detail-metrics-card {
        border-radius: var(--am-card-radius-sm, 1rem);
        border: 1px solid var(--am-card-border);
        background: var(--am-card-bg);
        padding: 0.9rem;
    }

    .image-library-detail-metrics-card__title {
        margin-bottom: 0.7rem;
        color: var(--am-text-muted);
        font-size: 0.68rem;
        font-weight: 800;
        letter-spacing: 0.16em;
        text-transform: uppercase;
    }

    .image-library-detail-metrics-card__grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 0.55rem;
    }

    .image-library-detail-metrics-card__grid > div {
        min-width: 0;
        border-radius: 0.85rem;
        border: 1px solid color-mix(in srgb, var(--am-card-border) 74%, transparent);
        background: color-mix(in srgb, var(--am-card-bg-soft) 84%, transparent);
        padding: 0.62rem 0.68rem;
    }

    .image-library-detail-metrics-card__grid span {
        display: block;
        color: var(--am-text-muted);
        font-size: 0.66rem;
        font-weight: 700;
        letter-spacing: 0.08em;
        text-transform: uppercase;
    }

    .image-library-detail-metrics-card__grid strong {
        display: block;
        margin-top: 0.2rem;
        overflow: hidden;
        color: var(--am-text-strong, #0f172a);
        font-size: 0.84rem;
        font-weight: 800;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .image-library-inline-detail__fallback-preview {
        object-fit: contain;
        background: radial-gradient(circle at top, rgba(56, 189, 248, 0.1), transparent 40%), #020617;
    }

    .image-library-inline-detail .preview-shell--flat,
    .image-library-inline-detail .preview-shell--flat .preview-image-frame,
    .image-library-inline-detail .preview-shell--flat .preview-surface-card {
        max-width: 100%;
        overflow: hidden;
    }

    .image-library-inline-detail .preview-image--canvas-source {
        opacity: 1;
    }

    .image-library-compact-table-scroll {
        position: relative;
        container-type: inline-size;
    }

    .image-library-compact-detail-row {
        display: table-row;
    }

    .image-library-compact-detail-cell {
        display: table-cell;
        position: relative;
        width: auto;
        max-width: none;
        overflow: visible;
    }

    .image-library-compact-detail-sticky-pane {
        position: sticky;
        left: 0;
        width: 100%;
        max-width: 100%;
        min-width: 0;
        box-sizing: border-box;
    }

    @supports (width: 100cqw) {
        .image-library-compact-detail-sticky-pane {
            width: 100cqw;
            max-width: 100cqw;
        }
    }

    .image-library-compact-detail-cell .image-library-inline-detail--compact {
        position: relative;
        width: 100%;
        max-width: 100%;
        min-width: 0;
        overflow: visible;
    }

    .image-library-compact-detail-cell .image-import-detail-tabs {
        max-width: 100%;
        overflow: visible;
    }

    .image-library-compact-detail-cell .image-library-inline-detail__layout {
        overflow: visible;
    }

    .image-library-compact-detail-cell .preview-topbar {
        display: grid;
        grid-template-columns: minmax(0, 1fr);
        justify-content: stretch;
        align-items: start;
        gap: 0.45rem;
        overflow: visible;
    }

    .image-library-compact-detail-cell .preview-topbar-actions {
        width: 100%;
        max-width: 100%;
        min-width: 0;
        flex: 1 1 auto;
        justify-content: flex-start;
        overflow: visible;
    }

    .image-library-compact-detail-cell .preview-zoom-controls--inline {
        width: 100%;
        max-width: 100%;
        min-width: 0;
        flex: 1 1 auto;
        overflow: visible;
    }

    .image-library-compact-detail-cell .preview-menu-anchor {
        min-width: 0;
        flex: 0 0 auto;
    }

    .image-library-inline-detail__preview-stage,
    .image-library-inline-detail__preview-stage .image-preview-container,
    .image-library-inline-detail__preview-stage .preview-shell,
    .image-library-inline-detail__preview-stage .preview-image-frame,
    .image-library-inline-detail__preview-stage .preview-image-container,
    .image-library-inline-detail__preview-stage .preview-image-stage {
        width: 100%;
        max-width: 100%;
        min-width: 0;
        box-sizing: border-box;
    }

    .image-library-inline-detail__preview-stage .compact-mode .preview-topbar {
        align-items: flex-start;
    }

    .image-library-inline-detail__preview-stage .compact-mode .preview-zoom-controls--inline {
        flex: 1 1 13rem;
        flex-wrap: wrap;
        overflow: visible;
    }

    .image-library-inline-detail__preview-stage .compact-mode .preview-topbar-actions {
        flex: 1 1 13rem;
        justify-content: flex-end;
    }

    .image-library-inline-detail__preview-stage .compact-mode .preview-mode-btn,
    .image-library-inline-detail__preview-stage .compact-mode .preview-zoom-btn {
        flex: 0 0 auto;
    }

    .image-library-inline-detail__preview-stage .preview-shell--flat .preview-topbar {
        align-items: flex-start;
        gap: 0.5rem;
    }

    .image-library-inline-detail__preview-stage .preview-shell--flat .preview-zoom-controls--inline {
        flex: 1 1 14rem;
        max-width: 100%;
        flex-wrap: wrap;
        overflow: visible;
    }

    .image-library-inline-detail__preview-stage .preview-shell--flat .preview-topbar-actions {
        flex: 1 1 14rem;
        max-width: 100%;
        justify-content: flex-start;
        margin-left: 0;
    }

    .image-library-inline-detail__preview-stage .preview-shell--flat .preview-mode-btn,
    .image-library-inline-detail__preview-stage .preview-shell--flat .preview-zoom-btn {
        flex: 0 0 auto;
    }

    .image-library-inline-detail .preview-topbar,
    .image-library-inline-detail .preview-topbar-actions,
    .image-library-inline-detail .image-import-field-heatmap__top-row,
    .image-library-inline-detail .image-import-field-heatmap__surface-controls {
        min-width: 0;
        max-width: 100%;
        flex-wrap: wrap;
    }

    .image-library-inline-detail .preview-topbar-actions {
        flex: 1 1 16rem;
        justify-content: flex-start;
        margin-left: 0;
    }

    .image-library-inline-detail .preview-mode-btn,
    .image-library-inline-detail .am-action-btn,
    .image-library-inline-detail .image-import-field-heatmap__surface-button {
        max-width: 100%;
        white-space: normal;
        overflow-wrap: anywhere;
    }

    .image-library-inline-detail .image-import-metric-comparison-grid,
    .image-library-inline-detail .image-import-field-heatmap,
    .image-library-inline-detail .image-import-field-heatmap__grid {
        max-width: 100%;
        overflow-x: hidden;
    }

    .image-library-compact-preview {
        width: 100%;
        max-width: 100%;
        min-width: 0;
        overflow: hidden;
    }

    .image-library-compact-preview__toolbar {
        display: flex;
        width: 100%;
        max-width: 100%;
        min-width: 0;
        justify-content: flex-end;
        overflow: hidden;
    }

    .image-library-compact-preview__actions {
        display: flex;
        max-width: 100%;
        min-width: 0;
        flex: 1 1 auto;
        flex-wrap: wrap;
        align-items: center;
        justify-content: flex-end;
        gap: 0.5rem;
    }

    .image-library-compact-preview__frame {
        display: flex;
        width: 100%;
        max-width: 100%;
        min-height: 21rem;
        height: clamp(21rem, 52vh, 34rem);
        margin-top: 0.75rem;
        align-items: center;
        justify-content: center;
        overflow: hidden;
        border: 1px solid rgba(148, 163, 184, 0.28);
        border-radius: 1.25rem;
        background:
            radial-gradient(circle at top, rgba(56, 189, 248, 0.1), transparent 42%),
            #020617;
    }

    .image-library-compact-preview__image {
        display: block;
        width: 100%;
        height: 100%;
        object-fit: contain;
    }

    .image-library-compact-preview__status {
        max-width: 100%;
        padding: 1rem;
        color: var(--am-text-muted);
        font-size: 0.9rem;
        font-weight: 650;
        text-align: center;
        overflow-wrap: anywhere;
    }

    .image-library-inline-detail__layout {
        display: block;
        width: 100%;
        max-width: 100%;
        overflow: hidden;
    }

    .image-library-inline-detail__media,
    .image-library-inline-detail__sidebar {
        min-width: 0;
    }

    @media (min-width: 768px) {
        .image-library-inline-detail__layout {
            display: grid;
            grid-template-columns: minmax(0, 1.35fr) minmax(18rem, 0.65fr);
            gap: 1rem;
            align-items: start;
            overflow: visible;
        }

        .image-library-inline-detail__layout--image-only,
        .image-library-inline-detail__layout--panels-only {
            display: block;
        }

        .image-library-inline-detail__media {
            overflow: hidden;
            max-width: 100%;
        }

        .image-library-inline-detail__layout--image-only .image-library-inline-detail__media,
        .image-library-inline-detail__layout--panels-only .image-library-inline-detail__sidebar {
            width: 100%;
        }

        .image-library-inline-detail__sidebar {
            align-self: start;
            overflow: visible;
        }
    }

    @media (max-width: 1260px) {
        .image-library-inline-detail__layout {
            display: block;
        }

        .image-library-inline-detail__sidebar {
            margin-top: 1rem;
        }
    }

    .image-library-curvature-surface {
        margin: 0.9rem 0 1rem;
        border: 1px solid rgba(148, 163, 184, 0.22);
        border-radius: 1rem;
        background: rgba(15, 23, 42, 0.52);
        padding: 0.85rem;
        overflow: hidden;
    }

    .image-library-curvature-surface__track {
        position: relative;
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        min-height: 4.25rem;
        overflow: hidden;
        border-radius: 0.8rem;
        background:
            linear-gradient(90deg, rgba(56, 189, 248, 0.22), rgba(45, 212, 191, 0.2), rgba(248, 113, 113, 0.22));
    }

    .image-library-curvature-surface__zone {
        display: flex;
        align-items: end;
        justify-content: center;
        padding: 0.55rem;
        color: rgba(226, 232, 240, 0.82);
        font-size: 0.68rem;
        font-weight: 750;
        text-align: center;
        text-transform: uppercase;
    }

    .image-library-curvature-surface__marker {
        position: absolute;
        top: 0.45rem;
        bottom: 0.45rem;
        width: 0.18rem;
        border-radius: 999px;
        background: rgba(255, 255, 255, 0.95);
        box-shadow: 0 0 0 0.18rem rgba(255, 255, 255, 0.14), 0 0 1.4rem rgba(125, 211, 252, 0.45);
        transform: translateX(-50%);
    }

    .image-library-curvature-surface__summary {
        margin-top: 0.6rem;
        color: rgba(226, 232, 240, 0.78);
        font-size: 0.78rem;
        font-weight: 650;
        overflow-wrap: anywhere;
    }

    .image-library-inline-detail__empty-preview {
        border: 1px dashed rgba(148, 163, 184, 0.34);
        background: rgba(15, 23, 42, 0.36);
        color: #cbd5e1;
        padding: 1.25rem;
        text-align: center;
    }

    .image-library-detail-stat {
        border-radius: 1rem;
        border: 1px solid rgba(148, 163, 184, 0.2);
        background: rgba(255, 255, 255, 0.7);
        padding: 0.95rem 1rem;
    }

    .image-library-detail-stat__label {
        font-size: 0.68rem;
        font-weight: 700;
        letter-spacing: 0.18em;
        text-transform: uppercase;
        color: #64748b;
    }

    .image-library-detail-stat__value {
        margin-top: 0.45rem;
        font-size: 0.95rem;
        font-weight: 600;
        color: #0f172a;
    }

    .image-library-detail-stat__value--wrap {
        word-break: break-word;
        white-space: pre-line;
    }

    .image-library-detail-stat__select {
        margin-top: 0.75rem;
        width: 100%;
        border-radius: 0.9rem;
        border: 1px solid rgba(148, 163, 184, 0.3);
        background: rgba(255, 255, 255, 0.92);
        padding: 0.72rem 0.85rem;
        color: #0f172a;
        font-size: 0.9rem;
        font-weight: 600;
    }

    .image-library-local-master-section {
        --local-master-row-bg: rgba(255, 255, 255, 0.94);
        --local-master-muted-bg: rgba(248, 250, 252, 0.78);
    }

    .image-library-local-master-toolbar {
        gap: 0.75rem;
    }

    .image-library-local-master-toolbar__actions {
        display: flex;
        flex-wrap: wrap;
        align-items: end;
        justify-content: flex-end;
        gap: 0.5rem;
    }

    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell,
    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .e-ddl {
        min-height: 2.45rem;
        border-radius: 0.75rem;
    }

    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input,
    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control input.e-input,
    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-value,
    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-ddl-icon,
    .image-library-local-master-toolbar .image-library-filter-field--compact .image-library-filter-field__shell .am-select-control .e-input-group-icon {
        min-height: 2.45rem;
        height: 2.45rem;
        line-height: normal;
        display: inline-flex;
        align-items: center;
    }

    .image-library-local-master-toolbar .image-library-filter-field__label {
        font-size: 0.65rem;
        letter-spacing: 0;
    }

    .image-library-local-master-empty {
        border-color: rgba(148, 163, 184, 0.38);
        background: rgba(248, 250, 252, 0.78);
        color: rgb(100 116 139);
    }

    .image-library-local-master-group {
        border-color: rgba(148, 163, 184, 0.28);
        background: var(--local-master-muted-bg);
    }

    .image-library-local-master-group__header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 0.75rem;
        width: 100%;
        border: 0;
        background: transparent;
        padding: 0;
        margin-bottom: 0.6rem;
        cursor: pointer;
        text-align: left;
    }

    .image-library-local-master-group__header[aria-expanded="false"] {
        margin-bottom: 0;
    }

    .image-library-local-master-group__meta {
        display: inline-flex;
        align-items: center;
        gap: 0.5rem;
        flex-shrink: 0;
    }

    .image-library-local-master-group__chevron {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 1.8rem;
        height: 1.8rem;
        border: 1px solid rgba(148, 163, 184, 0.32);
        border-radius: 999px;
        color: rgb(71 85 105);
        background: rgba(255, 255, 255, 0.76);
    }

    .image-library-local-master-group__eyebrow {
        font-size: 0.64rem;
        font-weight: 700;
        text-transform: uppercase;
        letter-spacing: 0;
        color: rgb(100 116 139);
    }

    .image-library-local-master-group__title,
    .cloud-service-master-card__title {
        color: rgb(15 23 42);
    }

    .image-library-local-master-group__title {
        margin-top: 0.1rem;
        font-size: 0.98rem;
        font-weight: 700;
    }

    .image-library-local-master-list {
        display: grid;
        gap: 0.5rem;
    }

    .image-library-local-master-card {
        border-color: rgba(148, 163, 184, 0.28);
        border-width: 1px;
        border-style: solid;
        border-radius: 0.8rem;
        background: var(--local-master-row-bg);
        padding: 0.65rem 0.75rem;
        box-shadow: none;
    }

    .image-library-local-master-card__main {
        display: grid;
        grid-template-columns: minmax(0, 1fr) auto;
        gap: 0.75rem;
        align-items: start;
    }

    .image-library-local-master-card__body {
        min-width: 0;
    }

    .image-library-local-master-card__topline {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 0.35rem;
    }

    .image-library-local-master-chip {
        padding: 0.18rem 0.45rem !important;
        font-size: 0.66rem !important;
        font-weight: 700;
    }

    .image-library-local-master-type-pill {
        border-width: 1px;
        border-style: solid;
    }

    .image-library-local-master-type-pill--bias {
        border-color: rgba(6, 182, 212, 0.24);
        background: rgba(207, 250, 254, 0.86);
        color: rgb(21, 94, 117);
    }

    .image-library-local-master-type-pill--dark {
        border-color: rgba(79, 70, 229, 0.22);
        background: rgba(224, 231, 255, 0.9);
        color: rgb(49, 46, 129);
    }

    .image-library-local-master-type-pill--flat {
        border-color: rgba(5, 150, 105, 0.22);
        background: rgba(209, 250, 229, 0.86);
        color: rgb(6, 95, 70);
    }

    .image-library-local-master-type-pill--darkflat {
        border-color: rgba(217, 119, 6, 0.24);
        background: rgba(254, 243, 199, 0.92);
        color: rgb(146, 64, 14);
    }

    .image-library-local-master-type-pill--default {
        border-color: rgba(100, 116, 139, 0.24);
        background: rgba(241, 245, 249, 0.9);
        color: rgb(51, 65, 85);
    }

    .image-library-local-master-card__identity {
        display: grid;
        gap: 0.1rem;
        margin-top: 0.35rem;
    }

    .image-library-local-master-card__specs {
        display: flex;
        flex-wrap: wrap;
        gap: 0.25rem 0.65rem;
        margin-top: 0.35rem;
        color: rgb(71 85 105);
        font-size: 0.74rem;
        font-weight: 650;
    }

    .image-library-local-master-card__specs span {
        min-width: 0;
    }

    .image-library-local-master-card__actions {
        display: flex;
        justify-content: flex-end;
    }

    .image-library-local-master-editor {
        margin-top: 0.65rem;
        border-top: 1px solid rgba(148, 163, 184, 0.24);
        padding-top: 0.65rem;
    }

    .image-library-local-master-editor__grid {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(8.5rem, 1fr));
        gap: 0.5rem;
    }

    .image-library-local-master-editor__field {
        display: grid;
        gap: 0.25rem;
        min-width: 0;
    }

    .image-library-local-master-editor__field--wide {
        grid-column: 1 / -1;
    }

    .image-library-local-master-editor__field span {
        color: rgb(100 116 139);
        font-size: 0.66rem;
        font-weight: 750;
    }

    .image-library-local-master-editor__control {
        min-width: 0;
        min-height: 2.2rem;
        border: 1px solid rgba(148, 163, 184, 0.32);
        border-radius: 0.65rem;
        background: rgba(255, 255, 255, 0.96);
        padding: 0.35rem 0.55rem;
        color: rgb(15 23 42);
        font-size: 0.78rem;
        font-weight: 650;
        outline: none;
    }

    .image-library-local-master-editor__control:focus {
        border-color: color-mix(in srgb, var(--color-sf-primary) 46%, rgba(148, 163, 184, 0.32));
        box-shadow: 0 0 0 2px color-mix(in srgb, var(--color-sf-primary) 16%, transparent);
    }

    .image-library-local-master-editor__date {
        min-height: 2.2rem !important;
        border-radius: 0.65rem !important;
    }

    .image-library-local-master-editor__actions {
        display: flex;
        flex-wrap: wrap;
        justify-content: flex-end;
        gap: 0.5rem;
        margin-top: 0.65rem;
    }

    .image-library-local-master-filter-pill {
        border-color: color-mix(in srgb, rgb(217 70 239) 26%, var(--am-card-border));
        background: color-mix(in srgb, rgb(217 70 239) 12%, var(--am-card-bg-soft));
        color: rgb(162 28 175);
    }

    .cloud-service-master-card__metrics {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 0.25rem 0.85rem;
        margin-top: 0.5rem;
    }

    .cloud-service-master-card__metric {
        display: inline-flex;
        align-items: baseline;
        gap: 0.28rem;
        min-width: 0;
        white-space: nowrap;
        font-size: 0.7rem;
        color: rgb(100 116 139);
    }

    .cloud-service-master-card__metric-label {
        font-weight: 700;
        color: rgb(51 65 85);
    }

    .cloud-service-master-card__metric-value {
        min-width: 0;
        overflow: hidden;
        text-overflow: ellipsis;
        color: rgb(71 85 105);
    }

    .cloud-service-master-card__title,
    .cloud-service-master-card__subtitle {
        display: -webkit-box;
        overflow: hidden;
        word-break: break-word;
        overflow-wrap: anywhere;
        -webkit-box-orient: vertical;
    }

    .cloud-service-master-card__title {
        -webkit-line-clamp: 2;
        line-clamp: 2;
        font-size: 0.88rem;
        font-weight: 750;
    }

    .cloud-service-master-card__subtitle {
        font-family: ui-monospace, SFMono-Regular, Menlo, Monaco, Consolas, "Liberation Mono", "Courier New", monospace;
        -webkit-line-clamp: 1;
        line-clamp: 1;
        color: rgb(100 116 139);
        font-size: 0.7rem;
        line-height: 1.35;
    }

    .dark .image-library-toolbar-card,
    .e-dark .image-library-toolbar-card,
    .dark .image-library-inline-detail,
    .e-dark .image-library-inline-detail {
        border-color: rgba(71, 85, 105, 0.72);
        background:
            linear-gradient(180deg, rgba(15, 23, 42, 0.9), rgba(15, 23, 42, 0.78));
    }

    .dark .image-library-inline-review-shell,
    .e-dark .image-library-inline-review-shell {
        border-color: rgba(71, 85, 105, 0.62);
        background: rgba(2, 6, 23, 0.42);
    }

    .dark .image-library-preview-summary-chip,
    .e-dark .image-library-preview-summary-chip {
        border-color: rgba(71, 85, 105, 0.68);
        background: rgba(15, 23, 42, 0.88);
        color: #e2e8f0;
    }

    .dark .image-library-preview-summary-chip--sky,
    .e-dark .image-library-preview-summary-chip--sky {
        border-color: rgba(14, 165, 233, 0.28);
        background: rgba(14, 165, 233, 0.14);
        color: #bae6fd;
    }

    .dark .image-library-view-toggle,
    .e-dark .image-library-view-toggle,
    .dark .image-library-menu-trigger,
    .e-dark .image-library-menu-trigger {
        border-color: rgba(71, 85, 105, 0.8);
        background: rgba(15, 23, 42, 0.88);
        color: #e2e8f0;
    }

    .dark .image-library-view-toggle:hover,
    .e-dark .image-library-view-toggle:hover,
    .dark .image-library-menu-trigger:hover,
    .e-dark .image-library-menu-trigger:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary) 34%, rgba(71, 85, 105, 0.8));
        background: color-mix(in srgb, var(--color-sf-primary) 12%, rgba(30, 41, 59, 0.96));
        color: color-mix(in srgb, var(--color-sf-primary) 74%, white);
    }

    .dark .image-library-view-toggle:hover .image-library-toggle-count,
    .e-dark .image-library-view-toggle:hover .image-library-toggle-count,
    .dark .image-library-menu-trigger:hover .image-library-toggle-count,
    .e-dark .image-library-menu-trigger:hover .image-library-toggle-count {
        background: color-mix(in srgb, var(--color-sf-primary) 18%, rgba(15, 23, 42, 0.96));
        color: color-mix(in srgb, var(--color-sf-primary) 76%, white);
        opacity: 1;
    }

    .dark .image-library-view-toggle--active,
    .e-dark .image-library-view-toggle--active {
        border-color: color-mix(in srgb, var(--color-sf-primary) 40%, rgba(71, 85, 105, 0.8));
        background: color-mix(in srgb, var(--color-sf-primary) 18%, rgba(15, 23, 42, 0.96));
        color: color-mix(in srgb, var(--color-sf-primary) 74%, white);
        box-shadow: 0 18px 30px color-mix(in srgb, var(--color-sf-primary) 18%, transparent);
    }

    .dark .image-library-view-toggle--active .image-library-toggle-count,
    .e-dark .image-library-view-toggle--active .image-library-toggle-count {
        background: color-mix(in srgb, var(--color-sf-primary) 20%, rgba(15, 23, 42, 0.96));
        color: color-mix(in srgb, var(--color-sf-primary) 76%, white);
    }

    .dark .image-library-filter-toggle,
    .e-dark .image-library-filter-toggle {
        border-color: rgba(71, 85, 105, 0.8);
        background: rgba(15, 23, 42, 0.88);
        color: #e2e8f0;
    }

    .dark .image-library-filter-toggle:hover,
    .e-dark .image-library-filter-toggle:hover {
        border-color: color-mix(in srgb, var(--color-sf-primary) 34%, rgba(71, 85, 105, 0.8));
        background: color-mix(in srgb, var(--color-sf-primary) 12%, rgba(30, 41, 59, 0.96));
        color: color-mix(in srgb, var(--color-sf-primary) 74%, white);
    }

    .dark .image-library-filter-toggle__dot,
    .e-dark .image-library-filter-toggle__dot {
        box-shadow: 0 0 0 2px rgba(15, 23, 42, 0.92);
    }

    .dark .image-library-menu-panel,
    .e-dark .image-library-menu-panel {
        border-color: rgba(71, 85, 105, 0.76);
        background: rgba(15, 23, 42, 0.98);
        box-shadow: 0 22px 42px rgba(2, 6, 23, 0.5);
    }

    .dark .image-library-menu-entry,
    .e-dark .image-library-menu-entry {
        color: #e2e8f0;
    }

    .dark .image-library-menu-entry:hover,
    .e-dark .image-library-menu-entry:hover {
        background: rgba(30, 41, 59, 0.94);
    }

    .dark .image-library-detail-stat,
    .e-dark .image-library-detail-stat {
        border-color: rgba(71, 85, 105, 0.52);
        background: rgba(15, 23, 42, 0.72);
    }

    .dark .image-library-detail-stat__label,
    .e-dark .image-library-detail-stat__label {
        color: #94a3b8;
    }

    .dark .image-library-detail-stat__value,
    .e-dark .image-library-detail-stat__value {
        color: #f8fafc;
    }

    .dark .image-library-detail-stat__select,
    .e-dark .image-library-detail-stat__select {
        border-color: rgba(71, 85, 105, 0.76);
        background: rgba(15, 23, 42, 0.92);
        color: #f8fafc;
    }

    .dark .image-library-local-master-empty,
    .e-dark .image-library-local-master-empty {
        border-color: rgba(71, 85, 105, 0.72);
        background: rgba(15, 23, 42, 0.62);
        color: #cbd5e1;
    }

    .dark .image-library-local-master-group,
    .e-dark .image-library-local-master-group {
        border-color: rgba(71, 85, 105, 0.68);
        background: rgba(15, 23, 42, 0.58);
    }

    .dark .image-library-local-master-group__eyebrow,
    .e-dark .image-library-local-master-group__eyebrow {
        color: #94a3b8;
    }

    .dark .image-library-local-master-group__chevron,
    .e-dark .image-library-local-master-group__chevron {
        border-color: rgba(71, 85, 105, 0.76);
        background: rgba(2, 6, 23, 0.34);
        color: #cbd5e1;
    }

    .dark .image-library-local-master-group__title,
    .e-dark .image-library-local-master-group__title,
    .dark .cloud-service-master-card__title,
    .e-dark .cloud-service-master-card__title {
        color: #f8fafc;
    }

    .dark .image-library-local-master-card,
    .e-dark .image-library-local-master-card,
    .dark .cloud-service-master-card,
    .e-dark .cloud-service-master-card {
        border-color: rgba(71, 85, 105, 0.78);
        background: rgba(15, 23, 42, 0.82);
        box-shadow: none;
    }

    .dark .image-library-local-master-card__specs,
    .e-dark .image-library-local-master-card__specs {
        color: #cbd5e1;
    }

    .dark .image-library-local-master-type-pill--bias,
    .e-dark .image-library-local-master-type-pill--bias {
        border-color: rgba(34, 211, 238, 0.3);
        background: rgba(8, 47, 73, 0.82);
        color: #a5f3fc;
    }

    .dark .image-library-local-master-type-pill--dark,
    .e-dark .image-library-local-master-type-pill--dark {
        border-color: rgba(129, 140, 248, 0.36);
        background: rgba(30, 41, 59, 0.96);
        color: #c7d2fe;
    }

    .dark .image-library-local-master-type-pill--flat,
    .e-dark .image-library-local-master-type-pill--flat {
        border-color: rgba(52, 211, 153, 0.3);
        background: rgba(6, 78, 59, 0.72);
        color: #a7f3d0;
    }

    .dark .image-library-local-master-type-pill--darkflat,
    .e-dark .image-library-local-master-type-pill--darkflat {
        border-color: rgba(251, 191, 36, 0.34);
        background: rgba(69, 26, 3, 0.76);
        color: #fde68a;
    }

    .dark .image-library-local-master-type-pill--default,
    .e-dark .image-library-local-master-type-pill--default {
        border-color: rgba(148, 163, 184, 0.3);
        background: rgba(30, 41, 59, 0.92);
        color: #e2e8f0;
    }

    .dark .image-library-local-master-editor,
    .e-dark .image-library-local-master-editor {
        border-top-color: rgba(71, 85, 105, 0.58);
    }

    .dark .image-library-local-master-editor__field span,
    .e-dark .image-library-local-master-editor__field span {
        color: #94a3b8;
    }

    .dark .image-library-local-master-editor__control,
    .e-dark .image-library-local-master-editor__control {
        border-color: rgba(71, 85, 105, 0.76);
        background: rgba(2, 6, 23, 0.62);
        color: #f8fafc;
    }

    .dark .image-library-local-master-filter-pill,
    .e-dark .image-library-local-master-filter-pill {
        border-color: rgba(217, 70, 239, 0.26);
        background: rgba(112, 26, 117, 0.22);
        color: #f0abfc;
    }

    .dark .cloud-service-master-card__subtitle,
    .e-dark .cloud-service-master-card__subtitle {
        color: #94a3b8;
    }

    .dark .cloud-service-master-card__metric,
    .e-dark .cloud-service-master-card__metric {
        color: rgb(148 163 184);
    }

    .dark .cloud-service-master-card__metric-label,
    .e-dark .cloud-service-master-card__metric-label {
        color: rgb(226 232 240);
    }

    .dark .cloud-service-master-card__metric-value,
    .e-dark .cloud-service-master-card__metric-value {
        color: rgb(203 213 225);
    }

    .image-library-preview-dialog.e-dialog .e-dlg-content {
        padding: 0 1rem 1rem;
        height: calc(96dvh - 7.5rem);
        display: flex;
        flex-direction: column;
        overflow: hidden;
    }

    .image-library-preview-dialog__content {
        display: flex;
        flex: 1 1 auto;
        flex-direction: column;
        min-height: 0;
    }

    .image-library-preview-dialog__surface {
        min-height: 0;
    }

    .image-library-preview-dialog__stage {
        position: relative;
        display: flex;
        flex: 1 1 auto;
        min-height: 0;
        flex-direction: column;
    }

    .image-library-preview-dialog__surface--controls-only {
        display: flex;
        flex: 1 1 auto;
        min-height: 0;
        flex-direction: column;
        gap: 0.65rem;
        border: 0;
        background: transparent;
        padding: 0;
    }

    .image-library-preview-dialog__surface--image-only {
        min-height: 100%;
        border: 0;
        background: transparent;
        padding: 0;
        border-radius: 0;
    }

    .image-library-preview-dialog .preview-shell--flat .preview-image-frame {
        height: clamp(28rem, 74vh, 64rem);
    }

    .image-library-preview-dialog--controls-only.e-dialog {
        width: 100vw !important;
        max-width: 100vw !important;
        height: 100dvh !important;
        max-height: 100dvh !important;
        left: 0 !important;
        top: 0 !important;
        border: 0 !important;
        border-radius: 0 !important;
        background: #020617 !important;
        box-shadow: none !important;
        overflow: hidden !important;
    }

    .image-library-preview-dialog--controls-only.e-dialog .e-dlg-header-content {
        display: none !important;
        min-height: 0 !important;
        padding: 0 !important;
        border: 0 !important;
    }

    .image-library-preview-dialog--controls-only.e-dialog .e-dlg-content {
        height: 100dvh !important;
        padding: 0.85rem !important;
        background: #020617 !important;
        overflow: hidden;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__content {
        height: 100%;
        gap: 0.65rem;
        padding-bottom: 0 !important;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__stage.image-import-preview-stage--flat {
        flex: 1 1 auto;
        min-height: 0;
        border: 0 !important;
        border-radius: 0 !important;
        background: transparent !important;
        padding: 0 !important;
        outline: none;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__stage.image-import-preview-stage--flat .preview-shell {
        display: flex;
        flex: 1 1 auto;
        flex-direction: column;
        min-height: 0;
        height: 100%;
        width: 100%;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__stage.image-import-preview-stage--flat .preview-topbar {
        flex: 0 0 auto;
        margin-bottom: 0.4rem;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__stage.image-import-preview-stage--flat .preview-image-frame {
        flex: 1 1 auto;
        min-height: 0 !important;
        height: auto !important;
        margin-top: 0 !important;
        border: 0 !important;
        border-radius: 0 !important;
        background: #020617 !important;
        padding: 0 !important;
    }

    .image-library-preview-dialog--controls-only .image-library-preview-dialog__stage.image-import-preview-stage--flat .preview-image-container {
        border: 0 !important;
        border-radius: 0 !important;
        background: #020617 !important;
    }

    .image-import-blink-speed-field {
        display: inline-flex;
        align-items: center;
        gap: 0.35rem;
        min-height: 2.25rem;
        border: 1px solid rgba(148, 163, 184, 0.28);
        border-radius: 999px;
        background: rgba(15, 23, 42, 0.72);
        padding: 0.25rem 0.42rem 0.25rem 0.72rem;
        color: #e2e8f0;
        font-size: 0.72rem;
        font-weight: 700;
    }

    .image-import-blink-speed-field__label,
    .image-import-blink-speed-field__unit {
        color: rgba(203, 213, 225, 0.82);
    }

    .image-import-blink-speed-field__input {
        width: 4.5rem;
        border: 0;
        border-radius: 999px;
        background: rgba(2, 6, 23, 0.66);
        padding: 0.28rem 0.45rem;
        color: #f8fafc;
        font-size: 0.78rem;
        font-weight: 800;
        outline: none;
    }

    .image-library-preview-dialog--image-only.e-dialog {
        width: 100vw !important;
        max-width: 100vw !important;
        height: 100dvh !important;
        max-height: 100dvh !important;
        left: 0 !important;
        top: 0 !important;
        border-radius: 0 !important;
        border: 0 !important;
        background: #020617 !important;
        box-shadow: none !important;
        overflow: hidden !important;
    }

    .image-library-preview-dialog--image-only.e-dialog .e-dlg-header-content {
        min-height: 0 !important;
        padding: 0 !important;
        border: 0 !important;
        background: transparent !important;
        box-shadow: none !important;
    }

    .image-library-preview-dialog--image-only .am-settings-dialog__header {
        position: absolute;
        top: 0.9rem;
        right: 0.9rem;
        z-index: 40;
        justify-content: flex-end;
        padding: 0;
    }

    .image-library-preview-dialog--image-only .am-settings-dialog__header > .min-w-0 {
        display: none;
    }

    .image-library-preview-dialog--image-only .am-settings-dialog__close {
        border-color: rgba(71, 85, 105, 0.7) !important;
        background: rgba(15, 23, 42, 0.86) !important;
        color: #f8fafc !important;
        box-shadow: 0 18px 32px rgba(2, 6, 23, 0.34);
        backdrop-filter: blur(10px);
    }

    .image-library-preview-dialog--image-only .am-settings-dialog__close:hover {
        background: rgba(30, 41, 59, 0.92) !important;
    }

    .image-library-preview-dialog--image-only.e-dialog .e-dlg-content {
        height: 100dvh !important;
        padding: 0 !important;
        background: #020617 !important;
    }

    .image-library-preview-dialog--image-only .image-library-preview-dialog__content {
        height: 100%;
        padding-bottom: 0;
    }

    .image-library-preview-dialog--image-only .image-library-preview-dialog__surface {
        border: 0;
        background: transparent;
        padding: 0;
        border-radius: 0;
        min-height: 100%;
    }

    .image-library-preview-dialog--image-only .image-library-preview-dialog__summary {
        display: none;
    }

    .image-library-preview-dialog--image-only .image-library-preview-dialog__stage {
        margin-top: 0;
        border: 0;
        border-radius: 0;
        background: transparent;
        padding: 0;
        min-height: 100dvh;
        height: 100dvh;
    }

    .image-library-preview-dialog__stage--image-only {
        display: flex;
        min-height: 100dvh;
        height: 100dvh;
        align-items: stretch;
    }

    .image-library-preview-dialog--image-only .preview-shell--flat .preview-image-frame {
        min-height: 100dvh;
        height: 100dvh;
        margin-top: 0;
    }

    .image-library-preview-dialog--image-only .preview-shell--flat .preview-image-container {
        border: 0;
        border-radius: 0;
        background: transparent;
        height: 100%;
    }

    .image-library-preview-dialog--image-only .preview-shell--flat .preview-topbar {
        position: absolute;
        top: 0.9rem;
        left: 0.9rem;
        right: 0.9rem;
        z-index: 25;
        margin-bottom: 0;
    }

    .image-library-preview-dialog--image-only .preview-shell--flat {
        height: 100%;
        position: relative;
        display: flex;
        flex: 1 1 auto;
        min-height: 0;
        width: 100%;
    }

    .image-library-preview-dialog--image-only .image-preview-container,
    .image-library-preview-dialog--image-only .preview-image-frame {
        flex: 1 1 auto;
        min-height: 0;
        height: 100%;
        margin-top: 0;
    }

    .image-import-inspect-panel {
        position: absolute;
        z-index: 24;
        width: min(15rem, calc(100% - 1.25rem));
        max-width: calc(100% - 1.25rem);
        pointer-events: none;
        transition: left 72ms linear, top 72ms linear, opacity 120ms ease;
    }

    .image-import-inspect-panel__shell {
        border: 1px solid rgba(148, 163, 184, 0.22);
        border-radius: 1rem;
        background: rgba(255, 255, 255, 0.72);
        box-shadow: 0 22px 44px -30px rgba(15, 23, 42, 0.72);
        backdrop-filter: blur(10px);
        overflow: hidden;
    }

    .dark .image-import-inspect-panel__shell,
    .e-dark .image-import-inspect-panel__shell {
        border-color: rgba(148, 163, 184, 0.14);
        background: rgba(2, 6, 23, 0.74);
    }

    .image-import-inspect-panel__preview {
        aspect-ratio: 1 / 1;
        position: relative;
        background:
            radial-gradient(circle at top, rgba(56, 189, 248, 0.12), transparent 45%),
            linear-gradient(180deg, rgba(15, 23, 42, 0.96), rgba(2, 6, 23, 0.98));
    }

    .image-import-inspect-panel__loading {
        position: absolute;
        inset: 0;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 0.55rem;
        background: rgba(15, 23, 42, 0.34);
        color: rgba(248, 250, 252, 0.96);
        font-size: 0.76rem;
        font-weight: 600;
        letter-spacing: 0.02em;
    }

    .image-import-inspect-panel__meta {
        display: inline-flex;
        align-items: center;
        gap: 0.35rem;
        padding: 0.4rem 0.55rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.18);
        background: rgba(15, 23, 42, 0.74);
        color: rgba(248, 250, 252, 0.92);
        font-size: 0.66rem;
        font-weight: 600;
        letter-spacing: 0.08em;
        text-transform: uppercase;
    }

    .dark .image-import-inspect-panel__meta,
    .e-dark .image-import-inspect-panel__meta {
        border-color: rgba(148, 163, 184, 0.14);
        background: rgba(15, 23, 42, 0.82);
    }

    .dark .image-library-preview-dialog.e-dialog .e-dlg-content,
    .e-dark .image-library-preview-dialog.e-dialog .e-dlg-content {
        background: rgba(2, 6, 23, 0.96);
    }

    @media (max-width: 960px) {
        .image-import-inspect-panel {
            width: min(13.5rem, calc(100% - 1rem));
        }
    }

    @media (max-width: 640px) {
        .image-import-inspect-panel {
            width: min(12rem, calc(100% - 0.75rem));
        }
    }

    @media (max-width: 768px) {
        .am-images-workspace-tabs {
            grid-template-columns: 1fr;
        }

        .image-library-preview-dialog.e-dialog .e-dlg-content {
            height: calc(94dvh - 7.5rem);
            padding: 0 0.85rem 0.85rem;
        }
    }
</style>
""";
    }
}

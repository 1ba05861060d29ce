/*
 * Renders a routed Blazor page that lists the current user's target lists as cards and lets the
 * user create, edit and delete them through two modal Syncfusion dialogs. On initialization,
 * LoadTargetLists fetches the lists into component state, and BuildRenderTree draws a spinner, an
 * error card, or the card grid from that state. The Show* handlers prepare shared dialog state
 * (edit mode, a draft DTO, the list pending deletion) and flip the visibility flags.
 * SaveTargetList and DeleteTargetList call the list service, reload through LoadTargetLists, and
 * then reset the dialog state through the Close* handlers.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    /// <summary>
    /// TargetLists page component for managing user's target lists.
    /// </summary>
    [Route("/target-lists")]
    public class TargetLists : ApplicationComponentBase
    {
        /// <summary>
        /// Gets or sets the target list item API service for managing targets within lists.
        /// </summary>
        [Inject]
        private ITargetListItemApiService TargetListItemService { get; set; } = null!;

        /// <summary>
        /// Gets or sets the target list API service for managing target lists.
        /// </summary>
        [Inject]
        private ITargetListApiService TargetListService { get; set; } = null!;

        /// <summary>
        /// Gets or sets the stringlocalizer for this component.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        // Component state
        private List<TargetListDto> targetLists = [];
        /// <summary>
        /// Starts as true so that the first render, which happens before OnInitializedAsync
        /// finishes its fetch, shows the spinner instead of an empty-state card.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Empty means no error. Any other value replaces the whole card grid with an error card
        /// until LoadTargetLists clears it at the start of its next run.
        /// </summary>
        private string errorMessage = "";

        // Dialog refs
        private Syncfusion.Blazor.Popups.SfDialog? targetListDialog;
        private Syncfusion.Blazor.Popups.SfDialog? deleteDialog;

        // Dialog state
        private bool isTargetListDialogVisible;
        /// <summary>
        /// Bound two-way to the delete dialog's Visible and VisibleChanged parameters, so it also
        /// goes false when the dialog hides itself.
        /// </summary>
        private bool isDeleteDialogVisible;
        /// <summary>
        /// Chooses between update and create in SaveTargetList, and switches the dialog title and
        /// submit button text to match.
        /// </summary>
        private bool isEditMode;
        /// <summary>
        /// Draft that the name and description inputs write into. The Show* methods always assign a
        /// fresh instance, so typing in the dialog never changes a card's DTO before a save.
        /// </summary>
        private TargetListDto dialogTargetList = new ();
        /// <summary>
        /// Error shown inside the create/edit dialog only. It is kept apart from errorMessage so a
        /// failed save leaves the dialog open with the user's input still in place.
        /// </summary>
        private string dialogErrorMessage = "";
        /// <summary>
        /// Set only while a delete confirmation is pending. It is null otherwise, and
        /// DeleteTargetList then skips the service call.
        /// </summary>
        private TargetListDto? targetListToDelete;

        /// <summary>
        /// Renders the toolbar, the list cards and the edit and delete dialogs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each sequence number marks a fixed position in the tree that the renderer diffs
            // against. Numbers must stay constant literals, and any new node needs its own unused
            // number.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-shell am-settings-surface");

            // Toolbar
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "am-card am-card--soft am-settings-toolbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "am-settings-toolbar__heading");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "mb-3");
            builder.OpenComponent<SfBreadcrumb>(8);
            builder.AddComponentParameter(9, "CssClass", "am-breadcrumb");
            // Child-content fragments run against their own builder when Syncfusion renders them,
            // so they reuse the same numbering scheme independently of the outer builder.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(breadcrumb =>
            {
                breadcrumb.OpenComponent<BreadcrumbItems>(11);
                breadcrumb.AddAttribute(12, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<BreadcrumbItem>(13);
                    items.AddComponentParameter(14, "IconCss", "e-icons e-home");
                    items.AddComponentParameter(15, "Url", "/");
                    items.CloseComponent();
                    items.AddMarkupContent(16, "\n");
                    items.OpenComponent<BreadcrumbItem>(17);
                    // The middle crumb links to the target search page. The last crumb has no Url,
                    // which leaves the current page as plain text.
                    items.AddComponentParameter(18, "Text", localizer["Bookmarks"].Value);
                    items.AddComponentParameter(19, "Url", "/targets/search");
                    items.CloseComponent();
                    items.AddMarkupContent(20, "\n");
                    items.OpenComponent<BreadcrumbItem>(21);
                    items.AddComponentParameter(22, "Text", localizer["BookmarkLists"].Value);
                    items.CloseComponent();
                }));
                breadcrumb.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");
            builder.OpenElement(24, "h2");
            builder.AddAttribute(25, "class", "am-settings-toolbar__title");
            builder.AddContent(26, localizer["BookmarkLists"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n");
            builder.AddMarkupContent(28, "<p class=\"am-settings-toolbar__subtitle\">Organize bookmarked targets into reusable lists for planning, review, and quick handoff into search workflows.</p>");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "am-settings-toolbar__actions");
            // Rendered only from the md breakpoint upward because of its utility classes. Small
            // screens show just the Create button.
            builder.OpenComponent<DocumentationLinkButton>(32);
            builder.AddComponentParameter(33, "Url", "https://docs.astro.example/web-app/target-lists/");
            builder.AddComponentParameter(34, "Tooltip", "Open bookmarks documentation");
            builder.AddComponentParameter(35, "Compact", true);
            builder.AddComponentParameter(36, "Class", "hidden md:inline-flex");
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\n");
            builder.OpenComponent<SfButton>(38);
            builder.AddComponentParameter(39, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(40, "CssClass", "am-action-btn am-action-btn--primary");
            // Creating an EventCallback with this component as the receiver makes Blazor re-render
            // the page after the synchronous handler returns, and that re-render opens the dialog.
            builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateDialog));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(43, localizer["Create"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Branch order matters: loading wins over an error, and an error wins over the grid. A
            // delete failure that sets errorMessage therefore hides the cards until a later
            // successful load.
            if (isLoading)
            {
                builder.AddMarkupContent(44, "<div class=\"flex justify-center items-center h-64 mt-4\"><div class=\"spinner spinner-xl\"></div></div>");
            }
            else if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "am-card am-card--soft mt-4 border border-rose-200 bg-rose-50 p-4 text-rose-700 dark:border-rose-900 dark:bg-rose-950/20 dark:text-rose-200");
                builder.AddContent(47, errorMessage);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "mt-4 grid grid-cols-1 gap-4 md:grid-cols-2 xl:grid-cols-3");
                // The foreach variable is a fresh variable on each iteration, so the edit and
                // delete lambdas below each capture their own card's DTO.
                foreach (var targetList in targetLists)
                {
                    // No key is set, so the diff pairs cards by their position in targetLists
                    // after each reload.
                    builder.OpenElement(50, "article");
                    builder.AddAttribute(51, "class", "am-card am-card--soft h-full p-5");
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "mb-4 flex items-start justify-between gap-4");
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "flex items-center gap-3");
                    builder.OpenElement(56, "h3");
                    builder.AddAttribute(57, "class", "text-lg font-semibold text-slate-950 dark:text-white");
                    builder.AddContent(58, targetList.Name);
                    // The Default badge is placed inside the h3, so it sits on the same line as
                    // the name.
                    if (targetList.IsDefault)
                    {
                        builder.OpenElement(59, "span");
                        builder.AddAttribute(60, "class", "ml-2 inline-flex rounded-full border border-sky-200 bg-sky-50 px-2.5 py-1 text-xs font-medium text-sky-700 dark:border-sky-800 dark:bg-sky-950/30 dark:text-sky-200");
                        builder.AddContent(61, localizer["Default"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(62, "\n");
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "flex gap-2");
                    builder.OpenComponent<SfButton>(65);
                    builder.AddComponentParameter(66, "CssClass", "am-action-btn am-action-btn--icon");
                    builder.AddComponentParameter(67, "IconCss", "e-icons e-edit");
                    // Passes the card's own DTO. ShowEditDialog copies it, so the card stays
                    // unchanged until a save and reload.
                    builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditDialog(targetList)));
                    builder.AddComponentParameter(69, "Title", localizer["Edit"]);
                    builder.CloseComponent();
                    // A default list gets the edit button but no delete button, so it can't be
                    // deleted from this page.
                    if (!targetList.IsDefault)
                    {
                        builder.OpenComponent<SfButton>(70);
                        builder.AddComponentParameter(71, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                        builder.AddComponentParameter(72, "IconCss", "e-icons e-trash");
                        builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDeleteDialog(targetList)));
                        builder.AddComponentParameter(74, "Title", localizer["Delete"]);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    // Null and empty descriptions both skip the paragraph, so cards without one
                    // show no blank gap.
                    if (!string.IsNullOrEmpty(targetList.Description))
                    {
                        builder.OpenElement(75, "p");
                        builder.AddAttribute(76, "class", "mb-4 text-sm text-slate-600 dark:text-slate-300");
                        builder.AddContent(77, targetList.Description);
                        builder.CloseElement();
                    }

                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "flex items-center border-t border-slate-200 pt-3 text-sm text-slate-500 dark:border-slate-800 dark:text-slate-400");
                    builder.OpenElement(80, "span");
                    // Renders the numeric count, a space, then the localized label, for example
                    // "4" followed by the label text.
                    builder.AddContent(81, targetList.ItemCount);
                    builder.AddContent(82, " ");
                    builder.AddContent(83, localizer["ItemCount"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The grid div above is still emitted, empty, when there are no lists. This card
                // follows it with a second Create button that opens the same dialog.
                if (targetLists.Count == 0)
                {
                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "am-card am-card--soft mt-4 py-12 text-center");
                    builder.AddMarkupContent(86, "<div class=\"mb-4 text-gray-400 dark:text-gray-600\"><i class=\"e-icons e-star text-6xl\"></i></div>\n");
                    builder.OpenElement(87, "h3");
                    builder.AddAttribute(88, "class", "mb-2 text-xl font-medium text-gray-900 dark:text-white");
                    builder.AddContent(89, localizer["NoTargetListsYet"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(90, "\n");
                    builder.OpenElement(91, "p");
                    builder.AddAttribute(92, "class", "mb-6 text-gray-600 dark:text-gray-400");
                    builder.AddContent(93, localizer["CreateFirstTargetListHint"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\n");
                    builder.OpenComponent<SfButton>(95);
                    builder.AddComponentParameter(96, "CssClass", "am-action-btn am-action-btn--primary");
                    builder.AddComponentParameter(97, "IconCss", "e-icons e-plus");
                    builder.AddComponentParameter(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateDialog));
                    builder.AddAttribute(99, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(100, localizer["CreateYourFirstList"].Value);
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(101, "\n");

            // Create / edit dialog
            builder.OpenComponent<SfDialog>(102);
            // Rendering into body and making the dialog modal keeps it above the page layout and
            // blocks the page behind it while it is open.
            builder.AddComponentParameter(103, "Target", "body");
            builder.AddComponentParameter(104, "IsModal", true);
            builder.AddComponentParameter(105, "Width", "500px");
            builder.AddComponentParameter(106, "ShowCloseIcon", false);
            builder.AddComponentParameter(107, "CssClass", "am-dialog am-settings-dialog");
            // Visible and VisibleChanged form a two-way binding. If the dialog hides itself, the
            // flag follows, but that path does not reset the draft; the Show* methods reset it
            // when the dialog next opens.
            builder.AddComponentParameter(108, "Visible", isTargetListDialogVisible);
            builder.AddComponentParameter(109, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isTargetListDialogVisible = value));
            builder.AddAttribute(110, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(111);
                dialog.AddAttribute(112, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(113, "div");
                    header.AddAttribute(114, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                    header.OpenElement(115, "div");
                    header.AddAttribute(116, "class", "flex min-w-0 items-center gap-3");
                    header.AddMarkupContent(117, "<i class=\"e-icons e-star text-xl text-[var(--am-primary,#7c3aed)]\"></i>\n");
                    header.OpenElement(118, "h2");
                    header.AddAttribute(119, "class", "am-dialog-title am-settings-dialog__title mb-0");
                    // Uses the edit title when ShowEditDialog opened the dialog, and the create
                    // title when ShowCreateDialog did.
                    header.AddContent(120, (isEditMode ? localizer["EditBookmarkList"] : localizer["CreateNewTargetList"]).Value);
                    header.CloseElement();
                    header.CloseElement();
                    header.AddMarkupContent(121, "\n");
                    header.OpenElement(122, "button");
                    header.AddAttribute(123, "type", "button");
                    header.AddAttribute(124, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    // The built-in close icon is turned off, so this header button is the visible
                    // way to close. It goes through CloseTargetListDialog, which also clears the
                    // draft and the dialog error.
                    header.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTargetListDialog));
                    header.AddContent(126, "Close");
                    header.CloseElement();
                    header.CloseElement();
                }));
                dialog.AddAttribute(127, "Content", (RenderFragment)(body =>
                {
                    body.OpenElement(128, "div");
                    body.AddAttribute(129, "class", "am-dialog-form");
                    // Shown only after SaveTargetList has caught an exception. It is cleared on
                    // the next save attempt and whenever the dialog is opened or closed.
                    if (!string.IsNullOrEmpty(dialogErrorMessage))
                    {
                        body.OpenElement(130, "div");
                        body.AddAttribute(131, "class", "mb-4 rounded-2xl border border-rose-200 bg-rose-50 p-4 text-rose-700 dark:border-rose-900 dark:bg-rose-950/20 dark:text-rose-200");
                        body.AddContent(132, dialogErrorMessage);
                        body.CloseElement();
                    }
                    body.OpenElement(133, "div");
                    body.AddAttribute(134, "class", "space-y-4");

                    body.OpenElement(135, "div");
                    body.AddAttribute(136, "class", "flex flex-col gap-1");
                    body.OpenElement(137, "label");
                    body.AddAttribute(138, "class", "am-dialog-label");
                    body.AddContent(139, localizer["Name"].Value);
                    body.AddContent(140, " ");
                    body.AddMarkupContent(141, "<span class=\"font-normal text-red-600 dark:text-red-400\">*</span>");
                    body.CloseElement();
                    body.AddMarkupContent(142, "\n");
                    body.OpenComponent<SfTextBox>(143);
                    body.AddComponentParameter(144, "Placeholder", localizer["EnterTargetListName"].Value);
                    // Value, ValueChanged and ValueExpression together make up the two-way binding
                    // pattern. Each change writes straight into the draft's Name, which also
                    // drives the submit button's disabled state below.
                    body.AddComponentParameter(145, "Value", dialogTargetList.Name);
                    body.AddComponentParameter(146, "ValueChanged", EventCallback.Factory.Create<string>(this, value => dialogTargetList.Name = value));
                    body.AddComponentParameter(147, "ValueExpression", (Expression<Func<string>>)(() => dialogTargetList.Name));
                    body.CloseComponent();
                    body.CloseElement();
                    body.AddMarkupContent(148, "\n");

                    body.OpenElement(149, "div");
                    body.AddAttribute(150, "class", "flex flex-col gap-1");
                    body.OpenElement(151, "label");
                    body.AddAttribute(152, "class", "am-dialog-label");
                    body.AddContent(153, localizer["Description"].Value);
                    body.CloseElement();
                    body.AddMarkupContent(154, "\n");
                    body.OpenComponent<SfTextArea>(155);
                    body.AddComponentParameter(156, "Placeholder", localizer["OptionalDescription"].Value);
                    // The row count is passed as a string parameter. Three rows give the optional
                    // description a small fixed height.
                    body.AddComponentParameter(157, "Rows", "3");
                    body.AddComponentParameter(158, "Value", dialogTargetList.Description);
                    body.AddComponentParameter(159, "ValueChanged", EventCallback.Factory.Create<string>(this, value => dialogTargetList.Description = value));
                    body.AddComponentParameter(160, "ValueExpression", (Expression<Func<string>>)(() => dialogTargetList.Description));
                    body.CloseComponent();
                    body.CloseElement();

                    body.CloseElement();
                    body.CloseElement();
                }));
                dialog.AddAttribute(161, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenElement(162, "div");
                    footer.AddAttribute(163, "class", "flex justify-end gap-2 py-2");
                    footer.OpenElement(164, "button");
                    footer.AddAttribute(165, "type", "button");
                    footer.AddAttribute(166, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
                    footer.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTargetListDialog));
                    footer.AddContent(168, localizer["Cancel"].Value);
                    footer.CloseElement();
                    footer.AddMarkupContent(169, "\n");
                    footer.OpenElement(170, "button");
                    footer.AddAttribute(171, "type", "button");
                    footer.AddAttribute(172, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium disabled:cursor-not-allowed");
                    footer.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveTargetList));
                    // With a bool value, Blazor omits the disabled attribute when the value is
                    // false. The button stays disabled while the name is null, empty or only
                    // whitespace, so an empty name never reaches SaveTargetList from this button.
                    footer.AddAttribute(174, "disabled", string.IsNullOrWhiteSpace(dialogTargetList.Name));
                    footer.AddContent(175, (isEditMode ? localizer["Update"] : localizer["Create"]).Value);
                    footer.CloseElement();
                    footer.CloseElement();
                }));
                dialog.CloseComponent();
            }));
            // Stores the rendered dialog instance after each render.
            builder.AddComponentReferenceCapture(176, value => targetListDialog = (SfDialog)value);
            builder.CloseComponent();
            builder.AddMarkupContent(177, "\n");

            // Delete confirmation dialog
            builder.OpenComponent<SfDialog>(178);
            builder.AddComponentParameter(179, "Target", "body");
            builder.AddComponentParameter(180, "IsModal", true);
            builder.AddComponentParameter(181, "Width", "400px");
            builder.AddComponentParameter(182, "ShowCloseIcon", false);
            builder.AddComponentParameter(183, "CssClass", "am-dialog am-settings-dialog");
            builder.AddComponentParameter(184, "Visible", isDeleteDialogVisible);
            builder.AddComponentParameter(185, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isDeleteDialogVisible = value));
            builder.AddAttribute(186, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(187);
                dialog.AddAttribute(188, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(189, "div");
                    header.AddAttribute(190, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                    header.OpenElement(191, "div");
                    header.AddAttribute(192, "class", "flex min-w-0 items-center gap-3");
                    header.AddMarkupContent(193, "<i class=\"e-icons e-warning text-xl text-rose-500\"></i>\n");
                    header.OpenElement(194, "h2");
                    header.AddAttribute(195, "class", "am-dialog-title am-settings-dialog__title mb-0");
                    header.AddContent(196, localizer["DeleteBookmarkList"].Value);
                    header.CloseElement();
                    header.CloseElement();
                    header.AddMarkupContent(197, "\n");
                    header.OpenElement(198, "button");
                    header.AddAttribute(199, "type", "button");
                    header.AddAttribute(200, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    header.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialog));
                    header.AddContent(202, "Close");
                    header.CloseElement();
                    header.CloseElement();
                }));
                dialog.AddAttribute(203, "Content", (RenderFragment)(body =>
                {
                    body.OpenElement(204, "section");
                    body.AddAttribute(205, "class", "am-card am-card--soft p-4");
                    body.OpenElement(206, "p");
                    body.AddAttribute(207, "class", "text-gray-700 dark:text-gray-300");
                    // Passes the pending list's name as the format argument of the localized
                    // confirmation text, falling back to an empty string when nothing is pending.
                    body.AddContent(208, localizer["ConfirmDeleteBookmarkList", targetListToDelete?.Name ?? ""].Value);
                    body.CloseElement();
                    body.CloseElement();
                }));
                dialog.AddAttribute(209, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenElement(210, "div");
                    footer.AddAttribute(211, "class", "flex justify-end gap-2 py-2");
                    footer.OpenElement(212, "button");
                    footer.AddAttribute(213, "type", "button");
                    footer.AddAttribute(214, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
                    footer.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialog));
                    footer.AddContent(216, localizer["Cancel"].Value);
                    footer.CloseElement();
                    footer.AddMarkupContent(217, "\n");
                    footer.OpenElement(218, "button");
                    footer.AddAttribute(219, "type", "button");
                    footer.AddAttribute(220, "class", "am-action-btn am-action-btn--danger rounded-xl px-4 py-2 text-sm font-medium");
                    // Only this button runs the deletion. Cancel and the header button clear the
                    // pending list without calling the service.
                    footer.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteTargetList));
                    footer.AddContent(222, localizer["Delete"].Value);
                    footer.CloseElement();
                    footer.CloseElement();
                }));
                dialog.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(223, value => deleteDialog = (SfDialog)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once when this first await yields, which shows the spinner, and renders
        /// again when the load completes.
        /// </summary>
        async protected override Task OnInitializedAsync()
        {
            await LoadTargetLists();
        }

        /// <summary>
        /// Fetches the user's lists and replaces targetLists. Save and delete also call it to
        /// refresh the cards. It catches its own exceptions, so callers never see a load failure;
        /// it only fills errorMessage.
        /// </summary>
        private async Task LoadTargetLists()
        {
            try
            {
                isLoading = true;
                // Clears any earlier load or delete error, so a successful reload brings the card
                // grid back.
                errorMessage = "";

                var lists = await TargetListService.GetUserTargetListsAsync();
                // Copies the returned sequence into a new List. The list is replaced only after
                // the call succeeds, so on failure targetLists keeps its previous contents.
                targetLists = [.. lists];
            }
            catch (Exception ex)
            {
                // The message combines the localized prefix with the exception text, for example
                // "prefix: the exception's message".
                errorMessage = $"{localizer["FailedToLoadTargetLists"]}: {ex.Message}";
            }
            finally
            {
                // Runs on success and on failure, so the spinner never stays up after a load.
                isLoading = false;
            }
        }

        /// <summary>
        /// Opens the dialog in create mode with an empty draft and no leftover error text.
        /// </summary>
        private void ShowCreateDialog()
        {
            isEditMode = false;
            // New lists are ordered after the existing ones when those run from 0 to Count−1. For
            // example, with three lists holding orders 0, 1 and 2, the new list gets DisplayOrder
            // 3.
            dialogTargetList = new TargetListDto
            {
                DisplayOrder = targetLists.Count
            };
            dialogErrorMessage = "";
            isTargetListDialogVisible = true;
        }

        /// <summary>
        /// Opens the dialog in edit mode with a draft that is a copy of the chosen list.
        /// </summary>
        private void ShowEditDialog(TargetListDto targetList)
        {
            isEditMode = true;
            // Copies the editable fields and the identity into a separate DTO, so Cancel leaves
            // the card untouched. ItemCount is not copied, so the draft carries the DTO's default
            // for it.
            dialogTargetList = new TargetListDto
            {
                Id = targetList.Id,
                Name = targetList.Name,
                Description = targetList.Description,
                DisplayOrder = targetList.DisplayOrder,
                IsDefault = targetList.IsDefault
            };
            dialogErrorMessage = "";
            isTargetListDialogVisible = true;
        }

        /// <summary>
        /// Remembers which list to delete and shows the confirmation dialog, whose text reads that
        /// list's name.
        /// </summary>
        private void ShowDeleteDialog(TargetListDto targetList)
        {
            targetListToDelete = targetList;
            isDeleteDialogVisible = true;
        }

        /// <summary>
        /// Sends the draft to the update or create call depending on isEditMode, then reloads and
        /// closes. If a service call throws, the dialog stays open with the error and the user's
        /// input intact.
        /// </summary>
        private async Task SaveTargetList()
        {
            try
            {
                dialogErrorMessage = "";

                if (isEditMode)
                {
                    await TargetListService.UpdateTargetListAsync(dialogTargetList);
                }
                else
                {
                    await TargetListService.CreateTargetListAsync(dialogTargetList);
                }

                // Reloads before closing so the cards show the saved data. Because LoadTargetLists
                // handles its own failures, a failed reload still closes the dialog and shows the
                // page-level error instead.
                await LoadTargetLists();
                CloseTargetListDialog();
            }
            catch (Exception ex)
            {
                // Only a failure of the create or update call lands here, since the reload catches
                // its own exceptions.
                dialogErrorMessage = $"{localizer["FailedToSaveTargetList"]}: {ex.Message}";
            }
        }

        /// <summary>
        /// Deletes the pending list by Id and reloads. On success or failure the confirmation
        /// dialog closes and the pending list is cleared.
        /// </summary>
        private async Task DeleteTargetList()
        {
            try
            {
                // If nothing is pending, for example after the dialog was cleared, this only
                // closes the dialog.
                if (targetListToDelete != null)
                {
                    await TargetListService.DeleteTargetListAsync(targetListToDelete.Id);
                    await LoadTargetLists();
                }

                CloseDeleteDialog();
            }
            catch (Exception ex)
            {
                // A delete failure is reported through the page-level errorMessage, because the
                // dialog closes right after. That error replaces the card grid until the next
                // successful LoadTargetLists, which a later save triggers.
                errorMessage = $"{localizer["FailedToDeleteTargetList"]}: {ex.Message}";
                CloseDeleteDialog();
            }
        }

        /// <summary>
        /// Hides the dialog and replaces the draft with an empty DTO and no error, so nothing from
        /// this session shows up the next time the dialog opens.
        /// </summary>
        private void CloseTargetListDialog()
        {
            isTargetListDialogVisible = false;
            dialogTargetList = new TargetListDto();
            dialogErrorMessage = "";
        }

        /// <summary>
        /// Hides the confirmation and drops the pending list, so a later DeleteTargetList call
        /// without a new selection does nothing but close.
        /// </summary>
        private void CloseDeleteDialog()
        {
            isDeleteDialogVisible = false;
            targetListToDelete = null;
        }
    }
}

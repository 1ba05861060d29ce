/*
 * Lists, creates, edits and deletes the observation notes of one deep-sky object, with the markup
 * built by hand in BuildRenderTree. OnInitializedAsync fetches the notes through the injected API
 * service, and later fetches happen only after a save or a delete. The Add and edit buttons copy a
 * note into the working fields (noteTitle, noteContent, selectedFilters, editingNote) and open the
 * editor. SaveNote picks create or update from whether editingNote.Id is Guid.Empty, then reloads
 * the list and closes the editor. Opening the editor sets a flag that OnAfterRenderAsync consumes
 * to scroll the editor into view through JavaScript.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.RichTextEditor;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail
{
    /// <summary>
    /// All editor and list state lives in private fields, and BuildRenderTree reads them fresh on
    /// every render. Event handlers change the fields, and the EventCallbacks bound to this
    /// component trigger the re-render.
    /// </summary>
    public class ObservationNotesComponent : ApplicationComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IObservationNoteApiService ObservationNoteApiService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Used both to fetch the notes and as the owner of a newly created note. This component
        /// loads only during initialization and after a save or delete, so a new value set later is
        /// not fetched on its own.
        /// </summary>
        [Parameter]
        public Guid DeepSkyObjectId { get; set; }

        /// <summary>
        /// Hides both the filter checkboxes in the editor and the filter chips in the list.
        /// selectedFilters is still sent on save: empty for a new note, or the note's existing
        /// filters when editing.
        /// </summary>
        [Parameter]
        public bool ShowFilters { get; set; } = true;

        // Note content is HTML from the rich-text editor (its source view included), so it is
        // cleaned of scripts and event handlers before it is rendered as markup.
        private static readonly Ganss.Xss.HtmlSanitizer NoteSanitizer = new();
        /// <summary>
        /// Replaced as a whole on each successful load. If a load throws, the previous list stays
        /// on screen.
        /// </summary>
        private List<ObservationNoteDto> observationNotes = new();
        /// <summary>
        /// Its Id picks the save path, where Guid.Empty means create. A fresh ObservationNoteDto
        /// also carries an empty Guid, so after CloseNoteEditor the editor title reads as Add.
        /// </summary>
        private ObservationNoteDto editingNote = new();
        /// <summary>
        /// While true, the spinner replaces both the editor and the list. The working fields are
        /// not touched, so an open editor comes back with its values.
        /// </summary>
        private bool isLoading = false;
        private bool showNoteEditor = false;
        /// <summary>
        /// Disables the save button and swaps its label to the loading text until SaveNote
        /// finishes.
        /// </summary>
        private bool isSaving = false;
        /// <summary>
        /// noteTitle and noteContent are working copies bound to the inputs. The note object in the
        /// list is not changed while typing, only replaced when the list is reloaded after a save.
        /// </summary>
        private string noteTitle = "";
        private string noteContent = "";
        /// <summary>
        /// Rebuilt every time the editor opens. OnFilterSelectionChanged keeps it free of
        /// duplicates.
        /// </summary>
        private List<ECameraFilter> selectedFilters = new();
        /// <summary>
        /// Set when the editor opens and cleared after render. The scroll has to wait until the
        /// element with EditorAnchorId exists in the DOM, which is only after the render that shows
        /// the editor.
        /// </summary>
        private bool _scrollEditorIntoViewPending;
        /// <summary>
        /// Shared by the editor's id attribute and the JavaScript scroll call, so both must use
        /// this same constant.
        /// </summary>
        private const string EditorAnchorId = "dso-observation-notes-editor";
        /// <summary>
        /// The order here is the order of the checkboxes in the editor grid. A filter missing from
        /// this list can still appear as a chip on an existing note, but it cannot be toggled.
        /// </summary>
        private readonly List<ECameraFilter> availableFilters = new()
        {
            ECameraFilter.L,
            ECameraFilter.R,
            ECameraFilter.G,
            ECameraFilter.B,
            ECameraFilter.Ha,
            ECameraFilter.Sii,
            ECameraFilter.Oiii
        };
        /// <summary>
        /// Passed to the rich-text editor's toolbar settings. Separator entries only split the
        /// buttons into groups.
        /// </summary>
        private readonly List<ToolbarItemModel> toolbarItems = new()
        {
            new() { Command = ToolbarCommand.Bold },
            new() { Command = ToolbarCommand.Italic },
            new() { Command = ToolbarCommand.Underline },
            new() { Command = ToolbarCommand.StrikeThrough },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.Formats },
            new() { Command = ToolbarCommand.Alignments },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.OrderedList },
            new() { Command = ToolbarCommand.UnorderedList },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.CreateLink },
            new() { Command = ToolbarCommand.Image },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.InsertCode },
            new() { Command = ToolbarCommand.Blockquote },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.FontName },
            new() { Command = ToolbarCommand.FontSize },
            new() { Command = ToolbarCommand.FontColor },
            new() { Command = ToolbarCommand.Separator },
            new() { Command = ToolbarCommand.SourceCode },
            new() { Command = ToolbarCommand.FullScreen }
        };

        /// <summary>
        /// Emitted as a style element after the container on every render. The dark rules apply
        /// only under an ancestor with the dark class. The filter grid grows from 2 columns to 3 at
        /// 640px and to 4 at 1280px.
        /// </summary>
        private const string Styles = @"<style>
    .observation-notes-container {
        min-width: 0;
        min-height: 0;
        height: 100%;
        display: flex;
        flex-direction: column;
        gap: 0.9rem;
    }

    .am-observation-notes__toolbar {
        display: grid;
        gap: 0.65rem;
        min-width: 0;
    }

    .am-observation-notes__add-btn.e-btn {
        display: inline-flex !important;
        align-items: center !important;
        width: 100%;
        max-width: 100%;
        min-width: 0;
        justify-content: center;
        text-align: center;
        white-space: normal;
        line-height: 1.15;
        overflow-wrap: anywhere;
    }

    .am-observation-notes__editor {
        display: flex;
        flex-direction: column;
        gap: 0.9rem;
        border: 1px solid rgba(96, 165, 250, 0.24);
        border-radius: 1.2rem;
        background:
            linear-gradient(180deg, rgba(239, 246, 255, 0.82), rgba(248, 250, 252, 0.96));
        padding: 0.95rem;
        box-shadow: 0 16px 36px rgba(15, 23, 42, 0.08);
    }

    .dark .am-observation-notes__editor {
        border-color: rgba(59, 130, 246, 0.24);
        background:
            linear-gradient(180deg, rgba(15, 23, 42, 0.92), rgba(2, 6, 23, 0.96));
        box-shadow: 0 18px 40px rgba(2, 6, 23, 0.3);
    }

    .am-observation-notes__editor-header {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 0.75rem;
        padding-bottom: 0.75rem;
        border-bottom: 1px solid rgba(148, 163, 184, 0.18);
    }

    .am-observation-notes__eyebrow {
        margin: 0 0 0.18rem;
        font-size: 0.66rem;
        font-weight: 700;
        letter-spacing: 0.08em;
        text-transform: uppercase;
        color: rgb(59 130 246);
    }

    .am-observation-notes__field {
        min-width: 0;
    }

    .am-observation-notes__label {
        display: block;
        margin-bottom: 0.4rem;
        font-size: 0.7rem;
        font-weight: 700;
        letter-spacing: 0.08em;
        text-transform: uppercase;
        color: rgb(100 116 139);
    }

    .dark .am-observation-notes__label {
        color: rgb(148 163 184);
    }

    .am-observation-notes__filter-grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 0.55rem;
    }

    .am-observation-notes__filter-chip {
        min-width: 0;
        border: 1px solid rgba(148, 163, 184, 0.18);
        border-radius: 0.95rem;
        background: rgba(255, 255, 255, 0.78);
        padding: 0.45rem 0.65rem;
    }

    .dark .am-observation-notes__filter-chip {
        border-color: rgba(71, 85, 105, 0.58);
        background: rgba(15, 23, 42, 0.74);
    }

    .observation-notes-container .e-richtexteditor {
        min-width: 0;
        border-radius: 1rem !important;
        overflow: hidden;
    }

    .observation-notes-container .e-richtexteditor .e-rte-toolbar {
        flex-wrap: wrap;
    }

    .am-observation-notes__actions {
        display: flex;
        flex-wrap: wrap;
        justify-content: flex-end;
        gap: 0.55rem;
        padding-top: 0.75rem;
        border-top: 1px solid rgba(148, 163, 184, 0.18);
    }

    @media (min-width: 640px) {
        .am-observation-notes__toolbar {
            grid-template-columns: minmax(0, 1fr) auto;
            align-items: start;
        }

        .am-observation-notes__add-btn.e-btn {
            width: auto;
        }

        .am-observation-notes__filter-grid {
            grid-template-columns: repeat(3, minmax(0, 1fr));
        }
    }

    @media (min-width: 1280px) {
        .am-observation-notes__filter-grid {
            grid-template-columns: repeat(4, minmax(0, 1fr));
        }
    }
</style>";

        /// <summary>
        /// Renders the toolbar first. Then it renders either the spinner or, when not loading, the
        /// optional editor followed by the note list or the empty message. Sequence numbers are
        /// fixed literals tied to source position, as Blazor's diffing expects. Loop bodies reuse
        /// the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Observation Notes Container
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "observation-notes-container");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "am-observation-notes__toolbar");
            builder.AddMarkupContent(4, "<div class=\"min-w-0\"><p class=\"text-xs text-slate-500 dark:text-slate-400\">Capture quick observing notes, filter hints, and edits in one place.</p></div>");
            builder.OpenComponent<SfButton>(5);
            builder.AddAttribute(6, "IconCss", "e-icons e-plus");
            builder.AddAttribute(7, "CssClass", "am-action-btn am-action-btn--primary am-observation-notes__add-btn");
            // CreateNewNote is synchronous. The re-render after the click is what makes the editor
            // appear.
            builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewNote));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, (string)localizer["Add"])));
            builder.CloseComponent();
            builder.CloseElement();

            // During any reload, including the ones triggered by save and delete, this branch
            // hides everything below the toolbar.
            if (isLoading)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "text-center py-4");
                builder.OpenComponent<AstroSpinner>(13);
                builder.AddAttribute(14, "Size", AstroSpinner.SpinnerSize.Small);
                builder.AddAttribute(15, "ShowTitle", false);
                builder.AddAttribute(16, "Message", (string)localizer["Loading"]);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                if (showNoteEditor)
                {
                    builder.OpenElement(17, "div");
                    // This id is the target the JavaScript scroll call looks up after the render.
                    builder.AddAttribute(18, "id", EditorAnchorId);
                    builder.AddAttribute(19, "class", "am-observation-notes__editor");

                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "am-observation-notes__editor-header");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "min-w-0");
                    builder.OpenElement(24, "p");
                    builder.AddAttribute(25, "class", "am-observation-notes__eyebrow");
                    builder.AddContent(26, (string)localizer["ObservationNotes"]);
                    builder.CloseElement();
                    builder.OpenElement(28, "h4");
                    builder.AddAttribute(29, "class", "text-sm font-semibold text-slate-900 dark:text-slate-50");
                    // Shows Add or Edit depending on whether editingNote is a new note.
                    builder.AddContent(30, GetEditorTitle());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenComponent<SfButton>(32);
                    builder.AddAttribute(33, "IconCss", "e-icons e-close");
                    builder.AddAttribute(34, "CssClass", "am-action-btn am-action-btn--icon-sm");
                    // The close icon and the Cancel button both call CloseNoteEditor. Unsaved
                    // title, content and filter changes are dropped with no prompt.
                    builder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseNoteEditor()));
                    builder.AddAttribute(36, "Type", "Button");
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(38, "div");
                    builder.AddAttribute(39, "class", "space-y-3");

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "am-observation-notes__field");
                    builder.OpenElement(42, "label");
                    builder.AddAttribute(43, "class", "am-observation-notes__label");
                    builder.AddContent(44, (string)localizer["Title"]);
                    builder.CloseElement();
                    builder.OpenComponent<SfTextBox>(46);
                    builder.AddAttribute(47, "CssClass", "w-full");
                    builder.AddAttribute(48, "Value", noteTitle);
                    // ValueChanged writes the typed text back to noteTitle. Together with Value
                    // and ValueExpression, this is what @bind-Value would generate.
                    builder.AddAttribute(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => noteTitle = value));
                    builder.AddAttribute(50, "ValueExpression", (Expression<Func<string>>)(() => noteTitle));
                    builder.CloseComponent();
                    builder.CloseElement();

                    if (ShowFilters)
                    {
                        builder.OpenElement(51, "div");
                        builder.AddAttribute(52, "class", "am-observation-notes__field");
                        builder.OpenElement(53, "label");
                        builder.AddAttribute(54, "class", "am-observation-notes__label");
                        builder.AddContent(55, (string)localizer["ConcernedFilters"]);
                        builder.CloseElement();
                        builder.OpenElement(57, "div");
                        builder.AddAttribute(58, "class", "am-observation-notes__filter-grid");
                        // The foreach variable is a fresh variable on each pass, so every
                        // checkbox's lambda reports its own filter.
                        foreach (var filter in availableFilters)
                        {
                            builder.OpenElement(59, "div");
                            builder.AddAttribute(60, "class", "am-observation-notes__filter-chip");
                            builder.OpenComponent<SfCheckBox<bool>>(61);
                            // The checked state is recomputed from selectedFilters on each render,
                            // so opening a different note shows that note's filters.
                            builder.AddAttribute(62, "Checked", GetFilterSelection(filter));
                            builder.AddAttribute(63, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => OnFilterSelectionChanged(filter, args.Checked)));
                            builder.AddAttribute(64, "Label", filter.ToString());
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "am-observation-notes__field");
                    builder.OpenElement(67, "label");
                    builder.AddAttribute(68, "class", "am-observation-notes__label");
                    builder.AddContent(69, (string)localizer["Content"]);
                    builder.CloseElement();
                    builder.OpenComponent<SfRichTextEditor>(71);
                    builder.AddAttribute(72, "Height", "220px");
                    builder.AddAttribute(73, "Value", noteContent);
                    // Editor output, including anything typed in source view, lands in noteContent
                    // unchanged. Sanitizing happens only when a saved note is shown in the list.
                    builder.AddAttribute(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => noteContent = value));
                    builder.AddAttribute(75, "ValueExpression", (Expression<Func<string>>)(() => noteContent));
                    builder.AddAttribute(76, "ChildContent", (RenderFragment)(settings =>
                    {
                        settings.OpenComponent<RichTextEditorToolbarSettings>(77);
                        settings.AddAttribute(78, "Items", toolbarItems);
                        settings.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "am-observation-notes__actions");
                    builder.OpenComponent<SfButton>(82);
                    builder.AddAttribute(83, "CssClass", "am-action-btn");
                    builder.AddAttribute(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseNoteEditor()));
                    builder.AddAttribute(85, "Type", "Button");
                    builder.AddAttribute(86, "ChildContent", (RenderFragment)(content => content.AddContent(87, (string)localizer["Cancel"])));
                    builder.CloseComponent();
                    // The label and Disabled both follow isSaving, so the button cannot start a
                    // second save while one is still running.
                    builder.OpenComponent<SfButton>(89);
                    builder.AddAttribute(90, "CssClass", "am-action-btn am-action-btn--primary");
                    builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNote));
                    builder.AddAttribute(92, "Disabled", isSaving);
                    builder.AddAttribute(93, "ChildContent", (RenderFragment)(content => content.AddContent(94, isSaving ? (string)localizer["Loading"] : (string)localizer["Save"])));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                // `?.Any() == true` treats a null list like an empty one. The list stays visible
                // under an open editor.
                if (observationNotes?.Any() == true)
                {
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "space-y-3");
                    foreach (var note in observationNotes)
                    {
                        builder.OpenElement(97, "div");
                        builder.AddAttribute(98, "class", "rounded-2xl border border-slate-200/80 bg-white/90 p-3 shadow-sm dark:border-slate-700 dark:bg-slate-900/70 sm:p-4");

                        builder.OpenElement(99, "div");
                        builder.AddAttribute(100, "class", "mb-2 flex flex-col gap-2 sm:flex-row sm:items-start sm:justify-between");
                        builder.OpenElement(101, "h4");
                        builder.AddAttribute(102, "class", "font-medium text-gray-800 dark:text-gray-200");
                        // The title is added as text, so Blazor HTML-encodes it. Only the content
                        // below goes through MarkupString and the sanitizer.
                        builder.AddContent(103, note.Title);
                        builder.CloseElement();
                        builder.OpenElement(105, "div");
                        builder.AddAttribute(106, "class", "flex items-center gap-1.5 self-start sm:self-auto");
                        builder.OpenComponent<SfButton>(107);
                        builder.AddAttribute(108, "IconCss", "e-icons e-edit e-icon-center");
                        builder.AddAttribute(109, "CssClass", "am-action-btn am-action-btn--icon-sm");
                        builder.AddAttribute(110, "Type", "button");
                        // The lambda captures this iteration's note, so each edit button opens its
                        // own note.
                        builder.AddAttribute(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditNote(note)));
                        builder.AddAttribute(112, "role", "button");
                        builder.CloseComponent();
                        builder.OpenComponent<SfButton>(114);
                        builder.AddAttribute(115, "IconCss", "e-icons e-trash e-icon-center");
                        builder.AddAttribute(116, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger");
                        builder.AddAttribute(117, "Type", "button");
                        // Deletes right away by Id. The note only disappears from the screen after
                        // DeleteNote reloads the list.
                        builder.AddAttribute(118, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNote(note.Id)));
                        builder.AddAttribute(119, "role", "button");
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();

                        if (!string.IsNullOrEmpty(note.Content))
                        {
                            builder.OpenElement(120, "div");
                            builder.AddAttribute(121, "class", "prose dark:prose-invert max-w-none mb-3");
                            builder.AddContent(122, (MarkupString)NoteSanitizer.Sanitize(note.Content));
                            builder.CloseElement();
                        }

                        // A null or empty filter list adds no "filters:" row at all, rather than
                        // showing the label alone.
                        if (ShowFilters && note.InterestedFilters?.Any() == true)
                        {
                            builder.OpenElement(123, "div");
                            builder.AddAttribute(124, "class", "flex flex-wrap gap-2 mb-2");
                            builder.OpenElement(125, "span");
                            builder.AddAttribute(126, "class", "text-sm text-gray-500");
                            builder.AddContent(127, (string)localizer["ConcernedFilters"]);
                            builder.AddContent(128, ":");
                            builder.CloseElement();
                            foreach (var filter in note.InterestedFilters)
                            {
                                builder.OpenElement(129, "span");
                                builder.AddAttribute(130, "class", "rounded-full bg-blue-100 px-2 py-1 text-xs text-blue-800 dark:bg-blue-900 dark:text-blue-200");
                                // The enum value goes through AddContent(object), which renders
                                // its ToString name. For example, ECameraFilter.Ha shows as "Ha".
                                builder.AddContent(131, filter);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }

                        builder.OpenElement(132, "div");
                        builder.AddAttribute(133, "class", "text-xs text-gray-500");
                        builder.AddContent(134, (string)localizer["LastUpdated"]);
                        builder.AddContent(135, ": ");
                        // Year-month-day, then 24-hour hour and minute. A null UpdatedAt makes the
                        // conditional call return null, so nothing follows the colon.
                        builder.AddContent(136, note.UpdatedAt?.ToString("yyyy-MM-dd HH:mm"));
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else if (!showNoteEditor)
                {
                    builder.OpenElement(137, "div");
                    builder.AddAttribute(138, "class", "text-center py-8 text-gray-500");
                    builder.OpenElement(139, "p");
                    // The localized notes label is passed as the format argument of the
                    // "No0definedYet" resource string.
                    builder.AddContent(140, (string)localizer["No0definedYet", localizer["ObservationNotes"]]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            // The style block is a sibling placed after the container, not inside it.
            builder.AddMarkupContent(142, Styles);
        }

        /// <summary>
        /// isLoading is set before the first await inside the load. The render Blazor does while
        /// the fetch is pending therefore shows the spinner.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadObservationNotes();
        }

        /// <summary>
        /// The flag is cleared before the JavaScript call is awaited, so a render that happens
        /// during the call does not scroll again. A global "scrollToElement" function must exist on
        /// the page, or InvokeVoidAsync throws a JSException here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_scrollEditorIntoViewPending)
            {
                _scrollEditorIntoViewPending = false;
                await JSRuntime.InvokeVoidAsync("scrollToElement", EditorAnchorId);
            }
        }

        /// <summary>
        /// Any error, including a null result reaching ToList, is caught and written to the
        /// console. The old list is kept, and the finally block always clears isLoading.
        /// </summary>
        private async Task LoadObservationNotes()
        {
            isLoading = true;
            try
            {
                observationNotes = (await ObservationNoteApiService.GetObservationNotesAsync(DeepSkyObjectId)).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading observation notes: {ex.Message}");
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// An empty Id marks the note as new for SaveNote and GetEditorTitle. Any edit in progress
        /// is replaced without a prompt.
        /// </summary>
        private void CreateNewNote()
        {
            editingNote = new ObservationNoteDto { Id = Guid.Empty };
            noteTitle = "";
            noteContent = "";
            selectedFilters = new();
            showNoteEditor = true;
            _scrollEditorIntoViewPending = true;
        }

        /// <summary>
        /// editingNote keeps a reference to the list item, but the inputs work on copies. Title is
        /// not null-guarded: a null title leaves noteTitle null, and SaveNote then returns early.
        /// </summary>
        private void EditNote(ObservationNoteDto note)
        {
            editingNote = note;
            noteTitle = note.Title;
            noteContent = note.Content ?? "";
            // The new list stops checkbox toggles from changing the note's own InterestedFilters,
            // which the list view renders. A null filter list becomes an empty selection.
            selectedFilters = new List<ECameraFilter>(note.InterestedFilters ?? new List<ECameraFilter>());
            showNoteEditor = true;
            _scrollEditorIntoViewPending = true;
        }

        /// <summary>
        /// Resets every working field so that the next open starts clean. It leaves the scroll flag
        /// alone, because only the open actions set it.
        /// </summary>
        private void CloseNoteEditor()
        {
            showNoteEditor = false;
            editingNote = new ObservationNoteDto();
            noteTitle = "";
            noteContent = "";
            selectedFilters = new();
        }

        /// <summary>
        /// A null, empty or whitespace title returns at once: nothing is saved and the editor stays
        /// open. On success, the list is reloaded and the editor is closed. If the API call throws,
        /// the error goes to the console and the editor keeps the entered values so the user can
        /// try again.
        /// </summary>
        private async Task SaveNote()
        {
            if (string.IsNullOrWhiteSpace(noteTitle))
                return;

            isSaving = true;
            try
            {
                // Example: after EditNote on a note whose Id is a non-empty Guid, the else branch
                // sends that Id both as the call argument and inside the update DTO.
                if (editingNote.Id == Guid.Empty)
                {
                    var createDto = new CreateObservationNoteDto
                    {
                        DeepSkyObjectId = DeepSkyObjectId,
                        Title = noteTitle,
                        Content = noteContent,
                        InterestedFilters = selectedFilters
                    };

                    await ObservationNoteApiService.CreateObservationNoteAsync(createDto);
                    // The reload runs before the editor closes. LoadObservationNotes catches its
                    // own errors, so the editor still closes when the create succeeded but the
                    // refresh failed.
                    await LoadObservationNotes();
                    CloseNoteEditor();
                }
                else
                {
                    var updateDto = new UpdateObservationNoteDto
                    {
                        Id = editingNote.Id,
                        Title = noteTitle,
                        Content = noteContent,
                        InterestedFilters = selectedFilters
                    };

                    await ObservationNoteApiService.UpdateObservationNoteAsync(editingNote.Id, updateDto);
                    await LoadObservationNotes();
                    CloseNoteEditor();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving note: {ex.Message}");
            }
            finally
            {
                isSaving = false;
            }
        }

        /// <summary>
        /// The note is not removed locally. The visible list is whatever the reload returns, and if
        /// the delete throws, the list is not reloaded.
        /// </summary>
        private async Task DeleteNote(Guid noteId)
        {
            try
            {
                await ObservationNoteApiService.DeleteObservationNoteAsync(noteId);
                await LoadObservationNotes();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error deleting note: {ex.Message}");
            }
        }

        private bool GetFilterSelection(ECameraFilter filter)
        {
            return selectedFilters.Contains(filter);
        }

        /// <summary>
        /// Checking a filter that is already present adds nothing. For example, checking Ha twice
        /// leaves one Ha. Remove deletes the first match and does nothing if the filter is absent.
        /// </summary>
        private void OnFilterSelectionChanged(ECameraFilter filter, bool isChecked)
        {
            if (isChecked)
            {
                if (!selectedFilters.Contains(filter))
                {
                    selectedFilters.Add(filter);
                }
            }
            else
            {
                selectedFilters.Remove(filter);
            }
        }

        /// <summary>
        /// If editingNote is null, the conditional access yields null, which does not equal
        /// Guid.Empty, so the title reads as Edit. Example: after CreateNewNote, the Id is
        /// Guid.Empty, so the result is the localized Add text, a space, then the localized notes
        /// label.
        /// </summary>
        private string GetEditorTitle()
        {
            var action = editingNote?.Id == Guid.Empty ? localizer["Add"] : localizer["Edit"];
            return $"{action} {localizer["ObservationNotes"]}";
        }
    }
}

/*
 * Shows a modal overlay of deep-sky object search results and lets the user pick one or several,
 * with the whole tree built by hand in BuildRenderTree. In single mode a row click or its Select
 * button raises OnSingleSelection and then OnClose. In multi mode, row clicks and checkboxes
 * toggle entries in a private set capped at MaxSelections. The footer confirm button hands a copy
 * of that set to OnMultiSelection, clears it and raises OnClose. The set survives re-renders and
 * is emptied whenever parameters arrive with IsVisible false, and nothing at all is rendered while
 * hidden.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.DSO;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common
{ 
    public class DSOSelectionDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Supplies the "Selected", "Select" and "Cancel" labels; the Title and EmptyMessage
        /// defaults below are plain strings and are not localized.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Controls dialog visibility
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        
        /// <summary>
        /// Dialog title
        /// </summary>
        [Parameter] public string Title { get; set; } = "Select DSO";
        
        /// <summary>
        /// Dialog subtitle or description
        /// </summary>
        [Parameter] public string Subtitle { get; set; }
        
        /// <summary>
        /// Empty state message when no results
        /// </summary>
        [Parameter] public string EmptyMessage { get; set; } = "No DSOs found";
        
        /// <summary>
        /// DSO search results to display
        /// </summary>
        [Parameter] public IEnumerable<DeepSkyObjectSearchResultDto> DSOResults { get; set; }
        
        /// <summary>
        /// Whether to show images for DSOs
        /// </summary>
        [Parameter] public bool ShowImages { get; set; } = true;
        
        /// <summary>
        /// Allow multiple selection
        /// </summary>
        [Parameter] public bool AllowMultiSelection { get; set; }
        
        /// <summary>
        /// Maximum number of selections allowed (for multi-selection)
        /// </summary>
        [Parameter] public int MaxSelections { get; set; } = 5;
        
        /// <summary>
        /// Maximum number of results to display
        /// </summary>
        [Parameter] public int DisplayLimit { get; set; } = 50;
        
        /// <summary>
        /// Event fired when dialog is closed
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }
        
        /// <summary>
        /// Event fired when a DSO is selected (single selection mode)
        /// </summary>
        [Parameter] public EventCallback<DeepSkyObjectSearchResultDto> OnSingleSelection { get; set; }
        
        /// <summary>
        /// Event fired when multiple DSOs are selected (multi-selection mode)
        /// </summary>
        [Parameter] public EventCallback<List<DeepSkyObjectSearchResultDto>> OnMultiSelection { get; set; }
        
        /// <summary>
        /// Holds the rows ticked in multi-selection mode, so the header counter and the footer
        /// button count distinct entries only. It lives as long as the component and is emptied on
        /// confirm or when the dialog is hidden.
        /// </summary>
        private readonly HashSet<DeepSkyObjectSearchResultDto> _selectedDSOs = new();
        
        /// <summary>
        /// Used by HandleDSOClick to decide whether a row click should add or remove the row.
        /// </summary>
        private bool IsSelected(DeepSkyObjectSearchResultDto dso) => _selectedDSOs.Contains(dso);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While hidden the component emits an empty tree, so the overlay leaves the DOM
            // entirely. The dialog never hides itself: every close path only raises OnClose, and
            // IsVisible changes only through the parameter.
            if (!IsVisible)
            {
                return;
            }

            // One callback instance is shared by the header close icon and the footer Cancel
            // button, so both behave identically.
            var closeCallback = EventCallback.Factory.Create<MouseEventArgs>(this, OnClose);

            // Overlay and dialog container
            builder.OpenElement(0, "div");
            // The sequence numbers are fixed constants tied to each source position so the
            // renderer's diff can match elements across renders; they must not be computed at run
            // time.
            builder.AddAttribute(1, "class", "fixed inset-0 bg-black bg-opacity-50 flex items-center justify-center z-50");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-xl max-w-4xl w-full mx-4 max-h-[80vh] overflow-hidden");

            // Header
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "p-6 border-b border-gray-200 dark:border-gray-600");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex items-center justify-between");
            builder.OpenElement(8, "div");

            builder.OpenElement(9, "h3");
            builder.AddAttribute(10, "class", "text-lg font-semibold text-gray-900 dark:text-white");
            builder.AddContent(11, Title);
            builder.CloseElement();

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "text-sm text-gray-600 dark:text-gray-400 mt-1");
            builder.AddContent(15, Subtitle);
            builder.CloseElement();

            // The counter appears only when more than one pick is possible. With multi mode and
            // MaxSelections of 1 it is hidden, though one checkbox can still be ticked.
            if (AllowMultiSelection && MaxSelections > 1)
            {
                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "class", "text-xs text-blue-600 dark:text-blue-400 mt-1");
                builder.AddContent(18, localizer["Selected"].Value);
                builder.AddContent(19, ": ");
                builder.AddContent(20, _selectedDSOs.Count);
                builder.AddContent(21, " / ");
                builder.AddContent(22, MaxSelections);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenComponent<SfButton>(24);
            builder.AddComponentParameter(25, "CssClass", "e-small e-flat !p-0 !min-w-0 w-6 h-6");
            builder.AddComponentParameter(26, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(27, "onclick", closeCallback);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Results
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "p-6 max-h-96 overflow-y-auto");

            // A null or empty result set shows EmptyMessage instead of the grid.
            if (DSOResults != null && DSOResults.Any())
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "grid grid-cols-1 gap-3");

                // Only the first DisplayLimit results are rendered: with 120 results and the
                // default 50, rows 51 to 120 never appear. A limit of zero or less renders no
                // rows, and the empty message is not shown either, because the Any check above
                // already passed.
                foreach (var dso in DSOResults.Take(DisplayLimit))
                {
                    // Selection state is read afresh on each render, so the border highlight and
                    // the checkbox follow the set rather than any state kept by the row itself.
                    var selected = _selectedDSOs.Contains(dso);
                    var borderClass = selected
                        ? "border-blue-500 bg-blue-50 dark:bg-blue-900/20"
                        : "border-gray-200 dark:border-gray-600";

                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", $"border {borderClass} rounded-lg p-4 hover:bg-gray-50 dark:hover:bg-gray-700 transition-colors cursor-pointer");
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "flex items-start space-x-4");
                    // Each lambda captures the current iteration's dso, so every row acts on its
                    // own result.
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDSOClick(dso)));

                    if (AllowMultiSelection)
                    {
                        // The checkbox reports its new state through ValueChange, which goes
                        // straight to HandleCheckboxChange with that value rather than toggling.
                        builder.OpenComponent<SfCheckBox<bool>>(38);
                        builder.AddComponentParameter(39, "Checked", selected);
                        builder.AddComponentParameter(40, "ValueChange",
                            EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => HandleCheckboxChange(dso, args.Checked)));
                        builder.CloseComponent();
                    }

                    if (!AllowMultiSelection)
                    {
                        // The wrapper keeps the button click from also reaching the row handler.
                        builder.OpenElement(74, "span");
                        // Stopping propagation at the browser level means HandleDSOClick runs
                        // once, from the button; without it the selection and close callbacks
                        // would each fire twice.
                        builder.AddEventStopPropagationAttribute(75, "onclick", true);
                        builder.OpenComponent<SfButton>(41);
                        builder.AddComponentParameter(42, "CssClass", "e-primary e-small");
                        builder.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDSOClick(dso)));
                        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
                        {
                            content.AddContent(45, localizer["Select"].Value);
                        }));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    // The image block receives the row's Object, MatchingName and ImageData
                    // unchanged, always with a caption.
                    if (ShowImages)
                    {
                        builder.OpenElement(46, "div");
                        builder.AddAttribute(47, "class", "flex-shrink-0");
                        builder.OpenComponent<DsoImageDisplay>(48);
                        builder.AddComponentParameter(49, "DeepSkyObject", dso.Object);
                        builder.AddComponentParameter(50, "MatchingName", dso.MatchingName);
                        builder.AddComponentParameter(51, "ImageData", dso.ImageData);
                        builder.AddComponentParameter(52, "ShowCaption", true);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "text-center py-8");
                builder.OpenElement(55, "p");
                builder.AddAttribute(56, "class", "text-gray-500 dark:text-gray-400");
                builder.AddContent(57, EmptyMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Footer
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "p-6 border-t border-gray-200 dark:border-gray-600 flex justify-end space-x-3");

            builder.OpenComponent<SfButton>(61);
            builder.AddComponentParameter(62, "CssClass", "e-outline");
            builder.AddComponentParameter(63, "onclick", closeCallback);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(65, localizer["Cancel"].Value);
            }));
            builder.CloseComponent();

            // The confirm button exists only in multi mode with at least one pick, and its label
            // carries the count, for example "Select (3)".
            if (AllowMultiSelection && _selectedDSOs.Any())
            {
                builder.OpenComponent<SfButton>(66);
                builder.AddComponentParameter(67, "CssClass", "e-primary");
                builder.AddComponentParameter(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMultiSelectionConfirm));
                builder.AddAttribute(69, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(70, localizer["Select"].Value);
                    content.AddContent(71, " (");
                    content.AddContent(72, _selectedDSOs.Count);
                    content.AddContent(73, ")");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        
        /// <summary>
        /// Multi mode turns a row click into a checkbox toggle by inverting the current membership.
        /// Single mode raises the selection first and the close second, so the parent has the
        /// chosen row before it is asked to close.
        /// </summary>
        private async Task HandleDSOClick(DeepSkyObjectSearchResultDto dso)
        {
            if (AllowMultiSelection)
            {
                HandleCheckboxChange(dso, !IsSelected(dso));
            }
            else
            {
                await OnSingleSelection.InvokeAsync(dso);
                await OnClose.InvokeAsync();
            }
        }

        /// <summary>
        /// A tick beyond the cap is ignored: with MaxSelections at 5 and five rows held, a sixth is
        /// not added. Unticking a row that is not in the set changes nothing.
        /// </summary>
        private void HandleCheckboxChange(DeepSkyObjectSearchResultDto dso, bool isChecked)
        {
            if (isChecked)
            {
                if (_selectedDSOs.Count < MaxSelections)
                {
                    _selectedDSOs.Add(dso);
                }
            }
            else
            {
                _selectedDSOs.Remove(dso);
            }
            
            // Requests a re-render so the counter, the row borders and the footer button reflect
            // the new set.
            StateHasChanged();
        }
        
        /// <summary>
        /// ToList hands the parent a separate list, so the Clear that follows does not empty what
        /// the parent received. The Any guard makes a call with nothing selected do nothing.
        /// </summary>
        private async Task HandleMultiSelectionConfirm()
        {
            if (_selectedDSOs.Any())
            {
                await OnMultiSelection.InvokeAsync(_selectedDSOs.ToList());
                _selectedDSOs.Clear();
                await OnClose.InvokeAsync();
            }
        }
        
        /// <summary>
        /// Runs on every parameter update. Clearing only while hidden means reopening starts with
        /// no picks, but while the dialog stays open the picks survive new DSOResults. Picks no
        /// longer listed still count toward MaxSelections.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (!IsVisible)
            {
                // Clear selection when dialog is hidden
                _selectedDSOs.Clear();
            }
        }
    }
}

/*
 * Shows a modal Syncfusion dialog that lists a user's imaging goal sets, fetched from
 * IImagingGoalTemplateApiService, and lets the user create, edit or delete them. The whole UI is
 * built by hand with RenderTreeBuilder rather than Razor markup. A handful of state fields decide
 * what each render shows: _loading and _templates drive the list, a non-null _templateToDelete
 * adds a confirmation dialog, and _editDialogVisible mounts a child EditImagingGoalTemplateDialog.
 * OnInitializedAsync opens the dialog, resolves header names from SessionData and loads the list.
 * A successful save or delete reloads the list before raising OnTemplatesChanged, and closing
 * raises OnClose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Settings
{
    /// <summary>
    /// Dialog for managing imaging goal templates (create, edit, delete).
    /// </summary>
    public class ManageImagingGoalTemplatesDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Shared class strings so the header close buttons and the secondary footer buttons look
        /// the same in the main dialog and in the confirmation dialog.
        /// </summary>
        private const string HeaderCloseButtonClass = "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";
        private const string SecondaryButtonClass = "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium";

        /// <summary>
        /// Cached equipment and observatory lists, used only to turn EquipmentId and ObservatoryId
        /// into names for the header subtitle.
        /// </summary>
        [Inject]
        private Blazor.Model.SessionData.SessionData SessionData { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Loading and deleting go through this service; saving is left to the child edit dialog,
        /// which reports back through its OnSave callback.
        /// </summary>
        [Inject]
        private IImagingGoalTemplateApiService TemplateService { get; set; }

        /// <summary>
        /// Callback when dialog closes.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Callback when templates change.
        /// </summary>
        [Parameter]
        public EventCallback OnTemplatesChanged { get; set; }

        /// <summary>
        /// Optional equipment ID to filter templates.
        /// </summary>
        [Parameter]
        public System.Guid? EquipmentId { get; set; }

        /// <summary>
        /// Optional observatory ID for context.
        /// </summary>
        [Parameter]
        public System.Guid? ObservatoryId { get; set; }

        /// <summary>
        /// Bound both ways to the SfDialog's Visible parameter; OnInitializedAsync sets it to true,
        /// so the dialog opens as soon as the component is mounted.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Starts as true so the first render, which happens before LoadTemplates finishes, shows
        /// the spinner instead of the empty-list message.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Replaced as a whole by each successful LoadTemplates; a failed load leaves the previous
        /// list in place.
        /// </summary>
        private List<ImagingGoalTemplateDto> _templates = new List<ImagingGoalTemplateDto>();
        /// <summary>
        /// Cleared at the start of every load and set by a failed load or delete; any non-empty
        /// value shows the red banner under the list.
        /// </summary>
        private string _errorMessage;
        /// <summary>
        /// An empty string here means no equipment name was found, and the header subtitle is then
        /// left out entirely.
        /// </summary>
        private string _equipmentDisplayName = "";
        private string _observatoryDisplayName = "";

        // Edit dialog state
        private bool _editDialogVisible;
        /// <summary>
        /// For an edit this is the list's own object rather than a copy; for a create it is a fresh
        /// DTO built by StartCreateNew.
        /// </summary>
        private ImagingGoalTemplateDto _editingTemplate;
        /// <summary>
        /// Passed to the child dialog as IsNew so it can tell a create from an edit.
        /// </summary>
        private bool _isCreatingNew;
        /// <summary>
        /// While this is non-null the confirmation dialog is rendered and shows this template's
        /// Name; setting it back to null removes that dialog.
        /// </summary>
        private ImagingGoalTemplateDto _templateToDelete;

        /// <summary>
        /// The main dialog is always emitted first, and the confirmation and edit dialogs are
        /// appended after it only when their state calls for them. Each conditional block uses its
        /// own sequence numbers (10–18, 19–25) so the diffing step can tell the blocks apart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Target", "body");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "Width", "900px");
            builder.AddComponentParameter(4, "ShowCloseIcon", false);
            builder.AddComponentParameter(5, "ZIndex", 205000d);
            builder.AddComponentParameter(6, "CssClass", "x-form-dialog am-dialog am-settings-dialog manage-imaging-goal-templates-dialog");
            builder.AddComponentParameter(7, "Visible", _isVisible);
            // Keeps _isVisible in step when the SfDialog changes its own visibility.
            builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isVisible = value));
            builder.AddAttribute(9, "ChildContent", new RenderFragment(dialog =>
            {
                dialog.OpenComponent<DialogEvents>(0);
                // The Closed event from the dialog component routes to HandleDialogClosed, which
                // raises OnClose to the parent.
                dialog.AddComponentParameter(1, "Closed", EventCallback.Factory.Create<CloseEventArgs>(this, HandleDialogClosed));
                dialog.CloseComponent();
                dialog.OpenComponent<DialogTemplates>(2);
                dialog.AddAttribute(3, "Header", new RenderFragment(header =>
                {
                    // When both names are known, for example observatory "North" and equipment
                    // "Scope A", the subtitle reads "<YourSetsFor> North (Scope A)". When the
                    // equipment name is empty, subtitle is null and no subtitle paragraph is
                    // rendered at all.
                    var subtitle = string.IsNullOrEmpty(_equipmentDisplayName)
                        ? null
                        : $"{localizer["YourSetsFor"].Value} {_observatoryDisplayName} ({_equipmentDisplayName})";
                    RenderDialogHeader(header, localizer["ManageImagingGoalSets"].Value, subtitle, localizer["Close"].Value,
                        EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                }));
                dialog.AddAttribute(4, "Content", new RenderFragment(RenderMainContent));
                dialog.AddAttribute(5, "FooterTemplate", new RenderFragment(footer =>
                {
                    footer.OpenElement(0, "div");
                    footer.AddAttribute(1, "class", "flex justify-end gap-2 py-2");
                    footer.OpenElement(2, "button");
                    footer.AddAttribute(3, "type", "button");
                    footer.AddAttribute(4, "class", SecondaryButtonClass);
                    footer.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                    footer.AddContent(6, localizer["Close"].Value);
                    footer.CloseElement();
                    footer.CloseElement();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();

            // Visible is fixed to true here, so the confirmation is shown or hidden only by adding
            // or leaving out this block. ZIndex 206000, above the main dialog's 205000, keeps it
            // stacked on top.
            if (_templateToDelete != null)
            {
                builder.OpenComponent<SfDialog>(10);
                builder.AddComponentParameter(11, "Visible", true);
                builder.AddComponentParameter(12, "Target", "body");
                builder.AddComponentParameter(13, "IsModal", true);
                builder.AddComponentParameter(14, "Width", "420px");
                builder.AddComponentParameter(15, "ShowCloseIcon", false);
                builder.AddComponentParameter(16, "ZIndex", 206000d);
                builder.AddComponentParameter(17, "CssClass", "x-form-dialog am-dialog am-settings-dialog manage-imaging-goal-templates-confirm-dialog");
                builder.AddAttribute(18, "ChildContent", new RenderFragment(dialog =>
                {
                    dialog.OpenComponent<DialogTemplates>(0);
                    // The header button is labelled "No" and runs the same cancel handler as the
                    // footer's No button.
                    dialog.AddAttribute(1, "Header", new RenderFragment(header =>
                        RenderDialogHeader(header, localizer["Delete"].Value, null, localizer["No"].Value,
                            EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteTemplate))));
                    dialog.AddAttribute(2, "Content", new RenderFragment(content =>
                    {
                        content.OpenElement(0, "div");
                        content.AddAttribute(1, "class", "p-4 text-sm text-slate-700 dark:text-slate-200");
                        content.AddContent(2, "Delete imaging goal set ");
                        content.OpenElement(3, "span");
                        content.AddAttribute(4, "class", "font-semibold");
                        content.AddContent(5, _templateToDelete.Name);
                        content.CloseElement();
                        content.AddContent(6, "?");
                        content.CloseElement();
                    }));
                    dialog.AddAttribute(3, "FooterTemplate", new RenderFragment(footer =>
                    {
                        footer.OpenElement(0, "div");
                        footer.AddAttribute(1, "class", "flex justify-end gap-2 py-2");
                        footer.OpenElement(2, "button");
                        footer.AddAttribute(3, "type", "button");
                        footer.AddAttribute(4, "class", SecondaryButtonClass);
                        footer.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteTemplate));
                        footer.AddContent(6, localizer["No"].Value);
                        footer.CloseElement();
                        footer.OpenElement(7, "button");
                        footer.AddAttribute(8, "type", "button");
                        footer.AddAttribute(9, "class", "am-action-btn am-action-btn--danger rounded-xl px-4 py-2 text-sm font-medium");
                        // Yes runs the delete. _templateToDelete is cleared only when the delete
                        // succeeds, so if the service returns false or throws, this confirmation
                        // stays open.
                        footer.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteTemplateAsync));
                        footer.AddContent(11, localizer["Yes"].Value);
                        footer.CloseElement();
                        footer.CloseElement();
                    }));
                    dialog.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // The child dialog is mounted only while _editDialogVisible is true. Turning the flag
            // off removes the child, so each create or edit starts with a fresh instance that gets
            // the parameters set by StartCreateNew or StartEdit.
            if (_editDialogVisible)
            {
                builder.OpenComponent<EditImagingGoalTemplateDialog>(19);
                builder.AddComponentParameter(20, "Template", _editingTemplate);
                builder.AddComponentParameter(21, "IsNew", _isCreatingNew);
                builder.AddComponentParameter(22, "EquipmentId", EquipmentId);
                builder.AddComponentParameter(23, "ObservatoryId", ObservatoryId);
                // Closing the child without saving only clears the edit state; saving also reloads
                // the list and notifies the parent.
                builder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create(this, HandleEditDialogClose));
                builder.AddComponentParameter(25, "OnSave", EventCallback.Factory.Create(this, HandleTemplateSaved));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Used by both dialogs. It emits a title, a subtitle paragraph whenever subtitle is not
        /// null (an empty string still yields an empty paragraph), and a text button wired to the
        /// given callback.
        /// </summary>
        private static void RenderDialogHeader(RenderTreeBuilder builder, string title, string subtitle, string closeText, EventCallback<MouseEventArgs> onClose)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "am-dialog-title am-settings-dialog__title mb-0");
            builder.AddContent(6, title);
            builder.CloseElement();
            if (subtitle != null)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, "class", "mt-1 text-sm text-gray-600 dark:text-gray-400 mb-0");
                builder.AddContent(9, subtitle);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", HeaderCloseButtonClass);
            builder.AddAttribute(13, "onclick", onClose);
            builder.AddContent(14, closeText);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the spinner while _loading is true. Otherwise it shows a card with the create
        /// button and either the template list or the empty-list message, followed by the error
        /// banner, so an error can appear together with an older list.
        /// </summary>
        private void RenderMainContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-4 x-dialog-form am-dialog-form am-settings-surface");
            if (_loading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "text-center py-8");
                builder.AddMarkupContent(4, "<div class=\"spinner spinner-lg\"></div>");
                builder.OpenElement(5, "p");
                builder.AddAttribute(6, "class", "mt-2 text-gray-600 dark:text-gray-400");
                builder.AddContent(7, localizer["Loading"].Value);
                builder.AddContent(8, "...");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "mb-4 rounded-3xl border border-slate-200/70 bg-white/80 p-4 shadow-sm dark:border-slate-700/70 dark:bg-slate-950/40");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "flex justify-between items-center mb-3");
                builder.OpenElement(13, "h6");
                builder.AddAttribute(14, "class", "text-base font-semibold text-gray-900 dark:text-white mb-0");
                builder.AddContent(15, localizer["YourSets"].Value);
                builder.CloseElement();
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "am-action-btn am-action-btn--primary inline-flex items-center gap-2 rounded-xl px-3 py-2 text-sm font-medium");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreateNew));
                builder.AddMarkupContent(20, "<i class=\"e-icons e-plus text-sm\" aria-hidden=\"true\"></i>");
                builder.OpenElement(21, "span");
                builder.AddContent(22, localizer["CreateNewSet"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                if (_templates.Any())
                {
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "space-y-2");
                    // Sorts a copy on each render and leaves _templates unchanged. System defaults
                    // come first (key 0), the rest follow (key 1), and within each group templates
                    // are ordered by Name using the default string comparer.
                    foreach (var template in _templates.OrderBy(t => t.IsSystemDefault ? 0 : 1).ThenBy(t => t.Name))
                    {
                        // The region gives each item its own sequence-number scope, so the fixed
                        // numbers 0–40 inside RenderTemplateItem can repeat on every pass of the
                        // loop without confusing the diff.
                        builder.OpenRegion(25);
                        RenderTemplateItem(builder, template);
                        builder.CloseRegion();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(26, "p");
                    builder.AddAttribute(27, "class", "text-gray-500 dark:text-gray-400 text-center py-4");
                    builder.AddContent(28, localizer["NoSetsYet"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded-lg p-3 mb-4");
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "text-red-800 dark:text-red-200");
                    builder.AddContent(33, _errorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        private void RenderTemplateItem(RenderTreeBuilder builder, ImagingGoalTemplateDto template)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rounded-2xl border border-slate-200/70 bg-slate-50/90 p-3 dark:border-slate-700/70 dark:bg-slate-900/70");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex items-start justify-between");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex-1");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex items-center gap-2 mb-1");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "font-medium text-gray-900 dark:text-white");
            builder.AddContent(10, template.Name);
            builder.CloseElement();
            if (template.IsSystemDefault)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "px-2 py-0.5 text-xs bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 rounded");
                builder.AddContent(13, localizer["SystemDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (!string.IsNullOrEmpty(template.Description))
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "text-sm text-gray-600 dark:text-gray-400 mb-2");
                builder.AddContent(16, template.Description);
                builder.CloseElement();
            }

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex flex-wrap gap-1");
            // One chip per goal, in ascending FilterPriority order.
            foreach (var goal in template.Goals.OrderBy(g => g.FilterPriority))
            {
                // The linked ExposureTemplate's filter and exposure time win when it is present;
                // otherwise the goal's own values are used.
                var filter = goal.ExposureTemplate?.Filter ?? goal.Filter;
                var exposureSeconds = goal.ExposureTemplate?.ExposureTimeSeconds ?? goal.ExposureTimeSeconds;

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "px-2 py-1 text-xs bg-white dark:bg-gray-800 border border-gray-300 dark:border-gray-600 rounded");
                builder.AddContent(21, filter);
                builder.AddContent(22, ": ");
                builder.AddContent(23, exposureSeconds);
                builder.AddContent(24, "s × ");
                // Total hours are the exposure count times the seconds divided by 3600, shown to
                // one decimal place. For example, 30 frames at 300 s give 9000 / 3600 = 2.5, so
                // the chip reads "L: 300s × 2.5h".
                builder.AddContent(25, (goal.GoalExposureCount * exposureSeconds / 3600d).ToString("F1"));
                builder.AddContent(26, "h");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "flex gap-2 ml-3");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "am-action-btn am-action-btn--icon h-9 w-9 rounded-xl");
            builder.AddAttribute(32, "title", localizer["Edit"].Value);
            // The lambda captures this iteration's template, so each Edit button opens its own
            // item.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(template)));
            builder.AddMarkupContent(34, "<i class=\"e-icons e-edit\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            // System-default templates get only the Edit button and no Delete button.
            if (!template.IsSystemDefault)
            {
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "am-action-btn am-action-btn--icon am-action-btn--danger h-9 w-9 rounded-xl");
                builder.AddAttribute(38, "title", localizer["Delete"].Value);
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptDeleteTemplate(template)));
                builder.AddMarkupContent(40, "<i class=\"e-icons e-trash\" aria-hidden=\"true\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Missing session lists or unmatched IDs leave the display names as empty strings. The
        /// dialog is made visible before the load is awaited, so it opens with the spinner showing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _isVisible = true;

            if (EquipmentId.HasValue)
            {
                var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == EquipmentId.Value);
                _equipmentDisplayName = equipment?.NameOfEquipment ?? "";
            }

            if (ObservatoryId.HasValue)
            {
                var observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == ObservatoryId.Value);
                _observatoryDisplayName = observatory?.Name ?? "";
            }

            await LoadTemplates();
        }

        /// <summary>
        /// Uses the equipment-specific query when EquipmentId is set and the user-wide query
        /// otherwise. In both cases system defaults are dropped before the result is stored.
        /// </summary>
        private async Task LoadTemplates()
        {
            _loading = true;
            _errorMessage = null;

            try
            {
                IEnumerable<ImagingGoalTemplateDto> templates;
                if (EquipmentId.HasValue)
                {
                    templates = await TemplateService.GetTemplatesByEquipmentAsync(EquipmentId.Value);
                }
                else
                {
                    templates = await TemplateService.GetUserTemplatesAsync();
                }

                // Filter to only show user templates (not system defaults)
                _templates = templates.Where(t => !t.IsSystemDefault).ToList();
            }
            catch (System.Exception ex)
            {
                // The exception text is shown to the user, and _templates keeps whatever it held
                // before the failed call.
                _errorMessage = $"Error loading templates: {ex.Message}";
            }
            finally
            {
                // Runs on both success and failure, so the spinner always gives way to either the
                // list or the error banner.
                _loading = false;
            }
        }

        /// <summary>
        /// Builds an empty DTO with Guid.Empty as its Id, tied to the current EquipmentId and with
        /// an empty goal list. It is handed to the child dialog with IsNew set to true.
        /// </summary>
        private void StartCreateNew()
        {
            _editingTemplate = new ImagingGoalTemplateDto
            {
                Id = System.Guid.Empty,
                Name = "",
                Description = "",
                EquipmentId = EquipmentId,
                Goals = new List<ImagingGoalTemplateItemDto>()
            };
            _isCreatingNew = true;
            _editDialogVisible = true;
        }

        /// <summary>
        /// Passes the list's own object, so the child dialog receives the same instance that is
        /// rendered in the list.
        /// </summary>
        private void StartEdit(ImagingGoalTemplateDto template)
        {
            _editingTemplate = template;
            _isCreatingNew = false;
            _editDialogVisible = true;
        }

        /// <summary>
        /// Only records the target; the next render adds the confirmation dialog.
        /// </summary>
        private void PromptDeleteTemplate(ImagingGoalTemplateDto template)
        {
            _templateToDelete = template;
        }

        private void CancelDeleteTemplate()
        {
            _templateToDelete = null;
        }

        /// <summary>
        /// The null check makes a click with no pending target do nothing.
        /// </summary>
        private async Task ConfirmDeleteTemplateAsync()
        {
            if (_templateToDelete == null)
            {
                return;
            }

            try
            {
                // When the service returns false, no error is shown and the confirmation stays
                // open with the same target.
                var success = await TemplateService.DeleteTemplateAsync(_templateToDelete.Id);
                if (success)
                {
                    _templateToDelete = null;
                    // The list is reloaded before the parent is notified, so OnTemplatesChanged
                    // fires after the list already reflects the deletion.
                    await LoadTemplates();
                    await OnTemplatesChanged.InvokeAsync();
                }
            }
            catch (System.Exception ex)
            {
                _errorMessage = $"Error deleting template: {ex.Message}";
            }
        }

        /// <summary>
        /// Leaves the list as it is, since nothing was saved.
        /// </summary>
        private void HandleEditDialogClose()
        {
            _editDialogVisible = false;
            _editingTemplate = null;
        }

        /// <summary>
        /// Removes the child dialog first, then reloads, then notifies the parent; the same
        /// reload-then-notify order as a delete.
        /// </summary>
        private async Task HandleTemplateSaved()
        {
            _editDialogVisible = false;
            _editingTemplate = null;
            await LoadTemplates();
            await OnTemplatesChanged.InvokeAsync();
        }

        /// <summary>
        /// Shared by the header and footer Close buttons. It hides the dialog by clearing
        /// _isVisible and then raises OnClose.
        /// </summary>
        private async Task HandleClose()
        {
            _isVisible = false;
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Runs when the SfDialog reports that it has closed; the event arguments are ignored and
        /// OnClose is raised.
        /// </summary>
        private async Task HandleDialogClosed(object args)
        {
            await OnClose.InvokeAsync();
        }
    }
}

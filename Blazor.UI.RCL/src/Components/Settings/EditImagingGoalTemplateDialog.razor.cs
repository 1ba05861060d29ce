/*
 * A modal dialog for creating or editing an imaging goal template, which holds a name, an optional
 * description and a list of goals that point at exposure templates. Each time parameters are set,
 * the dialog loads the exposure templates for the observatory and the effective equipment. It
 * rebuilds its working form only when the Template reference or IsNew has changed, then fetches
 * any exposure templates the goals reference that the list lacks. Rendering is built by hand: the
 * dialog passes header, content and footer fragments to DialogTemplates, and the content shows a
 * spinner while loading. Saving sends a create or an update DTO, depending on IsNew, then raises
 * OnSave; cancelling hides the dialog and raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Scheduler;
using Blazor.UI.RCL.Services;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Buttons;
using AppRes = Blazor.UI.RCL.LocalizationResources.AppRes;

namespace Blazor.UI.RCL.Components.Settings
{
    /// <summary>
    /// Dialog for editing an imaging goal template
    /// </summary>
    public class EditImagingGoalTemplateDialog : ApplicationComponentBase
    {
        /// <summary>
        /// In edit mode this is the source for the form. Its reference identity is compared to
        /// decide whether to rebuild the form, and its EquipmentId is the fallback when EquipmentId
        /// is not given.
        /// </summary>
        [Parameter]
        public ImagingGoalTemplateDto? Template { get; set; }
        
        /// <summary>
        /// Chooses between create and update when saving and sets the header title. A change in
        /// this value also forces the form to be rebuilt.
        /// </summary>
        [Parameter]
        public bool IsNew { get; set; }
        
        /// <summary>
        /// Passed unchanged as the observatory filter when exposure templates are loaded.
        /// </summary>
        [Parameter]
        public Guid? ObservatoryId { get; set; }
        
        /// <summary>
        /// When set and not Guid.Empty, this takes precedence over the template's own EquipmentId,
        /// both for loading exposure templates and for saving.
        /// </summary>
        [Parameter]
        public Guid? EquipmentId { get; set; }

        /// <summary>
        /// Raised by HandleCancel after the dialog has hidden itself.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }
        
        /// <summary>
        /// Raised only after a create or update call returns without throwing. The dialog does not
        /// hide itself on save.
        /// </summary>
        [Parameter]
        public EventCallback OnSave { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        [Inject]
        private IExposureTemplateApiService ExposureTemplateService { get; set; } = default!;

        [Inject]
        private IImagingGoalTemplateApiService TemplateService { get; set; } = default!;

        /// <summary>
        /// Bound to the SfDialog Visible parameter. It is set true on every parameter pass and
        /// false on cancel or when the dialog reports a visibility change.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// While true, the save button is disabled and its label switches to the saving text, so a
        /// second click cannot start another save.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Starts true so the first render shows the spinner before the asynchronous loads finish.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Cleared at the start of each save and set from a save exception. It is rendered below
        /// the goals editor only after loading has finished.
        /// </summary>
        private string? _errorMessage;
        
        /// <summary>
        /// Working copy that all edits go into. The Template parameter itself is never changed.
        /// </summary>
        private FormModel _formModel = new();
        /// <summary>
        /// Options passed to the goals editor. The list is replaced on each load and then extended
        /// with referenced templates that the filtered query did not return.
        /// </summary>
        private List<ExposureTemplateDto> _exposureTemplates = new();
        /// <summary>
        /// Snapshot of the Template and IsNew values that built the current form. It lets later
        /// parameter passes keep the user's edits instead of resetting them.
        /// </summary>
        private ImagingGoalTemplateDto? _initializedTemplate;
        private bool _initializedIsNew;

        /// <summary>
        /// Goals use the create item DTO in both modes, so the same list can go into either the
        /// create or the update request.
        /// </summary>
        private class FormModel
        {
            public Guid Id { get; set; }
            public string Name { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
            public List<CreateImagingGoalTemplateItemDto> Goals { get; set; } = new();
        }

        /// <summary>
        /// Sequence numbers are unique across this method and the three fragment builders: header
        /// uses 12–28, content 30–83 and footer 85–100. They must stay stable for diffing to work.
        /// VisibleChanged only updates _isVisible and does not raise OnClose.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Target", "body");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "Width", "700px");
            builder.AddComponentParameter(4, "ShowCloseIcon", false);
            builder.AddComponentParameter(5, "ZIndex", 210000d);
            builder.AddComponentParameter(6, "CssClass", "x-form-dialog am-dialog am-settings-dialog edit-imaging-goal-template-dialog");
            builder.AddComponentParameter(7, "Visible", _isVisible);
            builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _isVisible = value; }));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(10);
                dialogBuilder.AddAttribute(11, "Header", (RenderFragment)BuildHeader);
                dialogBuilder.AddAttribute(29, "Content", (RenderFragment)BuildContent);
                dialogBuilder.AddAttribute(84, "FooterTemplate", (RenderFragment)BuildFooter);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The title text depends on IsNew. The close button calls the same HandleCancel as the
        /// footer's Cancel button.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "min-w-0");
            builder.OpenElement(16, "h2");
            builder.AddAttribute(17, "class", "am-dialog-title am-settings-dialog__title mb-0");
            builder.AddContent(18, (string)(IsNew ? localizer["CreateNewTemplate"] : localizer["EditTemplate"]));
            builder.CloseElement();
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "mt-1 text-sm text-gray-600 dark:text-gray-400 mb-0");
            builder.AddContent(22, (string)localizer["ManageImagingGoalSets"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddContent(28, (string)localizer["Close"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows either the spinner or the form. The error block is reached only in the form
        /// branch, so errors stay hidden while loading.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "p-4 x-dialog-form am-dialog-form am-settings-surface space-y-4");

            if (_loading)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "text-center py-8");
                builder.AddMarkupContent(34, "<div class=\"spinner spinner-lg\"></div>");
                builder.OpenElement(35, "p");
                builder.AddAttribute(36, "class", "mt-2 text-gray-600 dark:text-gray-400");
                builder.AddContent(37, (string)localizer["Loading"]);
                builder.AddContent(38, "...");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "x-form-section mb-0");
                builder.OpenElement(41, "h6");
                builder.AddAttribute(42, "class", "x-form-section-title");
                builder.OpenElement(43, "span");
                builder.AddContent(44, (string)localizer["BasicInformation"]);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "mb-4");
                builder.OpenElement(48, "label");
                builder.AddAttribute(49, "class", "e-form-label");
                builder.AddContent(50, (string)localizer["TemplateName"]);
                builder.AddContent(51, " ");
                builder.AddMarkupContent(52, "<span class=\"text-red-600\">*</span>");
                builder.CloseElement();
                // Value, ValueChanged and ValueExpression together give the same two-way binding
                // as @bind-Value, writing straight into _formModel.Name.
                builder.OpenComponent<SfTextBox>(54);
                builder.AddComponentParameter(55, "Placeholder", (string)localizer["EnterTemplateName"]);
                builder.AddComponentParameter(56, "Value", _formModel.Name);
                builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _formModel.Name = value; }));
                builder.AddComponentParameter(58, "ValueExpression", (Expression<Func<string>>)(() => _formModel.Name));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "mb-0");
                builder.OpenElement(62, "label");
                builder.AddAttribute(63, "class", "e-form-label");
                builder.AddContent(64, (string)localizer["Description"]);
                builder.CloseElement();
                builder.OpenComponent<SfTextBox>(66);
                builder.AddComponentParameter(67, "Placeholder", (string)localizer["OptionalDescription"]);
                builder.AddComponentParameter(68, "Multiline", true);
                builder.AddComponentParameter(69, "Value", _formModel.Description);
                builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _formModel.Description = value; }));
                builder.AddComponentParameter(71, "ValueExpression", (Expression<Func<string>>)(() => _formModel.Description));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "x-form-section mb-0");
                // The editor receives the current goals list and the exposure template options.
                // Changes come back through GoalsChanged into OnGoalsChanged.
                builder.OpenComponent<TemplateImagingGoalsEditor>(74);
                builder.AddComponentParameter(75, "Goals", _formModel.Goals);
                builder.AddComponentParameter(76, "AvailableTemplates", _exposureTemplates);
                builder.AddComponentParameter(77, "GoalsChanged", EventCallback.Factory.Create<List<CreateImagingGoalTemplateItemDto>>(this, OnGoalsChanged));
                builder.AddComponentParameter(78, "ShowHeader", true);
                builder.CloseComponent();
                builder.CloseElement();

                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded-lg p-3");
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "text-red-800 dark:text-red-200");
                    builder.AddContent(83, _errorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "flex justify-end gap-2 py-2");
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddContent(91, (string)localizer["Cancel"]);
            builder.CloseElement();
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "am-primary-btn inline-flex items-center gap-2 rounded-xl px-4 py-2 text-sm font-medium");
            // The disabled state is recomputed on every render, so typing a name or adding a first
            // goal enables the button on the next render.
            builder.AddAttribute(96, "disabled", !CanSave() || _saving);
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveTemplate));
            builder.AddMarkupContent(98, "<i class=\"e-icons e-save text-sm\" aria-hidden=\"true\"></i>");
            builder.OpenElement(99, "span");
            builder.AddContent(100, (string)(_saving ? localizer["Saving"] : localizer["Save"]));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters here: exposure templates load first, then the form is built if needed, and
        /// then missing referenced templates are added for the goals of that form. _loading is
        /// cleared only after all three steps.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _isVisible = true;
            _loading = true;

            // This is awaited before the form is built. Ensure later compares goal ids against the
            // list it produces.
            await LoadExposureTemplatesAsync();

            // The check is on reference equality, not content. If the parent passes the same
            // instance again with the same IsNew, edits are kept. A new instance with identical
            // values still resets the form.
            if (!ReferenceEquals(Template, _initializedTemplate) || IsNew != _initializedIsNew)
            {
                _initializedTemplate = Template;
                _initializedIsNew = IsNew;

                if (Template is not null)
                {
                    // A null ExposureTemplateId becomes Guid.Empty, which the referenced-template
                    // fetch skips. A null Description becomes an empty string.
                    _formModel = new FormModel
                    {
                        Id = Template.Id,
                        Name = Template.Name,
                        Description = Template.Description ?? "",
                        Goals = Template.Goals.Select(g => new CreateImagingGoalTemplateItemDto
                        {
                            ExposureTemplateId = g.ExposureTemplateId ?? Guid.Empty,
                            Filter = g.Filter,
                            FilterPriority = g.FilterPriority,
                            ExposureTimeSeconds = g.ExposureTimeSeconds,
                            GoalExposureCount = g.GoalExposureCount,
                            IsEnabled = g.IsEnabled
                        }).ToList()
                    };
                }
                else
                {
                    // With no template the form is blank and its Id is Guid.Empty.
                    _formModel = new FormModel();
                }
            }

            await EnsureReferencedExposureTemplatesLoadedAsync(
                _formModel.Goals.Select(g => g.ExposureTemplateId));

            _loading = false;
        }

        /// <summary>
        /// A null result from the service becomes an empty list. Any exception is written to the
        /// console and also leaves an empty list, so loading still completes and the dialog opens.
        /// </summary>
        private async Task LoadExposureTemplatesAsync()
        {
            try
            {
                var effectiveEquipmentId = GetEffectiveEquipmentId();
                var templates = await ExposureTemplateService.GetTemplatesAsync(
                    ObservatoryId, effectiveEquipmentId);
                _exposureTemplates = templates ?? new List<ExposureTemplateDto>();
                
                System.Console.WriteLine($"Loaded {_exposureTemplates.Count} exposure templates for EditImagingGoalTemplateDialog");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error loading exposure templates: " + ex.Message);
                _exposureTemplates = new List<ExposureTemplateDto>();
            }
        }

        /// <summary>
        /// For example, goals referencing A, A, Empty and B, with A already loaded, produce
        /// idsToLoad = [B]. Empty ids and duplicates are dropped, and so are ids already present.
        /// </summary>
        private async Task EnsureReferencedExposureTemplatesLoadedAsync(IEnumerable<Guid> exposureTemplateIds)
        {
            var idsToLoad = exposureTemplateIds
                .Where(id => id != Guid.Empty)
                .Distinct()
                .Where(id => _exposureTemplates.All(t => t.Id != id))
                .ToList();

            foreach (var exposureTemplateId in idsToLoad)
            {
                // Each missing id is awaited in turn; a template that can't be fetched comes back
                // null and is skipped, so the dialog still finishes loading.
                var template = await ExposureTemplateService.GetTemplateAsync(exposureTemplateId);
                // The returned template's own Id is checked again before adding, so the list never
                // gains a second entry with the same Id.
                if (template is not null && _exposureTemplates.All(t => t.Id != template.Id))
                {
                    _exposureTemplates.Add(template);
                }
            }
        }

        /// <summary>
        /// Replaces the list rather than merging into it, then re-renders so CanSave and the save
        /// button reflect the new goal count.
        /// </summary>
        private void OnGoalsChanged(List<CreateImagingGoalTemplateItemDto> updatedGoals)
        {
            _formModel.Goals = updatedGoals;
            StateHasChanged();
        }

        /// <summary>
        /// A name of only spaces fails this check, as does an empty goals list. Enabled state of
        /// individual goals is not considered.
        /// </summary>
        private bool CanSave()
        {
            // Need name and at least one goal
            return !string.IsNullOrWhiteSpace(_formModel.Name) && 
                   _formModel.Goals.Any();
        }

        /// <summary>
        /// CanSave is checked again here because the button's disabled state comes from the last
        /// render and could be out of date.
        /// </summary>
        private async Task SaveTemplate()
        {
            if (!CanSave()) return;

            _saving = true;
            _errorMessage = null;

            try
            {
                // Both branches send the same name, description, effective equipment and goals,
                // with DisplayOrder fixed at 0.
                if (IsNew)
                {
                    var createDto = new CreateImagingGoalTemplateDto
                    {
                        Name = _formModel.Name,
                        Description = _formModel.Description,
                        EquipmentId = GetEffectiveEquipmentId(),
                        DisplayOrder = 0,
                        Goals = _formModel.Goals
                    };
                    await TemplateService.CreateTemplateAsync(createDto);
                }
                else
                {
                    var updateDto = new UpdateImagingGoalTemplateDto
                    {
                        Id = _formModel.Id,
                        Name = _formModel.Name,
                        Description = _formModel.Description,
                        EquipmentId = GetEffectiveEquipmentId(),
                        DisplayOrder = 0,
                        Goals = _formModel.Goals
                    };
                    // The form Id is sent both as the method argument and inside the DTO.
                    await TemplateService.UpdateTemplateAsync(_formModel.Id, updateDto);
                }

                // This sits inside the try block, so an exception thrown by the OnSave handler is
                // also shown as a save error.
                await OnSave.InvokeAsync();
            }
            catch (Exception ex)
            {
                _errorMessage = "Error saving template: " + ex.Message;
            }
            finally
            {
                // Runs on success and on failure alike, re-enabling the button and re-rendering so
                // any error message appears.
                _saving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Hides the dialog before notifying the parent. The form is not reset here, so the next
        /// parameter pass only rebuilds it if Template or IsNew changed.
        /// </summary>
        private async Task HandleCancel()
        {
            _isVisible = false;
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// For example, EquipmentId = Guid.Empty with Template.EquipmentId = X returns X. If both
        /// are null or empty, it returns null.
        /// </summary>
        private Guid? GetEffectiveEquipmentId()
        {
            if (EquipmentId.HasValue && EquipmentId.Value != Guid.Empty) return EquipmentId;
            if (Template?.EquipmentId.HasValue == true && Template.EquipmentId.Value != Guid.Empty) return Template.EquipmentId;
            return null;
        }
    }
}

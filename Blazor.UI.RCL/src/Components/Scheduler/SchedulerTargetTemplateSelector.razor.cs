/*
 * Renders a dropdown for choosing a scheduler target template, plus optional buttons to clear the
 * choice or edit the chosen template. On each parameter pass it reads the platform type and fills
 * the private template list, either from the caller's list or from the template API service. The
 * dropdown binds to that list. A pick goes through a local handler, which updates Value before
 * raising ValueChanged to the parent. The edit button opens a dialog component held by reference;
 * saving in that dialog reloads the list and raises OnTemplateUpdated.
 */
using Blazor.Services.Api.Scheduler;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Dropdown selector for scheduler target templates with clear and edit buttons.
    /// </summary>
    public class SchedulerTargetTemplateSelector : ApplicationComponentBase
    {
        #region Inject

        /// <summary>
        /// Localizer for the placeholder, button titles and the labels of the details cards.
        /// </summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
        /// <summary>
        /// Asked once per parameter pass whether the app runs on a mobile platform; the answer
        /// turns dropdown filtering on or off.
        /// </summary>
        [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;
        /// <summary>
        /// Source of templates whenever the caller supplies no non-empty Templates list, and after
        /// a save in the edit dialog.
        /// </summary>
        [Inject] private ISchedulerTargetTemplateApiService TemplateService { get; set; } = null!;

        #endregion Inject

        #region Parameter

        /// <summary>
        /// Currently selected template ID.
        /// </summary>
        [Parameter]
        public Guid? Value { get; set; }

        /// <summary>
        /// Event callback when selection changes.
        /// </summary>
        [Parameter]
        public EventCallback<Guid?> ValueChanged { get; set; }

        /// <summary>
        /// The equipment ID to filter templates by (optional).
        /// </summary>
        [Parameter]
        public Guid? EquipmentId { get; set; }

        /// <summary>
        /// Pre-filtered templates list (optional, faster than fetching).
        /// </summary>
        [Parameter]
        public List<SchedulerTargetTemplateDto>? Templates { get; set; }

        /// <summary>
        /// Whether the dropdown is enabled.
        /// </summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Show the clear button.
        /// </summary>
        [Parameter]
        public bool ShowClearButton { get; set; } = true;

        /// <summary>
        /// Show the details/edit button.
        /// </summary>
        [Parameter]
        public bool ShowDetailsButton { get; set; } = true;

        /// <summary>
        /// Read at render time, so a change in platform detection takes effect on the render after
        /// the parameter pass that stored it.
        /// </summary>
        private bool AllowMobileSafeFiltering => !_isMobilePlatform;

        #endregion Parameter

        #region State

        /// <summary>
        /// The dropdown's DataSource and the only list that SelectedTemplate searches. A Value
        /// whose Id is not in this list counts as no selection, and the edit button is hidden.
        /// </summary>
        private List<SchedulerTargetTemplateDto> _templates = new();
        private bool _showDetails;
        private SchedulerTargetTemplateDialog? _editDialog;
        /// <summary>
        /// Set in OnParametersSetAsync before any template loading and read through
        /// AllowMobileSafeFiltering.
        /// </summary>
        private bool _isMobilePlatform;
        /// <summary>
        /// Starts null. When EquipmentId is null on the first pass, it matches this value, so the
        /// list is not reset.
        /// </summary>
        private Guid? _lastEquipmentId;

        /// <summary>
        /// Gets the currently selected template.
        /// </summary>
        private SchedulerTargetTemplateDto? SelectedTemplate
            => _templates.FirstOrDefault(t => t.Id == Value);

        /// <summary>
        /// Event callback when templates are updated.
        /// </summary>
        [Parameter]
        public EventCallback OnTemplateUpdated { get; set; }

        #endregion State

        #region LifeCycle

        protected override async Task OnParametersSetAsync()
        {
            // Awaited on every parameter pass, before the template logic below. Slow detection
            // therefore delays loading as well.
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();

            // Runs on every parameter pass. Supplied Templates win only when the list is
            // non-empty; an empty list falls through to the service. Templates are fetched only
            // while _templates is empty or lacks the current Value; a change of EquipmentId
            // empties the list first so it is fetched again.
            if (EquipmentId != _lastEquipmentId)
            {
                // Example: EquipmentId goes from A to B. The old list for A is dropped, and one of
                // the branches below fills it again in the same pass.
                _lastEquipmentId = EquipmentId;
                // An empty list here forces a fetch below unless the caller supplies templates.
                _templates = new();
            }

            if (Templates != null && Templates.Any())
            {
                // Stores the caller's list reference itself. A list fetched in OnTemplateSaved is
                // replaced by this one again on the next parameter pass while Templates stays
                // non-empty.
                _templates = Templates;
            }
            else if (Value.HasValue && !_templates.Any(t => t.Id == Value))
            {
                // Load all templates if the selected one is not in the list
                _templates = await TemplateService.GetTemplatesAsync(cancellationToken: default);
            }
            else if (!_templates.Any())
            {
                // Reached only when Value is null and the list is empty. If Value had a value,
                // either it was found, which means the list is non-empty, or the branch above ran.
                _templates = await TemplateService.GetTemplatesAsync(EquipmentId);
            }
        }

        #endregion LifeCycle

        #region Method

        /// <summary>
        /// Writes Value locally first, so SelectedTemplate and both buttons reflect the new pick on
        /// the next render. It waits 50 ms, then notifies the parent.
        /// </summary>
        private async Task OnValueChanged(Guid? value)
        {
            Value = value;
            await Task.Delay(50);
            await ValueChanged.InvokeAsync(value);
        }

        /// <summary>
        /// After the parent is notified, the next render drops both buttons, since each needs a
        /// selection.
        /// </summary>
        private async Task ClearSelection()
        {
            Value = null;
            await ValueChanged.InvokeAsync(null);
        }

        /// <summary>
        /// Gets the currently selected template.
        /// </summary>
        public SchedulerTargetTemplateDto? GetSelectedTemplate() => SelectedTemplate;

        /// <summary>
        /// Opens the edit dialog for the selected template.
        /// </summary>
        private void OpenEditDialog()
        {
            // Does nothing when there is no matching template. The null-conditional call also
            // covers the case where the reference capture has not yet set the dialog.
            if (SelectedTemplate != null)
            {
                _editDialog?.Open(SelectedTemplate);
            }
        }

        /// <summary>
        /// Handles template saved event from edit dialog.
        /// </summary>
        private async Task OnTemplateSaved()
        {
            // Reloads by EquipmentId so the dropdown shows the saved changes. StateHasChanged
            // re-renders before the parent is told through OnTemplateUpdated.
            _templates = await TemplateService.GetTemplatesAsync(EquipmentId);
            StateHasChanged();
            await OnTemplateUpdated.InvokeAsync();
        }

        #endregion Method

        #region Render

        /// <summary>
        /// Shown on a details card when a setting has no value.
        /// </summary>
        private const string EmptyValue = "—";

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Blazor diffs renders by these
        /// numbers, so each call site keeps its own constant. Layout: a flex row holding the
        /// dropdown and the optional buttons, then the edit dialog, the optional details dialog and
        /// a style block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sched-template-selector");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex gap-2 items-center");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex-1");
            // The dropdown's value type is Guid?, so null stands for no selection, and its items
            // are template DTOs.
            builder.OpenComponent<SfDropDownList<Guid?, SchedulerTargetTemplateDto>>(6);
            builder.AddComponentParameter(7, "DataSource", _templates);
            builder.AddComponentParameter(8, "Value", Value);
            // Selection changes go to OnValueChanged rather than straight to the parent's
            // callback, so Value is updated locally first.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, OnValueChanged));
            builder.AddComponentParameter(10, "Placeholder", localizer["SelectSchedulerTemplate"].Value);
            builder.AddComponentParameter(11, "CssClass", "w-full sched-template-dropdown");
            builder.AddComponentParameter(12, "PopupWidth", "400px");
            builder.AddComponentParameter(13, "PopupHeight", "min(360px, 55vh)");
            builder.AddComponentParameter(14, "AllowFiltering", AllowMobileSafeFiltering);
            builder.AddComponentParameter(15, "Enabled", Enabled);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(dropDownBuilder =>
            {
                // Maps Id as the value field and Name as the display text. These strings must
                // match the DTO's property names.
                dropDownBuilder.OpenComponent<DropDownListFieldSettings>(17);
                dropDownBuilder.AddComponentParameter(18, "Value", "Id");
                dropDownBuilder.AddComponentParameter(19, "Text", "Name");
                dropDownBuilder.CloseComponent();

                dropDownBuilder.OpenComponent<DropDownListTemplates<SchedulerTargetTemplateDto>>(20);
                // Each list item shows only the template name.
                dropDownBuilder.AddAttribute(21, "ItemTemplate", (RenderFragment<SchedulerTargetTemplateDto>)(item => itemBuilder =>
                {
                    itemBuilder.OpenElement(22, "span");
                    itemBuilder.AddAttribute(23, "class", "sched-item-name");
                    itemBuilder.AddContent(24, item.Name);
                    itemBuilder.CloseElement();
                }));
                dropDownBuilder.AddAttribute(25, "ValueTemplate", (RenderFragment<SchedulerTargetTemplateDto>)(item => valueBuilder =>
                {
                    // The selected-value template can get a null item when nothing is chosen; in
                    // that case nothing is rendered.
                    if (item != null)
                    {
                        valueBuilder.OpenElement(26, "span");
                        valueBuilder.AddAttribute(27, "class", "sched-value-name");
                        valueBuilder.AddContent(28, item.Name);
                        valueBuilder.CloseElement();
                    }
                }));
                dropDownBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Depends only on Value having a value, so the clear button appears even when that Id
            // is missing from the loaded list.
            if (ShowClearButton && Value.HasValue)
            {
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "class", "am-action-btn am-action-btn--icon sched-clear-btn");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
                builder.AddAttribute(33, "title", localizer["Clear"].Value);
                builder.AddMarkupContent(34, "<i class=\"e-icons e-close\" aria-hidden=\"true\"></i>");
                builder.CloseElement();
            }

            // Needs a template actually found in the list, unlike the clear button.
            if (ShowDetailsButton && SelectedTemplate != null)
            {
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "am-action-btn am-action-btn--icon sched-edit-btn");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEditDialog));
                builder.AddAttribute(39, "title", localizer["Edit"].Value);
                builder.AddMarkupContent(40, "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M11 5H6a2 2 0 00-2 2v11a2 2 0 002 2h11a2 2 0 002-2v-5m-1.414-9.414a2 2 0 112.828 2.828L11.828 15H9v-2.828l8.586-8.586z\"></path></svg>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Always rendered, whatever the selection, so the reference capture below sets
            // _editDialog for OpenEditDialog to use.
            builder.OpenComponent<SchedulerTargetTemplateDialog>(41);
            builder.AddComponentParameter(42, "OnSaved", EventCallback.Factory.Create(this, OnTemplateSaved));
            // Runs after render. Before the first render _editDialog stays null.
            builder.AddComponentReferenceCapture(43, value => _editDialog = (SchedulerTargetTemplateDialog)value);
            builder.CloseComponent();

            // Shown only while _showDetails is true and a selection exists. The close icon,
            // through VisibleChanged, and the Close button both set _showDetails to false, and the
            // dialog leaves the tree on the next render.
            if (_showDetails && SelectedTemplate != null)
            {
                builder.OpenComponent<SfDialog>(44);
                builder.AddComponentParameter(45, "IsModal", true);
                builder.AddComponentParameter(46, "Width", "450px");
                builder.AddComponentParameter(47, "ShowCloseIcon", true);
                builder.AddComponentParameter(48, "CssClass", "sched-details-dialog dark:e-dark");
                builder.AddComponentParameter(49, "Visible", _showDetails);
                builder.AddComponentParameter(50, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { _showDetails = visible; }));
                builder.AddAttribute(51, "ChildContent", (RenderFragment)(dialogBuilder =>
                {
                    dialogBuilder.OpenComponent<DialogTemplates>(52);
                    dialogBuilder.AddAttribute(53, "Header", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenElement(54, "div");
                        headerBuilder.AddAttribute(55, "class", "sched-dialog-header");
                        headerBuilder.OpenElement(56, "span");
                        headerBuilder.AddAttribute(57, "class", "text-lg font-semibold");
                        // SelectedTemplate is evaluated again when the fragment runs; the
                        // condition above checked it for non-null.
                        headerBuilder.AddContent(58, SelectedTemplate.Name);
                        headerBuilder.CloseElement();
                        headerBuilder.CloseElement();
                    }));
                    dialogBuilder.AddAttribute(59, "Content", (RenderFragment)(contentBuilder =>
                        BuildDetailsContent(contentBuilder, SelectedTemplate)));
                    dialogBuilder.AddAttribute(60, "FooterTemplate", (RenderFragment)(footerBuilder =>
                    {
                        footerBuilder.OpenElement(61, "div");
                        footerBuilder.AddAttribute(62, "class", "sched-dialog-footer");
                        footerBuilder.OpenComponent<SfButton>(63);
                        footerBuilder.AddComponentParameter(64, "Content", localizer["Close"].Value);
                        footerBuilder.AddComponentParameter(65, "CssClass", "e-flat");
                        footerBuilder.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDetails = false; }));
                        footerBuilder.CloseComponent();
                        footerBuilder.CloseElement();
                    }));
                    dialogBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Emits the inline style block on every render, after the dialogs.
            builder.AddMarkupContent(67, StyleMarkup);
        }

        /// <summary>
        /// Builds the body of the details dialog: an optional description, then a two-column grid
        /// of setting cards. Each card gets its own sequence number and is wrapped in a region by
        /// AddSettingCard, so the numbers inside the cards never clash.
        /// </summary>
        private void BuildDetailsContent(RenderTreeBuilder builder, SchedulerTargetTemplateDto template)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sched-dialog-content");

            // The paragraph is left out when the description is null or empty.
            if (!string.IsNullOrEmpty(template.Description))
            {
                builder.OpenElement(2, "p");
                builder.AddAttribute(3, "class", "text-sm text-gray-600 dark:text-gray-400 mb-4");
                builder.AddContent(4, template.Description);
                builder.CloseElement();
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sched-settings-grid");

            // Example: MinAltitude 30 shows "30°"; when unset it shows the dash.
            AddSettingCard(builder, 7, "sched-setting-card",
                "<i class=\"e-icons e-location\" aria-hidden=\"true\"></i>",
                localizer["MinAltitude"].Value,
                template.MinAltitude.HasValue ? $"{template.MinAltitude}°" : EmptyValue);

            // Example: MaxHoursPerNight 6 shows "6 h".
            AddSettingCard(builder, 8, "sched-setting-card",
                "⏱\uFE0F",
                localizer["MaxHoursPerNight"].Value,
                template.MaxHoursPerNight.HasValue ? $"{template.MaxHoursPerNight} h" : EmptyValue);

            // Example: MinSessionDurationMinutes 45 shows "45 min".
            AddSettingCard(builder, 9, "sched-setting-card",
                "⏳",
                localizer["MinSessionDuration"].Value,
                template.MinSessionDurationMinutes.HasValue ? $"{template.MinSessionDurationMinutes} min" : EmptyValue);

            AddSettingCard(builder, 10, "sched-setting-card",
                "<i class=\"e-icons e-eye\" aria-hidden=\"true\"></i>",
                localizer["MoonAvoidance"].Value,
                template.UseMoonAvoidance == true ? localizer["Enabled"].Value : localizer["Disabled"].Value);

            AddSettingCard(builder, 11, "sched-setting-card",
                "<i class=\"e-icons e-target\" aria-hidden=\"true\"></i>",
                localizer["GoalCompletionBehaviour"].Value,
                string.IsNullOrEmpty(template.GoalCompletionBehaviour) ? EmptyValue : template.GoalCompletionBehaviour);

            // The colon is escaped with a backslash so it is taken as a literal character. An
            // unset bound shows "--:--", so a window with only a maximum reads "--:-- - " followed
            // by that time.
            var minStart = template.MinStartTime?.ToString("hh\\:mm") ?? "--:--";
            var maxStart = template.MaxStartTime?.ToString("hh\\:mm") ?? "--:--";
            // This card spans both grid columns.
            AddSettingCard(builder, 12, "sched-setting-card col-span-2",
                "⏰",
                localizer["TimeWindow"].Value,
                $"{minStart} - {maxStart}");

            // F0 rounds to a whole number, so 42.6 shows "43". Unset bounds show 0 and 100, and a
            // template with neither set reads "0% - 100%".
            var minMoonPhase = template.MinMoonPhasePercent?.ToString("F0") ?? "0";
            var maxMoonPhase = template.MaxMoonPhasePercent?.ToString("F0") ?? "100";
            AddSettingCard(builder, 13, "sched-setting-card",
                "<i class=\"e-icons e-clock\" aria-hidden=\"true\"></i>",
                localizer["MoonPhaseRange"].Value,
                $"{minMoonPhase}% - {maxMoonPhase}%");

            // Uses the value's ToString() when it is set and the dash otherwise.
            AddSettingCard(builder, 14, "sched-setting-card",
                "⬇\uFE0F",
                localizer["LowerPriorityTo"].Value,
                template.LowerPriorityTo.HasValue ? template.LowerPriorityTo.ToString()! : EmptyValue);

            // The whole card is left out when there is no pattern, and the grid has one card
            // fewer.
            if (!string.IsNullOrEmpty(template.FilterShootingPattern))
            {
                AddSettingCard(builder, 15, "sched-setting-card col-span-2",
                    "<i class=\"e-icons e-refresh\" aria-hidden=\"true\"></i>",
                    localizer["FilterShootingPattern"].Value,
                    template.FilterShootingPattern);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The region gives the card's inner sequence numbers, 0 to 10, their own scope, so the
        /// same helper can be called many times under one parent. The icon is inserted as raw
        /// markup, while the label and value are added as text content.
        /// </summary>
        private static void AddSettingCard(RenderTreeBuilder builder, int sequence, string cssClass, string icon, string label, string value)
        {
            // The sequence passed in identifies this card among its siblings within the parent.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddMarkupContent(2, $"<div class=\"sched-setting-icon\">{icon}</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sched-setting-content");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sched-setting-label");
            builder.AddContent(7, label);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sched-setting-value");
            builder.AddContent(10, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Styles for the selector, the dropdown's inner elements, the buttons and the details
        /// grid. Grid cards with col-span-2 take both columns. Rules prefixed with .e-dark or .dark
        /// apply when an ancestor carries either class.
        /// </summary>
        private const string StyleMarkup = """
            <style>
                .sched-template-selector { width: 100%; }

                .sched-template-selector .flex {
                    align-items: center;
                }

                .sched-item-container { padding: 6px 0; }
                .sched-item { display: flex; align-items: center; gap: 8px; flex-wrap: wrap; }
                .sched-item-name { font-weight: 500; font-size: 13px; color: var(--text-primary, #1f2937); }
                .sched-item-tags { display: flex; gap: 4px; flex-wrap: wrap; }
                .sched-item-desc { font-size: 11px; color: #6b7280; margin-top: 2px; }

                .sched-tag { font-size: 10px; padding: 2px 5px; border-radius: 3px; display: inline-flex; align-items: center; gap: 2px; }
                .sched-tag-alt { background: #dbeafe; color: #1e40af; }
                .sched-tag-time { background: #dcfce7; color: #166534; }
                .sched-tag-moon { background: #fef3c7; color: #92400e; }
                .sched-tag-window { background: #f3e8ff; color: #7c3aed; }

                .sched-value-display { display: flex; align-items: center; gap: 8px; padding: 2px 4px; }
                .sched-value-name { font-weight: 500; font-size: 13px; color: #1f2937; display: flex; align-items: center; height: 100%; line-height: normal; }

                /* Fix vertical centering of selected value in dropdown */
                .sched-template-dropdown .e-input-value { display: flex; align-items: center; min-height: 100%; padding-left: 0.35rem; }
                .sched-template-dropdown .e-ddl-icon { display: flex; align-items: center; }
                .sched-template-dropdown .e-input-group,
                .sched-template-dropdown.e-control-wrapper,
                .sched-template-dropdown.e-input-group {
                    min-height: 2.15rem !important;
                }
                .sched-template-dropdown .e-input,
                .sched-template-dropdown input.e-input,
                .sched-template-dropdown .e-delim-values {
                    font-size: 0.8rem !important;
                }
                .sched-value-info { font-size: 11px; color: #6b7280; }

                .sched-clear-btn,
                .sched-edit-btn {
                    flex: 0 0 auto;
                }

                .sched-dialog-content { padding: 8px 0; }
                .sched-settings-grid { display: grid; grid-template-columns: repeat(2, 1fr); gap: 10px; }
                .sched-setting-card { display: flex; align-items: center; gap: 10px; padding: 10px 12px; background: #f9fafb; border-radius: 8px; border: 1px solid #f3f4f6; }
                .sched-setting-card.col-span-2 { grid-column: span 2; }
                .sched-setting-icon { font-size: 16px; width: 24px; text-align: center; }
                .sched-setting-content { flex: 1; }
                .sched-setting-label { font-size: 10px; color: #9ca3af; text-transform: uppercase; letter-spacing: 0.3px; }
                .sched-setting-value { font-size: 13px; font-weight: 500; color: #374151; }
                .sched-dialog-footer { display: flex; justify-content: flex-end; padding: 8px 0; }

                /* Dark mode */
                .e-dark .sched-item-name, .dark .sched-item-name { color: #f3f4f6; }
                .e-dark .sched-value-name, .dark .sched-value-name { color: #f3f4f6; }
                .e-dark .sched-item-desc, .dark .sched-item-desc { color: #9ca3af; }
                .e-dark .sched-setting-card, .dark .sched-setting-card { background: #1f2937; border-color: #374151; }
                .e-dark .sched-setting-value, .dark .sched-setting-value { color: #e5e7eb; }
                .e-dark .sched-tag-alt, .dark .sched-tag-alt { background: #1e3a5f; color: #93c5fd; }
                .e-dark .sched-tag-time, .dark .sched-tag-time { background: #14532d; color: #86efac; }
                .e-dark .sched-tag-moon, .dark .sched-tag-moon { background: #78350f; color: #fcd34d; }
                .e-dark .sched-tag-window, .dark .sched-tag-window { background: #4c1d95; color: #c4b5fd; }
            </style>
            """;

        #endregion Render
    }
}

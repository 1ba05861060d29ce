/*
 * A modal dialog that collects a scheduler configuration, a date range, an observatory, equipment
 * and a set of targets, then runs the injected scheduling algorithm and can save the sessions it
 * produced. A parent calls ShowAsync, which resets the dialog's state, builds the localized option
 * lists, shows the dialog and then awaits LoadData. LoadData fetches the lists, preselects
 * defaults and loads targets for the chosen observatory and equipment pair. Rendering switches
 * between setup, progress and result views using _isRunning and _result, and the footer follows
 * the same states. RunScheduler stamps the config id and dates onto _overrideConfig, passes it to
 * the algorithm and stores the result. SaveResults can delete existing sessions in the range, then
 * creates the new ones and reports them through OnSessionsSaved before OnClose.
 */
using System.Globalization;
using System.Linq.Expressions;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Components.Weather;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Services.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Dialog component for running the scheduling algorithm and saving results
    /// </summary>
    public class SchedulerRunDialog : ApplicationComponentBase, IDisposable
    {
        // Service injections
        [Inject]
        private ILogger<SchedulerRunDialog> _logger { get; set; } = default!;

        /// <summary>
        /// Only its ConfigurationsChanged event is used. OnInitialized subscribes to it and Dispose
        /// removes the handler, so the configuration list can refresh while the dialog is alive.
        /// </summary>
        [Inject]
        private ISchedulerConfigurationStateService ConfigStateService { get; set; } = default!;

        /// <summary>
        /// Used once in LoadData to fetch the user's per-filter moon avoidance assignments. The
        /// list is passed unchanged to the algorithm on every run.
        /// </summary>
        [Inject]
        private IMoonAvoidanceProfileApiService MoonAvoidanceService { get; set; } = default!;

        /// <summary>
        /// Supplies the equipment list. LoadData preselects its first entry, and the selection
        /// feeds both the target query and the algorithm call.
        /// </summary>
        [Inject]
        private IEquipmentApiService EquipmentService { get; set; } = default!;

        /// <summary>
        /// Supplies the user's observatories. LoadData preselects the first one, and that selection
        /// also decides whether the weather section is rendered.
        /// </summary>
        [Inject]
        private IObservatoryApiService ObservatoryService { get; set; } = default!;

        /// <summary>
        /// Used only by SaveResults. It may delete sessions by date range, observatory and
        /// equipment, and then bulk-creates the sessions from the run result.
        /// </summary>
        [Inject]
        private IScheduledSessionApiService SessionService { get; set; } = default!;

        /// <summary>
        /// Read in LoadData and again whenever the configuration state service raises
        /// ConfigurationsChanged. Each read replaces _configurations wholesale.
        /// </summary>
        [Inject]
        private ISchedulerConfigurationApiService ConfigurationService { get; set; } = default!;

        /// <summary>
        /// Targets are fetched per observatory and equipment pair, so every change to either
        /// selection triggers a new request through LoadTargetsForSelection.
        /// </summary>
        [Inject]
        private IScheduledTargetApiService TargetService { get; set; } = default!;

        /// <summary>
        /// Called once per run from RunScheduler. It receives the targets, the override
        /// configuration, the selections, the moon profiles, a progress reporter and a cancellation
        /// token.
        /// </summary>
        [Inject]
        private ISchedulingAlgorithmService SchedulingAlgorithm { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        // Parameters
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Receives the list returned by CreateSessionsAsync rather than _result.Sessions. It is
        /// invoked before OnClose, and only after a successful save.
        /// </summary>
        [Parameter]
        public EventCallback<List<ScheduledSessionDto>> OnSessionsSaved { get; set; }

        // Component state
        private bool _isVisible = false;
        /// <summary>
        /// True from the start of RunScheduler until its finally block. While set, the content
        /// shows progress, the close icon is hidden and the footer shows no buttons.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Starts true, so the configuration dropdown is disabled until the first load finishes.
        /// ShowAsync sets it back to true on every open.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Set only while SaveResults awaits the session API. It disables the Save button and
        /// switches its label to the saving text.
        /// </summary>
        private bool _saving = false;
        /// <summary>
        /// When true, every loaded target is scheduled and the per-target checkboxes are hidden.
        /// When false, only ids in _selectedTargetIds are scheduled.
        /// </summary>
        private bool _useAllTargets = true;
        /// <summary>
        /// When true, SaveResults first deletes existing sessions between _startDate and _endDate
        /// for the selected observatory and equipment, then creates the new ones.
        /// </summary>
        private bool _clearExistingSessions = true;

        // Data collections
        private List<SchedulerConfigurationDto> _configurations = new();
        /// <summary>
        /// Replaced as a whole by LoadData. The _selectedObservatory property resolves the selected
        /// id against this list.
        /// </summary>
        private List<ObservatoryDto> _observatories = new();
        private List<EquipmentDto> _equipment = new();
        private List<ScheduledTargetDto> _availableTargets = new();
        /// <summary>
        /// Loaded once per open and forwarded as-is to the algorithm. It is not filtered by
        /// observatory or equipment in this component.
        /// </summary>
        private List<UserFilterMoonAvoidanceProfileDto> _filterMoonAvoidanceProfiles = new();

        // Dropdown options
        private List<StrategyOption> _strategyOptions = new();
        /// <summary>
        /// Passed to the settings fields for the optional strategy slots. Its first entry has a
        /// null value so a slot can stay empty.
        /// </summary>
        private List<StrategyOption> _optionalStrategyOptions = new();
        /// <summary>
        /// Each entry pairs a GoalCompletionBehavior enum value with a localized label for the
        /// override fields.
        /// </summary>
        private List<BehaviorOption> _goalCompletionBehaviorOptions = new();
        /// <summary>
        /// Each entry pairs a fixed pattern key (Loop, Batch or Complete) with a localized label.
        /// The key is what ends up in FilterShootingPattern.
        /// </summary>
        private List<FilterPatternOption> _filterPatterns = new();

        // Selection state
        private HashSet<Guid> _selectedTargetIds = new();
        /// <summary>
        /// Bound two-way to the configuration dropdown. LoadData sets it to the default
        /// configuration, and ShowAsync clears it.
        /// </summary>
        private Guid? _selectedConfigId;
        /// <summary>
        /// Bound to the observatory dropdown. LoadData sets it to the first loaded observatory, or
        /// leaves it null when none exist.
        /// </summary>
        private Guid? _selectedObservatoryId;
        /// <summary>
        /// Bound to the equipment dropdown. LoadData sets it to the first loaded equipment, or
        /// leaves it null when the list is empty.
        /// </summary>
        private Guid? _selectedEquipmentId;
        /// <summary>
        /// Fallback override values used until a configuration is loaded. LoadOverridesFromConfig
        /// replaces them.
        /// </summary>
        private SchedulerConfigurationDto _overrideConfig = new()
        {
            PrimaryStrategy = TargetSelectionStrategy.PriorityFirst,
            PrioritizationMode = PrioritizationMode.UsePriority,
            FilterShootingPattern = "Loop",
            FilterBatchSize = 20,
            MaxHoursPerTargetPerNight = 0.0,
            MaxTotalHoursPerTarget = 0.0,
            MinAltitudeDegrees = 30.0,
            ImagingEfficiencyPercent = 75.0,
            MinSessionDurationMinutes = 30,
            GoalCompletionBehavior = "Stop",
            LowerPriorityTo = 90,
            UseMoonAvoidance = true
        };

        /// <summary>
        /// These initializers run once, at construction. ShowAsync reassigns the same values on
        /// every open, so the window is always counted from the day the dialog opens.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        /// <summary>
        /// The default range is one week. Example: opened on the 1st, it gives a start of the 1st
        /// and an end of the 8th.
        /// </summary>
        private DateTime _endDate = DateTime.Today.AddDays(7);
        /// <summary>
        /// Lower bound for the start picker. It keeps the start from being set before the day the
        /// dialog was opened.
        /// </summary>
        private DateTime _minStartDate = DateTime.Today;
        /// <summary>
        /// Upper bound for the start picker: seven days after the open day.
        /// </summary>
        private DateTime _maxStartDate = DateTime.Today.AddDays(7);
        /// <summary>
        /// Computed on each render, so the end picker's lower bound always follows the current
        /// start date.
        /// </summary>
        private DateTime _minEndDate => _startDate.AddDays(1);
        /// <summary>
        /// Upper bound for the end picker. The lower bound comes from _minEndDate, which follows
        /// the start date.
        /// </summary>
        private DateTime _maxEndDate = DateTime.Today.AddDays(7);

        // Progress and results
        private SchedulerProgress? _progress;
        /// <summary>
        /// Null during setup and during a run. Once it is set, by the service or by the catch
        /// block, the result view and the Close/Save footer take over.
        /// </summary>
        private SchedulerRunResult? _result;
        /// <summary>
        /// A new source is created for each run and disposed in RunScheduler's finally block. The
        /// field keeps the disposed instance afterwards.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        // Computed properties
        private SchedulerConfigurationDto? _selectedConfig => 
            _configurations.FirstOrDefault(c => c.Id == _selectedConfigId);
        
        /// <summary>
        /// Resolved with a linear search on each access. It yields null when no id is selected or
        /// when the id is no longer in the loaded list.
        /// </summary>
        private ObservatoryDto? _selectedObservatory => 
            _observatories.FirstOrDefault(o => o.Id == _selectedObservatoryId);

        /// <summary>
        /// Like the observatory lookup, this returns null both for no selection and for an id
        /// missing from _equipment. CanRunScheduler treats both cases the same way.
        /// </summary>
        private EquipmentDto? _selectedEquipment => 
            _equipment.FirstOrDefault(e => e.Id == _selectedEquipmentId);

        // Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The Syncfusion dialog wraps all the content. Its visibility is driven entirely by
            // _isVisible.
            builder.OpenComponent<SfDialog>(0);
            // Modal, so the page behind the dialog cannot be used while the dialog is open.
            builder.AddComponentParameter(1, "IsModal", true);
            builder.AddComponentParameter(2, "Width", "1100px");
            // The close icon is hidden while the scheduler runs, so the dialog cannot be dismissed
            // through it mid-run.
            builder.AddComponentParameter(3, "ShowCloseIcon", !_isRunning);
            // ShowAsync sets _isVisible to true, while SaveResults and OnCancel set it to false
            // before raising OnClose.
            builder.AddComponentParameter(4, "Visible", _isVisible);
            // Keeps _isVisible in sync when the dialog closes itself, for example from its own
            // close icon.
            builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isVisible = value));
            // The dialog's content is given as a DialogTemplates child that holds separate header,
            // content and footer fragments.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(0);
                // The method groups become RenderFragments that run again on every render, so each
                // section always reflects the current fields.
                dialog.AddComponentParameter(1, "Header", (RenderFragment)RenderHeader);
                dialog.AddComponentParameter(2, "Content", (RenderFragment)RenderContent);
                dialog.AddComponentParameter(3, "FooterTemplate", (RenderFragment)RenderFooter);
                dialog.CloseComponent();
                // An empty DialogButtons child is added alongside the templates, with no
                // parameters.
                dialog.OpenComponent<DialogButtons>(4);
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-3");
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "font-semibold leading-normal mb-0.5");
            // The localized title string is looked up on each render through the injected
            // localizer.
            builder.AddContent(4, localizer["RunScheduler"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Hosts whichever of the setup, progress or result views matches the current state inside
        /// a padded container.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-4");
            // Exactly one of three views is shown: setup before a run, progress during it, and the
            // result afterwards. The separate region sequence numbers keep the diff stable when
            // the view switches.
            if (!_isRunning && _result == null)
            {
                builder.OpenRegion(2);
                RenderSetup(builder);
                builder.CloseRegion();
            }
            else if (_isRunning)
            {
                // Running takes priority here: while _isRunning is true this branch is chosen no
                // matter what _result holds.
                builder.OpenRegion(3);
                RenderProgress(builder);
                builder.CloseRegion();
            }
            else if (_result != null)
            {
                builder.OpenRegion(4);
                RenderResult(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the setup form. Only the configuration dropdown is always rendered; the other
        /// fields depend on a resolved configuration.
        /// </summary>
        private void RenderSetup(RenderTreeBuilder builder)
        {
            // Configuration selection
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-4");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "e-form-label");
            builder.AddContent(4, localizer["Configuration"].Value);
            builder.CloseElement();
            // The Value, ValueChanged and ValueExpression parameters together form the same
            // two-way binding that @bind-Value would generate.
            builder.OpenComponent<SfDropDownList<Guid?, SchedulerConfigurationDto>>(5);
            builder.AddComponentParameter(6, "DataSource", _configurations);
            // The dropdown stays disabled while _loading is true, so a choice cannot race with
            // LoadData setting the default.
            builder.AddComponentParameter(7, "Enabled", !_loading);
            builder.AddComponentParameter(8, "Placeholder", localizer["SelectConfiguration"].Value);
            builder.AddComponentParameter(9, "Value", _selectedConfigId);
            // Stores the chosen id. The ValueChange event registered below then reloads the
            // override fields from the matching configuration.
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedConfigId = value));
            // The expression identifies the bound field for the component, in the same way the
            // binding syntax supplies it.
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedConfigId));
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(dropDown =>
            {
                dropDown.OpenComponent<DropDownListFieldSettings>(0);
                // Maps the dropdown's value and text onto the DTO's Id and Name properties.
                dropDown.AddComponentParameter(1, "Value", "Id");
                dropDown.AddComponentParameter(2, "Text", "Name");
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListTemplates<SchedulerConfigurationDto>>(3);
                dropDown.AddComponentParameter(4, "ItemTemplate", (RenderFragment<SchedulerConfigurationDto>)(config => item =>
                {
                    item.OpenElement(0, "span");
                    item.AddContent(1, config.Name);
                    item.AddContent(2, " ");
                    // Only default configurations get the marker. Example: a default named Nightly
                    // is listed as "Nightly (Default)", and others show only their name and a
                    // trailing space.
                    item.AddContent(3, config.IsDefault ? $"({localizer["Default"]})" : "");
                    item.CloseElement();
                }));
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListEvents<Guid?, SchedulerConfigurationDto>>(5);
                // OnConfigurationChanged runs when the user changes the selection and copies that
                // configuration's settings into _overrideConfig.
                dropDown.AddComponentParameter(6, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, SchedulerConfigurationDto>>(this, OnConfigurationChanged));
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The remaining setup fields appear only once a configuration is chosen.
            // CanRunScheduler also requires one.
            if (_selectedConfig == null)
                return;

            // Date range
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "grid grid-cols-2 gap-4 mb-4");
            builder.OpenElement(15, "div");
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "e-form-label");
            builder.AddContent(18, localizer["StartDate"].Value);
            builder.AddContent(19, " ");
            // AddMarkupContent inserts the fixed HTML as-is, marking the field as required.
            builder.AddMarkupContent(20, "<span class=\"text-red-600\">*</span>");
            builder.CloseElement();
            builder.OpenComponent<SfDatePicker<DateTime>>(21);
            // The start date can range from the open day to seven days later.
            builder.AddComponentParameter(22, "Min", _minStartDate);
            builder.AddComponentParameter(23, "Max", _maxStartDate);
            builder.AddComponentParameter(24, "CssClass", "e-outline");
            builder.AddComponentParameter(25, "Value", _startDate);
            // Updates _startDate first. The ValueChange event registered below then uses the new
            // value to push the end date forward if needed.
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => _startDate = value));
            builder.AddComponentParameter(27, "ValueExpression", (Expression<Func<DateTime>>)(() => _startDate));
            builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(picker =>
            {
                picker.OpenComponent<DatePickerEvents<DateTime>>(0);
                // OnStartDateChanged ignores its arguments and reads _startDate, which
                // ValueChanged has already updated.
                picker.AddComponentParameter(1, "ValueChange", EventCallback.Factory.Create<ChangedEventArgs<DateTime>>(this, OnStartDateChanged));
                picker.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.OpenElement(30, "label");
            builder.AddAttribute(31, "class", "e-form-label");
            builder.AddContent(32, localizer["EndDate"].Value);
            builder.AddContent(33, " ");
            builder.AddMarkupContent(34, "<span class=\"text-red-600\">*</span>");
            builder.CloseElement();
            builder.OpenComponent<SfDatePicker<DateTime>>(35);
            // Re-evaluated on every render from the current start date. Example: a start of the
            // 3rd gives an end minimum of the 4th.
            builder.AddComponentParameter(36, "Min", _minEndDate);
            builder.AddComponentParameter(37, "Max", _maxEndDate);
            builder.AddComponentParameter(38, "CssClass", "e-outline");
            builder.AddComponentParameter(39, "Value", _endDate);
            builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => _endDate = value));
            builder.AddComponentParameter(41, "ValueExpression", (Expression<Func<DateTime>>)(() => _endDate));
            // The end picker has only the two-way binding and no change handler. It cannot affect
            // the start date.
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Observatory and equipment
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "grid grid-cols-2 gap-4 mb-4");
            builder.OpenElement(44, "div");
            builder.OpenElement(45, "label");
            builder.AddAttribute(46, "class", "e-form-label");
            builder.AddContent(47, localizer["Observatory"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(48);
            // Filled by LoadData. The first entry is preselected when the list is not empty.
            builder.AddComponentParameter(49, "DataSource", _observatories);
            builder.AddComponentParameter(50, "Placeholder", localizer["SelectObservatory"].Value);
            builder.AddComponentParameter(51, "Value", _selectedObservatoryId);
            // Stores the id. The ValueChange handler then reloads targets for the new observatory
            // and equipment pair.
            builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedObservatoryId = value));
            builder.AddComponentParameter(53, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedObservatoryId));
            builder.AddComponentParameter(54, "ChildContent", (RenderFragment)(dropDown =>
            {
                dropDown.OpenComponent<DropDownListFieldSettings>(0);
                dropDown.AddComponentParameter(1, "Value", "Id");
                dropDown.AddComponentParameter(2, "Text", "Name");
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListEvents<Guid?, ObservatoryDto>>(3);
                // Switching observatory refetches targets. The current target checkboxes are kept,
                // and ids missing from the new list are dropped only at run time.
                dropDown.AddComponentParameter(4, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, ObservatoryDto>>(this, OnObservatoryChanged));
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(55, "div");
            builder.OpenElement(56, "label");
            builder.AddAttribute(57, "class", "e-form-label");
            builder.AddContent(58, localizer["Equipment"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(59);
            builder.AddComponentParameter(60, "DataSource", _equipment);
            builder.AddComponentParameter(61, "Placeholder", localizer["SelectEquipment"].Value);
            builder.AddComponentParameter(62, "Value", _selectedEquipmentId);
            // Stores the equipment id before OnEquipmentChanged reloads the target list.
            builder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedEquipmentId = value));
            builder.AddComponentParameter(64, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedEquipmentId));
            builder.AddComponentParameter(65, "ChildContent", (RenderFragment)(dropDown =>
            {
                dropDown.OpenComponent<DropDownListFieldSettings>(0);
                dropDown.AddComponentParameter(1, "Value", "Id");
                // The equipment DTO shows its NameOfEquipment property as the dropdown text,
                // unlike the other dropdowns, which use Name.
                dropDown.AddComponentParameter(2, "Text", "NameOfEquipment");
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListEvents<Guid?, EquipmentDto>>(3);
                // A change of equipment also reloads targets, because targets are queried per
                // observatory and equipment pair.
                dropDown.AddComponentParameter(4, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, EquipmentDto>>(this, OnEquipmentChanged));
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Advanced settings override
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "mb-4");
            // The override settings sit in an accordion that starts collapsed.
            builder.OpenComponent<SfAccordion>(68);
            builder.AddComponentParameter(69, "ChildContent", (RenderFragment)(accordion =>
            {
                accordion.OpenComponent<AccordionItems>(0);
                accordion.AddComponentParameter(1, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<AccordionItem>(0);
                    items.AddComponentParameter(1, "Expanded", false);
                    items.AddComponentParameter(2, "HeaderTemplate", (RenderFragment)(header =>
                    {
                        header.OpenElement(0, "div");
                        header.AddAttribute(1, "class", "flex items-center");
                        header.AddMarkupContent(2, "<i class=\"bi bi-gear mr-2\"></i>");
                        header.OpenElement(3, "span");
                        header.AddContent(4, localizer["AdvancedSettingsOverride"].Value);
                        header.CloseElement();
                        header.CloseElement();
                    }));
                    items.AddComponentParameter(3, "ContentTemplate", (RenderFragment)(content =>
                    {
                        content.OpenElement(0, "div");
                        content.AddAttribute(1, "class", "p-3");
                        content.OpenElement(2, "div");
                        content.AddAttribute(3, "class", "flex justify-between items-center mb-3");
                        content.OpenElement(4, "span");
                        content.AddAttribute(5, "class", "text-sm text-gray-600 dark:text-gray-400");
                        content.AddContent(6, localizer["OverrideSettingsDescription"].Value);
                        content.CloseElement();
                        content.OpenComponent<SfButton>(7);
                        content.AddComponentParameter(8, "IconCss", "e-icons e-reset");
                        content.AddComponentParameter(9, "CssClass", "e-small");
                        // ResetOverrides copies the selected configuration's settings back over
                        // any edits. It does nothing when no configuration resolves.
                        content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetOverrides));
                        content.AddComponentParameter(11, "Content", localizer["ResetToConfigDefaults"].Value);
                        content.CloseComponent();
                        content.CloseElement();
                        content.OpenComponent<SchedulerConfigurationFields>(12);
                        // The fields component receives _overrideConfig, the same object
                        // RunScheduler later stamps with the config id and dates and sends to the
                        // algorithm.
                        content.AddComponentParameter(13, "Config", _overrideConfig);
                        // The option lists built in InitializeDropdownOptions are passed in, so
                        // the labels match the culture that was active when the dialog opened.
                        content.AddComponentParameter(14, "StrategyOptions", _strategyOptions);
                        content.AddComponentParameter(15, "OptionalStrategyOptions", _optionalStrategyOptions);
                        content.AddComponentParameter(16, "GoalCompletionBehaviorOptions", _goalCompletionBehaviorOptions);
                        content.AddComponentParameter(17, "FilterPatterns", _filterPatterns);
                        content.AddComponentParameter(18, "IsCompact", true);
                        content.CloseComponent();
                        content.CloseElement();
                    }));
                    items.CloseComponent();
                }));
                accordion.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Weather forecast
            if (_selectedObservatory != null)
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "mb-4");
                builder.OpenComponent<SfAccordion>(72);
                builder.AddComponentParameter(73, "ChildContent", (RenderFragment)(accordion =>
                {
                    accordion.OpenComponent<AccordionItems>(0);
                    accordion.AddComponentParameter(1, "ChildContent", (RenderFragment)(items =>
                    {
                        items.OpenComponent<AccordionItem>(0);
                        items.AddComponentParameter(1, "Expanded", false);
                        items.AddComponentParameter(2, "HeaderTemplate", (RenderFragment)(header =>
                        {
                            header.OpenElement(0, "div");
                            header.AddAttribute(1, "class", "flex items-center");
                            header.AddMarkupContent(2, "<i class=\"bi bi-cloud-sun mr-2\"></i>");
                            header.OpenElement(3, "span");
                            header.AddContent(4, localizer["WeatherForecast"].Value);
                            header.CloseElement();
                            header.CloseElement();
                        }));
                        items.AddComponentParameter(3, "ContentTemplate", (RenderFragment)(content =>
                        {
                            // The forecast card is created only after the section is first
                            // expanded, so no weather request is made for users who never open it.
                            // Once set, the flag is never cleared.
                            if (_weatherExpanded)
                            {
                                content.OpenComponent<WeatherForecastCard>(0);
                                content.AddComponentParameter(1, "Observatory", _selectedObservatory);
                                // The forecast card is asked for seven days, the same length as
                                // the default scheduling window.
                                content.AddComponentParameter(2, "Days", 7);
                                content.CloseComponent();
                            }
                        }));
                        items.CloseComponent();
                    }));
                    accordion.CloseComponent();
                    accordion.OpenComponent<AccordionEvents>(2);
                    // Each expand or collapse of this accordion calls OnWeatherAccordionExpanded,
                    // which acts only on expansion.
                    accordion.AddComponentParameter(3, "Expanded", EventCallback.Factory.Create<ExpandedEventArgs>(this, OnWeatherAccordionExpanded));
                    accordion.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Target selection
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "mb-4");
            builder.OpenElement(76, "label");
            builder.AddAttribute(77, "class", "e-form-label mb-2");
            builder.AddContent(78, localizer["TargetSelection"].Value);
            builder.CloseElement();
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "flex flex-col gap-2");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "flex items-center");
            // This checkbox switches between scheduling all loaded targets and choosing them one
            // by one.
            builder.OpenComponent<SfCheckBox<bool>>(83);
            builder.AddComponentParameter(84, "CssClass", "e-small");
            builder.AddComponentParameter(85, "Checked", _useAllTargets);
            // Changing the value causes a re-render, which shows or hides the hint and the
            // per-target list.
            builder.AddComponentParameter(86, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _useAllTargets = value));
            builder.AddComponentParameter(87, "CheckedExpression", (Expression<Func<bool>>)(() => _useAllTargets));
            builder.CloseComponent();
            builder.OpenElement(88, "label");
            builder.AddAttribute(89, "class", "ml-2 text-sm text-gray-700 dark:text-gray-300");
            builder.AddContent(90, localizer["AllActiveTargetsWithIncompleteGoals"].Value);
            builder.CloseElement();
            builder.CloseElement();
            if (!_useAllTargets)
            {
                builder.OpenElement(91, "p");
                builder.AddAttribute(92, "class", "text-sm text-gray-600 dark:text-gray-400 ml-6");
                builder.AddContent(93, localizer["SelectSpecificTargetsBelow"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (!_useAllTargets)
            {
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "mb-4");
                builder.OpenElement(96, "label");
                builder.AddAttribute(97, "class", "e-form-label");
                builder.AddContent(98, localizer["SelectTargets"].Value);
                builder.CloseElement();
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "max-h-48 overflow-y-auto border border-gray-300 dark:border-gray-600 rounded-lg p-3 bg-white dark:bg-gray-800");
                // One checkbox row per loaded target. The list is rebuilt whenever
                // _availableTargets is replaced by a target reload.
                foreach (var target in _availableTargets)
                {
                    var targetId = target.Id;
                    // Read at render time, so after a toggle the next render shows the updated
                    // state.
                    var isSelected = _selectedTargetIds.Contains(targetId);
                    builder.OpenElement(101, "div");
                    builder.AddAttribute(102, "class", "flex items-center mb-2");
                    builder.OpenComponent<SfCheckBox<bool>>(103);
                    builder.AddComponentParameter(104, "Checked", isSelected);
                    // The id is copied into a local so each checkbox's lambda captures its own
                    // target rather than the loop variable. Clicking flips membership instead of
                    // reading the new checked value.
                    builder.AddComponentParameter(105, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, _ => ToggleTarget(targetId)));
                    builder.AddComponentParameter(106, "CssClass", "e-small");
                    builder.CloseComponent();
                    builder.OpenElement(107, "label");
                    builder.AddAttribute(108, "class", "ml-2 text-sm text-gray-700 dark:text-gray-300");
                    builder.AddContent(109, target.Name);
                    builder.AddContent(110, " (");
                    // Shown with no decimals. Example: a completion of 66.6 is shown as "67%
                    // complete".
                    builder.AddContent(111, target.CompletionPercentage.ToString("F0"));
                    builder.AddContent(112, "% complete)");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Clear existing sessions option
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "flex items-center mb-4");
            builder.OpenComponent<SfCheckBox<bool>>(115);
            builder.AddComponentParameter(116, "CssClass", "e-small");
            builder.AddComponentParameter(117, "Checked", _clearExistingSessions);
            builder.AddComponentParameter(118, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _clearExistingSessions = value));
            builder.AddComponentParameter(119, "CheckedExpression", (Expression<Func<bool>>)(() => _clearExistingSessions));
            builder.CloseComponent();
            builder.OpenElement(120, "label");
            builder.AddAttribute(121, "class", "ml-2 text-sm text-gray-700 dark:text-gray-300");
            builder.AddContent(122, localizer["ClearExistingSessionsBeforeScheduling"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shown only while the run is in progress. It displays the current activity, the night
        /// counter, a progress bar and the sessions generated so far.
        /// </summary>
        private void RenderProgress(RenderTreeBuilder builder)
        {
            // Computed once per render, then used for both the bar's CSS width and its rounded
            // label.
            var percentage = GetProgressPercentage();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-center");
            builder.AddMarkupContent(2, "<div class=\"spinner spinner-xl mb-4\"></div>");
            builder.OpenElement(3, "h5");
            builder.AddAttribute(4, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-2");
            // Before the first report arrives _progress is null, so this and the other progress
            // slots render as empty text.
            builder.AddContent(5, _progress?.CurrentActivity);
            builder.CloseElement();
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "text-sm text-gray-600 dark:text-gray-400 mb-4");
            builder.AddContent(8, localizer["Night"].Value);
            builder.AddContent(9, " ");
            builder.AddContent(10, _progress?.CurrentNight);
            builder.AddContent(11, " ");
            builder.AddContent(12, localizer["Of"].Value);
            builder.AddContent(13, " ");
            builder.AddContent(14, _progress?.TotalNights);
            builder.AddContent(15, " (");
            // The current night's date is shown in the short date format of the current culture.
            builder.AddContent(16, _progress?.CurrentDate.ToShortDateString());
            builder.AddContent(17, ")");
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "w-full bg-gray-200 dark:bg-gray-700 rounded-full h-6 mb-4");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "bg-blue-600 h-6 rounded-full flex items-center justify-center text-white text-sm font-medium transition-all duration-300");
            // Invariant culture keeps the decimal point a dot in the CSS width. A comma, as some
            // cultures would produce, makes the style invalid.
            builder.AddAttribute(22, "style", "width: " + percentage.ToString(CultureInfo.InvariantCulture) + "%");
            // The label is rounded to a whole number while the width keeps full precision.
            // Example: about 33.33 is shown as "33".
            builder.AddContent(23, percentage.ToString("F0"));
            builder.AddContent(24, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "text-sm text-gray-700 dark:text-gray-300");
            builder.OpenElement(27, "strong");
            builder.AddAttribute(28, "class", "text-gray-900 dark:text-white");
            // A running count taken from the latest report, not from _result.
            builder.AddContent(29, _progress?.SessionsGenerated);
            builder.CloseElement();
            builder.AddContent(30, " ");
            builder.AddContent(31, localizer["SessionsGeneratedSoFar"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders either the error box or the success view with statistics, filter counts and
        /// per-target hours.
        /// </summary>
        private void RenderResult(RenderTreeBuilder builder)
        {
            // A failed result shows only the error message. Statistics are read only on success.
            if (!_result!.Success)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded-lg p-3");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "flex items-center text-red-800 dark:text-red-200");
                builder.AddMarkupContent(4, "<i class=\"bi bi-exclamation-triangle mr-2\"></i>");
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "font-medium");
                builder.AddContent(7, localizer["Error"].Value);
                builder.AddContent(8, ": ");
                builder.AddContent(9, _result.ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Statistics are read only on the success path, after the early return for failed
            // results.
            var statistics = _result.Statistics;

            // Success banner
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "bg-green-50 dark:bg-green-900/20 border border-green-200 dark:border-green-800 rounded-lg p-3 mb-4");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex items-center text-green-800 dark:text-green-200");
            builder.AddMarkupContent(14, "<i class=\"bi bi-check-circle mr-2\"></i>");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "font-medium");
            builder.AddContent(17, localizer["SchedulerCompletedSuccessfully"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Statistics cards
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid grid-cols-4 gap-3 mb-4");
            // Each card gets its own region sequence, from 20 to 23, so the four calls do not
            // clash inside the grid.
            RenderStatCard(builder, 20, statistics.TotalSessions.ToString(), localizer["TotalSessions"].Value);
            // Hours are shown with one decimal. Example: 12.34 becomes "12.3h".
            RenderStatCard(builder, 21, statistics.TotalPlannedHours.ToString("F1") + "h", localizer["TotalHours"].Value);
            RenderStatCard(builder, 22, statistics.TargetsScheduled.ToString(), localizer["Targets"].Value);
            RenderStatCard(builder, 23, statistics.TotalNights.ToString(), "Nights");
            builder.CloseElement();

            // Sessions by filter
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "bg-white dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-700 mb-4");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "px-4 py-3 border-b border-gray-200 dark:border-gray-700");
            builder.OpenElement(28, "h6");
            builder.AddAttribute(29, "class", "text-base font-semibold text-gray-900 dark:text-white mb-0");
            builder.AddContent(30, localizer["SessionsByFilter"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "p-4");
            // One row per filter key with its session count, in the order the dictionary returns
            // them.
            foreach (var filterEntry in statistics.SessionsByFilter)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "flex justify-between mb-2 text-sm");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "text-gray-700 dark:text-gray-300");
                builder.OpenElement(37, "strong");
                builder.AddContent(38, filterEntry.Key);
                builder.AddContent(39, ":");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "text-gray-900 dark:text-white");
                builder.AddContent(42, filterEntry.Value);
                builder.AddContent(43, " ");
                builder.AddContent(44, localizer["Sessions"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Time by target
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "bg-white dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-700");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "px-4 py-3 border-b border-gray-200 dark:border-gray-700");
            builder.OpenElement(49, "h6");
            builder.AddAttribute(50, "class", "text-base font-semibold text-gray-900 dark:text-white mb-0");
            builder.AddContent(51, localizer["TimeByTarget"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "p-4 max-h-48 overflow-y-auto");
            // Targets are listed with the most hours first.
            foreach (var targetEntry in statistics.TimeByTarget.OrderByDescending(x => x.Value))
            {
                // Statistics are keyed by target id. A target missing from the loaded list is
                // shown as unknown instead of failing.
                var target = _availableTargets.FirstOrDefault(t => t.Id == targetEntry.Key);
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "flex justify-between mb-2 text-sm");
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "text-gray-700 dark:text-gray-300");
                builder.OpenElement(58, "strong");
                builder.AddContent(59, target?.Name ?? localizer["Unknown"].Value);
                builder.AddContent(60, ":");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "text-gray-900 dark:text-white");
                // Hours per target with one decimal, followed by "h".
                builder.AddContent(63, targetEntry.Value.ToString("F1"));
                builder.AddContent(64, "h");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string value, string label)
        {
            // A region gives each card its own sequence space. This lets the same 0..7 numbers be
            // reused for all four cards without colliding.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg p-4 text-center border border-gray-200 dark:border-gray-700");
            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "text-2xl font-bold text-gray-900 dark:text-white");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "text-sm text-gray-600 dark:text-gray-400");
            builder.AddContent(7, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the footer buttons for the current state. Nothing is rendered inside the
        /// container while a run is in progress.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-end gap-2");
            // The footer follows the same three states as the content: Cancel and Run in setup, no
            // buttons while running, and Close plus Save afterwards. Save appears only on success.
            if (!_isRunning && _result == null)
            {
                builder.OpenComponent<SfButton>(2);
                builder.AddComponentParameter(3, "Content", localizer["Cancel"].Value);
                builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                builder.CloseComponent();
                builder.OpenComponent<SfButton>(5);
                builder.AddComponentParameter(6, "Content", localizer["RunScheduler"].Value);
                builder.AddComponentParameter(7, "IsPrimary", true);
                // Re-evaluated on every render, so the Run button enables as soon as the
                // selections become valid.
                builder.AddComponentParameter(8, "Disabled", !CanRunScheduler());
                builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunScheduler));
                builder.AddComponentParameter(10, "IconCss", "e-icons e-play");
                builder.CloseComponent();
            }
            else if (_result != null)
            {
                builder.OpenComponent<SfButton>(11);
                builder.AddComponentParameter(12, "Content", localizer["Close"].Value);
                // Close reuses OnCancel. That handler tries to cancel a run, but after a run its
                // source is already disposed.
                builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                builder.CloseComponent();
                if (_result.Success)
                {
                    builder.OpenComponent<SfButton>(14);
                    // The label switches to the saving text while _saving is true.
                    builder.AddComponentParameter(15, "Content", _saving ? localizer["Saving"].Value : localizer["SaveSessions"].Value);
                    builder.AddComponentParameter(16, "IsPrimary", true);
                    builder.AddComponentParameter(17, "Disabled", _saving);
                    // SaveResults checks the result again itself, even though this button exists
                    // only for successful results.
                    builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveResults));
                    builder.AddComponentParameter(19, "IconCss", "e-icons e-save");
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();
        }

        // Public methods
        public async Task ShowAsync()
        {
            // Resets every field to its defaults so reopening the dialog never shows the
            // selections or result from the previous run.
            _loading = true;
            _isRunning = false;
            _saving = false;
            _useAllTargets = true;
            _clearExistingSessions = true;
            _selectedConfigId = null;
            _selectedObservatoryId = null;
            _selectedEquipmentId = null;
            // Clearing the set stops ids from a previous open from being treated as selected.
            _selectedTargetIds.Clear();
            _startDate = DateTime.Today;
            _endDate = DateTime.Today.AddDays(7);
            _minStartDate = DateTime.Today;
            _maxStartDate = DateTime.Today.AddDays(7);
            _maxEndDate = DateTime.Today.AddDays(7);
            // With _result null and _isRunning false, the content opens in the setup view.
            _result = null;
            
            // Built before the dialog is shown, so the override fields have their option lists on
            // the first render.
            InitializeDropdownOptions();
            
            
            // The dialog is shown before loading finishes, with the configuration dropdown
            // disabled while _loading is true.
            _isVisible = true;
            // This render shows the dialog with the configuration dropdown disabled while the data
            // loads.
            StateHasChanged();

            // LoadData clears _loading itself in its finally block. Clearing it again here,
            // followed by a render, is what the user sees as loading complete.
            await LoadData();
            _loading = false;
            // This render shows the loaded lists, the default selections and the targets.
            StateHasChanged();
        }

        /// <summary>
        /// Rebuilt on each open so the display names follow the current culture. The stored values
        /// stay enum members or fixed pattern keys.
        /// </summary>
        private void InitializeDropdownOptions()
        {
            // Strategy options for dropdowns (using localized display names but enum values)
            _strategyOptions = new List<StrategyOption>
            {
                new() { Value = TargetSelectionStrategy.PriorityFirst, DisplayName = localizer["Strategy_PriorityFirst"] },
                new() { Value = TargetSelectionStrategy.AltitudeFirst, DisplayName = localizer["Strategy_AltitudeFirst"] },
                new() { Value = TargetSelectionStrategy.TimeFirst, DisplayName = localizer["Strategy_TimeFirst"] },
                new() { Value = TargetSelectionStrategy.HighestTimeFirst, DisplayName = localizer["Strategy_HighestTimeFirst"] },
                new() { Value = TargetSelectionStrategy.MoonAvoidanceFirst, DisplayName = localizer["Strategy_MoonAvoidanceFirst"] },
                new() { Value = TargetSelectionStrategy.HighestCompletionFirst, DisplayName = "Highest Completion First" }
            };
            
            // The same list as the primary strategies, with a leading empty choice so the
            // secondary and tertiary strategies can be left unset.
            _optionalStrategyOptions = new List<StrategyOption>
            {
                new() { Value = null, DisplayName = localizer["None"] },
                new() { Value = TargetSelectionStrategy.PriorityFirst, DisplayName = localizer["Strategy_PriorityFirst"] },
                new() { Value = TargetSelectionStrategy.AltitudeFirst, DisplayName = localizer["Strategy_AltitudeFirst"] },
                new() { Value = TargetSelectionStrategy.TimeFirst, DisplayName = localizer["Strategy_TimeFirst"] },
                new() { Value = TargetSelectionStrategy.HighestTimeFirst, DisplayName = localizer["Strategy_HighestTimeFirst"] },
                new() { Value = TargetSelectionStrategy.MoonAvoidanceFirst, DisplayName = localizer["Strategy_MoonAvoidanceFirst"] },
                new() { Value = TargetSelectionStrategy.HighestCompletionFirst, DisplayName = "Highest Completion First" }
            };
            
            // GoalCompletionBehavior options
            _goalCompletionBehaviorOptions = new List<BehaviorOption>
            {
                new() { Value = GoalCompletionBehavior.Stop, DisplayName = localizer["Behavior_Stop"] },
                new() { Value = GoalCompletionBehavior.LowerPriority, DisplayName = localizer["Behavior_LowerPriority"] },
                new() { Value = GoalCompletionBehavior.Continue, DisplayName = localizer["Behavior_Continue"] }
            };
            
            // Filter shooting patterns
            _filterPatterns = new List<FilterPatternOption>
            {
                new() { Value = "Loop", DisplayName = localizer["FilterPattern_Parallel"] },
                new() { Value = "Batch", DisplayName = localizer["FilterPattern_Batch"] },
                new() { Value = "Complete", DisplayName = localizer["FilterPattern_Sequential"] }
            };
        }

        // Data loading
        private async Task LoadData()
        {
            // LoadData sets the flag itself, so it does not depend on its caller having done so.
            _loading = true;
            // There is no catch block. A failing service call propagates out of LoadData and
            // ShowAsync, but finally still clears _loading.
            try
            {
                // Load configurations
                _configurations = await ConfigurationService.GetConfigurationsAsync();
                
                // Load observatories and equipment
                _observatories = (await ObservatoryService.GetUserObservatoriesAsync()).ToList();
                // ToList materializes the service result into the List the dropdowns use as their
                // data source.
                _equipment = (await EquipmentService.GetAllEquipmentAsync()).ToList();
                // Loaded with the other lists so every run can reuse them without another request.
                _filterMoonAvoidanceProfiles = await MoonAvoidanceService.GetUserFilterAssignmentsAsync();
                
                // Set defaults
                var defaultConfig = _configurations.FirstOrDefault(c => c.IsDefault);
                // Without a default configuration nothing is selected. _overrideConfig is not
                // reset by ShowAsync, so it keeps the last loaded values, or its initializer
                // values on the first open.
                if (defaultConfig != null)
                {
                    _selectedConfigId = defaultConfig.Id;
                    // Copies the default configuration's settings into the override fields, the
                    // same way a manual selection does.
                    LoadOverridesFromConfig(defaultConfig);
                }
                
                // Preselects the first observatory and the first piece of equipment so targets can
                // be loaded straight away. Empty lists leave the selection null.
                if (_observatories.Any())
                    _selectedObservatoryId = _observatories.First().Id;
                
                if (_equipment.Any())
                    _selectedEquipmentId = _equipment.First().Id;
                
                // Load targets for selected observatory and equipment
                await LoadTargetsForSelection();
            }
            finally
            {
                // Always cleared, even when a service call throws, so the dropdown is not left
                // disabled.
                _loading = false;
            }
        }

        /// <summary>
        /// Called from LoadData and from both dropdown change handlers. It is the only place that
        /// replaces _availableTargets.
        /// </summary>
        private async Task LoadTargetsForSelection()
        {
            // Targets depend on both the observatory and the equipment. When either is missing,
            // the list is emptied rather than left holding a stale one.
            if (_selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue)
            {
                // Only the observatory and equipment ids are sent. Date range and configuration
                // play no part in which targets are returned.
                _availableTargets = await TargetService.GetTargetsForSchedulingAsync(
                    _selectedObservatoryId.Value, _selectedEquipmentId.Value);
                
                // Structured logging with the count and the two ids as named values.
                _logger.LogInformation("Loaded {Count} targets for observatory {ObsId} and equipment {EqId}", 
                    _availableTargets.Count, _selectedObservatoryId, _selectedEquipmentId);
            }
            else
            {
                // A fresh empty list. With no targets and "all targets" on, a run can still start
                // with nothing to schedule.
                _availableTargets = new List<ScheduledTargetDto>();
            }
            
            // The re-render is requested here because this method runs from event handlers and
            // from LoadData.
            StateHasChanged();
        }

        // Validation
        private bool CanRunScheduler()
        {
            // Running requires a configuration, an observatory and equipment that all resolve from
            // the loaded lists. When specific targets are chosen, at least one must be selected.
            if (_selectedConfig == null || _selectedObservatory == null || _selectedEquipment == null)
                return false;

            // An empty manual selection blocks the run. With "all targets" on, an empty target
            // list is still allowed.
            if (!_useAllTargets && !_selectedTargetIds.Any())
                return false;

            // A true result also enables the Run button, because RenderFooter binds Disabled to
            // the negation of this check.
            return true;
        }

        // Event handlers
        private void ToggleTarget(Guid targetId)
        {
            // Selection is a set, so toggling a target never creates duplicates.
            if (_selectedTargetIds.Contains(targetId))
                _selectedTargetIds.Remove(targetId);
            else
                _selectedTargetIds.Add(targetId);
        }

        /// <summary>
        /// Runs after ValueChanged has updated _startDate. The event arguments are not read.
        /// </summary>
        private void OnStartDateChanged(ChangedEventArgs<DateTime> args)
        {
            // Keeps the end date at least one day after the start, matching _minEndDate. Example:
            // start moved to the 10th while the end is the 9th sets the end to the 11th.
            if (_endDate <= _startDate)
                _endDate = _startDate.AddDays(1);
            // Re-renders so the end picker shows both the adjusted value and the new minimum.
            StateHasChanged();
        }

        private async Task OnObservatoryChanged(ChangeEventArgs<Guid?, ObservatoryDto> args)
        {
            // Reloads targets for the new observatory. Manual selections are not cleared here.
            await LoadTargetsForSelection();
        }

        private async Task OnEquipmentChanged(ChangeEventArgs<Guid?, EquipmentDto> args)
        {
            // Same reload as for the observatory, driven by the equipment dropdown.
            await LoadTargetsForSelection();
        }

        /// <summary>
        /// Runs a single scheduling pass with the current selections and stores the outcome in
        /// _result for the result view.
        /// </summary>
        private async Task RunScheduler()
        {
            // Checked again here because the handler can fire without going through the footer
            // button's Disabled state.
            if (!CanRunScheduler())
                return;

            // Set before the first await, so the render after the handler yields shows the
            // progress view and hides the setup.
            _isRunning = true;
            // Each run gets its own source. OnCancel uses it to cancel a run that is still in
            // progress.
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Manual selection keeps only ids that are still in the loaded target list. Ids
                // selected under a previous observatory or equipment are dropped.
                var targetsToSchedule = _useAllTargets 
                    ? _availableTargets 
                    : _availableTargets.Where(t => _selectedTargetIds.Contains(t.Id)).ToList();

                // Create progress reporter
                var progressReporter = new Progress<SchedulerProgress>(p =>
                {
                    // Each report replaces the last one. Progress<T> posts callbacks through the
                    // synchronization context captured at its creation when one exists, so they
                    // need not run on the algorithm's thread.
                    _progress = p;
                    StateHasChanged();
                });

                // Run scheduler with the override settings and the dialog's date range
                _overrideConfig.Id = _selectedConfig!.Id;
                _overrideConfig.StartDate = _startDate;
                _overrideConfig.EndDate = _endDate;
                // The service returns the run result, and its progress reports update _progress
                // while this await is pending.
                _result = await SchedulingAlgorithm.RunSchedulerAsync(
                    targetsToSchedule,
                    _overrideConfig,
                    _selectedObservatory!,
                    _selectedEquipment!,
                    _filterMoonAvoidanceProfiles,
                    progressReporter,
                    _cancellationTokenSource.Token
                );
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation the service may raise, becomes a failed
                // result. The dialog then shows the error view instead of letting the exception
                // escape the click handler.
                _result = new SchedulerRunResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                // Clearing the flag switches the content to the result view and brings back the
                // footer buttons.
                _isRunning = false;
                // The source is disposed but the field still points to it. OnCancel therefore
                // catches ObjectDisposedException.
                _cancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Persists the run's sessions. Once it succeeds, the parent is notified and the dialog
        /// closes.
        /// </summary>
        private async Task SaveResults()
        {
            // Only successful results can be saved. The Save button is rendered only in that case.
            if (_result == null || !_result.Success)
                return;

            // Disables the Save button so it cannot be pressed again while the requests are
            // pending.
            _saving = true;

            // With no catch block, a failing delete or create propagates out of the handler.
            // _saving is still cleared, and the dialog stays open.
            try
            {
                // Clear existing sessions if requested
                if (_clearExistingSessions)
                {
                    // The setup view is hidden after a run, so the dates and ids here are the ones
                    // the run used. CanRunScheduler required both selections to resolve.
                    await SessionService.DeleteSessionsByDateRangeAsync(_startDate, _endDate, 
                        _selectedObservatoryId!.Value, _selectedEquipmentId!.Value);
                }

                // Save all sessions at once
                var createdSessions = await SessionService.CreateSessionsAsync(_result.Sessions);

                // Notify parent component
                await OnSessionsSaved.InvokeAsync(createdSessions);
                
                // Close the dialog
                _isVisible = false;
                // _isVisible is cleared before OnClose so the dialog is already hidden when the
                // parent reacts.
                await OnClose.InvokeAsync();
            }
            finally
            {
                // Runs even on failure, so the Save button becomes usable again.
                _saving = false;
            }
        }

        /// <summary>
        /// Handles both the setup Cancel button and the post-run Close button.
        /// </summary>
        private async Task OnCancel()
        {
            try
            {
                // Cancelling stops a run that is still in progress. After a run the source is
                // already disposed, which throws ObjectDisposedException.
                _cancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Already cancelled and disposed, ignore
            }

            // Hides the dialog without changing _result. The next ShowAsync resets it.
            _isVisible = false;
            // The parent is notified after the dialog's own state is updated.
            await OnClose.InvokeAsync();
        }

        private double GetProgressPercentage()
        {
            // Returns 0 before the first report arrives and when there are zero nights, which
            // avoids a division by zero.
            if (_progress == null || _progress.TotalNights == 0)
                return 0;
            
            // Cast before dividing so integer division does not truncate. Example: night 3 of 8
            // gives 3.0 / 8 * 100 = 37.5, not 0.
            return (double)_progress.CurrentNight / _progress.TotalNights * 100;
        }

        /// <summary>
        /// Read by the weather accordion's content template and set only by
        /// OnWeatherAccordionExpanded. ShowAsync does not reset it.
        /// </summary>
        private bool _weatherExpanded = false;

        /// <summary>
        /// Handles the weather accordion's expand and collapse events.
        /// </summary>
        private void OnWeatherAccordionExpanded(ExpandedEventArgs args)
        {
            // Collapse events are ignored, so the forecast stays mounted after the first
            // expansion.
            if (args.IsExpanded)
            {
                // Setting the flag lets the content template create the forecast card on the next
                // render.
                _weatherExpanded = true;
                // Requests the render that mounts the forecast card.
                StateHasChanged();
            }
        }

        private void OnConfigurationChanged(ChangeEventArgs<Guid?, SchedulerConfigurationDto> args)
        {
            // The selected configuration resolves through the id already bound by ValueChanged.
            // Clearing the dropdown leaves the override fields unchanged.
            if (_selectedConfig != null)
            {
                LoadOverridesFromConfig(_selectedConfig);
                // Re-renders so the override fields show the newly copied values.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Copies every tunable setting from the configuration into the override fields. The
        /// configuration's dates are not copied.
        /// </summary>
        private void LoadOverridesFromConfig(SchedulerConfigurationDto config)
        {
            // The strategies, prioritization mode and the scalar settings below are assigned
            // directly, and every call overwrites all of them.
            _overrideConfig.PrimaryStrategy = config.PrimaryStrategy;
            _overrideConfig.SecondaryStrategy = config.SecondaryStrategy;
            _overrideConfig.TertiaryStrategy = config.TertiaryStrategy;
            _overrideConfig.PrioritizationMode = config.PrioritizationMode;
            // The weighted criteria are copied into new objects so that editing overrides never
            // changes the configuration's own criteria list. A null list stays null.
            _overrideConfig.WeightedCriteria = config.WeightedCriteria?.Select(c => new SchedulerWeightedCriterionDto
            {
                Metric = c.Metric,
                Weight = c.Weight,
                PreferHigherValues = c.PreferHigherValues,
                ZeroScoreThreshold = c.ZeroScoreThreshold,
                FullScoreThreshold = c.FullScoreThreshold
            }).ToList();
            // The pattern value is copied as stored in the configuration. It is expected to use
            // the same keys as _filterPatterns.
            _overrideConfig.FilterShootingPattern = config.FilterShootingPattern;
            _overrideConfig.FilterBatchSize = config.FilterBatchSize;
            _overrideConfig.MaxHoursPerTargetPerNight = config.MaxHoursPerTargetPerNight;
            _overrideConfig.MaxTotalHoursPerTarget = config.MaxTotalHoursPerTarget;
            _overrideConfig.MinAltitudeDegrees = config.MinAltitudeDegrees;
            _overrideConfig.ImagingEfficiencyPercent = config.ImagingEfficiencyPercent;
            _overrideConfig.MinSessionDurationMinutes = config.MinSessionDurationMinutes;
            _overrideConfig.GoalCompletionBehavior = config.GoalCompletionBehavior;
            _overrideConfig.LowerPriorityTo = config.LowerPriorityTo;
            _overrideConfig.UseMoonAvoidance = config.UseMoonAvoidance;
            // These last four settings have no value in the field initializer, so they are set
            // only once a configuration has been loaded.
            _overrideConfig.MaxSequenceTimeMinutes = config.MaxSequenceTimeMinutes;
            _overrideConfig.NoTargetBehavior = config.NoTargetBehavior;
            _overrideConfig.NoTargetWaitMinutes = config.NoTargetWaitMinutes;
            _overrideConfig.FilterPriority = config.FilterPriority;
        }

        /// <summary>
        /// Discards any override edits by copying the selected configuration's settings in again.
        /// </summary>
        private void ResetOverrides()
        {
            // Without a resolved configuration there is nothing to copy from, so the click does
            // nothing.
            if (_selectedConfig != null)
            {
                LoadOverridesFromConfig(_selectedConfig);
                StateHasChanged();
            }
        }

        // Event subscription
        protected override void OnInitialized()
        {
            // Keeps the configuration list current when configurations change elsewhere in the
            // app. This handler is removed in Dispose.
            ConfigStateService.ConfigurationsChanged += OnConfigurationsChanged;
        }

        /// <summary>
        /// Replaces the list but keeps _selectedConfigId. If the selected configuration was
        /// removed, _selectedConfig becomes null and the setup fields below the dropdown disappear.
        /// </summary>
        private async Task OnConfigurationsChanged()
        {
            // Reloads the full configuration list from the API rather than patching the current
            // list.
            _configurations = await ConfigurationService.GetConfigurationsAsync();
            // The event may be raised off the renderer's context, so the render is marshalled
            // through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Through IDisposable the renderer calls this when the component is removed. Only the
        /// event subscription is released here.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing prevents the state service from keeping this component alive and
            // calling it after it is removed.
            ConfigStateService.ConfigurationsChanged -= OnConfigurationsChanged;
        }
    }
}

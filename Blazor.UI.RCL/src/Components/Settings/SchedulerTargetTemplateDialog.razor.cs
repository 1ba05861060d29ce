/*
 * Holds the form state for a modal dialog that creates or edits a scheduler target template and
 * sends it to the template API service. Other code calls Open with an existing DTO or with null.
 * Open fills the dropdown options with localized labels, then either copies the DTO's values into
 * private fields or resets them to defaults, and shows the dialog. Save requires a name and builds
 * a create or update DTO from the same fields, depending on what Open received. It awaits the
 * service, and on a non-null result hides the dialog and raises OnSaved.
 */
using Blazor.Services.Api.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Settings
{
    /// <summary>
    /// Modal dialog for creating and editing scheduler target templates
    /// </summary>
    public partial class SchedulerTargetTemplateDialog : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// Callback invoked when a template is saved
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        /// <summary>
        /// Only Open sets this to true. Cancel and a successful Save set it back to false.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// True only while Save is awaiting the service. The finally block in Save clears it even
        /// if the call throws.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Chooses between the create and update paths in Save. Open sets it from whether the
        /// template passed in was null.
        /// </summary>
        private bool _isNew = true;
        /// <summary>
        /// Kept from Open so that Save can take the Id of the template being edited.
        /// </summary>
        private SchedulerTargetTemplateDto? _template;

        // General Section
        private string _name = string.Empty;
        /// <summary>
        /// The nullable fields mirror the nullable DTO properties, and a null is passed through
        /// unchanged to the create or update DTO.
        /// </summary>
        private string? _description;

        // Dropdown options
        private List<CompletionBehaviourOption> _completionBehaviours = new();
        private List<ShootingPatternOption> _shootingPatterns = new();

        // Filter
        private string? _filterShootingPattern;
        private int? _filterBatchSize;

        // Execution
        private int? _ditherEveryX;
        private int? _minSessionDurationMinutes;

        // Constraints
        private double? _minAltitude;
        private double? _maxHoursPerNight;
        private int? _maxSequenceTimeMinutes;

        // Goal Behavior
        private string? _goalCompletionBehaviour;
        private int? _lowerPriorityTo;

        // Moon
        private bool _useMoonAvoidance;
        private TimeSpan? _minStartTime;
        private TimeSpan? _maxStartTime;
        private double? _minMoonPhasePercent;
        private double? _maxMoonPhasePercent;

        /// <summary>
        /// The null! initializers only silence nullable warnings, because injection assigns these
        /// properties before the component runs.
        /// </summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
        [Inject] private ISchedulerTargetTemplateApiService TemplateService { get; set; } = null!;

        /// <summary>
        /// Value is the string stored in the DTO field, and DisplayName is the localized label
        /// built in InitializeDropdownOptions.
        /// </summary>
        public class CompletionBehaviourOption
        {
            public string Value { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
        }

        public class ShootingPatternOption
        {
            public string Value { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Initialize dropdown options with localized display names
        /// </summary>
        private void InitializeDropdownOptions()
        {
            // Rebuilt on every Open, so the labels come from the localizer as it resolves at that
            // moment.
            _completionBehaviours = new List<CompletionBehaviourOption>
            {
                new() { Value = "Continue", DisplayName = localizer["Behavior_Continue"] },
                new() { Value = "Stop", DisplayName = localizer["Behavior_Stop"] },
                new() { Value = "LowerPriority", DisplayName = localizer["Behavior_LowerPriority"] }
            };

            // Stored values and resource keys do not share names: Loop uses the Parallel key and
            // Complete uses the Sequential key. Renaming either side needs care to keep the
            // pairing.
            _shootingPatterns = new List<ShootingPatternOption>
            {
                new() { Value = "Loop", DisplayName = localizer["FilterPattern_Parallel"] },
                new() { Value = "Batch", DisplayName = localizer["FilterPattern_Batch"] },
                new() { Value = "Complete", DisplayName = localizer["FilterPattern_Sequential"] }
            };
        }

        /// <summary>
        /// Open the dialog to create a new template or edit an existing one
        /// </summary>
        public void Open(SchedulerTargetTemplateDto? template)
        {
            // Runs before the fields are set, so the dropdowns have options when the dialog
            // becomes visible.
            InitializeDropdownOptions();
            
            _template = template;
            // Open sets _isNew and _template together, so an update in Save always has a template
            // to take the Id from.
            _isNew = template == null;
            
            if (template != null)
            {
                _name = template.Name;
                _description = template.Description;
                _filterShootingPattern = template.FilterShootingPattern;
                _filterBatchSize = template.FilterBatchSize;
                _ditherEveryX = template.DitherEveryX;
                _minSessionDurationMinutes = template.MinSessionDurationMinutes;
                _minAltitude = template.MinAltitude;
                _maxHoursPerNight = template.MaxHoursPerNight;
                _maxSequenceTimeMinutes = template.MaxSequenceTimeMinutes;
                _goalCompletionBehaviour = template.GoalCompletionBehaviour;
                _lowerPriorityTo = template.LowerPriorityTo;
                // The DTO allows null here but the field is a plain bool, so a missing value
                // counts as no moon avoidance.
                _useMoonAvoidance = template.UseMoonAvoidance ?? false;
                _minStartTime = template.MinStartTime;
                _maxStartTime = template.MaxStartTime;
                _minMoonPhasePercent = template.MinMoonPhasePercent;
                _maxMoonPhasePercent = template.MaxMoonPhasePercent;
            }
            else
            {
                // Reset all fields for new template
                _name = string.Empty;
                // Every field is reset so that values left over from an earlier edit or a
                // cancelled dialog do not carry into a new template.
                _description = null;
                _filterShootingPattern = null;
                _filterBatchSize = null;
                _ditherEveryX = null;
                _minSessionDurationMinutes = null;
                // A new template starts with minimum altitude 30 and completion behaviour
                // "Continue". All other settings are null or false.
                _minAltitude = 30;
                _maxHoursPerNight = null;
                _maxSequenceTimeMinutes = null;
                _goalCompletionBehaviour = "Continue";
                _lowerPriorityTo = null;
                _useMoonAvoidance = false;
                _minStartTime = null;
                _maxStartTime = null;
                _minMoonPhasePercent = null;
                _maxMoonPhasePercent = null;
            }
            
            _visible = true;
            // Open is a public method called from outside the component's own event handlers, so a
            // re-render is requested explicitly.
            StateHasChanged();
        }

        private void Cancel()
        {
            // The field values are kept as they are. The next Open overwrites them either way.
            _visible = false;
        }

        private async Task Save()
        {
            // An empty or whitespace-only name makes Save return at once, without calling the
            // service or changing _saving.
            if (string.IsNullOrWhiteSpace(_name))
            {
                return;
            }

            _saving = true;
            // Re-rendering before the await lets the saving state show while the request is in
            // flight.
            StateHasChanged();

            try
            {
                if (_isNew)
                {
                    var dto = new CreateSchedulerTargetTemplateDto
                    {
                        Name = _name,
                        Description = _description,
                        FilterShootingPattern = _filterShootingPattern,
                        FilterBatchSize = _filterBatchSize,
                        DitherEveryX = _ditherEveryX,
                        MinSessionDurationMinutes = _minSessionDurationMinutes,
                        MinAltitude = _minAltitude,
                        MaxHoursPerNight = _maxHoursPerNight,
                        MaxSequenceTimeMinutes = _maxSequenceTimeMinutes,
                        GoalCompletionBehaviour = _goalCompletionBehaviour,
                        LowerPriorityTo = _lowerPriorityTo,
                        UseMoonAvoidance = _useMoonAvoidance,
                        MinStartTime = _minStartTime,
                        MaxStartTime = _maxStartTime,
                        MinMoonPhasePercent = _minMoonPhasePercent,
                        MaxMoonPhasePercent = _maxMoonPhasePercent
                    };
                    
                    var result = await TemplateService.CreateTemplateAsync(dto);
                    // A null result leaves the dialog open with the entered values and does not
                    // raise OnSaved, so the user can try again.
                    if (result != null)
                    {
                        _visible = false;
                        // Raised after the dialog is hidden, so the parent's handler runs with the
                        // dialog already closed.
                        await OnSaved.InvokeAsync();
                    }
                }
                else if (_template != null)
                {
                    // The Id comes from the template passed to Open. Every other value comes from
                    // the current form fields.
                    var dto = new UpdateSchedulerTargetTemplateDto
                    {
                        Id = _template.Id,
                        Name = _name,
                        Description = _description,
                        FilterShootingPattern = _filterShootingPattern,
                        FilterBatchSize = _filterBatchSize,
                        DitherEveryX = _ditherEveryX,
                        MinSessionDurationMinutes = _minSessionDurationMinutes,
                        MinAltitude = _minAltitude,
                        MaxHoursPerNight = _maxHoursPerNight,
                        MaxSequenceTimeMinutes = _maxSequenceTimeMinutes,
                        GoalCompletionBehaviour = _goalCompletionBehaviour,
                        LowerPriorityTo = _lowerPriorityTo,
                        UseMoonAvoidance = _useMoonAvoidance,
                        MinStartTime = _minStartTime,
                        MaxStartTime = _maxStartTime,
                        MinMoonPhasePercent = _minMoonPhasePercent,
                        MaxMoonPhasePercent = _maxMoonPhasePercent
                    };
                    
                    var result = await TemplateService.UpdateTemplateAsync(dto);
                    if (result != null)
                    {
                        _visible = false;
                        await OnSaved.InvokeAsync();
                    }
                }
            }
            finally
            {
                // Runs whether the service call succeeds, returns null or throws. An exception
                // still propagates to the caller after the re-render.
                _saving = false;
                StateHasChanged();
            }
        }
    }
}

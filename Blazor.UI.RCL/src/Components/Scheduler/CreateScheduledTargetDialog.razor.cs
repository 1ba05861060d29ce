/*
 * Runs a dialog that builds one CreateScheduledTargetDto and submits it to the scheduled-target
 * API. ShowAsync resets all per-opening state and loads the observatory and equipment lists from
 * session data. It then builds client-license options and either applies a matching client setup
 * or falls back to manual observatory and equipment choice. Each later handler mutates the same
 * _createDto, and the loaded exposure and imaging-goal templates depend on its ObservatoryId and
 * EquipmentId. So ObservatoryId and EquipmentId must be set before templates are loaded. On save
 * the target is created, optionally updated with mosaic settings, and handed to OnTargetCreated
 * before OnClose fires.
 */
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class CreateScheduledTargetDialog : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;
        [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; }
        [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
        [Inject] private IClientLicenseApiService ClientLicenseService { get; set; }
        [Inject] private IExposureTemplateApiService ExposureTemplateService { get; set; }
        [Inject] private IImagingGoalTemplateApiService TemplateService { get; set; }
        [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; }
        /// <summary>
        /// When true together with a preselected id, the observatory and equipment choices are
        /// narrowed to the preselected entries, and LoadObservatoriesAndEquipment always tries to
        /// match a client option first.
        /// </summary>
        private bool _lockPreselectedSetup = true;

        [Parameter] public string DialogTarget { get; set; } = "#x-main-page";
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<ScheduledTargetDto> OnTargetCreated { get; set; }

        /// <summary>
        /// Reads _isMobilePlatform, which defaults to false, so this is true until ShowAsync has
        /// queried the platform service and found a mobile platform.
        /// </summary>
        private bool AllowMobileSafeFiltering => !_isMobilePlatform;

        /// <summary>
        /// Starts true so the dialog is in its loading state until ShowAsync has finished loading
        /// the setup lists.
        /// </summary>
        private bool _loading = true;
        private bool _isVisible;
        /// <summary>
        /// Full lists copied from SessionData on each opening; the filtered lists below are
        /// narrowed views of these.
        /// </summary>
        private List<ObservatoryDto> _observatories = new();
        private List<ObservatoryDto> _filteredObservatories = new();
        private List<EquipmentDto> _equipment = new();
        private List<EquipmentDto> _filteredEquipment = new();
        private List<ClientLicenseDto> _clientLicenses = new();
        private List<SchedulerClientOption> _clientOptions = new();
        private List<ImagingGoalTemplateDto> _templates = new();
        private List<ExposureTemplateDto> _exposureTemplates = new();
        /// <summary>
        /// The preselected ids are kept for the whole opening because FilterEquipmentByObservatory
        /// consults _preSelectedEquipmentId again on every observatory change.
        /// </summary>
        private Guid? _preSelectedClientLicenseId;
        private Guid? _preSelectedObservatoryId;
        private Guid? _preSelectedEquipmentId;
        /// <summary>
        /// Makes LoadObservatoriesAndEquipment look for a client option that matches the
        /// preselected ids, even when the setup is not locked.
        /// </summary>
        private bool _preferClientSetupWhenAvailable;
        private bool _saving;
        private string? _errorMessage;
        private bool _isMobilePlatform;
        private Guid? _selectedClientLicenseId;
        /// <summary>
        /// True when no client option was applied and the observatory and equipment are chosen
        /// directly; HasClientSelection depends on it.
        /// </summary>
        private bool _useManualSetup;

        /// <summary>
        /// ImagingGoals is always given a list so that Clear and Any calls never meet null;
        /// ShowAsync replaces the whole DTO on each opening.
        /// </summary>
        private CreateScheduledTargetDto _createDto = new()
        {
            ImagingGoals = new List<CreateImagingGoalDto>()
        };

        private Guid? _selectedTemplateId;
        private bool _templateManagerVisible = false;
        private bool _showExposureTemplatesDialog = false;
        /// <summary>
        /// Mosaic values from a search result are held here because the create DTO built by
        /// ShowAsync sets no mosaic fields; CreateScheduledTarget applies them with a follow-up
        /// update.
        /// </summary>
        private MosaicPreset? _pendingMosaicPreset;

        private List<StatusOption> _statusOptions = new()
        {
            new StatusOption { Value = ScheduledTargetStatus.Active, Text = "Active" },
            new StatusOption { Value = ScheduledTargetStatus.Paused, Text = "Paused" },
            new StatusOption { Value = ScheduledTargetStatus.Completed, Text = "Completed" },
            new StatusOption { Value = ScheduledTargetStatus.Archived, Text = "Archived" }
        };

        /// <summary>
        /// Falls back to 50 when Priority is null, so a target seeded with no priority shows 50;
        /// writing stores the value back into the DTO.
        /// </summary>
        private int _priorityValue
        {
            get => _createDto.Priority ?? 50;
            set => _createDto.Priority = value;
        }
        private sealed record MosaicPreset(
            int PanelsX,
            int PanelsY,
            double OverlapPercent,
            bool UseRotator);

        private class StatusOption
        {
            public ScheduledTargetStatus Value { get; set; }
            public string Text { get; set; } = string.Empty;
        }

        /// <summary>
        /// Flattens one client license that has both an observatory and equipment id into the
        /// values needed for selection, with names resolved by LoadClientOptionsAsync.
        /// </summary>
        private sealed class SchedulerClientOption
        {
            public Guid ClientLicenseId { get; set; }
            public string DisplayName { get; set; } = string.Empty;
            public string ObservatoryName { get; set; } = string.Empty;
            public string EquipmentName { get; set; } = string.Empty;
            public Guid ObservatoryId { get; set; }
            public Guid EquipmentId { get; set; }
            /// <summary>
            /// Joins the two resolved names with a bullet, for example an observatory "North" and
            /// equipment "Refractor" give "North • Refractor".
            /// </summary>
            public string SetupSummary => $"{ObservatoryName} • {EquipmentName}";
        }
        /// <summary>
        /// Incremented on every ShowAsync call, so anything bound to it sees a new value each time
        /// the dialog opens.
        /// </summary>
        private int _coordinatesKey = 0;
        /// <summary>
        /// True only when at least one client option exists and the manual path has not been taken.
        /// </summary>
        private bool HasClientSelection => _clientOptions.Any() && !_useManualSetup;
        /// <summary>
        /// Null when no client is selected or the selected id is not among the current options.
        /// </summary>
        private SchedulerClientOption? SelectedClientOption => _clientOptions.FirstOrDefault(c => c.ClientLicenseId == _selectedClientLicenseId);

        /// <summary>
        /// Opens the dialog for a blank target with RA, Dec and PA at 0 and priority 50. The first
        /// StateHasChanged shows the dialog in its loading state before the awaited load; the
        /// second shows the loaded setup.
        /// </summary>
        public async Task ShowAsync(Guid? preSelectedObservatoryId = null, Guid? preSelectedEquipmentId = null, Guid? preSelectedClientLicenseId = null, bool lockPreselectedSetup = true, bool preferClientSetupWhenAvailable = false)
        {
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            _preSelectedClientLicenseId = preSelectedClientLicenseId;
            _preSelectedObservatoryId = preSelectedObservatoryId;
            _preSelectedEquipmentId = preSelectedEquipmentId;
            _lockPreselectedSetup = lockPreselectedSetup;
            _preferClientSetupWhenAvailable = preferClientSetupWhenAvailable;
            _loading = true;
            _saving = false;
            _errorMessage = null;
            _selectedTemplateId = null;
            _selectedClientLicenseId = null;
            _useManualSetup = false;
            _pendingMosaicPreset = null;

            _createDto = new CreateScheduledTargetDto
            {
                RightAscension = 0.0,
                Declination = 0.0,
                PositionAngle = 0.0,
                Priority = 50,
                EnableCloudCaptureUploads = true,
                ImagingGoals = new List<CreateImagingGoalDto>()
            };
            _coordinatesKey++;

            _isVisible = true;
            StateHasChanged();

            await LoadObservatoriesAndEquipment();

            _loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Same reset and load sequence as the blank overload, but the DTO is seeded from the
        /// search result. SourceTargetListItemId is left null when the result's Id is Guid.Empty.
        /// </summary>
        public async Task ShowAsync(TargetSearchResult target, Guid? preSelectedObservatoryId = null, Guid? preSelectedEquipmentId = null, Guid? preSelectedClientLicenseId = null, bool lockPreselectedSetup = true, bool preferClientSetupWhenAvailable = false)
        {
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            _preSelectedClientLicenseId = preSelectedClientLicenseId;
            _preSelectedObservatoryId = preSelectedObservatoryId;
            _preSelectedEquipmentId = preSelectedEquipmentId;
            _lockPreselectedSetup = lockPreselectedSetup;
            _preferClientSetupWhenAvailable = preferClientSetupWhenAvailable;
            _loading = true;
            _saving = false;
            _errorMessage = null;
            _selectedTemplateId = null;
            _selectedClientLicenseId = null;
            _useManualSetup = false;
            // Only results flagged IsMosaic keep a preset; for all others any preset from a
            // previous opening is dropped.
            _pendingMosaicPreset = target.IsMosaic
                ? new MosaicPreset(
                    target.MosaicPanelsX,
                    target.MosaicPanelsY,
                    target.MosaicOverlapPercent,
                    target.MosaicUseRotator)
                : null;

            _createDto = new CreateScheduledTargetDto
            {
                Name = target.Name,
                ObjectType = target.ObjectType,
                RightAscension = target.RightAscension,
                Declination = target.Declination,
                PositionAngle = target.PA,
                Priority = target.Priority,
                SourceTargetListItemId = target.Id != Guid.Empty ? target.Id : null,
                EnableCloudCaptureUploads = true,
                ImagingGoals = new List<CreateImagingGoalDto>()
            };
            _coordinatesKey++;

            _isVisible = true;
            StateHasChanged();

            await LoadObservatoriesAndEquipment();

            _loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Chooses the setup in a fixed order. First it looks for a client option matching the
        /// preselected ids. Next, when nothing at all was preselected, it takes the first client
        /// option, which sorts first by DisplayName and then ObservatoryName. Otherwise it uses the
        /// manual path. For example, a preselected observatory with no equipment or license id
        /// finds no match and skips the second step, so it ends in manual setup.
        /// </summary>
        private async Task LoadObservatoriesAndEquipment()
        {
            try
            {
                // First, load observatories and equipment resource lists
                _observatories = SessionData.Observatories?.ToList() ?? new List<ObservatoryDto>();
                _equipment = SessionData.Equipments?.ToList() ?? new List<EquipmentDto>();

                // Client licenses are now the primary setup source. Observatory + equipment are derived from the selected client.
                await LoadClientOptionsAsync();
                // _lockPreselectedSetup defaults to true in both ShowAsync overloads, so matching
                // is attempted unless the caller passes false and neither other condition holds.
                var matchingClientOption = _lockPreselectedSetup || _preferClientSetupWhenAvailable || _preSelectedClientLicenseId.HasValue
                    ? FindMatchingClientOption(_preSelectedClientLicenseId, _preSelectedObservatoryId, _preSelectedEquipmentId)
                    : null;

                if (matchingClientOption is not null)
                {
                    _selectedClientLicenseId = matchingClientOption.ClientLicenseId;
                    await ApplyClientSelectionAsync(matchingClientOption, clearExistingGoals: false);
                    return;
                }

                // Auto-selecting the first client happens only when the caller preselected
                // nothing, so a partial preselection is never overridden by an unrelated client.
                if (_clientOptions.Any() && !_preSelectedClientLicenseId.HasValue && !_preSelectedObservatoryId.HasValue && !_preSelectedEquipmentId.HasValue)
                {
                    _selectedClientLicenseId = _clientOptions.First().ClientLicenseId;
                    await ApplyClientSelectionAsync(_clientOptions.First(), clearExistingGoals: false);
                    return;
                }

                // Otherwise, fall back to the manual observatory/equipment selection path.
                _useManualSetup = true;

                await InitializeManualSetupAsync();
              
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the caller still clears _loading, so
                // the dialog opens with whatever lists were loaded before the exception.
                Console.WriteLine($"Error loading observatories and equipment: {ex.Message}");
            }
        }

        /// <summary>
        /// args is not read: FilterEquipmentByObservatory and the template loads use
        /// _createDto.ObservatoryId, so the dropdown binding must already have written the new
        /// observatory there. The client selection is cleared because the setup no longer comes
        /// from a client.
        /// </summary>
        private async Task OnObservatoryChanged(ChangeEventArgs<Guid, ObservatoryDto> args)
        {
            _selectedClientLicenseId = null;
            _createDto.EquipmentId = Guid.Empty; // Reset selection
            FilterEquipmentByObservatory();

            // Filtered equipment is already sorted alphabetically, select the first in the list
            if (_filteredEquipment.Any())
            {
                // When the observatory has no equipment, EquipmentId stays empty, and
                // LoadTemplates below then falls back to the user's templates.
                _createDto.EquipmentId = _filteredEquipment.First().Id;
                await LoadExposureTemplatesForEquipment(_createDto.EquipmentId);
            }
         

            // Clear existing imaging goals without creating defaults
            _createDto.ImagingGoals.Clear();

            // Reset selected template and reload
            _selectedTemplateId = null;
            await LoadTemplates();
        }

        /// <summary>
        /// The new id from args is used for exposure templates, but LoadTemplates reads
        /// _createDto.EquipmentId, so the binding must have updated the DTO first. An empty value
        /// leaves everything unchanged.
        /// </summary>
        private async Task OnEquipmentChanged(ChangeEventArgs<Guid, EquipmentDto> args)
        {
            if (args.Value != Guid.Empty)
            {
                await LoadExposureTemplatesForEquipment(args.Value);

                // Clear existing imaging goals without creating defaults
                _createDto.ImagingGoals.Clear();

                // Reset selected template and reload
                _selectedTemplateId = null;
                await LoadTemplates();

                StateHasChanged();
            }
        }

        /// <summary>
        /// The new value is stored even when it is null, but a null value or an id with no matching
        /// option returns early, leaving the previously applied observatory and equipment in the
        /// DTO.
        /// </summary>
        private async Task OnClientChanged(ChangeEventArgs<Guid?, SchedulerClientOption> args)
        {
            _selectedClientLicenseId = args.Value;
            if (!args.Value.HasValue)
            {
                return;
            }

            var option = _clientOptions.FirstOrDefault(c => c.ClientLicenseId == args.Value.Value);
            if (option is null)
            {
                return;
            }

            // A user-driven change clears existing goals and the template selection, because they
            // were chosen for the previous client's equipment.
            await ApplyClientSelectionAsync(option, clearExistingGoals: true);
        }

        /// <summary>
        /// The request also sends _createDto.ObservatoryId, so callers set the observatory before
        /// calling. Any failure leaves an empty list, and the template-driven goal building then
        /// finds no exposure templates by filter.
        /// </summary>
        private async Task LoadExposureTemplatesForEquipment(Guid equipmentId)
        {
            try
            {
                var exposureTemplate = await ExposureTemplateService.GetTemplatesAsync(_createDto.ObservatoryId, equipmentId);
                _exposureTemplates = exposureTemplate;

            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading exposure templates: {ex.Message}");
                _exposureTemplates = new List<ExposureTemplateDto>();
            }
        }

        /// <summary>
        /// Derives the equipment choices from _createDto.ObservatoryId. An empty observatory or an
        /// unknown observatory gives an empty list. A locked preselected equipment id gives just
        /// that item, found in _equipment whatever the observatory. Otherwise the list holds the
        /// observatory's assigned equipment.
        /// </summary>
        private void FilterEquipmentByObservatory()
        {
            if (_createDto.ObservatoryId == Guid.Empty)
            {
                _filteredEquipment = new List<EquipmentDto>();
                return;
            }

            if (_preSelectedEquipmentId.HasValue && _lockPreselectedSetup)
            {
                _filteredEquipment = _equipment.Where(e => e.Id == _preSelectedEquipmentId.Value).ToList();
                return;
            }

            var observatory = _observatories.FirstOrDefault(o => o.Id == _createDto.ObservatoryId);
            if (observatory == null)
            {
                _filteredEquipment = new List<EquipmentDto>();
                return;
            }

            // Assigned equipment missing from the session equipment list is dropped, and the
            // result keeps the order of _equipment.
            var assignedEquipmentIds = observatory.AssignedEquipment.Select(e => e.Id).ToHashSet();
            _filteredEquipment = _equipment.Where(e => assignedEquipmentIds.Contains(e.Id)).ToList();
        }

        /// <summary>
        /// Only RA and Dec come from the coordinate input; PositionAngle is left as it was.
        /// </summary>
        private void OnCoordinatesChanged((double rightAscension, double declination) coordinates)
        {
            _createDto.RightAscension = coordinates.rightAscension;
            _createDto.Declination = coordinates.declination;
        }

        /// <summary>
        /// Replaces the DTO's goal list reference. When ApplyTemplateAsync passes
        /// _createDto.ImagingGoals itself, the assignment changes nothing and only the re-render
        /// matters.
        /// </summary>
        private async Task OnImagingGoalsChanged(List<CreateImagingGoalDto> updatedGoals)
        {
            _createDto.ImagingGoals = updatedGoals;
            // Force UI update
            StateHasChanged();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Requires name, object type, RA, Dec, PA, both setup ids and at least one goal.
        /// CreateScheduledTarget repeats these same checks to name the missing fields, so the two
        /// must be kept in step.
        /// </summary>
        private bool CanCreate()
        {
            return !string.IsNullOrWhiteSpace(_createDto.Name) &&
                   !string.IsNullOrWhiteSpace(_createDto.ObjectType) &&
                   _createDto.RightAscension.HasValue &&
                   _createDto.Declination.HasValue &&
                   _createDto.PositionAngle.HasValue &&
                   _createDto.ObservatoryId != Guid.Empty &&
                   _createDto.EquipmentId != Guid.Empty &&
                   _createDto.ImagingGoals.Any();
        }

        private async Task CreateScheduledTarget()
        {
            if (!CanCreate())
            {
                var missingFields = new List<string>();

                if (string.IsNullOrWhiteSpace(_createDto.Name)) missingFields.Add(localizer["TargetName"]);
                if (string.IsNullOrWhiteSpace(_createDto.ObjectType)) missingFields.Add(localizer["ObjectType"]);
                if (!_createDto.RightAscension.HasValue) missingFields.Add(localizer["RightAscension"]);
                if (!_createDto.Declination.HasValue) missingFields.Add(localizer["Declination"]);
                if (!_createDto.PositionAngle.HasValue) missingFields.Add(localizer["PositionAngle"]);
                if (_createDto.ObservatoryId == Guid.Empty) missingFields.Add(localizer["Observatory"]);
                if (_createDto.EquipmentId == Guid.Empty) missingFields.Add(localizer["Equipment"]);
                if (!_createDto.ImagingGoals.Any()) missingFields.Add(localizer["AtLeastOneImagingGoal"]);

                // The localized field names are joined with ", " after the localized prefix, for
                // example two missing fields give "prefix: first, second".
                _errorMessage = $"{localizer["PleaseFillInAllRequiredFields"]}: {string.Join(", ", missingFields)}";
                return;
            }

            _saving = true;
            _errorMessage = null;

            try
            {
                // An exception from this call or from the mosaic update lands in the catch, so the
                // dialog stays open and shows the message.
                var createdTarget = await ScheduledTargetService.CreateScheduledTargetAsync(_createDto);

                if (_pendingMosaicPreset is not null)
                {
                    // The update copies every listed field from the server's returned target and
                    // adds the mosaic settings. Its result replaces createdTarget, so
                    // OnTargetCreated receives the mosaic version. A null filter list is sent as
                    // an empty list.
                    createdTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(new UpdateScheduledTargetDto
                    {
                        Id = createdTarget.Id,
                        Name = createdTarget.Name,
                        Description = createdTarget.Description,
                        Notes = createdTarget.Notes,
                        Priority = createdTarget.Priority,
                        RepeatCount = createdTarget.RepeatCount,
                        Status = createdTarget.Status,
                        RightAscension = createdTarget.RightAscension,
                        Declination = createdTarget.Declination,
                        ObjectType = createdTarget.ObjectType,
                        MagnitudeV = createdTarget.MagnitudeV,
                        Distance = createdTarget.Distance,
                        SizeMinArcmin = createdTarget.SizeMinArcmin,
                        SizeMaxArcmin = createdTarget.SizeMaxArcmin,
                        PA = createdTarget.PA,
                        IsMosaic = true,
                        MosaicPanelsX = _pendingMosaicPreset.PanelsX,
                        MosaicPanelsY = _pendingMosaicPreset.PanelsY,
                        MosaicUseRotator = _pendingMosaicPreset.UseRotator,
                        MosaicOverlapPercent = _pendingMosaicPreset.OverlapPercent,
                        RelevantFilters = createdTarget.RelevantFilters?.ToList() ?? new List<Shared.Model.DTO.Settings.ECameraFilter>()
                    });
                }

                // The dialog is hidden before the callbacks run, and OnTargetCreated is awaited
                // before OnClose.
                _isVisible = false;
                await OnTargetCreated.InvokeAsync(createdTarget);
                await OnClose.InvokeAsync();
            }
            catch (Exception ex)
            {
                _errorMessage = $"Error creating scheduled target: {ex.Message}";
            }
            finally
            {
                // Cleared in finally so a failed save re-enables saving.
                _saving = false;
            }
        }

        /// <summary>
        /// Only hides the dialog and notifies the parent; the next ShowAsync resets the rest of the
        /// state.
        /// </summary>
        private async Task OnCancel()
        {
            _isVisible = false;
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// With equipment chosen, the templates come from that equipment; without it, they come
        /// from the user's own templates. Both paths drop system-default templates. A failure
        /// leaves an empty list.
        /// </summary>
        private async Task LoadTemplates()
        {
            try
            {
                if (_createDto.EquipmentId != Guid.Empty)
                {
                    var templates = await TemplateService.GetTemplatesByEquipmentAsync(_createDto.EquipmentId);
                    // Show only user-defined templates in the dropdown
                    _templates = templates.Where(t => !t.IsSystemDefault).ToList();
                }
                else
                {
                    // Fallback to user templates only
                    var templates = await TemplateService.GetUserTemplatesAsync();
                    // Show only user-defined templates in the dropdown
                    _templates = templates.Where(t => !t.IsSystemDefault).ToList();
                }

                // Reset selection if the selected template is no longer available
                if (_selectedTemplateId.HasValue && !_templates.Any(t => t.Id == _selectedTemplateId.Value))
                {
                    // Keeps the selection consistent with the reloaded list so ApplyTemplateAsync
                    // never looks up a template that is no longer offered.
                    _selectedTemplateId = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading templates: {ex.Message}");
                // Initialize with empty list if loading fails
                _templates = new List<ImagingGoalTemplateDto>();
            }
        }

        /// <summary>
        /// Clearing the dropdown only stores null; goals added from an earlier template remain in
        /// the DTO.
        /// </summary>
        private async Task OnTemplateSelected(ChangeEventArgs<Guid?, ImagingGoalTemplateDto> args)
        {
            _selectedTemplateId = args.Value;
            if (args.Value != null)
            {
                await ApplyTemplateAsync();
            }
        }

        /// <summary>
        /// Rebuilds all goals from the selected template's enabled goals. A goal with an
        /// ExposureTemplateId is always added. A goal without one is matched to the first active
        /// exposure template with the same filter and is skipped when none matches. For example,
        /// three enabled goals, one of which has no id and no matching filter, give two imaging
        /// goals.
        /// </summary>
        private async Task ApplyTemplateAsync()
        {
            if (!_selectedTemplateId.HasValue)
                return;

            // Ensure we have exposure templates loaded for validation
            if (_createDto.EquipmentId != Guid.Empty && (_exposureTemplates == null || !_exposureTemplates.Any()))
            {
                await LoadExposureTemplatesForEquipment(_createDto.EquipmentId);
            }

            var template = _templates.FirstOrDefault(t => t.Id == _selectedTemplateId.Value);
            if (template == null)
                return;

            // Clear existing imaging goals
            _createDto.ImagingGoals.Clear();

            // Convert template goals to imaging goals
            foreach (var templateGoal in template.Goals.Where(g => g.IsEnabled))
            {
                // First try to use the ExposureTemplateId directly
                if (templateGoal.ExposureTemplateId.HasValue)
                {
                    // Both branches add an identical goal; the lookup only decides which branch
                    // runs.
                    var exposureTemplate = _exposureTemplates?.FirstOrDefault(t =>
                        t.Id == templateGoal.ExposureTemplateId.Value);

                    if (exposureTemplate != null)
                    {
                        _createDto.ImagingGoals.Add(new CreateImagingGoalDto
                        {
                            ExposureTemplateId = templateGoal.ExposureTemplateId.Value,
                            GoalExposureCount = templateGoal.GoalExposureCount,
                            CompletedExposures = 0,
                            IsEnabled = true
                        });
                    }
                    else
                    {
                        // If the exposure template is not found in our loaded list, 
                        // still add the goal as the template system will validate it
                        _createDto.ImagingGoals.Add(new CreateImagingGoalDto
                        {
                            ExposureTemplateId = templateGoal.ExposureTemplateId.Value,
                            GoalExposureCount = templateGoal.GoalExposureCount,
                            CompletedExposures = 0,
                            IsEnabled = true
                        });
                    }
                }
                else
                {
                    // Fallback: find exposure template by filter (for older templates)
                    var exposureTemplate = _exposureTemplates?.FirstOrDefault(t =>
                        t.Filter == templateGoal.Filter && t.IsActive);

                    if (exposureTemplate != null)
                    {
                        _createDto.ImagingGoals.Add(new CreateImagingGoalDto
                        {
                            ExposureTemplateId = exposureTemplate.Id,
                            GoalExposureCount = templateGoal.GoalExposureCount,
                            CompletedExposures = 0,
                            IsEnabled = true
                        });
                    }
                }
            }

            // Goals may reference exposure templates that are not in the equipment-specific list,
            // so those are fetched before the goals are published.
            await EnsureReferencedExposureTemplatesLoadedAsync(_createDto.ImagingGoals.Select(g => g.ExposureTemplateId));
            await OnImagingGoalsChanged(_createDto.ImagingGoals);
            StateHasChanged();
        }

        /// <summary>
        /// Skips Guid.Empty and duplicate ids and fetches each still-missing exposure template one
        /// by one. The additions go into the current _exposureTemplates list, so a later
        /// LoadExposureTemplatesForEquipment, which replaces the list, drops them again.
        /// </summary>
        private async Task EnsureReferencedExposureTemplatesLoadedAsync(IEnumerable<Guid> exposureTemplateIds)
        {
            var missingIds = exposureTemplateIds
                .Where(id => id != Guid.Empty)
                .Distinct()
                .Where(id => _exposureTemplates.All(t => t.Id != id))
                .ToList();

            foreach (var exposureTemplateId in missingIds)
            {
                var template = await ExposureTemplateService.GetTemplateAsync(exposureTemplateId);
                // Checks the returned id again so a null result or an entry already present is not
                // added twice.
                if (template is not null && _exposureTemplates.All(t => t.Id != template.Id))
                {
                    _exposureTemplates.Add(template);
                }
            }
        }

        private void OpenTemplateManager()
        {
            _templateManagerVisible = true;
        }

        /// <summary>
        /// Called after the template manager reports changes, so the dropdown reflects created or
        /// deleted templates; a vanished selection is cleared by LoadTemplates.
        /// </summary>
        private async Task HandleTemplatesChanged()
        {
            // Force reload of templates to ensure we have the latest data
            await LoadTemplates();
            StateHasChanged();
        }

        /// <summary>
        /// Re-applying the selected template clears and rebuilds the goals, so goal edits made
        /// since the template was applied are replaced.
        /// </summary>
        private async Task HandleExposureTemplatesChanged()
        {
            // Reload exposure templates for the current equipment
            if (_createDto.EquipmentId != Guid.Empty)
            {
                await LoadExposureTemplatesForEquipment(_createDto.EquipmentId);
            }

            // If we have a selected template, re-apply it with the updated exposure templates
            if (_selectedTemplateId != null)
            {
                await ApplyTemplateAsync();
            }

            // Force UI update
            StateHasChanged();
        }

        /// <summary>
        /// Only licenses with both a non-empty observatory id and a non-empty equipment id become
        /// options. Each name comes from the session list first, then from the license itself, then
        /// from a fixed "Unknown" text. A failed license request yields no options, which leads
        /// LoadObservatoriesAndEquipment to the manual path.
        /// </summary>
        private async Task LoadClientOptionsAsync()
        {
            try
            {
                _clientLicenses = await ClientLicenseService.GetLicensesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading client licenses: {ex.Message}");
                _clientLicenses = new List<ClientLicenseDto>();
            }

            _clientOptions = _clientLicenses
                .Where(l => l.ObservatoryId.HasValue && l.ObservatoryId.Value != Guid.Empty && l.EquipmentId.HasValue && l.EquipmentId.Value != Guid.Empty)
                .Select(l => new SchedulerClientOption
                {
                    ClientLicenseId = l.Id,
                    DisplayName = string.IsNullOrWhiteSpace(l.ClientName) ? "Unnamed client" : l.ClientName,
                    ObservatoryName = _observatories.FirstOrDefault(o => o.Id == l.ObservatoryId!.Value)?.Name ?? l.ObservatoryName ?? "Unknown Observatory",
                    ObservatoryId = l.ObservatoryId!.Value,
                    EquipmentName = _equipment.FirstOrDefault(e => e.Id == l.EquipmentId!.Value)?.NameOfEquipment ?? l.EquipmentName ?? "Unknown Equipment",
                    EquipmentId = l.EquipmentId!.Value
                })
                .OrderBy(c => c.DisplayName)
                .ThenBy(c => c.ObservatoryName)
                .ToList();
        }
        /// <summary>
        /// An exact license id wins. When the id is missing or unmatched, both observatory and
        /// equipment ids are needed, and the first option with that pair is returned; otherwise the
        /// result is null.
        /// </summary>
        private SchedulerClientOption? FindMatchingClientOption(Guid? clientLicenseId, Guid? observatoryId, Guid? equipmentId)
        {
            if (clientLicenseId.HasValue)
            {
                var exactLicenseMatch = _clientOptions.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId.Value);
                if (exactLicenseMatch is not null)
                {
                    return exactLicenseMatch;
                }
            }

            if (!observatoryId.HasValue || !equipmentId.HasValue)
            {
                return null;
            }

            return _clientOptions.FirstOrDefault(c => c.ObservatoryId == observatoryId.Value && c.EquipmentId == equipmentId.Value);
        }

        /// <summary>
        /// Used when no client option applies. A preselected observatory is set even if it is not
        /// in the session list. When locked, that observatory is the only choice; otherwise all
        /// observatories are offered. Without a preselection, the first observatory is taken. The
        /// preselected equipment is used only if it survived filtering; otherwise the first
        /// filtered item is used.
        /// </summary>
        private async Task InitializeManualSetupAsync()
        {
            if (_preSelectedObservatoryId.HasValue)
            {
                _createDto.ObservatoryId = _preSelectedObservatoryId.Value;
                // When not locked, this shares the same list instance as _observatories rather
                // than copying it.
                _filteredObservatories = _lockPreselectedSetup
                    ? _observatories.Where(o => o.Id == _preSelectedObservatoryId.Value).ToList()
                    : _observatories;
                FilterEquipmentByObservatory();
            }
            else
            {
                _filteredObservatories = _observatories;
                if (_observatories.Any())
                {
                    _createDto.ObservatoryId = _observatories.First().Id;
                    FilterEquipmentByObservatory();
                }
            }

            if (_preSelectedEquipmentId.HasValue && _filteredEquipment.Any(e => e.Id == _preSelectedEquipmentId.Value))
            {
                _createDto.EquipmentId = _preSelectedEquipmentId.Value;
            }
            else if (_filteredEquipment.Any())
            {
                _createDto.EquipmentId = _filteredEquipment.First().Id;
            }

            // Exposure templates are loaded only once equipment is known, while LoadTemplates
            // still runs and falls back to user templates.
            if (_createDto.EquipmentId != Guid.Empty)
            {
                await LoadExposureTemplatesForEquipment(_createDto.EquipmentId);
            }

            await LoadTemplates();
        }

        /// <summary>
        /// Derives the observatory and equipment from the client option and narrows both choice
        /// lists to those single entries. Entries missing from the session lists leave the choice
        /// lists empty. The DTO ids must be set before the exposure template load, which reads
        /// _createDto.ObservatoryId. Initial loads pass false, while user client changes pass true
        /// to drop goals and the template selection.
        /// </summary>
        private async Task ApplyClientSelectionAsync(SchedulerClientOption clientOption, bool clearExistingGoals)
        {
            _useManualSetup = false;
            _createDto.ObservatoryId = clientOption.ObservatoryId;
            _createDto.EquipmentId = clientOption.EquipmentId;
            _filteredObservatories = _observatories.Where(o => o.Id == clientOption.ObservatoryId).ToList();
            _filteredEquipment = _equipment.Where(e => e.Id == clientOption.EquipmentId).ToList();

            await LoadExposureTemplatesForEquipment(clientOption.EquipmentId);

            if (clearExistingGoals)
            {
                _createDto.ImagingGoals.Clear();
                _selectedTemplateId = null;
            }

            await LoadTemplates();
            StateHasChanged();
        }

    }
}

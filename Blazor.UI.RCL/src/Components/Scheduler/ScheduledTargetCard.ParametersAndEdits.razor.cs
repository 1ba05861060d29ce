/*
 * Drives one scheduled-target card: it holds the card's parameters, keeps its chart and imaging
 * panels in step with incoming parameters, and saves inline edits to the target through the
 * scheduled-target service. OnParametersSet compares chart inputs with the values last seen and
 * clears local chart data only when one of them changed. It also opens the chart and imaging
 * sections when their auto-expand flags change, starting loads without awaiting them. Each
 * single-field save handler writes the new value onto Target and then calls SaveTargetUpdate,
 * which posts the whole editable field set and passes the server's copy to OnTargetUpdated. After
 * the first render the card computes the next opposition date and, on non-mobile platforms,
 * fetches a cached AstroBin image if one is assigned but not yet loaded.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Shared.Services.Interfaces;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.ProgressBar;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class ScheduledTargetCard : ApplicationComponentBase
    {
        /// <summary>
        /// Required by the card: nearly every method reads Target without a null check, and several
        /// edit handlers write fields onto it directly or replace it, so the parent's object may be
        /// changed in place.
        /// </summary>
        [Parameter] public ScheduledTargetDto Target { get; set; } = null!;
        [Parameter] public EventCallback<ScheduledTargetDto> OnEdit { get; set; }
        [Parameter] public EventCallback<Guid> OnDelete { get; set; }
        [Parameter] public EventCallback<Guid> OnViewSessions { get; set; }
        [Parameter] public EventCallback<ScheduledTargetDto> OnViewCaptures { get; set; }
        [Parameter] public EventCallback<ScheduledTargetDto> OnTargetUpdated { get; set; }

        // Multi-select parameters
        [Parameter] public bool IsMultiSelectMode { get; set; }
        [Parameter] public bool IsSelected { get; set; }
        /// <summary>
        /// Raised by OnCheckboxChangedNative with the target id and the new checked state;
        /// IsSelected is copied to the local selection on each parameter set.
        /// </summary>
        [Parameter] public EventCallback<(Guid targetId, bool isSelected)> OnSelectionChanged { get; set; }

        /// <summary>
        /// Read in OnParametersSet only when its value differs from the one last seen, so a parent
        /// that keeps passing true does not reopen a chart the user has closed.
        /// </summary>
        [Parameter] public bool AutoExpandCharts { get; set; } = false;

        // Chart-related parameters
        [Parameter] public DeepSkyObjectDto? DeepSkyObject { get; set; }
        /// <summary>
        /// Together with ChartEndTime, the target, the observatory and the deep-sky object, this
        /// value forms the set that decides when local chart data is thrown away.
        /// </summary>
        [Parameter] public DateTime? ChartStartTime { get; set; }
        [Parameter] public DateTime? ChartEndTime { get; set; }
        [Parameter] public bool ShowMoonDistance { get; set; } = false;
        /// <summary>
        /// Supplied chart data; when present, auto-expanding the chart does not start a local load.
        /// </summary>
        [Parameter] public BatchChartDataResponseDto? ChartData { get; set; }
        [Parameter] public ObservatoryDto? Observatory { get; set; }

        /// <summary>
        /// Per-profile moon avoidance settings (Name is the unique key). Optional.
        /// </summary>
        [Parameter] public Dictionary<string, MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }

        // Imaging Possibilities parameters
        [Parameter] public bool AutoExpandImagingPossibilities { get; set; } = false;
        /// <summary>
        /// A null list means "not loaded yet" and is the condition that lets auto-expand request a
        /// load; an empty list does not trigger one.
        /// </summary>
        [Parameter] public List<DailyImagingPossibility>? ImagingPossibilities { get; set; }
        [Parameter] public bool IsLoadingImagingPossibilities { get; set; }

        // Year view toggle
        [Parameter] public bool ShowLoadFullYearButton { get; set; } = false;
        [Parameter] public EventCallback<Guid> OnLoadFullYear { get; set; }

        // Imaging possibilities loading
        [Parameter] public EventCallback<Guid> OnLoadImagingPossibilitiesNeeded { get; set; }
        /// <summary>
        /// Passes the target together with the chosen date so the parent knows which card raised
        /// the selection.
        /// </summary>
        [Parameter] public EventCallback<(ScheduledTargetDto target, DateTime date)> OnImagingDateSelected { get; set; }

        // Compact mode parameter
        [Parameter] public bool CompactMode { get; set; } = false;

        // Image visibility override - when true, hides image regardless of ShowImage flag
        [Parameter] public bool HideImages { get; set; } = false;

        // Scheduler template options for status assignment
        [Parameter] public List<SchedulerTargetTemplateDto>? SchedulerTargetTemplates { get; set; }

        /// <summary>
        /// Summary and history of captured images shown by the card's markup; this file only passes
        /// them through.
        /// </summary>
        [Parameter] public CapturedImageSummaryDto? CapturedImagesSummary { get; set; }
        [Parameter] public List<ImageHistoryItemDto>? ImageHistory { get; set; }

        // Imaging Progress
        [Parameter] public EventCallback<ScheduledTargetDto> OnEditImagingGoals { get; set; }
        /// <summary>
        /// Raised for the AstroBin assignment; the quick-edit menu offers this item on every card,
        /// and a removal item only when an image id is already set.
        /// </summary>
        [Parameter] public EventCallback<ScheduledTargetDto> OnAssignAstroBinImage { get; set; }
        [Parameter] public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }

        /// <summary>
        /// Returns a completed task when no parent handler is wired, so the delete button is a
        /// no-op on cards that do not support deletion.
        /// </summary>
        private Task HandleDeleteClick()
        {
            // Only invoke if delegate is assigned
            return OnDelete.HasDelegate ? OnDelete.InvokeAsync(Target.Id) : Task.CompletedTask;
        }

        /// <summary>
        /// True when running in the browser (WebAssembly), where imaging possibilities are loaded
        /// on request instead of automatically.
        /// </summary>
        private bool UseManualImagingLoad => OperatingSystem.IsBrowser();
        /// <summary>
        /// True when either the chart section or the imaging section can be shown at all.
        /// </summary>
        private bool HasCompactDetailToggles =>
            ShowCharts || ShowImagingPossibilities;
        /// <summary>
        /// Matches a "Collab" user tag in any case, or a name ending in " (Collab)" in any case;
        /// for example "M31 (collab)" shows the badge.
        /// </summary>
        private bool ShowCollaborationBadge =>
            Target.UserTags?.Any(tag => string.Equals(tag, "Collab", StringComparison.OrdinalIgnoreCase)) == true
            || Target.Name.EndsWith(" (Collab)", StringComparison.OrdinalIgnoreCase);
        private string CollaborationBadgeText => "Collab project";
        private string CollaborationBadgeTitle => "This scheduled target belongs to a collaboration project.";

        /// <summary>
        /// The observatory parameter wins; the session's selected observatory is the fallback, and
        /// both chart loading and the chart key use this value.
        /// </summary>
        private ObservatoryDto? EffectiveObservatory => Observatory ?? SessionData.SelectedObservatory;

        /// <summary>
        /// Builds a key that changes whenever target, observatory or time window changes, with
        /// placeholders for missing parts; with no observatory and no end time it reads
        /// "{id}:no-observatory:{startTicks}:no-end".
        /// </summary>
        private string ChartInstanceKey =>
            $"{Target.Id}:{EffectiveObservatory?.Id.ToString() ?? "no-observatory"}:{ChartStartTime?.Ticks.ToString() ?? "no-start"}:{ChartEndTime?.Ticks.ToString() ?? "no-end"}";

        /// <summary>
        /// Runs once per component instance; the flag it sets controls the AstroBin fetch after
        /// first render and which quick-edit items appear.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Detect mobile platform once for timing optimizations
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        /// <summary>
        /// Runs on every parameter update from the parent, so each step here must be cheap and must
        /// not undo user state unless its inputs really changed.
        /// </summary>
        protected override void OnParametersSet()
        {
            // The local checkbox state follows the parent on every update; a local toggle only
            // lasts until the parent passes IsSelected again.
            isSelectedLocal = IsSelected;

            // Only clear chart data if the observatory or target actually changed
            // Don't clear on every parameter set, as that would destroy cached/prefetched data
            var chartDataChanged = _lastChartTargetId != Target.Id ||
                                  _lastChartObservatoryId != EffectiveObservatory?.Id ||
                                  _lastChartDsoId != DeepSkyObject?.Id ||
                                  _lastChartStartTime != ChartStartTime ||
                                  _lastChartEndTime != ChartEndTime;

            // On any change the loading flag is reset as well, so an older load still in flight is
            // no longer treated as current by the next auto-expand check.
            if (chartDataChanged)
            {
                // Dropping local data here lets a later expand load the chart for the new inputs
                // instead of showing another target's or observatory's curve.
                _localChartData = null;
                _isLoadingChart = false;
                _lastChartTargetId = Target.Id;
                _lastChartObservatoryId = EffectiveObservatory?.Id;
                _lastChartDsoId = DeepSkyObject?.Id;
                _lastChartStartTime = ChartStartTime;
                _lastChartEndTime = ChartEndTime;
            }

            // The template picker is reset from Target on every parameter set, which also undoes
            // an unsaved local pick once the parent re-renders the card.
            _selectedTemplateId = Target.SchedulerTargetTemplateId;

            // When charts cannot be shown the section is forced closed, and the last auto-expand
            // value is left as it was.
            if (!ShowCharts)
            {
                isChartExpanded = false;
            }
            else if (_lastAutoExpandCharts != AutoExpandCharts)
            {
                // Follows the flag only on a transition, so a user who toggles the chart by hand
                // keeps that choice until the flag flips again.
                isChartExpanded = AutoExpandCharts;
                _lastAutoExpandCharts = AutoExpandCharts;

                // A load starts only when no data is supplied or held locally, both observatory
                // and object are known, and no load is running.
                if (AutoExpandCharts && ChartData == null && _localChartData == null &&
                    EffectiveObservatory != null && DeepSkyObject != null && !_isLoadingChart)
                {
                    // Not awaited, so parameter setting finishes without waiting; the load method
                    // has to update state and re-render on its own.
                    _ = LoadChartForEffectiveObservatory();
                }
            }

            // Mirrors the chart logic: hidden section means closed, otherwise the expanded state
            // changes only when the auto-expand flag changes.
            if (!ShowImagingPossibilities)
            {
                isImagingExpanded = false;
            }
            else if (_lastAutoExpandImaging != AutoExpandImagingPossibilities)
            {
                isImagingExpanded = AutoExpandImagingPossibilities;
                _lastAutoExpandImaging = AutoExpandImagingPossibilities;

                // Only auto-trigger load if:
                // 1. Flag is true
                // 2. ImagingPossibilities is null (not already loaded)
                // 3. Not currently loading
                // 4. Callback is wired
                if (AutoExpandImagingPossibilities && ImagingPossibilities == null && !IsLoadingImagingPossibilities)
                {
                    // With no handler wired there is no one to load the data, so the section opens
                    // empty instead of calling out.
                    if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
                    {
                        // Fire-and-forget; the parent is expected to set
                        // IsLoadingImagingPossibilities and ImagingPossibilities through later
                        // parameter updates.
                        _ = LoadImagingPossibilities();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the parent to load imaging possibilities for this target; the delegate check
        /// repeats here because the method is also reachable without the one in OnParametersSet.
        /// </summary>
        private async Task LoadImagingPossibilities()
        {
            if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
            {
                await OnLoadImagingPossibilitiesNeeded.InvokeAsync(Target.Id);
            }
        }

        /// <summary>
        /// Both steps are awaited in turn on the first render only, so the opposition date is
        /// computed before any AstroBin fetch starts.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The flag is set both on success and on failure, so the calculation runs at most
                // once per component instance.
                if (!_oppositionDateCalculated)
                {
                    await CalculateOppositionDate();
                }

                // Load cached AstroBin image if assigned but not cached (desktop only)
                if (!_isMobilePlatform && !string.IsNullOrEmpty(Target.AstroBinImageId) &&
                    string.IsNullOrEmpty(Target.AstroBinCachedImageDataBase64))
                {
                    // Skipped on mobile platforms and when image data is already cached on the
                    // target.
                    await LoadAstroBinCachedImage();
                }
            }
        }

        /// <summary>
        /// Writes the returned base64 data and content type onto the target object itself, so the
        /// image stays with that object for later renders.
        /// </summary>
        private async Task LoadAstroBinCachedImage()
        {
            try
            {
                // A null result leaves the target unchanged; Item1 holds the base64 image data and
                // Item2 its content type.
                var result = await ScheduledTargetService.GetAstroBinCachedImageAsync(Target.AstroBinImageId!);
                if (result != null)
                {
                    Target.AstroBinCachedImageDataBase64 = result.Value.Item1;
                    Target.AstroBinCachedImageContentType = result.Value.Item2;
                    StateHasChanged(); // Trigger re-render to display the image
                }
            }
            catch (Exception ex)
            {
                // Errors go to the console only; the card keeps rendering without the image.
                Console.WriteLine($"Error loading AstroBin cached image: {ex.Message}");
            }
        }

        private async Task OnCheckboxChangedNative(ChangeEventArgs args)
        {
            // The browser may report the value as a bool or as text; only a bool true or the text
            // "true" in any case counts as checked, anything else as unchecked.
            var isChecked = args.Value is bool b ? b : string.Equals(args.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            isSelectedLocal = isChecked;
            // Fire event after local state is updated
            if (OnSelectionChanged.HasDelegate)
                await OnSelectionChanged.InvokeAsync((Target.Id, isChecked));
        }

        /// <summary>
        /// The only single-field save that reports success with a toast; on failure the new
        /// priority stays on Target.
        /// </summary>
        private async Task HandlePrioritySave(int newPriority)
        {
            try
            {
                Target.Priority = newPriority;
                await SaveTargetUpdate();
                NotificationService.ShowToast(EToastType.Success, $"Priority set to {newPriority}", "Success", 5000);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save priority");
                NotificationService.ShowToast(EToastType.Error, "Failed to save priority", "Error", 5000);
            }
        }

        /// <summary>
        /// Builds its own DTO instead of calling SaveTargetUpdate: coordinates, magnitude and size
        /// are not sent, and the server's copy replaces Target here instead of going to
        /// OnTargetUpdated.
        /// </summary>
        private async Task HandleRepeatCountSave(int newRepeatCount)
        {
            try
            {
                Target.RepeatCount = newRepeatCount;
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = Target.Id,
                    Name = Target.Name,
                    Description = Target.Description,
                    Priority = Target.Priority,
                    RepeatCount = Target.RepeatCount,
                    ObjectType = Target.ObjectType,
                    PA = Target.PA
                };

                var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                // Assigning a parameter locally lasts only until the parent next passes Target,
                // which then overrides it.
                Target = updatedTarget;
                StateHasChanged();
                NotificationService.ShowToast(EToastType.Success, $"Goal multiplier set to {newRepeatCount}x", "Success", 5000);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save goal multiplier");
                NotificationService.ShowToast(EToastType.Error, "Failed to save goal multiplier", "Error", 5000);
            }
        }

        private async Task HandleNameSave(string newName)
        {
            try
            {
                // A failed save here or in the single-field saves below shows an error toast. The
                // edited value stays on Target.
                Target.Name = newName;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save name");
                NotificationService.ShowToast(EToastType.Error, "Failed to save name", "Error", 5000);
            }
        }

        /// <summary>
        /// Same pattern as the name save: set the field, save everything, toast on failure without
        /// rolling back.
        /// </summary>
        private async Task HandleDescriptionSave(string newDescription)
        {
            try
            {
                Target.Description = newDescription;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save description");
                NotificationService.ShowToast(EToastType.Error, "Failed to save description", "Error", 5000);
            }
        }

        private async Task HandleObjectTypeSave(string newObjectType)
        {
            try
            {
                Target.ObjectType = newObjectType;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save object type");
                NotificationService.ShowToast(EToastType.Error, "Failed to save object type", "Error", 5000);
            }
        }

        /// <summary>
        /// Position angle is sent as entered; no range check is done here.
        /// </summary>
        private async Task HandlePASave(double newPA)
        {
            try
            {
                Target.PA = newPA;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save PA");
                NotificationService.ShowToast(EToastType.Error, "Failed to save PA", "Error", 5000);
            }
        }

        /// <summary>
        /// Right ascension is stored in hours, as CalculateOppositionDate multiplies it by 15 to
        /// get degrees.
        /// </summary>
        private async Task HandleRightAscensionSave(double newRightAscension)
        {
            try
            {
                Target.RightAscension = newRightAscension;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save RA");
                NotificationService.ShowToast(EToastType.Error, "Failed to save RA", "Error", 5000);
            }
        }

        private async Task HandleDeclinationSave(double newDeclination)
        {
            try
            {
                Target.Declination = newDeclination;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save Dec");
                NotificationService.ShowToast(EToastType.Error, "Failed to save Dec", "Error", 5000);
            }
        }

        /// <summary>
        /// Sets both coordinates before a single save, so the server never receives one new
        /// coordinate with the other still old.
        /// </summary>
        private async Task HandleCoordinatesSave((double rightAscension, double declination) coordinates)
        {
            try
            {
                Target.RightAscension = coordinates.rightAscension;
                Target.Declination = coordinates.declination;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save coordinates");
                NotificationService.ShowToast(EToastType.Error, "Failed to save coordinates", "Error", 5000);
            }
        }

        /// <summary>
        /// Null clears the magnitude; SaveTargetUpdate sends the null on to the service.
        /// </summary>
        private async Task HandleMagnitudeSave(double? newMagnitude)
        {
            try
            {
                Target.MagnitudeV = newMagnitude;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save magnitude");
                NotificationService.ShowToast(EToastType.Error, "Failed to save magnitude", "Error", 5000);
            }
        }

        private async Task HandleSizeMaxSave(double? newSizeMax)
        {
            try
            {
                Target.SizeMaxArcmin = newSizeMax;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save size max");
                NotificationService.ShowToast(EToastType.Error, "Failed to save size max", "Error", 5000);
            }
        }

        private async Task HandleSizeMinSave(double? newSizeMin)
        {
            try
            {
                Target.SizeMinArcmin = newSizeMin;
                await SaveTargetUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save size min");
                NotificationService.ShowToast(EToastType.Error, "Failed to save size min", "Error", 5000);
            }
        }

        /// <summary>
        /// Item ids must match the cases in HandleSessionsGoalsMenuSelected, which ignores ids it
        /// does not know.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetSessionsGoalsMenuItems()
        {
            yield return new AmDropdownItem
            {
                Id = "edit-base",
                Text = localizer["BaseData"]
            };
            yield return new AmDropdownItem
            {
                Id = "edit-goals",
                Text = localizer["ExposuresAndPanels"]
            };
        }

        /// <summary>
        /// Item ids are matched by whichever handler receives menu selections; the toggle texts
        /// carry a check mark when their section is open.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetQuickEditMenuItems()
        {
            // Section toggles appear on mobile, or on desktop outside compact mode.
            if (_isMobilePlatform || !CompactMode)
            {
                if (ShowCharts)
                {
                    yield return new AmDropdownItem
                    {
                        Id = "toggle-chart",
                        Text = isChartExpanded ? "Chart ✓" : "Chart",
                        IconCss = "e-icons e-chart"
                    };
                }
            }

            if (_isMobilePlatform || !CompactMode)
            {
                if (ShowImagingPossibilities)
                {
                    yield return new AmDropdownItem
                    {
                        Id = "toggle-imaging",
                        Text = isImagingExpanded ? "Imaging ✓" : "Imaging",
                        IconCss = "e-icons e-table"
                    };
                }
            }

            // The separator is emitted only when at least one section toggle was emitted above,
            // using the same two conditions.
            if ((_isMobilePlatform || !CompactMode) && (ShowCharts || ShowImagingPossibilities))
            {
                yield return new AmDropdownItem { IsSeparator = true };
            }

            // When the image is hidden, compact mode shows the localized "HideImage" text and
            // normal mode shows "Image".
            yield return new AmDropdownItem
            {
                Id = "toggle-image",
                Text = Target.ShowImage
                    ? "Image ✓"
                    : (CompactMode ? localizer["HideImage"] : "Image"),
                IconCss = "e-icons e-image"
            };
            yield return new AmDropdownItem { IsSeparator = true };
            yield return new AmDropdownItem
            {
                Id = "astrobin",
                Text = localizer["AssignAstroBinImage"]
            };
            if (!string.IsNullOrEmpty(Target.AstroBinImageId))
            {
                yield return new AmDropdownItem
                {
                    Id = "remove-astrobin",
                    Text = localizer["RemoveAstroBinImage"]
                };
            }
            yield return new AmDropdownItem
            {
                Id = "export-astrobin-summary",
                Text = "Export AstroBin CSV"
            };
        }

        /// <summary>
        /// Dispatches menu ids to the matching callbacks; unmatched ids do nothing.
        /// </summary>
        private async Task HandleSessionsGoalsMenuSelected(string itemId)
        {
            switch (itemId)
            {
                case "view-sessions":
                    await OnViewSessions.InvokeAsync(Target.Id);
                    break;
                case "edit-base":
                    await InvokeEditTargetAsync();
                    break;
                case "edit-goals":
                    await HandleEditImagingGoals();
                    break;
            }
        }

        /// <summary>
        /// Skips the call when no edit handler is wired or Target is null.
        /// </summary>
        private async Task InvokeEditTargetAsync()
        {
            if (Target is not null && OnEdit.HasDelegate)
            {
                await OnEdit.InvokeAsync(Target);
            }
        }

        private async Task HandleEditImagingGoals()
        {
            if (OnEditImagingGoals.HasDelegate)
            {
                await OnEditImagingGoals.InvokeAsync(Target);
            }
        }

        /// <summary>
        /// Returns at once when the same template is picked again, so no request is made for a
        /// no-op selection.
        /// </summary>
        private async Task HandleTemplateChanged(Guid? newTemplateId)
        {
            if (_selectedTemplateId == newTemplateId) return;

            _selectedTemplateId = newTemplateId;
            // Waits 100 ms after updating the local selection and before sending the save request.
            await Task.Delay(100);
            
            // Save the template change to the API
            try
            {
                // Create minimal update DTO with only the template change
                var updateDto = new UpdateScheduledTargetDto
                {
                    // Required identification fields
                    Id = Target.Id,
                    
                    // Required fields (must not be null)
                    Name = Target.Name,
                    Description = Target.Description,
                    
                    RepeatCount = Target.RepeatCount, // Keep the repeat count as-is
                    
                    Priority = Target.Priority, // Keep the priority as-is
                    
                    ObjectType = Target.ObjectType, // Keep the object type as-is
                    PA = Target.PA, // Keep the PA value as-is
                    
                    // Template change
                    SchedulerTargetTemplateId = newTemplateId,
                    UpdateSchedulerTargetTemplate = true // Explicitly mark that we're updating the template
                };
                
                // The update flag marks the template field as changed, so a null id clears the
                // template instead of being read as "not sent".
                var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                
                // Only update the template properties, don't replace the entire target
                Target.SchedulerTargetTemplateId = updatedTarget.SchedulerTargetTemplateId;
                // Only the template fields are copied back, so unsaved local edits elsewhere on
                // Target are not overwritten by the server's copy.
                Target.SchedulerTargetTemplate = updatedTarget.SchedulerTargetTemplate;
                
                NotificationService.ShowToast(EToastType.Success, newTemplateId.HasValue 
                    ? localizer["TemplateAssigned"] 
                    : localizer["TemplateCleared"], "Success", 5000);
            }
            catch (Exception ex)
            {
                // On failure the picker goes back to the template still stored on Target, which
                // was not changed before the save.
                Logger.LogError(ex, "Failed to save template assignment");
                NotificationService.ShowToast(EToastType.Error, "Failed to save template assignment", "Error", 5000);
                
                // Revert the local change on error
                _selectedTemplateId = Target.SchedulerTargetTemplateId;
            }
        }

        /// <summary>
        /// Takes the edited target from the goals dialog, notifies the parent, then re-renders
        /// through InvokeAsync so the call also works from off the render context.
        /// </summary>
        private async Task HandleImagingGoalsUpdated(ScheduledTargetDto updatedTarget)
        {
            Target = updatedTarget;
            if (OnTargetUpdated.HasDelegate)
            {
                await OnTargetUpdated.InvokeAsync(updatedTarget);
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only sets the flag; the dialog in the markup is shown from it.
        /// </summary>
        private void OpenMosaicPanelsDialog()
        {
            _showMosaicPanelsDialog = true;
        }

        /// <summary>
        /// Sends all editable fields from Target, so each caller must write its change onto Target
        /// first; exceptions from the service reach the caller, which handles them.
        /// </summary>
        private async Task SaveTargetUpdate()
        {
            var updateDto = new UpdateScheduledTargetDto
            {
                // Required identification fields
                Id = Target.Id,
                
                // Required fields (must not be null)
                Name = Target.Name,
                Description = Target.Description,
                
                // Coordinate information
                RightAscension = Target.RightAscension,
                Declination = Target.Declination,
                
                // Physical properties
                MagnitudeV = Target.MagnitudeV,
                SizeMinArcmin = Target.SizeMinArcmin,
                SizeMaxArcmin = Target.SizeMaxArcmin,
                
                RepeatCount = Target.RepeatCount,
                
                Priority = Target.Priority,
                
                // Additional ObjectType and PA fields
                ObjectType = Target.ObjectType,
                PA = Target.PA
            };

            // The server's copy goes only to the parent; Target keeps the locally edited object.
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

            if (OnTargetUpdated.HasDelegate)
            {
                await OnTargetUpdated.InvokeAsync(updatedTarget);
            }
            
            // Refresh the component to show updated data
            StateHasChanged();
        }

        /// <summary>
        /// Returns an empty list when the session has no type list, so the dropdown renders with no
        /// options.
        /// </summary>
        private List<string> GetObjectTypeOptions()
        {
            // Use only base DSO types (excludes imaging transform types)
            return SessionData.DSOObjectTypesBaseOnly?.Select(o => o.Value).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Uses the session's astronomical date when present, otherwise local time, as the starting
        /// point for the search.
        /// </summary>
        private async Task CalculateOppositionDate()
        {
            try
            {
                var currentTime = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Now;
                // Right ascension is in hours and the service takes degrees: 5.5 h × 15 = 82.5°.
                _calculatedOppositionDate = await AstronomyService.CalculateNextOppositionDateAsync(
                    Target.RightAscension * 15.0, // hours to degrees
                    Target.Declination,
                    currentTime
                );
                _oppositionDateCalculated = true;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calculating next opposition date: {ex.Message}");
                // A failed calculation leaves the date null and marks it done, so it is not
                // retried on later renders.
                _calculatedOppositionDate = null;
                _oppositionDateCalculated = true;
            }
        }

        /// <summary>
        /// Any null date, whether not yet computed or after a failed calculation, is shown as
        /// "Calculating...".
        /// </summary>
        private string GetOppositionDateDisplay()
        {
            if (_calculatedOppositionDate.HasValue)
            {
                return _calculatedOppositionDate.Value.ToString("MMM dd, yyyy");
            }
            return "Calculating...";
        }

        /// <summary>
        /// For a 3×2 mosaic with 15 percent overlap this gives "3×2 (15% overlap)"; non-mosaic
        /// targets show the localized "No".
        /// </summary>
        private string GetMosaicDisplay()
        {
            if (Target.IsMosaic)
            {
                return $"{Target.MosaicPanelsX}×{Target.MosaicPanelsY} ({Target.MosaicOverlapPercent}% overlap)";
            }
            return localizer["No"];
        }

        private string GetCompactMosaicTagDisplay()
        {
            return $"{localizer["Mosaic"]}: {(Target.IsMosaic ? GetMosaicPanelsCompactDisplay() : localizer["No"])}";
        }

        /// <summary>
        /// Thresholds are checked from the top: 100 or more is success, 75 to under 100 is info, 40
        /// to under 75 is accent; for example 80 gives the info class.
        /// </summary>
        private string GetCompactOverallProgressChipClass()
        {
            var percentage = CalculateOverallPercentage();

            return percentage switch
            {
                >= 100 => "sched-target-chip--success text-emerald-100",
                >= 75 => "sched-target-chip--info text-sky-100",
                >= 40 => "sched-target-chip--accent text-blue-100",
                _ => "sched-target-chip--muted text-gray-100"
            };
        }

        private string GetMosaicPanelsCompactDisplay()
        {
            return $"{Target.MosaicPanelsX}×{Target.MosaicPanelsY}";
        }

        /// <summary>
        /// Delegates to the shared helper so the full-size badge matches other views.
        /// </summary>
        private string GetStatusBadgeClass(ScheduledTargetStatus statusToCheck) =>
            StatusBadgeHelper.GetStatusBadgeClass(statusToCheck);

        /// <summary>
        /// Each known status gets its own tone class; any other status falls back to a neutral
        /// tone, and every case shares the same pill layout classes.
        /// </summary>
        private string GetCompactStatusBadgeClass(ScheduledTargetStatus statusToCheck)
        {
            var toneClass = statusToCheck switch
            {
                ScheduledTargetStatus.Completed => "bg-green-500/20 text-green-100",
                ScheduledTargetStatus.InProgress => "bg-blue-500/20 text-blue-100",
                ScheduledTargetStatus.Planned => "bg-amber-500/20 text-amber-100",
                ScheduledTargetStatus.Paused => "bg-gray-500/20 text-gray-100",
                _ => "bg-white/10 text-gray-100"
            };

            return $"inline-flex min-h-[1.75rem] items-center rounded-full px-2.5 py-1 text-[10px] font-medium leading-none {toneClass}";
        }

        /// <summary>
        /// The primary modifier marks an expanded section's toggle button as active.
        /// </summary>
        private string GetSectionToggleButtonCss(bool isExpanded)
        {
            const string baseClass = "am-action-btn am-action-btn--icon";
            return isExpanded ? $"{baseClass} am-action-btn--primary" : baseClass;
        }

        /// <summary>
        /// The tooltip describes the action a click would take, so it reads "hide" while the chart
        /// is open.
        /// </summary>
        private string GetChartToggleTitle() =>
            isChartExpanded ? localizer["HideAltitudeChart"] : localizer["ShowAltitudeChart"];

        private string GetImagingToggleTitle() =>
            isImagingExpanded ? localizer["HideImagingPossibilities"] : localizer["ShowImagingPossibilities"];
    }
}

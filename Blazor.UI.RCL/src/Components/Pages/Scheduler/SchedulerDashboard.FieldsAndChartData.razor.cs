using Blazor.Model.Enums;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.Buttons;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;


namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboard : ApplicationComponentBase
	{

		#region **********  Variables and Properties  **********

		[Inject] private ILogger<SchedulerDashboard> Logger { get; set; }
		[Inject] private ISchedulerConfigurationApiService SchedulerConfigService { get; set; }
		[Inject] private ICapturedImageApiService CapturedImageService { get; set; }
		[Inject] private ISchedulerTargetTemplateApiService SchedulerTargetTemplateService { get; set; }
		[Inject] private IAstronomyService AstronomyService { get; set; }
		[Inject] private UserPreferenceService UserPreferenceService { get; set; }
		[Inject] private NavigationManager Navigation { get; set; }
		[Inject] private SessionData SessionData { get; set; }
		[Inject] private IImagingPossibilitiesService ImagingPossibilitiesService { get; set; }
		[Inject] private WeatherDataService WeatherDataService { get; set; }
		[Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceService { get; set; }
		[Inject] private IEquipmentApiService EquipmentService { get; set; }
		[Inject] private IObservatoryApiService ObservatoryService { get; set; }
		[Inject] private IScheduledTargetApiService TargetService { get; set; }
		[Inject] private IRemoteCommandApiService RemoteCommandService { get; set; }
		[Inject] private IClientConfigurationApiService ClientConfigService { get; set; }
		[Inject] private IClientLicenseApiService ClientLicenseService { get; set; }
		[Inject] private IScheduledSessionApiService SessionService { get; set; }
		[Inject] private IStringLocalizer<AppRes> localizer { get; set; }

		// State
		private bool _loading = true;

		// Data
		private List<ObservatoryDto> _observatories = new();
		private List<EquipmentDto> _allEquipment = new();
		private List<EquipmentDto> _filteredEquipment = new();
		private List<ScheduledTargetDto> _allTargets = new();
		private List<ClientStatusDto> _clientStatuses = new();
		private List<SchedulerConfigurationDto> _schedulerConfigurations = new();
		private List<ScheduledTargetDto> _filteredScheduledTargets = new();
		private List<ScheduledTargetDto> _displayedTargets = new(); // Can contain targets with importance = 0
		
		// Target deletion state
		private Guid _targetToDeleteId = Guid.Empty;
		private string _deleteConfirmMessage = "";
		

		
		// Time line settings
		private bool _showCharts = true;
		private bool _showImagingPossibilities = true;
		private Dictionary<Guid, DeepSkyObjectDto> _dsoData = new(); // Cache for DSO data
		
		// Caching for imaging data
		private Dictionary<Guid, List<DailyImagingPossibility>> _imagingPossibilitiesData = new();
		private HashSet<Guid> _loadingImagingPossibilities = new();
		private HashSet<Guid> _showLoadFullYearButtons = new();
		
		// Caching for captured images
		private Dictionary<Guid, CapturedImageSummaryDto> _capturedImagesSummaries = new();
		private Dictionary<Guid, List<CapturedImageDto>> _capturedImagesByTargetCache = new();
		
		// Caching for image history
		private Dictionary<Guid, List<ImageHistoryItemDto>> _imageHistoryCache = new();
				
		// Performance caching for imaging possibilities
		private Dictionary<Guid, List<DailyImagingPossibility>> _imagingPossibilitiesCache = new();
		private Dictionary<Guid, bool> _imagingLoadingStates = new();
		private readonly object _imagingStateLock = new();
		private Dictionary<Guid, bool> _showFullYearButtons = new();
		
		// Target selection and search
		private HashSet<Guid> _selectedTargets = new();
		private string _targetSearchText = "";
		
		// Sorting
		private bool _sortAscending = true;

		private string _targetStatusFilter = "All";

		// Card view mode
		private string _viewMode = "normal"; // "normal", "compact", "list"

		// Group by options - configurable and ordered list
		private List<TargetGroupByOption> _cardGroupByOptions = new() 
		{ 
			TargetGroupByOption.ByStatus, 
			TargetGroupByOption.ByPriority, 
			TargetGroupByOption.ByAltitude,
			TargetGroupByOption.ByTransitOffset,
			TargetGroupByOption.ByTransitTime,
		};

		// Pagination - handled by TableNavigator in TableControl
		private int _currentPage = 1;
		private int _pageSize = 20;
		private int _totalPages = 1;
		private List<ScheduledTargetDto> _pagedTargets = new();

		// Sort field enum for targets
		private enum ScheduledTargetSortField
		{
			CreatedDate,
			Name,
			Priority,
			Status,
		}

		// Sort options
		private List<ScheduledTargetSortField> _sortFieldOptions = new()
		{
			ScheduledTargetSortField.Priority,
			ScheduledTargetSortField.Name,
			ScheduledTargetSortField.Status,
			ScheduledTargetSortField.CreatedDate
		};

		// Status filter options
		private List<string> _statusFilterOptions = new()
		{
			"All",
			"Active", 
			"Paused",
			"Completed",
			"Archived"
		};

		#endregion

		#region **********  Methods  **********

		private async Task LoadChartDataForTargets()
		{
			if (SessionData?.SelectedObservatory == null)
			{
				return;
			}

			if (!_pagedTargets.Any())
			{
				return;
			}

			var stopwatch = Stopwatch.StartNew();
			try
			{
				// Load chart data for all targets that don't have it yet
				int loadedCount = 0;
				
				foreach (var target in _pagedTargets)
				{
					// Get DSO from cache
					var dso = _dsoData.GetValueOrDefault(target.Id);
					// Targets without DSO data are skipped silently and get no chart.
					if (dso == null) continue;

					var targetStopwatch = Stopwatch.StartNew();
					
					// Load chart data using SessionData method
					var request = SessionData.GetChartDataRequestDto(GetChartStartTime(), GetChartEndTime(), dso.RightAscension, dso.Declination);
					request.Id = target.Id;
					var batchResponse = await AstronomyService.GetBatchChartDataAsync(request);
					// Only non-empty responses are stored, so a target whose request returned no
					// points keeps whatever entry it already had.
					if (batchResponse?.DataPoints != null && batchResponse.DataPoints.Any())
					{
						// Stored by target Id, which also becomes the request Id above.
						SessionData.DSOChartData[target.Id] = batchResponse; // logic in API service returns cached, if available. So no need to cache here

						loadedCount++;
					}
				}

				// Trigger UI update
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error loading chart data for scheduled targets");
			}
		}

		private async Task LoadImageHistoryForTargets()
		{
			// Image history removed - handled by TableControl LazyLoad mechanism when expanding
			await Task.CompletedTask;
		}

		private async Task LoadInitialImagingPossibilitiesForTargets()
		{
			if (SessionData?.SelectedObservatory == null)
				return;

			if (!_filteredScheduledTargets.Any())
				return;

			var stopwatch = Stopwatch.StartNew();
			
			// Use parallel processing with the processor-optimized parallelism
			var maxDegreeOfParallelism = GetOptimalParallelism();
			var semaphore = new SemaphoreSlim(maxDegreeOfParallelism);
			
			// Each target gets its own task, but the semaphore lets only GetOptimalParallelism()
			// calculations run at once. The guard above checks _filteredScheduledTargets, while
			// this loop iterates _pagedTargets.
			var tasks = _pagedTargets.Select(async target =>
			{
				// WaitAsync is awaited before the try, so Release in the finally is reached only
				// after a slot was actually taken. The early return on a missing DSO still goes
				// through the finally and frees the slot.
				await semaphore.WaitAsync();
				var stopwatch = Stopwatch.StartNew();
				
				try
				{
					lock (_imagingStateLock)
					{
						// Show loading indicator
						_imagingLoadingStates[target.Id] = true;
						// Every target the initial pass touches is offered the full-year button.
						// HandleLoadFullYear removes the entry again once the user asks for it.
						_showLoadFullYearButtons.Add(target.Id);
					}

					var dso = _dsoData.GetValueOrDefault(target.Id);
					if (dso == null)
						return;

					// Calculate for 3 months: current month + next 2 months
					var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
					var toDate = fromDate.AddMonths(3);
					
					// Get filter assignments for this target
					var filterAssignments = GetFilterAssignmentsForTarget(target.RelevantFilters);

					// Use the global service to calculate imaging possibilities with filter assignments
					var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
						dso,
						SessionData.SelectedObservatory,
						fromDate,
						toDate,
						filterAssignments,
						SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>());
					
					// Cache the result
					lock (_imagingStateLock)
					{
						_imagingPossibilitiesCache[target.Id] = possibilities;
						_imagingPossibilitiesData[target.Id] = possibilities; // Keep existing for forecast charts
					}
				}
				catch (Exception)
				{
					// Cache empty result to avoid repeated failures
					lock (_imagingStateLock)
					{
						_imagingPossibilitiesCache[target.Id] = new List<DailyImagingPossibility>();
						_imagingPossibilitiesData[target.Id] = new List<DailyImagingPossibility>();
					}
				}
				finally
				{
					// Hide loading indicator
					lock (_imagingStateLock)
					{
						_imagingLoadingStates[target.Id] = false;
					}
					semaphore.Release();
				}
			});

			await Task.WhenAll(tasks);
			
			// Final UI update
			await InvokeAsync(StateHasChanged);
		}

		private int GetOptimalParallelism()
		{
			// Use processor count but cap it to avoid overwhelming the system
			var processorCount = Environment.ProcessorCount;
			
			// Use half of available processors, minimum 1, maximum 4 for stability
			return Math.Max(1, Math.Min(processorCount / 2, 4));
		}

		/// <summary>
		/// Handles loading full year of data for a target when user clicks the button.
		/// </summary>
		private async Task HandleLoadFullYear(Guid targetId)
		{
			var target = _allTargets.FirstOrDefault(t => t.Id == targetId);
			if (target == null || SessionData?.SelectedObservatory == null)
				return;

			try
			{
				_imagingLoadingStates[targetId] = true;
				// The button is removed before the calculation starts and is not restored on
				// failure. The catch leaves empty results instead.
				_showLoadFullYearButtons.Remove(targetId);
				_loadingImagingPossibilities.Add(targetId);
				await InvokeAsync(StateHasChanged);

				var dso = _dsoData.GetValueOrDefault(targetId);
				// A return here still runs the finally block, which clears the loading state and
				// re-renders.
				if (dso == null)
					return;

				// Calculate for full year: current month + 11 months
				var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				// One year from the first of the current month gives twelve whole months, e.g. 1
				// March to the next 1 March.
				var toDate = fromDate.AddYears(1);
				
				// Get filter assignments for this target
				var filterAssignments = GetFilterAssignmentsForTarget(target.RelevantFilters);

				// Use the global service to calculate imaging possibilities with filter assignments
				var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
					dso,
					SessionData.SelectedObservatory,
					fromDate,
					toDate,
					filterAssignments,
					SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>());
				
				// Cache the result
				_imagingPossibilitiesCache[targetId] = possibilities;
				_imagingPossibilitiesData[targetId] = possibilities; // Keep existing for forecast charts
			}
			catch (Exception ex)
			{
				// The failure is written only to the console, not to Logger.
				Console.WriteLine($"Error loading full year imaging possibilities for target {targetId}: {ex.Message}");
				_imagingPossibilitiesCache[targetId] = new List<DailyImagingPossibility>();
				_imagingPossibilitiesData[targetId] = new List<DailyImagingPossibility>();
			}
			finally
			{
				_imagingLoadingStates[targetId] = false;
				_loadingImagingPossibilities.Remove(targetId);
				await InvokeAsync(StateHasChanged);
			}
		}


		private async Task HandleImagingDateSelected((ScheduledTargetDto Target, DateTime SelectedDate) args)
		{
			// Log the selection for debugging
			Console.WriteLine($"Selected imaging date {args.SelectedDate:yyyy-MM-dd} for target {args.Target.Name}");
			
			// Selection is handled by the chart component itself
			
			await Task.CompletedTask;
		}

		private void PopulateDSOData()
		{
			_dsoData.Clear();
			// This must run before the chart and imaging loaders. Those loaders skip any target
			// that has no entry here.
			foreach (var target in _allTargets)
			{
				_dsoData[target.Id] = new DeepSkyObjectDto
				{
					Id = target.Id,
					PrimaryName = target.Name,
					DisplayName = target.Name,
					RightAscension = target.RightAscension * 15.0, // RA in degrees for DSO
					Declination = target.Declination,
					MagnitudeV = target.MagnitudeV,
					SizeMinArcmin = target.SizeMinArcmin,
					SizeMaxArcmin = target.SizeMaxArcmin
				};
			}
		}

		/// <summary>
		/// Gets filter assignments for a specific target based on its relevant filters.
		/// </summary>
		private Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetFilterAssignmentsForTarget(List<ECameraFilter> relevantFilters)
		{
			// A null profile map from the session is treated as having no assignments rather than
			// as an error.
			var allAssignments = SessionData.FilterMoonAvoidanceProfiles ?? new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>();
			
			// A target with no relevant filters gets every assignment, not none. Only a non-empty
			// list narrows the set.
			if (relevantFilters == null || !relevantFilters.Any())
				return allAssignments;
			
			// Return only assignments for relevant filters
			return allAssignments
				.Where(kvp => relevantFilters.Contains(kvp.Key))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}
		
		private async Task SetViewMode(string viewMode)
		{
			_viewMode = viewMode;
			// The preference is saved before the refresh, so the rebuilt target list already sees
			// the new mode.
			await UserPreferenceService.SetPreferenceAsync<string>(ViewModeKey, viewMode, true);
			SaveState();
			await RefreshTargets();
		}

		private async Task ToggleImagesVisibility()
		{
			_hideImages = !_hideImages;
			// This only flips visibility. The list is re-rendered without reloading targets.
			await UserPreferenceService.SetPreferenceAsync<bool>(HideImagesKey, _hideImages, true);
			SaveState();
			StateHasChanged();
		}

		private string GetViewModeButtonClass(string viewMode)
		{
			var baseClass = "e-small px-3 py-1 text-xs font-medium rounded";
			
			// Exactly one mode button gets the primary style: the one matching the current
			// _viewMode. All others are outlined.
			if (_viewMode == viewMode)
			{
				return baseClass + " e-primary";
			}
			
			return baseClass + " e-outline";
		}

		/// <summary>
		/// Get CSS class for image visibility toggle button
		/// </summary>
		private string GetImageToggleButtonClass()
		{
			// Images shown means the button looks active, and hidden means it looks outlined and
			// greyed.
			if (!_hideImages)
			{
				// Active state - custom-imaging-btn is applied via CssClass parameter
				return "e-small e-primary";
			}
			else
			{
				// Inactive state - red/faded appearance
				return "e-small e-outline text-gray-600 dark:text-gray-300";
			}
		}

		/// <summary>
		/// The chart window runs from noon on the astronomical date to noon the next day. That is a
		/// 24-hour span with the night in its middle, e.g. day D 12:00 to D+1 12:00.
		/// </summary>
		private DateTime GetChartStartTime()
		{
			// 12:00 noon at the start date
			var astronomicalData = this.SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
			var startDate = astronomicalData.Date; // Today at midnight
			return startDate.AddHours(12); // 12:00 noon
		}

		private DateTime GetChartEndTime()
		{
			// 12:00 noon at the end date
			var astronomicalData = this.SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
			var endDate = astronomicalData.Date.AddDays(1); // Tomorrow at midnight
			return endDate.AddHours(12); // 12:00 noon
		}

		private BatchChartDataResponseDto? GetChartDataForTarget(ScheduledTargetDto target)
		{
			var chartData = SessionData.DSOChartData.GetValueOrDefault(target.Id);
			// A missing chart or point logs altitude 0. This value is used only for the log line.
			var firstAltitude = chartData?.DataPoints?.FirstOrDefault()?.DsoPosition?.Altitude ?? 0;

			Logger.LogInformation("GetChartDataForTarget: {TargetName} (ID: {TargetId}) - Found: {Found} - DataPoints: {DataPoints} - FirstAltitude: {FirstAltitude}",
				target.Name, target.Id, chartData != null, chartData?.DataPoints?.Count ?? 0, firstAltitude);

			return chartData;
		}

		#region UserPreferences

		private async Task OnShowChartsChanged(bool value)
		{
			_showCharts = value;
			await UserPreferenceService.SetPreferenceAsync(ShowChartsKey, value, true);
		}

		private async Task OnShowImagingPossibilitiesChanged(bool value)
		{
			_showImagingPossibilities = value;
			await UserPreferenceService.SetPreferenceAsync(ShowImagingPossibilitiesKey, value, true);
			
			// Load imaging data if being enabled
			if (value && _pagedTargets.Any())
			{
				// This is started without awaiting, so the preference change returns immediately.
				// The loader re-renders through InvokeAsync when it completes.
				_ = Task.Run(async () => await LoadInitialImagingPossibilitiesForTargets());
			}
		}

		#endregion

		private async Task RefreshData()
		{
			// The false argument is passed unchanged to LoadTargetsAsync, the same call
			// RefreshScheduledTargets makes.
			await LoadTargetsAsync(false);
		}

		#region Event Handlers

		/// <summary>
		/// Handles session selection changes.
		/// </summary>
		private Task HandleSessionSelected(ScheduledSessionDto session)
		{
			// Session selection is now handled directly in the table via chart clicks
			// This method is kept for compatibility but no longer opens external edit
			Logger.LogInformation("Session selected: {TargetName} - {Filter} on {Date}", session.TargetName, session.Filter, session.SessionDate);
			return Task.CompletedTask;
		}

		#endregion

		#region Preview Handling

		/// <summary>
		/// Handles preview generation from PreviewNightScheduleTable and other child components.
		/// Preview state is stored by the parent component to persist through language changes.
		/// </summary>
		private void HandlePreviewGenerated(Shared.Model.DTO.Scheduler.SchedulerPreviewDto preview)
		{
			// The preview is kept on this component so it survives re-rendering of children, such
			// as after a language change.
			_currentPreview = preview;
			
			// Log that preview was generated - SchedulerTimelineView will show the preview
			Logger.LogInformation("Night schedule preview generated: {SessionCount} sessions, {Hours:F1}h planned",
				preview.Sessions.Count, preview.Statistics?.TotalPlannedHours ?? 0);
			
			StateHasChanged();
		}

		#endregion


		#endregion
		#region GenerateSequence

		

		/// <summary>
		/// Reloads and filters the scheduled targets on the renderer's context.
		/// </summary>
		private async Task RefreshScheduledTargets()
		{
			// Effective component restart
			await InvokeAsync(async () =>
			{
				await LoadTargetsAsync(false);
				FilterScheduledTargets();
				StateHasChanged();
			});
		}

		#endregion
	}

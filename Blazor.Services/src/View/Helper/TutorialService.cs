/*
 * Keeps an in-memory registry of tutorials, seeded with three defaults during construction, and
 * decides whether each should be offered by combining its active flag, stored progress, a
 * prerequisite's completion and a trigger rule. Progress sits in a per-service cache backed by
 * preference keys of the form tutorial_progress_{id}, and a separate first_visit_{id} flag drives
 * the FirstVisit trigger. Start, complete and skip update both cache and store, then either call
 * tutorialSystem browser functions through JS interop or raise an event. The reset paths remove
 * both keys. Most public methods catch exceptions, log them, and return false, null or nothing
 * instead of throwing.
 */
using Blazor.Services.Api.Settings;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.View.Helper;

/// <summary>
/// Service for managing interactive tutorials and guided tours
/// </summary>
public class TutorialService : ITutorialService
{
    /// <summary>
    /// Holds progress records and first-visit flags; every write here passes alsoOnline: true.
    /// </summary>
    private readonly UserPreferenceService _preferenceService;
    /// <summary>
    /// Calls the tutorialSystem browser functions that render tours, modals, hints and callouts.
    /// </summary>
    private readonly IJSRuntime _jsRuntime;
    private readonly ILogger<TutorialService> _logger;
    
    // Registered tutorials
    private readonly Dictionary<string, Tutorial> _tutorials = new();
    
    // Tutorial progress cache
    private readonly Dictionary<string, TutorialProgress> _progressCache = new();
    
    // Events
    public event EventHandler<string>? TutorialCompleted;
    /// <summary>
    /// Raised with the tutorial id after a skip is saved; completion raises TutorialCompleted the
    /// same way.
    /// </summary>
    public event EventHandler<string>? TutorialSkipped;

    public TutorialService(
        UserPreferenceService preferenceService,
        IJSRuntime jsRuntime,
        ILogger<TutorialService> logger)
    {
        _preferenceService = preferenceService;
        _jsRuntime = jsRuntime;
        _logger = logger;
        
        // RegisterTutorialAsync contains no await, so each registration finishes synchronously and
        // the defaults exist before the constructor returns.
        RegisterDefaultTutorials();
    }

    /// <summary>
    /// Check if a tutorial should be shown to the user
    /// </summary>
    public async Task<bool> ShouldShowTutorialAsync(string tutorialId)
    {
        try
        {
            // An unknown id still triggers a store lookup here; the tutorial null check below then
            // returns false.
            var progress = await GetTutorialProgressAsync(tutorialId);
            var tutorial = await GetTutorialAsync(tutorialId);
            
            // Inactive or unregistered ids are never shown, whatever their progress.
            if (tutorial == null || !tutorial.IsActive) return false;
            
            // Check if already completed or skipped
            if (progress?.IsCompleted == true || progress?.IsSkipped == true)
                return false;
            
            // Check prerequisites
            if (!string.IsNullOrEmpty(tutorial.PrerequisiteTutorial))
            {
                var prerequisiteProgress = await GetTutorialProgressAsync(tutorial.PrerequisiteTutorial);
                // Only IsCompleted counts, so a skipped prerequisite also blocks. For example,
                // dso_search_basics waits until observatory_setup is completed.
                if (prerequisiteProgress?.IsCompleted != true)
                    return false;
            }
            
            // Check trigger conditions
            return tutorial.Trigger switch
            {
                TutorialTrigger.FirstVisit => await IsFirstVisitAsync(tutorialId),
                TutorialTrigger.FeatureAccess => await HasFeatureAccessAsync(tutorial.RequiredFeatures),
                TutorialTrigger.Scheduled => tutorial.ScheduledDate <= DateTime.UtcNow,
                TutorialTrigger.Manual => false, // User-initiated only
                TutorialTrigger.ConditionalLogic => await EvaluateCustomConditionsAsync(tutorialId),
                _ => false
            };
        }
        catch (Exception ex)
        {
            // Any failure, including one inside a trigger check, yields false, so the caller
            // simply shows nothing.
            _logger.LogError(ex, "Error checking if tutorial {TutorialId} should be shown", tutorialId);
            return false;
        }
    }

    /// <summary>
    /// Get a specific tutorial by ID
    /// </summary>
    public async Task<Tutorial?> GetTutorialAsync(string tutorialId)
    {
        // Runs synchronously despite the async signature; unknown ids give null.
        return _tutorials.TryGetValue(tutorialId, out var tutorial) ? tutorial : null;
    }

    /// <summary>
    /// Get all available tutorials for current context
    /// </summary>
    public async Task<List<Tutorial>> GetAvailableTutorialsAsync()
    {
        // Lists active tutorials regardless of progress or trigger, in dictionary order.
        return _tutorials.Values.Where(t => t.IsActive).ToList();
    }

    /// <summary>
    /// Get tutorials that should be shown to the user now
    /// </summary>
    public async Task<List<Tutorial>> GetPendingTutorialsAsync()
    {
        var pending = new List<Tutorial>();
        
        foreach (var tutorial in _tutorials.Values.Where(t => t.IsActive))
        {
            // Every call re-evaluates each active tutorial, reading progress and preferences once
            // per tutorial.
            if (await ShouldShowTutorialAsync(tutorial.Id))
            {
                pending.Add(tutorial);
            }
        }
        
        // Lower Priority numbers come first. The defaults use 1, 2 and 3, so observatory_setup
        // leads when several are pending.
        return pending.OrderBy(t => t.Priority).ToList();
    }

    /// <summary>
    /// Start a tutorial
    /// </summary>
    public async Task StartTutorialAsync(string tutorialId)
    {
        try
        {
            var tutorial = await GetTutorialAsync(tutorialId);
            // Unknown ids return without creating progress or touching the browser.
            if (tutorial == null) return;
            
            // Starting writes a fresh record at step 0 rather than updating any earlier one for
            // this id.
            var progress = new TutorialProgress
            {
                TutorialId = tutorialId,
                StartedAt = DateTime.UtcNow,
                CurrentStep = 0
            };
            
            // The cache is updated before the save, so reads in this service see the new record
            // even if the save throws into the catch below.
            _progressCache[tutorialId] = progress;
            await SaveProgressAsync(progress);
            // Starting is the first visit, so a FirstVisit tutorial is offered until it is started.
            await _preferenceService.SetPreferenceAsync($"first_visit_{tutorialId}", true, alsoOnline: true);
            
            // Launch appropriate tutorial UI based on type
            switch (tutorial.Type)
            {
                // Only GuidedTour and Modal have a launcher here. Other types, such as
                // FeatureCallout used by sky_atlas_intro, reach the warning after progress and the
                // first-visit flag are already written.
                case TutorialType.GuidedTour:
                    // The whole Tutorial object is handed to the interop call, which serializes it
                    // for the script.
                    await _jsRuntime.InvokeVoidAsync("tutorialSystem.startGuidedTour", tutorial);
                    break;
                case TutorialType.Modal:
                    await _jsRuntime.InvokeVoidAsync("tutorialSystem.showModal", tutorial);
                    break;
                default:
                    _logger.LogWarning("Tutorial type {Type} not supported for starting", tutorial.Type);
                    break;
            }
            
            _logger.LogInformation("Started tutorial: {TutorialId}", tutorialId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting tutorial {TutorialId}", tutorialId);
        }
    }

    /// <summary>
    /// Complete a tutorial
    /// </summary>
    public async Task CompleteTutorialAsync(string tutorialId)
    {
        try
        {
            // Completing also works for an id that was never started or registered, because a new
            // progress record is created for it.
            var progress = await GetTutorialProgressAsync(tutorialId) ?? new TutorialProgress { TutorialId = tutorialId };
            
            progress.IsCompleted = true;
            progress.CompletedAt = DateTime.UtcNow;
            
            _progressCache[tutorialId] = progress;
            await SaveProgressAsync(progress);
            
            // Fires only after the save finished; a failed save jumps to the catch and no event is
            // raised.
            TutorialCompleted?.Invoke(this, tutorialId);
            
            _logger.LogInformation("Completed tutorial: {TutorialId}", tutorialId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error completing tutorial {TutorialId}", tutorialId);
        }
    }

    /// <summary>
    /// Skip a tutorial
    /// </summary>
    public async Task SkipTutorialAsync(string tutorialId)
    {
        try
        {
            var progress = await GetTutorialProgressAsync(tutorialId) ?? new TutorialProgress { TutorialId = tutorialId };
            
            progress.IsSkipped = true;
            // Skipping also stamps CompletedAt, so that field records when the tutorial was closed
            // either way.
            progress.CompletedAt = DateTime.UtcNow;
            
            _progressCache[tutorialId] = progress;
            await SaveProgressAsync(progress);
            
            TutorialSkipped?.Invoke(this, tutorialId);
            
            _logger.LogInformation("Skipped tutorial: {TutorialId}", tutorialId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error skipping tutorial {TutorialId}", tutorialId);
        }
    }

    /// <summary>
    /// Reset tutorial progress (allow it to be shown again)
    /// </summary>
    public async Task ResetTutorialAsync(string tutorialId)
    {
        try
        {
            // Dropping the cache entry first makes the next progress read go to the store, which
            // then finds nothing.
            _progressCache.Remove(tutorialId);
            // The first-visit flag goes too, so a FirstVisit tutorial is offered again.
            await _preferenceService.RemovePreferenceAsync($"tutorial_progress_{tutorialId}");
            await _preferenceService.RemovePreferenceAsync($"first_visit_{tutorialId}");
            _logger.LogInformation("Reset tutorial: {TutorialId}", tutorialId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting tutorial {TutorialId}", tutorialId);
        }
    }

    /// <summary>
    /// Reset all tutorial progress
    /// </summary>
    public async Task ResetAllTutorialsAsync()
    {
        try
        {
            _progressCache.Clear();
            
            // Only registered ids are cleared. Progress saved for any other id, for example by
            // completing a hint id, stays in the store.
            foreach (var tutorialId in _tutorials.Keys)
            {
                await _preferenceService.RemovePreferenceAsync($"tutorial_progress_{tutorialId}");
                await _preferenceService.RemovePreferenceAsync($"first_visit_{tutorialId}");
            }
            
            _logger.LogInformation("Reset all tutorials");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting all tutorials");
        }
    }

    /// <summary>
    /// Get tutorial progress for a specific tutorial
    /// </summary>
    public async Task<TutorialProgress?> GetTutorialProgressAsync(string tutorialId)
    {
        try
        {
            // A cache hit bypasses the store, so each save must update the cache alongside it, or
            // reads turn stale.
            if (_progressCache.TryGetValue(tutorialId, out var cached))
                return cached;
            
            // The null default makes a missing key return null. Null results are not cached, so
            // absent progress is looked up again on every call.
            var progress = await _preferenceService.GetPreferenceAsync<TutorialProgress?>($"tutorial_progress_{tutorialId}", null);
            if (progress != null)
                _progressCache[tutorialId] = progress;
            
            return progress;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting tutorial progress for {TutorialId}", tutorialId);
            // Errors read as no progress, which ShouldShowTutorialAsync treats as never started.
            return null;
        }
    }

    /// <summary>
    /// Display a contextual hint
    /// </summary>
    public async Task ShowContextualHintAsync(string hintId, string element, string title, string content)
    {
        try
        {
            // Hints reuse the tutorial gating, so a hint id not registered as a tutorial makes
            // ShouldShowTutorialAsync return false and nothing is shown.
            if (await ShouldShowTutorialAsync(hintId))
            {
                await _jsRuntime.InvokeVoidAsync("tutorialSystem.showHint", hintId, element, title, content);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error showing contextual hint {HintId}", hintId);
        }
    }

    /// <summary>
    /// Display a feature callout
    /// </summary>
    public async Task ShowFeatureCalloutAsync(string calloutId, string title, string content, string? badgeText = null)
    {
        try
        {
            // Same gating as hints: the callout id must be a registered, active tutorial that
            // passes its trigger.
            if (await ShouldShowTutorialAsync(calloutId))
            {
                await _jsRuntime.InvokeVoidAsync("tutorialSystem.showCallout", calloutId, title, content, badgeText);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error showing feature callout {CalloutId}", calloutId);
        }
    }

    /// <summary>
    /// Register a custom tutorial
    /// </summary>
    public async Task RegisterTutorialAsync(Tutorial tutorial)
    {
        // Registering an existing id replaces it, and progress already stored under that id still
        // applies.
        _tutorials[tutorial.Id] = tutorial;
        _logger.LogInformation("Registered tutorial: {TutorialId}", tutorial.Id);
    }

    private async Task SaveProgressAsync(TutorialProgress progress)
    {
        // Uses the tutorial_progress_{id} key that GetTutorialProgressAsync and both reset methods
        // rely on.
        await _preferenceService.SetPreferenceAsync($"tutorial_progress_{progress.TutorialId}", progress, alsoOnline: true);
    }

    private async Task<bool> IsFirstVisitAsync(string tutorialId)
    {
        var visitKey = $"first_visit_{tutorialId}";
        // A missing flag reads as false, meaning not visited yet.
        var hasVisited = await _preferenceService.GetPreferenceAsync(visitKey, false);
        
        // Only read here; StartTutorialAsync sets the flag, so repeated checks agree.
        return !hasVisited;
    }

    private async Task<bool> HasFeatureAccessAsync(List<string>? requiredFeatures)
    {
        // Returns true for any list, including null, so FeatureAccess tutorials such as
        // sky_atlas_intro pass once the progress and prerequisite checks allow.
        return true;
    }

    private async Task<bool> EvaluateCustomConditionsAsync(string tutorialId)
    {
        // Returns false for every id, so ConditionalLogic tutorials are not offered through
        // ShouldShowTutorialAsync.
        return false;
    }

    /// <summary>
    /// The defaults form a chain: observatory_setup has no prerequisite, dso_search_basics requires
    /// it, and sky_atlas_intro relies on the FeatureAccess trigger and defines no steps.
    /// </summary>
    private void RegisterDefaultTutorials()
    {
        // Observatory Setup Tutorial
        RegisterTutorialAsync(new Tutorial
        {
            Id = "observatory_setup",
            Name = "Observatory Setup",
            Description = "Learn how to set up your observatory location",
            Type = TutorialType.GuidedTour,
            Trigger = TutorialTrigger.FirstVisit,
            Priority = 1,
            Steps = new List<TutorialStep>
            {
                new()
                {
                    // This welcome step has no Element; the following steps give id selectors for
                    // the page elements they point at.
                    Id = "welcome",
                    Title = "Welcome to AstroManager!",
                    Content = "Let's set up your observatory location for accurate calculations."
                },
                new()
                {
                    Id = "location",
                    Title = "Location Setup",
                    Content = "Choose GPS detection or enter coordinates manually.",
                    Element = "#location-method"
                },
                new()
                {
                    Id = "timezone",
                    Title = "Timezone",
                    Content = "Select your local timezone for accurate time calculations.",
                    Element = "#timezone-selector"
                }
            }
        });
        
        // DSO Search Tutorial
        RegisterTutorialAsync(new Tutorial
        {
            Id = "dso_search_basics",
            Name = "DSO Search Basics",
            Description = "Learn how to search and explore deep sky objects",
            Type = TutorialType.GuidedTour,
            Trigger = TutorialTrigger.FirstVisit,
            Priority = 2,
            PrerequisiteTutorial = "observatory_setup",
            Steps = new List<TutorialStep>
            {
                new()
                {
                    // Every step in this tutorial has an Element, unlike the welcome step of the
                    // setup tour.
                    Id = "search_input",
                    Title = "Search Objects",
                    Content = "Enter object names like M31, NGC 7000, or Orion Nebula.",
                    Element = "#search-input"
                },
                new()
                {
                    Id = "filters",
                    Title = "Advanced Filters",
                    Content = "Use filters to narrow down results by constellation, type, or magnitude.",
                    Element = "#search-filters"
                },
                new()
                {
                    Id = "results",
                    Title = "View Results",
                    Content = "Click any object to see detailed information, images, and observability data.",
                    Element = "#search-results"
                }
            }
        });
        
        // Sky Atlas Introduction
        RegisterTutorialAsync(new Tutorial
        {
            Id = "sky_atlas_intro",
            Name = "Sky Atlas Introduction",
            Description = "Explore the interactive sky atlas features",
            Type = TutorialType.FeatureCallout,
            Trigger = TutorialTrigger.FeatureAccess,
            Priority = 3,
            RequiredFeatures = new List<string> { "sky_atlas" }
        });
    }
}

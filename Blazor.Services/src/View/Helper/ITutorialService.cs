using System.Collections.Generic;
using System.Threading.Tasks;

namespace Blazor.Services.View.Helper
{
    /// <summary>
    /// Interface for tutorial and guided experience management
    /// </summary>
    public interface ITutorialService
    {
        /// <summary>
        /// Checks if a tutorial should be shown to the user
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        /// <returns>True if tutorial should be shown</returns>
        Task<bool> ShouldShowTutorialAsync(string tutorialId);

        /// <summary>
        /// Gets tutorial by ID
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        /// <returns>Tutorial object or null if not found</returns>
        Task<Tutorial?> GetTutorialAsync(string tutorialId);

        /// <summary>
        /// Gets list of available tutorials
        /// </summary>
        /// <returns>List of available tutorials</returns>
        Task<List<Tutorial>> GetAvailableTutorialsAsync();

        /// <summary>
        /// Gets tutorials that are ready to be shown
        /// </summary>
        /// <returns>List of tutorials ready for display</returns>
        Task<List<Tutorial>> GetPendingTutorialsAsync();

        /// <summary>
        /// Starts a tutorial for the user
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        Task StartTutorialAsync(string tutorialId);

        /// <summary>
        /// Marks a tutorial as completed
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        Task CompleteTutorialAsync(string tutorialId);

        /// <summary>
        /// Skips a tutorial for the user
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        Task SkipTutorialAsync(string tutorialId);

        /// <summary>
        /// Resets tutorial progress for a user
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        Task ResetTutorialAsync(string tutorialId);

        /// <summary>
        /// Resets all tutorials for a user
        /// </summary>
        Task ResetAllTutorialsAsync();

        /// <summary>
        /// Gets tutorial progress for a user
        /// </summary>
        /// <param name="tutorialId">The tutorial identifier</param>
        /// <returns>Tutorial progress information</returns>
        Task<TutorialProgress> GetTutorialProgressAsync(string tutorialId);

        /// <summary>
        /// Shows a contextual hint for a specific element
        /// </summary>
        /// <param name="hintId">The hint identifier</param>
        /// <param name="element">The element to highlight</param>
        /// <param name="title">Hint title</param>
        /// <param name="content">Hint content</param>
        Task ShowContextualHintAsync(string hintId, string element, string title, string content);

        /// <summary>
        /// Shows a feature callout for new functionality
        /// </summary>
        /// <param name="calloutId">The callout identifier</param>
        /// <param name="title">Callout title</param>
        /// <param name="content">Callout content</param>
        /// <param name="badgeText">Badge text (e.g., "Updated", "New")</param>
        Task ShowFeatureCalloutAsync(string calloutId, string title, string content, string? badgeText = null);

        /// <summary>
        /// Registers a new tutorial with the service
        /// </summary>
        /// <param name="tutorial">The tutorial to register</param>
        Task RegisterTutorialAsync(Tutorial tutorial);

        /// <summary>
        /// Event triggered when a tutorial is completed
        /// </summary>
        event EventHandler<string>? TutorialCompleted;

        /// <summary>
        /// Event triggered when a tutorial is skipped
        /// </summary>
        event EventHandler<string>? TutorialSkipped;
    }

    /// <summary>
    /// Conditions under which a tutorial is shown
    /// </summary>
    public enum TutorialTrigger
    {
        /// <summary>
        /// Shown the first time the user reaches the page or feature the tutorial belongs to.
        /// </summary>
        FirstVisit = 0,
        /// <summary>
        /// Shown when the user opens the specific feature the tutorial covers.
        /// </summary>
        FeatureAccess = 1,
        /// <summary>
        /// Shown only when the user asks for it.
        /// </summary>
        Manual = 2,
        /// <summary>
        /// Shown according to a schedule rather than in response to navigation or user action.
        /// </summary>
        Scheduled = 3,
        /// <summary>
        /// Shown when the tutorial's own conditions evaluate to true.
        /// </summary>
        ConditionalLogic = 4,
    }

    /// <summary>
    /// Presentation style of a tutorial
    /// </summary>
    public enum TutorialType
    {
        /// <summary>
        /// A multi-step walkthrough across several elements.
        /// </summary>
        GuidedTour = 0,
        /// <summary>
        /// A single hint attached to one element, as shown by ShowContextualHintAsync.
        /// </summary>
        ContextualHint = 1,
        /// <summary>
        /// A highlight for new or changed functionality, optionally carrying a badge, as shown by
        /// ShowFeatureCalloutAsync.
        /// </summary>
        FeatureCallout = 2,
        /// <summary>
        /// A small tip shown on hover or focus of an element.
        /// </summary>
        Tooltip = 3,
        /// <summary>
        /// A blocking dialog that must be dismissed before the user continues.
        /// </summary>
        Modal = 4,
    }
}

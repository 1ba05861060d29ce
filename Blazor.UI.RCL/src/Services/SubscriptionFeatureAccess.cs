/*
 * Decides whether a subscription grants paid features and which app routes stay open without one.
 * HasPaidAccess is the one test that the per-feature CanUse checks call, except community
 * collaboration, and the two setup checks combine it with the free-tier limit constants.
 * IsAllowedWithoutPaidAccess and GetLockedRouteContent both run the path through
 * NormalizeRoutePath first, so callers may pass raw relative paths with query strings, fragments
 * or surrounding slashes. The class holds no state; its constants supply limits and hint text for
 * the UI.
 */
using Shared.Model.DTO.Users;

namespace Blazor.UI.RCL.Services;


/// <summary>
/// Feature-level subscription checks used by lobby pages and the plugin UI.
/// </summary>
public static class SubscriptionFeatureAccess
{
    /// <summary>
    /// Free-tier ceilings used with a strict less-than test: a free user with 0 observatories may
    /// create one, but a user with 1 may not.
    /// </summary>
    public const int FreeObservatoryLimit = 1;
    public const int FreeEquipmentLimit = 1;

    public const string PaidAutomationHint = "This action is part of the paid plan.";
    public const string SavedSearchHint = "Saved searches are part of the paid plan.";
    public const string BookmarkHint = "Bookmarks are part of the paid plan.";
    public const string ImagingHint = "Imaging possibilities are part of the paid plan.";
    public const string SkyAtlasAdvancedHint = "Bookmarks, targets, AstroBin overlays, and Magic browse mode are part of the paid plan.";
    public const string CollaborationHint = "Community collaboration is included in the free tier.";
    public const string SetupLimitHint = "Free accounts include 1 observatory and 1 equipment setup.";

    /// <summary>
    /// A null subscription means no paid access, and IsLifetime grants access whatever its Status
    /// is.
    /// </summary>
    public static bool HasPaidAccess(UserSubscriptionDto? subscription)
    {
        if (subscription == null)
        {
            return false;
        }

        if (subscription.IsLifetime)
        {
            return true;
        }

        // A Trial with no end date counts as paid. A Cancelled subscription keeps access until
        // CurrentPeriodEnd passes, and gets none if no period end is set. Every other status
        // yields false. Both dates are compared against DateTime.UtcNow, so they are read as UTC.
        return subscription.Status switch
        {
            SubscriptionStatusDto.Active => true,
            SubscriptionStatusDto.Trialing => true,
            SubscriptionStatusDto.Trial => !subscription.TrialEndDate.HasValue || subscription.TrialEndDate.Value > DateTime.UtcNow,
            SubscriptionStatusDto.Cancelled => subscription.CurrentPeriodEnd.HasValue && subscription.CurrentPeriodEnd.Value > DateTime.UtcNow,
            _ => false
        };
    }

    public static bool CanUseSavedSearches(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);

    public static bool CanUseBookmarks(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);

    public static bool CanUseTargets(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);
    public static bool CanUseImagingPossibilities(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);

    public static bool CanUseObservationNotes(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);

    public static bool CanUseSkyAtlasAdvancedFeatures(UserSubscriptionDto? subscription) => HasPaidAccess(subscription);

    /// <summary>
    /// Ignores the subscription and always returns true, so free users keep collaboration.
    /// </summary>
    public static bool CanUseCommunityCollaboration(UserSubscriptionDto? subscription) => true;

    /// <summary>
    /// Paid users have no cap. Otherwise the count must be below the limit, so a count of 0 gives
    /// true and a count of 1 gives false.
    /// </summary>
    public static bool CanCreateAdditionalObservatory(UserSubscriptionDto? subscription, int currentCount)
        => HasPaidAccess(subscription) || currentCount < FreeObservatoryLimit;

    public static bool CanCreateAdditionalEquipment(UserSubscriptionDto? subscription, int currentCount)
        => HasPaidAccess(subscription) || currentCount < FreeEquipmentLimit;

    /// <summary>
    /// Paths are normalized before matching, so "/sky-atlas/?x=1" becomes "sky-atlas" and is
    /// allowed. A null, empty or slash-only path is allowed as well. Admin access is decided by the
    /// path prefix here.
    /// </summary>
    public static bool IsAllowedWithoutPaidAccess(string? currentPath, bool isAdmin = false)
    {
        currentPath = NormalizeRoutePath(currentPath);
        if (string.IsNullOrWhiteSpace(currentPath))
        {
            return true;
        }
        
        // Admin routes are not gated by subscription
        if (currentPath.Equals("admin", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("admin/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Equals matches only the exact path, so "settings/observatories/new" is not covered. The
        // last clause relies on && binding tighter than ||: any "targets/community/..." path is
        // open except those under "targets/community/project/".
        if (currentPath.Equals("profile", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("profile/", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("authentication/", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("settings", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("messages", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("objects-list", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("object/", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("sky-atlas", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("sky-atlas/", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("settings/observatories", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("settings/equipments", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("settings/storages", StringComparison.OrdinalIgnoreCase)
            || currentPath.Equals("targets/community", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("targets/community/collaboration", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("targets/community/users/", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("targets/community/", StringComparison.OrdinalIgnoreCase) && !currentPath.StartsWith("targets/community/project/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Any route not listed above, such as "remote-control", needs paid access.
        return false;
    }

    /// <summary>
    /// Picks the lock-screen text by path, and german selects the German tuple. Because the leading
    /// slash is trimmed, "x/images/1" matches the images case while "images/1" falls through to the
    /// generic text.
    /// </summary>
    public static (string title, string subtitle, string cta) GetLockedRouteContent(string? currentPath, bool german)
    {
        currentPath = NormalizeRoutePath(currentPath);
        if (currentPath.Equals("remote-control", StringComparison.OrdinalIgnoreCase)
            || currentPath.StartsWith("client/", StringComparison.OrdinalIgnoreCase))
        {
            return german
                ? ("Remote Control ist Teil des Abos", "Target-Management, Scheduler, Fortschrittsverfolgung, Bildanalyse, Image Grading, Live-Sessions, Telescope Clients und Automatisierung sind Teil des bezahlten Plans.", "Abo ansehen")
                : ("Remote Control requires a subscription", "Target management, scheduler automation, progress tracking, image analysis, image grading, live sessions, telescope clients, and automation are part of the paid plan.", "View Plans");
        }

        if (currentPath.Equals("images-dashboard", StringComparison.OrdinalIgnoreCase)
            || currentPath.Contains("/images/", StringComparison.OrdinalIgnoreCase))
        {
            return german
                ? ("Images ist Teil des Abos", "Bildimport, Bibliothek und bildbezogene Workflows sind Teil des bezahlten Plans.", "Abo ansehen")
                : ("Images requires a subscription", "Image import, the image library, and image workflows are part of the paid plan.", "View Plans");
        }

        return german
            ? ("Dieser Bereich ist Teil des Abos", "Diese Funktion ist Teil des bezahlten Plans.", "Abo ansehen")
            : ("This area requires a subscription", "This feature is part of the paid plan.", "View Plans");
    }

    /// <summary>
    /// Keeps the text before the first '?' or '#', then trims whitespace and slashes at both ends.
    /// For example, " /Admin/users/?tab=1" becomes "Admin/users", and null becomes an empty string.
    /// </summary>
    private static string NormalizeRoutePath(string? currentPath)
        => (currentPath ?? string.Empty).Split(['?', '#'])[0].Trim().Trim('/');
}

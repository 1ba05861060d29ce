/*
 * Contains the request and response shapes for admin actions on users: summaries, client licenses,
 * trial and courtesy end dates, goal progress recalculation, bulk email and notifications, and a
 * test email. Most bulk requests carry a list of user ids, and their responses report requested
 * against actual counts so that the caller can see how many ids were skipped. Lists start empty
 * through collection expressions, so they are never null on a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.Admin;

public class AdminUserSummaryDto
{
    public Guid UserId { get; set; }

    public string Email { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;

    public string LastName { get; set; } = string.Empty;

    public DateTime? LastLoginAt { get; set; }

    /// <summary>
    /// Defaults to the text "None" rather than an empty string.
    /// </summary>
    public string SubscriptionStatus { get; set; } = "None";

    public string PlanName { get; set; } = string.Empty;

    public int ClientCount { get; set; }

    public int ActiveClientCount { get; set; }

    public DateTime? LastClientSeenAt { get; set; }

    public bool IsNewsletterSubscribed { get; set; }

    public DateTime? SubscriptionStartedAt { get; set; }

    public DateTime? SubscriptionEndsAt { get; set; }
}

public class AdminCreateClientLicenseDto
{
    public Guid UserId { get; set; }

    public string ClientName { get; set; } = string.Empty;

    public DateTime? ExpiresAt { get; set; }
}

public class AdminDeactivateClientLicenseDto
{
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// Has the same shape as SetAdminUserTrialEndDateRequestDto; the two differ only by type name.
/// </summary>
public class ApplyAdminUserCourtesyPeriodRequestDto
{
    public List<Guid> UserIds { get; set; } = [];

    /// <summary>
    /// The Utc suffix marks the expected kind, but DateTime does not enforce it.
    /// </summary>
    public DateTime TrialEndDateUtc { get; set; }
}

public class RecalculateAdminUserGoalProgressRequestDto
{
    public List<Guid> UserIds { get; set; } = [];

    public bool IncludeArchivedTargets { get; set; }
}

public class SetAdminUserTrialEndDateRequestDto
{
    public List<Guid> UserIds { get; set; } = [];

    public DateTime TrialEndDateUtc { get; set; }
}

/// <summary>
/// RecipientCount may be lower than RequestedUserCount, and Recipients lists the addresses that
/// were actually used.
/// </summary>
public class SendAdminUserEmailResponseDto
{
    public int RequestedUserCount { get; set; }

    public int RecipientCount { get; set; }

    public List<string> Recipients { get; set; } = [];
}

public class SendAdminUserNotificationResponseDto
{
    public int RequestedUserCount { get; set; }

    public int RecipientCount { get; set; }

    public string Category { get; set; } = string.Empty;
}

public class ApplyAdminUserCourtesyPeriodResponseDto
{
    public int RequestedUserCount { get; set; }

    public int UpdatedUserCount { get; set; }

    public DateTime TrialEndDateUtc { get; set; }
}

public class RecalculateAdminUserGoalProgressResponseDto
{
    public int RequestedUserCount { get; set; }

    public int ProcessedUserCount { get; set; }

    public int TargetsProcessed { get; set; }

    public int GoalsUpdated { get; set; }

    public int PanelGoalsUpdated { get; set; }

    public int AutoCompletedTargets { get; set; }

    public int ReactivatedTargets { get; set; }

    public bool IncludeArchivedTargets { get; set; }
}

public class TestEmailDto
{
    public string RecipientEmail { get; set; } = string.Empty;
}

/// <summary>
/// ErrorMessage is nullable and stays null unless it is set, for example after a failed test.
/// </summary>
public class TestEmailResultDto
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }

    public DateTime TestedAt { get; set; }
}

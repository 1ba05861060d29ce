/*
 * Carries counts of requested, updated and skipped users, plus the UTC trial end date applied.
 */
using System;

namespace Shared.Model.DTO.Admin;

public class SetAdminUserTrialEndDateResponseDto
{
    public int RequestedUserCount { get; set; }
    public int UpdatedUserCount { get; set; }
    public int SkippedUserCount { get; set; }
    public DateTime TrialEndDateUtc { get; set; }
}

/*
 * Describes collaboration circles and their membership as transport records. A circle record holds
 * owner and name details and the requesting user's own status, role and permission flags. It also
 * holds an active member count and a member list. Each member entry repeats the circle and user
 * ids, with that member's role, status and per-member action flags. The upsert, invite, decision
 * and role-update forms are small inbound payloads. The summary form is the slim shape that
 * project records embed as their allowed circles.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.ATarget
{
    public class CommunityTargetCollaborationCircleDto
    {
        public Guid Id { get; set; }
        public Guid OwnerUserId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? InviteCode { get; set; }
        public string? OwnerDisplayName { get; set; }
        public string? OwnerUserName { get; set; }
        public bool IsOwnedByCurrentUser { get; set; }
        public bool CurrentUserCanManageMembers { get; set; }
        public bool CurrentUserCanManageRoles { get; set; }
        public bool CurrentUserCanInviteMembers { get; set; }
        /// <summary>
        /// Both are nullable here, unlike the non-nullable Role and Status on each member entry, so
        /// a circle can be returned with no status or role for the requester.
        /// </summary>
        public CommunityTargetCollaborationCircleMembershipStatus? CurrentUserStatus { get; set; }
        public CommunityTargetCollaborationCircleRole? CurrentUserRole { get; set; }
        /// <summary>
        /// Stored apart from Members; this class does not derive it from the list.
        /// </summary>
        public int ActiveMemberCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public List<CommunityTargetCollaborationCircleMemberDto> Members { get; set; } = new();
    }

    public class CommunityTargetCollaborationCircleUpsertDto
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }

    public class CommunityTargetCollaborationCircleInviteDto
    {
        public string UserName { get; set; } = string.Empty;
    }

    public class CommunityTargetCollaborationCircleDecisionDto
    {
        public CommunityTargetCollaborationCircleMembershipStatus Status { get; set; }
    }

    public class CommunityTargetCollaborationCircleMemberRoleUpdateDto
    {
        public CommunityTargetCollaborationCircleRole Role { get; set; }
    }

    public class CommunityTargetCollaborationCircleMemberDto
    {
        public Guid CircleId { get; set; }
        public Guid UserId { get; set; }
        public string? UserDisplayName { get; set; }
        public string? UserName { get; set; }
        public string? InvitedByDisplayName { get; set; }
        public CommunityTargetCollaborationCircleRole Role { get; set; }
        public CommunityTargetCollaborationCircleMembershipStatus Status { get; set; }
        public bool IsOwner { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsCurrentUser { get; set; }
        public bool CanManage { get; set; }
        public bool CanRemove { get; set; }
        public bool CanChangeRole { get; set; }
        public bool CanRespond { get; set; }
        public bool CanLeave { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class CommunityTargetCollaborationCircleSummaryDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Only the id, name and count travel here, not the member list, which keeps the embedded
        /// form small.
        /// </summary>
        public int ActiveMemberCount { get; set; }
    }
}

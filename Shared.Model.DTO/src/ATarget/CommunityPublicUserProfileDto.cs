/*
 * Carries public user data in two shapes: a compact lookup entry holding identity, public label
 * and an optional image, and a full profile. The profile adds a bio, external links, flags for how
 * the profile owner relates to the requesting user, counts, received collaboration reviews and the
 * owner's targets. Its lists start empty rather than null on construction.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.ATarget
{
    public class CommunityPublicUserLookupDto
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string PublicLabel { get; set; } = string.Empty;
        public string? ProfileImageUrl { get; set; }
    }

    public class CommunityPublicUserProfileDto
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string PublicLabel { get; set; } = string.Empty;
        public string Bio { get; set; } = string.Empty;
        public string WebsiteUrl { get; set; } = string.Empty;
        public string InstagramHandleOrUrl { get; set; } = string.Empty;
        public string AstroBinHandleOrUrl { get; set; } = string.Empty;
        public string PicastroUserName { get; set; } = string.Empty;
        public string? ProfileImageUrl { get; set; }
        /// <summary>
        /// These flags describe the profile owner's relation to whichever user requested it, so the
        /// same profile carries different values for different viewers.
        /// </summary>
        public bool IsCurrentUser { get; set; }
        public bool IsFollowedByCurrentUser { get; set; }
        public bool IsFollowingCurrentUser { get; set; }
        public bool CanDirectMessage { get; set; }
        public int PublicTargetCount { get; set; }
        public int OpenCollaborationTargetCount { get; set; }
        public int FollowerCount { get; set; }
        public int FollowingCount { get; set; }
        public List<CommunityTargetCollaborationReviewDto> ReceivedCollaborationReviews { get; set; } = new();
        public List<CommunityTargetDto> Targets { get; set; } = new();
    }
}

/*
 * Defines the data shapes for admin curation of community targets and for AstroBin image links
 * attached to a target. A curation candidate wraps a full target with an optional suggested
 * deep-sky object, a reason and a score. The matching update form sets a link, a coverage state
 * and a separate clear flag. A link record holds image URLs, sky position and size metadata,
 * engagement counts and moderation state. The card preview is a smaller slice of a link, and the
 * create, update and moderation forms are the inbound payloads.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget
{
    public class CommunityTargetAdminCurationCandidateDto
    {
        /// <summary>
        /// Initialized to an empty target, so a newly constructed candidate has a non-null Target
        /// until one is assigned.
        /// </summary>
        public CommunityTargetDto Target { get; set; } = new();
        public Guid? SuggestedDeepSkyObjectId { get; set; }
        public string? SuggestedDeepSkyObjectIdentifier { get; set; }
        public string? SuggestedReason { get; set; }
        public int InteractionScore { get; set; }
    }

    public class CommunityTargetAdminCurationUpdateDto
    {
        public Guid? DeepSkyObjectId { get; set; }
        public CommunityTargetDsoCoverageState LinkedDsoCoverageState { get; set; }
        /// <summary>
        /// Independent of DeepSkyObjectId: the payload can carry both an id and this flag, and
        /// nothing here reconciles them.
        /// </summary>
        public bool ClearDeepSkyObjectLink { get; set; }
    }

    public class CommunityTargetAstroBinLinkDto
    {
        public Guid Id { get; set; }
        public Guid CommunityTargetId { get; set; }
        public Guid AddedByUserId { get; set; }
        public string? AddedByDisplayName { get; set; }
        public string? AddedByUserName { get; set; }
        public string? AddedByProfileImageUrl { get; set; }
        public Guid? SourceIntegrationPreviewId { get; set; }
        public string AstroBinUrl { get; set; } = string.Empty;
        public string? AstroBinImageId { get; set; }
        public string? ImageUrl { get; set; }
        public string? Title { get; set; }
        public string? Author { get; set; }
        public string? ThumbnailUrl { get; set; }
        public string? RegularImageUrl { get; set; }
        public string? GalleryImageUrl { get; set; }
        public string? FullscreenImageUrl { get; set; }
        /// <summary>
        /// All image geometry is nullable, so any value may be absent. Width and height come as a
        /// standard pair and an HD pair.
        /// </summary>
        public double? ImageRightAscension { get; set; }
        public double? ImageDeclination { get; set; }
        public double? ImagePixelScaleArcsecPerPixel { get; set; }
        public double? ImageOrientationDegrees { get; set; }
        public int? ImageWidthPixels { get; set; }
        public int? ImageHeightPixels { get; set; }
        public int? HdImageWidthPixels { get; set; }
        public int? HdImageHeightPixels { get; set; }
        public int? Likes { get; set; }
        public int? Bookmarks { get; set; }
        public int? CommentCount { get; set; }
        public int? Views { get; set; }
        public DateTime? PublishedAt { get; set; }
        public DateTime? MetadataUpdatedAt { get; set; }
        public bool HasVerifiedMetadata { get; set; }
        public bool IsPreferredCardPreview { get; set; }
        public bool IsPreviewable { get; set; }
        public bool IsRemoved { get; set; }
        public string? ModerationNote { get; set; }
        public bool IsOwnedByCurrentUser { get; set; }
        public bool CanModerate { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class CommunityTargetCardPreviewDto
    {
        public Guid CommunityTargetId { get; set; }
        public Guid AstroBinLinkId { get; set; }
        public string AstroBinUrl { get; set; } = string.Empty;
        public Guid? SourceIntegrationPreviewId { get; set; }
        public string? ThumbnailUrl { get; set; }
        public string? FullscreenImageUrl { get; set; }
        public string? Title { get; set; }
        public string? Author { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class CommunityTargetAstroBinLinkCreateDto
    {
        public string? ReferenceUrl { get; set; }
        public string? ImageUrl { get; set; }
        public string? AstroBinUrl { get; set; }
    }

    /// <summary>
    /// Adds no members, so create and update requests share the same three optional URL fields.
    /// </summary>
    public class CommunityTargetAstroBinLinkUpdateDto
        : CommunityTargetAstroBinLinkCreateDto
    {
    }

    public class CommunityTargetAstroBinLinkModerationDto
    {
        public bool IsRemoved { get; set; }

        /// <summary>
        /// Data-annotation validation limits the note to 500 characters; IsRemoved has no
        /// constraint of its own.
        /// </summary>
        [MaxLength(500)]
        public string? ModerationNote { get; set; }
    }
}

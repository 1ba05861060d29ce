/*
 * Defines the fifteen notification type identifiers as lowercase snake_case string constants and
 * collects them in All in declaration order. These strings are the keys of
 * NotificationDeliveryPreferencesDto.Types. NotificationDeliveryPreferenceDefaults.Create seeds
 * one entry for each of them, so the two lists must change together.
 */
namespace Shared.Model.DTO.Notifications
{
    public static class NotificationTypeKeys
    {
        /// <summary>
        /// The first four keys cover system, safety, target completion and licensing events, and
        /// the defaults give them push delivery.
        /// </summary>
        public const string AdminOrSystemMessage = "admin_or_system_message";
        public const string RuntimeSafetyViolation = "runtime_safety_violation";
        public const string TargetCompleted = "target_completed";
        public const string ClientLicenseStatusChanged = "client_license_status_changed";
        /// <summary>
        /// The keys from here down share the community_ prefix and default to in-app delivery only.
        /// </summary>
        public const string CommunityTargetNewComment = "community_target_new_comment";
        public const string CommunityTargetCommentReply = "community_target_comment_reply";
        public const string CommunityTargetCommentMention = "community_target_comment_mention";
        public const string CommunityTargetNewAstroBinLink = "community_target_new_astrobin_link";
        public const string CommunityTargetCollaborationCircleInvite = "community_target_collaboration_circle_invite";
        public const string CommunityTargetCollaborationProjectInvite = "community_target_collaboration_project_invite";
        public const string CommunityTargetCollaborationApplicationSubmitted = "community_target_collaboration_application_submitted";
        public const string CommunityTargetCollaborationApplicationDecision = "community_target_collaboration_application_decision";
        public const string CommunityDirectMessageReceived = "community_direct_message_received";
        public const string CommunityProjectChatMessageReceived = "community_project_chat_message_received";
        public const string CommunityTargetCollaborationReviewReceived = "community_target_collaboration_review_received";

        /// <summary>
        /// Any new constant must also be added here. This array holds the same fifteen keys that
        /// Create seeds, so a key added in only one place breaks that match.
        /// </summary>
        public static readonly string[] All =
        [
            AdminOrSystemMessage,
            RuntimeSafetyViolation,
            TargetCompleted,
            ClientLicenseStatusChanged,
            CommunityTargetNewComment,
            CommunityTargetCommentReply,
            CommunityTargetCommentMention,
            CommunityTargetNewAstroBinLink,
            CommunityTargetCollaborationCircleInvite,
            CommunityTargetCollaborationProjectInvite,
            CommunityTargetCollaborationApplicationSubmitted,
            CommunityTargetCollaborationApplicationDecision,
            CommunityDirectMessageReceived,
            CommunityProjectChatMessageReceived,
            CommunityTargetCollaborationReviewReceived
        ];
    }
}

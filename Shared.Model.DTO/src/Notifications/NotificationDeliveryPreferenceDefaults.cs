/*
 * Builds a new default set of delivery preferences, with the master push switch on and one entry
 * per notification type key, and exposes the preference key constant. Community types get in-app
 * delivery only, while system, safety, completion and licensing types also get push.
 */
namespace Shared.Model.DTO.Notifications
{
    using System;
    using System.Collections.Generic;
    public static class NotificationDeliveryPreferenceDefaults
    {
        public const string PreferenceKey = "notifications.delivery.v1";

        /// <summary>
        /// Returns a new object on each call, so a caller can change the result without affecting
        /// later defaults.
        /// </summary>
        public static NotificationDeliveryPreferencesDto Create()
        {
            // The ignore-case comparer matches the one NotificationDeliveryPreferencesDto uses by
            // default. Index initializers overwrite, so a key differing only by case would replace
            // an earlier entry rather than throw. The fifteen entries match the fifteen keys in
            // NotificationTypeKeys.All, and a key added there gets no default here unless it is
            // also listed. The first four entries have push on, and the remaining eleven have push
            // off.
            return new NotificationDeliveryPreferencesDto
            {
                MasterPushEnabled = true,
                Types = new Dictionary<string, NotificationDeliveryChannelPreferenceDto>(StringComparer.OrdinalIgnoreCase)
                {
                    [NotificationTypeKeys.AdminOrSystemMessage] = new() { InApp = true, Push = true },
                    [NotificationTypeKeys.RuntimeSafetyViolation] = new() { InApp = true, Push = true },
                    [NotificationTypeKeys.TargetCompleted] = new() { InApp = true, Push = true },
                    [NotificationTypeKeys.ClientLicenseStatusChanged] = new() { InApp = true, Push = true },
                    [NotificationTypeKeys.CommunityTargetNewComment] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCommentReply] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCommentMention] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetNewAstroBinLink] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCollaborationCircleInvite] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCollaborationProjectInvite] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCollaborationApplicationSubmitted] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCollaborationApplicationDecision] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityDirectMessageReceived] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityProjectChatMessageReceived] = new() { InApp = true, Push = false },
                    [NotificationTypeKeys.CommunityTargetCollaborationReviewReceived] = new() { InApp = true, Push = false }
                }
            };
        }
    }
}

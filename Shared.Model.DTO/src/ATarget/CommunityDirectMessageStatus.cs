/*
 * Lists direct message visibility states and report reasons; Removed and Hidden are aliases
 * sharing the values of RemovedByAdmin and HiddenByRecipient.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityDirectMessageStatus
{
    Visible,
    DeletedBySender,
    HiddenByRecipient,
    RemovedByAdmin,
    Draft,
    Removed = RemovedByAdmin,
    Hidden = HiddenByRecipient
}

public enum CommunityDirectMessageReportReason
{
    Spam,
    Harassment,
    OffTopic,
    Abuse,
    Other
}

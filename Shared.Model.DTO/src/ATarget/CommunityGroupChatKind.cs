/*
 * Group chat kinds; Project is an alias holding CollaborationProject's value, 1.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityGroupChatKind
{
    Circle,
    CollaborationProject,
    Project = CollaborationProject
}

/*
 * Kinds of quick filter: community targets or a search filter.
 */
namespace Shared.Model.Enums;

public enum QuickFilterType
{
    CommunityTargets,
    SearchFilter
}

/*
 * States of a target's DSO catalog coverage; the last four members are aliases carrying the same
 * values as earlier ones.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetDsoCoverageState
{
    Unknown,
    LinkedToExistingDso,
    StrongLikelyMatch,
    NoLikelyMatch,
    NeedsCatalogEntry,
    Pending = Unknown,
    Linked = LinkedToExistingDso,
    LikelyCatalogCovered = StrongLikelyMatch,
    NoMatch = NoLikelyMatch
}

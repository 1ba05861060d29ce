/*
 * Its only member, Public, has the value zero, so it is also the default.
 */
namespace Shared.Model.DTO.ATarget;

public enum EUserTargetListMode
{
    Public
}

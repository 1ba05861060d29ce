/*
 * Kinds of toast message; Danger and Error are separate values.
 */
namespace Shared.Model.Common;

public enum EToastType
{
    Danger,
    Error,
    Info,
    Success,
    Warning
}

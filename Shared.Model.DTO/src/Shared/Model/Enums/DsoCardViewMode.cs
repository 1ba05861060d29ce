/*
 * Display modes for DSO cards, from Small to Full, plus Masonry.
 */
namespace Shared.Model.Enums;

public enum DsoCardViewMode
{
    Full,
    Large,
    Masonry,
    Medium,
    Small
}

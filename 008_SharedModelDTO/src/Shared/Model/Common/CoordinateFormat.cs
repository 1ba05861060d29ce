namespace Shared.Model.Common;

public enum CoordinateFormat
{
    ColonSeparated,
    Compact,
    DMS,
    Decimal,
    DecimalDegrees,
    DegreesMinutesSecondsDetailed,
    Sexagesimal,
    SpaceSeparated,
    SymbolsSeparated
}

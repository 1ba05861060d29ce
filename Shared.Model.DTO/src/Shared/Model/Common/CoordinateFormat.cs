namespace Shared.Model.Common;

public enum CoordinateFormat
{
    ColonSeparated,
    Compact,
    DMS,
    DecimalDegrees,
    DegreesMinutesSecondsDetailed,
    SpaceSeparated,
    SymbolsSeparated,

    /// <summary>The coordinate editor's name for DecimalDegrees.</summary>
    Decimal = DecimalDegrees,

    /// <summary>The coordinate editor's name for ColonSeparated (h:m:s).</summary>
    Sexagesimal = ColonSeparated
}

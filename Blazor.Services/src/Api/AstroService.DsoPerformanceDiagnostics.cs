/*
 * Holds one timing record for an operation: when it ran in UTC, how many milliseconds it took, its
 * name and free-text details.
 */
namespace Blazor.Services.Api;

public sealed class DsoPerformanceDiagnosticEntry
{
    public DateTime TimestampUtc { get; init; }
    public long ElapsedMilliseconds { get; init; }
    public string Operation { get; init; } = string.Empty;
    public string Details { get; init; } = string.Empty;
}

/*
 * Reserved key prefixes that mark system cache entries in per-user key storage, with a check for
 * whether a key falls under them.
 */
using System;

namespace Shared.Model.Common;

public static class UserKeyStorageSystemKeys
{
    // __cache__: is reserved for system-owned cache/runtime payloads.
    public const string CachePrefix = "__cache__:";
    public const string SeasonalObservabilityPrefix = "__cache__:seasonalObservability:";
    public const string SeasonalExactObservabilityPrefix = "__cache__:seasonalObservabilityExact:";

    /// <summary>
    /// Returns false for null, empty or whitespace keys, otherwise does a case-sensitive ordinal
    /// prefix match, so keys under either seasonal prefix also count.
    /// </summary>
    public static bool IsSystemCacheKey(string? key)
    {
        return !string.IsNullOrWhiteSpace(key) &&
            key.StartsWith(CachePrefix, StringComparison.Ordinal);
    }
}

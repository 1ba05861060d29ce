/*
 * Scores and matches search input against deep-sky object entries, and works out the time window
 * for an observing night. CalculateConsecutiveMatchBonus rewards search components that line up in
 * order with the tokens of the searchable text. TryNormalizeCatalogSearchKey and BuildCompactKey
 * reduce text to lowercase letters and digits, so HasCompactCatalogMatch can compare a query such
 * as "M 31" with an entry's compact keys. BuildCompactAdjacentTermKeys yields keys for runs of up
 * to three neighbouring words. CombineWithOr joins two predicate expressions over one shared
 * parameter, and GetObservationStartEnd narrows the night to a user window converted to UTC.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using System.Runtime.CompilerServices;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Slides a window of searchComponents.Count tokens across the text. A window where every
    /// component equals, or is a prefix of, its aligned token scores 5000 per component, and the
    /// score doubles when all of them are equal; the best window wins. For example, components
    /// ["m","31"] against tokens ["m","31","galaxy"] give 2 × 5000 × 2 = 20000. Comparison is
    /// ordinal and case-sensitive, so both inputs must already share the same casing.
    /// </summary>
    private double CalculateConsecutiveMatchBonus(string searchableText, List<string> searchComponents)
    {
        // A single component cannot form a sequence, so it gets no bonus.
        if (searchComponents.Count < 2)
        {
            return 0;
        }

        var tokens = searchableText.Split(SearchTokenSeparators, StringSplitOptions.RemoveEmptyEntries);

        double bestBonus = 0;

        // If the text has fewer tokens than there are components, this loop never runs and the
        // result is 0.
        for (var startIndex = 0; startIndex <= tokens.Length - searchComponents.Count; startIndex++)
        {
            var allMatch = true;
            var matchCount = 0;

            for (var i = 0; i < searchComponents.Count; i++)
            {
                var searchTerm = searchComponents[i];
                var token = tokens[startIndex + i];

                if (token.Equals(searchTerm, StringComparison.Ordinal) ||
                    token.StartsWith(searchTerm, StringComparison.Ordinal))
                {
                    matchCount++;
                }
                else
                {
                    allMatch = false;
                    break;
                }
            }

            if (allMatch && matchCount == searchComponents.Count)
            {
                var bonus = matchCount * 5000.0;

                // A prefix hit such as "and" against "andromeda" keeps the base bonus, but only
                // full token equality qualifies for the doubling below.
                var isExactMatch = true;
                for (var i = 0; i < searchComponents.Count; i++)
                {
                    if (!tokens[startIndex + i].Equals(searchComponents[i], StringComparison.Ordinal))
                    {
                        isExactMatch = false;
                        break;
                    }
                }

                if (isExactMatch)
                {
                    bonus *= 2;
                }

                bestBonus = Math.Max(bestBonus, bonus);
            }
        }

        return bestBonus;
    }

    /// <summary>
    /// Splits text into alternating runs of letters and digits, lowercased, and uses any other
    /// character as a break. For example, "NGC224a" becomes ["ngc","224","a"] and "Sh2-155" becomes
    /// ["sh","2","155"]. Null or blank input returns an empty list.
    /// </summary>
    private static List<string> SplitCatalogSuffix(string suffix)
    {
        var parts = new List<string>();

        if (string.IsNullOrWhiteSpace(suffix))
        {
            return parts;
        }

        var current = new System.Text.StringBuilder();
        bool? currentIsDigit = null;

        // Clears currentIsDigit so that the next character starts a fresh run without triggering a
        // second flush.
        void Flush()
        {
            if (current.Length == 0)
            {
                return;
            }

            parts.Add(current.ToString());
            current.Clear();
            currentIsDigit = null;
        }

        foreach (var ch in suffix)
        {
            if (!char.IsLetterOrDigit(ch))
            {
                Flush();
                continue;
            }

            var isDigit = char.IsDigit(ch);
            if (currentIsDigit.HasValue && currentIsDigit.Value != isDigit)
            {
                Flush();
            }

            current.Append(char.ToLowerInvariant(ch));
            currentIsDigit = isDigit;
        }

        // Emits the trailing run, which no later character would otherwise flush.
        Flush();

        return parts;
    }

    /// <summary>
    /// Returns the input stripped to lowercase letters and digits, but only when it contains at
    /// least one of each. For example, "M 31" gives "m31", while "Andromeda" and "224" both give
    /// null.
    /// </summary>
    private static string? TryNormalizeCatalogSearchKey(string searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            return null;
        }

        var builder = new System.Text.StringBuilder(searchTerm.Length);
        var containsLetter = false;
        var containsDigit = false;

        foreach (var ch in searchTerm)
        {
            if (!char.IsLetterOrDigit(ch))
            {
                continue;
            }

            builder.Append(char.ToLowerInvariant(ch));
            containsLetter |= char.IsLetter(ch);
            containsDigit |= char.IsDigit(ch);
        }

        return containsLetter && containsDigit ? builder.ToString() : null;
    }

    /// <summary>
    /// Both checks use exact ordinal equality, so the key must already be normalized the way
    /// TryNormalizeCatalogSearchKey produces it.
    /// </summary>
    private static bool HasCompactCatalogMatch(
        OfflineDeepSkyObjectSearchEntry entry,
        string normalizedCatalogSearchKey)
    {
        return entry.CompactIdentifierKey.Equals(normalizedCatalogSearchKey, StringComparison.Ordinal) ||
               entry.GetCompactAdjacentTermKeys().Any(key => key.Equals(normalizedCatalogSearchKey, StringComparison.Ordinal));
    }

    /// <summary>
    /// For each word, yields that word and then its concatenation with up to two following words.
    /// For example, "NGC 224 Andromeda" yields "ngc", "ngc224", "ngc224andromeda", "224",
    /// "224andromeda" and "andromeda". Words that contain only punctuation are dropped before
    /// joining, so "M - 31" yields "m", "m31" and "31".
    /// </summary>
    private static IEnumerable<string> BuildCompactAdjacentTermKeys(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            yield break;
        }

        var terms = text
            .Split([' ', '\t', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries)
            .Select(BuildCompactKey)
            .Where(term => !string.IsNullOrEmpty(term))
            .ToList();

        for (var start = 0; start < terms.Count; start++)
        {
            // One builder serves each start position, so every key that is yielded extends the
            // previous one.
            var combined = new System.Text.StringBuilder();
            for (var length = 0; length < 3 && start + length < terms.Count; length++)
            {
                combined.Append(terms[start + length]);
                yield return combined.ToString();
            }
        }
    }

    private static string BuildCompactKey(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var builder = new System.Text.StringBuilder(value.Length);
        foreach (var ch in value)
        {
            if (char.IsLetterOrDigit(ch))
            {
                builder.Append(char.ToLowerInvariant(ch));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Each input lambda owns its own ParameterExpression. Both bodies are rewritten onto a single
    /// new parameter; otherwise the combined lambda would reference parameters it does not bind and
    /// would fail when it is compiled or translated.
    /// </summary>
    private System.Linq.Expressions.Expression<Func<T, bool>> CombineWithOr<T>(
        System.Linq.Expressions.Expression<Func<T, bool>> expr1,
        System.Linq.Expressions.Expression<Func<T, bool>> expr2)
    {
        // Create a parameter for the combined expression
        var param = System.Linq.Expressions.Expression.Parameter(typeof(T));

        // Replace parameters in both expressions
        var body1 = ReplaceParameter(expr1.Body, expr1.Parameters[0], param);
        var body2 = ReplaceParameter(expr2.Body, expr2.Parameters[0], param);

        // Combine with OrElse
        var combinedBody = System.Linq.Expressions.Expression.OrElse(body1, body2);

        return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(combinedBody, param);
    }

    private System.Linq.Expressions.Expression ReplaceParameter(
        System.Linq.Expressions.Expression expression,
        System.Linq.Expressions.ParameterExpression oldParameter,
        System.Linq.Expressions.ParameterExpression newParameter)
    {
        var visitor = new ParameterReplacer(oldParameter, newParameter);
        return visitor.Visit(expression);
    }

    /// <summary>
    /// The default window runs from astronomical dusk to dawn in the session data. When those
    /// values are null, it falls back to the date plus 16 hours and plus 34 hours. User window
    /// times are converted from observatory time to UTC, and each one replaces its bound only when
    /// it narrows the night.
    /// </summary>
    public (DateTime observationStart, DateTime observationEnd) GetObservationStartEnd(DeepSkyObjectSearchFilterDto filterDto)
    {
        var astronomicalData = _sessionData.CurrentAstronomicalData;
        DateTime? observationWindowStart = null;
        DateTime? observationWindowEnd = null;

        if (filterDto.ObservationWindow?.StartTime is not null)
        {
            observationWindowStart = _sessionData.SelectedObservatory.ConvertObservatoryTimeToUtc(filterDto.ObservationWindow.StartTime.Value);
        }

        if (filterDto.ObservationWindow?.EndTime is not null)
        {
            observationWindowEnd = _sessionData.SelectedObservatory.ConvertObservatoryTimeToUtc(filterDto.ObservationWindow.EndTime.Value);
        }

        // Default: complete night from astronomical dusk to dawn
        var observationStart = astronomicalData.AstronomicalBegin ?? astronomicalData.Date.AddHours(16); // 16:00 UTC
        var observationEnd = astronomicalData.AstronomicalEnd ?? astronomicalData.Date.AddHours(34); // 10:00 UTC next day

        // If user specified observation window, use it but ensure it's within astronomical bounds
        if (observationWindowStart.HasValue && observationWindowStart > astronomicalData.AstronomicalBegin)
        {
            // Use user's window start if it's after astronomical dusk
            observationStart = observationWindowStart.Value;
        }

        // By the same rule, only an end before dawn is used, and a null AstronomicalEnd keeps the
        // fallback end.
        if (observationWindowEnd.HasValue && observationWindowEnd < astronomicalData.AstronomicalEnd)
        {
            // Use user's window end if it's before astronomical dawn
            observationEnd = observationWindowEnd.Value;
        }

        return (observationStart, observationEnd);
    }
}

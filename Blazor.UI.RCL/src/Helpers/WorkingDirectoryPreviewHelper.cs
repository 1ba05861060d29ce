/*
 * Builds a display string for a working directory's path that never throws. The public entry point
 * first asks the DTO for its own preview. If that throws, it rebuilds the path locally: it starts
 * from BasePath, walks the sub-path elements in Order, swaps placeholder names for example values
 * and joins segments with the platform separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Helpers
{
    /// <summary>
    /// Stellt einen sicheren Vorschau-Generator für Arbeitsverzeichnisse bereit.
    /// </summary>
    public static class WorkingDirectoryPreviewHelper
    {
        /// <summary>
        /// Erzeugt eine Vorschau, die auch bei unvollständigen Eingaben nicht fehlschlägt.
        /// </summary>
        /// <param name="directory">Verzeichnis mit Rohdaten.</param>
        /// <param name="withExampleData">Steuerwert, der Platzhalter ersetzt.</param>
        /// <param name="placeholders">Platzhalterinformationen für Beispieldaten.</param>
        /// <returns>Pfadvorschau als Zeichenfolge.</returns>
        public static string GenerateSafePathPreview(
            WorkingDirectoryDto directory,
            bool withExampleData,
            IReadOnlyCollection<PathPlaceholderDto> placeholders)
        {
            // A missing directory yields an empty preview instead of an exception.
            if (directory == null)
            {
                return string.Empty;
            }

            try
            {
                // A null placeholder collection is passed on as null rather than as an empty list.
                return directory.GenerateFullPathPreview(withExampleData, placeholders?.ToList());
            }
            catch
            {
                // Fallback: konstruiert eine einfache Vorschau ohne Strikte Validierung.
                return GenerateFallbackPathPreview(directory, withExampleData, placeholders);
            }
        }

        private static string GenerateFallbackPathPreview(
            WorkingDirectoryDto directory,
            bool withExampleData,
            IReadOnlyCollection<PathPlaceholderDto> placeholders)
        {
            // A null BasePath and null SubPathElements both degrade to empty input, so the loop
            // simply does not run.
            string current = directory.BasePath ?? string.Empty;
            IEnumerable<SubPathElementDto> orderedElements = directory.SubPathElements?.OrderBy(e => e.Order);
            foreach (SubPathElementDto element in orderedElements ?? Enumerable.Empty<SubPathElementDto>())
            {
                string resolvedSegment = ResolveSegment(element.PathSegment, withExampleData, placeholders);
                // Blank segments, including placeholders whose example value is blank, add nothing
                // to the path.
                if (string.IsNullOrWhiteSpace(resolvedSegment))
                {
                    continue;
                }

                // A segment that is exactly one separator character only guarantees a trailing
                // separator, so several such segments in a row still produce a single one.
                bool segmentIsSeparator = IsDirectorySeparator(resolvedSegment);
                if (segmentIsSeparator)
                {
                    current = EnsureTrailingSeparator(current);
                    continue;
                }

                // No separator is prepended while the path is still empty, so an empty BasePath
                // does not yield a rooted path.
                if (!string.IsNullOrEmpty(current) && !EndsWithDirectorySeparator(current))
                {
                    current += Path.DirectorySeparatorChar;
                }

                // Separators at both ends are trimmed. On Unix, base "root" with segments "a", "/"
                // and "b/" gives "root/a", then "root/a/", then "root/a/b".
                current += resolvedSegment.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            return current;
        }

        private static string ResolveSegment(string segment, bool withExampleData, IReadOnlyCollection<PathPlaceholderDto> placeholders)
        {
            // Without example data or placeholders the raw segment is returned, with null turned
            // into empty.
            if (string.IsNullOrWhiteSpace(segment) || !withExampleData || placeholders == null)
            {
                return segment ?? string.Empty;
            }

            // Ersetzt ausschließlich definierte Platzhalter, ansonsten konservative Weitergabe des Segments.
            return placeholders
                .FirstOrDefault(p => string.Equals(p.UniqueName, segment, StringComparison.Ordinal))
                ?.ExampleValue
                ?? segment;
        }

        private static bool IsDirectorySeparator(string value)
        {
            return value == Path.DirectorySeparatorChar.ToString()
                || value == Path.AltDirectorySeparatorChar.ToString();
        }

        private static string EnsureTrailingSeparator(string path)
        {
            if (!string.IsNullOrEmpty(path) && !EndsWithDirectorySeparator(path))
            {
                return path + Path.DirectorySeparatorChar;
            }

            return path;
        }

        private static bool EndsWithDirectorySeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar)
                || path.EndsWith(Path.AltDirectorySeparatorChar);
        }
    }
}

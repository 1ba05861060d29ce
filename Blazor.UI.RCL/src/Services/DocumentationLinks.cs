/*
 * Builds documentation links from one root, plus a release-notes link anchored to a given version.
 * The version is cleaned up before it becomes the anchor.
 */
using System;

namespace Blazor.UI.RCL.Services {

    public static class DocumentationLinks {

        public const string Root = "https://docs.example/";

        public const string Downloads = Root + "downloads/";
        public const string ReleaseNotes = Root + "reference/release-notes/";
        public const string SubscriptionPlans = Root + "account/subscription/";

        public const string Settings = Root + "settings/overview/";
        public const string SkyAtlas = Root + "web-app/sky-atlas/";
        public const string DeepSkyObjects = Root + "web-app/dso-database/";
        public const string Targets = Root + "web-app/target-search/";
        public const string Bookmarks = Root + "web-app/target-lists/";
        public const string RemoteControl = Root + "web-app/remote-control/";
        public const string SchedulerVersionCompatibility = Root + "scheduler/version-compatibility/";

        /// <summary>
        /// For example, " v2.1.0-beta " normalizes to "2.1.0" and gives ReleaseNotes +
        /// "#version-2-1-0". Null, blank or a lone "v" give the plain release-notes page.
        /// </summary>
        public static string GetReleaseNotesUrlForVersion(string? version) {
            string normalizedVersion = NormalizeVersion(version);
            if (string.IsNullOrWhiteSpace(normalizedVersion)) {
                return ReleaseNotes;
            }

            return ReleaseNotes + "#version-" + normalizedVersion.Replace('.', '-');
        }

        private static string NormalizeVersion(string? version) {
            if (string.IsNullOrWhiteSpace(version)) {
                return string.Empty;
            }

            string normalized = version.Trim();
            // Strips only one leading "v" or "V", ignoring case.
            if (normalized.StartsWith("v", StringComparison.OrdinalIgnoreCase)) {
                normalized = normalized[1..];
            }

            // Drops prerelease and build suffixes, so "3.4.0+abc" keeps "3.4.0".
            int metadataSeparatorIndex = normalized.IndexOfAny(['-', '+']);
            if (metadataSeparatorIndex >= 0) {
                normalized = normalized[..metadataSeparatorIndex];
            }

            return normalized.Trim();
        }
    }
}

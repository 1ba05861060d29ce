using Shared.Model.Enums;

namespace Blazor.UI.RCL.Helpers
{
    /// <summary>
    /// Helper class for status badge styling across the application
    /// </summary>
    public static class StatusBadgeHelper
    {
        /// <summary>
        /// Returns Tailwind CSS classes for status badge styling based on ScheduledTargetStatus
        /// </summary>
        /// <param name="status">The scheduled target status</param>
        /// <returns>Tailwind CSS class string for the status</returns>
        public static string GetStatusBadgeClass(ScheduledTargetStatus status)
        {
            // Cancelled and any value without its own arm, including undefined casts, share the
            // gray default. Every arm keeps a dark: variant and "p-1 rounded" so badges match in
            // size.
            return status switch
            {
                ScheduledTargetStatus.Success => "bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200 p-1 rounded",
                ScheduledTargetStatus.InProgress => "bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 p-1 rounded",
                ScheduledTargetStatus.Failed => "bg-yellow-100 dark:bg-yellow-900 text-yellow-800 dark:text-yellow-200 p-1 rounded",
                ScheduledTargetStatus.Cancelled => "bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200 p-1 rounded",
                _ => "bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200 p-1 rounded"
            };
        }

        /// <summary>
        /// Returns Tailwind CSS classes for Session status badge styling
        /// </summary>
        /// <param name="status">The session status string</param>
        /// <returns>Tailwind CSS class string for the status</returns>
        public static string GetSessionStatusBadgeClass(string status)
        {
            // Matching is exact and case-sensitive, so "completed", a padded value or null falls
            // through to the gray default rather than throwing. Both spellings of in progress are
            // accepted. The colors do not follow the target badges: green means in progress here
            // but success there.
            return status switch
            {
                "Scheduled" => "bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 p-1 rounded",
                "InProgress" or "In Progress" => "bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200 p-1 rounded",
                "Completed" => "bg-purple-100 dark:bg-purple-900 text-purple-800 dark:text-purple-200 p-1 rounded",
                "Cancelled" => "bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200 p-1 rounded",
                "Skipped" => "bg-orange-100 dark:bg-orange-900 text-orange-800 dark:text-orange-200 p-1 rounded",
                _ => "bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200 p-1 rounded"
            };
        }
    }
}

/*
 * Declares the parameters of an image library page shell: required eyebrow and title text,
 * optional description, icon and status text, loading and empty flags with their default messages,
 * and render fragments the caller fills for stats, header actions, filters, toolbar, desktop
 * content, mobile content and footer.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    public partial class ImageLibraryBrowserShell : ApplicationComponentBase
    {
        /// <summary>
        /// EditorRequired only makes tooling warn when a caller omits it, so at runtime an omitted
        /// value stays an empty string.
        /// </summary>
        [Parameter, EditorRequired]
        public string EyebrowText { get; set; } = string.Empty;

        [Parameter, EditorRequired]
        public string Title { get; set; } = string.Empty;

        [Parameter]
        public string? Description { get; set; }

        /// <summary>
        /// Callers get "e-image" unless they pass a value, and passing null replaces the default.
        /// </summary>
        [Parameter]
        public string? EyebrowIcon { get; set; } = "e-image";

        [Parameter]
        public string? StatusText { get; set; }

        [Parameter]
        public string LoadingText { get; set; } = "Loading...";

        [Parameter]
        public string EmptyText { get; set; } = "Nothing to show yet.";

        /// <summary>
        /// Both flags default to false.
        /// </summary>
        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public bool IsEmpty { get; set; }

        [Parameter]
        public RenderFragment? StatsContent { get; set; }

        [Parameter]
        public RenderFragment? HeaderActions { get; set; }

        [Parameter]
        public RenderFragment? FiltersContent { get; set; }

        [Parameter]
        public RenderFragment? ToolbarContent { get; set; }

        /// <summary>
        /// Desktop and mobile layouts take separate fragments.
        /// </summary>
        [Parameter]
        public RenderFragment? DesktopContent { get; set; }

        [Parameter]
        public RenderFragment? MobileContent { get; set; }

        [Parameter]
        public RenderFragment? FooterContent { get; set; }
    }
}

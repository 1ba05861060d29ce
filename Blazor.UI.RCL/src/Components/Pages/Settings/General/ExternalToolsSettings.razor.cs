/*
 * Lets a desktop user store the path to a local ASTAP executable as a user preference.
 * OnInitializedAsync loads the saved path and asks the platform detection service for the platform
 * name and whether it is mobile. Those answers decide whether the path editor with its browse,
 * save and clear buttons renders, or only an unavailable notice. Browse, Save and Clear change the
 * shared fields for path, status message, error flag and busy flag, and the render tree reads them
 * back through the status, description and CSS helper methods. Browsing and typing only change the
 * path in memory; SaveAsync and ClearAsync write or remove the one preference key through
 * UserPreferenceService.
 */
using System;
using System.Threading.Tasks;
using Blazor.Services.Api.Settings;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    /// <summary>
    /// Settings section for configuring external desktop helper tools.
    /// </summary>
    public class ExternalToolsSettings : ApplicationComponentBase
    {
        /// <summary>
        /// Preference key used for loading, saving and removing; changing it leaves any path
        /// already stored under the old key unread.
        /// </summary>
        private const string AstapExecutablePathKey = "tools.astap.executablePath";

        /// <summary>
        /// Holds the loaded, typed or picked path; null or blank means not configured. It stays in
        /// memory only until SaveAsync persists it.
        /// </summary>
        private string _astapExecutablePath;
        /// <summary>
        /// Feedback shown below the controls when non-blank; _statusIsError picks its red or green
        /// styling.
        /// </summary>
        private string _statusMessage;
        private bool _statusIsError;
        /// <summary>
        /// True while a save or clear awaits the preference service. The save and clear buttons
        /// bind Disabled to it, so a second click cannot start another write while one is pending.
        /// </summary>
        private bool _isSaving;
        /// <summary>
        /// Set once in OnInitializedAsync. It is false in a browser runtime or on a mobile
        /// platform, which hides the editor and makes SaveAsync refuse.
        /// </summary>
        private bool _supportsAstapConfiguration;
        /// <summary>
        /// Set equal to _supportsAstapConfiguration in OnInitializedAsync; it alone gates the
        /// browse button and BrowseAstapExecutableAsync.
        /// </summary>
        private bool _supportsAstapBrowse;

        [Inject]
        private ILogger<ExternalToolsSettings> Logger { get; set; }

        [Inject]
        private IPlatformDetectionService PlatformDetectionService { get; set; }

        [Inject]
        private IFileInteropService FileInteropService { get; set; }

        [Inject]
        private UserPreferenceService UserPreferenceService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Fallback text interpolated into messages until GetPlatformAsync replaces it. It is also
        /// compared case-insensitively with "Windows" and "macOS" to pick the description,
        /// placeholder and file filter.
        /// </summary>
        private string _platformName = "this platform";

        /// <summary>
        /// Each sequence number passed to the builder must be unique and fixed for its source
        /// position so Blazor's diff can match frames between renders; new elements need numbers
        /// not already used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "am-settings-shell am-settings-surface");

            __builder.OpenElement(2, "section");
            __builder.AddAttribute(3, "class", "am-card am-card--soft am-settings-toolbar");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "am-settings-toolbar__heading");
            __builder.OpenElement(6, "h2");
            __builder.AddAttribute(7, "class", "am-settings-toolbar__title");
            __builder.AddContent(8, (string)localizer["ExternalTools"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n            ");
            __builder.AddMarkupContent(10, "<p class=\"am-settings-toolbar__subtitle\">Configure local helper applications for AstroManager.</p>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\n\n    ");

            __builder.OpenElement(12, "section");
            __builder.AddAttribute(13, "class", "am-card mt-3 p-5 md:p-6");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "am-card am-card--soft p-5");

            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "flex flex-col gap-4 lg:flex-row lg:items-start lg:justify-between");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "max-w-2xl");
            __builder.AddMarkupContent(20, "<div class=\"am-settings-pill am-settings-pill--primary\"><i class=\"e-icons e-image\"></i>\n                        ASTAP\n                    </div>\n                    ");
            __builder.OpenElement(21, "p");
            __builder.AddAttribute(22, "class", "mt-2 text-sm leading-6 text-slate-600 dark:text-slate-300");
            __builder.AddContent(23, GetAstapDescription());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\n\n                ");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", GetStatusBadgeCssClass());
            __builder.AddContent(27, GetStatusText());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\n\n            ");

            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "mt-5 space-y-4");
            // Editor branch: a label, a text input bound two-way to _astapExecutablePath, and the
            // action buttons. The else branch renders only a notice that names the platform.
            if (_supportsAstapConfiguration)
            {
                __builder.OpenElement(31, "label");
                __builder.AddAttribute(32, "class", "am-form-label");
                __builder.AddContent(33, (string)localizer["AstapExecutablePath"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(34, "\n                    ");
                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "flex flex-col gap-3 lg:flex-row lg:items-center");

                __builder.OpenComponent<InputText>(37);
                __builder.AddComponentParameter(38, "class", "am-native-control");
                __builder.AddComponentParameter(39, "placeholder", GetAstapPlaceholder());
                __builder.AddComponentParameter(40, "Value", _astapExecutablePath);
                // Typing updates only the field; nothing is persisted until the save button runs
                // SaveAsync.
                __builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _astapExecutablePath = value));
                __builder.AddComponentParameter(42, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _astapExecutablePath));
                __builder.CloseComponent();
                __builder.AddMarkupContent(43, "\n\n                        ");

                __builder.OpenElement(44, "div");
                __builder.AddAttribute(45, "class", "flex items-center gap-2");
                // The browse button is left out entirely when unsupported, while save and clear
                // always render inside this branch.
                if (_supportsAstapBrowse)
                {
                    __builder.OpenComponent<SfButton>(46);
                    __builder.AddComponentParameter(47, "CssClass", "am-action-btn am-action-btn--icon");
                    __builder.AddComponentParameter(48, "IconCss", "e-icons e-folder-open");
                    // Because the callback is created with this as receiver, Blazor re-renders the
                    // component after the async handler finishes. That is how status changes made
                    // by BrowseAstapExecutableAsync, SaveAsync and ClearAsync appear without an
                    // explicit StateHasChanged.
                    __builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BrowseAstapExecutableAsync));
                    __builder.AddComponentParameter(50, "title", localizer["Browse"]);
                    __builder.CloseComponent();
                }
                __builder.OpenComponent<SfButton>(51);
                __builder.AddComponentParameter(52, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon");
                __builder.AddComponentParameter(53, "IconCss", "e-icons e-check");
                __builder.AddComponentParameter(54, "Disabled", _isSaving);
                __builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                __builder.AddComponentParameter(56, "title", localizer["Save"]);
                __builder.CloseComponent();
                __builder.AddMarkupContent(57, "\n                            ");
                __builder.OpenComponent<SfButton>(58);
                __builder.AddComponentParameter(59, "CssClass", "am-action-btn am-action-btn--icon");
                __builder.AddComponentParameter(60, "IconCss", "e-icons e-close");
                __builder.AddComponentParameter(61, "Disabled", _isSaving);
                __builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                __builder.AddComponentParameter(63, "title", localizer["Clear"]);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "rounded-xl border border-slate-200 bg-slate-50 px-4 py-3 text-sm text-slate-700 dark:border-slate-700 dark:bg-slate-900/40 dark:text-slate-200");
                __builder.AddMarkupContent(66, "\n                        AstroManager desktop helper tools are not configurable on ");
                __builder.AddContent(67, _platformName);
                __builder.AddMarkupContent(68, ". Local plate-solving helper apps such as ASTAP are only useful on desktop-class devices.\n                    ");
                __builder.CloseElement();
            }

            // Whitespace-only messages count as absent; the handlers set null to hide the message.
            if (!string.IsNullOrWhiteSpace(_statusMessage))
            {
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", "rounded-xl border px-4 py-3 text-sm " + GetStatusMessageCssClass());
                __builder.AddContent(71, _statusMessage);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Loads the persisted ASTAP executable configuration.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The default of null means nothing is stored, and GetStatusText then reports "Not
            // configured".
            _astapExecutablePath = await UserPreferenceService.GetPreferenceAsync<string>(AstapExecutablePathKey, null);
            _platformName = await PlatformDetectionService.GetPlatformAsync();
            var isMobile = await PlatformDetectionService.IsMobilePlatformAsync();
            // OperatingSystem.IsBrowser is true under WebAssembly, and mobile platforms are
            // excluded as well. Example: a Windows desktop host gives true and shows the editor,
            // while a phone gives false and renders only the notice.
            _supportsAstapConfiguration = !OperatingSystem.IsBrowser() && !isMobile;
            _supportsAstapBrowse = _supportsAstapConfiguration;
        }

        private async Task BrowseAstapExecutableAsync()
        {
            // Matches the hidden button; if the method is reached anyway, it reports an error
            // instead of opening a picker.
            if (!_supportsAstapBrowse)
            {
                _statusIsError = true;
                _statusMessage = $"ASTAP browsing is not available on {_platformName}.";
                return;
            }

            try
            {
                string accept = GetAstapBrowseFilter();

                // Windows passes an executable filter and other platforms pass null. A null or
                // blank result leaves the current path and any message untouched.
                string pickedPath = await FileInteropService.PickFileAsync(accept);
                if (!string.IsNullOrWhiteSpace(pickedPath))
                {
                    _astapExecutablePath = pickedPath;
                    _statusMessage = null;
                    _statusIsError = false;
                }
            }
            catch (Exception ex)
            {
                // Any picker failure is logged and shown as an error message; the current path is
                // kept.
                Logger.LogError(ex, "Failed to browse for ASTAP executable");
                _statusIsError = true;
                _statusMessage = "Unable to open the file picker on this platform.";
            }
        }

        private async Task SaveAsync()
        {
            // Set before the try so the finally clears it on every exit, including the early
            // returns below.
            _isSaving = true;
            try
            {
                if (!_supportsAstapConfiguration)
                {
                    _statusIsError = true;
                    _statusMessage = $"ASTAP is not configurable on {_platformName}.";
                    return;
                }

                // Trims surrounding whitespace and maps blank input to null. For example, "
                // C:\ASTAP\astap.exe " becomes "C:\ASTAP\astap.exe", while "   " produces the
                // prompt below. Whether the path exists only shows in the status badge.
                var normalized = string.IsNullOrWhiteSpace(_astapExecutablePath) ? null : _astapExecutablePath.Trim();
                if (string.IsNullOrWhiteSpace(normalized))
                {
                    _statusIsError = true;
                    _statusMessage = "Please enter the ASTAP executable path first.";
                    return;
                }

                // The field takes the trimmed value so the input shows exactly what was stored.
                _astapExecutablePath = normalized;
                await UserPreferenceService.SetPreferenceAsync(AstapExecutablePathKey, normalized, true);
                _statusIsError = false;
                _statusMessage = "ASTAP path saved.";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save ASTAP executable path");
                _statusIsError = true;
                _statusMessage = "Unable to save the ASTAP path right now.";
            }
            finally
            {
                _isSaving = false;
            }
        }

        private async Task ClearAsync()
        {
            _isSaving = true;
            try
            {
                // The input empties at once; the stored preference is removed under the same key
                // used when loading.
                _astapExecutablePath = null;
                await UserPreferenceService.RemovePreferenceAsync(AstapExecutablePathKey);
                _statusIsError = false;
                _statusMessage = "ASTAP path cleared.";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to clear ASTAP executable path");
                _statusIsError = true;
                _statusMessage = "Unable to clear the ASTAP path right now.";
            }
            finally
            {
                _isSaving = false;
            }
        }

        /// <summary>
        /// Badge text, worked out on every render in this order: unsupported platform, blank path,
        /// path missing on disk (checked only outside a browser), otherwise Configured. Example: a
        /// saved C:\Tools\astap.exe that was later deleted shows "Path not found".
        /// </summary>
        private string GetStatusText()
        {
            if (!_supportsAstapConfiguration)
            {
                return $"Unavailable on {_platformName}";
            }

            if (string.IsNullOrWhiteSpace(_astapExecutablePath))
            {
                return "Not configured";
            }

            if (CanCheckPathExists() && !PathExists(_astapExecutablePath))
            {
                return "Path not found";
            }

            return "Configured";
        }

        /// <summary>
        /// Follows the same branch order as GetStatusText so each label gets its colour: slate for
        /// unavailable, amber for not configured, rose for missing and emerald for configured.
        /// </summary>
        private string GetStatusBadgeCssClass()
        {
            if (!_supportsAstapConfiguration)
            {
                return "inline-flex items-center rounded-full border border-slate-200 bg-slate-50 px-3 py-1 text-xs font-medium text-slate-700 dark:border-slate-600 dark:bg-slate-800/70 dark:text-slate-200";
            }

            if (string.IsNullOrWhiteSpace(_astapExecutablePath))
            {
                return "inline-flex items-center rounded-full border border-amber-200 bg-amber-50 px-3 py-1 text-xs font-medium text-amber-800 dark:border-amber-500/20 dark:bg-amber-500/10 dark:text-amber-200";
            }

            if (CanCheckPathExists() && !PathExists(_astapExecutablePath))
            {
                return "inline-flex items-center rounded-full border border-rose-200 bg-rose-50 px-3 py-1 text-xs font-medium text-rose-700 dark:border-rose-500/20 dark:bg-rose-500/10 dark:text-rose-200";
            }

            return "inline-flex items-center rounded-full border border-emerald-200 bg-emerald-50 px-3 py-1 text-xs font-medium text-emerald-700 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-200";
        }

        private string GetStatusMessageCssClass()
        {
            return _statusIsError
                ? "border-rose-200 bg-rose-50 text-rose-800 dark:border-rose-500/20 dark:bg-rose-500/10 dark:text-rose-100"
                : "border-emerald-200 bg-emerald-50 text-emerald-800 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-100";
        }

        /// <summary>
        /// The Windows wording mentions only an executable; every other supported platform also
        /// mentions an application.
        /// </summary>
        private string GetAstapDescription()
        {
            if (!_supportsAstapConfiguration)
            {
                return $"ASTAP is a desktop helper tool and isn't available on {_platformName}.";
            }

            if (string.Equals(_platformName, "Windows", StringComparison.OrdinalIgnoreCase))
            {
                return "Point this to your local ASTAP executable so AstroManager can use ASTAP for plate solving of imports with missing coordinates.";
            }

            return "Point this to your local ASTAP application or executable so AstroManager can use ASTAP for plate solving of imports with missing coordinates.";
        }

        /// <summary>
        /// Only macOS gets an .app bundle example; every other platform name sees the Windows
        /// install path.
        /// </summary>
        private string GetAstapPlaceholder()
        {
            if (string.Equals(_platformName, "macOS", StringComparison.OrdinalIgnoreCase))
            {
                return "/Applications/ASTAP.app";
            }

            return @"C:\Program Files\ASTAP\astap.exe";
        }

        private string GetAstapBrowseFilter()
        {
            // The filter uses a label|pattern form. Only Windows restricts the picker to .exe
            // files; all others pass null.
            if (string.Equals(_platformName, "Windows", StringComparison.OrdinalIgnoreCase))
            {
                return "Executable files|*.exe";
            }

            return null;
        }

        /// <summary>
        /// File checks are skipped in a browser runtime, where any non-blank path is reported as
        /// Configured.
        /// </summary>
        private static bool CanCheckPathExists()
        {
            return !OperatingSystem.IsBrowser();
        }

        private static bool PathExists(string path)
        {
            // Accepts a directory as well as a file, so a macOS bundle such as
            // /Applications/ASTAP.app counts as existing. These synchronous disk checks run on
            // every render, once for the text and once for the badge.
            return !string.IsNullOrWhiteSpace(path) && (System.IO.File.Exists(path) || System.IO.Directory.Exists(path));
        }

    }
}

/*
 * A hand-built overlay form for submitting bug reports, shown only while the parent's IsVisible
 * parameter is true and closed by raising IsVisibleChanged, so the parent owns visibility. Five
 * text fields are bound through change events into private strings. On submit, the title and steps
 * are checked, then a CreateBugReportDto is assembled with the current page URL, the configured
 * app version and the browser's user agent, and sent through IBugReportApiService. A single status
 * line reports success or failure, coloured by an error flag. The form fields are cleared only
 * after a successful submission, and the status is reset whenever parameters arrive while the
 * dialog is visible.
 */
using System;
using System.Threading.Tasks;
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Users;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Dialogs
{
    public class BugReportDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Shared by the title input and all the textareas; the textareas append their own
        /// minimum-height class to this string.
        /// </summary>
        private const string TextAreaClass = "w-full rounded-md border border-gray-300 dark:border-gray-600 px-3 py-2 bg-white dark:bg-gray-800";

        [Inject] private ILogger<BugReportDialog> Logger { get; set; } = default!;
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IBugReportApiService BugReportApiService { get; set; } = default!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Paired with IsVisibleChanged so a parent can use two-way binding; this component never
        /// assigns IsVisible itself.
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }

        private string _bugTitle = string.Empty;
        private string _bugSteps = string.Empty;
        private string _bugExpected = string.Empty;
        private string _bugActual = string.Empty;
        private string _bugNotes = string.Empty;
        private string _bugReportStatus = string.Empty;
        private bool _bugReportStatusIsError;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing while hidden, but the private field values live on the component, so
            // unsent text is still there when the dialog is shown again.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed inset-0 z-[10000] bg-black/60 flex items-center justify-center p-4");
            // Clicking the dimmed backdrop closes the dialog.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogAsync));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "bg-white dark:bg-gray-900 border border-gray-200 dark:border-gray-700 rounded-xl shadow-2xl w-full max-w-2xl max-h-[85vh] overflow-y-auto");
            // Stops clicks inside the panel from bubbling up to the backdrop's onclick, which
            // would otherwise close the dialog on every click in the form.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "px-4 py-3 border-b border-gray-200 dark:border-gray-700 flex items-center justify-between");
            builder.AddMarkupContent(8, "<h3 class=\"text-lg font-semibold text-gray-900 dark:text-white\">Report Bug (Beta)</h3>");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "p-1 rounded hover:bg-gray-100 dark:hover:bg-gray-800");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogAsync));
            builder.AddAttribute(12, "title", "Close");
            builder.AddMarkupContent(13, "<i class=\"e-icons e-close\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "p-4 space-y-3 text-sm");
            builder.AddMarkupContent(16, "<p class=\"text-gray-600 dark:text-gray-300\">Please report every issue you see during beta testing. Include clear steps so we can reproduce it quickly.</p>");

            builder.OpenElement(17, "div");
            builder.AddMarkupContent(18, "<label class=\"block mb-1 font-medium\">Short title</label>");
            builder.OpenElement(19, "input");
            builder.AddAttribute(20, "class", TextAreaClass);
            builder.AddAttribute(21, "placeholder", "Example: Scheduler skips next target after pause");
            builder.AddAttribute(22, "value", BindConverter.FormatValue(_bugTitle));
            // The binder runs on the change event rather than on each keystroke, so _bugTitle
            // updates when the input commits its value. SetUpdatesAttributeName tells the renderer
            // that this event updates the DOM value, which keeps later diffs consistent.
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => _bugTitle = value, _bugTitle));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddMarkupContent(25, "<label class=\"block mb-1 font-medium\">Steps to reproduce</label>");
            builder.OpenElement(26, "textarea");
            builder.AddAttribute(27, "class", TextAreaClass + " min-h-[100px]");
            builder.AddAttribute(28, "value", BindConverter.FormatValue(_bugSteps));
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, value => _bugSteps = value, _bugSteps));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "grid grid-cols-1 md:grid-cols-2 gap-3");

            builder.OpenElement(32, "div");
            builder.AddMarkupContent(33, "<label class=\"block mb-1 font-medium\">Expected behavior</label>");
            builder.OpenElement(34, "textarea");
            builder.AddAttribute(35, "class", TextAreaClass + " min-h-[80px]");
            builder.AddAttribute(36, "value", BindConverter.FormatValue(_bugExpected));
            builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => _bugExpected = value, _bugExpected));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddMarkupContent(39, "<label class=\"block mb-1 font-medium\">Actual behavior</label>");
            builder.OpenElement(40, "textarea");
            builder.AddAttribute(41, "class", TextAreaClass + " min-h-[80px]");
            builder.AddAttribute(42, "value", BindConverter.FormatValue(_bugActual));
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, value => _bugActual = value, _bugActual));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(44, "div");
            builder.AddMarkupContent(45, "<label class=\"block mb-1 font-medium\">Additional notes</label>");
            builder.OpenElement(46, "textarea");
            builder.AddAttribute(47, "class", TextAreaClass + " min-h-[80px]");
            builder.AddAttribute(48, "placeholder", "Optional: workaround, frequency, screenshot links, logs...");
            builder.AddAttribute(49, "value", BindConverter.FormatValue(_bugNotes));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => _bugNotes = value, _bugNotes));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The status line appears only when there is text, with red styling when
            // _bugReportStatusIsError is set and green otherwise.
            if (!string.IsNullOrWhiteSpace(_bugReportStatus))
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "rounded-md px-3 py-2 text-xs " + (_bugReportStatusIsError ? "bg-red-100 text-red-700 dark:bg-red-900/30 dark:text-red-200" : "bg-green-100 text-green-700 dark:bg-green-900/30 dark:text-green-200"));
                builder.AddContent(53, _bugReportStatus);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "px-4 py-3 border-t border-gray-200 dark:border-gray-700 flex flex-wrap gap-2 justify-end");
            builder.OpenComponent<SfButton>(56);
            builder.AddComponentParameter(57, "CssClass", "e-primary");
            // Submit is wired through SfButton's OnClick, so completing the async handler triggers
            // a re-render that shows the new status text.
            builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitBugReportAsync));
            builder.AddComponentParameter(59, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Submit Report")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every parameter update while the dialog is visible, not only when it opens, so a
        /// re-render of the parent also clears the current status line.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (IsVisible)
            {
                _bugReportStatus = string.Empty;
                _bugReportStatusIsError = false;
            }
        }

        /// <summary>
        /// Only asks the parent to hide the dialog; it is hidden once the parent passes IsVisible
        /// back as false.
        /// </summary>
        private Task CloseDialogAsync() => IsVisibleChanged.InvokeAsync(false);

        private async Task SubmitBugReportAsync()
        {
            // Only the title and the steps are required, and whitespace-only text counts as
            // missing. The expected, actual and notes fields may be sent as empty strings.
            if (string.IsNullOrWhiteSpace(_bugTitle) || string.IsNullOrWhiteSpace(_bugSteps))
            {
                _bugReportStatus = "Please provide at least a title and steps to reproduce.";
                _bugReportStatusIsError = true;
                return;
            }

            try
            {
                string? userAgent = null;
                try
                {
                    // Reads navigator.userAgent through JS interop; any exception is swallowed,
                    // leaving userAgent null so the report is still sent without it.
                    userAgent = await JSRuntimeExtensions.InvokeAsync<string>(JSRuntime, "eval", "navigator.userAgent");
                }
                catch { }

                // PageUrl is the absolute URI of the current page, and AppVersion falls back to
                // "unknown" when the configuration key is absent.
                var dto = new CreateBugReportDto
                {
                    Title = _bugTitle,
                    StepsToReproduce = _bugSteps,
                    ExpectedBehavior = _bugExpected,
                    ActualBehavior = _bugActual,
                    Notes = _bugNotes,
                    PageUrl = Navigation.Uri,
                    AppVersion = Configuration["AppVersion"] ?? "unknown",
                    UserAgent = userAgent
                };

                // The fields are cleared only after this await completes without throwing; if it
                // throws, control jumps to the catch and the user's text is kept so they can
                // resubmit.
                await BugReportApiService.SubmitBugReportAsync(dto);
                _bugReportStatus = "Bug report submitted. Thank you for testing!";
                _bugReportStatusIsError = false;
                _bugTitle = string.Empty;
                _bugSteps = string.Empty;
                _bugExpected = string.Empty;
                _bugActual = string.Empty;
                _bugNotes = string.Empty;
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the user sees only its Message after a
                // fixed prefix, in error styling.
                Logger.LogError(ex, "Failed to submit bug report");
                _bugReportStatus = $"Submission failed: {ex.Message}";
                _bugReportStatusIsError = true;
            }
        }
    }
}
